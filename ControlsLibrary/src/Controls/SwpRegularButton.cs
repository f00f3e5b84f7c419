/*
 * A flat Windows Forms button that always auto-sizes to its content and keeps its own normal and
 * disabled background colors. The redeclared AutoSize, AutoSizeMode and FlatStyle are fixed
 * read-only values that InitVariables copies into the base button. UpdateUI shows the stored or
 * the disabled background and sets a hand cursor only while enabled; it runs when BackColor or
 * Enabled changes. ScaleControl rescales the font along with the bounds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Summary description for SwpRegularButton.
    /// </summary>
    public class SwpRegularButton : Button
    {
        private const string DEFVAL_PADDING = "1, 0, 1, 0";
        private Color backColor;
        /// <summary>
        /// The field default is parsed from the same string the DefaultValue attribute on Padding
        /// uses, so the designer treats this value as the default.
        /// </summary>
        private Padding padding = CommonTypes.ParsePadding(DEFVAL_PADDING);


        #region Properties
        [ReadOnly(true)]
        [Description("ReadOnly. Always is true")]
        public new bool AutoSize
        {
            get
            {
                return true;
            }
        }

        [ReadOnly(true)]
        [Description("ReadOnly. Always is GrowAndShrink")]
        public new AutoSizeMode AutoSizeMode
        {
            get
            {
                return AutoSizeMode.GrowAndShrink;
            }
        }

        [ReadOnly(true)]
        [Description("ReadOnly. Always is Flat")]
        public new FlatStyle FlatStyle
        {
            get { return FlatStyle.Flat; }
        }

        /// <summary>
        /// Hides Button.BackColor. The stored value is displayed only while the button is enabled,
        /// through UpdateUI.
        /// </summary>
        [Category("Pridetia")]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public new Color BackColor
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
                    // Subscribers are notified here before UpdateUI writes the displayed color,
                    // which notifies them again if that color changes.
                    OnBackColorChanged(EventArgs.Empty);
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// A plain auto-property that does not call UpdateUI, so a disabled button shows a new
        /// value only after BackColor or Enabled next changes.
        /// </summary>
        [Category("Pridetia")]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Color DisabledBackColor { get; set; }

        [DefaultValue(typeof(Padding), DEFVAL_PADDING)]
        public new Padding Padding
        {
            get { return padding; }
            set
            {
                padding = value;
                // Kept in both the field and the base, so layout uses the same padding the getter
                // returns.
                base.Padding = value;
            }
        }
        #endregion Properties

        #region Construction
        public SwpRegularButton(IContainer container)
            : this()
        {
            // Registers with the container, so the button is disposed along with it.
            container.Add(this);
        }

        public SwpRegularButton()
        {
            InitializeComponent();

            InitVariables();
        }

        private void InitVariables()
        {
            // Copies the fixed values into the base members, which the redeclared read-only
            // properties hide.
            base.AutoSize = AutoSize;
            base.AutoSizeMode = AutoSizeMode;
            base.FlatStyle = FlatStyle;

            FlatAppearance.BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
            FlatAppearance.MouseOverBackColor = SettingsManager.ClrButton_RegularHoverBackground;
            FlatAppearance.MouseDownBackColor = SettingsManager.ClrButton_RegularDownBackground;

            ForeColor = SettingsManager.Clr_Text_Primary;
            // UpdateUI runs here with Enabled true, so the disabled color set next is only stored.
            BackColor = SettingsManager.Clr_Background_Btn_Enabled;
            DisabledBackColor = SettingsManager.Clr_Background_Btn_Disabled;
        }


        /// <summary>
        /// This function sets up all the control properties.  It is called by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            FlatAppearance.BorderSize = 1;
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion Construction

        #region Event Handlers

        protected override bool ShowFocusCues
        {
            get
            {
                // No focus rectangle is drawn on this button.
                return false;
            }
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            float factorK = 1.0f;
            // Height takes precedence when both dimensions are scaled. Example: factor (1.25, 1.5)
            // with BoundsSpecified.All scales the font by 1.5; with Width alone, by 1.25.
            if ((specified & BoundsSpecified.Height) == BoundsSpecified.Height)
            {
                factorK = factor.Height;
            }
            else if ((specified & BoundsSpecified.Width) == BoundsSpecified.Width)
            {
                factorK = factor.Width;
            }

            // A factor of exactly 1 leaves the font object as it is.
            if (factorK != 1.0f)
            {
                Font font = CommonTypes.Scaled(Font, factorK);
                // The font is replaced before the base scales the bounds.
                Font = font;
            }

            base.ScaleControl(factor, specified);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            // Runs after the base has raised EnabledChanged.
            UpdateUI();
        }

        private void UpdateUI()
        {
            if (Enabled)
            {
                base.BackColor = BackColor;
                Cursor = Cursors.Hand;
            }
            else
            {
                base.BackColor = DisabledBackColor;
                Cursor = Cursors.Default;
            }
        }
        #endregion //Event Handlers

    }
}
