/*
 * Runs the Outlook add-in's logic after startup. It builds the dictionary of secure-mail clients
 * from saved settings, answers the ribbon's click, pressed, enabled and visible callbacks, and
 * starts downloads, uploads, recalls and status queries on the client chosen by a key. Client,
 * download, upload and delivery events are passed to every matching listener in UpdatableList.
 * Ribbon and pane actions are queued by StartAsync and run by a 50 ms Windows Forms timer. On its
 * first tick the timer runs Initialization; later ticks run one queued action, apply a theme
 * change, or let compose controllers and the client manager handle their events. OutlookAccounts,
 * Clients and the current account are cached in fields with separate locks, registry watchers
 * clear the accounts cache, and settings changes are saved as soon as they arrive.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Helpers;
using ControlsLibrary.Interfaces;
using NLog;
using Outlook2016AddIn.ComExtensions;
using Outlook2016AddIn.Controllers;
using Outlook2016AddIn.ContentManagers;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.OutlookWrappers;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.UI;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;
using Exception = System.Exception;
using Explorer = Microsoft.Office.Interop.Outlook.Explorer;
using Folder = Microsoft.Office.Interop.Outlook.Folder;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using MAPIFolder = Microsoft.Office.Interop.Outlook.MAPIFolder;
using OlDefaultFolders = Microsoft.Office.Interop.Outlook.OlDefaultFolders;

namespace Outlook2016AddIn
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Created on first use. The first access also writes a separator line and a session header
        /// with a sortable timestamp, so each session starts with a visible marker in the log. The
        /// Logger calls inside the block do not recurse, because the field is already set when they
        /// run.
        /// </summary>
        static ILogger Logger
        {
            get
            {
                if (logger == null)
                {
                    logger = LogManager.GetLogger(nameof(ThisAddIn));

                    Logger.Info("===============================================================================================");
                    Logger.Info($"Start new Session ({DateTime.Now:s})");
                    Logger.Info("");
                }
                return logger;
            }
        }

        /// <summary>
        /// Read once from the executing assembly's name and cached. GetInfo uses it in the
        /// diagnostic summary. The private setter can replace the cached value.
        /// </summary>
        internal Version Version
        {
            get
            {
                if (version == null)
                {
                    version = Assembly.GetExecutingAssembly().GetName().Version;
                }

                return version;
            }

            private set { version = value; }
        }

        /// <summary>
        /// The assembly's simple name, read once and cached. LoadSettings passes it to FilesHelper
        /// during Initialize, before the task panes and data are set up.
        /// </summary>
        internal static string ProductName => productName ?? (productName = Assembly.GetExecutingAssembly().GetName().Name);
        static string SettingFileName => "user.config";
        
        /// <summary>
        /// Менеджер окон, которые отображаются справа
        /// </summary>
        internal PaneManager PaneManager => paneManager ?? (paneManager = new PaneManager());

        /// <summary>
        /// Список ящиков
        /// </summary>
        internal List<EmailAddress> OutlookAccounts
        {
            // Double-checked under lockOutlookAccounts. The outer test skips the lock once the
            // list exists. The inner test stops a second thread that also saw null from reading
            // the registry again. OutlookAccountsWatcher_Changed sets the field back to null under
            // the same lock, so the next read reloads the list from the registry.
            get
            {
                if (outlookAccounts == null)
                {
                    lock (lockOutlookAccounts)
                    {
                        if (outlookAccounts == null)
                        {
                            try
                            {
                                // The Outlook version string is cut to the part before its first
                                // dot. For example "16.0.1234" gives "16", and a string with no
                                // dot is used whole. This major version and the current profile
                                // name tell RegistryHelper which registry area to read.
                                // InitThemeWatcher and InitOutlookAccountsWatcher use the same
                                // steps.
                                var version1 = Globals.ThisAddIn?.Application?.Version;
                                var idx = version1.IndexOf('.');
                                var name = (idx < 0) ? version1 : version1.Substring(0, idx);
                                var profileName = Application.Session.CurrentProfileName;

                                outlookAccounts = RegistryHelper.ReadOutlookAccounts(name, profileName);

                                // The loaded addresses are joined with "; " for a single trace
                                // line.
                                Logger.Trace($"Load OutlookAccounts({String.Join("; ", outlookAccounts.ToArray())})");
                            }
                            catch (Exception ex)
                            {
                                // The failure is logged and rethrown. The field stays null, so
                                // every later access tries the registry again rather than
                                // returning a stale or empty list.
                                Logger.Error($"Load OutlookAccounts: {ex.ToString()}");
                                throw;
                            }
                        }
                    }
                }
                return outlookAccounts;
            }
        }

        /// <summary>
        /// The Office UI language ID from LanguageSettings is turned into a CultureInfo once and
        /// cached. ChangeLocalization falls back to it for the thread cultures when the user picked
        /// no explicit localization.
        /// </summary>
        CultureInfo DefaultCulture
        {
            get
            {
                if (defCulture == null)
                {
                    var idUI = Application.LanguageSettings[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI];
                    defCulture = CultureInfo.GetCultureInfo(idUI);
                }

                return defCulture;
            }
        }

        /// <summary>
        /// Never creates the manager. It is true only after ClientsManager has been read and the
        /// factory succeeded. This lets ribbon callbacks skip secure-state checks instead of
        /// triggering manager creation from inside an Office callback.
        /// </summary>
        internal bool IsClientManagerReady => (managerResult != null) && !managerResult.IsError();

        /// <summary>
        /// The factory result is cached even when it is an error, so a failed creation is not
        /// retried. Every later access throws again with the same error code until ReleaseClients
        /// sets managerResult back to null. Callers such as SaveSettings, ParseClients and the
        /// timer tick therefore throw whenever the manager is unavailable.
        /// </summary>
        internal IRdClientManager ClientsManager
        {
            get
            {
                if (managerResult == null)
                {
                    managerResult = ClientFactory.CreateManager();
                }

                if(managerResult.IsError())
                {
                    throw new Exception(managerResult.ErrorCode);
                }

                return managerResult.Value;
            }
        }

        /// <summary>
        /// Built once under lockClients from the XML of registered accounts in settings.
        /// ParseClients creates a live client for each stored account. Callers change the returned
        /// dictionary directly through AttachClient, DetachClient, RestoreClient and
        /// ReleaseClients, so it is the single registry of clients keyed by ClientKey.
        /// </summary>
        internal Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> Clients
        {
            get
            {
                if (clients == null)
                {
                    lock(lockClients)
                    {
                        if (clients == null)
                        {
                            clients = ParseClients(Properties.Settings.Default.RegisteredAccountsXmlSerialized);
                        }
                    }
                }

                return clients;
            }
        }

        /// <summary>
        /// Resolved lazily from the folder shown in the active explorer: the folder's account
        /// address is looked up through UpdateCurrentAccountInfo. If the address is not valid,
        /// nothing is stored, null is returned and the lookup runs again on the next read.
        /// UpdateCurrentAccountInfo takes lockCurrentAccountInfo again; that is allowed because a
        /// C# lock can be re-entered on the same thread. StateChangedUpdatables can also replace
        /// the cached value.
        /// </summary>
        internal IAccountInfo CurrentAccountInfo
        {
            get
            {
                if(currentAccountInfo == null)
                {
                    // The explorer and folder COM objects are wrapped so they are released when
                    // the using blocks end, even when the address lookup returns early.
                    using (var explorerRapper = Application.ActiveExplorer().WithComCleanup())
                    using (var folderRapper = (explorerRapper.Resource?.CurrentFolder as Folder).WithComCleanup())
                    {
                        lock (lockCurrentAccountInfo)
                        {
                            var accountEmail = folderRapper.Resource?.GetAccountAddressForFolder() ?? EmailAddress.Empty;
                            if (accountEmail.IsValid && (currentAccountInfo == null))
                            {
                                UpdateCurrentAccountInfo(accountEmail);
                            }
                        }
                    } 
                }

                return currentAccountInfo;
            }
        }

        /// <summary>
        /// Read from settings on every access rather than cached. A change saved by
        /// Setting_ShowContentInstantlyChanged applies to the next GetMailSecureState call without
        /// a restart.
        /// </summary>
        static bool GetShowContentInstantly => Properties.Settings.Default.ShowContentInstantly;

        #region AddInEvents

        /// <summary>
        /// Only starts the 50 ms event timer. The remaining setup runs from the timer's first tick
        /// through Initialization, because the constructor sets the initialization flag to 1.
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            InitEventHandler();
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            ReleaseThisAddIn();
        }

        /// <summary>
        /// Quit and the Shutdown event both end in ReleaseThisAddIn.
        /// </summary>
        private void ThisAddIn_Quit()
        {
            ReleaseThisAddIn();
        }

        /// <summary>
        /// Any earlier watcher is released first, so calling this again replaces it rather than
        /// adding a second set of handlers. The watcher is keyed by the Outlook major version,
        /// derived as in OutlookAccounts. Its change event only increments isThemeChanged; the
        /// theme update itself runs later on the timer in EventHandleTimer_Tick.
        /// </summary>
        private void InitThemeWatcher()
        {
            if (themeWatcher != null)
            {
                ReleaseThemeWatcher();
            }

            var version1 = Globals.ThisAddIn?.Application?.Version;
            var idx = version1.IndexOf('.');
            var name = (idx < 0) ? version1 : version1.Substring(0, idx);

            themeWatcher = RegistryHelper.CreateThemeWatcher(name);
            themeWatcher.RegChanged += ThemeWatcher_Changed;
            themeWatcher.Error += RegistryMonitor_Error;

            themeWatcher.Start();
        }

        private void ReleaseThemeWatcher()
        {
            // Handlers are removed before Dispose so that no change or error event reaches this
            // object afterwards. Setting the field to null lets InitThemeWatcher and repeated
            // releases see that no watcher exists.
            if (themeWatcher != null)
            {
                themeWatcher.RegChanged -= ThemeWatcher_Changed;
                themeWatcher.Error -= RegistryMonitor_Error;

                themeWatcher.Dispose();
                themeWatcher = null;
            }
        }

        /// <summary>
        /// Watches the registry area for the current Outlook major version and profile, the same
        /// area OutlookAccounts reads. A change clears the cached account list, and an error is
        /// only logged. A watcher that already exists is released before the new one is created.
        /// </summary>
        private void InitOutlookAccountsWatcher()
        {
            if (outlookAccountsWatcher != null)
            {
                ReleaseOutlookAccountsWatcher();
            }

            var version1 = Globals.ThisAddIn?.Application?.Version;
            var idx = version1.IndexOf('.');
            var name = (idx < 0) ? version1 : version1.Substring(0, idx);

            var profileName = Application.Session.CurrentProfileName;


            outlookAccountsWatcher = RegistryHelper.CreateOutlookAccountsWatcher(name, profileName);
            outlookAccountsWatcher.RegChanged += OutlookAccountsWatcher_Changed;
            outlookAccountsWatcher.Error += RegistryMonitor_Error;

            outlookAccountsWatcher.Start();
        }

        private void ReleaseOutlookAccountsWatcher()
        {
            // Same order as ReleaseThemeWatcher: unhook, dispose, then clear the field so a second
            // call does nothing.
            if (outlookAccountsWatcher != null)
            {
                outlookAccountsWatcher.RegChanged -= OutlookAccountsWatcher_Changed;
                outlookAccountsWatcher.Error -= RegistryMonitor_Error;

                outlookAccountsWatcher.Dispose();
                outlookAccountsWatcher = null;
            }
        }

        /// <summary>
        /// Only logs. Resources are released in ReleaseThisAddIn, not here.
        /// </summary>
        private void ThisAddIn_Disposed(object sender, System.EventArgs e)
        {
            Logger.Info($"ThisAddIn_Disposed({e})");
        }

        #endregion AddInEvents

        #region IRibbonExtensibility members

        /// <summary>
        /// Office asks for the ribbon object. It is created once, and its four callback events are
        /// connected to the Ribbon_* handlers below, which answer Office's click, pressed, enabled
        /// and visible queries. Later calls return the same instance, so handlers are attached only
        /// once.
        /// </summary>
        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            if (ribbon == null)
            {
                ribbon = new UI.Ribbon();

                ribbon.ControlClick += Ribbon_ControlClick;
                ribbon.GetControlPressed += Ribbon_PressedTest;
                ribbon.GetControlEnabled += Ribbon_EnabledTest;
                ribbon.GetControlVisible += Ribbon_VisibleTest;
            }

            return ribbon;
        }


        /// <summary>
        /// Removes the same four handlers that CreateRibbonExtensibilityObject attached and drops
        /// the reference. After this, InvalidateComposingControls and InvalidateRibbonControls do
        /// nothing, because they use the null-conditional operator.
        /// </summary>
        private void ReleaseRibbon()
        {
            if (ribbon != null)
            {
                ribbon.ControlClick -= Ribbon_ControlClick;
                ribbon.GetControlPressed -= Ribbon_PressedTest;
                ribbon.GetControlEnabled -= Ribbon_EnabledTest;
                ribbon.GetControlVisible -= Ribbon_VisibleTest;

                ribbon = null;
            }
        }

        /// <summary>
        /// Maps a ribbon control ID to an action. Pane-opening and toggle actions are not run
        /// inside the Office callback: StartAsync suspends the active view controller and queues
        /// the work for a later timer tick. Web pages open directly. IDs not listed are ignored,
        /// and any exception is logged instead of being passed back to Office.
        /// </summary>
        void Ribbon_ControlClick(object sender, EventArgs<string> e)
        {
            try
            {
                switch (e.Value)
                {
                    case "btnAccounts":
                        StartAsync(GetActiveViewController(), ShowAccountsPane);
                        break;

                    case "btnSettings":
                    case "btnHomeSettings":
                        StartAsync(GetActiveViewController(), ShowSettingsPane);
                        break;

                    case "btnFeedback":
                        OpenFeedbackPage();
                        break;

                    case "btnSupport":
                        OpenSupportPage();
                        break;

                    case "btnHelp":
                        OpenHelpPage();
                        break;

                    case "btnAbout":
                        StartAsync(GetActiveViewController(), ShowAboutPane);
                        break;

                    case "btnSecureBar":
                        // Toggle buttons send their new pressed state as the second value of the
                        // event args. It is copied into a local before queueing, so the queued
                        // action uses the state from the moment of the click.
                        var pressed = (e as EventArgs<string, bool>).SecondValue;
                        StartAsync(GetActiveViewController(), () => ComposingSecureBarClick(pressed));
                        break;

                    case "btnDetails":
                        pressed = (e as EventArgs<string, bool>).SecondValue;
                        StartAsync(GetActiveViewController(), () => ViewDetailsBarClick(pressed));
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Leaves e.Pressed unchanged when no matching view or compose controller is active, so
        /// Office keeps the value it sent with the query. btnDetails reflects whether the details
        /// bar is visible, and btnSecureBar whether the compose window's secure bar is visible.
        /// </summary>
        void Ribbon_PressedTest(object sender, GetPressedEventArgs e)
        {
            switch (e.Id)
            {
                case "btnDetails":
                    var viewController = GetActiveViewController();

                    if (viewController == null)
                    {
                        return;
                    }

                    e.Pressed = viewController.GetDetailsVisibled();
                    break;

                case "btnSecureBar":
                    var composeController = GetActiveComposeController();

                    if (composeController != null)
                    {
                        e.Pressed = composeController.GetSecureBarVisibled();
                    }
                    break;

            }
        }


        /// <summary>
        /// Answers Office's visibility queries for the listed control IDs. Exceptions are logged
        /// and e.Visible keeps whatever value it had, so a failing lookup does not stop the ribbon
        /// from drawing.
        /// </summary>
        void Ribbon_VisibleTest(object sender, GetVisibleEventArgs e)
        {
            try
            {
                switch (e.Id)
                {
                    case "btnDetails":
                        // btnDetails is shown only for a selected mail whose secure state is
                        // neither undefined nor access-denied. The state is computed only if the
                        // client manager already exists; otherwise it stays smsUndefined and the
                        // button is hidden. For example, a mail for which GetAccount finds no
                        // account gives smsAccessDenied and hides the button, while smsInfo or
                        // smsDownloading show it.
                        using (var mailRapper = GetActiveEmail().WithComCleanup())
                        {
                            if (mailRapper?.Resource != null)
                            {
                                var state = SecureMailStateEnum.smsUndefined;
                                if (IsClientManagerReady)
                                {
                                    IAccountInfo accountInfo;
                                    // GetMailSecureState can start a download when instant display
                                    // is on. A ribbon refresh of this button can therefore begin
                                    // fetching content.
                                    state = GetMailSecureState(mailRapper.Resource, out accountInfo);
                                }
                                e.Visible = ((state != SecureMailStateEnum.smsUndefined) &&
                                             (state != SecureMailStateEnum.smsAccessDenied));
                            }
                            else
                            {
                                e.Visible = false;
                            }
                        }
                        break;


                    // Composing groups are hidden while the active compose controller reports that
                    // it is sending. With no compose window they stay visible.
                    // InvalidateComposingControls lists the same IDs, so both lists must change
                    // together.
                    case "GroupIncludeMainTab":
                    case "GroupClipboard":
                    case "GroupBasicText":
                    case "GroupInclude":
                    case "GroupInsertIllustrations":
                        var composeController = GetActiveComposeController();

                        if (composeController != null)
                        {
                            e.Visible = !composeController.CheckSending();
                        }
                        else
                        {
                            e.Visible = true;
                        }

                        break;

                    // Quick steps and respond actions are hidden when the selected message's
                    // stealth link names a company. When no mail is selected the chain yields
                    // null, IsNullOrEmpty is true and they stay visible.
                    case "GroupQuickSteps":
                    case "RespondActionsMenu":
                        using (var mailRapper = GetActiveEmail().WithComCleanup())
                        {

                            var company = mailRapper?.Resource?.GetStealthLink().GetPridetiaCompany();
                            e.Visible = String.IsNullOrEmpty(company);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Answers Office's enabled queries; exceptions are logged and leave e.Enabled unchanged.
        /// btnSecureBar needs only an active compose window. btnDetails is enabled only when
        /// GetMailSecureState returns smsInfo, for example when a finished content manager exists
        /// for the link and the content is not recalled for a non-sender. Downloading, hidden or
        /// not-loaded mail leaves the button visible but disabled.
        /// </summary>
        void Ribbon_EnabledTest(object sender, GetEnabledEventArgs e)
        {
            try
            {
                switch (e.Id)
                {
                    case "btnSecureBar":
                        var composeController = GetActiveComposeController();

                        e.Enabled = composeController != null;
                        break;

                    case "btnDetails":
                        using (var mailRapper = GetActiveEmail().WithComCleanup())
                        {
                            var state = SecureMailStateEnum.smsUndefined;
                            if ((mailRapper?.Resource != null) && IsClientManagerReady)
                            {
                                IAccountInfo accountInfo;
                                state = GetMailSecureState(mailRapper.Resource, out accountInfo);
                            }
                            e.Enabled = state == SecureMailStateEnum.smsInfo;
                        }
                        break;

                    // Uses the same company test as the visibility callback: forwarding as an
                    // attachment and the respond actions are disabled for messages whose stealth
                    // link names a company.
                    case "RespondActionsMenu":
                    case "ForwardAsAttachment":
                        using (var mailRapper = GetActiveEmail().WithComCleanup())
                        {

                            var company = mailRapper?.Resource?.GetStealthLink().GetPridetiaCompany();
                            e.Enabled = String.IsNullOrEmpty(company);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }
        }


        /// <summary>
        /// Makes Office query the composing groups again, which re-runs Ribbon_VisibleTest for
        /// them. The IDs must match the cases in that handler.
        /// </summary>
        internal void InvalidateComposingControls()
        {
            ribbon?.InvalidateControl("GroupIncludeMainTab");
            ribbon?.InvalidateControl("GroupClipboard");
            ribbon?.InvalidateControl("GroupBasicText");
            ribbon?.InvalidateControl("GroupInclude");
            ribbon?.InvalidateControl("GroupInsertIllustrations");
        }

        /// <summary>
        /// Makes Office query the mail-related buttons and groups again, so their pressed, enabled
        /// and visible callbacks run with the current selection and state.
        /// </summary>
        internal void InvalidateRibbonControls()
        {
            ribbon?.InvalidateControl("btnDetails");
            ribbon?.InvalidateControl("btnSecureBar");
            ribbon?.InvalidateControl("RespondActionsMenu");
            ribbon?.InvalidateControl("ForwardAsAttachment");
            ribbon?.InvalidateControl("GroupQuickSteps");
        }
        #endregion

        #region Updatables

        /// <summary>
        /// Listeners are told first. Then the entry ID is added to or removed from
        /// emailHiddenStates, which GetMailSecureState checks to report smsHidden while the account
        /// is idle. Hiding an ID twice or showing an ID that was never hidden leaves the set
        /// unchanged.
        /// </summary>
        internal void SetHiddenState(string entryId, bool hidden)
        {
            if (hidden)
            {
                Logger.Trace($"> HideContent({entryId})");
            }
            else
            {
                Logger.Trace($"> ShowContent({entryId})");
            }

            ApplyOnlyForTypes<IResourceEventsListener>(u => u.UpdateHiddenState(entryId, hidden));

            if (hidden)
            {
                if (!emailHiddenStates.Contains(entryId))
                {
                    emailHiddenStates.Add(entryId);
                }
            }
            else
            {
                if (emailHiddenStates.Contains(entryId))
                {
                    emailHiddenStates.Remove(entryId);
                }
            }
        }

        internal void ShowWarningUpdatables(string key, string message)
        {
            ApplyOnlyForTypes<IResourceEventsListener>(u => u.ShowWarning(key, message));
        }

        /// <summary>
        /// Without a content manager, only the mail proxy is passed to the pane. With one, the
        /// two-argument ShowPane overload passes both. window is handed on to PaneManager unchanged
        /// and may be null.
        /// </summary>
        internal SpEmailDetails ShowEmailDetailsPane(ISecuredMailProxy mailItem, IContentManager contentManager, object window = null)
        {
            Logger.Info($"Show pane: Email details({mailItem})");

            if (contentManager == null)
            {
                return PaneManager.ShowPane<SpEmailDetails, ISecuredMailProxy>(mailItem, window);
            }

            return PaneManager.ShowPane<SpEmailDetails, ISecuredMailProxy, IContentManager>(mailItem, contentManager, window);
        }

        /// <summary>
        /// When an account reaches osIdle and no idle timer exists, the lock-on-idle timer is
        /// started. Every client listener is then notified. If info stands for the same account as
        /// CurrentAccountInfo (EqualTo) but differs as a value (Equals), it replaces the cached
        /// current account after a second check under the lock. On osTerminated, the cached
        /// download links for that client and all delivery-info controllers are released.
        /// </summary>
        internal void StateChangedUpdatables(IAccountInfo info)
        {
            if ((info.ClientState == ClientStateEnum.osIdle) && (idleTimer == null))
            {
                EnableIdleWaiting();
            }

            ApplyOnlyForTypes<IClientEventsListener>(u => u.StateChanged(info));

            if ((info != null) && (info.EqualTo(CurrentAccountInfo)) && (!CurrentAccountInfo.Equals(info)))
            {
                lock (lockCurrentAccountInfo)
                {
                    if (!CurrentAccountInfo.Equals(info))
                    {
                        currentAccountInfo = info;
                    }
                }
            }


            if (info.ClientState == ClientStateEnum.osTerminated)
            {
                DownloadContentManager.ClearLinks(info.GetKey());
                DeliveryInfoController.ReleaseControllers();
            }
        }

        private void StartDownloadUpdatables(ResourceKey key)
        {
            // Notifies every download listener that the download for this resource key has
            // started, or is still running.
            ApplyOnlyForTypes<IDownloadListener>(u => u.DownloadStart(key));
        }
        #endregion

        #region Start Actions

        /// <summary>
        /// Checks in this order. No mail gives smsUndefined. No matching account gives
        /// smsAccessDenied. Otherwise the account's own secure state is the default answer.
        /// Message-level states are checked only for an idle account: a hidden entry ID gives
        /// smsHidden; an existing content manager for a valid link gives smsDownloading while it
        /// works, smsRecalled if the content was recalled and the user is not its sender, and
        /// otherwise smsInfo.
        /// </summary>
        internal SecureMailStateEnum GetMailSecureState(MailItem mailItem, out IAccountInfo accountInfo)
        {
            accountInfo = null;

            if (mailItem == null)
            {
                return SecureMailStateEnum.smsUndefined;
            }

            accountInfo = GetAccount(mailItem);

            if (accountInfo == null)
            {
                return SecureMailStateEnum.smsAccessDenied;
            }

            var secureState =  accountInfo.GetSecureState();
            if (accountInfo.ClientState == ClientStateEnum.osIdle)
            {
                var entryId = mailItem.EntryID;
                if ((entryId != null) && (emailHiddenStates.Contains(entryId)))
                {
                    return SecureMailStateEnum.smsHidden;
                }

                var slink = mailItem.GetStealthLink();
                // The resource key joins the account's client key with the message's stealth link.
                // DownloadContentManager and StartDownload use this same key, so lookups and
                // downloads refer to the same entry.
                var key = new ResourceKey(accountInfo.GetKey(), slink);

                if (slink.IsValid)
                {
                    var cm = DownloadContentManager.Get(key);

                    if ((cm != null))
                    {
                        if (cm.IsProcessing)
                        {
                            return SecureMailStateEnum.smsDownloading;
                        }

                        if (cm.Cryptocontent.IsRecalled && !cm.IsSender)
                        {
                            return SecureMailStateEnum.smsRecalled;
                        }

                        return SecureMailStateEnum.smsInfo;
                    }
                }

                // With ShowContentInstantly true, an idle account reporting smsNotLoaded and no
                // content manager yet for the key, the download starts here and smsDownloading is
                // returned at once. With the setting false, smsNotLoaded is returned and nothing
                // is fetched until the user asks.
                if (GetShowContentInstantly && (secureState == SecureMailStateEnum.smsNotLoaded))
                {
                    var senderAddress = mailItem.GetSenderSmtpAddress();

                    StartDownload(key, senderAddress);
                    return SecureMailStateEnum.smsDownloading;
                }
            }

            return secureState;
        }

        /// <summary>
        /// Looks in three stages: a connected (idle) client, then any registered client, and
        /// finally a logged-off, unregistered placeholder. The result is therefore never null.
        /// company chooses between the address-only GetAccount overload and the
        /// company-plus-address overload, at every stage.
        /// </summary>
        internal IAccountInfo GetActualAccount(EmailAddress accountAddress, string company = null)
        {
            Logger.Trace($"GetActualAccount({accountAddress})");

            var info = (company == null) ?
                            Globals.ThisAddIn.GetAccount(accountAddress, true) :
                            Globals.ThisAddIn.GetAccount(company, accountAddress, true);

            if (info == null)
            {
                // среди соединившихся нет - ищем просто в зарегистрированных
                info = (company == null) ?
                    Globals.ThisAddIn.GetAccount(accountAddress, false, true) :
                    Globals.ThisAddIn.GetAccount(company, accountAddress, false, true);
            }

            if (info == null)
            {
                //  еще нет - создаем свою имитацию
                info = (company == null) 
                    ? new AccountInfoHelper { Account = accountAddress, ClientState = ClientStateEnum.osLogoff, RegisterState = RegistrationStatusEnum.rsUnregister } 
                    : new AccountInfoHelper { Company = company, Account = accountAddress, ClientState = ClientStateEnum.osLogoff, RegisterState = RegistrationStatusEnum.rsUnregister };                
            }

            return info;
        }

        /// <summary>
        /// If a content manager for the key is already processing, no new request is sent;
        /// listeners are only told again that the download started. Otherwise the client for the
        /// key's client part is asked to start, and progress and completion are routed to
        /// RdClient_DownloadProcessing and RdClient_DownloadComplete. If no client is registered
        /// for the key, only the log lines are written.
        /// </summary>
        internal void StartDownload(ResourceKey key, string senderEmail)
        {
            Logger.Info($"Start download: ({key})");

            var cm = DownloadContentManager.Get(key);
            if ((cm != null) && cm.IsProcessing)
            {
                StartDownloadUpdatables(key);
            }
            else
            {
                KeyValuePair<IAccountInfo, IRdClient> client;
                if (Clients.TryGetValue(key.Client, out client))
                {
                    Logger.Trace($"-> Start download: before client StartDownload(key:{key}, sender:'{senderEmail}')");

                    var result = client.Value.StartDownload(key.Link,
                                                            senderEmail,
                                                            rate => RdClient_DownloadProcessing(key, rate),
                                                            res => RdClient_DownloadComplete(key, res));

                    // An immediate error is passed through the same completion handler as an
                    // asynchronous result, cast to the content result type. Download listeners
                    // therefore handle both kinds of failure the same way.
                    if (result.IsError())
                    {
                        Logger.Error($"-> Start download: error: {result}");
                        RdClient_DownloadComplete(key, result.Cast<ICryptocontent>());
                    }
                    else
                    {
                        Logger.Trace($"-> Start download: result: {result}");
                        StartDownloadUpdatables(key);
                    }
                }
            }

            Logger.Trace($"-> Start download: complete({key})");
        }

        /// <summary>
        /// Returns null when no client exists for clientKey, so callers must handle null as well as
        /// an error result. All three callbacks carry clientKey, so RdClient_UploadLinkObtained,
        /// RdClient_UploadProcessing and RdClient_UploadComplete notify only the upload listeners
        /// for that client.
        /// </summary>
        internal IResult<int> StartUpload(ClientKey clientKey, string filePath, IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions)
        {
            IResult<int> result = null;

            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(clientKey, out client))
            {
                result = client.Value.StartUpload(filePath, addresses, restrictions,
                                                    (id, res) => RdClient_UploadLinkObtained(clientKey, id, res),
                                                    (link, ups) => RdClient_UploadProcessing(clientKey, link, ups),
                                                    (link, res) => RdClient_UploadComplete(clientKey, link, res));

                Logger.Trace($"-> Started Upload(filePath:'{filePath}', addresses:{addresses.AsString()}) > {result}");
            }
            return result;
        }

        /// <summary>
        /// Works like the file-path overload but uploads an in-memory byte array. Only the array
        /// length is logged, not the content.
        /// </summary>
        internal IResult<int> StartUpload(ClientKey clientKey, byte[] content, IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions)
        {
            IResult<int> result = null;

            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(clientKey, out client))
            {
                result = client.Value.StartUpload(content, addresses, restrictions,
                                                    (id, res) => RdClient_UploadLinkObtained(clientKey, id, res),
                                                    (id, ups) => RdClient_UploadProcessing(clientKey, id, ups),
                                                    (id, res) => RdClient_UploadComplete(clientKey, id, res));
                Logger.Trace($"-> Started Upload(content[{content.LongLength}], addresses:{addresses.AsString()}) > {result}");
            }

            return result;
        }

        /// <summary>
        /// Returns null when no client matches. The returned result only reports whether the
        /// request started; the status itself arrives later through getResourceStatusResult.
        /// </summary>
        internal IResult GetResourceStatus(ResourceKey resourceKey, OperationResultHandler<ResourceStatusInfo> getResourceStatusResult)
        {
            IResult result = null;

            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(resourceKey.Client, out client))
            {
                result = client.Value.GetResourceStatus(resourceKey.Link, getResourceStatusResult);
                Logger.Trace($"-> Start GetResourceState({resourceKey.Link}) > {result}");
            }

            return result;
        }

        /// <summary>
        /// The result is only logged and never returned. An unknown client is ignored without any
        /// error.
        /// </summary>
        internal void StartSetRead(ResourceKey resourceKey)
        {
            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(resourceKey.Client, out client))
            {
                var result = client.Value.SetRead(resourceKey.Link);
                Logger.Trace($"-> Started SetRead({resourceKey}) > {result}");
            }
        }

        /// <summary>
        /// Completion is reported through recallComplete. If no client matches the key, the handler
        /// is never called.
        /// </summary>
        internal void StartRecall(ResourceKey resourceKey, OperationResultHandler recallComplete)
        {
            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(resourceKey.Client, out client))
            {
                var result = client.Value.StartRecall(resourceKey.Link, recallComplete);
                Logger.Trace($"-> Started Recall({resourceKey}) > {result}");
            }
        }

        /// <summary>
        /// Same as the overload above, except that recallDelayed is passed to the client together
        /// with the link. The callback is likewise never called for an unknown client.
        /// </summary>
        internal void StartRecall(ResourceKey resourceKey, DateTime recallDelayed, OperationResultHandler recallComplete)
        {
            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(resourceKey.Client, out client))
            {
                var result = client.Value.StartRecall(resourceKey.Link, recallDelayed, recallComplete);
                Logger.Trace($"-> Started Recall({resourceKey}, delay:{recallDelayed}) > {result}");
            }
        }

        /// <summary>
        /// Results come back through RdClient_DeliveryInfosResult, which tags them with the link
        /// and notifies every delivery-infos listener, without filtering by client.
        /// </summary>
        internal void StartDeliveryInfosGet(ResourceKey resourceKey)
        {
            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(resourceKey.Client, out client))
            {
                var result = client.Value.StartResourceInfoGet(resourceKey.Link, res => RdClient_DeliveryInfosResult(resourceKey.Link, res));

                Logger.Trace($"-> Started ResourceInfoGet({resourceKey}) > {result}");
            }
        }
        #endregion

        #region Settings

        /// <summary>
        /// Called from Initialize before the controls and data are set up, so FilesHelper already
        /// knows the product name and the log targets are reconfigured before later code writes to
        /// the log.
        /// </summary>
        void LoadSettings()
        {
            FilesHelper.ProductName = ProductName;
            ClientFactory.ReconfigLogTargets();
        }

        /// <summary>
        /// Does nothing once isClosing is set. Otherwise the client manager saves its own settings,
        /// then the account info of every client in Clients is serialized to XML and stored in
        /// RegisteredAccountsXmlSerialized, which ParseClients reads at the next start. Reading
        /// ClientsManager here throws if the manager could not be created.
        /// </summary>
        void SaveSettings()
        {
            if(isClosing)
            {
                return;
            }

            Logger.Info("Save settings");

            ClientsManager.SaveSettings();

            var infos = Clients.Values.Select(v => v.Key).ToList();
            Properties.Settings.Default.RegisteredAccountsXmlSerialized = AccountInfoHelper.XmlSerialize(infos);
            Properties.Settings.Default.Save();
        }

        #endregion Settings


        /// <summary>
        /// Does nothing for an account that has no client. SetPassword is called on the stored
        /// info-and-client pair.
        /// </summary>
        internal void CheckSavingPassword(IAccountInfo info, string password)
        {
            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(info.GetKey(), out client))
            {
                client.SetPassword(password);
            }
        }

        #region Idle waiting

        /// <summary>
        /// A value of zero or below stops any running timer. For example, 2.5 minutes becomes 150 seconds.
        /// Any fraction of a second left after the multiplication is cut off by the int cast.
        /// </summary>
        private void EnableIdleWaiting()
        {
            decimal min = Properties.Settings.Default.IdleDurationForLockInMinutes;
            if(min > decimal.Zero)
            {
                decimal sec = min * 60;
                StartIdleWaiting((int)sec);
            }
            else
            {
                StopIdleWaiting();
            }
        }

        private void StartIdleWaiting(int periodSeconds)
        {
            // Any running timer is stopped first, so at most one IdleTimer exists at a time. When
            // it expires, AccountsDropEntered logs out the active clients.
            StopIdleWaiting();

            idleTimer = new IdleTimer();
            idleTimer.TimoutExpired += idleTimer_TimoutExpired;
            idleTimer.StartIdleWaiting(new TimeSpan(0, 0, periodSeconds));

            Logger.Info($"IdleTimer.Start({periodSeconds})");
        }

        private void StopIdleWaiting()
        {
            // Does nothing when no timer exists. The handler is removed before Dispose, so an
            // expiry that comes late does not log everyone out.
            if(idleTimer != null)
            { 
                idleTimer.TimoutExpired -= idleTimer_TimoutExpired;
                idleTimer.Dispose();
                idleTimer = null;

                Logger.Info("IdleTimer.Stop()");
            }
        }

        private void idleTimer_TimoutExpired(object sender, System.EventArgs e)
        {
            // Idle expiry is handled as a drop of all accounts. The timer is stopped inside, and
            // it starts again when a client returns to osIdle.
            AccountsDropEntered();
        }
        #endregion

        private void RegistryMonitor_Error(object sender, System.IO.ErrorEventArgs e)
        {
            // Errors from either registry watcher are only logged. The watcher object is kept.
            Logger.Error(e.GetException());
        }

        private void ThemeWatcher_Changed(object sender, System.EventArgs e)
        {
            // Only increments a counter atomically. EventHandleTimer_Tick resets it with
            // Interlocked.Exchange and applies the theme once, however many changes came in
            // between. For example, three registry changes before a tick lead to one
            // UpdateThemeBackgrounds call.
            Interlocked.Increment(ref isThemeChanged);
        }

        private void OutlookAccountsWatcher_Changed(object sender, System.EventArgs e)
        {
            // Clearing under lockOutlookAccounts makes the getter reload from the registry on its
            // next access.
            lock (lockOutlookAccounts)
            {
                outlookAccounts = null;
            }
        }


        #region Wrappers

        private void Explorers_NewExplorer(Explorer explorer)
        {
            // Only constructs an ExplorerWrapper for each new explorer. No reference to it is kept
            // here.
            new ExplorerWrapper(explorer);
        }

        /// <summary>
        /// Outlook calls this for every item it loads. Only mail items get a MailItemWrapper, and
        /// any exception is logged so item loading is not interrupted.
        /// </summary>
        void Application_ItemLoadHandler(object item)
        {
            try
            {
                var mailitem = item as MailItem;

                if (mailitem != null)
                {
                    new MailItemWrapper(mailitem);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }


        private void Inspectors_NewInspector(Inspector inspector)
        {
            // The whole handler is timed by CodeDurationCalc under the given operation name.
            using (CodeDurationCalc.CreateOperationCalc("ThisAddIn_NewInspector"))
            {
                var mailItem = inspector.CurrentItem as MailItem;
                // Only unsent, non-secure mail gets a compose controller. Sent or already secured
                // items are left to other code.
                if ((mailItem != null) && !mailItem.Sent && !mailItem.CheckSecure())
                {

                    var view = EmailComposeController.Find(mailItem);
                    // A new controller is created when none exists for the mail, or when the
                    // existing one is bound to a different window. A controller found without a
                    // window is bound to this inspector. A controller already bound to this same
                    // inspector is left as it is.
                    if ((view == null) || ((view.Window != null) && !view.Window.Equals(inspector)))
                    {
                        view = EmailComposeController.Create(mailItem);
                        view.Init(inspector);
                    }
                    else if ((view != null) && (view.Window == null))
                    { 
                        view.Init(inspector);
                    }
                }
            }
        }
        #endregion


        #region Panels
        /// <summary>
        /// Настройки
        /// </summary>
        internal void ShowSettingsPane()
        {
            // Current values are packed into one tuple in the order ShowContentInstantly, idle
            // minutes, security mode, auto-download limit and localization. This order must match
            // the type argument of SpSettings. Each change event from the pane saves its value at
            // once through the handlers below.
            Logger.Info("Show pane: Settings");

            var idleDurationForLockInMinutes = Properties.Settings.Default.IdleDurationForLockInMinutes;
            var defaultSecurityMode = Properties.Settings.Default.DefaultSecurityMode;
            var autodownload = Properties.Settings.Default.LimitMb_Autodownload;
            var localization = Properties.Settings.Default.Localization;

            var init = new Tuple<bool, decimal, SecureModeEnum, decimal, string>(GetShowContentInstantly, idleDurationForLockInMinutes, defaultSecurityMode, autodownload, localization);

            var paneSettings = Globals.ThisAddIn.PaneManager.ShowPane<SpSettings, Tuple<bool, decimal, SecureModeEnum, decimal, string>>(init);

            paneSettings.ShowContentInstantlyChanged       += Setting_ShowContentInstantlyChanged;
            paneSettings.AutodownloadChanged               += Setting_AutodownloadChanged;
            paneSettings.DefaultSecurityModeChanged        += SettingsPane_DefaultSecurityModeChanged;
            paneSettings.IdleDurationForLockChanged        += SettingsPane_IdleDurationForLockChanged;
            paneSettings.LocalizationChanged               += SettingsPane_LocalizationChanged;
        }


        /// <summary>
        /// An empty culture name means "use the default". In that case null is passed on, and
        /// ChangeLocalization falls back to the Office UI language. For example, the invariant
        /// culture has an empty Name and so selects the default.
        /// </summary>
        void SettingsPane_LocalizationChanged(object sender, EventArgs<CultureInfo> e)
        {
            Logger.Info($"Setting: LocalizationChanged({e.Value})");

            var cultureName = e.Value.Name;
            Properties.Settings.Default.Localization = cultureName;
            Properties.Settings.Default.Save();

            var isDefault = String.IsNullOrEmpty(cultureName);
            var culture = isDefault ? null : e.Value;

            Logger.Info($"ReloadLocalization({culture}){((isDefault)?" (default)":"")}");
            ChangeLocalization(culture);
        }

        void  SettingsPane_IdleDurationForLockChanged(object sender, EventArgs<decimal> e)
        {
            // The value is stored in minutes as a decimal. EnableIdleWaiting converts it to
            // seconds.
            Logger.Info($"Settings: IdleDurationForLockInMinutes={e.Value}");

            Properties.Settings.Default.IdleDurationForLockInMinutes = e.Value;
            Properties.Settings.Default.Save();
            // The idle timer is restarted with the new duration. A value of zero or below stops
            // it.
            EnableIdleWaiting();
        }

        void SettingsPane_DefaultSecurityModeChanged(object sender, EventArgs<SecureModeEnum> e)
        {
            Logger.Info($"Settings: DefaultSecurityMode={e.Value}");

            Properties.Settings.Default.DefaultSecurityMode = e.Value;
            Properties.Settings.Default.Save();
        }

        void Setting_ShowContentInstantlyChanged(object sender, EventArgs<bool> e)
        {
            Logger.Info($"Settings: ShowContentInstantly={e.Value}");

            // GetShowContentInstantly reads this setting on every call, so the new value applies
            // from the next secure-state check.
            Properties.Settings.Default.ShowContentInstantly = e.Value;
            Properties.Settings.Default.Save();
        }

        void Setting_AutodownloadChanged(object sender, EventArgs<decimal> e)
        {
            Logger.Info($"Settings: Autodownload={e.Value}");

            // Only the setting is stored and saved here. No running download is affected by this
            // handler.
            Properties.Settings.Default.LimitMb_Autodownload = e.Value;
            Properties.Settings.Default.Save();
        }

        //Открыть страницу с обратной свзялью
        void OpenFeedbackPage()
        {
            // Process.Start with a web address opens it with the system's default handler. The
            // address comes from the resources, and the same pattern is used for support and help.
            var webPageAddress = Properties.Resources.Web_Feedback;

            System.Diagnostics.Process.Start(webPageAddress);
            Logger.Trace($"Open_Feedback('{webPageAddress}')");
        }

        //Открыть страницу с поддержкой
        void OpenSupportPage()
        {
            var webPageAddress = Properties.Resources.Web_Support;

            System.Diagnostics.Process.Start(webPageAddress);
            Logger.Trace($"Open_Support('{webPageAddress}')");
        }

        //Открыть справку
        void OpenHelpPage()
        {
            var webPageAddress = Properties.Resources.Web_Help;

            System.Diagnostics.Process.Start(webPageAddress);
            Logger.Trace($"Open_Help('{webPageAddress}')");
        }

        void ComposingSecureBarClick(bool pressed)
        {
            // The controller is looked up when the queued action runs, not at click time. If the
            // active window changed in between, the new window's compose controller receives the
            // state, or nothing happens when there is none.
            var composeController = GetActiveComposeController();
            composeController?.SecureBarClick(pressed);
        }

        void ViewDetailsBarClick(bool pressed)
        {
            // Like ComposingSecureBarClick, the view controller is chosen when the queued action
            // runs. With no active view controller the click has no effect.
            var viewController = GetActiveViewController();
            viewController?.SetDetailsVisibled(pressed);
        }


        void ChangeLocalization(CultureInfo newCulture)
        {
            // Order: thread cultures, then settings and resources through SettingsManager, then
            // each task pane control, each ILocalizable listener, the ribbons of tracked explorers
            // and open inspectors, and finally the add-in ribbon. newCulture may stay null through
            // these calls; only the thread cultures replace null with DefaultCulture.
            using (CodeDurationCalc.CreateOperationCalc("ThisAddIn_ChangeLocalization"))
            {
                Thread.CurrentThread.CurrentCulture = newCulture ?? DefaultCulture;
                Thread.CurrentThread.CurrentUICulture = newCulture ?? DefaultCulture;

                SettingsManager.InitSettings(Properties.Settings.Default, Properties.Resources.ResourceManager, newCulture);

                // по всем спанелям сменить культуру (нужно обрабатывать culture в Controls)
                if (CustomTaskPanes != null)
                {
                    // ToList copies the pane collection before the loop, so a pane that changes
                    // the collection while switching culture does not break the iteration.
                    foreach (var pane in CustomTaskPanes.ToList())
                    {
                        (pane.Control as Control).ChangeCulture(newCulture);
                    }
                }

                // тут все что не является спанелью но может переписываться
                ApplyOnlyForTypes<ILocalizable>(loc => loc.ChangeCulture(newCulture));

                // Explorer ribbons come from the tracked explorers field, while inspectors are
                // enumerated live from Application.Inspectors.
                if (Application != null)
                {
                    // по всем explorer-ам
                    foreach (Explorer ex in explorers)
                    {
                        ex.ChangeRibbonCulture(newCulture);
                    }


                    // по всем inspector-ам
                    foreach (Inspector ins in Application.Inspectors)
                    {
                        ins.ChangeRibbonCulture(newCulture);
                    }
                }

                // риббон отоборажается всегда и в один момент времени - один
                if (ribbon != null)
                {
                    new[] { ribbon }.ChangeCulture(newCulture);
                }
            }
        }

        #endregion


        #region Clients

        /// <summary>
        /// Найти зарегистрированный или соединенный клиент по имени ящика.
        /// </summary>
        /// <param name="accountName">EMail адрес ящика</param>
        /// <param name="isConnected">Флаг - соединен</param>
        /// <param name="isRegistered">Флаг - зарегистрирован</param>
        internal IAccountInfo GetAccount(EmailAddress accountName, bool isConnected = false, bool isRegistered = false)
        {
            // Scans the clients for this address. With isConnected false, the first match is
            // returned, but it is skipped when isRegistered asks for a registered client. With
            // isConnected true, only an idle client counts and isRegistered is ignored. If nothing
            // matches and neither flag is set, a logged-off, unregistered placeholder is returned
            // instead of null, so GetAccount(address) never returns null.
            foreach (var client in Clients.Values.Where(c => c.Key.Account == accountName))
            {
                if (!isConnected)
                {
                    if (isRegistered && client.Value.RegisterState != RegistrationStatusEnum.rsRegister)
                    {
                        continue;
                    }

                    return client.Key;
                }

                if (client.Value.State == ClientStateEnum.osIdle)
                {
                    return client.Key;
                }
            }

            return (isConnected || isRegistered) ? null : new AccountInfoHelper { Account = accountName, ClientState = ClientStateEnum.osLogoff, RegisterState = RegistrationStatusEnum.rsUnregister };
        }

        /// <summary>
        /// Найти зарегистрированный или соединенный клиент по имени ящика и имени компании
        /// </summary>
        /// <param name="companyName">Имя компании</param>
        /// <param name="accountName">EMail адрес ящика</param>
        /// <param name="connected">Флаг - соединен</param>
        /// <param name="registered">Флаг - зарегистрирован</param>
        internal IAccountInfo GetAccount(string companyName, EmailAddress accountName, bool connected = false, bool registered = false)
        {
            // An empty address gives null before anything else, even when both flags are clear. A
            // missing company name throws instead.
            if (accountName == EmailAddress.Empty)
            {
                return null;
            }

            if (companyName == null)
            {
                throw new ArgumentNullException("companyName", "companyName can not be null");
            }

            // The key identifies at most one client. Unlike the address-only overload, a client
            // that fails the registered test makes the method return null at once. The placeholder
            // built at the end sets only account and company, not the client or registration
            // state.
            var key = new ClientKey(companyName, accountName);
            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(key, out client))
            {
                if (!connected)
                {
                    if (registered && client.Value.RegisterState != RegistrationStatusEnum.rsRegister)
                    {
                        return null;
                    }

                    return client.Key;
                }

                if (client.Value.State == ClientStateEnum.osIdle)
                {
                    return client.Key;
                }
            }

            return (connected || registered) ? null : new AccountInfoHelper { Account = accountName, Company = companyName };
        }


        /// <summary>
        /// Найти ящик по содержимоу письма, умеет отличать входящие и исходящие письма
        /// </summary>
        /// <param name="mailItem">письмо</param>
        /// <param name="connected">Флаг - соединен</param>
        /// <param name="registered">Флаг - зарегистрирован</param>
        internal IAccountInfo GetAccount(MailItem mailItem, bool connected = false,  bool registered = false)
        {
            // Non-secure mail gives null. The company is read from the mail, and the account
            // address is picked with OutlookAccounts, which may read the registry on first use and
            // throws if that read fails.
            if (!mailItem.CheckSecure())
            {
                return null;
            }

            var company = mailItem.GetPridetiaCompany();
            EmailAddress accountEmail = mailItem.GetAccountAddress(OutlookAccounts);

            return GetAccount(company, accountEmail, connected, registered);
        }
        #endregion

        #region Accounts
        internal void ShowAccountsPane()
        {
            Logger.Info("Show pane: Accounts");

            // The account infos are copied now. The delegate below passes this copy to the pane
            // and attaches its event handlers when PaneManager runs it.
            var infos = Clients.Values.Select(v => v.Key).ToList();

            Action<IInitablePane> initialisation = initable =>
                {
                    ((IInitablePane<IEnumerable<IAccountInfo>>)initable).Init(infos);
                    var accounts = ((SpAccounts)initable);

                    accounts.AddAccountClick += AccountsPane_AddAccount;
                    accounts.Registration += AccountDetailsPane_Registration;
                    accounts.ShowDetails += AccountsPane_ShowDetails;
                    accounts.Disconnect += AccountDetailsPane_Disconnect;
                    accounts.Connect += AccountDetailsPane_Connect;
                };

            PaneManager.ShowPane<SpAccounts>(initialisation);
        }

        private void AccountsPane_AddAccount(object sender, System.EventArgs e)
        {
            // A null info makes RegisterAndAddAccount start a completely new registration, without
            // releasing an existing client.
            IAccountInfo info = null;

            RegisterAndAddAccount(ref info);
        }

        /// <summary>
        /// If info names an existing client, that client is released before the dialog opens, so
        /// the registration can rebuild it. A cancelled dialog attaches a new client for that
        /// account and returns false.
        /// </summary>
        internal bool RegisterAndAddAccount(ref IAccountInfo info)
        {
            try
            {
                KeyValuePair<IAccountInfo, IRdClient> clientValue;
                using (IRegistration registration = new RegistrationHelper())
                {
                    registration.SetAvailableAccounts(OutlookAccounts);

                    IAccountInfo releasedInfo = null;
                    if (info != null)
                    {
                        if (Clients.TryGetValue(info.GetKey(), out clientValue))
                        {
                            ReleaseClient(clientValue.Value);
                            releasedInfo = clientValue.Key;
                        }

                        registration.Init(info);
                    }

                    using (RegistrationForm regForm = new RegistrationForm(registration))
                    {
                        // The dialog uses the mean of the horizontal and vertical scaling factors.
                        regForm.ScaleFactor = (ScalingFactor.X + ScalingFactor.Y) / 2;
                        if (DialogResult.OK != regForm.ShowDialog())
                        {
                            Logger.Info("RegisterAndAddAccount(..) => Cancelled");
                            if (releasedInfo != null)
                            {
                                RestoreClient(releasedInfo);
                            }
                            return false;
                        }

                        // The client value is taken from the registration helper inside the using
                        // blocks, before the helper is disposed.
                        clientValue = registration.WithdrawClientValue();
                    }
                }

                // AddAccount attaches the client, updates the accounts pane and listeners, and
                // saves settings.
                AddAccount(clientValue);


                // A placeholder AccountInfoHelper passed in is updated in place, so other code
                // holding that same object sees the new account. Any other info reference is
                // replaced by the new account info through the ref parameter.
                var helper = info as AccountInfoHelper;
                if (helper != null)
                {
                    helper.Reinit(clientValue.Key);
                }
                else
                {
                    info = clientValue.Key;
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception from the dialog or the registration is logged and reported as
                // false to the caller.
                Logger.Error(e);
                return false;
            }
        }

        private void RestoreClient(IAccountInfo info)
        {
            // The old entry is removed first, so AttachClient adds the new client instead of
            // releasing the already disposed one a second time. If the manager cannot create the
            // client, the account stays out of Clients.
            var key = info.GetKey();
            Clients.Remove(key);

            var result = ClientsManager.CreateClient(key);
            if (!result.IsError())
            {
                AttachClient(Clients, key, new KeyValuePair<IAccountInfo, IRdClient>(info, result.Value));
            }
        }

        /// <summary>
        /// Works like the info-based overload but takes a ClientKey. A cancelled dialog here does
        /// not restore a released client, and on success info is always replaced by the new account
        /// info.
        /// </summary>
        internal bool RegisterAndAddAccount(ClientKey key, ref IAccountInfo info)
        {
            try
            {
                KeyValuePair<IAccountInfo, IRdClient> clientValue;
                using (IRegistration registration = new RegistrationHelper())
                {
                    registration.SetAvailableAccounts(OutlookAccounts);
                    // An empty key starts a new registration without releasing anything or
                    // preloading the dialog.
                    if (key.IsEmpty == false)
                    {
                        if (Clients.TryGetValue(key, out clientValue))
                        {
                            ReleaseClient(clientValue.Value);
                        }

                        registration.Init(key);
                    }

                    using (RegistrationForm regForm = new RegistrationForm(registration))
                    {
                        regForm.ScaleFactor = (ScalingFactor.X + ScalingFactor.Y) / 2;
                        if (DialogResult.OK != regForm.ShowDialog())
                        {
                            Logger.Info("RegisterAndAddAccount(..) => Cancelled");
                            return false;
                        }

                        clientValue = registration.WithdrawClientValue();
                    }
                }

                AddAccount(clientValue);

                info = clientValue.Key;

                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// The dictionary key comes from the client, not from the info. Steps: attach (releasing
        /// and replacing any older client under the same key), add a box to the accounts pane if it
        /// is open, notify listeners of the new state, then save the list of accounts.
        /// </summary>
        internal void AddAccount(KeyValuePair<IAccountInfo, IRdClient> value)
        {
            var key = value.Value.Key;
            var info = value.Key;

            AttachClient(Clients, key, value);

            var paneAccounts = Globals.ThisAddIn.PaneManager.SearchTaskPane<SpAccounts>();
            paneAccounts?.AddAccountBox(info);
            StateChangedUpdatables(info);

            SaveSettings();

        }
        #endregion

        #region Account pane

        private void AccountsPane_ShowDetails(object sender, EventArgs<IAccountInfo> e)
        {
            var info = e.Value;

            // The details pane opens as the next pane after the sender's index. Connect,
            // registration, password change, disconnect and delete events from it go to the
            // handlers below.
            var index = ((IIndexedPane)sender).Index;

            Logger.Info($"Show pane: Account details({info.AsString()}, sentIndex={index})");

            var paneAccounts = PaneManager.ShowNextPane<SpAccountDetails, IAccountInfo>(info, index);

            paneAccounts.Connect += AccountDetailsPane_Connect;
            paneAccounts.Registration += AccountDetailsPane_Registration;
            paneAccounts.ChangePassword += AccountDetailsPane_ChangePassword;
            paneAccounts.Disconnect += AccountDetailsPane_Disconnect;
            paneAccounts.Delete += AccountDetailsPane_Delete;
        }

        private void AccountDetailsPane_Registration(object sender, EventArgs<IAccountInfo> e)
        {
            // The sending pane is closed before the modal registration dialog opens.
            PaneManager.ClosePane((IBasePane)(IIndexedPane)sender);
            var info = e.Value;
            RegisterAndAddAccount(ref info);
        }

        private void AccountDetailsPane_Connect(object sender, EventArgs<IAccountInfo> e)
        {
            // The sender's index makes Connect open, or reuse, the connect pane chained after this
            // pane.
            Connect(e.Value, ((IIndexedPane)sender).Index);
        }

        private void AccountsDropEntered()
        {
            // The idle timer is stopped first. StateChangedUpdatables starts a new one when a
            // client reaches osIdle again.
            StopIdleWaiting();

            // Logs out every client whose state lies strictly between osLogoff and osTerminated in
            // enum order. ToList copies the selection, so state changes raised by Logout do not
            // disturb the loop.
            Clients.Values
                    .Where(c => (c.Value.State > ClientStateEnum.osLogoff) &&
                                (c.Value.State < ClientStateEnum.osTerminated))
                    .ToList()
                    .ForEach(c =>c.Value.Logout(null));
        }

        private void ConnectPane_Restore(object sender, EventArgs<IAccountInfo> e)
        {
            var accountInfo = e.Value;
            var sendIndex = ((IIndexedPane)sender).Index;
            // Queued through StartAsync like the ribbon actions. The account and the sender's
            // index are captured for the queued call.
            StartAsync(GetActiveViewController(), () => ShowAccountRestorePane(accountInfo, sendIndex));
        }

        private void ShowAccountRestorePane(IAccountInfo info, int sentIndex)
        {
            Logger.Info($"Show pane: Account Restore ({info.AsString()}, sentIndex={sentIndex})");
            PaneManager.ShowNextPane<SpAccountResetPassword, IAccountInfo>(info, sentIndex);
        }

        private void AccountDetailsPane_ChangePassword(object sender, EventArgs<IAccountInfo> e)
        {
            var accountDetails = (SpAccountDetails)sender;
            // The password pane opens after the details pane that raised the event.
            PaneManager.ShowNextPane<SpAccountChangePassword, IAccountInfo>(e.Value, accountDetails);
        }

        private void AccountDetailsPane_Disconnect(object sender, EventArgs<IAccountInfo> e)
        {
            Disconnect(e.Value);
        }

        private void AccountDetailsPane_Delete(object sender, EventArgs<IAccountInfo> e)
        {
            var accountDetails = (SpAccountDetails)sender;
            RemoveAccount(e.Value, accountDetails.Index);
        }

        /// <summary>
        /// Order: detach (which releases the client and disposes its content managers and
        /// delivery-info controllers), delete its cache, save settings so the account is not loaded
        /// again, remove it from the accounts pane, close the details pane, then notify listeners
        /// with account info built for the default client state. Accounts without a client are
        /// ignored.
        /// </summary>
        internal void RemoveAccount(IAccountInfo info, int detailsIndex)
        {
            Logger.Info($"Remove Account({info.AsString()}, {detailsIndex})");

            var key = info.GetKey();
            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(key, out client))
            {
                DetachClient(key);

                ClientsManager.DeleteCache(key);
                SaveSettings();

                var paneAccounts = Globals.ThisAddIn.PaneManager.SearchTaskPane<SpAccounts>();
                paneAccounts?.RemoveAccountBox(info);
                
                PaneManager.ClosePane(detailsIndex);

                info = client.GetAccountInfo(default(ClientStateEnum));
                StateChangedUpdatables(info);
            }         
        }

        internal bool SwitchToPane(IAccountInfo info)
        {
            // Finds a visible pane that compares equal to info through IComparable. Returns false
            // when there is none; otherwise that pane is made visible.
            var pane = (IBasePane)PaneManager.SearchTaskPane<IComparable<IAccountInfo>>(c =>
                                                                        {
                                                                            var basePane = c as IBasePane;
                                                                            return (basePane != null) && basePane.CustomTaskPane.Visible && (c.CompareTo(info) == 0);
                                                                        });

            if (pane == null)
            {
                return false;
            }

            PaneManager.SetVisible(pane);
            return true;
        }

        internal void Connect(IAccountInfo accountInfo, int? sentIndex = null)
        {
            // With sentIndex, the connect pane is matched by the index of the pane that opened it;
            // without it, any connect pane is used.
            var paneConnect = (sentIndex == null) ?
                                PaneManager.SearchTaskPane<SpAccountConnect>() :
                                PaneManager.SearchTaskPane<SpAccountConnect>(p => p.PrevIndex == sentIndex);

            // A new pane opens on its own or after the sender, and only then gets the Restore
            // handler, so each pane has the handler attached once. A reused pane has its child
            // panes closed, is re-initialised with the new account and made visible.
            if (paneConnect == null)
            {
                paneConnect = (sentIndex == null) ? 
                    PaneManager.ShowPane<SpAccountConnect, IAccountInfo>(accountInfo) : 
                    PaneManager.ShowNextPane<SpAccountConnect, IAccountInfo>(accountInfo, sentIndex.Value);

                paneConnect.Restore += ConnectPane_Restore;
            }
            else
            {
                PaneManager.CloseChilds(paneConnect);
                paneConnect.Init(accountInfo);
                PaneManager.SetVisible(paneConnect);
            }
        }

        void Disconnect(IAccountInfo info)
        {
            Logger.Info($"Logout: Account({info.AsString()})");

            KeyValuePair<IAccountInfo, IRdClient> clientValue;
            if (Clients.TryGetValue(info.GetKey(), out clientValue))
            {
                // Logout is called with null. An account without a client is only logged.
                clientValue.Value.Logout(null);
            }
        }

        internal void StartUserSet(IAccountInfo info, string login, string phone, OperationResultHandler<UserSetResultEnum> operationResult)
        {
            Logger.Info($"> StartUserSet({info.AsString()}, user:{login})");

            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(info.GetKey(), out client))
            {
                // operationResult is wrapped so the answer is logged first. If no client matches,
                // operationResult is never called.
                client.Value.StartUserSet(login, phone, r =>
                                            {
                                                Logger.Info($"< EndUserSet({r})");
                                                operationResult(r);
                                            });
            }
        }

        internal void StartUserCheck(IAccountInfo info, string user, OperationResultHandler<UserCheckResultEnum> userCheckResult)
        {
            Logger.Info($"> StartUserCheck({info.AsString()}, user:{user})");

            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(info.GetKey(), out client))
            {
                // Same pattern as StartUserSet: the answer is logged, then userCheckResult
                // receives it. Unknown accounts never get a callback.
                client.Value.StartUserCheck(user, r =>
                                        {
                                            Logger.Info($"< EndUserCheck({r})");
                                            userCheckResult(r);
                                        });
            }
        }

        internal IEnumerable<ICountryPhoneCode> GetSupportedCountries(IAccountInfo info)
        {
            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(info.GetKey(), out client))
            {
                // Returns null when the account has no client.
                return client.Value.SupportedCountries;
            }

            return null;
        }

        #endregion

        #region Wrappers interface
        internal void AddWrapper(IDisposable wrapper)
        {
            // ItemWrappers itself is the lock object for every access to the list in this region.
            lock (ItemWrappers)
            {
                ItemWrappers.Add(wrapper);
            }
        }

        internal bool RemoveWrapper(IDisposable wrapper)
        {
            lock (ItemWrappers)
            {
                return ItemWrappers.Remove(wrapper);
            }
        }

        List<T> GetWrappersList<T>() where T : IDisposable
        {
            List<T> variab = null;

            // Returns a filtered copy taken under the lock. Callers can iterate or run actions
            // without holding the lock, and wrappers can add or remove themselves in the meantime.
            lock (ItemWrappers)
            {
                variab = ItemWrappers.OfType<T>()
                                     .ToList();
            }

            return variab;
        }

        void ApplyForWrappers<T>(Action<T> action) where T : IDisposable
        {
            // Runs the action on that copy, so an action that removes its own wrapper does not
            // disturb the loop.
            GetWrappersList<T>().ForEach(arg => action(arg));
        }

        /// <summary>
        /// Returns the first wrapper of type T that passes condition, or the first of that type
        /// when condition is null. Returns default (null for classes) when none matches.
        /// </summary>
        internal T GetWrapper<T>(Func<T, bool> condition = null) where T : IDisposable
        {
            List<T> variab = GetWrappersList<T>();

            if (condition != null)
            {
                return variab.FirstOrDefault(f => condition(f));
            }

            return variab.FirstOrDefault();
        }

        internal MailItemWrapper GetItemWrapper(MailItem mailItem)
        {
            return GetWrapper<MailItemWrapper>(w => w.CompareMailItem(mailItem));
        }




        #endregion Wrappers


        #region CurrentAccountInfo
        internal void UpdateCurrentAccountInfo(EmailAddress accountName)
        {
            lock (lockCurrentAccountInfo)
            {
                // Uses the address-only GetAccount with no flags. An unknown address therefore
                // stores a placeholder rather than null.
                currentAccountInfo = Globals.ThisAddIn.GetAccount(accountName);
            }
        }
        #endregion CurrentAccountInfo

        #region StealthlinkAction




        internal bool CheckShowPridetiaPane(MailItem mailItem, out StealthLink link)
        {
            // Only sent mail qualifies. The result is true when the stealth link is valid and
            // names a company that is not blank, and link is default otherwise.
            if ((mailItem == null) || !mailItem.Sent)
            {
                link = default(StealthLink);
                return false;
            }

            link = mailItem.GetStealthLink();
            return link.IsValid && !String.IsNullOrWhiteSpace(link.GetPridetiaCompany());
        }
        #endregion StealthlinkAction



        /// <summary>
        ///     Выводит форму "О программе"
        /// </summary>
        internal void ShowAboutPane()
        {
            Logger.Info($"Show pane: About");
            PaneManager.ShowPane<SpAbout>();
        }


        #region Helping methods

        private void LeaveActiveSecuredEmail()
        {
            // For each explorer, only the first selected item is checked. Selection is 1-based in
            // the Outlook object model, so index 1 is the first item.
            foreach (Explorer explorer in Application.Explorers.ComLinq<Explorer>())
            {
                using (var selection = explorer.Selection.WithComCleanup())
                {
                    if ((selection.Resource == null) || (selection.Resource.Count == 0))
                    {
                        continue;
                    }

                    using (var mailItem = (selection.Resource[1] as MailItem).WithComCleanup())
                    {
                        if (mailItem.Resource == null)
                        {
                            continue;
                        }

                        var link = mailItem.Resource.GetStealthLink();
                        if (!link.IsValid)
                        {
                            continue;
                        }

                        // For a mail with a valid stealth link, the explorer is switched to the
                        // top folder of the mail's folder tree. This moves the view away from the
                        // secure message.
                        MAPIFolder parentFolder = mailItem.Resource.Parent as MAPIFolder;

                        // Walks up Parent until it is no longer a folder; the last folder reached
                        // is the root of the store.
                        while (true)
                        {
                            var folderParent = parentFolder.Parent as MAPIFolder;
                            if (folderParent == null)
                            {
                                break;
                            }

                            parentFolder = folderParent;
                        }

                        explorer.CurrentFolder = parentFolder;
                    }
                }
            }
        }

        private EmailViewController GetActiveViewController()
        {
            // ActiveWindow returns an explorer or an inspector. Because window is dynamic, the
            // controller lookup call is bound at run time.
            dynamic window = Application.ActiveWindow();
            return (window == null) ? null : EmailViewController.SearchFirst(window);
        }

        private EmailComposeController GetActiveComposeController()
        {
            dynamic window = Application.ActiveWindow();
            return (window == null) ? null : EmailComposeController.SearchByWindow(window);
        }


        /// <summary>
        /// Checks the explorer first: the first selected item is returned when the current folder
        /// is not the Outbox or cannot be read. Then, for an inspector window, its current item is
        /// returned unless it lies in the Outbox. Returns null for other windows, non-mail items,
        /// or any COM exception. The returned MailItem is not wrapped here; callers wrap it for
        /// cleanup.
        /// </summary>
        private MailItem GetActiveEmail()
        {
            try
            {
                using (var explorer = (this.Application.ActiveWindow() as Explorer).WithComCleanup())
                {
                    using (var folder = (explorer.Resource?.CurrentFolder as Folder).WithComCleanup())
                    using (var selection = explorer.Resource?.Selection.WithComCleanup())
                    {
                        if (((folder?.Resource == null) || !folder.Resource.IsDefaultFolder(OlDefaultFolders.olFolderOutbox)) &&
                            (selection?.Resource != null) && (selection.Resource.Count > 0))
                        {
                            return explorer.Resource.Selection[1] as MailItem;
                        }
                    }
                }

                using (var inspector = (this.Application.ActiveWindow() as Inspector).WithComCleanup())
                {
                    if (inspector.Resource != null)
                    {
                        MailItem mailItem = inspector.Resource.CurrentItem as MailItem;

                        if ((mailItem != null) && !mailItem.IsLocatedIntoDefaultFolder(OlDefaultFolders.olFolderOutbox))
                        {
                            return mailItem;
                        }
                    }
                }
            }
            catch (COMException)
            {
            }

            return null;
        }


        #endregion Helping methods


        #region Other stuff

        private Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> ParseClients(string xmlSerializedClients)
        {
            // Builds a new dictionary rather than writing to Clients, because this runs inside the
            // Clients getter before its field is set. Accounts whose client creation fails or
            // throws are left out without logging. The list of infos is cleared afterwards.
            var newClients = new Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>>();

            List<IAccountInfo> infos = AccountInfoHelper.XmlDeserialize(xmlSerializedClients);
            if ((infos != null) && infos.Any())
            {
                infos.ForEach(info =>
                {
                    try
                    {
                        var key = info.GetKey();
                        var result = ClientsManager.CreateClient(key);

                        if (!result.IsError())
                        {
                            var client = result.Value;
                            AttachClient(newClients, key, new KeyValuePair<IAccountInfo, IRdClient>(info, client));
                        }
                    }
                    catch (Exception)
                    {
                    }
                });

                infos.Clear();
            }

            return newClients;
        }

        private void ReleaseClients()
        {
            // Detaches each client over a copy of the keys, and disposes the manager only if it
            // was created successfully. In all cases Clients is cleared and the manager result is
            // forgotten, so a later ClientsManager access creates a new manager.
            try
            {
                foreach (var key in Clients.Keys.ToList())
                {
                    DetachClient(key);
                }


                if ((managerResult != null) && !managerResult.IsError())
                {
                    ClientsManager.Dispose();
                }
            }
            finally
            {
                Clients.Clear();
                managerResult = null;
            }
        }

        #endregion Other stuff


        #region Updatables

        /// <summary>
        /// The filter runs on each listener of type T while the list is copied. The action then
        /// runs on the copy, so a listener may dispose or remove itself during the loop.
        /// </summary>
        void ApplyOnlyForTypes<T>(Func<T, bool> reason, Action<T> action) where T : class
        {
            UpdatableList.OfType<T>()
                         .Where(a => reason(a))
                         .ToList()
                         .ForEach(arg => action(arg));
        }

        /// <summary>
        /// Same as the filtered overload, for every listener of type T.
        /// </summary>
        void ApplyOnlyForTypes<T>(Action<T> action) where T : class
        {
            UpdatableList.OfType<T>()
                         .ToList()
                         .ForEach(arg => action(arg));
        }

        #endregion Updatables


        /// <summary>
        /// Diagnostic summary of version and collection counts. It is written to the log only when
        /// the event timer catches OutOfMemoryException.
        /// </summary>
        private string GetInfo()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"Version: {Version}");


            sb.AppendLine($"CustomTaskPanes[{CustomTaskPanes.Count}]");

            sb.AppendLine($"Updatables[{UpdatableList.Count}]:");

            sb.AppendLine($"Wrappers[{ItemWrappers.Count}]:");

            sb.AppendLine($"Clients[{Clients.Count}]:");


            sb.AppendLine(DownloadContentManager.GetInfo());

            return sb.ToString();
        }
        #region EventHandlerTimer
        
        /// <summary>
        /// Creates the collections and locks used above. Setting initialization to 1 makes the
        /// first timer tick run Initialization. Globals.Factory is set here because
        /// InitializeControls later uses it to create the task pane collection.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(global::Microsoft.Office.Tools.Outlook.Factory factory, global::System.IServiceProvider serviceProvider) : 
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            this.UpdatableList      = new List<IDisposable>();
            this.ItemWrappers       = new List<IDisposable>();

            lockOutlookAccounts     = new object();
            lockClients             = new object();

            emailHiddenStates       = new HashSet<string>();
            initialization          = 1;

            scheduledAsyncActions   = new ConcurrentQueue<Action>();
            global::Outlook2016AddIn.Globals.Factory = factory;
        }
        
        /// <summary>
        /// The controller is suspended at once and resumed after the queued action runs, even if
        /// the action throws. Actions run in FIFO order, one per timer tick, from
        /// EventHandleTimer_Tick. A null controller is allowed, and the concurrent queue accepts
        /// actions from any thread.
        /// </summary>
        internal void StartAsync(EmailViewController viewController, Action action)
        {
            if (viewController != null)
            {
                viewController.Suspend();
            }

            scheduledAsyncActions.Enqueue(() =>
                                        {
                                            try
                                            {
                                                action();
                                            }
                                            finally
                                            {
                                                viewController?.Resume();
                                            }
                                        });
        }


        void AttachClient(Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> clients, ClientKey key, KeyValuePair<IAccountInfo, IRdClient> client)
        {
            // Under clientAttaching, a client already stored under the key is released (handlers
            // removed and disposed) before being replaced. Each key thus has one live client with
            // one set of handlers. The dictionary is passed in, so ParseClients can fill its new
            // dictionary before Clients exists.
            lock (clientAttaching)
            {
                Logger.Info($"Clients.Add({key})");
                 
                KeyValuePair<IAccountInfo, IRdClient> oldClient;
                if (clients.TryGetValue(key, out oldClient))
                {
                    ReleaseClient(oldClient.Value);
                    clients[key] = client;
                }
                else
                {
                    clients.Add(key, client);
                }

                client.Value.StateChanged += RdClient_StateChanged;
                client.Value.DeliveryUpdate += RdClient_DeliveryUpdate;
                client.Value.ResourceDestroy += RdClient_ResourceDestroy;
            }
        }

        /// <summary>
        /// Removes the entry first, then releases the client. Then every content manager and
        /// delivery-info controller for that client key among the listeners is disposed.
        /// </summary>
        private void DetachClient(ClientKey key)
        {
            KeyValuePair<IAccountInfo, IRdClient> client;
            if (Clients.TryGetValue(key, out client))
            {
                Clients.Remove(key);

                
                ReleaseClient(client.Value);

                // Фоновая загрузка
                ApplyOnlyForTypes<IContentManager>(m => m.ResourceKey.Client == key, m => { m.Dispose(); });
                ApplyOnlyForTypes<IDeliveryInfoController>(di => di.ClientKey == key, di => { di.Dispose(); });

            }
        }

        private void ReleaseClient(IRdClient client)
        {
            // The key is read before Dispose so it can still be logged afterwards.
            var key = client.Key;

            client.StateChanged -= RdClient_StateChanged;
            client.DeliveryUpdate -= RdClient_DeliveryUpdate;
            client.ResourceDestroy -= RdClient_ResourceDestroy;

            client.Dispose();

            Logger.Trace($"Client({key}).Dispose()");
        }

        /// <summary>
        /// Extended event args carry a result, whose message becomes the cause. Events from clients
        /// no longer in Clients are dropped. While the add-in is locked, listeners are not told;
        /// otherwise they receive the updated account info.
        /// </summary>
        private void RdClient_StateChanged(object sender, EventArgs<ClientStateEnum> e)
        {
            IResult result = null;
            string cause = null;

            var reason = e as EventArgs<ClientStateEnum, IResult>;
            if (reason != null)
            {
                result = reason.SecondValue;
                cause = result.GetMessage();
            }

            var client = (IRdClient)sender;
            var key = client.Key;
            var state = e.Value;

            {
                var causeMsg = (result == null) ? "" : (", casue:" + cause);
                Logger.Info($"Client({key}).State_Changed({state}{causeMsg})");
            }

            // коннекты к закрывающемуся просессу не нужны
            KeyValuePair<IAccountInfo, IRdClient> clientValue;
            if (!Clients.TryGetValue(key, out clientValue))
            {
                return;
            }

            var info = clientValue.GetAccountInfo(state, cause);
            // A client that logs off without being registered is removed completely. For example,
            // an unregistered account reaching osLogoff is detached and is no longer in the
            // account list that SaveSettings writes.
            if ((state == ClientStateEnum.osLogoff) && (client.RegisterState != RegistrationStatusEnum.rsRegister))
            {
                DetachClient(key);
                return;
            }

            if (Globals.ThisAddIn.IsAddInLocked)
            {
                return;
            }

            StateChangedUpdatables(info);
        }

        private void RdClient_DownloadProcessing(ResourceKey key, IDownloadProcessing processing)
        {
            Logger.Info($"Resource_DownloadProcessing({key}, processing:{processing})");
            // Progress is logged and sent to every download listener. Listeners pick out their own
            // resource by key.
            ApplyOnlyForTypes<IDownloadListener>(u => u.Downloading(key, processing));
        }

        private void RdClient_DownloadComplete(ResourceKey key, IResult<ICryptocontent> result)
        {
            // On error the log shows the cause; on success it shows the content.
            var strResult = result.IsError() ? 
                                            $", casue:{result.GetMessage()}" : 
                                            $"content:{result.Value}";

            Logger.Info($"Resource_DownloadComplete({key}, {strResult})");
            ApplyOnlyForTypes<IDownloadListener>(u => u.DownloadResult(key, result));
        }

        private void RdClient_UploadLinkObtained(ClientKey client, int requestId, IResult<StealthLink> result)
        {
            // Only upload listeners for the client that made the request are notified. The same
            // filter applies to the progress and completion handlers below.
            ApplyOnlyForTypes<IUploadListener>
            (
                l => l.Client == client,
                l => l.UploadLinkObtained(requestId, result)
            );
        }

        private void RdClient_UploadProcessing(ClientKey client, StealthLink link, IUploadProcessing processing)
        {
            ApplyOnlyForTypes<IUploadListener>
            (
                l => l.Client == client,
                l => l.UploadProcessing(link, processing)
            );
        }

        private void RdClient_UploadComplete(ClientKey client, StealthLink link, IResult result)
        {
            ApplyOnlyForTypes<IUploadListener>
            (
                l => l.Client == client,
                l => l.UploadComplete(link, result)
            );
        }

        private void RdClient_DeliveryInfosResult(StealthLink link, IResult<DeliveryInfos> res)
        {
            // Sent to every delivery-infos listener, without a client filter; listeners match on
            // the link.
            ApplyOnlyForTypes<IDeliveryInfosListener>
            (
                u => u.GetDeliveryInfosResult(link, res)
            );
        }

        private void RdClient_DeliveryUpdate(object sender, EventArgs<StealthLink, DeliveryInfo> e)
        {
            // Unlike the delivery-infos result, updates are filtered by the sending client's key.
            var client = ((IRdClient)sender).Key;

            ApplyOnlyForTypes<IDeliveryInfosListener>
            (
                u => u.ClientKey == client,
                u => u.DeliveryInfoUpdate(e.FirstValue, e.SecondValue)
            );
        }

        private void RdClient_ResourceDestroy(object sender, EventArgs<StealthLink> e)
        {
            // The resource key is built from the sender's client key and the destroyed link, then
            // sent to every destroy listener.
            var key = new ResourceKey(((IRdClient)sender).Key, e.Value);
            ApplyOnlyForTypes<IResourceDestroyListener>
            (
                u => u.Destroy(key)
            );
        }
         
        private void InitEventHandler()
        {
            // Any earlier timer is released first, so only one event loop timer is ever running.
            ReleaseEventHandler();

            // A Windows Forms Timer raises Tick on the UI thread's message loop. Initialization,
            // queued actions and client event dispatch therefore all run on the thread that
            // created the add-in.
            eventHandleTimer = new System.Windows.Forms.Timer();
            eventHandleTimer.Interval = 50;
            eventHandleTimer.Tick += EventHandleTimer_Tick;
            eventHandleTimer.Start();
        }

        private void ReleaseEventHandler()
        {
            if (eventHandleTimer == null)
            {
                return;
            }

            eventHandleTimer.Dispose();
            eventHandleTimer.Tick -= EventHandleTimer_Tick;
            eventHandleTimer = null;
        }

        /// <summary>
        /// The timer is stopped during the handler and restarted in finally. A slow step never
        /// overlaps the next tick, and the interval counts from the end of each step. Each tick
        /// does at most one of: first-time Initialization, one queued action, or one theme update.
        /// Only when none of these applies do compose controllers handle their events and the
        /// client manager dispatch client events.
        /// </summary>
        private void EventHandleTimer_Tick(object sender, System.EventArgs e)
        {
            var timer = sender as System.Windows.Forms.Timer;
            timer?.Stop();

            try
            {
                // Exchange sets the flag to zero and returns the old value, so Initialization runs
                // only on the first tick after the constructor set the flag to 1.
                if (Interlocked.Exchange(ref initialization, 0) != 0)
                {
                    Initialization();
                    return;
                }

                Action action;
                if (scheduledAsyncActions.TryDequeue(out action))
                {
                    // One action per tick. For example, with three actions queued, the next three
                    // ticks each run one, and client events wait until the queue is empty.
                    action();
                    return;
                }

                if (Interlocked.Exchange(ref isThemeChanged, 0) != 0)
                {
                    Properties.Settings.Default.UpdateThemeBackgrounds();
                    return;
                }

                ApplyForWrappers<EmailComposeController>(w => w.HandleEvents());
                // ClientsManager throws if the manager could not be created. The exception is
                // logged below and the timer keeps running.
                ClientsManager.DispatchClientsEvents();
            }
            catch (OutOfMemoryException outOfMemory)
            {
                // Out-of-memory failures are logged with the GetInfo summary, so the log shows the
                // sizes of the panes, listeners, wrappers and clients at that moment.
                Logger.Error(outOfMemory, $"OutOfMemoryException{Environment.NewLine}{GetInfo()}{Environment.NewLine}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                timer?.Start();
            }
        }

        #endregion EventHandlerTimer
    }
}
