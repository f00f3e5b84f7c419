/*
 * Paints a check box itself. It fills the background, picks a 16 px bitmap from the resources by
 * theme, check state and enabled state, draws it vertically centred at the left padding, and
 * renders the text to its right. GetPreferredSize measures the same box, gap and text, so
 * auto-sizing matches what OnPaint draws, and setting Theme repaints so the new bitmap is fetched.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Check box drawn with the cb_* bitmaps of its theme; an indeterminate state shows as checked.
    /// </summary>
    public class SwcCheckBox : CheckBox
    {
        /// <summary>
        /// Size of the check box and the gap to the text.
        /// </summary>
        private const int BOX_SIZE = 16;
        private const int TEXT_DISTANCE = 4;

        private ThemeEnum theme;

        public ThemeEnum Theme
        {
            get { return theme; }
            set
            {
                theme = value;
                Invalidate();
            }
        }

        public SwcCheckBox()
        {
            Cursor = Cursors.Hand;
        }

        public SwcCheckBox(IContainer container)
            : this()
        {
            container.Add(this);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            var textSize = TextRenderer.MeasureText(Text, Font);
            // Example: text measuring 50 by 15 with no padding gives 16 + 4 + 50 = 70 wide and
            // max(16, 15) = 16 high.
            return new Size(BOX_SIZE + TEXT_DISTANCE + textSize.Width + Padding.Horizontal,
                System.Math.Max(BOX_SIZE, textSize.Height) + Padding.Vertical);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            using (var backgroundBrush = new SolidBrush(BackColor))
                pevent.Graphics.FillRectangle(backgroundBrush, ClientRectangle);

            // Any state other than Unchecked, including Indeterminate, maps to the checked bitmap.
            var state = CheckState == CheckState.Unchecked ? "unchecked" : "checked";
            // The name is "_16_cb_", the lowercased theme name, the state, and "_disabled" only
            // when the control is disabled.
            var name = $"_16_cb_{Theme.ToString().ToLowerInvariant()}_{state}{(Enabled ? "" : "_disabled")}";
            // The bitmap goes straight to DrawImage, so every theme, state and enabled combination
            // needs a matching resource.
            var boxImage = (Image)Properties.Resources.ResourceManager.GetObject(name, Properties.Resources.Culture);
            // Integer halving centres the box, e.g. Height 23 gives a top of 3.
            var rec = new Rectangle(Padding.Left, (Height - BOX_SIZE) / 2, BOX_SIZE, BOX_SIZE);
            pevent.Graphics.DrawImage(boxImage, rec);

            var textLeft = rec.Right + TEXT_DISTANCE;
            // With Padding.Left 0 the box ends at 16, so the text starts at 20 and takes the rest
            // of the width up to the right padding.
            var textRec = new Rectangle(textLeft, 0, Width - textLeft - Padding.Right, Height);
            // When UseMnemonic is off, NoPrefix draws an ampersand literally instead of
            // underlining the next character.
            TextRenderer.DrawText(pevent.Graphics, Text, Font, textRec, Enabled ? ForeColor : SettingsManager.Clr_Text_Disabled,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | (UseMnemonic ? 0 : TextFormatFlags.NoPrefix));

            if (Focused && ShowFocusCues)
                ControlPaint.DrawFocusRectangle(pevent.Graphics, ClientRectangle);
        }
    }
}
