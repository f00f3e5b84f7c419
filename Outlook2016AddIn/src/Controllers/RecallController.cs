/*
 * Drives the recall panel for an email the current account sent. It shows the recalled or delayed
 * state at setup, and when the user confirms a recall it asks the add-in to recall each attachment
 * with a valid link and then the email body. Init with a content manager must run before the box
 * raises Recall, since it subscribes the handler and captures the client key, body link and
 * resources that the handler uses. Only the body's successful completion updates the panel, sets
 * IsRecalled and raises Recall.
 */
namespace Outlook2016AddIn.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using ClientTypes;
    using Outlook2016AddIn.ContentManagers;
    using Outlook2016AddIn.Helpers;
    using Outlook2016AddIn.Interfaces;
    using Outlook2016AddIn.Properties;
    using Outlook2016AddIn.Utils;

    using ControlsLibrary.Interfaces;

    /// <summary>
    /// Implements logic for recall icon/text
    /// </summary>
    class RecallController : IRecallController
    {
        #region Fields and properties
        IRecallControl box;
        IClientKey clientKey;
        StealthLink bodyLink;
        IEnumerable<RdResource> resources;
        IContentManager manager;
        #endregion

        #region Public fields
        /// <summary>
        /// Set only by a successful recall of the body link made through this controller; Destroy
        /// and an already recalled state found at Init leave it false.
        /// </summary>
        public bool IsRecalled { get; private set; }

        public event EventHandler Recall;
        #endregion

        public RecallController(IRecallControl box)
        {
            if (box == null)
            {
                throw new ArgumentNullException("'box' argument cannot be 'NULL'");
            }
            this.box = box;
        }

        public void Dispose()
        {
            // Unsubscribing stops the box from calling Box_Recall on a disposed controller.
            box.Recall -= this.Box_Recall;

            Globals.ThisAddIn.UpdatableList.Remove(this);
        }

        void IInitablePane.Init()
        {
            Globals.ThisAddIn.UpdatableList.Add(this);
        }

        void IInitablePane<IContentManager>.Init(IContentManager manager)
        {
            // Throws before registering or subscribing anything, so a non-sender manager leaves no
            // state to undo.
            if (!manager.IsSender)
            {
                throw new ArgumentException("Can't create recall controller for not sender account");
            }

            ((IInitablePane)this).Init();

            this.clientKey = manager.ResourceKey.Client;
            this.bodyLink = manager.ResourceKey.Link;
            ((IInitablePane)box).Init();

            box.Recall += this.Box_Recall;

            // RecalledDate takes precedence over RecallDelayed; when neither is set the box keeps
            // its initial state.
            if (manager.Cryptocontent.RecalledDate != null)
            {
                var image = Resources.panel_icon_success;
                var text = MessageHelper.GetResource("rseRecalledAlready", manager.Cryptocontent.RecalledDate.Value, null);
                box.UpdateState(text, image);
            }
            else if (manager.Cryptocontent.RecallDelayed != null)
            {
                var text = MessageHelper.GetResource("rseRecallDelayed", manager.Cryptocontent.RecallDelayed.Value, null);
                box.UpdateState(text, null);
            }

            // Captured once at Init; Box_Recall iterates this same sequence for every recall.
            resources = manager.GetResources();
            this.manager = manager;
        }

        #region Implementation of IResourceDestroyListener
        void IResourceDestroyListener.Destroy(ResourceKey key, DateTime destroyDate)
        {
            // Ignore if it another email attachment
            if (key.Link != bodyLink)
            {
                return;
            }

            var image = Resources.panel_icon_success;
            var text = MessageHelper.GetResource("rseRecalledAlready", destroyDate, null);
            box.UpdateState(text, image);
        }
        #endregion


        #region Recall process

        void StartRecall(StealthLink link)
        {
            ResourceKey key = new ResourceKey(clientKey, link);

            // The callback closes over the link so the completion handler knows which resource
            // finished.
            Globals.ThisAddIn.StartRecall(key, res => Client_RecallCompleteHandler(link, res));
        }

        /// <summary>
        /// Shows the recalled state, without a date, only when a successful status carries
        /// RecalledDate; other results leave the box unchanged.
        /// </summary>
        void Client_GetResourceStatus(IResult<ResourceStatusInfo> result)
        {
            if (!result.IsError())
            {
                var value = result.Value;
                if (value.RecalledDate != null)
                {
                    Image image = null;
                    String text = null;
                    image = Resources.panel_icon_success;
                    text = Resources.rseRecalledAlready;
                    box.UpdateState(text, image);
                }
            }
        }

        void Client_RecallCompleteHandler(StealthLink link, IResult<DateTime> result)
        {
            // Failed results cause no state change and no event.
            if (!result.IsError())
            {
                (manager as DownloadContentManager)?.SetRecalled(link, result.Value);

                // Attachment completions only mark the resource recalled through the manager; the
                // panel reflects the body alone.
                if (link == bodyLink)
                {
                    var image = Resources.panel_icon_success;
                    var text = MessageHelper.GetResource("rseRecalledAlready", result.Value, null);
                    box.UpdateState(text, image);
                    IsRecalled = true;
                    Recall?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region GUI's handling

        void Box_Recall(object sender, EventArgs e)
        {
            // Cancelling returns before the panel or any resource changes.
            if (MessageHelper.ShowQuestion(box, Resources.QryEmailRecall, MessageBoxButtons.OKCancel) == DialogResult.Cancel)
            {
                return;
            }

            box.UpdateState(Resources.rseRecalling, Resources.panel_icon_spinner);

            foreach (var item in resources)
            {
                if (item.Link.IsValid)
                {
                    StartRecall(item.Link);
                }
                else
                {
                    // Resources without a valid link are marked recalled locally, with no request
                    // sent.
                    item.IsRecalled = true;
                }
            }

            // The body recall is requested after requests for all attachments have been started.
            this.StartRecall(bodyLink);
        }
        #endregion
    }
}
