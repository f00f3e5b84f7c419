namespace ClientAPI.StatusMachines
{
	using ClientAPI.Interfaces;
	using ClientTypes;
	using xClientAPI;

	/// <summary>
	/// The restore flow by client state: once the client waits for the password it asks for a restore, then
	/// the approve code texted to the user's phone, then a new password, then entered or failed. A state that
	/// arrives while a result is due waits for it.
	/// </summary>
	internal partial class SmClientAuthRestore
	{
		void IStatusMachine.Start()
		{
			isRestoreStart = true;
			isApproveCheck = true;
			isAuthSet = true;
			StartMethod(client.Client.LoginStart);
		}

		private void ContinueWithStatus(eClientState clientState)
		{
			if (IsDisposed)
				return;
			if (!isLoginStart || !isRestoreStart || !isApproveCheck || !isAuthSet)
			{
				isStatusWait = true;
				return;
			}
			IResult prev = Result.IsError() ? Result : null;
			switch (clientState)
			{
				case eClientState.WAIT_AUTH_CHECK:
					isRestoreStart = false;
					IResult restoreStarted = StartMethod(client.Client.AuthRestoreStart);
					if (restoreStarted.IsError())
						RaiseFailed(restoreStarted);
					break;
				case eClientState.WAIT_APPROVE_CODE:
					NextStatus(OperationStatusEnum.RequestedApproveCode);
					Prompted(startCheckApproveCode(restorePhoneHint, code => Apply(code, client.Client.ApproveCode, pending => isApproveCheck = !pending), prev));
					break;
				case eClientState.WAIT_AUTH_SET:
					NextStatus(OperationStatusEnum.RequestedNewPassword);
					Prompted(startSetPasswordHandler(password => Apply(password, client.Client.AuthSet, pending => isAuthSet = !pending)));
					break;
				case eClientState.ENTERED:
					RaiseSucceed();
					break;
				case eClientState.READY_TO_ENTER:
				case eClientState.CONNECT_FAIL:
					RaiseFailed(prev ?? TypesExt.ErrConnectFail);
					break;
			}
		}

		/// <summary>Starts the step with the code or password the user gave; pending tells whether its result is due.</summary>
		private IResult Apply(IResult<string> value, StartMethodDelegate<string> method, System.Action<bool> pending)
		{
			if (value.IsError())
			{
				Prompted(value);
				return null;
			}
			pending(true);
			SetResult(RequestId.CreateResult());
			IResult started = StartMethod(method, value.Value);
			pending(!started.IsError());
			return started;
		}

		/// <summary>A prompt answered with an error (cancelled) logs the client out and ends the restore.</summary>
		private void Prompted(IResult prompted)
		{
			if (prompted.IsError())
			{
				client.Client.Logout();
				RaiseFailed(prompted);
			}
		}
	}
}
