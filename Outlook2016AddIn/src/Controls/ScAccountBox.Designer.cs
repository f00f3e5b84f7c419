using ControlsLibrary.Controls;

namespace Outlook2016AddIn.Controls
{
    partial class ScAccountBox
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label lblAccount;
        private System.Windows.Forms.FlowLayoutPanel flpCompanies;
        private System.Windows.Forms.Label lblConnectState;
        private System.Windows.Forms.Label lblErrorMessage;
        private System.Windows.Forms.TableLayoutPanel tlpStructure;
        private System.Windows.Forms.TableLayoutPanel flpButtons;
        private SwpRegularButton btnDetails;
        private System.Windows.Forms.LinkLabel lnkVersionUpdate;
        private SwpRegularButton btnAction;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScAccountBox));
            this.lblAccount = new System.Windows.Forms.Label();
            this.flpCompanies = new System.Windows.Forms.FlowLayoutPanel();
            this.lblConnectState = new System.Windows.Forms.Label();
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.btnDetails = new SwpRegularButton(this.components);
            this.btnAction = new SwpRegularButton(this.components);
            this.tlpStructure = new System.Windows.Forms.TableLayoutPanel();
            this.flpButtons = new System.Windows.Forms.TableLayoutPanel();
            this.lnkVersionUpdate = new System.Windows.Forms.LinkLabel();
            this.tlpStructure.SuspendLayout();
            this.flpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblAccount
            // 
            resources.ApplyResources(this.lblAccount, "lblAccount");
            this.lblAccount.Name = "lblAccount";
            // 
            // flpCompanies
            // 
            resources.ApplyResources(this.flpCompanies, "flpCompanies");
            this.flpCompanies.Name = "flpCompanies";
            // 
            // lblConnectState
            // 
            resources.ApplyResources(this.lblConnectState, "lblConnectState");
            this.lblConnectState.Name = "lblConnectState";
            // 
            // lblErrorMessage
            // 
            resources.ApplyResources(this.lblErrorMessage, "lblErrorMessage");
            this.lblErrorMessage.Name = "lblErrorMessage";
            this.lblErrorMessage.TextChanged += new System.EventHandler(this.lblErrorMessage_TextChanged);
            // 
            // btnDetails
            // 
            resources.ApplyResources(this.btnDetails, "btnDetails");
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.UseVisualStyleBackColor = false;
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // btnAction
            // 
            resources.ApplyResources(this.btnAction, "btnAction");
            this.btnAction.Name = "btnAction";
            this.btnAction.UseVisualStyleBackColor = false;
            this.btnAction.Click += new System.EventHandler(this.btnAction_Click);
            // 
            // tlpStructure
            // 
            resources.ApplyResources(this.tlpStructure, "tlpStructure");
            this.tlpStructure.Controls.Add(this.lblAccount, 0, 0);
            this.tlpStructure.Controls.Add(this.flpCompanies, 0, 1);
            this.tlpStructure.Controls.Add(this.lblConnectState, 0, 2);
            this.tlpStructure.Controls.Add(this.flpButtons, 0, 3);
            this.tlpStructure.Controls.Add(this.lblErrorMessage, 0, 4);
            this.tlpStructure.Controls.Add(this.lnkVersionUpdate, 0, 5);
            this.tlpStructure.Name = "tlpStructure";
            this.tlpStructure.Resize += new System.EventHandler(this.tlpStructure_Resize);
            // 
            // flpButtons
            // 
            resources.ApplyResources(this.flpButtons, "flpButtons");
            this.flpButtons.Controls.Add(this.btnAction, 0, 0);
            this.flpButtons.Controls.Add(this.btnDetails, 2, 0);
            this.flpButtons.Name = "flpButtons";
            // 
            // lnkVersionUpdate
            // 
            resources.ApplyResources(this.lnkVersionUpdate, "lnkVersionUpdate");
            this.lnkVersionUpdate.Name = "lnkVersionUpdate";
            this.lnkVersionUpdate.TabStop = true;
            this.lnkVersionUpdate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkVersionUpdate_LinkClicked);
            // 
            // ScAccountBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tlpStructure);
            this.Name = "ScAccountBox";
            this.tlpStructure.ResumeLayout(false);
            this.tlpStructure.PerformLayout();
            this.flpButtons.ResumeLayout(false);
            this.flpButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
