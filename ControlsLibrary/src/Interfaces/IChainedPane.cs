/*
 * An indexed pane that also carries a settable previous index.
 */
using System;

namespace ControlsLibrary.Interfaces
{
    public interface IChainedPane : IIndexedPane, IBasePane, IPane, IDisposable
    {
        int PrevIndex { get; set; }
    }
}
