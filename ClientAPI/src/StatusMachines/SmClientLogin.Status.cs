using ClientAPI.Interfaces;
using ClientTypes;
using xClientAPI;

namespace ClientAPI.StatusMachines
{
    /// <summary>
    /// The login flow by client state: the password when the client waits for it, a new one when the
    /// password is obsolete, then entered or failed. A state that arrives while a result is due waits for it.
    /// </summary>
    internal partial class SmClientLogin
    {
        void IStatusMachine.Start()
        {
            isAuthChecked = true;
            StartMethod(client.Client.LoginStart);
        }

        private void ContinueWithStatus(eClientState state)
        {
            if (IsDisposed)
            {
                return;
            }
            if (!isLoginStarted || !isAuthChecked)
            {
                isStatusWaiting = true;
                return;
            }
            if (IsAsked(state))
            {
                return;
            }
            switch (state)
            {
                case eClientState.WAIT_AUTH_CHECK:
                    NextStatus(OperationStatusEnum.RequestedPassword);
                    Prompted(startCheckPassword(password => Apply(password, client.Client.AuthCheck, pending => isAuthChecked = !pending, RaiseFailed), Result.IsError() ? Result : null), RaiseFailed);
                    break;
                case eClientState.WAIT_AUTH_SET:
                    NextStatus(OperationStatusEnum.RequestedNewPassword);
                    Prompted(startSetObsoletePassword(password => Apply(password, client.Client.AuthSet, pending => isAuthChecked = !pending, RaiseFailed)), RaiseFailed);
                    break;
                case eClientState.ENTERED:
                    RaiseSucceed();
                    break;
                case eClientState.READY_TO_ENTER:
                case eClientState.CONNECT_FAIL:
                    RaiseFailed(Result.IsError() ? Result : TypesExt.ErrConnectFail);
                    break;
            }
        }
    }
}
