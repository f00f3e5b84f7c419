using System;
using System.Runtime.InteropServices;

namespace Outlook2016AddIn.Utils.WindowsAPI
{
    /// <summary>
    /// Values of user32 SetWindowDisplayAffinity: Monitor keeps the window's content out of screen
    /// captures.
    /// </summary>
    public enum DisplayAffinity : uint
    {
        None = 0,
        Monitor = 1
    }

    internal static class WindowsAPI
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowDisplayAffinity(IntPtr hWnd, DisplayAffinity dwAffinity);

        /// <summary>
        /// False when the window has no handle or the system has no display affinity (e.g. Mono).
        /// </summary>
        internal static bool UpdateWindowDisplayAffinity(IntPtr hWnd, DisplayAffinity affinity)
        {
            try
            {
                return hWnd != IntPtr.Zero && SetWindowDisplayAffinity(hWnd, affinity);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }

        internal static void ReleaseWindowDisplayAffinity(IntPtr hWnd)
        {
            UpdateWindowDisplayAffinity(hWnd, DisplayAffinity.None);
        }
    }
}
