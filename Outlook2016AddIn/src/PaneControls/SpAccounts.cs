/*
 * Shows one ScAccountBox per account in a flow panel, forwards each box's Registration, Details,
 * Connect and Disconnect events as the pane's own, and lets one button either start a refresh or
 * cancel it. Init(null) shows an initializing message and hides the button, while Init with
 * accounts clears the message, shows the button and adds or re-inits boxes, matched by EqualTo.
 * Every add or remove of a box schedules a deferred OnResize, which stretches the panels and boxes
 * to the pane's width, clamped to a scaled minimum. The isRefreshing flag is shared by the button
 * click, RefreshStart and RefreshComplete, and the client manager's ServicesRefreshed callback
 * ends a running refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Controls;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Outlook2016AddIn.PaneControls
{
    public partial class SpAccounts : SpBasePane, IInitablePane<IEnumerable<IAccountInfo>>, IClientManagerEventsListener
    {
        #region Constants

        /// <summary>
        /// Minimum width before scaling; InvalidateSize also passes it as the delay argument of
        /// DeferredInvoke.
        /// </summary>
        private const int MIN_WDITH = 200;

        #endregion

        /// <summary>
        /// True from RefreshStart until RefreshComplete; decides whether a button click cancels or
        /// starts a refresh.
        /// </summary>
        private bool isRefreshing;

        #region Events

        public event EventHandler RefreshAccounts;

        /// <summary>
        /// The argument is ignored and EventArgs.Empty is always sent; copying the delegate to a
        /// local keeps a handler removed between the null check and the call from causing a null
        /// reference.
        /// </summary>
        private void RaiseRefreshEvent(EventArgs empty)
        {
            var ev = RefreshAccounts;

            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs<IAccountInfo>> Registration;

        public event EventHandler<EventArgs<IAccountInfo>> ShowDetails;

        public event EventHandler<EventArgs<IAccountInfo>> Connect;

        public event EventHandler<EventArgs<IAccountInfo>> Disconnect;

        /// <summary>
        /// OnCustomDesigner must follow InitializeComponent because it walks flpAccounts; the
        /// UpdatableList entry added here is removed in Dispose.
        /// </summary>
        public SpAccounts()
        {
            // This call is required by the designer.
            InitializeComponent();
            OnCustomDesigner();

            Globals.ThisAddIn.UpdatableList.Add(this);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.SuspendDrawing();

                // Removes the pane from UpdatableList only if it is not yet marked disposed.
                if (!IsDisposed)
                {
                    Globals.ThisAddIn.UpdatableList.Remove(this);
                }
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
                // Disposes every child of the flow panel, so boxes still shown at teardown are
                // released with the pane.
                ReleaseBoxes();
            }

            base.Dispose(disposing);
        }

        #region IInitablePane Members

        void IInitablePane.Init()
        {
            // Passing null puts the pane in its initializing state.
            Init(null);
        }

        public void Init(IEnumerable<IAccountInfo> accounts)
        {
            // Calls from another thread are run synchronously on the UI thread, then this call
            // returns.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => Init(accounts)));
                return;
            }

            if (accounts != null)
            {
                MessageHelper.ShowText(lblState, null);
                btnRefreshAccounts.Visible = true;

                // Existing boxes are not cleared first, so boxes for accounts absent from the list
                // stay visible.
                foreach (var account in accounts)
                {
                    AddAccountBox(account);
                }
            }
            else
            {
                MessageHelper.ShowText(lblState, "AccState00_Initializing");
                btnRefreshAccounts.Visible = false;
            }
        }

        #endregion

        #region IClientManagerEventsListener Members

        void IClientManagerEventsListener.ServicesRefreshed()
        {
            RefreshComplete();
        }

        #endregion

        #region Internal

        internal void ClearAccounts()
        {
            // ToList takes a snapshot, since RemoveAccountBox changes the Controls collection
            // being enumerated.
            flpAccounts.Controls.OfType<ScAccountBox>().ToList().ForEach(RemoveAccountBox);
            InvalidateSize();
        }

        internal void AddAccountBox(IAccountInfo accountInfo)
        {
            // Counts every control in the panel, not only boxes; with two controls present a new
            // box gets TabIndex 4.
            var index = flpAccounts.Controls.Count;
            var box = flpAccounts.Controls.OfType<ScAccountBox>().FirstOrDefault(b => b.EqualTo(accountInfo));

            if (box == null)
            {
                box = new ScAccountBox
                {
                    ScaleFactor = ScaleFactor,
                    TabIndex = 2 + index
                };
                box.Registration += AccountBox_Registration;
                box.Details += AccountBox_Details;
                box.Connect += AccountBox_Connect;
                box.Disconnect += AccountBox_Disconnect;

                flpAccounts.Controls.Add(box);
            }

            // Runs for new and found boxes alike, so adding an account that already has a box
            // updates it instead of adding a second one.
            box.Init(accountInfo);
            InvalidateSize();
        }

        /// <summary>
        /// Throws on null; if no box matches, nothing changes and no resize is scheduled.
        /// </summary>
        internal void RemoveAccountBox(IAccountInfo accountInfo)
        {
            if (accountInfo == null)
            {
                throw new ArgumentNullException("accountInfo");
            }

            var box = flpAccounts.Controls.OfType<ScAccountBox>().FirstOrDefault(c => c.EqualTo(accountInfo));

            if (box != null)
            {
                RemoveAccountBox(box);
                InvalidateSize();
            }
        }

        #endregion

        #region Methods

        private void RemoveAccountBox(ScAccountBox accountBox)
        {
            if (accountBox == null)
            {
                throw new ArgumentNullException("foundControl");
            }

            // The box is hidden and removed before its handlers are detached and it is disposed,
            // so the disposed box keeps no reference to this pane's handlers.
            accountBox.Visible = false;
            flpAccounts.Controls.Remove(accountBox);
            accountBox.Registration -= AccountBox_Registration;
            accountBox.Details -= AccountBox_Details;
            accountBox.Connect -= AccountBox_Connect;
            accountBox.Disconnect -= AccountBox_Disconnect;

            accountBox.Dispose();
        }

        protected override void OnCustomDesigner()
        {
            flpAccounts.Controls.OfType<IPane>().ToList().ForEach(p => p.CustomDesigner());
            flpAccounts.Controls.OfType<ScAccountBox>().All(b => b.UpdateResources());
            base.OnCustomDesigner();
        }

        protected override void OnResize(EventArgs e)
        {
            if (tlpControlsPanel != null)
            {
                try
                {
                    flpAccounts.SuspendLayout();
                    tlpControlsPanel.SuspendLayout();
                    SuspendLayout();

                    // The width used never drops below the scaled minimum: a client width of 150
                    // with a scaled minimum of 200 gives rcWidth 200; the panels are then 4 scaled
                    // units narrower and each box 10.
                    var minWidth = CommonTypes.CeilingScaled(MIN_WDITH, ScaleFactor);
                    var rcWidth = ClientSize.Width > minWidth ? ClientSize.Width : minWidth;

                    flpAccounts.Width = rcWidth - CommonTypes.CeilingScaled(4f, ScaleFactor);

                    foreach (Control item in flpAccounts.Controls)
                    {
                        item.Width = rcWidth - CommonTypes.CeilingScaled(10f, ScaleFactor);
                    }

                    tlpControlsPanel.Width = rcWidth - CommonTypes.CeilingScaled(4f, ScaleFactor);
                    // The table's height follows the bottom of the account list, so it grows with
                    // the number of boxes.
                    tlpControlsPanel.Height = flpAccounts.Bottom;
                }
                finally
                {
                    // Runs even if sizing throws, so the three layouts are never left suspended.
                    flpAccounts.ResumeLayout();
                    tlpControlsPanel.ResumeLayout();
                    ResumeLayout();
                }
            }

            base.OnResize(e);
        }

        public override IEnumerable<Control> GetScalableChilds()
        {
            // Only the flow panel's children are scaled through this path, not the button or
            // label.
            return flpAccounts.Controls.OfType<Control>();
        }

        #endregion

        #region Event Handlers

        private void btnRefreshAccounts_Click(object sender, EventArgs e)
        {
            if (isRefreshing)
            {
                // cancel
                RefreshComplete();
                RaiseCancelEvent(EventArgs.Empty);
            }
            else
            {
                // refresh
                RefreshStart();
                RaiseRefreshEvent(EventArgs.Empty);
            }
        }

        #region Account Event Handlers

        private void AccountBox_Registration(object sender, EventArgs<IAccountInfo> e)
        {
            // Passes the box's event args on unchanged, with the pane as sender instead of the
            // box; the other three box handlers work the same way.
            var ev = Registration;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        private void AccountBox_Details(object sender, EventArgs<IAccountInfo> e)
        {
            var ev = ShowDetails;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        private void AccountBox_Disconnect(object sender, EventArgs<IAccountInfo> e)
        {
            var ev = Disconnect;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        private void AccountBox_Connect(object sender, EventArgs<IAccountInfo> e)
        {
            var ev = Connect;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        #endregion Account Event Handlers

        #endregion
        private void RefreshStart()
        {
            btnRefreshAccounts.Text = MessageHelper.GetResource("ActCancel_Text");
            Cursor = Cursors.WaitCursor;
            isRefreshing = true;
        }

        private void RefreshComplete()
        {
            // Returns early when no refresh is running, so a ServicesRefreshed callback outside a
            // user refresh leaves the button and cursor alone.
            if (!isRefreshing) return;

            var resources = new ComponentResourceManager(typeof(SpAccounts));

            // Restores the button text from the pane's resources under the same key that
            // ApplyResources used in InitializeComponent.
            btnRefreshAccounts.Text = resources.GetString("btnRefreshAccounts.Text");
            Cursor = Cursors.Default;
            isRefreshing = false;
        }

        private void ReleaseBoxes()
        {
            // Removes and disposes every child of the flow panel, not only account boxes, without
            // detaching event handlers.
            flpAccounts.Controls.Cast<Control>()
                .ToList()
                .ForEach(c =>
                {
                    flpAccounts.Controls.Remove(c);
                    c.Dispose();
                });
        }

        private void InvalidateSize()
        {
            // The resize runs later through DeferredInvoke, not inline, with MIN_WDITH as its
            // delay argument.
            this.DeferredInvoke(() => this.OnResize(EventArgs.Empty), MIN_WDITH);
        }
    }
}
