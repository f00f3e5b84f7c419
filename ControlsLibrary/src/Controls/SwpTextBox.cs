/*
 * A bordered text box that shows a hint in place of empty text by writing the hint into its inner
 * borderless TextBox. The real value lives in textValue behind the overridden Text, and isBlank
 * records whether that value is empty. UpdateVisibleStyle switches the inner box between hint mode
 * (hint text and color, no masking) and value mode. Typing flows from the inner box's TextChanged
 * into Text and then OnTextChanged, which recomputes isBlank and restyles the box. Focus events
 * hide the hint on entry and restore it on leaving while blank. The inner box is aligned and sized
 * in OnPaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Summary description for SwpTextBox.
    /// </summary>
    public class SwpTextBox : SwpBorderedControl
    {

        private Color hintColor;
        private string hintValue;
        /// <summary>
        /// The real text, which can differ from what the inner box shows when the hint is
        /// displayed. It starts as null, which counts as blank.
        /// </summary>
        private string textValue;
        /// <summary>
        /// Set while this class writes into the inner box, so EditBox_TextChanged ignores those
        /// writes.
        /// </summary>
        private bool isInternalChange = false;
        /// <summary>
        /// Applied to the inner box only when it shows the real text; the hint is never masked.
        /// </summary>
        private char passwordChar;
        /// <summary>
        /// True when textValue is null or empty. Field initializers run before the base
        /// constructor, so it already holds true when the base class calls the overridden color
        /// handlers.
        /// </summary>
        private bool isBlank = true;
        private ContentAlignment textAlign = ContentAlignment.MiddleLeft;
        /// <summary>
        /// Null while the base constructor calls the overridden handlers, which is why they check
        /// it for null.
        /// </summary>
        private TextBox editBox;

        #region Properties
        /// <summary>
        /// Always false. InitVariables copies it into base.AutoSize, replacing the true the base
        /// class sets.
        /// </summary>
        [Description("Read only. Always is false")]
        [ReadOnly(true)]
        public new bool AutoSize
        {
            get
            {
                return false;
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DefaultValue(false)]
        public bool Multiline
        {
            get
            {
                return editBox.Multiline;
            }
            set
            {
                if (editBox.Multiline != value)
                {
                    editBox.Multiline = value;
                    // Multiline changes how OnPaint sizes the inner box, so a repaint is needed.
                    Invalidate();
                }
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Color HintColor
        {
            get
            {
                return hintColor;
            }
            set
            {
                if (hintColor != value)
                {
                    hintColor = value;
                    // The inner box is recolored only while the hint is showing.
                    OnHintColorChanged(EventArgs.Empty);
                }
            }
        }

        [Localizable(true)]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public string HintText
        {
            get
            {
                return hintValue;
            }
            set
            {
                if (hintValue != value)
                {
                    hintValue = value;
                    OnHintChanged();
                }
            }
        }

        [Localizable(true)]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DefaultValue(typeof(char), "")]
        public char PasswordChar
        {
            get
            {
                return passwordChar;
            }
            set
            {
                if (passwordChar != value)
                {
                    passwordChar = value;
                    // Restyles at once, so masking starts or stops without waiting for a text
                    // change.
                    OnPasswordCharChanged();
                }
            }
        }

        /// <summary>
        /// Overrides Control.Text with its own field. Null and empty are distinct values here, but
        /// both count as blank.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public override string Text
        {
            get
            {
                return textValue;
            }
            set
            {
                if (textValue != value)
                {
                    textValue = value;
                    OnTextChanged(EventArgs.Empty);
                }
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DefaultValue(typeof(ContentAlignment), "MiddleLeft")]
        public ContentAlignment TextAlign
        {
            get
            {
                return textAlign;
            }
            set
            {
                if (textAlign != value)
                {
                    textAlign = value;

                    // OnPaint turns this into the inner box's horizontal alignment and vertical
                    // position, so a repaint applies it.
                    Invalidate();
                }
            }
        }
        #endregion Properties

        #region Events

        /// <summary>
        /// Occurs when the value of the <see cref="Forms.Control.Text">Text</see> property changes.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public new event EventHandler TextChanged;
        #endregion //Events

        #region Construction
        public SwpTextBox()
        {
            InitializeComponent();

            InitVariables();
        }

        /// <summary>
        /// This function sets up all the control properties.  It is called by the constructor.
        /// </summary>
        private void InitializeComponent()
        {

            editBox = new TextBox();

            SuspendLayout();


            editBox.Anchor = AnchorStyles.None;
            editBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            editBox.Location = new Point(5, 5);
            editBox.Name = "editBox";
            editBox.Size = new Size(90, 13);
            editBox.TabIndex = 0;

            editBox.TextChanged += new EventHandler(EditBox_TextChanged);
            editBox.GotFocus += new EventHandler(EditBox_GotFocus);
            editBox.LostFocus += new EventHandler(EditBox_LostFocus);

            Controls.Add(editBox);
            Name = "SwpTextBox";
            Size = new Size(100, 26);
            ResumeLayout(false);
            PerformLayout();
        }


        private void InitVariables()
        {
            BackColor = SettingsManager.Clr_Background_Input_Enabled;
            ForeColor = SettingsManager.Clr_Text_Primary;
            base.AutoSize = AutoSize;

            // Set last; because isBlank is true, the color goes straight to the inner box's
            // ForeColor.
            HintColor = SettingsManager.Clr_Text_Secondary;
        }
        #endregion Construction

        public void SelectAll()
        {
            editBox?.SelectAll();
        }

        #region Event handlers
        /// <summary>
        /// Scale values changed, it is necessary to recalc all related values
        /// </summary>
        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);

            if (editBox != null && !ReferenceEquals(editBox.Font, Font))
            {
                editBox.Font = Font;
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            if (editBox != null && !ReferenceEquals(editBox.Font, Font))
            {
                editBox.Font = Font;
            }
            base.OnFontChanged(e);
        }

        protected override void OnParentFontChanged(EventArgs e)
        {
            Font under = Parent?.Font;
            // Adopts the parent's Font object. The Font setter then runs OnFontChanged, which
            // passes the font to the inner box.
            if (under != null && !ReferenceEquals(Font, under))
            {
                Font = under;
            }
            base.OnParentFontChanged(e);
        }

        protected virtual void OnHintColorChanged(EventArgs empty)
        {
            if (isBlank)
            {
                editBox.ForeColor = HintColor;
                Invalidate();
            }
        }

        protected override void OnDisabledBackColorChanged(EventArgs e)
        {
            if (!Enabled && editBox != null && editBox.BackColor != DisabledBackColor)
            {
                editBox.BackColor = DisabledBackColor;
            }
            base.OnDisabledBackColorChanged(e);
        }

        protected override void OnDisabledForeColorChanged(EventArgs e)
        {
            // Skipped while blank so the hint keeps HintColor; UpdateVisibleStyle picks the text
            // color once a value appears.
            if (!Enabled && !isBlank && editBox != null && editBox.ForeColor != DisabledForeColor)
            {
                editBox.ForeColor = DisabledForeColor;
            }
            base.OnDisabledForeColorChanged(e);
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            // The same blank check keeps the hint color when the normal text color changes.
            if (Enabled && !isBlank && editBox != null && editBox.ForeColor != ForeColor)
            {
                editBox.ForeColor = ForeColor;
            }

            base.OnForeColorChanged(e);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            if (Enabled && editBox != null && editBox.BackColor != BackColor)
            {
                editBox.BackColor = BackColor;
            }

            base.OnBackColorChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float borderW = BorderWidth * ScaleFactor;

            // Padding is scaled by ScaleFactor. The first result's Width and Height are used as
            // the left and top insets, the second's as the right and bottom.
            SizeF paddingL = CommonTypes.ScaledLeftTop(Padding, ScaleFactor);
            SizeF paddingR = CommonTypes.ScaledRightBottom(Padding, ScaleFactor);

            // Only the horizontal part of TextAlign reaches the inner box; for single-line boxes
            // the vertical part sets Top further down.
            switch (TextAlign)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    editBox.TextAlign = HorizontalAlignment.Center;
                    break;
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    editBox.TextAlign = HorizontalAlignment.Left;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    editBox.TextAlign = HorizontalAlignment.Right;
                    break;
            }

            // управление управляемого динамического размера текст бокса
            editBox.Left = (int)(borderW + paddingL.Width);
            // Example: Width 100, BorderWidth 1, scale 1 and no padding give Left 1 and Width 100
            // − 2 − 0 − 0 = 98.
            editBox.Width = (int)(Width - 2 * borderW - paddingL.Width - paddingR.Width);


            if (editBox.Multiline)
            {
                // A multiline box fills the height between the borders and padding.
                editBox.Top = (int)(borderW + paddingL.Height);
                editBox.Height = (int)(Height - 2 * borderW - paddingL.Height - paddingR.Height);
            }
            else
            {
                switch (TextAlign)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        editBox.Top = (int)(borderW + paddingL.Height);
                        break;
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        // Middle places the box at 35% of the spare height rather than half.
                        // Example: Height 26, box 13, border 1 gives 1 + 13 × 0.35 = 5.55,
                        // truncated to 5.
                        editBox.Top = (int)(borderW + (Height - editBox.Height) * 0.35);
                        break;
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        // Example: Height 26, box 13, border 1 gives Top 12.
                        editBox.Top = (int)(Height - editBox.Height - borderW);
                        break;
                }
            }

            // контроль отрисовывается после настроек для открытия возможности нарисовать рамку на полученной поверхности
            base.OnPaint(e);

        }
        protected override void OnEnabledChanged(EventArgs e)
        {
            if (editBox != null)
            {
                // While blank the inner box keeps HintColor; only the background swaps.
                if (!isBlank)
                {
                    editBox.ForeColor = Enabled ? ForeColor : DisabledForeColor;
                }
                editBox.BackColor = Enabled ? BackColor : DisabledBackColor;
            }

            base.OnEnabledChanged(e);
        }

        private void EditBox_TextChanged(object sender, EventArgs e)
        {
            if (!isInternalChange)
            {
                bool was = isInternalChange;
                // The flag stays raised through the Text assignment, so UpdateVisibleStyle writing
                // back into the box is not copied into Text a second time.
                isInternalChange = true;
                // Reaches OnTextChanged only when the value differs.
                this.Text = editBox.Text;
                isInternalChange = was;
            }
        }

        private void EditBox_GotFocus(object sender, EventArgs e)
        {
            if (isBlank)
            {
                // Entering a blank box clears the hint, so typing starts on empty text with the
                // normal color and masking.
                UpdateVisibleStyle(false);
            }
            else
            {
                editBox.SelectAll();
            }
        }

        private void EditBox_LostFocus(object sender, EventArgs e)
        {
            if (isBlank)
            {
                // Leaving the box while it is still blank shows the hint again.
                UpdateVisibleStyle(isBlank);
            }
        }

        private void OnHintChanged()
        {
            if (isBlank)
            {
                UpdateVisibleStyle(true);
            }
        }

        private void OnPasswordCharChanged()
        {
            UpdateVisibleStyle(isBlank);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            isBlank = string.IsNullOrEmpty(textValue);
            // While the box has focus the hint stays hidden even if the text was cleared; it
            // returns on LostFocus.
            UpdateVisibleStyle(isBlank && !editBox.Focused);

            // Raised after restyling, so handlers see the inner box already updated.
            TextChanged?.Invoke(this, e);
        }

        private void UpdateVisibleStyle(bool blank)
        {
            bool was = isInternalChange;
            isInternalChange = true;
            // Hint mode uses HintColor whatever Enabled is; value mode picks the normal or
            // disabled text color.
            editBox.ForeColor = blank ? HintColor : (Enabled ? ForeColor : DisabledForeColor);
            editBox.PasswordChar = blank ? '\0' : passwordChar;
            // Writing the hint replaces only what the box shows, while textValue keeps the real
            // value.
            editBox.Text = blank ? HintText : textValue;
            isInternalChange = was;

            Invalidate();
        }
        #endregion Events
    }
}
