// Part of the Outlook stand-in: a mail item (Outlook's MailItem) with recipients, attachments (files on disk), HTML body,
// the named properties/headers the add-in sets (PropertyAccessor), its item events, Send (delivery to the profile's accounts), Reply/Forward.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public sealed class HostMailItem : MailItem
    {
        /// <summary>Named properties in this set travel with the mail as internet headers (X-...).</summary>
        public const string InternetHeadersPrefix = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";
        public const string TransportHeadersTag = "http://schemas.microsoft.com/mapi/proptag/0x007D001F";
        public const string AttachmentHiddenTag = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";

        private readonly HostApplication application;
        private readonly HostRecipients recipients;
        private readonly HostAttachments attachments;
        private string subject = "", htmlBody = "";
        private OlBodyFormat bodyFormat = OlBodyFormat.olFormatHTML;
        private HostAccount sendUsingAccount;
        private string unsavedDir;
        private bool closing;
        private ItemEvents_10_SendEventHandler onSend;
        private ItemEvents_10_CloseEventHandler onClose;
        private ItemEvents_10_ReplyEventHandler onReply;
        private ItemEvents_10_ReplyAllEventHandler onReplyAll;
        private ItemEvents_10_ForwardEventHandler onForward;

        internal HostMailItem(HostApplication application)
        {
            this.application = application;
            recipients = new HostRecipients(this);
            attachments = new HostAttachments(this);
            Properties = new HostPropertyAccessor();
            CreationTime = DateTime.Now;
            EntryID = "";
        }

        public HostFolder Folder { get; private set; }
        public HostInspector Inspector { get; internal set; }
        public HostPropertyAccessor Properties { get; }
        public List<HostAttachment> AttachmentList => attachments.List;
        public List<HostRecipient> RecipientList => recipients.List;
        public bool UnRead { get; set; }
        public DateTime ReceivedTime { get; private set; }
        public string MessageClass { get; private set; } = "IPM.Note";

        public OlObjectClass Class => OlObjectClass.olMail;
        public string EntryID { get; private set; }
        public dynamic Parent => Folder;
        public NameSpace Session => application.Session;
        public DateTime CreationTime { get; private set; }
        public DateTime SentOn { get; private set; }
        public bool Sent { get; private set; }
        public bool Saved { get; private set; }
        public string SenderName { get; private set; } = "";
        public string SenderEmailAddress { get; private set; } = "";
        public Recipients Recipients => recipients;
        public Attachments Attachments => attachments;
        public PropertyAccessor PropertyAccessor => Properties;
        public Inspector GetInspector => Inspector;

        public string Subject
        {
            get => subject;
            set => Change(ref subject, value ?? "", "Subject");
        }

        public string HTMLBody
        {
            get => htmlBody;
            set => Change(ref htmlBody, value ?? "", "HTMLBody");
        }

        /// <summary>
        /// Read-only here and derived from HTMLBody by HtmlToText; in Outlook, Body can also be
        /// set.
        /// </summary>
        public string Body => HtmlToText(htmlBody);
        /// <summary>
        /// Read-only here and olFormatHTML unless another value was loaded from disk or copied; in
        /// Outlook, BodyFormat can be set.
        /// </summary>
        public OlBodyFormat BodyFormat => bodyFormat;

        public Account SendUsingAccount
        {
            get => sendUsingAccount;
            set => Change(ref sendUsingAccount, (HostAccount)value, "SendUsingAccount");
        }

        public string To { get => recipients.Joined(OlMailRecipientType.olTo); set => recipients.Replace(OlMailRecipientType.olTo, value); }
        public string CC { get => recipients.Joined(OlMailRecipientType.olCC); set => recipients.Replace(OlMailRecipientType.olCC, value); }
        public string BCC { get => recipients.Joined(OlMailRecipientType.olBCC); set => recipients.Replace(OlMailRecipientType.olBCC, value); }

        public event ItemEvents_10_WriteEventHandler Write;
        public event ItemEvents_10_AfterWriteEventHandler AfterWrite;
        public event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
        public event ItemEvents_10_BeforeAutoSaveEventHandler BeforeAutoSave;
        public event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        public event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;
        public event ItemEvents_10_BeforeAttachmentAddEventHandler BeforeAttachmentAdd;
        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send { add => onSend += value; remove => onSend -= value; }
        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close { add => onClose += value; remove => onClose -= value; }
        event ItemEvents_10_ReplyEventHandler ItemEvents_10_Event.Reply { add => onReply += value; remove => onReply -= value; }
        event ItemEvents_10_ReplyAllEventHandler ItemEvents_10_Event.ReplyAll { add => onReplyAll += value; remove => onReplyAll -= value; }
        event ItemEvents_10_ForwardEventHandler ItemEvents_10_Event.Forward { add => onForward += value; remove => onForward -= value; }

        /// <summary>The folder where attachment files of this item are kept.</summary>
        internal string FilesDir => Folder != null
            ? Path.Combine(Folder.Directory, EntryID + ".files")
            : unsavedDir ?? (unsavedDir = Path.Combine(application.DataDir, ".unsaved", Guid.NewGuid().ToString("N")));

        internal void Changed(string propertyName)
        {
            Saved = false;
            PropertyChange?.Invoke(propertyName);
        }

        private void Change<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
                return;
            field = value;
            Changed(propertyName);
        }

        internal void RaiseAttachmentAdding(HostAttachment attachment, ref bool cancel) => BeforeAttachmentAdd?.Invoke(attachment, ref cancel);
        internal void RaiseAttachmentAdded(HostAttachment attachment) => AttachmentAdd?.Invoke(attachment);
        internal void RaiseAttachmentRemoved(HostAttachment attachment) => AttachmentRemove?.Invoke(attachment);

        /// <summary>
        /// Raised by the inspector when it closes; true when a handler cancelled the close. A handler that closes the item itself
        /// closes it without raising Close again.
        /// </summary>
        internal bool RaiseClose()
        {
            if (closing)
                return false;
            var cancel = false;
            closing = true;
            try
            {
                onClose?.Invoke(ref cancel);
            }
            finally
            {
                closing = false;
            }
            return cancel;
        }

        /// <summary>
        /// Modal is ignored in this stub; in Outlook, true shows the inspector modally.
        /// </summary>
        public void Display(object Modal = null)
        {
            if (Inspector != null)
                application.SetActiveWindow(Inspector);
            else
                application.OpenInspector(this);
            Inspector.RaiseActivate();
        }

        /// <summary>Saves into the Drafts of the sending account unless the item is already in a folder.</summary>
        public void Save()
        {
            var cancel = false;
            Write?.Invoke(ref cancel);
            if (cancel)
                return;
            if (Folder == null)
                SendingAccount.GetFolder(OlDefaultFolders.olFolderDrafts).Add(this);
            else
                Persist();
            AfterWrite?.Invoke();
        }

        public void SaveAs(string Path, object Type = null)
        {
            switch (Type is OlSaveAsType t ? t : OlSaveAsType.olMSGUnicode)
            {
                case OlSaveAsType.olTXT: File.WriteAllText(Path, Body); break;
                case OlSaveAsType.olHTML: File.WriteAllText(Path, HTMLBody); break;
                // The MSG types and every other type not handled above write this stub's own XML,
                // not an Outlook .msg file.
                default: ToXml().Save(Path); break;
            }
        }

        public void Close(OlInspectorClose SaveMode)
        {
            if (Inspector != null)
                Inspector.Close(SaveMode);
            else if (!RaiseClose() && SaveMode == OlInspectorClose.olSave)
                Save();
        }

        /// <summary>Sends through the sending account: a copy goes to the Inbox of every recipient that is an account of this profile
        /// (without the Bcc line), the item itself to Sent Items, and its inspector closes.</summary>
        public void Send()
        {
            var cancel = false;
            onSend?.Invoke(ref cancel);
            if (cancel)
                return;
            if (recipients.Count == 0)
                throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.", unchecked((int)0x80004005));

            var account = SendingAccount;
            Folder?.Remove(this);
            Sent = true;
            Saved = true;
            SentOn = ReceivedTime = DateTime.Now;
            // SenderName also gets the SMTP address, whereas in Outlook it is the sender's display
            // name.
            SenderEmailAddress = SenderName = account.SmtpAddress;
            sendUsingAccount = account;
            Properties.SetProperty(TransportHeadersTag, InternetHeaders());
            // The item stays in the Outbox only until the delivery below ends; Outlook leaves it
            // there until the transport has sent it.
            account.GetFolder(OlDefaultFolders.olFolderOutbox).Add(this);

            foreach (var addressee in recipients.List.Select(r => application.HostSession.FindAccount(r.Address)).Where(a => a != null).Distinct())
            {
                var copy = Copy();
                copy.recipients.List.RemoveAll(r => r.Type == (int)OlMailRecipientType.olBCC);
                copy.Properties.SetProperty(TransportHeadersTag, copy.InternetHeaders());
                copy.UnRead = true;
                addressee.Inbox.Add(copy);
            }

            Folder.Remove(this);
            account.GetFolder(OlDefaultFolders.olFolderSentMail).Add(this);
            if (Inspector != null)
            {
                RaiseClose();
                Inspector.CloseWindow();
            }
        }

        public MailItem Reply()
        {
            var response = Respond("RE: ", false, false);
            var cancel = false;
            onReply?.Invoke(response, ref cancel);
            return cancel ? null : response;
        }

        public MailItem ReplyAll()
        {
            var response = Respond("RE: ", true, false);
            var cancel = false;
            onReplyAll?.Invoke(response, ref cancel);
            return cancel ? null : response;
        }

        public MailItem Forward()
        {
            var response = Respond("FW: ", false, true);
            var cancel = false;
            onForward?.Invoke(response, ref cancel);
            return cancel ? null : response;
        }

        /// <summary>A new compose item from the account that received (or sent) this one, with the original quoted below.</summary>
        private HostMailItem Respond(string prefix, bool all, bool forward)
        {
            var response = application.CreateMail(Folder?.Account);
            var own = response.SendingAccount.SmtpAddress;
            if (!forward)
            {
                response.recipients.Add(Sent && Folder?.Kind == OlDefaultFolders.olFolderSentMail ? To : SenderEmailAddress, OlMailRecipientType.olTo);
                if (all)
                {
                    foreach (var r in recipients.List.Where(r => r.Type != (int)OlMailRecipientType.olBCC && !string.Equals(r.Address, own, StringComparison.OrdinalIgnoreCase)))
                        response.recipients.Add(r.Address, (OlMailRecipientType)r.Type);
                }
            }
            else
            {
                foreach (var a in attachments.List)
                    response.attachments.AddFile(a.PathName, a.FileName, a.DisplayName, a.Properties);
            }

            response.subject = prefix + Regex.Replace(subject, "^(RE|FW): ", "", RegexOptions.IgnoreCase);
            response.htmlBody = "<html><body><br><hr><p><b>From:</b> " + WebUtility.HtmlEncode(SenderEmailAddress) + "<br><b>Sent:</b> " + SentOn.ToString("f", CultureInfo.InvariantCulture)
                + "<br><b>To:</b> " + WebUtility.HtmlEncode(To) + "<br><b>Subject:</b> " + WebUtility.HtmlEncode(subject) + "</p>"
                + Regex.Replace(htmlBody, @"^.*?<body[^>]*>|</body>.*$", "", RegexOptions.IgnoreCase | RegexOptions.Singleline) + "</body></html>";
            return response;
        }

        /// <summary>The sending account: SendUsingAccount, else the account of the item's folder, else the profile's default account.</summary>
        public HostAccount SendingAccount => sendUsingAccount ?? Folder?.Account ?? application.HostSession.DefaultAccount;

        internal HostMailItem Copy()
        {
            var copy = new HostMailItem(application)
            {
                subject = subject, htmlBody = htmlBody, bodyFormat = bodyFormat, sendUsingAccount = sendUsingAccount, MessageClass = MessageClass,
                Sent = Sent, SentOn = SentOn, ReceivedTime = ReceivedTime, SenderName = SenderName, SenderEmailAddress = SenderEmailAddress, CreationTime = CreationTime,
            };
            foreach (var r in recipients.List)
                copy.recipients.Add(r.Address, (OlMailRecipientType)r.Type);
            foreach (var a in attachments.List)
                copy.attachments.AddFile(a.PathName, a.FileName, a.DisplayName, a.Properties);
            copy.Properties.CopyFrom(Properties);
            return copy;
        }

        private string InternetHeaders()
        {
            var headers = $"From: {SenderEmailAddress}\r\nTo: {To}\r\n" + (CC.Length > 0 ? $"Cc: {CC}\r\n" : "")
                + $"Subject: {subject}\r\nDate: {SentOn.ToUniversalTime():R}\r\n";
            foreach (var p in Properties.Values.Where(p => p.Key.StartsWith(InternetHeadersPrefix, StringComparison.OrdinalIgnoreCase)))
                headers += p.Key.Substring(InternetHeadersPrefix.Length) + ": " + Convert.ToString(p.Value, CultureInfo.InvariantCulture) + "\r\n";
            return headers;
        }

        /// <summary>Called by the folder that takes the item: gives it an EntryID, moves its files and writes it to disk.</summary>
        internal void StoreIn(HostFolder folder)
        {
            var oldFile = Folder == null ? null : Path.Combine(Folder.Directory, EntryID + ".xml");
            var oldDir = FilesDir;
            if (EntryID.Length == 0)
                EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant() + Guid.NewGuid().ToString("N").ToUpperInvariant();
            Folder = folder;
            if (oldFile != null)
                File.Delete(oldFile);
            foreach (var attachment in attachments.List)
                attachment.MoveTo(FilesDir);
            if (Directory.Exists(oldDir) && oldDir != FilesDir)
                Directory.Delete(oldDir, true);
            Persist();
        }

        internal void Persist()
        {
            if (Folder == null)
                return;
            ToXml().Save(Path.Combine(Folder.Directory, EntryID + ".xml"));
            Saved = true;
        }

        private XElement ToXml() => new XElement("mail",
            new XAttribute("entryId", EntryID), new XAttribute("messageClass", MessageClass), new XAttribute("sent", Sent), new XAttribute("unread", UnRead),
            new XAttribute("created", CreationTime.ToString("o")), new XAttribute("sentOn", SentOn.ToString("o")), new XAttribute("received", ReceivedTime.ToString("o")),
            new XAttribute("sender", SenderEmailAddress), new XAttribute("account", sendUsingAccount?.SmtpAddress ?? ""), new XAttribute("bodyFormat", bodyFormat),
            new XElement("subject", subject),
            recipients.List.Select(r => new XElement("recipient", new XAttribute("type", r.Type), new XAttribute("name", r.Name), r.Address)),
            attachments.List.Select(a => new XElement("attachment", new XAttribute("name", a.DisplayName), Path.GetFileName(a.PathName), a.Properties.ToXml())),
            Properties.ToXml(),
            new XElement("html", htmlBody));

        internal static HostMailItem Load(HostApplication application, HostFolder folder, string file)
        {
            var x = XElement.Load(file);
            var item = new HostMailItem(application)
            {
                EntryID = (string)x.Attribute("entryId"), MessageClass = (string)x.Attribute("messageClass"), Sent = (bool)x.Attribute("sent"), UnRead = (bool)x.Attribute("unread"),
                CreationTime = (DateTime)x.Attribute("created"), SentOn = (DateTime)x.Attribute("sentOn"), ReceivedTime = (DateTime)x.Attribute("received"),
                SenderEmailAddress = (string)x.Attribute("sender"), SenderName = (string)x.Attribute("sender"),
                sendUsingAccount = application.HostSession.FindAccount((string)x.Attribute("account")),
                bodyFormat = (OlBodyFormat)Enum.Parse(typeof(OlBodyFormat), (string)x.Attribute("bodyFormat")),
                subject = (string)x.Element("subject"), htmlBody = (string)x.Element("html"), Folder = folder, Saved = true,
            };
            foreach (var r in x.Elements("recipient"))
                item.recipients.List.Add(new HostRecipient((string)r.Attribute("name"), r.Value, (int)r.Attribute("type")));
            foreach (var a in x.Elements("attachment"))
            {
                var attachment = new HostAttachment(item, Path.Combine(item.FilesDir, a.Nodes().OfType<XText>().First().Value.Trim()), (string)a.Attribute("name"));
                attachment.Properties.Load(a.Element("properties"));
                item.attachments.List.Add(attachment);
            }
            item.Properties.Load(x.Element("properties"));
            return item;
        }

        internal static string HtmlToText(string html)
        {
            var text = Regex.Replace(html ?? "", @"<(style|script|head)[^>]*>.*?</\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\s*/?>|</p>|</div>|</tr>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", "");
            return WebUtility.HtmlDecode(Regex.Replace(text, @"[ \t]*\r?\n[ \t\r\n]*", "\r\n").Trim());
        }

        public override string ToString() => $"{subject} ({EntryID})";
    }

    /// <summary>Outlook's Recipients: the To/CC/BCC lines of an item are derived from this list.</summary>
    public sealed class HostRecipients : Recipients
    {
        private readonly HostMailItem item;

        internal HostRecipients(HostMailItem item)
        {
            this.item = item;
        }

        internal List<HostRecipient> List { get; } = new List<HostRecipient>();

        public int Count => List.Count;
        public Recipient this[object Index] => List[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();

        public Recipient Add(string Name) => Add(Name, OlMailRecipientType.olTo);

        internal HostRecipient Add(string name, OlMailRecipientType type)
        {
            var recipient = new HostRecipient(name, null, (int)type);
            List.Add(recipient);
            item.Changed(type.ToString().Substring(2));
            return recipient;
        }

        internal string Joined(OlMailRecipientType type) => string.Join("; ", List.Where(r => r.Type == (int)type).Select(r => r.Address));

        internal void Replace(OlMailRecipientType type, string line)
        {
            if (Joined(type) == string.Join("; ", Split(line)))
                return;
            List.RemoveAll(r => r.Type == (int)type);
            List.AddRange(Split(line).Select(a => new HostRecipient(a, null, (int)type)));
            item.Changed(type.ToString().Substring(2));
        }

        private static IEnumerable<string> Split(string line) => (line ?? "").Split(';', ',').Select(a => a.Trim()).Where(a => a.Length > 0);
    }

    public sealed class HostRecipient : Recipient
    {
        /// <summary>name may be "Display Name &lt;address&gt;" or a plain address.</summary>
        internal HostRecipient(string name, string address, int type)
        {
            Type = type;
            var match = Regex.Match(name ?? "", @"^\s*(.*?)\s*<([^>]+)>\s*$");
            Name = match.Success ? match.Groups[1].Value : name;
            Address = address ?? (match.Success ? match.Groups[2].Value : name);
        }

        public string Address { get; }
        public string Name { get; }

        public int Type { get; }
    }

    /// <summary>Outlook's Attachments (1-based): each attachment is a file copied into the item's folder on disk.</summary>
    public sealed class HostAttachments : Attachments
    {
        private readonly HostMailItem item;

        internal HostAttachments(HostMailItem item)
        {
            this.item = item;
        }

        internal List<HostAttachment> List { get; } = new List<HostAttachment>();

        public int Count => List.Count;
        public Attachment this[object Index] => List[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();

        /// <summary>Source is a file path; DisplayName defaults to the file name. Throws when a BeforeAttachmentAdd handler cancels.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            // Type and Position are ignored and Source must be a file path; Outlook also accepts
            // an Outlook item as Source and uses Type and Position.
            var path = Source as string ?? throw new COMException("Only files can be attached.", unchecked((int)0x80070057));
            if (!File.Exists(path))
                throw new COMException("Cannot find this file. Verify the path and file name are correct.", unchecked((int)0x80070002));
            var name = DisplayName as string ?? Path.GetFileName(path);
            var attachment = new HostAttachment(item, path, name);
            var cancel = false;
            item.RaiseAttachmentAdding(attachment, ref cancel);
            if (cancel)
                throw new COMException("The attachment was not added.", unchecked((int)0x80004004));
            AddFile(path, Path.GetFileName(path), name, null);
            item.Changed("Attachments");
            item.RaiseAttachmentAdded(List.Last());
            return List.Last();
        }

        /// <summary>Copies the file into the item's folder as "NNN_fileName" (FileName drops the 4-character prefix).</summary>
        internal void AddFile(string path, string fileName, string displayName, HostPropertyAccessor properties)
        {
            Directory.CreateDirectory(item.FilesDir);
            var stored = Path.Combine(item.FilesDir, $"{List.Count + 1:D3}_{fileName}");
            while (File.Exists(stored))
                stored = Path.Combine(item.FilesDir, Guid.NewGuid().ToString("N").Substring(0, 3) + "_" + fileName);
            File.Copy(path, stored);
            var attachment = new HostAttachment(item, stored, displayName);
            if (properties != null)
                attachment.Properties.CopyFrom(properties);
            List.Add(attachment);
        }

        public void Remove(int Index) => List[Index - 1].Delete();
    }

    public sealed class HostAttachment : Attachment
    {
        private readonly HostMailItem item;

        internal HostAttachment(HostMailItem item, string path, string displayName)
        {
            this.item = item;
            PathName = path;
            DisplayName = displayName;
        }

        public HostPropertyAccessor Properties { get; } = new HostPropertyAccessor();
        public bool IsHidden => Properties.Values.TryGetValue(HostMailItem.AttachmentHiddenTag, out var hidden) && Convert.ToBoolean(hidden);

        public string DisplayName { get; }
        public string FileName => Path.GetFileName(PathName).Substring(4);
        public string PathName { get; private set; }
        public int Index => item.AttachmentList.IndexOf(this) + 1;
        public int Size => File.Exists(PathName) ? (int)new FileInfo(PathName).Length : 0;
        /// <summary>
        /// Always olByValue here, whatever Type was passed to Add.
        /// </summary>
        public OlAttachmentType Type => OlAttachmentType.olByValue;
        /// <summary>
        /// Always null in this stub; Outlook returns the attachment's underlying MAPI object.
        /// </summary>
        public object MAPIOBJECT => null;
        public PropertyAccessor PropertyAccessor => Properties;

        public void SaveAsFile(string Path) => File.Copy(PathName, Path, true);

        public void Delete()
        {
            if (!item.AttachmentList.Remove(this))
                return;
            File.Delete(PathName);
            item.Changed("Attachments");
            item.RaiseAttachmentRemoved(this);
        }

        internal void MoveTo(string dir)
        {
            var target = System.IO.Path.Combine(dir, System.IO.Path.GetFileName(PathName));
            if (target == PathName || !File.Exists(PathName))
                return;
            Directory.CreateDirectory(dir);
            File.Move(PathName, target);
            PathName = target;
        }
    }

    /// <summary>Outlook's PropertyAccessor over the item's named properties (schema names as keys); a missing property throws as in Outlook.</summary>
    public sealed class HostPropertyAccessor : PropertyAccessor
    {
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>String property tags ending in 001E (ANSI) and 001F (Unicode) name the same property.</summary>
        private static string Key(string schemaName) => Regex.Replace(schemaName, "(/proptag/0x[0-9A-Fa-f]{4})001E$", "${1}001F");

        public object GetProperty(string SchemaName)
        {
            lock (Values)
                return Values.TryGetValue(Key(SchemaName), out var value) ? value
                    : throw new COMException($"The property \"{SchemaName}\" is unknown or cannot be found.", unchecked((int)0x8004010F));
        }

        public void SetProperty(string SchemaName, object Value)
        {
            lock (Values)
                Values[Key(SchemaName)] = Value;
        }

        public void DeleteProperty(string SchemaName)
        {
            lock (Values)
                Values.Remove(Key(SchemaName));
        }

        internal void CopyFrom(HostPropertyAccessor other)
        {
            foreach (var p in other.Values)
                Values[p.Key] = p.Value;
        }

        internal XElement ToXml() => new XElement("properties", Values.Select(p => new XElement("property",
            new XAttribute("name", p.Key), new XAttribute("type", p.Value.GetType().FullName),
            p.Value is byte[] bytes ? Convert.ToBase64String(bytes) : Convert.ToString(p.Value, CultureInfo.InvariantCulture))));

        internal void Load(XElement properties)
        {
            foreach (var p in properties?.Elements("property") ?? Enumerable.Empty<XElement>())
            {
                var type = System.Type.GetType((string)p.Attribute("type"));
                Values[(string)p.Attribute("name")] = type == typeof(byte[]) ? Convert.FromBase64String(p.Value) : Convert.ChangeType(p.Value, type, CultureInfo.InvariantCulture);
            }
        }
    }
}
