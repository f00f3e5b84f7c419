/*
 * Reads a control's window text straight from its native window through Win32 messages, first
 * asking for the length, then copying into a buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace ControlsLibrary {
    public static class GetTextExt {
        private const uint WM_GETTEXT = 0x000D;
        private const uint WM_GETTEXTLENGTH = 0x000E;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
            private static extern
        IntPtr SendMessage(IntPtr hWnd, uint Msg,
                           IntPtr wParam, [Out] StringBuilder lParam);

        public static string GetText(this Control target) {
            var wndTextLength = (int)SendMessage(target.Handle, WM_GETTEXTLENGTH, IntPtr.Zero, null);
            if (wndTextLength == 0)
                return string.Empty;

            // The extra slot holds the terminating null; the capacity is sent as the maximum
            // number of characters to copy.
            var sbTarget = new StringBuilder(wndTextLength + 1);
            SendMessage(target.Handle, WM_GETTEXT, (IntPtr)sbTarget.Capacity, sbTarget);
            return sbTarget.ToString();
        }
    }
}
