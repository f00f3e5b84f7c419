/*
 * Runs an action once after a delay, with at most one pending per window handle. Start cancels any
 * action waiting on the control's handle, schedules a new one, and returns whether one was
 * cancelled. Each invoker registers itself in a shared dictionary keyed by handle and starts a
 * Windows Forms timer. The first tick removes the entry, disposes the timer and runs the action
 * only if the control is still reachable and not disposed.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace ControlsLibrary.Utils
{
    using System;
    using System.Windows.Forms;

    internal class DeferredInvoker
    {
        private static readonly ConcurrentDictionary<IntPtr, DeferredInvoker> waitingActions = new ConcurrentDictionary<IntPtr, DeferredInvoker>();

        private readonly WeakReference<Control> controlPtr;
        private readonly IntPtr handle;
        private readonly Action action;
        private readonly Timer timer;

        internal static bool Start(IContainer components, Control control, Action action, int interval)
        {
            bool result = Cancel(control.Handle);
            new DeferredInvoker(components, control, action, interval);
            return result;
        }

        internal static bool Cancel(IntPtr handle)
        {
            DeferredInvoker value;
            if (waitingActions.TryRemove(handle, out value))
            {
                value.timer.Stop();
                return true;
            }
            return false;
        }

        private DeferredInvoker(IContainer components, Control control, Action action, int interval)
        {
            this.controlPtr = new WeakReference<Control>(control);
            this.handle = control.Handle;
            this.action = action;
            // A non-positive interval becomes 10 ms.
            if (interval <= 0) interval = 10;
            this.timer = components != null ? new Timer(components) { Interval = interval } : new Timer { Interval = interval };
            this.timer.Tick += this.FlowShowingText_TimerCallback;
            waitingActions.AddOrUpdate(this.handle, this, (key, val) => this);
            this.timer.Start();
        }

        private void FlowShowingText_TimerCallback(object sender, EventArgs e)
        {
            DeferredInvoker value;
            // Removing the entry first means a cancelled invoker or a repeated tick does nothing.
            if (waitingActions.TryRemove(this.handle, out value))
            {
                value.timer.Dispose();
                Control control;
                if (this.controlPtr.TryGetTarget(out control) && !control.IsDisposed) value.action.Invoke();
            }
        }
    }
}
