/*
 * Displays an Outlook mail item in a WinForms control: the header comes from the MailItem, the
 * body HTML goes into a browser wrapper, and an attachment bar is filled from an IContentManager.
 * Selecting an attachment swaps the header and body rows for a preview pane. Init calls and
 * content-manager events only set the dirty flags isHeaderChanged, isAttachmentChanged,
 * isBodyChanged and isEmbeddedChanged, then call OnItemChanged. OnItemChanged moves to the UI
 * thread, rebuilds only the flagged parts, and each rebuild clears its own flags. InitMailItem
 * must run first, because OnItemChanged does nothing while mailItem is null. Read is raised when
 * items are opened, saved, copied or previewed, or two seconds after the body is shown.
 */
using ClientTypes;
using NLog;
using Outlook2016AddIn.ContentManagers;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ControlsLibrary;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Controls;
using ControlsLibrary.Previewers;
using ControlsLibrary.Scalables;
using ControlsLibrary.Helpers;
using Microsoft.Office.Interop.Outlook;
using ILogger = ClientTypes.ILogger;
using ResourceTypeEnum = Outlook2016AddIn.Utils.ResourceTypeEnum;

namespace Outlook2016AddIn.Controls
{
    /// <summary>
    /// Outlook mail viewer control that is scaled through ScScalableUserControl and relocalized
    /// through ILocalizable.ChangeCulture.
    /// </summary>
    public class ScMailViewer : ScScalableUserControl, IMailViewerControl, ILocalizable
    {
        #region Constants

        /// <summary>
        /// Upper limit for the attachments panel height in unscaled pixels; ResizeAttachments
        /// multiplies it by ScaleFactor, so at 1.5 the cap is 150.
        /// </summary>
        private const int ATTACH_BAR_MAX_HEIGHT = 100;

        #endregion

        #region Members

        /// <summary>
        /// Shared by all instances and used only to give each viewer's logger a distinct name; it
        /// is incremented only on the first access to Logger.
        /// </summary>
        private static int counter;
        /// <summary>
        /// Child index of pnlContent inside tlpMailViewer, captured once after InitializeComponent;
        /// ShowEmailContent uses it to index RowStyles.
        /// </summary>
        private readonly int contentRowIndex;

        /// <summary>
        /// Links waiting to be reported by the delayed Read event; StartDeferredSetRead fills the
        /// list and the delayed callback clears it after raising Read.
        /// </summary>
        private readonly List<StealthLink> deferredSetReadKeys = new List<StealthLink>();

        private readonly int previewRowIndex;
        /// <summary>
        /// Paths of files written for open and copy; they are deleted in OnDisposing, and the set
        /// keeps a path that is added twice only once.
        /// </summary>
        private readonly HashSet<String> temporaryFiles = new HashSet<String>();
        /// <summary>
        /// Guards swapping contentManager and its event subscriptions between the two Init
        /// overloads and disposal.
        /// </summary>
        private readonly Object lockDownloadContentManager = new Object();

        #endregion

        #region Constructor

        /// <summary>
        /// .ctor
        /// </summary>
        public ScMailViewer()
        {
            Logger.Debug(".ctor");

            InitializeComponent();

            // The header must exist before CustomDesigner runs at the end of the constructor,
            // since CustomDesigner calls mailHeader.CustomDesigner.
            mailHeader = CreateHeaderControl();

            sepUpper.BackColor = SettingsManager.ClrBackground_LightGray;
            sepLower.BackColor = SettingsManager.ClrBackground_LightGray;

            Font = SettingsManager.Font_Base;

            // Both indexes can be read only after InitializeComponent has added the panels to
            // tlpMailViewer.
            contentRowIndex = tlpMailViewer.Controls.GetChildIndex(pnlContent);
            previewRowIndex = tlpMailViewer.Controls.GetChildIndex(previewBox);

            CustomDesigner();
        }

        #endregion

        #region Properties

        private ILogger logger;

        /// <summary>
        /// Created lazily on first use with the name "ViewControl_" plus the counter, so the first
        /// viewer that logs gets "ViewControl_0".
        /// </summary>
        private ILogger Logger =>
            logger ?? (logger = new LoggerWrap(LogManager.GetLogger(String.Format("ViewControl_{0}", counter++))));

        /// <summary>
        /// Dirty flags set by the Init overloads, StatusUpdate and the download handlers;
        /// AdjustBody clears the body and embedded flags, and AdjustAttachments clears the
        /// attachment flag.
        /// </summary>
        private bool isBodyChanged;
        private bool isEmbeddedChanged;
        private bool isAttachmentChanged;

        /// <summary>
        /// Re-read from CommonExtensions on every access; nothing is cached.
        /// </summary>
        private Decimal autodownloadMaxBytes => CommonExtensions.GetAutodownloadValue();

        /// <summary>
        /// Decrypted body HTML delivered by the content manager; when it is null, AdjustBody falls
        /// back to mailItem.HTMLBody.
        /// </summary>
        private String bodyHtmlText;
        private IMailHeaderControl mailHeader;
        private IContentManager contentManager;
        private bool allowCopyAndPrint = false;
        public event EventHandler ShowSecuredContent;
        public event EventHandler<EventArgs<IEnumerable<StealthLink>>> Read;
        public event EventHandler<EventArgs<StealthLink>> Recall;

        /// <summary>
        /// Set by InitMailItem and cleared at the start of AdjustHeader.
        /// </summary>
        bool isHeaderChanged;
        private MailItem mailItem;
        /// <summary>
        /// False while an Init overload is swapping state; the download handlers skip OnItemChanged
        /// and bwsContent_Navigating lets navigation through while it is false.
        /// </summary>
        bool initialized;
        #endregion

