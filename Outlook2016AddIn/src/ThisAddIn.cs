/*
 * Hosts the add-in's runtime logic in Outlook. It keeps a lazily built table of secure-mail
 * clients keyed by account and service, reacts to Outlook explorer, inspector and item events, and
 * answers the ribbon's click and state callbacks. Registry watchers for the theme and for the
 * profile's accounts only raise flags under locks. A WinForms timer tick consumes those flags:
 * one-time initialization first, then a pending theme change, then a pending account change, and
 * otherwise it pumps compose controllers and client events. Client events reach every object in
 * UpdatableList that implements the matching listener interface, and settings panes write straight
 * to SettingsManager and save at once.
 */
using ClientTypes;
using ControlsLibrary.Helpers;
using ControlsLibrary.Interfaces;
using Microsoft.Office.Interop.Outlook;
using NLog.Layouts;
using NLog.Targets;
using Outlook2016AddIn.ComExtensions;
using Outlook2016AddIn.Controllers;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.UI;
using Outlook2016AddIn.Utils;
using RegistryUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Exception = System.Exception;
using OutlookMarshal = System.Runtime.InteropServices.Marshal;
using OutlookApp = Microsoft.Office.Interop.Outlook.Application;
using OutlookExplorer = Microsoft.Office.Interop.Outlook.Explorer;
using OfficeCore = Microsoft.Office.Core;
using WinFormsTimer = System.Windows.Forms.Timer;
using NLogManager = NLog.LogManager;
using Outlook2016AddIn.ContentManagers;
using Outlook2016AddIn.OutlookWrappers;

namespace Outlook2016AddIn
{
    public sealed partial class ThisAddIn
    {
        #region Properties

        /// <summary>
        /// Double-checked lazy load. The unlocked null test skips the lock on the common path, and
        /// the second test inside lockOutlookAccounts keeps two callers from both reading the
        /// registry. OutlookAccountsWatcher_Changed sets the field back to null under the same
        /// lock, so the next read reloads the list. If ReadOutlookAccounts throws, the field stays
        /// null, the exception reaches the caller, and the next read tries again.
        /// </summary>
        internal List<EmailAddress> OutlookAccounts
        {
            get
            {
                if (outlookAccounts == null)
                {
                    lock (lockOutlookAccounts)
                    {
                        if (outlookAccounts == null)
                        {
                            outlookAccounts = ReadOutlookAccounts();
                        }
                    }
                }
                return outlookAccounts;
            }
        }

        /// <summary>
        /// Created on first use. CreateLogger first rewrites the paths of the NLog file targets, so
        /// the first access also decides where every file-logged line of the add-in is written.
        /// </summary>
        private static ILogger Logger => logger ?? (logger = CreateLogger("ThisAddIn"));

        /// <summary>
        /// The nullable field caches the executing assembly's version, wrapped in AppVersion, so
        /// reflection runs only on the first read.
        /// </summary>
        internal static AppVersion Version => (version ?? (version = new AppVersion(Assembly.GetExecutingAssembly().GetName().Version))).Value;

        /// <summary>
        /// Computed by CheckIsOffice365 on the first read and cached in a nullable field. If the
        /// check throws, nothing is assigned, so the next read runs the check again.
        /// </summary>
        internal bool IsOffice365 => (isOffice365 ?? (isOffice365 = CheckIsOffice365())).Value;

        /// <summary>
        /// Cached after FilesHelper.CalcScalingFactor first runs. Initialization reads it for
        /// logging, and the registration dialogs pass a value derived from it to the form.
        /// </summary>
        internal PointF ScaleFactor => (scalingFactor ?? (scalingFactor = FilesHelper.CalcScalingFactor())).Value;

        /// <summary>
        /// The assembly's simple name. ReconfigLogTargets also passes it to
        /// ControlsLibrary.SettingsManager.InitName.
        /// </summary>
        internal static string ProductName => Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Lazily created without a lock. Every pane lookup, show and close in this class goes
        /// through the one instance.
        /// </summary>
        internal PaneManager PaneManager => paneManager ?? (paneManager = new PaneManager());

        /// <summary>
        /// Yields null after isClosing is set or when CheckSettings found the config invalid, and
        /// otherwise the shared manager from ClientFactory. The first read runs CheckSettings
        /// through IsSettingsValid, which may reload settings and show a warning box.
        /// </summary>
        internal IRdClientManager ClientsManager
        {
            get
            {
                if (isClosing || !IsSettingsValid)
                {
                    return null;
                }
                return ClientFactory.ManagerInstance;
            }
        }

        /// <summary>
        /// Built from the account list serialized in settings, but only after ClientFactory reports
        /// the client manager ready. Before that the getter returns null and caches nothing, so a
        /// later read tries again. Keys come from IClientKey.GetKey(). Each value pairs the account
        /// info with its live client, and that client is null for accounts that are not created,
        /// deleted or detached. ReleaseClients clears the field under lockClients.
        /// </summary>
        internal IDictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> Clients
        {
            get
            {
                if (clients == null)
                {
                    lock (lockClients)
                    {
                        if (clients == null && ClientFactory.IsClientManagerReady)
                        {
                            clients = ParseClients(SettingsManager.RegisteredAccountsXmlSerialized);
                        }
                    }
                }
                return clients;
            }
        }

        /// <summary>
        /// Resolved lazily from the folder open in the active explorer. The folder's account
        /// address is looked up, and if it is valid the result is stored through
        /// UpdateCurrentAccountInfo. With no active explorer, no folder or an invalid address, the
        /// getter returns null and retries on the next read. The COM wrappers release the explorer
        /// and the folder when each using block ends.
        /// </summary>
        internal IAccountInfo CurrentAccountInfo
        {
            get
            {
                if (currentAccountInfo == null)
                {
                    using (var explorer = Application.ActiveExplorer().WithComCleanup())
                    {
                        if (explorer.Resource != null)
                        {
                            using (var currentFolder = explorer.Resource.CurrentFolder.WithComCleanup())
                            {
                                lock (lockCurrentAccountInfo)
                                {
                                    // A null folder gives EmailAddress.Empty directly instead of
                                    // calling the folder helper.
                                    var accountAddress = currentFolder.Resource == null
                                        ? EmailAddress.Empty
                                        : OutlookHelper.GetAccountAddressForFolder(currentFolder.Resource, null);
                                    // The second null test runs under lockCurrentAccountInfo, so a
                                    // value stored meanwhile by StateChangedUpdatables or another
                                    // reader is kept rather than overwritten.
                                    if (accountAddress.IsValid && currentAccountInfo == null)
                                    {
                                        UpdateCurrentAccountInfo(accountAddress);
                                    }
                                }
                            }
                        }
                    }
                }
                return currentAccountInfo;
            }
        }

        /// <summary>
        /// CheckSettings runs on the first read only. It validates the config, reloads settings,
        /// applies localization and may show a warning box, so the first read has visible effects
        /// and the result is cached for later reads.
        /// </summary>
        private bool IsSettingsValid => (isSettingsValid ?? (isSettingsValid = CheckSettings())).Value;

        /// <summary>
        /// Read from settings on every access. A value saved from the settings pane therefore
        /// applies to the next GetMailSecureState call without a restart.
        /// </summary>
        private static bool GetShowContentInstantly => SettingsManager.ShowContentInstantly;

        #endregion

        #region Outlook Accounts

        /// <summary>
        /// Replaces any existing watcher, then starts a registry watcher for the accounts of the
        /// current Outlook profile. The registry location uses only the major version. For an
        /// Application.Version of "16.0.1234.1000", the text before the first dot gives "16", and a
        /// version with no dot is used whole. The watcher's change event only raises a flag; the
        /// timer tick does the actual work.
        /// </summary>
        private void InitOutlookAccountsWatcher()
        {
            if (outlookAccountsWatcher != null)
            {
                ReleaseOutlookAccountsWatcher();
            }

            var oVersion = Globals.ThisAddIn?.Application?.Version;
            var iDotIndex = oVersion.IndexOf('.');
            var version = iDotIndex < 0 ? oVersion : oVersion.Substring(0, iDotIndex);
            var currentProfileName = Application.Session.CurrentProfileName;
            outlookAccountsWatcher = RegistryHelper.CreateOutlookAccountsWatcher(version, currentProfileName);
            outlookAccountsWatcher.RegChanged += OutlookAccountsWatcher_Changed;
            outlookAccountsWatcher.Error += RegistryMonitor_Error;
            outlookAccountsWatcher.Start();
        }

        /// <summary>
        /// Unhooks both handlers, disposes the watcher and clears the field, so
        /// InitOutlookAccountsWatcher can create a fresh one. It does nothing when no watcher
        /// exists.
        /// </summary>
        private void ReleaseOutlookAccountsWatcher()
        {
            if (outlookAccountsWatcher != null)
            {
                outlookAccountsWatcher.RegChanged -= OutlookAccountsWatcher_Changed;
                outlookAccountsWatcher.Error -= RegistryMonitor_Error;
                outlookAccountsWatcher.Dispose();
                outlookAccountsWatcher = null;
            }
        }

        /// <summary>
        /// Runs from the timer tick after the registry watcher flagged a change, and only when the
        /// client manager is ready. A hash of the Outlook account list together with the client
        /// keys is compared with the hash saved in settings, and only a mismatch starts a service
        /// refresh. After RdClients_Synchronize merges the result, the hash is computed again and
        /// saved. The next check then compares against the state after the merge.
        /// </summary>
        private void OutlookAccountsChanged()
        {
            // The watcher reset the cached account list, so this read of OutlookAccounts reloads
            // the addresses from the registry.
            var hashCode = CommonExtensions.CalcHashCode(OutlookAccounts, Clients.Keys.Cast<IClientKey>());
            if (SettingsManager.CurrentAccountsHashCode != hashCode)
            {
                RefreshRDAccountsStart(OutlookAccounts, res =>
                {
                    RdClients_Synchronize(res);
                    // Computed again inside the callback because the merge may add clients to
                    // Clients or detach them.
                    hashCode = CommonExtensions.CalcHashCode(OutlookAccounts, Clients.Keys.Cast<IClientKey>());
                    Logger.Debug($"Settings: set_CurrentAccountsHashCode({hashCode})");
                    SettingsManager.CurrentAccountsHashCode = hashCode;
                    SettingsManager.Save(Logger);
                });
            }
        }

