/*
 * Wraps one Outlook explorer window and moves a details pane, a security bar and compose
 * controllers between the reading view, inline responses and popup windows as the explorer raises
 * events. Create builds a wrapper, which attaches to the explorer in its constructor, and
 * registers it with the add-in; Close unregisters and disposes it, which detaches the explorer.
 * The handlers share selectedItem, detailsPane, closedBefore and isSelectionChanged.
 * SelectionChange must set isSelectionChanged before InlineResponse acts. InlineResponseClose
 * keeps the compose controller in closedBefore so the next InlineResponse can take its panes, and
 * FolderSwitch may withdraw a pane into detailsPane for the next SelectionChange to hand on.
 */
using System;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Utils;
using Outlook2016AddIn.ComExtensions;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.Controllers;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.OutlookWrappers;
using ClientTypes;

namespace Outlook2016AddIn.OutlookWrappers
{
    internal partial class ExplorerWrapper: IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Shared by all wrappers so each logger gets its own name, e.g. the first wrapper to log
        /// gets "ExplorerWrapper_0" and the second "ExplorerWrapper_1".
        /// </summary>
        private static int counter;
        private ILogger logger;
        Outlook.Explorer explorer;
        /// <summary>
        /// Wrapper for compose controller closed before inline response has closed, if any.
        /// </summary>
        IComposeController closedBefore;
        /// <summary>
        /// Wrapper for created before (if any)
        /// </summary>
        IIndexedPane detailsPane;
        /// <summary>
        /// Item shown at the current time
        /// </summary>
        Outlook.MailItem selectedItem;
        /// <summary>
        /// Flag this item had a chance to get to detailsPane member or closedBefore member
        /// if flag is true and selectedItem is sent one, detailsPane member will be updated
        /// according to current state of newly created wrapper for item. It is needed for moving items
        /// to popup state.
        /// </summary>
        bool isSelectionChanged;
        /// <summary>
        /// Set by Dispose(bool) so cleanup and its trace run at most once, whether Dispose or the
        /// finalizer runs first.
        /// </summary>
        private bool isDisposed;

        #endregion Private Fields
        #region Private Properties
        private ILogger Logger
        {
            get
            {
                // The logger is created on first use, and only then is counter advanced.
                return logger ?? (logger = new LoggerWrap(NLog.LogManager.GetLogger(String.Format("ExplorerWrapper_{0}", counter++))));
            }
        }
        #endregion Private Properties

