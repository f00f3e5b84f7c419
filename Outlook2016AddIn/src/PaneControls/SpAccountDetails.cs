/*
 * A pane that shows one account's name, type, service domains, connection state and error. Its
 * buttons raise Delete, Registration, Connect, Disconnect or ChangePassword with the current
 * account info, and subscribers do the actual work. The account comes from the typed Init. Later
 * updates arrive through IClientEventsListener because the constructor adds the pane to the
 * add-in's UpdatableList, and Dispose removes it. AccountInfoChanged is the one refresh path: it
 * moves to the UI thread and then re-derives labels and button states. SetCurrentAction picks the
 * connect button's caption, and a transient Connecting or Disconnecting caption stays until the
 * next refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.PaneControls
{
    public class SpAccountDetails : SpBasePane, IChainedPane, IInitablePane<IAccountInfo>, IInitablePane, IClientEventsListener, IComparable<IAccountInfo>
    {
        /// <summary>
        /// CurrentAction means the caption comes from the account's state; Registration shares the
        /// Connecting caption.
        /// </summary>
        enum ConnectActionEnum { CurrentAction, Registration, Connecting, Disconnecting};

        public event EventHandler<EventArgs<IAccountInfo>> Delete;
        public event EventHandler<EventArgs<IAccountInfo>> Registration;
        public event EventHandler<EventArgs<IAccountInfo>> Connect;
        public event EventHandler<EventArgs<IAccountInfo>> Disconnect;
        public event EventHandler<EventArgs<IAccountInfo>> ChangePassword;

        #region IChainedPane implementation

        int IChainedPane.PrevIndex { get; set; }

        #endregion

        #region Fields (3)

        private IAccountInfo               accountInfo;
        /// <summary>
        /// Remembered so that OnCustomDesigner can reapply the same caption after the strings are
        /// reloaded.
        /// </summary>
        private ConnectActionEnum          currentAction;

        private string                     actConnecting;
        private string                     actDisconnecting;

        #endregion Fields

        #region Designer Fields

        private IContainer components;
        private Label lblCompanyTitle;
        private FlowLayoutPanel flpCompanies;
        private Label lblAccount;
        private Label lblAccountTitle;
        private SwpRegularButton btnDelete;
        private Label lblStateTitle;
        private Label lblStateError;
        private SwpRegularButton btnConnect;
        private Label lblState;
        private Label lblProtection;
        private SwpRegularButton btnChangePassword;
        private Label lblTypeTitle;
        private Label lblType;
        private TableLayoutPanel tlpControls;

        #endregion Designer Fields

        #region Control Event Handlers (3)

        protected override void OnCustomDesigner()
        {
            actConnecting = MessageHelper.GetResource("AccState05_Connecting");
            actDisconnecting = MessageHelper.GetResource("AccState08_Disconnecting");

            // Reapplies the remembered action so the caption uses the freshly loaded strings.
            SetCurrentAction(currentAction);

            lblCompanyTitle.Font = SettingsManager.Font_H2Semibold;
            lblAccountTitle.Font = SettingsManager.Font_H2Semibold;
            lblStateTitle.Font = SettingsManager.Font_H2Semibold;
            lblStateError.ForeColor = SettingsManager.Clr_Theme_Text_Error;
            lblProtection.Font = SettingsManager.Font_H2Semibold;
            lblTypeTitle.Font = SettingsManager.Font_H2Semibold;

            BackColor = SettingsManager.Clr_Theme_Background;
            ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            Font = SettingsManager.Font_Base;

            flpCompanies.CustomDesigner();
            base.OnCustomDesigner();
        }

        /// <summary>
        /// Initializes a new instance of the AccountDetails class.
        /// </summary>
        public SpAccountDetails()
        {
            InitializeComponent();
            OnCustomDesigner();

            // Lets client events reach this pane; Dispose removes it again.
            Globals.ThisAddIn.UpdatableList.Add(this);
        }

        void IInitablePane.Init()
        {
            // Only the typed Init is supported; the parameterless one throws.
            throw new NotSupportedException();
        }

        void IInitablePane<IAccountInfo>.Init(IAccountInfo info)
        {
            accountInfo = info;
            AccountInfoChanged();
        }

        int IComparable<IAccountInfo>.CompareTo(IAccountInfo arg)
        {
            // Returns only 0 for the same account or -1 otherwise, never 1, so it works as an
            // equality test rather than an ordering.
            return !accountInfo.EqualTo(arg) ? -1 : 0;
        }

        public override IEnumerable<Control> GetScalableChilds()
        {
            return new List<Control>
            {
                lblAccountTitle,
                lblTypeTitle,
                lblCompanyTitle,
                lblProtection,
                lblStateTitle
            };
        }

        protected override void OnVisibleChanged(System.EventArgs e)
        {
            // Refreshes only when the add-in's active pane exists and is visible; the check is on
            // that pane, not on this control.
            if ((!IsDisposed) && (Globals.ThisAddIn.ActivePane != null) && Globals.ThisAddIn.ActivePane.Visible)
                AccountInfoChanged();
            base.OnVisibleChanged(e);
        }

        private void btnDelete_Click(object sender, System.EventArgs e)
        {
	        const MessageBoxButtons btns = MessageBoxButtons.YesNo;
            // Delete is raised only when the user answers Yes.
            var confirmDialog = MessageHelper.ShowQuestion(this, Properties.Resources.QryDeleteAccount, btns);
            if (confirmDialog == DialogResult.Yes)
                Delete?.Invoke(this, EventArgsExt.Create(accountInfo));
        }

        private void btnConnect_Click(object sender, System.EventArgs e)
        {
            var args = EventArgsExt.Create(accountInfo);
            // Any account whose registration is not On, including a null account
            // (null?.RegisterState is not On), raises Registration instead and leaves the button
            // enabled.
            if (accountInfo?.RegisterState != RegistrationStatusEnum.On)
            {
                Registration?.Invoke(this, args);
                return;
            }

            // Only Disconnected leads to Connect; every other client state falls through to
            // Disconnect below.
            if (accountInfo?.ClientState == ClientStateEnum.Disconnected)
            {
                // The button stays disabled until AccountInfoChanged re-enables it on the next
                // refresh.
                btnConnect.Enabled = false;
                SetCurrentAction(ConnectActionEnum.Connecting);
                Connect?.Invoke(this, args);
                return;
            }

            btnConnect.Enabled = false;
            SetCurrentAction(ConnectActionEnum.Disconnecting);
            // Unlike the other events, this one passes the clicked button as sender.
            Disconnect?.Invoke(sender, args);
        }

        private void btnChangePassword_Click(object sender, System.EventArgs e)
        {
            ChangePassword?.Invoke(this, EventArgsExt.Create(accountInfo));
        }

        #endregion Control Event Handlers

        #region Private Methods (2)

        private void SetCurrentAction(ConnectActionEnum action)
        {
        	currentAction = action;
            // For example, Disconnecting shows actDisconnecting, while CurrentAction asks the
            // account for its state-derived caption.
            switch (action)
            {
                case ConnectActionEnum.Registration:
                case ConnectActionEnum.Connecting:
                    btnConnect.Text = actConnecting;
                    break;
                case ConnectActionEnum.Disconnecting:
                    btnConnect.Text = actDisconnecting;
                    break;
                default:
	                btnConnect.Text = accountInfo.GetConnectAction();
                	break;
            }
        }

        private void AccountInfoChanged()
        {
            // Invoke runs the refresh synchronously on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => AccountInfoChanged()));
                return;
            }

            lblStateError.ShowError(accountInfo?.ErrorMessage);
            if (accountInfo != null)
                UpdateServiceDomains(accountInfo.GetPreferedDomains());
            lblAccount.Text = accountInfo != null ? (string)accountInfo.Account : null;
        	lblType.Text = accountInfo?.AccountType.AsString();
            // Only Connected gets the secured color; every other state, and a null account, gets
            // the secondary text color.
            var stateColor = accountInfo?.ClientState == ClientStateEnum.Connected ? SettingsManager.Clr_Secured_Background : SettingsManager.Clr_Text_Secondary;
            lblState.ShowText(stateColor, accountInfo.GetConnectState());
            btnChangePassword.Enabled = accountInfo?.ClientState == ClientStateEnum.Connected;

            // Without an account, connect is disabled and its caption is left as it was.
            if (accountInfo == null)
            {
                btnConnect.Enabled = false;
                return;
            }
            btnConnect.Enabled = true;
            // Replaces any Connecting or Disconnecting caption with the one derived from the
            // account's state.
            SetCurrentAction(ConnectActionEnum.CurrentAction);
        }

        private void UpdateServiceDomains(IEnumerable<UserServiceDomain> userServiceDomains)
        {
            flpCompanies.Text = accountInfo?.ServiceId;
            flpCompanies.UpdateUserDomains(accountInfo?.ServiceId, userServiceDomains, false);
        }

        #endregion Private Methods

        # region Implementation IClientEvents

        void IClientEventsListener.StateChanged(IAccountInfo info)
        {
            // Ignores null info and events for other accounts; for this account it stores the
            // newer instance before refreshing.
            if ((info == null) || (!info.EqualTo(accountInfo)))
                return;
            accountInfo = info;
            AccountInfoChanged();
        }

        /// <summary>
        /// Refreshes from the account info already held.
        /// </summary>
        void IClientEventsListener.StateChanged()
        {
            AccountInfoChanged();
        }

        void IClientEventsListener.InfoChanged(IClientInfo info)
        {
            if (InvokeRequired)
            {
                // Re-enters this same method on the UI thread.
                Invoke(new MethodInvoker(() => ((IClientEventsListener)this).InfoChanged(info)));
                return;
            }
            // The domains come from the event's info, but the service id still comes from this
            // pane's account.
            UpdateServiceDomains(info.GetPreferedDomains());
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Runs only once: it disposes the components and leaves UpdatableList so client events
            // stop reaching this pane.
            if (!IsDisposed & disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
                Globals.ThisAddIn.UpdatableList.Remove(this);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stacks 13 controls in rows 0 to 12 of tlpControls, from the account title down to the
        /// error label, with layout taken from resources.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(SpAccountDetails));
            lblCompanyTitle = new Label();
            flpCompanies = new FlowLayoutPanel();
            lblAccount = new Label();
            lblAccountTitle = new Label();
            btnDelete = new SwpRegularButton(components);
            lblStateTitle = new Label();
            lblStateError = new Label();
            btnConnect = new SwpRegularButton(components);
            lblState = new Label();
            lblProtection = new Label();
            btnChangePassword = new SwpRegularButton(components);
            lblTypeTitle = new Label();
            lblType = new Label();
            tlpControls = new TableLayoutPanel();
            tlpControls.SuspendLayout();
            SuspendLayout();
            // 
            // lblCompanyTitle
            // 
            resources.ApplyResources(lblCompanyTitle, "lblCompanyTitle");
            lblCompanyTitle.BackColor = Color.Transparent;
            lblCompanyTitle.Name = "lblCompanyTitle";
            // 
            // flpCompanies
            // 
            resources.ApplyResources(flpCompanies, "flpCompanies");
            flpCompanies.Name = "flpCompanies";
            // 
            // lblAccount
            // 
            resources.ApplyResources(lblAccount, "lblAccount");
            lblAccount.BackColor = Color.Transparent;
            lblAccount.Name = "lblAccount";
            // 
            // lblAccountTitle
            // 
            resources.ApplyResources(lblAccountTitle, "lblAccountTitle");
            lblAccountTitle.BackColor = Color.Transparent;
            lblAccountTitle.Name = "lblAccountTitle";
            // 
            // btnDelete
            // 
            resources.ApplyResources(btnDelete, "btnDelete");
            btnDelete.Name = "btnDelete";
            btnDelete.UseVisualStyleBackColor = false;
            btnDelete.Click += btnDelete_Click;
            // 
            // lblStateTitle
            // 
            resources.ApplyResources(lblStateTitle, "lblStateTitle");
            lblStateTitle.BackColor = Color.Transparent;
            lblStateTitle.Name = "lblStateTitle";
            // 
            // lblStateError
            // 
            resources.ApplyResources(lblStateError, "lblStateError");
            lblStateError.BackColor = Color.Transparent;
            lblStateError.Name = "lblStateError";
            // 
            // btnConnect
            // 
            resources.ApplyResources(btnConnect, "btnConnect");
            btnConnect.Name = "btnConnect";
            btnConnect.UseVisualStyleBackColor = false;
            btnConnect.Click += btnConnect_Click;
            // 
            // lblState
            // 
            resources.ApplyResources(lblState, "lblState");
            lblState.BackColor = Color.Transparent;
            lblState.Name = "lblState";
            // 
            // lblProtection
            // 
            resources.ApplyResources(lblProtection, "lblProtection");
            lblProtection.BackColor = Color.Transparent;
            lblProtection.Name = "lblProtection";
            // 
            // btnChangePassword
            // 
            resources.ApplyResources(btnChangePassword, "btnChangePassword");
            btnChangePassword.Name = "btnChangePassword";
            btnChangePassword.UseVisualStyleBackColor = false;
            btnChangePassword.Click += btnChangePassword_Click;
            // 
            // lblTypeTitle
            // 
            resources.ApplyResources(lblTypeTitle, "lblTypeTitle");
            lblTypeTitle.BackColor = Color.Transparent;
            lblTypeTitle.Name = "lblTypeTitle";
            // 
            // lblType
            // 
            resources.ApplyResources(lblType, "lblType");
            lblType.BackColor = Color.Transparent;
            lblType.Name = "lblType";
            // 
            // tlpControls
            // 
            resources.ApplyResources(tlpControls, "tlpControls");
            tlpControls.Controls.Add(lblAccountTitle, 0, 0);
            tlpControls.Controls.Add(lblAccount, 0, 1);
            tlpControls.Controls.Add(btnDelete, 0, 2);
            tlpControls.Controls.Add(lblTypeTitle, 0, 3);
            tlpControls.Controls.Add(lblType, 0, 4);
            tlpControls.Controls.Add(lblCompanyTitle, 0, 5);
            tlpControls.Controls.Add(flpCompanies, 0, 6);
            tlpControls.Controls.Add(lblProtection, 0, 7);
            tlpControls.Controls.Add(btnChangePassword, 0, 8);
            tlpControls.Controls.Add(lblStateTitle, 0, 9);
            tlpControls.Controls.Add(lblState, 0, 10);
            tlpControls.Controls.Add(btnConnect, 0, 11);
            tlpControls.Controls.Add(lblStateError, 0, 12);
            tlpControls.Name = "tlpControls";
            // 
            // SpAccountDetails
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            Controls.Add(tlpControls);
            Name = "SpAccountDetails";
            Controls.SetChildIndex(tlpControls, 0);
            tlpControls.ResumeLayout(false);
            tlpControls.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
