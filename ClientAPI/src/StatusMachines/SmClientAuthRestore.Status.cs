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
			if (IsAsked(clientState))
				return;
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
					Prompted(startCheckApproveCode(restorePhoneHint, code => Apply(code, client.Client.ApproveCode, pending => isApproveCheck = !pending, RaiseFailed), prev), RaiseFailed);
					break;
				case eClientState.WAIT_AUTH_SET:
					NextStatus(OperationStatusEnum.RequestedNewPassword);
					Prompted(startSetPasswordHandler(password => Apply(password, client.Client.AuthSet, pending => isAuthSet = !pending, RaiseFailed)), RaiseFailed);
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
	}
}
