/*
 * Drives a pane where the user changes the password of one account through the add-in's client for
 * that account. Enter or the button runs local validation, then either starts a change on the
 * client or answers the client's pending request for the old password. The client calls back three
 * times: CheckOldPassword asks for the old password (again after a rejected one), SetNewPassword
 * asks for the new one, and OperationResult reports the outcome. The pending old-password handler
 * and the validated old password live in fields between these callbacks, and isCancelled, set on
 * dispose, stops late callbacks from touching the pane.
 */
using ControlsLibrary;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary.Controls;

namespace Outlook2016AddIn.PaneControls
{
    public partial class SpAccountChangePassword : SpBasePane, IChainedPane, IInitablePane<IAccountInfo>, IClientEventsListener, IComparable<IAccountInfo>
    {
        private IAccountInfo accountInfo;
        /// <summary>
        /// Old password taken at validation; it is emptied as soon as it is handed to the client,
        /// so a retry needs fresh input.
        /// </summary>
        private string password;
        private bool isCancelled;
        /// <summary>
        /// Set while the client waits for the old password, so the next Enter answers it directly
        /// instead of starting a new change.
        /// </summary>
        private ApplyPasswordHandler applyCheckPassword;
        int IChainedPane.PrevIndex { get; set; }

        public SpAccountChangePassword()
        {
            InitializeComponent();
            OnCustomDesigner();

            // Registers the pane for client events; Dispose removes it again.
            Globals.ThisAddIn.UpdatableList.Add(this);
        }

        void IInitablePane.Init()
        {
        }

        void IInitablePane<IAccountInfo>.Init(IAccountInfo args)
        {
            accountInfo = args;
            AccountInfoChanged();
        }

        /// <summary>
        /// Only equality matters: 0 for the same account, -1 for any other, never a positive value.
        /// </summary>
        int IComparable<IAccountInfo>.CompareTo(IAccountInfo arg)
        {
            return (accountInfo.EqualTo(arg)) ? 0 : -1;
        }

        /// <summary>
        /// Events for other accounts are ignored; for this one the newer info replaces the stored
        /// copy before the controls are refreshed.
        /// </summary>
        void IClientEventsListener.StateChanged(IAccountInfo info)
        {
            if (info != null && info.EqualTo(accountInfo))
            {
                accountInfo = info;
                ((IClientEventsListener) this).StateChanged();
            }
        }

        void IClientEventsListener.StateChanged()
        {
            // Controls become editable only while the client is Connected, applied after a short
            // deferral of 10.
            var isEntered = accountInfo.ClientState == ClientStateEnum.Connected;
            this.DeferredInvoke(() => AdjustControls(isEntered), 10);
        }

        void IClientEventsListener.InfoChanged(IClientInfo info)
        {
        }

