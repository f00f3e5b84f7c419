using System;
using ResourceDownload;

namespace xClientAPI
{
	/// <summary>
	/// Wraps the client manager of the native core: library init with the work, log and service folders,
	/// manager state, client create and delete, service ids, cache delete and the crash-report switch.
	/// Its out-events (the service ids) are dispatched like a client's.
	/// </summary>
	public class eClientManager : IDisposable
	{
		protected unsafe ResourceDownload.iClientManager* manager;

		/// <summary>
		/// serviceDir is the folder of the service the core talks to; null or empty puts it under workDir.
		/// </summary>
		public unsafe eLibraryInitResult LibraryInit(string workDir, string logDir, string serviceDir, string machineName)
		{
			if (manager != null)
			{
				return eLibraryInitResult.FAIL_ALREADY_INITIALIZED;
			}
			manager = iClientManager.Init(workDir, logDir, serviceDir, machineName, out var result);
			return eClient.Parse<eLibraryInitResult>(result);
		}

		public unsafe eClientManagerState State()
		{
			return manager == null ? eClientManagerState.INITIALIZING_START : eClient.Parse<eClientManagerState>(manager->State());
		}

		public unsafe eClientCreateResult ClientCreate(eAppTypeClient appType, string serviceId, string loginEmail, out eClientInterface client)
		{
			iClient* created = null;
			var result = manager == null ? eClientCreateResult.FAIL_CORE_NOT_INITIALIZED
				: eClient.Parse<eClientCreateResult>(manager->ClientCreate(appType.ToString(), serviceId, loginEmail, out created));
			client = created == null ? null : new eClient(created);
			return result;
		}

		/// <summary>
		/// Deletes a client made by ClientCreate; its native client is freed.
		/// </summary>
		public unsafe void ClientDelete(eClientInterface client)
		{
			manager->ClientDelete(((eClient)client).Client());
		}

		public unsafe int ObtainServiceIds(string[] emails)
		{
			return manager->ObtainServiceIds(emails);
		}

		/// <summary>
		/// Deletes every cached resource of a login on a service.
		/// </summary>
		public unsafe eResourceDeleteCacheResult ResourceDeleteCache(string serviceId, string loginEmail)
		{
			return eClient.Parse<eResourceDeleteCacheResult>(manager->ResourceDeleteCache(serviceId, loginEmail));
		}

		public unsafe eCrashReportsEnableResult CrashReportsEnable(bool enable)
		{
			return manager == null ? eCrashReportsEnableResult.FAIL_NOT_INITIALIZED : eClient.Parse<eCrashReportsEnableResult>(manager->CrashReportsEnable(enable));
		}

		public unsafe void OutEventsDispatch(ref eEvents events)
		{
			events = eClient.AsEvents(manager->OutEventsDispatch(), null);
		}

		public void OutEventsRelease(ref eEvents events)
		{
			events = null;
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (manager != null)
			{
				iClientManager.Release(manager);
				manager = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
