/*
 * Reads a mail item into its resources, recipients and attachment proxies; SetRecipientsDirty
 * marks the recipient list stale.
 */
using ControlsLibrary;
using Outlook2016AddIn.Utils;
using System.Collections.Generic;

namespace Outlook2016AddIn.Interfaces
{
    interface IMailItemParser
    {

        IEnumerable<RdResource> Resources { get; }
        IEnumerable<RecipientInfo> Recipients { get; }
        IEnumerable<IComposingAttachmentProxy> GetAttachments();

        IEnumerable<RdResource> ParseResources();
        void SetRecipientsDirty();
    }
}
