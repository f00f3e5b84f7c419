using System.Collections.Generic;

namespace ClientTypes
{
	public interface IClientInfo
	{
		IClientKey Key { get; }
		RegistrationStatusEnum RegisterState { get; }
		bool IsInternal { get; }
		IEnumerable<UserServiceDomain> UserServiceDomains { get; }
		IClientSettings Settings { get; }
	}

	public interface ICancellableRequestDispatcher
	{
		/// <summary>
		/// Takes the request id a start method returned; false when no such request runs.
		/// </summary>
		bool CancelRequest(int requestId);
	}
}
