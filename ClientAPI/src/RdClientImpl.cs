/*
 * Wraps one native client and passes every request to the RequestDispatcher base as its own status
 * machine, built from the caller's handlers. The constructor subscribes a translator to the same
 * ClientEvent stream the machines listen on. It turns the core's state, info, delivery and destroy
 * notifications into this class's public events. Properties read the native client's info on each
 * access and cache nothing. Dispose stops dispatch, then asks the manager to drop the client from
 * its list and delete the native client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientAPI.StatusMachines;
using ClientTypes;
using NLog;
using xClientAPI;
using ILogger = NLog.ILogger;

namespace ClientAPI
{
    /// <summary>
    /// One client of the core: an account on a service. Each lobby, resource and user operation runs as a
    /// status machine; the core's notifications become the client's events.
    /// </summary>
    internal class RdClientImpl : RequestDispatcher, IRdClient
    {
        /// <summary>
        /// One logger is shared by every client, and the Logger override returns it, so
        /// EventRouter.Logger of each machine on this client logs under this name.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(nameof(RdClientImpl));
        private readonly RdClientManagerImpl manager;
        /// <summary>
        /// Lets a second Dispose return early, so manager.DeleteClient and the native delete run
        /// once per client.
        /// </summary>
        private bool isDisposed;

        internal RdClientImpl(RdClientManagerImpl manager, IClientKey key, eClientInterface client)
        {
            this.manager = manager;
            Key = key;
            Client = client;
            // Subscribed before any machine can exist. Machines join later through Listen, which
            // appends its handler, so public events for a notification are raised before any
            // machine handles it.
            ClientEvent += RdClientImpl_ClientEvent;
        }

        /// <summary>
        /// The native client the machines drive: ClientEventRouter starts steps on it and calls
        /// Logout on it when a prompt is cancelled.
        /// </summary>
        internal eClientInterface Client { get; }
        internal override ILogger Logger => logger;

        public event EventHandler<EventArgs<ClientStateEnum>> StateChanged;
        public event EventHandler InfoChanged;
        public event EventHandler<EventArgs<StealthLink, DeliveryInfo>> DeliveryUpdate;
        public event EventHandler<EventArgs<StealthLink, DateTime>> ResourceDestroy;

        public IClientKey Key { get; }
        /// <summary>
        /// Reads Client.Info() anew on each access; AsState depends on this value at the moment of
        /// conversion.
        /// </summary>
        public RegistrationStatusEnum RegisterState => Client.Info().RegistrationStatus.ConvertEnumTo<eRegistrationStatus, RegistrationStatusEnum>();
        public bool IsInternal => Client.Info().UserType.IsInternal();
        public IEnumerable<UserServiceDomain> UserServiceDomains => Client.Info().UserServiceDomains.AsEnumerable();
        public IClientSettings Settings => Client.Info().Settings.AsClientSettings();
        public ServiceModeEnum ServiceMode => Client.ServiceMode().ConvertEnumTo<eServiceMode, ServiceModeEnum>();
        /// <summary>
        /// Maps the live native state through AsState, so the result also depends on RegisterState
        /// read in the same call.
        /// </summary>
        public ClientStateEnum State => AsState(Client.State());

        public IEnumerable<ICountryPhoneCode> SupportedCountries
        {
            get
            {
                // Read once per property access.
                var countries = Client.SupportedCountries();
                // ToList builds the list at once, so enumerating the result does not touch the
                // native object again; for a count of 3 it reads indexes 0, 1 and 2, cast to uint.
                return Enumerable.Range(0, (int)countries.Count()).Select(i => new CountryPhoneCode(countries.CountryCode((uint)i), countries.PhoneCode((uint)i))).ToList();
            }
        }

        /// <summary>
        /// A client waiting to enter is Disconnected once this device is registered, else Unregistered.
        /// </summary>
        private ClientStateEnum AsState(eClientState state)
        {
            // RegisterState is read here on every conversion, so for a state event it reflects
            // registration at dispatch time.
            return state.ConvertEnumTo(RegisterState == RegistrationStatusEnum.On, ClientStateEnum.None);
        }

        public IResult Register(StartCheckApproveCodeHandler startCheckApproveCode, StartCheckPasswordHandler startCheckPassword, StartSetPasswordHandler startSetPassword, OperationResultHandler operationResult)
        {
            // Starts RegisterStart, then prompts for the approve code, an existing password or a
            // new one, as the client state asks.
            return CreateRequest(new SmClientRegister(this, startCheckApproveCode, startCheckPassword, startSetPassword, operationResult));
        }

        public IResult Login(StartCheckPasswordHandler startCheckPassword, StartSetPasswordHandler startSetPassword, OperationResultHandler operationResult)
        {
            // Starts LoginStart, then asks for the password, or a new one when the client waits
            // for it.
            return CreateRequest(new SmClientLogin(this, startCheckPassword, startSetPassword, operationResult));
        }

        public IResult Restore(StartCheckApproveCodeHandler startCheckApproveCode, StartSetPasswordHandler startSetPassword, OperationResultHandler operationResult)
        {
            // Starts LoginStart; once the client waits for the password it calls AuthRestoreStart,
            // then prompts for the approve code and a new password.
            return CreateRequest(new SmClientAuthRestore(this, startCheckApproveCode, startSetPassword, operationResult));
        }

        public IResult ChangePassword(StartCheckPasswordHandler startCheckPassword, StartSetPasswordHandler startPassword, OperationResultHandler operationResult)
        {
            return CreateRequest(new SmClientAuthChange(this, startCheckPassword, startPassword, operationResult));
        }

        /// <summary>
        /// A null operationResult is passed to the machine as it stands.
        /// </summary>
        public IResult Logout(OperationResultHandler operationResult = null)
        {
            return CreateRequest(new SmClientLogout(this, operationResult));
        }

        public IResult<int> StartUpload(byte[] content, IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions,
            UploadLinkObtained uploadLinkObtained, UploadProcessingHandler uploading, UploadCompleteHandler uploadComplete)
        {
            // The byte-array and file-path overloads differ only in where the content comes from;
            // both build SmResourceUpload with the same handlers.
            return CreateRequest(new SmResourceUpload(this, content, addresses, restrictions, uploadLinkObtained, uploading, uploadComplete)).Cast<int>();
        }

        public IResult<int> StartUpload(string filePath, IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions,
            UploadLinkObtained uploadLinkObtained, UploadProcessingHandler uploading, UploadCompleteHandler uploadComplete)
        {
            return CreateRequest(new SmResourceUpload(this, filePath, addresses, restrictions, uploadLinkObtained, uploading, uploadComplete)).Cast<int>();
        }

        public IResult GetResourceStatus(StealthLink link, OperationResultHandler<ResourceStatusInfo> operationResult)
        {
            return CreateRequest(new SmResourceGetState(this, link, operationResult));
        }

        public IResult StartDownload(StealthLink link, EmailAddress senderEmail, DownloadingHandler downloading, OperationResultHandler<ICryptocontent> downloadComplete)
        {
            // The two download overloads differ only in fileName, which is passed on to the
            // machine.
            return CreateRequest(new SmResourceDownload(this, link, senderEmail, downloading, downloadComplete));
        }

        public IResult StartDownload(StealthLink link, EmailAddress senderEmail, string fileName, DownloadingHandler downloading, OperationResultHandler<ICryptocontent> downloadComplete)
        {
            return CreateRequest(new SmResourceDownload(this, link, senderEmail, fileName, downloading, downloadComplete));
        }

        public IResult SetRead(StealthLink link)
        {
            return CreateRequest(new SmResourceSetRead(this, link));
        }

        public IResult StartRecall(StealthLink link, OperationResultHandler<DateTime> operationResult)
        {
            // This overload's handler receives a DateTime; the delayed overload below takes a
            // plain OperationResultHandler.
            return CreateRequest(new SmResourceRecall(this, link, operationResult));
        }

        public IResult StartRecall(StealthLink link, DateTime recallDelayed, OperationResultHandler operationResult)
        {
            return CreateRequest(new SmResourceRecall(this, link, recallDelayed, operationResult));
        }

        public IResult StartResourceInfoGet(StealthLink link, OperationResultHandler<DeliveryInfos> operationResult)
        {
            return CreateRequest(new SmResourceGetDeliveryInfo(this, link, operationResult));
        }

        public IResult StartUserCheck(EmailAddress login, OperationResultHandler<UserCheckResultEnum> userCheckResult)
        {
            return CreateRequest(new SmUserCheck(this, login, userCheckResult));
        }

        public IResult StartUserSet(EmailAddress login, string phone, OperationResultHandler<UserSetResultEnum> userSetResult)
        {
            return CreateRequest(new SmUserPhoneSet(this, login, phone, userSetResult));
        }

        /// <summary>
        /// The core's notifications: client state and info, delivery updates, and a resource destroyed at its
        /// addressee or recalled at its sender.
        /// </summary>
        private void RdClientImpl_ClientEvent(object sender, EventArgs<eClientEvent> e)
        {
            // Picks a case by the event's runtime type; any other event type raises nothing here
            // but still reaches subscribed machines.
            switch (e.Value)
            {
                case eEventUpdateClientState update:
                    // The new state goes through AsState, so the same native state can surface as
                    // different ClientStateEnum values depending on the registration status.
                    StateChanged?.Invoke(this, AsState(update.State()).Create());
                    break;
                case eEventUpdateClientInfo _:
                    InfoChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case eEventNtfResourceDeliveryUpdate update:
                    DeliveryUpdate?.Invoke(this, EventArgsExt.Create((StealthLink)update.Link().Link, update.DeliveryInfo().GetInfo()));
                    break;
                case eEventNtfResourceDestroy destroy:
                    // A destroy notification takes its link and recall time from its Resource().
                    ResourceDestroy?.Invoke(this, EventArgsExt.Create((StealthLink)destroy.Resource().Link.Link, destroy.Resource().RecalledDT.AsDateTime()));
                    break;
                case eEventNtfResourceRecalled recalled:
                    // A recall raises the same ResourceDestroy event, but takes its link and time
                    // from the event itself.
                    ResourceDestroy?.Invoke(this, EventArgsExt.Create((StealthLink)recalled.Link().Link, recalled.RecalledDT().AsDateTime()));
                    break;
            }
        }

        /// <summary>
        /// Stops the client's requests and deletes its native client.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            // Unsubscribing first means no public event is raised once disposal has begun.
            ClientEvent -= RdClientImpl_ClientEvent;
            StopDispatchEvents();
            ReleaseCollections();
            // Removes the client from the manager's list under its lock, so later
            // DispatchClientsEvents rounds skip it, then deletes the native client.
            manager.DeleteClient(this);
        }

        public override string ToString()
        {
            // Key.GetKey() is also the text the manager logs for this client.
            return $"RdClient({Key.GetKey()})";
        }

        private class CountryPhoneCode : ICountryPhoneCode
        {
            /// <summary>
            /// Holds one country's code and phone code as read from the native list, unchanged.
            /// </summary>
            public CountryPhoneCode(string countryCode, string phoneCode)
            {
                CountryCode = countryCode;
                PhoneCode = phoneCode;
            }

            public string CountryCode { get; }
            public string PhoneCode { get; }

            /// <summary>
            /// The service names a country by its code only; the add-in shows this for a country its own list lacks.
            /// </summary>
            public override string ToString() => CountryCode;
        }
    }
}
