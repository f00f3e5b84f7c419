/*
 * Pane contract that adds a title, a settable CustomTaskPane, a disposed flag and default focus.
 */
using System;
using Microsoft.Office.Tools;

namespace ControlsLibrary.Interfaces
{
    public interface IBasePane : IPane, IDisposable
    {
        string Title { get; }

        CustomTaskPane CustomTaskPane { get; set; }

        bool HoldHiddenAlive { get; }

        bool IsDisposed { get; }

        void SetFocusDefault();
    }
}
