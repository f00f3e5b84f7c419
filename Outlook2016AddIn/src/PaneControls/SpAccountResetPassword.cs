/*
 * Runs a password reset for one account. Init stores the account and calls BeginRestore, which
 * asks the add-in to log the account out; once the client reports LoggedOut, it starts the
 * client's Restore with three callbacks. StartCheckApproveCode receives the phone hint and a code
 * handler, EnterClick validates the form and passes the code to that handler, StartSetPassword
 * passes the stored password, and OperationResult ends the flow. The callbacks and the UI share
 * phoneHint, prevError, operationStarted and the handler field. OnCustomDesigner redraws the form
 * from that state, and callbacks run it on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using ClientTypes;
using Outlook2016AddIn.Utils;
using Outlook2016AddIn.Helpers;

namespace Outlook2016AddIn.PaneControls
{
    public class SpAccountResetPassword: SpBasePane, IChainedPane, IInitablePane<IAccountInfo>, IClientEventsListener, IComparable<IAccountInfo>
    {
        private IAccountInfo accountInfo;
        /// <summary>
        /// True from the moment the client's Restore is started until OperationResult arrives;
        /// OnCustomDesigner uses it to decide whether the input controls are enabled.
        /// </summary>
        private bool operationStarted;

        public SpAccountResetPassword()
        {
            InitializeComponent();
            OnCustomDesigner();

            // Registers the pane in the add-in's update list; Dispose removes it again, so the two
            // must stay paired.
            Globals.ThisAddIn.UpdatableList.Add(this);

            lblErrorMessage.Visible = false;
            // An empty context menu replaces the label's default one.
            lblErrorMessage.ContextMenu = new ContextMenu();
        }

        #region IChainedPane

        int IChainedPane.PrevIndex
        {
            get;
            set;
        }

        protected override void OnCustomDesigner()
        {
            // Input boxes take the pane width minus 20, but never less than 180: a 300-wide pane
            // gives 280, a 150-wide pane gives 180.
            int controlsWidth = Width < 200 ? (180) : (Width - 20);
            txtApproveCode.Width = controlsWidth;
            txtNewPwd.Width = controlsWidth;
            txtConfirmPwd.Width = controlsWidth;

            AdjustControls(operationStarted);

            // The description needs both the hint from StartCheckApproveCode and the account, so
            // it is shown only once both exist.
            if (!string.IsNullOrEmpty(phoneHint) && accountInfo != null)
                MessageHelper.ShowText(lblPhoneTitle, "SpRestorePassword_Description", phoneHint, accountInfo.Account);

            if (prevError.IsError())
            {
                // Stays 0 if the error code does not parse, so neither special case below matches.
                ResultsEnum code = 0;
                prevError?.ErrorCode.TryParseResult(out code);

                // Err_ByCheck and Err_ByBlock are shown to the user as Err_InvalidCode, keeping
                // the original arguments.
                if (code == ResultsEnum.Err_ByCheck ||
                    code == ResultsEnum.Err_ByBlock)
                    prevError = TypesExt.CreateError(ResultsEnum.Err_InvalidCode, prevError.Arguments);

                MessageHelper.ShowError(lblErrorMessage, prevError);
                // Selecting the code text lets the user retype it directly after a failed check.
                txtApproveCode.SelectAll();
            }
            else
                MessageHelper.ShowTextPrimary(lblErrorMessage, "MsgNewPasswordComplexity");

            if (!txtApproveCode.Focused && txtApproveCode.CanFocus)
                txtApproveCode.Focus();

            //default controls setup
            lblAccountTitle.Font = SettingsManager.Font_H2Semibold;

            base.OnCustomDesigner();
        }

        #endregion

        #region IInitablePane<IAccountInfo>

        void IInitablePane.Init()
        {
            // This pane needs an account, so the parameterless Init is rejected.
            throw new NotSupportedException();
        }

        void IInitablePane<IAccountInfo>.Init(IAccountInfo args)
        {
            accountInfo = args;
            AccountInfoChanged();

            BeginRestore();
        }

        #endregion

        #region IComparable<IAccountInfo>

        int IComparable<IAccountInfo>.CompareTo(IAccountInfo arg)
        {
            // Returns 0 only for the same account and -1 otherwise, so it serves as a match test
            // rather than an ordering.
            return (accountInfo.EqualTo(arg)) ? 0 : -1;
        }

        #endregion

        #region IClientEventsListener

        void IClientEventsListener.StateChanged(IAccountInfo info)
        {
            // Events for other accounts are ignored.
            if (!info.EqualTo(accountInfo))
                return;

            (this as IClientEventsListener).StateChanged();
        }

        void IClientEventsListener.StateChanged()
        {
            // Resumes the reset that BeginRestore deferred: the restore is started again only when
            // BeginRestore requested a logout and the client now reports LoggedOut.
            if (accountInfo.ClientState == ClientStateEnum.LoggedOut && isLogoutWaiting)
            {
                isLogoutWaiting = false;
                BeginRestore();
            }
        }

        void IClientEventsListener.InfoChanged(IClientInfo info)
        {
        }

        #endregion

        public override System.Collections.Generic.IEnumerable<Control> GetScalableChilds()
        {
            return new Control[] { lblAccountTitle };
        }

        #region Events handling

        protected override void OnBackColorChanged(EventArgs e)
        {
            if (lblPhoneTitle != null && lblPhoneTitle.BackColor != BackColor)
                lblPhoneTitle.BackColor = BackColor;

            base.OnBackColorChanged(e);
        }

        protected override void OnResize(EventArgs e)
        {
            if (tlpStructure != null)
            {
                // Keeps the layout at least 200 wide, so in a narrower pane the table is wider
                // than the pane.
                int newWidth = (Width < 200) ? 200 : Width; // 200 - min width
                tlpStructure.Width = newWidth; // Stretch tlpStructure width 
            }

            base.OnResize(e);
        }		 

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Enter submits the form like the reset button, and the key is still passed on to the
            // base handling.
            if (keyData == Keys.Return)
                EnterClick();

            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (!Visible)
            {
                // Handle leaving current pane by "forward" and "backward" commands
                // Reset action: do not save data, just change client state
                Globals.ThisAddIn.TryLogout(accountInfo, false, null); 
            }
            base.OnVisibleChanged(e);
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            EnterClick();
        }

        private void AccountInfoChanged()
        {
            try
            {
                // Callbacks may arrive off the UI thread, so the method re-enters itself through
                // Invoke; a disposed pane is ignored.
                if (InvokeRequired)
                    Invoke(new MethodInvoker(() => { AccountInfoChanged(); }));
                else
                    lblAccount.Text = accountInfo != null ? (string)accountInfo.Account : null;
            }
            catch (ObjectDisposedException) { }
        }

        private void BeginRestore()
        {
            // An account that is not registered stops here with an error and an empty phone
            // description.
            if (accountInfo.RegisterState != RegistrationStatusEnum.On)
            {
                MessageHelper.ShowText(lblPhoneTitle, (string)null);
                MessageHelper.ShowError(lblErrorMessage, "FAIL_UNREGISTERED");
                return;
            }

            // When TryLogout returns true a logout is under way, and isLogoutWaiting makes
            // StateChanged call BeginRestore again after LoggedOut; any error it reports is stored
            // in prevError.
            if (Globals.ThisAddIn.TryLogout(accountInfo, true, err => { prevError = err; }))
            {
                isLogoutWaiting = true;
                return;
            }
            else if (accountInfo.ClientState != ClientStateEnum.LoggedOut)
            {
                // If no logout was started and the client is still not logged out, the restore
                // cannot start and the stored error is shown.
                MessageHelper.ShowError(lblErrorMessage, prevError);
                return;
            }

            MessageHelper.ShowText(lblPhoneTitle, ResultsEnum.Msg_WaitChecking.ToResource());

            System.Collections.Generic.KeyValuePair<IAccountInfo, IRdClient> client;
            // Restore starts only if a client is found for this account's key; otherwise the pane
            // stays on the waiting message.
            if (Globals.ThisAddIn.Clients.TryGetValue(accountInfo.GetKey(), out client))
            {
                // The client calls StartCheckApproveCode to ask for the code, StartSetPassword to
                // ask for the new password, and OperationResult with the final outcome.
                client.Value.Restore(StartCheckApproveCode, StartSetPassword, OperationResult);
                operationStarted = true;
            }
        }

        /// <summary>
        /// Set by the client in StartCheckApproveCode; EnterClick passes the code to it, and
        /// OperationResult clears it so later Enter presses do nothing.
        /// </summary>
        private ApplyApproveCodeHandler ApplyApproveCode;
        /// <summary>
        /// approveCode and newPassword are filled by ValidateResetInfo and cleared right after
        /// being handed to the client.
        /// </summary>
        private string approveCode;
        private string newPassword;

        private bool isLogoutWaiting;

        /// <summary>
        /// Called by the client each time a code is needed; prev carries the error of the previous
        /// attempt, which OnCustomDesigner then shows.
        /// </summary>
        private IResult StartCheckApproveCode(string phoneHint, ApplyApproveCodeHandler checkApproveCode, IResult prev = null)
        {
            this.phoneHint = phoneHint;
            prevError = prev;

            this.RunInvokedAction(() => OnCustomDesigner());
            
            ApplyApproveCode = checkApproveCode;

            return null;
        }

        private IResult StartSetPassword(ApplyPasswordHandler setPasswordHandler)
        {
            // The password is wrapped, then the field is emptied before the handler runs, so the
            // value is not kept after use.
            IResult<string> error = newPassword.CreateResult();
            newPassword = string.Empty;

            setPasswordHandler(error);

            return null;
        }

        private void OperationResult(IResult error)
        {
            ApplyApproveCode = null;
            operationStarted = false;

            // On failure the pane redraws with the error and stays open; operationStarted is
            // already false, so OnCustomDesigner leaves the inputs disabled.
            if (error.IsError())
            {
                prevError = error;
                this.RunInvokedAction(() => OnCustomDesigner());
                return;
            }
            
            this.RunInvokedAction(() =>
            {
                AdjustControls(false);
                MessageHelper.ShowTextPrimary(lblErrorMessage, "MsgNewPassword");

                // On success the pane leaves its chain and is closed 2000 ms later, so the success
                // message stays visible for that time.
                Globals.ThisAddIn.PaneManager.RemoveSingleChain((this as IChainedPane).PrevIndex);
                CommonTypes.DeferredInvoke(this, () =>
                {
                    Globals.ThisAddIn.PaneManager.ClosePane(this);
                }, 2000);
            });
        }

        private void AdjustControls(bool enabled)
        {
            txtApproveCode.Enabled = enabled;
            txtNewPwd.Enabled = enabled;
            txtConfirmPwd.Enabled = enabled;

            btnReset.Enabled = enabled;
        }

        private void EnterClick()
        {
            if (!ValidateResetInfo())
                return;

            // Same hand-off as StartSetPassword: wrap, clear, then invoke; if no handler is set
            // yet, the code is discarded.
            IResult<string> error = approveCode.CreateResult();
            approveCode = string.Empty;

            ApplyApproveCode?.Invoke(error);
        }

        /// <summary>
        /// Checks run in order: code, empty password, complexity, confirmation. The first failure
        /// shows its message, focuses that field and returns false.
        /// </summary>
        private bool ValidateResetInfo()
        {
            // Dashes and outer spaces are removed, so " 123-456 " becomes "123456".
            approveCode = txtApproveCode.Text.Replace("-", "").Trim();
            if (string.IsNullOrEmpty(approveCode))
            {
                MessageHelper.ShowError(lblErrorMessage, "RegStageCheckingCode_EmptyCode");
                txtApproveCode.Focus();
                return false;
            }

            newPassword = txtNewPwd.Text;
            if (string.IsNullOrEmpty(newPassword))
            {
                MessageHelper.ShowError(lblErrorMessage, ResultsEnum.Err_EmptyPassword.ToResource());
                txtNewPwd.Focus();
                return false;
            }

            if (!newPassword.CheckNewPasswordComplexity())
            {
                MessageHelper.ShowError(lblErrorMessage, "MsgNewPasswordComplexity");
                txtNewPwd.Focus();
                return false;
            }

            if (newPassword.CompareTo(txtConfirmPwd.Text) != 0)
            {
                MessageHelper.ShowError(lblErrorMessage, ResultsEnum.Err_NotMatchPassword.ToResource());
                txtConfirmPwd.Focus();
                return false;
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
                // Pairs with the registration in the constructor.
                Globals.ThisAddIn.UpdatableList.Remove(this);
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpAccountResetPassword));
            this.lblAccountTitle = new System.Windows.Forms.Label();
            this.lblAccount = new System.Windows.Forms.Label();
            this.lblPhoneTitle = new System.Windows.Forms.Label();
            this.txtApproveCode = new ControlsLibrary.Controls.SwpMaskedTextBox();
            this.txtNewPwd = new ControlsLibrary.Controls.SwpTextBox();
            this.txtConfirmPwd = new ControlsLibrary.Controls.SwpTextBox();
            this.btnReset = new ControlsLibrary.Controls.SwpAccentButton();
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.tlpStructure = new System.Windows.Forms.TableLayoutPanel();
            this.tlpStructure.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblAccountTitle
            // 
            resources.ApplyResources(this.lblAccountTitle, "lblAccountTitle");
            this.lblAccountTitle.Name = "lblAccountTitle";
            // 
            // lblAccount
            // 
            resources.ApplyResources(this.lblAccount, "lblAccount");
            this.lblAccount.Name = "lblAccount";
            // 
            // lblPhoneTitle
            // 
            resources.ApplyResources(this.lblPhoneTitle, "lblPhoneTitle");
            this.lblPhoneTitle.Name = "lblPhoneTitle";
            // 
            // txtApproveCode
            // 
            resources.ApplyResources(this.txtApproveCode, "txtApproveCode");
            this.txtApproveCode.Name = "txtApproveCode";
            // 
            // txtNewPwd
            // 
            resources.ApplyResources(this.txtNewPwd, "txtNewPwd");
            this.txtNewPwd.Name = "txtNewPwd";
            // 
            // txtConfirmPwd
            // 
            resources.ApplyResources(this.txtConfirmPwd, "txtConfirmPwd");
            this.txtConfirmPwd.Name = "txtConfirmPwd";
            // 
            // btnReset
            // 
            resources.ApplyResources(this.btnReset, "btnReset");
            this.btnReset.Name = "btnReset";
            this.btnReset.UseVisualStyleBackColor = false;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // lblErrorMessage
            // 
            resources.ApplyResources(this.lblErrorMessage, "lblErrorMessage");
            this.lblErrorMessage.BackColor = System.Drawing.Color.Transparent;
            this.lblErrorMessage.Name = "lblErrorMessage";
            // 
            // tlpStructure
            // 
            resources.ApplyResources(this.tlpStructure, "tlpStructure");
            this.tlpStructure.Controls.Add(this.lblAccountTitle, 0, 0);
            this.tlpStructure.Controls.Add(this.lblAccount, 0, 1);
            this.tlpStructure.Controls.Add(this.lblPhoneTitle, 0, 2);
            this.tlpStructure.Controls.Add(this.txtApproveCode, 0, 3);
            this.tlpStructure.Controls.Add(this.txtNewPwd, 0, 4);
            this.tlpStructure.Controls.Add(this.txtConfirmPwd, 0, 5);
            this.tlpStructure.Controls.Add(this.btnReset, 0, 6);
            this.tlpStructure.Controls.Add(this.lblErrorMessage, 0, 7);
            this.tlpStructure.Name = "tlpStructure";
            // 
            // SpAccountResetPassword
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tlpStructure);
            this.Name = "SpAccountResetPassword";
            this.Controls.SetChildIndex(this.tlpStructure, 0);
            this.tlpStructure.ResumeLayout(false);
            this.tlpStructure.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        IContainer components;
        System.Windows.Forms.Label lblAccountTitle;
        System.Windows.Forms.Label lblAccount;
        System.Windows.Forms.Label lblPhoneTitle;
        SwpMaskedTextBox txtApproveCode;
        SwpTextBox txtNewPwd;
        SwpTextBox txtConfirmPwd;
        ControlsLibrary.Controls.SwpAccentButton btnReset;
        System.Windows.Forms.Label lblErrorMessage;
        System.Windows.Forms.TableLayoutPanel tlpStructure;

        /// <summary>
        /// Phone hint received in StartCheckApproveCode and shown by OnCustomDesigner.
        /// </summary>
        private string phoneHint;
        /// <summary>
        /// Last error from TryLogout or the client; it decides whether OnCustomDesigner shows an
        /// error or the complexity hint.
        /// </summary>
        private IResult prevError;
    }
}
