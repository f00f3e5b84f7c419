/*
 * Connects one Outlook mail item to its reading view, made of a security bar, a mail viewer
 * control and an optional details pane, and keeps them in step with account, download, hide and
 * recall events. One of the Init overloads must run first, because it stores the mail item and
 * fails on an invalid link. UpdateContent, and the later event handlers, look up the mail's secure
 * state and account, choose or build a content manager through DownloadContentManager, and bind
 * the viewer to it or show the plain mail. They then refresh the bar and the window's display
 * affinity, and open the details pane once content is available. A static lock shared by every
 * instance makes UpdateContent and download completion run one at a time across all open views.
 * Dispose unhooks every event subscription that Init, InitViewers, InitContentManager and
 * ShowDetailsPane added.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Interfaces;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.ContentManagers;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.MailItemProxies;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.Utils;
using Outlook2016AddIn.Utils.WindowsAPI;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Outlook2016AddIn.Controllers
{
    /// <summary>
    /// Most listener callbacks first return when the controller is disposed, and many also return
    /// unless the incoming ResourceKey or MailEntryID matches this view's mail, so a dispatcher can
    /// send every event to every open view.
    /// </summary>
    internal class EmailViewController :
        IDisposable,
        ILocalizable,
        IViewController,
        IClientEventsListener,
        IResourceEventsListener,
        IDownloadListener,
        IResourceDestroyListener,
        IPane
    {
        #region Members and props
        /// <summary>
        /// Static, so one view's UpdateContent and another view's download Complete never run their
        /// locked sections at the same time.
        /// </summary>
        private static object updatingLock = new object();
        /// <summary>
        /// Static suffix for logger names; the constructor touches Logger, so each instance takes
        /// the next number when it is created.
        /// </summary>
        private static int counter = 0;
        private ILogger logger;
        /// <summary>
        /// Set only by SetInitialized; until then OnDownloadComplete leaves the security bar and
        /// pane visibility alone and only forwards per-resource status.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Raised and lowered around the parameterless StateChanged handler; Dispose reads it
        /// atomically so it can log a warning when teardown overlaps that handler.
        /// </summary>
        private int stateChangingCounter = 0;
        private IAccountInfo accountInfo;
        private IContentManager contentManager;
        private MailItem mailItem;
        /// <summary>
        /// The last affinity that the Windows call accepted; UpdateWindowDisplayAffinity skips the
        /// call when the wanted value already equals this.
        /// </summary>
        private DisplayAffinity windowAffinity = DisplayAffinity.None;
        private IMailViewerControl mailViewer;
        private ScReadingSecurityBar securityBar;
        private SpEmailDetails detailsPane;
        /// <summary>
        /// Set directly by the first Init overload, or filled on first use of Window from
        /// getWindowFunction.
        /// </summary>
        private object window;
        private Func<object> getWindowFunction;
        private bool isDisposed;
        /// <summary>
        /// Resolved once through IOleWindow on the first affinity change and reused after that;
        /// stays Zero if Window does not implement IOleWindow.
        /// </summary>
        private IntPtr windowHandle = IntPtr.Zero;

        #region Lazy variables
        /// <summary>
        /// Nullable caches: null means the value has not been computed yet. After the first read
        /// they no longer follow changes on the mail item.
        /// </summary>
        private string mailEntryId = null;
        private StealthLink? link = null;
        private EmailAddress? senderAddress = null;
        #endregion // Lazy variables

        /// <summary>
        /// Lazy so the constructor's first trace call is what creates the logger and fixes its
        /// View_N name.
        /// </summary>
        private ILogger Logger => logger ?? (logger = new LoggerWrap(NLog.LogManager.GetLogger($"View_{counter++}")));

        /// <summary>
        /// Runs action later on the viewer control's UI thread while the viewer is suspended, and
        /// resumes the viewer when the action finishes. Without an EmailViewController or a viewer,
        /// the action runs inline at once. The finally block inside the deferred action always
        /// pairs Suspend with Resume. When DeferredInvoke returns true, Resume is also called here
        /// right away.
        /// </summary>
        internal static void StartAsync(IViewController emailViewController, Action action, int delay = 10)
        {
            EmailViewController viewController = emailViewController as EmailViewController;
            if (viewController == null || viewController.mailViewer == null)
            {
                action.Invoke();
                return;
            }
            emailViewController.Suspend();
            if (viewController.DeferredInvoke(() =>
            {
                try
                {
                    action.Invoke();
                }
                finally
                {
                    emailViewController.Resume();
                }
            },
            delay))
            {
                emailViewController.Resume();
            }
        }

        /// <summary>
        /// Parses the link from the mail item on first use and caches it even when invalid; both
        /// Init overloads read it straight away and throw if IsValid is false.
        /// </summary>
        private StealthLink Link
        {
            get
            {
                if (link == null)
                {
                    StealthLink _link;
                    using (Logger.EnterFunction("Parcing_StealthLink"))
                        OutlookHelper.GetStealthLink(mailItem, out _link);
                    link = _link;
                }
                return link.Value;
            }
        }

        /// <summary>
        /// Resolved from the mail item on first use, then cached; InitResponce, download completion
        /// and ShowContent all reuse the same address.
        /// </summary>
        private EmailAddress SenderAddress => senderAddress ?? (senderAddress = OutlookHelper.GetSenderSmtpAddress(mailItem, null)).Value;
        /// <summary>
        /// Built fresh on every access from the current accountInfo and Link, so it changes as soon
        /// as AssignAccountInfo replaces the account; the listeners compare it with incoming keys
        /// using !=.
        /// </summary>
        private ResourceKey ResourceKey =>
            new ResourceKey(accountInfo, Link);

        #region IViewController implementation
        /// <summary>
        /// Resolves the window lazily, which lets Dispose still reach it through this property
        /// before it clears the field.
        /// </summary>
        public object Window => window ?? (window = getWindowFunction());

        /// <summary>
        /// Read once from the mail item; the resource listeners compare this cached value with the
        /// entry ID they receive.
        /// </summary>
        string IViewController.MailEntryID => mailEntryId ?? (mailEntryId = mailItem.EntryID);

        bool IViewController.IsDetailsVisibled
        {
            get { return GetDetailsVisibled(); }
            set { SetDetailsVisibled(value); }
        }

        bool IViewController.IsDisposed => isDisposed;
        #endregion // IPageController implementation
        #endregion //  Members and props

        #region Constructor and Destructor
        public EmailViewController()
        {
            Logger.Trace(".ctor");
        }

        /// <summary>
        /// Safe to call more than once, because the flag stops a second run. From the finalizer
        /// (disposing false) it only sets the flag and logs. From Dispose it releases the display
        /// affinity and the content manager, closes the pane, unhooks the mail item's reply,
        /// reply-all and forward events, and then unhooks and disposes the bar and the viewer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                // ReSharper disable once RedundantJumpStatement
                return;

            // CompareExchange with equal values is an atomic read; a nonzero count means the
            // parameterless StateChanged is still running. The code only logs here and carries on.
            if (Interlocked.CompareExchange(ref stateChangingCounter, 0, 0) != 0)
                Logger.Warn("Wrong disposing while state change processing");

            // Set before the cleanup so that handlers raised during teardown see isDisposed and
            // return early.
            isDisposed = true;

            if (disposing)
            {
                WindowsAPI.ReleaseWindowDisplayAffinity(windowHandle);
                ReleaseContentManager();

                if (detailsPane != null)
                {
                    CloseDetailsPane();
                    // Reads Window before the field is cleared below; if only a window function
                    // was supplied, this call may build the window.
                    Globals.ThisAddIn.PaneManager.CloseWindowPanes(Window);
                }

                // Cleared only after the panes are closed, because CloseWindowPanes needs the
                // window.
                window = null;
                ((ItemEvents_10_Event)mailItem).Reply -= MailItem_Reply;
                ((ItemEvents_10_Event)mailItem).ReplyAll -= MailItem_ReplyAll;
                ((ItemEvents_10_Event)mailItem).Forward -= MailItem_Forward;
                mailItem = null;

                if (securityBar != null)
                {
                    securityBar.Action -= securityBar_Action;
                    securityBar.DownloadUpdate -= securityBar_DownloadUpdate;
                    securityBar.Dispose();
                    securityBar = null;
                }
                if (mailViewer != null)
                {
                    mailViewer.ShowSecuredContent -= mailViewer_ShowSecuredContent;
                    mailViewer.Read -= mailViewer_Read;
                    mailViewer.Recall -= MailViewer_Recall;
                    mailViewer.Dispose();
                    mailViewer = null;
                }
            }
            Logger.Trace($".disp({disposing})");
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        ~EmailViewController()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion // Constructor and Destructor

        #region IViewController implementation
        /// <summary>
        /// Takes over a details pane from another controller; it pairs with WithdrawDetailsPane. It
        /// sets no viewer or bar, so InitViewers has to be called separately before UpdateContent.
        /// The pane's VisibleChanged is hooked again here so that the ribbon refreshes for this
        /// view.
        /// </summary>
        void IViewController.Init(object window, MailItem mailItem, IIndexedPane takeDetailsPane)
        {
            Logger.Debug($"Init: precreate");
            this.window = window;
            this.mailItem = mailItem;
            if (takeDetailsPane != null && !takeDetailsPane.IsDisposed)
            {
                var ctp = takeDetailsPane.CustomTaskPane;
                if (ctp != null)
                {
                    ctp.VisibleChanged += emailDetailsPane_VisibleChanged;
                }
            }
            // A pane of any other type leaves detailsPane null; a disposed pane is still stored,
            // and the pane methods check IsDisposed before they use it.
            this.detailsPane = takeDetailsPane as SpEmailDetails;
            Logger.Info($"> Open({Link})");
            if (!Link.IsValid)
                throw new ArgumentException("link must be valid");
        }

        /// <summary>
        /// Keeps only a factory for the window, so nothing touches the window until Window is first
        /// read; this overload also hooks the viewer, the bar and the mail item.
        /// </summary>
        void IViewController.Init(Func<object> getWindowFunction, MailItem mailItem, ScReadingSecurityBar securityBar, IMailViewerControl mailViewer)
        {
            Logger.Debug($"Init: by function");
            this.getWindowFunction = getWindowFunction;
            this.mailItem = mailItem;
            this.InitViewers(securityBar, mailViewer);
            Logger.Info($"> Open({Link})");
            if (!Link.IsValid)
                throw new ArgumentException("link must be valid");
        }

        /// <summary>
        /// Needs mailItem to be set first, because it casts the mail item to hook reply, reply-all
        /// and forward. Dispose removes exactly these subscriptions.
        /// </summary>
        internal void InitViewers(ScReadingSecurityBar securityBar, IMailViewerControl mailViewer)
        {
            this.securityBar = securityBar;
            securityBar.Action += securityBar_Action;
            securityBar.DownloadUpdate += securityBar_DownloadUpdate;
            this.mailViewer = mailViewer;
            mailViewer.ShowSecuredContent += mailViewer_ShowSecuredContent;
            mailViewer.Read += mailViewer_Read;
            mailViewer.Recall += MailViewer_Recall;
            ((ItemEvents_10_Event)mailItem).Reply += MailItem_Reply;
            ((ItemEvents_10_Event)mailItem).ReplyAll += MailItem_ReplyAll;
            ((ItemEvents_10_Event)mailItem).Forward += MailItem_Forward;
        }

        private bool GetDetailsVisibled() => detailsPane != null && detailsPane.Visible;

        /// <summary>
        /// Showing the pane throws when no content manager is bound, so callers set true only after
        /// content is available.
        /// </summary>
        private void SetDetailsVisibled(bool visibled)
        {
            if (isDisposed)
                return;

            if (visibled)
                ShowDetailsPane();
            else
                CloseDetailsPane();
        }
        #endregion

        #region IViewController update functions
        /// <summary>
        /// Rebuilds the whole view under the static lock: it gets the secure state and account,
        /// keeps a cached content manager only if the mail is not hidden and the client is
        /// connected, then binds the viewer to that manager or to the plain mail, refreshes the bar
        /// and affinity, and finally shows the pane when the bar ends up in smsInfo. It returns the
        /// secure state that was looked up.
        /// </summary>
        internal SecureMailStateEnum UpdateContent()
        {
            using (Logger.EnterFunction("View__Update"))
            using (CodeDurationCalc.CreateOperationCalc("View__Update"))
            {
                SecureMailStateEnum state;
                lock (updatingLock)
                {
                    // Local copy that hides the field; AssignAccountInfo copies it into
                    // this.accountInfo, and the security bar step below reads the field.
                    IAccountInfo accountInfo;
                    using (CodeDurationCalc.CreateOperationCalc("View_1_Update_GetInfo"))
                    {
                        state = Globals.ThisAddIn.GetMailSecureState(mailItem, out accountInfo);
                        AssignAccountInfo(accountInfo);
                    }

                    // 2. Prepare content
                    IContentManager manager = null;
                    using (CodeDurationCalc.CreateOperationCalc("View_2_Update_InitManager"))
                    {
                        manager = DownloadContentManager.Get(ResourceKey);
                        if (manager != null && state != SecureMailStateEnum.smsHidden && accountInfo.ClientState == ClientStateEnum.Connected)
                        {
                            InitContentManager(manager);
                        }
                        else
                        {
                            // Cleared so that step 3 shows the plain mail even when a cached
                            // manager exists but the mail is hidden or the client is not
                            // connected.
                            manager = null;
                            CloseDetailsPane();
                        }
                    }

                    // 3. Init mailViewer
                    using (CodeDurationCalc.CreateOperationCalc("View_3_Update_InitViewer"))
                    if (manager == null)
                    {
                        using (CodeDurationCalc.CreateOperationCalc("View_31_InitMail"))
                            mailViewer.Init();
                    }
                    else
                    {
                        using (CodeDurationCalc.CreateOperationCalc("View_32_InitManager"))
                            mailViewer.Init(contentManager);
                    }

                    // 4. Init the SecurityBar
                    using (CodeDurationCalc.CreateOperationCalc("View_4_Update_InitBar"))
                    {
                        if (this.accountInfo == null)
                        {
                            securityBar.Update(state);
                        }
                        else
                        {
                            // True only when a required version is set and the running add-in is
                            // older; for example, required 2.1 and running 2.0 gives true, and an
                            // empty required version gives false.
                            bool needUpdateToLaunch = !this.accountInfo.VersionRequired.IsEmpty && ThisAddIn.Version < this.accountInfo.VersionRequired;
                            securityBar.Update(state, this.accountInfo.Account, this.accountInfo.ErrorMessage, this.accountInfo.VersionRecommended, needUpdateToLaunch);
                        }
                        UpdateWindowDisplayAffinity();
                    }

                    // 5. Init the Details Pane
                    using (CodeDurationCalc.CreateOperationCalc("View_5_ShowDetailsPane"))
                    if (securityBar.SecureMailState == SecureMailStateEnum.smsInfo)
                        SetDetailsVisibled(true);
                }

                Logger.Debug($"{nameof(UpdateContent)}() < {state}");
                return state;
            }
        }

        /// <summary>
        /// Hands the pane to the caller without closing it. Unhooking it and clearing the field
        /// means this controller's later Dispose or CloseDetailsPane leaves the pane open.
        /// </summary>
        IIndexedPane IViewController.WithdrawDetailsPane()
        {
            var result = detailsPane;
            if (detailsPane != null)
            {
                var ctp = ((IBasePane)detailsPane).CustomTaskPane;
                if (ctp != null)
                {
                    ctp.VisibleChanged -= emailDetailsPane_VisibleChanged;
                }
                detailsPane = null;
            }
            return result;
        }

        /// <summary>
        /// When copy and print are not allowed, it sets the affinity to None only while
        /// mailViewer.Suspend runs and then applies it again from AllowCopyAndPrint. When they are
        /// allowed, the affinity is already None and is left as it is.
        /// </summary>
        void IViewController.Suspend()
        {
            if (mailViewer == null)
                return;
            using (CodeDurationCalc.CreateOperationCalc("EmailViewer_Suspend"))
            {
                var allowCopyAndPrint = mailViewer.AllowCopyAndPrint;
                Logger.Debug($"View__Suspend(allowCopyAndPrint:{allowCopyAndPrint})");
                if (!allowCopyAndPrint)
                    UpdateWindowDisplayAffinity(DisplayAffinity.None);
                mailViewer.Suspend();
                if(!allowCopyAndPrint)
                    UpdateWindowDisplayAffinity();
            }
        }

        void IViewController.Resume()
        {
            using (CodeDurationCalc.CreateOperationCalc("EmailViewer_Resume"))
            {
                // Null when no viewer is attached, and the log then shows an empty isResumed.
                var isResumed = mailViewer?.Resume();
                Logger.Debug($"View__Resume(isResumed:{isResumed})");
            }
        }
        #endregion // IViewController update functions

        public void SetInitialized()
        {
            this.initialized = true;
        }

        #region IPage implementation
        public virtual void CustomDesigner()
        {
            ((IPane)securityBar).CustomDesigner();
            mailViewer.CustomDesigner();
        }

        /// <summary>
        /// The bar refreshes its text through CustomDesigner; the viewer gets the culture only if
        /// it implements ILocalizable.
        /// </summary>
        void ILocalizable.ChangeCulture(CultureInfo culture)
        {
            if (isDisposed)
                return;

            (securityBar as IPane)?.CustomDesigner();
            (mailViewer as ILocalizable)?.ChangeCulture(culture);
        }
        #endregion

        #region IClienExplorerListener implementation
        /// <summary>
        /// Refreshes the controls after the account's state changes; the counter around
        /// UpdateControls lets Dispose detect that it is being called mid-update.
        /// </summary>
        void IClientEventsListener.StateChanged()
        {
            if (isDisposed) return;

            Interlocked.Increment(ref stateChangingCounter);
            Logger.Trace($"{nameof(IClientEventsListener.StateChanged)}({accountInfo?.AsString() ?? "[NULL]"})");

            UpdateControls();

            Interlocked.Decrement(ref stateChangingCounter);
        }

        /// <summary>
        /// Ignores changes for a different account; a null incoming info, or no current account,
        /// passes the filter, and AssignAccountInfo then clears or replaces the current account.
        /// </summary>
        void IClientEventsListener.StateChanged(IAccountInfo info)
        {
            if (isDisposed) return;

            Logger.Trace($"{nameof(IClientEventsListener.StateChanged)}({accountInfo})");
            if (info != null && accountInfo != null && !info.EqualTo(accountInfo))
                return;

            AssignAccountInfo(info);
            UpdateControls();
        }

        void IClientEventsListener.InfoChanged(IClientInfo info)
        {
            // Not interested
        }
        #endregion // IClientExplorerListener implementation

        #region IResourceEventsListener implementation
        /// <summary>
        /// Entry IDs are compared as strings; the show or hide work is deferred through StartAsync,
        /// so it runs with the viewer suspended.
        /// </summary>
        void IResourceEventsListener.UpdateHiddenState(string mailEntryId, bool hidden)
        {
            if (isDisposed || ((IViewController)this).MailEntryID != mailEntryId)
                return;
            if (hidden)
                StartAsync(this, HideContent);
            else
                StartAsync(this, ShowContent);
        }

        void IResourceEventsListener.ShowWarning(string mailEntryId, string message)
        {
            if (isDisposed || ((IViewController)this).MailEntryID != mailEntryId)
                return;
            securityBar.ShowError(message);
        }
        #endregion // IResourceEventsListener implementation

        #region IDownloadListener implementation
        /// <summary>
        /// Accepts only keys for this mail under the current account; with no account yet, every
        /// download event is ignored.
        /// </summary>
        void IDownloadListener.Start(ResourceKey key)
        {
            if (isDisposed || accountInfo == null || ResourceKey != key)
                return;

            Logger.Debug($"Downloading_Start({key})");
            securityBar.Update(SecureMailStateEnum.smsDownloading);
        }

        void IDownloadListener.Processing(ResourceKey key, DownloadProcessing processing)
        {
            if (isDisposed || accountInfo == null || ResourceKey != key)
                return;

            Logger.Debug($"Downloading_Processing({key}, {processing})");
            securityBar.DownloadProcessing(processing);
        }

        /// <summary>
        /// On success it binds the viewer to a manager built from the downloaded content. On
        /// failure while connected, a resource-status error sends an asynchronous status request,
        /// and any other error marks the bar as not loaded with the result's message. On failure
        /// while not connected, it only logs.
        /// </summary>
        void IDownloadListener.Complete(ResourceKey key, IResult<ICryptocontent> result)
        {
            if (isDisposed || accountInfo == null || ResourceKey != key)
                return;

            using (Logger.EnterFunction($"Downloading_Complete({key})"))
            {
                lock (updatingLock)
                {
                    if (!result.IsError())
                    {
                        IContentManager manager = DownloadContentManager.GetOrCreate(key, SenderAddress, result.Value);
                        InitContentManager(manager);
                        mailViewer.Init(contentManager);
                        UpdateWindowDisplayAffinity();
                    }
                    else if (accountInfo.ClientState == ClientStateEnum.Connected)
                    {
                        if (ResultsEnum.Err_ByResourceStatus.IsEqual(result.ErrorCode))
                        {
                            // Nothing in this class clears the flag once it is set; it also stops
                            // Destroy from releasing content.
                            isDownloadError = true;
                            Globals.ThisAddIn.GetResourceStatus(key, Client_GetResourceStatus);
                        }
                        else
                        {
                            securityBar.SetState(SecureMailStateEnum.smsNotLoaded, MessageHelper.GetMessage(result));
                        }
                    }

                    Logger.Debug($"Downloading_Complete({result})");
                }
            }
        }
        private bool isDownloadError = false;
        /// <summary>
        /// Callback for the status request sent after a failed download; it changes the bar only
        /// after such an error. A failed status request shows its own message, an rseFail status
        /// shows a resource-not-found message, and any other status leaves the bar as it is.
        /// </summary>
        private void Client_GetResourceStatus(IResult<ResourceStatusInfo> statusInfo)
        {
            if (isDisposed || accountInfo == null)
                return;

            if (isDownloadError)
            {
                if (statusInfo.IsError())
                {
                    securityBar.SetState(SecureMailStateEnum.smsNotLoaded, MessageHelper.GetMessage(statusInfo));
                }
                else if (statusInfo.Value.Status == ResourceStatusEnum.rseFail)
                {
                    var result = TypesExt.CreateError(ResultsEnum.Err_ResourceNotFound, ResourceKey);
                    securityBar.SetState(SecureMailStateEnum.smsNotLoaded, MessageHelper.GetMessage(result));
                }
            }
        }
        #endregion // IDownloadListener

        #region IResourceDestroyListener implementation
        /// <summary>
        /// Handles a recall of this mail's resource. The sender's view, when no download error came
        /// first, drops the content, closes the pane and shows the plain mail with smsRecalled.
        /// Every other view keeps its content and shows smsInfo with the recall message. Affinity
        /// is updated in both cases.
        /// </summary>
        void IResourceDestroyListener.Destroy(ResourceKey key, DateTime destroyDate)
        {
            if (isDisposed || ResourceKey != key)
                return;

            using (Logger.EnterFunction($"Destroy({key})"))
            {
                string messageString = null;
                SecureMailStateEnum secureState = SecureMailStateEnum.smsNotLoaded;
                // Recall error with no format arguments; it is turned into display text below.
                var message = TypesExt.CreateError(ResultsEnum.Err_Recalled, new object[0]);
                // Replaces the smsNotLoaded default above; without a content manager, IsSender
                // cannot be true, so the state becomes smsInfo.
                secureState = (contentManager?.IsSender == true) ? SecureMailStateEnum.smsRecalled : SecureMailStateEnum.smsInfo;
                messageString = MessageHelper.GetMessage(message);

                if (!isDownloadError && secureState != SecureMailStateEnum.smsInfo)
                {
                    ReleaseContentManager();
                    CloseDetailsPane();
                    mailViewer.Init();
                }
                securityBar.SetState(secureState, messageString);
                UpdateWindowDisplayAffinity();
                Logger.Info($"Recall({ResourceKey})");
            }
        }
        #endregion //  IResourceDestroyListener implementation

        #region SecurityBar Manipulation
        /// <summary>
        /// The bar's button acts on the state the bar shows: it registers or logs in, unhides a
        /// not-loaded or hidden mail, hides a mail that is showing content, or shows the
        /// access-denied text again. The connecting and downloading states do nothing.
        /// </summary>
        private void securityBar_Action(object sender, EventArgs e)
        {
            if (isDisposed)
                return;

            switch (securityBar.SecureMailState)
            {
                case SecureMailStateEnum.smsUnregistered:
                    StartRegistration();
                    break;
                case SecureMailStateEnum.smsDisconnected:
                    StartLogin();
                    break;
                case SecureMailStateEnum.smsNotLoaded:
                case SecureMailStateEnum.smsHidden:
                    Globals.ThisAddIn.SetHiddenState(((IViewController)this).MailEntryID, false);
                    break;
                case SecureMailStateEnum.smsInfo:
                    Globals.ThisAddIn.SetHiddenState(((IViewController)this).MailEntryID, true);
                    break;
                case SecureMailStateEnum.smsAccessDenied:
                    securityBar.SetState(SecureMailStateEnum.smsAccessDenied, "Access Denied");
                    break;
                case SecureMailStateEnum.smsConnecting:
                case SecureMailStateEnum.smsDownloading:
                default:
                    break;
            }
        }

        private void securityBar_DownloadUpdate(object sender, EventArgs<AppVersion> e)
        {
            Globals.ThisAddIn.OpenUpdatePage(e.Value);
        }

        /// <summary>
        /// The viewer's own prompt acts like the bar's button, except that the connecting state
        /// switches to the account's pane, the smsInfo state does nothing, and there is no
        /// isDisposed check.
        /// </summary>
        private void mailViewer_ShowSecuredContent(object sender, EventArgs e)
        {
            switch (securityBar.SecureMailState)
            {
                case SecureMailStateEnum.smsUnregistered:
                    StartRegistration();
                    break;
                case SecureMailStateEnum.smsDisconnected:
                    StartLogin();
                    break;
                case SecureMailStateEnum.smsConnecting:
                    Globals.ThisAddIn.SwitchToPane(accountInfo);
                    break;
                case SecureMailStateEnum.smsNotLoaded:
                case SecureMailStateEnum.smsHidden:
                    Globals.ThisAddIn.SetHiddenState(((IViewController)this).MailEntryID, false);
                    break;
            }
        }

        /// <summary>
        /// Marks the links as read only when this mail's recipients include the content client's
        /// account; it starts one StartSetRead per link. The log counts the links by enumerating
        /// e.Value a second time.
        /// </summary>
        private void mailViewer_Read(object sender, EventArgs<System.Collections.Generic.IEnumerable<StealthLink>> e)
        {
            if (isDisposed || contentManager == null)
                return;

            var client = contentManager.ResourceKey.Client;
            bool check = client != null && OutlookHelper.CheckIsRecipient(mailItem, client.Account);
            if (check)
            {
                foreach (var link in e.Value)
                {
                    Globals.ThisAddIn.StartSetRead(new ResourceKey(client, link));
                }
            }
            Logger.Info($"Read({client}, Links[{e.Value.Count()}]) > {check}");
        }

        private void MailItem_Reply(object response, ref bool cancel) => InitResponce(response, ResponceTypeEnum.Reply);

        private void MailItem_ReplyAll(object response, ref bool cancel) => InitResponce(response, ResponceTypeEnum.ReplyAll);

        private void MailItem_Forward(object forward, ref bool cancel) => InitResponce(forward, ResponceTypeEnum.Forward);

        /// <summary>
        /// The reply or forward gets its compose controller before its window opens, so it opens in Decrypting with the
        /// original content spliced in; the recipients it starts with are the ones a reply must keep, the originator entry
        /// the account it must be sent from. Several viewers of one mail create it once.
        /// </summary>
        private void InitResponce(object item, ResponceTypeEnum type)
        {
            // A direct cast, so a response item that is not a MailItem throws InvalidCastException
            // before any check runs.
            var response = (MailItem)item;
            if (isDisposed || accountInfo == null || EmailControllersManager.FindComposeController(response) != null)
                return;
            var info = new ResponceInfo { Type = type, Subject = mailItem.Subject, OriginalId = mailItem.EntryID, OriginalSender = SenderAddress, OriginalLink = Link };
            info.Recipients.AddRange(response.ParseRecipients());
            // Added after the parsed recipients as an originator-type entry that carries this
            // view's account.
            info.Recipients.Add(new RecipientInfo { Type = (int)OlMailRecipientType.olOriginator, Address = accountInfo.Account });
            EmailControllersManager.CreateComposeController<EmailComposeController>(response).InitInfo(info);
        }

        /// <summary>
        /// The key is built from the current account and the link that the viewer reports, not from
        /// this mail's own Link.
        /// </summary>
        private void MailViewer_Recall(object sender, EventArgs<StealthLink> e)
        {
            var key = new ResourceKey(accountInfo, e.Value);
            Globals.ThisAddIn.StartRecall(key);
        }
        #endregion // SecurityBar Manipulation

        #region Content manipulation
        /// <summary>
        /// Works out the mail's state for UpdateControls and binds the viewer. A cached manager is
        /// looked up only for the downloading or info states, and there is no connection check
        /// here, unlike UpdateContent. smsNotSupported returns before the account or viewer change.
        /// Exceptions are logged and rethrown.
        /// </summary>
        private SecureMailStateEnum GetContent()
        {
            try
            {
                Logger.Trace($"{nameof(GetContent)}(isDisposed:{isDisposed}) >");

                IAccountInfo info;
                SecureMailStateEnum mailState = Globals.ThisAddIn.GetMailSecureState(mailItem, out info);
                if (mailState == SecureMailStateEnum.smsNotSupported)
                    return mailState;
                AssignAccountInfo(info);

                // 2. Prepare content
                IContentManager manager = null;
                if (mailState == SecureMailStateEnum.smsDownloading ||
                    mailState == SecureMailStateEnum.smsInfo)
                {
                    manager = DownloadContentManager.Get(ResourceKey);
                }
                if (manager == null)
                {
                    mailViewer.Init();
                }
                else
                {
                    InitContentManager(manager);
                    mailViewer.Init(contentManager);
                }
                UpdateWindowDisplayAffinity();

                Logger.Debug($"{nameof(GetContent)}() < {mailState}");
                return mailState;
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
                throw;
            }
        }

        private void emailDetailsPane_VisibleChanged(object sender, EventArgs e) =>
            Globals.ThisAddIn.InvalidateRibbonControls();

        /// <summary>
        /// The bar shows overall progress from HiddenContentTotalRate. The pane gets per-resource
        /// status only when the event args carry an RdResource and DownloadProcessing pair;
        /// otherwise the pane is left alone.
        /// </summary>
        private void ContentManager_DownloadProcessing(object sender, EventArgs e)
        {
            securityBar.DownloadProcessing(TypesExt.CreateProcessing(DownloadStateEnum.Downloading,
                contentManager.HiddenContentTotalRate));
            var resource = (e as EventArgs<RdResource, DownloadProcessing>)?.Value;
            var processings = ((e as EventArgs<RdResource, DownloadProcessing>))?.SecondValue;
            if (resource!= null)
                detailsPane?.StatusUpdate(resource, processings);
        }

        private void contentManager_ResourceDownloadComplete(object sender, EventArgs<RdResource> e)
        {
            OnDownloadComplete(e.Value);
        }

        private void contentManager_ContentDownloadComplete(object sender, EventArgs<ICryptocontent> e)
        {
            OnDownloadComplete();
        }

        /// <summary>
        /// The viewer also gets IsSender, so it can show the status differently for the sender.
        /// </summary>
        private void ContentManager_StateUpdate(object sender, EventArgs<StealthLink, ResourceStatusInfo> e)
        {
            mailViewer.StatusUpdate(e.FirstValue, e.SecondValue, contentManager.IsSender);
            if (detailsPane != null)
            {
                detailsPane.StatusUpdate(e.FirstValue, e.SecondValue);
            }
        }

        /// <summary>
        /// Casts the viewer to a WinForms Control, so a viewer that is not a Control throws
        /// InvalidCastException here.
        /// </summary>
        private bool DeferredInvoke(Action action, int interval)
        {
            return ControlsLibrary.CommonTypes.DeferredInvoke((System.Windows.Forms.Control)mailViewer, action, interval);
        }

        /// <summary>
        /// After initialization, a manager that is still processing with a rate strictly between 0
        /// and 1 only moves the progress bar. For example, 0.5 shows progress, while 1.0, or a
        /// finished manager, switches the bar to smsInfo and opens the pane. The per-resource pane
        /// update happens whether or not the view is initialized.
        /// </summary>
        private void OnDownloadComplete(RdResource resource = null)
        {
            if (initialized)
            {
                float total = contentManager.HiddenContentTotalRate;
                if (contentManager.IsProcessing && total > 0 && total < 1)
                {
                    securityBar.DownloadProcessing(TypesExt.CreateProcessing(DownloadStateEnum.Downloading, total));
                }
                else
                {
                    securityBar.Init(SecureMailStateEnum.smsInfo);
                    SetDetailsVisibled(true);
                }
            }
            if (detailsPane != null && resource != null)
            {
                detailsPane.StatusUpdate(resource);
            }
        }
        #endregion // Content manipulation

        #region Working with manager
        /// <summary>
        /// Releasing first keeps handlers off the old manager, and stops them being added twice
        /// when the same manager is passed again.
        /// </summary>
        private void InitContentManager(IContentManager manager)
        {
            ReleaseContentManager();
            contentManager = manager;
            contentManager.ContentDownloadComplete += contentManager_ContentDownloadComplete;
            contentManager.ResourceDownloadComplete += contentManager_ResourceDownloadComplete;
            contentManager.ContentProcessing += ContentManager_DownloadProcessing;
            contentManager.ResourceStatusUpdate += ContentManager_StateUpdate;
        }

        /// <summary>
        /// Keeps the existing instance when the new info is equal to it; a null info always clears
        /// the account. Because ResourceKey reads this field, replacing it changes which download
        /// keys match.
        /// </summary>
        private void AssignAccountInfo(IAccountInfo info)
        {
            if (info == null || !info.Equals(accountInfo))
            {
                accountInfo = info;
                Logger.Info($"Assign({accountInfo})");
            }
        }

        private void ReleaseContentManager()
        {
            if (contentManager != null)
            {
                contentManager.ContentDownloadComplete -= contentManager_ContentDownloadComplete;
                contentManager.ResourceDownloadComplete -= contentManager_ResourceDownloadComplete;
                contentManager.ContentProcessing -= ContentManager_DownloadProcessing;
                contentManager.ResourceStatusUpdate -= ContentManager_StateUpdate;
                contentManager = null;
            }
        }
        #endregion // Working with manager

        /// <summary>
        /// Refreshes the bar from the account's state. Values at or below smsHidden, by enum order,
        /// are worked out again from the mail through GetContent. A disconnected state drops the
        /// content manager, and any state other than smsInfo closes the pane.
        /// </summary>
        private void UpdateControls()
        {
            SecureMailStateEnum state = SecureMailStateEnum.smsUndefined;
            if (accountInfo != null)
                state = accountInfo.GetSecureState();
            if (state <= SecureMailStateEnum.smsHidden)
                state = GetContent();
            if (state == SecureMailStateEnum.smsDisconnected)
                ReleaseContentManager();
            if (state != SecureMailStateEnum.smsInfo)
                CloseDetailsPane();

            if (accountInfo == null)
            {
                securityBar.Update(state);
            }
            else
            {
                bool needUpdateToLaunch = !accountInfo.VersionRequired.IsEmpty && ThisAddIn.Version < accountInfo.VersionRequired;
                securityBar.Update(state, accountInfo.Account, accountInfo.ErrorMessage, accountInfo.VersionRecommended, needUpdateToLaunch);
            }
        }

        #region Details Pane manipulations
        /// <summary>
        /// Throws unless a content manager is bound. It creates a new pane when none exists or the
        /// stored one is disposed; otherwise it initializes the existing pane again and makes it
        /// visible if hidden. The ribbon is invalidated in both cases.
        /// </summary>
        private void ShowDetailsPane()
        {
            if (contentManager == null)
                throw new ArgumentNullException($"'{nameof(contentManager)}' cannot be 'NULL' value.");
            var securedProxy = new ComposingSecureMailItemProxy(mailItem);
            if (detailsPane == null || detailsPane.IsDisposed)
            {
                detailsPane = Globals.ThisAddIn.ShowEmailDetailsPane(securedProxy, contentManager, Window);
                if (((IBasePane)detailsPane).CustomTaskPane != null)
                {
                    ((IBasePane)detailsPane).CustomTaskPane.VisibleChanged += emailDetailsPane_VisibleChanged;
                }
            }
            else
            {
                ((IInitablePane<ISecuredMailProxy, IContentManager>)detailsPane).Init(securedProxy, contentManager);
                if (!((IBasePane)detailsPane).CustomTaskPane.Visible)
                    Globals.ThisAddIn.PaneManager.SetVisible(detailsPane, Window);
            }

            Globals.ThisAddIn.InvalidateRibbonControls();
        }

        /// <summary>
        /// A pane that is already disposed is only forgotten. A live pane is closed along with its
        /// chain, unhooked and disposed. The ribbon is refreshed only when a pane was stored.
        /// </summary>
        private void CloseDetailsPane()
        {
            if (detailsPane != null)
            {
                if (!detailsPane.IsDisposed)
                {
                    Globals.ThisAddIn.PaneManager.CloseChain(detailsPane);
                    ((IBasePane)detailsPane).CustomTaskPane.VisibleChanged -= emailDetailsPane_VisibleChanged;
                    detailsPane.Dispose();
                }
                detailsPane = null;
                Globals.ThisAddIn.InvalidateRibbonControls();
            }
        }
        #endregion //   Details Pane manipulations

        #region Private Utilities
        /// <summary>
        /// Registration may replace accountInfo through the ref argument; the refresh that follows
        /// then uses the new account.
        /// </summary>
        private void StartRegistration()
        {
            Globals.ThisAddIn.RegisterAndAddAccount(ref accountInfo);
            ((IClientEventsListener)this).StateChanged(accountInfo);
        }

        /// <summary>
        /// Connecting and the refresh after it are deferred through StartAsync, so they run later
        /// on the UI thread while the viewer is suspended.
        /// </summary>
        private void StartLogin()
        {
            StartAsync(this, () =>
            {
                Globals.ThisAddIn.Connect(accountInfo);
                ((IClientEventsListener)this).StateChanged(accountInfo);
            });
        }

        /// <summary>
        /// Throws if the mail now belongs to a different account. In the smsInfo state it binds or
        /// keeps the content manager, but a recalled content seen by a non-sender turns the state
        /// into smsRecalled. Any state other than info or downloading starts a download and reports
        /// smsDownloading; for example, smsHidden leads to StartDownload and a bar showing
        /// smsDownloading.
        /// </summary>
        private void ShowContent()
        {
            IAccountInfo accountInfo;
            SecureMailStateEnum state = Globals.ThisAddIn.GetMailSecureState(mailItem, out accountInfo);
            if (!accountInfo.EqualTo(this.accountInfo))
                throw new ArgumentException("'info' not equal to 'accountInfo'");
            if (state == SecureMailStateEnum.smsInfo)
            {
                if (contentManager == null)
                {
                    IContentManager manager = DownloadContentManager.Get(new ResourceKey(accountInfo, Link));
                    if (manager != null)
                    {
                        if (!manager.IsSender && manager.Cryptocontent.RecalledDate != null)
                            state = SecureMailStateEnum.smsRecalled;
                        else
                            InitContentManager(manager);
                    }
                }
                else
                {
                    // Only a non-sender loses the content on recall; the sender keeps the manager,
                    // and the state stays smsInfo.
                    if (!contentManager.IsSender)
                    {
                        if (contentManager.Cryptocontent.RecalledDate != null)
                        {
                            ReleaseContentManager();
                            state = SecureMailStateEnum.smsRecalled;
                        }
                    }
                }

                if (state == SecureMailStateEnum.smsInfo)
                {
                    mailViewer.Init(contentManager);
                    UpdateWindowDisplayAffinity();
                }
            }

            if (state != SecureMailStateEnum.smsInfo && state != SecureMailStateEnum.smsDownloading)
            {
                Globals.ThisAddIn.StartDownload(ResourceKey, (string)SenderAddress);
                state = SecureMailStateEnum.smsDownloading;
            }

            if (accountInfo == null)
            {
                securityBar.Update(state);
            }
            else
            {
                bool needUpdateToLaunch = !this.accountInfo.VersionRequired.IsEmpty && ThisAddIn.Version < this.accountInfo.VersionRequired;
                securityBar.Update(state, accountInfo.Account, accountInfo.ErrorMessage, accountInfo.VersionRecommended, needUpdateToLaunch);
            }

            Logger.Debug($"{nameof(ShowContent)}()");
        }

        /// <summary>
        /// Does nothing once disposed; otherwise it drops the pane and shows the plain mail before
        /// the bar shows smsHidden. The content manager stays bound, so ShowContent can reuse it.
        /// </summary>
        private void HideContent()
        {
            if (isDisposed)
                return;
            CloseDetailsPane();
            mailViewer.Init();
            UpdateWindowDisplayAffinity();
            securityBar.SetState(SecureMailStateEnum.smsHidden, null);
        }

        /// <summary>
        /// An explicit value always wins; otherwise Monitor is used when copy and print are
        /// disallowed, and None when they are allowed. The Windows call is made only when the value
        /// differs from the last one applied, and windowAffinity is updated only if the call
        /// reports success, so a failed change is tried again on the next update.
        /// </summary>
        private void UpdateWindowDisplayAffinity(DisplayAffinity? setValue = null)
        {
            DisplayAffinity affinity = DisplayAffinity.None;            
            if (setValue != null)
            {
                affinity = setValue.Value;
            }
            else if (!mailViewer.AllowCopyAndPrint)
            {
                affinity = DisplayAffinity.Monitor;
            }
            if (affinity != windowAffinity)
            {
                if (windowHandle == IntPtr.Zero)
                {
                    (Window as IOleWindow)?.GetWindow(out windowHandle);
                }

                if (WindowsAPI.UpdateWindowDisplayAffinity(windowHandle, affinity))
                {
                    windowAffinity = affinity;
                }                
            }
        }
        #endregion // Private Utilities

    }
}
