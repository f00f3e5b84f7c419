using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Helpers;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.ComExtensions;
using Outlook2016AddIn.Utils;
using ResourceTypeEnum = Outlook2016AddIn.Utils.ResourceTypeEnum;

namespace Outlook2016AddIn.Helpers
{
    /// <summary>
    /// Reads and writes what the add-in keeps on Outlook items through the object model.
    /// A secured mail carries its link as an internet header (a named property of PS_INTERNET_HEADERS), so the copy the
    /// recipient receives carries it too; hidden attachments, content ids and the transport headers are the MAPI properties
    /// of the same name; the sending mark is a named property of PS_PUBLIC_STRINGS that stays with the item.
    /// </summary>
    internal static class OutlookHelper
    {
        private const string PROP_STEALTH_LINK = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-Stealth-Link";
        private const string PROP_SENDING_ASYNC = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/SendingAsync";
        private const string PR_TRANSPORT_MESSAGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001F";
        private const string PR_ATTACHMENT_HIDDEN = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";
        private const string PR_ATTACH_CONTENT_ID = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
        private const string HEADER_STEALTH_LINK = "X-Stealth-Link";

        /// <summary>
        /// The view filter that shows secured mail only.
        /// </summary>
        private const string SECURED_FILTER = "@SQL=\"" + PROP_STEALTH_LINK + "\" IS NOT NULL";

        #region stealth link and headers
        /// <summary>
        /// The link of a secured mail: its own property, else the header of the received copy. False when there is no valid link.
        /// </summary>
        internal static bool GetStealthLink(this MailItem mailItem, out StealthLink link)
        {
            var value = GetProperty(mailItem.PropertyAccessor, PROP_STEALTH_LINK) as string
                ?? GetHeaders(mailItem).Where(h => h.StartsWith(HEADER_STEALTH_LINK + ":", StringComparison.OrdinalIgnoreCase))
                                       .Select(h => h.Substring(HEADER_STEALTH_LINK.Length + 1)).FirstOrDefault();
            link = (StealthLink)value;
            return link.IsValid;
        }

        internal static void SetStealthLink(this MailItem mailItem, StealthLink link)
        {
            mailItem.PropertyAccessor.SetProperty(PROP_STEALTH_LINK, (string)link);
        }

        internal static bool CheckSecure(this MailItem mailItem)
        {
            return mailItem.GetStealthLink(out _);
        }

        /// <summary>
        /// The internet headers the mail was delivered with, one unfolded header a line; none for a mail not yet sent.
        /// </summary>
        internal static string[] GetHeaders(MailItem mailItem)
        {
            var headers = GetProperty(mailItem.PropertyAccessor, PR_TRANSPORT_MESSAGE_HEADERS) as string ?? string.Empty;
            return Regex.Split(Regex.Replace(headers, @"\r?\n[ \t]+", " "), @"\r?\n").Where(h => h.Length > 0).ToArray();
        }
        #endregion

        #region sending mark
        internal static void SetSendingAsync(this MailItem mailItem)
        {
            mailItem.PropertyAccessor.SetProperty(PROP_SENDING_ASYNC, true);
        }

        internal static bool CheckSendingAsync(this MailItem mailItem)
        {
            return Convert.ToBoolean(GetProperty(mailItem.PropertyAccessor, PROP_SENDING_ASYNC) ?? false);
        }

        internal static void ClearSendingAsync(this MailItem mailItem)
        {
            if (mailItem.CheckSendingAsync())
                mailItem.PropertyAccessor.DeleteProperty(PROP_SENDING_ASYNC);
        }
        #endregion

        #region senders and recipients
        /// <summary>
        /// The address the mail is sent from: its sending account, else the account of its folder, else the profile's first account.
        /// </summary>
        internal static EmailAddress GetSendingSmtpAddress(this MailItem mailItem, ILogger logger = null)
        {
            try
            {
                var account = mailItem.SendUsingAccount;
                if (account != null)
                    return (EmailAddress)account.SmtpAddress;

                var folderAccount = ((object)mailItem.Parent as MAPIFolder)?.GetAccountAddressForFolder(logger) ?? EmailAddress.Empty;
                if (folderAccount.IsValid)
                    return folderAccount;

                var accounts = mailItem.Session.Accounts;
                if (accounts.Count > 0)
                    return (EmailAddress)accounts[1].SmtpAddress;
            }
            catch (COMException ex)
            {
                logger?.Error(ex, nameof(GetSendingSmtpAddress));
            }
            return EmailAddress.Empty;
        }

