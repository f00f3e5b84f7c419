// Stand-in for Outlook's Explorer and Inspector windows with their events, Selection and View (Microsoft.Office.Interop.Outlook).
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Explorer
    {
        MAPIFolder CurrentFolder { get; set; }
        dynamic CurrentView { get; }
        Selection Selection { get; }
    }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    public delegate void ExplorerEvents_10_ViewSwitchEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_BeforeItemPasteEventHandler(ref object ClipboardContent, MAPIFolder Target, ref bool Cancel);
    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);
    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();

    /// <summary>
    /// Lacks Activate, Deactivate, BeforeFolderSwitch and other events that Outlook's Explorer
    /// raises.
    /// </summary>
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_10_ViewSwitchEventHandler ViewSwitch;
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }

    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    public interface _Inspector
    {
        dynamic CurrentItem { get; }
        OlWindowState WindowState { get; set; }
        void Close(OlInspectorClose SaveMode);
    }

    /// <summary>
    /// Declares no events in this stub, unlike Outlook's Inspector, which also raises Activate,
    /// Deactivate, Close and other window events.
    /// </summary>
    public interface Inspector : _Inspector
    {
    }

    public interface Selection : IEnumerable
    {
        int Count { get; }
        dynamic this[object Index] { get; }
    }

    public interface _View
    {
        string Filter { get; set; }
        void Apply();
    }

    public interface View : _View
    {
    }
}
