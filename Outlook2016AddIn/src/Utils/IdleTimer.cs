/*
 * Measures how long the user has been idle and signals when that reaches Range. A one-second
 * WinForms timer, started by StartIdleWaiting, compares the idle time with Range on each tick. The
 * expired flag resets when input returns. The message filter stamps the time of each keyboard or
 * mouse message for the fallback measure. Dispose stops the timer and removes the filter.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Outlook2016AddIn.Utils
{
    /// <summary>
    /// Raises TimoutExpired once the user has given no keyboard or mouse input for Range; it raises
    /// it again only after new input. The idle time comes from user32 GetLastInputInfo, or, where
    /// that does not exist (Mono), from the input messages of this process.
    /// </summary>
    internal sealed class IdleTimer : IDisposable, IMessageFilter
    {
        /// <summary>
        /// Static, so once the native call proves missing, every instance uses the fallback.
        /// </summary>
        private static bool nativeIdleTime = true;

        private readonly Timer timer = new Timer { Interval = 1000 };
        /// <summary>
        /// Reset by StartIdleWaiting, so the fallback counts from the start of waiting rather than
        /// from construction.
        /// </summary>
        private DateTime lastInput = DateTime.UtcNow;
        private bool expired;

        public event EventHandler TimoutExpired;

        public TimeSpan Range { get; private set; }

        public void StartIdleWaiting(TimeSpan range)
        {
            Range = range;
            lastInput = DateTime.UtcNow;
            Application.AddMessageFilter(this);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Tick -= Timer_Tick;
            timer.Dispose();
            Application.RemoveMessageFilter(this);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (GetIdleTime() < Range)
            {
                // With a Range of 30 minutes, the first tick at 30 or more idle minutes raises the
                // event. Later ticks do nothing until the idle time drops below Range again.
                expired = false;
            }
            else if (!expired)
            {
                expired = true;
                TimoutExpired?.Invoke(this, EventArgs.Empty);
            }
        }

        private TimeSpan GetIdleTime()
        {
            if (nativeIdleTime)
            {
                try
                {
                    var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
                    if (GetLastInputInfo(ref info))
                    {
                        // Both counts are 32-bit milliseconds since boot, and the unsigned
                        // subtraction stays correct after the count wraps. For example, 5 −
                        // 4294967290 gives 11.
                        return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.dwTime));
                    }
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                    nativeIdleTime = false;
                }
            }
            return DateTime.UtcNow - lastInput;
        }

        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            // WM_KEYFIRST..WM_KEYLAST and WM_MOUSEFIRST..WM_MOUSEWHEEL
            if ((m.Msg >= 0x0100 && m.Msg <= 0x0109) || (m.Msg >= 0x0200 && m.Msg <= 0x020E))
            {
                lastInput = DateTime.UtcNow;
            }
            // Returning false lets every message continue to its window, so the filter only
            // observes.
            return false;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    }
}