        /// <summary>
        /// The sender of a sent or received mail (the From header when the sender's address is not an SMTP one); the sending
        /// address of a mail not yet sent.
        /// </summary>
        internal static EmailAddress GetSenderSmtpAddress(this MailItem mailItem, ILogger logger = null)
        {
            if (!mailItem.Sent)
                return mailItem.GetSendingSmtpAddress(logger);

            var sender = (EmailAddress)mailItem.SenderEmailAddress;
            if (sender.IsValid)
                return sender;

            var from = GetHeaders(mailItem).FirstOrDefault(h => h.StartsWith("From:", StringComparison.OrdinalIgnoreCase));
            var match = Regex.Match(from ?? string.Empty, @"[^\s<>:""]+@[^\s<>""]+");
            logger?.Debug($"GetSenderSmtpAddress('{mailItem.SenderEmailAddress}') > From '{match.Value}'");
            return (EmailAddress)match.Value;
        }

        internal static string GetSenderName(MailItem mailItem, ILogger logger)
        {
            var name = mailItem.Sent ? mailItem.SenderName : null;
            return string.IsNullOrEmpty(name) ? (string)mailItem.GetSenderSmtpAddress(logger) : name;
        }

        /// <summary>
        /// The sending address when it is no account of the profile (the add-in cannot send from it), else null.
        /// </summary>
        internal static string GetInaccessibleSender(this MailItem mailItem)
        {
            var sending = mailItem.GetSendingSmtpAddress();
            var accounts = mailItem.Session.Accounts;
            for (var i = 1; i <= accounts.Count; i++)
            {
                if ((EmailAddress)accounts[i].SmtpAddress == sending)
                    return null;
            }
            return sending.IsEmpty ? null : (string)sending;
        }

        internal static string GetSmtpAddress(this Recipient recipient)
        {
            return recipient.Address;
        }

        /// <summary>
        /// Each recipient once, in the order of the mail, with the type it first appears with.
        /// </summary>
        internal static IEnumerable<RecipientInfo> ParseRecipients(this MailItem mailItem)
        {
            var result = new List<RecipientInfo>();
            mailItem.Recipients.ApplyForEach<Recipients, Recipient>(r =>
            {
                var address = (EmailAddress)r.GetSmtpAddress();
                if (!result.Any(i => i.Address == address))
                    result.Add(new RecipientInfo { Type = r.Type, Name = r.Name, Address = address });
            });
            return result;
        }

        internal static bool CheckIsRecipient(MailItem mailItem, EmailAddress address)
        {
            return mailItem.ParseRecipients().Any(r => r.Address == address);
        }

        /// <summary>
        /// The profile account a mail belongs to: the account of its folder, else for a received mail the first recipient
        /// that is an account, else the sending address.
        /// </summary>
        internal static EmailAddress GetAccountAddress(this MailItem mailItem, IEnumerable<EmailAddress> accounts)
        {
            var known = accounts?.ToList() ?? new List<EmailAddress>();
            var folderAccount = ((object)mailItem.Parent as MAPIFolder)?.GetAccountAddressForFolder() ?? EmailAddress.Empty;
            if (known.Contains(folderAccount))
                return folderAccount;

            if (mailItem.Sent)
            {
                var recipient = mailItem.ParseRecipients().Select(r => r.Address).FirstOrDefault(known.Contains);
                if (recipient.IsValid)
                    return recipient;
            }

            var sending = mailItem.GetSenderSmtpAddress();
            return sending.IsValid || !folderAccount.IsValid ? sending : folderAccount;
        }
        #endregion

        #region attachments
        internal static string GenerateCid(string fileName)
        {
            return $"{fileName}@{Guid.NewGuid():N}";
        }

