// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Application, its events, Explorers and Inspectors.
// Members are those the add-in calls; the plain classes in Host/ implement them.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        string Name { get; }
        string Version { get; }
        string ProductCode { get; }
        NameSpace Session { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        LanguageSettings LanguageSettings { get; }
        Explorer ActiveExplorer();
        dynamic ActiveWindow();
    }

    public delegate void ApplicationEvents_11_ItemLoadEventHandler(object Item);
    public delegate void ApplicationEvents_11_QuitEventHandler();

    /// <summary>
    /// Only ItemLoad and Quit are declared here, unlike Outlook's ApplicationEvents_11 interface,
    /// which also raises ItemSend, NewMail, Startup and other application events.
    /// </summary>
    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemLoadEventHandler ItemLoad;
        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    public interface Application : _Application, ApplicationEvents_11_Event
    {
    }

    public interface _Explorers : IEnumerable
    {
        int Count { get; }
        Explorer this[object Index] { get; }
    }

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    public interface ExplorersEvents_Event
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    public interface Explorers : _Explorers, ExplorersEvents_Event
    {
    }

    public interface _Inspectors : IEnumerable
    {
        int Count { get; }
        Inspector this[object Index] { get; }
    }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspectors : _Inspectors, InspectorsEvents_Event
    {
    }
}
