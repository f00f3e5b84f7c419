/*
 * Contract for a pane controller that holds a mail's recipients and pages through delivery records
 * per address. It is initialised with a content manager, recipient list and date, and raises error
 * and per-address update events.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using DeliveryInfos = ControlsLibrary.DeliveryInfos;


namespace Outlook2016AddIn.Controllers
{
    interface IDeliveryInfoController : IInitablePane<IContentManager, IEnumerable<RecipientInfo>, DateTime>, IDeliveryInfosListener, IDisposable
    {
        event EventHandler<ClientTypes.IResult> OnError;
        event EventHandler<EventArgs<EmailAddress, SeekOrigin>> InfosUpdated;
        List<RecipientInfo> Recipients { get; }
        int ExistCount(EmailAddress address);
        IEnumerable<DeliveryInfos> LoadAll();
        /// <summary>
        /// Skips skipCount records for the address, then loads loadCount of them; loadCount is -1
        /// when omitted.
        /// </summary>
        IEnumerable<DeliveryInfos> Load(EmailAddress address, int skipCount, int loadCount = -1);
    }
}
