/*
 * Callbacks for uploads keyed by request id: link obtained, progress, then completion, for one
 * client.
 */
using ClientTypes;

namespace Outlook2016AddIn.Interfaces
{
    public interface IUploadListener
    {
        IClientKey Client { get;}
        void LinkObtained(int requestId, IResult<StealthLink> result);
        void Processing(int requestId, UploadProcessing processing);
        void Complete(int requestId, IResult result);
    }
}
