/*
 * Shows delivery tracking for an email's recipients in a SwpTrackingControl, with an error label
 * above it. Init attaches a delivery controller, subscribes to its error and update events, and
 * loads the recipients and all of their deliveries in one suspended batch. Each later update event
 * reloads the deliveries of the one recipient it names. Dispose detaches the controller through
 * ReleaseController.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Scalables;
using Outlook2016AddIn.Controllers;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Outlook2016AddIn.EmailDetails
{
    [ExcludeFromCodeCoverage]
    public partial class StbTracking : ScScalableUserControl, IPane, ILocalizable
    {
        /// <summary>
        /// Set by Init and cleared by ReleaseController during Dispose.
        /// </summary>
        private IDeliveryInfoController controller;

        private readonly int DeliveryInfoPageSize = SettingsManager.DeliveryInfoPageSize;

        public StbTracking()
        {
            InitializeComponent();

            // The tracking options are read from settings once, at construction.
            trackingControl.CreateChildHandles = SettingsManager.CreateTrackingHandles;
            trackingControl.ShowTimeline = SettingsManager.ShowTrackingTimeline;
            trackingControl.TimelinePageSize = SettingsManager.TrackingTimelinePageSize;

            OnCustomDesigner();
        }

        public StbTracking(IContainer container)
            : this()
        {
            // Adding the control to the container means it is disposed along with the container.
            container.Add(this);
        }
        void IPane.CustomDesigner()
        {
            if (InvokeRequired)
            {
                // Marshals the call to the UI thread and blocks until it has finished.
                Invoke(new MethodInvoker(() => { ((IPane)this).CustomDesigner(); }));
                return;
            }

            try
            {
                // Drawing and layout are suspended so that theming causes a single repaint. The
                // finally block resumes both even if OnCustomDesigner throws.
                CommonTypes.SuspendDrawing(this);
                SuspendLayout();

                OnCustomDesigner();
            }
            finally
            {
                ResumeLayout(false);
                CommonTypes.ResumeDrawing(this);
            }
        }


        void ILocalizable.ChangeCulture(CultureInfo culture)
        {
            CommonTypes.RunRootSuspendedWithWaitCursor(this, () =>
            {
                var resources = new ComponentResourceManager(typeof(StbTracking));

                // This overload applies resources for the current UI culture; the culture argument
                // is not passed on.
                resources.ApplyResources(trackingControl, trackingControl.Name);

                // The table width is reset to the client width and every item is collapsed before
                // the refresh.
                tlpMain.Width = ClientSize.Width;

                trackingControl.CollapseAll();

                trackingControl.Refresh();
            });
        }

        internal void Init(IDeliveryInfoController controller)
        {
            // Hides any error left over from an earlier controller.
            lblErrorText.Visible = false;

            this.controller = controller;

            this.controller.OnError += ShowError;
            this.controller.InfosUpdated += Controller_InfosUpdated;

            // Batches the recipient and delivery additions so the control updates once, at
            // ResumeUpdates.
            trackingControl.SuspendUpdates();
            trackingControl.AddRecipients(controller.Recipients.Select(r => new RecipientInfo { Type = r.Type, Address = r.Address }));

            trackingControl.AddDeliveries(controller.LoadAll());

            trackingControl.ResumeUpdates();
        }


        private void ShowError(object sender, IResult error)
        {
            MessageHelper.ShowError(lblErrorText, error);
        }

        private void Controller_InfosUpdated(object sender, EventArgs<EmailAddress, SeekOrigin> e)
        {
            var recipient = e.FirstValue;

            // Reloads only the recipient named by FirstValue. The SeekOrigin value is not used
            // here.
            var list = controller.Load(recipient, 0, -1);

            trackingControl.AddDeliveries(list);
        }

        private void ReleaseController()
        {
            // The null check lets Dispose run even when Init was never called.
            if (controller != null)
            {
                controller.OnError -= ShowError;
                controller.InfosUpdated -= Controller_InfosUpdated;

                controller = null;
            }
        }

        /// <summary>
        /// Called from the constructor and from CustomDesigner, and can be overridden to extend the
        /// theming.
        /// </summary>
        protected virtual void OnCustomDesigner()
        {
            this.BackColor = ControlsLibrary.SettingsManager.Clr_Theme_Background;
            this.Font = ControlsLibrary.SettingsManager.Font_Base;
            this.ForeColor = ControlsLibrary.SettingsManager.Clr_Theme_Text_Primary;

            trackingControl.SubtitleFont = ControlsLibrary.SettingsManager.Font_BaseBold;
            trackingControl.TitleFont = ControlsLibrary.SettingsManager.Font_H2Bold;

            trackingControl.BackColor = BackColor;
            trackingControl.ForeColor = SettingsManager.Clr_Theme_EnableBtn;
            trackingControl.Theme = SettingsManager.CurrentTheme;
        }

        #region IScalableControl

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);

            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }
        
        public override IEnumerable<Control> GetScalableChilds()
        {
            return new[] { trackingControl, };
        }

        private void trackingControl_ContentSizeChanged(object sender, EventArgs e)
        {
            // Sets the height to the content height so the table row fits the content. The width
            // is left unchanged.
            Size controlSize = trackingControl.ContentSize;

            trackingControl.Height = controlSize.Height;
        }

        #endregion IScalableControl
    }
}
