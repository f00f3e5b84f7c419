/*
 * Declares read-only views of services: a service pairs an email with its user services and lookup
 * result, and each user service has an id, an internal flag and domains.
 */
using System.Collections.Generic;

namespace ClientTypes
{
	public interface IService
	{
		EmailAddress Email { get; }
		IEnumerable<IUserService> UserServices { get; }
		GetUserServicesResultEnum Result { get; }
	}

	public interface IUserService
	{
		string ServiceId { get; }
		bool IsInternal { get; }
		IEnumerable<UserServiceDomain> UserServiceDomains { get; }
	}

	public interface IRdEmailResources
	{
		string EmailHTMLTable(AppVersion version, StealthLink link,
			string logoCid, string httpLinkHelp, string httpLinkProject, string httpLinkApp);
	}

	public interface IServices
	{
		IEnumerable<IService> Services { get; }
	}
}
