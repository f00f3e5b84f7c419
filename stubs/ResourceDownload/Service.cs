// Stand-in for the secure-mail service behind the native client core, which does not exist here. It keeps its
// state in its own folder (the service dir):
//   directory.xml  the service directory data file: services (id, description, domains, users with phone numbers,
//                  internal or external) and the supported countries; written from the default shipped in this
//                  assembly when missing. External users that a sender gives a phone number are added to it.
//   state.xml      accounts (password hash, registered devices, approve code, anti-brute-force) and resources
//                  (sender, addressees, restrictions, delivery infos, recall).
//   content/<id>   the stored content of each resource.
//   sms/<login>.txt  the last approve code "texted" to a user; service.log  what the service did.
// Every core of this process that uses the same folder shares one Service and gets its notifications.
// Dates are milliseconds since 1970-01-01 UTC (Clock).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace ResourceDownload
{
	internal sealed class Service
	{
		/// <summary>
		/// Wrong passwords or approve codes in a row that block the account for BLOCK_SECONDS.
		/// </summary>
		internal const int TRIES = 3;
		internal const int BLOCK_SECONDS = 30;

		private static readonly Dictionary<string, Service> opened = new Dictionary<string, Service>(StringComparer.OrdinalIgnoreCase);
		private static readonly Random random = new Random();

		private readonly string dir;
		private readonly List<Client> clients = new List<Client>();
		private ServiceDirectory directory;
		private ServiceState state;
		private DateTime directoryTime, stateTime;

		internal static Service Open(string dir)
		{
			dir = Path.GetFullPath(dir);
			if (!opened.TryGetValue(dir, out var service))
			{
				opened[dir] = service = new Service(dir);
			}
			return service;
		}

		private Service(string dir)
		{
			this.dir = dir;
			Directory.CreateDirectory(Path.Combine(dir, "content"));
			var file = Path.Combine(dir, "directory.xml");
			if (!File.Exists(file))
			{
				using (var stream = typeof(Service).Assembly.GetManifestResourceStream("ResourceDownload.directory.xml"))
				using (var output = File.Create(file))
				{
					stream.CopyTo(output);
				}
			}
			Refresh();
			state = state ?? new ServiceState();
		}

		/// <summary>
		/// Reads the data files again when they changed since the last read (another process, or an edit).
		/// </summary>
		internal void Refresh()
		{
			directory = Read(Path.Combine(dir, "directory.xml"), ref directoryTime, directory);
			state = Read(Path.Combine(dir, "state.xml"), ref stateTime, state);
		}

		private static T Read<T>(string file, ref DateTime time, T current)
		{
			if (!File.Exists(file) || File.GetLastWriteTimeUtc(file) == time)
			{
				return current;
			}
			time = File.GetLastWriteTimeUtc(file);
			using (var stream = File.OpenRead(file))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
			}
		}

		private static void Write<T>(string file, ref DateTime time, T data)
		{
			using (var stream = File.Create(file))
			{
				new XmlSerializer(typeof(T)).Serialize(stream, data);
			}
			time = File.GetLastWriteTimeUtc(file);
		}

		private void Save() => Write(Path.Combine(dir, "state.xml"), ref stateTime, state);

		internal void Log(string text)
		{
			File.AppendAllText(Path.Combine(dir, "service.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}{Environment.NewLine}");
		}

		internal void Subscribe(Client client) => clients.Add(client);
		internal void Unsubscribe(Client client) => clients.Remove(client);

		/// <summary>
		/// Pushes a notification to every client of the login.
		/// </summary>
		private void Notify(string login, iEvent notification)
		{
			clients.Where(c => Same(c.Login, login)).ToList().ForEach(c => c.Push(notification));
		}

		// Directory ------------------------------------------------------------

		internal static bool IsEmail(string login) => login != null && Regex.IsMatch(login, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		private static bool IsInternal(ServiceInfo service, string login) => service.Domains.Any(d => login.EndsWith("@" + d.Domain, StringComparison.OrdinalIgnoreCase));

		internal ServiceInfo FindService(string serviceId) => directory.Services.FirstOrDefault(s => s.Id == serviceId);
		internal User FindUser(string serviceId, string login) => FindService(serviceId)?.Users.FirstOrDefault(u => Same(u.Login, login));
		internal KeyValuePair<string, string>[] Countries() => directory.Countries.Select(c => new KeyValuePair<string, string>(c.Code, c.Phone)).ToArray();

		/// <summary>
		/// Phone number of the login as a user of any service.
		/// </summary>
		private string Phone(string login)
		{
			return directory.Services.SelectMany(s => s.Users).FirstOrDefault(u => Same(u.Login, login) && !string.IsNullOrEmpty(u.Phone))?.Phone;
		}

		internal static string PhoneMask(string phone) => phone.Length < 6 ? phone : phone.Substring(0, 3) + new string('*', phone.Length - 5) + phone.Substring(phone.Length - 2);

		internal iServiceIdResult ServiceIds(string email)
		{
			var services = !IsEmail(email) ? new iUserService[0] : directory.Services
				.Where(s => IsInternal(s, email) || FindUser(s.Id, email) != null)
				.Select(s => new iUserService { ServiceId = s.Id, UserType = FindUser(s.Id, email)?.External == true ? "EXTERNAL" : "INTERNAL", Domains = s.Domains.ToArray() })
				.ToArray();
			return new iServiceIdResult
			{
				Email = email,
				Result = !IsEmail(email) ? "EMAIL_NOT_VALID" : services.Any() ? "SUCCESS" : "SERVICE_NOT_FOUND",
				ServiceId = services.FirstOrDefault()?.ServiceId,
				Services = services
			};
		}

		internal string UserCheck(string serviceId, string login)
		{
			if (!IsEmail(login))
			{
				return "FAIL_BY_SERVICE_EMAIL_INVALID";
			}
			if (IsInternal(FindService(serviceId), login))
			{
				return FindUser(serviceId, login) != null ? "VALID_INTERNAL" : "FAIL_BY_UNKNOWN_INTERNAL_USER";
			}
			return Phone(login) != null ? "VALID_EXTERNAL" : "FAIL_BY_SERVICE_PHONE_NUMBER_REQUIRED";
		}

		/// <summary>
		/// Gives an external user of the service the phone number that its approve codes go to.
		/// </summary>
		internal string UserPhoneSet(string serviceId, string login, string phone)
		{
			var service = FindService(serviceId);
			phone = Regex.Replace(phone ?? "", @"[\s\-()]", "");
			if (!IsEmail(login))
			{
				return "FAIL_BY_SERVICE_LOGIN_INVALID";
			}
			if (IsInternal(service, login))
			{
				return "FAIL_BY_SERVICE_INTERNAL_USER_LOGIN";
			}
			if (!Regex.IsMatch(phone, @"^\+\d{7,15}$"))
			{
				return "FAIL_BY_SERVICE_PHONE_NUMBER_INVALID";
			}
			if (!directory.Countries.Any(c => phone.StartsWith("+" + c.Phone)))
			{
				return "FAIL_BY_SERVICE_COUNTRY_NOT_SUPPORTED";
			}
			// A user who already set a password keeps the number that registered him.
			if (Account(serviceId, login, false)?.PasswordHash != null)
			{
				return "FAIL_BY_SERVICE_HAS_NO_RIGHTS";
			}
			var user = FindUser(serviceId, login);
			if (user == null)
			{
				service.Users.Add(user = new User { Login = login, External = true });
			}
			user.Phone = phone;
			Write(Path.Combine(dir, "directory.xml"), ref directoryTime, directory);
			Log($"{serviceId}: phone {phone} set for external user {login}");
			return "SUCCESS";
		}

		// Accounts -------------------------------------------------------------

		internal Account Account(string serviceId, string login, bool create)
		{
			var account = state.Accounts.FirstOrDefault(a => a.Service == serviceId && Same(a.Login, login));
			if (account == null && create)
			{
				state.Accounts.Add(account = new Account { Service = serviceId, Login = login });
			}
			return account;
		}

		internal bool IsRegistered(string serviceId, string login, string device)
		{
			var account = Account(serviceId, login, false);
			return account?.PasswordHash != null && account.Devices.Contains(device);
		}

		/// <summary>
		/// Starts a registration: the user must be in the directory with a phone number, which gets a new approve code.
		/// </summary>
		internal string RegisterStart(string serviceId, string login, out string phoneMask, out string reason, out ulong nextTry)
		{
			phoneMask = null;
			reason = "INVALID";
			nextTry = 0;
			var user = FindUser(serviceId, login);
			if (user == null)
			{
				return "FAIL_BY_USER_NOT_FOUND";
			}
			if (string.IsNullOrEmpty(user.Phone))
			{
				return "FAIL_BY_USER_PHONE_NUMBER_INVALID";
			}
			var account = Account(serviceId, login, true);
			if (IsBlocked(account, out reason, out nextTry))
			{
				return "FAIL_BY_USER_ANTIBRUTEFORCE_CHECK_NOT_ALLOWED";
			}
			phoneMask = SendCode(account);
			return "SUCCESS";
		}

		/// <summary>
		/// Starts a password restore of a registered user with a new approve code.
		/// </summary>
		internal string RestoreStart(Account account, out string phoneMask, out string reason, out ulong nextTry)
		{
			phoneMask = null;
			if (IsBlocked(account, out reason, out nextTry))
			{
				return "FAIL_BY_BRUTE_FORCE_CHECK";
			}
			phoneMask = SendCode(account);
			return "SUCCESS_APPROVE_CODE_SENT";
		}

		internal string LoginStart(string serviceId, string login, string device, out string reason, out ulong nextTry)
		{
			reason = "INVALID";
			nextTry = 0;
			if (FindUser(serviceId, login) == null)
			{
				return "FAIL_BY_USER_NOT_FOUND";
			}
			if (!IsRegistered(serviceId, login, device))
			{
				return "FAIL_BY_USER_NOT_REGISTERED";
			}
			return IsBlocked(Account(serviceId, login, false), out reason, out nextTry) ? "FAIL_BY_USER_ANTIBRUTEFORCE_CHECK_NOT_ALLOWED" : "SUCCESS";
		}

		/// <summary>
		/// "Texts" a new approve code to the user's phone: it is written to sms/&lt;login&gt;.txt and to the log.
		/// </summary>
		internal string SendCode(Account account)
		{
			var phone = FindUser(account.Service, account.Login).Phone;
			account.ApproveCode = random.Next(0, 1000000).ToString("D6");
			Save();
			Directory.CreateDirectory(Path.Combine(dir, "sms"));
			File.WriteAllText(Path.Combine(dir, "sms", account.Login.ToLowerInvariant() + ".txt"), $"To {phone}: approve code {account.ApproveCode}{Environment.NewLine}");
			Log($"{account.Service}: approve code {account.ApproveCode} sent to {phone} for {account.Login}");
			return PhoneMask(phone);
		}

		internal string CheckCode(Account account, string code, out string reason, out ulong nextTry)
		{
			if (IsBlocked(account, out reason, out nextTry))
			{
				return "FAIL_BY_BRUTE_FORCE_CHECK";
			}
			if (account.ApproveCode == null || account.ApproveCode != code)
			{
				return WrongTry(account, out reason, out nextTry);
			}
			account.ApproveCode = null;
			account.FailedTries = 0;
			Save();
			return "SUCCESS";
		}

		/// <summary>
		/// SUCCESS_WITH_AUTH_OBSOLETE when the password is older than the service's passwordDays.
		/// </summary>
		internal string CheckPassword(Account account, string password, out string reason, out ulong nextTry)
		{
			if (IsBlocked(account, out reason, out nextTry))
			{
				return "FAIL_BY_BRUTE_FORCE_CHECK";
			}
			if (account.PasswordHash == null || account.PasswordHash != Hash(account, password))
			{
				return WrongTry(account, out reason, out nextTry);
			}
			account.FailedTries = 0;
			Save();
			var days = (ulong)FindService(account.Service).PasswordDays;
			return days > 0 && Clock.Now - account.PasswordSet > days * 24 * 3600 * 1000 ? "SUCCESS_WITH_AUTH_OBSOLETE" : "SUCCESS";
		}

		/// <summary>
		/// Sets the password and registers the device.
		/// </summary>
		internal void SetPassword(Account account, string password, string device)
		{
			account.PasswordHash = Hash(account, password);
			account.PasswordSet = Clock.Now;
			Log($"{account.Service}: password set for {account.Login}");
			AddDevice(account, device);
		}

		internal void AddDevice(Account account, string device)
		{
			if (!account.Devices.Contains(device))
			{
				account.Devices.Add(device);
				Log($"{account.Service}: {account.Login} registered on {device}");
			}
			Save();
		}

		private static string Hash(Account account, string password)
		{
			using (var sha = SHA256.Create())
			{
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(account.Login.ToLowerInvariant() + ":" + password)));
			}
		}

		private static bool IsBlocked(Account account, out string reason, out ulong nextTry)
		{
			nextTry = account.BlockedUntil > Clock.Now ? account.BlockedUntil : 0;
			reason = nextTry != 0 ? "FAIL_BY_BLOCK" : "INVALID";
			return nextTry != 0;
		}

		/// <summary>
		/// Counts a wrong password or approve code; the TRIES-th in a row blocks the account.
		/// </summary>
		private string WrongTry(Account account, out string reason, out ulong nextTry)
		{
			reason = "FAIL_BY_CHECK";
			nextTry = 0;
			if (++account.FailedTries >= TRIES)
			{
				account.FailedTries = 0;
				nextTry = account.BlockedUntil = Clock.Now + BLOCK_SECONDS * 1000UL;
				reason = "FAIL_BY_BLOCK";
				Log($"{account.Service}: {account.Login} blocked for {BLOCK_SECONDS} s");
			}
			Save();
			return "FAIL_BY_BRUTE_FORCE_CHECK";
		}

		// Resources ------------------------------------------------------------

		internal Resource FindResource(string link) => state.Resources.FirstOrDefault(r => r.Link == link);
		private string ContentFile(Resource resource) => Path.Combine(dir, "content", resource.Id.ToString());
		private static bool IsAddressee(Resource resource, string login) => resource.Addressees.Any(a => Same(a, login));
		private static bool IsHolder(Resource resource, string login) => Same(resource.Sender, login) || IsAddressee(resource, login);

		/// <summary>
		/// Each addressee must be a user of the service or, outside its domains, a user with a known phone number.
		/// </summary>
		internal string CheckAddressees(string serviceId, string[] addressees)
		{
			foreach (var addressee in addressees)
			{
				if (!IsEmail(addressee))
				{
					return "FAIL_BY_INVALID_ADDRESSEE";
				}
				if (IsInternal(FindService(serviceId), addressee))
				{
					if (FindUser(serviceId, addressee) == null)
					{
						return "FAIL_BY_UNKNOWN_INTERNAL_USER_IN_ADDRESSEE";
					}
				}
				else if (Phone(addressee) == null)
				{
					return "FAIL_BY_UNKNOWN_EXTERNAL_USER_IN_ADDRESSEE";
				}
			}
			return "SUCCESS";
		}

		/// <summary>
		/// Creates a resource and its link, "service id/token"; its content follows with Store.
		/// </summary>
		internal Resource Create(string serviceId, string sender, string[] addressees, int restrictions)
		{
			var resource = new Resource
			{
				Id = state.NextResourceId++,
				Link = $"{serviceId}/{Guid.NewGuid():N}",
				Sender = sender,
				Addressees = addressees.ToList(),
				Restrictions = restrictions,
				Created = Clock.Now
			};
			state.Resources.Add(resource);
			Save();
			return resource;
		}

		internal void Store(Resource resource, byte[] content)
		{
			File.WriteAllBytes(ContentFile(resource), content);
			Log($"{resource.Link}: {content.Length} bytes from {resource.Sender} to {string.Join(", ", resource.Addressees)}");
		}

		internal void Remove(Resource resource)
		{
			state.Resources.Remove(resource);
			Save();
		}

		/// <summary>
		/// Only the sender and the addressees get the content; the sender sees each addressee's delivery.
		/// </summary>
		internal string Download(Resource resource, string login, string device, string senderEmail, out byte[] content)
		{
			content = null;
			if (resource == null)
			{
				return "FAIL_BY_SERVICE_RESOURCE_NOT_FOUND";
			}
			if (resource.Recalled != 0)
			{
				return "FAIL_BY_SERVICE_RESOURCE_RECALLED_BY_OWNER";
			}
			if (!IsHolder(resource, login))
			{
				Deliver(resource, login, device, "DOWNLOAD_REQUEST_DENIED");
				return "FAIL_BY_SERVICE_HAS_NO_RIGHTS";
			}
			if (!Same(senderEmail, resource.Sender))
			{
				return "FAIL_BY_SERVICE_SENDER_MISMATCH";
			}
			if (!File.Exists(ContentFile(resource)))
			{
				return "FAIL_BY_SERVICE_RESOURCE_LOST";
			}
			if (IsAddressee(resource, login))
			{
				Deliver(resource, login, device, "DOWNLOAD_IN_PROGRESS");
			}
			content = File.ReadAllBytes(ContentFile(resource));
			if (IsAddressee(resource, login))
			{
				Deliver(resource, login, device, "DOWNLOAD_COMPLETED");
			}
			return "SUCCESS";
		}

		internal string SetRead(Resource resource, string login, string device)
		{
			if (resource == null)
			{
				return "FAIL_BY_SERVICE_RESOURCE_NOT_FOUND";
			}
			if (!IsAddressee(resource, login))
			{
				return "FAIL_BY_USER_HAS_NO_RIGHTS";
			}
			Deliver(resource, login, device, "READ");
			return "SUCCESS";
		}

		/// <summary>
		/// Records what an addressee's device did with the resource and pushes it to the sender. READ stays READ.
		/// </summary>
		private void Deliver(Resource resource, string addressee, string device, string status)
		{
			var delivery = resource.Deliveries.FirstOrDefault(d => Same(d.Addressee, addressee) && d.DeviceInfo == device);
			if (delivery == null)
			{
				resource.Deliveries.Add(delivery = new iDeliveryInfo { Addressee = addressee, DeviceInfo = device, Location = "", AppType = "OUTLOOK_ADDIN" });
			}
			if (delivery.Status != "READ")
			{
				delivery.Status = status;
			}
			delivery.DateTime = Clock.Now;
			Save();
			Notify(resource.Sender, new iEvent { Type = "E_NTF_RESOURCE_DELIVERY_UPDATE", Link = resource.Link, DeliveryInfos = new[] { delivery.Copy() } });
		}

		/// <summary>
		/// The sender's delivery infos: each addressee's devices, INVALID (sent, not yet fetched) at the time the resource
		/// was stored for an addressee with none yet.
		/// </summary>
		internal string DeliveryInfos(Resource resource, string login, out iDeliveryInfo[] infos)
		{
			infos = null;
			if (resource == null)
			{
				return "FAIL_BY_SERVICE_RESOURCE_NOT_FOUND";
			}
			if (!Same(resource.Sender, login))
			{
				return "FAIL_RESOURCE_OWNER_MISSMATCH";
			}
			infos = resource.Addressees
				.Where(a => !resource.Deliveries.Any(d => Same(d.Addressee, a)))
				.Select(a => new iDeliveryInfo { Addressee = a, DeviceInfo = "", Location = "", Status = "INVALID", AppType = "INVALID", DateTime = resource.Created })
				.Concat(resource.Deliveries.Select(d => d.Copy()))
				.ToArray();
			return "SUCCESS";
		}

		/// <summary>
		/// Recalls now, or at a later time (CheckDelayedRecalls runs it then).
		/// </summary>
		internal string Recall(Resource resource, string login, ulong at)
		{
			if (resource == null)
			{
				return "FAIL_BY_SERVICE_RESOURCE_NOT_FOUND";
			}
			if (!Same(resource.Sender, login))
			{
				return "FAIL_RESOURCE_OWNER_MISSMATCH";
			}
			if (resource.Recalled == 0 && at > Clock.Now)
			{
				resource.RecallAt = at;
				Save();
				Log($"{resource.Link}: recall at {at}");
			}
			else if (resource.Recalled == 0)
			{
				DoRecall(resource);
			}
			return "SUCCESS";
		}

		internal void CheckDelayedRecalls()
		{
			state.Resources.Where(r => r.Recalled == 0 && r.RecallAt != 0 && r.RecallAt <= Clock.Now).ToList().ForEach(DoRecall);
		}

		/// <summary>
		/// Deletes the content; the addressees' clients get the resource destroyed, the sender's the recall.
		/// </summary>
		private void DoRecall(Resource resource)
		{
			resource.Recalled = Clock.Now;
			resource.RecallAt = 0;
			File.Delete(ContentFile(resource));
			Save();
			Log($"{resource.Link}: recalled");
			resource.Addressees.ForEach(a => Notify(a, new iEvent { Type = "E_NTF_RESOURCE_DESTROY", Resource = View(resource, a) }));
			Notify(resource.Sender, new iEvent { Type = "E_NTF_RESOURCE_RECALLED", Link = resource.Link, DateTime = resource.Recalled });
		}

		internal string GetState(Resource resource, string login)
		{
			return resource != null && IsHolder(resource, login) ? "SUCCESS" : "FAIL_BY_RESOURCE_NOT_FOUND";
		}

		/// <summary>
		/// The resource as the login sees it; it is complete (rate 1) for the sender and once downloaded.
		/// </summary>
		internal iResource View(Resource resource, string login)
		{
			var mine = resource.Deliveries.Where(d => Same(d.Addressee, login)).ToList();
			return new iResource
			{
				Id = resource.Id,
				Link = resource.Link,
				ProcessedRate = Same(resource.Sender, login) || mine.Any(d => d.Status == "DOWNLOAD_COMPLETED" || d.Status == "READ") ? 1f : 0f,
				IsRead = mine.Any(d => d.Status == "READ"),
				IsRecalled = resource.Recalled != 0,
				RecalledDT = resource.Recalled,
				RecallDelayedDT = resource.RecallAt,
				Restrictions = resource.Restrictions
			};
		}
	}

	/// <summary>
	/// Dates cross the native boundary as milliseconds since 1970-01-01 UTC.
	/// </summary>
	internal static class Clock
	{
		internal static ulong Now => From(DateTime.UtcNow);
		internal static ulong From(DateTime utc) => (ulong)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
	}

	/// <summary>
	/// The service directory data file (directory.xml).
	/// </summary>
	[XmlRoot("directory")]
	public class ServiceDirectory
	{
		[XmlElement("service")] public List<ServiceInfo> Services = new List<ServiceInfo>();
		[XmlElement("country")] public List<Country> Countries = new List<Country>();
	}

	public class ServiceInfo
	{
		[XmlAttribute("id")] public string Id;
		[XmlAttribute("description")] public string Description;
		[XmlAttribute("versionRequired")] public string VersionRequired;
		[XmlAttribute("versionRecommended")] public string VersionRecommended;
		/// <summary>Days after which a password is obsolete; 0 never.</summary>
		[XmlAttribute("passwordDays")] public int PasswordDays;
		[XmlElement("domain")] public List<iDomain> Domains = new List<iDomain>();
		[XmlElement("user")] public List<User> Users = new List<User>();
	}

	public class User
	{
		[XmlAttribute("login")] public string Login;
		[XmlAttribute("phone")] public string Phone;
		[XmlAttribute("external")] public bool External;
	}

	public class Country
	{
		[XmlAttribute("code")] public string Code;
		[XmlAttribute("phone")] public string Phone;
	}

	/// <summary>
	/// What the service keeps (state.xml).
	/// </summary>
	[XmlRoot("state")]
	public class ServiceState
	{
		[XmlAttribute] public ulong NextResourceId = 1;
		[XmlElement("account")] public List<Account> Accounts = new List<Account>();
		[XmlElement("resource")] public List<Resource> Resources = new List<Resource>();
	}

	public class Account
	{
		[XmlAttribute] public string Service, Login, PasswordHash, ApproveCode;
		[XmlAttribute] public ulong PasswordSet, BlockedUntil;
		[XmlAttribute] public int FailedTries;
		[XmlElement("device")] public List<string> Devices = new List<string>();
	}

	public class Resource
	{
		[XmlAttribute] public ulong Id, Created, Recalled, RecallAt;
		[XmlAttribute] public string Link, Sender;
		[XmlAttribute] public int Restrictions;
		[XmlElement("addressee")] public List<string> Addressees = new List<string>();
		[XmlElement("delivery")] public List<iDeliveryInfo> Deliveries = new List<iDeliveryInfo>();
	}
}
