/*
 * Runs a password change as a chain of prompts and client requests. Start asks the caller for the
 * current password through startCheckPassword, and the callback ApplyPassword sends it with
 * AuthChangeStart. The client then answers through the event handlers: an accepted request moves
 * the status to Started, and a successful AuthChangeStart result prompts for the new password,
 * whose callback sends AuthSet. A successful AuthSet result ends in RaiseSucceed, while failures
 * found along the way end in RaiseFailed. Both report through operationResult and then Finish.
 */
using System;
using System.Threading;
using NLog;
using ClientTypes;
using xClientAPI;
using ClientAPI.Interfaces;

namespace ClientAPI.StatusMachines
{
    internal class SmClientAuthChange : ClientEventRouter,
        IStatusMachine,
        IEventHandler<eEventRequestStartResultAuthChangeStart>,
        IEventHandler<eEventResultAuthChangeStart>,
        IEventHandler<eEventRequestStartResultAuthSet>,
        IEventHandler<eEventResultAuthSet>
    {
        /// <summary>
        /// Prompt for the current password, given ApplyPassword as the callback that receives the
        /// answer.
        /// </summary>
        private readonly StartCheckPasswordHandler startCheckPassword;
        /// <summary>
        /// Prompt for the new password, asked only after the client accepts AuthChangeStart.
        /// </summary>
        private readonly StartSetPasswordHandler startSetPassword;
        /// <summary>
        /// Optional; receives null on success and the error on failure.
        /// </summary>
        private readonly OperationResultHandler operationResult;

        /// <summary>
        /// Both prompt handlers are required; operationResult may be null and is always invoked
        /// with ?.
        /// </summary>
        public SmClientAuthChange(RdClientImpl client
            , StartCheckPasswordHandler startCheckPassword
            , StartSetPasswordHandler startSetPassword
            , OperationResultHandler operationResult)
                : base(client)
        {
            if (startCheckPassword == null) throw new ArgumentNullException(nameof(startCheckPassword));
            if (startSetPassword == null) throw new ArgumentNullException(nameof(startSetPassword));

            this.startCheckPassword = startCheckPassword;
            this.startSetPassword = startSetPassword;
            this.operationResult = operationResult;
        }

        public event EventHandler Finish;

        public override string ToString()
        {
            return "AuthChange";
        }

        /// <summary>
        /// The status is set to RequestedPassword before prompting, so it is already in place if
        /// the handler calls ApplyPassword synchronously. A prompt that itself returns an error
        /// fails the change at once.
        /// </summary>
        void IStatusMachine.Start()
        {
            NextStatus(OperationStatusEnum.RequestedPassword);
            var prompted = startCheckPassword(ApplyPassword);
            if (prompted.IsError())
            {
                RaiseFailed(prompted);
            }
        }

        /// <summary>
        /// Checks the current password the user gave; a cancelled prompt ends the change.
        /// </summary>
        private IResult ApplyPassword(IResult<string> password)
        {
            // An error from the prompt is passed on without calling AuthChangeStart; either kind
            // of error fails the machine, and the result is returned to the prompt.
            var started = password.IsError() ? password : StartMethod(client.Client.AuthChangeStart, password.Value);
            if (started.IsError())
            {
                RaiseFailed(started);
            }
            return started;
        }

        /// <summary>
        /// Asks for the new password; a cancelled prompt drops the change the client started.
        /// </summary>
        private void StartSettinPassword(StartSetPasswordHandler startSetPassword)
        {
            NextStatus(OperationStatusEnum.RequestedNewPassword);
            // The callback cancels the client-side change through Cancelled when the answer is an
            // error; otherwise it sends the new password with AuthSet and returns that start
            // result to the prompt.
            var prompted = startSetPassword(password => password.IsError() ? Cancelled(password) : StartMethod(client.Client.AuthSet, password.Value));
            if (prompted.IsError())
            {
                Cancelled(prompted);
            }
        }

        /// <summary>
        /// Tells the client to drop the change, fails the machine with the given error and returns
        /// null to the prompt that called it.
        /// </summary>
        private IResult Cancelled(IResult error)
        {
            client.Client.AuthChangeCancel();
            RaiseFailed(error);
            return null;
        }

        /// <summary>
        /// Says whether AuthChangeStart was accepted as a request; a refusal fails with an error
        /// built from the event's request id and this machine's own.
        /// </summary>
        void IEventHandler<eEventRequestStartResultAuthChangeStart>.HandleEvent(eEventRequestStartResultAuthChangeStart clientEvent)
        {
            var requestId = clientEvent.RequestId();
            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(requestId, RequestId));
                return;
            }

            NextStatus(OperationStatusEnum.Started);
        }
        void IEventHandler<eEventResultAuthChangeStart>.HandleEvent(eEventResultAuthChangeStart clientEvent)
        {
            var result = clientEvent.Result();
            if (!result.IsSuccess())
            {
                var antiBruteForceFailReason = clientEvent.AntiBruteForceFailReason();
                var nextTryAvailableDateTime = clientEvent.NextTryAvailableDateTime();
                // Zero means no next-try time was given, so the error carries only the
                // anti-brute-force reason; otherwise the time is converted and added.
                if (nextTryAvailableDateTime == 0)
                {
                    RaiseFailed(TypesExt.CreateError(result.AsResultCode(), antiBruteForceFailReason));
                }
                else
                {
                    RaiseFailed(TypesExt.CreateError(result.AsResultCode(), antiBruteForceFailReason, nextTryAvailableDateTime.AsDateTime()));
                }
                return;
            }

            // The current password was accepted, so the machine moves on to asking for the new
            // one.
            StartSettinPassword(startSetPassword);
        }

        /// <summary>
        /// Same accept-or-fail check as for AuthChangeStart, moving to the AuthSet status.
        /// </summary>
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
        /// <summary>
        /// The final answer, and the only place where the change can succeed.
        /// </summary>
        void IEventHandler<eEventResultAuthSet>.HandleEvent(eEventResultAuthSet clientEvent)
        {
            var result = clientEvent.Result();
            if (!result.IsSuccess())
            {
                RaiseFailed(TypesExt.CreateError(result.AsResultCode()));
                return;
            }

            RaiseSucceed();
        }

        private void RaiseSucceed()
        {
            NextStatus(OperationStatusEnum.Successful);

            operationResult?.Invoke(null);
            // Comparing with null and writing null leaves Finish unchanged, so this reads the
            // delegate once and both the null check and the call use that one value.
            Interlocked.CompareExchange(ref Finish, null, null)?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The failed status and the error are recorded through SetFinish before operationResult
        /// and then Finish subscribers are notified.
        /// </summary>
        private void RaiseFailed(IResult error)
        {
            FailStatus();
            SetFinish(error);

            operationResult?.Invoke(error);
            Interlocked.CompareExchange(ref Finish, null, null)?.Invoke(this, EventArgs.Empty);
        }
    }
}
