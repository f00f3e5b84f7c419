/*
 * Contract for the header of a shown mail: subject, date, sender, recipient lists and theme. It
 * also raises reply, reply-all, forward, forward-as-attachment and meeting actions as events.
 * ResetData and ClearRecipients empty it, and AddRecipient files each address under To, Cc or Bcc
 * by its type.
 */
using ClientTypes;
using ControlsLibrary.Controls;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Outlook2016AddIn.Interfaces
{
    interface IMailHeaderControl
    {
        ThemeEnum Theme { get; set; }
        DateTime CreationDate { get; set; }
        string Subject { get; set; }
        string SenderName { get; set; }
        EmailAddress SenderAddress { get; set; }
        Image SenderImage { get; set; }
        /// <summary>
        /// The size the control wants for SenderImage, so a caller can scale the picture before
        /// setting it.
        /// </summary>
        Size PreferredSenderImageSize { get; }
        IEnumerable<EmailAddress> ToRecipients { get; }
        IEnumerable<EmailAddress> CcRecipients { get; }
        IEnumerable<EmailAddress> BccRecipients { get; }

        event EventHandler Reply;
        event EventHandler ReplyAll;
        event EventHandler Forward;
        event EventHandler Meeting;

        event EventHandler ForwardAsAttachment;
        void CustomDesigner();

        void ResetData();

        bool AddRecipient(OlMailRecipientType type, EmailAddress recipient);

        void ClearRecipients();

        void OnThemeChanged();
    }
}
