/*
 * Subscribes and unsubscribes, as a pair, the wrapper's handlers for the seven explorer events,
 * and keeps the explorer in the wrapper's field while they are attached.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Outlook2016AddIn.OutlookWrappers
{
    internal partial class ExplorerWrapper
    {
        /// <summary>
        /// Keeps the explorer and subscribes the handlers of its events.
        /// </summary>
        private void AttachExplorer(Outlook.Explorer explorer)
        {
            this.explorer = explorer;
            // Close is subscribed through ExplorerEvents_10_Event, because Explorer also has a
            // Close method with the same name.
            explorer.SelectionChange += Explorer_SelectionChange;
            explorer.FolderSwitch += Explorer_FolderSwitch;
            explorer.ViewSwitch += Explorer_ViewSwitch;
            explorer.BeforeItemPaste += Explorer_BeforeItemPaste;
            explorer.InlineResponse += Explorer_InlineResponse;
            explorer.InlineResponseClose += Explorer_InlineResponseClose;
            ((Outlook.ExplorerEvents_10_Event)explorer).Close += Explorer_Close;
        }

        /// <summary>
        /// Unsubscribes what AttachExplorer subscribed and lets the explorer go.
        /// </summary>
        private void DetachExplorer(Outlook.Explorer explorer)
        {
            // A null explorer is ignored, so this can be called when nothing was attached.
            if (explorer == null)
            {
                return;
            }
            explorer.SelectionChange -= Explorer_SelectionChange;
            explorer.FolderSwitch -= Explorer_FolderSwitch;
            explorer.ViewSwitch -= Explorer_ViewSwitch;
            explorer.BeforeItemPaste -= Explorer_BeforeItemPaste;
            explorer.InlineResponse -= Explorer_InlineResponse;
            explorer.InlineResponseClose -= Explorer_InlineResponseClose;
            ((Outlook.ExplorerEvents_10_Event)explorer).Close -= Explorer_Close;
            // AttachExplorer overwrites this field without detaching, so a previous explorer has
            // to be detached first or its handlers stay subscribed.
            this.explorer = null;
        }
    }
}
