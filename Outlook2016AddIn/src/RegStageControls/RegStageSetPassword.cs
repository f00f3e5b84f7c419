/*
 * A password step in a registration and login wizard: it asks for a password and, when a new
 * password is being set, a confirmation. The host first sets Stage, then calls SetPredefinedParam,
 * which keeps the getter and lays out the controls for that stage. StageValidate first checks that
 * the getter's ClientState fits the stage, then checks the entered text. SubmitParam copies the
 * password into an accessor and locks the inputs. SetError and ShowInfo write to the shared
 * message label. The fields hasError and internalUpdate link the error path to the text-change
 * handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Scalables;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.PaneControls;
using Outlook2016AddIn.Utils;
using Outlook2016AddIn.Properties;
using ControlsLibrary.Interfaces;

namespace Outlook2016AddIn.RegStageControls
{

    public class RegStageSetPassword : ScScalableUserControl, IRegistrationStage, IPredefinedParams<IPasswordGetter>, IEnteredParams<IPasswordAccessor>
    {

        #region private fields and props
        
        /// <summary>
        /// Set by SetError while it clears the password box, so the TextChanged handlers neither
        /// raise Changed nor reset hasError for that change.
        /// </summary>
        private bool internalUpdate = false;
        /// <summary>
        /// Set by SetError. It is cleared when the user types in the password box or when
        /// validation succeeds. While it is set, ShowInfo does nothing and seLoginCheckPassword
        /// fails in the csCheckPassword state.
        /// </summary>
        private bool hasError = false;
        /// <summary>
        /// Given by SetPredefinedParam. ClientState reads through it with no null check, so
        /// StageValidate needs that call to have happened first.
        /// </summary>
        private IPasswordGetter getter;

        #endregion
        
        #region constructor

        public RegStageSetPassword()
        {
            InitializeComponent();
            InitResources();
        }

        /// <summary>
        /// Runs after InitializeComponent, so these colours and fonts replace the designer values
        /// for the same properties.
        /// </summary>
        private void InitResources()
        {
            imgProgressRange.BackColor = SettingsManager.ClrBackground_LightGray;
            imgProgressAccent.BackColor = SettingsManager.Clr_Background_Btn_Accent;
            lblRegistrationCodeStage.ForeColor = SettingsManager.Clr_Text_Secondary;
            lblCredentialsStage.ForeColor = SettingsManager.Clr_Text_Secondary;
            txtPassword.BackColor = SettingsManager.Clr_Background_Input_Enabled;
            txtPassword.BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
            txtPassword.DisabledForeColor = SettingsManager.Clr_Text_Disabled;
            txtPassword.HintColor = SettingsManager.Clr_Text_Secondary;
            txtConfirmPassword.BackColor = SettingsManager.Clr_Background_Input_Enabled;
            txtConfirmPassword.BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
            txtConfirmPassword.DisabledForeColor = SettingsManager.Clr_Text_Disabled;
            txtConfirmPassword.HintColor = SettingsManager.Clr_Text_Secondary;
            lblErrorMessage.ForeColor = SettingsManager.Clr_Text_Error;
            lblDescription.Font = SettingsManager.Font_H2;
            Font = SettingsManager.Font_Base;
            ForeColor = SettingsManager.Clr_Text_Primary;
        }

        #endregion
        
        #region implements IRegistrationStage
        
        StageEnum IRegistrationStage.Stage { get; set; }
        /// <summary>
        /// Read from the getter on every access, so each validation sees the current state rather
        /// than a copy.
        /// </summary>
        private ClientStateEnum ClientState { get { return getter.ClientState; } }

        public event EventHandler Changed;

        #endregion

        #region implements IPredefinedParams<IPasswordGetter>

        /// <summary>
        /// The switch reads Stage, so Stage must be set before this call for the layout to match
        /// the stage.
        /// </summary>
        void IPredefinedParams<IPasswordGetter>.SetPredefinedParam(IPasswordGetter getter)
        {
            this.getter = getter;
            // The hint text comes from the resources of SpAccountConnect, not from this control's
            // own resources.
            var objResource = new ComponentResourceManager(typeof(SpAccountConnect));
            var passwordHint = objResource.GetString("txtNewPassword.HintText");
            // SubmitParam disables both boxes, so they are re-enabled here each time the stage is
            // set up.
            lblErrorMessage.Visible = false;
            txtPassword.Enabled = true;
            txtConfirmPassword.Enabled = true;

            switch ((this as IRegistrationStage).Stage)
            {
                case StageEnum.seRegtrNewPassword:
                    
                    txtPassword.HintText = passwordHint;
                    MessageHelper.ShowText(lblDescription, "RegStageSetPassword_Description", getter.Account);
                    // The complexity rule is shown ahead of time as guidance, in the normal text
                    // colour rather than an error colour.
                    MessageHelper.ShowText(lblErrorMessage, ForeColor, "MsgNewPasswordComplexity");

                    break;

                case StageEnum.seLoginCheckPassword:
                case StageEnum.seRegtrCheckPassword:
                    MessageHelper.ShowText(lblPasswordStage, "RegStageCheckPassword_Title");
                    // The check stages need only the current password. The confirm box is hidden
                    // and the message label moves up to sit 8 pixels below the password box, with
                    // a height of 80.
                    txtConfirmPassword.Visible = false;
                    lblErrorMessage.Top = txtPassword.Top + txtPassword.Height + 8;
                    lblErrorMessage.Height = 80;
                    MessageHelper.ShowText(lblDescription, "RegStageCheckPassword_Description", getter.Account);
                    break;

                case StageEnum.seLoginObsoletePassword:
                case StageEnum.seRegtrObsoletePassword:
                    txtPassword.HintText = passwordHint;
                    MessageHelper.ShowText(lblDescription, ResultsEnum.Msg_ObsoletePassword.ToResource());
                    break;

            }

            txtPassword.Focus();

        }

        /// <summary>
        /// Returns false at once when the client state does not fit the stage. Otherwise it returns
        /// false if the text fails a check and true if it passes. When showMessage is false, no
        /// text is shown and focus does not move.
        /// </summary>
        bool IRegistrationStage.StageValidate(bool showMessage)
        {
            bool canValidate = false;
            switch((this as IRegistrationStage).Stage)
            {
                case StageEnum.seLoginCheckPassword:
                    // In this stage, the csCheckPassword state passes only while no SetError has
                    // happened since the last edit. Any other state passes only if it is
                    // ConnectFail.
                    if (ClientState == ClientStateEnum.csCheckPassword)
                    {
                        canValidate = !hasError;
                    }
                    else
                    {
                        canValidate = ClientState == ClientStateEnum.ConnectFail;
                    }
                    break;

                case StageEnum.seLoginObsoletePassword:
                    canValidate = (ClientState == ClientStateEnum.esPasswordChange);
                    break;

                case StageEnum.seRegtrCheckPassword:
                    canValidate = ClientState == ClientStateEnum.csCheckPassword;
                    break;

                case StageEnum.seRegtrNewPassword:
                case StageEnum.seRegtrObsoletePassword:
                    canValidate = ClientState == ClientStateEnum.esPasswordChange;
                    break;
            }

            // A stage with no case here leaves canValidate false, so it never validates.
            if (!canValidate)
                return false;

            var strError = string.Empty;
            Control errorCtrl = null;
            // The empty check runs in every state. A blank password fails before any other rule.
            if (string.IsNullOrEmpty(txtPassword.Text))
            {   
                strError = MessageHelper.GetResource(ResultsEnum.Err_EmptyPassword);
                if (showMessage)
                {
                    errorCtrl = txtPassword;
                }
            }
            else if (ClientState == ClientStateEnum.esPasswordChange)
            {
                if (!txtPassword.Text.CheckNewPasswordComplexity())
                {
                    strError = "MsgNewPasswordComplexity";
                    if (showMessage)
                    {
                        errorCtrl = txtPassword;
                    }
                }
                else if (txtPassword.Text != txtConfirmPassword.Text)
                {
                    // For example, a complex password with an empty confirm box gives
                    // Err_EMPTY_CONFIRMING. A confirm box holding different, non-empty text gives
                    // Err_PASSWORDS_NOT_MATCH.
                    strError = string.IsNullOrEmpty(txtConfirmPassword.Text) ? Resources.Err_EMPTY_CONFIRMING : Resources.Err_PASSWORDS_NOT_MATCH;
                    if (showMessage)
                    {
                        errorCtrl = txtConfirmPassword;
                    }
                }
            }

            if (!string.IsNullOrEmpty(strError))
            {
                if (showMessage)
                {
                    MessageHelper.ShowText(lblErrorMessage, ForeColor, strError);
                }
                // errorCtrl is set only when showMessage is true, so a silent validation never
                // moves focus.
                if (errorCtrl != null && !errorCtrl.Focused && errorCtrl.CanFocus)
                {
                    errorCtrl.Focus();
                }
                return false;
            }
            // Success clears the message and hasError. This lets later ShowInfo calls display text
            // again.
            MessageHelper.ShowText(lblErrorMessage, (string)null);
            hasError = false;
            return true;
        }
        
        #endregion

        #region implements IEnteredParams<IPasswordAccessor>

        /// <summary>
        /// After the copy, both boxes stay disabled until SetPredefinedParam or SetError enables
        /// them again.
        /// </summary>
        void IEnteredParams<IPasswordAccessor>.SubmitParam(IPasswordAccessor accessor)
        {
            if (accessor == null)
            {
                throw new ArgumentNullException("accessor", "accessor argument must implement IPasswordAccessor interface");
            }
            accessor.Password = txtPassword.Text;
            txtPassword.Enabled = false;
            txtConfirmPassword.Enabled = false;
        }


        /// <summary>
        /// A wait message is shown exactly the same way as an info message.
        /// </summary>
        void IRegistrationStage.ShowWait(string info, params object[] args)
        {
            (this as IRegistrationStage).ShowInfo(info, args);
        }

        void IRegistrationStage.ShowInfo(string info, params object[] args)
        {
            // ShowInfo can be called from another thread, so it re-runs itself on the UI thread
            // through a blocking Invoke. An ObjectDisposedException, for example from a control
            // disposed during the Invoke, is swallowed.
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(() => (this as IRegistrationStage).ShowInfo(info, args)));
                    return;
                }
                // Skipping while hasError is set keeps the text from SetError on screen until the
                // user edits the password or validation passes.
                if (IsDisposed || hasError)
                    return;

                MessageHelper.ShowText(lblErrorMessage, ForeColor, info, args);
            }
            catch (ObjectDisposedException)
            {}

        }

        /// <summary>
        /// Shows the error, clears only the password box and enables both boxes again. The confirm
        /// box keeps its text.
        /// </summary>
        void IRegistrationStage.SetError(IResult ex)
        {
            MessageHelper.ShowError(lblErrorMessage, ex);

            // The earlier internalUpdate value is saved and restored rather than reset to false,
            // so a caller that had already set it keeps its value.
            var intUpd = internalUpdate;
            internalUpdate = true;
            hasError = true;

            txtPassword.Enabled = true;
            txtPassword.Text = string.Empty;
            txtConfirmPassword.Enabled = true;
            txtPassword.Focus();

            internalUpdate = intUpd;
        }

        #endregion

        #region -- tools --

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);
            // Rescales the child controls from the previous factor to the current one.
            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }

        /// <summary>
        /// On load, both text boxes take the control's own back colour. This replaces the input
        /// colour set in InitResources whenever the two differ.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if(txtConfirmPassword != null && txtConfirmPassword.BackColor != BackColor)
                txtConfirmPassword.BackColor = BackColor;
            if (txtPassword != null && txtPassword.BackColor != BackColor)
                txtPassword.BackColor = BackColor;
            base.OnLoad(e);
        }

        #endregion

        /// <summary>
        /// Typing in the password box clears hasError, so validation and info messages work again.
        /// The confirm box handler leaves hasError as it is.
        /// </summary>
        private void txtPassword_TextChanged(object sender, EventArgs e)
        {
            if (internalUpdate)
                return;
            hasError = false;
            Changed?.Invoke(this, System.EventArgs.Empty);
        }

        private void txtConfirmPassword_TextChanged(object sender, EventArgs e)
        {
            if (internalUpdate)
                return;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox imgStepCredentional;
        private System.Windows.Forms.PictureBox imgStepVerificationCode;
        private System.Windows.Forms.PictureBox imgStepAccountPassword;
        private System.Windows.Forms.PictureBox imgProgressRange;
        private System.Windows.Forms.PictureBox imgProgressAccent;
        private System.Windows.Forms.Label lblPasswordStage;
        private System.Windows.Forms.Label lblRegistrationCodeStage;
        private System.Windows.Forms.Label lblCredentialsStage;
        private ControlsLibrary.Controls.SwpTextBox txtPassword;
        private ControlsLibrary.Controls.SwpTextBox txtConfirmPassword;
        private System.Windows.Forms.Label lblErrorMessage;
        private System.Windows.Forms.Label lblDescription;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order of the Controls.Add calls sets the z-order of overlapping controls. Positions
        /// and texts come from this control's resource file through ApplyResources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegStageSetPassword));
            this.imgStepCredentional = new System.Windows.Forms.PictureBox();
            this.imgStepVerificationCode = new System.Windows.Forms.PictureBox();
            this.imgStepAccountPassword = new System.Windows.Forms.PictureBox();
            this.imgProgressRange = new System.Windows.Forms.PictureBox();
            this.imgProgressAccent = new System.Windows.Forms.PictureBox();
            this.lblPasswordStage = new System.Windows.Forms.Label();
            this.lblRegistrationCodeStage = new System.Windows.Forms.Label();
            this.lblCredentialsStage = new System.Windows.Forms.Label();
            this.txtPassword = new ControlsLibrary.Controls.SwpTextBox();
            this.txtConfirmPassword = new ControlsLibrary.Controls.SwpTextBox();
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.imgStepCredentional)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStepVerificationCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStepAccountPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgProgressRange)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgProgressAccent)).BeginInit();
            this.SuspendLayout();
            // 
            // imgStepCredentional
            // 
            this.imgStepCredentional.Image = global::Outlook2016AddIn.Properties.Resources.registration_icon_past;
            resources.ApplyResources(this.imgStepCredentional, "imgStepCredentional");
            this.imgStepCredentional.Name = "imgStepCredentional";
            this.imgStepCredentional.TabStop = false;
            // 
            // imgStepVerificationCode
            // 
            this.imgStepVerificationCode.Image = global::Outlook2016AddIn.Properties.Resources.registration_icon_past;
            resources.ApplyResources(this.imgStepVerificationCode, "imgStepVerificationCode");
            this.imgStepVerificationCode.Name = "imgStepVerificationCode";
            this.imgStepVerificationCode.TabStop = false;
            // 
            // imgStepAccountPassword
            // 
            this.imgStepAccountPassword.Image = global::Outlook2016AddIn.Properties.Resources.registration_icon_current;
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
            // lblPasswordStage
            // 
            resources.ApplyResources(this.lblPasswordStage, "lblPasswordStage");
            this.lblPasswordStage.Name = "lblPasswordStage";
            // 
            // lblRegistrationCodeStage
            // 
            resources.ApplyResources(this.lblRegistrationCodeStage, "lblRegistrationCodeStage");
            this.lblRegistrationCodeStage.Name = "lblRegistrationCodeStage";
            // 
            // lblCredentialsStage
            // 
            resources.ApplyResources(this.lblCredentialsStage, "lblCredentialsStage");
            this.lblCredentialsStage.Name = "lblCredentialsStage";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
            // 
            // txtConfirmPassword
            // 
            resources.ApplyResources(this.txtConfirmPassword, "txtConfirmPassword");
            this.txtConfirmPassword.Name = "txtConfirmPassword";
            this.txtConfirmPassword.TextChanged += new System.EventHandler(this.txtConfirmPassword_TextChanged);
            // 
            // lblErrorMessage
            // 
            resources.ApplyResources(this.lblErrorMessage, "lblErrorMessage");
            this.lblErrorMessage.Name = "lblErrorMessage";
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // 
            // RegStageSetPassword
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.txtConfirmPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.imgStepAccountPassword);
            this.Controls.Add(this.imgStepVerificationCode);
            this.Controls.Add(this.imgStepCredentional);
            this.Controls.Add(this.imgProgressAccent);
            this.Controls.Add(this.imgProgressRange);
            this.Controls.Add(this.lblCredentialsStage);
            this.Controls.Add(this.lblRegistrationCodeStage);
            this.Controls.Add(this.lblPasswordStage);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lblErrorMessage);
            this.Name = "RegStageSetPassword";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.imgStepCredentional)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStepVerificationCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStepAccountPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgProgressRange)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgProgressAccent)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
