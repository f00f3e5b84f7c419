using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ControlsLibrary;
using ControlsLibrary.Interfaces;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace Outlook2016AddIn.Utils
{
    /// <summary>
    /// Hosts the add-in's panes in Outlook's custom task panes (Globals.ThisAddIn.CustomTaskPanes).
    /// Every pane gets a new Index. A pane opened by ShowNextPane is chained to the pane it was
    /// opened from (IChainedPane.PrevIndex): that pane is hidden meanwhile and shown again when the
    /// next one closes. A hidden pane is disposed unless it holds itself alive (HoldHiddenAlive).
    /// </summary>
    internal class PaneManager
    {
        private int lastIndex;
        private bool hiding;

        // Not inlined: Mono's arm64 JIT fails (SIGSEGV) when this field read of the add-in (a MarshalByRefObject)
        // is inlined into the shared generic Create<T>.
        private static CustomTaskPaneCollection TaskPanes { [MethodImpl(MethodImplOptions.NoInlining)] get => Globals.ThisAddIn.CustomTaskPanes; }

        private static IEnumerable<IBasePane> Panes => TaskPanes.Select(p => p.Control).OfType<IBasePane>().Where(p => !p.IsDisposed).ToList();

        #region Show

        /// <summary>
        /// A bar docked at the top of the window; a new one for each call.
        /// </summary>
        internal T ShowBar<T>(object window) where T : UserControl, IBasePane, new()
        {
            var bar = Create<T>(window, MsoCTPDockPosition.msoCTPDockPositionTop);
            SetVisible(bar);
            return bar;
        }

        internal T ShowPane<T>(Action<IInitablePane> init, object window = null) where T : UserControl, IBasePane, new()
        {
            return Show<T>(window, p => init?.Invoke(p as IInitablePane));
        }

        internal T ShowPane<T, A>(A arg, object window = null) where T : UserControl, IBasePane, new()
        {
            return Show<T>(window, p => ((IInitablePane<A>)p).Init(arg));
        }

        internal T ShowPane<T, A1, A2>(A1 arg1, A2 arg2, object window = null) where T : UserControl, IBasePane, new()
        {
            return Show<T>(window, p => ((IInitablePane<A1, A2>)p).Init(arg1, arg2));
        }

        /// <summary>
        /// Opens the next pane of a chain in the window of the pane prevIndex and hides that pane.
        /// </summary>
        internal T ShowNextPane<T, A>(A arg, int prevIndex) where T : UserControl, IBasePane, new()
        {
            var prev = Find(prevIndex);
            var window = prev?.CustomTaskPane?.Window;
            Panes.OfType<T>().OfType<IChainedPane>().Where(p => p.PrevIndex == prevIndex).ToList().ForEach(ReleaseChain);

            var pane = Create<T>(window, MsoCTPDockPosition.msoCTPDockPositionRight);
            if (pane is IChainedPane chained)
            {
                chained.PrevIndex = prevIndex;
            }
            ((IInitablePane<A>)pane).Init(arg);
            SetVisible(pane);
            Hide(prev);
            return pane;
        }

        internal T ShowNextPane<T, A>(A arg, IIndexedPane prev) where T : UserControl, IBasePane, new()
        {
            return ShowNextPane<T, A>(arg, prev.Index);
        }

        /// <summary>
        /// Makes the pane visible and gives it the focus.
        /// </summary>
        internal void SetVisible(IBasePane pane, object window = null)
        {
            var taskPane = pane?.CustomTaskPane;
            if (taskPane == null || pane.IsDisposed)
            {
                return;
            }
            taskPane.Visible = true;
            pane.SetFocusDefault();
        }

        /// <summary>
        /// Replaces a pane of the same type in the window: the old one is closed with its chain.
        /// </summary>
        private T Show<T>(object window, Action<T> init) where T : UserControl, IBasePane, new()
        {
            var existing = SearchTaskPane<T>(window ?? (object)Globals.ThisAddIn.Application.ActiveWindow());
            if (existing != null)
            {
                ReleaseChain(existing);
            }
            var pane = Create<T>(window, MsoCTPDockPosition.msoCTPDockPositionRight);
            init(pane);
            SetVisible(pane);
            return pane;
        }

        private T Create<T>(object window, MsoCTPDockPosition position) where T : UserControl, IBasePane, new()
        {
            var pane = new T();
            if (pane is IScalable scalable)
            {
                scalable.ScaleFactor = CommonTypes.Middle(Globals.ThisAddIn.ScaleFactor);
            }
            if (pane is IIndexedPane indexed)
            {
                indexed.Index = ++lastIndex;
                indexed.Cancel += Pane_Cancel;
            }

            var taskPane = window == null
                ? TaskPanes.Add(pane, pane.Title)
                : TaskPanes.Add(pane, pane.Title, window);
            taskPane.DockPosition = position;
            if (position == MsoCTPDockPosition.msoCTPDockPositionTop)
            {
                taskPane.Height = pane.Height;
            }
            else
            {
                taskPane.Width = pane.Width;
            }
            pane.CustomTaskPane = taskPane;
            taskPane.VisibleChanged += (s, e) => TaskPane_VisibleChanged(pane);
            pane.Disposed += (s, e) => TaskPane_Remove(taskPane);
            return pane;
        }

        #endregion

        #region Search

        internal T SearchTaskPane<T>(object window = null) where T : class
        {
            return Panes.Where(p => window == null || Equals(p.CustomTaskPane?.Window, window)).OfType<T>().FirstOrDefault();
        }

        internal T SearchTaskPane<T>(Func<T, bool> condition) where T : class
        {
            return Panes.OfType<T>().FirstOrDefault(condition);
        }

        internal IEnumerable<T> GetControlsOfType<T>()
        {
            return TaskPanes.Select(p => p.Control).OfType<T>().ToList();
        }

        private IIndexedPane Find(int index)
        {
            return Panes.OfType<IIndexedPane>().FirstOrDefault(p => p.Index == index);
        }

        private IEnumerable<IChainedPane> GetChilds(IBasePane pane)
        {
            return pane is IIndexedPane indexed
                ? Panes.OfType<IChainedPane>().Where(p => p.PrevIndex == indexed.Index && p != pane).ToList()
                : Enumerable.Empty<IChainedPane>();
        }

        #endregion

        #region Close

        /// <summary>
        /// Hides a pane that holds itself alive; any other pane is closed with the panes opened
        /// from it, and the pane it was opened from is shown again.
        /// </summary>
        internal void ClosePane(IBasePane pane)
        {
            if (pane == null || pane.IsDisposed)
            {
                return;
            }
            if (pane.HoldHiddenAlive)
            {
                Hide(pane);
                return;
            }
            var prev = (pane as IChainedPane)?.PrevIndex;
            ReleaseChain(pane);
            if (prev.HasValue)
            {
                SetVisible(Find(prev.Value));
            }
        }

        internal void ClosePane(int index)
        {
            ClosePane(Find(index));
        }

        /// <summary>
        /// Closes the panes opened from this one and shows the pane it was opened from; the pane
        /// itself is left to the caller.
        /// </summary>
        internal void CloseChain(IIndexedPane pane)
        {
            CloseChilds(pane);
            if (pane is IChainedPane chained)
            {
                SetVisible(Find(chained.PrevIndex));
            }
        }

        internal void CloseChilds(IBasePane pane)
        {
            foreach (var child in GetChilds(pane))
            {
                ReleaseChain(child);
            }
        }

        /// <summary>
        /// Takes the pane index out of its chain: the panes opened from it are chained to the pane
        /// it was opened from, and it is closed without showing that one.
        /// </summary>
        internal void RemoveSingleChain(int index)
        {
            var pane = Find(index);
            if (pane == null)
            {
                return;
            }
            var prev = (pane as IChainedPane)?.PrevIndex ?? 0;
            foreach (var child in GetChilds(pane))
            {
                child.PrevIndex = prev;
            }
            ReleaseBasePane(pane);
        }

        internal void CloseWindowPanes(object window)
        {
            Panes.Where(p => Equals(p.CustomTaskPane?.Window, window)).ToList().ForEach(ReleaseBasePane);
        }

        internal void CloseCustomPane<T>(T pane) where T : IBasePane
        {
            ReleaseBasePane(pane);
        }

        /// <summary>
        /// Removes the pane's task pane and disposes the pane.
        /// </summary>
        internal void ReleaseBasePane(IBasePane pane)
        {
            if (pane == null)
            {
                return;
            }
            var taskPane = pane.CustomTaskPane;
            if (!pane.IsDisposed)
            {
                pane.Dispose();
            }
            TaskPane_Remove(taskPane);
        }

        private void ReleaseChain(IBasePane pane)
        {
            CloseChilds(pane);
            ReleaseBasePane(pane);
        }

        private void Hide(IBasePane pane)
        {
            var taskPane = pane?.CustomTaskPane;
            if (taskPane == null || !taskPane.Visible)
            {
                return;
            }
            hiding = true;
            try
            {
                taskPane.Visible = false;
            }
            finally
            {
                hiding = false;
            }
        }

        #endregion

        #region Handlers

        private void Pane_Cancel(object sender, EventArgs e)
        {
            if (sender is IIndexedPane pane && pane.CloseOnCancel)
            {
                ClosePane(pane);
            }
        }

        /// <summary>
        /// A pane the user closed in Outlook is closed here as well.
        /// </summary>
        private void TaskPane_VisibleChanged(IBasePane pane)
        {
            if (!hiding && !pane.IsDisposed && !pane.CustomTaskPane.Visible && !pane.HoldHiddenAlive)
            {
                ClosePane(pane);
            }
        }

        private static void TaskPane_Remove(CustomTaskPane taskPane)
        {
            if (taskPane != null && TaskPanes.Contains(taskPane))
            {
                TaskPanes.Remove(taskPane);
            }
        }

        #endregion
    }
}
