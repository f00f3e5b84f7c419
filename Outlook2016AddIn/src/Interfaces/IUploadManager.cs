/*
 * Uploads resources for a set of addresses under given restrictions, with an optional delayed
 * recall time. Start returns a result, Processing and Complete report progress and links, and
 * UploadingRate tells how far it has got.
 */
using ClientTypes;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;

namespace Outlook2016AddIn.Interfaces
{
    public interface IUploadManager : IDisposable
    {
        event EventHandler<EventArgs<RdResource, UploadProcessing>> Processing;
        event EventHandler<EventArgs<IResult<StealthLink>>> Complete;

        IClientKey Client { get; }
        float UploadingRate { get; }

        IResult Start(IEnumerable<EmailAddress> addresses, RestrictionsEnum restrictions, IEnumerable<RdResource> resources, DateTime? recallDelayed);
        void Stop();
    }
}
