/*
 * Callbacks for one download, keyed by resource: a start, progress steps, then completion with the
 * content result.
 */
using ClientTypes;

namespace Outlook2016AddIn.Interfaces
{
    public interface IDownloadListener
    {
        void Start(ResourceKey key);
        void Processing(ResourceKey key, DownloadProcessing processing);
        void Complete(ResourceKey key, IResult<ICryptocontent> result);
    }
}
