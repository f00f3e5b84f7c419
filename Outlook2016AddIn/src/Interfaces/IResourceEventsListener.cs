/*
 * Download listener that also hears of hidden-state changes and warnings for a mail, keyed by its
 * entry id.
 */
using ClientTypes;

namespace Outlook2016AddIn.Interfaces
{
    public interface IResourceEventsListener : IDownloadListener
    {
        void UpdateHiddenState(string mailEntryId, bool hidden);
        void ShowWarning(string mailEntryId, string message);
    }
}