        internal static bool CheckHidden(Attachment attachment)
        {
            return Convert.ToBoolean(GetProperty(attachment.PropertyAccessor, PR_ATTACHMENT_HIDDEN) ?? false);
        }

        internal static void SetHidden(this Attachment attachment)
        {
            attachment.PropertyAccessor.SetProperty(PR_ATTACHMENT_HIDDEN, true);
        }

        internal static void SetContentId(this Attachment attachment, string contentId)
        {
            attachment.PropertyAccessor.SetProperty(PR_ATTACH_CONTENT_ID, contentId);
        }

        private static string GetContentId(Attachment attachment)
        {
            return GetProperty(attachment.PropertyAccessor, PR_ATTACH_CONTENT_ID) as string;
        }

        /// <summary>
        /// The text a resource read from the attachment has: a hidden one's content id, else its display name.
        /// </summary>
        internal static string GetDisplayText(this Attachment attachment)
        {
            return CheckHidden(attachment) ? GetContentId(attachment) ?? attachment.DisplayName : attachment.DisplayName;
        }

        /// <summary>
        /// The size of the attachment's file when it can be read, else the size Outlook reports.
        /// </summary>
        internal static decimal GetSize(this Attachment attachment, string path)
        {
            return FilesHelper.FileExistsFast(path) ? new FileInfo(path).Length : attachment.Size;
        }

        /// <summary>
        /// Attaches the resource's content (or its file); a hidden one gets its DisplayText as content id.
        /// </summary>
        internal static bool Add(Attachments attachments, RdResource resource, bool hidden)
        {
            var path = resource.Content != null ? resource.CreateTempFile(FilesHelper.GenerateTempFolder()) : resource.FileName;
            var displayName = hidden || string.IsNullOrEmpty(resource.DisplayText) ? Path.GetFileName(path) : resource.DisplayText;
            var attachment = attachments.Add(path, Type.Missing, Type.Missing, displayName);
            if (hidden)
            {
                attachment.SetContentId(resource.DisplayText);
                attachment.SetHidden();
            }
            return true;
        }

        /// <summary>
        /// Removes the attachments, last first; with clearOnly false the hidden ones stay.
        /// </summary>
        internal static void ClearAttachments(this MailItem mailItem, bool clearOnly)
        {
            var attachments = mailItem.Attachments;
            for (var index = attachments.Count; index > 0; index--)
            {
                if (clearOnly || !CheckHidden(attachments[index]))
                    attachments.Remove(index);
            }
        }

        /// <summary>
        /// The mail's attachments as resources to upload, each with its content and a copy of its file: hidden ones by their
        /// content id, the others by their display name. With AllResourcesInStructure the content also goes into the structure.
        /// </summary>
        internal static IEnumerable<RdResource> GetResources(this MailItem mailItem, ContentInclusionEnum contentInclusion)
        {
            var resources = new List<RdResource>();
            mailItem.Attachments.ApplyForEach<Attachments, Attachment>(a =>
            {
                var resource = ReadAttachment(a);
                resource.Index = a.Index;
                if (resource.Type != ResourceTypeEnum.rrteHiddenContent)
                {
                    resource.Type = a.Type == OlAttachmentType.olEmbeddeditem ? ResourceTypeEnum.rrteAttachmentEmbedded
                                  : a.Type == OlAttachmentType.olByReference ? ResourceTypeEnum.rrteAttachmentReference
                                  : ResourceTypeEnum.rrteAttachmentValue;
                }
                if (contentInclusion == ContentInclusionEnum.AllResourcesInStructure)
                    resource.Base64 = Convert.ToBase64String(resource.Content);
                resources.Add(resource);
            });
            return resources;
        }

        /// <summary>
        /// The hidden attachments of a mail (pictures its body shows by content id), numbered from startIndex.
        /// </summary>
        internal static List<RdResource> ParceHiddenAttachments(MailItem mailItem, int startIndex)
        {
            var resources = new List<RdResource>();
            mailItem.Attachments.ApplyForEach<Attachments, Attachment>(a =>
            {
                if (CheckHidden(a))
                {
                    var resource = ReadAttachment(a);
                    resource.Index = startIndex + resources.Count;
                    resources.Add(resource);
                }
            });
            return resources;
        }

