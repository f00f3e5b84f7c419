/*
 * Shows a mail's attachments as a strip of ScAttachmentItem buttons with shell icons, keeps at
 * most one of them checked as the selection, and turns clicks, double-clicks and drop-downs into
 * events for the host. Every selection change goes through Select, which first raises
 * SelectChanging so a handler can cancel it or ask for the menu, then swaps the Checked flags and
 * raises SelectChanged. One context menu serves all items: ShowMenu records the item in menuItem
 * and sets which commands are enabled, and the commands then raise their events for that recorded
 * item.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Helpers;
using ControlsLibrary.Scalables;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Outlook2016AddIn.Controls
{
    /// <summary>
    /// The attachment strip of the mail viewer: one ScAttachmentItem per resource (Tag is the
    /// RdResource, Name its key), one selected at a time, and a menu per item to open, save,
    /// copy or download it.
    /// </summary>
    public class ScAttachmentsBar : ScScalableToolStrip
    {
        private const int ICON_SIZE = 32;

        private readonly ContextMenuStrip itemMenu = new ContextMenuStrip();
        private readonly ToolStripMenuItem mnuOpen = new ToolStripMenuItem { Name = "mnuOpen" };
        private readonly ToolStripMenuItem mnuSaveAs = new ToolStripMenuItem { Name = "mnuSaveAs" };
        private readonly ToolStripMenuItem mnuCopy = new ToolStripMenuItem { Name = "mnuCopy" };
        private readonly ToolStripMenuItem mnuDownload = new ToolStripMenuItem { Name = "mnuDownload" };
        /// <summary>
        /// The item the shared menu was last shown for, or that was last double-clicked; the menu
        /// commands read it instead of a sender, because one menu serves every item.
        /// </summary>
        private ScAttachmentItem menuItem;

        public event EventHandler<EventArgs<string>> ItemDownload;
        public event EventHandler<EventArgs<RdResource>> ItemSaveAs;
        public event EventHandler<EventArgs<RdResource>> ItemOpen;
        public event EventHandler<EventArgs<RdResource>> ItemCopy;
        public event EventHandler<SelectChangingEventAgrs> SelectChanging;
        public event EventHandler SelectChanged;

        public ScAttachmentsBar()
        {
            // One icon per lowercase extension is stored here; SetItemImage adds icons and points
            // each item at one by key.
            ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(ICON_SIZE, ICON_SIZE) };
            itemMenu.Items.AddRange(new ToolStripItem[] { mnuOpen, mnuSaveAs, mnuCopy, mnuDownload });
            mnuOpen.Click += (s, e) => RaiseResourceEvent(ItemOpen);
            mnuSaveAs.Click += (s, e) => RaiseResourceEvent(ItemSaveAs);
            mnuCopy.Click += (s, e) => RaiseResourceEvent(ItemCopy);
            // Download passes the item's Name, the resource key, rather than the RdResource;
            // nothing is raised before a menu has been shown.
            mnuDownload.Click += (s, e) => { if (menuItem != null) ItemDownload?.Invoke(this, EventArgsExt.Create(menuItem.Name)); };
        }

        public ScAttachmentsBar(IContainer container)
            : this()
        {
            container.Add(this);
        }

        /// <summary>
        /// Off, the Copy command is disabled.
        /// </summary>
        [DefaultValue(false)]
        public bool AllowCopyAndPrint { get; set; }

        /// <summary>
        /// Select keeps at most one item checked, so the first checked item is the selection; null
        /// when none is.
        /// </summary>
        public ScAttachmentItem Selected => Items.OfType<ScAttachmentItem>().FirstOrDefault(i => i.Checked);

        public int ItemsCount => Items.Count;

        public ScAttachmentItem GetItem(RdResource resource)
        {
            // The string indexer matches item Names, so this depends on each item being named with
            // its resource key; an unknown key gives null.
            return resource == null ? null : Items[resource.GetKey()] as ScAttachmentItem;
        }

        public void AddItem(ScAttachmentItem item)
        {
            // Clear unsubscribes these three handlers before disposing the item.
            item.Click += Item_Click;
            item.DoubleClick += Item_DoubleClick;
            item.DropDown += Item_DropDown;
            Items.Add(item);
            SetItemImage(item);
        }

        public void Clear()
        {
            // Read before the loop, because Selected looks through the very items that are about
            // to be removed; SelectChanged is raised only when a selection actually disappeared.
            var hadSelection = Selected != null;
            // Iterates over a copy, because removing from Items while enumerating it would fail.
            foreach (var item in Items.OfType<ScAttachmentItem>().ToList())
            {
                item.Click -= Item_Click;
                item.DoubleClick -= Item_DoubleClick;
                item.DropDown -= Item_DropDown;
                Items.Remove(item);
                item.Dispose();
            }
            if (hadSelection)
                SelectChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ClearSelected()
        {
            // With null, Select skips SelectChanging, so this cannot be cancelled; it does nothing
            // when no item is selected.
            Select(null);
        }

        /// <summary>
        /// Fits the strip to its parent's width and to the height of the rows the items wrap into.
        /// </summary>
        public void ResizeAttachments()
        {
            var width = Parent?.ClientSize.Width ?? Width;
            int x = Padding.Left, y = Padding.Top, rowHeight = 0;
            foreach (ToolStripItem item in Items)
            {
                var size = item.Size + item.Margin.Size;
                // An item moves to a new row when it would cross the right padding, unless it is
                // first in its row; with width 200, no padding and items 80 wide, x goes 0, 80,
                // 160, then 160 + 80 = 240 > 200 wraps the third item, giving two rows.
                if (x > Padding.Left && x + size.Width > width - Padding.Right)
                {
                    x = Padding.Left;
                    y += rowHeight;
                    rowHeight = 0;
                }
                x += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
            Size = new Size(width, y + rowHeight + Padding.Bottom);
            PerformLayout();
        }

        public void UpdateAttachmentImages()
        {
            Items.OfType<ScAttachmentItem>().ToList().ForEach(SetItemImage);
        }

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);
            // Item sizes follow the scale, so the rows are measured again after it changes.
            Items.OfType<ScAttachmentItem>().ToList().ForEach(i => i.ScaleFactor = ScaleFactor);
            ResizeAttachments();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                itemMenu.Dispose();
                ImageList?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The icon is the shell's icon for the file's extension, kept once per extension in the
        /// strip's ImageList; an extension without an icon leaves the item without one.
        /// </summary>
        private void SetItemImage(ScAttachmentItem item)
        {
            var resource = item.Tag as RdResource;
            if (resource == null)
                return;
            // Lowercasing lets ".PDF" and ".pdf" share one ImageList entry.
            var ext = FilesHelper.GetExtSafety(resource.DisplayText, '_').ToLowerInvariant();
            if (!ImageList.Images.ContainsKey(ext))
            {
                var icon = FilesHelper.IconFromExtension(ext, true);
                // Without an icon the item keeps whatever image key it already had.
                if (icon == null)
                    return;
                ImageList.Images.Add(ext, icon);
            }
            item.AttachmentImageKey = ext;
        }

        private void Select(ScAttachmentItem item)
        {
            var selected = Selected;
            // Clicking the already selected item raises no events.
            if (selected == item)
                return;
            if (item != null)
            {
                var args = new SelectChangingEventAgrs(item);
                SelectChanging?.Invoke(this, args);
                // The menu is shown before Cancel is checked, so a handler can open the menu and
                // keep the old selection in one go.
                if (args.ShowDropDown)
                    ShowMenu(item);
                if (args.Cancel)
                    return;
            }
            if (selected != null)
                selected.Checked = false;
            if (item != null)
                item.Checked = true;
            SelectChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ShowMenu(ScAttachmentItem item)
        {
            var resource = item.Tag as RdResource;
            if (resource == null)
                return;
            menuItem = item;
            // Only a fully downloaded resource (rseActual) can be opened, saved or copied, and
            // Copy also needs AllowCopyAndPrint; Download is offered only while it is not yet
            // complete, not downloading and has a valid link. A recalled resource disables all
            // four.
            var complete = resource.State == ResourceStatusEnum.rseActual;
            var recalled = resource.IsRecalled;
            mnuOpen.Text = this.GetResourceString("mnuOpen.Text");
            mnuSaveAs.Text = this.GetResourceString("mnuSaveAs.Text");
            mnuCopy.Text = this.GetResourceString("mnuCopy.Text");
            mnuDownload.Text = this.GetResourceString("mnuDownload.Text");
            mnuOpen.Enabled = complete && !recalled;
            mnuSaveAs.Enabled = complete && !recalled;
            mnuCopy.Enabled = complete && !recalled && AllowCopyAndPrint;
            mnuDownload.Enabled = !complete && !recalled && resource.State != ResourceStatusEnum.rseDownloading && resource.Link.IsValid;
            // The menu opens at the bottom-left corner of the item, in strip coordinates.
            itemMenu.Show(this, new Point(item.Bounds.Left, item.Bounds.Bottom));
        }

        private void RaiseResourceEvent(EventHandler<EventArgs<RdResource>> handler)
        {
            // Nothing is raised when no item has been recorded or its Tag is not an RdResource.
            if (menuItem?.Tag is RdResource resource)
                handler?.Invoke(this, EventArgsExt.Create(resource));
        }

        private void Item_Click(object sender, EventArgs e)
        {
            Select((ScAttachmentItem)sender);
        }

        private void Item_DoubleClick(object sender, EventArgs e)
        {
            var item = (ScAttachmentItem)sender;
            // Opening by double-click follows the same rule as the enabled state of Open in
            // ShowMenu.
            if (item.Tag is RdResource resource && resource.State == ResourceStatusEnum.rseActual && !resource.IsRecalled)
            {
                // Recorded first because RaiseResourceEvent takes its resource from menuItem.
                menuItem = item;
                RaiseResourceEvent(ItemOpen);
            }
        }

        private void Item_DropDown(object sender, EventArgs e)
        {
            // The drop-down arrow opens the menu without changing the selection.
            ShowMenu((ScAttachmentItem)sender);
        }
    }

    /// <summary>
    /// Raised before an attachment becomes the selected one: Cancel keeps the current selection,
    /// ShowDropDown opens the item's menu instead.
    /// </summary>
    public class SelectChangingEventAgrs : CancelEventArgs
    {
        public SelectChangingEventAgrs(ScAttachmentItem selectionItem)
        {
            SelectionItem = selectionItem;
        }

        public ScAttachmentItem SelectionItem { get; }

        public bool ShowDropDown { get; set; }
    }
}