        public override System.Collections.Generic.IEnumerable<Control> GetScalableChilds()
        {
            return new Control[] { lblAccountTitle };
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Enter starts the change but is still passed to the base handler afterwards.
            if (keyData == Keys.Enter)
            {
                EnterClick();
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void btnChange_Click(object sender, EventArgs e)
        {
            // After a cancel the button only closes the pane.
            if (isCancelled)
            {
                Globals.ThisAddIn.PaneManager.ClosePane(this);
                return;
            }

            EnterClick();
        }

        protected override Control DefaultFocused { get { return txtOldPassword; } }

        protected override void OnCustomDesigner()
        {
            lblAccountTitle.Font = SettingsManager.Font_H2Semibold;
            lblErrorMessage.ForeColor = SettingsManager.Clr_Theme_Text_Error;
            base.OnCustomDesigner();
        }

        #region Private Methods

        private void ShowError(IResult error)
        {
            MessageHelper.ShowError(lblErrorMessage, error);
        }

        /// <summary>
        /// Unlike the IResult overload, this one also re-enables the inputs, so each validation
        /// failure leaves the form editable.
        /// </summary>
        private void ShowError(string message)
        {
            MessageHelper.ShowError(lblErrorMessage, message);
            AdjustControls(true);
        }

        #region AccountInfo Mehtods

        /// <summary>
        /// Resets the form for a new account: all three boxes emptied, an empty message shown,
        /// which also re-enables the inputs, and the account name displayed.
        /// </summary>
        private void AccountInfoChanged()
        {
            txtOldPassword.Text = string.Empty;
            txtNewPassword.Text = string.Empty;
            txtConfirmPassword.Text = string.Empty;

            ShowError(string.Empty);

            lblAccount.Text = accountInfo.Account;
        }

        #endregion

        #region Interactive Methods

        private void EnterClick()
        {
            if (!PridetiaValidate())
            {
                return;
            }

            // Inputs stay disabled until a callback or an error re-enables them.
            AdjustControls(false);

            if (applyCheckPassword != null)
            {
                // The client is already waiting, for example after a rejected old password, so the
                // new entry goes straight to its handler.
                var result = password.CreateResult();
                password = string.Empty;
                applyCheckPassword(result);
            }
            else
            {
                BeginChanging();
            }
        }

        private void CancelClick(bool forceLogout)
        {
            // With forceLogout the account's client is also logged out; Dispose passes false, so
            // closing the pane only cancels.
            isCancelled = true;
            if (forceLogout)
            {
                var key = accountInfo.GetKey();
                KeyValuePair<IAccountInfo, IRdClient> pair;
                if (Globals.ThisAddIn.Clients.TryGetValue(key, out pair))
                {
                    pair.Value.Logout(null);
                }
            }
        }

        #region Pridetia Type
        /// <summary>
        /// Checks run in order and stop at the first failure, focusing the offending box:
        /// connection, non-empty old password, non-empty new password, complexity, then
        /// confirmation match.
        /// </summary>
        private bool PridetiaValidate()
        {
            if (accountInfo.ClientState != ClientStateEnum.Connected)
            {
                ShowError(Resources.Err_CONNECT_FAIL);
                return false;
            }

            password = txtOldPassword.Text;
            if (string.IsNullOrEmpty(password))
            {
                ShowError(Resources.Err_EMPTY_PASSWORD);
                txtOldPassword.Focus();
                return false;
            }

            var new_password = txtNewPassword.Text;
            if (string.IsNullOrEmpty(new_password))
            {
                ShowError(Resources.Err_EMPTY_NEW_PASSWORD);
                txtNewPassword.Focus();
                return false;
            }
            if (!new_password.CheckNewPasswordComplexity())
            {
                // Complexity failure uses a plain text message rather than ShowError, so it does
                // not call AdjustControls.
                MessageHelper.ShowTextPrimary(lblErrorMessage, "MsgNewPasswordComplexity");
                txtNewPassword.Focus();
                return false;
            }

            var confirmPassword = txtConfirmPassword.Text;
            if (new_password != confirmPassword)
            {
                ShowError(Resources.Err_PASSWORDS_NOT_MATCH);
                txtConfirmPassword.Focus();
                return false;
            }

            return true;
        }

        #endregion

        #region Backend

        private void BeginChanging()
        {
            AdjustControls(false);

            var key = accountInfo.GetKey();
            KeyValuePair<IAccountInfo, IRdClient> pair;
            // The client is looked up by the account key; without one, or when it is not
            // Connected, the change is not started.
            if (!Globals.ThisAddIn.Clients.TryGetValue(key, out pair))
            {
                ShowError("Client not found");
                return;
            }
            if (accountInfo.ClientState != ClientStateEnum.Connected)
            {
                ShowError("Client state must be Entered");
                return;
            }

            // Hands the client the three callbacks that run the exchange; results arrive through
            // them, not from this call.
            pair.Value.ChangePassword(CheckOldPassword, SetNewPassword, OperationResult);
        }

        private IResult CheckOldPassword(ApplyPasswordHandler checkPassword, IResult prev = null)
        {
            // Re-enables the form and shows either the previous rejection or a waiting message
            // before any answer is sent.
            AdjustControls(prev);
            if (isCancelled)
            {
                // A disposed pane answers with a cancellation error instead of waiting for input.
                return TypesExt.ErrCancelled.Cast<string>();
            }

            applyCheckPassword = checkPassword;

            // On the first request the password validated in EnterClick is sent at once; on later
            // requests it is already empty, so the pane waits for the user.
            if (!string.IsNullOrEmpty(password))
            {
                var result = password.CreateResult(); // 1st attempt by client
                password = string.Empty;
                applyCheckPassword(result);
            }

            return null;
        }

        private void AdjustControls(IResult prev)
        {
            // Client callbacks may arrive off the UI thread, so the update is marshalled with
            // Invoke.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => AdjustControls(prev)));
            }
            else
            {
                AdjustControls(true);
                if (prev.IsError())
                {
                    ShowError(prev);
                    // A rejected old password is cleared so the user must type it again.
                    txtOldPassword.Text = string.Empty;
                }
                else
                {
                    MessageHelper.ShowTextPrimary(lblErrorMessage, "MsgWaitChecking");
                }
            }
        }

        private void AdjustControls(bool enabled)
        {
            txtOldPassword.Enabled = enabled;
            txtNewPassword.Enabled = enabled;
            txtConfirmPassword.Enabled = enabled;
            btnChange.Enabled = enabled;
        }

        private IResult SetNewPassword(ApplyPasswordHandler setPasswordHandler)
        {
            // Reads the new password straight from the box at the moment the client asks.
            setPasswordHandler(txtNewPassword.Text.CreateResult());
            return null;
        }

        private void OperationResult(IResult error)
        {
            // Cleared first so a later Enter starts a fresh change instead of answering a finished
            // one.
            applyCheckPassword = null;

            this.RunInvokedAction(() =>
            {
                if (error.IsError())
                {
                    // Errors after cancellation are dropped, since the pane is being closed.
                    if (!isCancelled)
                    {
                        ShowError(error);
                        AdjustControls(true);
                        txtOldPassword.Text = string.Empty;
                        if (!txtOldPassword.Focused && txtOldPassword.CanFocus)
                            txtOldPassword.Focus();
                    }
                }
                else
                {
                    MessageHelper.ShowText(lblErrorMessage, SettingsManager.Clr_Secured_Background, "MsgNewPassword");
                    // On success the form stays disabled and the pane closes itself after a delay
                    // of 2000 so the message can be read.
                    AdjustControls(false);
                    this.DeferredInvoke(() =>
                    {
                        Globals.ThisAddIn.PaneManager.ClosePane(this);
                    }, 2000);
                }
            });
        }
        #endregion

        #endregion

        #endregion

        #region Controls event procesing

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }

                // Marks the pane cancelled before teardown so pending client callbacks see
                // isCancelled.
                if (!IsDisposed)
                {
                    CancelClick(false);
                }

                Globals.ThisAddIn.UpdatableList.Remove(this);
            }

            base.Dispose(disposing);
        }

        #endregion

    }
}
