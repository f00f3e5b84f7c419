// Stand-in for the native client core library ResourceDownload (ResourceDownload::iClientManager and
// ResourceDownload::iClient), which does not exist here. As in the native library, the manager and each client
// are unmanaged structs handed out by pointer; every method forwards to the managed core (Core.cs) whose handle
// the struct holds. Enum values cross this boundary as the names of the native enums (xClientAPI mirrors them).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ResourceDownload
{
	/// <summary>
	/// The client manager of the core: library init, manager state, clients, service ids, cache, crash reports.
	/// </summary>
	public unsafe struct iClientManager
	{
		private IntPtr target;

		/// <summary>
		/// Initialises the library with its work, log and service folders. The result is an eLibraryInitResult
		/// name; the manager is null unless it is SUCCESS.
		/// </summary>
		public static iClientManager* Init(string workDir, string logDir, string serviceDir, string machineName, out string result)
		{
			lock (Core.Lock)
			{
				var core = Core.Init(workDir, logDir, serviceDir, machineName, out result);
				return core == null ? null : (iClientManager*)Handles.Alloc(core);
			}
		}

		public static void Release(iClientManager* manager)
		{
			lock (Core.Lock)
			{
				((Core)Handles.Target(manager->target)).Close();
				Handles.Free(manager);
			}
		}

		private T Call<T>(Func<Core, T> method)
		{
			lock (Core.Lock)
			{
				var core = (Core)Handles.Target(target);
				core.Service?.Refresh();
				return method(core);
			}
		}

		public string State() => Call(core => core.State);

		/// <summary>
		/// Creates the client of a login on a service. The result is an eClientCreateResult name; the client is
		/// null unless it is SUCCESS.
		/// </summary>
		public string ClientCreate(string appType, string serviceId, string loginEmail, out iClient* client)
		{
			Client created = null;
			var result = Call(core => core.ClientCreate(appType, serviceId, loginEmail, out created));
			client = created == null ? null : (iClient*)Handles.Alloc(created);
			return result;
		}

		public void ClientDelete(iClient* client)
		{
			Call(core => core.ClientDelete((Client)Handles.Target(client->target)));
			Handles.Free(client);
		}

		public int ObtainServiceIds(string[] emails) => Call(core => core.ObtainServiceIds(emails));
		public string ResourceDeleteCache(string serviceId, string loginEmail) => Call(core => core.DeleteCache(serviceId, loginEmail, ulong.MaxValue, null));
		public string CrashReportsEnable(bool enable) => Call(core => core.CrashReportsEnable(enable));
		public iEvent[] OutEventsDispatch() => Call(core => core.TakeEvents());
	}

	/// <summary>
	/// One client of the core. The request methods return a request id, or a negative eRequestStartResult
	/// (HAS_INVALID_PARAMS) when the arguments are refused; their outcome arrives as out-events.
	/// </summary>
	public unsafe struct iClient
	{
		internal IntPtr target;

		private T Call<T>(Func<Client, T> method)
		{
			lock (Core.Lock)
			{
				var client = (Client)Handles.Target(target);
				client.Service.Refresh();
				return method(client);
			}
		}

		public int RegisterStart() => Call(c => c.RegisterStart());
		public int LoginStart() => Call(c => c.LoginStart());
		public int Logout() => Call(c => c.Logout());
		public int ApproveCode(string approveCode) => Call(c => c.ApproveCode(approveCode));
		public int ApproveCodeResendReq() => Call(c => c.ApproveCodeResendReq());
		public int AuthSet(string passwordPlain) => Call(c => c.AuthSet(passwordPlain));
		public int AuthCheck(string passwordPlain) => Call(c => c.AuthCheck(passwordPlain));
		public int AuthRestoreStart() => Call(c => c.AuthRestoreStart());
		public int AuthChangeStart(string passwordPlain) => Call(c => c.AuthChangeStart(passwordPlain));
		public int AuthChangeCancel() => Call(c => c.AuthChangeCancel());
		public int UserCheck(string userLogin) => Call(c => c.UserCheck(userLogin));
		public int UserPhoneNumberSet(string userLogin, string phoneNumber) => Call(c => c.UserPhoneNumberSet(userLogin, phoneNumber));
		/// <summary>Uploads a file (buffer null) or a buffer for the addressees; restrictions is the eRestriction mask.</summary>
		public int ResourceUploadingStart(string filePath, byte[] buffer, string[] addressees, int restrictions) => Call(c => c.ResourceUploadingStart(filePath, buffer, addressees, restrictions));
		/// <summary>Downloads into a buffer, or into dstFilePath when it is not empty.</summary>
		public int ResourceDownloadingStart(string senderEmail, string link, string dstFilePath) => Call(c => c.ResourceDownloadingStart(senderEmail, link, dstFilePath));
		public int ResourceSetReadStatus(string link) => Call(c => c.ResourceSetReadStatus(link));
		public int ResourceDeliveryInfosGet(string link) => Call(c => c.ResourceDeliveryInfosGet(link));
		public int ResourceRecall(string link, ulong delayedDateTime) => Call(c => c.ResourceRecall(link, delayedDateTime));
		public int ResourceGetState(string link) => Call(c => c.ResourceGetState(link));
		/// <summary>Deletes the cached copy of one link, or (link null) of every resource cached before the time.</summary>
		public int ResourceDeleteCache(string link, ulong utcTimeBefore) => Call(c => c.ResourceDeleteCache(link, utcTimeBefore));
		public iEvent[] OutEventsDispatch() => Call(c => c.TakeEvents());
		public iClientInfo Info() => Call(c => c.Info());
		public string State() => Call(c => c.State);
		public string ServiceMode() => Call(c => c.ServiceMode);
		/// <summary>Country code and phone code of each country the service sends approve codes to.</summary>
		public KeyValuePair<string, string>[] SupportedCountries() => Call(c => c.SupportedCountries());
	}

	/// <summary>
	/// The unmanaged memory behind an iClientManager or iClient: one GC handle of the managed object.
	/// </summary>
	internal static unsafe class Handles
	{
		internal static void* Alloc(object target)
		{
			var handle = (IntPtr*)Marshal.AllocHGlobal(sizeof(IntPtr));
			*handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
			return handle;
		}

		internal static object Target(IntPtr handle) => GCHandle.FromIntPtr(handle).Target;

		internal static void Free(void* handle)
		{
			GCHandle.FromIntPtr(*(IntPtr*)handle).Free();
			Marshal.FreeHGlobal((IntPtr)handle);
		}
	}
}
