namespace Outlook2016AddIn.Controllers
{
    using System;
    using System.Linq;

    using Microsoft.Office.Interop.Outlook;
    using Outlook2016AddIn.Controls;
    using Outlook2016AddIn.EmailDetails;
    using Outlook2016AddIn.Helpers;
    using Outlook2016AddIn.Interfaces;

    using ControlsLibrary.Interfaces;

    /// <summary>
    /// Controller Initialization class
    /// </summary>
    internal static class EmailControllersManager
    {
        /// <summary>
        /// Creates controller and wraps it
        /// </summary>
        /// <typeparam name="T">emails compose controller type</typeparam>
        /// <param name="mailItem">mailItem instance</param>
        internal static T CreateComposeController<T>(MailItem mailItem)
            where T : IComposeController, new()
        {
            // Init runs before the controller is registered, so a failing Init leaves nothing in
            // the wrapper or update lists.
            T controller = new T();
            controller.Init(mailItem);
            // The controller goes into both the wrapper list and UpdatableList;
            // Close(IComposeController) removes it from both.
            Globals.ThisAddIn.AddWrapper(controller);
            Globals.ThisAddIn.UpdatableList.Add(controller);
            return controller;
        }

        /// <summary>
        /// Opens the email editor
        /// </summary>
        /// <typeparam name="T">emails compose controller type</typeparam>
        /// <param name="mailItem">mailItem instance</param>
        /// <param name="window">Editor window</param>
        /// <param name="takeSecurityBar">action for manipulating security bar</param>
        /// <returns></returns>
        internal static IComposeController OpenComposeController<T>(MailItem mailItem, object window, ScComposingSecurityBar takeSecurityBar = null, IIndexedPane takeDetailsPane = null)
            where T : IComposeController, new()
        {
            // Find wrapped controller created for the window, create a new one if there is none
            IComposeController controller = FindComposeController(window, mailItem);
            // A match needs both the window and the mail item, so the same item in another window
            // gets its own controller.
            if (controller == null)
            {
                controller = CreateComposeController<T>(mailItem);
                // This second Init attaches the window and panes; it runs only for a new
                // controller, and a found one keeps its own.
                controller.Init(window, takeSecurityBar, takeDetailsPane);
            }

            return controller;
        }

        /// <summary>
        /// Closes specified controller
        /// </summary>
        /// <param name="closing">specified controller</param>
        internal static void Close(IComposeController closing)
        {
            if (closing == null)
            {
                throw new ArgumentNullException(nameof(closing));
            }

            // Unregistering comes before Dispose, so lookups never return a controller that is
            // being torn down.
            Globals.ThisAddIn.RemoveWrapper(closing);
            Globals.ThisAddIn.UpdatableList.Remove(closing);
            closing.Dispose();
        }

        /// <summary>
        /// Searches compose controller by window and email item
        /// </summary>
        /// <param name="window">Editor window</param>
        /// <param name="mailItem">Id of mail item</param>
        internal static IComposeController FindComposeController(object window, MailItem mailItem)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            // Both the window and the mail item must match; the null check on c skips empty slots
            // in the wrapper list.
            return Globals.ThisAddIn.GetWrapper<IComposeController>(
                c => c != null && mailItem.Equals(c.MailItem) && window.Equals(c.Window));
        }

        /// <summary>
        /// Searches compose controller by window
        /// </summary>
        /// <param name="window">Editor window</param>
        internal static IComposeController FindComposeController(object window)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            // This returns a controller for any mail item shown in that window.
            return Globals.ThisAddIn.GetWrapper<IComposeController>(c => c != null && window.Equals(c.Window));
        }

        /// <summary>
        /// Searches compose controller by mail item
        /// </summary>
        internal static IComposeController FindComposeController(MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            return Globals.ThisAddIn.GetWrapper<IComposeController>(c => c != null && mailItem.Equals(c.MailItem));
        }

        /// <summary>
        /// Creates view controller and wraps it
        /// </summary>
        /// <param name="getWindowFunction">Function to get window object</param>
        /// <param name="mailItem">mailItem instance</param>
        /// <param name="securityBar">Security bar control</param>
        /// <param name="mailViewer">Mail viewer</param>
        /// <returns></returns>
        internal static T CreateViewController<T>(Func<object> getWindowFunction, MailItem mailItem, ScReadingSecurityBar securityBar, ScMailViewer mailViewer)
            where T : IViewController, new()
        {
            // View controllers are only added to UpdatableList and never to the wrapper list, so
            // FindViewController searches UpdatableList.
            T controller = new T();
            controller.Init(getWindowFunction, mailItem, securityBar, mailViewer);
            Globals.ThisAddIn.UpdatableList.Add(controller);
            return controller;
        }

        /// <summary>
        /// Creates view controller and wraps it
        /// </summary>
        /// <param name="window">Window object</param>
        /// <param name="mailItem">mailItem instance</param>
        /// <returns></returns>
        internal static T CreateViewController<T>(object window, MailItem mailItem, IIndexedPane takeDetailsPane)
            where T : IViewController, new()
        {
            T controller = new T();
            controller.Init(window, mailItem, takeDetailsPane);
            Globals.ThisAddIn.UpdatableList.Add(controller);
            return controller;
        }

        /// <summary>
        /// Closes specified controller
        /// </summary>
        /// <param name="controller">specified controller</param>
        internal static void Close(IViewController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            // Removal comes before Dispose, matching the order used for compose controllers.
            Globals.ThisAddIn.UpdatableList.Remove(controller);
            controller.Dispose();
        }

        /// <summary>
        /// Searches view controller by window and email item
        /// </summary>
        /// <param name="window">Editor window</param>
        /// <param name="mailItem">Id of mail item</param>
        internal static IViewController FindViewController(object window, MailItem mailItem = null)
        {
            // With no mail item given, the item is taken from the window: the first selected item
            // for an Explorer, or the current item for an Inspector.
            if (mailItem == null)
            {
                Explorer explorer = window as Explorer;
                Inspector inspector = window as Inspector;

                if (explorer != null)
                {
                    mailItem = OutlookHelper.GetFirstSelectionItem<MailItem>(explorer);
                }
                else if (inspector != null)
                {
                    mailItem = inspector.CurrentItem as MailItem;
                }
            }

            // Disposed controllers are skipped. If no mail item could be found, any live
            // controller on the window matches.
            return Globals.ThisAddIn.UpdatableList
                .OfType<IViewController>()
                .FirstOrDefault(v => v != null && !v.IsDisposed && window.Equals(v.Window) &&
                    (mailItem == null || mailItem.EntryID == v.MailEntryID));
        }
    }
}
