namespace Outlook2016AddIn.EmailDetails
{
    partial class StbRestrictions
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StbRestrictions));
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.lblInfo = new ControlsLibrary.Controls.ScLabel();
            this.chkReply = new ControlsLibrary.Controls.SwcCheckBox(this.components);
            this.chkForward = new ControlsLibrary.Controls.SwcCheckBox(this.components);
            this.chkCopy = new ControlsLibrary.Controls.SwcCheckBox(this.components);
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.tlpMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpMain
            // 
            resources.ApplyResources(this.tlpMain, "tlpMain");
            this.tlpMain.Controls.Add(this.lblInfo, 0, 0);
            this.tlpMain.Controls.Add(this.chkReply, 0, 1);
            this.tlpMain.Controls.Add(this.chkForward, 0, 2);
            this.tlpMain.Controls.Add(this.chkCopy, 0, 3);
            this.tlpMain.Controls.Add(this.lblErrorMessage, 0, 4);
            this.tlpMain.Name = "tlpMain";
            // 
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.UseMnemonic = false;
            // 
            // chkReply
            // 
            this.chkReply.AutoCheck = false;
            resources.ApplyResources(this.chkReply, "chkReply");
            this.chkReply.Name = "chkReply";
            this.chkReply.Tag = ClientTypes.RestrictionsEnum.CanReply;
            this.chkReply.UseVisualStyleBackColor = false;
            this.chkReply.Click += new System.EventHandler(this.Restrictions_Click);
            // 
            // chkForward
            // 
            this.chkForward.AutoCheck = false;
            resources.ApplyResources(this.chkForward, "chkForward");
            this.chkForward.Name = "chkForward";
            this.chkForward.Tag = ClientTypes.RestrictionsEnum.CanForward;
            this.chkForward.UseVisualStyleBackColor = false;
            this.chkForward.Click += new System.EventHandler(this.Restrictions_Click);
            // 
            // chkCopy
            // 
            this.chkCopy.AutoCheck = false;
            resources.ApplyResources(this.chkCopy, "chkCopy");
            this.chkCopy.Name = "chkCopy";
            this.chkCopy.Tag = ClientTypes.RestrictionsEnum.CanCopy;
            this.chkCopy.UseMnemonic = false;
            this.chkCopy.UseVisualStyleBackColor = false;
            this.chkCopy.Click += new System.EventHandler(this.Restrictions_Click);
            // 
            // lblErrorMessage
            // 
            resources.ApplyResources(this.lblErrorMessage, "lblErrorMessage");
            this.lblErrorMessage.Name = "lblErrorMessage";
            this.lblErrorMessage.UseMnemonic = false;
            // 
            // StbRestrictions
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tlpMain);
            this.Name = "StbRestrictions";
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private ControlsLibrary.Controls.ScLabel lblInfo;
        private ControlsLibrary.Controls.SwcCheckBox chkReply;
        private ControlsLibrary.Controls.SwcCheckBox chkForward;
        private ControlsLibrary.Controls.SwcCheckBox chkCopy;
        private System.Windows.Forms.Label lblErrorMessage;
    }
}
