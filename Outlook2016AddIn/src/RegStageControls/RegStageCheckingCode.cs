/*
 * A WinForms user control for the registration step in which the user types a verification code.
 * The caller first passes an approval source through SetPredefinedParam, which stores it, clears
 * any error, re-enables the input and fills the description from the source's phone hint and
 * account. StageValidate then checks the typed code, and SubmitParam writes it to a registration
 * accessor and locks the input. Later results come back through ShowInfo, ShowWait and SetError,
 * and the shared hasError flag decides whether info text may overwrite the message label. Every
 * edit of the code box raises Changed.
 */
using System;
using ClientTypes;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.RegStageControls
{
    public class RegStageCheckingCode : ControlsLibrary.Scalables.ScScalableUserControl, IPredefinedParams<IApproveGetter>, IRegistrationStage, IEnteredParams<IRegistrationAccessor>
    {
        /// <summary>
        /// Set by failed validation and by SetError, and cleared by SetPredefinedParam and
        /// AdjustError(false); while it is true, ShowInfo leaves the message label untouched.
        /// </summary>
        private bool hasError = false;
        private IApproveGetter getter = null;
        /// <summary>
        /// Reads through getter, so using it before SetPredefinedParam has supplied one throws
        /// NullReferenceException.
        /// </summary>
        private ClientTypes.ClientStateEnum ClientState { get { return getter.ClientState; } }
        /// <summary>
        /// Removes every dash and then trims, so a box showing "123-456" yields "123456".
        /// </summary>
        private string Code { get { return this.txtCode.Text.Replace("-", "").Trim(); } }

        private System.ComponentModel.IContainer components = null;
        private PictureBox imgStepCredentional;
        private PictureBox imgStepVerificationCode;
        private PictureBox imgStepAccountPassword;
        private PictureBox imgProgressRange;
        private PictureBox imgProgressAccent;
        private Label lblPasswordStage;
        private Label lblRegistrationCodeStage;
        private Label lblCredentialsStage;
        private Label lblDescription;
        private ControlsLibrary.Controls.SwpMaskedTextBox txtCode;
        private Label lblErrorMessage;

        public RegStageCheckingCode()
        {
            InitializeComponent();
            InitResources();
        }

        private void InitResources()
        {
            this.imgProgressRange.BackColor = SettingsManager.ClrBackground_LightGray;
            this.imgProgressAccent.BackColor = SettingsManager.Clr_Background_Btn_Accent;

            this.lblPasswordStage.ForeColor = SettingsManager.Clr_Text_Secondary;
            this.lblCredentialsStage.ForeColor = SettingsManager.Clr_Text_Secondary;
            this.lblDescription.Font = SettingsManager.Font_H2;

            this.txtCode.BackColor = SettingsManager.Clr_Background_Input_Enabled;
            this.txtCode.BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
            this.txtCode.DisabledForeColor = SettingsManager.Clr_Text_Disabled;

            this.lblErrorMessage.ForeColor = SettingsManager.Clr_Text_Error;

            this.Font = SettingsManager.Font_Base;
            this.ForeColor = SettingsManager.Clr_Text_Primary;
        }

        #region IRegistrationStage
        StageEnum IRegistrationStage.Stage { get; set; }
        public event EventHandler Changed;
        #endregion

        #region IPredeifendParams
        void IPredefinedParams<IApproveGetter>.SetPredefinedParam(IApproveGetter getter)
        {
            this.getter = getter;
            this.hasError = false;
            this.lblErrorMessage.Visible = false;
            MessageHelper.ShowText(this.lblDescription, "RegStageCode_Description", getter.PhoneHint, getter.Account);
            this.txtCode.Enabled = true;
            this.txtCode.Focus();
        }
        #endregion

        #region IRegistrationStage
        bool IRegistrationStage.StageValidate(bool showMessage)
        {
            // In the approve-code stage, validation fails silently unless the client reports the
            // approve-code state: no message is shown and hasError is left as it was.
            if (((IRegistrationStage)this).Stage == StageEnum.seRegtrApproveCode && ClientState != ClientTypes.ClientStateEnum.csApproveCode)
            {
                return false;
            }
            if (string.IsNullOrEmpty(Code))
            {
                var message = Resources.RegStageCheckingCode_EmptyCode;
                this.hasError = true;
                if (showMessage)
                {
                    MessageHelper.ShowText(this.lblErrorMessage, this.ForeColor, message);
                    if (this.txtCode.CanFocus && !(this.txtCode.Focused))
                    {
                        this.txtCode.Focus();
                    }
                }
                return false;
            }

            // A code that is not empty but has fewer characters than the mask needs fails here
            // rather than at the empty check.
            if (!this.txtCode.IsMaskFull)
            {
                var message = Resources.RegStageCheckingCode_CodeIncomplete;
                this.hasError = true;
                if (showMessage)
                {
                    MessageHelper.ShowText(this.lblErrorMessage, this.ForeColor, message);
                    if (this.txtCode.CanFocus && !(this.txtCode.Focused))
                    {
                        this.txtCode.Focus();
                    }
                }
                return false;
            }
            // Reached only with a complete code; clearing the flag and the label lets later
            // ShowInfo text appear.
            this.AdjustError(false);
            return true;

        }
        #endregion

        #region IEnteredParams
        void IEnteredParams<IRegistrationAccessor>.SubmitParam(IRegistrationAccessor accessor)
        {
            // The guard runs before any side effect, so a null accessor leaves the input enabled
            // and the error state unchanged.
            if (accessor == null) { throw new ArgumentNullException("accessor", "accessor argument must implement IRegistrationAccessor interface"); }
            accessor.ApproveCode = Code;
            // Disabling the box keeps the submitted code fixed; SetPredefinedParam and SetError
            // enable it again.
            this.txtCode.Enabled = false;
            this.AdjustError(false);
        }
        #endregion


        #region IRegistrationStage
        void IRegistrationStage.ShowWait(string info, params object[] args)
        {
            ((IRegistrationStage)this).ShowInfo(info, args);
        }

        void IRegistrationStage.ShowInfo(string info, params object[] args)
        {
            try
            {
                // Calls from other threads are marshalled to the UI thread, where this method runs
                // again.
                if (InvokeRequired)
                {
                    this.Invoke((MethodInvoker)(() => ((IRegistrationStage)this).ShowInfo(info, args)));
                }
                else
                {
                    // A pending error takes priority over info text until AdjustError(false) or
                    // SetPredefinedParam clears hasError.
                    if (this.IsDisposed || hasError)
                    {
                        return;
                    }
                    MessageHelper.ShowText(this.lblErrorMessage, this.ForeColor, info, args);
                }
            }
            catch (ObjectDisposedException) { }
        }

        void IRegistrationStage.SetError(ClientTypes.IResult ex)
        {
            ClientTypes.ResultsEnum result;
            // Check and block errors are both shown as the invalid-code message with the error's
            // arguments; any other result is shown from the error itself.
            ClientTypes.TypesExt.TryParseResult(ex.ErrorCode, out result);
            if (result == ClientTypes.ResultsEnum.Err_ByCheck || result == ClientTypes.ResultsEnum.Err_ByBlock)
            {
                MessageHelper.ShowError(this.lblErrorMessage, ClientTypes.ResultsEnum.Err_InvalidCode.ToResource(), ex.Arguments);
            }
            else
            {
                MessageHelper.ShowError(this.lblErrorMessage, ex);
            }
            // Setting the flag stops ShowInfo from replacing the error; re-enabling the box and
            // selecting its text lets the user retype the code at once.
            hasError = true;
            this.txtCode.Enabled = true;
            if (this.txtCode.CanFocus && !(this.txtCode.Focused))
            {
                this.txtCode.Focus();
                this.txtCode.SelectAll();
            }
        }
        #endregion IRegistrationStage

        /// <summary>
        /// After the base class updates, child controls are rescaled from the previous factor to
        /// the current one.
        /// </summary>
        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);
            ControlsLibrary.CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }

        private void txtCode_TextChanged(object sender, EventArgs e)
        {
            // CompareExchange with null and null is an atomic read of the delegate, so the null
            // check and the invoke use the same snapshot.
            Interlocked.CompareExchange(ref Changed, null, null)?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only the false case does anything: it clears the flag and empties the label, so a call
        /// with the default true changes nothing.
        /// </summary>
        private void AdjustError(bool errorVisible = true)
        {
            if (!errorVisible)
            {
                this.hasError = false;
                MessageHelper.ShowError(this.lblErrorMessage, (string)null);
            }
        }

        /// <summary>
        /// Disposes the designer component container, if one exists, before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style layout: positions and texts come from the resource manager. The stage
        /// icons mark credentials as past, the code step as current and the password step as next.
        /// txtCode's TextChanged is wired here to raise Changed.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegStageCheckingCode));
            this.imgStepCredentional = new PictureBox();
            this.imgStepVerificationCode = new PictureBox();
            this.imgStepAccountPassword = new PictureBox();
            this.imgProgressRange = new PictureBox();
            this.imgProgressAccent = new PictureBox();
            this.lblPasswordStage = new Label();
            this.lblRegistrationCodeStage = new Label();
            this.lblCredentialsStage = new Label();
            this.lblDescription = new Label();
            this.txtCode = new ControlsLibrary.Controls.SwpMaskedTextBox();
            this.lblErrorMessage = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.imgStepCredentional)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStepVerificationCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStepAccountPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgProgressRange)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgProgressAccent)).BeginInit();
            this.SuspendLayout();
            // 
            // imgStepCredentional
            // 
            this.imgStepCredentional.Image = Resources.registration_icon_past;
            resources.ApplyResources(this.imgStepCredentional, "imgStepCredentional");
            this.imgStepCredentional.Name = "imgStepCredentional";
            this.imgStepCredentional.TabStop = false;
            // 
            // imgStepVerificationCode
            // 
            this.imgStepVerificationCode.Image = Resources.registration_icon_current;
            resources.ApplyResources(this.imgStepVerificationCode, "imgStepVerificationCode");
            this.imgStepVerificationCode.Name = "imgStepVerificationCode";
            this.imgStepVerificationCode.TabStop = false;
            // 
            // imgStepAccountPassword
            // 
            this.imgStepAccountPassword.Image = Resources.registration_icon_next;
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
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // 
            // txtCode
            // 
            resources.ApplyResources(this.txtCode, "txtCode");
            this.txtCode.Name = "txtCode";
            this.txtCode.TextChanged += new EventHandler(this.txtCode_TextChanged);
            // 
            // lblErrorMessage
            // 
            resources.ApplyResources(this.lblErrorMessage, "lblErrorMessage");
            this.lblErrorMessage.Name = "lblErrorMessage";
            // 
            // RegStageCheckingCode
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.lblErrorMessage);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.lblPasswordStage);
            this.Controls.Add(this.lblRegistrationCodeStage);
            this.Controls.Add(this.lblCredentialsStage);
            this.Controls.Add(this.imgStepAccountPassword);
            this.Controls.Add(this.imgStepVerificationCode);
            this.Controls.Add(this.imgStepCredentional);
            this.Controls.Add(this.imgProgressRange);
            this.Controls.Add(this.imgProgressAccent);
            this.Controls.Add(this.lblDescription);
            this.Name = "RegStageCheckingCode";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.imgStepCredentional)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStepVerificationCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgStepAccountPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgProgressRange)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgProgressAccent)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
