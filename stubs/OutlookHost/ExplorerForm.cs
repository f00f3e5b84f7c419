// Part of the Outlook stand-in program: the explorer window — folder list, mail list, reading pane (Outlook's view of the mail
// or the add-in's form region), the add-in's task panes and ribbon.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

namespace OutlookHost
{
    public sealed class ExplorerForm : Form
    {
        private readonly HostApplication application;
        private readonly HostExplorer explorer;
        private readonly TreeView folders = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ListView mails = new ListView { Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true, HideSelection = false };
        private readonly Panel readingPane = new Panel { Dock = DockStyle.Fill };
        private readonly MailView mailView = new MailView { Dock = DockStyle.Fill };
        private readonly PaneDock paneDock;
        private List<HostMailItem> shownItems = new List<HostMailItem>();
        private List<FormRegionBase> regions = new List<FormRegionBase>();
        private HostMailItem readItem;
        private bool populating;

        public ExplorerForm(HostApplication application, HostExplorer explorer)
        {
            this.application = application;
            this.explorer = explorer;
            Text = "Outlook - " + application.Session.CurrentProfileName;
            Size = new Size(1100, 700);

            var newMail = new ToolStripButton("New Mail");
            newMail.Click += (s, e) => application.CreateMail(explorer.Folder.Account).Display();
            // The window's own buttons are only New Mail, Reply, Reply All and Forward, a small
            // part of Outlook's Home tab.
            var ribbon = new RibbonBar(application.Ribbons, explorer, newMail,
                Respond("Reply", i => i.Reply()), Respond("Reply All", i => i.ReplyAll()), Respond("Forward", i => i.Forward()));

            mails.Columns.Add("From / To", 200);
            mails.Columns.Add("Subject", 300);
            mails.Columns.Add("Date", 140);
            var list = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            list.Panel1.Controls.Add(mails);
            list.Panel2.Controls.Add(readingPane);
            var content = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            content.Panel1.Controls.Add(folders);
            content.Panel2.Controls.Add(list);
            var panes = new Panel { Dock = DockStyle.Fill };
            panes.Controls.Add(content);
            Controls.Add(panes);
            Controls.Add(ribbon);
            paneDock = new PaneDock(application, panes, explorer);

            // Each account's folders go straight under its node with no deeper nesting, unlike
            // Outlook's folder pane, which draws subfolders as a tree.
            foreach (var account in application.HostSession.HostAccounts)
            {
                var node = folders.Nodes.Add(account.SmtpAddress);
                foreach (var folder in account.Folders)
                {
                    node.Nodes.Add(new TreeNode(folder.Name) { Tag = folder });
                    folder.ItemsChanged += (s, e) => Ui.Run(this, ShowExplorer);
                }
                node.Expand();
            }
            folders.AfterSelect += (s, e) =>
            {
                if (e.Node.Tag is HostFolder folder && folder != explorer.Folder)
                    explorer.CurrentFolder = folder;
            };
            mails.SelectedIndexChanged += (s, e) =>
            {
                if (!populating)
                    explorer.Select(mails.SelectedItems.Cast<ListViewItem>().Select(i => (HostMailItem)i.Tag));
            };
            mails.DoubleClick += (s, e) => explorer.SelectedItems.FirstOrDefault()?.Display();
            explorer.Refreshed += () => Ui.Run(this, ShowExplorer);
            explorer.Closed += () => Ui.Run(this, Close);
            Activated += (s, e) => application.SetActiveWindow(explorer);
            Load += (s, e) =>
            {
                content.SplitterDistance = 220;
                list.SplitterDistance = 250;
            };
            ShowExplorer();
        }

        private ToolStripButton Respond(string text, Func<HostMailItem, MailItem> respond)
        {
            var button = new ToolStripButton(text);
            button.Click += (s, e) =>
            {
                var item = explorer.SelectedItems.FirstOrDefault();
                if (item != null)
                    respond(item)?.Display();
            };
            return button;
        }

        /// <summary>Brings the folder tree, mail list and reading pane in line with the explorer's folder, view and selection.</summary>
        private void ShowExplorer()
        {
            var folderNode = folders.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).First(n => n.Tag == explorer.Folder);
            if (folders.SelectedNode != folderNode)
                folders.SelectedNode = folderNode;

            var visible = explorer.VisibleItems.ToList();
            populating = true;
            if (!visible.SequenceEqual(shownItems))
            {
                shownItems = visible;
                mails.Items.Clear();
                foreach (var item in visible)
                    mails.Items.Add(new ListViewItem(new[] { item.Sent ? item.SenderEmailAddress : item.To, item.Subject, (item.Sent ? item.ReceivedTime : item.CreationTime).ToString("g") }) { Tag = item });
            }
            foreach (ListViewItem row in mails.Items)
                row.Selected = explorer.SelectedItems.Contains((HostMailItem)row.Tag);
            populating = false;

            var selected = explorer.SelectedItems.Count == 1 ? explorer.SelectedItems[0] : null;
            if (selected == readItem)
                return;
            readItem = selected;
            application.FormRegions.Close(regions);
            readingPane.Controls.Clear();
            regions = selected == null ? new List<FormRegionBase>() : application.FormRegions.Show(selected, explorer);
            if (selected != null && !regions.Any(FormRegionHost.IsReplacement))
            {
                mailView.Show(selected);
                readingPane.Controls.Add(mailView);
            }
            foreach (var region in regions)
            {
                region.Dock = FormRegionHost.IsReplacement(region) ? DockStyle.Fill : DockStyle.Bottom;
                readingPane.Controls.Add(region);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            application.FormRegions.Close(regions);
            regions.Clear();
            paneDock.Dispose();
            base.OnFormClosed(e);
        }
    }
}
