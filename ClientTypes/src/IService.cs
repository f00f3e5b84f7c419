/*
 * Declares the full client contract by combining the info, lobby, resource and
 * cancellable-dispatch interfaces with disposal. It adds service mode, supported country phone
 * codes, state and info change events, and user check and set calls.
 */
using System;
using System.Collections.Generic;

namespace ClientTypes
{
	public interface ICountryPhoneCode
	{
		string CountryCode { get; }
		string PhoneCode { get; }
	}

	public interface IRdClient : IClientInfo, IClientLobby, IClientResources, ICancellableRequestDispatcher, IDisposable
	{
		ServiceModeEnum ServiceMode { get; }
		IEnumerable<ICountryPhoneCode> SupportedCountries { get; }
		event EventHandler<EventArgs<ClientStateEnum>> StateChanged;
		event EventHandler InfoChanged;


		IResult StartUserCheck(EmailAddress login, OperationResultHandler<UserCheckResultEnum> userCheckResult);
		IResult StartUserSet(EmailAddress login, string phone, OperationResultHandler<UserSetResultEnum> userSetResult);
	}
}
