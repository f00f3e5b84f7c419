// Stand-in for Microsoft.Office.Tools.CustomTaskPane / CustomTaskPaneCollection (VSTO runtime): the members the project calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// Lacks DockPositionRestrict and the DockPositionChanged event, which VSTO's CustomTaskPane
    /// has.
    /// </summary>
    public interface CustomTaskPane : IDisposable
    {
        UserControl Control { get; }
        string Title { get; }
        object Window { get; }
        bool Visible { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        MsoCTPDockPosition DockPosition { get; set; }
        event EventHandler VisibleChanged;
    }

    public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        int Count { get; }
        CustomTaskPane this[int index] { get; }
        CustomTaskPane Add(UserControl control, string title);
        CustomTaskPane Add(UserControl control, string title, object window);
        bool Remove(CustomTaskPane customTaskPane);
        void RemoveAt(int index);
        void BeginInit();
        void EndInit();
    }
}
