/*
 * Drives a staged account registration or login against an IRdClient, one blocking step per
 * CheckNextStage call. Credentials_Check disposes any previous client, creates a new one for
 * Account and ServiceId, and picks login or registration from its registration status. Each later
 * stage publishes an AutoResetEvent in a field, starts a client call or feeds a stored handler,
 * and waits up to DefaultTimeout. The client callbacks store the next handler and any error in
 * shared fields and set whichever event is published; the stage then reads clientOperationResult
 * and client.State to choose the next stage. Stage answers stay cached until ResetStagesResults,
 * and WithdrawClientValue hands the client out paired with an AccountInfoHelper built from this
 * object, detaching it so Dispose no longer disposes it.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Interfaces;
using NLog;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using ILogger = ClientTypes.ILogger;

namespace Outlook2016AddIn.Helpers
{
    class RegistrationHelper : IRegistration
    {
        #region Private
        /// <summary>
        /// Five minutes in milliseconds. Every stage's WaitOne uses it, and running out turns
        /// clientOperationResult into TypesExt.ErrByTimeout.
        /// </summary>
        private const int DefaultTimeout = 300000;
        /// <summary>
        /// Created on first use by the Logger property below.
        /// </summary>
        private static ILogger logger = null;

        private IRdClient client;
        /// <summary>
        /// Shared result slot. It holds a pending request's IResult&lt;int&gt; for CancelOperation,
        /// an error or final value stored by the callbacks, or a timeout error, and each stage
        /// reads it after its wait.
        /// </summary>
        private IResult clientOperationResult;
        /// <summary>
        /// Each StageEnum field caches the next stage its step chose. seUnknown means not yet
        /// decided; once set, the step keeps returning it until ResetStagesResults.
        /// </summary>
        private StageEnum credentialsResult = StageEnum.seUnknown;
        /// <summary>
        /// Each EventWaitHandle field is non-null only while its stage waits; the callbacks choose
        /// which event to set by checking which field is non-null.
        /// </summary>
        private EventWaitHandle registerStartedEvent;
        private StageEnum startRegistrationResult = StageEnum.seUnknown;
        private EventWaitHandle approveCodeCheckedEvent;
        private StageEnum approveCodeResult = StageEnum.seUnknown;
        private EventWaitHandle passwordCheckedEvent;
        private StageEnum checkPasswordResult = StageEnum.seUnknown;
        private EventWaitHandle passwordSetEvent;
        private StageEnum setPasswordResult = StageEnum.seUnknown;
        private EventWaitHandle loginStartedEvent;
        private StageEnum startLoginResult = StageEnum.seUnknown;
        /// <summary>
        /// Handlers passed to the client's latest callbacks; Apply invokes one with the user's
        /// value and then clears it.
        /// </summary>
        private ApplyApproveCodeHandler CheckApproveCode;
        private ApplyPasswordHandler CheckPassword;
        private ApplyPasswordHandler SetPassword;
        #endregion Private

        private static ILogger Logger { get { return logger ?? (logger = new LoggerWrap(LogManager.GetLogger(nameof(RegistrationHelper)))); } }

        #region IAccountInfo
        /// <summary>
        /// Falls back to Undefined when no client exists; the other members below require a client.
        /// </summary>
        RegistrationStatusEnum IAccountInfo.RegisterState => client?.RegisterState ?? RegistrationStatusEnum.Undefined;
        /// <summary>
        /// Always empty; failures are reported through the IResult values returned by the stages
        /// instead.
        /// </summary>
        string IAccountInfo.ErrorMessage => string.Empty;
        AccountTypeEnum IAccountInfo.AccountType => !client.IsInternal ? AccountTypeEnum.External : AccountTypeEnum.Internal;
        ServiceModeEnum IAccountInfo.ServiceMode => client.ServiceMode;
        IEnumerable<UserServiceDomain> IAccountInfo.UserServiceDomains => client.UserServiceDomains;
        IClientSettings IAccountInfo.Settings => client.Settings;
        #endregion IAccountInfo

        public RegistrationHelper()
        {
            Logger.Trace(".ctor");
        }

        #region IRegistration
        public bool IsDeleted { get; set; }

        public EmailAddress Account { get; set; }

        public string ServiceId { get; set; }

        public bool IsCustomCompany { get; set; }

        public IEnumerable<EmailAddress> AvailableAccounts { get; private set; }

        public IServices ServiceIds { get; private set; }

        public bool IsServicesReceived { get; private set; }

        public bool IsAccountDefined { get; private set; }

        public bool IsCompanyDefined { get; private set; }

        /// <summary>
        /// Write-only from outside. The approve-code stage reads it once and sets it back to null
        /// before sending it.
        /// </summary>
        public string ApproveCode { private get; set; }

        /// <summary>
        /// Dereferences client, so it throws when no client is held.
        /// </summary>
        public ClientStateEnum ClientState => client.State;

        public string PhoneHint { get; private set; }

        /// <summary>
        /// Write-only from outside; each password stage reads it once and clears it before handing
        /// it to the client.
        /// </summary>
        public string Password { private get; set; }

        public AppVersion VersionRequired { get; private set; }

        public AppVersion VersionRecommended { get; private set; }

        /// <summary>
        /// Forwarded from the current client, with the client as sender.
        /// </summary>
        public event EventHandler<EventArgs<ClientStateEnum>> ClientStateChanged;

        /// <summary>
        /// Raised after every completed services refresh, error results included.
        /// </summary>
        public event EventHandler<EventArgs<IResult>> ServicesReceived;
        #endregion IRegistration

        #region IDisposable
        /// <summary>
        /// Cancels any pending client request before disposing the client. After
        /// WithdrawClientValue the field is null, so the handed-out client is left alone.
        /// </summary>
        void IDisposable.Dispose()
        {
            CancelOperation(client, ref clientOperationResult);
            ReleaseClient();
            Logger.Trace(".dtor");
        }
        #endregion IDisposable

        /// <summary>
        /// Only an IResult&lt;int&gt; counts as a cancellable request; its Value goes to
        /// CancelRequest. The slot is nulled in every case, even when nothing could be cancelled.
        /// </summary>
        private void CancelOperation(ICancellableRequestDispatcher dispatcher, ref IResult result)
        {
            IResult<int> cancelData = result as IResult<int>;
            if(dispatcher != null && cancelData != null)
            {
                dispatcher.CancelRequest(cancelData.Value);
            }
            result = null;
        }

        #region IInitablePane
        void IInitablePane.Init()
        {
            // Only the keyed overloads are supported; this one always throws.
            throw new NotSupportedException();
        }
        /// <summary>
        /// ServiceId and Account are always overwritten, but the Defined flags are only ever set to
        /// true, never back to false.
        /// </summary>
        void IInitablePane<IClientKey>.Init(IClientKey key)
        {
            Logger.Info("Init({0})", key);

            ServiceId = key.ServiceId;
            if(!string.IsNullOrEmpty(key.ServiceId))
            {
                IsCompanyDefined = true;
            }
            Account = key.Account;
            // Whitespace-only accounts count as undefined, while ServiceId above counts as defined
            // unless null or empty.
            if(!string.IsNullOrWhiteSpace((string)Account))
            {
                IsAccountDefined = true;
            }
        }
        /// <summary>
        /// Same as the key overload, plus the deleted flag and the phone hint.
        /// </summary>
        void IInitablePane<IAccountInfo>.Init(IAccountInfo info)
        {
            Logger.Info("Init({0})", info);

            IsDeleted = info.IsDeleted;
            ServiceId = info.ServiceId;
            if(!string.IsNullOrEmpty(info.ServiceId))
            {
                IsCompanyDefined = true;
            }
            Account = info.Account;
            if(!string.IsNullOrWhiteSpace((string)Account))
            {
                IsAccountDefined = true;
            }
            PhoneHint = info.PhoneHint;
        }
        #endregion IInitablePane

        /// <summary>
        /// Needs a client, since client is dereferenced at once. When the last stored result is
        /// two-valued, its values become VersionRequired and VersionRecommended; otherwise the
        /// previous values stay.
        /// </summary>
        KeyValuePair<IAccountInfo, IRdClient> IRegistration.WithdrawClientValue()
        {
            Logger.Info("WithdrawClientValue() => {0}", client.Key);
            var versions = clientOperationResult as IResult<AppVersion, AppVersion>;
            if (versions != null)
            {
                VersionRequired = versions.Value;
                VersionRecommended = versions.SecondValue;
            }

            // A connected account that was marked deleted goes through SetDeleted with false
            // before the hand-off.
            if (client.State == ClientStateEnum.Connected && IsDeleted)
            {
                this.SetDeleted(false, Logger);
            }
            // The AccountInfoHelper is built while client is still set. Unsubscribing and clearing
            // afterwards stops its state changes from reaching ClientStateChanged and keeps
            // Dispose and a later Credentials_Check from disposing it.
            var result = new KeyValuePair<IAccountInfo, IRdClient>(new AccountInfoHelper(this), client);
            client.StateChanged -= Client_StateChanged;
            client = null;
            return result;
        }

        /// <summary>
        /// A new account list makes an earlier services result stale, so IsServicesReceived drops
        /// to false until the next refresh completes.
        /// </summary>
        void IRegistration.SetAvailableAccounts(IEnumerable<EmailAddress> availableAccounts)
        {
            IsServicesReceived = false;
            AvailableAccounts = availableAccounts;
        }

        /// <summary>
        /// Does nothing, and raises no ServicesReceived, while the client manager is not ready. A
        /// defined Account limits the refresh to that one address; otherwise AvailableAccounts is
        /// sent, which is null if SetAvailableAccounts was never called.
        /// </summary>
        void IRegistration.StartServicesReciving()
        {
            if (ClientFactory.IsClientManagerReady)
            {
                Logger.Info("> StartServicesReciving");
                IEnumerable<EmailAddress> accounts;
                if (!IsAccountDefined)
                {
                    accounts = AvailableAccounts;
                }
                else
                {
                    IEnumerable<EmailAddress> account = new EmailAddress[] { Account };
                    accounts = account;
                }
                Globals.ThisAddIn.RefreshRDAccountsStart(accounts, RefreshServices_Complete);
            }
        }

        /// <summary>
        /// On success the result holds the next StageEnum; otherwise it is an error result. An
        /// unlisted stage returns null, and the finally logs even when a stage throws.
        /// </summary>
        IResult IRegistration.CheckNextStage(StageEnum stage)
        {
            IResult result = null;
            try
            {
                switch (stage)
                {
                    case StageEnum.seEnterCredentials:
                        result = Credentials_Check();
                        break;
                    case StageEnum.seStartRegistration:
                        result = Registration_Start();
                        break;
                    case StageEnum.seRegtrApproveCode:
                        result = Registration_CheckApproveCode();
                        break;
                    case StageEnum.seRegtrCheckPassword:
                        result = Registration_CheckPassword();
                        break;
                    case StageEnum.seRegtrNewPassword:
                    case StageEnum.seRegtrObsoletePassword:
                        result = Registration_SetPassword();
                        break;
                    case StageEnum.seStartLogin:
                        result = Login_Start();
                        break;
                    case StageEnum.seLoginCheckPassword:
                        result = Login_CheckPassword();
                        break;
                    case StageEnum.seLoginObsoletePassword:
                        result = Login_SetObsoletePassword();
                        break;
                }
            }
            finally
            {
                Logger.Info("CheckNextStage({0}) => {1}", stage, result);
            }
            return result;
        }

        /// <summary>
        /// Only the cached stage answers are cleared; the client, stored handlers, events and
        /// clientOperationResult are kept.
        /// </summary>
        void IRegistration.ResetStagesResults()
        {
            credentialsResult = StageEnum.seUnknown;
            startRegistrationResult = StageEnum.seUnknown;
            startLoginResult = StageEnum.seUnknown;
            approveCodeResult = StageEnum.seUnknown;
            checkPasswordResult = StageEnum.seUnknown;
            setPasswordResult = StageEnum.seUnknown;
        }

        void IRegistration.Logout()
        {
            // Relies on the enum order: logout is only sent for states after Disconnected up to and
            // including Connected.
            if(client != null && (int)client.State > (int)ClientStateEnum.Disconnected && (int)client.State <= (int)ClientStateEnum.Connected)
            {
                client.Logout(null);
            }

        }
        int IComparable.CompareTo(object obj)
        {
            // Ordering is delegated to ClientKeyExt with this object as the key.
            return ClientKeyExt.CompareTo(this, obj);
        }

        #region Private
        /// <summary>
        /// Always replaces the client: the pending request is cancelled and the old client disposed
        /// first, so changes to Account or ServiceId take effect here.
        /// </summary>
        private IResult Credentials_Check()
        {
            Logger.Info("Credentials_Check(ServiceId:{0}, Account:{1}, credentialsResult:{2})",
                ServiceId, Account, credentialsResult);

            CancelOperation(client, ref clientOperationResult);
            ReleaseClient();
            var key = ClientKeyExt.Create(Account, ServiceId);
            var createClientResult = Globals.ThisAddIn.ClientsManager.CreateClient(key);
            if (createClientResult.IsError())
            {
                // A creation error is returned as is, leaving client null.
                return createClientResult;
            }
            client = createClientResult.Value;
            // Subscribed before polling so state changes during the wait are already forwarded.
            client.StateChanged += Client_StateChanged;
            // Polls every 50 ms until the client reaches Unregistered or Disconnected; the stages below require
            // that state.
            while (client.State != ClientStateEnum.Unregistered && client.State != ClientStateEnum.Disconnected)
            {
                Thread.Sleep(50);
            }
            if (clientOperationResult.IsError())
            {
                return clientOperationResult;
            }
            if (client.State != ClientStateEnum.Unregistered && client.State != ClientStateEnum.Disconnected)
            {
                return TypesExt.CreateError(ResultsEnum.Err_AccountState, client.State, ClientStateEnum.Disconnected);
            }
            // On the first pass, RegisterState On leads to login and anything else to
            // registration. Later passes reuse the cached choice until ResetStagesResults.
            if (credentialsResult == StageEnum.seUnknown)
            {
                credentialsResult = (client.RegisterState == RegistrationStatusEnum.On) ? StageEnum.seStartLogin : StageEnum.seStartRegistration;
            }
            return TypesExt.CreateResult(credentialsResult);
        }

        /// <summary>
        /// A cached answer short-circuits, so a repeat call after success returns the same stage
        /// without registering again. Otherwise the step needs RegisterState not On and an
        /// Unregistered client, and the error lists actual and expected values in pairs.
        /// </summary>
        private IResult Registration_Start()
        {
            RegistrationStatusEnum registerState = client.RegisterState;
            Logger.Info("Registration_Start(registerState={0}, startRegistrationResult:{1})", registerState, startRegistrationResult);
            if (startRegistrationResult != StageEnum.seUnknown) { return TypesExt.CreateResult(startRegistrationResult); }
            if (client.RegisterState == RegistrationStatusEnum.On || client.State != ClientStateEnum.Unregistered)
            {
                return TypesExt.CreateError(ResultsEnum.Err_AccountState, client.RegisterState, RegistrationStatusEnum.Off, client.State, ClientStateEnum.Unregistered);
            }

            try
            {
                // The event goes into the field before Register runs, so a callback fired during
                // the call already finds it. The finally clears the field so later callbacks stop
                // targeting the disposed event.
                using (var evt = registerStartedEvent = new AutoResetEvent(false))
                {
                    // Only StartCheckApproveCode or OperationResult sets registerStartedEvent and
                    // releases this wait.
                    clientOperationResult = client.Register(StartCheckApproveCode, StartCheckPassword, StartSetPassword, OperationResult);
                    if (clientOperationResult.IsError()) { return clientOperationResult; }
                    if (!evt.WaitOne(DefaultTimeout))
                    {
                        clientOperationResult = TypesExt.ErrByTimeout;
                    };
                }
            }
            finally
            {
                registerStartedEvent = null;
            }
            if (clientOperationResult.IsError()) { return clientOperationResult; }
            // Without an error or earlier answer, registration continues with the approve code.
            if (startRegistrationResult == StageEnum.seUnknown) { startRegistrationResult = StageEnum.seRegtrApproveCode; }
            return TypesExt.CreateResult(startRegistrationResult);
        }
        /// <summary>
        /// Sends the entered code through the handler from StartCheckApproveCode.
        /// StartCheckApproveCode, StartCheckPassword, StartSetPassword or OperationResult releases
        /// the wait through approveCodeCheckedEvent.
        /// </summary>
        private IResult Registration_CheckApproveCode()
        {
            try
            {
                using (var evt = approveCodeCheckedEvent = new AutoResetEvent(false))
                {
                    var approveCodeData = TypesExt.CreateResult(ApproveCode);
                    ApproveCode = null;
                    // A null handler gives a null result, which then goes through the IsError
                    // check and the wait.
                    var started = Apply(ref CheckApproveCode, apply => apply(approveCodeData));
                    if (started.IsError()) { return started; }
                    if (!evt.WaitOne(DefaultTimeout))
                    {
                        clientOperationResult = TypesExt.ErrByTimeout;
                    };
                }
            }
            finally
            {
                approveCodeCheckedEvent = null;
            }
            if (clientOperationResult.IsError()) { return clientOperationResult; }
            // The next stage follows the client's state; for example csCheckPassword gives
            // seRegtrCheckPassword. Any other state leaves seUnknown, which is returned as is.
            if (approveCodeResult == StageEnum.seUnknown)
            {
                switch (client.State)
                {
                    case ClientStateEnum.esPasswordChange:
                        approveCodeResult = StageEnum.seRegtrNewPassword;
                        break;
                    case ClientStateEnum.csCheckPassword:
                        approveCodeResult = StageEnum.seRegtrCheckPassword;
                        break;
                }
            }
            return TypesExt.CreateResult(approveCodeResult);
        }
        /// <summary>
        /// StartCheckPassword, StartSetPassword or OperationResult releases the wait through
        /// passwordCheckedEvent.
        /// </summary>
        private IResult Registration_CheckPassword()
        {
            try
            {
                using (var evt = passwordCheckedEvent = new AutoResetEvent(false))
                {
                    var passwordData = TypesExt.CreateResult(Password);
                    Password = null;
                    var started = Apply(ref CheckPassword, apply => apply(passwordData));
                    if (started.IsError()) { return started; }
                    if (!evt.WaitOne(DefaultTimeout))
                    {
                        clientOperationResult = TypesExt.ErrByTimeout;
                    };
                }
            }
            finally
            {
                passwordCheckedEvent = null;
            }
            if (clientOperationResult.IsError()) { return clientOperationResult; }
            // A client waiting for a new password means the password is obsolete and a new one must
            // be set. Connected means registration is complete.
            if (checkPasswordResult == StageEnum.seUnknown)
            {
                if(client.State == ClientStateEnum.esPasswordChange)
                {
                    checkPasswordResult = StageEnum.seRegtrObsoletePassword;
                }
                else if (client.State == ClientStateEnum.Connected)
                {
                    checkPasswordResult = StageEnum.seFinished;
                }
            }
            return TypesExt.CreateResult(checkPasswordResult);
        }
        /// <summary>
        /// No callback but OperationResult sets passwordSetEvent, so this stage waits for the final
        /// operation result or the timeout.
        /// </summary>
        private IResult Registration_SetPassword()
        {
            try
            {
                using (var evt = passwordSetEvent = new AutoResetEvent(false))
                {
                    var passwordData = TypesExt.CreateResult(Password);
                    Password = null;
                    var started = Apply(ref SetPassword, apply => apply(passwordData));
                    if (started.IsError()) { return started; }
                    if (!evt.WaitOne(DefaultTimeout))
                    {
                        clientOperationResult = TypesExt.ErrByTimeout;
                    };
                }
            }
            finally
            {
                passwordSetEvent = null;
            }
            if (clientOperationResult.IsError()) { return clientOperationResult; }
            if (setPasswordResult == StageEnum.seUnknown)
            {
                // Without an error, setting the password ends the registration.
                setPasswordResult = StageEnum.seFinished;
            }
            return TypesExt.CreateResult(setPasswordResult);
        }

        /// <summary>
        /// Needs a registered client (RegisterState On) in the Disconnected state, one of the two
        /// states Credentials_Check waits for. StartCheckPassword or OperationResult releases the
        /// wait through loginStartedEvent.
        /// </summary>
        private IResult Login_Start()
        {
            Logger.Info("Login_Start(startLoginResult:{0})", startLoginResult);
            if (startLoginResult != StageEnum.seUnknown) { return TypesExt.CreateResult(startLoginResult); }
            if (client.RegisterState != RegistrationStatusEnum.On || client.State != ClientStateEnum.Disconnected)
            {
                return TypesExt.CreateError(ResultsEnum.Err_AccountState, client.RegisterState, RegistrationStatusEnum.On, client.State, ClientStateEnum.Disconnected);
            }

            try
            {
                using (var evt = loginStartedEvent = new AutoResetEvent(false))
                {
                    // Login passes no approve-code callback, since an existing registration skips
                    // that step.
                    clientOperationResult = client.Login(StartCheckPassword, StartSetPassword, OperationResult);
                    if (clientOperationResult.IsError()) { return clientOperationResult; }
                    if (!evt.WaitOne(DefaultTimeout))
                    {
                        clientOperationResult = TypesExt.ErrByTimeout;
                    };
                }
            }
            finally
            {
                loginStartedEvent = null;
            }
            // Err_EmptyPassword means the account exists but has no password yet. The error is
            // cleared and the caller is sent to the registration flow.
            if (clientOperationResult.IsError())
            {
                if(ResultsEnum.Err_EmptyPassword.IsEqual(clientOperationResult.ErrorCode))
                {
                    clientOperationResult = null;
                    return TypesExt.CreateResult(StageEnum.seStartRegistration);
                }
                return clientOperationResult;
            }
            // Without an error or earlier answer, login continues with the password check.
            if (startLoginResult == StageEnum.seUnknown) { startLoginResult = StageEnum.seLoginCheckPassword; }
            return TypesExt.CreateResult(startLoginResult);
        }
        /// <summary>
        /// Shares the CheckPassword handler, passwordCheckedEvent and checkPasswordResult with
        /// Registration_CheckPassword, so one cached answer serves both flows.
        /// </summary>
        private IResult Login_CheckPassword()
        {
            try
            {
                using (var evt = passwordCheckedEvent = new AutoResetEvent(false))
                {
                    var passwordData = TypesExt.CreateResult(Password);
                    Password = null;
                    var started = Apply(ref CheckPassword, apply => apply(passwordData));
                    if (started.IsError()) { return started; }
                    if (!evt.WaitOne(DefaultTimeout))
                    {
                        clientOperationResult = TypesExt.ErrByTimeout;
                    };
                }
            }
            finally
            {
                passwordCheckedEvent = null;
            }
            if (clientOperationResult.IsError()) { return clientOperationResult; }
            if (checkPasswordResult == StageEnum.seUnknown)
            {
                // An obsolete password leads to the set-password stage. Connected finishes login.
                // Any other state leaves seUnknown.
                if (client.State == ClientStateEnum.esPasswordChange)
                {
                    checkPasswordResult = StageEnum.seLoginObsoletePassword;
                }
                else if (client.State == ClientStateEnum.Connected)
                {
                    checkPasswordResult = StageEnum.seFinished;
                }
            }
            return TypesExt.CreateResult(checkPasswordResult);
        }
        /// <summary>
        /// Shares the SetPassword handler and setPasswordResult with Registration_SetPassword and,
        /// like it, is released only by OperationResult or the timeout.
        /// </summary>
        private IResult Login_SetObsoletePassword()
        {
            try
            {
                using (var evt = passwordSetEvent = new AutoResetEvent(false))
                {
                    var passwordData = TypesExt.CreateResult(Password);
                    Password = null;
                    var started = Apply(ref SetPassword, apply => apply(passwordData));
                    if (started.IsError()) { return started; }
                    if (!evt.WaitOne(DefaultTimeout))
                    {
                        clientOperationResult = TypesExt.ErrByTimeout;
                    };
                }
            }
            finally
            {
                passwordSetEvent = null;
            }
            if (clientOperationResult.IsError()) { return clientOperationResult; }
            if (setPasswordResult == StageEnum.seUnknown)
            {
                setPasswordResult = StageEnum.seFinished;
            }
            return TypesExt.CreateResult(setPasswordResult);
        }

        /// <summary>
        /// Sends the user's value through the handler the client's last callback stored. The
        /// handler field is read atomically into a local before it is invoked. The step's result
        /// may reach the callbacks on the UI thread before the call returns, so the call's own
        /// result is kept only when it is an error. The handler is cleared before the stage waits,
        /// unless the client's next callback has already stored a new one; it may also store one
        /// while the stage waits.
        /// </summary>
        private IResult Apply<T>(ref T handler, Func<T, IResult> invoke) where T : class
        {
            var current = Interlocked.CompareExchange(ref handler, null, null);
            // Cleared before invoking, so after the wait the slot holds only what this step's
            // callbacks or the timeout stored.
            clientOperationResult = null;
            var started = current == null ? null : invoke(current);
            if (started.IsError()) { return clientOperationResult = started; }
            Interlocked.CompareExchange(ref handler, null, current);
            // Null tells the stage the step started and it should wait on its event.
            return null;
        }
        /// <summary>
        /// Stores the phone hint and the new approve-code handler, then wakes Registration_Start or
        /// Registration_CheckApproveCode, checked in that order. If neither is waiting it throws.
        /// </summary>
        private IResult StartCheckApproveCode(string phoneHint, ApplyApproveCodeHandler checkApproveCode, IResult prev = null) 
        {
            // An Err_InvalidParams warning from the service is raised to an Err_InvalidCode error, so
            // the waiting stage reports it as a failure.
            if (prev.IsError())
            {
                if (ResultsEnum.Err_InvalidParams.IsEqual(prev.ErrorCode))
                {
                    prev = TypesExt.CreateError(ResultsEnum.Err_InvalidCode, prev.Arguments);
                }
                // Only errors are stored; a success leaves the slot as Register or Apply left it.
                clientOperationResult = prev;
            }
            PhoneHint = phoneHint;

            CheckApproveCode = checkApproveCode;
            if (registerStartedEvent != null)
            {
                registerStartedEvent.Set();
            }
            else if (approveCodeCheckedEvent != null)
            {
                approveCodeCheckedEvent.Set();
            }
            else
            {
                throw new Exception($"{nameof(StartCheckApproveCode)} unknown called");
            }
            return null;
        }
        /// <summary>
        /// Stores the password handler and wakes the waiting stage, checking the approve-code,
        /// login-start and password-check events in that order; with none waiting it throws.
        /// </summary>
        private IResult StartCheckPassword(ApplyPasswordHandler checkPassword, IResult prev) 
        {
            if (prev.IsError())
            {
                clientOperationResult = prev;
            }
            CheckPassword = checkPassword;
            if (approveCodeCheckedEvent != null)
            {
                approveCodeCheckedEvent.Set();
            }
            else if (loginStartedEvent != null)
            {
                loginStartedEvent.Set();
            }
            else if (passwordCheckedEvent != null)
            {
                passwordCheckedEvent.Set();
            }
            else
            {
                throw new Exception($"{nameof(StartCheckPassword)} unknown called");
            }
            return null;
        }
        /// <summary>
        /// Takes no previous result, so it only stores the handler and wakes the approve-code or
        /// password-check stage; otherwise it throws.
        /// </summary>
        private IResult StartSetPassword(ApplyPasswordHandler setPassword) 
        {
            SetPassword = setPassword;
            if (approveCodeCheckedEvent != null)
            {
                approveCodeCheckedEvent.Set();
            }
            else if (passwordCheckedEvent != null)
            {
                passwordCheckedEvent.Set();
            }
            else
            {
                throw new Exception($"{nameof(StartCheckPassword)} unknown called");
            }
            return null;
        }
        /// <summary>
        /// Final callback for Register and Login: either the parsed error or the result itself goes
        /// into clientOperationResult before any waiting stage is woken.
        /// </summary>
        private void OperationResult(IResult result)
        {
            if (!MessageHelper.TryParseError(result, out clientOperationResult, out bool accessDied))
            {
                // A success carries the service's required and recommended versions, which
                // WithdrawClientValue reads from here.
                clientOperationResult = result;
            }

            // Every published event is set, so whichever stage is waiting wakes and reads the
            // slot; null fields of stages not waiting are skipped.
            registerStartedEvent?.Set(); 
            loginStartedEvent?.Set();
            approveCodeCheckedEvent?.Set();
            passwordCheckedEvent?.Set();
            passwordSetEvent?.Set();
        }


        /// <summary>
        /// Services are stored only on success, but ServicesReceived is raised in both cases with
        /// the raw result, so subscribers check it for an error themselves.
        /// </summary>
        private void RefreshServices_Complete(IResult<IServices> servicesResult)
        {
            Logger.Info("< RefreshServices_Complete");
            if (!servicesResult.IsError())
            {
                ServiceIds = servicesResult.Value;
                IsServicesReceived = true;
            }
            var args = EventArgsExt.Create<IResult>(servicesResult);
            // CompareExchange with null for both values only reads the delegate atomically, so the
            // invoked list cannot change between the null check and the call.
            Interlocked.CompareExchange(ref ServicesReceived, null, null)?.Invoke(this, args);
        }
        private void Client_StateChanged(object sender, EventArgs<ClientStateEnum> e)
        {
            // Passes the client's sender on unchanged rather than this object.
            Interlocked.CompareExchange(ref ClientStateChanged, null, null)?.Invoke(sender, e);
        }
        /// <summary>
        /// Unsubscribes before disposing so the disposed client raises nothing through this object.
        /// A null client makes this a no-op, so repeated calls are harmless.
        /// </summary>
        private void ReleaseClient()
        {
            if (client != null)
            {
                client.StateChanged -= Client_StateChanged;
                client.Dispose();
                client = null;
            }
        }
        #endregion Private
    }
}
