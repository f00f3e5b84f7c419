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
            var prev = Result.IsError() ? Result : null;
            switch (state)
            {
                case eClientState.WAIT_APPROVE_CODE:
                    NextStatus(OperationStatusEnum.RequestedApproveCode);
                    Prompted(startCheckApproveCode(phoneMask, ApplyApproveCode, prev));
                    break;
                case eClientState.WAIT_AUTH_CHECK:
                    NextStatus(OperationStatusEnum.RequestedPassword);
                    Prompted(startCheckPassword(password => ApplyPassword(password, client.Client.AuthCheck), prev));
                    break;
                case eClientState.WAIT_AUTH_SET:
                    NextStatus(OperationStatusEnum.RequestedNewPassword);
                    Prompted(startSetPasswordHandler(password => ApplyPassword(password, client.Client.AuthSet)));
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

        private IResult ApplyApproveCode(IResult<string> approveCode)
        {
            if (approveCode.IsError())
            {
                Prompted(approveCode);
                return null;
            }
            isApproveCodeChecked = false;
            SetResult(RequestId.CreateResult());
            var started = StartMethod(client.Client.ApproveCode, approveCode.Value);
            isApproveCodeChecked = started.IsError();
            return started;
        }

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

        /// <summary>
        /// A prompt answered with an error (cancelled) logs the client out and ends the registration.
        /// </summary>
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
