/*
 * A partial VSTO add-in class that holds the add-in's shared state and ties together Outlook
 * events, ribbon callbacks, task panes and per-account clients. Properties create the settings,
 * the logger, the client manager and the dictionary of clients lazily. The dictionary is parsed
 * from serialized settings only once the manager exists, and each client is hooked up by
 * AttachClient and unhooked by ReleaseClient. A WinForms timer starts on the first
 * IsClientManagerReady read. It runs the deferred Initialization once, then applies theme changes
 * flagged by a registry watcher, and otherwise pumps compose-window and client events every 50 ms.
 * Client callbacks for downloads, uploads, delivery and state changes go out to the objects in
 * UpdatableList that implement the matching listener interface, while ribbon callbacks work out
 * pressed, visible and enabled states from the active window's mail item or controller.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Helpers;
using ControlsLibrary.Interfaces;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using Outlook2016AddIn.ComExtensions;
using Outlook2016AddIn.ContentManagers;
using Outlook2016AddIn.Controllers;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.OutlookWrappers;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.UI;
using Outlook2016AddIn.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Outlook;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using RegistryWatcher;
using Exception = System.Exception;
using ILogger = ClientTypes.ILogger;
using SettingsManager = Outlook2016AddIn.Utils.SettingsManager;

namespace Outlook2016AddIn
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObject(0)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : OutlookAddInBase
    {
        #region fields

        /// <summary>
        /// Created on first use. CreateLogger rewrites the NLog file target paths and writes a
        /// session banner, so the first log call from any member also does that setup.
        /// </summary>
        private static ILogger Logger
        {
            get { return ThisAddIn.logger ?? (ThisAddIn.logger = ThisAddIn.CreateLogger(nameof(ThisAddIn))); }
        }

        internal static AppVersion Version
        {
            get
            {
                // The nullable field is filled from the executing assembly's version on the first
                // read. Member access binds tighter than ??, so .Value applies to the newly
                // assigned value, and later reads return the stored struct.
                return ThisAddIn.version ?? (ThisAddIn.version = new AppVersion(Assembly.GetExecutingAssembly().GetName().Version)).Value;
            }
        }

        internal PointF ScaleFactor
        {
            get
            {
                // Same caching pattern: the DPI-based factor is computed once per add-in instance
                // and reused, for example when the registration dialogs are scaled.
                return this.scalingFactor ?? (this.scalingFactor = FilesHelper.CalcScalingFactor()).Value;
            }
        }

        internal static string ProductName
        {
            // Read from the assembly name on every access rather than cached. ReconfigLogTargets
            // hands it to the controls library settings before the log paths are resolved.
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        internal PaneManager PaneManager
        {
            // Created on first access and kept for the add-in's lifetime, so every pane show,
            // search and close call goes through this one instance.
            get { return this.paneManager ?? (this.paneManager = new PaneManager()); }
        }

        internal List<EmailAddress> OutlookAccounts
        {
            get
            {
                // Double-checked lock: the unlocked null test keeps the common path cheap, and the
                // second test inside the lock stops two threads from both loading the list.
                // OutlookAccountsWatcher_Changed sets the field to null under the same lock, so
                // the next read reloads the accounts.
                if (this.outlookAccounts == null)
                {
                    lock (this.lockOutlookAccounts)
                    {
                        if (this.outlookAccounts == null)
                        {
                            try
                            {
                                var ver = Globals.ThisAddIn?.Application?.Version;
                                // Only the major part of the host version is used. For
                                // "16.0.0.1234" the first dot is at index 2 and mainver becomes
                                // "16"; a version without a dot is used whole.
                                var idx = ver.IndexOf('.');
                                var mainver = idx < 0 ? ver : ver.Substring(0, idx);
                                // count holds the current profile name, which is passed together
                                // with the major version to ReadOutlookAccounts.
                                var count = Application.Session.CurrentProfileName;

                                this.outlookAccounts = RegistryHelper.ReadOutlookAccounts(mainver, count);

                                Logger.Debug($"Load OutlookAccounts({string.Join("; ", this.outlookAccounts.ToArray())})");
                            }
                            catch (Exception error)
                            {
                                // The failure is logged and rethrown while the field is still
                                // null, so every later read tries the load again instead of
                                // caching the error.
                                Logger.Error($"Load OutlookAccounts: {error.ToString()}");
                                throw;
                            }
                        }
                    }
                }

                return this.outlookAccounts;
            }
        }

        internal Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> Clients
        {
            get
            {
                // Stays null until the client manager exists. IsClientManagerReady is false until
                // ClientsManager has produced a non-error result, so early readers get null and
                // parsing is tried again on a later read.
                if (this.clients == null)
                {
                    lock (this.lockClients)
                    {
                        if (this.clients == null
                            && this.IsClientManagerReady)
                        {
                            // Parsing happens only once. After that, AttachClient, DetachClient
                            // and ReleaseClients change the dictionary in place; it is not read
                            // from settings again.
                            this.clients = this.ParseClients(SettingsManager.RegisteredAccountsXmlSerialized);
                        }
                    }
                }

                return this.clients;
            }
        }

        private CultureInfo DefaultCulture
        {
            get
            {
                // Nothing is cached while Application is null, so the lookup is tried again on a
                // later read.
                if (this.defCulture == null 
                    && this.Application != null)
                {
                    // The Office UI language comes as a Windows LCID. For example, 1033 is turned
                    // into the en-US culture by GetCultureInfo.
                    int lcid = this.Application.LanguageSettings.LanguageID[Office.MsoAppLanguageID.msoLanguageIDUI];
                    this.defCulture = CultureInfo.GetCultureInfo(lcid);
                }

                return this.defCulture;
            }
        }

        /// <summary>
        /// Null means the manager has not been created yet or was released by ReleaseClients.
        /// IsClientManagerReady reads this field without causing creation, unlike the
        /// ClientsManager getter.
        /// </summary>
        private IResult<IRdClientManager> managerResult = null;

        internal IRdClientManager ClientsManager
        {
            get
            {
                // Creation is skipped while closing or when the configuration check failed.
                // Otherwise the factory runs once, and its result is kept whether it is a success
                // or an error.
                if (this.managerResult == null
                    && !this.isClosing
                    && this.IsSettingsValid)
                {
                    this.managerResult = ClientFactory.CreateManager();
                }

                // An error result becomes an exception on every access. If the result object is
                // itself an Exception it is thrown as is; otherwise a new Exception carries its
                // ErrorCode.
                if (this.managerResult.IsError())
                {
                    var exception = this.managerResult as Exception;
                    throw exception ?? new Exception(this.managerResult.ErrorCode);
                }

                return this.managerResult.Value;
            }
        }

        internal IAccountInfo CurrentAccountInfo
        {
            get
            {
                // The account is found from the current folder of the active explorer. The COM
                // wrappers release the explorer and folder objects when their using blocks end.
                if (this.currentAccountInfo == null)
                {
                    using (var explorerWrap = this.Application.ActiveExplorer().WithComCleanup())
                    {
                        if (explorerWrap.Resource != null)
                        {
                            using (var folderWrap = explorerWrap.Resource?.CurrentFolder.WithComCleanup())
                            {
                                // The lock plus the second null check stop
                                // UpdateCurrentAccountInfo from running twice when two callers get
                                // here at the same time.
                                lock (lockCurrentAccountInfo)
                                {
                                    EmailAddress address = folderWrap.Resource == null
                                        ? EmailAddress.Empty
                                        : folderWrap.Resource.GetAccountAddressForFolder();
                                    // An invalid address, for example when no folder is open,
                                    // leaves the field null. Before the manager is ready
                                    // GetAccount also returns null. In both cases the lookup runs
                                    // again on the next read.
                                    if (address.IsValid
                                        && this.currentAccountInfo == null)
                                    {
                                        this.UpdateCurrentAccountInfo(address);
                                    }
                                }
                            }
                        }
                    }
                }

                return this.currentAccountInfo;
            }
        }

        private bool IsSettingsValid
        {
            // CheckSettings runs once and its result is cached, including false, so later reads
            // reuse the stored value instead of running the check and its warning again.
            get { return (bool)(this.isSettingsValid ?? (this.isSettingsValid = this.CheckSettings())); }
        }

        private static bool GetShowContentInstantly
        {
            // Read straight from SettingsManager on each access, so a value saved by
            // Setting_ShowContentInstantlyChanged applies to the next GetMailSecureState call.
            get { return SettingsManager.ShowContentInstantly; }
        }

        public bool IsClientManagerReady
        {
            get
            {
                // Reading this property has a side effect: the first read starts the event timer,
                // whose first tick runs Initialization. Any caller, such as the Clients getter,
                // GetAccount or GetMailSecureState, can be the one that starts the deferred
                // startup.
                this.CheckEventTimerStarted();

                // True only after the ClientsManager getter has created a non-error manager. This
                // property never creates the manager.
                return this.managerResult != null 
                    && !this.managerResult.IsError();
            }
        }

        private bool CheckSettings()
        {
            // The config check result is used only after settings and localization are loaded, so
            // the corrupted-config warning below already appears in the resolved UI culture.
            var configOk = SettingsManager.CheckConfig(Logger);

            // Settings are reloaded with the current Office theme before localization runs,
            // because InitLocalization reads SettingsManager.Localization from the reloaded
            // settings.
            SettingsManager.Reload(this.GetCurrentTheme());
            this.InitLocalization();
            // The flag is cleared after the culture is applied, so the next InitLocalization call,
            // such as the one in Initialization on the timer tick, applies it again instead of
            // returning early.
            this.localizationInited = false;

            if (configOk)
            {
                // Only a valid config is passed on to the controls library, together with the
                // resource manager and the stored localization.
                ControlsLibrary.SettingsManager.InitSettings(SettingsManager.Default, Properties.Resources.ResourceManager, SettingsManager.Localization);
                return true;
            }
            else
            {
                MessageHelper.ShowWarning(null, Properties.Resources.MsgConfigCorrupted);
                return false;
            }
        }

        private void InitLocalization()
        {
            // The body runs once until CheckSettings clears the flag. Ribbon_ControlClick calls
            // this on every click, so after the first call it returns at once.
            if (this.localizationInited)
            {
                return;
            }

            // A saved localization wins. With none saved, the Office UI culture is used. If both
            // are null, the thread cultures stay as they are, but the flag is still set.
            var loc = SettingsManager.Localization;
            if (loc == null) 
                loc = this.DefaultCulture;

            if (loc != null)
            {
                // Only the calling thread's cultures change; other threads keep their own.
                Thread.CurrentThread.CurrentCulture = loc;
                Thread.CurrentThread.CurrentUICulture = loc;
            }

            this.localizationInited = true;
        }

        /// <summary>
        /// Runs from the first event timer tick, after the initialization counter has been swapped
        /// to zero. Any exception stops the remaining steps, is logged, and is shown to the user in
        /// an error message.
        /// </summary>
        private void Initialization()
        {
            Logger.Info("--------------");
            Logger.Info("Initialization");

            try
            {
                var systemDpi = FilesHelper.GetSystemDpi();
                Logger.Trace($"SystemDpi({systemDpi})");
                // ScaleFactor is a fraction, so 1.25 is logged as 125%.
                Logger.Debug($"Screen_scaling_factor({ScaleFactor.X * 100:F0}%, {ScaleFactor.Y * 100:F0}%)");

                Logger.Trace($@"MachineName:{Environment.MachineName} (UserName:{Environment.UserName})");
                Logger.Debug($"{Environment.OSVersion} (CLR:{Environment.Version}) {(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")}");
                Logger.Info($"{Application.Name} ({Application.Version}) {(Environment.Is64BitProcess ? "64-bit" : "32-bit")} /P={Application.Session.CurrentProfileName}");

                AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();

                var label = "";

                Logger.Info($"{assemblyName.Name} ({Version}) {assemblyName.ProcessorArchitecture}{label}");

                // The two registry watchers only raise a counter or clear a cache. The timer tick
                // and the OutlookAccounts getter do the real work later.
                this.InitThemeWatcher();
                this.InitOutlookAccountsWatcher();
                // InitStealthManager reads the ClientsManager getter, which creates the manager.
                // This has to happen before the Clients read below, because Clients stays null
                // until IsClientManagerReady is true.
                this.InitStealthManager();
                // Arms the idle lock timer from the stored minutes, or stops it when the setting
                // is zero or less.
                this.EnableIdleWaiting();

                // A settings pane that is already open gets the current values. When no settings
                // pane is open, this step is skipped.
                var spSettings = this.PaneManager.SearchTaskPane<SpSettings>();
                if (spSettings != null)
                {
                    var si = new SpSettingsInfo
                    {
                        ShowContentInstantly = GetShowContentInstantly,
                        IdleDurationForLock = SettingsManager.IdleDurationForLockInMinutes,
                        DefaultSecurityMode = SettingsManager.DefaultSecurityMode,
                        Autodownload = SettingsManager.LimitMb_Autodownload,
                        Localization = SettingsManager.Localization,
                        TempPath = SettingsManager.TempPath,
                        CrashReportGenerate = SettingsManager.DumpChecker_IsEnabled,
                        CrashReportSendAuto = !SettingsManager.DumpChecker_RequireUserConfirmation
                    };

                    ((IInitablePane<SpSettingsInfo>)spSettings).Init(si);
                }

                // Applies the culture again, because CheckSettings cleared the flag after its own
                // call.
                this.InitLocalization();

                var spAccounts = this.PaneManager.SearchTaskPane<SpAccounts>();

                // This read parses the stored account list into clients. The Select projection is
                // lazy, so the pane Init and the Any check below each enumerate the dictionary's
                // values.
                IEnumerable<IAccountInfo> accInfos = this.Clients.Values.Select(v => v.Key);
                if (spAccounts != null)
                {
                    ((IInitablePane<IEnumerable<IAccountInfo>>)spAccounts).Init(accInfos);
                }

                // With no accounts, listeners get the parameterless StateChanged so they can
                // refresh, since no per-account state change will arrive.
                if (accInfos.Any() == false)
                {
                    this.ApplyOnlyForTypes<IClientEventsListener>(l => l.StateChanged());
                }

                // The crash reporter starts last, so it does not start when an earlier step
                // throws.
                eCrashReporterService.GetInstance().Start();
            }
            catch (Exception error)
            {
                Logger.Error(error);
                MessageHelper.ShowError(null, error);
            }
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            // Both the add-in shutdown event and the application quit handler end up in
            // ReleaseThisAddIn.
            ReleaseThisAddIn();
        }

        private void ThisAddIn_Quit()
        {
            ReleaseThisAddIn();
        }

        private void InitThemeWatcher()
        {
            // A second call replaces the watcher. The old one is unsubscribed and disposed first,
            // so only one watcher raises events.
            if (this.themeWatcher != null)
            {
                this.ReleaseThemeWatcher();
            }

            var ver = Globals.ThisAddIn?.Application?.Version;
            var idx = ver.IndexOf('.');
            // Same major-version parse as in OutlookAccounts; for example "16.0" becomes "16".
            var mainver = idx < 0 ? ver : ver.Substring(0, idx);

            this.themeWatcher = RegistryHelper.CreateThemeWatcher(mainver);
            // The change handler only increments a counter. EventHandleTimer_Tick applies the
            // theme later, on the timer's thread.
            this.themeWatcher.RegChanged += this.ThemeWatcher_Changed;
            this.themeWatcher.Error += this.RegistryMonitor_Error;
            // Start is called only after both handlers are attached, so no change or error raised
            // right after starting is lost.
            this.themeWatcher.Start();
        }

        private void ReleaseThemeWatcher()
        {
            if (this.themeWatcher != null)
            {
                // Handlers are removed before disposal, so the disposed watcher keeps no reference
                // to the add-in and cannot call back into it.
                this.themeWatcher.RegChanged -= this.ThemeWatcher_Changed;
                this.themeWatcher.Error -= this.RegistryMonitor_Error;
                this.themeWatcher.Dispose();
                this.themeWatcher = null;
            }
        }

        private void InitOutlookAccountsWatcher()
        {
            if (this.outlookAccountsWatcher != null)
            {
                this.ReleaseOutlookAccountsWatcher();
            }

            var ver = Globals.ThisAddIn?.Application?.Version;
            var idx = ver.IndexOf('.');
            var mainver = idx < 0 ? ver : ver.Substring(0, idx);
            // The watch is limited to the current profile, the same location that OutlookAccounts
            // reads.
            var identifier = Application.Session.CurrentProfileName;

            this.outlookAccountsWatcher = RegistryHelper.CreateOutlookAccountsWatcher(mainver, identifier);
            // A change clears the cached account list, and the next OutlookAccounts read loads it
            // again.
            this.outlookAccountsWatcher.RegChanged += this.OutlookAccountsWatcher_Changed;
            this.outlookAccountsWatcher.Error += this.RegistryMonitor_Error;
            this.outlookAccountsWatcher.Start();
        }

        private void InitStealthManager()
        {
            using (Logger.EnterFunction("InitStealthManager()"))
            {
                // The ClientsManager getter creates the manager on first use, or throws its stored
                // error. The call with an empty link is made through that getter.
                this.ClientsManager.ParseServiceName(StealthLink.Empty);
                // Reading Clients here parses the saved account list now that the manager is
                // ready.
                var clientsCount = this.Clients.Count;
                Logger.Debug($"InitStealthManager: Clients[{clientsCount}]: created from settings");
            }
        }

        private void ReleaseOutlookAccountsWatcher()
        {
            if (this.outlookAccountsWatcher != null)
            {
                // Same teardown order as the theme watcher: unsubscribe, dispose, then clear the
                // field.
                this.outlookAccountsWatcher.RegChanged -= this.OutlookAccountsWatcher_Changed;
                this.outlookAccountsWatcher.Error -= this.RegistryMonitor_Error;
                this.outlookAccountsWatcher.Dispose();
                this.outlookAccountsWatcher = null;
            }
        }

        private void ThisAddIn_Disposed(object sender, EventArgs e)
        {
            Logger.Info($"ThisAddIn_Disposed({e})");
        }

        #endregion

        #region fields ribbon

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            try
            {
                // When the config check fails, Office gets null and no custom ribbon loads. This
                // may be the first read of IsSettingsValid, and so the moment the corrupted-config
                // warning appears.
                if (!this.IsSettingsValid)
                {
                    return null;
                }

                // The ribbon and its four callback subscriptions are created once; later calls
                // return the same instance.
                if (this.ribbon == null)
                {
                    this.ribbon = new Ribbon();
                    this.ribbon.ControlClick += this.Ribbon_ControlClick;
                    this.ribbon.GetControlPressed += this.Ribbon_PressedTest;
                    this.ribbon.GetControlEnabled += this.Ribbon_EnabledTest;
                    this.ribbon.GetControlVisible += this.Ribbon_VisibleTest;
                }
            }
            catch (Exception error)
            {
                // Exceptions are logged, and the current field, which may be null, is returned
                // instead of the exception going up to Office.
                Logger.Error(error);
            }

            return this.ribbon;
        }

        private void ReleaseRibbon()
        {
            if (this.ribbon == null)
            {
                return;
            }

            using (Logger.EnterFunction("ReleaseRibbon"))
            {
                // All four subscriptions are removed before the field is cleared, so the ribbon
                // object no longer calls back into the add-in.
                this.ribbon.ControlClick -= this.Ribbon_ControlClick;
                this.ribbon.GetControlPressed -= this.Ribbon_PressedTest;
                this.ribbon.GetControlEnabled -= this.Ribbon_EnabledTest;
                this.ribbon.GetControlVisible -= this.Ribbon_VisibleTest;
                this.ribbon = null;
            }
        }

        private void Ribbon_ControlClick(object sender, EventArgs<string> e)
        {
            var controlId = e.Value;
            // Applies the saved culture before the click creates any pane or dialog. After the
            // first call this returns at once.
            this.InitLocalization();
            try
            {
                switch (controlId)
                {
                    case "btnAccounts":
                        // Pane actions are queued through StartAsync against the active view
                        // controller, which may be null when no view window is active.
                        EmailViewController.StartAsync(this.GetActiveViewController(), this.ShowAccountsPane);
                        break;
                    case "btnSettings":
                    case "btnHomeSettings":
                        EmailViewController.StartAsync(this.GetActiveViewController(), this.ShowSettingsPane);
                        break;
                    case "btnSupport":
                        this.OpenSupportPage();
                        break;
                    case "btnHelp":
                        this.OpenHelpPage();
                        break;
                    case "btnAbout":
                        EmailViewController.StartAsync(this.GetActiveViewController(), this.ShowAboutPane);
                        break;
                    case "btnSecureBar":
                    {
                        // Toggle buttons send their pressed state as a second value. It is negated
                        // because Ribbon_PressedTest reports Pressed as the inverse of visibility,
                        // so pressed means the bar is hidden.
                        var pressed = ((EventArgs<string, bool>)e).SecondValue;
                        EmailViewController.StartAsync(this.GetActiveViewController(), () => { this.ComposingSecureBarClick(!pressed); });
                        break;
                    }
                    case "btnDetails":
                    {
                        var pressed = ((EventArgs<string, bool>)e).SecondValue;
                        // Same inversion as the secure bar: a button that is not pressed means the
                        // details bar is to be shown.
                        EmailViewController.StartAsync(this.GetActiveViewController(), () => {this.ViewDetailsBarClick(!pressed);});
                        break;
                    }
                }
            }
            catch (Exception error)
            {
                // Failures are logged with the control id and are not thrown back into the ribbon.
                Logger.Error(error, $"ControlId:'{controlId}'");
            }
        }

        private void Ribbon_PressedTest(object sender, GetPressedEventArgs e)
        {
            // Only the two toggle buttons are handled; for any other id, Pressed stays as Office
            // supplied it.
            var controlId = e.Id;
            try
            {
                switch (controlId)
                {
                    case "btnDetails":
                        var controller = this.GetActiveViewController();
                        // Without an active view controller, the pressed state is not set.
                        if (controller == null)
                        {
                            break;
                        }

                        // Pressed is true while the details are hidden; the click handler applies
                        // the inverse.
                        e.Pressed = !controller.IsDetailsVisibled;
                        break;
                    case "btnSecureBar":
                        var compose = this.GetActiveComposeController();
                        if (compose != null)
                        {
                            // Pressed is true while the secure bar is hidden in the active compose
                            // window.
                            e.Pressed = !compose.GetSecureBarVisibled();
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                Logger.Error(error, $"ControlId:'{controlId}'");
            }
        }

        private void Ribbon_VisibleTest(object sender, GetVisibleEventArgs e)
        {
            var controlId = e.Id;
            try
            {
                switch (controlId)
                {
                    case "btnDetails":
                        // The wrapper releases the COM mail item when the using block ends. It is
                        // null when neither an explorer selection nor an inspector item is
                        // available.
                        using (var wmi = this.GetActiveEmail())
                        {
                            var secureState = SecureMailStateEnum.smsUndefined;
                            // Only mail that passes CheckSecure is asked for its state.
                            // GetMailSecureState can start a download when instant display is on,
                            // so this ribbon query may begin a download.
                            if (wmi?.Resource != null && wmi.Resource.CheckSecure())
                            {
                                IAccountInfo accountInfo;
                                secureState = this.GetMailSecureState(wmi.Resource, out accountInfo);
                            }

                            // The button is shown for every state except undefined and access
                            // denied; for example, smsDownloading and smsHidden still show it.
                            e.Visible = secureState != SecureMailStateEnum.smsUndefined 
                                && secureState != SecureMailStateEnum.smsAccessDenied;
                        }

                        break;
                    case "GroupIncludeMainTab":
                    case "GroupClipboard":
                    case "GroupBasicText":
                    case "GroupInclude":
                    case "GroupInsertIllustrations":
                        // These composing groups are hidden while the active compose controller is
                        // sending; with no compose window, they stay visible.
                        var compose = this.GetActiveComposeController();
                        if (compose != null)
                        {
                            e.Visible = !compose.CheckSending();
                        }
                        else
                        {
                            e.Visible = true;
                        }

                        break;
                    case "GroupQuickSteps":
                    case "RespondActionsMenu":
                        using (var wmi = this.GetActiveEmail())
                        {
                            // Quick steps and the respond menu are hidden for secure mail and
                            // shown otherwise.
                            if (wmi?.Resource != null && wmi.Resource.CheckSecure())
                            {
                                e.Visible = false;
                            }
                            else
                            {
                                e.Visible = true;
                            }
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                Logger.Error(error, $"ControlId:'{controlId}'");
            }
        }

        private void Ribbon_EnabledTest(object sender, GetEnabledEventArgs e)
        {
            var controlId = e.Id;
            try
            {
                switch (controlId)
                {
                    case "btnSecureBar":
                        // Enabled only when the active window has a compose controller.
                        var compose = this.GetActiveComposeController();
                        e.Enabled = compose != null;
                        break;
                    case "btnDetails":
                        using (var wmi = this.GetActiveEmail())
                        {
                            SecureMailStateEnum state = SecureMailStateEnum.smsUndefined;

                            if (wmi?.Resource != null && wmi.Resource.CheckSecure())
                            {
                                IAccountInfo accountInfo;
                                state = this.GetMailSecureState(wmi.Resource, out accountInfo);
                            }

                            // Enabled only in the smsInfo state. GetMailSecureState returns that
                            // state when a finished content manager exists for the mail, and the
                            // content is either not recalled or the user is its sender.
                            e.Enabled = state == SecureMailStateEnum.smsInfo;
                        }

                        break;
                    case "RespondActionsMenu":
                    case "ForwardAsAttachment":
                        using (var wmi = this.GetActiveEmail())
                        {
                            // Respond and forward-as-attachment are disabled for secure mail.
                            // ForwardAsAttachment is handled only here, not in the visible
                            // callback.
                            if (wmi?.Resource != null && wmi.Resource.CheckSecure())
                            {
                                e.Enabled = false;
                            }
                            else
                            {
                                e.Enabled = true;
                            }
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                Logger.Error(error, $"ControlId:'{controlId}'");
            }
        }

        internal void InvalidateComposingControls()
        {
            // Invalidation makes Office query the visible callback again for these ids, which are
            // the composing groups checked in Ribbon_VisibleTest.
            this.ribbon?.InvalidateControl("GroupIncludeMainTab");
            this.ribbon?.InvalidateControl("GroupClipboard");
            this.ribbon?.InvalidateControl("GroupBasicText");
            this.ribbon?.InvalidateControl("GroupInclude");
            this.ribbon?.InvalidateControl("GroupInsertIllustrations");
        }

        internal void InvalidateRibbonControls()
        {
            // Refreshes the controls whose state depends on the selected mail; Office queries the
            // pressed, enabled and visible callbacks again for each id.
            this.ribbon?.InvalidateControl("btnDetails");
            this.ribbon?.InvalidateControl("btnSecureBar");
            this.ribbon?.InvalidateControl("RespondActionsMenu");
            this.ribbon?.InvalidateControl("ForwardAsAttachment");
            this.ribbon?.InvalidateControl("GroupQuickSteps");
        }
        #endregion

        #region updatables


        internal void SetHiddenState(string entryId, bool hidden)
        {
            if (hidden)
            {
                Logger.Debug($"> HideContent({entryId})");
            }
            else
            {
                Logger.Debug($"> ShowContent({entryId})");
            }

            // Listeners are notified before the set changes, so a listener that calls
            // GetMailSecureState during the callback still sees the previous hidden state.
            this.ApplyOnlyForTypes<IResourceEventsListener>(u => u.UpdateHiddenState(entryId, hidden));
            if (hidden)
            {
                // The Contains checks keep the set free of duplicates, so a repeated hide or show
                // call leaves the set unchanged.
                if(this.emailHiddenStates.Contains(entryId) == false)
                {
                    this.emailHiddenStates.Add(entryId);
                }
            }
            else
            {
                if(this.emailHiddenStates.Contains(entryId))
                {
                    this.emailHiddenStates.Remove(entryId);
                }
            }
        }

        internal void ShowWarningUpdatables(string key, string message)
        {
            // Sends the warning to every resource listener, passing the key through unchanged.
            this.ApplyOnlyForTypes<IResourceEventsListener>(u => u.ShowWarning(key, message));
        }

        internal SpEmailDetails ShowEmailDetailsPane(ISecuredMailProxy mailItem, IContentManager contentManager, object window = null)
        {
            Logger.Info($"Show pane: Email details({mailItem})");
            // Without a content manager, the two-argument ShowPane overload is used; a given
            // window is passed through in both cases.
            if (contentManager == null)
            {
                return this.PaneManager.ShowPane<SpEmailDetails, ISecuredMailProxy>(mailItem, window);
            }
            else
            {
                return this.PaneManager.ShowPane<SpEmailDetails, ISecuredMailProxy, IContentManager>(mailItem, contentManager, window);
            }
        }

        internal void StateChangedUpdatables(IAccountInfo info)
        {
            // Only states that come after ssInternalError in the enum are handled. Earlier states
            // are ignored completely, including listener notification.
            if (info.ClientState > ClientStateEnum.ssInternalError)
            {
                // AccountsDropEntered stops the idle timer when it logs clients out, so an account
                // that opens again re-arms idle waiting here.
                if(info.ClientState == ClientStateEnum.Opened && this.idleTimer == null)
                {
                    this.EnableIdleWaiting();
                }

                this.ApplyOnlyForTypes<IClientEventsListener>(u => u.StateChanged(info));
                // EqualTo and Equals serve different purposes here. When the cached current
                // account has the same identity but is a different object, it is replaced by the
                // newer info, and the check is repeated under the lock before the assignment.
                if (info != null 
                    && info.EqualTo(this.CurrentAccountInfo) 
                    && !this.CurrentAccountInfo.Equals(info))
                {
                    lock (ThisAddIn.lockCurrentAccountInfo)
                    {
                        if (!this.CurrentAccountInfo.Equals(info))
                            this.currentAccountInfo = info;
                    }
                }

                // A closed client drops its cached download links, and all delivery info
                // controllers are released.
                if (info.ClientState == ClientStateEnum.Closed)
                {
                    DownloadContentManager.ClearLinks(info.GetKey());
                    DeliveryInfoController.ReleaseControllers();
                }
            }
        }

        private void StartDownloadUpdatables(ResourceKey key)
        {
            this.ApplyOnlyForTypes<IDownloadListener>(u => u.Start(key));
        }

        #endregion

        #region global interface

        /// <summary>
        /// Returns the first match in this order: smsInitializing while the manager is not ready,
        /// then smsNotSupported when there is no account. For an opened account it then checks
        /// smsHidden, then the content manager's downloading, recalled or info state, then a newly
        /// started download. Otherwise it returns the account's own state.
        /// </summary>
        internal SecureMailStateEnum GetMailSecureState(MailItem mailItem, out IAccountInfo accountInfo)
        {
            var secureState = SecureMailStateEnum.smsUndefined;

            // The lambda logs the secureState variable when the scope ends.
            using (Logger.EnterFunction("GetMailSecureState", () => $"{secureState}"))
            {
                accountInfo = null;
                if (mailItem == null)
                {
                    // A null mail item throws here, while GetAccount(MailItem) returns null for
                    // it.
                    throw new ArgumentNullException("mailItem", "mailItem can not be [null]");
                }

                if (this.IsClientManagerReady == false)
                    return SecureMailStateEnum.smsInitializing;

                accountInfo = this.GetAccount(mailItem);
                if (accountInfo == null)
                {
                    return SecureMailStateEnum.smsNotSupported;
                }

                secureState = accountInfo.GetSecureState();
                if (accountInfo.ClientState == ClientStateEnum.Opened)
                {
                    // Hidden ids come from SetHiddenState and take precedence over any download
                    // state.
                    string entryId = mailItem.EntryID;
                    if(entryId != null && this.emailHiddenStates.Contains(entryId))
                    {
                        return SecureMailStateEnum.smsHidden;
                    }

                    StealthLink link;
                    OutlookHelper.GetStealthLink(mailItem, out link);
                    // The resource key pairs the account's client key with the link read from the
                    // mail.
                    var resourceKey = new ResourceKey(accountInfo.GetKey(), link);
                    if (link.IsValid)
                    {
                        var cm = DownloadContentManager.Get(resourceKey);
                        if (cm != null)
                        {
                            // A content manager that is still processing wins over whatever
                            // content it already holds.
                            if (cm.IsProcessing)
                            {
                                return SecureMailStateEnum.smsDownloading;
                            }

                            // A recall is reported only to recipients; the sender keeps seeing
                            // smsInfo.
                            if (cm.Cryptocontent.RecalledDate != null
                                && !cm.IsSender)
                            {
                                return SecureMailStateEnum.smsRecalled;
                            }

                            return SecureMailStateEnum.smsInfo;
                        }
                    }

                    // With instant display on, an item that is not loaded starts its download here
                    // and reports smsDownloading right away.
                    if (GetShowContentInstantly
                        && secureState == SecureMailStateEnum.smsNotLoaded)
                    {
                        var sender = mailItem.GetSenderSmtpAddress(null);
                        this.StartDownload(resourceKey, (string) sender);
                        return SecureMailStateEnum.smsDownloading;
                    }
                }

                return secureState;
            }
        }

        internal IAccountInfo GetActualAccount(EmailAddress accountAddress, string company = null)
        {
            Logger.Debug($"GetActualAccount({accountAddress})");

            // Tries three tiers: an opened client for the address, then a registered one, then a
            // new placeholder marked Registered and NotRegistered. A company limits both lookups
            // to that exact client key.
            var accountInfo
                = company == null
                    ? this.GetAccount(accountAddress, true)
                    : this.GetAccount(company, accountAddress, true);

            if (accountInfo == null)
            {
                accountInfo = company == null
                                  ? this.GetAccount(accountAddress, false, true)
                                  : this.GetAccount(company, accountAddress, false, true);
            }

            if (accountInfo == null)
            {
                if (company == null)
                {
                    accountInfo = new AccountInfoHelper
                    {
                        Account = accountAddress,
                        ClientState = ClientStateEnum.Registered,
                        RegisterState = RegistrationStatusEnum.NotRegistered
                    };
                }
                else
                {
                    accountInfo = new AccountInfoHelper
                    {
                        Company = company,
                        Account = accountAddress,
                        ClientState = ClientStateEnum.Registered,
                        RegisterState = RegistrationStatusEnum.NotRegistered
                    };
                }
            }

            return accountInfo;
        }

        internal void StartDownload(ResourceKey key, string senderEmail)
        {
            Logger.Info($"Start download: ({key})");

            // A content manager that is already processing for this key means a download is
            // running. Listeners are only told it started, and no second download is requested.
            var cm = DownloadContentManager.Get(key);
            if (cm != null
                && cm.IsProcessing)
            {
                this.StartDownloadUpdatables(key);
            }
            else
            {
                KeyValuePair<IAccountInfo, IRdClient> c;
                // With no client for the key, nothing is started and no completion is reported.
                if (this.Clients.TryGetValue(key.Client, out c))
                {
                    Logger.Debug($"-> Start download: before client StartDownload(key:{key}, sender:'{senderEmail}')");

                    // Progress and completion callbacks are routed through the RdClient handlers,
                    // which pass them to download listeners together with this key.
                    var res = c.Value.StartDownload(key.Link, (EmailAddress)senderEmail,
                        (IDownloadProcessing rate) =>
                        {
                            this.RdClient_DownloadProcessing(key, rate);
                        },
                        (IResult<ICryptocontent> downloadResult) =>
                        {
                            this.RdClient_DownloadComplete(key, downloadResult);
                        });

                    // An error returned at start is delivered as a completion, so listeners handle
                    // immediate and later failures on the same path.
                    if (res.IsError())
                    {
                        Logger.Debug($"-> Start download: error: {res}");
                        this.RdClient_DownloadComplete(key, res.Cast<ICryptocontent>());
                    }
                    else
                    {
                        Logger.Debug($"-> Start download: result: {res}");
                        this.StartDownloadUpdatables(key);
                    }
                }
            }

            Logger.Debug($"-> Start download: complete({key})");
        }

        internal IResult<int> StartUpload(ClientKey clientKey, string filePath, IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions)
        {
            // Stays null when no client is registered for the key; otherwise it holds the client's
            // request result, whose id matches the later callbacks.
            IResult<Int32> result = null;
            KeyValuePair<IAccountInfo, IRdClient> c;

            if (this.Clients.TryGetValue(clientKey, out c))
            {
                // The three callbacks carry the request id and go only to upload listeners whose
                // Client equals this key.
                result
                    = c.Value.StartUpload(filePath, addresses, restrictions,
                        (Int32 id, IResult<StealthLink> res) =>
                        {
                            this.RdClient_UploadLinkObtained(clientKey, id, res);
                        }, (Int32 id, IUploadProcessing ups) =>
                        {
                            this.RdClient_UploadProcessing(clientKey, id, ups);
                        }, (Int32 id, IResult res) =>
                        {
                            this.RdClient_UploadComplete(clientKey, id, res);
                        });

                Logger.Debug($"-> Started Upload(filePath:'{filePath}', addresses:{addresses.AsString()}) > {result}");
            }

            return result;
        }

        internal IResult<Int32> StartUpload(ClientKey clientKey, Byte[] content, IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions)
        {
            // Byte-array version of the file upload: same null result for an unknown key and same
            // callback routing.
            IResult<Int32> result = null;
            KeyValuePair<IAccountInfo, IRdClient> c;

            if (this.Clients.TryGetValue(clientKey, out c))
            {
                result
                    = c.Value.StartUpload(content, addresses, restrictions,
                        (Int32 id, IResult<StealthLink> res) =>
                        {
                            this.RdClient_UploadLinkObtained(clientKey, id, res);
                        }, (Int32 id, IUploadProcessing ups) =>
                        {
                            this.RdClient_UploadProcessing(clientKey, id, ups);
                        }, (Int32 id, IResult res) =>
                        {
                            this.RdClient_UploadComplete(clientKey, id, res);
                        });

                // Only the content length is logged, not the bytes.
                Logger.Debug($"-> Started Upload(content[{content.LongLength}], addresses:{addresses.AsString()}) > {result}");
            }

            return result;
        }

        internal IResult GetResourceStatus(ResourceKey resourceKey, OperationResultHandler<ResourceStatusInfo> getResourceStatusResult)
        {
            // A null result means there is no client for the key. Otherwise the handler is passed
            // to the client, and its immediate result is returned.
            IResult result = null;
            KeyValuePair<IAccountInfo, IRdClient> c;

            if (this.Clients.TryGetValue(resourceKey.Client, out c))
            {
                result = c.Value.GetResourceStatus(resourceKey.Link, getResourceStatusResult);

                Logger.Debug($"-> Start GetResourceState({resourceKey.Link}) > {result}");
            }

            return result;
        }

        internal void StartSetRead(ResourceKey resourceKey)
        {
            KeyValuePair<IAccountInfo, IRdClient> c;

            if (this.Clients.TryGetValue(resourceKey.Client, out c))
            {
                // The result is only logged. An unknown client does nothing.
                IResult result = c.Value.SetRead(resourceKey.Link);

                Logger.Debug($"-> Started SetRead({resourceKey}) > {result}");
            }
        }

        internal void StartRecall(ResourceKey resourceKey, OperationResultHandler<DateTime> recallComplete)
        {
            KeyValuePair<IAccountInfo, IRdClient> c;

            if (this.Clients.TryGetValue(resourceKey.Client, out c))
            {
                // The completion handler goes straight to the client; with no client for the key
                // it is never called.
                IResult result = c.Value.StartRecall(resourceKey.Link, recallComplete);

                Logger.Debug($"-> Started Recall({resourceKey}) > {result}");
            }
        }

        internal void StartRecall(ResourceKey resourceKey, DateTime recallDelayed, OperationResultHandler recallComplete)
        {
            KeyValuePair<IAccountInfo, IRdClient> c;

            if (this.Clients.TryGetValue(resourceKey.Client, out c))
            {
                // Delayed version: recallDelayed is passed to the client along with the link, and
                // the result is only logged.
                IResult result = c.Value.StartRecall(resourceKey.Link, recallDelayed, recallComplete);

                Logger.Debug($"-> Started Recall({resourceKey}, delay:{recallDelayed}) > {result}");
            }
        }

        internal void StartDeliveryInfosGet(ResourceKey resourceKey)
        {
            KeyValuePair<IAccountInfo, IRdClient> c;

            if (this.Clients.TryGetValue(resourceKey.Client, out c))
            {
                IResult result
                    = c.Value.StartResourceInfoGet(resourceKey.Link,
                        (IResult<DeliveryInfos> res) =>
                        {
                            // The delivery result goes to every delivery info listener by link and
                            // is not filtered by client.
                            this.RdClient_DeliveryInfosResult(resourceKey.Link, res);
                        });

                Logger.Debug($"-> Started ResourceInfoGet({resourceKey}) > {result}");
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Rewrites every NLog file target path once. ${basedir} becomes the add-in data directory,
        /// ${shortdate} becomes today's date in yyyy-MM-dd form, and forward slashes become
        /// backslashes. The date is substituted as plain text, so the file name stays the same for
        /// the rest of the session.
        /// </summary>
        public static void ReconfigLogTargets()
        {
            ControlsLibrary.SettingsManager.InitName(ThisAddIn.ProductName);
            var addinDataDir = FilesHelper.GetDataDir();
            var addinShortDate = DateTime.Now.ToString("yyyy-MM-dd");

            LogManager
                .Configuration
                .AllTargets
                .All(t =>
                {
                    // All with a predicate that always returns true works as a loop over every
                    // target; targets that are not files are left alone.
                    var fileTarget = t as FileTarget;
                    if (fileTarget != null)
                    {
                        // The file name must be a SimpleLayout, because any other layout makes
                        // this cast throw. Its raw text, tokens included, is edited.
                        var fileName = 
                            ((SimpleLayout)fileTarget.FileName).Text
                            .Replace("${basedir}", addinDataDir)
                            .Replace("${shortdate}", addinShortDate)
                            .Replace('/', '\\');
                        
                        fileTarget.FileName = fileName;
                    }
                    return true;
                });
            // Existing loggers pick up the changed targets.
            LogManager
                .ReconfigExistingLoggers();
        }

        private static ILogger CreateLogger(string name)
        {
            // Targets are rewritten before the first logger is taken, so the banner lines go to
            // the resolved files.
            ThisAddIn.ReconfigLogTargets();

            var result = new LoggerWrap(LogManager.GetLogger(name));

            result.Info("===============================================================================================");
            result.Info($"Start new Session ({DateTime.Now:s})");
            result.Info("");

            return result;
        }

        private void SaveAccountsSettings()
        {
            // Nothing is saved when the manager failed or the config check failed, so the stored
            // settings stay as they were.
            if (this.managerResult.IsError() 
                || this.IsSettingsValid == false)
            {
                return;
            }

            Logger.Info("SaveSettings");

            using (Logger.EnterFunction("SaveSettings"))
            {
                // The manager saves its own state first. Then the serialized account list replaces
                // the stored one, and the settings are written.
                ClientsManager.SaveSettings();
                SettingsManager.RegisteredAccountsXmlSerialized = this.SerializeClients();
                SettingsManager.Save(ThisAddIn.Logger);
            }
        }

        internal void CheckSavingPassword(IAccountInfo info, string password)
        {
            KeyValuePair<IAccountInfo, IRdClient> clientPair;
            // The password is set only for an account that currently has a client; other accounts
            // are ignored.
            if (this.Clients.TryGetValue(info.GetKey(), out clientPair))
            {
                clientPair.SetPassword(password);
            }
        }

        /// <summary>
        /// Converts minutes to whole seconds. For example, 1.5 minutes gives 90 seconds, and 0.01
        /// gives 0.6, which truncates to 0. Zero or negative minutes stop any running timer.
        /// </summary>
        private void EnableIdleWaiting()
        {
            // Read on every call, so a call after a settings change uses the new value. Callers
            // include Initialization, the settings pane handler and StateChangedUpdatables.
            decimal mins = SettingsManager.IdleDurationForLockInMinutes;
            if (mins > 0)
            {
                decimal secs = mins * 60;
                this.StartIdleWaiting((int) (secs));
            }
            else
            {
                this.StopIdleWaiting();
            }
        }

        private void StartIdleWaiting(int periodSeconds)
        {
            // Any previous timer is stopped first, so only one timer and one handler subscription
            // exist at a time.
            this.StopIdleWaiting();

            this.idleTimer = new IdleTimer();
            this.idleTimer.TimoutExpired += this.idleTimer_TimoutExpired;
            // Whole seconds only; for example, TimeSpan(0, 0, 90) is one minute thirty seconds.
            TimeSpan range = new TimeSpan(0, 0, periodSeconds);
            this.idleTimer.StartIdleWaiting(range);

            Logger.Info($"IdleTimer.Start(Range:{range})");
        }

        private void StopIdleWaiting()
        {
            if (this.idleTimer != null)
            {
                // Unsubscribing before Dispose keeps a late expiry from reaching the handler.
                this.idleTimer.TimoutExpired -= this.idleTimer_TimoutExpired;
                this.idleTimer.Dispose();
                this.idleTimer = null;

                Logger.Info($"IdleTimer.Stop()");
            }
        }

        private void idleTimer_TimoutExpired(object sender, EventArgs e)
        {
            // Range is logged first, because AccountsDropEntered stops the timer and sets the
            // field to null.
            Logger.Info("IdleTimer_TimoutExpired(Range:{0})", this.idleTimer.Range);

            this.AccountsDropEntered();
        }

        private void RegistryMonitor_Error(object sender, ErrorEventArgs e)
        {
            // Errors from both registry watchers are only logged; the watchers are not restarted.
            Logger.Error(e.GetException());
        }

        private void ThemeWatcher_Changed(object sender, System.EventArgs e)
        {
            // Interlocked is used because the watcher may raise this on another thread. The tick
            // swaps the counter back to zero, so several changes between two ticks lead to a
            // single theme update.
            Interlocked.Increment(ref isThemeChanged);
        }

        private void OutlookAccountsWatcher_Changed(object sender, System.EventArgs e)
        {
            lock (lockOutlookAccounts)
            {
                // Cleared under the getter's lock, so the next OutlookAccounts read loads the list
                // again.
                this.outlookAccounts = null;
            }
        }

        private void Explorers_NewExplorer(Explorer explorer)
        {
            using (Logger.EnterFunction("Application_Explorers_NewExplorer"))
            {
                // Each new explorer gets its own wrapper.
                ExplorerWrapper.Create(explorer);
            }
        }

        private void Application_ItemLoadHandler(object item)
        {
            // The log detail reads the item's Class late-bound, because the item arrives as a
            // plain object.
            using (Logger.EnterFunction("Application_ItemLoad",
                () => ((OlObjectClass) ((dynamic)item).Class)
                    .ToString()))
            {
                try
                {
                    // Only mail items are wrapped; other item types are ignored.
                    MailItem mailItem = item as MailItem;
                    if (mailItem != null)
                    {
                        new MailItemWrapper(mailItem);
                    }
                }
                catch (Exception error)
                {
                    Logger.Error(error);
                }
            }
        }

        private void Inspectors_NewInspector(Inspector inspector)
        {
            using (Logger.EnterFunction("Application_Inspectors_NewInspector"))
            using (CodeDurationCalc.CreateOperationCalc("Application_Inspectors_NewInspector"))
            {
                var mailItem = inspector.CurrentItem as MailItem;
                // Only unsent, non-secure mail gets a compose controller. Sent or secure mail
                // opened in an inspector is left alone.
                if (mailItem != null &&
                    mailItem.Sent == false && 
                    mailItem.CheckSecure() == false)
                {
                    var controller = EmailControllersManager.FindComposeController(mailItem);
                    // A controller bound to a different inspector is replaced by a new one for
                    // this inspector. A controller that has no window yet is bound to this one.
                    if (controller == null
                        || (controller.Window != null && controller.Window.Equals(inspector) == false))
                    {
                        controller = EmailControllersManager.CreateComposeController<EmailComposeController>(mailItem);
                        controller.Init(inspector, null);
                    }
                    else if (controller.Window == null)
                    {
                        controller.Init(inspector, null);
                    }
                };
            }
        }

        internal void ShowSettingsPane()
        {
            Logger.Info("Show pane: Settings");

            // Built from the stored settings each time the pane is shown.
            var si = new SpSettingsInfo
            {
                ShowContentInstantly = GetShowContentInstantly,
                IdleDurationForLock = SettingsManager.IdleDurationForLockInMinutes,
                DefaultSecurityMode = SettingsManager.DefaultSecurityMode,
                Autodownload = SettingsManager.LimitMb_Autodownload,
                Localization = SettingsManager.Localization,
                CrashReportGenerate = SettingsManager.DumpChecker_IsEnabled,
                CrashReportSendAuto = !SettingsManager.DumpChecker_RequireUserConfirmation
            };

            var pane = this.PaneManager.ShowPane<SpSettings, SpSettingsInfo>(si);
            // Each change event writes one setting and saves it immediately.
            pane.ShowContentInstantlyChanged += this.Setting_ShowContentInstantlyChanged;
            pane.AutodownloadChanged += this.Setting_AutodownloadChanged;
            pane.DefaultSecurityModeChanged += this.SettingsPane_DefaultSecurityModeChanged;
            pane.IdleDurationForLockChanged += this.SettingsPane_IdleDurationForLockChanged;
            pane.LocalizationChanged += this.SettingsPane_LocalizationChanged;
            pane.TempPathChanged += this.Setting_TempPathChanged;
            pane.CrashReportGenerateChanged += this.Setting_CrashReportGenerateChanged;
            pane.CrashReportSendAutoChanged += this.Setting_CrashReportSendAutoChanged;
        }


        private void SettingsPane_LocalizationChanged(object sender, EventArgs<CultureInfo> e)
        {
            Logger.Info($"Setting: LocalizationChanged({e.Value})");

            var c = e.Value;
            // Null is a valid value meaning the default culture, and it is saved as is.
            SettingsManager.Localization = c;
            SettingsManager.Save(Logger);

            var isdefault = c == null;
            var cultureInterface = isdefault ? null : e.Value;

            Logger.Info($"ReloadLocalization({cultureInterface})" + (isdefault ? " (default)" : ""));
            // For null, ChangeLocalization falls back to the Office UI culture for the thread.
            this.ChangeLocalization(cultureInterface);
        }

        private void SettingsPane_IdleDurationForLockChanged(object sender, EventArgs<decimal> e)
        {
            Logger.Info($"Settings: IdleDurationForLockInMinutes={e.Value}");
            // The timer is re-armed right away with the new minutes; zero or less stops it.
            SettingsManager.IdleDurationForLockInMinutes = e.Value;
            SettingsManager.Save(Logger);
            this.EnableIdleWaiting();
        }

        private void SettingsPane_DefaultSecurityModeChanged(object sender, EventArgs<SecureModeEnum> e)
        {
            Logger.Info($"Settings: DefaultSecurityMode={e.Value}");
            SettingsManager.DefaultSecurityMode = e.Value;
            SettingsManager.Save(Logger);
        }

        private void Setting_ShowContentInstantlyChanged(object sender, EventArgs<bool> e)
        {
            Logger.Info($"Settings: ShowContentInstantly={e.Value}");
            SettingsManager.ShowContentInstantly = e.Value;
            SettingsManager.Save(Logger);
        }

        private void Setting_TempPathChanged(object sender, EventArgs<string> e)
        {
            // A path that does not exist is stored as null instead of the typed value.
            if (Directory.Exists(e.Value))
            {
                SettingsManager.TempPath = e.Value;
            }
            else
            {
                SettingsManager.TempPath = null;
            }

            SettingsManager.Save(Logger);
        }

        private void Setting_CrashReportGenerateChanged(object sender, EventArgs<bool> e)
        {
            Logger.Info($"Settings: CrashReportGenerate={e.Value}");
            SettingsManager.DumpChecker_IsEnabled = e.Value;
            SettingsManager.Save(Logger);
        }

        private void Setting_CrashReportSendAutoChanged(object sender, EventArgs<bool> e)
        {
            Logger.Info($"Settings: CrashReportSendAuto={e.Value}");
            // Stored inverted: sending automatically means no user confirmation.
            SettingsManager.DumpChecker_RequireUserConfirmation = !e.Value;
            SettingsManager.Save(Logger);
        }

        private void Setting_AutodownloadChanged(object sender, EventArgs<decimal> e)
        {
            Logger.Info($"Settings: Autodownload={e.Value}");
            SettingsManager.LimitMb_Autodownload = e.Value;
            SettingsManager.Save(Logger);
        }

        private void OpenSupportPage()
        {
            string target = Properties.Resources.Web_Support;

            // Process.Start with a target that is not an executable opens it through the shell's
            // associated handler.
            System.Diagnostics.Process.Start(target);
            Logger.Debug($@"Open_Support('{target}')");
        }

        internal void OpenUpdatePage(AppVersion version)
        {
            // An empty version opens the general update page; otherwise the version is formatted
            // into the resource string.
            string target =
                version.IsEmpty
                ? MessageHelper.GetResource("Web_Update")
                : MessageHelper.GetResource("Web_UpdateForVersion", version);

            System.Diagnostics.Process.Start(target);
            Logger.Debug($@"Open_Update('{target}')");
        }

        private void OpenHelpPage()
        {
            string target = Properties.Resources.Web_Help;

            System.Diagnostics.Process.Start(target);
            Logger.Debug($@"Open_Help('{target}')");
        }

        private void ComposingSecureBarClick(bool visible)
        {
            // Does nothing when the active window has no compose controller.
            var controller = this.GetActiveComposeController();
            if (controller != null)
            {
                controller.SecureBarClick(visible);
            }
        }

        private void ViewDetailsBarClick(bool visible)
        {
            // Does nothing without an active view controller; the property setter shows or hides
            // the details.
            var controller = this.GetActiveViewController();
            if (controller != null)
            {
                controller.IsDetailsVisibled = visible;
            }
        }

        private OfficeThemesEnum GetCurrentTheme()
        {
            var ver = Globals.ThisAddIn?.Application?.Version;
            // Without a host version, the enum default is returned and the registry is not read.
            if (ver == null)
            {
                return default(OfficeThemesEnum);
            }

            var idx = ver.IndexOf('.');
            var mainver = idx < 0 ? ver : ver.Substring(0, idx);

            return RegistryHelper.ReadOfficeTheme(mainver);
        }

        private void ChangeLocalization(CultureInfo newCulture)
        {
            using (CodeDurationCalc.CreateOperationCalc("ThisAddIn_ChangeLocalization"))
            {
                // The thread falls back to the Office UI culture. The controls library, panes and
                // ribbons below still receive newCulture as given, which may be null.
                Thread.CurrentThread.CurrentCulture = newCulture ?? this.DefaultCulture;
                Thread.CurrentThread.CurrentUICulture = newCulture ?? this.DefaultCulture;

                ControlsLibrary.SettingsManager.InitSettings(
                    SettingsManager.Default,
                    Properties.Resources.ResourceManager,
                    newCulture);

                if (this.CustomTaskPanes != null)
                {
                    // ToList copies the pane collection before each pane is told to switch
                    // culture.
                    foreach (var pane in this.CustomTaskPanes.ToList())
                    {
                        pane.Control.ChangeCulture(newCulture);
                    }
                }

                this.ApplyOnlyForTypes<ILocalizable>(loc => loc.ChangeCulture(newCulture));

                // Explorer and inspector ribbons are updated only when the host and the tracked
                // explorer collection both exist.
                if (this.Application != null && this.explorers != null)
                {
                    foreach (Explorer explorer in this.explorers)
                    {
                        explorer.ChangeRibbonCulture(newCulture);
                    }

                    foreach (Inspector inspector in this.Application.Inspectors)
                    {
                        inspector.ChangeRibbonCulture(newCulture);
                    }
                }

                if (this.ribbon != null)
                {
                    // The add-in's own ribbon is wrapped in a one-element array so the collection
                    // ChangeCulture helper can be reused.
                    new Ribbon[] { this.ribbon }.ChangeCulture(newCulture);
                }
            }
        }

        /// <summary>
        /// Returns null while the manager is not ready. Otherwise it scans the clients with this
        /// address: with isConnected, the first Opened one; otherwise the first one, which must be
        /// Registered when isRegistered is set. With no match, it returns null if either flag is
        /// set, or else a placeholder.
        /// </summary>
        internal IAccountInfo GetAccount(EmailAddress accountName, bool isConnected = false, bool isRegistered = false)
        {
            if (this.IsClientManagerReady == false)
            {
                return null;
            }

            // Matching is by address only. When one address has clients under several companies,
            // the first one enumerated wins.
            foreach (var c in this.Clients.Values.Where(c => c.Key.Account == accountName))
            {
                if (!isConnected)
                {
                    // isRegistered matters only when isConnected is false.
                    if (isRegistered && c.Value.RegisterState != RegistrationStatusEnum.Registered)
                    {
                        continue;
                    }

                    return c.Key;
                }

                if (c.Value.State == ClientStateEnum.Opened)
                {
                    return c.Key;
                }
            }

            if (isConnected
                || isRegistered)
            {
                return null;
            }

            return
                new AccountInfoHelper
                {
                    Account = accountName,
                    ClientState = ClientStateEnum.Registered,
                    RegisterState = RegistrationStatusEnum.NotRegistered
                };
        }

        /// <summary>
        /// An empty address gives null before the company is checked, and a null company throws.
        /// Without either flag, an unknown account gives a placeholder carrying the company.
        /// </summary>
        internal IAccountInfo GetAccount(string companyName, EmailAddress accountName, bool connected = false, bool isRegistered = false)
        {
            // The address is checked against the Empty value before anything else.
            if (accountName == EmailAddress.Empty)
            {
                return null;
            }

            if (companyName == null)
            {
                throw new ArgumentNullException("companyName", "companyName can not be null");
            }

            // The lookup uses the exact company and address pair.
            var key = new ClientKey(companyName, accountName);

            KeyValuePair<IAccountInfo, IRdClient> c;
            if (this.Clients.TryGetValue(key, out c))
            {
                if (!connected)
                {
                    if (isRegistered==false || c.Value.RegisterState == RegistrationStatusEnum.Registered)
                    {
                        return c.Key;
                    }
                }
                else
                {
                    // With connected set, isRegistered is not checked.
                    if (c.Value.State == ClientStateEnum.Opened)
                    {
                        return c.Key;
                    }
                }
            }

            if (!connected && !isRegistered)
            {
                // This placeholder sets only the account and company. ClientState and
                // RegisterState keep AccountInfoHelper's defaults, unlike the placeholder from the
                // address-only overload.
                return new AccountInfoHelper { Account = accountName, Company = companyName };
            }
            else
            {
                return null;
            }
        }

        internal IAccountInfo GetAccount(MailItem mailItem, bool connected = false, bool registered = false)
        {
            if (mailItem == null)
            {
                return null;
            }

            string companyName = null;

            StealthLink link;
            // Mail that carries a link must also name a company in it. A link without one gives
            // null instead of falling back to the address-only lookup.
            if (OutlookHelper.GetStealthLink(mailItem, out link))
            {
                companyName = link.GetPridetiaCompany();
                if (string.IsNullOrEmpty(companyName))
                {
                    return null;
                }
            }

            // The account address is chosen using the cached Outlook account list, which may be
            // loaded here on first use.
            var accountAddress = OutlookHelper.GetAccountAddress(mailItem, this.OutlookAccounts);

            // Mail without a link falls back to the address-only overload.
            if (companyName != null)
            {
                return this.GetAccount(companyName, accountAddress, connected, registered);
            }
            else
            {
                return this.GetAccount(accountAddress, connected, registered);
            }
        }

        internal void ShowAccountsPane()
        {
            Logger.Info("Show pane: Accounts");

            // Null when the manager is not ready, and the pane's Init then receives that null.
            IList<IAccountInfo> info = this.IsClientManagerReady 
                ? this.Clients.Values.Select(v => v.Key).ToList() 
                : null;

            Action<IInitablePane> action
                = initable =>
                {
                    (initable as IInitablePane<IEnumerable<IAccountInfo>>).Init(info);

                    var spAccounts = initable as SpAccounts;
                    // The five handlers are attached inside the action that ShowPane receives.
                    spAccounts.AddAccountClick += this.AccountsPane_AddAccount;
                    spAccounts.Registration += this.AccountDetailsPane_Registration;
                    spAccounts.ShowDetails += this.AccountsPane_ShowDetails;
                    spAccounts.Disconnect += this.AccountDetailsPane_Disconnect;
                    spAccounts.Connect += this.AccountDetailsPane_Connect;
                };

            this.PaneManager.ShowPane<SpAccounts>(action);
        }

        private void AccountsPane_AddAccount(object sender, EventArgs e)
        {
            IAccountInfo info = null;
            // A null info opens the dialog for a new account.
            this.RegisterAndAddAccount(ref info);
        }

        /// <summary>
        /// When info names an existing account, its client is released before the dialog opens. On
        /// success the new client replaces it. If the dialog is cancelled, a new client is attached
        /// in place of the released one. An existing AccountInfoHelper is updated in place, so
        /// callers holding it see the new data. Any other info is replaced through the ref
        /// parameter.
        /// </summary>
        internal bool RegisterAndAddAccount(ref IAccountInfo info)
        {
            try
            {
                KeyValuePair<IAccountInfo, IRdClient> replacement;
                using (IRegistration regPane = new RegistrationHelper())
                {
                    regPane.SetAvailableAccounts(this.OutlookAccounts);
                    if (info != null)
                    {
                        if (this.Clients.TryGetValue(info.GetKey(), out replacement))
                        {
                            this.ReleaseClient(replacement.Value);
                        }

                        ((IInitablePane<IAccountInfo>)regPane).Init(info);
                    }

                    using (var regForm = new RegistrationForm(regPane))
                    {
                        ((IScalable)regForm).ScaleFactor = CommonTypes.Middle(this.ScaleFactor);
                        // Any result other than OK counts as a cancel.
                        if (DialogResult.OK != regForm.ShowDialog())
                        {
                            Logger.Info("RegisterAndAddAccount(..) => Cancelled");
                            if (info != null && this.Clients.TryGetValue(info.GetKey(), out replacement))
                            {
                                // The released client has been disposed, so its entry is removed,
                                // and a new client is created and attached under the original
                                // info. If creation fails, the account is left without a client.
                                this.Clients.Remove(info.GetKey());
                                var rdc = this.ClientsManager.CreateClient(info.GetKey());
                                if (!rdc.IsError())
                                {
                                    this.AttachClient(this.Clients, info.GetKey(), new KeyValuePair<IAccountInfo, IRdClient>(replacement.Key, rdc.Value));
                                }
                            }
                            return false;
                        }

                        // The pane hands over its client before the using blocks dispose the pane
                        // and the form.
                        replacement = regPane.WithdrawClientValue();
                    }
                }

                // AddAccount attaches the client, updates the accounts pane, notifies listeners
                // and saves settings.
                this.AddAccount(replacement);

                var accountInfo = info as AccountInfoHelper;
                if (accountInfo != null)
                {
                    accountInfo.Reinit(replacement.Key);
                }
                else
                {
                    info = replacement.Key;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        internal bool RegisterAndAddAccount(ClientKey key, out IAccountInfo info)
        {
            // info stays null on cancel or error.
            info = null;

            try
            {
                KeyValuePair<IAccountInfo, IRdClient> replacement;
                using (IRegistration regPane = new RegistrationHelper())
                {
                    regPane.SetAvailableAccounts(this.OutlookAccounts);
                    // An empty key opens the dialog for a new account. Otherwise the existing
                    // client for the key is released first.
                    if (!key.IsEmpty)
                    {
                        if (this.Clients.TryGetValue(key, out replacement))
                        {
                            this.ReleaseClient(replacement.Value);
                        }

                        ((IInitablePane<ClientKey>)regPane).Init(key);
                    }

                    using (var regForm = new RegistrationForm(regPane))
                    {
                        ((IScalable)regForm).ScaleFactor = CommonTypes.Middle(this.ScaleFactor);
                        if (DialogResult.OK != regForm.ShowDialog())
                        {
                            Logger.Info("RegisterAndAddAccount(..) => Cancelled");
                            // On cancel, this overload does not attach a new client for the key.
                            return false;
                        }

                        replacement = regPane.WithdrawClientValue();
                    }
                }

                this.AddAccount(replacement);
                info = replacement.Key;

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        internal void AddAccount(KeyValuePair<IAccountInfo, IRdClient> value)
        {
            // The dictionary key comes from the client, not from the info.
            ClientKey key = value.Value.Key;
            IAccountInfo info = value.Key;

            // If the key already has a client, AttachClient releases it before storing this one.
            this.AttachClient(this.Clients, key, value);

            var spAccounts = this.PaneManager.SearchTaskPane<SpAccounts>();
            if (spAccounts != null)
            {
                spAccounts.AddAccountBox(info);
            }

            // Listeners are notified before the settings are saved.
            this.StateChangedUpdatables(info);
            this.SaveAccountsSettings();
        }

        private void AccountsPane_ShowDetails(object sender, EventArgs<IAccountInfo> e)
        {
            IAccountInfo info = e.Value;
            // The sender's index links the details pane to the accounts pane that raised the
            // event.
            int sentIndex = (sender as IIndexedPane).Index;
            EmailViewController.StartAsync(this.GetActiveViewController(), () => {this.ShowAccountDetailsPane(info, sentIndex);});
        }

        private void ShowAccountDetailsPane(IAccountInfo info, int sentIndex)
        {
            Logger.Info($"Show pane: Account details({info.AsString()}, sentIndex={sentIndex})");

            // ShowNextPane chains the details pane after sentIndex, and its five events are
            // attached on each show.
            var pane = this.PaneManager.ShowNextPane<SpAccountDetails, IAccountInfo>(info, sentIndex);
            pane.Connect += this.AccountDetailsPane_Connect;
            pane.Registration += this.AccountDetailsPane_Registration;
            pane.ChangePassword += this.AccountDetailsPane_ChangePassword;
            pane.Disconnect += this.AccountDetailsPane_Disconnect;
            pane.Delete += this.AccountDetailsPane_Delete;
        }

        private void AccountDetailsPane_Registration(object sender, EventArgs<IAccountInfo> e)
        {
            // The sending pane is closed before the modal registration dialog opens.
            this.PaneManager.ClosePane(sender as IIndexedPane);
            IAccountInfo info = e.Value;
            this.RegisterAndAddAccount(ref info);
        }

        private void AccountDetailsPane_Connect(object sender, EventArgs<IAccountInfo> e)
        {
            IAccountInfo info = e.Value;
            int sentIndex = (sender as IIndexedPane).Index;
            // The connect pane is chained after the pane that raised the event, and it is opened
            // through StartAsync.
            EmailViewController.StartAsync(this.GetActiveViewController(), () => {this.Connect(info, sentIndex);});
        }

        private void AccountsDropEntered()
        {
            // The idle timer stops first; StateChangedUpdatables re-arms it when an account opens
            // again.
            this.StopIdleWaiting();

            // Clients whose state lies strictly between Registered and Closed in enum order are
            // logged out. ToList takes a copy first, so a handler that detaches a client during
            // Logout cannot break the enumeration.
            this.Clients.Values
                .Where(c => c.Value.State > ClientStateEnum.Registered && c.Value.State < ClientStateEnum.Closed)
                .ToList()
                .ForEach(c => { c.Value.Logout(); });
        }

        private void ConnectPane_Restore(object sender, EventArgs<IAccountInfo> e)
        {
            IAccountInfo info = e.Value;
            int sendIndex = (sender as IIndexedPane).Index;
            // Opens the restore pane chained after the connect pane that raised the event.
            EmailViewController.StartAsync(this.GetActiveViewController(), () => {this.ShowAccountRestorePane(info, sendIndex);});
        }

        private void ShowAccountRestorePane(IAccountInfo info, int sentIndex)
        {
            Logger.Info($"Show pane: Account Restore ({info.AsString()}, sentIndex={sentIndex})");

            this.PaneManager.ShowNextPane<SpAccountResetPassword, IAccountInfo>(info, sentIndex);
        }

        private void AccountDetailsPane_ChangePassword(object sender, EventArgs<IAccountInfo> e)
        {
            var accPane = sender as SpAccountDetails;
            // The change-password pane is chained after the details pane that raised the event.
            this.PaneManager.ShowNextPane<SpAccountChangePassword, IAccountInfo>(e.Value, accPane);
        }

        private void AccountDetailsPane_Disconnect(object sender, EventArgs<IAccountInfo> e)
        {
            this.Disconnect(e.Value);
        }

        private void AccountDetailsPane_Delete(object sender, EventArgs<IAccountInfo> e)
        {
            var pane = sender as SpAccountDetails;
            this.RemoveAccount(e.Value, ((IIndexedPane)pane).Index);
        }

        internal void RemoveAccount(IAccountInfo info, int detailsIndex)
        {
            Logger.Info($"Remove Account({info.AsString()}, {detailsIndex})");

            ClientKey key = info.GetKey();
            KeyValuePair<IAccountInfo, IRdClient> c;
            if (this.Clients.TryGetValue(key, out c))
            {
                // DetachClient removes the entry, releases the client, and disposes its content
                // managers and delivery info controllers.
                this.DetachClient(key);

                // The cache is deleted and settings are saved after detaching, so the saved list
                // no longer contains the account.
                this.ClientsManager.DeleteCache(key);
                this.SaveAccountsSettings();

                var spAccounts = this.PaneManager.SearchTaskPane<SpAccounts>();
                if (spAccounts != null)
                {
                    spAccounts.RemoveAccountBox(info);
                }

                // The details pane at detailsIndex is closed after its account box is removed.
                this.PaneManager.ClosePane(detailsIndex);

                // Listeners receive an info built with the default client state and no cause. For
                // a key with no client, none of this runs.
                info = c.GetAccountInfo(default(ClientStateEnum), null);
                this.StateChangedUpdatables(info);
            }
        }

        internal bool SwitchToPane(IAccountInfo info)
        {
            // Only visible panes that compare equal to the account count, and the first such pane
            // is brought forward.
            var panel = (IBasePane)this.PaneManager.SearchTaskPane<IComparable<IAccountInfo>>
                (c =>
                {
                    var bp = c as IBasePane;
                    return bp != null
                           && bp.CustomTaskPane.Visible
                           && c.CompareTo(info) == 0;
                });

            if (panel == null)
                return false;

            this.PaneManager.SetVisible(panel);
            return true;
        }

        internal void Connect(IAccountInfo accountInfo, int? sentIndex = null)
        {
            // An existing connect pane is looked up as a top-level pane when sentIndex is null, or
            // as the pane chained after sentIndex otherwise.
            var pane
                = sentIndex == null
                      ? this.PaneManager.SearchTaskPane<SpAccountConnect>()
                      : this.PaneManager.SearchTaskPane<SpAccountConnect>(p => ((IChainedPane)p).PrevIndex == sentIndex);

            if (pane == null)
            {
                pane = sentIndex == null
                    ? this.PaneManager.ShowPane<SpAccountConnect, IAccountInfo>(accountInfo)
                    : this.PaneManager.ShowNextPane<SpAccountConnect, IAccountInfo>(accountInfo, sentIndex.Value);

                // Restore is subscribed only when the pane is created, so a reused pane does not
                // get a second handler.
                pane.Restore += this.ConnectPane_Restore;
            }
            else
            {
                // A reused pane loses its child panes and is set up again for the new account
                // before it is shown.
                this.PaneManager.CloseChilds(pane);
                ((IInitablePane<IAccountInfo>)pane).Init(accountInfo);
                this.PaneManager.SetVisible(pane);
            }
        }

        private void Disconnect(IAccountInfo info)
        {
            Logger.Info($"Logout: Account({info.AsString()})");

            KeyValuePair<IAccountInfo, IRdClient> c;
            if (this.Clients.TryGetValue(info.GetKey(), out c))
            {
                // Unknown accounts are ignored; otherwise the client logs out.
                c.Value.Logout();
            }
        }

        internal void StartUserSet(IAccountInfo info, string login, string phone, OperationResultHandler<UserSetResultEnum> operationResult)
        {
            Logger.Info($"> StartUserSet({info.AsString()}, user:{login})");

            KeyValuePair<IAccountInfo, IRdClient> c;
            if (this.Clients.TryGetValue(info.GetKey(), out c))
            {
                // With no client for the account, the handler is never called. Otherwise the
                // result is logged and passed on.
                c.Value.StartUserSet((EmailAddress)login, phone,
                    r =>
                    {
                        Logger.Info($"< EndUserSet({r})");
                        operationResult(r);
                    });
            }
        }

        internal void StartUserCheck(IAccountInfo info, string user, OperationResultHandler<UserCheckResultEnum> userCheckResult)
        {
            Logger.Info($"> StartUserCheck({info.AsString()}, user:{user})");

            KeyValuePair<IAccountInfo, IRdClient> c;
            if (this.Clients.TryGetValue(info.GetKey(), out c))
            {
                // Same pattern as StartUserSet: the result is logged, and nothing happens for an
                // account without a client.
                c.Value.StartUserCheck((EmailAddress)user,
                    r =>
                    {
                        Logger.Info($"< EndUserCheck({r})");
                        userCheckResult(r);
                    });
            }
        }

        internal IEnumerable<ICountryPhoneCode> GetSupportedCountries(IAccountInfo info)
        {
            KeyValuePair<IAccountInfo, IRdClient> c;
            // Null for an account without a client.
            return this.Clients.TryGetValue(info.GetKey(), out c) == true
                       ? c.Value.SupportedCountries
                       : null;
        }

        internal void AddWrapper(IDisposable wrapper)
        {
            // ItemWrappers serves as its own lock for adding, removing and copying.
            lock (this.ItemWrappers)
            {
                this.ItemWrappers.Add(wrapper);
            }
        }

        internal bool RemoveWrapper(IDisposable wrapper)
        {
            lock (this.ItemWrappers)
            {
                return this.ItemWrappers.Remove(wrapper);
            }
        }

        private List<T> GetWrappersList<T>() where T : IDisposable
        {
            List<T> typedList = null;
            lock (this.ItemWrappers)
            {
                // A typed copy is taken under the lock, so callers run their actions without
                // holding it.
                typedList = this.ItemWrappers.OfType<T>().ToList();
            }

            return typedList;
        }

        private void ApplyForWrappers<T>(Action<T> action) where T : IDisposable
        {
            var typedList = this.GetWrappersList<T>();
            typedList.ForEach(arg => action(arg));
        }

        internal T GetWrapper<T>(Func<T, bool> condition = null) where T : IDisposable
        {
            var typedList = this.GetWrappersList<T>();
            // Returns the first wrapper of type T that matches the condition, or default when none
            // does.
            return condition != null
                       ? typedList.FirstOrDefault(f => condition(f))
                       : typedList.FirstOrDefault();
        }

        internal MailItemWrapper GetItemWrapper(MailItem mailItem)
        {
            return this.GetWrapper<MailItemWrapper>(w => w.CompareMailItem(mailItem));
        }

        internal void UpdateCurrentAccountInfo(EmailAddress accountName)
        {
            lock (lockCurrentAccountInfo)
            {
                // GetAccount returns null before the manager is ready, and a placeholder for an
                // unknown address after that.
                currentAccountInfo = this.GetAccount(accountName);
            }
        }

        internal bool CheckShowPridetiaPane(MailItem mailItem, out StealthLink link)
        {
            link = default(StealthLink);
            // Only sent mail that carries a link qualifies.
            if (mailItem == null || !mailItem.Sent)
            {
                return false;
            }

            if (OutlookHelper.GetStealthLink(mailItem, out link))
            {
                // Before the manager is ready, every sent mail with a link qualifies; after that,
                // the link must also name a company.
                if(this.IsClientManagerReady == false)
                    return true;

                return string.IsNullOrEmpty(link.GetPridetiaCompany()) == false;
            }

            return false;
        }

        internal void ShowAboutPane()
        {
            Logger.Info("Show pane: About");

            this.PaneManager.ShowPane<SpAbout>();
        }

        internal void ClosePane(IBasePane basePane, int delay = 10)
        {
            // Closing is put off through StartAsync with the given delay, which defaults to 10.
            EmailViewController.StartAsync(this.GetActiveViewController(), () => {Globals.ThisAddIn.PaneManager.ClosePane(basePane);}, delay);
        }

        private void CheckEventTimerStarted()
        {
            // Double-checked, with the timer object as the lock. The flag is set before
            // InitEventHandler runs, so a nested call during that method returns at once. If
            // InitEventHandler throws, the flag stays set and the start is not tried again.
            if (!this.eventTimerStarted)
            {
                lock(this.eventHandleTimer)
                {
                    if(!this.eventTimerStarted)
                    {
                        this.eventTimerStarted = true;
                        this.InitEventHandler();
                    }
                }
            }
        }

        private void LeaveActiveSecuredEmail()
        {
            using (Logger.EnterFunction("LeaveActiveSecuredEmail"))
            {
                // In each explorer, the first selected mail that carries a link makes that
                // explorer switch to the root of the mail's folder tree, which moves the view away
                // from the message.
                OutlookHelper.ApplyForEach(
                    this.Application.Explorers, (Explorer explorer) =>
                    {
                        OutlookHelper.ApplyUntil<Selection, object>(explorer.Selection, item =>
                        {
                            var mailItem = item as MailItem;
                            if (mailItem == null)
                            {
                                return false;
                            }

                            StealthLink link;
                            if (!OutlookHelper.GetStealthLink(mailItem, out link))
                            {
                                return false;
                            }

                            ComObjectWrapper<MAPIFolder> folder = null;
                            try
                            {
                                folder = (mailItem.Parent as MAPIFolder).WithComCleanup();
                                MAPIFolder parent;
                                // Climbs Parent links while they are folders. Each wrapper is
                                // disposed before moving up, so only the root's wrapper stays
                                // live.
                                while ((parent = folder.Resource?.Parent as MAPIFolder) != null)
                                {
                                    folder.Dispose();
                                    folder = parent.WithComCleanup();
                                }

                                explorer.CurrentFolder = folder.Resource;
                                // Returning true ends the selection scan for this explorer.
                                return true;
                            }
                            finally
                            {
                                // The last wrapper is disposed whether or not the assignment
                                // succeeded.
                                folder?.Dispose();
                            }
                        });
                    });
            }
        }

        private IViewController GetActiveViewController()
        {
            // ActiveWindow returns an explorer or an inspector as object; dynamic lets the
            // matching FindViewController overload be chosen at run time.
            dynamic aw = this.Application.ActiveWindow();
            return aw == null ? null : EmailControllersManager.FindViewController(aw);
        }

        private IComposeController GetActiveComposeController()
        {
            // Same late-bound lookup as GetActiveViewController, but for compose controllers.
            dynamic aw = this.Application.ActiveWindow();
            return aw == null ? null : EmailControllersManager.FindComposeController(aw);
        }

        private ComObjectWrapper<MailItem> GetActiveEmail()
        {
            // The caller owns the returned wrapper and must dispose it. The result is null when
            // nothing qualifies or a COM call fails.
            ComObjectWrapper<MailItem> result = null;
            try
            {
                using (var explorerWrap = (this.Application.ActiveWindow() as Explorer).WithComCleanup())
                using (var folderWrap = explorerWrap.Resource?.CurrentFolder.WithComCleanup())
                using (var selWrap = explorerWrap.Resource?.Selection.WithComCleanup())
                {
                    // An explorer selection is skipped when the current folder is the Outbox; a
                    // missing folder does not block it.
                    if (folderWrap?.Resource == null
                        || folderWrap.Resource.IsDefaultFolder(OlDefaultFolders.olFolderOutbox) == false)
                    {
                        if (selWrap?.Resource != null && selWrap.Resource.Count > 0)
                        {
                            // Outlook collections start at 1, so index 1 is the first selected
                            // item. An item that is not mail gives a wrapper with a null resource.
                            result =
                                (explorerWrap.Resource.Selection[1] as MailItem).WithComCleanup();
                        }
                    }
                }

                // With no usable selection, the active inspector's item is tried instead, and
                // dropped if it sits in the Outbox.
                if (result?.Resource == null)
                {
                    using (var inspectorWrap = (this.Application.ActiveWindow() as Inspector).WithComCleanup())
                    {
                        if (inspectorWrap.Resource != null)
                        {
                            result = (inspectorWrap.Resource.CurrentItem as MailItem).WithComCleanup();
                            if (result?.Resource != null
                                &&
                                result.Resource.IsLocatedIntoDefaultFolder(OlDefaultFolders.olFolderOutbox))
                            {
                                result.Dispose();
                                result = null;
                            }
                        }
                    }
                }
            }
            catch (COMException)
            {
                // On a COM error, any partial result is disposed and null is returned.
                if (result != null)
                {
                    result.Dispose();
                    result = null;
                }
            }

            return result;
        }

        private string SerializeClients()
        {
            try
            {
                // Only the account infos are serialized. On failure null is returned, and
                // SaveAccountsSettings stores that null.
                return AccountInfoHelper.XmlSerialize(this.Clients.Values.Select(v => v.Key).ToList());
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SerializeClients error");
            }

            return null;
        }

        private Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> ParseClients(string xmlSerializedClients)
        {
            // Filled as a new dictionary and returned, so the Clients field is assigned only after
            // parsing ends.
            var newClients = new Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>>();

            try
            {
                var accounts = AccountInfoHelper.XmlDeserialize(xmlSerializedClients);
                if (accounts != null && accounts.Any())
                {
                    accounts.ForEach(info =>
                    {
                        var key = info.GetKey();

                        // Accounts whose client cannot be created are dropped without a log entry
                        // and are missing from the next save.
                        var rdc = this.ClientsManager.CreateClient(key);
                        if (!rdc.IsError())
                        {
                            var value = rdc.Value;
                            // Duplicate keys in the stored list are handled by AttachClient, which
                            // releases the earlier client.
                            this.AttachClient(newClients, key,
                                new KeyValuePair<IAccountInfo, IRdClient>(info, value));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure keeps every client attached before it.
                Logger.Error(ex, "ParseClients error");
            }

            return newClients;
        }

        private void ReleaseClients()
        {
            // && binds tighter than ||, so this returns early when closing before any manager
            // exists, or when the manager result is an error.
            if (this.managerResult == null && this.isClosing
                || this.managerResult.IsError())
            {
                return;
            }

            using (Logger.EnterFunction("ReleaseClients"))
            {
                try
                {
                    // The keys are copied first because DetachClient removes entries.
                    foreach (var key in this.Clients.Keys.ToList())
                    {
                        this.DetachClient(key);
                    }

                    if (this.managerResult != null && !this.managerResult.IsError())
                    {
                        this.ClientsManager.Dispose();
                    }
                }
                finally
                {
                    // The dictionary is cleared and the manager result reset even if detaching
                    // throws. The Clients field keeps the now-empty dictionary.
                    this.Clients.Clear();
                    this.managerResult = null;
                }
            }
        }

        #endregion

        #region events updatable helpers

        private void ApplyOnlyForTypes<T>(Func<T, bool> reason, Action<T> action) where T : class
        {
            // Listeners are filtered by type and condition into a list before acting, so listeners
            // added or removed by an action do not disturb the loop.
            this.UpdatableList
                    .OfType<T>()
                    .Where(a => reason(a))
                    .ToList()
                    .ForEach(arg => action(arg as T));
        }

        private void ApplyOnlyForTypes<T>(Action<T> action) where T : class
        {
            // Same copy-then-act pattern without a condition; every listener of type T is called.
            this.UpdatableList
                    .OfType<T>()
                    .ToList()
                    .ForEach(arg => action(arg as T));
        }

        private string GetInfo()
        {
            StringBuilder sb = new StringBuilder();

            // Only counts are written, for the out-of-memory log entry.
            sb.AppendLine($"Version: {Version}");
            sb.AppendLine($"CustomTaskPanes[{this.CustomTaskPanes.Count}]");
            sb.AppendLine($"Updatables[{this.UpdatableList.Count}]:");
            sb.AppendLine($"Wrappers[{this.ItemWrappers.Count}]:");
            sb.AppendLine($"Clients[{this.Clients.Count}]:");
            
            sb.AppendLine(DownloadContentManager.GetInfo());

            return sb.ToString();
        }


        private void AttachClient(Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> clients, ClientKey key, KeyValuePair<IAccountInfo, IRdClient> client)
        {
            // The lock covers the replace-or-add step and the subscriptions together. The
            // dictionary is a parameter so ParseClients can fill a new one before it becomes
            // Clients.
            lock (clientAttaching)
            {
                KeyValuePair<IAccountInfo, IRdClient> replacement;
                if (clients.TryGetValue(key, out replacement))
                {
                    // An existing client under the key is unsubscribed and disposed before it is
                    // overwritten.
                    this.ReleaseClient(replacement.Value);
                    clients[key] = client;
                }
                else
                {
                    clients.Add(key, client);
                }

                Logger.Info($"AttachClient({key})");

                // The subscriptions are added after the entry is stored, so handlers can find the
                // client by its key.
                client.Value.StateChanged += this.RdClient_StateChanged;
                client.Value.DeliveryUpdate += this.RdClient_DeliveryUpdate;
                client.Value.ResourceDestroy += this.RdClient_ResourceDestroy;
            }
        }

        private void DetachClient(ClientKey key)
        {
            KeyValuePair<IAccountInfo, IRdClient> c;
            if (this.Clients.TryGetValue(key, out c))
            {
                // The entry is removed from the dictionary first, and then the client is
                // unsubscribed and disposed.
                this.Clients.Remove(key);
                this.ReleaseClient(c.Value);

                // Content managers and delivery info controllers that belong to this client are
                // disposed as well.
                this.ApplyOnlyForTypes<IContentManager>(m => m.ResourceKey.Client == key, m => m.Dispose());
                this.ApplyOnlyForTypes<IDeliveryInfoController>(di => di.ClientKey == key, di => di.Dispose());
            }
        }

        private void ReleaseClient(IRdClient client)
        {
            Logger.Info($"ReleaseClient({client.Key})");

            // Handlers are removed before Dispose, so a client being disposed cannot call back
            // into the add-in.
            client.StateChanged -= this.RdClient_StateChanged;
            client.DeliveryUpdate -= this.RdClient_DeliveryUpdate;
            client.ResourceDestroy -= this.RdClient_ResourceDestroy;
            client.Dispose();
        }

        #endregion events updatable helpers

        #region events handling

        private void RdClient_StateChanged(object sender, EventArgs<ClientStateEnum> e)
        {
            var client = sender as IRdClient;
            ClientKey key = client.Key;
            ClientStateEnum state = e.Value;
            // The cause is present only when the event carries a second value of type IResult.
            var cause = (e as EventArgs<ClientStateEnum, IResult>)?.SecondValue;
            var causeLine = cause == null ? "" : $", casue:{cause.GetMessage()}";

            Logger.Info($@"Client({key}).State_Changed({state}{causeLine})");

            KeyValuePair<IAccountInfo, IRdClient> accountWithClient;
            // Events from clients that are no longer in the dictionary are ignored.
            if (!this.Clients.TryGetValue(key, out accountWithClient))
            {
                return;
            }

            var info = accountWithClient.GetAccountInfo(state, cause);

            // An unregistered client is detached once it reports the Registered state. A
            // registered client that opens or reports Registered gets an account box.
            if (client.RegisterState != RegistrationStatusEnum.Registered)
            {
                if (state == ClientStateEnum.Registered)
                {
                    this.DetachClient(key);
                }
            }
            else if (state == ClientStateEnum.Opened || state == ClientStateEnum.Registered)
            {
                var spAccounts = this.PaneManager.SearchTaskPane<SpAccounts>();
                if (spAccounts != null)
                {
                    spAccounts.AddAccountBox(info);
                }
            }

            // While the add-in is locked, the dictionary and pane updates above still happen, but
            // listeners are not notified.
            if (Globals.ThisAddIn.IsAddInLocked)
            {
                return;
            }

            this.StateChangedUpdatables(info);
        }

        private void RdClient_DownloadProcessing(ResourceKey key, IDownloadProcessing processing)
        {
            Logger.Trace($"Resource_DownloadProcessing({key}, processing:{processing})");

            this.ApplyOnlyForTypes<IDownloadListener>(u => u.Processing(key, processing));
        }

        private void RdClient_DownloadComplete(ResourceKey key, IResult<ICryptocontent> result)
        {
            // The log line carries either the error message or the content description.
            var resultInfo = result.IsError()
                                 ? $", casue:{result.GetMessage()}"
                                 : $"content:{result.Value}";

            Logger.Info($"Resource_DownloadComplete({key}, {resultInfo})");

            this.ApplyOnlyForTypes<IDownloadListener>(u => u.Complete(key, result));
        }

        private void RdClient_UploadLinkObtained(ClientKey client, Int32 requestId, IResult<StealthLink> result)
        {
            // Upload events go only to listeners whose Client matches the uploading client; the
            // request id tells apart uploads from the same client.
            this.ApplyOnlyForTypes<IUploadListener>(
                l => l.Client == client,
                l => l.LinkObtained(requestId, result));
        }

        private void RdClient_UploadProcessing(ClientKey client, Int32 requestId, IUploadProcessing processing)
        {
            this.ApplyOnlyForTypes<IUploadListener>(
                l => l.Client == client,
                l => l.Processing(requestId, processing));
        }

        private void RdClient_UploadComplete(ClientKey client, Int32 requestId, IResult result)
        {
            this.ApplyOnlyForTypes<IUploadListener>(
                l => l.Client == client,
                l => l.Complete(requestId, result));
        }

        void RdClient_DeliveryInfosResult(StealthLink link, IResult<DeliveryInfos> res)
        {
            this.ApplyOnlyForTypes<IDeliveryInfosListener>(u => u.GetDeliveryInfosResult(link, res));
        }

        private void RdClient_DeliveryUpdate(object sender, EventArgs<StealthLink, DeliveryInfo> e)
        {
            ClientKey key = (sender as IRdClient).Key;
            // Delivery updates are filtered by client key, unlike RdClient_DeliveryInfosResult.
            this.ApplyOnlyForTypes<IDeliveryInfosListener>(
                u => u.ClientKey == key,
                u => u.DeliveryInfoUpdate(e.FirstValue, e.SecondValue));
        }

        private void RdClient_ResourceDestroy(object sender, EventArgs<StealthLink, DateTime> e)
        {
            // The link and the sending client's key form the resource key given to destroy
            // listeners.
            var key = new ResourceKey((sender as IRdClient).Key, e.Value);
            DateTime destroyDate = e.SecondValue;
            this.ApplyOnlyForTypes<IResourceDestroyListener>(u => u.Destroy(key, destroyDate));
        }


        private void InitEventHandler()
        {
            // After ReleaseEventHandler has run, the timer cannot be started again.
            if (this.isTimerDisposed)
            {
                throw new Exception("Events Handler Timer can not be disposed");
            }

            // The first tick waits DurationMs_DelayedInit milliseconds; later ticks use 50 ms.
            this.eventHandleTimer.Interval = SettingsManager.DurationMs_DelayedInit;
            this.eventHandleTimer.Tick += this.EventHandleTimer_Tick;
            this.eventHandleTimer.Start();
        }

        private void ReleaseEventHandler()
        {
            if (this.isTimerDisposed)
                return;
            // The flag makes release idempotent and makes InitEventHandler throw afterwards.
            this.isTimerDisposed = true;

            this.eventHandleTimer.Enabled = false;
            this.eventHandleTimer.Dispose();
            this.eventHandleTimer.Tick -= this.EventHandleTimer_Tick;
        }

        private void EventHandleTimer_Tick(object sender, EventArgs e)
        {
            var timer = sender as System.Windows.Forms.Timer;
            // The timer is stopped while the tick runs, so work that pumps messages, such as a
            // message box, cannot run this method again before it finishes.
            timer?.Stop();

            try
            {
                // Each tick does one job, in priority order: startup once, then a pending theme
                // change, and otherwise compose and client events. For example, a theme change
                // pushes event dispatch back by one 50 ms tick.
                if (Interlocked.Exchange(ref this.initialization, 0) != 0)
                {
                    this.Initialization();
                }
                else if (Interlocked.Exchange(ref this.isThemeChanged, 0) != 0)
                {
                    var theme = this.GetCurrentTheme();
                    Logger.Debug($"Apply new theme: {theme}");

                    SettingsManager.UpdateThemeBackgrounds(theme);
                    this.PaneManager.UpdateThemeBackgrounds(theme);

                    // Panes redraw their custom design after the theme backgrounds are updated.
                    this.ApplyOnlyForTypes<IPane>(p => p.CustomDesigner());
                }
                else
                {
                    this.ApplyForWrappers<EmailComposeController>(wrapper => wrapper.HandleEvents());

                    // The ClientsManager getter throws when the manager result is an error, and
                    // the catch below logs it.
                    this.ClientsManager.DispatchClientsEvents();
                }
            }
            catch (OutOfMemoryException error)
            {
                // Out-of-memory is logged with the counts of panes, updatables, wrappers and
                // clients.
                Logger.Error(error, $"OutOfMemoryException{Environment.NewLine}{this.GetInfo()}{Environment.NewLine}");
            }
            catch (Exception error)
            {
                Logger.Error(error);
            }
            finally
            {
                // The timer restarts with a 50 ms interval unless the manager result is an error,
                // so an error result ends the loop.
                if (timer != null && !this.managerResult.IsError())
                {
                    timer.Interval = 50;
                    timer.Start();
                }
            }
        }
        #endregion

        #region VSTO generated code

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory , System.IServiceProvider serviceProvider) :
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            this.missing = System.Type.Missing;
            // The factory is stored in Globals before Initialize runs, because InitializeControls
            // uses it to create the task pane collection.
            Globals.Factory = factory;
        }

        /// <summary>
        /// Initialize add-in.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            // Application is set before Globals.ThisAddIn, so code that goes through
            // Globals.ThisAddIn?.Application finds the host.
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
            Globals.ThisAddIn = this;
            global::System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        /// <summary>
        /// Allows the add-in to initialize after the InternalStartup method is called and after the add-in is connected to the host.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            // InternalStartup runs before OnStartup.
            this.InternalStartup();
            this.OnStartup();
        }

        /// <summary>
        /// Initializes the data bindings for add-ins and content in document-level customizations.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        /// <summary>
        /// Initializes the contents of cache.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            // Without a data host there is no cached data to fill.
            if (this.DataHost == null)
                return;

            if (this.DataHost.IsCacheInitialized)
                this.DataHost.FillCachedData(this);
        }
        
        /// <summary>
        /// Initializes data on the controls.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }
        
        /// <summary>
        /// Associates and displays data on the controls.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }
        
        /// <summary>
        /// Initializes caching on the specified member.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }
        
        /// <summary>
        /// Stops caching on the specified member.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }
        
        /// <summary>
        /// Determines whether the specified member is cached.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }
        
        /// <summary>
        /// Starts the initialization of the add-in and its constituents.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }
        
        /// <summary>
        /// Completes the initialization of the add-in and its constituents.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }
        
        /// <summary>
        /// Creates the controls and components in the add-in.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            // The task pane collection exists only after this call, which Initialize makes after
            // InitializeCachedData.
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }
        
        /// <summary>
        /// Creates the components in the add-in.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }
        
        /// <summary>
        /// Determines whether the specified member needs to be filled with data.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        /// <summary>
        /// Performs tasks when the add-in shuts down.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            ((System.IDisposable)(this.CustomTaskPanes)).Dispose();
            // The task pane collection is disposed before the base shutdown runs.
            base.OnShutdown();
        }
        #endregion
    }
}
