namespace Outlook2016AddIn.PaneControls
{
    partial class SpAccountChangePassword
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpAccountChangePassword));
            this.lblAccountTitle = new System.Windows.Forms.Label();
            this.lblAccount = new System.Windows.Forms.Label();
            this.txtOldPassword = new ControlsLibrary.Controls.SwpTextBox();
            this.txtNewPassword = new ControlsLibrary.Controls.SwpTextBox();
            this.txtConfirmPassword = new ControlsLibrary.Controls.SwpTextBox();
            this.btnChange = new ControlsLibrary.Controls.SwpAccentButton();
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.tlpMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblAccountTitle
            // 
            resources.ApplyResources(this.lblAccountTitle, "lblAccountTitle");
            this.lblAccountTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblAccountTitle.Name = "lblAccountTitle";
            // 
            // lblAccount
            // 
            resources.ApplyResources(this.lblAccount, "lblAccount");
            this.lblAccount.BackColor = System.Drawing.Color.Transparent;
            this.lblAccount.Name = "lblAccount";
            // 
            // txtOldPassword
            // 
            resources.ApplyResources(this.txtOldPassword, "txtOldPassword");
            this.txtOldPassword.Name = "txtOldPassword";
            // 
            // txtNewPassword
            // 
            resources.ApplyResources(this.txtNewPassword, "txtNewPassword");
            this.txtNewPassword.Name = "txtNewPassword";
            // 
            // txtConfirmPassword
            // 
            resources.ApplyResources(this.txtConfirmPassword, "txtConfirmPassword");
            this.txtConfirmPassword.Name = "txtConfirmPassword";
            // 
            // btnChange
            // 
            resources.ApplyResources(this.btnChange, "btnChange");
            this.btnChange.Name = "btnChange";
            this.btnChange.UseVisualStyleBackColor = false;
            this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
            // 
            // lblErrorMessage
            // 
            resources.ApplyResources(this.lblErrorMessage, "lblErrorMessage");
            this.lblErrorMessage.Name = "lblErrorMessage";
            // 
            // tlpMain
            // 
            resources.ApplyResources(this.tlpMain, "tlpMain");
            this.tlpMain.Controls.Add(this.lblAccountTitle, 0, 0);
            this.tlpMain.Controls.Add(this.lblAccount, 0, 1);
            this.tlpMain.Controls.Add(this.txtOldPassword, 0, 2);
            this.tlpMain.Controls.Add(this.txtNewPassword, 0, 3);
            this.tlpMain.Controls.Add(this.txtConfirmPassword, 0, 4);
            this.tlpMain.Controls.Add(this.btnChange, 0, 5);
            this.tlpMain.Controls.Add(this.lblErrorMessage, 0, 6);
            this.tlpMain.Name = "tlpMain";
            // 
            // SpAccountChangePassword
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tlpMain);
            this.Name = "SpAccountChangePassword";
            this.Controls.SetChildIndex(this.tlpMain, 0);
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblAccountTitle;
        private System.Windows.Forms.Label lblAccount;
        private ControlsLibrary.Controls.SwpTextBox txtOldPassword;
        private ControlsLibrary.Controls.SwpTextBox txtNewPassword;
        private ControlsLibrary.Controls.SwpTextBox txtConfirmPassword;
        private ControlsLibrary.Controls.SwpAccentButton btnChange;
        private System.Windows.Forms.Label lblErrorMessage;
        private System.Windows.Forms.TableLayoutPanel tlpMain;
    }
}
