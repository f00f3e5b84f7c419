using System.Collections.Generic;

namespace xClientAPI
{
	/// <summary>
	/// A service that a user belongs to, as an internal or an external user.
	/// </summary>
	public class eUserService
	{
		internal eUserService(string serviceId, eUserType userType, IEnumerable<eUserServiceDomain> userServiceDomains)
		{
			ServiceId = serviceId;
			UserType = userType;
			UserServiceDomains = userServiceDomains;
		}
		public string ServiceId { get; }
		public eUserType UserType { get; }
		public IEnumerable<eUserServiceDomain> UserServiceDomains { get; }
	}
}
