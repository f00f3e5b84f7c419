// Stand-in for the native client core (the client library, its client manager and its clients), which does not
// exist here. It keeps each client's lobby state, turns every request into out-events in the order the native
// library emits them (start result, state updates, result) and has the secure-mail service (Service.cs) do the work.
// Its own files: <work dir>/cache/<service id>/<login>/ (downloaded copies), <log dir>/ResourceDownload.log.
// The service folder is a setting of LibraryInit; <work dir>/service when none is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ResourceDownload
{
	/// <summary>
	/// Init returns a core only when the work and log folders can be created; otherwise it returns
	/// null with the matching failure code, and a core whose service folder fails to open stays
	/// INIT_FAILED, so every ClientCreate on it fails. Each Client runs its lobby as a state
	/// machine, where each state change and each request start is queued as an event. Requests call
	/// the service synchronously, so a request's start result, state updates and result are all
	/// queued before the call returns its id. Request ids come from one static counter shared by
	/// the core and all its clients, and a call rejected for its parameters returns -1 before
	/// anything is queued. Callers collect queued events with TakeEvents on the core or on a
	/// client, which also empties that queue; the core's TakeEvents first runs any delayed recalls
	/// that are due. An E_NTF_RESOURCE_DESTROY event pushed to a client also deletes that link's
	/// cached copy.
	/// </summary>
	internal sealed class Core
	{
		/// <summary>
		/// One lock for the whole stand-in: every call into the library takes it.
		/// </summary>
		internal static readonly object Lock = new object();

		/// <summary>
		/// The client settings of the core: resource size limit (bytes) and password length.
		/// </summary>
		internal const ulong LIMIT_RESOURCE = 25 * 1024 * 1024, PASSWORD_MIN = 6, PASSWORD_MAX = 512;

		private static int lastRequestId;
		private readonly List<Client> clients = new List<Client>();
		private readonly List<iEvent> events = new List<iEvent>();
		private readonly string workDir, logFile;
		internal readonly string MachineName;
		internal readonly Service Service;
		internal string State { get; private set; }

		internal static Core Init(string workDir, string logDir, string serviceDir, string machineName, out string result)
		{
			result = !TryCreate(workDir) ? "FAIL_WORK_PATH_NOT_ACCESSIBLE" : !TryCreate(logDir) ? "FAIL_LOG_PATH_NOT_ACCESSIBLE" : "SUCCESS";
			return result != "SUCCESS" ? null : new Core(workDir, logDir, string.IsNullOrEmpty(serviceDir) ? Path.Combine(workDir, "service") : serviceDir, machineName);
		}

		private static bool TryCreate(string dir)
		{
			try
			{
				return !string.IsNullOrEmpty(dir) && Directory.CreateDirectory(dir).Exists;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private Core(string workDir, string logDir, string serviceDir, string machineName)
		{
			this.workDir = workDir;
			logFile = Path.Combine(logDir, "ResourceDownload.log");
			MachineName = machineName;
			State = "INITIALIZING_START";
			try
			{
				Service = Service.Open(serviceDir);
				State = "INITIALIZED";
			}
			catch (Exception ex)
			{
				State = "INIT_FAILED";
				Log($"service folder {serviceDir}: {ex.Message}");
			}
			Log($"init: work {workDir}, service {serviceDir} => {State}");
		}

		internal void Log(string text)
		{
			File.AppendAllText(logFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}{Environment.NewLine}");
		}

		internal int NextRequestId() => Interlocked.Increment(ref lastRequestId);

		internal string ClientCreate(string appType, string serviceId, string login, out Client client)
		{
			client = null;
			var result = State != "INITIALIZED" ? "FAIL_CORE_NOT_INITIALIZED"
				: appType == "INVALID" ? "FAIL_APPTYPE_INVALID"
				: Service.FindService(serviceId) == null ? "FAIL_SERVICE_ID_INVALID"
				: !Service.IsEmail(login) ? "FAIL_LOGIN_EMAIL_INVALID"
				: clients.Any(c => c.ServiceId == serviceId && string.Equals(c.Login, login, StringComparison.OrdinalIgnoreCase)) ? "FAIL_ALREADY_EXIST"
				: "SUCCESS";
			Log($"client create {serviceId}/{login} => {result}");
			if (result == "SUCCESS")
			{
				clients.Add(client = new Client(this, appType, serviceId, login));
				Service.Subscribe(client);
			}
			return result;
		}

		internal bool ClientDelete(Client client)
		{
			Service.Unsubscribe(client);
			return clients.Remove(client);
		}

		internal int ObtainServiceIds(string[] emails)
		{
			if (emails == null)
			{
				return -1; // HAS_INVALID_PARAMS
			}
			var id = NextRequestId();
			events.Add(new iEvent { Type = "E_REQUEST_START_RESULT_OBTAIN_SERVICE_IDS", RequestId = id, IsStarted = Service != null });
			if (Service != null)
			{
				events.Add(new iEvent { Type = "E_RESULT_OBTAIN_SERVICE_IDS_COMPLETE", RequestId = id, Result = "SUCCESS", ServiceIds = emails.Select(Service.ServiceIds).ToArray() });
			}
			return id;
		}

		internal string CacheFile(string serviceId, string login, string link)
		{
			var dir = Directory.CreateDirectory(Path.Combine(workDir, "cache", serviceId, login.ToLowerInvariant())).FullName;
			return Path.Combine(dir, link.Replace('/', '_'));
		}

		/// <summary>
		/// Deletes the cached copy of the link, or without a link every copy cached before the time.
		/// </summary>
		internal string DeleteCache(string serviceId, string login, ulong before, string link)
		{
			var dir = Path.GetDirectoryName(CacheFile(serviceId, login, "_"));
			var files = Directory.GetFiles(dir)
				.Where(f => link != null ? f == CacheFile(serviceId, login, link) : Clock.From(File.GetLastWriteTimeUtc(f)) < before)
				.ToList();
			files.ForEach(File.Delete);
			Log($"cache of {serviceId}/{login}: {files.Count} deleted");
			return files.Any() ? "SUCCESS" : "FAIL_BY_RESOURCE_NOT_FOUND";
		}

		internal string CrashReportsEnable(bool enable)
		{
			Log($"crash reports {(enable ? "enabled" : "disabled")}");
			return Service != null ? "SUCCESS" : "FAIL_CORE_NOT_INITIALIZED";
		}

		/// <summary>
		/// Hands out the manager's pending events; delayed recalls that are due run first.
		/// </summary>
		internal iEvent[] TakeEvents()
		{
			Service?.CheckDelayedRecalls();
			var taken = events.ToArray();
			events.Clear();
			return taken;
		}

		internal void Close()
		{
			State = "CLOSING";
			clients.ToList().ForEach(c => ClientDelete(c));
			State = "CLOSED";
			Log("closed");
		}
	}

	/// <summary>
	/// One client of the core: a login on a service, with its lobby state and its pending out-events.
	/// </summary>
	internal sealed class Client
	{
		private readonly Core core;
		private readonly string appType;
		internal readonly string ServiceId, Login;
		private readonly List<iEvent> events = new List<iEvent>();
		/// <summary>
		/// The flow that asked for the approve code: REGISTER or RESTORE.
		/// </summary>
		private string flow;
		/// <summary>
		/// Set by a passed AuthChangeStart: the next AuthSet changes the password of the entered user.
		/// </summary>
		private bool changing;

		internal string State { get; private set; }
		internal string ServiceMode { get; private set; } = "UNKNOWN";
		internal Service Service => core.Service;
		private Account Account => Service.Account(ServiceId, Login, true);

		internal Client(Core core, string appType, string serviceId, string login)
		{
			this.core = core;
			this.appType = appType;
			ServiceId = serviceId;
			Login = login;
			SetState("CREATED");
			SetState("INITIALISING");
			SetState("READY_TO_ENTER");
		}

		internal void Push(iEvent clientEvent)
		{
			events.Add(clientEvent);
			core.Log($"{ServiceId}/{Login} + {clientEvent.Type}({clientEvent.RequestId}) {clientEvent.Result ?? clientEvent.State}");
			if (clientEvent.Type == "E_NTF_RESOURCE_DESTROY")
			{
				core.DeleteCache(ServiceId, Login, 0, clientEvent.Resource.Link);
			}
		}

		internal iEvent[] TakeEvents()
		{
			var taken = events.ToArray();
			events.Clear();
			return taken;
		}

		private void SetState(string state)
		{
			State = state;
			Push(new iEvent { Type = "E_UPDATE_CLIENT_STATE", State = state });
		}

		/// <summary>
		/// Gives the request its id and emits its start result; false when the client's state does not allow it.
		/// </summary>
		private bool Start(string type, bool allowed, out int id)
		{
			id = core.NextRequestId();
			Push(new iEvent { Type = type, RequestId = id, IsStarted = allowed });
			return allowed;
		}

		private static bool IsPassword(string password) => !string.IsNullOrEmpty(password) && password.Length <= (int)Core.PASSWORD_MAX;

		private void Enter()
		{
			flow = null;
			ServiceMode = "READ_WRITE";
			Push(new iEvent { Type = "E_UPDATE_SERVICE_MODE", State = ServiceMode, Reason = "UNKNOWN" });
			Push(new iEvent { Type = "E_UPDATE_CLIENT_INFO" });
			SetState("ENTERED");
		}

		internal iClientInfo Info()
		{
			return new iClientInfo
			{
				AppType = appType,
				ServiceId = ServiceId,
				Login = Login,
				UserType = Service.FindUser(ServiceId, Login)?.External == true ? "EXTERNAL" : "INTERNAL",
				Registered = Service.IsRegistered(ServiceId, Login, core.MachineName),
				Domains = Service.FindService(ServiceId)?.Domains.ToArray(),
				LimitResource = Core.LIMIT_RESOURCE,
				PasswordMin = Core.PASSWORD_MIN,
				PasswordMax = Core.PASSWORD_MAX
			};
		}

		internal KeyValuePair<string, string>[] SupportedCountries() => Service.Countries();

		// Lobby ----------------------------------------------------------------

		internal int RegisterStart()
		{
			if (!Start("E_REQUEST_START_RESULT_REGISTER_START", State == "READY_TO_ENTER", out var id))
			{
				return id;
			}
			SetState("REGISTER_STARTING");
			var service = Service.FindService(ServiceId);
			var result = Service.RegisterStart(ServiceId, Login, out var phoneMask, out var reason, out var nextTry);
			Push(new iEvent
			{
				Type = "E_RESULT_REGISTER_START",
				Result = result,
				IsUserAlreadyRegistered = Service.Account(ServiceId, Login, false)?.PasswordHash != null,
				PhoneMask = phoneMask,
				VersionRequired = service.VersionRequired,
				VersionRecommended = service.VersionRecommended,
				Reason = reason,
				NextTryDT = nextTry
			});
			flow = "REGISTER";
			SetState(result == "SUCCESS" ? "WAIT_APPROVE_CODE" : "READY_TO_ENTER");
			return id;
		}

		internal int LoginStart()
		{
			if (!Start("E_REQUEST_START_RESULT_LOGIN", State == "READY_TO_ENTER", out var id))
			{
				return id;
			}
			SetState("LOGIN_STARTING");
			var service = Service.FindService(ServiceId);
			var result = Service.LoginStart(ServiceId, Login, core.MachineName, out var reason, out var nextTry);
			Push(new iEvent { Type = "E_RESULT_LOGIN_START", Result = result, VersionRequired = service.VersionRequired, VersionRecommended = service.VersionRecommended, Reason = reason, NextTryDT = nextTry });
			if (result == "SUCCESS")
			{
				SetState("CRYPTO_CHANNEL_STARTING");
			}
			SetState(result == "SUCCESS" ? "WAIT_AUTH_CHECK" : "READY_TO_ENTER");
			return id;
		}

		/// <summary>
		/// A logout passes through LOGGING_OUT even from READY_TO_ENTER: the add-in's reset pane logs a disconnected
		/// client out and waits for that state before it starts the restore.
		/// </summary>
		internal int Logout()
		{
			Start("E_REQUEST_START_RESULT_LOGOUT", true, out var id);
			changing = false;
			SetState("LOGGING_OUT");
			SetState("READY_TO_ENTER");
			return id;
		}

		/// <summary>
		/// A wrong code asks for it again; the code that blocks the account ends the flow.
		/// </summary>
		internal int ApproveCode(string approveCode)
		{
			if (approveCode == null || approveCode.Length != 6)
			{
				return -1; // HAS_INVALID_PARAMS
			}
			if (!Start("E_REQUEST_START_RESULT_APPROVE_CODE", State == "WAIT_APPROVE_CODE", out var id))
			{
				return id;
			}
			SetState("START_APPROVE_CODE");
			var result = Service.CheckCode(Account, approveCode, out var reason, out var nextTry);
			Push(new iEvent { Type = "E_RESULT_APPROVE_CODE", Result = result, Reason = reason, NextTryDT = nextTry });
			SetState(result != "SUCCESS" ? (reason == "FAIL_BY_BLOCK" ? "READY_TO_ENTER" : "WAIT_APPROVE_CODE")
				: flow == "REGISTER" && Account.PasswordHash != null ? "WAIT_AUTH_CHECK" : "WAIT_AUTH_SET");
			return id;
		}

		internal int ApproveCodeResendReq()
		{
			if (Start("E_REQUEST_START_RESULT_APPROVE_CODE_RESEND_REQ", State == "WAIT_APPROVE_CODE", out var id))
			{
				Service.SendCode(Account);
			}
			return id;
		}

		/// <summary>
		/// Sets the first or a new password while the client waits for one, or after a passed AuthChangeStart.
		/// </summary>
		internal int AuthSet(string passwordPlain)
		{
			if (!IsPassword(passwordPlain))
			{
				return -1;
			}
			var entering = State == "WAIT_AUTH_SET";
			if (!Start("E_REQUEST_START_RESULT_AUTH_SET", entering || changing, out var id))
			{
				return id;
			}
			if (entering)
			{
				SetState("START_AUTH_SET");
			}
			var result = passwordPlain.Length < (int)Core.PASSWORD_MIN ? "FAIL_BY_NOT_ALLOWED" : "SUCCESS";
			if (result == "SUCCESS")
			{
				Service.SetPassword(Account, passwordPlain, core.MachineName);
			}
			changing = false;
			// A client that enters is ENTERED before the result arrives (the add-in's reset pane closes the
			// connect pane on the result, which logs out a client it still sees connecting).
			if (entering && result == "SUCCESS")
			{
				Enter();
			}
			Push(new iEvent { Type = "E_RESULT_AUTH_SET", Result = result });
			if (entering && result != "SUCCESS")
			{
				SetState("WAIT_AUTH_SET");
			}
			return id;
		}

		internal int AuthCheck(string passwordPlain)
		{
			if (!IsPassword(passwordPlain))
			{
				return -1;
			}
			if (!Start("E_REQUEST_START_RESULT_AUTH_CHECK", State == "WAIT_AUTH_CHECK", out var id))
			{
				return id;
			}
			SetState("START_AUTH_CHECK");
			var result = Service.CheckPassword(Account, passwordPlain, out var reason, out var nextTry);
			Push(new iEvent { Type = "E_RESULT_AUTH_CHECK", Result = result, Reason = reason, NextTryDT = nextTry });
			if (result == "SUCCESS")
			{
				Service.AddDevice(Account, core.MachineName);
				Enter();
			}
			else
			{
				SetState(result == "SUCCESS_WITH_AUTH_OBSOLETE" ? "WAIT_AUTH_SET" : reason == "FAIL_BY_BLOCK" ? "READY_TO_ENTER" : "WAIT_AUTH_CHECK");
			}
			return id;
		}

		internal int AuthRestoreStart()
		{
			if (!Start("E_REQUEST_START_RESULT_AUTH_RESTORE_START", State == "WAIT_AUTH_CHECK", out var id))
			{
				return id;
			}
			SetState("START_AUTH_RESTORE");
			var result = Service.RestoreStart(Account, out var phoneMask, out var reason, out var nextTry);
			Push(new iEvent { Type = "E_RESULT_AUTH_RESTORE_START", Result = result, PhoneMask = phoneMask, Reason = reason, NextTryDT = nextTry });
			flow = "RESTORE";
			SetState(result == "SUCCESS_APPROVE_CODE_SENT" ? "WAIT_APPROVE_CODE" : "READY_TO_ENTER");
			return id;
		}

		/// <summary>
		/// Checks the current password of the entered user before AuthSet changes it.
		/// </summary>
		internal int AuthChangeStart(string passwordPlain)
		{
			if (!IsPassword(passwordPlain))
			{
				return -1;
			}
			if (Start("E_REQUEST_START_RESULT_AUTH_CHANGE_START", State == "ENTERED", out var id))
			{
				var result = Service.CheckPassword(Account, passwordPlain, out var reason, out var nextTry);
				changing = result.StartsWith("SUCCESS");
				Push(new iEvent { Type = "E_RESULT_AUTH_CHANGE_START", RequestId = id, Result = changing ? "SUCCESS" : result, Reason = reason, NextTryDT = nextTry });
			}
			return id;
		}

		internal int AuthChangeCancel()
		{
			Start("E_REQUEST_START_RESULT_AUTH_CHANGE_CANCEL", changing, out var id);
			changing = false;
			return id;
		}

		// Users ----------------------------------------------------------------

		private static bool IsLogin(string login) => login != null && login.Length >= 5 && login.Length <= 256;

		internal int UserCheck(string userLogin)
		{
			if (!IsLogin(userLogin))
			{
				return -1;
			}
			if (Start("E_REQUEST_START_RESULT_USER_CHECK", State == "ENTERED", out var id))
			{
				Push(new iEvent { Type = "E_RESULT_USER_CHECK", RequestId = id, Result = Service.UserCheck(ServiceId, userLogin) });
			}
			return id;
		}

		internal int UserPhoneNumberSet(string userLogin, string phoneNumber)
		{
			if (!IsLogin(userLogin) || string.IsNullOrEmpty(phoneNumber))
			{
				return -1;
			}
			if (Start("E_REQUEST_START_RESULT_USER_PHONE_SET", State == "ENTERED", out var id))
			{
				Push(new iEvent { Type = "E_RESULT_USER_PHONE_NUMBER_SET", RequestId = id, Result = Service.UserPhoneSet(ServiceId, userLogin, phoneNumber) });
			}
			return id;
		}

		// Resources ------------------------------------------------------------

		/// <summary>
		/// The resource as this client sees it, at a step of its upload or download.
		/// </summary>
		private iResource Progress(Resource resource, string uploadState, string downloadState, float rate)
		{
			var view = Service.View(resource, Login);
			view.UploadState = uploadState;
			view.DownloadState = downloadState;
			view.ProcessedRate = rate;
			return view;
		}

		internal int ResourceUploadingStart(string filePath, byte[] buffer, string[] addressees, int restrictions)
		{
			if (addressees == null || addressees.Length == 0 || (buffer == null && string.IsNullOrEmpty(filePath)))
			{
				return -1;
			}
			if (!Start("E_REQUEST_START_RESULT_RESOURCE_UPLOAD_START", State == "ENTERED", out var id))
			{
				return id;
			}
			var result = buffer != null || File.Exists(filePath) ? Service.CheckAddressees(ServiceId, addressees) : "FAIL_SRC_FILE_INACCESSIBLE";
			var resource = result == "SUCCESS" ? Service.Create(ServiceId, Login, addressees, restrictions) : null;
			Push(new iEvent { Type = "E_RESULT_RESOURCE_UPLOAD_START", RequestId = id, Result = result, Link = resource?.Link });
			if (resource == null)
			{
				return id;
			}
			var content = buffer ?? File.ReadAllBytes(filePath);
			var complete = (ulong)content.Length <= Core.LIMIT_RESOURCE ? "SUCCESS" : buffer != null ? "FAIL_BY_SRC_BUFFER_SIZE_LIMIT" : "FAIL_BY_SRC_FILE_SIZE_LIMIT";
			if (complete == "SUCCESS")
			{
				foreach (var (state, rate) in new[] { ("KEY_GENERATING", 0f), ("STORING", 0.5f), ("PROCESSING", 1f) })
				{
					Push(new iEvent { Type = "E_UPDATE_RESOURCE_STATE_UPLOADING", Resource = Progress(resource, state, "NONE", rate) });
				}
				Service.Store(resource, content);
			}
			else
			{
				Service.Remove(resource);
			}
			Push(new iEvent { Type = "E_RESULT_RESOURCE_UPLOAD_COMPLETE", RequestId = id, Result = complete, Link = resource.Link });
			return id;
		}

		/// <summary>
		/// Downloads into a buffer, or into dstFilePath; a copy stays in the cache until it is deleted or destroyed.
		/// </summary>
		internal int ResourceDownloadingStart(string senderEmail, string link, string dstFilePath)
		{
			if (string.IsNullOrEmpty(senderEmail) || string.IsNullOrEmpty(link))
			{
				return -1;
			}
			if (!Start("E_REQUEST_START_RESULT_RESOURCE_DOWNLOAD_START", State == "ENTERED", out var id))
			{
				return id;
			}
			var resource = Service.FindResource(link);
			byte[] content = null;
			var result = !link.StartsWith(ServiceId + "/") ? "FAIL_BY_SERVICE_LINK_NOT_VALID" : Service.Download(resource, Login, core.MachineName, senderEmail, out content);
			Push(new iEvent { Type = "E_RESULT_RESOURCE_DOWNLOAD_START", RequestId = id, Result = result });
			if (content == null)
			{
				return id;
			}
			foreach (var (state, rate) in new[] { ("CHECKING", 0f), ("PROCESSING", 0.5f), ("EXTRACTING", 1f) })
			{
				Push(new iEvent { Type = "E_UPDATE_RESOURCE_STATE_DOWNLOADING", Resource = Progress(resource, "NONE", state, rate) });
			}
			var complete = "SUCCESS";
			try
			{
				File.WriteAllBytes(core.CacheFile(ServiceId, Login, link), content);
				if (!string.IsNullOrEmpty(dstFilePath))
				{
					File.WriteAllBytes(dstFilePath, content);
				}
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				complete = "FAIL_BY_CSF_FILE_CANNOT_BE_CREATED";
			}
			Push(new iEvent
			{
				Type = "E_RESULT_RESOURCE_DOWNLOAD_COMPLETE",
				RequestId = id,
				Result = complete,
				Buffer = string.IsNullOrEmpty(dstFilePath) ? content : null,
				FilePath = dstFilePath,
				Resource = Service.View(resource, Login)
			});
			return id;
		}

		internal int ResourceSetReadStatus(string link)
		{
			if (string.IsNullOrEmpty(link))
			{
				return -1;
			}
			if (Start("E_REQUEST_START_RESULT_RESOURCE_SET_READ", State == "ENTERED", out var id))
			{
				Push(new iEvent { Type = "E_RESULT_RESOURCE_SET_READ", RequestId = id, Link = link, Result = Service.SetRead(Service.FindResource(link), Login, core.MachineName) });
			}
			return id;
		}

		internal int ResourceDeliveryInfosGet(string link)
		{
			if (string.IsNullOrEmpty(link))
			{
				return -1;
			}
			if (Start("E_REQUEST_START_RESULT_RESOURCE_INFOS_GET", State == "ENTERED", out var id))
			{
				var result = Service.DeliveryInfos(Service.FindResource(link), Login, out var infos);
				Push(new iEvent { Type = "E_RESULT_RESOURCE_INFOS_GET", RequestId = id, Link = link, Result = result, DeliveryInfos = infos });
			}
			return id;
		}

		/// <summary>
		/// Recalls now (delayedDateTime 0 or past) or at that time; the result carries the recall time once done.
		/// </summary>
		internal int ResourceRecall(string link, ulong delayedDateTime)
		{
			if (string.IsNullOrEmpty(link))
			{
				return -1;
			}
			if (Start("E_REQUEST_START_RESULT_RESOURCE_RECALL", State == "ENTERED", out var id))
			{
				var resource = Service.FindResource(link);
				var result = Service.Recall(resource, Login, delayedDateTime);
				Push(new iEvent { Type = "E_RESULT_RESOURCE_RECALL", RequestId = id, Link = link, Result = result, DateTime = resource?.Recalled ?? 0 });
			}
			return id;
		}

		internal int ResourceGetState(string link)
		{
			if (string.IsNullOrEmpty(link))
			{
				return -1;
			}
			if (Start("E_REQUEST_START_RESULT_RESOURCE_GET_STATE", State == "ENTERED", out var id))
			{
				var resource = Service.FindResource(link);
				var result = Service.GetState(resource, Login);
				Push(new iEvent { Type = "E_RESULT_RESOURCE_GET_STATE", RequestId = id, Link = link, Result = result, Resource = result == "SUCCESS" ? Service.View(resource, Login) : new iResource { Link = link } });
			}
			return id;
		}

		internal int ResourceDeleteCache(string link, ulong utcTimeBefore)
		{
			Start("E_REQUEST_START_RESULT_RESOURCE_DELETE_CACHE", true, out var id);
			core.DeleteCache(ServiceId, Login, utcTimeBefore, link);
			return id;
		}
	}
}
