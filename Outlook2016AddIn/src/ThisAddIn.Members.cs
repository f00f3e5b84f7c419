using ClientTypes;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.OutlookWrappers;
using Outlook2016AddIn.UI;
using Outlook2016AddIn.Utils;
using Microsoft.Office.Interop.Outlook;
using RegistryUtils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Exception = System.Exception;
using OutlookExplorer = Microsoft.Office.Interop.Outlook.Explorer;

namespace Outlook2016AddIn
{
    /// <summary>
    /// The fields of ThisAddIn (their lines come from ThisAddIn.2.cs) and the members that the other parts call
    /// and no part declares: the VSTO startup, the host event subscriptions and the release on shutdown.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        #region fields

        private static ILogger logger = null;
        private static AppVersion? version;
        private PointF? scalingFactor;
        internal readonly List<IDisposable> UpdatableList = new List<IDisposable>();
        private readonly List<IDisposable> ItemWrappers = new List<IDisposable>();
        private PaneManager paneManager;
        private readonly object lockOutlookAccounts = new object();
        private volatile List<EmailAddress> outlookAccounts;
        private readonly object lockClients = new object();
        private IDictionary<ClientKey, KeyValuePair<IAccountInfo, IRdClient>> clients;
        private CultureInfo defCulture;
        private IAccountInfo currentAccountInfo;
        private bool? isSettingsValid = null;
        private bool localizationInited = false;
        private RegistryMonitor themeWatcher;
        private RegistryMonitor outlookAccountsWatcher;
        /// <summary>
        /// Entry IDs of messages whose content the user has hidden. GetMailSecureState reports
        /// smsHidden for these while the account is opened.
        /// </summary>
        private HashSet<string> emailHiddenStates = new HashSet<string>();
        private bool isThemeChanged;
        private static readonly object lockCurrentAccountInfo = new object();
        private bool eventTimerStarted = false;
        private static readonly object clientAttaching = new object();
        private System.Windows.Forms.Timer eventHandleTimer = new System.Windows.Forms.Timer();
        private bool isTimerDisposed = false;
        private int initialization = 1;

        private volatile bool isClosing;
        private bool? isOffice365;
        private bool isAccountsChanged;
        private readonly object lockThemeChanged = new object();
        private IResult<int> rdAccountdRefreshing;
        private IdleTimer idleTimer;
        private Ribbon ribbon;
        // Outlook raises the events of its collections only while the add-in holds them.
        private Explorers explorers;
        private Inspectors inspectors;

        #endregion

        /// <summary>
        /// The add-in cannot protect mail while it is closing or its configuration is corrupted: the client
        /// manager is withheld then (see ClientsManager).
        /// </summary>
        internal bool IsAddInLocked => isClosing || !IsSettingsValid;

        /// <summary>
        /// The visible task pane of the active Outlook window, or null.
        /// </summary>
        internal Microsoft.Office.Tools.CustomTaskPane ActivePane
        {
            get
            {
                var window = (object)Application.ActiveWindow();
                return CustomTaskPanes?.FirstOrDefault(p => p.Visible && Equals(p.Window, window));
            }
        }

        /// <summary>
        /// Recalls the resource now. The result is logged; the recipients learn of it through ResourceDestroy.
        /// </summary>
        internal void StartRecall(ResourceKey resourceKey)
        {
            StartRecall(resourceKey, result => Logger.Info($"<- Recall({resourceKey}) > {result}"));
        }

        #region VSTO startup and shutdown

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
            this.Disposed += new System.EventHandler(ThisAddIn_Disposed);
        }

        /// <summary>
        /// Subscribes the host's events, wraps the explorers that are already open and starts the event timer,
        /// whose first tick runs Initialization.
        /// </summary>
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            using (Logger.EnterFunction("ThisAddIn_Startup"))
            {
                explorers = Application.Explorers;
                explorers.NewExplorer += Explorers_NewExplorer;
                inspectors = Application.Inspectors;
                inspectors.NewInspector += Inspectors_NewInspector;
                Application.ItemLoad += Application_ItemLoadHandler;
                ((ApplicationEvents_11_Event)Application).Quit += ThisAddIn_Quit;

                foreach (OutlookExplorer explorer in explorers)
                {
                    ExplorerWrapper.Create(explorer);
                }

                EventHandler_CheckStarted();
            }
        }

        /// <summary>
        /// Runs once, on Quit or on Shutdown, whichever comes first: stops the timers and watchers, saves the
        /// accounts, releases the clients and the client manager.
        /// </summary>
        private void ReleaseThisAddIn()
        {
            if (isClosing)
            {
                return;
            }

            using (Logger.EnterFunction("ReleaseThisAddIn"))
            {
                try
                {
                    isClosing = true;

                    EventHandler_Release();
                    if (explorers != null)
                    {
                        explorers.NewExplorer -= Explorers_NewExplorer;
                        explorers = null;
                    }
                    if (inspectors != null)
                    {
                        inspectors.NewInspector -= Inspectors_NewInspector;
                        inspectors = null;
                    }
                    Application.ItemLoad -= Application_ItemLoadHandler;
                    ((ApplicationEvents_11_Event)Application).Quit -= ThisAddIn_Quit;

                    StopIdleWaiting();
                    ReleaseThemeWatcher();
                    ReleaseOutlookAccountsWatcher();
                    ReleaseRibbon();
                    eCrashReporterService.GetInstance().Stop();

                    SaveAccountsSettings();
                    ReleaseClients();
                    ClientFactory.ReleaseManager();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        #endregion
    }
}