        /// <summary>
        /// Reads the profile's account addresses from the registry under the major Outlook version,
        /// taken the same way as in InitOutlookAccountsWatcher. Errors are logged and rethrown, so
        /// OutlookAccounts stays null and retries on its next read.
        /// </summary>
        private List<EmailAddress> ReadOutlookAccounts()
        {
            try
            {
                var oVersion = Globals.ThisAddIn?.Application?.Version;
                var iDotIndex = oVersion.IndexOf('.');
                var version = iDotIndex < 0 ? oVersion : oVersion.Substring(0, iDotIndex);
                var currentProfileName = Application.Session.CurrentProfileName;
                var outlookAccounts = RegistryHelper.ReadOutlookAccounts(version, currentProfileName);
                Logger.Info($"Load OutlookAccounts({string.Join("; ", outlookAccounts.ToArray())})");
                return outlookAccounts;
            }
            catch (Exception ex)
            {
                Logger.Error($"Load OutlookAccounts: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Only invalidates the cached account list and raises isAccountsChanged, both under
        /// lockOutlookAccounts. EventHandler_TimerTick takes the same lock, sees the flag and calls
        /// OutlookAccountsChanged.
        /// </summary>
        private void OutlookAccountsWatcher_Changed(object sender, EventArgs e)
        {
            lock (lockOutlookAccounts)
            {
                Logger.Info($"OutlookAccountsWatcher_Changed");
                isAccountsChanged = true;
                outlookAccounts = null;
            }
        }

        /// <summary>
        /// Keeps a single refresh in flight. A pending request is cancelled first, and the new
        /// request's result, which carries its id, is stored in rdAccountdRefreshing so
        /// Accounts_Cancel can cancel it. operationComplete receives the list of services to merge.
        /// </summary>
        internal void RefreshRDAccountsStart(IEnumerable<EmailAddress> emails, OperationResultHandler<IServices> operationComplete)
        {
            RefreshRDAccountsCancel();
            rdAccountdRefreshing = ClientFactory.ManagerInstance.RefreshServices(emails, operationComplete);
        }

        /// <summary>
        /// Enters the pair in Clients through AttachRdClient, which detaches and replaces any
        /// client already stored under the same key. If the accounts pane is open, a box for the
        /// account is added to it.
        /// </summary>
        private void AddAccount(KeyValuePair<IAccountInfo, IRdClient> value)
        {
            var cnnKey = value.Value.Key;
            var info = value.Key;
            AttachRdClient(Clients, cnnKey, value);

            var accountsPane = PaneManager.SearchTaskPane<SpAccounts>();
            accountsPane?.AddAccountBox(info);
        }

        /// <summary>
        /// Cancels only a request whose start result is not an error, since only that result
        /// carries a request id. An error result is left in the field and is overwritten by the
        /// next RefreshRDAccountsStart.
        /// </summary>
        private void RefreshRDAccountsCancel()
        {
            if (rdAccountdRefreshing != null && !rdAccountdRefreshing.IsError())
            {
                var reqId = rdAccountdRefreshing.Value;
                ClientFactory.ManagerInstance.CancelRequest(reqId);
                rdAccountdRefreshing = null;
            }
        }

        #endregion

        #region Release tools

        /// <summary>
        /// Rewrites the file name of each NLog FileTarget. The ${basedir} placeholder becomes the
        /// add-in data directory, ${shortdate} becomes today's date as yyyy-MM-dd, and forward
        /// slashes become the platform separator. For example, "${basedir}/logs/${shortdate}.log"
        /// becomes "&lt;data dir&gt;\logs\&lt;date&gt;.log". The date is fixed when this runs, so
        /// the file name stays the same until the method is called again. Existing loggers are then
        /// told to pick up the new targets.
        /// </summary>
        public static void ReconfigLogTargets()
        {
            ControlsLibrary.SettingsManager.InitName(ProductName);
            var addinDataDir = FilesHelper.GetDataDir();
            var addinShortDate = DateTime.Now.ToString("yyyy-MM-dd");
            // All is used only to visit each target. The lambda returns true, so the walk never
            // stops early.
            NLogManager.Configuration.AllTargets.All(t =>
            {
                (t as FileTarget)?.Let(fileTarget =>
                {
                    var ft = ((SimpleLayout)fileTarget.FileName).Text
                        .Replace("${basedir}", addinDataDir)
                        .Replace("${shortdate}", addinShortDate)
                        .Replace('/', Path.DirectorySeparatorChar);
                    fileTarget.FileName = ft;
                });
                return true;
            });
            NLogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Reconfigures the file targets before the first logger exists, so the session banner and
        /// all later lines land in the rewritten files.
        /// </summary>
        private static ILogger CreateLogger(string name)
        {
            ReconfigLogTargets();

            ILogger logger = new LoggerWrap(NLogManager.GetLogger(name));
            logger.Info("===============================================================================================");
            logger.Info($"Start new Session ({DateTime.Now:s})");
            logger.Info("");
            return logger;
        }

        /// <summary>
        /// Persists the client manager's own settings and the serialized account list, but only
        /// when the manager is ready and the config passed CheckSettings. If SerializeClients fails
        /// it returns null, and that null is what gets stored.
        /// </summary>
        private void SaveAccountsSettings()
        {
            if (ClientFactory.IsClientManagerReady && IsSettingsValid)
            {
                Logger.Info("SaveSettings");
                using var op = Logger.EnterFunction("SaveSettings");

                ClientFactory.SaveSettings();

                SettingsManager.RegisteredAccountsXmlSerialized = SerializeClients();
                SettingsManager.Save(Logger);
            }
        }

        /// <summary>
        /// Stores the password on the info object only when Clients has an entry for its key.
        /// Unknown accounts are ignored.
        /// </summary>
        internal void CheckSavingPassword(IAccountInfo info, string password)
        {
            if (Clients.TryGetValue(info.GetKey(), out _))
            {
                info.SetPassword(password);
            }
        }

        #endregion

        #region Idle Waiting

        /// <summary>
        /// Converts the minutes setting to whole seconds. For example, 2.5 minutes gives 150
        /// seconds, while 0.01 minutes gives 0.6 seconds, which the int cast truncates to 0. A
        /// setting of zero or less stops any running timer instead.
        /// </summary>
        private void EnableIdleWaiting()
        {
            var idle_i = SettingsManager.IdleDurationForLockInMinutes;
            if (idle_i > (decimal)0)
            {
                var timoutSec = idle_i * 60;
                StartIdleWaiting((int)timoutSec);
            }
            else
            {
                StopIdleWaiting();
            }
        }

        /// <summary>
        /// Stops any previous timer first, so at most one TimoutExpired subscription exists at a
        /// time. The range is the full period in seconds.
        /// </summary>
        private void StartIdleWaiting(int periodSeconds)
        {
            StopIdleWaiting();

            idleTimer = new IdleTimer();
            idleTimer.TimoutExpired += idleTimer_TimoutExpired;

            var range = new TimeSpan(0, 0, periodSeconds);
            idleTimer.StartIdleWaiting(range);

            Logger.Info($"IdleTimer.Start(Range:{range})");
        }

        /// <summary>
        /// Unsubscribes before disposing and then nulls the field. StateChangedUpdatables checks
        /// that null to decide whether to start idle waiting again when a client connects.
        /// </summary>
        private void StopIdleWaiting()
        {
            if (idleTimer != null)
            {
                idleTimer.TimoutExpired -= idleTimer_TimoutExpired;
                idleTimer.Dispose();
                idleTimer = null;
                Logger.Info($"IdleTimer.Stop()");
            }
        }

        /// <summary>
        /// On expiry, AccountsDropEntered stops this timer and logs out the connected clients.
        /// StateChangedUpdatables starts it again when a client next reports Connected while no
        /// timer exists.
        /// </summary>
        private void idleTimer_TimoutExpired(object sender, EventArgs e)
        {
            Logger.Info($"IdleTimer_TimoutExpired(Range:{idleTimer.Range})");
            AccountsDropEntered();
        }

        /// <summary>
        /// Shared error handler for both registry watchers. It only logs the exception.
        /// </summary>
        private void RegistryMonitor_Error(object sender, System.IO.ErrorEventArgs e)
        {
            Logger.Error(e.GetException());
        }
        #endregion

        #region  Event Handlers... Those handlers running by timer.

        /// <summary>
        /// Starts the deferred-event timer only once. eventTimerStarted is checked before and again
        /// inside a lock on the timer object.
        /// </summary>
        private void EventHandler_CheckStarted()
        {
            Logger.Debug($"EventHandler_CheckStarted()");

            if (!eventTimerStarted)
            {
                lock (eventHandleTimer)
                {
                    if (!eventTimerStarted)
                    {
                        eventTimerStarted = true;
                        EventHandler_Init();
                    }
                }
            }
        }

        /// <summary>
        /// Refuses to start a timer that EventHandler_Release has disposed. The first tick waits
        /// DurationMs_DelayedInit, and EventHandler_TimerTick then sets the interval to 50 ms for
        /// every later tick.
        /// </summary>
        private void EventHandler_Init()
        {
            if (isTimerDisposed)
            {
                throw new Exception("Events Handler Timer can not be disposed");
            }

            Logger.Debug($"EventHandler_Init()");

            eventHandleTimer.Interval = SettingsManager.DurationMs_DelayedInit;
            eventHandleTimer.Tick += EventHandler_TimerTick;
            eventHandleTimer.Start();
        }

        /// <summary>
        /// Idempotent through isTimerDisposed. After it runs, EventHandler_Init throws instead of
        /// restarting the timer.
        /// </summary>
        private void EventHandler_Release()
        {
            if (isTimerDisposed)
            {
                return;
            }

            Logger.Debug($"EventHandler_Release()");

            isTimerDisposed = true;
            eventHandleTimer.Enabled = false;
            eventHandleTimer.Dispose();
            eventHandleTimer.Tick -= EventHandler_TimerTick;
        }

        /// <summary>
        /// Each tick stops the timer while it works and restarts it in finally with a 50 ms
        /// interval, so ticks never overlap and a slow tick delays the next one. A tick does at
        /// most one of three things: one-time Initialization, applying a theme change, or handling
        /// an account change. Only when none of these is pending does it pump compose controllers
        /// and client events. Exceptions are logged and the timer keeps running. Out-of-memory
        /// errors also log the object counts from GetInfo.
        /// </summary>
        private void EventHandler_TimerTick(object sender, EventArgs e)
        {
            var timer = sender as WinFormsTimer;
            timer?.Stop();
            try
            {
                // Interlocked.Exchange reads the initialization flag and resets it to 0 in one
                // step, so Initialization runs on one tick only.
                if (Interlocked.Exchange(ref initialization, 0) != 0)
                {
                    Initialization();
                    return;
                }

                // The flag is tested again inside lockThemeChanged, which ThemeWatcher_Changed
                // also takes to set it.
                if (isThemeChanged)
                {
                    lock (lockThemeChanged)
                    {
                        if (isThemeChanged)
                        {
                            Settings_ApplyCurrentOfficeTheme();

                            // A pane can be both an open task pane and an entry in UpdatableList.
                            // Distinct keeps CustomDesigner from running twice on the same pane.
                            PaneManager.GetControlsOfType<IPane>()
                                .Concat(UpdatableList.OfType<IPane>())
                                .Distinct()
                                .ToList()
                                .ForEach(p => p.CustomDesigner());

                            isThemeChanged = false;
                            return;
                        }
                    }
                }

                // The flag is cleared whether or not the manager was ready. The watcher has
                // already reset the cached account list, so later reads still load the new
                // accounts from the registry.
                if (isAccountsChanged)
                {
                    lock (lockOutlookAccounts)
                    {
                        if (isAccountsChanged)
                        {
                            if (ClientFactory.IsClientManagerReady)
                            {
                                OutlookAccountsChanged();
                            }
                            isAccountsChanged = false;
                            return;
                        }
                    }
                }

                // Compose controllers come from a snapshot of ItemWrappers taken under its lock,
                // so handlers that add or remove wrappers do not disturb this loop.
                ApplyForWrappers<EmailComposeController>(w => w.HandleEvents());
                if (ClientFactory.IsClientManagerReady)
                {
                    ClientsManager.DispatchClientsEvents();
                }
            }
            catch (OutOfMemoryException oofe)
            {
                Logger.Error(oofe, $"OutOfMemoryException{Environment.NewLine}{GetInfo()}{Environment.NewLine}");
            }
            catch (Exception ee)
            {
                Logger.Error(ee);
            }
            finally
            {
                timer.Interval = 50;
                timer.Start();
            }
        }
        #endregion

        #region AttachClient

        /// <summary>
        /// Stores newClient in the given dictionary under clientKey's key. Any previous entry is
        /// detached first, which removes its handlers and disposes its client. Handlers are
        /// subscribed only for a live client of a non-deleted account, so deleted accounts and
        /// entries without a client stay in the table as placeholders that raise no events.
        /// ParseClients passes its own new dictionary here, and other callers pass Clients.
        /// </summary>
        private void AttachRdClient(IDictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> clientsDictionary, IClientKey clientKey, KeyValuePair<IAccountInfo, IRdClient> newClient)
        {
            lock (clientAttaching)
            {
                var key = clientKey.GetKey();
                if (clientsDictionary.TryGetValue(key, out var oldClient))
                {
                    DetachRdClient(oldClient);
                    clientsDictionary[key] = newClient;
                }
                else
                {
                    clientsDictionary.Add(key, newClient);
                }

                if (!newClient.Key.IsDeleted && newClient.Value != null)
                {
                    Logger.Info($"AttachRdClient({key})");

                    var rdClient = newClient.Value;
                    rdClient.StateChanged += RdClient_StateChanged;
                    rdClient.InfoChanged += RdClient_InfoChanged;
                    rdClient.DeliveryUpdate += RdClient_DeliveryUpdate;
                    rdClient.ResourceDestroy += RdClient_ResourceDestroy;
                }
            }
        }

        /// <summary>
        /// Unsubscribes the four handlers and disposes the client, but keeps the account. The
        /// Clients entry is replaced by the same info paired with a null client, so code that reads
        /// Clients afterwards must expect a null Value. A pair with no client is left as it is.
        /// </summary>
        private void DetachRdClient(KeyValuePair<IAccountInfo, IRdClient> client)
        {
            var rdClient = client.Value;
            if (rdClient == null)
            {
                return;
            }
            lock (clientAttaching)
            {
                var key = rdClient.Key.GetKey();
                Logger.Info($"DetachRdClient({key})");

                rdClient.StateChanged -= RdClient_StateChanged;
                rdClient.InfoChanged -= RdClient_InfoChanged;
                rdClient.DeliveryUpdate -= RdClient_DeliveryUpdate;
                rdClient.ResourceDestroy -= RdClient_ResourceDestroy;

                rdClient.Dispose();

                Clients[key] = new KeyValuePair<IAccountInfo, IRdClient>(client.Key, null);
            }
        }
        #endregion

        #region RdClient
        /// <summary>
        /// Handles a client's state change. Error details are logged only when the event also
        /// carries an IResult that MessageHelper parses as an error. Keys with no entry in Clients
        /// are ignored. The client is detached if its address is no longer among Outlook's accounts
        /// or the derived info is marked deleted. On Unregistered or Connected, the accounts pane
        /// gets an updated box, and on Connected the helper info first copies the client's details.
        /// Listeners are skipped while the add-in is locked.
        /// </summary>
        private void RdClient_StateChanged(object sender, EventArgs<ClientStateEnum> e)
        {
            var rdClient = (IRdClient)sender;
            var key = rdClient.Key.GetKey();
            var state = e.Value;

            var detailsMessage = "";
            if (MessageHelper.TryParseError((e as EventArgs<ClientStateEnum, IResult>)?.SecondValue, out var res, out _))
            {
                detailsMessage = MessageHelper.GetMessage(res);
            }

            Logger.Info($"Client({key}).State_Changed({state}{detailsMessage})");

            if (!Clients.TryGetValue(key, out var oldRdClient))
            {
                return;
            }

            // The info is derived from the stored pair, the new state and any parsed error, and it
            // is what the pane and the listeners receive.
            var accountInfo = oldRdClient.GetAccountInfo(state, res);

            if (!OutlookAccounts.Contains(rdClient.Key.Account) || accountInfo.IsDeleted)
            {
                DetachRdClient(oldRdClient);
            }
            else if (state == ClientStateEnum.Unregistered || state == ClientStateEnum.Connected)
            {
                var accountInfoHelper = oldRdClient.Key as AccountInfoHelper;
                if (accountInfoHelper != null && state == ClientStateEnum.Connected)
                {
                    accountInfoHelper.SetClientInfo(oldRdClient.Value);
                }

                var accountsPane = PaneManager.SearchTaskPane<SpAccounts>();
                accountsPane?.Let(pane => pane.AddAccountBox(accountInfo));
            }

            // While IsAddInLocked is true, the table and the accounts pane are still updated
            // above, but StateChangedUpdatables is not called, so listeners and idle waiting are
            // not updated.
            if (Globals.ThisAddIn.IsAddInLocked)
            {
                return;
            }
            StateChangedUpdatables(accountInfo);
        }

        /// <summary>
        /// Copies the client's details into the stored info when that info is an AccountInfoHelper,
        /// then passes the client to every IClientEventsListener. Unknown keys are ignored.
        /// </summary>
        private void RdClient_InfoChanged(object sender, EventArgs e)
        {
            var client = (IRdClient)sender;
            var key = client.Key.GetKey();
            Logger.Info($"Client({key}).InfoChanged()");

            if (!Clients.TryGetValue(key, out var oldRdClient))
            {
                return;
            }

            (oldRdClient.Key as AccountInfoHelper)?.SetClientInfo(client);

            ApplyOnlyForTypes<IClientEventsListener>(u => u.InfoChanged(client));
        }

        /// <summary>
        /// Progress callback that StartDownload binds to a resource key through a lambda. Every
        /// IDownloadListener receives it, and each listener matches the key itself.
        /// </summary>
        private void RdClient_DownloadProcessing(ResourceKey key, DownloadProcessing processing)
        {
            Logger.Trace($"Resource_DownloadProcessing({key}, processing:{processing})");

            ApplyOnlyForTypes<IDownloadListener>(u => u.Processing(key, processing));
        }

        /// <summary>
        /// Completion callback for a download. The log shows the error message for a failed result
        /// and the content for a successful one. It is also called directly by StartDownload when
        /// the client refuses to start.
        /// </summary>
        private void RdClient_DownloadComplete(ResourceKey key, IResult<ICryptocontent> result)
        {
            var resultInfo = result.IsError() ? $", casue:{MessageHelper.GetMessage(result)}" : $"content:{result.Value}";
            Logger.Info($"Resource_DownloadComplete({key}, {resultInfo})");

            ApplyOnlyForTypes<IDownloadListener>(u => u.Complete(key, result));
        }

        /// <summary>
        /// The upload callbacks are bound per upload in StartUpload. Only listeners whose Client
        /// equals the uploading client key are called, so uploads for two accounts do not see each
        /// other's events. The request id lets a listener tell its own uploads apart.
        /// </summary>
        private void RdClient_UploadLinkObtained(IClientKey client, int requestId, IResult<StealthLink> result)
        {
            ApplyOnlyForTypes<IUploadListener>
            (
                l => l.Client.EqualTo(client),
                l => l.LinkObtained(requestId, result)
            );
        }

        private void RdClient_UploadProcessing(IClientKey client, int requestId, UploadProcessing processing)
        {
            ApplyOnlyForTypes<IUploadListener>
            (
                l => l.Client.EqualTo(client),
                l => l.Processing(requestId, processing)
            );
        }

        private void RdClient_UploadComplete(IClientKey client, int requestId, IResult result)
        {
            ApplyOnlyForTypes<IUploadListener>
            (
                l => l.Client.EqualTo(client),
                l => l.Complete(requestId, result)
            );
        }

        /// <summary>
        /// Delivery info results go to every IDeliveryInfosListener, with no client filter, unlike
        /// RdClient_DeliveryUpdate.
        /// </summary>
        private void RdClient_DeliveryInfosResult(StealthLink link, IResult<DeliveryInfos> res)
        {
            ApplyOnlyForTypes<IDeliveryInfosListener>(u => u.GetDeliveryInfosResult(link, res));
        }

        /// <summary>
        /// Pushed delivery updates go only to listeners whose ClientKey equals the sending client's
        /// key.
        /// </summary>
        private void RdClient_DeliveryUpdate(object sender, EventArgs<StealthLink, DeliveryInfo> e)
        {
            var rdClient = (IRdClient)sender;
            var key = rdClient.Key.GetKey();
            ApplyOnlyForTypes<IDeliveryInfosListener>
            (
                u => key.Equals(u.ClientKey),
                u => u.DeliveryInfoUpdate(e.FirstValue, e.SecondValue)
            );
        }

        /// <summary>
        /// Builds the resource key from the sending client's key and the destroyed link, then
        /// passes the destroy date to every IResourceDestroyListener.
        /// </summary>
        private void RdClient_ResourceDestroy(object sender, EventArgs<StealthLink, DateTime> e)
        {
            var rdClient = (IRdClient)sender;
            var key = new ResourceKey(rdClient.Key, e.Value);
            var destroyDate = e.SecondValue;
            ApplyOnlyForTypes<IResourceDestroyListener>(u => u.Destroy(key, destroyDate));
        }

        #endregion

        #region Internal functions... For access from other classes.
        /// <summary>
        /// Tells listeners first, then records or forgets the entry id in emailHiddenStates.
        /// GetMailSecureState checks that collection to report smsHidden for mail of a connected
        /// account. The Contains checks keep a repeated hide from adding a duplicate and make
        /// removing an absent id do nothing.
        /// </summary>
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

        /// <summary>
        /// Forwards a warning to every IResourceEventsListener, and each one decides from the key
        /// whether it applies.
        /// </summary>
        internal void ShowWarningUpdatables(string key, string message)
        {
            ApplyOnlyForTypes<IResourceEventsListener>(u => u.ShowWarning(key, message));
        }

        /// <summary>
        /// Without a content manager, the pane is opened with the mail proxy alone. window is
        /// handed through to PaneManager unchanged.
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
        /// Ignores states up to Initializing. When a client reaches Connected while no idle timer
        /// exists, idle waiting starts. Listeners are told next. If
        /// info.EqualTo(CurrentAccountInfo) holds but Equals does not, the cached current info is
        /// replaced under its lock, with the test repeated inside. On Disconnected,
        /// DownloadContentManager drops the account's links and
        /// DeliveryInfoController.ReleaseControllers runs.
        /// </summary>
        internal void StateChangedUpdatables(IAccountInfo info)
        {
            if (info.ClientState > ClientStateEnum.Initializing)
            {
                if (info.ClientState == ClientStateEnum.Connected && idleTimer == null)
                {
                    EnableIdleWaiting();
                }

                ApplyOnlyForTypes<IClientEventsListener>(u => u.StateChanged(info));

                if (info != null && info.EqualTo(CurrentAccountInfo) && !CurrentAccountInfo.Equals(info))
                {
                    lock (lockCurrentAccountInfo)
                    {
                        if (!CurrentAccountInfo.Equals(info))
                        {
                            currentAccountInfo = info;
                        }
                    }
                }
                if (info.ClientState == ClientStateEnum.Disconnected)
                {
                    DownloadContentManager.ClearLinks(info);
                    DeliveryInfoController.ReleaseControllers();
                }
            }
        }

        /// <summary>
        /// Tells download listeners that a download for key is under way. It is used for a freshly
        /// started download and for one that is already running.
        /// </summary>
        private void StartDownloadUpdatables(ResourceKey key)
        {
            ApplyOnlyForTypes<IDownloadListener>(u => u.Start(key));
        }

        /// <summary>
        /// Decides which secure state the add-in shows for a mail item, in this order. If the
        /// manager is not ready the result is smsInitializing, and with no account it is
        /// smsNotSupported. Otherwise the account's own state is used, refined when the account is
        /// connected: a hidden entry id gives smsHidden; a known content manager gives
        /// smsDownloading, smsRecalled for a recipient of recalled content, or smsInfo; and with
        /// instant display on, a not-loaded item starts its download and gives smsDownloading. A
        /// null item throws.
        /// </summary>
        internal SecureMailStateEnum GetMailSecureState(MailItem mailItem, out IAccountInfo accountInfo)
        {
            var secureState = SecureMailStateEnum.smsUndefined;
            using var op = Logger.EnterFunction(nameof(GetMailSecureState), () => $"{secureState}");

            accountInfo = null;
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem), $"{nameof(mailItem)} can not be [null]");
            }

            if (!ClientFactory.IsClientManagerReady)
            {
                return SecureMailStateEnum.smsInitializing;
            }

            accountInfo = GetAccount(mailItem);
            if (accountInfo == null)
            {
                return SecureMailStateEnum.smsNotSupported;
            }

            secureState = accountInfo.GetSecureState();

            if (accountInfo.ClientState == ClientStateEnum.Connected)
            {
                var entryId = mailItem.EntryID;
                if (entryId != null && emailHiddenStates.Contains(entryId))
                {
                    return SecureMailStateEnum.smsHidden;
                }

                // The return value is not used; link.IsValid decides below. rk is built before the
                // test because the instant-download branch also needs it.
                mailItem.GetStealthLink(out var link);
                var rk = new ResourceKey(accountInfo, link);
                if (link.IsValid)
                {
                    var contentManager = DownloadContentManager.Get(rk);
                    if (contentManager != null)
                    {
                        if (contentManager.IsProcessing)
                        {
                            return SecureMailStateEnum.smsDownloading;
                        }
                        if (contentManager.Cryptocontent.RecalledDate.HasValue && !contentManager.IsSender)
                        {
                            return SecureMailStateEnum.smsRecalled;
                        }
                        return SecureMailStateEnum.smsInfo;
                    }
                }

                // Ribbon_VisibleTest and Ribbon_EnabledTest call this method, so with
                // ShowContentInstantly on, the ribbon querying a not-loaded secure mail is enough
                // to start its download.
                if (GetShowContentInstantly && secureState == SecureMailStateEnum.smsNotLoaded)
                {
                    var senderAddress = mailItem.GetSenderSmtpAddress();
                    StartDownload(rk, (string)senderAddress);
                    return SecureMailStateEnum.smsDownloading;
                }
            }
            return secureState;
        }
        /// <summary>
        /// Prefers a connected client for the address, then a registered one. If neither is found,
        /// it builds an AccountInfoHelper marked Unregistered with registration off, carrying
        /// serviceId when one was given, so the method never returns null. With serviceId the
        /// lookup uses the exact client key; without it the first non-deleted entry with that
        /// address wins.
        /// </summary>
        internal IAccountInfo GetActualAccount(EmailAddress accountAddress, string serviceId = null)
        {
            Logger.Debug($"{nameof(GetActualAccount)}({accountAddress})");

            var actualAccount = serviceId == null
                ? GetAccount(accountAddress, isConnected: true)
                : GetAccount(accountAddress, serviceId, connected: true);

            if (actualAccount == null)
            {
                actualAccount = serviceId == null
                    ? GetAccount(accountAddress, isRegistered: true)
                    : GetAccount(accountAddress, serviceId, isRegistered: true);
            }

            if (actualAccount == null)
            {
                if (serviceId == null)
                {
                    actualAccount = new AccountInfoHelper
                    {
                        Account = accountAddress,
                        ClientState = ClientStateEnum.Unregistered,
                        RegisterState = RegistrationStatusEnum.Off
                    };
                }
                else
                {
                    actualAccount = new AccountInfoHelper 
                    { 
                        ServiceId = serviceId, 
                        Account = accountAddress, 
                        ClientState = ClientStateEnum.Unregistered, 
                        RegisterState = RegistrationStatusEnum.Off
                    };
                }
            }

            return actualAccount;
        }

        /// <summary>
        /// Allowed when the state is above Unregistered and below Connected, or up to and including
        /// Connected when force is set. For example, a Connected client is logged out only with
        /// force. Returns true only when a logout was actually requested.
        /// </summary>
        internal bool TryLogout(IAccountInfo info, bool force = false, OperationResultHandler operationResult = null)
        {
            var ok = info.ClientState > ClientStateEnum.Unregistered;
            if (ok)
            {
                ok = force 
                    ? (info.ClientState <= ClientStateEnum.Connected) 
                    : (info.ClientState < ClientStateEnum.Connected);
            }

            if (ok && Clients.TryGetValue(info.GetKey(), out var oldClient) && oldClient.Value != null)
            {
                // An entry left by DetachRdClient holds a null client and is not logged out
                // here.
                oldClient.Value.Logout(operationResult);
                return true;
            }
            return false;
        }

        /// <summary>
        /// If a content manager for the key is already downloading, listeners are just told that it
        /// started. Otherwise the matching client starts the download with callbacks bound to the
        /// key. A start that returns an error is reported at once through
        /// RdClient_DownloadComplete, cast to the content result type. With no entry for the client
        /// key, nothing happens besides logging.
        /// </summary>
        internal void StartDownload(ResourceKey key, string senderEmail)
        {
            Logger.Info($"Start download: ({key})");

            var manager = DownloadContentManager.Get(key);
            if (manager != null && manager.IsProcessing)
            {
                StartDownloadUpdatables(key);
            }
            else
            {
                if (Clients.TryGetValue(key.Client.GetKey(), out var oldClient))
                {
                    Logger.Debug($"-> Start download: before client StartDownload(key:{key}, sender:'{senderEmail}')");
                    // The sender string is converted to EmailAddress with an explicit cast. The
                    // two lambdas carry key, so the callbacks can tell listeners which resource
                    // they concern.
                    var res = oldClient.Value.StartDownload(key.Link, (EmailAddress)senderEmail,
                        rate => RdClient_DownloadProcessing(key, rate),
                        result => RdClient_DownloadComplete(key, result));
                    if (res.IsError())
                    {
                        Logger.Debug($"-> Start download: error: {res}");
                        RdClient_DownloadComplete(key, res.Cast<ICryptocontent>());
                    }
                    else
                    {
                        Logger.Debug($"-> Start download: result: {res}");
                        StartDownloadUpdatables(key);
                    }
                }
            }
            Logger.Debug($"-> Start download: complete({key})");
        }

        /// <summary>
        /// Returns the client's start result, which holds the request id, or null when the key has
        /// no entry in Clients. The three callbacks close over clientKey so RdClient_Upload* can
        /// filter listeners by client.
        /// </summary>
        internal IResult<int> StartUpload(IClientKey clientKey, string filePath, IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions)
        {
            IResult<int> res = null;
            if (Clients.TryGetValue(clientKey.GetKey(), out var oldClient))
            {
                res = oldClient.Value.StartUpload(filePath, addresses, restrictions,
                    (id, result) => RdClient_UploadLinkObtained(clientKey, id, result),
                    (id, ups) => RdClient_UploadProcessing(clientKey, id, ups),
                    (id, result) => RdClient_UploadComplete(clientKey, id, result)
                    );
                Logger.Debug($"-> Started Upload(filePath:'{filePath}', addresses:{addresses.AsString()}) > {res}");
            }
            return res;
        }
        /// <summary>
        /// Same flow as the file overload, but uploads an in-memory byte array. The log shows its
        /// length instead of a path.
        /// </summary>
        internal IResult<int> StartUpload(IClientKey clientKey, byte[] content, IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions)
        {
            IResult<int> res = null;
            if (Clients.TryGetValue(clientKey.GetKey(), out var oldClient))
            {
                res = oldClient.Value.StartUpload(content, addresses, restrictions,
                    (id, result) => RdClient_UploadLinkObtained(clientKey, id, result),
                    (id, ups) => RdClient_UploadProcessing(clientKey, id, ups),
                    (id, result) => RdClient_UploadComplete(clientKey, id, result)
                    );
                Logger.Debug($"-> Started Upload(content[{content.LongLength}], addresses:{addresses.AsString()}) > {res}");
            }

            return res;
        }

        /// <summary>
        /// Returns the client's start result, or null when the client key has no entry. The status
        /// itself arrives later through getResourceStatusResult.
        /// </summary>
        internal IResult GetResourceStatus(ResourceKey resourceKey, OperationResultHandler<ResourceStatusInfo> getResourceStatusResult)
        {
            IResult res = null;
            var key = resourceKey.Client.GetKey();
            if (Clients.TryGetValue(key, out var oldClient))
            {
                res = oldClient.Value.GetResourceStatus(resourceKey.Link, getResourceStatusResult);
                Logger.Debug($"-> Start GetResourceState({resourceKey.Link}) > {res}");
            }
            return res;
        }

        /// <summary>
        /// Fire and forget. The client's result is only logged, and an unknown client key does
        /// nothing.
        /// </summary>
        internal void StartSetRead(ResourceKey resourceKey)
        {
            var key = resourceKey.Client.GetKey();
            if (Clients.TryGetValue(key, out var oldClient))
            {
                var res = oldClient.Value.SetRead(resourceKey.Link);
                Logger.Debug($"-> Started SetRead({resourceKey}) > {res}");
            }
        }

        /// <summary>
        /// Immediate recall. recallComplete receives a DateTime result from the client. An unknown
        /// client key does nothing, and recallComplete is not called in that case.
        /// </summary>
        internal void StartRecall(ResourceKey resourceKey, OperationResultHandler<DateTime> recallComplete)
        {
            var key = resourceKey.Client.GetKey();
            if (Clients.TryGetValue(key, out var oldClient))
            {
                var res = oldClient.Value.StartRecall(resourceKey.Link, recallComplete);
                Logger.Debug($"-> Started Recall({resourceKey}) > {res}");
            }
        }

        /// <summary>
        /// Recall scheduled for recallDelayed. The completion handler gets a plain result. An
        /// unknown client key does nothing.
        /// </summary>
        internal void StartRecall(ResourceKey resourceKey, DateTime recallDelayed, OperationResultHandler recallComplete)
        {
            var key = resourceKey.Client.GetKey();
            if (Clients.TryGetValue(key, out var oldClient))
            {
                var res = oldClient.Value.StartRecall(resourceKey.Link, recallDelayed, recallComplete);
                Logger.Debug($"-> Started Recall({resourceKey}, delay:{recallDelayed}) > {res}");
            }
        }

        /// <summary>
        /// The result is routed with its link to RdClient_DeliveryInfosResult, which passes it to
        /// every IDeliveryInfosListener.
        /// </summary>
        internal void StartDeliveryInfosGet(ResourceKey resourceKey)
        {
            var key = resourceKey.Client.GetKey();
            if (Clients.TryGetValue(key, out var oldClient))
            {
                var res = oldClient.Value.StartResourceInfoGet(resourceKey.Link,
                    result => RdClient_DeliveryInfosResult(resourceKey.Link, result));
                Logger.Debug($"-> Started ResourceInfoGet({resourceKey}) > {res}");
            }            
        }
        #endregion

        #region Save accounts settings

        /// <summary>
        /// The major version is the text before the first dot of Application.Version, parsed as an
        /// int, so "16.0.x" gives 16. Guid.Parse throws if ProductCode is not a GUID, and
        /// IsOffice365 then caches nothing.
        /// </summary>
        private bool CheckIsOffice365()
        {
            var majorVersion = int.Parse(Application.Version.Split('.').First());
            var productCode = Guid.Parse(Application.ProductCode);
            return RegistryHelper.GetOffice365(majorVersion, productCode);
        }

        /// <summary>
        /// Validates the config, reloads settings for the current Office theme and applies
        /// localization. localizationInited is reset afterwards, so the next
        /// CheckLocalizationInited, run from Initialization or a ribbon click, applies the culture
        /// again. On an invalid config a warning box is shown and false is returned. While
        /// isSettingsValid holds false, ClientsManager yields null and SaveAccountsSettings does
        /// nothing.
        /// </summary>
        private bool CheckSettings()
        {
            var configIsValid = SettingsManager.CheckConfig(Logger);
            SettingsManager.Reload(GetCurrentTheme());
            CheckLocalizationInited();
            localizationInited = false;
            if (configIsValid)
            {
                ControlsLibrary.SettingsManager.InitSettings(SettingsManager.Default, Properties.Resources.ResourceManager, SettingsManager.Localization);
                return true;
            }
            else
            {
                MessageHelper.ShowWarning(null, Properties.Resources.MsgConfigCorrupted);
                return false;
            }
        }

        /// <summary>
        /// Applies the saved culture, or Outlook's UI language when none is saved, at most once
        /// until localizationInited is reset. If neither culture is available, only the flag is
        /// set.
        /// </summary>
        private void CheckLocalizationInited()
        {
            if (localizationInited)
            {
                return;
            }

            var culture = SettingsManager.Localization ?? DefaultCulture;
            if (culture != null)
            {
                ChangeLocalization(culture);
            }

            localizationInited = true;
        }
        #endregion

        #region Addins events
        /// <summary>
        /// Replaces any existing theme watcher and starts one for the major Outlook version, taken
        /// the same way as for the accounts watcher. Changes only raise isThemeChanged.
        /// </summary>
        private void InitThemeWatcher()
        {
            if (themeWatcher != null)
            {
                ReleaseThemeWatcher();
            }

            var oVersion = Globals.ThisAddIn?.Application?.Version;
            var iDotIndex = oVersion.IndexOf('.');
            var version = iDotIndex < 0 ? oVersion : oVersion.Substring(0, iDotIndex);

            themeWatcher = RegistryHelper.CreateThemeWatcher(version);
            themeWatcher.RegChanged += ThemeWatcher_Changed;
            themeWatcher.Error += RegistryMonitor_Error;
            themeWatcher.Start();
        }

        private void ReleaseThemeWatcher()
        {
            if (themeWatcher != null)
            {
                themeWatcher.RegChanged -= ThemeWatcher_Changed;
                themeWatcher.Error -= RegistryMonitor_Error;
                themeWatcher.Dispose();
                themeWatcher = null;
            }
        }

        /// <summary>
        /// Only raises the flag under lockThemeChanged. The next timer tick applies the theme and
        /// restyles every pane.
        /// </summary>
        private void ThemeWatcher_Changed(object sender, EventArgs e)
        {
            lock (lockThemeChanged)
            {
                Logger.Info("ThemeWatcher_Changed");
                isThemeChanged = true;
            }
        }

        /// <summary>
        /// Every new explorer window is handed to ExplorerWrapper.Create inside a log scope.
        /// </summary>
        private void Explorers_NewExplorer(OutlookExplorer explorer)
        {
            using (Logger.EnterFunction("Application_Explorers_NewExplorer"))
            {
                ExplorerWrapper.Create(explorer);
            }
        }

        /// <summary>
        /// The log scope names the item's type by reading its Class through dynamic. Only MailItem
        /// loads get a MailItemWrapper, and this method does not keep the instance. Errors are
        /// logged so they do not reach Outlook's event.
        /// </summary>
        private void Application_ItemLoadHandler(object item)
        {
            using (Logger.EnterFunction("Application_ItemLoad", () => ((OlObjectClass)((dynamic)item).Class).ToString()))
            {
                try
                {
                    if (item is MailItem mailItem)
                    {
                        new MailItemWrapper(mailItem);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Handles only unsent mail that is not already marked secure. A compose controller found
        /// for the item is bound to this inspector if it has no window yet, and left alone if its
        /// window is this inspector. If none exists or it belongs to another window, a new
        /// controller is created and bound. Init receives null for its last two arguments in both
        /// cases.
        /// </summary>
        private void Inspectors_NewInspector(Inspector inspector)
        {
            using (Logger.EnterFunction("Application_Inspectors_NewInspector"))
            using (CodeDurationCalc.CreateOperationCalc("Application_Inspectors_NewInspector"))
            {
                if (inspector.CurrentItem is MailItem mailItem && !mailItem.Sent && !mailItem.CheckSecure())
                {
                    var compose = EmailControllersManager.FindComposeController(mailItem);
                    if (compose == null || (compose.Window != null && !compose.Window.Equals(inspector)))
                    {
                        compose = EmailControllersManager.CreateComposeController<EmailComposeController>(mailItem);
                        compose.Init(inspector, null, null);
                        return;
                    }
                    if (compose.Window == null)
                    {
                        compose.Init(inspector, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// One-time start-up run from the first timer tick. It logs environment details, starts the
        /// theme and account registry watchers, waits for the client manager on a background task,
        /// and sets up idle locking. It then fills the settings and accounts panes if they are
        /// already open, notifies listeners and starts the crash reporter. Any exception is logged
        /// and shown to the user, and the remaining steps are skipped.
        /// </summary>
        private void Initialization()
        {
            Logger.Info("--------------");
            Logger.Info("Initialization");

            try
            {
                var dpi = ControlsLibrary.Helpers.FilesHelper.GetSystemDpi();
                Logger.Trace($"SystemDpi({dpi})");
                // The first read of ScaleFactor here also caches it.
                Logger.Debug($"Screen_scaling_factor({ScaleFactor.X * 100:F0}%, {ScaleFactor.Y * 100:F0}%)");

                Logger.Trace($"MachineName:{Environment.MachineName} (UserName:{Environment.UserName})");
                Logger.Debug($"{Environment.OSVersion} (CLR:{Environment.Version}) {(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")}");
                var msg = $"{Application.Name} ({Application.Version})";

                msg += $" IsOffice365:{IsOffice365}";
                msg += $" {(Environment.Is64BitProcess ? "64" : "32")}-bit";
                msg += $" /P={Application.Session.CurrentProfileName}";
                Logger.Info(msg);

                AssemblyName runtimeAssembly = Assembly.GetExecutingAssembly().GetName();
                var bitInfo = "";
                Logger.Info($"{runtimeAssembly.Name} ({Version}) {runtimeAssembly.ProcessorArchitecture}{bitInfo}");

                InitThemeWatcher();
                InitOutlookAccountsWatcher();
                // Returns at once. The manager is initialized on a task, which refreshes the
                // accounts pane and listeners once it is ready.
                InitStealthManager();

                EnableIdleWaiting();

                (PaneManager.SearchTaskPane<SpSettings>())?.Let(newValue =>
                {
                    var spInfo = new SpSettingsInfo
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
                    ((IInitablePane<SpSettingsInfo>)newValue).Init(spInfo);
                });

                // Applies the saved culture, or Outlook's UI language, unless that has been done
                // since the flag was last reset.
                CheckLocalizationInited();

                var paneAccounts = PaneManager.SearchTaskPane<SpAccounts>();
                // When the manager is not ready yet, the pane is given null. InitStealthManager
                // fills it again once the manager reports INITIALIZED.
                ReinitAccountsPane(paneAccounts);

                ApplyOnlyForTypes<IClientEventsListener>(l => l.StateChanged());

                eCrashReporterService.GetInstance().Start();
            }
            catch (Exception e)
            {
                Logger.Error(e);
                MessageHelper.ShowError(null, e);
                return;
            }
        }

        /// <summary>
        /// Both the add-in's Shutdown event and Outlook's Quit lead to the same release routine.
        /// </summary>
        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            ReleaseThisAddIn();
        }

        private void ThisAddIn_Quit()
        {
            ReleaseThisAddIn();
        }

        /// <summary>
        /// Runs on a task from Task.Factory, leaving the caller's thread free. It first calls
        /// ParseServiceId with an empty link, then calls DispatchClientsEvents every 50 ms until
        /// the manager reports INITIALIZED or isClosing is set. Once ready, it reads Clients, which
        /// builds the table from the saved settings, then refreshes the accounts pane and notifies
        /// listeners.
        /// </summary>
        private void InitStealthManager()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                using (Logger.EnterFunction("InitStealthManager()"))
                {
                    ClientsManager.ParseServiceId(StealthLink.Empty);
                    while (!isClosing && ClientsManager.State != ManagerStateEnum.INITIALIZED)
                    {
                        ClientsManager.DispatchClientsEvents();
                        Thread.Sleep(50);
                    }

                    if (isClosing)
                    {
                        return;
                    }

                    // The first read of Clients after the manager is ready runs ParseClients and
                    // creates clients for saved, registered accounts.
                    var n = Clients.Count;
                    Logger.Debug($"InitStealthManager: Clients[{n}]: created from settings");

                    var accountsPane = PaneManager.SearchTaskPane<SpAccounts>();
                    ReinitAccountsPane(accountsPane);

                    ApplyOnlyForTypes<IClientEventsListener>(l => l.StateChanged());
                }
            });
        }

        private void ThisAddIn_Disposed(object sender, EventArgs e)
        {
            Logger.Info($"ThisAddIn_Disposed({e})");
        }

        /// <summary>
        /// A single Ribbon is created on the first call, with its four callbacks wired, and later
        /// calls return the same instance. If construction fails, the error is logged and the
        /// current value of ribbon is returned, which may be null.
        /// </summary>
        protected override OfficeCore.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            try
            {
                if (ribbon == null)
                {
                    ribbon = new Ribbon();
                    ribbon.ControlClick += Ribbon_ControlClick;
                    ribbon.GetControlPressed += Ribbon_PressedTest;
                    ribbon.GetControlEnabled += Ribbon_EnabledTest;
                    ribbon.GetControlVisible += Ribbon_VisibleTest;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return ribbon;
        }

        /// <summary>
        /// Unhooks the four callbacks and drops the instance. After that the Invalidate* methods do
        /// nothing, because they use the null-conditional operator.
        /// </summary>
        private void ReleaseRibbon()
        {
            if (ribbon == null)
            {
                return;
            }
            using (Logger.EnterFunction("ReleaseRibbon"))
            {
                ribbon.ControlClick -= Ribbon_ControlClick;
                ribbon.GetControlPressed -= Ribbon_PressedTest;
                ribbon.GetControlEnabled -= Ribbon_EnabledTest;
                ribbon.GetControlVisible -= Ribbon_VisibleTest;
                ribbon = null;
            }
        }

        /// <summary>
        /// The filter toggles act at once on the active explorer. Pane actions and the two bar
        /// toggles are handed to EmailViewController.StartAsync with the view controller for the
        /// clicked window. The bar toggles pass the inverse of IsPressed, because a pressed button
        /// means the bar or details are hidden, matching Ribbon_PressedTest. Errors are logged with
        /// the control id.
        /// </summary>
        private void Ribbon_ControlClick(object sender, IRibbonButtonEventArgs e)
        {
            var id = e.Id;
            Logger.Info($"Ribbon_ControlClick({id})");
            CheckLocalizationInited();
            try
            {
                switch (id)
                {
                    case RibbonControlEnum.btnFilter:
                    case RibbonControlEnum.btnHomeFilter:
                    case RibbonControlEnum.btnSearchFilter:
                        var isPressed = ((IRibbonToggleEventArgs)e).IsPressed;
                        SetFiltered(isPressed);

                        break;
                    case RibbonControlEnum.btnAccounts:
                        EmailViewController.StartAsync(EmailControllersManager.FindViewController(e.ContextWindow, null), ShowAccountsPane);
                        break;
                    case RibbonControlEnum.btnHomeSettings:
                    case RibbonControlEnum.btnSettings:
                        EmailViewController.StartAsync(EmailControllersManager.FindViewController(e.ContextWindow, null), ShowSettingsPane);

                        break;
                    case RibbonControlEnum.btnSupport:
                        OpenSupportPage();
                        break;
                    case RibbonControlEnum.btnHelp:
                        OpenHelpPage();
                        break;
                    case RibbonControlEnum.btnAbout:
                        EmailViewController.StartAsync(EmailControllersManager.FindViewController(e.ContextWindow, null), ShowAboutPane);
                        break;
                    case RibbonControlEnum.btnSecureBar:
                        // isPressed and the window are copied into locals, so the deferred lambda
                        // uses the values from the time of the click.
                        isPressed = ((IRibbonToggleEventArgs)e).IsPressed;
                        var window = e.ContextWindow;
                        EmailViewController.StartAsync(EmailControllersManager.FindViewController(e.ContextWindow, null), () => ComposingSecureBarClick(window, !isPressed));
                        break;
                    case RibbonControlEnum.btnDetails:
                        isPressed = ((IRibbonToggleEventArgs)e).IsPressed;
                        window = e.ContextWindow;
                        EmailViewController.StartAsync(EmailControllersManager.FindViewController(e.ContextWindow, null), () => ViewDetailsBarClick(window, !isPressed));
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"ControlId:'{id}'");
            }
        }

        /// <summary>
        /// A pressed Details or SecureBar button means hidden, so with no controller for the window
        /// they report pressed. If an exception is thrown, the value Office set before the call is
        /// left in place.
        /// </summary>
        private void Ribbon_PressedTest(object sender, GetPressedEventArgs e)
        {
            var id = e.Id;
            try
            {
                switch (id)
                {
                    case RibbonControlEnum.btnFilter:
                    case RibbonControlEnum.btnHomeFilter:
                    case RibbonControlEnum.btnSearchFilter:
                        e.IsPressed = GetFiltered();
                        break;
                    case RibbonControlEnum.btnDetails:
                        var activeView = EmailControllersManager.FindViewController(e.ContextWindow, null);
                        if (activeView != null)
                        {
                            e.IsPressed = !activeView.IsDetailsVisibled;
                        }
                        else
                        {
                            e.IsPressed = true;
                        }

                        break;
                    case RibbonControlEnum.btnSecureBar:
                        var compose = EmailControllersManager.FindComposeController(e.ContextWindow);
                        if (compose != null)
                        {
                            e.IsPressed = !compose.GetSecureBarVisibled();
                        }
                        else
                        {
                            e.IsPressed = true;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"ControlId:'{id}'");
            }
        }

        /// <summary>
        /// Details is visible only for secure mail whose state is neither smsUndefined nor
        /// smsAccessDenied, and working that state out may start a download. The editing groups are
        /// hidden while the compose controller is sending. Quick steps and the respond menu are
        /// hidden for secure mail. The mail wrapper is disposed by using.
        /// </summary>
        private void Ribbon_VisibleTest(object sender, GetVisibleEventArgs e)
        {
            var id = e.Id;
            try
            {
                switch (id)
                {
                    case RibbonControlEnum.btnDetails:
                        using (var mailItem = GetCurrentEmail(e.ContextWindow))
                        {
                            var secureState = SecureMailStateEnum.smsUndefined;
                            if ((mailItem?.Resource != null) && mailItem.Resource.CheckSecure())
                            {
                                secureState = GetMailSecureState(mailItem.Resource, out _);
                            }

                            e.Visible = ((secureState != SecureMailStateEnum.smsUndefined) && (secureState != SecureMailStateEnum.smsAccessDenied));
                        }

                        break;
                    case RibbonControlEnum.GroupIncludeMainTab:
                    case RibbonControlEnum.GroupClipboard:
                    case RibbonControlEnum.GroupBasicText:
                    case RibbonControlEnum.GroupInclude:
                    case RibbonControlEnum.GroupInsertIllustrations:
                        var compose = EmailControllersManager.FindComposeController(e.ContextWindow);
                        if (compose != null)
                        {
                            e.Visible = !compose.CheckSending();
                        }
                        else
                        {
                            e.Visible = true;
                        }
                        break;
                    case RibbonControlEnum.GroupQuickSteps:
                    case RibbonControlEnum.RespondActionsMenu:
                        using (var mailItem = GetCurrentEmail(e.ContextWindow))
                        {
                            if ((mailItem?.Resource != null) && mailItem.Resource.CheckSecure())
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
            catch (Exception ex)
            {
                Logger.Error(ex, $"ControlId:'{id}'");
            }
        }

        /// <summary>
        /// SecureBar is enabled only in a window that has a compose controller. Details is enabled
        /// only when the mail's state is smsInfo, meaning its content is already known.
        /// </summary>
        private void Ribbon_EnabledTest(object sender, GetEnabledEventArgs e)
        {
            var id = e.Id;
            try
            {
                switch (id)
                {
                    case RibbonControlEnum.btnSecureBar:
                        var compose = EmailControllersManager.FindComposeController(e.ContextWindow);
                        e.Enabled = (compose != null);
                        break;
                    case RibbonControlEnum.btnDetails:
                        using (var mailItem = GetCurrentEmail(e.ContextWindow))
                        {
                            var secureState = SecureMailStateEnum.smsUndefined;
                            if ((mailItem?.Resource != null) && mailItem.Resource.CheckSecure())
                            {
                                secureState = GetMailSecureState(mailItem.Resource, out _);
                            }
                            e.Enabled = (secureState == SecureMailStateEnum.smsInfo);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"ControlId:'{id}'");
            }
        }

        /// <summary>
        /// Makes Office ask Ribbon_PressedTest again for the three filter toggles.
        /// </summary>
        internal void InvalidateFilteringControls()
        {
            ribbon?.InvalidateControl(RibbonControlEnum.btnFilter);
            ribbon?.InvalidateControl(RibbonControlEnum.btnHomeFilter);
            ribbon?.InvalidateControl(RibbonControlEnum.btnSearchFilter);
        }

        /// <summary>
        /// Makes Office ask Ribbon_VisibleTest again for the editing groups, which hide while a
        /// compose controller is sending.
        /// </summary>
        internal void InvalidateComposingControls()
        {
            ribbon?.InvalidateControl(RibbonControlEnum.GroupIncludeMainTab);
            ribbon?.InvalidateControl(RibbonControlEnum.GroupClipboard);
            ribbon?.InvalidateControl(RibbonControlEnum.GroupBasicText);
            ribbon?.InvalidateControl(RibbonControlEnum.GroupInclude);
            ribbon?.InvalidateControl(RibbonControlEnum.GroupInsertIllustrations);
        }

        /// <summary>
        /// Makes Office ask again about the controls that depend on the selected mail and the
        /// compose window.
        /// </summary>
        internal void InvalidateRibbonControls()
        {
            ribbon?.InvalidateControl(RibbonControlEnum.btnDetails);
            ribbon?.InvalidateControl(RibbonControlEnum.btnSecureBar);

            ribbon?.InvalidateControl(RibbonControlEnum.RespondActionsMenu);
            ribbon?.InvalidateControl(RibbonControlEnum.ForwardAsAttachment);
            ribbon?.InvalidateControl(RibbonControlEnum.GroupQuickSteps);
        }
        #endregion

        #region Active secured email actions
        /// <summary>
        /// Passes the pane a snapshot of the current settings. Each change event writes its value
        /// back to SettingsManager and saves. The handlers are subscribed each time this method
        /// runs, and Setting_Disposed removes them when the pane is disposed.
        /// </summary>
        internal void ShowSettingsPane()
        {
            Logger.Info("Show pane: Settings");

            var spInfo = new SpSettingsInfo
            {
                ShowContentInstantly = SettingsManager.ShowContentInstantly,
                IdleDurationForLock = SettingsManager.IdleDurationForLockInMinutes,
                DefaultSecurityMode = SettingsManager.DefaultSecurityMode,
                Autodownload = SettingsManager.LimitMb_Autodownload,
                Localization = SettingsManager.Localization,
                TempPath = SettingsManager.TempPath,
                CrashReportGenerate = SettingsManager.DumpChecker_IsEnabled,
                CrashReportSendAuto = !SettingsManager.DumpChecker_RequireUserConfirmation
            };

            var pane = PaneManager.ShowPane<SpSettings, SpSettingsInfo>(spInfo);

            pane.ShowContentInstantlyChanged += Setting_ShowContentInstantlyChanged;
            pane.AutodownloadChanged += Setting_AutodownloadChanged;
            pane.DefaultSecurityModeChanged += SettingsPane_DefaultSecurityModeChanged;
            pane.IdleDurationForLockChanged += SettingsPane_IdleDurationForLockChanged;
            pane.LocalizationChanged += SettingsPane_LocalizationChanged;
            pane.TempPathChanged += Setting_TempPathChanged;
            pane.CrashReportGenerateChanged += Setting_CrashReportGenerateChanged;
            pane.CrashReportSendAutoChanged += Setting_CrashReportSendAutoChanged;

            pane.Disposed += Setting_Disposed;
        }

        /// <summary>
        /// Removes every handler that ShowSettingsPane subscribed, including this one.
        /// </summary>
        private void Setting_Disposed(object sender, EventArgs e)
        {
            if (sender is SpSettings pane)
            {
                pane.ShowContentInstantlyChanged -= Setting_ShowContentInstantlyChanged;
                pane.AutodownloadChanged -= Setting_AutodownloadChanged;
                pane.DefaultSecurityModeChanged -= SettingsPane_DefaultSecurityModeChanged;
                pane.IdleDurationForLockChanged -= SettingsPane_IdleDurationForLockChanged;
                pane.LocalizationChanged -= SettingsPane_LocalizationChanged;
                pane.TempPathChanged -= Setting_TempPathChanged;
                pane.CrashReportGenerateChanged -= Setting_CrashReportGenerateChanged;
                pane.CrashReportSendAutoChanged -= Setting_CrashReportSendAutoChanged;
                pane.Disposed -= Setting_Disposed;
            }
        }

        /// <summary>
        /// A null value is saved as it is, and DefaultCulture, which is Outlook's UI language, is
        /// applied in its place. Any other culture is saved and applied directly.
        /// </summary>
        private void SettingsPane_LocalizationChanged(object sender, EventArgs<CultureInfo> e)
        {
            Logger.Info($"Setting: set_Localization({e.Value})");
            var oldCulture = e.Value;
            SettingsManager.Localization = oldCulture;
            SettingsManager.Save(Logger);

            var isDefaul = oldCulture == null;
            var newCulture = isDefaul ? DefaultCulture : e.Value;
            Logger.Info($"ReloadLocalization({newCulture}){(isDefaul ? " (default)" : "")}");
            ChangeLocalization(newCulture);
        }

        /// <summary>
        /// The new duration takes effect at once, because EnableIdleWaiting restarts the timer.
        /// With zero or less, any running timer is stopped.
        /// </summary>
        private void SettingsPane_IdleDurationForLockChanged(object sender, EventArgs<decimal> e)
        {
            // Persisting first means EnableIdleWaiting reads the new value.
            Logger.Info($"Settings: set_IdleDurationForLockInMinutes({e.Value})");
            SettingsManager.IdleDurationForLockInMinutes = e.Value;
            SettingsManager.Save(Logger);

            EnableIdleWaiting();
        }

        /// <summary>
        /// Saved immediately. Nothing else in this class reacts to the change.
        /// </summary>
        private void SettingsPane_DefaultSecurityModeChanged(object sender, EventArgs<SecureModeEnum> e)
        {
            Logger.Info($"Settings: set_DefaultSecurityMode({e.Value})");
            SettingsManager.DefaultSecurityMode = e.Value;
            SettingsManager.Save(Logger);
        }

        /// <summary>
        /// Saved immediately and read again by GetMailSecureState on its next call.
        /// </summary>
        private void Setting_ShowContentInstantlyChanged(object sender, EventArgs<bool> e)
        {
            Logger.Info($"Settings: set_ShowContentInstantly({e.Value})");
            SettingsManager.ShowContentInstantly = e.Value;
            SettingsManager.Save(Logger);
        }

        /// <summary>
        /// A path that is not an existing directory is stored as null. The change is not logged.
        /// </summary>
        private void Setting_TempPathChanged(object sender, EventArgs<string> e)
        {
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

        /// <summary>
        /// Also pushed to the running client manager when it is ready. Otherwise it is only saved,
        /// for later use.
        /// </summary>
        private void Setting_CrashReportGenerateChanged(object sender, EventArgs<bool> e)
        {
            Logger.Info($"Settings: set_CrashReportGenerate({e.Value})");
            SettingsManager.DumpChecker_IsEnabled = e.Value;
            if (ClientFactory.IsClientManagerReady)
            {
                Globals.ThisAddIn.ClientsManager.CrashReportEnabled = e.Value;
            }
            SettingsManager.Save(Logger);
        }

        /// <summary>
        /// Inverted on storage: sending automatically means no confirmation is required.
        /// </summary>
        private void Setting_CrashReportSendAutoChanged(object sender, EventArgs<bool> e)
        {
            Logger.Info($"Settings: set_CrashReportSendAuto({e.Value})");
            SettingsManager.DumpChecker_RequireUserConfirmation = !e.Value;
            SettingsManager.Save(Logger);
        }

        /// <summary>
        /// The download size limit is saved immediately.
        /// </summary>
        private void Setting_AutodownloadChanged(object sender, EventArgs<decimal> e)
        {
            Logger.Info($"Settings: set_Autodownload({e.Value})");
            SettingsManager.LimitMb_Autodownload = e.Value;
            SettingsManager.Save(Logger);
        }

        /// <summary>
        /// Runs on the timer tick after a theme change. It reads the theme from the registry,
        /// updates the stored backgrounds and saves.
        /// </summary>
        private void Settings_ApplyCurrentOfficeTheme()
        {
            var theme = GetCurrentTheme();
            Logger.Info($"Settings: set_CurrentOfficeTheme({theme})");
            SettingsManager.UpdateThemeBackgrounds(theme);
            SettingsManager.Save(Logger);
        }

        /// <summary>
        /// A COM failure reads as not filtered. Both COM objects are released in finally, the view
        /// before the explorer.
        /// </summary>
        private bool GetFiltered()
        {
            OutlookExplorer explorer = null;
            View curView = null;
            try
            {
                explorer = Application.ActiveExplorer();
                curView = explorer.CurrentView;
                return curView.GetFiltered();
            }
            catch (COMException)
            {
                return false;
            }
            finally
            {
                if (curView != null)
                {
                    curView.ReleaseComObject(null);
                    curView = null;
                }
                if (explorer != null)
                {
                    explorer.ReleaseComObject(null);
                    explorer = null;
                }
            }
        }

        /// <summary>
        /// After changing the view, the three filter toggles are invalidated so they show the new
        /// state. Errors are logged, and the COM objects are released in finally.
        /// </summary>
        private void SetFiltered(bool isPressed)
        {
            OutlookExplorer explorer = null;
            View curView = null;
            try
            {
                explorer = Application.ActiveExplorer();
                curView = explorer.CurrentView;

                if (isPressed)
                {
                    curView.SetFiltered();
                }
                else
                {
                    curView.ClearFiltered();
                }
                InvalidateFilteringControls();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                if (curView != null)
                {
                    curView.ReleaseComObject(null);
                    curView = null;
                }
                if (explorer != null)
                {
                    explorer.ReleaseComObject(null);
                    explorer = null;
                }
            }
        }

        /// <summary>
        /// Process.Start with a URL opens it with the system's default handler.
        /// </summary>
        private void OpenSupportPage()
        {
            var url = Properties.Resources.Web_Support;
            Logger.Debug($"Open_Support('{url}')");
            Process.Start(url);
        }

        /// <summary>
        /// An empty version opens the generic update page. Otherwise the version is passed to the
        /// resource text for the version-specific page.
        /// </summary>
        internal void OpenUpdatePage(AppVersion version)
        {
            var url = version.IsEmpty ? "Web_Update".GetResource() : "Web_UpdateForVersion".GetResource(version);
            Logger.Debug($"Open_Update('{url}')");
            Process.Start(url);
        }

        private void OpenHelpPage()
        {
            var url = Properties.Resources.Web_Help;
            Logger.Debug($"Open_Help('{url}')");
            Process.Start(url);
        }

        /// <summary>
        /// Does nothing when the window has no compose controller.
        /// </summary>
        private void ComposingSecureBarClick(object window, bool visible)
        {
            var emailCompose = EmailControllersManager.FindComposeController(window);
            emailCompose?.SecureBarClick(visible);
        }

        /// <summary>
        /// In an explorer, the view controller's details flag is set. Otherwise a details task pane
        /// for the window is shown or closed, and if none exists nothing happens.
        /// </summary>
        private void ViewDetailsBarClick(object window, bool visible)
        {
            var emailView = EmailControllersManager.FindViewController(window);
            if (emailView != null)
            {
                emailView.IsDetailsVisibled = visible;
            }
            else
            {
                var spEmailDetails = PaneManager.SearchTaskPane<SpEmailDetails>(window);
                if (spEmailDetails != null)
                {
                    if (visible)
                    {
                        PaneManager.SetVisible(spEmailDetails);
                    }
                    else
                    {
                        PaneManager.ClosePane(spEmailDetails);
                    }
                    return;
                }
            }
        }
        #endregion

        #region Localization

        /// <summary>
        /// Uses the same major-version key as the watchers. When no Outlook version is available,
        /// the enum's default value is returned.
        /// </summary>
        private OfficeThemesEnum GetCurrentTheme()
        {
            var oVersion = Globals.ThisAddIn?.Application?.Version;
            if (oVersion == null)
            {
                return default(OfficeThemesEnum);
            }

            var iDotIndex = oVersion.IndexOf('.');
            var version = iDotIndex < 0 ? oVersion : oVersion.Substring(0, iDotIndex);

            return RegistryHelper.ReadOfficeTheme(version);
        }

        /// <summary>
        /// Cached once Application exists, and null until then. It is built from the Office UI
        /// language id, so a call before Application is set returns null and tries again later.
        /// </summary>
        private CultureInfo DefaultCulture
        {
            get
            {
                if (defCulture == null && Application != null)
                {
                    var winLanguageCode = Application.LanguageSettings.LanguageID[OfficeCore.MsoAppLanguageID.msoLanguageIDUI];
                    defCulture = CultureInfo.GetCultureInfo(winLanguageCode);
                }
                return defCulture;
            }
        }

        /// <summary>
        /// Sets the culture of the calling thread only, then reinitializes shared resources and
        /// pushes the culture to each task pane control, each ILocalizable updatable, the explorer
        /// and inspector ribbons, and the ribbon object. With a null culture, the thread gets
        /// DefaultCulture, but the other receivers get null.
        /// </summary>
        private void ChangeLocalization(CultureInfo newCulture)
        {
            using (CodeDurationCalc.CreateOperationCalc("ThisAddIn_ChangeLocalization"))
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = newCulture ?? DefaultCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture ?? DefaultCulture;

                ControlsLibrary.SettingsManager.InitSettings(SettingsManager.Default, Properties.Resources.ResourceManager, newCulture);

                (CustomTaskPanes)?.ToList().ForEach(l => ((System.Windows.Forms.Control)(l.Control)).ChangeCulture(newCulture));

                ApplyOnlyForTypes<ILocalizable>(loc => loc.ChangeCulture(newCulture));

                if (Application != null && explorers != null)
                {
                    foreach (var exp in explorers)
                    {
                        ((OutlookExplorer)exp).ChangeRibbonCulture(newCulture);
                    }
                    foreach (Inspector insp in Application.Inspectors)
                    {
                        insp.ChangeRibbonCulture(newCulture);
                    }
                }

                if (ribbon != null)
                {
                    new ILocalizable[] {ribbon }.ChangeCulture(newCulture);
                }
            }
        }
        #endregion

        #region Accounts

        /// <summary>
        /// Scans non-deleted entries with this address in table order. isConnected takes precedence
        /// over isRegistered. With neither flag set, the first match is returned, or an
        /// Unregistered placeholder if there is none; with either flag set, no match gives null.
        /// Returns null while the manager is not ready.
        /// </summary>
        internal IAccountInfo GetAccount(EmailAddress accountName, bool isConnected = false, bool isRegistered = false)
        {
            if (!ClientFactory.IsClientManagerReady)
            {
                return null;
            }

            foreach (var c in Clients.Values.Where(c => !c.Key.IsDeleted && c.Key.Account == accountName))
            {
                if (isConnected)
                {
                    if (c.Value is { State: ClientStateEnum.Connected })
                    {
                        return c.Key;
                    }
                }
                else
                {
                    if (isRegistered)
                    {
                        if (c.Value is not { RegisterState: RegistrationStatusEnum.On })
                        {
                            continue;
                        }
                    }
                    return c.Key;
                }
            }

            if (isConnected | isRegistered)
            {
                return null;
            }
            else
            {
                return new AccountInfoHelper
                {
                    Account = accountName,
                    ClientState = ClientStateEnum.Unregistered,
                    RegisterState = RegistrationStatusEnum.Off
                };
            }
        }

        /// <summary>
        /// Looks up the exact key built from the address and serviceId. An empty address gives null
        /// and a null serviceId throws. The rules for the flags match the other overload, except
        /// that the fallback placeholder sets only the address and service id.
        /// </summary>
        internal IAccountInfo GetAccount(EmailAddress accountName, string serviceId, bool connected = false, bool isRegistered = false)
        {
            if (accountName == EmailAddress.Empty)
            {
                return null;
            }

            if (serviceId == null)
            {
                throw new ArgumentNullException(nameof(serviceId), $"{nameof(serviceId)} can not be null");
            }
            var cnnKey = ClientKeyExt.Create(accountName, serviceId);
            if (Clients.TryGetValue(cnnKey.GetKey(), out var client))
            {
                if (connected)
                {
                    if (client.Value is { State: ClientStateEnum.Connected })
                    {
                        return client.Key;
                    }
                }
                else
                {
                    if (isRegistered)
                    {
                        if (client.Value != null && client.Value.RegisterState == RegistrationStatusEnum.On)
                        {
                            return client.Key;
                        }
                    }
                    else
                    {
                        return client.Key;
                    }
                }
            }

            if (connected || isRegistered)
            {
                return null;
            }
            return new AccountInfoHelper { Account = accountName, ServiceId = serviceId };
        }

        /// <summary>
        /// A stealth link whose service id is empty makes the item unmatchable, so the result is
        /// null. With no link at all, the lookup falls back to the address-only overload. The
        /// address is taken from the item's account among OutlookAccounts.
        /// </summary>
        internal IAccountInfo GetAccount(MailItem mailItem, bool connected = false, bool registered = false)
        {
            if (mailItem == null)
            {
                return null;
            }
            string serviceId = null;
            if (mailItem.GetStealthLink(out var link))
            {
                serviceId = link.GetServiceId();
                if (string.IsNullOrEmpty(serviceId))
                {
                    return null;
                }
            }
            var email = mailItem.GetAccountAddress(OutlookAccounts);
            return serviceId == null ? GetAccount(email, connected, registered) : GetAccount(email, serviceId, connected, registered);
        }

        /// <summary>
        /// Passes the available, non-deleted accounts in the order GetOrderedAvailableClients
        /// gives, or null while the manager is not ready.
        /// </summary>
        private void ReinitAccountsPane(IInitablePane<IEnumerable<IAccountInfo>> initable)
        {
            if (initable == null)
            {
                return;
            }
            var infos = ClientFactory.IsClientManagerReady
                ? OutlookAccounts.GetOrderedAvailableClients(Clients.Values.Select(v => v.Key), i => !i.IsDeleted)
                : null;
            initable.Init(infos);
        }

        internal void ShowAccountsPane()
        {
            Logger.Info("Show pane: Accounts");

            // Fills the pane and wires its six action events plus Disposed, whose handler undoes
            // all of them.
            void init(IInitablePane initable)
            {
                var pane = (SpAccounts)initable;

                ReinitAccountsPane(pane);

                pane.RefreshAccounts += Accounts_StartRefresh;
                pane.Registration += Accounts_Registration;
                pane.ShowDetails += Accounts_ShowDetails;
                pane.Disconnect += Accounts_Disconnect;
                pane.Connect += Accounts_Connect;
                pane.Cancel += Accounts_Cancel;

                pane.Disposed += Accounts_Disposed;
            }

            PaneManager.ShowPane<SpAccounts>(init);
        }

        /// <summary>
        /// Removes every handler that init in ShowAccountsPane subscribed, including this one.
        /// </summary>
        private void Accounts_Disposed(object sender, EventArgs e)
        {
            if (sender is SpAccounts pane)
            {
                pane.RefreshAccounts -= Accounts_StartRefresh;
                pane.Registration -= Accounts_Registration;
                pane.ShowDetails -= Accounts_ShowDetails;
                pane.Disconnect -= Accounts_Disconnect;
                pane.Connect -= Accounts_Connect;
                pane.Cancel -= Accounts_Cancel;

                pane.Disposed -= Accounts_Disposed;
            }
        }

        /// <summary>
        /// restoreDeleted is true here, so a manual refresh revives deleted accounts that the
        /// service still lists.
        /// </summary>
        private void Accounts_StartRefresh(object sender, EventArgs e)
        {
            Logger.Info($"> AccountsPane_StartRefresh");
            RefreshRDAccountsStart(OutlookAccounts, res => { RdClients_Synchronize(res, true); });
        }

        /// <summary>
        /// Cancels the refresh that Accounts_StartRefresh or OutlookAccountsChanged started, if it
        /// is still pending.
        /// </summary>
        private void Accounts_Cancel(object sender, EventArgs e)
        {
            Logger.Info($"> AccountsPane_Cancel");
            RefreshRDAccountsCancel();
        }

        /// <summary>
        /// Merges the service list into Clients. Each pair of email and user service is keyed by
        /// the email plus ServiceId. An entry gets a new client when it is new, when restoreDeleted
        /// revives it, or when it is registered and not deleted but has lost its client; even then,
        /// a client is created only if some domain of the service is marked preferred. Keys seen
        /// are struck from toDeleteKeys. For example, with A and B stored and A and C returned, A
        /// is kept, C is added and B is detached. An error result is only logged.
        /// </summary>
        private void RdClients_Synchronize(IResult<IServices> servicesResult, bool restoreDeleted = false)
        {
            Logger.Info($"> AccountsPane_Reload");

            if (servicesResult.IsError())
            {
                Logger.Warn(MessageHelper.GetMessage(servicesResult));
                return;
            }

            // An empty service list changes nothing. Nothing is detached and no settings are
            // saved.
            if (servicesResult?.Value.Services == null || !servicesResult.Value.Services.Any())
            {
                return;
            }
            var toDeleteKeys = new HashSet<IClientKey>(Clients.Keys.Cast<IClientKey>());

            servicesResult.Value.Services.SelectMany(s => s.UserServices.Select(us => Tuple.Create(s.Email, us))).ToList().ForEach(d =>
            {
                bool isChanged = false;
                var key = ClientKeyExt.Create(d.Item1, d.Item2.ServiceId);
                IAccountInfo info = null;
                AccountInfoHelper restinfo = null;
                if (Clients.TryGetValue(key.GetKey(), out var oldClient))
                {
                    info = oldClient.Key;
                    restinfo = info as AccountInfoHelper;
                    if (restoreDeleted && info.IsDeleted)
                    {
                        info.SetDeleted(false, Logger);
                        isChanged = true;
                    }
                    else if (info.RegisterState == RegistrationStatusEnum.On && !info.IsDeleted && oldClient.Value == null)
                    {
                        isChanged = true;
                    }
                    toDeleteKeys.Remove(key);
                }
                else
                {
                    isChanged = true;
                }

                if(isChanged)
                {
                    if (d.Item2.UserServiceDomains.Any(usd => usd.IsPrefered))
                    {
                        var newRdClientResult = ClientsManager.CreateClient(key);
                        if (!newRdClientResult.IsError())
                        {
                            var newRdClient = newRdClientResult.Value;
                            if (info == null)
                            {
                                restinfo = new AccountInfoHelper(key);
                                restinfo.UpdateAccountType(newRdClient);
                                info = restinfo;
                            }
                            AddAccount(new KeyValuePair<IAccountInfo, IRdClient>(info, newRdClient));
                            StateChangedUpdatables(info);
                        }
                    }
                }
                // restinfo is set for an existing AccountInfoHelper entry or a newly built one.
                // Domains are filled only when the info has none yet, so an existing list is never
                // overwritten.
                if(restinfo != null)
                {
                    if (!(info.UserServiceDomains?.Any() ?? false))
                    {
                        restinfo.SetServiceDomains(d.Item2.UserServiceDomains);
                    }
                }
            });

            // Detached keys stay in Clients with a null client, so they are still serialized by
            // SaveAccountsSettings below.
            foreach(var key in toDeleteKeys)
            {
                if (Clients.TryGetValue(key.GetKey(), out var oldClient))
                {
                    DetachRdClient(oldClient);
                    PaneManager.SearchTaskPane<SpAccounts>()?.RemoveAccountBox(oldClient.Key);
                    StateChangedUpdatables(oldClient.Key);
                }
            }

            SaveAccountsSettings();
            ApplyOnlyForTypes<IClientManagerEventsListener>(l => l.ServicesRefreshed());
        }

        /// <summary>
        /// Runs the modal registration dialog. An existing client for info's key is detached before
        /// the dialog opens, whether or not the dialog is later confirmed. On OK, the new pair
        /// replaces the entry, listeners are told and settings are saved. An AccountInfoHelper
        /// passed in is reinitialized in place from the new info, so other holders of that object
        /// see the update; otherwise info is replaced. Errors are logged and give false.
        /// </summary>
        internal bool RegisterAndAddAccount(ref IAccountInfo info)
        {
            try
            {
                KeyValuePair<IAccountInfo, IRdClient> client;
                using (IRegistration pane = new RegistrationHelper())
                {
                    pane.SetAvailableAccounts(OutlookAccounts);
                    if (info != null)
                    {
                        if (Clients.TryGetValue(info.GetKey(), out var oldClient))
                        {
                            DetachRdClient(oldClient);
                        }
                        pane.Init(info);
                    }
                    using (var form = new RegistrationForm(pane))
                    {
                        ((IScalable)form).ScaleFactor = ControlsLibrary.CommonTypes.Middle(ScaleFactor);
                        if (System.Windows.Forms.DialogResult.OK != form.ShowDialog())
                        {
                            Logger.Info("RegisterAndAddAccount(..) => Cancelled");
                            return false;
                        }
                        client = pane.WithdrawClientValue();
                    }
                }
                AddAccount(client);
                StateChangedUpdatables(client.Key);
                SaveAccountsSettings();

                if (info is AccountInfoHelper restinfo)
                {
                    restinfo.Reinit(client.Key);
                }
                else
                {
                    info = client.Key;
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Key-based form of the registration flow. An empty key opens a fresh registration, and an
        /// existing key's client is detached first. On OK, info receives the new account info; on
        /// cancel or error it stays null.
        /// </summary>
        internal bool RegisterAndAddAccount(IClientKey key, out IAccountInfo info)
        {
            info = null;
            try
            {
                KeyValuePair<IAccountInfo, IRdClient> client;
                using (IRegistration pane = new RegistrationHelper())
                {
                    pane.SetAvailableAccounts(OutlookAccounts);
                    if (!key.CheckIsEmpty())
                    {
                        if (Clients.TryGetValue(key.GetKey(), out var oldClient))
                        {
                            DetachRdClient(oldClient);
                        }
                        pane.Init(key);
                    }
                    using (var form = new RegistrationForm(pane))
                    {
                        ((IScalable)form).ScaleFactor = ControlsLibrary.CommonTypes.Middle(ScaleFactor);
                        if (System.Windows.Forms.DialogResult.OK != form.ShowDialog())
                        {
                            Logger.Info("RegisterAndAddAccount(..) => Cancelled");
                            return false;
                        }
                        client = pane.WithdrawClientValue();
                    }
                }
                AddAccount(client);
                info = client.Key;
                StateChangedUpdatables(info);
                SaveAccountsSettings();

                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// The index of the sending pane lets the details pane open chained after it. The work is
        /// handed to StartAsync with the view controller for that pane's window.
        /// </summary>
        private void Accounts_ShowDetails(object sender, EventArgs<IAccountInfo> e)
        {
            var info = e.Value;
            var sentIndex = ((IIndexedPane)sender).Index;

            EmailViewController.StartAsync(EmailControllersManager.FindViewController(((IBasePane)sender).CustomTaskPane.Window), () => ShowAccountDetailsPane(info, sentIndex));
        }

        /// <summary>
        /// Wires the details pane's five action events. No Disposed handler is attached here.
        /// </summary>
        private void ShowAccountDetailsPane(IAccountInfo info, int sentIndex)
        {
            Logger.Info($"Show pane: Account details({info.AsString()}, sentIndex={sentIndex})");

            var basicPane = PaneManager.ShowNextPane<SpAccountDetails, IAccountInfo>(info, sentIndex);
            basicPane.Connect += Accounts_Connect;
            basicPane.Registration += Accounts_Registration;
            basicPane.ChangePassword += AccountDetailsPane_ChangePassword;
            basicPane.Disconnect += Accounts_Disconnect;
            basicPane.Delete += AccountDetailsPane_Delete;
        }

        /// <summary>
        /// info is a local copy, so the in-place update or replacement done by
        /// RegisterAndAddAccount is not passed back to the event.
        /// </summary>
        private void Accounts_Registration(object sender, EventArgs<IAccountInfo> e)
        {
            var info = e.Value;
            RegisterAndAddAccount(ref info);
        }

        /// <summary>
        /// The Connect pane opens chained after the sending pane, through the view controller of
        /// that pane's window.
        /// </summary>
        private void Accounts_Connect(object sender, EventArgs<IAccountInfo> e)
        {
            var info = e.Value;
            var sentIndex = ((IIndexedPane)sender).Index;

            EmailViewController.StartAsync(EmailControllersManager.FindViewController(((IBasePane)sender).CustomTaskPane.Window), () => Connect(info, sentIndex));
        }

        /// <summary>
        /// Logs out every client whose state is above Disconnected, up to Connected. The idle
        /// timer is stopped first so it cannot fire again during the logouts.
        /// </summary>
        private void AccountsDropEntered()
        {
            StopIdleWaiting();
            Clients.Values.Where(c => (c.Value != null) && (c.Value.State > ClientStateEnum.Disconnected) && (c.Value.State <= ClientStateEnum.Connected))
                .ToList()
                .ForEach(c => c.Value.Logout());
        }

        /// <summary>
        /// Wired by Connect to each new connect pane. It opens the reset-password pane chained
        /// after it.
        /// </summary>
        private void ConnectPane_Restore(object sender, EventArgs<IAccountInfo> e)
        {
            var info = e.Value;
            var sendIndex = ((IIndexedPane)sender).Index;

            EmailViewController.StartAsync(EmailControllersManager.FindViewController(((IBasePane)sender).CustomTaskPane.Window), () => ShowAccountRestorePane(info, sendIndex));
        }

        private void ShowAccountRestorePane(IAccountInfo info, int sentIndex)
        {
            Logger.Info($"Show pane: Account Restore ({info.AsString()}, sentIndex={sentIndex})");

            // The reset-password pane opens chained after the pane at sentIndex.
            PaneManager.ShowNextPane<SpAccountResetPassword, IAccountInfo>(info, sentIndex);
        }

        /// <summary>
        /// The change-password pane is chained after the details pane that raised the event.
        /// </summary>
        private void AccountDetailsPane_ChangePassword(object sender, EventArgs<IAccountInfo> e)
        {
            var detailsPane = (SpAccountDetails)sender;
            PaneManager.ShowNextPane<SpAccountChangePassword, IAccountInfo>(e.Value, detailsPane);
        }

        private void Accounts_Disconnect(object sender, EventArgs<IAccountInfo> e)
        {
            Disconnect(e.Value);
        }

        /// <summary>
        /// Removes the account and closes the details pane by its own index.
        /// </summary>
        private void AccountDetailsPane_Delete(object sender, EventArgs<IAccountInfo> e)
        {
            var detailsPane = (SpAccountDetails)sender;
            RemoveAccount(e.Value, ((IIndexedPane)detailsPane).Index);
        }

        /// <summary>
        /// Order matters. The client is detached, then the content managers and delivery
        /// controllers for the key are disposed, the info is marked deleted, the manager's cache is
        /// dropped and the settings are saved. The panes are then updated, the details pane is
        /// closed, and listeners get an info built from the remaining entry, which now has a null
        /// client, with the default state value. Unknown keys do nothing.
        /// </summary>
        internal void RemoveAccount(IAccountInfo info, int detailsIndex)
        {
            Logger.Info($"Remove Account({info.AsString()}, {detailsIndex})");
            var key = info.GetKey();
            if (Clients.TryGetValue(key, out var oldClient))
            {
                DetachRdClient(oldClient);

                ApplyOnlyForTypes<IContentManager>(m => key.Equals(m.ResourceKey.Client), m => m.Dispose());
                ApplyOnlyForTypes<IDeliveryInfoController>(di => key.Equals(di.ClientKey), di => ((IDisposable)di).Dispose());

                info.SetDeleted(true, Logger);

                ClientsManager.DeleteCache(key);

                SaveAccountsSettings();

                var accountsPane = PaneManager.SearchTaskPane<SpAccounts>();
                accountsPane?.RemoveAccountBox(info);

                PaneManager.ClosePane(detailsIndex);

                info = Clients[key].GetAccountInfo(default(ClientStateEnum), null);
                StateChangedUpdatables(info);
            }
        }

        /// <summary>
        /// Finds a visible pane that compares equal to info and brings it forward. Returns false
        /// when there is none.
        /// </summary>
        internal bool SwitchToPane(IAccountInfo info)
        {
            var pane = (IBasePane)PaneManager.SearchTaskPane<IComparable<IAccountInfo>>(c => (c is IBasePane bp) && bp.CustomTaskPane.Visible && (c.CompareTo(info) == 0));
            if (pane == null)
            {
                return false;
            }

            PaneManager.SetVisible(pane);
            return true;
        }

        /// <summary>
        /// With sentIndex, it looks for the connect pane chained after that pane; without it, for
        /// any connect pane. If none is found, one is opened, standalone or chained, and Restore is
        /// wired. An existing pane has its child panes closed, is re-initialized with the account
        /// and made visible, and its Restore handler is not wired again.
        /// </summary>
        internal void Connect(IAccountInfo accountInfo, int? sentIndex = null)
        {
            var connectPane = sentIndex == null 
                ? PaneManager.SearchTaskPane<SpAccountConnect>()
                : PaneManager.SearchTaskPane<SpAccountConnect>(p => ((IChainedPane)p).PrevIndex == sentIndex);
            if (connectPane == null)
            {
                connectPane = sentIndex == null
                    ? PaneManager.ShowPane<SpAccountConnect, IAccountInfo>(accountInfo)
                    : PaneManager.ShowNextPane<SpAccountConnect, IAccountInfo>(accountInfo, sentIndex.Value);
                connectPane.Restore += ConnectPane_Restore;
            }
            else
            {
                PaneManager.CloseChilds(connectPane);

                ((IInitablePane<IAccountInfo>)connectPane).Init(accountInfo);
                PaneManager.SetVisible(connectPane);
            }
        }

        /// <summary>
        /// Logs out only an entry with a live client. A detached or unknown account does nothing.
        /// </summary>
        private void Disconnect(IAccountInfo info)
        {
            Logger.Info($"Logout: Account({info.AsString()})");

            if (Clients.TryGetValue(info.GetKey(), out var oldClient) && (oldClient.Value != null))
            {
                oldClient.Value.Logout();
            }
        }

        /// <summary>
        /// login is converted to EmailAddress. The result is logged and then passed to
        /// operationResult. An unknown key calls nothing, and the start result of the call is not
        /// checked here.
        /// </summary>
        internal void StartUserSet(IAccountInfo info, string login, string phone, OperationResultHandler<UserSetResultEnum> operationResult)
        {
            Logger.Info($"> StartUserSet({info.AsString()}, user:{login})");
            if (Clients.TryGetValue(info.GetKey(), out var oldClient))
            {
                oldClient.Value.StartUserSet((EmailAddress)login, phone,
                    r => {
                        Logger.Info($"< EndUserSet({r})");
                        operationResult(r);
                    });
            }
        }

        internal void StartUserCheck(IAccountInfo info, string user, OperationResultHandler<UserCheckResultEnum> userCheckResult)
        {
            Logger.Info($"> StartUserCheck({info.AsString()}, user:{user})");
            if (Clients.TryGetValue(info.GetKey(), out var oldClient))
            {
                var res = oldClient.Value.StartUserCheck((EmailAddress)user,
                    r => {
                        Logger.Info($"< EndUserCheck({r})");
                        userCheckResult(r);
                    });
                // A check the client refuses to start (an address it cannot take) gets no answer
                // of its own: it is answered here as an invalid address.
                if (res.IsError())
                    userCheckResult(res.Cast(UserCheckResultEnum.EmailInvalid));
            }
        }

        internal IEnumerable<ICountryPhoneCode> GetSupportedCountries(IAccountInfo info)
        { 
            return Clients.TryGetValue(info.GetKey(), out var oldClient)
                ? oldClient.Value.SupportedCountries
                : null;
        }

        #endregion

        #region Objects captured form outlook 

        /// <summary>
        /// ItemWrappers is also the lock object, shared with RemoveWrapper and GetWrappersList.
        /// </summary>
        internal void AddWrapper(IDisposable wrapper)
        {
            lock (ItemWrappers)
            {
                ItemWrappers.Add(wrapper);
            }
        }

        /// <summary>
        /// Returns whether the wrapper was present and removed.
        /// </summary>
        internal bool RemoveWrapper(IDisposable wrapper)
        {
            lock(ItemWrappers)
            {
                return ItemWrappers.Remove(wrapper);
            }
        }

        /// <summary>
        /// Takes a snapshot under the lock, so callers can act on wrappers without holding it while
        /// wrappers are added or removed.
        /// </summary>
        private List<T> GetWrappersList<T>() where T : IDisposable
        {
            List<T> list = null;
            lock (ItemWrappers)
            {
                list = ItemWrappers.OfType<T>().ToList();
            }
            return list;
        }

        /// <summary>
        /// Runs on the snapshot, so an action may add or remove wrappers.
        /// </summary>
        private void ApplyForWrappers<T>(Action<T> action) where T : IDisposable
        {
            GetWrappersList<T>().ForEach(arg => action(arg));
        }

        /// <summary>
        /// Returns the first wrapper of type T, or the first that meets condition, or default when
        /// none matches.
        /// </summary>
        internal T GetWrapper<T>(Func<T, bool> condition = null) where T : IDisposable
        {
            var list = GetWrappersList<T>();
            return condition != null ? list.FirstOrDefault(f => condition(f)) : list.FirstOrDefault();
        }

        /// <summary>
        /// Uses MailItemWrapper.CompareMailItem to pick the wrapper for this item.
        /// </summary>
        internal MailItemWrapper GetItemWrapper(MailItem mailItem)
        {
            return GetWrapper<MailItemWrapper>(w => w.CompareMailItem(mailItem));
        }

        /// <summary>
        /// GetAccount without flags returns a placeholder for an unknown address, so the cached
        /// value is null only while the manager is not ready.
        /// </summary>
        internal void UpdateCurrentAccountInfo(EmailAddress accountName)
        {
            lock (lockCurrentAccountInfo)
            {
                currentAccountInfo = GetAccount(accountName);
            }
        }


        /// <summary>
        /// Only sent items with a stealth link qualify. Before the manager is ready any link
        /// qualifies; after that, the link must carry a service id. link stays default for a null
        /// or unsent item.
        /// </summary>
        internal bool CheckShowPridetiaPane(MailItem mailItem, out StealthLink link)
        {
            link = default;
            if ((mailItem == null) || !mailItem.Sent)
            {
                return false;
            }

            if (mailItem.GetStealthLink(out link))
            {
                if (!ClientFactory.IsClientManagerReady)
                {
                    return true;
                }

                return !string.IsNullOrEmpty(link.GetServiceId());
            }
            return false;
        }

        internal void ShowAboutPane()
        {
            Logger.Info("Show pane: About");

            // The About pane takes no init data.
            PaneManager.ShowPane<SpAbout>(null);
        }

        /// <summary>
        /// Closing is handed to StartAsync with delay, through the view controller of the pane's
        /// window, instead of being done inside the caller.
        /// </summary>
        internal void ClosePane(IBasePane basePane, int delay = 10)
        {
            EmailViewController.StartAsync(EmailControllersManager.FindViewController(basePane.CustomTaskPane.Window), () => Globals.ThisAddIn.PaneManager.ClosePane(basePane), delay);
        }
        #endregion

        #region private supplementary functions

        /// <summary>
        /// For each explorer, the selection is checked item by item. The first mail with a stealth
        /// link is handled, and the lambda returns true to ApplyUntil. That mail's folder is walked
        /// up through Parent to the topmost folder, and the explorer is switched to it, moving the
        /// view off the secure mail. Each folder wrapper left behind is disposed during the walk,
        /// and the last one in finally.
        /// </summary>
        private void LeaveActiveSecuredEmail()
        {
            using var op = Logger.EnterFunction("LeaveActiveSecuredEmail");

            Application.Explorers.ApplyForEach<Explorers, OutlookExplorer>(explorer => explorer.Selection.ApplyUntil<Selection, object>(item =>
            {
                if (!(item is MailItem mailItem) || (!mailItem.GetStealthLink(out _)))
                {
                    return false;
                }

                ComObjectWrapper<MAPIFolder> folder = null;
                try
                {
                    folder = (mailItem.Parent as MAPIFolder).WithComCleanup();
                    while (true)
                    {
                        var parent = folder.Resource?.Parent as MAPIFolder;
                        if (parent == null)
                        {
                            break;
                        }
                        folder.Dispose();
                        folder = parent.WithComCleanup();
                    }

                    explorer.CurrentFolder = folder.Resource;
                    return true;
                }
                finally
                {
                    folder?.Dispose();
                }
            }));
        }

        /// <summary>
        /// In an explorer, the result is the first selected item if it is a mail and the current
        /// folder is not the Outbox. Otherwise, in an inspector, it is the inspector's mail unless
        /// that mail is stored in the Outbox. If neither applies, or a COM error is thrown, the
        /// result is null. The caller owns and disposes the returned wrapper.
        /// </summary>
        private ComObjectWrapper<MailItem> GetCurrentEmail(object window)
        {
            ComObjectWrapper<MailItem> item = null;
            try
            {
                using (var explorer = (window as OutlookExplorer).WithComCleanup())
                using (var currentFolder = explorer.Resource?.CurrentFolder.WithComCleanup())
                using (var selection = explorer.Resource?.Selection.WithComCleanup())
                {
                    if ((currentFolder?.Resource == null) || !currentFolder.Resource.IsDefaultFolder(OlDefaultFolders.olFolderOutbox))
                    {
                        if ((selection?.Resource != null) && (selection.Resource.Count > 0))
                        {
                            // Selection is a COM collection, so index 1 is its first item.
                            item = (explorer.Resource.Selection[1] as MailItem).WithComCleanup();
                        }
                    }
                }
                if (item?.Resource == null)
                {
                    using (var inspector = (window as Inspector).WithComCleanup())
                    {
                        if (inspector.Resource != null)
                        {
                            item = (inspector.Resource.CurrentItem as MailItem).WithComCleanup();
                            if ((item?.Resource != null) && item.Resource.IsLocatedIntoDefaultFolder(OlDefaultFolders.olFolderOutbox))
                            {
                                item.Dispose();
                                item = null;
                            }
                        }
                    }
                }
            }
            catch (COMException)
            {
                if (item != null)
                {
                    item.Dispose();
                    item = null;
                }
            }
            return item;
        }

        /// <summary>
        /// Serializes only the account infos, including deleted ones and those without a client.
        /// Returns null on error.
        /// </summary>
        private string SerializeClients()
        {
            try
            {
                return AccountInfoHelper.XmlSerialize(Clients.Values.Select(v => v.Key).ToList());
            }
            catch (Exception e)
            {
                Logger.Error(e, "SerializeClients error");
            }
            return null;
        }

        /// <summary>
        /// Every saved account is entered, but a client is created only for a non-deleted,
        /// registered account still present among Outlook's accounts. The others are stored with a
        /// null client. An error ends the parse, and the entries built so far are returned.
        /// </summary>
        private IDictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> ParseClients(string xmlSerializedClients)
        {
            Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> newClients = new Dictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>>();
            try
            {
                var list = AccountInfoHelper.XmlDeserialize(xmlSerializedClients, Logger);
                if (list != null && list.Any())
                {
                    list.ForEach(info =>
                    {
                        IClientKey key = info;
                        IRdClient client = null;
                        if (!info.IsDeleted && info.RegisterState == RegistrationStatusEnum.On
                            && OutlookAccounts.Contains(info.Account))
                        {
                            var clientResult = ClientsManager.CreateClient(key);
                            if (!clientResult.IsError())
                            {
                                client = clientResult.Value;
                            }
                        }
                        AttachRdClient(newClients, key, new KeyValuePair<IAccountInfo, IRdClient>(info, client));
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "ParseClients error");
            }
            return newClients;
        }

        /// <summary>
        /// Detaches every client and then clears the field, so a later read of Clients parses the
        /// saved settings again. The ToList snapshot matters because DetachRdClient writes new
        /// pairs into Clients.
        /// </summary>
        private void ReleaseClients()
        {
            if (!ClientFactory.IsClientManagerReady || clients == null || !clients.Any())
            {
                return;
            }

            using (Logger.EnterFunction("ReleaseClients"))
            {
                lock (lockClients)
                {
                    try
                    {
                        if (clients != null && clients.Any())
                        {
                            Clients.Values.ToList().ForEach(client => DetachRdClient(client));
                        }
                    }
                    finally
                    {
                        clients = null;
                    }
                }
            }
        }

        /// <summary>
        /// Filters and snapshots UpdatableList before acting, so an action may change the list, as
        /// disposing content managers in RemoveAccount does.
        /// </summary>
        private void ApplyOnlyForTypes<T>(Func<T, bool> reason, Action<T> action) where T : class
        {
            UpdatableList.OfType<T>().Where(a => reason(a)).ToList().ForEach(arg => action(arg));
        }

        /// <summary>
        /// Same as the filtered overload, but calls every element of type T.
        /// </summary>
        private void ApplyOnlyForTypes<T>(Action<T> action) where T : class
        {
            UpdatableList.OfType<T>().ToList().ForEach(arg => action(arg));
        }

        /// <summary>
        /// Counts of the main collections, logged together with out-of-memory errors from the timer
        /// tick.
        /// </summary>
        private string GetInfo()
        {
            StringBuilder info = new StringBuilder();
            info.AppendLine($"Version: {Version}");
            info.AppendLine($"CustomTaskPanes[{CustomTaskPanes.Count}]");
            info.AppendLine($"Updatables[{UpdatableList.Count}]:");
            info.AppendLine($"Wrappers[{ItemWrappers.Count}]:");
            info.AppendLine($"Clients[{Clients.Count}]:");
            info.AppendLine(DownloadContentManager.GetInfo());
            return info.ToString();
        }
        #endregion
    }

}