        #region 
        /// <summary>
        /// The setter pushes the value to the browser and the attachments bar on every set, even
        /// when it has not changed, so both controls always end up in step with the field.
        /// </summary>
        public bool AllowCopyAndPrint
        {
            get { return allowCopyAndPrint; }
            set
            {
                if (allowCopyAndPrint != value) allowCopyAndPrint = value;
                if (bwsContent != null) bwsContent.AllowCopyAndPrint = allowCopyAndPrint;
                if (tlsAttachments != null) tlsAttachments.AllowCopyAndPrint = allowCopyAndPrint;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Replaces whatever is in pnlHeader with a new header control docked to fill, and wires
        /// the header's reply and forward events. The result is null if the control does not
        /// implement IMailHeaderControl. OnDisposing removes the same handlers.
        /// </summary>
        private IMailHeaderControl CreateHeaderControl()
        {
            if (pnlHeader.Controls.Count > 0)
                pnlHeader.Controls.Clear();

            Control control = null;
            if (Globals.ThisAddIn.IsOffice365)
                control = new O16MailHeaderControl();
            else
                control = new O16MailHeaderControl();

            control.Dock = DockStyle.Fill;
            pnlHeader.Controls.Add(control);

            IMailHeaderControl mHeader = control as IMailHeaderControl;
            if (mHeader != null)
            {
                mHeader.Theme = SettingsManager.CurrentTheme;
                mHeader.Reply += MailHeaderControl_ReplyClick;
                mHeader.ReplyAll += MailHeaderControl_ReplyAllClick;
                mHeader.Forward += MailHeaderControl_ForwardClick;
                mHeader.Meeting += MailHeaderControl_MeetingClick;
                mHeader.ForwardAsAttachment += MailHeaderControl_ForwardAsAttachmentClick;
            }
            return mHeader;
        }

        /// <summary>
        /// The plain-text font is scaled by the current ScaleFactor before the browser is
        /// initialized, so a browser created later picks up the scaled size.
        /// </summary>
        private void InitBrowser()
        {
            bwsContent.Font = ControlsLibrary.CommonTypes.Scaled(SettingsManager.Font_HtmlPlainText, this.ScaleFactor);
            bwsContent.InitBrowser();
        }
        /// <summary>
        /// Resets the viewer for a new mail item. It hides the attachment details, separator,
        /// attachment bar and preview, then sets isBodyChanged so the next OnItemChanged reloads
        /// the body. The picture limit is converted from KB to bytes: a setting of 500 gives
        /// 512000.
        /// </summary>
        private void InitVariables()
        {
            BackColor = SettingsManager.Clr_Theme_ControlBackground;
            
            mailHeader.ResetData();

            previewBox.MsgPreviewFail = Resources.MsgPreviewFail;
            previewBox.MsgPreviewCancelled = Resources.MsgPreviewCancelled;
            previewBox.MsgPreviewNoAvailable = Resources.MsgPreviewNoAvailable;
            previewBox.MsgPreviewPreparing = Resources.MsgPreviewPreparing;
            previewBox.LimitForPicture = SettingsManager.LimitKb_ForPicturePreview * 1024;

            pnlAttDetails.Visible = false;
            pnlSepUpper.Visible = false;
            pnlAttachments.Visible = false;
            previewBox.Visible = false;

            // Writes the backing field directly, so the browser and bar keep their current setting
            // until AllowCopyAndPrint is assigned again.
            allowCopyAndPrint = true;

            isBodyChanged = true;
        }

        /// <summary>
        /// Detaches this viewer's three handlers so a replaced manager can no longer trigger
        /// redraws; callers hold lockDownloadContentManager around it.
        /// </summary>
        private void ReleaseDownloadManager()
        {
            if (contentManager != null)
            {
                contentManager.ContentDownloadComplete -= contentManager_DownloadComplete;
                contentManager.ResourceDownloadComplete -= contentManager_ResourceDownloadComplete;
                contentManager.ContentProcessing -= DownloadContentManager_DownloadProcessing;
                contentManager = null;
            }
        }

        #endregion

        #region ILocalizable

        /// <summary>
        /// Re-applies the localized texts of the current culture by rerunning CustomDesigner.
        /// </summary>
        void ILocalizable.ChangeCulture(CultureInfo culture)
        {
            CustomDesigner();
        }

        #endregion
        #region adjust preview control
        /// <summary>
        /// Reloads the preview status messages from Resources and invalidates the preview so the
        /// new texts are painted.
        /// </summary>
        private void AdjustPreviewControl()
        {
            previewBox.MsgPreviewFail = Resources.MsgPreviewFail;
            previewBox.MsgPreviewCancelled = Resources.MsgPreviewCancelled;
            previewBox.MsgPreviewNoAvailable = Resources.MsgPreviewNoAvailable;
            previewBox.MsgPreviewPreparing = Resources.MsgPreviewPreparing;

            previewBox.Invalidate();
        }


        #endregion 
        #region IOwaViewerControl

        /// <summary>
        /// First step for every mail item. It stores the item that OnItemChanged and AdjustHeader
        /// read, prepares the browser before the reset in InitVariables, and fills the header at
        /// once instead of waiting for OnItemChanged.
        /// </summary>
        internal void InitMailItem(MailItem mailItem)
        {
            Logger.Info("InitMailItem(mailItem)");

            // The raw headers are logged only at trace level.
            string[] headerSender = OutlookHelper.GetHeaders(mailItem);
            Logger.Trace(String.Join(Environment.NewLine, headerSender));

            this.mailItem = mailItem;
            InitBrowser();
            InitVariables();
            isHeaderChanged = true;

            AdjustHeader();
        }

        /// <summary>
        /// Attaches a content manager for protected content. Handlers are hooked up under the lock
        /// before StartParceContents, so events raised while parsing starts still reach this
        /// viewer. initialized stays false during the swap, so those events only set flags, and the
        /// single OnItemChanged at the end draws everything.
        /// </summary>
        void IMailViewerControl.Init(IContentManager manager)
        {
            Logger.Info(String.Format("Init(resource:{0})", manager.ResourceKey));

             
            initialized = false;

            isAttachmentChanged = true;

            // The sender always gets copy and print, since the restrictions are for the
            // recipients. A recipient gets them only when there is no crypto content or its
            // restrictions allow copying.
            AllowCopyAndPrint = manager.IsSender || (manager.Cryptocontent == null || manager.Cryptocontent.Restrictions.CanCopy());

            lock (lockDownloadContentManager)
            {
                ReleaseDownloadManager();

                // The previous manager's handlers are removed first, so two managers never feed
                // this viewer at the same time.
                contentManager = manager;
                contentManager.ContentProcessing += DownloadContentManager_DownloadProcessing;
                contentManager.ContentDownloadComplete += contentManager_DownloadComplete;
                contentManager.ResourceDownloadComplete += contentManager_ResourceDownloadComplete;
            }
            // Called outside the lock, so a handler that runs during parsing does not run while
            // the lock is held.
            contentManager.StartParceContents();


            initialized = true;
            OnItemChanged();
        }


        /// <summary>
        /// Switches to plain mail with no content manager. The decrypted body is dropped, and the
        /// body is flagged only if one was present. Because the manager is now null, the flagged
        /// attachment pass makes AdjustAttachments clear the bar.
        /// </summary>
        void IMailViewerControl.Init()
        {
            Logger.Info("Init()");

            initialized = false;

            lock (lockDownloadContentManager)
            {
                ReleaseDownloadManager();
            }

            AllowCopyAndPrint = true;

            if (this.bodyHtmlText != null)
            {
                this.isBodyChanged = true;
                this.bodyHtmlText = null;
            }
            this.isAttachmentChanged = true;

            initialized = true;
            OnItemChanged();
        }

        /// <summary>
        /// Maps a status change to the matching dirty flag, checking body, then hidden content,
        /// then attachment. An unknown link, or a missing manager, is ignored without a redraw.
        /// </summary>
        void IMailViewerControl.StatusUpdate(StealthLink link, ResourceStatusInfo status, bool isSender)
        {
            Logger.Info(String.Format("StatusUpdate({0}, {1}, isSender:{2})", link, status.Status, isSender));

            var res = contentManager?.GetResource((string)link);
            if (res == null) return;

            if (res.IsBody) this.isBodyChanged = true;
            else if (res.IsHidden) this.isEmbeddedChanged = true;
            else if (res.IsAttachment) this.isAttachmentChanged = true;
            
            OnItemChanged();
        }

        /// <summary>
        /// Pauses the browser and shows a wait cursor on the parent container; the control must
        /// have a parent when this runs.
        /// </summary>
        void IMailViewerControl.Suspend()
        {
            bwsContent.Suspend();

            Parent.UseWaitCursor = true;
        }

        /// <summary>
        /// The wait cursor is cleared only when the browser reports a successful resume; otherwise
        /// it stays and false is returned.
        /// </summary>
        bool IMailViewerControl.Resume()
        {
            if (bwsContent.Resume())
            {
                Parent.UseWaitCursor = false;
                return true;
            }

            return false;
        }

        #endregion
        #region IScalable

        /// <summary>
        /// Reapplies localized texts and attachment tooltips. It does nothing once the control is
        /// disposed. Drawing is suspended for the whole pass and resumed in finally, so an
        /// exception cannot leave the control frozen.
        /// </summary>
        public virtual void CustomDesigner()
        {
            if (IsDisposed) return;

            try
            {
                ControlsLibrary.CommonTypes.SuspendDrawing(this);

                this.AdjustPreviewControl();
                AdjustAttachments();
                mailHeader.CustomDesigner();

                HeaderExt.ReloadControlResources(new ComponentResourceManager(this.GetType()), btn2Message);

                // Refreshes the details label for the attachment that is currently previewed, if
                // any.
                var attachment = tlsAttachments.Selected?.Tag as RdResource;
                if (attachment != null)
                    lblAttDetails.Text = MessageHelper.GetResourceString(this, "lblAttDetails.Text", attachment.DisplayText);

                // Cast throws if the bar holds any item that is not a ScAttachmentItem.
                var allItems = tlsAttachments.Items.Cast<ScAttachmentItem>().ToList();
                if (allItems != null && allItems.Any())
                {
                    allItems.ForEach(att =>
                    {
                        var attRes = att.Tag as RdResource;
                        if (attRes != null)
                        {
                            string name = attRes.DisplayText;

                            string sizeDescr = CommonExtensions.GetSizeText(attRes.Size);
                            string attExt = FilesHelper.GetExtSafety(name, '_');
            
                            // The tooltip format receives the name, a line break, the extension, a
                            // line break and the size text, in that order; UpdateAttachmentItem
                            // builds the same text.
                            att.ToolTipText = MessageHelper.GetResourceString(this, "lblAttItem.ToolTipText", name, Environment.NewLine, attExt, Environment.NewLine, sizeDescr);
                        }
                    });
                }
            }
            finally
            {
                ControlsLibrary.CommonTypes.ResumeDrawing(this);
            }
        }

        /// <summary>
        /// After the children are rescaled, the details label is placed under the back button with
        /// a scaled 5-pixel gap. At ScaleFactor 2 with a 40-pixel button, the label top is 50 and
        /// the panel height is 50 plus the label height plus 10.
        /// </summary>
        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);

            ControlsLibrary.CommonTypes.SetScaled(this, base.ScaleFactor, prevScale);

            if (pnlAttDetails != null)
            {
                lblAttDetails.Top = btn2Message.Height + (int)(5 * ScaleFactor);
                pnlAttDetails.Height = lblAttDetails.Top + lblAttDetails.Height + (int)(5 * ScaleFactor);
            }
        }
      
