/*
 * Replaces the mail inspector's read view with a secure-mail form region. The region holds a
 * security bar and a mail viewer. On load it scales both controls and passes them the mail item.
 * When Outlook shows the region, InitViewController builds an EmailViewController that ties the
 * item to both controls, then registers the region with the add-in. Closing or disposing the
 * region calls ReleaseControls, which reverses that setup. The controller field must be empty
 * before InitViewController runs, so each showing needs a release in between.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using NLog;
using Outlook2016AddIn.Controllers;
using Outlook2016AddIn.Utils;
using System;
using System.ComponentModel;

namespace Outlook2016AddIn
{
    [ToolboxItem(false)]
    partial class SMReadInspector : FormRegionBase
    {
        /// <summary>
        /// Shared with the nested factory's logger property, so every logger created gets a
        /// distinct numeric suffix.
        /// </summary>
        private static int counter;
        private ClientTypes.ILogger logger;
        private EmailViewController mailViewController;

        private ClientTypes.ILogger Logger
        {
            get { return logger ?? (logger = new LoggerWrap(LogManager.GetLogger(String.Format("ReadInsp_{0}", counter++)))); }
        }

        private void SMReadInspector_FormRegionShowing(object sender, System.EventArgs e)
        {
            using (Logger.EnterFunction("FormRegionShowing"))
            using (CodeDurationCalc.CreateOperationCalc("ReadInsp_Showing"))
            {
                // Setup failures are logged and swallowed, so the region still shows, without a
                // controller.
                try
                {
                    InitViewController();
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Dispose(true) also calls ReleaseControls; after the first call the controller is null,
        /// so its removal is skipped.
        /// </summary>
        private void SMReadInspector_FormRegionClosed(object sender, System.EventArgs e)
        {
            using (Logger.EnterFunction("FormRegionClosed"))
                ReleaseControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var factor = Globals.ThisAddIn.ScaleFactor;

            var fontfactor = (factor.X + factor.Y) / 2;
            securityBar.ScaleFactor = fontfactor;
            mailViewer.ScaleFactor = fontfactor;

            mailViewer.InitMailItem((MailItem)OutlookItem);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The fields stay null until InitializeComponent has run, so any resize before that is
            // ignored.
            if (securityBar != null && mailViewer != null)
                mailViewer.Top = securityBar.PreferredHeight;
        }

        private void InitViewController()
        {
            // Guards against a second initialization without an intervening ReleaseControls.
            if (mailViewController != null)
                throw new ArgumentException(@"'mailViewController' must be empty", nameof(mailViewController));

            var mailItem = (MailItem)OutlookItem;
            // Reads the item's inspector each time it is called, not once at creation.
            Func<object> explorerFunc = () => mailItem.GetInspector;

            mailViewController = EmailControllersManager.CreateViewController<EmailViewController>(explorerFunc, mailItem, securityBar, mailViewer);

            mailViewController.UpdateContent();
            mailViewController.SetInitialized();
            Globals.ThisAddIn.AddWrapper(this);
        }

        private void ReleaseControls()
        {
            if (mailViewController != null)
            {
                // Taken out of the add-in's updatable list before disposal, so the list never
                // holds a disposed controller.
                Globals.ThisAddIn.UpdatableList.Remove(mailViewController);
                mailViewController.Dispose();
                mailViewController = null;
            }
            Globals.ThisAddIn.RemoveWrapper(this);
        }
    }
}
