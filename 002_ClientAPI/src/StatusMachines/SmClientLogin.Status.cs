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
            switch (state)
            {
                case eClientState.WAIT_AUTH_CHECK:
                    NextStatus(OperationStatusEnum.RequestedPassword);
                    Prompted(startCheckPassword(password => ApplyPassword(password, client.Client.AuthCheck), Result.IsError() ? Result : null));
                    break;
                case eClientState.WAIT_AUTH_SET:
                    NextStatus(OperationStatusEnum.RequestedNewPassword);
                    Prompted(startSetObsoletePassword(password => ApplyPassword(password, client.Client.AuthSet)));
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

        /// <summary>
        /// Checks or sets the password the user gave; a cancelled prompt logs the client out and ends the login.
        /// </summary>
        private IResult ApplyPassword(IResult<string> password, StartMethodDelegate<string> method)
        {
            if (password.IsError())
            {
                Prompted(password);
                return null;
            }
            isAuthChecked = false;
            SetResult(RequestId.CreateResult());
            var started = StartMethod(method, password.Value);
            isAuthChecked = started.IsError();
            return started;
        }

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
