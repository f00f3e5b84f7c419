/*
 * Internal contract for controls that raise a paste event carrying ClipboardEventArgs.
 */
using System;

namespace ControlsLibrary.ControlsWithPaste
{
    internal interface IControlWithPaste
    {
        event EventHandler<ClipboardEventArgs> PasteEvent;
    }
}
