/*
 * Contract for one account's registration and login, gathering the credential, approval, password
 * and deletion accessors and getters in one object. It fetches service ids, with ServicesReceived
 * carrying the result, and moves through stages via CheckNextStage. ClientStateChanged reports
 * each new client state, and WithdrawClientValue hands over the account together with its client.
 */
using ClientTypes;
using ControlsLibrary.Interfaces;
using System;
using System.Collections.Generic;

namespace Outlook2016AddIn.Interfaces
{
    interface IRegistration : IDisposable, IAccountInfo, IClientKey, IComparable,
        IInitablePane<IClientKey>,  IInitablePane<IAccountInfo>,
        ICredentialsAccessor, ICredentialsGetter, IServiceIdsGetter, IRegistrationAccessor, IApproveGetter,
        IPasswordAccessor, IPasswordGetter, IDeletedAccessor
    {
        event EventHandler<EventArgs<ClientStateEnum>> ClientStateChanged;
        event EventHandler<EventArgs<IResult>> ServicesReceived;
        void StartServicesReciving();

        void SetAvailableAccounts(IEnumerable<EmailAddress> availableAccounts);
        IResult CheckNextStage(StageEnum stage);
        void Logout();
        void ResetStagesResults();
        KeyValuePair<IAccountInfo, IRdClient> WithdrawClientValue();
    }
}
