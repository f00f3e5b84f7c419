/*
 * Adapts an Outlook MailItem being composed or answered to the add-in's composing, response and
 * secure-mail interfaces. ParseResources builds a cached list that starts with a body resource,
 * made from the subject, recipients, sender, date and body text. The resources returned by the
 * mail item's ParceResources extension follow it. Setting CryptoMode to Signed or lower drops that
 * cache, so the next ParseResources call rebuilds it, and CryptoModeChanged fires on every real
 * change. Dispose only clears references and sets the disposed flag.
 */
using System;
using System.Collections.Generic;

using ClientTypes;
using ClientTypes.Mail;

using IOfc = Microsoft.Office.Interop.Outlook;
using DD = System.Diagnostics.Debug;

using Outlook2016AddIn.Utils;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;

namespace Outlook2016AddIn.Controllers
{
    // Proxy class for the mailItem of an existing mail message.

    class ComposingMailItemProxy :
        IComposingMailItemProxy,
        IResponceMailItemProxy,
        ISecuredMailProxy,
        IDisposable
    {
        /// <summary>
        /// This is read from settings at each access, so a changed setting affects the next body
        /// parse and the next resource parse.
        /// </summary>
        static ContentInclusionEnum ContentInclusion => Properties.Settings.Default.ContentInclusion;

        IOfc.MailItem mailItem;
        ResponceInfo responceInfo;
        bool isDisposed;
        public bool IsDisposed => isDisposed;

        SecureModeEnum cryptoMode;

        EmailAddress? senderAddress;

        internal ComposingMailItemProxy(IOfc.MailItem mailItem)
        {
            this.mailItem = mailItem;
            responceInfo = null;
        }

        /// <summary>
        /// Dispose only drops references and marks the proxy. Callers can check IsDisposed before
        /// use.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;
            mailItem = null;
            responceInfo = null;
            resources = null;
        }

        public event EventHandler CryptoModeChanged;

        public SecureModeEnum CryptoMode
        {
            get
            {
                return cryptoMode;
            }
            set
            {
                if (cryptoMode != value)
                {
                    cryptoMode = value;
                    // Modes at or below Signed discard the parsed resources, and Resources then
                    // returns null until ParseResources runs again.
                    if (cryptoMode <= SecureModeEnum.Signed)
                        resources = null;

                    CryptoModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// The nullable field caches the first non-null lookup. If the helper yields null, the
        /// lookup repeats on the next access and the default EmailAddress is returned.
        /// </summary>
        EmailAddress ISecuredMailProxy.SenderAddress => (senderAddress ?? (senderAddress = OutlookHelper.GetSenderSmtpAddress(mailItem))).GetValueOrDefault();

        DateTime ISecuredMailProxy.SentDate
        {
            get
            {
                // Unsent drafts report DateTime.MinValue, which ParseBody replaces with the
                // current time.
                if (mailItem.Sent == false)
                    return DateTime.MinValue;

                return mailItem.SentOn;
            }
        }

        #region IComposingMailItemProxy

        List<RdResource> resources;

        IEnumerable<RdResource> IComposingMailItemProxy.Resources => resources;

        /// <summary>
        /// Each call returns a fresh list with a new proxy per attachment, a snapshot of the
        /// current Attachments collection.
        /// </summary>
        IEnumerable<IComposingAttachmentProxy> IComposingMailItemProxy.GetAttachments()
        {
            var items = new List<IComposingAttachmentProxy>();
            foreach (IOfc.Attachment attachment in mailItem.Attachments)
                items.Add(new ComposingAttachmentProxy(attachment));

            return items;
        }

        IEnumerable<RdResource> IComposingMailItemProxy.ParseResources()
        {
            // The list is built once and reused until CryptoMode or Dispose clears it. The body
            // resource is added first, before the mail item's own resources.
            if (resources == null)
            {
                resources = new List<RdResource>();
                AddBody(resources);
                resources.AddRange(mailItem.ParceResources(ContentInclusion));
            }

            return resources;
        }
        IEnumerable<ControlsLibrary.RecipientInfo> IComposingMailItemProxy.ParseRecipients() =>
            OutlookHelper.ParseRecipients(mailItem);

        #endregion

        #region IResponceMailItemProxy

        ResponceInfo IResponceMailItemProxy.Info => responceInfo;

        public void SetResponceInfo(ResponceInfo responceInfo)
        {
            this.responceInfo = responceInfo;
        }

        // Override Object.ToString() method: 
        public override string ToString() => $"MailItemProxy(Body[{mailItem.Body?.Length}])";
        #endregion

        #region Private part

        private RdResource ParseBody()
        {
            var sendDate = ((ISecuredMailProxy)this).SentDate;
            if (sendDate == DateTime.MinValue)
                sendDate = DateTime.Now;

            var toAddr = new List<string>();
            var ccAddr = new List<string>();
            var bccAddr = new List<string>();
            // Recipients are sorted into three lists by type, and any type other than To, CC or
            // BCC is skipped.
            mailItem.Recipients.ApplyForEach(r =>
            {
                switch ((IOfc.OlMailRecipientType)r.Type)
                {
                    case IOfc.OlMailRecipientType.olTo:
                        toAddr.Add((string)r.GetSmtpAddress());
                        break;
                    case IOfc.OlMailRecipientType.olCC:
                        ccAddr.Add((string)r.GetSmtpAddress());
                        break;
                    case IOfc.OlMailRecipientType.olBCC:
                        bccAddr.Add((string)r.GetSmtpAddress());
                        break;
                }
            });

            var headers = new EmailHeaders
            {
                Subject = mailItem.Subject,
                Date = sendDate,
                From = (string)((ISecuredMailProxy)this).SenderAddress,
                To = toAddr.ToArray(),
                Cc = ccAddr.ToArray(),
                Bcc = bccAddr.ToArray()
            };

            var content = new RdResource
            {
                Version = Globals.ThisAddIn.Version,
                AppType = AppTypeEnum.OutlookAddin,
                Type = ResourceTypeEnum.rrteBodyHtml,
                EmailHeaders = headers,
                DisplayText = mailItem.Subject
            };

            string textContent;
            // Only the plain-text format uses Body. Every other format, such as rich text, takes
            // HTMLBody and is marked as HTML.
            switch (mailItem.BodyFormat)
            {
                case IOfc.OlBodyFormat.olFormatPlain:
                    textContent = mailItem.Body;
                    content.Type = ResourceTypeEnum.rrteBodyPlain;
                    break;
                default:
                    textContent = mailItem.HTMLBody;
                    content.Type = ResourceTypeEnum.rrteBodyHtml;
                    break;
            }
            // Size counts the characters of the chosen text and is 0 when the text is null. For
            // example, a 1200-character HTML body gives a Size of 1200.
            content.Size = textContent?.Length ?? 0;
            // With Include, the text goes through DecodeBytes into Content. Otherwise the raw text
            // is stored unchanged in the Base64 field.
            if (ContentInclusion == ContentInclusionEnum.Include)
                content.Content = textContent.DecodeBytes();
            else
                content.Base64 = textContent;

            return content;
        }

        private void AddBody(List<RdResource> contents)
        {
            int index = 0;
            // Finds the smallest index no existing resource uses: with indexes 0 and 1 taken, the
            // loop stops at 2. When called from ParseResources the list is empty, so the body gets
            // 0.
            for (; contents.Exists(r => r.Index == index); ++index)
            { }

            var part = ParseBody();
            part.Index = index;

            contents.Add(part);
        }
        #endregion
    }
}
