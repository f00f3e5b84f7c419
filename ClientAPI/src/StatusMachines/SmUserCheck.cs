/*
 * Checks one user login with a single client request and reports the outcome as a
 * UserCheckResultEnum. Start sends UserCheck. A refused request fails with Undefined, while the
 * result event fails on a negative code and succeeds otherwise. Every outcome ends through
 * userCheckResult and then Finish.
 */
using System;
using System.Threading;
using NLog;
using ClientTypes;
using xClientAPI;
using ClientAPI.Interfaces;

namespace ClientAPI.StatusMachines
{
    internal class SmUserCheck : ClientEventRouter,
        IStatusMachine,
        IEventHandler<eEventRequestStartResultUserCheck>,
        IEventHandler<eEventResultUserCheck>
    {
        private readonly string userLogin;
        private readonly OperationResultHandler<UserCheckResultEnum> userCheckResult;

        public SmUserCheck(RdClientImpl client, string userLogin, OperationResultHandler<UserCheckResultEnum> userCheckResult)
            : base(client)
        {
            // Only null or empty logins are rejected; the format is not checked here.
            if (string.IsNullOrEmpty(userLogin)) throw new ArgumentException("'userLogin' must be a valid address", nameof(userLogin));

            this.userLogin = userLogin;
            this.userCheckResult = userCheckResult;
        }

        public event EventHandler Finish;

        public override string ToString()
        {
            return $"UserCheck({userLogin})";
        }

        void IStatusMachine.Start()
        {
            StartMethod(client.Client.UserCheck, userLogin);
        }

        void IEventHandler<eEventRequestStartResultUserCheck>.HandleEvent(eEventRequestStartResultUserCheck clientEvent)
        {
            var requestId = clientEvent.RequestId();
            // A request that did not start fails with Undefined, since no server answer will
            // follow.
            if (!clientEvent.IsStarted())
            {
                RaiseFailed(TypesExt.CreateError(requestId, RequestId).Cast(UserCheckResultEnum.Undefined));
                return;
            }

            NextStatus(OperationStatusEnum.Started);
        }
        void IEventHandler<eEventResultUserCheck>.HandleEvent(eEventResultUserCheck clientEvent)
        {
            var result = clientEvent.Result();
            // The raw code is converted with Undefined as the default, but the raw sign picks the
            // path: a negative code fails and carries its converted value, while zero or above
            // succeeds.
            var resultMessage = result.ConvertEnumTo(UserCheckResultEnum.Undefined);
            if (result < 0)
            {
                RaiseFailed(TypesExt.CreateError(resultMessage, RequestId).Cast(resultMessage));
                return;
            }

            RaiseSucceed(TypesExt.CreateResult(resultMessage));
        }

        /// <summary>
        /// The error is typed to UserCheckResultEnum, so the callback receives a value even on
        /// failure.
        /// </summary>
        private void RaiseFailed(IResult<UserCheckResultEnum> error)
        {
            FailStatus();
            SetFinish(error);

            userCheckResult?.Invoke(error);
            Interlocked.CompareExchange(ref Finish, null, null)?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseSucceed(IResult<UserCheckResultEnum> result)
        {
            NextStatus(OperationStatusEnum.Successful);
            // Unlike the other machines here, success also stores the result through SetFinish
            // before the callback runs.
            SetFinish(result);

            userCheckResult?.Invoke(result);
            Interlocked.CompareExchange(ref Finish, null, null)?.Invoke(this, EventArgs.Empty);
        }
    }
}