        private static RdResource ReadAttachment(Attachment attachment)
        {
            var hidden = CheckHidden(attachment);
            var path = Path.Combine(FilesHelper.GenerateTempFolder(), FilesHelper.GetFileSafety(attachment.FileName ?? attachment.DisplayName));
            attachment.SaveAsFile(path);
            var content = File.ReadAllBytes(path);
            return new RdResource
            {
                Version = ThisAddIn.Version,
                AppType = AppTypeEnum.Outlook,
                Type = hidden ? ResourceTypeEnum.rrteHiddenContent : ResourceTypeEnum.rrteAttachmentValue,
                DisplayText = attachment.GetDisplayText(),
                FileName = path,
                Content = content,
                Size = content.Length
            };
        }
        #endregion

        #region folders, selection and views
        /// <summary>
        /// The address of the store the folder lies in (its display name), when that is an address.
        /// </summary>
        internal static EmailAddress GetAccountAddressForFolder(this MAPIFolder folder, ILogger logger = null)
        {
            try
            {
                var store = folder.Store;
                var address = (EmailAddress)store?.DisplayName;
                store.ReleaseComObject(logger);
                return address.IsValid ? address : EmailAddress.Empty;
            }
            catch (COMException ex)
            {
                logger?.Error(ex, nameof(GetAccountAddressForFolder));
                return EmailAddress.Empty;
            }
        }

        /// <summary>
        /// True for the default folder of that kind in the folder's own store.
        /// </summary>
        internal static bool IsDefaultFolder(this MAPIFolder folder, OlDefaultFolders folderType)
        {
            var store = folder.Store;
            var defaultFolder = store.GetDefaultFolder(folderType);
            var result = defaultFolder?.EntryID == folder.EntryID;
            defaultFolder.ReleaseComObject(null);
            store.ReleaseComObject(null);
            return result;
        }

        internal static bool IsLocatedIntoDefaultFolder(this MailItem mailItem, OlDefaultFolders folderType)
        {
            return (object)mailItem.Parent is MAPIFolder folder && folder.IsDefaultFolder(folderType);
        }

        internal static T GetFirstSelectionItem<T>(Explorer explorer) where T : class
        {
            try
            {
                var selection = explorer.Selection;
                return selection != null && selection.Count > 0 ? (object)selection[1] as T : null;
            }
            catch (COMException)
            {
                return null;
            }
        }

        internal static bool GetFiltered(this View view)
        {
            return view.Filter == SECURED_FILTER;
        }

        internal static void SetFiltered(this View view)
        {
            view.Filter = SECURED_FILTER;
            view.Apply();
        }

        internal static void ClearFiltered(this View view)
        {
            view.Filter = string.Empty;
            view.Apply();
        }

        /// <summary>
        /// Calls the action for each item of an Outlook collection and releases the item after it.
        /// </summary>
        internal static void ApplyForEach<TCollection, TItem>(this TCollection collection, Action<TItem> action) where TCollection : IEnumerable
        {
            collection.ApplyUntil<TCollection, TItem>(item =>
            {
                action(item);
                return false;
            });
        }

        /// <summary>
        /// Calls the function for the items of an Outlook collection, releasing each, until one returns true; true then.
        /// </summary>
        internal static bool ApplyUntil<TCollection, TItem>(this TCollection collection, Func<TItem, bool> function) where TCollection : IEnumerable
        {
            foreach (var item in collection)
            {
                try
                {
                    if (function((TItem)item))
                        return true;
                }
                finally
                {
                    item.ReleaseComObject(null);
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// A property of an item or attachment, or null when it is not set (Outlook throws then).
        /// </summary>
        private static object GetProperty(PropertyAccessor accessor, string schemaName)
        {
            try
            {
                return accessor.GetProperty(schemaName);
            }
            catch (COMException)
            {
                return null;
            }
        }
    }
}
