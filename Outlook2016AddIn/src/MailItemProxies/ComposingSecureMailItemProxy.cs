using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using ClientTypes;
using ControlsLibrary;

using Microsoft.Office.Interop.Outlook;

using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Utils;
using ResourceTypeEnum = Outlook2016AddIn.Utils.ResourceTypeEnum;

namespace Outlook2016AddIn.MailItemProxies
{
    using System.Diagnostics;

    /// <summary>
    /// Прокси класс нужен для того чтобы корректно работать со списком файлов в почте до отправки.
    /// Стандартны COM-объект не подходит для этой задачи.
    /// В аутлуке нельзя удалять вложения по их zero based index, только один int index от единицы.
    /// </summary>
    [DebuggerDisplay("MailItemProxy(Body[{mailItem?.Body?.Length}])")]
    internal class ComposingSecureMailItemProxy : ISecuredMailProxy, IMailItemParser, IDisposable, IResponceMailItemProxy
    {
        /// <summary>
        /// Сам xообщение которое представляет этот объект.
        /// </summary>
        private MailItem mailItem;

        /// <summary>
        /// Информация о цепочке сообщений
        /// </summary>
        private ResponceInfo responceInfo;

        /// <summary>
        /// Этот кэш заполняется в первый же вызов ParseResources()
        /// </summary>
        private List<RdResource> resources;

        /// <summary>
        /// Режим по крипто-алгоритму
        /// </summary>
        private SecureModeEnum cryptoMode;

        /// <summary>
        /// Все получатели сообещения без повторений.
        /// </summary>
        private IEnumerable<RecipientInfo> recipients;

        private bool isDisposed;

        /// <summary>
        /// У больших файлов индексы будут отрицательными.
        /// Постоянно уменьшаемся на 1.
        /// </summary>
        private static int bigAttachmentIndexes;

        /// <summary>
        /// Файлы привысившие ограничения на размер прописывают в MailItem.Attachments.Add неверные значения.
        /// Файлы такого типа хранятся в словаре.
        /// </summary>
        private readonly Dictionary<int, ComposingBigAttachmentProxy> bigAttachments;

        /// <summary>
        /// Все типы включения, кроме явного запрета. 
        /// </summary>
        private static ContentInclusionEnum ContentInclusion => SettingsManager.ContentInclusion;

        public bool IsDisposed => isDisposed;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="mailItem">Сообщение которое представляет этот объект.</param>
        internal ComposingSecureMailItemProxy(MailItem mailItem)
        {
            this.mailItem = mailItem;
            responceInfo = null;
            bigAttachments = new Dictionary<int, ComposingBigAttachmentProxy>();
            this.recipients = null;
        }

        /// <summary>
        /// Очищает ресурсы.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;
            mailItem = null;
            responceInfo = null;
            resources = null;
        }

        /// <summary>
        /// Событие срабатывает когда изменился режим криптографии.
        /// </summary>
        public event EventHandler CryptoModeChanged;

        #region ISecureMailProxy

        /// <summary>
        /// Возвращает тему письма.
        /// </summary>
        string ISecuredMailProxy.Subject => mailItem.Subject;

