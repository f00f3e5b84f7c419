using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Three-state radio button with a text, drawn with the rb_* bitmaps of its theme.
    /// </summary>
    public class SwpRadioButton : SwpBaseRadioBtn
    {
        /// <summary>
        /// Size of the selection box in unscaled units.
        /// </summary>
        private const int ORIG_BOX_SIZE = 16;

        public override string ServiceId => null;

        public override bool Internal => false;

        public SwpRadioButton()
        {
            AutoSize = true;
            Cursor = Cursors.Hand;
        }

        public SwpRadioButton(IContainer container)
            : this()
        {
            container.Add(this);
        }

        /// <summary>
        /// The box and the text side by side; the text wraps when maxWidth is given.
        /// </summary>
        public override Size CalcMinimumSize(float maxWidth = float.NaN)
        {
            var boxAndGap = CommonTypes.Scaled(ORIG_BOX_SIZE + TextDisiance, Dpi) + Padding.Horizontal;
            var textSize = float.IsNaN(maxWidth)
                ? TextRenderer.MeasureText(Text, Font)
                : TextRenderer.MeasureText(Text, Font, new Size(Math.Max(1, (int)(maxWidth - boxAndGap)), 0), TextFormatFlags.WordBreak);
            var height = Math.Max(CommonTypes.Scaled(ORIG_BOX_SIZE, Dpi), textSize.Height) + Padding.Vertical;
            return Size.Ceiling(new SizeF(boxAndGap + textSize.Width, height));
        }

        protected override void OnPaint(PaintEventArgs pEvent)
        {
            using (var backgroundBrush = new SolidBrush(BackColor))
                pEvent.Graphics.FillRectangle(backgroundBrush, ClientRectangle);

            var drawableRec = CommonTypes.DeflateScaled(ClientRectangle, Padding, 1f);
            var boxSize = CommonTypes.Scaled(ORIG_BOX_SIZE, Dpi);
            var boxRec = new RectangleF(drawableRec.X, drawableRec.Y + (drawableRec.Height - boxSize) / 2f, boxSize, boxSize);
            // The 16 px bitmaps fit an unscaled box; other scales rescale the large ones.
            var boxImage = getOriginIcon(Tuple.Create(Dpi != 1f, Theme, SelectState, Enabled));
            CommonTypes.DrawImage(pEvent.Graphics, boxRec, boxImage, Dpi, InterpolationMode.HighQualityBicubic);

            var textOffset = boxSize + CommonTypes.Scaled(TextDisiance, Dpi);
            var textRec = Rectangle.Round(new RectangleF(drawableRec.X + textOffset, drawableRec.Y, drawableRec.Width - textOffset, drawableRec.Height));
            TextRenderer.DrawText(pEvent.Graphics, Text, Font, textRec, Enabled ? ForeColor : SettingsManager.Clr_Text_Disabled,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);

            if (Focused && ShowFocusCues)
                ControlPaint.DrawFocusRectangle(pEvent.Graphics, ClientRectangle);
        }
    }
}
