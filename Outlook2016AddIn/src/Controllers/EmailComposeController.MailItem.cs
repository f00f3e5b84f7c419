using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.ComExtensions;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.MailItemProxies;

namespace Outlook2016AddIn.Controllers
{
    /// <summary>
    /// The mail item of the compose controller: its proxy and the item events the controller handles.
    /// </summary>
    public partial class EmailComposeController
    {
        void IComposeController.Init(MailItem mailItem)
        {
            this.mailItem = mailItem;
            mailProxy = new ComposingSecureMailItemProxy(mailItem);
            ((ItemEvents_10_Event)mailItem).Send += MailItem_Send;
            ((ItemEvents_10_Event)mailItem).Close += MailItem_Close;
        }

        /// <summary>
        /// Runs once until DetachEmailHandlers. Send and Close stay attached from Init to ReleaseMailItem, since both have
        /// an Unprotected branch; they are reached through the events interface, as the item also has methods of those names.
        /// </summary>
        private void AttachEmailHandlers()
        {
            if (isHandlersAttached || mailItem == null)
                return;

            mailItem.BeforeAttachmentAdd += MailItem_BeforeAttachmentAdd;
            mailItem.AttachmentAdd += MailItem_AttachmentAdd;
            mailItem.AttachmentRemove += MailItem_AttachmentRemove;
            mailItem.BeforeAutoSave += MailItem_BeforeAutoSave;
            mailItem.Write += MailItem_Write;
            mailItem.AfterWrite += MailItem_AfterWrite;
            mailItem.PropertyChange += MailItem_PropertyChange;
            isHandlersAttached = true;
        }

        private void DetachEmailHandlers()
        {
            if (!isHandlersAttached || mailItem == null)
                return;

            mailItem.BeforeAttachmentAdd -= MailItem_BeforeAttachmentAdd;
            mailItem.AttachmentAdd -= MailItem_AttachmentAdd;
            mailItem.AttachmentRemove -= MailItem_AttachmentRemove;
            mailItem.BeforeAutoSave -= MailItem_BeforeAutoSave;
            mailItem.Write -= MailItem_Write;
            mailItem.AfterWrite -= MailItem_AfterWrite;
            mailItem.PropertyChange -= MailItem_PropertyChange;
            isHandlersAttached = false;
        }

        private void ReleaseMailItem()
        {
            (mailProxy as System.IDisposable)?.Dispose();
            mailProxy = null;
            if (mailItem != null)
            {
                ((ItemEvents_10_Event)mailItem).Send -= MailItem_Send;
                ((ItemEvents_10_Event)mailItem).Close -= MailItem_Close;
            }
            mailItem?.ReleaseComObject(Logger);
            mailItem = null;
        }
    }
}
