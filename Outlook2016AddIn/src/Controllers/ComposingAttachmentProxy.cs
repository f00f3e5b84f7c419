/*
 * Wraps one Outlook attachment of a message being composed behind IComposingAttachmentProxy.
 * Index, display name, path, size, hidden flag and deletion are forwarded to the COM attachment or
 * to OutlookHelper.
 */
using System;
using System.Runtime.InteropServices;

using ClientTypes;

using IOfc = Microsoft.Office.Interop.Outlook;

using Outlook2016AddIn.Utils;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using NLog;

namespace Outlook2016AddIn.Controllers
{
    class ComposingAttachmentProxy :
    IComposingAttachmentProxy
    {
        readonly IOfc.Attachment attachment;

        internal ComposingAttachmentProxy(IOfc.Attachment attachment)
        {
            this.attachment = attachment;
        }

        #region IComposingAttachmentProxy

        public event EventHandler<EventArgs<string>> UpdateProcessing;

        int IComposingAttachmentProxy.Index => attachment.Index;

        string IComposingAttachmentProxy.DisplayName => attachment.DisplayName;
        string IComposingAttachmentProxy.PathName
        {
            get
            {
                // Reading PathName can throw, and any exception is turned into null, so callers
                // must handle a missing path.
                try
                {
                    return attachment.PathName;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        decimal IComposingAttachmentProxy.Size => GetSize();

        bool IComposingAttachmentProxy.IsHidden => OutlookHelper.CheckHidden(attachment);


        void IComposingAttachmentProxy.Delete()
        {
            attachment.Delete();
        }
        #endregion

        #region Private part
       
        private decimal GetSize()
        {
            string pathName = null;
            // Only COMException is swallowed here, unlike the PathName property, which catches
            // every exception. On failure pathName stays null and is still passed to the size
            // helper.
            try
            {
                pathName = attachment.PathName;
            }
            catch (COMException)
            {
            }
            return OutlookHelper.GetSize(attachment, pathName);
        }
        #endregion
    }
}
