// Part of the Outlook stand-in program: the inspector window — compose (From, To, CC, Subject, HTML body, attachments, Send)
// or read (Outlook's view of the mail or the add-in's form region, Reply/Reply All/Forward), with the add-in's ribbon and task panes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

namespace OutlookHost
{
    public sealed class InspectorForm : Form
    {
        private readonly HostApplication application;
        private readonly HostInspector inspector;
        private readonly HostMailItem item;
        private readonly PaneDock paneDock;
        private readonly List<FormRegionBase> regions;
        private readonly ComboBox from = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly TextBox to = new TextBox { Dock = DockStyle.Fill }, cc = new TextBox { Dock = DockStyle.Fill }, subject = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox body = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };
        private readonly ListBox attachments = new ListBox { Dock = DockStyle.Fill };
        private bool showing;

        public InspectorForm(HostApplication application, HostInspector inspector)
        {
            this.application = application;
            this.inspector = inspector;
            item = inspector.Item;
            Size = new Size(900, 650);

            var content = new Panel { Dock = DockStyle.Fill };
            var page = new Panel { Dock = DockStyle.Fill };
            content.Controls.Add(page);
            RibbonBar ribbon;
            if (item.Sent)
            {
                ribbon = new RibbonBar(application.Ribbons, inspector, Command("Reply", () => item.Reply()?.Display()),
                    Command("Reply All", () => item.ReplyAll()?.Display()), Command("Forward", () => item.Forward()?.Display()));
                var view = new MailView { Dock = DockStyle.Fill };
                view.Show(item);
                page.Controls.Add(view);
            }
            else
            {
                ribbon = new RibbonBar(application.Ribbons, inspector, Command("Send", Send), Command("Attach File", AttachFile), Command("Save", item.Save));
                page.Controls.Add(ComposePage());
                item.PropertyChange += name => Ui.Run(this, ShowItem);
                item.AttachmentAdd += a => Ui.Run(this, ShowItem);
                item.AttachmentRemove += a => Ui.Run(this, ShowItem);
                ShowItem();
            }

            regions = application.FormRegions.Show(item, inspector);
            if (regions.Any(FormRegionHost.IsReplacement))
                page.Controls.Clear();
            foreach (var region in regions)
            {
                region.Dock = FormRegionHost.IsReplacement(region) ? DockStyle.Fill : DockStyle.Bottom;
                page.Controls.Add(region);
            }
            Controls.Add(content);
            Controls.Add(ribbon);
            paneDock = new PaneDock(application, content, inspector);

            inspector.Activated += () => Ui.Run(this, () => { Show(); Activate(); });
            inspector.StateChanged += () => Ui.Run(this, () => WindowState = inspector.WindowState == OlWindowState.olMinimized ? FormWindowState.Minimized
                : inspector.WindowState == OlWindowState.olMaximized ? FormWindowState.Maximized : FormWindowState.Normal);
            inspector.Closed += () => Ui.Run(this, Close);
            Activated += (s, e) => application.SetActiveWindow(inspector);
        }

        private static ToolStripButton Command(string text, Action action)
        {
            var button = new ToolStripButton(text);
            button.Click += (s, e) =>
            {
                try
                {
                    action();
                }
                catch (COMException ex)
                {
                    MessageBox.Show(ex.Message, "Outlook");
                }
            };
            return button;
        }

        private Control ComposePage()
        {
            from.Items.AddRange(application.HostSession.HostAccounts.ToArray());
            var fields = new TableLayoutPanel { Dock = DockStyle.Top, Height = 150, ColumnCount = 2 };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // No Bcc line is offered, unlike Outlook's compose window, which can show one.
            foreach (var (label, control) in new (string, Control)[] { ("From", from), ("To", to), ("Cc", cc), ("Subject", subject), ("Attached", attachments) })
            {
                fields.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft });
                fields.Controls.Add(control);
            }
            from.SelectedIndexChanged += (s, e) => Edit(() => item.SendUsingAccount = (HostAccount)from.SelectedItem);
            to.Leave += (s, e) => Edit(() => item.To = to.Text);
            cc.Leave += (s, e) => Edit(() => item.CC = cc.Text);
            subject.TextChanged += (s, e) => Edit(() => item.Subject = subject.Text);
            // The body box edits the raw HTMLBody as plain text, so the user types markup, unlike
            // Outlook's formatted message editor.
            body.TextChanged += (s, e) => Edit(() => item.HTMLBody = body.Text);
            attachments.DisplayMember = nameof(HostAttachment.DisplayName);
            attachments.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Delete && attachments.SelectedItem is HostAttachment attachment)
                    attachment.Delete();
            };
            var page = new Panel { Dock = DockStyle.Fill };
            page.Controls.Add(body);
            page.Controls.Add(fields);
            return page;
        }

        /// <summary>The user's edits go to the item (raising PropertyChange), but not while the item's own changes are being shown.</summary>
        private void Edit(Action change)
        {
            if (!showing)
                change();
        }

        private void ShowItem()
        {
            showing = true;
            Text = (item.Subject.Length > 0 ? item.Subject : "Untitled") + " - Message";
            from.SelectedItem = item.SendingAccount;
            if (!to.Focused)
                SetText(to, item.To);
            if (!cc.Focused)
                SetText(cc, item.CC);
            SetText(subject, item.Subject);
            SetText(body, item.HTMLBody);
            attachments.DataSource = item.AttachmentList.Where(a => !a.IsHidden).ToList();
            showing = false;
        }

        private static void SetText(TextBox box, string text)
        {
            if (box.Text != text)
                box.Text = text;
        }

        /// <summary>As Outlook resolves the recipient lines when they are left or on Send, not on each key.</summary>
        private void Send()
        {
            item.To = to.Text;
            item.CC = cc.Text;
            item.Send();
        }

        private void AttachFile()
        {
            using (var dialog = new OpenFileDialog { Multiselect = true })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    foreach (var file in dialog.FileNames)
                        item.Attachments.Add(file);
        }

        /// <summary>The user closes the window: the item's Close handlers may keep it open, then an unsaved draft asks whether to save.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (item.Inspector == inspector)
                e.Cancel = !inspector.TryClose(OlInspectorClose.olPromptForSave);
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            application.FormRegions.Close(regions);
            paneDock.Dispose();
            base.OnFormClosed(e);
        }
    }
}
