using ClientAPI.Interfaces;
using ClientTypes;
using xClientAPI;

namespace ClientAPI.StatusMachines
{
    /// <summary>
    /// The registration flow by client state: the approve code texted to the user's phone, then the password
    /// of a user already registered elsewhere or a new one, then entered or failed. A state that arrives while
    /// a result is due waits for it.
    /// </summary>
    internal partial class SmClientRegister
    {
        void IStatusMachine.Start()
        {
            isApproveCodeChecked = true;
            isAuthChecked = true;
            StartMethod(client.Client.RegisterStart);
        }

        private void ContinueWithStatus(eClientState state)
        {
            if (IsDisposed)
            {
                return;
            }
            if (!isRegisterStarted || !isApproveCodeChecked || !isAuthChecked)
            {
                isStatusWaiting = true;
                return;
            }
            if (IsAsked(state))
            {
                return;
            }
            var prev = Result.IsError() ? Result : null;
            switch (state)
            {
                case eClientState.WAIT_APPROVE_CODE:
                    NextStatus(OperationStatusEnum.RequestedApproveCode);
                    Prompted(startCheckApproveCode(phoneMask, code => Apply(code, client.Client.ApproveCode, pending => isApproveCodeChecked = !pending, RaiseFailed), prev), RaiseFailed);
                    break;
                case eClientState.WAIT_AUTH_CHECK:
                    NextStatus(OperationStatusEnum.RequestedPassword);
                    Prompted(startCheckPassword(password => Apply(password, client.Client.AuthCheck, pending => isAuthChecked = !pending, RaiseFailed), prev), RaiseFailed);
                    break;
                case eClientState.WAIT_AUTH_SET:
                    NextStatus(OperationStatusEnum.RequestedNewPassword);
                    Prompted(startSetPasswordHandler(password => Apply(password, client.Client.AuthSet, pending => isAuthChecked = !pending, RaiseFailed)), RaiseFailed);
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
