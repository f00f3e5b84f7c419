/*
 * Drives one Outlook compose window for secured mail. It binds a MailItem to a security bar and an
 * email details pane, reacts to the item's send, save, close, attachment and property events, and
 * turns a secured Send into a staged, resumable sending pipeline. MailItem_PropertyChange queues
 * property changes in dirtyProperties, and HandleEvents, which the owner calls repeatedly, drains
 * them on a background task; on a tick with an empty queue and no drain running, HandleEvents
 * advances SendingStage by one step through SendingCheckNextStage. Waiting stages are left by
 * callbacks instead: account state changes, user check and user set results, and Upload_Complete.
 * For replies and forwards, InitInfo supplies responceInfo, the Decrypting mode fetches the
 * original through a content manager, and AdjustControls splices the decrypted body and its images
 * into the reply.
 */
using ControlsLibrary;
using ControlsLibrary.Helpers;
using ControlsLibrary.Interfaces;
using ClientTypes;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.ComExtensions;
using Outlook2016AddIn.ContentManagers;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;
using Outlook = Microsoft.Office.Interop.Outlook;
using ResourceTypeEnum = Outlook2016AddIn.Utils.ResourceTypeEnum;

namespace Outlook2016AddIn.Controllers
{
    public partial class EmailComposeController : IComposeController, IDisposable, IClientEventsListener, IDownloadListener
    {
        #region consts
        /// <summary>
        /// Outlook property names in upper case, as MailItem_PropertyChange compares them after
        /// ToUpper; they are also the keys of dirtyProperties and are matched again in
        /// HandleFirstDirtyProperty.
        /// </summary>
        private const string PRN_SUBJECT = "SUBJECT";
        private const string PRN_BODY = "BODY";
        private const string PRN_HTMLBODY = "HTMLBODY";
        private const string PRN_RTFBODY = "RTFBODY";
        private const string PRN_BODYFORMAT = "BODYFORMAT";
        private const string PRN_SENDER = "SENDER";
        private const string PRN_SENDER_TYPE = "SENDEREMAILTYPE";
        private const string PRN_SENDER_ADDRESS = "SENDEREMAILADDRESS";
        private const string PRN_SENDER_NAME = "SENDERNAME";
        private const string PRN_SEND_ACCOUNT = "SENDUSINGACCOUNT";
        private const string PRN_SEND_BEHALF_NAME = "SENTONBEHALFOFNAME";
        private const string PRN_TO = "TO";
        private const string PRN_CC = "CC";
        private const string PRN_BCC = "BCC";

        /// <summary>
        /// ORIGINAL_AREA names the HTML area of the reply body that receives the decrypted
        /// original. The two anchors bracket the inserted text, so that a later AdjustControls pass
        /// made while disconnected can find the block and swap in the encrypted placeholder body.
        /// </summary>
        private const string ORIGINAL_AREA = "_original_area";
        private const string REPLACED_BEG = "<a name='_replaced_start'/>";
        private const string REPLACED_END = "<a name='_replaced_end'/>";

        /// <summary>
        /// Image resource that CompleteUpload adds as a hidden inline attachment and that the
        /// outgoing HTML template references by CID.
        /// </summary>
        private const string LOGO_IMAGE = "pridetia-mail-logo.png";
        #endregion

        /// <summary>
        /// Shared by all instances; each lazily created logger takes the next number, so the first
        /// controller logs as Composing_0 and the next as Composing_1.
        /// </summary>
        private static int counter;
        private ILogger logger;
        /// <summary>
        /// Created on first use, so the number is consumed by the constructor's first log call.
        /// </summary>
        private ILogger Logger => logger ?? (logger = new LoggerWrap(NLog.LogManager.GetLogger($"Composing_{counter++}")));

        /// <summary>
        /// Limit for the composed HTML body: LimitKb_ForContent kilobytes times 1024, e.g. a
        /// setting of 512 gives 524288. ValidateData compares the body's character count against
        /// it.
        /// </summary>
        private decimal ContentMaxBytes => SettingsManager.LimitKb_ForContent * 1024;
        private bool ReconcileCountriesWithServer => SettingsManager.ReconcileCountriesWithServer;

        #region fields
        private ISecuredMailProxy mailProxy;
        private Outlook.MailItem mailItem;
        private bool isHandlersAttached;

        private ScComposingSecurityBar securityBar;
        /// <summary>
        /// Link returned by a successful upload, set in Upload_Complete and written into the item
        /// by CompleteUpload when the Sending stage runs.
        /// </summary>
        private StealthLink uploadedMainLink;

        private IUploadManager uploadManager;
        private IAccountInfo accountInfo;
        private SpEmailDetails emailDetailsPane;
        private bool isInitialized;
        private bool isRequesting;
        private bool isInternalChanging;

        private EmailAddress senderAddress;
        /// <summary>
        /// Starts true so the first read of SenderAddress queries Outlook; SetSenderDirty sets it
        /// again after any sender-related property change.
        /// </summary>
        private bool isSenderDirty = true;

        /// <summary>
        /// One User per current recipient, maintained by SynchronizeUsersWithRecipients so that
        /// check and set results survive between sending attempts.
        /// </summary>
        private readonly List<User> users = new List<User>();

        private bool isDisposed;

        /// <summary>
        /// Number of background drain tasks currently running; it is changed only through
        /// Interlocked in HandleDirtyProperties and read atomically in HandleEvents.
        /// </summary>
        private int isDirtyPropertiesHandling;
        /// <summary>
        /// Latest value per changed property name. It is written on the Outlook event thread and
        /// consumed by HandleFirstDirtyProperty on a task, hence the concurrent dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> dirtyProperties;
        /// <summary>
        /// Attachment errors keyed by resource DisplayText. ResyncAttachments skips keys that are
        /// already present, and InitOriginalContent shows the collected errors once and clears
        /// them.
        /// </summary>
        private readonly Dictionary<string, Exception> initResourceErrors;

        #region response
        /// <summary>
        /// Reply or forward context from InitInfo. It is null for a new message, which switches off
        /// every original-content and reply-restriction path.
        /// </summary>
        private ResponceInfo responceInfo;
        /// <summary>
        /// Decrypted original body with its restrictions, set by SetOriginalContent or from a body
        /// resource in SetOriginalResource.
        /// </summary>
        private ICryptocontent originalContent;
        /// <summary>
        /// Original resources that AdjustControls re-attaches: hidden ones always, visible ones
        /// only when forwarding, plus images extracted from the original body.
        /// </summary>
        private List<RdResource> originalAttachments;
        /// <summary>
        /// Set when InitOriginalContent had to start parsing. The completion handlers then release
        /// the manager and switch to Secured once it reports IsComplete.
        /// </summary>
        private bool initContentManager;
        private IContentManager originalContentManager;
        #endregion

        #region crypto state
        /// <summary>
        /// Inspector or Explorer hosting the compose surface; an Explorer means the item is being
        /// edited inline in the main window.
        /// </summary>
        public object Window { get; private set; }
        #endregion

        #region physical resending fields
        /// <summary>
        /// One-shot request, consumed by CheckBringToFront on the first HandleEvents call after
        /// Init.
        /// </summary>
        private bool isBringToFrontRequested;
        /// <summary>
        /// Re-entry guard: while one stage runs, another HandleEvents call does not start a second
        /// stage.
        /// </summary>
        private bool isSendingStageEntered;
        private ComposingSendStageEnum sendingStage;
        /// <summary>
        /// Set just before OnSending_Send calls mailItem.Send, so that MailItem_Send lets the
        /// resulting Send event through instead of cancelling it again; cleared on cancellation.
        /// </summary>
        private bool isSentAsync;
        /// <summary>
        /// Outcome of the current or last stage. An error left here after a stage makes
        /// SendingCheckNextStage roll the item back.
        /// </summary>
        private IResult sendingResult;
        /// <summary>
        /// Snapshot of the HTML body and parsed resources, taken in OnSending_Start before
        /// CheckMailSendable empties the item; used to restore the item when sending fails or is
        /// cancelled.
        /// </summary>
        private string composedBody;
        private IEnumerable<RdResource> resources;
        private bool ExplorerInlineEditor => Window is Outlook.Explorer;

        /// <summary>
        /// Cached sending SMTP address; it is re-read from the item only after isSenderDirty has
        /// been set.
        /// </summary>
        private EmailAddress SenderAddress
        {
            get
            {
                if (isSenderDirty)
                {
                    isSenderDirty = false;
                    senderAddress = mailItem.GetSendingSmtpAddress(Logger);
                }

                return senderAddress;
            }
        }

        /// <summary>
        /// Key of the original message download; without responceInfo it is built from
        /// StealthLink.Empty.
        /// </summary>
        private ResourceKey OriginalKey => new ResourceKey(accountInfo, responceInfo?.OriginalLink ?? StealthLink.Empty);

        MailItem IComposeController.MailItem => mailItem;
        #endregion
        #endregion

        /// <summary>
        /// Only creates the collections; the item, proxy and panes are bound later, and Init needs
        /// mailItem to be assigned already.
        /// </summary>
        public EmailComposeController()
        {
            Logger.Debug(".ctor");
            dirtyProperties = new ConcurrentDictionary<string, object>();
            initResourceErrors = new Dictionary<string, Exception>();
        }

