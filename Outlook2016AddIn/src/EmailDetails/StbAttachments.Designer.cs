using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Scalables;
using Outlook2016AddIn.Controls;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.EmailDetails
{    public partial class StbAttachments : ScScalableUserControl, IPane, IInitablePane<ISecuredMailProxy>, IInitablePane, IInitablePane<IEnumerable<RdResource>>, IValidatableObject
    {
        private SecureEmailComposingMode composingMode;

        #region public EventHandler AddAttachment

        public event EventHandler AddAttachment;

        #endregion

        #region public EventHandler<EventArgs<IComposingAttachmentProxy>> DeleteAttachment

        public event EventHandler<EventArgs<IComposingAttachmentProxy>> DeleteAttachment;

        #endregion

        #region internal bool InternalChanging

        internal bool InternalChanging { get; private set; }
        #endregion

        #region internal SecureEmailComposingMode ComposingMode

        internal SecureEmailComposingMode ComposingMode
        {
            get
            {
                return composingMode;
            }
            set
            {
                if (composingMode == value)
                    return;
                composingMode = value;
                OnComposingModeChanged();
            }
        }

        #endregion



        #region private int MaxAttachmentsCount

        private int MaxAttachmentsCount
        {
            get
            {
                return SettingsManager.LimitAttachmentsCount;
            }
        }


        #endregion

        #region public StbAttachments()

        public StbAttachments()
        {
            this.InitializeComponent();
            CustomDesigner();
        }

        #endregion

        #region  void IInitablePane.Init()

        void IInitablePane.Init()
        {
        }

        #endregion

        #region  void IInitablePane<ISecuredMailProxy>.Init(ISecuredMailProxy mailProxy)

        void IInitablePane<ISecuredMailProxy>.Init(ISecuredMailProxy mailProxy)
        {

            var currentResources = mailProxy.Resources;
            if (currentResources != null)
            {
                (this as IInitablePane<IEnumerable<RdResource>>)
                    .Init(currentResources.Where(r => !r.IsBody));
                return;
            }
            // Obtain all attachments for composing a mail message.
            if (mailProxy.CryptoMode == SecureModeEnum.Secured || mailProxy.CryptoMode == SecureModeEnum.Decrypting)
            {
                this.Clear();
                mailProxy.GetAttachments().ToList().ForEach(a => this.TryAdd(a));
                return;
            }
            currentResources = mailProxy.ParseResources();
            (this as IInitablePane<IEnumerable<RdResource>>)
                .Init(currentResources.Where(r => !r.IsBody));
        }

        void IInitablePane<IEnumerable<RdResource>>.Init(IEnumerable<RdResource> resources)
        {
            this.Clear();
            resources.ToList().ForEach(r => this.TryAdd(r));
        }
        #endregion

        #region  IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            var currentName = EmailDetailsEnum.edeAttachments.ToString();
            var validatableAttachments = flpAttachments.Controls.OfType<IValidatableObject>().ToList();
            if (MaxAttachmentsCount > 0 && validatableAttachments.Count > MaxAttachmentsCount)
                yield return new ValidationResult("MsgTooMuchAttachments", new[] { currentName, MaxAttachmentsCount.ToString() });
            foreach (var control in validatableAttachments)
            {
                foreach (var validationResult in control.Validate(validationContext))
                {
                    var memberNames = validationResult.MemberNames.ToList();
                    memberNames.Insert(0, currentName);
                    yield return new ValidationResult(validationResult.ErrorMessage, memberNames);
                }
            }
        }

        #endregion

        #region public virtual void CustomDesigner()

        public virtual void CustomDesigner()
        {
            lblBigAttachmentInfo.ForeColor = SettingsManager.Clr_Text_Error;
            BackColor = SettingsManager.Clr_Theme_Background;
            Font = SettingsManager.Font_Base;
            ForeColor = SettingsManager.Clr_Theme_Text_Primary;

            flpBigFiles.Controls.OfType<IPane>().ToList().ForEach(p => p.CustomDesigner());
            flpAttachments.Controls.OfType<IPane>().ToList().ForEach(p => p.CustomDesigner());

            OnComposingModeChanged();
        }

        #endregion

        internal void Update(RdResource resource, DownloadProcessing? processing, bool isSender)
        {
            var attBox = this.GetBox(resource.Link);
            if (attBox == null)
                attBox = this.GetBox(resource.Index);
            if (attBox != null)
                attBox.Init(resource, processing);
        }

        #region internal void Clear()

        internal void Clear()
        {
            flpAttachments.Controls.OfType<ScAttachmentBox>().ToList().ForEach(
                attBox =>
                {
                    this.ReleaseAttachmentBox(attBox);
                });
            flpBigFiles.Controls.OfType<ScAttachmentBox>().ToList().ForEach(
                fileBox =>
                {
                    this.ReleaseAttachmentBox(fileBox);
                });
            flpBigFiles.Visible = false;
            lblBigAttachmentInfo.Visible = false;
        }

        #endregion

        #region internal void TryAdd(RdResource resource)

        internal void TryAdd(RdResource resource)
        {
            if (resource.IsHidden)
                return;
            var attBox = resource.Link.IsEmpty ? this.GetBox(resource.Index) : this.GetBox(resource.Link);
            if (attBox == null)
            {
                attBox = new ScAttachmentBox
                {
                    ScaleFactor = ScaleFactor,
                    ReadOnly = !this.Enabled,
                };
                attBox.Init(resource, null);
                attBox.DeleteClick += AttachmentBox_DeleteClick;
                this.flpAttachments.Controls.Add(attBox);
                attBox.Visible = true;
            }
            else
                attBox.Init(resource, null);
        }

        #endregion
        #region internal void TryAdd(IComposingAttachmentProxy attachment)

        internal void TryAdd(IComposingAttachmentProxy attachment)
        {
            if (attachment.IsHidden)
                return;
            var attBox = this.flpAttachments.Controls.OfType<ScAttachmentBox>().FirstOrDefault(ab => ab.Index == attachment.Index);
            if (attBox == null)
            {
                attBox = new ScAttachmentBox {ScaleFactor = ScaleFactor, ReadOnly = !Enabled};
                attBox.Init(attachment);
                attBox.DeleteClick += AttachmentBox_DeleteClick;
                if (attachment.IsBigFile)
                {
                    flpBigFiles.Controls.Add(attBox);
                    flpBigFiles.Visible = true;
                    lblBigAttachmentInfo.Visible = true;
                }
                else
                    flpAttachments.Controls.Add(attBox);
                attBox.Visible = true;
            }
            else
                attBox.Init(attachment);
        }

        #endregion

        public override Size GetPreferredSize(Size proposedSize)
        {
            var result = base.GetPreferredSize(proposedSize);
            if (this.tlpMain != null)
            {
                int width = 0;
                foreach (Control control in flpAttachments.Controls)
                {
                    if (width < control.Width)
                        width = control.Width;
                }
                if (lblBigAttachmentInfo.Visible)
                {
                    if (width < lblBigAttachmentInfo.Width)
                        width = lblBigAttachmentInfo.Width;
                    foreach (Control control in flpBigFiles.Controls)
                    {
                        if (width < control.Width)
                            width = control.Width;
                    }
                }
                if (result.Width < width + this.Margin.Horizontal)
                    result = new Size(width + this.Margin.Horizontal, result.Height);
            }
            return result;
        }

        #region protected override void OnResize(EventArgs e)

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        #endregion

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);

            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }

        #region private void btnAddAttachment_Click(object sender, EventArgs e)

        private void btnAddAttachment_Click(object sender, EventArgs e)
        {
            AddAttachment?.Invoke(sender, EventArgs.Empty);
        }

        #endregion

        #region private void AttachmentBox_DeleteClick(object sender, EventArgs e)

        private void AttachmentBox_DeleteClick(object sender, EventArgs e)
        {
            var args = EventArgsExt.Create<IComposingAttachmentProxy>(((Control)sender).Tag as IComposingAttachmentProxy);
            DeleteAttachment?.Invoke(this, args);
        }

        #region private ScAttachmentBox GetBox(StealthLink link)

        private ScAttachmentBox GetBox(StealthLink link)
        {
            return this.flpAttachments.Controls.OfType<ScAttachmentBox>().FirstOrDefault(ab => ab.Link == link);
        }

        #endregion
        #region private ScAttachmentBox GetBox(int index)

        private ScAttachmentBox GetBox(int index)
        {
            return this.flpAttachments.Controls.OfType<ScAttachmentBox>().FirstOrDefault(ab => ab.Index == index);
        }

        #endregion
        #region private void ReleaseAttachmentBox(ScAttachmentBox attBox)

        private void ReleaseAttachmentBox(ScAttachmentBox attBox)
        {
            if (attBox != null && !attBox.IsDisposed)
            {
                attBox.DeleteClick -= this.AttachmentBox_DeleteClick;
                attBox.Hide();
                var proxy = attBox.Tag as IComposingAttachmentProxy;
                if (proxy != null && proxy.IsBigFile)
                {
                    this.flpBigFiles.Controls.Remove(attBox);
                    if (flpBigFiles.Controls.Count == 0)
                    {
                        flpBigFiles.Visible = false;
                        lblBigAttachmentInfo.Visible = false;
                    }
                }
                else
                    this.flpAttachments.Controls.Remove(attBox);
                attBox.Dispose();
            }
        }

        #endregion

        #endregion

        protected override void OnEnabledChanged(EventArgs e)
        {
            this.flpAttachments.Controls.OfType<ScAttachmentBox>().All(
                attBox =>
                {
                    attBox.ReadOnly = !this.Enabled;
                    return true;
                });
            base.OnEnabledChanged(e);
        }

        #region private void OnComposingModeChanged()

        private void OnComposingModeChanged()
        {
            switch (composingMode)
            {
                default:
                    break;
                case SecureEmailComposingMode.Secured:
                    btnAddAttachment.Visible = true;
                    btnAddAttachment.Enabled = true;
                    lblBigAttachmentInfo.Text = Properties.Resources.BigFilesInfo_Secure;
                    lblBigAttachmentInfo.ForeColor = SettingsManager.Clr_Secured_Background;
                    break;
                case SecureEmailComposingMode.Unprotected:
                    btnAddAttachment.Visible = true;
                    btnAddAttachment.Enabled = false;
                    lblBigAttachmentInfo.Text = Properties.Resources.BigFilesInfo_Unprotected;
                    lblBigAttachmentInfo.ForeColor = SettingsManager.Clr_Text_Error;
                    break;
                case SecureEmailComposingMode.Viewer:
                    btnAddAttachment.Visible = false;
                    break;
            }
        }

        #endregion
    }
}
