namespace Outlook2016AddIn.PaneControls
{
    partial class SpAccounts
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.FlowLayoutPanel flpAccounts;
        private System.Windows.Forms.TableLayoutPanel tlpControlsPanel;
        private System.Windows.Forms.Label lblState;
        private ControlsLibrary.Controls.SwpRegularButton btnRefreshAccounts;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpAccounts));
            this.btnRefreshAccounts = new ControlsLibrary.Controls.SwpRegularButton(this.components);
            this.flpAccounts = new System.Windows.Forms.FlowLayoutPanel();
            this.tlpControlsPanel = new System.Windows.Forms.TableLayoutPanel();
            this.lblState = new System.Windows.Forms.Label();
            this.tlpControlsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnRefreshAccounts
            // 
            resources.ApplyResources(this.btnRefreshAccounts, "btnRefreshAccounts");
            this.btnRefreshAccounts.Name = "btnRefreshAccounts";
            this.btnRefreshAccounts.UseVisualStyleBackColor = false;
            this.btnRefreshAccounts.Click += new System.EventHandler(this.btnRefreshAccounts_Click);
            // 
            // flpAccounts
            // 
            resources.ApplyResources(this.flpAccounts, "flpAccounts");
            this.flpAccounts.Name = "flpAccounts";
            // 
            // tlpControlsPanel
            // 
            resources.ApplyResources(this.tlpControlsPanel, "tlpControlsPanel");
            this.tlpControlsPanel.Controls.Add(this.btnRefreshAccounts, 0, 0);
            this.tlpControlsPanel.Controls.Add(this.lblState, 0, 1);
            this.tlpControlsPanel.Controls.Add(this.flpAccounts, 0, 2);
            this.tlpControlsPanel.Name = "tlpControlsPanel";
            // 
            // lblState
            // 
            resources.ApplyResources(this.lblState, "lblState");
            this.lblState.Name = "lblState";
            // 
            // SpAccounts
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.tlpControlsPanel);
            resources.ApplyResources(this, "$this");
            this.Name = "SpAccounts";
            this.Controls.SetChildIndex(this.tlpControlsPanel, 0);
            this.tlpControlsPanel.ResumeLayout(false);
            this.tlpControlsPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
