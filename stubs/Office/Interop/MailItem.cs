// Stand-in for Outlook's MailItem with its item events, Recipients, Attachments and PropertyAccessor (Microsoft.Office.Interop.Outlook).
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _MailItem
    {
        OlObjectClass Class { get; }
        string EntryID { get; }
        dynamic Parent { get; }
        NameSpace Session { get; }
        string Subject { get; set; }
        string To { get; set; }
        string CC { get; set; }
        string BCC { get; set; }
        /// <summary>
        /// Body and BodyFormat are read-only here, while Outlook lets an add-in set both on a
        /// MailItem.
        /// </summary>
        string Body { get; }
        string HTMLBody { get; set; }
        OlBodyFormat BodyFormat { get; }
        string SenderName { get; }
        string SenderEmailAddress { get; }
        Account SendUsingAccount { get; set; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        PropertyAccessor PropertyAccessor { get; }
        DateTime CreationTime { get; }
        DateTime SentOn { get; }
        bool Sent { get; }
        bool Saved { get; }
        Inspector GetInspector { get; }
        void Display([Optional] object Modal);
        void Send();
        void Save();
        void SaveAs(string Path, [Optional] object Type);
        void Close(OlInspectorClose SaveMode);
        MailItem Reply();
        MailItem ReplyAll();
        MailItem Forward();
    }

    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_AfterWriteEventHandler();
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);
    public delegate void ItemEvents_10_BeforeAutoSaveEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_AttachmentRemoveEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_BeforeAttachmentAddEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_ReplyEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_ReplyAllEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_ForwardEventHandler(object Forward, ref bool Cancel);

    /// <summary>
    /// Declares only these events, unlike Outlook's item events, which also include Open, Read,
    /// Unload, BeforeDelete and others.
    /// </summary>
    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_SendEventHandler Send;
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_AfterWriteEventHandler AfterWrite;
        event ItemEvents_10_CloseEventHandler Close;
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
        event ItemEvents_10_BeforeAutoSaveEventHandler BeforeAutoSave;
        event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;
        event ItemEvents_10_BeforeAttachmentAddEventHandler BeforeAttachmentAdd;
        event ItemEvents_10_ReplyEventHandler Reply;
        event ItemEvents_10_ReplyAllEventHandler ReplyAll;
        event ItemEvents_10_ForwardEventHandler Forward;
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event
    {
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[object Index] { get; }
        Recipient Add(string Name);
    }

    /// <summary>
    /// Lacks Resolve, Resolved and AddressEntry, which Outlook's Recipient provides.
    /// </summary>
    public interface Recipient
    {
        string Address { get; }
        string Name { get; }
        /// <summary>
        /// Read-only here, while Outlook's Recipient.Type can be set, for example to move a
        /// recipient to the CC line.
        /// </summary>
        int Type { get; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        Attachment this[object Index] { get; }
        Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
        void Remove(int Index);
    }

    public interface Attachment
    {
        string DisplayName { get; }
        string FileName { get; }
        string PathName { get; }
        int Index { get; }
        int Size { get; }
        OlAttachmentType Type { get; }
        object MAPIOBJECT { get; }
        PropertyAccessor PropertyAccessor { get; }
        void SaveAsFile(string Path);
        void Delete();
    }

    public interface _PropertyAccessor
    {
        object GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
        void DeleteProperty(string SchemaName);
    }

    public interface PropertyAccessor : _PropertyAccessor
    {
    }

    public interface MAPIFolder
    {
        string Name { get; }
        string EntryID { get; }
        string FolderPath { get; }
        dynamic Parent { get; }
        Store Store { get; }
    }

    public interface Folder : MAPIFolder
    {
    }

    /// <summary>An account's store; its display name is the account's address.</summary>
    public interface _Store
    {
        string DisplayName { get; }
        MAPIFolder GetRootFolder();
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface Store : _Store
    {
    }

    public interface _FormRegion
    {
        dynamic Item { get; }
    }

    public interface FormRegion : _FormRegion
    {
    }
}
