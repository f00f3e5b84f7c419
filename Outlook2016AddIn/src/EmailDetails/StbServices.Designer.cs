namespace Outlook2016AddIn.EmailDetails
{
    partial class StbServices
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearButtons();

                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StbServices));
            this.flpButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.lblInfo = new ControlsLibrary.Controls.ScLabel();
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.btnAddAccount = new ControlsLibrary.Controls.SwpRegularButton(this.components);
            this.tlpMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // flpButtons
            // 
            resources.ApplyResources(this.flpButtons, "flpButtons");
            this.flpButtons.Name = "flpButtons";
            // 
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.Name = "lblInfo";
            // 
            // tlpMain
            // 
            resources.ApplyResources(this.tlpMain, "tlpMain");
            this.tlpMain.Controls.Add(this.lblInfo, 0, 0);
            this.tlpMain.Controls.Add(this.flpButtons, 0, 1);
            this.tlpMain.Controls.Add(this.btnAddAccount, 0, 2);
            this.tlpMain.Name = "tlpMain";
            // 
            // btnAddAccount
            // 
            resources.ApplyResources(this.btnAddAccount, "btnAddAccount");
            this.btnAddAccount.Name = "btnAddAccount";
            this.btnAddAccount.UseVisualStyleBackColor = true;
            this.btnAddAccount.Click += new System.EventHandler(this.btnAddAccount_Click);
            // 
            // StbServices
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tlpMain);
            this.Name = "StbServices";
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flpButtons;
        private ControlsLibrary.Controls.ScLabel lblInfo;
        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private ControlsLibrary.Controls.SwpRegularButton btnAddAccount;
    }
}
