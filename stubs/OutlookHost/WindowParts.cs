// Part of the Outlook stand-in program: pieces shared by the explorer and inspector windows — the ribbon bar, the docked
// custom task panes of the add-in, and the plain mail view (header, attachments, body text).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace OutlookHost
{
    internal static class Ui
    {
        /// <summary>Model events may come from the add-in's worker threads: run on the control's thread.</summary>
        public static void Run(Control control, Action action)
        {
            if (control.IsDisposed)
                return;
            if (control.InvokeRequired)
                control.BeginInvoke(action);
            else
                action();
        }
    }

    /// <summary>The window's ribbon: the host's own commands, then the add-in's groups with their buttons and toggle buttons.</summary>
    internal sealed class RibbonBar : ToolStrip
    {
        private readonly RibbonHost ribbons;
        private readonly object window;
        private readonly int ownItems;

        public RibbonBar(RibbonHost ribbons, object window, params ToolStripItem[] commands)
        {
            this.ribbons = ribbons;
            this.window = window;
            GripStyle = ToolStripGripStyle.Hidden;
            Items.AddRange(commands);
            ownItems = Items.Count;
            ribbons.Invalidated += OnInvalidated;
        }

        /// <summary>As in Office, the add-in's callbacks are asked later from the message loop, not inside Invalidate.</summary>
        private void OnInvalidated(RibbonModel model)
        {
            if (model.Window == window && IsHandleCreated && !IsDisposed)
                BeginInvoke((Action)Rebuild);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            BeginInvoke((Action)Rebuild);
        }

        private void Rebuild()
        {
            while (Items.Count > ownItems)
                Items.RemoveAt(ownItems);
            if (!ribbons.Models.TryGetValue(window, out var model))
                return;
            foreach (var group in model.Groups.Where(g => g.Visible))
            {
                Items.Add(new ToolStripSeparator());
                Items.Add(new ToolStripLabel(group.Label) { Name = group.Id, Font = new Font(Font, FontStyle.Bold), Enabled = group.Enabled });
                foreach (var control in group.Items.Where(c => c.Visible))
                {
                    var button = new ToolStripButton(control.Label, control.Image) { Name = control.Id, Enabled = group.Enabled && control.Enabled, Checked = control.Pressed };
                    button.Click += (s, e) =>
                    {
                        control.Click();
                        button.Checked = control.Pressed;
                    };
                    Items.Add(button);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                ribbons.Invalidated -= OnInvalidated;
            base.Dispose(disposing);
        }
    }

    /// <summary>Docks the add-in's custom task panes of one window around its content, each under a title bar with a close button.</summary>
    internal sealed class PaneDock : IDisposable
    {
        private readonly HostApplication application;
        private readonly Control container;
        private readonly object window;
        private readonly Dictionary<HostTaskPane, Panel> panels = new Dictionary<HostTaskPane, Panel>();

        public PaneDock(HostApplication application, Control container, object window)
        {
            this.application = application;
            this.container = container;
            this.window = window;
            application.TaskPaneAdded += OnAdded;
            application.TaskPaneRemoved += OnRemoved;
            lock (application.TaskPanes)
                foreach (var pane in application.TaskPanes.ToList())
                    OnAdded(pane);
        }

        private void OnAdded(HostTaskPane pane)
        {
            if (!Equals(pane.Window, window))
                return;
            Ui.Run(container, () =>
            {
                var title = new Label { Text = pane.Title, Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleLeft };
                var close = new Button { Text = "x", Dock = DockStyle.Right, Width = 22, FlatStyle = FlatStyle.Flat };
                close.Click += (s, e) => pane.Visible = false;
                title.Controls.Add(close);
                // The pane's size first, and one layout with the title: the control is sized once to the pane's client area.
                var panel = new Panel { BorderStyle = BorderStyle.FixedSingle, Size = new Size(pane.Width, pane.Height) };
                panel.SuspendLayout();
                pane.Control.Dock = DockStyle.Fill;
                panel.Controls.Add(pane.Control);
                panel.Controls.Add(title);
                panel.ResumeLayout();
                panels[pane] = panel;
                container.Controls.Add(panel);
                pane.VisibleChanged += OnLayout;
                pane.LayoutChanged += OnLayout;
                Layout(pane);
            });
        }

        private void OnRemoved(HostTaskPane pane) => Ui.Run(container, () =>
        {
            if (!panels.TryGetValue(pane, out var panel))
                return;
            pane.VisibleChanged -= OnLayout;
            pane.LayoutChanged -= OnLayout;
            panels.Remove(pane);
            panel.Controls.Remove(pane.Control);
            container.Controls.Remove(panel);
            panel.Dispose();
        });

        private void OnLayout(object sender, EventArgs e) => Ui.Run(container, () => Layout((HostTaskPane)sender));

        private void Layout(HostTaskPane pane)
        {
            if (!panels.TryGetValue(pane, out var panel))
                return;
            switch (pane.DockPosition)
            {
                case MsoCTPDockPosition.msoCTPDockPositionLeft: panel.Dock = DockStyle.Left; break;
                case MsoCTPDockPosition.msoCTPDockPositionTop: panel.Dock = DockStyle.Top; break;
                case MsoCTPDockPosition.msoCTPDockPositionBottom: panel.Dock = DockStyle.Bottom; break;
                default: panel.Dock = DockStyle.Right; break;
            }
            // A pane docked at a side has the window's height, one at the top or bottom its width: only the other size is the pane's.
            if (panel.Dock == DockStyle.Left || panel.Dock == DockStyle.Right)
                panel.Width = pane.Width;
            else
                panel.Height = pane.Height;
            panel.Visible = pane.Visible;
            panel.SendToBack();
        }

        public void Dispose()
        {
            application.TaskPaneAdded -= OnAdded;
            application.TaskPaneRemoved -= OnRemoved;
            foreach (var pane in panels.Keys)
            {
                pane.VisibleChanged -= OnLayout;
                pane.LayoutChanged -= OnLayout;
            }
        }
    }

    /// <summary>Outlook's own view of a received or sent mail: header, attachments (double-click saves a copy) and the body as text.</summary>
    internal sealed class MailView : UserControl
    {
        private readonly TextBox header = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Top, Height = 80, BorderStyle = BorderStyle.None };
        private readonly ListBox attachments = new ListBox { Dock = DockStyle.Top, Height = 40 };
        private readonly TextBox body = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };

        public MailView()
        {
            Controls.Add(body);
            Controls.Add(attachments);
            Controls.Add(header);
            attachments.DoubleClick += (s, e) =>
            {
                if (!(attachments.SelectedItem is HostAttachment attachment))
                    return;
                using (var dialog = new SaveFileDialog { FileName = attachment.FileName })
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        attachment.SaveAsFile(dialog.FileName);
            };
        }

        public void Show(HostMailItem item)
        {
            header.Text = $"From: {item.SenderEmailAddress}\r\nTo: {item.To}\r\nCc: {item.CC}\r\nSubject: {item.Subject}\r\nSent: {item.SentOn:g}";
            attachments.DisplayMember = nameof(HostAttachment.DisplayName);
            attachments.DataSource = item.AttachmentList.Where(a => !a.IsHidden).ToList();
            attachments.Visible = attachments.Items.Count > 0;
            body.Text = item.Body;
        }
    }
}
