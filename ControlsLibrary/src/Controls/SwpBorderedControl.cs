/*
 * A user control that draws a border over its client area and keeps two color pairs, one normal
 * and one disabled. The redeclared BackColor and ForeColor store the normal colors in their own
 * fields. The change handlers and OnEnabledChanged push whichever pair matches Enabled into the
 * underlying Control colors. Border color, style and width are kept in fields and repainted on
 * change, and the width is multiplied by ScaleFactor when painting. The derived text boxes
 * override the color handlers to copy the same colors onto their inner edit box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ControlsLibrary.Scalables;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Summary description for SwpBorderedControl.
    /// </summary>
    public class SwpBorderedControl : ScScalableUserControl
    {
        private Color borderColor;
        /// <summary>
        /// The normal colors live here, apart from Control.BackColor and Control.ForeColor, which
        /// show whichever pair fits the Enabled state.
        /// </summary>
        private Color backColor;
        private Color foreColor;
        private Color disabledBackColor;
        private Color disabledForeColor;
        /// <summary>
        /// Border width in unscaled units; OnPaint multiplies it by ScaleFactor and truncates the
        /// result to whole pixels.
        /// </summary>
        private float borderWidth = 1.0f;
        private ButtonBorderStyle borderStyle = ButtonBorderStyle.Solid;


        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Color DisabledBackColor
        {
            get
            {
                return disabledBackColor;
            }
            set
            {
                if (disabledBackColor != value)
                {
                    disabledBackColor = value;
                    // The handler always refreshes, so a new disabled color shows at once.
                    OnDisabledBackColorChanged(EventArgs.Empty);
                }
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Color DisabledForeColor
        {
            get
            {
                return disabledForeColor;
            }
            set
            {
                if (disabledForeColor != value)
                {
                    disabledForeColor = value;
                    OnDisabledForeColorChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Hides Control.BackColor without overriding it. Code holding a Control reference reads
        /// and writes the displayed color, not this stored one.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                if (backColor != value)
                {
                    backColor = value;
                    OnBackColorChanged(EventArgs.Empty);
                }
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Color ForeColor
        {
            get
            {
                return foreColor;
            }
            set
            {
                if (foreColor != value)
                {
                    foreColor = value;
                    OnForeColorChanged(EventArgs.Empty);
                }
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Color BorderColor
        {
            get
            {
                return borderColor;
            }
            set
            {
                if (borderColor != value)
                {
                    borderColor = value;
                    // Border settings are read only in OnPaint, so a Refresh is all a change
                    // needs.
                    Refresh();
                }
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DefaultValue(ButtonBorderStyle.Solid)]
        public ButtonBorderStyle BorderStyle
        {
            get
            {
                return borderStyle;
            }
            set
            {
                if (borderStyle != value)
                {
                    borderStyle = value;
                    Refresh();
                }
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DefaultValue(typeof(float), "1")]
        public float BorderWidth {
            get
            {
                return borderWidth;
            }
            set
            {
                if (borderWidth != value)
                {
                    borderWidth = value;
                    Refresh();
                }
            }
        }

        #region Construction
        public SwpBorderedControl()
        {

            InitializeComponent();

            // Each setter below raises its change handler. In a derived class those overrides run
            // before the derived constructor's own code, so the inner edit box does not exist yet.
            InitVariables();
        }

        private void InitVariables()
        {
            // Enabled is true during construction, so each normal color goes straight into
            // Control's colors while the disabled ones are only stored.
            BackColor = SettingsManager.Clr_Theme_Background;
            Font = SettingsManager.Font_Base;
            ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
            DisabledForeColor = SettingsManager.Clr_Text_Disabled;
            DisabledBackColor = SettingsManager.Clr_Background_Btn_Disabled;
        }

        /// <summary>
        /// This function sets up all the control properties.  It is called by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoSize = true;

            this.Name = "SwpBorderedControl";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Destructor... called when memory released
        /// </summary>
        ~SwpBorderedControl()
        {
            // Dispose gracefully
            Dispose(false);
        }

        #endregion Construction

        /// <summary>
        /// Scale values changed, it is necessary to recalc all related values
        /// </summary>
        protected override void OnScaleFactorChanged(float prevScale)
        {
            //Recalc all relation on scale factor.
            Invalidate();

            base.OnScaleFactorChanged(prevScale);
        }

        protected virtual void OnDisabledBackColorChanged(EventArgs e)
        {
            // The disabled color reaches Control.BackColor only while the control is disabled;
            // when it is enabled, the color waits for OnEnabledChanged.
            if (!Enabled && base.BackColor != DisabledBackColor)
            {
                base.BackColor = DisabledBackColor;
            }

            Refresh();
        }

        protected virtual void OnDisabledForeColorChanged(EventArgs e)
        {
            if (!Enabled && base.ForeColor != DisabledForeColor)
            {
                base.ForeColor = DisabledForeColor;
            }

            Refresh();
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            // Copies the stored color into Control.BackColor. That assignment re-enters this
            // override through Control, but the two values then match, so the recursion stops
            // after one level. While the control is disabled this step is skipped and the disabled
            // color stays.
            if (Enabled && base.BackColor != BackColor)
            {
                base.BackColor = BackColor;
            }

            base.OnBackColorChanged(e);
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            if (Enabled && base.ForeColor != ForeColor)
            {
                base.ForeColor = ForeColor;
            }

            base.OnForeColorChanged(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {

            // Swaps which pair is shown. Each assignment re-enters the color handlers, and the
            // checks in this class make them no-ops here.
            base.BackColor = Enabled ? BackColor : DisabledBackColor;
            base.ForeColor = Enabled ? ForeColor : DisabledForeColor;

            base.OnEnabledChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Base painting comes first, so the border is drawn on top of it.
            base.OnPaint(e);

            // Example: BorderWidth 1 at ScaleFactor 1.5 gives 1.5, which the casts below turn into
            // a 1-pixel border on each side.
            float borderW = BorderWidth * ScaleFactor;

            //Paint border
            Rectangle rect = ClientRectangle;

            // control border
            ControlPaint.DrawBorder(
                e.Graphics,
                rect,
                borderColor,
                (int)borderW,
                BorderStyle,
                borderColor,
                (int)borderW,
                BorderStyle,
                borderColor,
                (int)borderW,
                BorderStyle,
                borderColor,
                (int)borderW,
                BorderStyle);
        }
    }
}
