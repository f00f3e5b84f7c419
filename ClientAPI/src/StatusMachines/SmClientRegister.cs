/*
 * Runs one client registration operation by reacting to client events. Each request-start event
 * either fails the operation at once or advances its status (Started, ApproveCode, AuthCheck,
 * AuthSet). Each result event either records or raises an error, or moves the status on. Results
 * of the register-start, approve-code and auth stages set a stage flag and then call
 * CheckContinueWithStatus, which continues from the client's current state only when a
 * continuation is pending. Versions taken from the register-start result are reported in the
 * success result and in some failure errors.
 */
using System;
using System.Collections.Generic;
using ClientAPI.Interfaces;
using ClientTypes;
using xClientAPI;

namespace ClientAPI.StatusMachines
{
	/// <summary>
	/// State machine 'ClientRegister'
	/// </summary>
    internal partial class SmClientRegister : ClientEventRouter, IStatusMachine
        , IEventHandler<eEventRequestStartResultRegister>
        , IEventHandler<eEventResultRegisterStart>
        , IEventHandler<eEventRequestStartResultApproveCode>
        , IEventHandler<eEventResultApproveCode>
        , IEventHandler<eEventUpdateClientState>
        , IEventHandler<eEventRequestStartResultAuthCheck>
        , IEventHandler<eEventResultAuthCheck>
        , IEventHandler<eEventRequestStartResultAuthSet>
        , IEventHandler<eEventResultAuthSet>
    {
        #region Fields

        /// <summary>
        /// Callbacks for the later stages; the constructor requires only startCheckApproveCode to
        /// be non-null.
        /// </summary>
        private readonly StartCheckApproveCodeHandler startCheckApproveCode;
        private readonly StartCheckPasswordHandler startCheckPassword;
        private readonly StartSetPasswordHandler startSetPasswordHandler;
        private readonly OperationResultHandler operationResult;

        /// <summary>
        /// When true, the next stage result makes CheckContinueWithStatus read the client state and
        /// continue, and the flag is then cleared.
        /// </summary>
        private bool isStatusWaiting = false;
        /// <summary>
        /// Stage flags that record which results have arrived; each is set whether that stage
        /// succeeded or failed, and isAuthChecked is set by both the auth check and the auth set
        /// results.
        /// </summary>
        private bool isRegisterStarted = false;
        private bool isApproveCodeChecked = false;
        private bool isAuthChecked = false;
        /// <summary>
        /// Phone number mask, stored only from a successful register-start result.
        /// </summary>
        private string phoneMask;
        /// <summary>
        /// Filled from the register-start result, or AppVersion.Empty when the event carries no
        /// version.
        /// </summary>
        private AppVersion verRequired;
        private AppVersion verRecommended;

        #endregion Fields


        #region Constructors

        internal SmClientRegister(RdClientImpl client
            , StartCheckApproveCodeHandler startCheckApproveCode
            , StartCheckPasswordHandler startCheckPassword
            , StartSetPasswordHandler startSetPasswordHandler
            , OperationResultHandler operationResult)
            : base(client)
        {
            // Only this callback is validated; the password callbacks are stored as given.
            if (startCheckApproveCode == null) { throw new ArgumentNullException("startCheckApproveCode"); }

            this.startCheckApproveCode = startCheckApproveCode;
            this.startCheckPassword = startCheckPassword;
            this.startSetPasswordHandler = startSetPasswordHandler;
            // может быть null
            this.operationResult = operationResult;
        }

        #endregion Constructors


        #region Process

        public override string ToString()
        {
            return "Register";
        }

        void IEventHandler<eEventRequestStartResultRegister>.HandleEvent(eEventRequestStartResultRegister clientEvent)
        {
            int requestId = clientEvent.RequestId();
            // A refused request ends the whole operation, with an error built from the event's
            // request id and this machine's RequestId.
            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(requestId, RequestId));
            }
            else
            {
                NextStatus(OperationStatusEnum.Started);
            }
        }

        void IEventHandler<eEventResultRegisterStart>.HandleEvent(eEventResultRegisterStart clientEvent)
        {
            // версии
            verRequired = clientEvent.VersionRequired != null ? new AppVersion(clientEvent.VersionRequired) : AppVersion.Empty;
            verRecommended = clientEvent.VersionRecommended != null ? new AppVersion(clientEvent.VersionRecommended) : AppVersion.Empty;

            eEnteringStartResult result = clientEvent.Result;
            if (!result.IsSuccess())
            {
                // Extra error values: an anti-brute-force retry time takes priority over an
                // approve-code resend time, and versions are attached only when neither exists.
                // For example, with NextTryAntiBruteForceDT = 0, a non-zero resend time and reason
                // FAIL_BY_BLOCK, the values are { reason, resend time }.
                List<object> additional = new List<object>();

                eAntiBruteForceFailReason antiBruteForceFailReason = clientEvent.AntiBruteForceFailReason;
                if (clientEvent.NextTryAntiBruteForceDT != 0)
                {
                    // The block reason is passed only when a retry time exists, placed
                    // before the date so the error's extra values read as reason then time.
                    if (antiBruteForceFailReason == eAntiBruteForceFailReason.FAIL_BY_BLOCK)
                        additional.Add(antiBruteForceFailReason);
                    additional.Add(clientEvent.NextTryAntiBruteForceDT.AsDateTime());
                }
                else if (clientEvent.NextTryApproveCodeResendDT != 0)
                {
                    if (antiBruteForceFailReason == eAntiBruteForceFailReason.FAIL_BY_BLOCK)
                        additional.Add(antiBruteForceFailReason);
                    additional.Add(clientEvent.NextTryApproveCodeResendDT.AsDateTime());
                }
                else 
                {
                    // Only non-empty versions are added, required before recommended.
                    if (!verRequired.IsEmpty) additional.Add(verRequired);
                    if (!verRecommended.IsEmpty) additional.Add(verRecommended);
                }
                IResult error = TypesExt.CreateError(result.AsResultCode(), additional.ToArray());
                RaiseFailed(error);
            }
            else
            {
                phoneMask = clientEvent.PhoneNumberMask;
                NextStatus(OperationStatusEnum.Processing);
            }
            // The flag is set even after RaiseFailed, so the pending-status check still runs on
            // the failure path.
            isRegisterStarted = true;
            CheckContinueWithStatus();
        }

        void IEventHandler<eEventRequestStartResultApproveCode>.HandleEvent(eEventRequestStartResultApproveCode clientEvent)
        {
            int requestId = clientEvent.RequestId();
            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(requestId, RequestId));
            }
            else
            {
                NextStatus(OperationStatusEnum.ApproveCode);
            }
        }

        void IEventHandler<eEventResultApproveCode>.HandleEvent(eEventResultApproveCode clientEvent)
        {
            eApproveCodeResult result = clientEvent.Result();
            // A wrong code is stored with SetResult rather than RaiseFailed, so this path does not
            // finish the operation or raise Finish.
            if (!result.IsSuccess())
            {
                eAntiBruteForceFailReason antiBruteForceFailReason = clientEvent.AntiBruteForceFailReason();
                ulong nextTryDate = clientEvent.NextTryAvailableDateTime();

                // A zero retry time means none was given, so the error carries only the block
                // reason; otherwise the retry DateTime is appended after it.
                if (nextTryDate == 0)
                    SetResult(TypesExt.CreateError(result.AsResultCode(), antiBruteForceFailReason));
                else
                    SetResult(TypesExt.CreateError(result.AsResultCode(), antiBruteForceFailReason, nextTryDate.AsDateTime()));
            }
            isApproveCodeChecked = true;
            CheckContinueWithStatus();
        }

        void IEventHandler<eEventUpdateClientState>.HandleEvent(eEventUpdateClientState clientEvent)
        {
            // A state update is applied directly through ContinueWithStatus, without consulting
            // the pending flag.
            eClientState state = clientEvent.State();
            ContinueWithStatus(state);
        }

        void IEventHandler<eEventRequestStartResultAuthCheck>.HandleEvent(eEventRequestStartResultAuthCheck clientEvent)
        {
            int requestId = clientEvent.RequestId();
            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(requestId, RequestId));
            }
            else
            {
                NextStatus(OperationStatusEnum.AuthCheck);
            }
        }

        void IEventHandler<eEventResultAuthCheck>.HandleEvent(eEventResultAuthCheck clientEvent)
        {
            eAuthCheckResult result = clientEvent.Result();
            // This result is tested with IsFail, where the other results test IsSuccess.
            if (result.IsFail())
            {
                eAntiBruteForceFailReason abff_reason = clientEvent.AntiBruteForceFailReason();
                ulong nextTryDate = clientEvent.NextTryAvailableDateTime();

                if (nextTryDate == 0)
                    SetResult(TypesExt.CreateError(result.AsResultCode(), abff_reason));
                else
                    SetResult(TypesExt.CreateError(result.AsResultCode(), abff_reason, nextTryDate.AsDateTime()));
            }
            isAuthChecked = true;
            CheckContinueWithStatus();
        }

        void IEventHandler<eEventRequestStartResultAuthSet>.HandleEvent(eEventRequestStartResultAuthSet clientEvent)
        {
            int requestId = clientEvent.RequestId();
            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(requestId, RequestId));
            }
            else
            {
                NextStatus(OperationStatusEnum.AuthSet);
            }
        }

        void IEventHandler<eEventResultAuthSet>.HandleEvent(eEventResultAuthSet clientEvent)
        {
            eAuthSetResult result = clientEvent.Result();
            if (!result.IsSuccess())
            {
                // Unlike the check stages, a failed auth set ends the operation.
                RaiseFailed(TypesExt.CreateError(result.AsResultCode(), RequestId));
            }
            else
            {
                NextStatus(OperationStatusEnum.Processing);
            }
            isAuthChecked = true;
            CheckContinueWithStatus();
        }

        #endregion Process


        #region Raise Events (Succeed, Failed)

        private void RaiseSucceed()
        {
            AppVersion appVersionRequired = verRequired;
            AppVersion appVersionRecommended = verRecommended;
            // Either version may be AppVersion.Empty when the register-start result had none.
            IResult<AppVersion, AppVersion> info = TypesExt.CreateResult(appVersionRequired, appVersionRecommended);

            // The status becomes Successful before any callback runs, so handlers observe the
            // final status.
            NextStatus(OperationStatusEnum.Successful);

            // operationResult may be null, hence the conditional call; Finish is raised after the
            // result callback.
            operationResult?.Invoke(info);
            Finish?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseFailed(IResult error)
        {
            // Status and the stored finish error are set before anyone is notified.
            FailStatus();
            SetFinish(error);

            operationResult?.Invoke(error);
            Finish?.Invoke(this, EventArgs.Empty);
        }

        #endregion Raise Events (Succeed, Failed)



        private void CheckContinueWithStatus()
        {
            if (isStatusWaiting)
            {
                // The state is read from the underlying client at this moment rather than taken
                // from an event.
                eClientState state = client.Client.State();
                ContinueWithStatus(state);
                // Cleared after continuing, so one pending wait is consumed exactly once.
                isStatusWaiting = false;
            }
        }

        #region IDisposable

        public event EventHandler Finish;

        #endregion
    }
}
