// Part of the Outlook stand-in: the plain classes that play Outlook's Application, its session (NameSpace) and the profile's accounts.
// The profile's accounts are also written where Outlook keeps them in the registry (read by 004 RegistryHelper.ReadOutlookAccounts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace OutlookHost
{
    /// <summary>Outlook's Application for one profile; folders live under DataDir.</summary>
    public sealed class HostApplication : Application, LanguageSettings
    {
        public const string OutlookVersion = "16.0.0.0";
        private readonly HashSet<HostMailItem> loadedItems = new HashSet<HostMailItem>();
        private object activeWindow;

        public HostApplication(string dataDir, string profileName, IEnumerable<string> accounts)
        {
            DataDir = Path.GetFullPath(dataDir);
            Session = new HostNameSpace(this, profileName, accounts);
            foreach (var folder in HostSession.AllFolders)
                folder.Load();
            WriteProfileToRegistry();
            HostExplorers = new HostWindows<Explorer>();
            HostInspectors = new HostWindows<Inspector>();
            Ribbons = new RibbonHost();
            FormRegions = new FormRegionHost(this);
        }

        public string DataDir { get; }
        public HostNameSpace HostSession => (HostNameSpace)Session;
        public HostWindows<Explorer> HostExplorers { get; }
        public HostWindows<Inspector> HostInspectors { get; }
        public RibbonHost Ribbons { get; }
        public FormRegionHost FormRegions { get; }
        public List<HostTaskPane> TaskPanes { get; } = new List<HostTaskPane>();

        /// <summary>Raised after the add-in saw a new window (NewExplorer/NewInspector), for the host's views.</summary>
        public event Action<object> WindowOpened;
        public event Action<HostTaskPane> TaskPaneAdded;
        public event Action<HostTaskPane> TaskPaneRemoved;

        public string Name => "Outlook";
        /// <summary>
        /// This stub returns a fixed version string, unlike Outlook, which reports the full version
        /// of the installed build.
        /// </summary>
        public string Version => OutlookVersion;
        public string ProductCode => "{90160000-000F-0000-0000-0000000FF1CE}";
        public NameSpace Session { get; }
        public Explorers Explorers => HostExplorers;
        public Inspectors Inspectors => HostInspectors;
        public LanguageSettings LanguageSettings => this;
        public LanguageIDs LanguageID { get; } = new LanguageIDs();

        public event ApplicationEvents_11_ItemLoadEventHandler ItemLoad;
        public event ApplicationEvents_11_QuitEventHandler Quit;

        public Explorer ActiveExplorer() => activeWindow as Explorer ?? HostExplorers.LastOrDefault();

        public dynamic ActiveWindow() => activeWindow ?? ActiveExplorer();

        public void SetActiveWindow(object window) => activeWindow = window;

        /// <summary>Opens an explorer on the Inbox of the default account; NewExplorer is raised only for explorers after the first, as Outlook does.</summary>
        public HostExplorer OpenExplorer()
        {
            var explorer = new HostExplorer(this, HostSession.DefaultAccount.Inbox);
            var isFirst = HostExplorers.Count == 0;
            HostExplorers.Add(explorer);
            SetActiveWindow(explorer);
            Ribbons.Attach(explorer, "Microsoft.Outlook.Explorer");
            if (!isFirst)
                HostExplorers.RaiseNew(explorer);
            WindowOpened?.Invoke(explorer);
            return explorer;
        }

        internal HostInspector OpenInspector(HostMailItem item)
        {
            LoadItem(item);
            var inspector = new HostInspector(this, item);
            HostInspectors.Add(inspector);
            SetActiveWindow(inspector);
            Ribbons.Attach(inspector, item.Sent ? "Microsoft.Outlook.Mail.Read" : "Microsoft.Outlook.Mail.Compose");
            HostInspectors.RaiseNew(inspector);
            WindowOpened?.Invoke(inspector);
            return inspector;
        }

        internal void WindowClosed(object window)
        {
            if (window is Explorer explorer)
                HostExplorers.Remove(explorer);
            else
                HostInspectors.Remove((Inspector)window);
            Ribbons.Detach(window);
            if (Equals(activeWindow, window))
                activeWindow = null;
        }

        /// <summary>A new mail to compose, sent from the given account (the default account when null).</summary>
        public HostMailItem CreateMail(HostAccount from = null)
        {
            var item = new HostMailItem(this);
            item.SendUsingAccount = from;
            return item;
        }

        /// <summary>Raises ItemLoad the first time an item is handed to a window.</summary>
        internal void LoadItem(HostMailItem item)
        {
            bool isNew;
            lock (loadedItems)
                isNew = loadedItems.Add(item);
            if (isNew)
                ItemLoad?.Invoke(item);
        }

        /// <summary>Outlook's exit: explorers and inspectors close, then Quit is raised.</summary>
        public void Exit()
        {
            foreach (var inspector in HostInspectors.Cast<HostInspector>().ToList())
                inspector.Close(OlInspectorClose.olDiscard);
            foreach (var explorer in HostExplorers.Cast<HostExplorer>().ToList())
                explorer.Close();
            Quit?.Invoke();
        }

        internal void OnTaskPaneAdded(HostTaskPane pane)
        {
            lock (TaskPanes)
                TaskPanes.Add(pane);
            TaskPaneAdded?.Invoke(pane);
        }

        internal void OnTaskPaneRemoved(HostTaskPane pane)
        {
            lock (TaskPanes)
                TaskPanes.Remove(pane);
            TaskPaneRemoved?.Invoke(pane);
        }

        /// <summary>Outlook keeps the profile's mail accounts under HKCU\...\Outlook\Profiles\{profile}\9375CFF0413111d3B88A00104B2A6676\{n}.</summary>
        private void WriteProfileToRegistry()
        {
            var major = OutlookVersion.Substring(0, OutlookVersion.IndexOf('.'));
            var key = $@"SOFTWARE\Microsoft\Office\{major}.0\Outlook\Profiles\{Session.CurrentProfileName}\9375CFF0413111d3B88A00104B2A6676";
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
            var n = 0;
            foreach (var account in HostSession.HostAccounts)
            {
                using (var accountKey = Registry.CurrentUser.CreateSubKey($@"{key}\{++n:D8}"))
                {
                    accountKey.SetValue("Account Name", Encoding.Unicode.GetBytes(account.SmtpAddress + "\0"), RegistryValueKind.Binary);
                    accountKey.SetValue("Email", Encoding.Unicode.GetBytes(account.SmtpAddress + "\0"), RegistryValueKind.Binary);
                }
            }
        }
    }

    /// <summary>Outlook's Explorers and Inspectors collections (1-based).</summary>
    public sealed class HostWindows<T> : Explorers, Inspectors where T : class
    {
        private readonly List<T> windows = new List<T>();

        public int Count => windows.Count;
        public T LastOrDefault() => windows.LastOrDefault();
        Explorer _Explorers.this[object Index] => windows[Convert.ToInt32(Index) - 1] as Explorer;
        Inspector _Inspectors.this[object Index] => windows[Convert.ToInt32(Index) - 1] as Inspector;
        public IEnumerator GetEnumerator() => windows.ToList().GetEnumerator();

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal void Add(T window) => windows.Add(window);
        internal void Remove(T window) => windows.Remove(window);

        internal void RaiseNew(T window)
        {
            if (window is Explorer explorer)
                NewExplorer?.Invoke(explorer);
            else
                NewInspector?.Invoke((Inspector)window);
        }
    }

    /// <summary>Outlook's NameSpace: the profile with its accounts; the first account is the default one.</summary>
    public sealed class HostNameSpace : NameSpace, Accounts
    {
        private readonly HostApplication application;

        internal HostNameSpace(HostApplication application, string profileName, IEnumerable<string> accounts)
        {
            this.application = application;
            CurrentProfileName = profileName;
            HostAccounts = accounts.Select(a => a.Trim()).Where(a => a.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(a => new HostAccount(application, a)).ToList();
            if (HostAccounts.Count == 0)
                throw new ArgumentException("The profile needs at least one account (e-mail address).");
        }

        public List<HostAccount> HostAccounts { get; }
        public HostAccount DefaultAccount => HostAccounts[0];
        public IEnumerable<HostFolder> AllFolders => HostAccounts.SelectMany(a => a.Folders);

        public string CurrentProfileName { get; }
        public Accounts Accounts => this;
        int _Accounts.Count => HostAccounts.Count;
        public IEnumerator GetEnumerator() => HostAccounts.GetEnumerator();

        /// <summary>By 1-based index, or by e-mail address / display name as Outlook allows.</summary>
        Account _Accounts.this[object Index] => Index is int || Index is short || Index is long
            ? HostAccounts[Convert.ToInt32(Index) - 1]
            : FindAccount(Index?.ToString());

        public HostAccount FindAccount(string address) =>
            HostAccounts.FirstOrDefault(a => string.Equals(a.SmtpAddress, address?.Trim(), StringComparison.OrdinalIgnoreCase));

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => DefaultAccount.GetFolder(FolderType);

        /// <summary>
        /// This stub ignores EntryIDStore and searches every folder of every account, unlike
        /// Outlook, which uses a given store ID to open that store.
        /// </summary>
        public dynamic GetItemFromID(string EntryIDItem, object EntryIDStore = null) =>
            AllFolders.SelectMany(f => f.Items).FirstOrDefault(i => i.EntryID == EntryIDItem)
            ?? throw new System.Runtime.InteropServices.COMException("The message could not be found.", unchecked((int)0x8004010F));
    }

    /// <summary>One mail account of the profile with its own store: a root folder named by the address and the default folders.</summary>
    public sealed class HostAccount : Account, Store
    {
        internal HostAccount(HostApplication application, string address)
        {
            SmtpAddress = address;
            Root = new HostFolder(application, this, null, address, null);
            Folders = new[] { OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderSentMail, OlDefaultFolders.olFolderOutbox, OlDefaultFolders.olFolderDrafts }
                .Select(kind => new HostFolder(application, this, Root, FolderNames[kind], kind)).ToList();
        }

        public static readonly Dictionary<OlDefaultFolders, string> FolderNames = new Dictionary<OlDefaultFolders, string>
        {
            { OlDefaultFolders.olFolderInbox, "Inbox" },
            { OlDefaultFolders.olFolderSentMail, "Sent Items" },
            { OlDefaultFolders.olFolderOutbox, "Outbox" },
            { OlDefaultFolders.olFolderDrafts, "Drafts" },
        };

        public string DisplayName => SmtpAddress;
        public string SmtpAddress { get; }
        public HostFolder Root { get; }
        public List<HostFolder> Folders { get; }
        public HostFolder Inbox => GetFolder(OlDefaultFolders.olFolderInbox);

        /// <summary>
        /// In this stub only Inbox, Sent Items, Outbox and Drafts exist. Any other default folder,
        /// such as the calendar, makes First throw InvalidOperationException, unlike Outlook, which
        /// returns that folder.
        /// </summary>
        public HostFolder GetFolder(OlDefaultFolders kind) => Folders.First(f => f.Kind == kind);
        public MAPIFolder GetRootFolder() => Root;
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => GetFolder(FolderType);

        public override string ToString() => SmtpAddress;
    }
}
