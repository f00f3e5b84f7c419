/*
 * A WinForms pane that takes a password for one account, drives that account's client through
 * login, and shows progress, errors, an obsolete-password change and a brute-force lockout
 * countdown. Init stores the account and resets the controls; Enter or the connect button reaches
 * EnterClick, which validates input and then either starts a login through BeginConnect or hands a
 * password to a handler the client supplied earlier through ContinueConnect. The client calls back
 * into StartCheckPassword, StartSetPassword and LoginCompleted, and state changes arrive through
 * the IClientEventsListener members. The password, handler, isCancelled and completed fields carry
 * state between these calls. The pane adds itself to the add-in's UpdatableList on construction
 * and removes itself on Dispose.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static Outlook2016AddIn.ThisAddIn;
using TypesExt = ClientTypes.TypesExt;

namespace Outlook2016AddIn.PaneControls
{
    public partial class SpAccountConnect : SpBasePane, IChainedPane, IInitablePane<IAccountInfo>, IClientEventsListener, IComparable<IAccountInfo>
    {
        private const string SERVICE_PREFIX = "ScServiceDomain_";
        /// <summary>
        /// Passed as the delay to ClosePane once the client reports Connected.
        /// </summary>
        private const int CLOSE_ENTERED_DELAY = 1000;

        /// <summary>
        /// AdjustConnectButton enables the connect button only for Login, Logout and Set; None,
        /// Cancel and Cancellation disable it.
        /// </summary>
        private enum ConnectActionsEnum { None, Login, Logout, Cancel, Cancellation, Set}

        public event EventHandler<EventArgs<IAccountInfo>> Restore;

        /// <summary>
        /// Validated password waiting to be handed to the client; it is set to null as soon as it
        /// is passed on, so one entry is used at most once.
        /// </summary>
        private string password;
        /// <summary>
        /// Set by CancelConnection once a logout is accepted and reset by BeginConnect; while true,
        /// the client's password requests receive a cancelled result instead of a password.
        /// </summary>
        private bool isCancelled;
        private ConnectActionsEnum currentAction;
        private IAccountInfo accountInfo;
        /// <summary>
        /// Parsed error of the last finished login, or null; UpdateState reads it on Disconnected
        /// to decide whether to lock the input.
        /// </summary>
        private IResult completed;
        /// <summary>
        /// Handlers the client passes in through StartCheckPassword and StartSetPassword;
        /// ContinueConnect prefers SetNewPassword when both are present.
        /// </summary>
        private ApplyPasswordHandler CheckPasswordHandler;
        private ApplyPasswordHandler SetNewPassword;

        int IChainedPane.PrevIndex { get; set; }

        #region Implementation of IClientEventsListener

        void IClientEventsListener.StateChanged()
        {
            // Refreshes the display from the stored account without replacing it.
            UpdateState(accountInfo.ClientState, accountInfo.ErrorMessage, null);
        }

        void IClientEventsListener.StateChanged(IAccountInfo info)
        {
            // Notifications for other accounts are ignored; for this account the snapshot replaces
            // the stored one even when the UI is not updated.
            if (info == null || !info.EqualTo(accountInfo))
                return;
            accountInfo = info;

            if (accountInfo.RegisterState != RegistrationStatusEnum.On)
                return;

            UpdateState(accountInfo.ClientState, accountInfo.ErrorMessage, null);
        }

        void IClientEventsListener.InfoChanged(IClientInfo info)
        {
        }
        #endregion

        #region Overrides of BasePane
        /// <summary>
        /// SetCurrentAction reapplies the connect button's enabled state for the current action
        /// after the theme is set.
        /// </summary>
        protected override void OnCustomDesigner()
        {
            lblAccountTitle.Font = SettingsManager.Font_H2Semibold;
            lblTypeTitle.Font = SettingsManager.Font_H2Semibold;
            lblCompanyTitle.Font = SettingsManager.Font_H2Semibold;
            BackColor = SettingsManager.Clr_Theme_Background;
            Font = SettingsManager.Font_Base;
            ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            btnRestore.LinkColor = SettingsManager.Clr_Theme_Text_Header;
            SetCurrentAction(currentAction);
            flpCompany.CustomDesigner();
            base.OnCustomDesigner();
        }
        #endregion

        #region Constructor
        public SpAccountConnect()
        {
            InitializeComponent();
            
            OnCustomDesigner();

            // Registered so that the add-in can send state notifications to this pane.
            Globals.ThisAddIn.UpdatableList.Add(this);
        }
        #endregion

        #region Close Method
        private void ClosePane()
        {
            CancelConnection();
        }
        #endregion

        #region IComparable<IAccountInfo>

        /// <summary>
        /// Acts only as an equality test: 0 for the same account, -1 otherwise, so it gives no
        /// ordering.
        /// </summary>
        int IComparable<IAccountInfo>.CompareTo(IAccountInfo arg)
        {
            if (!accountInfo.EqualTo(arg))
                return -1;
            return 0;
        }

        #endregion

        #region IInitablePane<IAccountInfo>

        void IInitablePane.Init()
        {
            throw new NotSupportedException();
        }

        void IInitablePane<IAccountInfo>.Init(IAccountInfo info)
        {
            // Re-initialising with the same account keeps the current state, typed text and
            // messages.
            if (!info.EqualTo(accountInfo))
            {
                accountInfo = info;
                AccountInfoChanged();
            }
        }

        #endregion

        #region Overrides of BasePane

        protected override System.Windows.Forms.Control DefaultFocused
        {
            get { return txtPassword; }
        }

        protected override bool CloseOnCancel()
        {
            return true;
        }

        /// <summary>
        /// Only these four labels are reported for scaling.
        /// </summary>
        public override IEnumerable<System.Windows.Forms.Control> GetScalableChilds()
        {
            return new[]
            {
                lblPassword,
                lblAccountTitle,
                lblTypeTitle,
                lblCompanyTitle
            };
        }


        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            // Return acts only while the connect button is enabled and the action is Login or Set,
            // so Enter never triggers a logout; the key is still passed on to the base class.
            if (keyData == System.Windows.Forms.Keys.Return)
            {
                if (btnConnect.Enabled)
                    switch (currentAction)
                    {
                        case ConnectActionsEnum.Login:
                        case ConnectActionsEnum.Set:
                            EnterClick();
                            break;
                    }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void RaiseCancelEvent(EventArgs e)
        {
            // A running connection is cancelled before the base class handles the cancel.
            CancelConnection();
            base.RaiseCancelEvent(e);
        }
        #endregion

        #region Events

        private void btnConnect_Click(object sender, EventArgs e)
        {
            EnterClick();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            RaiseCancelEvent(e);
        }

        #endregion

        #region Password Validation

        /// <summary>
        /// Checks run in order: not empty, complexity, then match with the confirmation; the first
        /// failure shows its error, moves focus and stops, and only a full pass stores the new
        /// password.
        /// </summary>
        private bool ValidateNewPassword()
        {
            if (string.IsNullOrEmpty(txtNewPassword.Text))
            {
                ShowErrorMessage(TypesExt.CreateError(ResultsEnum.Err_EmptyPassword));
                if (txtNewPassword.CanFocus)
                    txtNewPassword.Focus();
                return false;
            }

            if (!CommonExtensions.CheckNewPasswordComplexity(txtNewPassword.Text))
            {
                ShowErrorMessage(TypesExt.CreateError<string>(nameof(Resources.MsgNewPasswordComplexity)));
                if (txtNewPassword.CanFocus)
                    txtNewPassword.Focus();
                return false;
            }

            if (txtNewPassword.Text.CompareTo(txtConPassword.Text) != 0)
            {
                ShowErrorMessage(TypesExt.CreateError(ResultsEnum.Err_NotMatchPassword));
                if (txtConPassword.CanFocus)
                    txtConPassword.Focus();
                return false;
            }

            password = txtNewPassword.Text;
            return true;
        }

        private bool ValidatePassword()
        {
            if (string.IsNullOrEmpty(txtPassword.Text))
            {
                ShowErrorMessage(TypesExt.CreateError(ResultsEnum.Err_EmptyPassword));
                txtPassword.Focus();
                return false;
            }

            password = txtPassword.Text;
            return true;
        }

        private void btnRestore_Click(object sender, EventArgs e)
        {
            btnConnect.Enabled = false;
            btnRestore.Enabled = false;

            // The handler is read once into a local value, so a concurrent unsubscribe cannot null
            // it between the check and the call; the buttons are disabled first so no login starts
            // while the restore is handled.
            Interlocked.CompareExchange(ref Restore, null, null)?.Invoke(this, EventArgsExt.Create(accountInfo));
        }

        #endregion

        #region Error Message

        private void ClearMessage()
        {
            MessageHelper.ShowError(lblErrorMessage, (string)null);
        }

        private void ShowInfoMessage(string message)
        {
            MessageHelper.ShowTextPrimary(lblErrorMessage, message);
            lblErrorMessage.Width = tlpControlsPanel.Width;
        }

        /// <summary>
        /// Marshals itself to the UI thread; the label is widened to the table so long messages can
        /// use its full width.
        /// </summary>
        private void ShowErrorMessage(IResult error = null)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => ShowErrorMessage(error)));
                return;
            }

            MessageHelper.ShowError(lblErrorMessage, error);
            lblErrorMessage.Width = tlpControlsPanel.Width;
        }

        #endregion

        #region Access connection

        private void SetCurrentAction(ConnectActionsEnum action)
        {
            currentAction = action;
            AdjustConnectButton();
        }

        private void CancelConnection()
        {
            // Only the first successful cancellation takes effect.
            if (isCancelled)
                return;

            // Acts only while the client is connecting and the unforced logout is accepted;
            // otherwise nothing changes.
            if (accountInfo.ClientState.IsConnectingState() && Globals.ThisAddIn.TryLogout(accountInfo, false))
            {
                SetCurrentAction(ConnectActionsEnum.Cancellation);
                btnConnect.Enabled = false;
                isCancelled = true;
            }
        }

        private void EnterClick()
        {
            if (currentAction == ConnectActionsEnum.Login)
            {
                if (ValidatePassword())
                {
                    // States ordered at or below Disconnected have no login in progress, so a new
                    // one starts; otherwise the client is already waiting for a password.
                    if (accountInfo.ClientState <= ClientStateEnum.Disconnected)
                        BeginConnect();
                    else
                        ContinueConnect();
                }
            }
            // Logout is set only for a connected account, which TryLogout leaves alone unless forced.
            else if (currentAction == ConnectActionsEnum.Logout)
                Globals.ThisAddIn.TryLogout(accountInfo, true);
            else if (ValidateNewPassword())
                ContinueConnect();
        }

        /// <summary>
        /// Looks up this account's client, checks that it can log in, switches the UI to the
        /// cancellable state and starts Login with the three callbacks. A connected client is not
        /// logged in again: the pane broadcasts a Disconnected account state and returns.
        /// </summary>
        private void BeginConnect()
        {
            ShowInfoMessage(ResultsEnum.Msg_WaitChecking.ToResource());

            var key = ((IClientKey)accountInfo).GetKey();
            KeyValuePair<IAccountInfo, IRdClient> pair;
            if (!Globals.ThisAddIn.Clients.TryGetValue(key, out pair))
                throw new ArgumentException("Client not found");

            if (pair.Value?.State == ClientStateEnum.Connected)
            {
                accountInfo = pair.GetAccountInfo(ClientStateEnum.Disconnected);
                Globals.ThisAddIn.StateChangedUpdatables(accountInfo);
                return;
            }

            // A missing client also ends here, reported with state None.
            if (pair.Value?.State != ClientStateEnum.Disconnected)
            {
                var state = pair.Value?.State ?? ClientStateEnum.None;
                throw new ArgumentException($"Client state wrong: {state}");
            }

            // Login needs registration On; a Disconnected client with any other registration state
            // throws.
            if (pair.Value.RegisterState != RegistrationStatusEnum.On)
            {
                throw new ArgumentException($"Register state wrong: {pair.Value.State}");
            }

            btnCancel.Enabled = true;
            txtPassword.Enabled = false;
            SetCurrentAction(ConnectActionsEnum.Cancel);
            isCancelled = false;

            completed = null;
            // A set-password handler from an earlier login must not take this login's password.
            SetNewPassword = null;
            // Stored so that the client's first password request, StartCheckPassword, can pass it
            // on at once.
            password = txtPassword.Text;
            pair.Value.Login(StartCheckPassword, StartSetPassword, LoginCompleted);
        }

        private void ContinueConnect()
        {
            // The UI goes back to the waiting state before the password is handed over.
            AdjustContinueControls();

            var pass = TypesExt.CreateResult(password);
            password = null;

            // A pending new-password request wins over a check request.
            if (SetNewPassword != null)
                SetNewPassword.Invoke(pass);
            else
                CheckPasswordHandler?.Invoke(pass);
        }

        #endregion
        
        #region Event Handlers

        /// <summary>
        /// Refills the labels from the account, sends an unforced logout for any state other than
        /// Disconnected, and picks Logout for a connected account and Login otherwise. Every access
        /// uses null-conditional operators, so a null account leaves the labels empty.
        /// </summary>
        private void AccountInfoChanged()
        {
            lblAccount.Text = accountInfo?.Account;
            var domains = accountInfo?.GetPreferedDomains() ?? new List<UserServiceDomain>();
            flpCompany.UpdateUserDomains(accountInfo?.ServiceId, domains, false, 3, 1);
            lblType.Text = accountInfo?.AccountType.AsString();
            ClearMessage();
            if (accountInfo?.ClientState != ClientStateEnum.Disconnected)
                Globals.ThisAddIn.TryLogout(accountInfo, false);
            
            SetCurrentAction(accountInfo?.ClientState == ClientStateEnum.Connected ? ConnectActionsEnum.Logout : ConnectActionsEnum.Login);
            txtPassword.Text = string.Empty;
            txtPassword.Enabled = true;
            btnConnect.Enabled = true;
            btnCancel.Enabled = true;
        }

        /// <summary>
        /// Client callback asking for a password. If a password is waiting it is handed over at
        /// once; otherwise the handler is kept until ContinueConnect. Example: right after
        /// BeginConnect the typed password is waiting and goes straight to the handler; after a
        /// wrong password the client calls again with the error in prev, the field is already null,
        /// so the controls return to Login with the error shown and the handler waits for the next
        /// entry.
        /// </summary>
        private IResult StartCheckPassword(ApplyPasswordHandler checkPasswordHandler, IResult prev)
        {
            if (!isCancelled && prev.IsError())
                AdjustRequestControls(prev);
            // A cancelled login answers with a cancellation error instead of the password.
            var result = isCancelled ? TypesExt.ErrCancelled.Cast<string>() : TypesExt.CreateResult(password);
            if (password == null)
                CheckPasswordHandler = checkPasswordHandler;
            else
            {
                password = null;
                checkPasswordHandler.Invoke(result);
            }
            return null;
        }

        /// <summary>
        /// Client callback asking for a new password; it is refused with a cancellation error after
        /// a cancel, otherwise the handler is kept and the new-password fields are shown. Returning
        /// null tells the client nothing has been decided yet.
        /// </summary>
        private IResult StartSetPassword(ApplyPasswordHandler setPasswordHandler)
        {
            if (isCancelled)
                return TypesExt.ErrCancelled;
            SetNewPassword = setPasswordHandler;
            AdjustForObsoletePasswordControls();
            return null;
        }

        private void LoginCompleted(IResult result)
        {
            // The client may finish after the pane has been disposed.
            if (IsDisposed)
                return;

            SetCurrentAction(ConnectActionsEnum.Login);

            // On error the typed text is selected for retyping, and a fatal error also locks the
            // input.
            if (MessageHelper.TryParseError(result, out completed, out bool isFatal))
            {
                txtPassword.SelectAll();
                if (isFatal)
                {
                    txtPassword.Enabled = false;
                    btnConnect.Enabled = false;
                }
                // Only a brute-force error carrying a second argument, read as the unlock
                // DateTime, starts the countdown.
                if (ResultsEnum.Err_BruteForceCheck.ToResource() == completed.ErrorCode && completed.Arguments.Length > 1)
                {
                    var nextTime = (DateTime)completed.Arguments[1];
                    AdjustBlockedByBruteforceControls(nextTime, completed);
                }
                else
                {
                    ShowErrorMessage(completed);
                }
                return;
            }

            // On success the new password is stored and offered for saving when one was typed,
            // otherwise the login password.
            var pwd = string.IsNullOrEmpty(txtNewPassword.Text) ? txtPassword.Text : txtNewPassword.Text;
            accountInfo.SetPassword(pwd);
            Globals.ThisAddIn.CheckSavingPassword(accountInfo, pwd);
        }

        private void UpdateState(ClientStateEnum newState, string message, IResult error)
        {
            switch (newState)
            {
                case ClientStateEnum.Disconnected:
                    if (!completed.IsError())
                        MessageHelper.ShowText(lblErrorMessage);
                    ResultsEnum err = ResultsEnum.UNDEFINED;
                    completed?.ErrorCode.TryParseResult(out err);
                    // These two errors leave the input locked; any other outcome makes the pane
                    // ready for another login.
                    if (err == ResultsEnum.Err_DeviceInvalid || err == ResultsEnum.Err_ConnectFail)
                    {
                        txtPassword.Enabled = false;
                        btnConnect.Enabled = false;
                    }
                    else
                        AdjustReadyControls();
                    break;
                case ClientStateEnum.Connected:
                    AdjustSuccessfulControls();
                    MessageHelper.ShowTextPrimary(lblErrorMessage, newState.AsString());
                    // Connected disables every button and closes the pane after the delay.
                    Globals.ThisAddIn.ClosePane(this, CLOSE_ENTERED_DELAY);
                    break;
                case ClientStateEnum.Connecting:
                case ClientStateEnum.Reconnecting:
                    AdjustContinueControls();
                    MessageHelper.ShowTextPrimary(lblErrorMessage, newState.AsString());
                    break;
            }

            // An explicit error takes precedence over the message text, and either one replaces
            // the state text shown above.
            if (error.IsError())
            {
                MessageHelper.ShowError(lblErrorMessage, error);
            }
            else if (!string.IsNullOrEmpty(message))
            {
                MessageHelper.ShowError(lblErrorMessage, message);
            }
        }

        #endregion

        private void AdjustConnectButton()
        {
            // Marshals itself to the UI thread, since client callbacks reach it through
            // SetCurrentAction.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(AdjustConnectButton));
                return;
            }

            switch (currentAction)
            {
                case ConnectActionsEnum.Login:
                case ConnectActionsEnum.Logout:
                case ConnectActionsEnum.Set:
                    btnConnect.Enabled = true;
                    break;
                default:
                    btnConnect.Enabled = false;
                    break;
            }

        }

        private void AdjustContinueControls()
        {
            ShowInfoMessage(ResultsEnum.Msg_WaitChecking.ToResource());
            SetCurrentAction(ConnectActionsEnum.Cancel);
            btnCancel.Enabled = true;
            txtPassword.Enabled = false;
        }

        /// <summary>
        /// Returns the pane to password entry, showing the previous error with the text selected so
        /// the next entry replaces it.
        /// </summary>
        private void AdjustRequestControls(IResult prev)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => AdjustRequestControls(prev)));
                return;
            }

            txtPassword.Enabled = true;
            btnConnect.Enabled = true;
            SetCurrentAction(ConnectActionsEnum.Login);
            if (prev.IsError())
            {
                MessageHelper.ShowError(lblErrorMessage, prev);
                txtPassword.SelectAll();
            }
            txtPassword.Focus();
        }

        /// <summary>
        /// Shows the new-password and confirmation fields, hides the restore link and switches to
        /// Set so Enter and the connect button go through ValidateNewPassword.
        /// </summary>
        private void AdjustForObsoletePasswordControls()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(AdjustForObsoletePasswordControls));
                return;
            }

            txtNewPassword.Visible = true;
            txtConPassword.Visible = true;
            btnRestore.Visible = false;

            SetCurrentAction(ConnectActionsEnum.Set);
            MessageHelper.ShowTextPrimary(lblErrorMessage, ResultsEnum.Msg_ObsoletePassword.ToResource());
            txtNewPassword.Focus();
        }

        /// <summary>
        /// Shows the lockout error and calls itself again each time the leading unit of the
        /// remaining time drops. The delay is the part beyond the whole leading unit. Example: with
        /// 2h 30m 10s left, TotalHours is 2.5, two hours are subtracted and the next call comes
        /// after 30m 10s plus 1 ms; with 45.5 s left the delay is 0.5 s, so 501 ms; under one
        /// second the full remainder is used. Once the unlock time has passed the error is rebuilt
        /// from its first argument alone and the input is enabled again.
        /// </summary>
        private void AdjustBlockedByBruteforceControls(DateTime bruteforceNextTime, IResult error)
        {
            var now = DateTime.Now;
            if (bruteforceNextTime <= now)
            {
                error = TypesExt.CreateError(error.ErrorCode, error.Arguments[0]);
                txtPassword.Enabled = true;
                btnConnect.Enabled = true;
            }
            else
            {
                var diff = bruteforceNextTime - now;
                if (diff.TotalDays > 1)
                    diff = diff.Subtract(TimeSpan.FromDays((int)diff.TotalDays));
                else if (diff.TotalHours > 1)
                    diff = diff.Subtract(TimeSpan.FromHours(diff.Hours));
                else if (diff.TotalMinutes > 1)
                    diff = diff.Subtract(TimeSpan.FromMinutes(diff.Minutes));
                else if (diff.TotalSeconds > 1)
                    diff = diff.Subtract(TimeSpan.FromSeconds(diff.Seconds));

                this.DeferredInvoke(components, () => AdjustBlockedByBruteforceControls(bruteforceNextTime, error), (int) diff.TotalMilliseconds + 1);
            }

            ShowErrorMessage(error);
        }

        private void AdjustSuccessfulControls()
        {
            btnConnect.Enabled = false;
            btnCancel.Enabled = false;
            btnRestore.Enabled = false;
        }

        private void AdjustReadyControls()
        {
            btnConnect.Enabled = true;
            btnRestore.Enabled = true;
            SetCurrentAction(ConnectActionsEnum.Login);
            txtPassword.Enabled = true;
        }

        #region Implementation of IDisposable

        protected override void Dispose(bool disposing)
        {
            // Only the first disposing call cleans up: components are released, any running
            // connection is cancelled and the pane leaves the update list.
            if (!IsDisposed && disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
                ClosePane();

                Globals.ThisAddIn.UpdatableList.Remove(this);
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
