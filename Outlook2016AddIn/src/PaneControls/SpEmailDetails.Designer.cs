namespace Outlook2016AddIn.PaneControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using ClientTypes;
    using ControlsLibrary;
    using ControlsLibrary.Controls;
    using ControlsLibrary.Interfaces;
    using Controllers;
    using EmailDetails;
    using Interfaces;
    using NLog;
    using Utils;
    using ILogger = ClientTypes.ILogger;
    using SettingsManager = Utils.SettingsManager;

    /// <summary>
    /// Receiver or Sender's mail view.
    /// </summary>
    public class SpEmailDetails : SpBasePane, IInitablePane<ISecuredMailProxy>, IInitablePane,
        IInitablePane<ISecuredMailProxy, IContentManager>, IComposingListener, IValidatableObject,
        IClientEventsListener
    {
        private const string TAB_SERVICES = "pnlServices";

        private const string TAB_ATTACHMENTS = "pnlAttachments";

        private const string TAB_RESTRICTIONS = "pnlRestrictions";

        private const string TAB_TRACKING = "pnlTracking";

        private const string TAB_RECALL = "pnlRecall";

        private const string TAB_SCHEDULERECALL = "pnlScheduleRecall";

        private const string TAB_EXT_USERS = "pnlExternalUsers";

        private const int AUTOSCROLL_MIN_WIDTH = 200;

        private static int counter = 0;

        private ILogger logger;

        private ILogger Logger =>
            this.logger ?? (this.logger = new LoggerWrap(LogManager.GetLogger($"DetailsPane_{SpEmailDetails.counter++}")));

        private bool listening = false;

        private EmailDetailsEnum currentTabValue;

        private Control currentPanel;

        private IContentManager manager;

        private IRecallController recallController;

        private ISecuredMailProxy secureMail;

        private IMailItemParser composingMail => this.secureMail;

        private StbServices PnlServices
        {
            get
            {
                StbServices result = this.TryGetPanel(SpEmailDetails.TAB_SERVICES) as StbServices;
                if (result == null)
                {
                    result = this.CreatePanel<StbServices>(SpEmailDetails.TAB_SERVICES);
                    result.AddClient += new EventHandler(this.Services_AddClient);
                    result.Init(this.secureMail.SenderAddress);
                    var comp = this.composingMail;
                    if (comp != null)
                        result.UpdateRecipients(comp.Recipients);
                }

                return result;
            }
        }

        private StbAttachments PnlAttachments
        {
            get
            {
                StbAttachments result = this.TryGetPanel(SpEmailDetails.TAB_ATTACHMENTS) as StbAttachments;
                if (result == null)
                {
                    result = this.CreatePanel<StbAttachments>(SpEmailDetails.TAB_ATTACHMENTS);
                    result.AddAttachment += new EventHandler(this.Attachments_AddHandler);
                    result.DeleteAttachment += new EventHandler<EventArgs<IComposingAttachmentProxy>>(this.Attachments_DeleteHandler);
                    if (this.manager == null)
                    {
                        ((IInitablePane<ISecuredMailProxy>)result).Init(this.secureMail);
                        result.ComposingMode = this.secureMail.CryptoMode >= SecureModeEnum.Secured ? SecureEmailComposingMode.Secured : SecureEmailComposingMode.Unprotected;
                    }
                    else
                    {
                        ((IInitablePane<IEnumerable<RdResource>>)result).Init(this.manager.GetResources().Where(r => !r.IsHidden));
                        result.ComposingMode = SecureEmailComposingMode.Viewer;
                    }

                    result.Enabled = this.GetDetailsEnabled();
                }

                return result;
            }
        }

        private StbRestrictions PnlRestrictions
        {
            get
            {
                StbRestrictions result = this.TryGetPanel(SpEmailDetails.TAB_RESTRICTIONS) as StbRestrictions;
                if (result == null)
                {
                    result = this.CreatePanel<StbRestrictions>(SpEmailDetails.TAB_RESTRICTIONS);
                    result.RestrictionsChanging += new EventHandler<RestrictionsChangingEventArgs>(this.Restrictions_RestrictionsChanging);
                    result.Enabled = this.GetDetailsEnabled();
                    if (this.manager != null)
                    {
                        result.Restrictions = this.manager.Cryptocontent?.Restrictions ?? RestrictionsEnum.FullAccess;
                    }
                }

                return result;
            }
        }

        private StbTracking PnlTracking
        {
            get
            {
                StbTracking result = this.TryGetPanel(SpEmailDetails.TAB_TRACKING) as StbTracking;
                if (result == null)
                {
                    result = this.CreatePanel<StbTracking>(SpEmailDetails.TAB_TRACKING);
                    var sendDate = this.secureMail.SentDate;
                    IDeliveryInfoController ctrl = DeliveryInfoController.GetController(this.manager, this.composingMail.Recipients, sendDate);
                    result.Init(ctrl);
                }

                return result;
            }
        }

        private StbRecall PnlRecall
        {
            get
            {
                StbRecall result = this.TryGetPanel(SpEmailDetails.TAB_RECALL) as StbRecall;
                if (result == null)
                {
                    result = this.CreatePanel<StbRecall>(SpEmailDetails.TAB_RECALL);
                    this.recallController = new RecallController(result);
                    this.recallController.Init(this.manager);
                }

                return result;
            }
        }

        private StbScheduleRecall PnlScheduleRecall
        {
            get
            {
                StbScheduleRecall result = this.TryGetPanel(SpEmailDetails.TAB_SCHEDULERECALL) as StbScheduleRecall;
                if (result == null)
                {
                    result = this.CreatePanel<StbScheduleRecall>(SpEmailDetails.TAB_SCHEDULERECALL);
                    if (this.manager?.Cryptocontent.RecallDelayed != null)
                        ((IInitablePane<DateTime>)result).Init(this.manager.Cryptocontent.RecallDelayed.Value);
                    else
                        ((IInitablePane)result).Init();
                }

                return result;
            }
        }

        private StbExternalUsers PnlExternalUsers
        {
            get
            {
                StbExternalUsers result = this.TryGetPanel(SpEmailDetails.TAB_EXT_USERS) as StbExternalUsers;
                if (result == null)
                {
                    result = this.CreatePanel<StbExternalUsers>(SpEmailDetails.TAB_EXT_USERS);
                }

                return result;
            }
        }

        internal string SelectedServiceId => this.TryGetPanel(SpEmailDetails.TAB_SERVICES) != null
            ? this.PnlServices.GetSelectedServiceId()
            : null;

        internal TriSelectEnum SelectedState => this.TryGetPanel(SpEmailDetails.TAB_SERVICES) != null
            ? this.PnlServices.GetSelectedState()
            : TriSelectEnum.Unselected;

        internal RestrictionsEnum Restrictions
        {
            get => this.PnlRestrictions.Restrictions;
            set => this.PnlRestrictions.Restrictions = value;
        }

        internal DateTime? RecallDelayed => this.PnlScheduleRecall.SelectedDate;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SpEmailDetails()
        {
            this.Logger.Trace(".ctor");

            this.InitializeComponent();

            this.btnServices.Tag = EmailDetailsEnum.edeServices;
            this.sepServices.Tag = EmailDetailsEnum.edeServices;

            this.btnAttachments.Tag = EmailDetailsEnum.edeAttachments;

            this.sepRestrictions.Tag = EmailDetailsEnum.edeRestrictions;
            this.btnRestrictions.Tag = EmailDetailsEnum.edeRestrictions;

            this.sepTracking.Tag = EmailDetailsEnum.edeTracking;
            this.btnTracking.Tag = EmailDetailsEnum.edeTracking;

            this.sepRecall.Tag = EmailDetailsEnum.edeRecall;
            this.btnRecall.Tag = EmailDetailsEnum.edeRecall;

            this.sepScheduledRecall.Tag = EmailDetailsEnum.edeScheduledRecall;
            this.btnScheduledRecall.Tag = EmailDetailsEnum.edeScheduledRecall;

            this.sepExtUsers.Tag = EmailDetailsEnum.edeExternalUsers;
            this.btnExtUsers.Tag = EmailDetailsEnum.edeExternalUsers;

            this.currentTabValue = EmailDetailsEnum.edeServices;

            this.OnCustomDesigner();
        }

        /// <summary>
        /// Releases all objects used by this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                this.SuspendDrawing();

                if (this.listening)
                {
                    this.listening = false;
                    Globals.ThisAddIn.UpdatableList.Remove(this);
                }

                if (this.components != null)
                {
                    this.components.Dispose();
                    this.components = null;
                }

                this.ClearTabs();
                this.ReleaseMailItem();
                this.manager = null;

                this.Logger.Trace($".dtor({disposing})");
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Set default state of details pane
        /// </summary>
        void IInitablePane.Init()
        {
            if (!this.listening)
            {
                this.listening = true;
                Globals.ThisAddIn.UpdatableList.Add(this);
            }

            this.ClearTabs();
        }

        void IInitablePane<ISecuredMailProxy>.Init(ISecuredMailProxy mail)
        {
            try
            {
                this.SuspendDrawing();
                ((IInitablePane)this).Init();
                this.UpdateSecureMail(mail);
                this.manager = null;

                this.btnRecall.Visible = false;
                this.sepRecall.Visible = false;
                this.btnTracking.Visible = false;
                this.sepTracking.Visible = false;

                var previousMode = this.currentTabValue;
                if (this.IsServicesVisible())
                {
                    this.currentTabValue = EmailDetailsEnum.edeServices;
                    this.OnTabChanged(EmailDetailsEnum.edeServices);
                    return;
                }

                this.SetTabVisible(EmailDetailsEnum.edeServices, false);

                switch (previousMode)
                {
                    case EmailDetailsEnum.edeServices:
                    case EmailDetailsEnum.edeAttachments:
                        this.OnTabChanged(EmailDetailsEnum.edeAttachments);
                        break;
                    default:
                        this.currentTabValue = EmailDetailsEnum.edeServices;
                        this.OnTabChanged(previousMode);
                        break;
                }
            }
            finally
            {
                this.ResumeDrawing();
            }
        }

        void IInitablePane<ISecuredMailProxy, IContentManager>.Init(ISecuredMailProxy mail, IContentManager manager)
        {
            try
            {
                this.SuspendDrawing();
                ((IInitablePane)this).Init();
                this.UpdateSecureMail(mail);
                this.manager = manager;

                this.btnExtUsers.Visible = false;
                this.sepExtUsers.Visible = false;

                this.SetTabVisible(EmailDetailsEnum.edeServices, false);
                this.btnScheduledRecall.Visible = false;
                this.sepScheduledRecall.Visible = false;

                var previousMode = this.currentTabValue;
                if (manager.IsSender)
                {
                    this.btnRecall.Visible = true;
                    this.sepRecall.Visible = true;
                    this.btnTracking.Visible = true;
                    this.sepTracking.Visible = true;
                    if (previousMode == EmailDetailsEnum.edeServices)
                    {
                        this.OnTabChanged(EmailDetailsEnum.edeTracking);
                        return;
                    }

                    this.currentTabValue = EmailDetailsEnum.edeServices;
                    this.OnTabChanged(previousMode);
                }
                else
                {
                    this.btnRecall.Visible = false;
                    this.sepRecall.Visible = false;
                    this.btnTracking.Visible = false;
                    this.sepTracking.Visible = false;

                    switch (previousMode)
                    {
                        case EmailDetailsEnum.edeServices:
                        case EmailDetailsEnum.edeTracking:
                        case EmailDetailsEnum.edeRecall:
                            this.OnTabChanged(EmailDetailsEnum.edeAttachments);
                            break;
                        default:
                            this.currentTabValue = EmailDetailsEnum.edeServices;
                            this.OnTabChanged(previousMode);
                            break;
                    }
                }
            }
            finally
            {
                this.ResumeDrawing();
            }
        }

        void IComposingListener.ModeChanged(SecureEmailComposingMode mode)
        {
            if (this.IsDisposed)
            {
                return;
            }

            switch (mode)
            {
                case SecureEmailComposingMode.Unprotected:
                    this.SetTabVisible(EmailDetailsEnum.edeServices, false);
                    this.SetTabVisible(EmailDetailsEnum.edeRestrictions, false);
                    this.SetTabVisible(EmailDetailsEnum.edeScheduledRecall, false);
                    this.SetTabVisible(EmailDetailsEnum.edeExternalUsers, false);
                    this.OnTabChanged(EmailDetailsEnum.edeAttachments);
                    break;
                case SecureEmailComposingMode.Secured:
                    this.SetTabVisible(EmailDetailsEnum.edeRestrictions, true);
                    this.SetTabVisible(EmailDetailsEnum.edeScheduledRecall, true);
                    this.SetTabVisible(EmailDetailsEnum.edeExternalUsers, true);
                    break;
            }

            if (this.TryGetPanel(SpEmailDetails.TAB_ATTACHMENTS) != null)
                this.PnlAttachments.ComposingMode = mode;
        }

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            foreach (var child in this.flpContent.Controls.OfType<IValidatableObject>())
            {
                foreach (var validationResult in child.Validate(validationContext))
                {
                    var childTabValue = (EmailDetailsEnum)Enum.Parse(typeof(EmailDetailsEnum), validationResult.MemberNames.First());
                    this.OnTabChanged(childTabValue);

                    return new[] { validationResult };
                }
            }

            return null;
        }

        void IClientEventsListener.StateChanged(IAccountInfo info)
        {
            if (this.IsDisposed)
                return;

            if (this.secureMail.SenderAddress != info.Account)
                return;

            try
            {
                if (this.UpdateServicesTab())
                    this.PnlServices.StateChanged(info);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        void IClientEventsListener.StateChanged()
        {
        }

        void IClientEventsListener.InfoChanged(IClientInfo info)
        {
            if (this.TryGetPanel(SpEmailDetails.TAB_SERVICES) is StbServices pnlServices)
            {
                this.PnlServices.InfoChanged(info);
            }
        }

        internal void ResetSelectedService()
        {
            if (this.TryGetPanel(SpEmailDetails.TAB_SERVICES) != null)
                this.PnlServices.ClearSelected();
        }

        internal void ShowTab(EmailDetailsEnum detailsTab)
        {
            this.OnTabChanged(detailsTab);
        }

        internal void StatusUpdate(StealthLink link, ResourceStatusInfo status)
        {
            if (this.IsDisposed)
            {
                return;
            }

            var resource = this.manager?.GetResource((string)link);
            if (resource != null)
            {
                if (resource.State != status.Status && status.Status != ResourceStatusEnum.rseNew)
                {
                    resource.State = status.Status;
                }

                this.PnlAttachments.Update(resource, null, this.manager.IsSender);
            }
        }

        internal void StatusUpdate(RdResource resource, DownloadProcessing? processing = null)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (this.TryGetPanel(SpEmailDetails.TAB_ATTACHMENTS) is StbAttachments pnlAttachments && !pnlAttachments.InternalChanging)
            {
                pnlAttachments.Update(resource, processing, this.manager != null && this.manager.IsSender);
                pnlAttachments.Refresh();
            }
        }

        internal void InvalidateContent()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.InvalidateContent));
                return;
            }

            this.timerRefreshContent.Stop();
            this.timerRefreshContent.Start();
        }

        internal IEnumerable<User> GetExtUsers()
        {
            return this.PnlExternalUsers.GetExtUsers();
        }

        internal void SyncAddresses(IEnumerable<User> users)
        {
            if (this.TryGetPanel(SpEmailDetails.TAB_EXT_USERS) is StbExternalUsers pnlExtUsers)
            {
                pnlExtUsers.SyncAddresses(users);
            }
        }

        internal void SetExtUsers(IEnumerable<User> extUsers, IEnumerable<ICountryPhoneCode> supportedCountries)
        {
            this.PnlExternalUsers.SetExtUsers(extUsers, supportedCountries);
        }

        /// <summary>
        /// Change colors
        /// </summary>
        protected override void OnCustomDesigner()
        {
            // Use these link properties to set link defaults
            btnServices.ActiveLinkColor = SettingsManager.Clr_Theme_Text_Primary;
            btnServices.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            btnServices.LinkColor = currentTabValue.Equals(btnServices.Tag) ? SettingsManager.Clr_Theme_Text_Header : SettingsManager.Clr_Theme_Text_Primary;

            // Use these link properties to set link defaults
            btnAttachments.ActiveLinkColor = SettingsManager.Clr_Theme_Text_Primary;
            btnAttachments.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            btnAttachments.LinkColor = currentTabValue.Equals(btnAttachments.Tag) ? SettingsManager.Clr_Theme_Text_Header : SettingsManager.Clr_Theme_Text_Primary;

            // Use these link properties to set link defaults
            btnRestrictions.ActiveLinkColor = SettingsManager.Clr_Theme_Text_Primary;
            btnRestrictions.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            btnRestrictions.LinkColor = currentTabValue.Equals(btnRestrictions.Tag) ? SettingsManager.Clr_Theme_Text_Header : SettingsManager.Clr_Theme_Text_Primary;

            btnExtUsers.ActiveLinkColor = SettingsManager.Clr_Theme_Text_Primary;
            btnExtUsers.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            btnExtUsers.LinkColor = currentTabValue.Equals(btnExtUsers.Tag) ? SettingsManager.Clr_Theme_Text_Header : SettingsManager.Clr_Theme_Text_Primary;

            // Use these link properties to set link defaults
            btnTracking.ActiveLinkColor = SettingsManager.Clr_Theme_Text_Primary;
            btnTracking.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            btnTracking.LinkColor = currentTabValue.Equals(btnTracking.Tag) ? SettingsManager.Clr_Theme_Text_Header : SettingsManager.Clr_Theme_Text_Primary;

            // Use these link properties to set link defaults
            this.btnRecall.ActiveLinkColor = SettingsManager.Clr_Theme_Text_Primary;
            this.btnRecall.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            this.btnRecall.LinkColor = this.currentTabValue.Equals(this.btnRecall.Tag) ? SettingsManager.Clr_Theme_Text_Header : SettingsManager.Clr_Theme_Text_Primary;

            this.btnScheduledRecall.ActiveLinkColor = SettingsManager.Clr_Theme_Text_Primary;
            this.btnScheduledRecall.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            this.btnScheduledRecall.LinkColor = this.currentTabValue.Equals(this.btnScheduledRecall.Tag) ? SettingsManager.Clr_Theme_Text_Header : SettingsManager.Clr_Theme_Text_Primary;

            this.flpContent.Controls.OfType<IPane>().All(p =>
                                                         {
                                                             p.CustomDesigner();
                                                             return true;
                                                         });

            base.OnCustomDesigner();
        }

        protected override bool HoldHiddenAlive() => true;

        protected override void OnResize(EventArgs e)
        {
            if (this.flpContent != null)
            {
                this.RecalcContentSize(this.flpContent.Controls.Cast<Control>().ToList());
            }
            base.OnResize(e);
        }

        private void tabCaptions_Change(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.OnTabChanged((EmailDetailsEnum)((Control)sender).Tag);
        }

        private void Services_AddClient(object sender, EventArgs e)
        {
            IAccountInfo info;
            IClientKey key = ClientKeyExt.Create(this.secureMail.SenderAddress, null);
            Globals.ThisAddIn.RegisterAndAddAccount(key, out info);
        }

        private void Attachments_AddHandler(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Multiselect = true;
                dlg.CheckFileExists = true;
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                dlg.FileNames.All(f => this.secureMail.TryAddAttachment(f));
            }

            this.InvalidateContent();
        }

        private void Attachments_DeleteHandler(object sender, EventArgs<IComposingAttachmentProxy> e)
        {
            this.secureMail.RemoveAttachment(e.Value);
            this.InvalidateContent();
        }

        private void Restrictions_RestrictionsChanging(object sender, RestrictionsChangingEventArgs e)
        {
            var current = this.Restrictions;
            switch (e.NewValue)
            {
                case RestrictionsEnum.CanCopy:
                    if (!e.Enabling && current.CanForward())
                    {
                        this.Restrictions = current ^ RestrictionsEnum.CanForward;
                    }

                    break;

                case RestrictionsEnum.CanForward:
                    if (!current.CanCopy())
                    {
                        e.Cancel = true;
                    }

                    break;
            }

            this.PnlRestrictions.Error = "";
        }

        private void timerRefreshContent_Tick(object sender, EventArgs e)
        {
            this.timerRefreshContent.Stop();
            if (!this.Visible)
            {
                return;
            }

            using (this.Logger.EnterFunction("timerRefreshContent_Tick"))
            {
                try
                {
                    this.SuspendDrawing();
                    if (this.TryGetPanel(SpEmailDetails.TAB_ATTACHMENTS) is StbAttachments pnlAttachments && !pnlAttachments.InternalChanging)
                    {
                        if (this.manager == null)
                        {
                            ((IInitablePane<ISecuredMailProxy>)pnlAttachments).Init(this.secureMail);
                        }
                        else
                        {
                            ((IInitablePane<IEnumerable<RdResource>>)pnlAttachments).Init(this.manager.GetResources());
                        }
                    }

                    if (this.UpdateServicesTab())
                    {
                        var addr = this.secureMail.SenderAddress;

                        this.PnlServices.AssignAddress(addr);

                        var accounts = addr.GetAvailableAccounts();
                        this.PnlServices.ChangeAccount(accounts);

                        this.PnlServices.UpdateRecipients(this.composingMail.Recipients);

                        this.Logger.Debug($@"SelectedService changed: {this.SelectedState}: '{
                            this.SelectedServiceId
                        }'");
                    }
                }
                catch (Exception ex)
                {
                    this.Logger.Error(ex);
                }
                finally
                {
                    this.ResumeDrawing();
                }
            }
        }

        private void MailProxy_CryptoModeChanged(object sender, EventArgs e)
        {
            using (this.Logger.EnterFunction("MailProxy_CryptoModeChanged"))
            {
                try
                {
                    this.SuspendDrawing();
                    if (this.TryGetPanel(SpEmailDetails.TAB_SERVICES) != null)
                        this.PnlServices.Enabled = this.GetDetailsEnabled();

                    if (this.TryGetPanel(SpEmailDetails.TAB_ATTACHMENTS) != null)
                    {
                        ((IInitablePane<ISecuredMailProxy>)this.PnlAttachments).Init(this.secureMail);
                        this.PnlAttachments.Enabled = this.GetDetailsEnabled();
                    }

                    if (this.TryGetPanel(SpEmailDetails.TAB_SCHEDULERECALL) != null)
                        this.PnlScheduleRecall.Enabled = this.GetDetailsEnabled();

                    if (this.TryGetPanel(SpEmailDetails.TAB_RESTRICTIONS) != null)
                        this.PnlRestrictions.Enabled = this.GetDetailsEnabled();
                }
                finally
                {
                    this.ResumeDrawing();
                }
            }
        }

        private bool GetDetailsEnabled()
        {
            return this.manager == null && this.secureMail.CryptoMode <= SecureModeEnum.Secured;
        }

        private void RecalcContentSize(List<Control> controls)
        {
            int margin = this.flpContent.Margin.Horizontal + this.flpContent.Padding.Horizontal;

            int innerWidth = this.flpContent.Width - margin;
            if (innerWidth < SpEmailDetails.AUTOSCROLL_MIN_WIDTH)
            {
                innerWidth = SpEmailDetails.AUTOSCROLL_MIN_WIDTH;
            }

            int maxWidth = 0;

            controls.ForEach(
                c =>
                {
                    c.Width = innerWidth;
                    if (maxWidth < c.Width)
                    {
                        maxWidth = c.Width;
                    }
                });

            this.flpContent.AutoScrollMinSize = new Size(maxWidth + margin, 0);
        }

        private bool IsServicesVisible()
        {
            if (this.secureMail == null || this.secureMail.CryptoMode < SecureModeEnum.Secured || (this.secureMail as IResponceMailItemProxy)?.Info != null)
            {
                return false;
            }

            var addr = this.secureMail.SenderAddress;
            return addr.IsValid && (addr.GetAvailableAccounts()?.Count() ?? 0) >= 2;
        }

        private bool UpdateServicesTab()
        {
            if (this.IsServicesVisible())
            { // has store service
                if (!this.btnServices.Visible)
                { // tab is not shown
                    this.SetTabVisible(EmailDetailsEnum.edeServices, true);
                    if (this.currentTabValue == EmailDetailsEnum.edeServices)
                    {
                        this.OnTabChanged(EmailDetailsEnum.edeServices);
                    }
                }

                return true;
            }

            if (this.btnServices.Visible)
            {
                this.SetTabVisible(EmailDetailsEnum.edeServices, false);
                this.PnlServices.AssignAddress(EmailAddress.Empty);
            }

            if (this.currentTabValue == EmailDetailsEnum.edeServices)
            {
                this.OnTabChanged(EmailDetailsEnum.edeAttachments);
            }

            return false;
        }

        private void ClearTabs()
        {
            if (this.recallController != null)
            {
                this.recallController.Dispose();
                this.recallController = null;
            }

            var controls = this.flpContent.Controls.Cast<Control>().ToList();
            foreach (Control ctrl in controls)
            {
                if (ctrl is StbServices pnlServices)
                {
                    pnlServices.AddClient -= this.Services_AddClient;
                }

                if (ctrl is StbAttachments pnlAttachments)
                {
                    pnlAttachments.AddAttachment -= this.Attachments_AddHandler;
                    pnlAttachments.DeleteAttachment -= this.Attachments_DeleteHandler;
                }

                if (ctrl is StbRestrictions pnlRestrictions)
                {
                    pnlRestrictions.RestrictionsChanging -= this.Restrictions_RestrictionsChanging;
                }

                ctrl.Dispose();
            }

            this.flpContent.Controls.Clear();
            this.currentPanel = null;
        }

        private void ReleaseMailItem()
        {
            if (this.secureMail != null)
            {
                this.secureMail.CryptoModeChanged -= this.MailProxy_CryptoModeChanged;
                this.secureMail = null;
            }

            this.secureMail = null;
        }

        private void SetTabVisible(EmailDetailsEnum tabValue, bool isVisible)
        {
            var captions = new List<Control>
                               {
                                   this.btnServices, this.sepServices,
                                   this.btnAttachments,
                                   this.sepRestrictions, this.btnRestrictions,
                                   this.sepTracking, this.btnTracking,
                                   this.sepRecall, this.btnRecall,
                                   this.sepScheduledRecall, this.btnScheduledRecall,
                                   this.sepExtUsers, this.btnExtUsers
                               };
            captions.ForEach(b =>
                             {
                                 if (tabValue.Equals(b.Tag))
                                 {
                                     b.Visible = isVisible;
                                 }
                             });
        }

        private void OnTabChanged(EmailDetailsEnum newTabValue)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => this.OnTabChanged(newTabValue)));
                return;
            }

            // The tab is kept only while its panel is shown: after ClearTabs the same tab is shown anew.
            if (this.currentTabValue == newTabValue && this.currentPanel != null)
            {
                return;
            }

            if (this.currentPanel != null)
            {
                this.ShowPanel(this.currentPanel, false);
            }

            this.currentTabValue = newTabValue;

            // update active tab highlight
            foreach (var ctrl in this.tabCaptions.Controls.OfType<LinkLabel>())
            {
                if (newTabValue.Equals(ctrl.Tag))
                {
                    ctrl.LinkColor = SettingsManager.Clr_Theme_Text_Header;
                }
                else
                {
                    ctrl.LinkColor = SettingsManager.Clr_Theme_Text_Primary;
                }
            }

            switch (newTabValue)
            {
                case EmailDetailsEnum.edeServices:
                    this.currentPanel = this.PnlServices;
                    break;
                case EmailDetailsEnum.edeAttachments:
                    this.currentPanel = this.PnlAttachments;
                    break;
                case EmailDetailsEnum.edeRestrictions:
                    this.currentPanel = this.PnlRestrictions;
                    break;
                case EmailDetailsEnum.edeTracking:
                    this.currentPanel = this.PnlTracking;
                    break;
                case EmailDetailsEnum.edeRecall:
                    this.currentPanel = this.PnlRecall;
                    break;
                case EmailDetailsEnum.edeScheduledRecall:
                    this.currentPanel = this.PnlScheduleRecall;
                    break;
                case EmailDetailsEnum.edeExternalUsers:
                    this.currentPanel = this.PnlExternalUsers;
                    break;
                default:
                    throw new ArgumentException($"{newTabValue} is invalid value for new Tab", nameof(newTabValue));
            }

            this.ShowPanel(this.currentPanel, true);
        }

        private Control TryGetPanel(string name)
        {
            return this.flpContent.Controls[name];
        }

        private T CreatePanel<T>(string name)
            where T: Control, new()
        {
            var ctrl = new T
            {
                Name = name,
                TabIndex = 12,
                Visible = false
            };
            this.flpContent.Controls.Add(ctrl);

            ctrl.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            if (ctrl is IScalable pane)
            {
                pane.ScaleFactor = this.ScaleFactor;
            }
            else
            {
                ctrl.Scale(new SizeF(this.ScaleFactor, this.ScaleFactor));
            }

            this.RecalcContentSize((new List<Control> {ctrl}));
            return ctrl;
        }

        private void ShowPanel(Control panel, bool visible)
        {
            panel.Visible = visible;
            if (visible)
                panel.BringToFront();
        }

        private void UpdateSecureMail(ISecuredMailProxy mail)
        {
            if (this.secureMail != null)
            {
                this.secureMail.CryptoModeChanged -= this.MailProxy_CryptoModeChanged;
            }

            this.secureMail = mail;
            if (this.secureMail != null)
            {
                this.secureMail.CryptoModeChanged += this.MailProxy_CryptoModeChanged;
            }

            this.Logger.Debug($"UpdateSecureMail({mail})");
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SpEmailDetails));
            this.timerRefreshContent = new Timer(this.components);
            this.tabCaptions = new FlowLayoutPanel();
            this.btnServices = new LinkLabel();
            this.sepServices = new Label();
            this.btnAttachments = new LinkLabel();
            this.sepRestrictions = new Label();
            this.btnRestrictions = new LinkLabel();
            this.sepExtUsers = new Label();
            this.btnExtUsers = new LinkLabel();
            this.sepTracking = new Label();
            this.btnTracking = new LinkLabel();
            this.sepRecall = new Label();
            this.btnRecall = new LinkLabel();
            this.sepScheduledRecall = new Label();
            this.btnScheduledRecall = new LinkLabel();
            this.flpContent = new FlowLayoutPanel();
            this.tabCaptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerRefreshContent
            // 
            this.timerRefreshContent.Tick += new EventHandler(this.timerRefreshContent_Tick);
            // 
            // tabCaptions
            // 
            resources.ApplyResources(this.tabCaptions, "tabCaptions");
            this.tabCaptions.Controls.Add(this.btnServices);
            this.tabCaptions.Controls.Add(this.sepServices);
            this.tabCaptions.Controls.Add(this.btnAttachments);
            this.tabCaptions.Controls.Add(this.sepRestrictions);
            this.tabCaptions.Controls.Add(this.btnRestrictions);
            this.tabCaptions.Controls.Add(this.sepExtUsers);
            this.tabCaptions.Controls.Add(this.btnExtUsers);
            this.tabCaptions.Controls.Add(this.sepTracking);
            this.tabCaptions.Controls.Add(this.btnTracking);
            this.tabCaptions.Controls.Add(this.sepRecall);
            this.tabCaptions.Controls.Add(this.btnRecall);
            this.tabCaptions.Controls.Add(this.sepScheduledRecall);
            this.tabCaptions.Controls.Add(this.btnScheduledRecall);
            this.tabCaptions.Name = "tabCaptions";
            // 
            // btnServices
            // 
            resources.ApplyResources(this.btnServices, "btnServices");
            this.btnServices.ForeColor = SystemColors.ControlText;
            this.btnServices.LinkBehavior = LinkBehavior.NeverUnderline;
            this.btnServices.Name = "btnServices";
            this.btnServices.TabStop = true;
            this.btnServices.LinkClicked += new LinkLabelLinkClickedEventHandler(this.tabCaptions_Change);
            // 
            // sepServices
            // 
            resources.ApplyResources(this.sepServices, "sepServices");
            this.sepServices.Name = "sepServices";
            // 
            // btnAttachments
            // 
            resources.ApplyResources(this.btnAttachments, "btnAttachments");
            this.btnAttachments.ForeColor = SystemColors.ControlText;
            this.btnAttachments.LinkBehavior = LinkBehavior.NeverUnderline;
            this.btnAttachments.Name = "btnAttachments";
            this.btnAttachments.TabStop = true;
            this.btnAttachments.LinkClicked += new LinkLabelLinkClickedEventHandler(this.tabCaptions_Change);
            // 
            // sepRestrictions
            // 
            resources.ApplyResources(this.sepRestrictions, "sepRestrictions");
            this.sepRestrictions.Name = "sepRestrictions";
            // 
            // btnRestrictions
            // 
            resources.ApplyResources(this.btnRestrictions, "btnRestrictions");
            this.btnRestrictions.ForeColor = SystemColors.ControlText;
            this.btnRestrictions.LinkBehavior = LinkBehavior.NeverUnderline;
            this.btnRestrictions.Name = "btnRestrictions";
            this.btnRestrictions.TabStop = true;
            this.btnRestrictions.LinkClicked += new LinkLabelLinkClickedEventHandler(this.tabCaptions_Change);
            // 
            // sepExtUsers
            // 
            resources.ApplyResources(this.sepExtUsers, "sepExtUsers");
            this.sepExtUsers.Name = "sepExtUsers";
            // 
            // btnExtUsers
            // 
            resources.ApplyResources(this.btnExtUsers, "btnExtUsers");
            this.btnExtUsers.ForeColor = SystemColors.ControlText;
            this.btnExtUsers.LinkBehavior = LinkBehavior.NeverUnderline;
            this.btnExtUsers.Name = "btnExtUsers";
            this.btnExtUsers.TabStop = true;
            this.btnExtUsers.LinkClicked += new LinkLabelLinkClickedEventHandler(this.tabCaptions_Change);
            // 
            // sepTracking
            // 
            resources.ApplyResources(this.sepTracking, "sepTracking");
            this.sepTracking.Name = "sepTracking";
            // 
            // btnTracking
            // 
            resources.ApplyResources(this.btnTracking, "btnTracking");
            this.btnTracking.ForeColor = SystemColors.ControlText;
            this.btnTracking.LinkBehavior = LinkBehavior.NeverUnderline;
            this.btnTracking.Name = "btnTracking";
            this.btnTracking.TabStop = true;
            this.btnTracking.LinkClicked += new LinkLabelLinkClickedEventHandler(this.tabCaptions_Change);
            // 
            // sepRecall
            // 
            resources.ApplyResources(this.sepRecall, "sepRecall");
            this.sepRecall.Name = "sepRecall";
            // 
            // btnRecall
            // 
            resources.ApplyResources(this.btnRecall, "btnRecall");
            this.btnRecall.ForeColor = SystemColors.ControlText;
            this.btnRecall.LinkBehavior = LinkBehavior.NeverUnderline;
            this.btnRecall.Name = "btnRecall";
            this.btnRecall.TabStop = true;
            this.btnRecall.LinkClicked += new LinkLabelLinkClickedEventHandler(this.tabCaptions_Change);
            // 
            // sepScheduledRecall
            // 
            resources.ApplyResources(this.sepScheduledRecall, "sepScheduledRecall");
            this.sepScheduledRecall.Name = "sepScheduledRecall";
            // 
            // btnScheduledRecall
            // 
            resources.ApplyResources(this.btnScheduledRecall, "btnScheduledRecall");
            this.btnScheduledRecall.ForeColor = SystemColors.ControlText;
            this.btnScheduledRecall.LinkBehavior = LinkBehavior.NeverUnderline;
            this.btnScheduledRecall.Name = "btnScheduledRecall";
            this.btnScheduledRecall.TabStop = true;
            this.btnScheduledRecall.LinkClicked += new LinkLabelLinkClickedEventHandler(this.tabCaptions_Change);
            // 
            // flpContent
            // 
            resources.ApplyResources(this.flpContent, "flpContent");
            this.flpContent.Name = "flpContent";
            // 
            // SpEmailDetails
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.flpContent);
            this.Controls.Add(this.tabCaptions);
            this.Name = "SpEmailDetails";
            this.Controls.SetChildIndex(this.tabCaptions, 0);
            this.Controls.SetChildIndex(this.flpContent, 0);
            this.tabCaptions.ResumeLayout(false);
            this.tabCaptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private IContainer components;

        private FlowLayoutPanel tabCaptions;

        private LinkLabel btnAttachments;

        private LinkLabel btnRecall;

        private LinkLabel btnTracking;

        private LinkLabel btnScheduledRecall;

        private LinkLabel btnExtUsers;

        private Label sepExtUsers;

        private Label sepRecall;

        private Label sepTracking;

        private Label sepScheduledRecall;

        private FlowLayoutPanel flpContent;

        private LinkLabel btnServices;

        private Label sepServices;

        private Label sepRestrictions;

        private LinkLabel btnRestrictions;

        private Timer timerRefreshContent;
    }
}
