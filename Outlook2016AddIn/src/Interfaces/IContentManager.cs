/*
 * Extends IContent into a disposable manager that parses secured content, either for one key or
 * for all keys. Results and progress arrive through the download, processing and resource-status
 * events. The Is* flags and HiddenContentTotalRate report how far it has got, and CancelProcessing
 * stops a run.
 */
using ClientTypes;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;



namespace Outlook2016AddIn.Interfaces
{
    public interface IContentManager : IContent, IDisposable
    {
        event EventHandler<EventArgs<ICryptocontent>> ContentDownloadComplete;
        event EventHandler<EventArgs<RdResource>> ResourceDownloadComplete;
        event EventHandler ContentProcessing;
        event EventHandler<EventArgs<StealthLink, ResourceStatusInfo>> ResourceStatusUpdate;
        ResourceKey ResourceKey { get; }
        void StartParceContent(string key);
        void StartParceContents();
        ICryptocontent GetBodyContent();
        ICryptocontent Cryptocontent { get; }
        float HiddenContentTotalRate { get; }
        IEnumerable<RdResource> GetResources();
        bool IsComplete { get; }
        bool IsCompleteHiddens { get; }
        bool IsProcessing { get; }
        void CancelProcessing();
    }
}