        /// <summary>
        /// Binds the controller to its window. Window is assigned first because
        /// ExplorerInlineEditor reads it. An inline editor only gets Display, and a COMException
        /// from that call is ignored. A standard window gets a security bar, new or taken over from
        /// another controller, and an initial crypto mode chosen in this order: the settings
        /// default, the taken bar's mode, Decrypting for an unsaved reply or forward, and Locked
        /// when the add-in is locked.
        /// </summary>
        void IComposeController.Init(object window, ScComposingSecurityBar takeSecurityBar, IIndexedPane takeDetailsPane)
        {
            Window = window;

            if (ExplorerInlineEditor)
            {
                try
                {
                    mailItem.Display();
                }
                catch (COMException) //cannot switch to Reading pane
                { }
            }
            else //standart Window
            {
                var cryptoMode = SettingsManager.DefaultSecurityMode;
                if (takeSecurityBar == null)
                    InitializeSecurityBar();
                else
                {
                    cryptoMode = takeSecurityBar.CryptoMode;
                    TakeSecurityBar(takeSecurityBar);
                }

                if (takeDetailsPane != null)
                {
                    TakeDetailsPane(takeDetailsPane);
                }

                // An unsaved reply or forward must first load the original, so unprotected sending
                // is disabled and the mode becomes Decrypting.
                if (!string.IsNullOrEmpty(responceInfo?.OriginalId) && !mailItem.Saved)
                {
                    securityBar.DisableUnprotectMode();
                    cryptoMode = SecureModeEnum.Decrypting;
                }

                if (Globals.ThisAddIn.IsAddInLocked)
                    cryptoMode = SecureModeEnum.Locked;

                // When the bar already holds the target mode, assigning it would be no change, so
                // the handler is invoked directly to run the mode setup.
                if (securityBar.CryptoMode != cryptoMode)
                    securityBar.CryptoMode = cryptoMode;
                else
                    CryptoModePane_ModeChanged(securityBar, cryptoMode.Create());

                // If the bar did not take the requested mode and neither value is Secured, the bar
                // is forced to Secured.
                if (securityBar.CryptoMode != cryptoMode &&
                    cryptoMode != SecureModeEnum.Secured &&
                    securityBar.CryptoMode != SecureModeEnum.Secured)
                {
                    securityBar.CryptoMode = SecureModeEnum.Secured;
                }

                // A sent item without SendUsingAccount gets the session account whose key is the
                // sender's SMTP address.
                if (mailItem.SendUsingAccount == null && mailItem.Sent)
                {
                    senderAddress = mailItem.GetSenderSmtpAddress(null);
                    mailItem.SendUsingAccount = mailItem.Session.Accounts[senderAddress.Value]; //эту операцию следует выполнять только для отправленных писем
                }

                var inaccessibleSender = mailItem.GetInaccessibleSender();
                if (inaccessibleSender != null)
                    securityBar.SetWarning("Err_INACCESSIBLE_SENDER", inaccessibleSender);
                // A locked add-in leaves the task pane hidden; every other mode shows it.
                if (securityBar.CryptoMode != SecureModeEnum.Locked)
                    ((IBasePane)securityBar).CustomTaskPane.Visible = true;

                if (securityBar.CryptoMode == SecureModeEnum.Secured)
                    InitializeEmailDetailsPane();

                isBringToFrontRequested = true;

                // A pending asynchronous send flag stored on the item resumes the pipeline from
                // Starting.
                if (mailItem.CheckSendingAsync())
                {
                    SendingStage = ComposingSendStageEnum.Starting;
                }
            }

            var mailBodyLength = mailItem.Body?.Length ?? 0;
            var crypt = securityBar?.CryptoMode ?? SecureModeEnum.Undefined;
            var original = responceInfo == null ? "" : ", HasOriginal";
            Logger.Info($"Open(Body[{mailBodyLength}], IsInline:{ExplorerInlineEditor}, Mode:{crypt}{original}, sending:{SendingStage})");
            isInitialized = true;
        }

        /// <summary>
        /// Creates the bar through the pane manager and subscribes to it; ReleaseSecurityBar and
        /// WithdrawSecurityBar remove the same two handlers.
        /// </summary>
        private void InitializeSecurityBar()
        {
            securityBar = Globals.ThisAddIn.PaneManager.ShowBar<ScComposingSecurityBar>(Window);
            securityBar.Dock = DockStyle.Fill;
            var customP = ((IBasePane)securityBar).CustomTaskPane;
            if (customP != null)
                customP.VisibleChanged += SecurityBarPane_VisibleChanged;
            securityBar.ModeChanged += CryptoModePane_ModeChanged;
        }

        /// <summary>
        /// Adopts a bar handed over by another controller's WithdrawSecurityBar and subscribes the
        /// same handlers that InitializeSecurityBar does.
        /// </summary>
        private void TakeSecurityBar(ScComposingSecurityBar takeSecurityBar)
        {
            securityBar = takeSecurityBar;
            ((IBasePane)securityBar).CustomTaskPane.VisibleChanged += SecurityBarPane_VisibleChanged;
            securityBar.ModeChanged += CryptoModePane_ModeChanged;
        }

