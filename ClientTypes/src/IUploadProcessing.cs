/*
 * Read-only view of an upload's state, its rate and its obtained link.
 */
namespace ClientTypes
{
    public interface IUploadProcessing
    {
        StealthLink ObtainedLink { get; }
        UploadStateEnum State { get; }
        float Rate { get; }
    }
}
