namespace ClientAPI.StatusMachines
{
    using ClientAPI.Interfaces;
    using ClientTypes;
    using System;
    using System.Linq;
    using xClientAPI;

    /// <summary> Sets unconfirmed phone number to user </summary>
    internal class SmUserPhoneSet : ClientEventRouter, IStatusMachine, IEventHandler<eEventRequestStartResultUserPhoneSet>, IEventHandler<eEventResultUserPhoneNumberSet>
    {
        private readonly string login;
        private readonly string phone;

        /// <summary>
        /// The constructor rejects null, so this callback is always present.
        /// </summary>
        private readonly OperationResultHandler<UserSetResultEnum> userSetResult;


        // Ctor ------------------------------------------------------------------

        /// <summary>Public constructor for <see cref="SmUserPhoneSet"/></summary>
        /// <exception cref="System.ArgumentNullException">Value of <paramref name="login"/> or <paramref name="phone"/> is empty</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="userSetResult"/> is null</exception>
        public SmUserPhoneSet(RdClientImpl client, string login, string phone, OperationResultHandler<UserSetResultEnum> userSetResult) : base(client)
        {
            // ArgumentNullException is thrown both for a null string and for an empty one.
            if (string.IsNullOrEmpty(login))
                throw new ArgumentNullException(nameof(login), "User login can not be empty");

            if (string.IsNullOrEmpty(phone))
                throw new ArgumentNullException(nameof(phone), "User phone can not be empty");

            if (userSetResult == null)
                throw new ArgumentNullException(nameof(userSetResult));

            this.login = login;
            this.phone = phone;
            this.userSetResult = userSetResult;
        }

        // AsStateMachine --------------------------------------------------------
        public event EventHandler Finish;
        
		public override string ToString()
        {
            // The first 10 characters are always shown as asterisks, and only the remainder of the
            // phone number is appended. A 12-digit number shows ten asterisks followed by its last
            // two digits; a number of 10 characters or fewer shows only asterisks.
            const int hiddenLen = 10;
            var phoneMask = new string('*', hiddenLen) + new string(phone.Skip(hiddenLen).ToArray());

            return $"UserSet({login}, phoneMask:{phoneMask})";
        }


        void IStatusMachine.Start()
        {
            StartMethod(client.Client.UserPhoneNumberSet, login, phone);
        }

        // IEventHandler ---------------------------------------------------------
        void IEventHandler<eEventRequestStartResultUserPhoneSet>.HandleEvent(eEventRequestStartResultUserPhoneSet clientEvent)
        {
			int iRequestId = clientEvent.RequestId();
			if (!clientEvent.IsStarted())
			{
				// Undefined is used as the typed value of the error when the request fails to start.
				RaiseFailed(iRequestId.CreateError(RequestId).Cast(UserSetResultEnum.Undefined));
				return;
			}
			NextStatus(OperationStatusEnum.Started);
		}

		void IEventHandler<eEventResultUserPhoneNumberSet>.HandleEvent(eEventResultUserPhoneNumberSet clientEvent)
        {
			// A result that cannot be converted falls back to Undefined, and any value other than
			// Success is reported as a failure that carries that value.
			UserSetResultEnum UserSetResult = clientEvent.Result().ConvertEnumTo(UserSetResultEnum.Undefined);
			if (UserSetResult != UserSetResultEnum.Success)
				RaiseFailed(UserSetResult.CreateError(RequestId).Cast(UserSetResult));
			else
				RaiseSucceed(UserSetResult.CreateResult());
		}

		//  Service Methods ----------------------------------------------------------

		private void RaiseSucceed(IResult<UserSetResultEnum> result)
		{
			// Unlike RaiseFailed, SetFinish is not called on success.
			NextStatus(OperationStatusEnum.Successful);
			userSetResult?.Invoke(result); // report in a new way
			Finish?.Invoke(this, EventArgs.Empty); // raise operation finished
		}

		private void RaiseFailed(IResult<UserSetResultEnum> error)
		{
			FailStatus();
			SetFinish(error);
			userSetResult?.Invoke(error); // report in a new way
			Finish?.Invoke(this, EventArgs.Empty);
		}
	}
}
