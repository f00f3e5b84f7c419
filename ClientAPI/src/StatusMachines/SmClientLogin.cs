/*
 * Tracks a login from the client's events until it succeeds or fails. The LoginStart result
 * records the required and recommended versions, then either fails or moves to Processing.
 * AuthCheck and AuthSet request-start and result events follow the same accept-or-fail pattern.
 * After the LoginStart, AuthCheck and AuthSet results a flag is set and CheckContinueWithStatus
 * may re-read the client state and pass it to ContinueWithStatus, which client state updates also
 * reach directly. SmClientLogout, declared alongside, starts Logout and finishes as soon as the
 * client reports whether that request started.
 */
using System;
using System.Threading;
using ClientTypes;
using xClientAPI;
using ClientAPI.Interfaces;

namespace ClientAPI.StatusMachines
{
    internal partial class SmClientLogin : ClientEventRouter,
        IStatusMachine,
        IEventHandler<eEventRequestStartResultLogin>,

        IEventHandler<eEventResultLoginStart>,
        IEventHandler<eEventUpdateClientState>,
        IEventHandler<eEventRequestStartResultAuthCheck>,
        IEventHandler<eEventResultAuthCheck>,
        IEventHandler<eEventRequestStartResultAuthSet>,
        IEventHandler<eEventResultAuthSet>
    {
        private readonly StartCheckPasswordHandler startCheckPassword;
        /// <summary>
        /// May be null; when it is, an AuthCheck answer saying the password is obsolete fails the
        /// login instead of going on.
        /// </summary>
        private readonly StartSetPasswordHandler startSetObsoletePassword;
        private readonly OperationResultHandler operationResult;

        /// <summary>
        /// Only startCheckPassword is checked for null; the set-password handler and
        /// operationResult are optional.
        /// </summary>
        public SmClientLogin(RdClientImpl client
            , StartCheckPasswordHandler startCheckPassword
            , StartSetPasswordHandler startSetPasswordHandler
            , OperationResultHandler operationResult)
                : base(client)
        {
            if (startCheckPassword == null) throw new ArgumentNullException(nameof(startCheckPassword));

            this.startCheckPassword = startCheckPassword;
            this.startSetObsoletePassword = startSetPasswordHandler;
            this.operationResult = operationResult;
        }

        public event EventHandler Finish;

        public override string ToString()
        {
            return "Login";
        }

        /// <summary>
        /// A refused login request fails with an error built from both request ids.
        /// </summary>
        void IEventHandler<eEventRequestStartResultLogin>.HandleEvent(eEventRequestStartResultLogin clientEvent)
        {
            var requestId = clientEvent.RequestId();
            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(requestId, RequestId));
                return;
            }

