namespace Outlook2016AddIn.PaneControls
{
    partial class SpAccountConnect
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpAccountConnect));
            this.lblAccount = new System.Windows.Forms.Label();
            this.btnConnect = new ControlsLibrary.Controls.SwpAccentButton();
            this.btnRestore = new System.Windows.Forms.LinkLabel();
            this.lblType = new System.Windows.Forms.Label();
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.txtPassword = new ControlsLibrary.Controls.SwpTextBox();
            this.txtNewPassword = new ControlsLibrary.Controls.SwpTextBox();
            this.txtConPassword = new ControlsLibrary.Controls.SwpTextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblAccountTitle = new System.Windows.Forms.Label();
            this.lblTypeTitle = new System.Windows.Forms.Label();
            this.lblCompanyTitle = new System.Windows.Forms.Label();
            this.flpCompany = new System.Windows.Forms.FlowLayoutPanel();
            this.tlpControlsPanel = new System.Windows.Forms.TableLayoutPanel();
            this.pnlButtons = new System.Windows.Forms.TableLayoutPanel();
            this.btnCancel = new ControlsLibrary.Controls.SwpRegularButton(this.components);
            this.tlpControlsPanel.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblAccount
            // 
            resources.ApplyResources(this.lblAccount, "lblAccount");
            this.lblAccount.Name = "lblAccount";
            // 
            // btnConnect
            // 
            resources.ApplyResources(this.btnConnect, "btnConnect");
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.UseVisualStyleBackColor = false;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnRestore
            // 
            resources.ApplyResources(this.btnRestore, "btnRestore");
            this.btnRestore.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.TabStop = true;
            this.btnRestore.Click += new System.EventHandler(this.btnRestore_Click);
            // 
            // lblType
            // 
            resources.ApplyResources(this.lblType, "lblType");
            this.lblType.Name = "lblType";
            // 
            // lblErrorMessage
            // 
            resources.ApplyResources(this.lblErrorMessage, "lblErrorMessage");
            this.lblErrorMessage.Name = "lblErrorMessage";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            // 
            // txtNewPassword
            // 
            resources.ApplyResources(this.txtNewPassword, "txtNewPassword");
            this.txtNewPassword.Name = "txtNewPassword";
            // 
            // txtConPassword
            // 
            resources.ApplyResources(this.txtConPassword, "txtConPassword");
            this.txtConPassword.Name = "txtConPassword";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // lblAccountTitle
            // 
            resources.ApplyResources(this.lblAccountTitle, "lblAccountTitle");
            this.lblAccountTitle.Name = "lblAccountTitle";
            // 
            // lblTypeTitle
            // 
            resources.ApplyResources(this.lblTypeTitle, "lblTypeTitle");
            this.lblTypeTitle.Name = "lblTypeTitle";
            // 
            // lblCompanyTitle
            // 
            resources.ApplyResources(this.lblCompanyTitle, "lblCompanyTitle");
            this.lblCompanyTitle.Name = "lblCompanyTitle";
            // 
            // flpCompany
            // 
            resources.ApplyResources(this.flpCompany, "flpCompany");
            this.flpCompany.Name = "flpCompany";
            // 
            // tlpControlsPanel
            // 
            resources.ApplyResources(this.tlpControlsPanel, "tlpControlsPanel");
            this.tlpControlsPanel.Controls.Add(this.lblPassword, 0, 0);
            this.tlpControlsPanel.Controls.Add(this.txtPassword, 0, 1);
            this.tlpControlsPanel.Controls.Add(this.txtNewPassword, 0, 2);
            this.tlpControlsPanel.Controls.Add(this.txtConPassword, 0, 3);
            this.tlpControlsPanel.Controls.Add(this.lblErrorMessage, 0, 4);
            this.tlpControlsPanel.Controls.Add(this.pnlButtons, 0, 5);
            this.tlpControlsPanel.Controls.Add(this.btnRestore, 0, 6);
            this.tlpControlsPanel.Controls.Add(this.lblAccountTitle, 0, 7);
            this.tlpControlsPanel.Controls.Add(this.lblAccount, 0, 8);
            this.tlpControlsPanel.Controls.Add(this.lblTypeTitle, 0, 9);
            this.tlpControlsPanel.Controls.Add(this.lblType, 0, 10);
            this.tlpControlsPanel.Controls.Add(this.lblCompanyTitle, 0, 11);
            this.tlpControlsPanel.Controls.Add(this.flpCompany, 0, 12);
            this.tlpControlsPanel.Name = "tlpControlsPanel";
            // 
            // pnlButtons
            // 
            resources.ApplyResources(this.pnlButtons, "pnlButtons");
            this.pnlButtons.Controls.Add(this.btnConnect, 0, 0);
            this.pnlButtons.Controls.Add(this.btnCancel, 1, 0);
            this.pnlButtons.Name = "pnlButtons";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // SpAccountConnect
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tlpControlsPanel);
            this.Name = "SpAccountConnect";
            this.Controls.SetChildIndex(this.tlpControlsPanel, 0);
            this.tlpControlsPanel.ResumeLayout(false);
            this.tlpControlsPanel.PerformLayout();
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblAccount;
        private ControlsLibrary.Controls.SwpTextBox txtPassword;
        private ControlsLibrary.Controls.SwpTextBox txtNewPassword;
        private ControlsLibrary.Controls.SwpTextBox txtConPassword;
        private ControlsLibrary.Controls.SwpAccentButton btnConnect;
        private System.Windows.Forms.LinkLabel btnRestore;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.Label lblErrorMessage;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblAccountTitle;
        private System.Windows.Forms.Label lblTypeTitle;
        private System.Windows.Forms.Label lblCompanyTitle;
        private System.Windows.Forms.FlowLayoutPanel flpCompany;
        private System.Windows.Forms.TableLayoutPanel tlpControlsPanel;
        private System.Windows.Forms.TableLayoutPanel pnlButtons;
        private ControlsLibrary.Controls.SwpRegularButton btnCancel;
    }
}
