/*
 * Wraps an Outlook mail item as a content manager that serves only the resources already stored
 * with that item. Resource lookups go through a list that OutlookHelper.ParceHiddenAttachments
 * builds on first access and that is then cached. The status properties report a finished, idle
 * state with no cryptocontent. The events accept and drop subscribers, and the download, parsing
 * and enumeration members throw NotSupportedException. Dispose drops the references to the mail
 * item and the cached list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using ClientTypes;

using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.ContentManagers
{
    class MailItemContentManager : IContentManager
    {
        MailItem mailItem;

        #region IDisposable implementation

        bool isDisposed;

        /// <summary>
        /// The isDisposed guard makes repeated calls, including a finalizer run after Dispose, do
        /// nothing. Both the disposing and finalizer paths only null out references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            this.mailItem = null;

            content = null;

            isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~MailItemContentManager()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mailItem">Письмо</param>
        public MailItemContentManager(MailItem mailItem)
        {
            this.mailItem = mailItem;
        }

        #region IContentManager members

        /// <summary>
        /// Empty add and remove accessors discard subscribers, so handlers attached through the
        /// interface are never invoked.
        /// </summary>
        event EventHandler<EventArgs<ICryptocontent>> IContentManager.ContentDownloadComplete
        {
            add { }
            remove { }
        }

        event EventHandler<EventArgs<RdResource>> IContentManager.ResourceDownloadComplete
        {
            add { }
            remove { }
        }

        event EventHandler IContentManager.ContentProcessing
        {
            add { }
            remove { }
        }

        event EventHandler<EventArgs<StealthLink, ResourceStatusInfo>> IContentManager.ResourceStatusUpdate
        {
            add { }
            remove { }
        }

        ResourceKey IContentManager.ResourceKey
        {
            get { throw new NotSupportedException(); }
        }
        #endregion

        #region IContent

        List<RdResource> content;
        /// <summary>
        /// The list is filled on the first read and reused afterwards. Parsing therefore happens at
        /// most once until Dispose clears the field.
        /// </summary>
        List<RdResource> Content 
        {
            get 
            {
                if (content == null)
                    content = OutlookHelper.ParceHiddenAttachments(mailItem, 0);
                return content;
            }
        }
        
        /// <summary>
        /// Возвращает ресурс
        /// </summary>
        /// <param name="key">Имя ресурса</param>
        /// <returns></returns>
        RdResource IContent.GetResource(string key)
        {
            // The first lookup triggers the attachment parsing, and later lookups search the
            // cached list by key through ResourceExt.FindResource.
            return ResourceExt.FindResource(Content, key);
        }

        /// <summary>
        /// This is reported as complete unconditionally because this class starts no asynchronous
        /// download, so callers waiting for completion proceed at once.
        /// </summary>
        bool IContentManager.IsComplete
        {
            get
            {
                return true;
            }
        }

        bool IContentManager.IsCompleteHiddens
        {
            get 
            {
                return true;
            }
        }

        bool IContentManager.IsProcessing
        {
            get 
            {
                return false;
            }
        }

        ICryptocontent IContentManager.Cryptocontent
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Always reports true, whatever the mail item holds.
        /// </summary>
        bool IContent.IsSender
        {
            get
            {
                return true; 
            }
        }

        #endregion

        #region ApplicationContext member
        float IContentManager.HiddenContentTotalRate
        {
            get { throw new NotSupportedException(); }
        }
        #endregion

        #region IContent members

        /// <summary>
        /// Enumeration is unsupported; callers must use GetResource with a known key instead.
        /// </summary>
        IEnumerable<RdResource> IContentManager.GetResources()
        {
            throw new NotSupportedException();
        }

        ICryptocontent IContentManager.GetBodyContent()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Content processing

        /// <summary>
        /// Explicit parsing is unsupported because the Content property parses lazily on demand.
        /// </summary>
        void IContentManager.StartParceContent(string key)
        {
            throw new NotSupportedException();
        }

        void IContentManager.StartParceContents()
        {
            throw new NotSupportedException();
        }

        void IContentManager.CancelProcessing()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