        /// <summary>
        /// Механизм шифрования.
        /// </summary>
        SecureModeEnum ISecuredMailProxy.CryptoMode
        {
            get => cryptoMode;
            set
            {
                if (cryptoMode != value)
                {
                    cryptoMode = value;

                    // A change back to composing (Secured) or below clears the cached resources, so the
                    // next ParseResources call builds them again from the attachments the mail has then;
                    // a change between the modes of a send keeps the cache.
                    if (cryptoMode <= SecureModeEnum.Secured && resources != null)
                    {
                        resources = null; // Resources should be re-parced
                    }

                    // Subscribers are told only on an actual change; setting the same mode again
                    // raises nothing.
                    CryptoModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Возвращает адрес отправителя, а не From.
        /// </summary>
        EmailAddress ISecuredMailProxy.SenderAddress => senderAddress ?? (senderAddress = OutlookHelper.GetSendingSmtpAddress(mailItem)).Value;
        private EmailAddress? senderAddress;

        /// <summary>
        /// Возвращает дату когда письмо было отправлено.
        /// </summary>
        DateTime ISecuredMailProxy.SentDate => mailItem.Sent ? mailItem.SentOn : DateTime.MinValue;

        /// <summary>
        /// ИCбрасывает адрес отправителя.
        /// </summary>
        void ISecuredMailProxy.SetSenderDirty() => senderAddress = null;

        /// <summary>
        /// Добавляет файл как аттачмент.
        /// </summary>
        /// <param name="file">Файл котрый необходимо добавить.</param>
        /// <returns></returns>
        bool ISecuredMailProxy.TryAddAttachment(string file)
        {
            var fi = new FileInfo(file);

            try
            {
                mailItem.Attachments.Add(file);
            }
            catch (COMException ex)
            {
                // The server's size policy surfaces as this HRESULT on Add; such a file is kept
                // aside as a big attachment with a new negative index instead of failing.
                if (ex.ErrorCode == -2147467259) // 0x80004005 (E_FAIL) Attachment larger than policy limit configured on server.
                {
                    return AddBigAttachment(fi);
                }

                // Any other COM failure reports false instead of throwing to the caller.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Добавляет ресурс как аттачмент.
        /// </summary>
        /// <param name="resource">Файл котрый необходимо добавить.</param>
        /// <returns></returns>
        bool ISecuredMailProxy.TryAddAttachment(RdResource resource)
        {
            if (resource.IsBody)
            {
                return false;
            }

            var fi = new FileInfo(resource.FileName);
            // A file missing from disk falls back to the size recorded on the resource.
            var size = fi.Exists ? fi.Length : resource.Size; // + Base64 irrelevant

            // Size in KB against the configured limit, in decimal so the fraction is kept:
            // 2,560,000 bytes is 2500 KB, so with a limit of 2048 it goes aside with its own
            // resource index.
            if ((decimal)size / 1024 > SettingsManager.LimitKb_ForAttach)
            {
                return AddBigAttachment(fi, resource.Index);
            }

            try
            {
                return OutlookHelper.Add(mailItem.Attachments, resource, false);
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == -2147467259) // 0x80004005 (E_FAIL) Attachment larger than policy limit configured on server.
                {
                    return AddBigAttachment(fi, resource.Index);
                }

                return false;
            }
        }

        /// <summary>
        /// Удаляет файл по ссылке на return type прокси for add.
        /// </summary>
        /// <param name="attachment">Аттачмент.</param>
        void ISecuredMailProxy.RemoveAttachment(IComposingAttachmentProxy attachment)
        {
            // Big files live only in the dictionary, never in the Outlook collection, so they are
            // removed from there alone.
            if (attachment != null && attachment.IsBigFile)
            {
                bigAttachments.Remove(attachment.Index);
                return;
            }

            attachment.Delete();
        }

        /// <summary>
        /// Удаляет файл по индексу ресурса.
        /// </summary>
        /// <exception cref="COMException">Failed to find attachment.</exception>
        void ISecuredMailProxy.RemoveAttachment(RdResource resource)
        {
            try
            {
                // The dictionary is tried first; otherwise the mail's attachment of the resource goes, the last one that
                // carries its text: the resource's index counts the original mail's attachments, not this mail's.
                if (!bigAttachments.Remove(resource.Index))
                {
                    var attachments = mailItem.Attachments;
                    for (var index = attachments.Count; index > 0; index--)
                    {
                        if (attachments[index].GetDisplayText() == resource.DisplayText)
                        {
                            attachments.Remove(index);
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region IMailItemParser

        /// <summary>
        /// Возвращает ресурсы из письма.
        /// Распарсивает, если это в первый раз.
        /// </summary>
        IEnumerable<RdResource> IMailItemParser.Resources => resources;

        /// <summary>
        /// Возвращает все аттачменты.
        /// </summary>
        IEnumerable<IComposingAttachmentProxy> IMailItemParser.GetAttachments()
        {
            var attachments = new List<IComposingAttachmentProxy>();
            foreach (Attachment att in mailItem.Attachments)
            {
                // Outlook attachments keep their own one-based index; big files follow with their
                // negative keys, so the two sets never collide.
                attachments.Add(new ComposingAttachmentProxy(att.Index, att));
            }

            bigAttachments.Values.ToList().ForEach(att => attachments.Add(att));

            return attachments;
        }

        /// <summary>
        /// Парсит все ресурсы, и кэширует их на случай повторного запроса.
        /// </summary>
        /// <returns>Collection of resource streams</returns>
        IEnumerable<RdResource> IMailItemParser.ParseResources()
        {
            // Parsing needs the mail item, which Dispose has dropped.
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(nameof(ComposingSecureMailItemProxy));
            }

            // The list is built once and reused until Dispose or a switch to no encryption clears
            // it.
            if (resources == null)
            {
                resources = new List<RdResource>();
                // The body goes first and takes the lowest index not yet used, which on an empty
                // list is 0.
                AddBody(resources);
                resources.AddRange(mailItem.GetResources(ContentInclusion)); // + warnings// Исключены только plain text & html
                // Big files are appended last, each carrying its negative dictionary key as index.
                resources.AddRange(ParceBigFilesResources());
            }

            return resources;
        }

        /// <summary>
        /// Парсит получателей письма.
        /// </summary>
        IEnumerable<RecipientInfo> IMailItemParser.Recipients
        {
            get
            {
                // Parsed once; SetRecipientsDirty forces a fresh parse on the next read.
                if (recipients == null)
                {
                    if (this.isDisposed)
                    {
                        throw new ObjectDisposedException(nameof(mailItem));
                    }

                    if (mailItem == null)
                    {
                        throw new NullReferenceException($"{nameof(mailItem)} can't be null");
                    }

                    recipients = mailItem.ParseRecipients();
                }

                return recipients;
            }
        }

        /// <summary>
        /// Сбрасывает парсинг получвателей.
        /// </summary>
        void IMailItemParser.SetRecipientsDirty() => recipients = null;

        /// <summary>
        /// Информация о ответах.
        /// </summary>
        ResponceInfo IResponceMailItemProxy.Info { get => responceInfo; set => responceInfo = value; }
        #endregion
        #region Overrides of Object

        public override string ToString()
            => $"MailItemProxy(Body[{mailItem.Body?.Length}])";

        #endregion

        /// <summary>
        /// Создает body ресурс отдельным файлом, тогда все последующие обработки будут одинаковы.
        /// </summary>
        /// <returns>Один из ресурсов.</returns>
        private RdResource ParseBody()
        {
            // Заполнение заголовков письма.
            DateTime sendDate = ((ISecuredMailProxy)this).SentDate;
            // An unsent draft reports MinValue, so the header date falls back to the current local
            // time.
            if (sendDate == DateTime.MinValue)
            {
                sendDate = DateTime.Now;
            }

            var toAddr = new List<string>();
            var ccAddr = new List<string>();
            var bccAddr = new List<string>();
            mailItem.Recipients.ApplyForEach<Recipients, Recipient>(r =>
            {
                // Recipients of any other type are left out of the headers.
                switch ((OlMailRecipientType)r.Type)
                {
                    case OlMailRecipientType.olTo:
                        toAddr.Add(r.GetSmtpAddress());
                        break;

                    case OlMailRecipientType.olCC:
                        ccAddr.Add(r.GetSmtpAddress());
                        break;
                    case OlMailRecipientType.olBCC:
                        bccAddr.Add(r.GetSmtpAddress());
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

            var body = new RdResource
                           {
                               Version = ThisAddIn.Version,
                               AppType = AppTypeEnum.Outlook,
                               Type = ResourceTypeEnum.rrteInvalid,
                               EmailHeaders = headers,
                               DisplayText = mailItem.Subject
                           };

            string content;
            if (mailItem.BodyFormat == OlBodyFormat.olFormatPlain)
            {
                content = mailItem.Body;
                body.Type = ResourceTypeEnum.rrteBodyPlain;
            }
            else
            {
                content = mailItem.HTMLBody;
                body.Type = ResourceTypeEnum.rrteBodyHtml;
            }

            // Size counts characters of the text; a null body gives 0.
            body.Size = content?.Length ?? 0;
            // Default inclusion stores decoded bytes; every other mode keeps the text in Base64 as
            // it is.
            if (ContentInclusion == ContentInclusionEnum.AllResourcesSeparate)
            {
                body.Content = content.DecodeBytes();
            }
            else
            {
                body.Base64 = content;
            }

            return body;
        }

        /// <summary>
        /// Добавляет боди как аттачмент.
        /// </summary>
        /// <param name="contents">Список ресурсов, к которому будет добавлен боди ресурс.</param>
        private void AddBody(List<RdResource> contents)
        {
            var index = 0;
            // Finds the first free index, so 0, 1 already taken gives 2.
            while (contents.Exists(r => r.Index == index))
            {
                index++;
            }

            var resBody = ParseBody();
            resBody.Index = index;

            contents.Add(resBody);
        }

        private bool AddBigAttachment(FileInfo fi, int newIndex = 0)
        {
            // A file that no longer exists cannot be sent later, so it is rejected.
            if (!fi.Exists)
            {
                return false;
            }

            // Zero means no index was given, so a new one is taken from the shared counter: -1, -2
            // and so on, distinct across all proxies in the process.
            if (newIndex == 0)
            {
                newIndex = --bigAttachmentIndexes;
            }

            // An index already present is refused, so the same resource cannot be added twice.
            if (this.bigAttachments.ContainsKey(newIndex))
            {
                return false;
            }

            this.bigAttachments.Add(
                newIndex
                , new ComposingBigAttachmentProxy(newIndex, fi.FullName));

            return true;
        }

        private IEnumerable<RdResource> ParceBigFilesResources()
        {
            var resources = new List<RdResource>();
            this.bigAttachments.ToList().ForEach(
                att =>
                    {
                        var resource = att.Value.ParseResource();
                        resource.Index = att.Key;

                        resources.Add(resource);
                    });
            return resources;
        }
    }
}
