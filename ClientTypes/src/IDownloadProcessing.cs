/*
 * Read-only view of a download's current state and its rate.
 */
namespace ClientTypes
{
    public interface IDownloadProcessing
    {
        DownloadStateEnum State { get; }
        float Rate { get; }
    }
}
