using Microsoft.Office.Interop.Outlook;
using System;

namespace Outlook2016AddIn.OutlookWrappers
{
    /// <summary>
    /// An item that Outlook loaded (Application.ItemLoad), kept among the add-in's wrappers until the item is closed.
    /// </summary>
    internal class MailItemWrapper : IDisposable
    {
        private MailItem mailItem;

        public MailItemWrapper(MailItem mailItem)
        {
            this.mailItem = mailItem ?? throw new ArgumentNullException(nameof(mailItem));
            ((ItemEvents_10_Event)mailItem).Close += MailItem_Close;
            Globals.ThisAddIn.AddWrapper(this);
        }

        /// <summary>
        /// The same item: the same object, or the same saved item (EntryID).
        /// </summary>
        internal bool CompareMailItem(MailItem other)
        {
            var item = mailItem;
            if (item == null || other == null)
            {
                return false;
            }
            return ReferenceEquals(item, other) || (item.EntryID != null && item.EntryID == other.EntryID);
        }

        private void MailItem_Close(ref bool Cancel)
        {
            Dispose();
        }

        public void Dispose()
        {
            if (mailItem == null)
            {
                return;
            }
            ((ItemEvents_10_Event)mailItem).Close -= MailItem_Close;
            mailItem = null;
            Globals.ThisAddIn.RemoveWrapper(this);
        }
    }
}
