/*
 * Contract for a disposable previewer that takes an ICryptocontent and returns a bool.
 */
using ClientTypes;
using System;

namespace ControlsLibrary.Previewers
{
    public interface IPreviewer : IDisposable
    {
        bool Preview(ICryptocontent cryptocontent);
    }
}
