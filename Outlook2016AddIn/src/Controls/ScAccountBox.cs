/*
 * Shows one account in a bordered panel: its name, service tiles, connection state, an action
 * button, an error line and a version notice. The constructor adds the box to the add-in's
 * updatable list and Dispose removes it. Init stores the account, and after that each client event
 * that matches calls UpdateInfo, which moves to the UI thread and rebuilds every part while layout
 * is suspended. Clicks change no state themselves; they raise Registration, Details, Connect or
 * Disconnect with the stored account, or open the update page. The box's own size follows the
 * inner table whenever the table resizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.Controls
{
    public partial class ScAccountBox : SwpBorderedControl, IPane, IClientEventsListener
    {
        /// <summary>
        /// Lower bound on the box's width; tlpStructure_Resize never sets Width below it.
        /// </summary>
        private const int MINIMUM_WIDTH = 200;
        /// <summary>
        /// Null until Init; UpdateInfo and the account-specific listener return early while it is
        /// null.
        /// </summary>
        private IAccountInfo accountInfo;

        /// <summary>
        /// Compared with the account's required and recommended versions to enable the action
        /// button and to choose the version notice.
        /// </summary>
        private AppVersion CurrentVersion
        {
            get { return ThisAddIn.Version; }
        }

        public event EventHandler<EventArgs<IAccountInfo>> Registration;
        public event EventHandler<EventArgs<IAccountInfo>> Details;
        public event EventHandler<EventArgs<IAccountInfo>> Connect;
        public event EventHandler<EventArgs<IAccountInfo>> Disconnect;

        public ScAccountBox()
        {
            InitializeComponent();
            lblConnectState.ForeColor = SettingsManager.Clr_Text_Secondary;
            CustomDesigner();
            Globals.ThisAddIn.UpdatableList.Add(this);
        }

        protected override void Dispose(bool disposing)
        {
            SuspendLayout();
            if (!IsDisposed)
                Globals.ThisAddIn.UpdatableList.Remove(this);
            base.Dispose(disposing);
        }

        #region IClientEventsListener

        void IClientEventsListener.StateChanged(IAccountInfo info)
        {
            // Events for other accounts are ignored; before Init assigns an account, every event
            // is ignored.
            if (accountInfo == null || !info.EqualTo(accountInfo)) return;
            UpdateInfo();
        }

        /// <summary>
        /// This overload and InfoChanged refresh whatever the account is; UpdateInfo still returns
        /// early before Init.
        /// </summary>
        void IClientEventsListener.StateChanged()
        {
            UpdateInfo();
        }

        void IClientEventsListener.InfoChanged(IClientInfo info)
        {
            UpdateInfo();
        }

        #endregion

        #region IElement

        public void Init(IAccountInfo info)
        {
            accountInfo = info;
            UpdateInfo();
        }

        public void CustomDesigner()
        {
            lblErrorMessage.ForeColor = SettingsManager.Clr_Theme_Text_Error;
            BackColor = SettingsManager.Clr_Theme_ControlBackground;
            BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
            ForeColor = SettingsManager.Clr_Theme_EnableBtn;

            ControlsLibrary.CommonExt.CustomDesigner(flpCompanies);
        }

        #endregion

        /// <summary>
        /// False for a null argument; otherwise the argument's own EqualTo decides, compared
        /// against the stored account, which may still be null before Init.
        /// </summary>
        public bool EqualTo(IAccountInfo sourceInfo)
        {
            return sourceInfo != null && sourceInfo.EqualTo(accountInfo);
        }

        public override IEnumerable<Control> GetScalableChilds()
        {
            // A copy of the current tiles is returned, so later changes to flpCompanies.Controls
            // do not alter the returned list.
            return new List<Control>(flpCompanies.Controls.OfType<Control>());
        }

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);

            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }

        /// <summary>
        /// Fits the label and the table to the wrapped text, measured at the label's current width.
        /// For example, a measured 47.3 against a label height of 30 gives a delta of 17.3, rounded
        /// up to 18, and both heights grow by 18. A negative delta, such as -12.5, gives -12 and
        /// shrinks both. Nothing changes while the label is hidden.
        /// </summary>
        private void lblErrorMessage_TextChanged(object sender, EventArgs e)
        {
            var size = lblErrorMessage.CreateGraphics().MeasureString(lblErrorMessage.Text, lblErrorMessage.Font,
                lblErrorMessage.Width);
            var delta = size.Height - lblErrorMessage.Height;
            if (lblErrorMessage.Visible)
            {
                var growth = (int)Math.Ceiling(delta);
                lblErrorMessage.Height += growth;
                // The table grows by the same delta as the label.
                tlpStructure.Height += growth;
            }
        }

        private void tlpStructure_Resize(object sender, EventArgs e)
        {
            // For example, a 150-wide table with 10 of horizontal padding gives 160, so Width is
            // clamped to 200; a 250-wide table gives 260.
            Width = tlpStructure.Width + Padding.Horizontal > MINIMUM_WIDTH
                ? tlpStructure.Width + Padding.Horizontal
                : MINIMUM_WIDTH;
            Height = tlpStructure.Height + Padding.Vertical;
        }

        private void btnDetails_Click(object sender, EventArgs e)
        {
            var data = EventArgsExt.Create(accountInfo);
            // CompareExchange with null and null reads the event field once, so the delegate that
            // is checked is the one that is invoked. The sender passed on is the button, not this
            // box.
            Interlocked.CompareExchange(ref Details, null, null)?.Invoke(sender, data);
        }

        private void btnAction_Click(object sender, EventArgs e)
        {
            var data = EventArgsExt.Create(accountInfo);
            // Any registration state other than On raises Registration, whatever the client state
            // is.
            if (accountInfo.RegisterState != RegistrationStatusEnum.On)
            {
                Interlocked.CompareExchange(ref Registration, null, null)?.Invoke(sender, data);
            }
            else
            {
                // ConnectFail cancels the connection, as the button's text says; the other states raise nothing here.
                switch (accountInfo.ClientState)
                {
                    case ClientStateEnum.Disconnected:
                        Interlocked.CompareExchange(ref Connect, null, null)?.Invoke(sender, data);
                        break;
                    case ClientStateEnum.ConnectFail:
                    case ClientStateEnum.Connected:
                        Interlocked.CompareExchange(ref Disconnect, null, null)?.Invoke(sender, data);
                        break;
                }
            }
        }

        private void lnkVersionUpdate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Globals.ThisAddIn.OpenUpdatePage(accountInfo.VersionRecommended);
        }

        private void UpdateInfo()
        {
            // Client events can arrive before Init assigns the account; there is nothing to show yet.
            if (accountInfo == null) return;
            try
            {
                // Invoke runs this same method on the UI thread and blocks the caller until it
                // finishes.
                if (InvokeRequired)
                {
                    Invoke((MethodInvoker)(UpdateInfo));
                    return;
                }

                // The account's line is laid out first: the service tiles are measured for the width it gives the table.
                lblAccount.SetControlText(tlpStructure, accountInfo.Account);

                try
                {
                    tlpStructure.SuspendLayout();
                    SuspendLayout();

                    using (CreateGraphics())
                    {
                        // Tiles start at the account label's left margin so that they line up
                        // under it.
                        int left = lblAccount.Margin.Left;
                        flpCompanies.UpdateUserDomains(accountInfo.ServiceId, accountInfo.GetPreferedDomains(), true,
                            left, ScaleFactor);
                    }

                    // Only these four states set the button's text; in any other state the button
                    // is disabled and keeps its previous text.
                    switch (accountInfo.ClientState)
                    {
                        case ClientStateEnum.Unregistered:
                        case ClientStateEnum.Connected:
                        case ClientStateEnum.Disconnected:
                        case ClientStateEnum.ConnectFail:
                            btnAction.Text = accountInfo.GetConnectAction();
                            btnAction.Enabled = CurrentVersion >= accountInfo.VersionRequired;
                            break;
                        default:
                            btnAction.Enabled = false;
                            break;
                    }

                    var colorState = accountInfo.GetConnectStateColor();
                    var connectState = accountInfo.GetConnectState();
                    lblConnectState.ShowText(colorState, connectState);

                    // Runs after the button has been set, because a version below the required one
                    // disables the button again.
                    AdjustMessages();
                }
                finally
                {
                    // Runs in finally so that layout resumes even if a step throws.
                    tlpStructure.ResumeLayout(false);
                    tlpStructure.PerformLayout();
                    ResumeLayout(false);
                    PerformLayout();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Sets the error line by priority: the account's own error text, then the read-only
        /// notice, and otherwise a clear. The clear happens only when the label shows text or is
        /// visible. The version notice is chosen separately. Example: with current 2.0, required
        /// 2.1 and recommended 2.2, the required branch shows the red notice and disables the
        /// button; with current 2.1, the blue recommended notice is shown instead.
        /// </summary>
        private void AdjustMessages()
        {
            if (!string.IsNullOrEmpty(accountInfo.ErrorMessage))
            {
                lblErrorMessage.ShowError(accountInfo.ErrorMessage);
            }
            else if (accountInfo.ServiceMode == ServiceModeEnum.ReadOnly)
            {
                lblErrorMessage.ShowError("MsgReadOnlyMode");
            }
            else if (!string.IsNullOrEmpty(lblErrorMessage.Text) || lblErrorMessage.Visible)
            {
                lblErrorMessage.ShowError((string)null);
            }

            // Required is checked before recommended, so a version that is too old shows only the
            // stricter notice.
            if (CurrentVersion < accountInfo.VersionRequired)
            {
                lnkVersionUpdate.ShowError("MsgRequireVersion", accountInfo.Account, accountInfo.VersionRecommended);
                lnkVersionUpdate.LinkColor = SettingsManager.Clr_Theme_Text_Error;
                btnAction.Enabled = false;
            }
            else if (CurrentVersion < accountInfo.VersionRecommended)
            {
                lnkVersionUpdate.ShowText(ForeColor, "MsgRecommendedVersion", accountInfo.Account,
                    accountInfo.VersionRecommended);
                lnkVersionUpdate.LinkColor = System.Drawing.Color.Blue;
                lnkVersionUpdate.Visible = true;
            }
            else
                lnkVersionUpdate.Visible = false;
        }
    }
}
