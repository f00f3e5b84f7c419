/*
 * Builds the pane's layout as a three-row table: the attachment flow panel holding the add button,
 * then the big-file notice label, then the big-file flow panel, each sized from the class
 * resources.
 */
using System.ComponentModel;

namespace Outlook2016AddIn.EmailDetails
{
    public partial class StbAttachments
    {
        private System.Windows.Forms.FlowLayoutPanel flpAttachments;
        private System.Windows.Forms.FlowLayoutPanel flpBigFiles;
        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private ControlsLibrary.Controls.SwpRegularButton btnAddAttachment;
        private ControlsLibrary.Controls.ScLabel lblBigAttachmentInfo;
        private System.ComponentModel.IContainer components;

        /// <exception cref="T:System.ArgumentNullException">
        ///   <paramref name="container" /> is <see langword="null" />.</exception>
        public StbAttachments(IContainer container)
            : this()
        {
            // Adding the pane to the container lets the container dispose it along with its other
            // components.
            container.Add(this);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Outlook2016AddIn.EmailDetails.StbAttachments));
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.flpAttachments = new System.Windows.Forms.FlowLayoutPanel();
            this.btnAddAttachment = new ControlsLibrary.Controls.SwpRegularButton(this.components);
            this.lblBigAttachmentInfo = new ControlsLibrary.Controls.ScLabel();
            this.flpBigFiles = new System.Windows.Forms.FlowLayoutPanel();
            this.tlpMain.SuspendLayout();
            this.flpAttachments.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpMain
            // 
            resources.ApplyResources(this.tlpMain, "tlpMain");
            this.tlpMain.Controls.Add(this.flpAttachments, 0, 0);
            this.tlpMain.Controls.Add(this.lblBigAttachmentInfo, 0, 1);
            this.tlpMain.Controls.Add(this.flpBigFiles, 0, 2);
            this.tlpMain.Name = "tlpMain";
            // 
            // flpAttachments
            // 
            resources.ApplyResources(this.flpAttachments, "flpAttachments");
            this.flpAttachments.Controls.Add(this.btnAddAttachment);
            this.flpAttachments.Name = "flpAttachments";
            // 
            // btnAddAttachment
            // 
            resources.ApplyResources(this.btnAddAttachment, "btnAddAttachment");
            this.btnAddAttachment.Name = "btnAddAttachment";
            this.btnAddAttachment.UseVisualStyleBackColor = false;
            this.btnAddAttachment.Click += new System.EventHandler(this.btnAddAttachment_Click);
            // 
            // lblBigAttachmentInfo
            // 
            resources.ApplyResources(this.lblBigAttachmentInfo, "lblBigAttachmentInfo");
            this.lblBigAttachmentInfo.Name = "lblBigAttachmentInfo";
            // 
            // flpBigFiles
            // 
            resources.ApplyResources(this.flpBigFiles, "flpBigFiles");
            this.flpBigFiles.Name = "flpBigFiles";
            // 
            // StbAttachments
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tlpMain);
            this.Name = "StbAttachments";
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.flpAttachments.ResumeLayout(false);
            this.flpAttachments.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
