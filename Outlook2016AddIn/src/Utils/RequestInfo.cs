/*
 * Describes a reply or forward: its type, subject, recipients and the id, sender and link of the
 * original message. The extensions test whether it is a forward and build a ResourceKey for the
 * original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ControlsLibrary;

namespace Outlook2016AddIn.Utils
{
    class ResponceInfo
    {
        public ResponceTypeEnum Type { get; set; }

        /// <summary>
        /// The sender is the address of the first recipient whose type equals Outlook's
        /// olOriginator value.
        /// </summary>
        public ClientTypes.EmailAddress Sender => Recipients.FirstOrDefault(r => r.Type == (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olOriginator).Address;

        public string Subject { get; internal set; }

        public string OriginalId { get; set; }

        public ClientTypes.EmailAddress OriginalSender { get; internal set; }

        public ClientTypes.StealthLink OriginalLink { get; internal set; }

        public List<RecipientInfo> Recipients { get; } = new List<RecipientInfo>();
    }




    internal static class ResponceExt
    {
        internal static bool CheckForward(this ResponceInfo responce)
        {
            return responce.Type == ResponceTypeEnum.Forward;
        }

        internal static ClientTypes.ResourceKey GetOriginalKey(this ResponceInfo responce)
        {
            string serviceId = responce.OriginalLink.GetServiceId();
            // The client part of the key comes from Sender, not OriginalSender, combined with the
            // service id taken from the original link.
            return new ClientTypes.ResourceKey(ClientTypes.ClientKeyExt.Create(responce.Sender, serviceId), responce.OriginalLink);
        }
    }
}
