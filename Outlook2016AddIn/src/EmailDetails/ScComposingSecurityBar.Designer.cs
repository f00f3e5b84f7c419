namespace Outlook2016AddIn.EmailDetails
{
	using System.ComponentModel;
	using ClientTypes;
	using ControlsLibrary.Controls;
	using Helpers;
	using Outlook2016AddIn.Properties;
	using Utils;

	public partial class  ScComposingSecurityBar
	{
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScComposingSecurityBar));
			this.lblState = new System.Windows.Forms.Label();
			this.btnSecure = new System.Windows.Forms.LinkLabel();
			this.btnUnproteced = new System.Windows.Forms.LinkLabel();
			this.imgInfo = new System.Windows.Forms.PictureBox();
			this.imgState = new System.Windows.Forms.PictureBox();
			this.txtInfo = new SwpRichTextBox(this.components);
			this.tlpStructure = new System.Windows.Forms.TableLayoutPanel();
			this.pnlActions = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.imgInfo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imgState)).BeginInit();
			this.tlpStructure.SuspendLayout();
			this.pnlActions.SuspendLayout();
			this.SuspendLayout();
			resources.ApplyResources(this.lblState, "lblState");
			this.lblState.Name = "lblState";
			resources.ApplyResources(this.btnSecure, "btnSecure");
			this.btnSecure.BackColor = System.Drawing.Color.Transparent;
			this.btnSecure.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.btnSecure.Name = "btnSecure";
			this.btnSecure.TabStop = true;
			this.btnSecure.LinkClicked += this.btnSecure_LinkClicked;
			resources.ApplyResources(this.btnUnproteced, "btnUnproteced");
			this.btnUnproteced.BackColor = System.Drawing.Color.Transparent;
			this.btnUnproteced.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.btnUnproteced.Name = "btnUnproteced";
			this.btnUnproteced.TabStop = true;
			this.btnUnproteced.LinkClicked += this.btnUnproteced_LinkClicked;
			resources.ApplyResources(this.imgInfo, "imgInfo");
			this.imgInfo.Image = global::Outlook2016AddIn.Properties.Resources.panel_icon_info;
			this.imgInfo.Name = "imgInfo";
			this.imgInfo.TabStop = false;
			resources.ApplyResources(this.imgState, "imgState");
			this.imgState.Image = global::Outlook2016AddIn.Properties.Resources.panel_icon_security_off;
			this.imgState.Name = "imgState";
			this.imgState.TabStop = false;
			this.txtInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.txtInfo, "txtInfo");
			this.txtInfo.Name = "txtInfo";
			this.txtInfo.ReadOnly = true;
			this.txtInfo.TabStop = false;
			this.txtInfo.LinkClicked += this.txtInfo_LinkClicked;
			resources.ApplyResources(this.tlpStructure, "tlpStructure");
			this.tlpStructure.Controls.Add(this.imgInfo, 0, 0);
			this.tlpStructure.Controls.Add(this.imgState, 0, 1);
			this.tlpStructure.Controls.Add(this.txtInfo, 1, 0);
			this.tlpStructure.Controls.Add(this.pnlActions, 1, 1);
			this.tlpStructure.Name = "tlpStructure";
			this.pnlActions.Controls.Add(this.lblState);
			this.pnlActions.Controls.Add(this.btnUnproteced);
			this.pnlActions.Controls.Add(this.btnSecure);
			resources.ApplyResources(this.pnlActions, "pnlActions");
			this.pnlActions.Name = "pnlActions";
			this.pnlActions.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlActions_Paint);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.tlpStructure);
			this.Name = "ScComposingSecurityBar";
			resources.ApplyResources(this, "$this");
			((System.ComponentModel.ISupportInitialize)(this.imgInfo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imgState)).EndInit();
			this.tlpStructure.ResumeLayout(false);
			this.pnlActions.ResumeLayout(false);
			this.pnlActions.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Label lblState;
		private System.Windows.Forms.LinkLabel btnSecure;
		private System.Windows.Forms.LinkLabel btnUnproteced;
		private System.Windows.Forms.PictureBox imgInfo;
		private System.Windows.Forms.PictureBox imgState;
		private SwpRichTextBox txtInfo;
		private System.Windows.Forms.TableLayoutPanel tlpStructure;
		private System.Windows.Forms.Panel pnlActions;
	}
}