        /// <summary>
        /// Unsubscribes the bar and returns it to the pane manager. Any exception is swallowed so
        /// that Dispose can go on with the remaining releases.
        /// </summary>
        private void ReleaseSecurityBar()
        {
            try
            {
                if (securityBar != null)
                {
                    var customP = ((IBasePane)securityBar).CustomTaskPane;
                    if (customP != null)
                        customP.VisibleChanged -= SecurityBarPane_VisibleChanged;
                    securityBar.ModeChanged -= CryptoModePane_ModeChanged;
                    Globals.ThisAddIn.PaneManager.ReleaseBasePane(securityBar);
                    securityBar = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Idempotent: a live pane is kept as it is; otherwise a new one is shown and bound to
        /// mailProxy.
        /// </summary>
        private void InitializeEmailDetailsPane()
        {
            if (emailDetailsPane != null && !emailDetailsPane.IsDisposed)
            {
                return;
            }

            using (Logger.EnterFunction())
            {
                emailDetailsPane = Globals.ThisAddIn.PaneManager.ShowPane<SpEmailDetails, ISecuredMailProxy>(mailProxy, Window);
                var customP = ((IBasePane)emailDetailsPane).CustomTaskPane;
                if (customP != null)
                    customP.VisibleChanged += EmailDetailsPane_VisibleChanged;
            }
        }

        /// <summary>
        /// Adopts a withdrawn details pane and re-initialises it with this controller's mailProxy,
        /// so it shows this item.
        /// </summary>
        private void TakeDetailsPane(IIndexedPane takeDetailsPane)
        {
            takeDetailsPane.CustomTaskPane.VisibleChanged += EmailDetailsPane_VisibleChanged;
            emailDetailsPane = (SpEmailDetails)takeDetailsPane;
            ((IInitablePane<ISecuredMailProxy>)emailDetailsPane).Init(mailProxy);
        }

        /// <summary>
        /// Closes the pane's chain before releasing it to the pane manager; errors are swallowed,
        /// as in ReleaseSecurityBar.
        /// </summary>
        private void ReleaseEmailDetailsPane()
        {
            try
            {
                if (emailDetailsPane == null || emailDetailsPane.IsDisposed)
                {
                    return;
                }

                var customP = ((IBasePane)emailDetailsPane).CustomTaskPane;
                if (customP != null)
                    customP.VisibleChanged -= EmailDetailsPane_VisibleChanged;
                Globals.ThisAddIn.PaneManager.CloseChain(emailDetailsPane);
                Globals.ThisAddIn.PaneManager.ReleaseBasePane(emailDetailsPane);
                emailDetailsPane = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs once, guarded by isDisposed, whether it is called from Dispose or from the
        /// finalizer. The managers are released first so their events stop, then the panes, then
        /// the item handlers, and the item last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            isDisposed = true;

            Logger.Info("Close");

            ReleaseContentManager();
            ReleaseUploadManager();
            ReleaseSecurityBar();
            ReleaseEmailDetailsPane();
            DetachEmailHandlers();
            ReleaseMailItem();

            Logger.Debug($".disp({disposing})");
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~EmailComposeController()
        {
            Dispose(false);
        }

        /// <summary>
        /// True for every stage except Undefined, so Cancelled, Failed and Finished also count as
        /// sending.
        /// </summary>
        bool IComposeController.CheckSending()
        {
            return SendingStage != ComposingSendStageEnum.Undefined;
        }

        /// <summary>
        /// Stores the reply or forward context both here and on the proxy. mailProxy must implement
        /// IResponceMailItemProxy, otherwise the cast throws.
        /// </summary>
        internal void InitInfo(ResponceInfo responceInfo)
        {
            Logger.Info($"InitInfo(originalId:{responceInfo.OriginalId}, original{responceInfo.OriginalLink})");
            this.responceInfo = responceInfo;
            ((IResponceMailItemProxy)mailProxy).Info = responceInfo;
        }

        /// <summary>
        /// Called repeatedly by the owner. The bring-to-front request is served first, then pending
        /// property changes; the sending stage advances only on a tick where the queue was empty
        /// and no drain was running.
        /// </summary>
        internal void HandleEvents()
        {
            CheckBringToFront();

            // HandleDirtyProperties returns false after it starts a drain task, which ends this
            // tick; true means the queue was empty.
            if (HandleDirtyProperties())
            {
                // CompareExchange with an equal value and comparand only reads the counter
                // atomically. A value of 1 means a drain task is still running, so the stage must
                // wait.
                if (Interlocked.CompareExchange(ref isDirtyPropertiesHandling, 1, 1) == 1)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // Runs a stage only for negative stages or for stages above zero up to Finished;
            // Undefined does nothing.
            if (SendingStage < 0 ||
                SendingStage > 0 && SendingStage <= ComposingSendStageEnum.Finished)
            {
                if (!isSendingStageEntered)
                {
                    isSendingStageEntered = true;
                    SendingCheckNextStage();

                    // A negative stage is handled once and then cleared to Undefined, which ends
                    // the sending attempt.
                    if (SendingStage < 0)
                        SendingStage = ComposingSendStageEnum.Undefined;

                    isSendingStageEntered = false;
                }
            }
        }

        /// <summary>
        /// Ribbon toggle. Pressed makes the bar visible, and also the details pane in Secured mode;
        /// unpressed closes both. The ribbon controls are refreshed either way.
        /// </summary>
        void IComposeController.SecureBarClick(bool pressed)
        {
            if (pressed) //обеспечение видимости top-level
            {
                Globals.ThisAddIn.PaneManager.SetVisible(securityBar);
            }
            else //скрыли
            {
                Globals.ThisAddIn.PaneManager.ClosePane(securityBar);
            }

            if (pressed && securityBar.CryptoMode == SecureModeEnum.Secured)
            {
                ShowDetailsPane();
            }
            else if (!pressed)
            {
                HideDetailsPane();
            }

            Globals.ThisAddIn.InvalidateRibbonControls();
        }

        /// <summary>
        /// Reports the ribbon toggle state: true only when the bar's task pane and control are
        /// visible and, in Secured mode, the details pane is visible too.
        /// </summary>
        bool IComposeController.GetSecureBarVisibled()
        {
            if (securityBar == null)
                return false;

            var customP = ((IBasePane)securityBar).CustomTaskPane;
            if (customP == null || !customP.Visible) //обеспечение видимости top-level
                return false;

            if (!securityBar.Visible) //скрыли
                return false;

            if (securityBar.CryptoMode == SecureModeEnum.Secured)
            {
                if (emailDetailsPane == null)
                    return false;

                customP = ((IBasePane)emailDetailsPane).CustomTaskPane;
                if (customP == null || !customP.Visible) //обеспечение видимости top-level
                    return false;

                if (!emailDetailsPane.Visible) //скрыли
                    return false;
            }

            return true;
        }

        #region account state handlers
        /// <summary>
        /// On reconnect, a send that is waiting for its upload returns to Encrypting with errors
        /// cleared; otherwise a reply or forward resumes Decrypting.
        /// </summary>
        private void OnLobbyStateEntered()
        {
            if (SendingStage == ComposingSendStageEnum.WaitingToUpload)
            {
                securityBar.ClearError();
                securityBar.CryptoMode = SecureModeEnum.Encrypting;
            }
            else
            {
                if (responceInfo != null)
                    securityBar.CryptoMode = SecureModeEnum.Decrypting;
            }
        }

        /// <summary>
        /// On connection failure, a send that is waiting for its upload shows the error and
        /// switches the bar to Connecting; otherwise any running upload is stopped.
        /// </summary>
        private void OnConnectFail()
        {
            if (SendingStage == ComposingSendStageEnum.WaitingToUpload)
            {
                var err = TypesExt.ErrConnectFail;
                securityBar.SetError(err);
                securityBar.CryptoMode = SecureModeEnum.Connecting;
            }
            else
            {
                if (uploadManager != null)
                    uploadManager.Stop();
            }
        }
        #endregion

        #region closing
        /// <summary>
        /// Hands the bar to another controller: the handlers are removed and the field is cleared,
        /// but the pane itself is not released.
        /// </summary>
        ScComposingSecurityBar IComposeController.WithdrawSecurityBar()
        {
            var result = securityBar;

            if (securityBar != null)
            {
                ((IBasePane)securityBar).CustomTaskPane.VisibleChanged -= SecurityBarPane_VisibleChanged;
                securityBar.ModeChanged -= CryptoModePane_ModeChanged;
                securityBar = null;
            }

            return result;
        }

        /// <summary>
        /// Same hand-over for the details pane, which a later TakeDetailsPane re-binds.
        /// </summary>
        IIndexedPane IComposeController.WithdrawDetailsPane()
        {
            var result = emailDetailsPane;

            if (emailDetailsPane != null)
            {
                var customP = ((IBasePane)emailDetailsPane).CustomTaskPane;
                if (customP != null)
                    customP.VisibleChanged -= EmailDetailsPane_VisibleChanged;
                emailDetailsPane = null;
            }

            return result;
        }
        #endregion

        #region IResourceDownloadListener
        /// <summary>
        /// Ignores state changes of any account other than the one bound to this item.
        /// </summary>
        void IClientEventsListener.StateChanged(IAccountInfo info)
        {
            if (info.EqualTo(accountInfo))
                ((IClientEventsListener)this).StateChanged();
        }

        /// <summary>
        /// Only acts during a send. The account is resolved on demand. Error and ConnectFail switch
        /// the bar to Connecting and drop the gathered original attachments of a reply, and
        /// Connected resumes through OnLobbyStateEntered. A send that is waiting to log in then
        /// moves on to CheckUsers, and any account error message is shown as a warning.
        /// </summary>
        void IClientEventsListener.StateChanged()
        {
            if (SendingStage == ComposingSendStageEnum.Undefined)
                return;

            if (accountInfo == null)
                accountInfo = SearchAccount();

            switch (accountInfo.ClientState)
            {
                case ClientStateEnum.Error:
                    OnConnectFail();
                    if (responceInfo != null)
                    {
                        securityBar.CryptoMode = SecureModeEnum.Connecting;
                        originalAttachments?.Clear();
                    }
                    break;

                case ClientStateEnum.ConnectFail:
                    securityBar.CryptoMode = SecureModeEnum.Connecting;
                    if (responceInfo != null)
                        originalAttachments?.Clear();
                    break;

                case ClientStateEnum.Connected:
                    OnLobbyStateEntered();
                    break;
            }

            // Only negative stages reach here, because Undefined returned early; their pane
            // content is redrawn.
            if (SendingStage <= ComposingSendStageEnum.Undefined)
            {                
                emailDetailsPane?.InvalidateContent();
            }

            if (accountInfo.ClientState == ClientStateEnum.Connected &&
                SendingStage == ComposingSendStageEnum.WaitingToLogin)
            {
                SendingStage = NextStage(SendingStage); //LogIn
            }

            if (!string.IsNullOrEmpty(accountInfo.ErrorMessage))
                securityBar.SetWarning(accountInfo.ErrorMessage);
        }

        void IClientEventsListener.InfoChanged(IClientInfo info)
        { }

        void IDownloadListener.Start(ResourceKey key)
        { }

        void IDownloadListener.Processing(ResourceKey key, DownloadProcessing processing)
        { }

        /// <summary>
        /// Download callback shared by all downloads. It acts only for this reply's original key,
        /// only while decrypting, and only if no content manager is bound yet.
        /// </summary>
        void IDownloadListener.Complete(ResourceKey key, IResult<ICryptocontent> result)
        {
            if (responceInfo == null || responceInfo.GetOriginalKey() != key)
                return;

            Logger.Debug($"OriginalContentDownload_Complete({key})");
            var isDecrypting = securityBar?.CryptoMode == SecureModeEnum.Decrypting;
            if (isDecrypting && originalContentManager == null)
            {
                var original = responceInfo.OriginalSender;
                var loader = DownloadContentManager.GetOrCreate(OriginalKey, original, result.Value);
                InitOriginalContent(loader);
            }
        }
        #endregion

        #region event handlers
        private void SecurityBarPane_VisibleChanged(object sender, EventArgs e)
        {
            Globals.ThisAddIn.InvalidateRibbonControls();
        }

        /// <summary>
        /// Central reaction to a crypto mode change. Modes at or below Undefined cancel a started
        /// send and detach the item handlers. The mode maps to the details pane mode: below
        /// Unprotected gives Viewer, above gives Secured, and equal gives Unprotected. Active modes
        /// other than Sending and Decrypting attach the handlers and show both panes.
        /// </summary>
        private void CryptoModePane_ModeChanged(object sender, EventArgs<SecureModeEnum> e)
        {
            var mode = e.Value;

            Logger.Debug($"  CryptoMode => {mode}");
            mailProxy.CryptoMode = mode;

            if (mode <= SecureModeEnum.Undefined)
            {
                if (SendingStage >= ComposingSendStageEnum.Starting)
                {
                    mailItem.ClearSendingAsync();
                    SendingStage = ComposingSendStageEnum.Cancelled;
                }

                DetachEmailHandlers();
            }

            var secureMode = mode < SecureModeEnum.Unprotected ? SecureEmailComposingMode.Viewer
                           : mode > SecureModeEnum.Unprotected ? SecureEmailComposingMode.Secured
                           :                                     SecureEmailComposingMode.Unprotected;

            if (mode > SecureModeEnum.Undefined && mode != SecureModeEnum.Sending && mode != SecureModeEnum.Decrypting)
            {
                AttachEmailHandlers();

                ShowSecurityBar();
                ShowDetailsPane();
            }

            ((IComposingListener)emailDetailsPane)?.ModeChanged(secureMode);
            // Secured clears isInternalChanging, which OnSending_Upload raises and does not reset
            // itself; Decrypting starts fetching the original.
            if (mode == SecureModeEnum.Secured)
                isInternalChanging = false;
            else if (mode == SecureModeEnum.Decrypting)
                DecryptOriginalContent();

            Globals.ThisAddIn.InvalidateRibbonControls();
        }

        /// <summary>
        /// Showing or hiding the details pane re-checks a send that is waiting to log in: it goes
        /// on to CheckUsers when the account is connected and is cancelled otherwise.
        /// </summary>
        private void EmailDetailsPane_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                if (securityBar != null && !securityBar.IsDisposed && securityBar.Visible)
                    if (SendingStage == ComposingSendStageEnum.WaitingToLogin)
                    {
                        if (accountInfo != null && accountInfo.ClientState == ClientStateEnum.Connected)
                            SendingStage = NextStage(SendingStage); //Login
                        else
                            CancelSendingStage();
                    }

                Globals.ThisAddIn.InvalidateRibbonControls();
            }
            catch (ObjectDisposedException)
            { }
        }

        /// <summary>
        /// Blocks new attachments while a send is between Undefined and Finished, because the
        /// resources were already captured. Internal changes, events before Init and cancelled or
        /// finished sends pass through.
        /// </summary>
        private void MailItem_BeforeAttachmentAdd(Attachment Attachment, ref bool cancel)
        {
            using (Logger.EnterFunction())
            {
                if (isInternalChanging || !isInitialized)
                    return;

                using (CodeDurationCalc.CreateOperationCalc())
                {
                    var stage = SendingStage;
                    if (stage == ComposingSendStageEnum.Cancelled || stage == ComposingSendStageEnum.Finished)
                        return;

                    if (SendingStage > ComposingSendStageEnum.Undefined && SendingStage < ComposingSendStageEnum.Finished)
                    {
                        securityBar.SetWarning("MsgTryAttachOnSending", Attachment.DisplayName);
                        cancel = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the details pane for every added attachment, internal ones included.
        /// </summary>
        private void MailItem_AttachmentAdd(Attachment Attachment)
        {
            using (Logger.EnterFunction())
            {
                Logger.Debug($"MailItem_AttachmentAdd({Attachment.DisplayName}, Size:{Attachment.Size})");
                emailDetailsPane?.InvalidateContent();
            }
        }

        /// <summary>
        /// Unlike additions, removals made by the controller itself or before Init are ignored.
        /// </summary>
        private void MailItem_AttachmentRemove(Attachment Attachment)
        {
            using (Logger.EnterFunction())
            {
                if (isInternalChanging || !isInitialized)
                    return;

                Logger.Debug($"MailItem_AttachmentRemove({Attachment.DisplayName}, Size:{Attachment.Size})");
                emailDetailsPane?.InvalidateContent();
            }
        }

        /// <summary>
        /// Autosave follows the same rule as an explicit save.
        /// </summary>
        private void MailItem_BeforeAutoSave(ref bool Cancel)
        {
            using (Logger.EnterFunction())
            {
                MailItem_Write(ref Cancel);
            }
        }

        /// <summary>
        /// Cancels saving whenever the bar is in any mode other than Unprotected, so the item is
        /// not stored while secured; internal changes and events before Init pass through.
        /// </summary>
        private void MailItem_Write(ref bool Cancel)
        {
            using (Logger.EnterFunction())
            {
                if (isInternalChanging || !isInitialized)
                    return;

                using (CodeDurationCalc.CreateOperationCalc())
                {
                    if (securityBar != null && securityBar.CryptoMode != SecureModeEnum.Unprotected)
                    {
                        Logger.Warn("Try to save secured Email");
                        securityBar.SetWarning(Resources.MsgDiscardSaving);
                        Cancel = true;
                        return;
                    }
                }
            }
        }

        private void MailItem_AfterWrite()
        {
            using (Logger.EnterFunction())
            {
                Logger.Info("Saved");
            }
        }

        /// <summary>
        /// Queues the latest value of a relevant property for the background drain. Body-related
        /// names store the body length as text, sender names store the cached sender address, and
        /// recipient names store the raw field and mark recipients dirty on the proxy.
        /// </summary>
        private void MailItem_PropertyChange(string Name)
        {
            var trim = Name.ToUpper();
            object value = null;
            using (Logger.EnterFunction($"MailItem_PropertyChange({trim})"))
            using (CodeDurationCalc.CreateOperationCalc($"MailItem_PropertyChange({trim})"))
            {
                try
                {
                    switch (trim)
                    {
                        case PRN_SUBJECT:
                            value = mailItem.Subject;
                            Logger.Debug($"PropertyChange({Name}) => Length:'{mailItem.Subject.Length}'");
                            break;

                        case PRN_BODY:
                        case PRN_HTMLBODY:
                        case PRN_RTFBODY:
                        case PRN_BODYFORMAT:
                            value = mailItem.Body?.Length.ToString() ?? "NULL";
                            Logger.Debug($"PropertyChange({Name}) => Body[{value}]");
                            break;

                        case PRN_SENDER:
                        case PRN_SENDER_TYPE:
                        case PRN_SENDER_ADDRESS:
                        case PRN_SENDER_NAME:
                        case PRN_SEND_ACCOUNT:
                        case PRN_SEND_BEHALF_NAME:
                            // The cached address is read before being marked dirty, so the next
                            // SenderAddress read queries Outlook again.
                            value = SenderAddress;
                            SetSenderDirty();
                            Logger.Debug($"PropertyChange({Name}) => SenderAddress:'{value}'");
                            break;

                        case PRN_TO:
                            value = mailItem.To;
                            SetRecipientsDirty();
                            Logger.Debug($"PropertyChange({Name}) => '{value}'");
                            break;

                        case PRN_CC:
                            value = mailItem.CC;
                            SetRecipientsDirty();
                            Logger.Debug($"PropertyChange({Name}) => '{value}'");
                            break;

                        case PRN_BCC:
                            value = mailItem.BCC;
                            SetRecipientsDirty();
                            Logger.Debug($"PropertyChange({Name}) => '{value}'");
                            break;

                        default:
                            value = null;
                            Logger.Debug($"PropertyChange({Name})");
                            break;
                    }

                    // Unknown properties produce null and are queued only if their key is already
                    // present, where the null overwrites the old value; on a clean queue, a change
                    // of an unlisted property adds nothing.
                    if (value != null || dirtyProperties.ContainsKey(trim))
                    {
                        dirtyProperties[trim] = value;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Outlook's Send goes through for unprotected mail without big files and for the send
        /// issued by OnSending_Send; a secured send is cancelled and handed to the staged pipeline.
        /// </summary>
        private void MailItem_Send(ref bool Cancel)
        {
            using (Logger.EnterFunction())
            {
                if (securityBar?.CryptoMode == SecureModeEnum.Unprotected)
                {
                    // Big files cannot be sent unprotected: the attachments tab is shown with a
                    // warning and the send is cancelled.
                    var bigFiles = mailProxy.GetAttachments().Any(a => a.IsBigFile);
                    if (bigFiles)
                    {
                        ShowDetailsPane();
                        emailDetailsPane.ShowTab(EmailDetailsEnum.edeAttachments);

                        securityBar.SetWarning(Resources.BigFilesInfo_Unprotected);
                        Cancel = true;
                        return;
                    }
                }

                // Here Outlook really sends; Finished makes the next stage step close the
                // controller.
                if (securityBar?.CryptoMode == SecureModeEnum.Unprotected || isSentAsync)
                {
                    SendingStage = ComposingSendStageEnum.Finished;
                    return;
                }

                using (CodeDurationCalc.CreateOperationCalc("MailItem_SendSecure"))
                {
                    Cancel = true;

                    // A pending send flag means a pipeline is already running; the warning names
                    // the step being waited for.
                    if (mailItem.CheckSendingAsync())
                    {
                        var last = "MsgWaitSending";
                        if (SendingStage == ComposingSendStageEnum.WaitingToLogin)
                        {
                            last = "MsgWaitLogin";
                        }

                        securityBar.SetWarning(last);
                        return;
                    }
                    // An inline editor does not run the pipeline: the item is opened with Display
                    // and this controller is disposed.
                    if (ExplorerInlineEditor)
                    {
                        mailItem.Display();
                        Dispose();
                        return;
                    }

                    // The flag on the item plus Starting hands control to HandleEvents, which runs
                    // the stages on later ticks.
                    mailItem.SetSendingAsync();
                    SendingStage = ComposingSendStageEnum.Starting;

                    Logger.Info("> MailItem_StartSending");
                }
            }
        }
        #endregion

        #region details pane handling
        /// <summary>
        /// Recreates the bar if it was disposed, then makes its task pane visible.
        /// </summary>
        private void ShowSecurityBar()
        {
            if (securityBar == null || securityBar.IsDisposed)
            {
                InitializeSecurityBar();
            }

            var p = ((IBasePane)securityBar).CustomTaskPane;
            if (!p.Visible)
            {
                p.Visible = true;
            }
        }

        /// <summary>
        /// Makes sure the pane exists, shows it, syncs the recipients into it and redraws its
        /// content.
        /// </summary>
        private void ShowDetailsPane()
        {
            InitializeEmailDetailsPane();

            Globals.ThisAddIn.PaneManager.SetVisible(emailDetailsPane);
            SynchronizeUsersWithRecipients();

            emailDetailsPane.InvalidateContent();
        }

        private void HideDetailsPane()
        {
            Globals.ThisAddIn.PaneManager.ClosePane(emailDetailsPane);
        }
        #endregion

        #region mailItem handlers
        /// <summary>
        /// Close is refused during an active send. While a send is waiting, the user is asked
        /// whether to cancel it, and the close is refused either way; isRequesting holds the
        /// Sending and Finished stages while the dialog is open. Finished or unprotected items
        /// close the controller at once; otherwise TryCloseMailItem runs with the save check of
        /// MailItem_Write, and a COMException cancels the close and shows the error unless it is an
        /// abort.
        /// </summary>
        private void MailItem_Close(ref bool Cancel)
        {
            using (Logger.EnterFunction())
            using (CodeDurationCalc.CreateOperationCalc())
            {
                if (SendingStage.IsSending())
                {
                    Logger.Warn("MailItem_Close > Cancel : Sending in process");
                    Cancel = true;
                }
                else
                {
                    if (SendingStage.IsWaiting())
                    {
                        using (CodeDurationCalc.CreateOperationCalc("MailItem_Close_CancelRequest"))
                        {
                            try
                            {
                                isRequesting = true;
                                if (MessageHelper.ShowQuestion(null, Resources.MsgCancelSend, MessageBoxButtons.YesNo) == DialogResult.Yes)
                                {
                                    CancelSendingStage();
                                }
                            }
                            finally
                            {
                                isRequesting = false;
                                Cancel = true;
                            }
                            return;
                        }
                    }

                    if (SendingStage == ComposingSendStageEnum.Finished ||
                        securityBar.CryptoMode == SecureModeEnum.Unprotected)
                    {
                        EmailControllersManager.Close(this);
                    }
                    else
                        try
                        {
                            MessageHelper.TryCloseMailItem(mailItem, ref Cancel, WriteAction);
                        }
                        catch (COMException ex)
                        {
                            Logger.Error(ex);
                            Cancel = true;
                            if (!ex.IsAbort())
                                securityBar.SetError(ex.CreateError());
                        }
                    }

                // Any close that was not cancelled detaches the controller through the manager.
                if (!Cancel)
                {
                    EmailControllersManager.Close(this);
                }
            }

            void WriteAction(ref bool cancel)
            {
                MailItem_Write(ref cancel);
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Null when there is no proxy; callers check for both null and emptiness.
        /// </summary>
        private IEnumerable<EmailAddress> Recipients => mailProxy?.Recipients.Select(r => r.Address);

        /// <summary>
        /// The setter only acts on a real change, and then refreshes the composing ribbon controls.
        /// </summary>
        private ComposingSendStageEnum SendingStage
        {
            get { return sendingStage; }
            set
            {
                if (sendingStage != value)
                {
                    sendingStage = value;

                    Logger.Debug($"  SendingStage => {sendingStage}");
                    Globals.ThisAddIn.InvalidateComposingControls();
                }
            }
        }
        #endregion

        /// <summary>
        /// Pure transition table. Terminal stages map to themselves, and each Waiting stage skips
        /// to the stage after the action it waits on, e.g. WaitingToUpload gives Sending. Every
        /// other stage gives the next enum value.
        /// </summary>
        private static ComposingSendStageEnum NextStage(ComposingSendStageEnum stage)
        {
            switch (stage)
            {
                case ComposingSendStageEnum.Cancelled:
                case ComposingSendStageEnum.Failed:
                case ComposingSendStageEnum.Undefined:
                case ComposingSendStageEnum.Finished:
                    return stage;

                case ComposingSendStageEnum.WaitingToLogin:
                    return ComposingSendStageEnum.CheckUsers;

                case ComposingSendStageEnum.WaitingToCheckUsers:
                    return ComposingSendStageEnum.SetUsers;

                case ComposingSendStageEnum.WaitingToSetUsers:
                    return ComposingSendStageEnum.Validation;

                case ComposingSendStageEnum.WaitingToUpload:
                    return ComposingSendStageEnum.Sending;

                default:
                    return stage + 1;
            }
        }

        #region sending
        /// <summary>
        /// Runs the handler for the current stage and moves to the precomputed next stage only if
        /// the handler left SendingStage unchanged, so a handler that parks in a Waiting stage or
        /// sets Failed keeps that stage. Exceptions become sendingResult errors instead of
        /// escaping.
        /// </summary>
        private void SendingCheckNextStage()
        {
            var stage = SendingStage;
            using (Logger.EnterFunction($"SendingStage({stage})"))
            {
                Logger.Info($"SendingStage({stage})");

                var next = NextStage(SendingStage);
                try
                {
                    if (stage >= ComposingSendStageEnum.Starting &&
                        stage < ComposingSendStageEnum.Finished)
                        securityBar.ClearError();

                    switch (stage)
                    {
                        case ComposingSendStageEnum.Starting:
                            OnSending_Start();
                            break;

                        case ComposingSendStageEnum.Preparing:
                            OnSending_Prepare();
                            break;

                        case ComposingSendStageEnum.CheckUsers:
                            OnSending_CheckUsers();
                            break;

                        case ComposingSendStageEnum.SetUsers:
                            OnSending_SetUsers();
                            break;

                        case ComposingSendStageEnum.Validation:
                            OnSending_Validate();
                            break;

                        case ComposingSendStageEnum.Upload:
                            OnSending_Upload();
                            break;

                        case ComposingSendStageEnum.Sending:
                            // While a close dialog is open the Sending stage is held, so the mail
                            // is not sent underneath it.
                            if (isRequesting)
                            {
                                next = stage;
                                break;
                            }
                            
                            OnSending_Send();
                            break;

                        case ComposingSendStageEnum.Finished:
                            // Finished closes the controller unless a dialog is open; in that case
                            // the stage stays and is retried on a later tick.
                            if (!isRequesting)
                            {
                                EmailControllersManager.Close(this);
                            }
                            break;
                    }

                    // Compares with the stage captured at entry, not with next, so changes made by
                    // callbacks during the handler win.
                    if (SendingStage == stage)
                        SendingStage = next;
                }
                catch (COMException ex)
                {
                    Logger.Error(ex, $"SendingCheckNextStage({stage})");
                    sendingResult = ex.IsAbort() ? TypesExt.ErrCancelled 
                                                 : ex.CreateError();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"SendingCheckNextStage({stage})");
                    sendingResult = ex.CreateError();
                }

                // A cancellation without an explicit error is recorded as ErrCancelled, so the
                // rollback below runs.
                if (SendingStage == ComposingSendStageEnum.Cancelled && !sendingResult.IsError())
                    sendingResult = TypesExt.ErrCancelled;

                // Rollback for any error short of Finished. Cancelled or Failed is set. Then, with
                // isInternalChanging raised so the controller's own handlers ignore the edits, the
                // pending flag is cleared, the captured attachments and body are restored, and the
                // bar returns to Secured. The previous isInternalChanging value is put back
                // afterwards.
                if (sendingResult.IsError() && SendingStage != ComposingSendStageEnum.Finished)
                {
                    Logger.Warn($"SendingCheckNextStage({stage}) > {sendingResult}");

                    if (sendingResult.IsEqualError(TypesExt.ErrCancelled))
                    {
                        isSentAsync = false;
                        SendingStage = ComposingSendStageEnum.Cancelled;
                    }
                    else
                    {
                        SendingStage = ComposingSendStageEnum.Failed;
                        securityBar.SetError(sendingResult);
                    }

                    Logger.Debug(">> Reset Sending State");
                    var temp = isInternalChanging;
                    isInternalChanging = true;
                    mailItem.ClearSendingAsync();
                    if (resources != null && resources.Any())
                    {
                        mailItem.ClearAttachments(clearOnly: true);
                        resources.ToList().ForEach(r => mailProxy.TryAddAttachment(r));
                    }

                    if (composedBody != null)
                        mailItem.HTMLBody = composedBody;
                    securityBar.CryptoMode = SecureModeEnum.Secured;
                    isInternalChanging = temp;
                    Logger.Debug("<< Reset Sending State");
                }
            }
        }

        /// <summary>
        /// First stage: resets the previous results, replaces an empty subject with a single space,
        /// switches the bar to Sending and makes sure the details pane exists.
        /// </summary>
        private void OnSending_Start()
        {
            using (Logger.EnterFunction())
            {
                sendingResult = null;
                composedBody = null;
                resources = null;
                if (string.IsNullOrEmpty(mailItem.Subject))
                {
                    mailItem.Subject = " ";
                }

                securityBar.CryptoMode = SecureModeEnum.Sending;
                securityBar.ClearError();
                InitializeEmailDetailsPane();


                // The snapshot must be taken before CheckMailSendable, which empties the body and
                // attachments.
                composedBody = mailItem.HTMLBody;
                resources = mailProxy.ParseResources();

                // Either failure ends as ErrCancelled; restriction failures have already put a
                // warning on the bar.
                if (!CheckMailSendable())
                {
                    sendingResult = TypesExt.ErrCancelled;
                    return;
                }

                if (!ValidateResponceRestrictions())
                {
                    sendingResult = TypesExt.ErrCancelled;
                    return;
                }
            }
        }

        /// <summary>
        /// ValidateState may switch to WaitingToLogin and return false without an error; the stage
        /// then waits for the account to connect.
        /// </summary>
        private void OnSending_Prepare()
        {
            using (Logger.EnterFunction())
            {
                if (!ValidateCryptoMode())
                {
                    sendingResult = $"< MailItem_Send(Body[{mailItem.Body?.Length}]: ValidateCryptoMode=false".CreateError();
                    return;
                }

                if (!ValidateState())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Empty recipients fail with MsgRecipientsEmpty; otherwise the user list is synced and the
        /// checks are started.
        /// </summary>
        private void OnSending_CheckUsers()
        {
            using (Logger.EnterFunction())
            {
                if (Recipients == null || !Recipients.Any())
                {
                    sendingResult = "MsgRecipientsEmpty".CreateError();
                    return;
                }

                SynchronizeUsersWithRecipients();
                StartCheckUsers();
            }
        }

        private void OnSending_SetUsers()
        {
            SetExternalUsers();
        }

        /// <summary>
        /// Sets Failed directly, so SendingCheckNextStage keeps that stage and rolls the item back.
        /// </summary>
        private void OnSending_Validate()
        {
            using (Logger.EnterFunction())
            {
                sendingResult = ValidateData();
                if (sendingResult.IsError())
                {
                    SendingStage = ComposingSendStageEnum.Failed;
                    return;
                }
            }
        }

        /// <summary>
        /// Starts the encrypted upload. isInternalChanging stays raised so item events caused by
        /// the upload are ignored; it is cleared when the mode returns to Secured. An upload
        /// manager bound to another account is replaced.
        /// </summary>
        private void OnSending_Upload()
        {
            using (Logger.EnterFunction())
            {
                isInternalChanging = true;
                securityBar.CryptoMode = SecureModeEnum.Encrypting;

                if (uploadManager != null && uploadManager.Client != accountInfo)
                {
                    ReleaseUploadManager();
                }

                if (uploadManager == null)
                {
                    uploadManager = new UploadContentManager(accountInfo);
                    uploadManager.Processing += Upload_Processing;
                    uploadManager.Complete += Upload_Complete;
                }

                var restrictions = emailDetailsPane.Restrictions;
                sendingResult = uploadManager.Start(Recipients, restrictions, resources, emailDetailsPane.RecallDelayed);
                
                if (sendingResult.IsError())
                {
                    SendingStage = ComposingSendStageEnum.Failed;
                    return;
                }

                // Moves to WaitingToUpload only if no callback changed the stage meanwhile;
                // Upload_Complete later steps it to Sending.
                if (SendingStage == ComposingSendStageEnum.Upload)
                {
                    SendingStage = ComposingSendStageEnum.WaitingToUpload;
                }
            }
        }

        /// <summary>
        /// Final stage: replaces the body with the link template, then sets isSentAsync so that
        /// MailItem_Send lets the resulting Send event through.
        /// </summary>
        private void OnSending_Send()
        {
            using (Logger.EnterFunction())
            {
                try
                {
                    if (uploadManager != null && securityBar.CryptoMode != SecureModeEnum.Unprotected)
                    {
                        sendingResult = CompleteUpload(uploadedMainLink);

                        if (sendingResult.IsError())
                            return;

                        isSentAsync = true;
                        mailItem.Send();
                    }
                }
                catch (COMException ex)
                {
                    sendingResult = ex.CreateError();
                }
            }
        }

        /// <summary>
        /// Reply rules: the sender must equal the original sender, and unless this is a forward or
        /// the original allows forwarding, the recipient set must equal the original one.
        /// </summary>
        private bool ValidateResponceRestrictions()
        {
            if (responceInfo == null)
                return true;

            using (Logger.EnterFunction())
            {
                if (SenderAddress != responceInfo.Sender)
                {
                    securityBar.SetWarning("MsgResponceSenderChangeFailed", responceInfo.Sender);
                    return false;
                }

                if (!responceInfo.CheckForward() && !originalContent.Restrictions.CanForward())
                {
                    var differences = GetRecipientsDifferences();
                    if (differences != null && differences.Any())
                    {
                        securityBar.SetWarning("MsgReplyingRecipientsChangeFailed", differences.AsString());
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Refusals in order: an inactive mode, a forward whose original is still loading, a mode
        /// beyond Sending, and any mode other than Sending, which OnSending_Start set.
        /// </summary>
        private bool ValidateCryptoMode()
        {
            using (Logger.EnterFunction())
            {
                if (securityBar.CryptoMode <= SecureModeEnum.Undefined)
                    return false;

                if (originalContentManager != null && responceInfo?.CheckForward() == true && !originalContentManager.IsComplete)
                {
                    securityBar.SetWarning(ResultsEnum.Err_SendDecrypting.ToResource());
                    return false;
                }

                if (securityBar.CryptoMode > SecureModeEnum.Sending)
                {
                    securityBar.SetWarning("MsgWaitSending");
                    return false;
                }

                if (securityBar.CryptoMode != SecureModeEnum.Sending)
                {
                    securityBar.SetWarning(ResultsEnum.Err_SendDecrypting.ToResource());
                    return false;
                }


                return true;
            }
        }

        /// <summary>
        /// Resolves the account. A service id comes from the pane's selection, else from a reply's
        /// original link, else from the sender's actual account, which is returned directly when
        /// found. Without a service id the account is looked up by sender address alone; each
        /// lookup is tried with its last flag true first, then false.
        /// </summary>
        private IAccountInfo SearchAccount()
        {
            IAccountInfo result = null;

            var sid = emailDetailsPane?.SelectedServiceId;

            if (string.IsNullOrEmpty(sid))
            {
                if (responceInfo != null && responceInfo.OriginalLink.IsValid)
                {
                    sid = responceInfo.OriginalLink.GetServiceId();
                }
                else
                {
                    result = Globals.ThisAddIn.GetActualAccount(SenderAddress);
                    sid = result?.ServiceId;
                }
            }

            if (result != null)
                return result;

            if (string.IsNullOrEmpty(sid))
            {
                result = Globals.ThisAddIn.GetAccount(SenderAddress, false, true);
                if (result == null)
                    result = Globals.ThisAddIn.GetAccount(SenderAddress, false, false);
            }
            else
            {
                result = Globals.ThisAddIn.GetAccount(SenderAddress, sid, false, true);
                if (result == null)
                    result = Globals.ThisAddIn.GetAccount(SenderAddress, sid, false, false);
            }

            return result;
        }

        /// <summary>
        /// Binds or rebinds accountInfo to the account found for the current sender, and throws
        /// when none is found. An unregistered account goes through registration, and declining it
        /// cancels. A disconnected account starts a connect and parks the pipeline in
        /// WaitingToLogin.
        /// </summary>
        private bool ValidateState()
        {
            using (Logger.EnterFunction())
            {
                var byAddress = SearchAccount();

                if (accountInfo == null ||
                    accountInfo != byAddress) //выбран аккаунт, который от другого провайдера
                {
                    accountInfo = byAddress;
                    if (accountInfo == null)
                        throw new Exception($"Cannot associate an Account for Email.");

                    Logger.Info($"Assign {accountInfo.AsString()}");
                }

                if (accountInfo.RegisterState != RegistrationStatusEnum.On)
                {
                    if (!Globals.ThisAddIn.RegisterAndAddAccount(ref accountInfo))
                    {
                        sendingResult = TypesExt.ErrCancelled;
                        return false;
                    }
                }

                var eid = ((IIndexedPane)emailDetailsPane)?.Index;
                if (accountInfo.ClientState != ClientStateEnum.Connected)
                {
                    securityBar.CryptoMode = SecureModeEnum.Connecting;

                    Globals.ThisAddIn.Connect(accountInfo, eid);

                    SendingStage = ComposingSendStageEnum.WaitingToLogin;
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Tests that Outlook can save the item by saving it as a temporary .msg after emptying the
        /// body and attachments; a COMException means it cannot be sent. The temp file is deleted
        /// and isInternalChanging restored either way, but the body and attachments stay emptied.
        /// </summary>
        private bool CheckMailSendable()
        {
            using (Logger.EnterFunction())
            {
                var path = FilesHelper.GenerateTempFilePath(".msg");

                var temp = isInternalChanging;
                try
                {
                    isInternalChanging = true;
                    mailItem.HTMLBody = "<HTML></HTML>";
                    mailItem.ClearAttachments(clearOnly: true);
                    mailItem.SaveAs(path, OlSaveAsType.olMSGUnicode);

                    return true;
                }
                catch (COMException)
                {
                    return false;
                }
                finally
                {
                    if (FilesHelper.FileExistsFast(path))
                        File.Delete(path);

                    isInternalChanging = temp;
                }
            }
        }

        /// <summary>
        /// Makes users match the recipients by login: absent logins are removed, new ones are
        /// added, and existing User objects are kept with their results; e.g. users a and b with
        /// recipients b and c give b (kept) and c (new). The ToList copies allow the lists to
        /// change during iteration.
        /// </summary>
        private void SynchronizeUsersWithRecipients()
        {
            users.ToList().ForEach(user =>
            {
                if (!Recipients.Any(a => a == user.Login))
                    users.Remove(user);
            });

            Recipients.ToList().ForEach(a =>
            {
                if (users.Find(u => u.Login == a) == null)
                    users.Add(new User(a));
            });

            emailDetailsPane.SyncAddresses(users);
        }

        /// <summary>
        /// Checks only users whose check is not complete; with none left, the stage advances
        /// normally. Otherwise it waits in WaitingToCheckUsers, and the callback that fills the
        /// last result moves on to SetUsers.
        /// </summary>
        private void StartCheckUsers()
        {
            using (Logger.EnterFunction())
            {
                var userForCheck = users.Where(u => !u.IsCheckComplete).ToList();
                if (!userForCheck.Any())
                    return;

                SendingStage = ComposingSendStageEnum.WaitingToCheckUsers;
                userForCheck.ForEach(a => Globals.ThisAddIn.StartUserCheck(accountInfo, a.Login, r =>
                {
                    a.CheckResult = r.Value;
                    if (users.All(u => u.CheckResult != UserCheckResultEnum.Undefined))
                        SendingStage = NextStage(SendingStage);
                }));
            }
        }

        /// <summary>
        /// Registers external users that need a phone and already have one, but only when the pane
        /// returns external users. It waits in WaitingToSetUsers until every callback has arrived,
        /// then moves to Validation; a successful set marks the user SuccessExternal.
        /// </summary>
        private void SetExternalUsers()
        {
            using (Logger.EnterFunction("SetExternalUsers()"))
            {
                var phoneRequiredUsers = users.Where(u => u.CheckResult == UserCheckResultEnum.PhoneRequired &&
                                                          u.Phone != null).ToList();
                if (!phoneRequiredUsers.Any())
                    return;

                var phoneSetRequiredUsers = emailDetailsPane.GetExtUsers();
                if (phoneSetRequiredUsers != null && phoneSetRequiredUsers.Any())
                {
                    SendingStage = ComposingSendStageEnum.WaitingToSetUsers;
                    phoneRequiredUsers.ForEach(su => Globals.ThisAddIn.StartUserSet(accountInfo, su.Login, su.Phone, r =>
                    {
                        su.SetResult = r.Value;
                        if (r.Value == UserSetResultEnum.Success)
                            su.CheckResult = UserCheckResultEnum.SuccessExternal;

                        phoneRequiredUsers.Remove(su);
                        if (!phoneRequiredUsers.Any())
                        {
                            SendingStage = NextStage(SendingStage);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Checks in order: invalid users other than phone-required ones; phone-required users,
        /// which internal accounts hand to the pane and external accounts reject, listing the
        /// account and then the logins; the pane's own validation, reporting its first error; and
        /// the body size. Null means valid.
        /// </summary>
        private IResult ValidateData()
        {
            using (Logger.EnterFunction())
            {
                var wrongUsers = users.Where(u => u.CheckResult.IsInvalid() &&
                                                  u.CheckResult != UserCheckResultEnum.PhoneRequired);
                if (wrongUsers.Any())
                {
                    var first = wrongUsers.First();
                    return ResultsEnum.Err_UserInvalid.CreateError(first.Login, first.ErrorCode);
                }

                var extUsers = users.Where(u => u.CheckResult == UserCheckResultEnum.PhoneRequired);
                if (accountInfo.AccountType == AccountTypeEnum.Internal)
                {
                    UpdateExternalUsers(accountInfo, extUsers);
                }
                else if (extUsers.Any())
                {
                    var exr = new List<object>() { accountInfo.Account };
                    exr.AddRange(extUsers.Select(u => u.Login.Value));
                    return "FAIL_BY_USER_ADD_EXTERNAL".CreateError(exr.ToArray());
                }

                var context = new ValidationContext(this);
                var eRs = ((IValidatableObject)emailDetailsPane).Validate(context);
                if (eRs != null && eRs.Any())
                {
                    var result = eRs.First();
                    if (result.ErrorMessage == ResultsEnum.Err_ResourceRestricted.ToResource())
                        return "MsgTryAttachExcluded".CreateError(Resources.Web_IgnoredFileTypes);

                    // The first member name is skipped; the rest become format arguments of the
                    // message.
                    var members = result.MemberNames.Skip(1).ToArray();
                    return result.ErrorMessage.CreateError(members);
                }

                // The length is the character count of the captured HTML; e.g. 600000 characters
                // against a 524288 limit fails and reports both sizes as text.
                var length = (decimal)composedBody.Length;
                if (length > ContentMaxBytes)
                {
                    return ResultsEnum.Err_BodyOutLimit.CreateError(ContentMaxBytes.GetSizeText(), length.GetSizeText());
                }

                return null;
            }
        }

        /// <summary>
        /// Passes the external users to the pane, with the server's supported countries only when
        /// there are such users and reconciliation is enabled; returns true when the list is empty.
        /// </summary>
        private bool UpdateExternalUsers(IAccountInfo accountInfo, IEnumerable<User> extUsers = null)
        {
            using (Logger.EnterFunction())
            {
                IEnumerable<ICountryPhoneCode> supportedCountries = null;

                if (extUsers.Any() && ReconcileCountriesWithServer)
                {
                    supportedCountries = Globals.ThisAddIn.GetSupportedCountries(accountInfo);
                }

                emailDetailsPane?.SetExtUsers(extUsers, supportedCountries);

                var result = extUsers.Count() == 0;
                return result;
            }
        }

        /// <summary>
        /// Turns the item into the outgoing carrier. An invalid link throws, which
        /// SendingCheckNextStage turns into an error. The inspector is minimised, the link is
        /// stored on the item, the attachments are cleared, the logo is added as a hidden inline
        /// attachment under a generated CID from a temp file that is always deleted, and the body
        /// is replaced by the HTML template.
        /// </summary>
        private IResult CompleteUpload(StealthLink obtainedMainLink)
        {
            using (Logger.EnterFunction($"CompleteUpload({obtainedMainLink})"))
            {
                if (!obtainedMainLink.IsValid)
                    throw new ArgumentException("Obtained Link is invalid");

                using (var insp = mailItem.GetInspector.WithComCleanup())
                {
                    if (insp.Resource != null)
                        insp.Resource.WindowState = OlWindowState.olMinimized;
                }

                mailItem.SetStealthLink(obtainedMainLink);
                mailItem.ClearAttachments(clearOnly: true);

                var logoCid = OutlookHelper.GenerateCid(LOGO_IMAGE);
                var tempFolder = FilesHelper.GenerateTempFolder();
                var tempFile = Path.Combine(tempFolder, LOGO_IMAGE);
                using (var attsWrapper = mailItem.Attachments.WithComCleanup())
                {
                    try
                    {
                        MessageHelper.GetResourceImage(LOGO_IMAGE).Save(tempFile);

                        var att = attsWrapper.Resource.Add(tempFile, Type.Missing, Type.Missing, logoCid);
                        att.SetContentId(logoCid);
                        att.SetHidden();
                    }
                    finally
                    {
                        if (FilesHelper.FileExistsFast(tempFile))
                            File.Delete(tempFile);
                    }
                }

                var result = MessageHelper.GetDefaultHtmlTemplate(obtainedMainLink, logoCid, ThisAddIn.Version);
                mailItem.HTMLBody = result;

                return null;
            }
        }

        /// <summary>
        /// Clears the pending flag, sets Cancelled, returns the bar to Secured and stops any
        /// upload.
        /// </summary>
        private void CancelSendingStage()
        {
            mailItem.ClearSendingAsync();
            SendingStage = ComposingSendStageEnum.Cancelled;
            securityBar.ClearError();
            securityBar.CryptoMode = SecureModeEnum.Secured;

            uploadManager?.Stop();
        }
        #endregion

        #region property changes
        private void SetSenderDirty()
        {
            mailProxy.SetSenderDirty();
            isSenderDirty = true;
        }

        private void SetRecipientsDirty()
        {
            mailProxy.SetRecipientsDirty();
        }

        /// <summary>
        /// Brings the window forward once after Init, if it is not already the active one.
        /// </summary>
        private void CheckBringToFront()
        {
            if (isBringToFrontRequested)
            {
                isBringToFrontRequested = false;
                if (!Window.Equals(Globals.ThisAddIn.Application.ActiveWindow()))
                {
                    mailItem.Display();

                    Logger.Info("> Bring to front <");
                }
            }
        }

        /// <summary>
        /// Returns true when nothing is queued. Otherwise it counts a drain task, starts it to
        /// handle entries until the queue is empty, decrements the count in finally even after an
        /// error, and returns false so the caller skips this tick.
        /// </summary>
        private bool HandleDirtyProperties()
        {
            if (!dirtyProperties.Any())
                return true;

            Logger.Trace($"isDirtyPropertiesHandling. ++ ({isDirtyPropertiesHandling})");
            Interlocked.Increment(ref isDirtyPropertiesHandling);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    while (HandleFirstDirtyProperty()) ;
                }
                catch (Exception exc)
                {
                    Logger.Error(exc, "Error on HandlingDirtyProperties");
                }
                finally
                {
                    Interlocked.Decrement(ref isDirtyPropertiesHandling);
                    Logger.Trace($"isDirtyPropertiesHandling. -- ({isDirtyPropertiesHandling})");
                }
            });

            return false;
        }

        /// <summary>
        /// Handles one queued change and returns true while work may remain. A failed TryRemove
        /// means another consumer took the key. Entries taken during internal changes, before Init
        /// or in an inactive mode are dropped. Related keys are removed together so one burst is
        /// handled once; keys outside both groups are just dropped.
        /// </summary>
        private bool HandleFirstDirtyProperty()
        {
            if (!dirtyProperties.Any())
                return false;

            var keyValue = dirtyProperties.First();
            var key = keyValue.Key;
            object value = null;
            if (!dirtyProperties.TryRemove(key, out value))
                return dirtyProperties.Any();

            using (Logger.EnterFunction($"HandleFirstDirtyProperty({key})"))
            using (CodeDurationCalc.CreateOperationCalc($"HandleFirstDirtyProperty({key})"))
            {
                if (isInternalChanging || !isInitialized || securityBar.CryptoMode <= SecureModeEnum.Undefined)
                    return true;

                var recipientsChanged = false;
                switch (key)
                {
                    case PRN_SENDER:
                    case PRN_SENDER_ADDRESS:
                    case PRN_SENDER_NAME:
                    case PRN_SEND_ACCOUNT:
                    case PRN_SEND_BEHALF_NAME:
                        dirtyProperties.TryRemove(PRN_SENDER, out object removeItem);
                        dirtyProperties.TryRemove(PRN_SENDER_ADDRESS, out removeItem);
                        dirtyProperties.TryRemove(PRN_SENDER_NAME, out removeItem);
                        dirtyProperties.TryRemove(PRN_SEND_ACCOUNT, out removeItem);
                        dirtyProperties.TryRemove(PRN_SEND_BEHALF_NAME, out removeItem);

                        // A sender change after Starting cancels the running send.
                        if (SendingStage > ComposingSendStageEnum.Starting)
                        {
                            Logger.Warn($"Cancelling: HandleDirtyProperty({key}:{value})");
                            CancelSendingStage();
                        }

                        // New mail forgets its account, so SearchAccount resolves it again for the
                        // new sender; a secured reply instead warns when the queued address,
                        // compared through its string form, no longer matches the original sender.
                        if (responceInfo == null)
                        {
                            accountInfo = null;
                        }
                        else if (securityBar.CryptoMode == SecureModeEnum.Secured)
                        {
                            if ((EmailAddress)value?.ToString() != responceInfo.Sender)
                            {
                                recipientsChanged = true;
                                securityBar.WarningUpdated("MsgResponceSenderChangeFailed", responceInfo.Sender);
                            }
                            else
                                securityBar.WarningUpdated(null);
                        }

                        emailDetailsPane?.InvalidateContent();
                        break;

                    case PRN_TO:
                    case PRN_CC:
                    case PRN_BCC:
                        dirtyProperties.TryRemove(PRN_TO, out removeItem);
                        dirtyProperties.TryRemove(PRN_CC, out removeItem);
                        dirtyProperties.TryRemove(PRN_BCC, out removeItem);

                        if (SendingStage > ComposingSendStageEnum.Starting)
                        {
                            Logger.Warn($"Cancelling: HandleDirtyProperty({key}:{value})");
                            CancelSendingStage();
                        }

                        // Secured replies without forward rights must keep the original
                        // recipients; a difference produces a warning and also skips the user sync
                        // below.
                        if (securityBar.CryptoMode == SecureModeEnum.Secured &&
                            responceInfo != null &&
                            !responceInfo.CheckForward() &&
                            !originalContent.Restrictions.CanForward())
                        {
                            var differences = GetRecipientsDifferences();
                            if (differences != null && differences.Any())
                            {
                                recipientsChanged = true;
                                securityBar.WarningUpdated("MsgReplyingRecipientsChangeFailed", differences.AsString());
                            }
                            else
                                securityBar.WarningUpdated(null);
                        }

                        emailDetailsPane?.InvalidateContent();

                        if (!recipientsChanged && securityBar != null && securityBar.CryptoMode != SecureModeEnum.Unprotected)
                        {
                            InitializeEmailDetailsPane();
                            SynchronizeUsersWithRecipients();
                        }
                        break;
                }
            }

            return true;
        }
        #endregion

        #region original content manager
        /// <summary>
        /// Binds a content manager for the original. A forward needs every resource, a reply only
        /// the hidden ones. If loading is already complete, the body and resources are applied at
        /// once, the manager is released and Secured is set after a 200 ms delay; otherwise parsing
        /// starts and the completion handlers finish the job. Attachment errors collected on the
        /// way are shown in one message.
        /// </summary>
        private void InitOriginalContent(IContentManager loader)
        {
            initResourceErrors.Clear();
            ReleaseContentManager();

            originalContentManager = loader;
            originalContentManager.ContentDownloadComplete += contentManager_ContentDownloadComplete;
            originalContentManager.ResourceDownloadComplete += contentManager_ResourceDownloadComplete;

            var loadComplete = responceInfo?.CheckForward() == true
                             ? originalContentManager.IsComplete 
                             : originalContentManager.IsCompleteHiddens;
            if (loadComplete)
            {
                var original = originalContentManager.GetBodyContent();
                SetOriginalContent(original);
                originalContentManager.GetResources().ToList().ForEach(r => SetOriginalResource(r));

                AdjustControls();

                ReleaseContentManager();
                CommonTypes.DeferredInvoke(securityBar, () => securityBar.CryptoMode = SecureModeEnum.Secured, 200);
            }
            else
            {
                initContentManager = true;
                originalContentManager.StartParceContents();
            }

            if (initResourceErrors.Any())
            {
                MessageHelper.ShowError(securityBar, Resources.MsgInitOriginalFailed, string.Join(Environment.NewLine, initResourceErrors.Select(e => $"{Environment.NewLine}\"{e.Key}\": {e.Value.Message}")));
                initResourceErrors.Clear();
            }
        }

        /// <summary>
        /// Body resources become originalContent, carrying the manager's restrictions; hidden
        /// resources, and in a forward all resources, go to originalAttachments. Returns true when
        /// something was taken.
        /// </summary>
        private bool SetOriginalResource(RdResource res)
        {
            var result = false;
            if (originalAttachments == null)
                originalAttachments = new List<RdResource>();

            if (res.IsBody)
            {
                originalContent = res.Content.CreateCryptocontent();
                originalContent.Restrictions = originalContentManager.Cryptocontent.Restrictions;
                result = true;
            }
            else if (res.IsHidden || responceInfo?.CheckForward() == true)
            {
                originalAttachments.Add(res);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Applies each successfully downloaded resource, then finishes the same way
        /// InitOriginalContent does once the manager reports completion.
        /// </summary>
        private void contentManager_ResourceDownloadComplete(object sender, EventArgs<RdResource> e)
        {
            if (!e.Value.Error.IsError() && SetOriginalResource(e.Value))
                AdjustControls();

            if (initContentManager && originalContentManager != null && originalContentManager.IsComplete)
            {
                ReleaseContentManager();
                CommonTypes.DeferredInvoke(securityBar, () => securityBar.CryptoMode = SecureModeEnum.Secured, 200);
            }
        }

        /// <summary>
        /// Applies the decrypted body, then finishes the same way once the manager reports
        /// completion.
        /// </summary>
        private void contentManager_ContentDownloadComplete(object sender, EventArgs<ICryptocontent> e)
        {
            SetOriginalContent(e.Value);

            AdjustControls();

            if (initContentManager && originalContentManager != null && originalContentManager.IsComplete)
            {
                ReleaseContentManager();
                CommonTypes.DeferredInvoke(securityBar, () => securityBar.CryptoMode = SecureModeEnum.Secured, 200);
            }
        }

        /// <summary>
        /// Also makes sure the attachment list exists, so later code can add to it.
        /// </summary>
        private void SetOriginalContent(ICryptocontent value)
        {
            originalContent = value;

            if (originalAttachments == null)
                originalAttachments = new List<RdResource>();
        }
        #endregion

        #region reply/forward
        /// <summary>
        /// Starts obtaining the original. The item is fetched by its entry id, accountInfo is
        /// filled from it if unset, and an existing loader is reused. Otherwise GetMailSecureState,
        /// which also overwrites accountInfo, decides whether to start a download; its completion
        /// comes back through IDownloadListener.Complete.
        /// </summary>
        private void DecryptOriginalContent()
        {
            if (responceInfo.CheckForward())
            {
                Logger.Info("> GetForwarding");
            }

            var rescieved = Globals.ThisAddIn.Application.Session.GetItemFromID(responceInfo.OriginalId);
            using (var m = (rescieved as MailItem).WithComCleanup())
            {
                if (accountInfo == null)
                {
                    accountInfo = Globals.ThisAddIn.GetAccount(m.Resource, false, false);
                    Logger.Info($"Assign {accountInfo.AsString()}");
                }

                var initedLoader = DownloadContentManager.Get(OriginalKey);
                if (initedLoader != null)
                {
                    InitOriginalContent(initedLoader);
                    return;
                }

                var state = Globals.ThisAddIn.GetMailSecureState(m.Resource, out accountInfo);

                if (state == SecureMailStateEnum.smsNotLoaded ||
                    state == SecureMailStateEnum.smsHidden ||
                    state == SecureMailStateEnum.smsDownloading)
                {                    
                    Globals.ThisAddIn.StartDownload(OriginalKey, responceInfo.OriginalSender);
                }
            }
        }

        #region prepare info
        /// <summary>
        /// Moves base64 data-URI images of the original into hidden attachments. Each matching img
        /// src becomes cid: plus a CID, taken from an alt of the form file@rest or generated from
        /// the new index and the image extension. The three patterns are tried in order, and only
        /// the first one that matches is iterated. Example: an img with a png data URI and alt
        /// logo@x gets src cid:logo@x and an attachment named logo.
        /// </summary>
        private string ExtractResourceImages(MailItem mailItem, string originalText)
        {
            var cidPattern = string.Empty;
            var baseChars = string.Empty;
            var result = new StringBuilder();
            var offset = 0;

            var patterns = new[] { "<img\\b[^>]*\\bsrc=[\"|'](?<src>data:image\\/(?<ext>[^;]*);base64,(?<base64>[^\"|']*))[\"|'][^>]*alt=[\"|'](?<cid>(?<file>[^@]*)@[^\"|']*)[\"|'][^>]*>",//src...alt
                                   "<img\\b[^>]*\\balt=[\"|'](?<cid>(?<file>[^@]*)@[^\"|']*)[\"|'][^>]*src=[\"|'](?<src>data:image\\/(?<ext>[^;]*);base64,(?<base64>[^\"|']*))[\"|'][^>]*>",//alt...src
                                   "<img\\b[^>]*\\bsrc=[\"|'](?<src>data:image\\/(?<ext>[^;]*);base64,(?<base64>[^\"|']*))[\"|'][^>]*>",//без alt
                                   };
            var match = patterns.Select(p => System.Text.RegularExpressions.Regex.Match(originalText, p, RegexOptions.IgnoreCase))
                                .Where(m => m.Success)
                                .FirstOrDefault();

            while (match?.Success == true)
            {
                // The next index is one above the largest index already recorded.
                var index = originalAttachments.Max(a => a.Index) + 1;
                if (!match.Groups["cid"].Success)
                {
                    var ext = match.Groups["ext"].Value;
                    cidPattern = HtmlHelper.GenerateCid(index, ext);
                    baseChars = cidPattern.Substring(0, cidPattern.IndexOf('@'));
                }
                else
                {
                    cidPattern = match.Groups["cid"].Value;
                    baseChars = match.Groups["file"].Value;
                }
                var b64 = Convert.FromBase64String(match.Groups["base64"].Value);

                var srcIndex = match.Groups["src"].Index;
                var srcLength = match.Groups["src"].Length;

                // Copies the text up to src, writes the CID reference, then the rest of the tag;
                // offset always points just past what has been copied.
                result.Append(originalText.Substring(offset, srcIndex - offset));
                result.Append("cid:" + cidPattern);
                offset = srcIndex + srcLength;

                var matchOuterEnd = match.Index + match.Length;
                result.Append(originalText.Substring(offset, matchOuterEnd - offset));
                offset = matchOuterEnd;

                AddEmbeddedAttachment(index, cidPattern, baseChars, b64);
                match = match.NextMatch();
            }

            result.Append(originalText.Substring(offset));
            return result.ToString();
        }

        /// <summary>
        /// Lets HtmlHelper split out embedded images keyed by class, and attaches each one under a
        /// CID and file name derived from the key and Item2.
        /// </summary>
        private string ExtractEmbeddedImages(MailItem mailItem, string originalText)
        {
            Dictionary<string, Tuple<string, string, int, int, byte[]>> embeddedImages;
            var extractedBodyText = HtmlHelper.ExtractBodyText(originalText, out embeddedImages);

            embeddedImages?.ToList()
                .ForEach(cls =>
                {
                    var index = originalAttachments.Max(a => a.Index) + 1;
                    var cid = HtmlHelper.CidFromClass(cls.Key, cls.Value.Item2);
                    var fileName = HtmlHelper.FileFromClass(cls.Key, cls.Value.Item2);

                    AddEmbeddedAttachment(index, cid, fileName, cls.Value.Item5);
                });

            return extractedBodyText;
        }

        /// <summary>
        /// Records the image as a hidden original resource and attaches it to the item, so
        /// ResyncAttachments treats it like the other original resources.
        /// </summary>
        private void AddEmbeddedAttachment(int index, string cid, string fileName, byte[] content)
        {
            var attachment = new RdResource
            {
                Version = ThisAddIn.Version,
                AppType = AppTypeEnum.Outlook,
                Index = index,
                Content = content,
                FileName = fileName,
                DisplayText = cid,
                Type = ResourceTypeEnum.rrteHiddenContent,
                Size = content.Length,
                State = ResourceStatusEnum.rseActual
            };

            originalAttachments.Add(attachment);

            OutlookHelper.Add(mailItem.Attachments, attachment, true);
        }
        #endregion

        /// <summary>
        /// Removes every original resource from the item, then re-adds them only when connected,
        /// skipping ones that already failed and recording new failures by DisplayText; when
        /// disconnected the list is cleared. Returns true when there was anything to resync.
        /// </summary>
        private bool ResyncAttachments()
        {
            var result = false;

            if (originalAttachments != null && originalAttachments.Any())
            {
                originalAttachments.ForEach(r => mailProxy.RemoveAttachment(r));

                if (accountInfo?.ClientState != ClientStateEnum.Connected)
                {
                    originalAttachments.Clear();
                }
                else
                {
                    originalAttachments.ForEach(r =>
                    {
                        if (!initResourceErrors.ContainsKey(r.DisplayText))
                        {
                            try
                            {
                                mailProxy.TryAddAttachment(r);
                            }
                            catch (Exception exc)
                            {
                                initResourceErrors.Add(r.DisplayText, exc);
                            }
                        }
                    });
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Splices the original into the reply. When connected and the body has the named area, the
        /// area is replaced by the anchors around the original text, with a nested area inside the
        /// original unwrapped and its images extracted. When disconnected, a block inserted earlier
        /// between the anchors is replaced by the encrypted placeholder body. The body is written
        /// back only if it differs.
        /// </summary>
        private void AdjustControls()
        {
            if (isDisposed)
                return;

            ResyncAttachments();

            if (originalContent != null)
            {
                var existingBody = mailItem.HTMLBody;
                mailItem.HTMLBody = null;

                var mainArea = HtmlHelper.GetOuterNamedArea(existingBody, ORIGINAL_AREA);
                if (mainArea != null && accountInfo.ClientState == ClientStateEnum.Connected)
                {
                    var content = string.Empty;
                    // Without copy rights the inserted text stays empty, so only the anchors take
                    // the area's place.
                    if (originalContent.Restrictions.CanCopy())
                        content = originalContent.ReadAsText();
                    var outerArea = HtmlHelper.GetOuterNamedArea(content, ORIGINAL_AREA);
                    if (outerArea != null)
                    {
                        var innerArea = HtmlHelper.GetNamedArea(content, ORIGINAL_AREA);
                        var innerBody = content.Substring(innerArea.Item1, innerArea.Item2);
                        content = content.Substring(0, outerArea.Item1) + innerBody + content.Substring(outerArea.Item1 + outerArea.Item2);
                    }

                    content = ExtractEmbeddedImages(mailItem, content); //dragging
                    content = ExtractResourceImages(mailItem, content); //sigma

                    // Item1 and Item2 are start and length; e.g. area (2, 6) in a 10-character
                    // body keeps characters 0 to 1 and 8 to 9 around the inserted block.
                    content = existingBody.Substring(0, mainArea.Item1) + REPLACED_BEG + content + REPLACED_END + existingBody.Substring(mainArea.Item1 + mainArea.Item2);
                    existingBody = content;
                }
                else if (accountInfo.ClientState != ClientStateEnum.Connected && responceInfo != null)
                {
                    var indexStart = existingBody.IndexOf(REPLACED_BEG);
                    var indexEnd = existingBody.IndexOf(REPLACED_END);
                    if (indexStart >= 0 && indexEnd >= 0)
                    {
                        var innerText = HtmlHelper.GetResponceEncryptedBody();

                        existingBody = existingBody.Substring(0, indexStart) + innerText + existingBody.Substring(indexEnd + REPLACED_END.Length);
                    }
                }

                if (mailItem.HTMLBody != existingBody)
                    mailItem.HTMLBody = existingBody;
            }
        }

        /// <summary>
        /// Compares the (type, address) pairs of the original's recipients with the item's current
        /// recipients, ignoring type 0, and returns the addresses of the pairs that differ.
        /// </summary>
        private IEnumerable<EmailAddress> GetRecipientsDifferences()
        {
            var origRecipients = responceInfo.Recipients.Where(r => r.Type != 0).Select(r => Tuple.Create(r.Type, r.Address));
            var mailItemRecipients = mailItem.ParseRecipients().Where(r => r.Type != 0).Select(r => Tuple.Create(r.Type, r.Address));

            return CommonExtensions.GetDifferences(mailItemRecipients, origRecipients).Select(r => r.Item2);
        }
        #endregion

        #region release content
        /// <summary>
        /// Unsubscribes before dropping the reference, so later events from the manager no longer
        /// reach this controller.
        /// </summary>
        private void ReleaseContentManager()
        {
            if (originalContentManager != null)
            {
                originalContentManager.ContentDownloadComplete -= contentManager_ContentDownloadComplete;
                originalContentManager.ResourceDownloadComplete -= contentManager_ResourceDownloadComplete;

                originalContentManager = null;
            }
        }

        /// <summary>
        /// Unsubscribes, disposes and forgets the upload manager; OnSending_Upload creates a new
        /// one when needed.
        /// </summary>
        private void ReleaseUploadManager()
        {
            if (uploadManager != null)
            {
                uploadManager.Processing -= Upload_Processing;
                uploadManager.Complete -= Upload_Complete;
                uploadManager.Dispose();
                uploadManager = null;
            }
        }
        #endregion

        #region upload
        /// <summary>
        /// Reports upload progress and rate on the bar and, for each resource, on the pane.
        /// </summary>
        private void Upload_Processing(object sender, EventArgs<RdResource, UploadProcessing> e)
        {
            securityBar.Uploading(e.SecondValue.ObtainedLink.CreateProcessing(UploadStateEnum.Uploading, uploadManager.UploadingRate));

            if (e.FirstValue!=null)
            {
                var res = e.FirstValue;
                emailDetailsPane?.StatusUpdate(res);
            }
        }

        /// <summary>
        /// Stores the result. An error moves a non-negative stage to Failed, while success keeps
        /// the link for OnSending_Send; NextStage then turns WaitingToUpload into Sending and
        /// leaves Failed as it is.
        /// </summary>
        private void Upload_Complete(object sender, EventArgs<IResult<StealthLink>> e)
        {
            sendingResult = e.Value;

            if (sendingResult.IsError())
            {
                if (SendingStage >= ComposingSendStageEnum.Undefined)
                {
                    SendingStage = ComposingSendStageEnum.Failed;
                }
            }
            else
                uploadedMainLink = e.Value.Value;

            SendingStage = NextStage(SendingStage);
        }
        #endregion
    }
}
