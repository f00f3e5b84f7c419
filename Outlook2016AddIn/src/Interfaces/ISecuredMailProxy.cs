/*
 * Wraps a mail item as a parser that also gives subject, sender, sent date and crypto mode, with
 * CryptoModeChanged raised on mode changes. Attachments can be added as files or resources, and
 * removed as proxies or resources.
 */
using ClientTypes;
using Outlook2016AddIn.Utils;
using System;

namespace Outlook2016AddIn.Interfaces
{
    interface ISecuredMailProxy : IMailItemParser, IDisposable
    {
        event EventHandler CryptoModeChanged;
        string Subject { get; }
        SecureModeEnum CryptoMode { get; set; }
        EmailAddress SenderAddress { get; }
        DateTime SentDate { get; }
        void SetSenderDirty();
        bool TryAddAttachment(string file);
        bool TryAddAttachment(RdResource resource);
        void RemoveAttachment(IComposingAttachmentProxy attachment);
        void RemoveAttachment(RdResource resource);
    }
}
