/*
 * Pane with a settable index, a Cancel event and a close-on-cancel flag.
 */
using System;

namespace ControlsLibrary.Interfaces
{
    public interface IIndexedPane : IBasePane, IPane, IDisposable
    {
        event EventHandler Cancel;

        int Index { get; set; }

        bool CloseOnCancel { get; }
    }
}