        /// <summary>
        /// These four children are scaled by the base class; the header entry is null if the header
        /// does not derive from Control.
        /// </summary>
        public override IEnumerable<Control> GetScalableChilds()
        {
            return new Control[]
            {
                this.mailHeader as Control,
                this.tlsAttachments,
                this.previewBox,
                this.btn2Message
            };
        }


        #endregion

        #region Overrides

        /// <summary>
        /// The attachment bar is recomputed on every resize; the details label is repositioned only
        /// while the attachment details panel is shown.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            ResizeAttachments();
            if (pnlAttDetails != null && pnlAttDetails.Visible)
            {
                lblAttDetails.Top = btn2Message.Height + (int)(5 * ScaleFactor);
                pnlAttDetails.Height = lblAttDetails.Top + lblAttDetails.Height + (int)(5 * ScaleFactor);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Shows download progress on the matching attachment item. The argument must be an
        /// EventArgs&lt;RdResource, DownloadProcessing&gt;, otherwise the cast throws.
        /// SetAttachmentDescr handles the UI-thread hop.
        /// </summary>
        private void DownloadContentManager_DownloadProcessing(object sender, EventArgs e)
        {
            var args = (EventArgs<RdResource, DownloadProcessing>)e;

            var attItem = this.tlsAttachments.GetItem(args.FirstValue);

            if (attItem != null)
            {
                var descr = args.SecondValue.GetDescription(args.Value.Size);
                SetAttachmentDescr(attItem, descr);
            }
        }

        /// <summary>
        /// Routes a finished resource by kind: a body stores its HTML, hidden content marks
        /// embedded content changed, and anything else marks attachments changed. A null resource
        /// sets no flag but still causes a redraw once initialized.
        /// </summary>
        private void contentManager_ResourceDownloadComplete(object sender, EventArgs<RdResource> e)
        {
            var res = e.Value;

            if (res != null)
            {
                if (res.IsBody)
                {
                    this.bodyHtmlText = res.GetBodyHtmlText();
                    this.isBodyChanged = true;
                }
                else if (res.Type == ResourceTypeEnum.rrteHiddenContent)
                {
                    this.isEmbeddedChanged = true;
                }
                else
                {
                    this.isAttachmentChanged = true;
                }
            }
           
            if (initialized) OnItemChanged();
        }

        /// <summary>
        /// The whole protected body is read as text and flagged for reload; until Init finishes,
        /// only the state is stored.
        /// </summary>
        private void contentManager_DownloadComplete(object sender, EventArgs<ICryptocontent> e)
        {
            var cryptoBody = e.Value;
            if (cryptoBody != null)
            {
                this.isBodyChanged = true;
                this.bodyHtmlText = cryptoBody.ReadAsText();
            }

            if (initialized) OnItemChanged();
        }

        /// <summary>
        /// Vetoes selecting attachments that cannot be previewed. A downloading item opens its
        /// drop-down instead, unless it is recalled and the user is a recipient. Selection is
        /// cancelled when the item is downloading, has failed, or is recalled for a recipient,
        /// because &amp;&amp; binds tighter than ||. An item with no RdResource tag passes.
        /// </summary>
        private void tlsAttachments_SelectedChanging(object sender, SelectChangingEventAgrs e)
        {
            var res = (e.SelectionItem?.Tag as RdResource);

            var isProcessing = res?.State == ResourceStatusEnum.rseDownloading;
            var isRecalled = res?.IsRecalled ?? false;

            if (isProcessing)
            {
                if (!isRecalled || contentManager.IsSender)
                    e.ShowDropDown = true;
            }

            var isError = res?.State == ResourceStatusEnum.rseFail;
            if (isProcessing || isError || isRecalled && !contentManager.IsSender)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Clearing the selection returns to the mail body. Only items in the rseActual state are
        /// previewed; any other state leaves the view as it is.
        /// </summary>
        private void tlsAttachments_SelectedChanged(object sender, EventArgs e)
        {
            if (tlsAttachments.Selected == null)
            {
                ShowEmailContent(true);
                return;
            }
            
            var res = (tlsAttachments.Selected?.Tag as RdResource);
            if (res != null && res.State == ResourceStatusEnum.rseActual)
            {
                // show attachment
                PrepareShowAttachment();

                // hide content
                ShowEmailContent(false);

                ShowAttachment(res);
            }
        }

        /// <summary>
        /// Asks the manager to parse the resource whose key the bar passes in.
        /// </summary>
        private void tlsAttachments_ItemDownload(object sender, EventArgs<String> e)
        {
            contentManager.StartParceContent(e.Value);
        }

        /// <summary>
        /// Marks an attachment item as failed. A null error shows the resource-not-found text. The
        /// size is appended in parentheses, as in "text (12 KB)". For the restricted-type code, the
        /// tooltip gets the excluded-types message instead. The text is appended to the tooltip
        /// only if it is not already there, so repeated updates do not stack it; the null check
        /// comes first because IndexOf throws on null.
        /// </summary>
        private void ShowError(ScAttachmentItem attItem, IResult error, String sizeDescr)
        {
            var descr = error == null ?

                Resources.Err_FAIL_BY_SERVICE_RESOURCE_NOT_FOUND_1 :
                MessageHelper.GetMessage(error);

            attItem.AttachmentDescr = descr + " (" + sizeDescr + ")";
            attItem.DescrColor = SettingsManager.Clr_Text_Error;

            if (error?.ErrorCode == "FAIL_RESOURCE_RESTRICTED_TYPE")
            {
                descr = MessageHelper.GetResource("MsgTryAttachExcluded", Resources.Web_IgnoredFileTypes);
            }

            if (descr == null || attItem.ToolTipText.IndexOf(descr) == -1)
                attItem.ToolTipText += Environment.NewLine + descr;
        }

        /// <summary>
        /// Saves an attachment to a path the user chooses; cancelling the dialog or choosing an
        /// empty name writes nothing and raises no Read.
        /// </summary>
        private void tlsAttachments_ItemSaveAs(object sender, EventArgs<RdResource> e)
        {
            var res = e.Value;
            String saveFileName = string.Empty;
            using (var sfd = new SaveFileDialog())
            {
                sfd.Filter = "All Files (*.*)|*.*";
                sfd.DefaultExt = Path.GetExtension(res.DisplayText);
                sfd.FileName = res.DisplayText;
                sfd.CheckFileExists = false;
                if (sfd.ShowDialog() == DialogResult.Cancel)
                    return;
                saveFileName = sfd.FileName;
            }
            // Three sources are tried in turn: decrypted crypto content, raw bytes, then an
            // existing local file. File.Copy overwrites the target, which the dialog has already
            // confirmed.
            if (string.IsNullOrEmpty(saveFileName))
                return;
            // Sources are tried in this order: decrypted crypto content, raw bytes, then an
            // existing local file. File.Copy overwrites an existing target, which the dialog has
            // already confirmed.
            if (res.Cryptocontent != null)
                FilesHelper.SaveToFile(res.Cryptocontent, saveFileName);
            else if (res.Content != null)
                File.WriteAllBytes(saveFileName, res.Content);
            else if (FilesHelper.FileExistsFast(res.FileName))
                File.Copy(res.FileName, saveFileName, true);

            var args = new EventArgs<IEnumerable<StealthLink>>(new StealthLink[] { res.Link });
            Read?.Invoke(this, args);
        }

        /// <summary>
        /// Writes the attachment to a file through RequestSaveToFile and opens it with the shell's
        /// associated application. A false return stops quietly. Process.Start can return null when
        /// an existing process takes the file, hence the null-conditional. A Win32Exception, such
        /// as a missing file association, is shown in a message box. The finally block registers
        /// any written file for deletion at dispose, even if opening failed.
        /// </summary>
        private void tlsAttachments_ItemOpen(object sender, EventArgs<RdResource> e)
        {
            var res = e.Value;
            var filename = string.Empty;
            try
            {
                if (!res.RequestSaveToFile(out filename))
                {
                    return;
                }

                var psi = new ProcessStartInfo(filename);
                psi.UseShellExecute = true;

                Process.Start(psi)?.WaitForInputIdle();

                var args = new EventArgs<IEnumerable<StealthLink>>(new StealthLink[] { res.Link });
                Read?.Invoke(this, args);
            }
            catch (Win32Exception ex)
            {
                MessageBox.Show(this, ex.Message, System.Windows.Forms.Application.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                if (FilesHelper.FileExistsFast(filename))
                {
                    temporaryFiles.Add(filename);
                }
            }
        }

        /// <summary>
        /// Writes the attachment to a file and puts its path on the clipboard as a file drop list.
        /// The file must still exist when the user pastes, so it is only queued for deletion at
        /// dispose.
        /// </summary>
        private void tlsAttachments_ItemCopy(object sender, EventArgs<RdResource> e)
        {
            var res = e.Value;
            var filename = string.Empty;
            try
            {
                if (!res.RequestSaveToFile(out filename))
                {
                    return;
                }

                var col = new StringCollection();
                col.Add(filename);
                Clipboard.SetFileDropList(col);

                var args = new EventArgs<IEnumerable<StealthLink>>(new StealthLink[] { res.Link });
                Read?.Invoke(this, args);
            }
            finally
            {
                if (FilesHelper.FileExistsFast(filename))
                {
                    temporaryFiles.Add(filename);
                }
            }
        }

        /// <summary>
        /// The cast to _MailItem is needed because MailItem exposes both a Reply method and a Reply
        /// event. COM errors from Outlook are swallowed so the click does nothing instead of
        /// failing; the ReplyAll and Forward handlers below work the same way.
        /// </summary>
        private void MailHeaderControl_ReplyClick(object sender, EventArgs e)
        {
            try
            {
                ((_MailItem)this.mailItem).Reply()?.Display();
            }
            catch (System.Runtime.InteropServices.COMException)
            { }
        }

        private void MailHeaderControl_ReplyAllClick(object sender, EventArgs e)
        {
            try
            {
                ((_MailItem)this.mailItem).ReplyAll()?.Display();
            }
            catch (System.Runtime.InteropServices.COMException)
            { }
         }

        private void MailHeaderControl_ForwardClick(object sender, EventArgs e)
        {
            try
            {
                ((_MailItem)this.mailItem).Forward()?.Display();
            }
            catch (System.Runtime.InteropServices.COMException)
            { }
        }

        private void MailHeaderControl_MeetingClick(object sender, EventArgs e)
        {
        }

        private void MailHeaderControl_ForwardAsAttachmentClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clearing the selection raises SelectChanged with no selection, which brings the mail
        /// body back.
        /// </summary>
        private void btn2Message_Click(object sender, EventArgs e)
        {
            tlsAttachments.ClearSelected();
        }

        /// <summary>
        /// Until initialized is set, navigation goes ahead; after that, every browser navigation is
        /// cancelled so the viewer never leaves the content it rendered itself.
        /// </summary>
        private void bwsContent_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (initialized == false) return;

            e.Cancel = true;
        }

        private void bwsContent_LinkClick(object sender, EventArgs<String> e)
        {
            var info = e.Value;
            if (info.StartsWith(Resources.Web_Viewer))
            {
                ShowSecuredContent?.Invoke(this, EventArgs.Empty);
            }
            else if (IsWebLink(info))
            {
                Process.Start(info);
            }
        }

        /// <summary>
        /// True only for absolute URIs whose scheme is http, https or mailto.
        /// </summary>
        private static bool IsWebLink(string link)
        {
            Uri uri;
            return Uri.TryCreate(link, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto);
        }

        /// <summary>
        /// Previews an image clicked in the body; it runs only when RegistryHelper reports a
        /// browser version below 9.0. The bytes come from the manager's resource for the content
        /// id, or from the body's class background image when no resource matches. The body is
        /// hidden first, and the preview is enabled only if it succeeds.
        /// </summary>
        private void bwsContent_ImageClick(object sender, EventArgs<string> e)
        {
            if (!RegistryHelper.IsIEVersionLessThan("9.0"))
                return;
            var cid = e.Value;
            var cidSrc = HtmlHelper.CidFromClass(cid);
            // contentManager must be set here, since GetResource is called without a null check.
            var resource = contentManager.GetResource(cidSrc);

            Byte[] content = null;
            if (resource == null)
            {
                content = HtmlHelper.GetClassBackgroundImage(this.bodyHtmlText, cid);
            }
            else
            {
                content = resource.Content;
            }

            ShowEmailContent(false);

            // change header
            lblAttDetails.Text = MessageHelper.GetResourceString(this, "lblAttDetails.Text", cidSrc);

            // The content id must contain '@', otherwise Substring throws. For
            // "image001.png@part", the extension is taken from "image001.png".
            string attExt = FilesHelper.GetExtSafety(cidSrc.Substring(0, cidSrc.IndexOf('@')), '_');
            if (previewBox.Preview(content, attExt))
                previewBox.Enabled = true;
            else
                previewBox.Enabled = false;
        }

        /// <summary>
        /// Collects links to mark as read, then reports them together after 2000 ms. When embedded
        /// content changed, links of hidden resources in the rseActual state are added; the body
        /// link is added when the body changed and is not already listed. With nothing collected,
        /// no timer is started. Callers must have a content manager.
        /// </summary>
        private void StartDeferredSetRead()
        {
            if (isEmbeddedChanged)
            {
                var emmIds = this.contentManager
                    .GetResources()
                        .Where(r => r.IsHidden && r.State == ResourceStatusEnum.rseActual)
                            .Select(r => r.Link);
                this.deferredSetReadKeys.AddRange(emmIds);
            }

            var bodyId = contentManager.ResourceKey.Link;
            if (isBodyChanged && !this.deferredSetReadKeys.Contains(bodyId))
                this.deferredSetReadKeys.Add(bodyId);

            if (!this.deferredSetReadKeys.Any()) return;

            // added deley time for read receipt, about 2sec
            bwsContent.DeferredInvoke(
                components,
                () =>
                {
                    var args = new EventArgs<IEnumerable<StealthLink>>(this.deferredSetReadKeys);
                    Read?.Invoke(this, args);

                    this.deferredSetReadKeys.Clear();
                },  2000);
        }

        /// <summary>
        /// Cancels a pending delayed Read; the collected keys stay in deferredSetReadKeys.
        /// </summary>
        private void CancelDeferredSetRead()
        {
            bwsContent.CancelDeferredInvoke(components);
        }

        /// <summary>
        /// Sets the description on the UI thread, calling itself through Invoke when needed. An
        /// ObjectDisposedException is ignored, because the viewer may close while downloads still
        /// report progress.
        /// </summary>
        private void SetAttachmentDescr(ScAttachmentItem attItem, String descr)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(() => SetAttachmentDescr(attItem, descr)));
                }
                else
                {
                    attItem.AttachmentDescr = descr;
                }   
            }
            catch (ObjectDisposedException)
            {
                return;
            }
        }

        /// <summary>
        /// Creates or refreshes the bar item for one resource. A new item is keyed by the
        /// resource's key, with the resource as its Tag. For an existing item, if the manager holds
        /// a different instance under that name, its content is replaced with this resource's
        /// content. The description shows, in order of precedence, the resource error, a recall
        /// error for recipients, or the normal description.
        /// </summary>
        private void UpdateAttachmentItem(RdResource resource)
        {
            var key = resource.GetKey();
            String sizeDescr = CommonExtensions.GetSizeText(resource.Size);

            var attItem = tlsAttachments.GetItem(resource);
            if (attItem == null)
            {
                attItem = new ScAttachmentItem
                {
                    AutoSize = true,
                    Name = key,
                    AttachmentName = resource.DisplayText,
                    BackColor = System.Drawing.SystemColors.Control,
                    BorderColor = SettingsManager.Clr_Frame_Btn_Enabled,
                    CheckedColor = System.Drawing.SystemColors.MenuHighlight,
                    Font = this.Font,
                    ForeColor = SettingsManager.Clr_Text_Primary,
                    DescrFont = this.Font,
                    DescrColor = SettingsManager.Clr_Text_Secondary,
                    DropDownEnabled = true,
                    ScaleFactor = ScaleFactor,
                    Tag = resource,
                };
                tlsAttachments.AddItem(attItem);
            }
            else
            {
                if (contentManager != null)
                {
                    var oldResurce = contentManager.GetResource(attItem.Name);
                    if (oldResurce != null && !oldResurce.Equals(resource))
                    {
                        oldResurce.Content = resource.Content;
                    }
                }
            }
            string attExt = FilesHelper.GetExtSafety(resource.DisplayText, '_');
            attItem.ToolTipText = MessageHelper.GetResourceString(this, "lblAttItem.ToolTipText", resource.DisplayText, Environment.NewLine, attExt, Environment.NewLine, sizeDescr);
            if (resource.Error.IsError())
            {
                ShowError(attItem, resource.Error, sizeDescr);
            }
            else if (resource.IsRecalled && !contentManager.IsSender)
            {
                ShowError(attItem, TypesExt.CreateError(ResultsEnum.Err_Recalled), sizeDescr);
            }
            else
            {
                attItem.AttachmentDescr = resource.GetDescription();
            }

            // If this resource is the one being previewed and it now carries an error, a recipient
            // is sent back to the mail body.
            var selectedRes = tlsAttachments.Selected?.Tag as RdResource;
            if (selectedRes != null && selectedRes == resource && resource.Error != null && !this.contentManager.IsSender)
            {
                this.tlsAttachments.ClearSelected();
                this.ShowEmailContent(true);
            }
        }
        
        /// <summary>
        /// Applies pending changes on the UI thread, using a synchronous Invoke of itself when
        /// called from another thread. It does nothing when disposed or before InitMailItem. Parts
        /// are rebuilt in the order header, attachments, body, then bar sizing; each Adjust method
        /// clears its own flags. ObjectDisposedException is swallowed because the control can be
        /// closed mid-update.
        /// </summary>
        private void OnItemChanged()
        {
            using (CodeDurationCalc.CreateOperationCalc("Viewer__OnItemChanged"))
            {
                try
                {
                    if (IsDisposed || mailItem == null)
                        return;
                    

                    if (base.InvokeRequired)
                    {
                        Invoke(new MethodInvoker(() => OnItemChanged()));
                    }
                    else
                    {
                        if (isHeaderChanged)
                        {
                            using (CodeDurationCalc.CreateOperationCalc("Viewer_1_AdjustHeader"))
                            {
                                AdjustHeader();
                            }

                        }

                        if (isAttachmentChanged)
                        {
                            using (CodeDurationCalc.CreateOperationCalc("Viewer_2_AdjustAttachments"))
                            {
                                AdjustAttachments();
                            }
                        }

                        if (isBodyChanged || isEmbeddedChanged)
                        {
                            using (CodeDurationCalc.CreateOperationCalc("Viewer_3_AdjustBody"))
                            {
                                AdjustBody();
                            }
                        }

                        using (CodeDurationCalc.CreateOperationCalc("Viewer_4_ResizeAttachments"))
                        {
                            ResizeAttachments();
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    // Occurs when user close the Stealth Viewer tab. 
                    return;
                }
            }
        }

        /// <summary>
        /// Hides the bar when it has no items. Otherwise the panel height is the bar height plus 1,
        /// capped at ATTACH_BAR_MAX_HEIGHT times ScaleFactor: at scale 1, a 60-pixel bar gives 61
        /// and a 130-pixel bar gives 100.
        /// </summary>
        private void ResizeAttachments()
        {
            if (tlsAttachments.ItemsCount == 0)
            {
                pnlSepUpper.Visible = false;
                pnlAttachments.Visible = false;
                tlsAttachments.Enabled = false;
            }
            else
            {
                pnlSepUpper.Visible = true;
                pnlAttachments.Visible = true;
                tlsAttachments.Enabled = true;

                tlsAttachments.ResizeAttachments();

                if ((float)tlsAttachments.Height > ATTACH_BAR_MAX_HEIGHT * ScaleFactor)
                    pnlAttachments.Height = (int)(ATTACH_BAR_MAX_HEIGHT * ScaleFactor);
                else
                    pnlAttachments.Height = tlsAttachments.Height + 1;
            }
        }

        /// <summary>
        /// Fills the header from mailItem, which must be non-null. The flag is cleared before the
        /// header controls are populated. Only To, CC and BCC recipients are added; other recipient
        /// types are skipped.
        /// </summary>
        private void AdjustHeader()
        {
            using (Logger.EnterFunction("AdjustHeader"))
            {
                DateTime date = mailItem.CreationTime;
                String subject = mailItem.Subject;
                String senderName = OutlookHelper.GetSenderName(mailItem, Logger);
                Logger.Debug(" + OutlookHelper.GetSenderName() > '" + senderName + "'");

                EmailAddress senderEmail = OutlookHelper.GetSenderSmtpAddress(mailItem, Logger);
                Logger.Debug(String.Format(" + OutlookHelper.GetSenderSmtpAddress() > '{0}'",
                    senderEmail));

                this.isHeaderChanged = false;

                mailHeader.Theme = SettingsManager.CurrentTheme;
                tlsAttachments.BackColor = SettingsManager.Clr_Theme_Background;

                mailHeader.CreationDate = date;
                mailHeader.SenderName = senderName;
                mailHeader.SenderAddress = senderEmail;
                mailHeader.Subject = subject;
                mailHeader.ClearRecipients();

                var recipients = OutlookHelper.ParseRecipients(mailItem);
                foreach (var recipient in recipients)
                {
                    switch ((OlMailRecipientType)recipient.Type)
                    {
                        case OlMailRecipientType.olTo:
                        case OlMailRecipientType.olCC:
                        case OlMailRecipientType.olBCC:
                            mailHeader.AddRecipient((OlMailRecipientType)recipient.Type, recipient.Address);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// With no manager, the bar is emptied. Otherwise every resource except hidden content is
        /// created or refreshed through UpdateAttachmentItem; items whose resources are gone are
        /// not removed here.
        /// </summary>
        private void AdjustAttachments()
        {
            using (Logger.EnterFunction("AdjustAttachments"))
            {
                this.isAttachmentChanged = false;

                var resources = contentManager?.GetResources().ToList();
                if (resources == null)
                {
                    tlsAttachments.Clear();
                    return;
                }

                resources.Where(a => a.Type != ResourceTypeEnum.rrteHiddenContent).ToList()
                    .ForEach(UpdateAttachmentItem);

                tlsAttachments.UpdateAttachmentImages();
                tlsAttachments.Invalidate();
            }
        }

        /// <summary>
        /// Renders the body with the active manager when there is one and the user is the sender or
        /// the content has no recall date; a null Cryptocontent also counts as not recalled. With
        /// no manager, or for a recalled message seen by a recipient, a temporary
        /// TemplateItemContentManager built from mailItem is used and disposed afterwards.
        /// </summary>
        private void AdjustBody()
        {
            using (Logger.EnterFunction("AdjustBody"))
            {
                var htmlText = this.bodyHtmlText ?? mailItem.HTMLBody;
                if (contentManager != null && (contentManager.IsSender || contentManager.Cryptocontent?.RecalledDate == null))
                {
                    SetBodyHtml(htmlText, contentManager);
                }
                else
                {
                    // Create Fake TemplateItemContent to display Recalled Message
                    using (var emailContentManager = new TemplateItemContentManager(mailItem))
                    {
                        SetBodyHtml(htmlText, emailContentManager);
                    }
                }

                // ShowEmailContent runs before the flags are cleared, because StartDeferredSetRead
                // reads isBodyChanged and isEmbeddedChanged to decide which links to report.
                ShowEmailContent(true);

                this.isBodyChanged = false;
                this.isEmbeddedChanged = false;
            }
        }

        /// <summary>
        /// Transforms non-blank HTML in a fixed order: inline pictures become base64 through the
        /// given manager, shape bounds are removed, OWA reference attachments are removed, and the
        /// logo is scaled. Blank HTML is passed on unchanged, and null becomes an empty string.
        /// </summary>
        private void SetBodyHtml(string htmlText, IContentManager contentManager)
        {
            var body = htmlText;
            if (!string.IsNullOrWhiteSpace(body))
            {
                HtmlHelper.ConvertInlinePicturesAsBase64(ref body, contentManager);
                body = HtmlHelper.RemoveShapesBound(body, contentManager);
                body = HtmlHelper.RemoveOwaReferenceAttachments(body);
                body = HtmlHelper.ScaleLogoImage(body, ScaleFactor);
            }

            bwsContent.SetBrowserContent(body ?? String.Empty);
        }

        /// <summary>
        /// Puts the preview into its preparing state before the body is hidden.
        /// </summary>
        private void PrepareShowAttachment()
        {
            previewBox.Prepare();
        }

        /// <summary>
        /// Previews the attachment's crypto content, titles the details label with its name, and
        /// raises Read for its link. Layout and drawing are suspended during the switch and always
        /// resumed in finally.
        /// </summary>
        private void ShowAttachment(RdResource res)
        {
            try
            {
                ControlsLibrary.CommonTypes.SuspendDrawing(this);

                SuspendLayout();

                var attExt = FilesHelper.GetExtSafety(res.DisplayText, '_');
                previewBox.Preview(res.Cryptocontent, attExt, Logger);
                lblAttDetails.Text = MessageHelper.GetResourceString(this, "lblAttDetails.Text", res.DisplayText);

                previewBox.Enabled = true;

                var args = new EventArgs<IEnumerable<StealthLink>>(new StealthLink[] { res.Link });
                Read?.Invoke(this, args);
            }
            finally
            {
                ResumeLayout(false);

                ControlsLibrary.CommonTypes.ResumeDrawing(this);
            }
        }

        /// <summary>
        /// Toggles between the header and body rows and the details and preview rows. The shown
        /// area's row gets 100 percent height and the hidden one becomes AutoSize. Showing the body
        /// starts the delayed read report when a manager exists; every other case cancels it.
        /// </summary>
        private void ShowEmailContent(bool visible)
        {
            try
            {
                ControlsLibrary.CommonTypes.SuspendDrawing(this);

                SuspendLayout();

                pnlHeader.Visible = visible;
                pnlContent.Visible = visible;
                pnlAttDetails.Visible = !visible;
                previewBox.Visible = !visible;

                if (visible == true)
                {
                    tlpMailViewer.RowStyles[contentRowIndex].SizeType = SizeType.Percent;
                    tlpMailViewer.RowStyles[contentRowIndex].Height = 100;

                    tlpMailViewer.RowStyles[previewRowIndex].SizeType = SizeType.AutoSize;

                    if (contentManager != null)
                    {
                        StartDeferredSetRead();
                    }
                    else
                    {
                        CancelDeferredSetRead();
                    }
                }
                else
                {
                    tlpMailViewer.RowStyles[contentRowIndex].SizeType = SizeType.AutoSize;

                    tlpMailViewer.RowStyles[previewRowIndex].SizeType = SizeType.Percent;
                    tlpMailViewer.RowStyles[previewRowIndex].Height = 100;

                    CancelDeferredSetRead();
                }
            }
            finally
            {
                ResumeLayout(false);
                ControlsLibrary.CommonTypes.ResumeDrawing(this);
            }
        }


        /// <summary>
        /// Tears the viewer down. mailItem is cleared first so any late OnItemChanged does nothing.
        /// Temporary files are deleted with IOException ignored; other exceptions from File.Delete
        /// are not caught. The manager is released under the same lock the Init overloads use.
        /// </summary>
        private void OnDisposing()
        {
            mailItem = null;

            CancelDeferredSetRead();

            if (mailHeader != null)
            {
                mailHeader.Reply -= MailHeaderControl_ReplyClick;
                mailHeader.ReplyAll -= MailHeaderControl_ReplyAllClick;
                mailHeader.Forward -= MailHeaderControl_ForwardClick;
                mailHeader.Meeting -= MailHeaderControl_MeetingClick;
                mailHeader.ForwardAsAttachment -= MailHeaderControl_ForwardAsAttachmentClick;

                (mailHeader as IDisposable)?.Dispose();
            }

            this.previewBox.Dispose();

            // Delete temporary files
            foreach (var filename in temporaryFiles)
            {
                if (FilesHelper.FileExistsFast(filename))
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (IOException)
                    {
                    }
                }
            }

            lock (lockDownloadContentManager)
            {
                ReleaseDownloadManager();
            }

            this.DisposeAllControls();

            Logger.Debug(".dtor");
        }
      
        #region Dispose
        /// <summary>
        /// Managed cleanup runs only when disposing is true; components is nulled so a second call
        /// skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                OnDisposing();

                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region InitializeComponent
        
        #region InitializeComponent
        /// <summary>
        /// Builds the layout: tlpMailViewer rows 0 to 5 hold the header, attachment details, upper
        /// separator, attachments bar, body panel and preview. The bar and preview are created with
        /// the components container.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScMailViewer));
            this.bwsContent = new ControlsLibrary.Controls.WebBrowserWrapper();
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.pnlAttDetails = new System.Windows.Forms.Panel();
            this.lblAttDetails = new System.Windows.Forms.Label();
            this.btn2Message = new ControlsLibrary.Controls.SwcImageScalableButton();
            this.tlpMailViewer = new System.Windows.Forms.TableLayoutPanel();
            this.pnlSepUpper = new System.Windows.Forms.Panel();
            this.sepUpper = new System.Windows.Forms.Label();
            this.pnlAttachments = new System.Windows.Forms.Panel();
            this.tlsAttachments = new Outlook2016AddIn.Controls.ScAttachmentsBar(this.components);
            this.pnlContent = new System.Windows.Forms.Panel();
            this.sepLower = new System.Windows.Forms.Label();
            this.previewBox = new ControlsLibrary.Controls.ScPreviewBox(this.components);
            this.pnlAttDetails.SuspendLayout();
            this.tlpMailViewer.SuspendLayout();
            this.pnlSepUpper.SuspendLayout();
            this.pnlAttachments.SuspendLayout();
            this.pnlContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // bwsContent
            // 
            this.bwsContent.AllowCopyAndPrint = false;
            resources.ApplyResources(this.bwsContent, "bwsContent");
            this.bwsContent.Name = "bwsContent";
            this.bwsContent.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.bwsContent_Navigating);
            this.bwsContent.LinkClick += new System.EventHandler<ClientTypes.EventArgs<string>>(this.bwsContent_LinkClick);
            this.bwsContent.ImageClick += new System.EventHandler<ClientTypes.EventArgs<string>>(this.bwsContent_ImageClick);
            // 
            // pnlHeader
            // 
            resources.ApplyResources(this.pnlHeader, "pnlHeader");
            this.pnlHeader.Name = "pnlHeader";
            // 
            // pnlAttDetails
            // 
            resources.ApplyResources(this.pnlAttDetails, "pnlAttDetails");
            this.pnlAttDetails.Controls.Add(this.lblAttDetails);
            this.pnlAttDetails.Controls.Add(this.btn2Message);
            this.pnlAttDetails.Name = "pnlAttDetails";
            // 
            // lblAttDetails
            // 
            resources.ApplyResources(this.lblAttDetails, "lblAttDetails");
            this.lblAttDetails.Name = "lblAttDetails";
            // 
            // btn2Message
            // 
            resources.ApplyResources(this.btn2Message, "btn2Message");
            this.btn2Message.FlatAppearance.BorderSize = 0;
            this.btn2Message.Image = global::Outlook2016AddIn.Properties.Resources.Back;
            this.btn2Message.Name = "btn2Message";
            this.btn2Message.UseVisualStyleBackColor = true;
            this.btn2Message.Click += new System.EventHandler(this.btn2Message_Click);
            // 
            // tlpMailViewer
            // 
            resources.ApplyResources(this.tlpMailViewer, "tlpMailViewer");
            this.tlpMailViewer.Controls.Add(this.pnlHeader, 0, 0);
            this.tlpMailViewer.Controls.Add(this.pnlAttDetails, 0, 1);
            this.tlpMailViewer.Controls.Add(this.pnlSepUpper, 0, 2);
            this.tlpMailViewer.Controls.Add(this.pnlAttachments, 0, 3);
            this.tlpMailViewer.Controls.Add(this.pnlContent, 0, 4);
            this.tlpMailViewer.Controls.Add(this.previewBox, 0, 5);
            this.tlpMailViewer.Name = "tlpMailViewer";
            // 
            // pnlSepUpper
            // 
            resources.ApplyResources(this.pnlSepUpper, "pnlSepUpper");
            this.pnlSepUpper.Controls.Add(this.sepUpper);
            this.pnlSepUpper.Name = "pnlSepUpper";
            // 
            // sepUpper
            // 
            resources.ApplyResources(this.sepUpper, "sepUpper");
            this.sepUpper.Name = "sepUpper";
            // 
            // pnlAttachments
            // 
            resources.ApplyResources(this.pnlAttachments, "pnlAttachments");
            this.pnlAttachments.Controls.Add(this.tlsAttachments);
            this.pnlAttachments.Name = "pnlAttachments";
            // 
            // tlsAttachments
            // 
            this.tlsAttachments.AllowCopyAndPrint = false;
            resources.ApplyResources(this.tlsAttachments, "tlsAttachments");
            this.tlsAttachments.CanOverflow = false;
            this.tlsAttachments.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tlsAttachments.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.tlsAttachments.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.tlsAttachments.Name = "tlsAttachments";
            this.tlsAttachments.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.tlsAttachments.ItemDownload += new System.EventHandler<ClientTypes.EventArgs<string>>(this.tlsAttachments_ItemDownload);
            this.tlsAttachments.ItemSaveAs += new System.EventHandler<ClientTypes.EventArgs<Outlook2016AddIn.Utils.RdResource>>(this.tlsAttachments_ItemSaveAs);
            this.tlsAttachments.ItemOpen += new System.EventHandler<ClientTypes.EventArgs<Outlook2016AddIn.Utils.RdResource>>(this.tlsAttachments_ItemOpen);
            this.tlsAttachments.ItemCopy += new System.EventHandler<ClientTypes.EventArgs<Outlook2016AddIn.Utils.RdResource>>(this.tlsAttachments_ItemCopy);
            this.tlsAttachments.SelectChanging += new System.EventHandler<Outlook2016AddIn.Controls.SelectChangingEventAgrs>(this.tlsAttachments_SelectedChanging);
            this.tlsAttachments.SelectChanged += new System.EventHandler(this.tlsAttachments_SelectedChanged);
            // 
            // pnlContent
            // 
            this.pnlContent.Controls.Add(this.bwsContent);
            this.pnlContent.Controls.Add(this.sepLower);
            resources.ApplyResources(this.pnlContent, "pnlContent");
            this.pnlContent.Name = "pnlContent";
            // 
            // sepLower
            // 
            resources.ApplyResources(this.sepLower, "sepLower");
            this.sepLower.Name = "sepLower";
            // 
            // previewBox
            // 
            this.previewBox.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.previewBox, "previewBox");
            this.previewBox.ErrorState = "MsgPreviewPreparing";
            this.previewBox.Name = "previewBox";
            this.previewBox.TabStop = false;
            // 
            // ScMailViewer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.tlpMailViewer);
            this.DoubleBuffered = true;
            resources.ApplyResources(this, "$this");
            this.Name = "ScMailViewer";
            this.pnlAttDetails.ResumeLayout(false);
            this.pnlAttDetails.PerformLayout();
            this.tlpMailViewer.ResumeLayout(false);
            this.tlpMailViewer.PerformLayout();
            this.pnlSepUpper.ResumeLayout(false);
            this.pnlAttachments.ResumeLayout(false);
            this.pnlContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion        

        /// <summary>
        /// Owns the components created with it, such as the attachment bar and preview box, and is
        /// passed to DeferredInvoke and CancelDeferredInvoke; it is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ControlsLibrary.Controls.WebBrowserWrapper bwsContent;
        private System.Windows.Forms.Panel pnlHeader;
        private ControlsLibrary.Controls.ScPreviewBox previewBox;
        private System.Windows.Forms.Panel pnlAttDetails;
        private System.Windows.Forms.Label sepLower;
        private System.Windows.Forms.Button btn2Message;
        private System.Windows.Forms.Label lblAttDetails;
        private ScAttachmentsBar tlsAttachments;
        private System.Windows.Forms.TableLayoutPanel tlpMailViewer;
        private System.Windows.Forms.Panel pnlAttachments;
        private System.Windows.Forms.Panel pnlContent;
        private System.Windows.Forms.Label sepUpper;
        private System.Windows.Forms.Panel pnlSepUpper;
        #endregion
    }
}
