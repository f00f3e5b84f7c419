/*
 * Lazily creates one shared client API manager. It loads the ClientAPI assembly by name,
 * constructs its manager type with a version text resource, the machine name and the add-in
 * version, and then initializes it with the data and log directories. The outcome, value or error,
 * is cached in managerResult under a lock, and ReleaseManager disposes the instance and replaces
 * the result with an error.
 */
using ClientTypes;
using ControlsLibrary.Helpers;
using NLog;
using Outlook2016AddIn.Helpers;
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace Outlook2016AddIn.Utils {
	/// <summary> Части для клиентского API. </summary>
	internal static class ClientFactory {
		/// <summary> Сборка с клиентским API. </summary>
		private const string CLIENT_API_SET = "client_api_v1.set";

		/// <summary> Реализация. </summary>
		private static IResult<IRdClientManager> managerResult;

		/// <summary> Реализация. </summary>
		public static IRdClientManager ManagerInstance {
			// Double-checked locking: the outer test avoids the lock once a result exists, and the
			// inner test stops a second thread from creating another manager.
			get {
				if (managerResult == null) {
					try {
						lock (managerResultLock) {
							if (managerResult == null) {
								var createdManager = CreateManager();
								InitSettings(createdManager);
								managerResult = createdManager.CreateResult();
							}
							else
								return managerResult.Value;
						}
					}
					catch (Exception ex) {
						// A failure is cached as an error result, so the check below throws its
						// code on this access.
						managerResult = ex.CreateError().Cast<IRdClientManager>();
					}
					if (managerResult.IsError())
						throw new Exception(managerResult.ErrorCode);
				}
				return managerResult.Value;
			}
		}

		/// <summary> Готов к операциям. </summary>
		public static bool IsClientManagerReady => ManagerInstance != null && ManagerInstance.State == ManagerStateEnum.INITIALIZED;

		private static readonly object managerResultLock = new object();

		internal static void ReleaseManager() {
			lock (managerResultLock) {
				managerResult?.Value?.Dispose();
				managerResult = "Disposed object".CreateError<IRdClientManager>();
			}
		}

		private static IRdClientManager CreateManager() {
			IRdClientManager manager = null;

			const string clientAssemblyName = "ClientAPI";
			const string apiManagerName = "ClientAPI.RdClientManagerImpl";

			#region сборка в .lib
			var versionInfo = Helpers.MessageHelper.GetResourceText(CLIENT_API_SET);
			var machine = System.Environment.MachineName;
			var parameters = new Object[] {
				versionInfo,
				machine,
				ThisAddIn.Version,
			};
			// The type is resolved by name at run time, so its constructor must accept these three
			// arguments in this order.
			var apimanagerType = Assembly.Load(clientAssemblyName).GetType(apiManagerName);
			using (CodeDurationCalc.CreateOperationCalc("client_api: load")) {
				manager = (IRdClientManager) Activator.CreateInstance(apimanagerType, parameters);
			}
			#endregion
			return manager;
		}

		internal static void InitSettings(IRdClientManager manager) {
			var dstorageDir = FilesHelper.GetDataDir();
			var logDir = FilesHelper.GetLogDir();
			using (CodeDurationCalc.CreateOperationCalc("client_api: init")) {
				manager.InitSettings(dstorageDir, logDir);
			}
		}

		/// <summary>
		/// Saves only when the manager exists and reports the INITIALIZED state.
		/// </summary>
		internal static void SaveSettings() {
			if (IsClientManagerReady)
				ManagerInstance.SaveSettings();
		}
	}
}
