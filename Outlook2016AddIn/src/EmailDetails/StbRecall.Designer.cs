using System;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.DataAnnotations;
using System.Web;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Scalables;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Helpers;
using ClientTypes;

using Outlook2016AddIn.Controls;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.EmailDetails
{
	public class StbRecall : ScScalableUserControl, IPane, IInitablePane, IRecallControl
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TableLayoutPanel tlpMain;
		private ScLabel lblInfo;
		private System.Windows.Forms.Label lblState;
		private SwpAccentButton btnRecall;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
        {
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
					components = null;
				}

				CommonTypes.DisposeAllControls(this);
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StbRecall));
			this.btnRecall = new ControlsLibrary.Controls.SwpAccentButton();
			this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
			this.lblState = new System.Windows.Forms.Label();
			this.lblInfo = new ControlsLibrary.Controls.ScLabel();
			this.tlpMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnRecall
			// 
			resources.ApplyResources(this.btnRecall, "btnRecall");
			this.btnRecall.Name = "btnRecall";
			this.btnRecall.UseVisualStyleBackColor = true;
			this.btnRecall.Click += new System.EventHandler(this.btnRecall_Click);
			// 
			// tlpMain
			// 
			resources.ApplyResources(this.tlpMain, "tlpMain");
			this.tlpMain.Controls.Add(this.btnRecall, 0, 0);
			this.tlpMain.Controls.Add(this.lblState, 0, 1);
			this.tlpMain.Controls.Add(this.lblInfo, 0, 2);
			this.tlpMain.Name = "tlpMain";
			// 
			// lblState
			// 
			resources.ApplyResources(this.lblState, "lblState");
			this.lblState.Name = "lblState";
			// 
			// lblInfo
			// 
			resources.ApplyResources(this.lblInfo, "lblInfo");
			this.lblInfo.Name = "lblInfo";
			// 
			// StbRecall
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.tlpMain);
			this.Name = "StbRecall";
			this.tlpMain.ResumeLayout(false);
			this.tlpMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public StbRecall()
		{
			InitializeComponent();
			CustomDesigner();
		}

		void IInitablePane.Init()
        {
			btnRecall.Enabled = true;
			lblState.Visible = false;
		}

		public event EventHandler Recall;

		void IRecallControl.Init(string displayText, Font titleFont)
        {
		}

		void IRecallControl.UpdateState(string stateText, Image stateImage)
        {
			if (stateImage != null)
			{
				AdjustControls(false);
			}

			lblState.ShowTextPrimary(stateText);
		}

		public virtual void CustomDesigner()
		{
			BackColor = SettingsManager.Clr_Theme_Background;
			Font = CommonTypes.Scaled(SettingsManager.Font_Base, ScaleFactor);
			ForeColor = SettingsManager.Clr_Theme_Text_Primary;
		}

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);
            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }

		private void ShowRecallState(IResult<ResourceStatusEnum> result)
        {
			lblState.Visible = true;

			if(result.IsError())
            {
				lblState.ShowError(result);
				return;
			}

			lblState.ShowTextPrimary(result.Value.ToString());
		}

		private void btnRecall_Click(object sender, EventArgs e)
        {
			Recall?.Invoke(this, EventArgs.Empty);
		}

		private void AdjustControls(bool enabled)
        {
			btnRecall.Enabled = enabled;
		}
	}
}
