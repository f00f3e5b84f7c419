/*
 * Wraps a borderless MaskedTextBox inside the bordered control and keeps the outer Text and the
 * inner box's text in step in both directions. The overridden change handlers copy colors and
 * fonts set on the outer control onto the inner box, using the disabled pair while Enabled is
 * false. The inner box is placed on every paint, centred vertically and stretched between the
 * scaled border edges. Mask and TextAlign pass straight through to the inner box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Summary description for SwpMaskedTextBox.
    /// </summary>
    public class SwpMaskedTextBox : SwpBorderedControl
    {
        /// <summary>
        /// Created in InitializeComponent. It is null while the base constructor calls the
        /// overridden handlers, which is why they check it for null.
        /// </summary>
        private MaskedTextBox editBox;

        #region Properties
        /// <summary>
        /// Always false. InitVariables copies this into base.AutoSize, replacing the true set by
        /// the base class.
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
		
        public bool IsMaskFull
        {
            get
            {
                // Returns false rather than throwing when the inner box does not exist yet.
                bool isFull = editBox?.MaskFull ?? false;
                return isFull;
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Localizable(true)]
        public string Mask
        {
            get
            {
                return editBox.Mask;
            }
            set
            {
                editBox.Mask = value;
                // Mono raises the box's TextChanged inside the Mask change with the prompt characters in its Text.
                Text = editBox.Text;
            }
        }
        
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Localizable(true)]
        public HorizontalAlignment TextAlign
        {
            get
            {
                return editBox.TextAlign;
            }
            set
            {
                editBox.TextAlign = value;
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

        public SwpMaskedTextBox()
        {

            InitializeComponent();

            InitVariables();
        }

        /// <summary>
        /// This function sets up all the control properties.  It is called by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            editBox = new MaskedTextBox();

            SuspendLayout();

            editBox.Anchor = AnchorStyles.None;
            editBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            editBox.Location = new System.Drawing.Point(5, 5);
            editBox.Name = "editBox";
            editBox.Size = new System.Drawing.Size(90, 13);
            editBox.TabIndex = 0;

            editBox.TextChanged += new EventHandler(editBox_TextChanged);

            BackColor = SettingsManager.Clr_Background_Input_Enabled;
            ForeColor = SettingsManager.Clr_Text_Primary;

            Controls.Add(editBox);
            Name = "SwpMaskedTextBox";
            Size = new System.Drawing.Size(100, 26);
            ResumeLayout(false);
            PerformLayout();
        }

        private void InitVariables()
        {
            base.AutoSize = AutoSize;
        }
        #endregion Construction

        public void SelectAll()
        {
            editBox.SelectAll();
        }


        #region Event handlers
        /// <summary>
        /// Scale values changed, it is necessary to recalc all related values
        /// </summary>
        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);

            // The base handles the rescale first; the inner box then takes the outer Font unless
            // it already holds that exact Font object.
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
            // Adopts the parent's Font object itself. The Font setter then runs OnFontChanged,
            // which hands the font to the inner box.
            Font under = Parent?.Font;
            if (under != null && !ReferenceEquals(Font, under))
            {
                Font = under;
            }
            base.OnParentFontChanged(e);
        }

        protected override void OnDisabledBackColorChanged(EventArgs e)
        {
            // Copies the disabled background onto the inner box only while disabled; the base then
            // does the same for the outer control.
            if (!Enabled && editBox != null && editBox.BackColor != DisabledBackColor)
            {
                editBox.BackColor = DisabledBackColor;
            }
            base.OnDisabledBackColorChanged(e);
        }

        protected override void OnDisabledForeColorChanged(EventArgs e)
        {
            if (!Enabled && editBox != null && editBox.ForeColor != DisabledForeColor)
            {
                editBox.ForeColor = DisabledForeColor;
            }
            base.OnDisabledForeColorChanged(e);
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            // The inner box gets the normal text color only while enabled; otherwise it keeps the
            // disabled one.
            if (Enabled && editBox != null && editBox.ForeColor != ForeColor)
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

            //Paint border
            Rectangle rect = ClientRectangle;

            // управление управляемого динамического размера текст бокса
            editBox.Top = (rect.Height - editBox.Height) / 2;
            // The box is placed only when the control paints. Example: a 100×26 control with
            // BorderWidth 1 at scale 1 and a 13-pixel box gives Top (26−13)/2 = 6 by integer
            // division, Left 1 and Width 98.
            editBox.Left = rect.Left + (int)borderW;
            editBox.Width = rect.Width - (int)(borderW * 2);

            // контроль отрисовывается после настроек для открытия возможности нарисовать рамку на полученной поверхности
            base.OnPaint(e);

        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Pushes the outer text into the inner box. The box's handler then finds the two texts
            // equal and stops, so the change does not loop.
            editBox.Text = Text;
            // The redeclared event fires first; base.OnTextChanged then raises Control's own
            // TextChanged for subscribers that hold a Control reference.
            TextChanged?.Invoke(this, EventArgs.Empty);
            base.OnTextChanged(e);
        }

        private void editBox_TextChanged(object sender, EventArgs e)
        {
            // Copies typed text outward only when it differs; setting Text then runs
            // OnTextChanged.
            if (Text != editBox.Text)
            {
                Text = editBox.Text;
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            if (editBox != null)
            {
                // The inner box switches to the normal or disabled pair first, then the base swaps
                // the outer control's colors.
                editBox.ForeColor = Enabled ? ForeColor : DisabledForeColor;
                editBox.BackColor = Enabled ? BackColor : DisabledBackColor;
            }
            base.OnEnabledChanged(e);
        }
        #endregion Events
    }

}
