// Part of the Outlook stand-in: the explorer and inspector windows as Outlook's object model sees them (Explorer, Inspector,
// Selection, View). The WinForms windows of OutlookHost.exe show them; without those windows they work alone (tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public sealed class HostExplorer : Explorer
    {
        private readonly HostApplication application;
        private HostFolder currentFolder;
        private List<HostMailItem> selection = new List<HostMailItem>();
        private ExplorerEvents_10_CloseEventHandler onClose;

        internal HostExplorer(HostApplication application, HostFolder folder)
        {
            this.application = application;
            currentFolder = folder;
        }

        public HostFolder Folder => currentFolder;
        public IReadOnlyList<HostMailItem> SelectedItems => selection;

        /// <summary>The current folder's items that pass its view's applied filter, newest first.</summary>
        public IEnumerable<HostMailItem> VisibleItems =>
            currentFolder.Items.Where(currentFolder.View.Matches).OrderByDescending(i => i.Sent ? i.ReceivedTime : i.CreationTime);

        /// <summary>Raised after the add-in's handlers of SelectionChange / FolderSwitch / ViewSwitch, for the host's window.</summary>
        public event Action Refreshed;
        public event Action Closed;

        public MAPIFolder CurrentFolder
        {
            get => currentFolder;
            set
            {
                currentFolder = (HostFolder)value;
                FolderSwitch?.Invoke();
                Select(Enumerable.Empty<HostMailItem>());
            }
        }

        public dynamic CurrentView => currentFolder.View;

        public Selection Selection => new HostSelection(selection);

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        public event ExplorerEvents_10_ViewSwitchEventHandler ViewSwitch;
        public event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;
        public event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        public event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close { add => onClose += value; remove => onClose -= value; }

        /// <summary>The user's selection in the mail list.</summary>
        public void Select(IEnumerable<HostMailItem> items)
        {
            selection = items.ToList();
            application.SetActiveWindow(this);
            foreach (var item in selection)
                application.LoadItem(item);
            SelectionChange?.Invoke();
            Refreshed?.Invoke();
        }

        internal void RaiseViewSwitch()
        {
            ViewSwitch?.Invoke();
            Select(selection.Where(currentFolder.View.Matches));
        }

        public void Close()
        {
            onClose?.Invoke();
            application.WindowClosed(this);
            Closed?.Invoke();
        }

        public override string ToString() => "Explorer " + currentFolder.FolderPath;
    }

    public sealed class HostInspector : Inspector
    {
        private readonly HostApplication application;
        private OlWindowState windowState = OlWindowState.olNormalWindow;

        internal HostInspector(HostApplication application, HostMailItem item)
        {
            this.application = application;
            Item = item;
            item.Inspector = this;
        }

        public HostMailItem Item { get; }

        /// <summary>For the host's window: show/bring to front, window state changed, close.</summary>
        public event Action Activated;
        public event Action StateChanged;
        public event Action Closed;

        public dynamic CurrentItem => Item;

        public OlWindowState WindowState
        {
            get => windowState;
            set
            {
                windowState = value;
                StateChanged?.Invoke();
            }
        }

        internal void RaiseActivate() => Activated?.Invoke();

        /// <summary>
        /// Closes unless the item's Close handlers cancel (or have closed it themselves); olSave saves the item first, olPromptForSave
        /// then asks about an unsaved draft, as Outlook does after the Close event. False when cancelled.
        /// </summary>
        public bool TryClose(OlInspectorClose saveMode)
        {
            if (Item.RaiseClose())
                return false;
            if (Item.Inspector != this)
                return true;
            if (saveMode == OlInspectorClose.olPromptForSave && !Item.Sent && !Item.Saved)
            {
                var answer = System.Windows.Forms.MessageBox.Show("Do you want to save changes?", "Outlook", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (answer == System.Windows.Forms.DialogResult.Cancel)
                    return false;
                saveMode = answer == System.Windows.Forms.DialogResult.Yes ? OlInspectorClose.olSave : OlInspectorClose.olDiscard;
            }
            if (saveMode == OlInspectorClose.olSave && !Item.Sent)
                Item.Save();
            CloseWindow();
            return true;
        }

        public void Close(OlInspectorClose SaveMode) => TryClose(SaveMode);

        internal void CloseWindow()
        {
            if (Item.Inspector != this)
                return;
            Item.Inspector = null;
            application.WindowClosed(this);
            Closed?.Invoke();
        }

        public override string ToString() => "Inspector " + Item.Subject;
    }

    public sealed class HostSelection : Selection
    {
        private readonly List<HostMailItem> items;

        internal HostSelection(List<HostMailItem> items)
        {
            this.items = items;
        }

        public int Count => items.Count;
        public dynamic this[object Index] => items[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>
    /// The folder's view. Filter takes a DASL condition as Outlook does: optional "@SQL=", then conditions
    /// "name" IS [NOT] NULL, "name" = 'value', "name" &lt;&gt; 'value', "name" LIKE '%value%', joined by AND / OR (AND binds first).
    /// name is a PropertyAccessor schema name or urn:schemas:httpmail:subject / :textdescription / :fromemail / :displayto.
    /// Apply() shows the folder with the filter and raises the explorer's ViewSwitch.
    /// </summary>
    public sealed class HostView : View
    {
        private static readonly Regex Condition = new Regex(@"^\s*\(?\s*""(?<name>[^""]+)""\s+(?:(?<null>IS\s+(?<not>NOT\s+)?NULL)|(?<op>=|<>|LIKE)\s+'(?<value>(?:[^']|'')*)')\s*\)?\s*$", RegexOptions.IgnoreCase);
        private readonly HostFolder folder;
        private string applied = "";

        internal HostView(HostFolder folder)
        {
            this.folder = folder;
        }

        public string Filter { get; set; } = "";

        /// <summary>An unreadable filter throws here, as in Outlook, and the previous one stays.</summary>
        public void Apply()
        {
            var previous = applied;
            applied = Filter ?? "";
            try
            {
                Matches(new HostMailItem(folder.Application));
            }
            catch
            {
                applied = previous;
                throw;
            }
            foreach (HostExplorer explorer in folder.Application.Explorers)
                if (explorer.Folder == folder)
                    explorer.RaiseViewSwitch();
        }

        public bool Matches(HostMailItem item)
        {
            var filter = Regex.Replace(applied, @"^\s*@SQL=", "", RegexOptions.IgnoreCase);
            return filter.Trim().Length == 0
                || Regex.Split(filter, @"\s+OR\s+(?=(?:[^']*'[^']*')*[^']*$)", RegexOptions.IgnoreCase)
                    .Any(alternative => Regex.Split(alternative, @"\s+AND\s+(?=(?:[^']*'[^']*')*[^']*$)", RegexOptions.IgnoreCase).All(c => Test(item, c)));
        }

        private static bool Test(HostMailItem item, string condition)
        {
            var match = Condition.Match(condition);
            if (!match.Success)
                throw new System.Runtime.InteropServices.COMException("Cannot parse condition: " + condition, unchecked((int)0x80020009));
            var value = Value(item, match.Groups["name"].Value);
            if (match.Groups["null"].Success)
                return (value == null) != match.Groups["not"].Success;
            var text = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            var expected = match.Groups["value"].Value.Replace("''", "'");
            switch (match.Groups["op"].Value.ToUpperInvariant())
            {
                case "=": return string.Equals(text, expected, StringComparison.OrdinalIgnoreCase);
                case "<>": return !string.Equals(text, expected, StringComparison.OrdinalIgnoreCase);
                default: return text != null && Regex.IsMatch(text, "^" + Regex.Escape(expected).Replace("%", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
        }

        private static object Value(HostMailItem item, string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "urn:schemas:httpmail:subject": return item.Subject;
                case "urn:schemas:httpmail:textdescription": return item.Body;
                case "urn:schemas:httpmail:fromemail": return item.SenderEmailAddress;
                case "urn:schemas:httpmail:displayto": return item.To;
            }
            lock (item.Properties.Values)
                return item.Properties.Values.TryGetValue(name, out var value) ? value : null;
        }
    }
}
