/*
 * Replaces the reading-pane view of a mail item with a secure-mail form region. The region holds a
 * security bar and a mail viewer, scaled on load. When the region shows, InitViewController first
 * looks up an existing EmailViewController for the active window and item. If one exists, it
 * reattaches that controller to this region's controls; otherwise it creates a new one. It then
 * refreshes the content and registers the region with the add-in. ReleaseControls, reached from
 * closing or disposing, removes and disposes the controller. SearchByExplorer lets callers match
 * the region to an explorer window.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using NLog;
using Outlook2016AddIn.Controllers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Utils;
using System;
using System.ComponentModel;

namespace Outlook2016AddIn
{
    [ToolboxItem(false)]
    partial class SMReadingPane : FormRegionBase
    {
        /// <summary>
        /// Also read by the nested factory's logger, so region and factory loggers share one
        /// running suffix.
        /// </summary>
        private static int counter;
        private ClientTypes.ILogger logger;
        private EmailViewController mailViewController;

        private ClientTypes.ILogger Logger
        {
            get { return logger ?? (logger = new LoggerWrap(LogManager.GetLogger(String.Format("ReadPane_{0}", counter++)))); }
        }

        private void SMReadingPane_FormRegionShowing(object sender, System.EventArgs e)
        {
            using(Logger.EnterFunction("FormRegionShowing"))
            using (CodeDurationCalc.CreateOperationCalc("ReadPane_Showing"))
            {
                try
                {
                    // Exceptions are logged and not rethrown; the pane stays visible even if no
                    // controller was set up.
                    InitViewController();
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex.ToString());
                }
            }
        }

        private void SMReadingPane_FormRegionClosed(object sender, System.EventArgs e)
        {
            using(Logger.EnterFunction("FormRegionClosed"))
                ReleaseControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var factor = Globals.ThisAddIn.ScaleFactor;

            // The average of the horizontal and vertical factors gives one factor for both
            // controls.
            var fontfactor = (factor.X + factor.Y) / 2;
            securityBar.ScaleFactor = fontfactor;
            mailViewer.ScaleFactor = fontfactor;

            mailViewer.InitMailItem((MailItem)OutlookItem);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Null until InitializeComponent assigns the fields; earlier resizes skip the layout
            // step.
            if (securityBar != null && mailViewer != null)
                mailViewer.Top = securityBar.PreferredHeight;
        }

        private void InitViewController()
        {
            if (mailViewController != null)
                throw new ArgumentException(@"'mailViewController' must be empty", nameof(mailViewController));


            var mailItem = (MailItem)OutlookItem;
            // Dynamic because the active window may be an Explorer or an Inspector.
            dynamic window = Globals.ThisAddIn.Application.ActiveWindow(); // Explorer or Inspector
            if (window != null)
                mailViewController = EmailControllersManager.FindViewController(window, mailItem);

            if (mailViewController == null)
            {
                // Returns whichever window is active when called, which may differ from the window
                // found above.
                Func<object> explorerFunc = () => Globals.ThisAddIn.Application.ActiveWindow();
                mailViewController = EmailControllersManager.CreateViewController<EmailViewController>(explorerFunc, mailItem, securityBar, mailViewer);
            }
            else
                mailViewController.InitViewers(securityBar, mailViewer);

            mailViewController.UpdateContent();
            mailViewController.SetInitialized();
            Globals.ThisAddIn.AddWrapper(this);
        }

        internal void ReleaseControls()
        {
            if (mailViewController != null)
            {
                Globals.ThisAddIn.UpdatableList.Remove(mailViewController);
                mailViewController.Dispose();
                mailViewController = null;
            }
            Globals.ThisAddIn.RemoveWrapper(this);
        }

        /// <summary>
        /// Matches when the controller's window equals the given explorer.
        /// </summary>
        internal bool SearchByExplorer(Explorer explorer)
        {
            return ((IViewController)mailViewController).Window.Equals(explorer);
        }
    }
}