        #region Public Methods
        /// <summary>
        /// If the explorer is null, the constructor throws before the wrapper is added to the
        /// add-in.
        /// </summary>
        public static void Create(Outlook.Explorer explorer)
        {
            var expWrapper = new ExplorerWrapper(explorer);
			Globals.ThisAddIn.AddWrapper(expWrapper);
        }
        #endregion
        #region Static Public Methods
        /// <summary>
        /// Removes explorer from wrappers list and disposes all resources connected with it.
        /// </summary>
        /// <param name="wrapper">The wrapper that will be  disposed</param>
        public static void Close(ExplorerWrapper wrapper)
        {
            // Explorer_Close also reaches here, so the explorer closing ends its own wrapper.
            Globals.ThisAddIn.RemoveWrapper(wrapper);
            wrapper.Dispose();
        }
        #endregion
        #region Private Constructors
        private ExplorerWrapper(Outlook.Explorer explorer)
        {
            Logger.Trace(".ctor");
            // Logger.Trace runs first, so a logger name is used up even when this throws.
            if (explorer == null)
            {
                throw new ArgumentNullException("explorer");
            }

            AttachExplorer(explorer);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// The order is: drop the item, close and dispose the details pane, close any kept compose
        /// controller, then detach the explorer. From the finalizer only the trace and the flag
        /// run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Only the reference is dropped; no COM release is done on the item here.
                    selectedItem = null;
                    ReleaseDetailsPane();
                    ReleaseClosedBefore();
                    DetachExplorer(explorer);

                }
                Logger.Trace(String.Format(".disp({0})", disposing));
                isDisposed = true;
            }
        }

        public void Dispose()
        {
            // The finalizer can still run later, but then isDisposed is already true and it does
            // nothing.
            Dispose(true);
        }
        ~ExplorerWrapper()
        {
            Dispose(false);
        }

        #endregion Private Methods
        #region EventHandlers
        void Explorer_Close()
        {
            using (Logger.EnterFunction("Explorer_Close"))
            {
                Close(this);
            }
        }

        /// <summary>
        /// Only logs entry to and exit from the handler; the paste is neither changed nor
        /// cancelled.
        /// </summary>
        void Explorer_BeforeItemPaste(ref object ClipboardContent, Microsoft.Office.Interop.Outlook.MAPIFolder Target, ref bool Cancel)
        {
            using (Logger.EnterFunction("Explorer_BeforeItemPaste"))
            {
            }
        }



        void Explorer_SelectionChange()
        {
            // Stays null when the selection is empty, holds no mail item, or reading Selection
            // throws a COMException.
            Outlook.MailItem newMI = null;
            try
            {
                var sc = explorer.Selection;
                // Only the first MailItem in the selection is used; other selected items are
                // ignored.
                if (sc.Count > 0)
                    newMI = sc.OfType<Outlook.MailItem>().FirstOrDefault();
            }
            catch (COMException)
            {
                //workaround for error: "You can call this method only if..."
            }

            // Two nulls count as equal, so going from no mail to no mail, or reselecting the same
            // EntryID, returns before any state changes.
            if (newMI?.EntryID == selectedItem?.EntryID) 
                return; //no real change - possible when it comes from FolderSwitch?
            
            using (this.Logger.EnterFunction(nameof(Explorer_SelectionChange)))
            using (var spent = CodeDurationCalc.CreateOperationCalc(nameof(ExplorerWrapper) + "_SelectionChange"))
            {
                Logger.Debug($"Explorer_SelectionChange({(newMI == null ? "[NULL]" : "EntryID: '" + newMI.EntryID + "'")})");

                // In the Outbox the pane is closed and the handler returns early, so selectedItem
                // and isSelectionChanged keep their old values.
                using (var folder = explorer.CurrentFolder.WithComCleanup())
                {
                    if (folder.Resource != null && folder.Resource.IsDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox))
                    {
                        ReleaseDetailsPane();
                        return;
                    }
                }
                Globals.ThisAddIn.InvalidateRibbonControls();

                IViewController oldController = null;
                // Looked up before selectedItem is overwritten, and only for a sent item, whose
                // controller may own the pane that can be moved back here.
                if (selectedItem != null && selectedItem.Sent)
                    oldController = EmailControllersManager.FindViewController(explorer, selectedItem);

                selectedItem = newMI;

                // For a secure item, a pane held from FolderSwitch is reused first; otherwise the
                // previous sent item's controller gives up its pane, but only when it shows a
                // different mail.
                if (selectedItem != null && selectedItem.CheckSecure())
                {
                    if (detailsPane != null)
                    {
                        EmailControllersManager.CreateViewController<EmailViewController>(explorer, selectedItem, detailsPane);
                        // After this, ReleaseDetailsPane will not close or dispose the pane the
                        // new controller now owns.
                        detailsPane = null; //Take ownership of detailsPane
                    }
                    else if (oldController != null && selectedItem.EntryID != oldController.MailEntryID)
                    {
                        // Any pane still held is closed before a new one is taken from the old
                        // controller.
                        ReleaseDetailsPane();
                        detailsPane = oldController.WithdrawDetailsPane(); //move item from popup window to taskpane

                        if (detailsPane != null)
                        {
                            EmailControllersManager.CreateViewController<EmailViewController>(explorer, selectedItem, detailsPane);
                            detailsPane = null; //Take ownership of detailsPane
                        }
                    }
                }
                else
                {
                    // A null or non-secure item leaves no pane open.
                    ReleaseDetailsPane();
                }
                 // Every selection change reaching here closes the kept compose controller and
                 // arms the next InlineResponse.
                 ReleaseClosedBefore();
                isSelectionChanged = true;
            }

        }



        void Explorer_FolderSwitch()
        {
            using (Logger.EnterFunction(nameof(Explorer_FolderSwitch)))
            using (var spent = CodeDurationCalc.CreateOperationCalc(nameof(ExplorerWrapper) + "_FolderSwitch"))
            {

                // invalidate the filtering control because the current view could have changed
                Globals.ThisAddIn.InvalidateFilteringControls();
                ReleaseClosedBefore();

                // In the Outbox the reading pane controls and the details pane are released, and
                // the account is not updated.
                using (var folder = explorer.CurrentFolder.WithComCleanup())
                {
                    if (folder.Resource!=null && folder.Resource.IsDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox))
                    {
                        ReleaseReadingPane();
                        ReleaseDetailsPane();
                        return;
                    }
                    // With no folder, Empty is used, and the account info is updated only for a
                    // valid address.
                    var account = folder.Resource?.GetAccountAddressForFolder(null) ?? EmailAddress.Empty;

                    if (account.IsValid)
                    {
                        Globals.ThisAddIn.UpdateCurrentAccountInfo(account);
                    }

                    // When the selected mail lies in another folder, its controller's pane is
                    // withdrawn into detailsPane so the next SelectionChange can give it to a new
                    // controller.
                    if (selectedItem != null && selectedItem.Parent.EntryID != folder.Resource.EntryID)
                    {
                        IViewController controller = EmailControllersManager.FindViewController(explorer, selectedItem);
                        if (controller != null)
                        {
                            ReleaseDetailsPane();
                            detailsPane = controller.WithdrawDetailsPane();
                        }
                    }
                }

            }
        }

        void Explorer_ViewSwitch()
        {
            Globals.ThisAddIn.InvalidateFilteringControls();
        }

        /// <summary>
        /// Acts only once per selection change, and only for an unsent MailItem; the flag is
        /// cleared before any further work.
        /// </summary>
        void Explorer_InlineResponse(Object Item)
        {
            using (Logger.EnterFunction("Explorer_InlineResponse"))
            using (var spent = CodeDurationCalc.CreateOperationCalc(nameof(ExplorerWrapper) + "_InlineResponse"))
            {
                ScComposingSecurityBar securityBar = null;
                var mailItem = Item as Outlook.MailItem;
                if(mailItem == null || mailItem.Sent|| !isSelectionChanged)
                {
                    return;
                }
                isSelectionChanged = false;

                // A controller kept from the last inline close gives up its security bar and
                // details pane and is then closed. Without one, any open security bar pane on this
                // explorer is closed.
                if (closedBefore != null)
                {
                    ReleaseDetailsPane();
                    securityBar = closedBefore.WithdrawSecurityBar();
                    detailsPane = closedBefore.WithdrawDetailsPane();
                    ReleaseClosedBefore();
                }
                else
                {
                    ScComposingSecurityBar scComposingSecurityBar = Globals.ThisAddIn.PaneManager.SearchTaskPane<ScComposingSecurityBar>(explorer);
                    if (scComposingSecurityBar != null)
                    {
                        // close the security bar pane since one is already open
                        Globals.ThisAddIn.PaneManager.CloseCustomPane<ScComposingSecurityBar>(scComposingSecurityBar);
                    }
                }

                // A withdrawn security bar that belongs to a different window than this explorer
                // is disposed.
                if (securityBar != null && !securityBar.IsDisposed
                    && !securityBar.CustomTaskPane.Window.Equals(explorer))
                {
                    securityBar.Dispose();
                    securityBar = null;
                }
                // Any pane still held, including one withdrawn above, is closed and disposed
                // before the item is displayed.
                ReleaseDetailsPane();

                try
                {
					((Outlook._MailItem)mailItem).Display(Type.Missing);
                }
                catch (System.Runtime.InteropServices.COMException) { }
            }
        }

        /// <summary>
        /// Keeps the compose controller that is still open when the inline response closes, so the
        /// next InlineResponse can take its panes.
        /// </summary>
        void Explorer_InlineResponseClose()
        {
            using (Logger.EnterFunction("Explorer_InlineResponseClose"))
            using (var spent = CodeDurationCalc.CreateOperationCalc(nameof(ExplorerWrapper) + "_InlineClose"))
            {
                // Any controller still kept from an earlier inline response is closed first.
                ReleaseClosedBefore();
                // If no compose controller is found, closedBefore stays null after the release
                // above.
                var wrapper = EmailControllersManager.FindComposeController(explorer);
                if (wrapper != null) 
                {
                    // closedBefore must be empty here. The controller is kept for the next
                    // inline response.
                    if (closedBefore != null)
                    {
                        throw new ArithmeticException("closedBefore can not be initialized on InlineResponseClose event");
                    }
                    closedBefore = wrapper;
                }

            }
        }
        #endregion
        #region Helpers


        /// <summary>
        /// Disabled preview pane for Outbox folder remains disabled because of inline response
        /// we can not restore Email.Secure.ReadingPane state here.
        /// </summary>
        void ReleaseReadingPane()
        {
            // Looks up the add-in's reading pane wrapper for this explorer; if none is found,
            // nothing is released.
            var pane = Globals.ThisAddIn.GetWrapper<SMReadingPane>(p => p.SearchByExplorer(explorer));
            if (pane != null)
            {
               pane.ReleaseControls();
            }
        }


        /// <summary>
        /// Closes the pane through the pane manager, then disposes it. Nulling the field makes
        /// repeated calls do nothing. Callers that hand the pane to a controller set the field to
        /// null first, so this call does not dispose it.
        /// </summary>
        private void ReleaseDetailsPane()
        {
            if (detailsPane != null)
            {
                Globals.ThisAddIn.PaneManager.ClosePane(detailsPane);
                detailsPane.Dispose();
                detailsPane = null;
            }
        }

        /// <summary>
        /// Closes the kept controller through the controllers manager. Clearing the field lets
        /// InlineResponseClose store a new controller.
        /// </summary>
        void ReleaseClosedBefore()
        {
            if (closedBefore != null)
            {
                EmailControllersManager.Close(closedBefore);
                closedBefore = null;
            }
        }

		#endregion Helpers

	}
}
