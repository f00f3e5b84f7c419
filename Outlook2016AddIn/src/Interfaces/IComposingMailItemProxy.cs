/*
 * Composing-side view of a mail item: cached parsed resources, attachment proxies, and parsing of
 * resources and recipients.
 */
using System.Collections.Generic;
using ClientTypes;
using ControlsLibrary;

using Outlook2016AddIn.Providers;
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.Interfaces
{
    internal interface IComposingMailItemProxy
    {
        IEnumerable<RdResource> Resources { get; }
        IEnumerable<IComposingAttachmentProxy> GetAttachments();

        IEnumerable<RdResource> ParseResources();
        IEnumerable<RecipientInfo> ParseRecipients();
    }
}
