/*
 * A card for one external user that shows the login, an editable phone box and an error label. The
 * generic IInitablePane.Init stores the User, fills the phone box and shows the user's error code;
 * the parameterless Init throws. Editing the phone sets isPhoneChanged and runs a local check for
 * an empty or incomplete number. Validate and UserValue rely on that local check only when the
 * user's stored CheckResult reports an incorrect phone. UpdateResult takes a newer User for the
 * same login and clears isPhoneChanged. All error display goes through ShowError, which also
 * rebuilds the tooltip.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Outlook2016AddIn.Controls
{
    public class ScExtUserBox : SwpBorderedControl, IExtUserBox, IInitablePane<User, IEnumerable<ICountryPhoneCode>>, IInitablePane, IValidatableObject, IPane, ILocalizable
    {
		public ScExtUserBox() 
		{
			InitializeComponent();

			CustomDesigner();
		}	
		

        public void CustomDesigner()
        {
            lblUser.Font = SettingsManager.Font_H2Semibold;
			lblErrorMessage.ForeColor = SettingsManager.Clr_Text_Error;

			txtPhone.BackColor = SettingsManager.Clr_Theme_ControlBackground;
			txtPhone.ForeColor = SettingsManager.Clr_Theme_Text_Primary;

			BackColor = SettingsManager.Clr_Theme_ControlBackground;
			BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
			Font = SettingsManager.Font_Base;
			ForeColor = SettingsManager.Clr_Theme_Text_Primary;		
		} 


		IContainer IExtUserBox.Components 
		{ 
		    get { return components; }
		    set { components = value; }
		} 
	

		void IInitablePane.Init()
		{
			throw new NotSupportedException();
		}


		/// <summary>
		/// The phone box is set up with the supported countries before the stored phone is
		/// assigned. The final call applies the theme colours of IPane.CustomDesigner over those
		/// set in the constructor.
		/// </summary>
		void IInitablePane<User, IEnumerable<ICountryPhoneCode>>.Init(User user, IEnumerable<ICountryPhoneCode> supportedCountries)
		{
			this.InitResources(txtPhone, supportedCountries);			

			extUser = user;
			lblUser.Text = user.Login;
			txtPhone.Value = user.Phone;
			if (user.ErrorCode != null)
			{
				ShowError(user.ErrorCode);
			}
			UpdateToolTipText();

			((IPane)this).CustomDesigner();
		}	


		/// <summary>
		/// The stored check result is trusted unless it reports a missing or incorrect phone and the
		/// user has since typed a number; then the typed value is rechecked. A set result, when present,
		/// takes priority over the check result as the error text.
		/// </summary>
		IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
		{
			string error = null;

			var checkResult = extUser.CheckResult;
			if(checkResult.IsPhoneIncorrect() && isPhoneChanged)
			{
				checkResult = CheckPhoneNumber();
			}
			
			if(checkResult.IsInvalid())
			{
				if(extUser.SetResult != default(UserSetResultEnum))
				{
					error = extUser.SetResult.AsString();
				}
				else
				{
					error = checkResult.AsString();
				}
			}

			if (error != null)			
			{
				ShowError(error);
				// The result carries the login and the error text as its message arguments.
				yield return new ValidationResult(ResultsEnum.Err_InvalidParams.ToResource(),
					new [] { extUser.Login, error });
			}
		}


		/// <summary>
		/// The typed phone is copied into the user only when the stored check reports an incorrect
		/// phone and the typed value passes the local check. The same User object is returned in
		/// every case.
		/// </summary>
		User IExtUserBox.UserValue
		{
			get
			{
				if (extUser.CheckResult.IsPhoneIncorrect() && !CheckPhoneNumber().IsPhoneIncorrect())
				{
					extUser.Phone = txtPhone.Value;
				}

				return extUser;
			}
		}


		/// <summary>
		/// A user with a different login is ignored, but the current user's error is still shown
		/// again or cleared. Clearing isPhoneChanged makes Validate rely on the new CheckResult
		/// until the phone is edited again.
		/// </summary>
		void IExtUserBox.UpdateResult(User newUser)
		{
			isPhoneChanged = false;

			if (extUser.Login == newUser.Login)
			{
				extUser = newUser;
			}

			if (extUser.ErrorCode != null)
			{
				ShowError(extUser.ErrorCode);
			}
			else
			{
				ShowError(null);
			}
		}


		/// <summary>
		/// Shows the error code again and rebuilds the tooltip so that their text is produced after
		/// the culture change.
		/// </summary>
		void ILocalizable.ChangeCulture(CultureInfo culture)
		{
			if (extUser.ErrorCode != null)
			{
				ShowError(extUser.ErrorCode);
			}
			UpdateToolTipText();
		}


		protected override void OnScaleFactorChanged(float prevScale)
		{
			base.OnScaleFactorChanged(prevScale);

			CommonTypes.SetScaled(this, ScaleFactor, prevScale);
		}


		public override IEnumerable<Control> GetScalableChilds()
		{
			return new Control[] { lblUser, txtPhone };
		}


		/// <summary>
		/// The tooltip is turned off while the user edits, and ShowError turns it back on through
		/// UpdateToolTipText.
		/// </summary>
		private void txtPhone_ValueChanged(object sender, EventArgs e)
		{
			isPhoneChanged = true;
			ClearToolTipText();
			var result = CheckPhoneNumber();
			if(result.IsPhoneIncorrect())
			{
				ShowError(result.AsString());
			}
			else
			{
				ShowError(null);
			}
		}


		private void toolTip1_Popup(object sender, PopupEventArgs e)
		{
			toolTip1.ToolTipTitle = lblUser.Text;
		}
        

		void IPane.CustomDesigner()
		{
			var theme = SettingsManager.CurrentTheme;
			var control = SettingsManager.Clr_Theme_Text_Primary;
			var background = SettingsManager.Clr_Theme_Background;
			var inputBackground = SettingsManager.Clr_Background_Input_Enabled;

			txtPhone.ForeColor = control;
			// The input background colour is used only in the Light theme; other themes use the
			// general background.
			txtPhone.BackColor = (theme == ControlsLibrary.Controls.ThemeEnum.Light) ? inputBackground : background;
			lblUser.ForeColor = control;
			lblUser.BackColor = background;
			ForeColor = control;
			BackColor = background;
		}


		/// <summary>
		/// Calls from other threads are marshalled to the UI thread with Invoke. A null message is
		/// the no-error case. Focus moves to the phone box each time.
		/// </summary>
		private void ShowError(string message = null)
		{
			if (InvokeRequired)
			{
				Invoke((MethodInvoker)delegate 
				{
					ShowError(message);
				});
			}
			else
			{
				MessageHelper.ShowError(lblErrorMessage, message);
				UpdateToolTipText();
				ActiveControl = txtPhone;
			}
		}	

		
		/// <summary>
		/// A blank box gives PhoneRequired and an incomplete mask gives PhoneInvalid; only a fully
		/// filled mask gives SuccessExternal.
		/// </summary>
		private UserCheckResultEnum CheckPhoneNumber()
		{
			if(String.IsNullOrWhiteSpace(txtPhone.Text))
			{
				return UserCheckResultEnum.PhoneRequired;
			}
			if(!txtPhone.MaskCompleted)
			{
				return UserCheckResultEnum.PhoneInvalid;
			}
			return UserCheckResultEnum.SuccessExternal;
		}

		
		private void ClearToolTipText()
		{
			toolTip1.Active = false;		
		}		


		/// <summary>
		/// The tooltip is the phone value, followed by the error text on a new line only while the
		/// error label is visible.
		/// </summary>
		private void UpdateToolTipText()
		{
			toolTip1.Active = true;				

			var tipBuilder = new StringBuilder(txtPhone.Value ?? "");

			if(lblErrorMessage.Visible)
			{
				tipBuilder.Append($"{Environment.NewLine}{lblErrorMessage.Text}");
			}

			toolTip1.SetToolTip(this, tipBuilder.ToString());
			toolTip1.SetToolTip(lblUser, tipBuilder.ToString());
			toolTip1.SetToolTip(txtPhone, tipBuilder.ToString());
			toolTip1.SetToolTip(lblErrorMessage, tipBuilder.ToString());
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
				components = null;
			}
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			components = new Container();
			lblUser = new ScLabel();
			lblErrorMessage = new ScLabel();
			txtPhone = new ScPhoneNumberBox();
			toolTip1 = new ToolTip(components);
			tlpStructure = new TableLayoutPanel();
			tlpStructure.SuspendLayout();
			SuspendLayout();

			lblUser.AutoSize = true;
			lblUser.Location = new Point(5, 2);
			lblUser.Name = "lblUser";
			lblUser.Size = new Size(53, 19);
			lblUser.TabIndex = 1;
			lblUser.Text = "lblUser";

			lblErrorMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblErrorMessage.AutoSize = true;
			lblErrorMessage.Location = new Point(5, 53);
			lblErrorMessage.Name = "lblErrorMessage";
			lblErrorMessage.Size = new Size(194, 15);
			lblErrorMessage.TabIndex = 3;
			lblErrorMessage.Text = "lblErrorMessage";

			txtPhone.Location = new Point(5, 24);
			txtPhone.Name = "txtPhone";
			txtPhone.NumberOffset = 50;
			txtPhone.Size = new Size(194, 26);
			txtPhone.TabIndex = 2;
			txtPhone.ValueChanged += new EventHandler(txtPhone_ValueChanged);

			toolTip1.Popup += new PopupEventHandler(toolTip1_Popup);

			tlpStructure.AutoSize = true;
			tlpStructure.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			tlpStructure.ColumnCount = 1;
			tlpStructure.ColumnStyles.Add(new ColumnStyle());
			tlpStructure.Controls.Add(lblUser, 0, 0);
			tlpStructure.Controls.Add(lblErrorMessage, 0, 2);
			tlpStructure.Controls.Add(txtPhone, 0, 1);
			tlpStructure.Location = new Point(1, 1);
			tlpStructure.Name = "tlpStructure";
			tlpStructure.Padding = new Padding(2);
			tlpStructure.RowCount = 3;
			tlpStructure.RowStyles.Add(new RowStyle());
			tlpStructure.RowStyles.Add(new RowStyle());
			tlpStructure.RowStyles.Add(new RowStyle());
			tlpStructure.Size = new Size(204, 70);
			tlpStructure.TabIndex = 0;

			AutoScaleMode = AutoScaleMode.Inherit;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			Controls.Add(tlpStructure);
			Location = new Point(2, 2);
			Name = "ScExtUserBox";
			Size = new Size(208, 74);
			tlpStructure.ResumeLayout(false);
			tlpStructure.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

        
        /// <summary>
        /// Set by any edit to the phone and cleared by UpdateResult.
        /// </summary>
        bool isPhoneChanged = false;
        User extUser;

		private IContainer components;
		private ScLabel lblUser;
		private ScPhoneNumberBox txtPhone;
		private ScLabel lblErrorMessage;
		private ToolTip toolTip1;
		private TableLayoutPanel tlpStructure;
	}
}
