using System.Collections.Generic;
using xClientAPI;

namespace xClientWrap
{
	/// <summary>
	/// Who a client is: the application type, the service and the login.
	/// </summary>
	public class eClientId
	{
		internal eClientId(eAppTypeClient appType, string serviceId, string loginEmail)
		{
			AppType = appType;
			ServiceId = serviceId;
			LoginEmail = loginEmail;
		}
		public eAppTypeClient AppType { get; }
		public string ServiceId { get; }
		public string LoginEmail { get; }

		public override string ToString()
		{
			return $"{ServiceId}/{LoginEmail}({AppType})";
		}
	}

	/// <summary>
	/// What the core knows of a client: its id, whether this device is registered, the user type, the
	/// service's domains and the client settings.
	/// </summary>
	public class eClientInfo
	{
		internal eClientInfo(eClientId clientId, eRegistrationStatus registrationStatus, eUserType userType, IEnumerable<eUserServiceDomain> userServiceDomains, eClientSettings settings)
		{
			ClientId = clientId;
			RegistrationStatus = registrationStatus;
			UserType = userType;
			UserServiceDomains = userServiceDomains;
			Settings = settings;
		}
		public eClientId ClientId { get; }
		public eRegistrationStatus RegistrationStatus { get; }
		public eUserType UserType { get; }
		public IEnumerable<eUserServiceDomain> UserServiceDomains { get; }
		public eClientSettings Settings { get; }
	}
}
