/*
 * Shared paste interception for the paste-aware controls. For a WM_PASTE with a handler attached,
 * TryPaste reads the clipboard text, raises the handler with the control as sender, and returns
 * true so the caller skips base message processing.
 */
using System;
using System.Windows.Forms;

namespace ControlsLibrary.ControlsWithPaste
{
    internal static class ControlWithPasteExt
    {
        public const int WM_PASTE = 0x0302;

        public static bool TryPaste(this IControlWithPaste control, EventHandler<ClipboardEventArgs> pasteHandler, Message m)
        {
            if (control == null)
                throw new NullReferenceException();

            // With no subscribers it returns false, and the control's default paste runs.
            if (m.Msg == WM_PASTE && pasteHandler != null)
            {
                // Это сообщение о событии вставки

                string pasteText = Clipboard.GetText();
                var args = new ClipboardEventArgs(pasteText);
                pasteHandler(control, args);
                return true;
            }
            
            return false;
        }
    }
}
