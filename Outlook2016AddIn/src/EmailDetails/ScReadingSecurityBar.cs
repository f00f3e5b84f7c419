/*
 * A WinForms bar that shows a secure-mail state as a message with an icon, offers buttons for the
 * action that fits that state, and offers an update button or link when a newer add-in version is
 * set. Init, both Update overloads and SetState store the state and the account fields, then pass
 * OnInit to CommonTypes.DeferredInvoke. OnInit scales the sizes and calls AdjustControls, which
 * picks the text, the icon and the visible buttons, then calls OnResize to fit the description
 * box. DownloadProcessing stores progress and invalidates the bar, so OnPaint draws a line along
 * the top edge while the state is smsDownloading. Button clicks and Enter raise Action, and the
 * update controls raise DownloadUpdate.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Scalables;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace Outlook2016AddIn.EmailDetails
{
    public class ScReadingSecurityBar : ScScalableUserControl, IBasePane
    {
        /// <summary>
        /// Side of the info icon before scaling; OnInit multiplies it by ScaleFactor, so at 1.5 the
        /// picture becomes 30x30.
        /// </summary>
        private const float IMG_SIDE = 20f;
        /// <summary>
        /// Bar height before scaling; OnInit sets Height to (int)(80 * ScaleFactor), so a factor of
        /// 1.25 gives 100 pixels.
        /// </summary>
        private const float HEIGHT = 80f;
        /// <summary>
        /// Progress line thickness before scaling; the cast to int truncates, so a factor of 1
        /// gives 2 pixels and 1.5 gives 3, and OnInit puts tlpStructure one pixel below that line.
        /// </summary>
        private const float PROGRESS = 2.3f;

        /// <summary>
        /// Passed to ToDescription in AdjustControls; only the full Update overload assigns it, so
        /// the other entry points keep the last name.
        /// </summary>
        private string                   accountName;
        /// <summary>
        /// Shown by ShowError at the end of AdjustControls; the short Update clears it, while
        /// SetState and the full Update replace it.
        /// </summary>
        private string                   accountError;
        /// <summary>
        /// Latest download progress; while it is non-null, OnPaint wipes the line once the state
        /// has left smsDownloading, then sets it back to null.
        /// </summary>
        private DownloadProcessing?      processing;
        private SecureMailStateEnum      secureMailState;
        /// <summary>
        /// Only SecureMailStateChange sets it, on the smsDownloading to smsInfo transition; OnPaint
        /// clears it after the erase.
        /// </summary>
        private bool                     onStopDownloading; //Flag set to true to correct progress status on OnPaint.
        /// <summary>
        /// Re-entry guard for OnResize; OnInit holds it while it changes Height, so the resize this
        /// causes does no measuring.
        /// </summary>
        private bool                     isInternalResizing;

        /// <summary>
        /// Compared with ThisAddIn.Version in AdjustControls and sent as the payload of
        /// DownloadUpdate.
        /// </summary>
        private AppVersion newVersionAllowed;
        /// <summary>
        /// Chooses between the update button (true) and the link (false), and when true it also
        /// disables btnAction.
        /// </summary>
        private bool       isNewVersionRequired;

        private IContainer        components;
        private TextBox           txtDescription;
        private PictureBox        imgInfo;
        private SwpAccentButton   btnAction;
        private Label             sepDown;
        private SwpRegularButton  btnContentVisible;
        private SwpAccentButton   btnUpdateVersion;
        private LinkLabel         lnkUpdateVersion;
        private TableLayoutPanel  tlpStructure;
        private TableLayoutPanel  pnlActions;
        private TableLayoutPanel  tlpInfo;

        /// <summary>
        /// Raised through OnActionClicked by btnAction, by btnContentVisible and by the Enter key,
        /// always with this bar as sender.
        /// </summary>
        public event EventHandler Action;

        /// <summary>
        /// Raised by both btnUpdateVersion and lnkUpdateVersion with the stored newVersionAllowed.
        /// </summary>
        public event EventHandler<EventArgs<AppVersion>> DownloadUpdate;

        /// <summary>
        /// The preferred height
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal int PreferredHeight
        {
            get
            {
                // Bottom edge of the layout table plus one pixel, so the bar ends just below the
                // separator row.
                return tlpStructure.Top + tlpStructure.Height + 1;
            }
        }

        /// <summary>
        /// Gets the login/registration state of the account.
        /// </summary>
        /// <value>
        /// The login/registration state of the account.
        /// </value>
        [ExcludeFromCodeCoverage]
        public SecureMailStateEnum SecureMailState
        {
            get
            {
                return secureMailState;
            }
            private set
            {
                // Equal values are skipped, so SecureMailStateChange only sees real transitions.
                if (secureMailState != value)
                {
                    SecureMailStateChange(value);
                }
            }
        }
        public string Title { get; set; }
       


        /// <summary>
        /// Initializes a new instance of the <see cref="ScReadingSecurityBar"/> class.
        /// </summary>
        public ScReadingSecurityBar()
        {
            // InitializeComponent creates the child controls, so it must run before
            // OnCustomDesigner touches them.
            InitializeComponent();
            OnCustomDesigner();

            // Avoid 'txtDescription' right clic context menu, because of the Read-Only property.
            
            txtDescription.ContextMenu = new ContextMenu();
        }

        bool IBasePane.HoldHiddenAlive
        {
            // Forwards to the virtual HoldHiddenAlive, which returns false unless a subclass
            // overrides it.
            get { return HoldHiddenAlive(); }
        }

        Microsoft.Office.Tools.CustomTaskPane IBasePane.CustomTaskPane { get; set; }

        bool IBasePane.IsDisposed
        {
            get { return IsDisposed; }
        }

        /// <summary>
        /// Sets the default focus.
        /// </summary>
        void IBasePane.SetFocusDefault()
        {
        }


        #region Public methods [IPane implementation]

        /// <summary>
        /// Customs designer.
        /// </summary>
        void IPane.CustomDesigner()
        {
            // When called off the UI thread, it re-enters itself through Invoke and returns, so
            // the restyle below runs on the thread that owns the control.
            if (InvokeRequired)
            {
                Invoke((MethodInvoker) (() => ((IPane) this).CustomDesigner()));
                return;
            }

            try
            {
                // Drawing and layout stay suspended during the restyle, and the finally block
                // resumes both even if OnCustomDesigner throws.
                CommonTypes.SuspendDrawing(this);
                SuspendLayout();

                OnCustomDesigner();
            }
            finally
            {
                ResumeLayout(false);
                CommonTypes.ResumeDrawing(this);
            }
        }

        /// <summary>
        /// Customs designer.
        /// </summary>
        protected virtual void OnCustomDesigner()
        {
            // A disposed bar is left untouched.
            if (IsDisposed)
            {
                return;
            }

            try
            {
                CommonTypes.SuspendDrawing(this);

                // Button visibility and text are set before the theme colours are applied.
                AdjustControls();

                txtDescription.BackColor = SettingsManager.Clr_Theme_Background;
                txtDescription.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
                BackColor = SettingsManager.Clr_Theme_Background;
                ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            }
            finally
            {
                CommonTypes.ResumeDrawing(this);
            }
        }

        /// <summary>
        /// Initializes the specified secure mail state.
        /// </summary>
        /// <param name="secureMailState">State of the secure mail.</param>
        internal void Init(SecureMailStateEnum secureMailState)
        {
            SecureMailState = secureMailState;
            // Init leaves accountName, accountError and the version fields as they are; OnInit
            // redraws with whatever they held before.
            CommonTypes.DeferredInvoke(this, OnInit, 200);
        }

        /// <summary>
        /// Updates the specified control based on specified secure mail state.
        /// </summary>
        /// <param name="secureMailState">State of the account.</param>
        internal void Update(SecureMailStateEnum secureMailState)
        {
            SecureMailState = secureMailState;

            // The error is cleared so AdjustControls does not show the last error again over the
            // new state.
            accountError = null;
            CommonTypes.DeferredInvoke(this, OnInit, 200);
        }

        /// <summary>
        /// Updates the specified secure mail state.
        /// </summary>
        /// <param name="secureMailState">State of the secure mail.</param>
        /// <param name="name">The name.</param>
        /// <param name="error">The error.</param>
        /// <param name="newVersionAllowed">New version.</param>
        /// <param name="isNewVersionRequired">True if a new version of add-in is required</param>
        internal void Update(SecureMailStateEnum secureMailState, string name, string error, 
            AppVersion newVersionAllowed, bool isNewVersionRequired = false)
        {
            SecureMailState = secureMailState;

            // All the fields AdjustControls reads are stored before OnInit is queued, so the
            // deferred redraw sees a consistent set.
            accountName = name;
            this.newVersionAllowed = newVersionAllowed;
            this.isNewVersionRequired = isNewVersionRequired;
            accountError = error;
            CommonTypes.DeferredInvoke(this, OnInit, 200);
        }

        /// <summary>
        /// Downloads the processing.
        /// </summary>
        /// <param name="processing">The processing.</param>
        internal void DownloadProcessing(DownloadProcessing processing)
        {
            // More responsiveness.
            Action action = () =>
            {
                // The field is set before Invalidate, so the next OnPaint computes the line length
                // from this progress.
                this.processing = processing;
                ShowInfo(processing.StatusAsInfo());
                Invalidate();
            };

            // Queued on txtDescription with 10 rather than the 200 the state updates use.
            CommonTypes.DeferredInvoke(txtDescription, action, 10);
        }

        /// <summary>
        /// Sets the state to autologin.
        /// </summary>
        internal void SetState(SecureMailStateEnum secureMailState, string description = null)
        {
            SecureMailState = secureMailState;
            // A null description clears any earlier error, because ShowError skips null or empty
            // text.
            accountError = description;
            CommonTypes.DeferredInvoke(this, OnInit, 200);
        }

        /// <summary>
        /// Sets the description.
        /// </summary>
        /// <param name="message">The message.</param>
        internal void ShowError(string message = null)
        {
            // More responsiveness.
            if (!string.IsNullOrEmpty(message))
            {
                // Null or empty text is ignored, so the state message stays; otherwise ShowWarning
                // replaces both the text and the icon.
                CommonTypes.DeferredInvoke(txtDescription, () => ShowWarning(message), 200);
            }
        }

        /// <summary>
        /// Holds the hidden alive.
        /// </summary>
        /// <returns></returns>
        protected virtual bool HoldHiddenAlive()
        {
            return false;
        }

        #endregion

        #region Protected methods

        /// <summary>Handles a change of the scale factor.</summary>
        /// <param name="prevScale">The scaling value as it was before the change.</param>
        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);

            // CommonTypes.SetScaled receives both the new and the old factor for the control tree.
            CommonTypes.SetScaled(this, this.ScaleFactor, prevScale);
        }

        /// <summary>Raises the <see cref="E:Resize" /> event.</summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnResize(System.EventArgs e)
        {
            // Setting txtDescription.Size below can raise Resize again, and this guard stops the
            // recursion.
            if (isInternalResizing)
            {
                return;
            }

            isInternalResizing = true;

            if (txtDescription != null && !IsDisposed)
            {
                Size size;
                // Width is the client width minus the box's left edge and left margin, plus its
                // right margin: client 400, Left 30, margins 3 and 3 give 370.
                size = new Size
                {
                    Width = ClientSize.Width - txtDescription.Left - txtDescription.Margin.Left + txtDescription.Margin.Right
                };
                using (var gr = CreateGraphics())
                {
                    // The text is measured with wrapping at that width and rounded up plus one
                    // pixel, so a measured 33.2 becomes 35.
                    size.Height = (int) Math.Ceiling(gr.MeasureString(txtDescription.Text, txtDescription.Font, size.Width).Height) + 1;
                }
                // The size is assigned only when it differs, to avoid a needless layout pass.
                if (txtDescription.Size != size)
                {
                    txtDescription.Size = size;
                }
            }

            // The separator is stretched across the full client width.
            if (sepDown != null)
            {
                if (sepDown.Width != ClientSize.Width)
                {
                    sepDown.Width = ClientSize.Width;
                }
            }

            // The flag is cleared before base.OnResize so that later resizes are handled again.
            isInternalResizing = false;

            base.OnResize(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs" /> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Same truncated thickness that OnInit uses to offset tlpStructure.
            var progressAccent = (int) (PROGRESS * ScaleFactor);

            if (SecureMailState == SecureMailStateEnum.smsDownloading)
            {
                // We are downloading, draw the ProgressBar
                #region Specific zone

                var p = new Pen(SettingsManager.Clr_Theme_Text_Header) {Width = progressAccent};

                // The length is Width times AsPercent times 0.5; with Width 400 and AsPercent
                // returning 1 the line ends at x = 200.
                float percent = (float) (Width*processing.AsPercent()*0.5);

                // Y is half the pen width in integer division (3 / 2 = 1), which centres the thick
                // stroke at the top edge.
                var p1 = new PointF(Left, progressAccent/2);
                var p2 = new PointF(percent, p1.Y);
                e.Graphics.DrawLine(p, p1, p2);

                #endregion
            }
            else if (onStopDownloading || processing != null)
            {
                // The flag is cleared first, so the full-width line is painted over in BackColor
                // only once.
                onStopDownloading = false;

                // Clean every zone wiped
                #region Specific zone

                var p = new Pen(BackColor) {Width = progressAccent};

                var p1 = new PointF(Left, progressAccent/2);
                var p2 = new PointF(Width, p1.Y);
                e.Graphics.DrawLine(p, p1, p2);

                // Nulling processing stops later paints from repeating the erase.
                processing = null;

                #endregion
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Analyzes the key events.
        /// </summary>
        /// <param name="msg">A <see cref="T:System.Windows.Forms.Message" />, passed by reference, that represents the Win32 message to process.</param>
        /// <param name="keyData">One of the <see cref="T:System.Windows.Forms.Keys" /> values that represents the key to process.</param>
        /// <returns>
        ///   <c>true</c> if the character was processed by the control; otherwise, <c>false</c>.
        /// </returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Enter acts like a btnAction click when the button can be used, and disabling it
            // first stops a second Enter from raising Action again before AdjustControls
            // re-enables it; the key is still passed to the base class.
            if (keyData == Keys.Return)
            {
                if (btnAction.Visible && btnAction.Enabled)
                {
                    btnAction.Enabled = false;
                    OnActionClicked();
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the container releases the components it tracks; the task pane
                // reference is then dropped.
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }

                ((IBasePane) this).CustomTaskPane = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        private void btnAction_Click(object sender, System.EventArgs e)
        {
            // The button is disabled before Action is raised, so a repeated click in the same
            // state has no effect.
            if (btnAction.Visible && btnAction.Enabled)
            {
                btnAction.Enabled = false;
                OnActionClicked();
            }
        }

        private void btnContentVisible_Click(object sender, System.EventArgs e)
        {
            // Raises the same Action event as btnAction, and the sender is the bar, not the
            // button.
            if (btnContentVisible.Visible && btnContentVisible.Enabled)
            {
                btnContentVisible.Enabled = false;
                OnActionClicked();
            }
        }

        private void lnkDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Sends the stored version even if it is empty, because AdjustControls only hides the
            // link in that case.
            var args = EventArgsExt.Create(newVersionAllowed);
            DownloadUpdate?.Invoke(this, args);
        }

        private void btnUpdateVersion_Click(object sender, System.EventArgs e)
        {
            var args = EventArgsExt.Create(newVersionAllowed);
            DownloadUpdate?.Invoke(this, args);
        }

        private void OnInit()
        {
            try
            {
                // The three tables and the bar are suspended together; the finally block resumes
                // each one and lays it out, even if scaling throws.
                tlpStructure.SuspendLayout();
                tlpInfo.SuspendLayout();
                pnlActions.SuspendLayout();
                SuspendLayout();

                // Holding the guard means the Height change below does no text measuring until
                // AdjustControls has set the final text.
                isInternalResizing = true;

                var progressAccent = (int) (PROGRESS * ScaleFactor);
                tlpStructure.Top = progressAccent + 1;

                var sides = CommonTypes.Scaled(new SizeF(IMG_SIDE, IMG_SIDE), ScaleFactor);
                // Size.Ceiling rounds fractional scaled sides up to whole pixels.
                imgInfo.Size = Size.Ceiling(sides);

                // HEIGHT: le asignamos la altura calculada.
                Height = (int)(HEIGHT * ScaleFactor);

                AdjustControls();
                Invalidate();

                // The guard is cleared and OnResize is called once directly, so the description
                // box is fitted to the new text.
                isInternalResizing = false;

                OnResize(System.EventArgs.Empty);
            }
            finally
            {
                tlpStructure.ResumeLayout(false);
                tlpStructure.PerformLayout();
                tlpInfo.ResumeLayout(false);
                tlpInfo.PerformLayout();
                pnlActions.ResumeLayout(false);
                pnlActions.PerformLayout();
                ResumeLayout(false);
                PerformLayout();
            }
        }

        private void SecureMailStateChange(SecureMailStateEnum newState)
        {
            // Only this transition sets the erase flag; any other exit from downloading relies on
            // processing being non-null when OnPaint runs.
            if (secureMailState == SecureMailStateEnum.smsDownloading && newState == SecureMailStateEnum.smsInfo)
            {
                onStopDownloading = true;          // If we are currently downloading, we have to clean up the last progress status.
            }

            secureMailState = newState;
        }

        /// <summary>
        /// Adjust the visibility of buttons.
        /// </summary>
        private void AdjustControls()
        {
            // Both state buttons start hidden, and the state switch below shows only the one it
            // needs.
            btnAction.Visible = false;
            btnContentVisible.Visible = false;

            var addInVersion = ThisAddIn.Version;
            // Both update controls require a non-empty version newer than the running one, and
            // isNewVersionRequired picks exactly one of them, so they are never both visible.
            btnUpdateVersion.Visible = !newVersionAllowed.IsEmpty && newVersionAllowed > addInVersion && isNewVersionRequired;
            lnkUpdateVersion.Visible = !newVersionAllowed.IsEmpty && newVersionAllowed > addInVersion && !isNewVersionRequired;

            // States not listed keep an empty action, which is what ToDescription then receives.
            string action = string.Empty;
            switch (SecureMailState)
            {
                case SecureMailStateEnum.smsUnregistered: action = "ActRegister_Text".GetResource(); break;
                case SecureMailStateEnum.smsDisconnected: action = "ActLogin_Text".GetResource(); break;
                case SecureMailStateEnum.smsInfo: action = "ActHideContent_Text".GetResource(); break;
                case SecureMailStateEnum.smsNotLoaded:
                case SecureMailStateEnum.smsHidden: action = "ActShowContent_Text".GetResource(); break;
            }

            // The message is built from the state, the account name and the action text chosen
            // above.
            var msgState = SecureMailState.ToDescription(accountName, action);
            switch (SecureMailState)
            {
                case SecureMailStateEnum.smsUndefined:
                case SecureMailStateEnum.smsInitializing:
                    {
                        ShowInfo("AccState00_Initializing".GetResource());
                    }
                    break;

                case SecureMailStateEnum.smsBlocked:
                    {
                        ShowCritical(msgState);
                    }
                    break;

                case SecureMailStateEnum.smsRecalled:
                    {
                        // A recalled mail shows the message of the Err_Recalled result, not
                        // msgState.
                        var result = ClientTypes.TypesExt.CreateError(ResultsEnum.Err_Recalled);
                        ShowWarning(result.GetMessage());
                    }
                    break;

                case SecureMailStateEnum.smsNotSupported:
                case SecureMailStateEnum.smsAccessDenied:
                    {
                        ShowWarning(msgState);
                    }
                    break;

                case SecureMailStateEnum.smsUnregistered:
                    {
                        ShowWarning(msgState);
                        btnAction.Visible = true;
                        // While a new version is required, the register button is shown but
                        // disabled.
                        btnAction.Enabled = !isNewVersionRequired;
                        btnAction.Text = action;
                    }
                    break;

                case SecureMailStateEnum.smsDisconnected:
                    {
                        ShowWarning(msgState);
                        btnAction.Visible = true;
                        // Same rule as registration: login is blocked until the required update is
                        // installed.
                        btnAction.Enabled = !isNewVersionRequired;
                        btnAction.Text = action;
                    }
                    break;

                case SecureMailStateEnum.smsConnecting:
                    {
                        ShowInfo(msgState);
                    }
                    break;

                case SecureMailStateEnum.smsNotLoaded:
                // Both states offer the show-content button, enabled at once.
                case SecureMailStateEnum.smsHidden:
                    {
                        ShowInfo(msgState);
                        btnContentVisible.Visible = true;
                        btnContentVisible.Enabled = true;
                        btnContentVisible.Text = action;
                    }
                    break;

                case SecureMailStateEnum.smsDownloading:
                    {
                        ShowInfo(msgState);
                    }
                    break;

                case SecureMailStateEnum.smsInfo:
                    {
                        // The info state is the only one shown with the green icon and the
                        // hide-content action.
                        ShowGreen(msgState);

                        btnContentVisible.Visible = true;
                        btnContentVisible.Enabled = true;
                        btnContentVisible.Text = action;
                    }
                    break;

                case SecureMailStateEnum.smsDisconnecting:
                    {
                        ShowInfo(msgState);
                    }
                    break;
            }

            // Runs last, so a non-empty account error is queued to replace the state message and
            // icon.
            ShowError(accountError);
        }

        private void OnActionClicked()
        {
            // EventArgs.Empty is sent, so listeners must read SecureMailState to know which action
            // applies.
            Action?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Shows the green.
        /// </summary>
        /// <param name="message">The message.</param>
        private void ShowGreen(string message)
        {
            // Each Show method sets the text through MessageHelper.ShowText and then the icon that
            // marks the severity; ShowWarning is also internal for outside callers.
            MessageHelper.ShowText(txtDescription, message);
            imgInfo.Image = Resources.panel_icon_info_green;
        }

        /// <summary>
        /// Shows the information.
        /// </summary>
        /// <param name="message">The message.</param>
        private void ShowInfo(string message)
        {
            MessageHelper.ShowText(txtDescription, message);
            imgInfo.Image = Resources.panel_icon_info;
        }

        /// <summary>
        /// Shows the warning.
        /// </summary>
        /// <param name="message">The message.</param>
        internal void ShowWarning(string message)
        {
            MessageHelper.ShowText(txtDescription, message);
            imgInfo.Image = Resources.panel_icon_warning;
        }

        /// <summary>
        /// Shows the critical.
        /// </summary>
        /// <param name="message">The message.</param>
        private void ShowCritical(string message)
        {
            MessageHelper.ShowText(txtDescription, message);
            imgInfo.Image = Resources.panel_icon_alert;
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ScReadingSecurityBar));
            txtDescription = new TextBox();
            imgInfo = new PictureBox();
            btnAction = new SwpAccentButton();
            btnContentVisible = new SwpRegularButton();
            btnUpdateVersion = new SwpAccentButton();
            lnkUpdateVersion = new LinkLabel();
            sepDown = new Label();
            tlpStructure = new TableLayoutPanel();
            tlpInfo = new TableLayoutPanel();
            pnlActions = new TableLayoutPanel();
            ((ISupportInitialize) imgInfo).BeginInit();
            tlpStructure.SuspendLayout();
            tlpInfo.SuspendLayout();
            pnlActions.SuspendLayout();
            SuspendLayout();
            // 
            // txtDescription
            // 
            txtDescription.BackColor = SettingsManager.Clr_Theme_Background;
            txtDescription.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            resources.ApplyResources(txtDescription, "txtDescription");
            txtDescription.Name = "txtDescription";
            // 
            // imgInfo
            // 
            resources.ApplyResources(imgInfo, "imgInfo");
            imgInfo.Image = Resources.panel_icon_alert;
            imgInfo.Name = "imgInfo";
            imgInfo.TabStop = false;
            // 
            // btnAction
            // 
            resources.ApplyResources(btnAction, "btnAction");
            btnAction.Name = "btnAction";
            btnAction.UseVisualStyleBackColor = false;
            btnAction.Click += btnAction_Click;
            // 
            // btnContentVisible
            // 
            resources.ApplyResources(btnContentVisible, "btnContentVisible");
            btnContentVisible.Name = "btnContentVisible";
            btnContentVisible.UseVisualStyleBackColor = false;
            btnContentVisible.Click += btnContentVisible_Click;
            // 
            // btnUpdateVersion
            // 
            resources.ApplyResources(btnUpdateVersion, "btnUpdateVersion");
            btnUpdateVersion.Name = "btnUpdateVersion";
            btnUpdateVersion.Click += btnUpdateVersion_Click;
            // 
            // lnkUpdateVersion
            // 
            resources.ApplyResources(lnkUpdateVersion, "lnkUpdateVersion");
            lnkUpdateVersion.Name = "lnkUpdateVersion";
            lnkUpdateVersion.LinkClicked += lnkDownload_LinkClicked;
            // 
            // sepDown
            // 
            sepDown.BorderStyle = BorderStyle.Fixed3D;
            resources.ApplyResources(sepDown, "sepDown");
            sepDown.Name = "sepDown";
            // 
            // tlpStructure
            // 
            resources.ApplyResources(tlpStructure, "tlpStructure");
            tlpStructure.Controls.Add(tlpInfo, 0, 0);
            tlpStructure.Controls.Add(pnlActions, 0, 1);
            tlpStructure.Controls.Add(sepDown, 0, 2);
            tlpStructure.Name = "tlpStructure";
            // 
            // tlpInfo
            // 
            resources.ApplyResources(tlpInfo, "tlpInfo");
            tlpInfo.Controls.Add(imgInfo, 0, 0);
            tlpInfo.Controls.Add(txtDescription, 1, 0);
            tlpInfo.Name = "tlpInfo";
            // 
            // pnlActions
            // 
            resources.ApplyResources(pnlActions, "pnlActions");
            pnlActions.Controls.Add(btnAction, 0, 0);
            pnlActions.Controls.Add(btnContentVisible, 1, 0);
            pnlActions.Controls.Add(btnUpdateVersion, 2, 0);
            pnlActions.Controls.Add(lnkUpdateVersion, 3, 0);
            pnlActions.Name = "pnlActions";
            // 
            // ScReadingSecurityBar
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            BackColor = SettingsManager.Clr_Theme_Background;
            Controls.Add(tlpStructure);
            Font = SettingsManager.Font_Base;
            ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            resources.ApplyResources(this, "$this");
            Name = "ScReadingSecurityBar";
            ((ISupportInitialize) imgInfo).EndInit();
            tlpStructure.ResumeLayout(false);
            tlpStructure.PerformLayout();
            tlpInfo.ResumeLayout(false);
            tlpInfo.PerformLayout();
            pnlActions.ResumeLayout(false);
            pnlActions.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
