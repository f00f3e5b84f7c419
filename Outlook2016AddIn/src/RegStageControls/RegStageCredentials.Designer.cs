using System.ComponentModel;
using System.Windows.Forms;
using ControlsLibrary.Controls;

namespace Outlook2016AddIn.RegStageControls
{
	partial class RegStageCredentials
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components = new Container();

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
				components = null;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Outlook2016AddIn.RegStageControls.RegStageCredentials));
			this.imgStepCredentional = new System.Windows.Forms.PictureBox();
			this.imgStepVerificationCode = new System.Windows.Forms.PictureBox();
			this.imgStepAccountPassword = new System.Windows.Forms.PictureBox();
			this.imgProgressRange = new System.Windows.Forms.PictureBox();
			this.imgProgressAccent = new System.Windows.Forms.PictureBox();
			this.lblCredentialsStage = new System.Windows.Forms.Label();
			this.lblCompany = new System.Windows.Forms.Label();
			this.lblAccount = new System.Windows.Forms.Label();
			this.lblRegistrationCodeStage = new System.Windows.Forms.Label();
			this.lblPasswordStage = new System.Windows.Forms.Label();
			this.lblErrorMessage = new System.Windows.Forms.Label();
			this.lblDescription = new System.Windows.Forms.Label();
			this.cbxAccount = new ControlsLibrary.Controls.SwpComboBox();
			this.txtAccount = new ControlsLibrary.Controls.SwpTextBox();
			this.txtCompany = new ControlsLibrary.Controls.SwpTextBox();
			this.imgSpinner = new System.Windows.Forms.PictureBox();
			this.cbxCompany = new ControlsLibrary.Controls.SwpComboBox();
			((System.ComponentModel.ISupportInitialize)(this.imgStepCredentional)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imgStepVerificationCode)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imgStepAccountPassword)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imgProgressRange)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imgProgressAccent)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imgSpinner)).BeginInit();
			this.SuspendLayout();
			// 
			// imgStepCredentional
			// 
			this.imgStepCredentional.BackColor = System.Drawing.Color.Transparent;
			this.imgStepCredentional.Image = global::Outlook2016AddIn.Properties.Resources.registration_icon_current;
			resources.ApplyResources(this.imgStepCredentional, "imgStepCredentional");
			this.imgStepCredentional.Name = "imgStepCredentional";
			this.imgStepCredentional.TabStop = false;
			// 
			// imgStepVerificationCode
			// 
			this.imgStepVerificationCode.BackColor = System.Drawing.Color.Transparent;
			this.imgStepVerificationCode.Image = global::Outlook2016AddIn.Properties.Resources.registration_icon_next;
			resources.ApplyResources(this.imgStepVerificationCode, "imgStepVerificationCode");
			this.imgStepVerificationCode.Name = "imgStepVerificationCode";
			this.imgStepVerificationCode.TabStop = false;
			// 
			// imgStepAccountPassword
			// 
			this.imgStepAccountPassword.BackColor = System.Drawing.Color.Transparent;
			this.imgStepAccountPassword.Image = global::Outlook2016AddIn.Properties.Resources.registration_icon_next;
			resources.ApplyResources(this.imgStepAccountPassword, "imgStepAccountPassword");
			this.imgStepAccountPassword.Name = "imgStepAccountPassword";
			this.imgStepAccountPassword.TabStop = false;
			// 
			// imgProgressRange
			// 
			resources.ApplyResources(this.imgProgressRange, "imgProgressRange");
			this.imgProgressRange.Name = "imgProgressRange";
			this.imgProgressRange.TabStop = false;
			// 
			// imgProgressAccent
			// 
			resources.ApplyResources(this.imgProgressAccent, "imgProgressAccent");
			this.imgProgressAccent.Name = "imgProgressAccent";
			this.imgProgressAccent.TabStop = false;
			// 
			// lblCredentialsStage
			// 
			this.lblCredentialsStage.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblCredentialsStage, "lblCredentialsStage");
			this.lblCredentialsStage.Name = "lblCredentialsStage";
			// 
			// lblCompany
			// 
			this.lblCompany.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblCompany, "lblCompany");
			this.lblCompany.Name = "lblCompany";
			// 
			// lblAccount
			// 
			this.lblAccount.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblAccount, "lblAccount");
			this.lblAccount.Name = "lblAccount";
			// 
			// lblRegistrationCodeStage
			// 
			this.lblRegistrationCodeStage.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblRegistrationCodeStage, "lblRegistrationCodeStage");
			this.lblRegistrationCodeStage.Name = "lblRegistrationCodeStage";
			// 
			// lblPasswordStage
			// 
			this.lblPasswordStage.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblPasswordStage, "lblPasswordStage");
			this.lblPasswordStage.Name = "lblPasswordStage";
			// 
			// lblErrorMessage
			// 
			this.lblErrorMessage.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblErrorMessage, "lblErrorMessage");
			this.lblErrorMessage.Name = "lblErrorMessage";
			// 
			// lblDescription
			// 
			this.lblDescription.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblDescription, "lblDescription");
			this.lblDescription.Name = "lblDescription";
			// 
			// cbxAccount
			// 
			resources.ApplyResources(this.cbxAccount, "cbxAccount");
			this.cbxAccount.Name = "cbxAccount";
			this.cbxAccount.SelectedIndexChanged += new System.EventHandler(this.cbxAccount_SelectedIndexChanged);
			// 
			// txtAccount
			// 
			resources.ApplyResources(this.txtAccount, "txtAccount");
			this.txtAccount.Name = "txtAccount";
			this.txtAccount.TextChanged += new System.EventHandler(this.txtAccount_TextChanged);
			// 
			// txtCompany
			// 
			resources.ApplyResources(this.txtCompany, "txtCompany");
			this.txtCompany.Name = "txtCompany";
			this.txtCompany.TextChanged += new System.EventHandler(this.txtCompany_TextChanged);
			// 
			// imgSpinner
			// 
			this.imgSpinner.BackColor = System.Drawing.Color.Transparent;
			this.imgSpinner.Image = global::Outlook2016AddIn.Properties.Resources.panel_icon_spinner;
			resources.ApplyResources(this.imgSpinner, "imgSpinner");
			this.imgSpinner.Name = "imgSpinner";
			this.imgSpinner.TabStop = false;
			// 
			// cbxCompany
			// 
			this.cbxCompany.DisplayMember = "Description";
			resources.ApplyResources(this.cbxCompany, "cbxCompany");
			this.cbxCompany.Name = "cbxCompany";
			this.cbxCompany.ValueMember = "Domain";
			this.cbxCompany.SelectedIndexChanged += new System.EventHandler(this.cbxCompany_SelectedIndexChanged);
			// 
			// RegStageCredentials
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.imgSpinner);
			this.Controls.Add(this.lblCompany);
			this.Controls.Add(this.lblAccount);
			this.Controls.Add(this.lblErrorMessage);
			this.Controls.Add(this.txtAccount);
			this.Controls.Add(this.txtCompany);
			this.Controls.Add(this.imgStepAccountPassword);
			this.Controls.Add(this.imgStepVerificationCode);
			this.Controls.Add(this.imgStepCredentional);
			this.Controls.Add(this.imgProgressRange);
			this.Controls.Add(this.imgProgressAccent);
			this.Controls.Add(this.lblPasswordStage);
			this.Controls.Add(this.lblRegistrationCodeStage);
			this.Controls.Add(this.lblCredentialsStage);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.cbxAccount);
			this.Controls.Add(this.cbxCompany);
			this.Name = "RegStageCredentials";
			resources.ApplyResources(this, "$this");
			((System.ComponentModel.ISupportInitialize)(this.imgStepCredentional)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imgStepVerificationCode)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imgStepAccountPassword)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imgProgressRange)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imgProgressAccent)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imgSpinner)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private PictureBox imgStepCredentional;
		private PictureBox imgStepVerificationCode;
		private PictureBox imgStepAccountPassword;
		private PictureBox imgProgressRange;
		private PictureBox imgProgressAccent;
		private Label lblCredentialsStage;
		private Label lblCompany;
		private SwpTextBox txtCompany;
		private Label lblAccount;
		private SwpTextBox txtAccount;
		private Label lblRegistrationCodeStage;
		private Label lblPasswordStage;
		private Label lblErrorMessage;
		private SwpComboBox cbxAccount;
		private Label lblDescription;
		private PictureBox imgSpinner;
		private SwpComboBox cbxCompany;
	}
}