            NextStatus(OperationStatusEnum.Started);
        }

        void IEventHandler<eEventResultLoginStart>.HandleEvent(eEventResultLoginStart clientEvent)
        {
            // Missing versions become AppVersion.Empty, so later checks use IsEmpty rather than
            // null. They are stored before the result check, so both the success and failure paths
            // see them.
            verRequired = clientEvent.VersionRequired != null ? new AppVersion(clientEvent.VersionRequired) : AppVersion.Empty;
            verRecommended = clientEvent.VersionRecommended != null ? new AppVersion(clientEvent.VersionRecommended) : AppVersion.Empty;

            var result = clientEvent.Result;
            if (!result.IsSuccess())
            {
                IResult error;
                var nextTryAvailableDateTime = clientEvent.NextTryDT;
                // With no next-try time, versions are attached to the error only if at least one
                // was sent; for example, both null gives an error with just the result code.
                if (nextTryAvailableDateTime == 0)
                {
                    error = verRequired.IsEmpty && verRecommended.IsEmpty
                        ? TypesExt.CreateError(result.AsResultCode())
                        : TypesExt.CreateError(result.AsResultCode(), verRequired, verRecommended);
                }
                else
                {
                    // With a next-try time, the reason is included only when it is FAIL_BY_BLOCK;
                    // any other reason yields an error with just the code and the time.
                    var antiBruteForceFailReason = clientEvent.AntiBruteForceFailReason;
                    error = (antiBruteForceFailReason == eAntiBruteForceFailReason.FAIL_BY_BLOCK)
                        ? TypesExt.CreateError(result.AsResultCode(), antiBruteForceFailReason, nextTryAvailableDateTime.AsDateTime())
                        : TypesExt.CreateError(result.AsResultCode(), nextTryAvailableDateTime.AsDateTime());
                }
                RaiseFailed(error);
            }
            else
            {
                NextStatus(OperationStatusEnum.Processing);
            }
            // Set on both paths, so CheckContinueWithStatus runs whether or not the login failed.
            isLoginStarted = true;
            CheckContinueWithStatus();
        }

        /// <summary>
        /// Every client state update is passed straight on, without the isStatusWaiting check.
        /// </summary>
        void IEventHandler<eEventUpdateClientState>.HandleEvent(eEventUpdateClientState clientEvent)
        {
            var state = clientEvent.State();
            ContinueWithStatus(state);
        }

        void IEventHandler<eEventRequestStartResultAuthCheck>.HandleEvent(eEventRequestStartResultAuthCheck clientEvent)
        {
            var requestId = clientEvent.RequestId();
            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(requestId, RequestId));
                return;
            }

            NextStatus(OperationStatusEnum.AuthCheck);
        }

        void IEventHandler<eEventResultAuthCheck>.HandleEvent(eEventResultAuthCheck clientEvent)
        {
            var resultMessage = clientEvent.Result();
            // A failed check is stored with SetResult rather than ending the machine through
            // RaiseFailed; the error carries the anti-brute-force reason and, if the time is
            // nonzero, the next-try time.
            if (resultMessage.IsFail())
            {
                var antiBruteForceFailReason = clientEvent.AntiBruteForceFailReason();
                var nextTryAvailableDateTime = clientEvent.NextTryAvailableDateTime();
                if (nextTryAvailableDateTime == 0)
                {
                    SetResult(TypesExt.CreateError(resultMessage.AsResultCode(), antiBruteForceFailReason));
                }
                else
                {
                    SetResult(TypesExt.CreateError(resultMessage.AsResultCode(), antiBruteForceFailReason, nextTryAvailableDateTime.AsDateTime()));
                }
            }
            else if (resultMessage == eAuthCheckResult.SUCCESS_WITH_AUTH_OBSOLETE
                && startSetObsoletePassword == null)
            {
                RaiseFailed(TypesExt.CreateError("Password is Obsolete. Please use login with posibility to set obsolete password."));
            }
            else
            {
                // Any other answer, including an obsolete password when a handler exists, is
                // stored as the result.
                SetResult(TypesExt.CreateResult(resultMessage));
            }
            isAuthChecked = true;
            CheckContinueWithStatus();
        }

        void IEventHandler<eEventRequestStartResultAuthSet>.HandleEvent(eEventRequestStartResultAuthSet clientEvent)
        {
            var requestId = clientEvent.RequestId();
            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(requestId, RequestId));
                return;
            }

            NextStatus(OperationStatusEnum.AuthSet);
        }

        void IEventHandler<eEventResultAuthSet>.HandleEvent(eEventResultAuthSet clientEvent)
        {
            var result = clientEvent.Result();
            if (!result.IsSuccess())
            {
                // This error also carries RequestId alongside the result code.
                RaiseFailed(TypesExt.CreateError(result.AsResultCode(), RequestId));
            }
            else
            {
                NextStatus(OperationStatusEnum.Processing);
            }
            // AuthSet reuses isAuthChecked, so a finished password set counts as the auth step
            // being done.
            isAuthChecked = true;
            CheckContinueWithStatus();
        }

        private void RaiseSucceed()
        {
            // The success result carries the versions from LoginStart, which may be
            // AppVersion.Empty.
            var result = TypesExt.CreateResult(verRequired, verRecommended);
            NextStatus(OperationStatusEnum.Successful);

            operationResult?.Invoke(result);
            Interlocked.CompareExchange(ref Finish, null, null)?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseFailed(IResult error)
        {
            // A result that is not an error is rejected: an exception built from its error code is
            // thrown before any status changes.
            if (!error.IsError())
                throw error.ErrorCode
                    .CreateException("Unknown reason for failed");

            FailStatus();
            SetFinish(error);
            operationResult?.Invoke(error);
            Interlocked.CompareExchange(ref Finish, null, null)?.Invoke(this, EventArgs.Empty);
        }

        private void CheckContinueWithStatus()
        {
            // When a status check is pending, the current state is read from the client and
            // handled, and only then is the flag cleared.
            if (isStatusWaiting)
            {
                var state = client.Client.State();
                ContinueWithStatus(state);
                isStatusWaiting = false;
            }
        }

        /// <summary>
        /// Pending-status flag that CheckContinueWithStatus reads and clears.
        /// </summary>
        private bool isStatusWaiting;
        /// <summary>
        /// Set once a LoginStart result arrives, whether it succeeded or failed.
        /// </summary>
        private bool isLoginStarted;
        /// <summary>
        /// Set when an AuthCheck or AuthSet result arrives.
        /// </summary>
        private bool isAuthChecked;
        /// <summary>
        /// Versions from the LoginStart result; unset until that result arrives.
        /// </summary>
        private AppVersion verRequired, verRecommended;
    }

    /// <summary>
    /// Logs out with a single request; the machine ends once the client says whether that request
    /// started.
    /// </summary>
    internal class SmClientLogout : ClientEventRouter,
        IStatusMachine,
        IEventHandler<eEventRequestStartResultLogout>
    {
        private readonly OperationResultHandler operationResult;

        public SmClientLogout(RdClientImpl client
            , OperationResultHandler operationResult)
                : base(client)
        {
            this.operationResult = operationResult;
        }

        public event EventHandler Finish;

        public override string ToString()
        {
            return "Logout";
        }

        /// <summary>
        /// The status is not moved before the call; the request-start event decides the outcome.
        /// </summary>
        void IStatusMachine.Start()
        {
            StartMethod(client.Client.Logout);
        }

        void IEventHandler<eEventRequestStartResultLogout>.HandleEvent(eEventRequestStartResultLogout clientEvent)
        {
            // RaiseFinished follows either way, so Finish fires after this one event; a refused
            // request stores an error built from both request ids.
            var requestId = clientEvent.RequestId();
            if (!clientEvent.IsStarted())
            {
                FailStatus();
                SetFinish(TypesExt.CreateError(requestId, RequestId));
            }
            else
            {
                NextStatus(OperationStatusEnum.Started);
            }
            RaiseFinished();
        }

        /// <summary>
        /// Reports the stored Result only when it is an error and null otherwise, then raises
        /// Finish.
        /// </summary>
        private void RaiseFinished()
        {
            if (Result.IsError())
            {
                operationResult?.Invoke(Result);
            }
            else
            {
                operationResult?.Invoke(null);
            }
            Interlocked.CompareExchange(ref Finish, null, null)?.Invoke(this, EventArgs.Empty);
        }
    }
}
