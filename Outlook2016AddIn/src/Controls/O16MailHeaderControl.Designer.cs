namespace Outlook2016AddIn.Controls
{
    partial class O16MailHeaderControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(O16MailHeaderControl));
            this.toolTipOtherActions = new System.Windows.Forms.ToolTip(this.components);
            this.btnOtherActions = new ControlsLibrary.Controls.SwcImageScalableButton();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.tlpDetails = new System.Windows.Forms.TableLayoutPanel();
            this.imgSender = new System.Windows.Forms.PictureBox();
            this.pnlDetails = new System.Windows.Forms.Panel();
            this.txtBCC = new System.Windows.Forms.TextBox();
            this.lblBCC = new System.Windows.Forms.Label();
            this.txtCC = new System.Windows.Forms.TextBox();
            this.lblCC = new System.Windows.Forms.Label();
            this.txtTo = new System.Windows.Forms.TextBox();
            this.lblToTitle = new System.Windows.Forms.Label();
            this.txtSender = new System.Windows.Forms.TextBox();
            this.tlpRight = new System.Windows.Forms.TableLayoutPanel();
            this.tlpButtons = new System.Windows.Forms.TableLayoutPanel();
            this.btnReply = new ControlsLibrary.Controls.SwcImageScalableButton();
            this.btnReplyAll = new ControlsLibrary.Controls.SwcImageScalableButton();
            this.btnForward = new ControlsLibrary.Controls.SwcImageScalableButton();
            this.txtDate = new System.Windows.Forms.TextBox();
            this.mnuOtherActions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mniMeeting = new System.Windows.Forms.ToolStripMenuItem();
            this.mniForwardAsAttachment = new System.Windows.Forms.ToolStripMenuItem();
            this.tlpMain.SuspendLayout();
            this.tlpDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgSender)).BeginInit();
            this.pnlDetails.SuspendLayout();
            this.tlpRight.SuspendLayout();
            this.tlpButtons.SuspendLayout();
            this.mnuOtherActions.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOtherActions
            // 
            resources.ApplyResources(this.btnOtherActions, "btnOtherActions");
            this.btnOtherActions.Image = global::Outlook2016AddIn.Properties.Resources.O16Others;
            this.btnOtherActions.Name = "btnOtherActions";
            this.toolTipOtherActions.SetToolTip(this.btnOtherActions, resources.GetString("btnOtherActions.ToolTip"));
            this.btnOtherActions.UseVisualStyleBackColor = true;
            this.btnOtherActions.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btnOtherActions_MouseClick);
            // 
            // txtSubject
            // 
            this.txtSubject.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.txtSubject, "txtSubject");
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.ReadOnly = true;
            // 
            // tlpMain
            // 
            resources.ApplyResources(this.tlpMain, "tlpMain");
            this.tlpMain.Controls.Add(this.txtSubject, 0, 0);
            this.tlpMain.Controls.Add(this.tlpDetails, 0, 1);
            this.tlpMain.Name = "tlpMain";
            // 
            // tlpDetails
            // 
            resources.ApplyResources(this.tlpDetails, "tlpDetails");
            this.tlpDetails.Controls.Add(this.imgSender, 0, 0);
            this.tlpDetails.Controls.Add(this.pnlDetails, 1, 0);
            this.tlpDetails.Controls.Add(this.tlpRight, 2, 0);
            this.tlpDetails.Name = "tlpDetails";
            // 
            // imgSender
            // 
            resources.ApplyResources(this.imgSender, "imgSender");
            this.imgSender.Name = "imgSender";
            this.imgSender.TabStop = false;
            // 
            // pnlDetails
            // 
            resources.ApplyResources(this.pnlDetails, "pnlDetails");
            this.pnlDetails.Controls.Add(this.txtBCC);
            this.pnlDetails.Controls.Add(this.lblBCC);
            this.pnlDetails.Controls.Add(this.txtCC);
            this.pnlDetails.Controls.Add(this.lblCC);
            this.pnlDetails.Controls.Add(this.txtTo);
            this.pnlDetails.Controls.Add(this.lblToTitle);
            this.pnlDetails.Controls.Add(this.txtSender);
            this.pnlDetails.Name = "pnlDetails";
            // 
            // txtBCC
            // 
            this.txtBCC.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.txtBCC, "txtBCC");
            this.txtBCC.Name = "txtBCC";
            this.txtBCC.ReadOnly = true;
            this.txtBCC.TabStop = false;
            // 
            // lblBCC
            // 
            resources.ApplyResources(this.lblBCC, "lblBCC");
            this.lblBCC.Name = "lblBCC";
            this.lblBCC.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lblBCC_MouseClick);
            // 
            // txtCC
            // 
            this.txtCC.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.txtCC, "txtCC");
            this.txtCC.Name = "txtCC";
            this.txtCC.ReadOnly = true;
            this.txtCC.TabStop = false;
            // 
            // lblCC
            // 
            resources.ApplyResources(this.lblCC, "lblCC");
            this.lblCC.Name = "lblCC";
            this.lblCC.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lblCC_MouseClick);
            // 
            // txtTo
            // 
            this.txtTo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.txtTo, "txtTo");
            this.txtTo.Name = "txtTo";
            this.txtTo.ReadOnly = true;
            this.txtTo.TabStop = false;
            // 
            // lblToTitle
            // 
            resources.ApplyResources(this.lblToTitle, "lblToTitle");
            this.lblToTitle.Name = "lblToTitle";
            this.lblToTitle.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lblToTitle_MouseClick);
            // 
            // txtSender
            // 
            this.txtSender.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.txtSender, "txtSender");
            this.txtSender.Name = "txtSender";
            this.txtSender.ReadOnly = true;
            this.txtSender.MouseClick += new System.Windows.Forms.MouseEventHandler(this.txtSender_MouseClick);
            // 
            // tlpRight
            // 
            resources.ApplyResources(this.tlpRight, "tlpRight");
            this.tlpRight.Controls.Add(this.tlpButtons, 0, 0);
            this.tlpRight.Controls.Add(this.txtDate, 0, 1);
            this.tlpRight.Name = "tlpRight";
            // 
            // tlpButtons
            // 
            resources.ApplyResources(this.tlpButtons, "tlpButtons");
            this.tlpButtons.Controls.Add(this.btnReply, 1, 0);
            this.tlpButtons.Controls.Add(this.btnReplyAll, 2, 0);
            this.tlpButtons.Controls.Add(this.btnForward, 3, 0);
            this.tlpButtons.Controls.Add(this.btnOtherActions, 5, 0);
            this.tlpButtons.Name = "tlpButtons";
            // 
            // btnReply
            // 
            resources.ApplyResources(this.btnReply, "btnReply");
            this.btnReply.Image = global::Outlook2016AddIn.Properties.Resources.O16_reply;
            this.btnReply.Name = "btnReply";
            this.btnReply.UseVisualStyleBackColor = true;
            this.btnReply.Click += new System.EventHandler(this.btnReply_Click);
            // 
            // btnReplyAll
            // 
            resources.ApplyResources(this.btnReplyAll, "btnReplyAll");
            this.btnReplyAll.Image = global::Outlook2016AddIn.Properties.Resources.O16_reply_all;
            this.btnReplyAll.Name = "btnReplyAll";
            this.btnReplyAll.UseVisualStyleBackColor = true;
            this.btnReplyAll.Click += new System.EventHandler(this.btnReplyAll_Click);
            // 
            // btnForward
            // 
            resources.ApplyResources(this.btnForward, "btnForward");
            this.btnForward.Image = global::Outlook2016AddIn.Properties.Resources.O16_forward;
            this.btnForward.Name = "btnForward";
            this.btnForward.UseVisualStyleBackColor = true;
            this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
            // 
            // txtDate
            // 
            resources.ApplyResources(this.txtDate, "txtDate");
            this.txtDate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtDate.Name = "txtDate";
            this.txtDate.ReadOnly = true;
            // 
            // mnuOtherActions
            // 
            this.mnuOtherActions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniMeeting,
            this.mniForwardAsAttachment});
            this.mnuOtherActions.Name = "mnuOtherActions";
            resources.ApplyResources(this.mnuOtherActions, "mnuOtherActions");
            // 
            // mniMeeting
            // 
            this.mniMeeting.Image = global::Outlook2016AddIn.Properties.Resources.O16Meeting;
            this.mniMeeting.Name = "mniMeeting";
            resources.ApplyResources(this.mniMeeting, "mniMeeting");
            this.mniMeeting.Click += new System.EventHandler(this.mniMeeting_Click);
            // 
            // mniForwardAsAttachment
            // 
            this.mniForwardAsAttachment.Image = global::Outlook2016AddIn.Properties.Resources.O16ForwardAsAttachment;
            this.mniForwardAsAttachment.Name = "mniForwardAsAttachment";
            resources.ApplyResources(this.mniForwardAsAttachment, "mniForwardAsAttachment");
            this.mniForwardAsAttachment.Click += new System.EventHandler(this.forwardAsAttachmentToolStripMenuItem_Click);
            // 
            // O16MailHeaderControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tlpMain);
            this.Name = "O16MailHeaderControl";
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.tlpDetails.ResumeLayout(false);
            this.tlpDetails.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgSender)).EndInit();
            this.pnlDetails.ResumeLayout(false);
            this.pnlDetails.PerformLayout();
            this.tlpRight.ResumeLayout(false);
            this.tlpRight.PerformLayout();
            this.tlpButtons.ResumeLayout(false);
            this.tlpButtons.PerformLayout();
            this.mnuOtherActions.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtSubject;
        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private System.Windows.Forms.TableLayoutPanel tlpDetails;
        private System.Windows.Forms.PictureBox imgSender;
        private System.Windows.Forms.TextBox txtSender;
        private System.Windows.Forms.Panel pnlDetails;
        private System.Windows.Forms.Label lblToTitle;
        private System.Windows.Forms.TextBox txtTo;
        private System.Windows.Forms.Label lblCC;
        private System.Windows.Forms.TextBox txtCC;
        private System.Windows.Forms.Label lblBCC;
        private System.Windows.Forms.TextBox txtBCC;
        private System.Windows.Forms.TableLayoutPanel tlpRight;
        private System.Windows.Forms.TableLayoutPanel tlpButtons;
        private System.Windows.Forms.Button btnReply;
        private System.Windows.Forms.Button btnReplyAll;
        private System.Windows.Forms.Button btnForward;
        private System.Windows.Forms.Button btnOtherActions;
        private System.Windows.Forms.TextBox txtDate;
        private System.Windows.Forms.ContextMenuStrip mnuOtherActions;
        private System.Windows.Forms.ToolStripMenuItem mniMeeting;
        private System.Windows.Forms.ToolStripMenuItem mniForwardAsAttachment;
        private System.Windows.Forms.ToolTip toolTipOtherActions;
    }
}
