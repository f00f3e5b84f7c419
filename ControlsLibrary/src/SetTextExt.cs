/*
 * Sets a control's window text by sending WM_SETTEXT to its native handle, bypassing the
 * Control.Text property setter.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ControlsLibrary {
    public static class SetTextExt {
        private const uint WM_SETTEXT = 0x000C;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern int SendMessage(IntPtr hWnd, uint wMsg, IntPtr wParam, string lParam);

        public static void SetText(this Control target, string text) {
            SendMessage(target.Handle, WM_SETTEXT, IntPtr.Zero, text);
        }
    }
}
