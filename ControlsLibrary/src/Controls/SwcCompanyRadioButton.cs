/*
 * A radio button for one service that lists several service domains: each domain gets a
 * description line with the domain line below it, next to a selection icon, and an optional
 * colored status line can follow them. Init, ShowServiceStatus and HideStatus only store state and
 * then call InvalidateSize. CalcMinimumSize measures the same items, in the same order, that
 * OnPaint draws, so the two must change together. Init must supply the domains before
 * CalcMinimumSize or OnPaint runs, because both enumerate them. OnForeColorChanged keeps the
 * description color following ForeColor for as long as the two are equal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using ClientTypes;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Элемент интерфейса для отображения предприятия, в составе которого
    /// есть несколько подразделений
    /// </summary>
    public partial class SwcCompanyRadioButton : SwpBaseRadioBtn
    {
        /// <summary>
        /// Icon size in unscaled pixels. CalcMinimumSize works in unscaled units, and OnPaint
        /// scales this value by Dpi.
        /// </summary>
        private const int ORIG_BOX_SIZE = 18;

        #region Private fields

        private readonly string serviceId;
        private readonly bool isInternal;
        private IEnumerable<UserServiceDomain> serviceDomains;
        private Font descriptionFont;
        /// <summary>
        /// Holds the last ForeColor seen, so OnForeColorChanged can tell whether descriptionColor
        /// was still matching it.
        /// </summary>
        private Color? prevForeColor;
        private Color? descriptionColor;

        private bool isStatusVisible;
        private string statusText;
        private Color statusColor;

        #endregion Private fields

        #region Editable properties

        /// <summary>
        /// Multiplies the description line height, and the status height when measuring, in both
        /// CalcMinimumSize and OnPaint.
        /// </summary>
        [DefaultValue(typeof(float), "1")]
        public float LineSpacing { get; set; } = 1f;
        /// <summary>
        /// Gap between domain blocks. Measurement adds it between blocks only, so n blocks get n-1
        /// gaps, while OnPaint adds it after every block.
        /// </summary>
        [DefaultValue(typeof(int), "4")]
        public int BlockOffset { get; set; } = 4;

        /// <summary>
        /// Falls back to Font while unset, so setting null restores that fallback.
        /// </summary>
        public Font DescriptionFont
        {
            get
            {
                if (descriptionFont == null)
                    return this.Font;

                return descriptionFont;
            }
            set
            {
                descriptionFont = value;
            }
        }

        #endregion Editable properties

        #region Readonly properties

        public override string ServiceId
        {
            get { return serviceId; }
        }

        public override bool Internal
        {
            get { return isInternal; }
        }

        #endregion Readonly properties

        #region Constructor

        /// <summary>
        /// Tag also holds serviceId. prevForeColor is captured here so that the first ForeColor
        /// change has something to compare against.
        /// </summary>
        public SwcCompanyRadioButton(string serviceId, bool isInternal)
            : base()
        {
            AutoSize = true;
            SetAutoSizeMode(AutoSizeMode.GrowAndShrink);
            Cursor = Cursors.Hand;

            this.prevForeColor = ForeColor;

            this.serviceId = serviceId;
            this.isInternal = isInternal;
            this.isStatusVisible = false;

            Tag = serviceId;
        }

        #endregion Constructor

        #region Public functions

        /// <summary>
        /// Replaces the whole domain list. It is enumerated again on every measure and paint.
        /// </summary>
        public void Init(IEnumerable<UserServiceDomain> domains)
        {
            serviceDomains = domains;
            InvalidateSize();
        }

        /// <summary>
        /// The status stays visible until HideStatus is called. It is drawn in Font with the given
        /// color, below all the domain blocks.
        /// </summary>
        public void ShowServiceStatus(string text, Color color)
        {
            this.statusText = text;
            this.statusColor = color;
            this.isStatusVisible = true;
            InvalidateSize();
        }
        public void HideStatus()
        {
            this.isStatusVisible = false;
            InvalidateSize();
        }
        #endregion Public functions

        #region Overriden size functions

        /// <summary>
        /// A NaN maxWidth means text is measured on one unbounded line. Otherwise text wraps to the
        /// width left after borders, padding, box and TextDisiance, in unscaled units. For example,
        /// with maxWidth unscaled to 200, border 1, horizontal padding 10 and a TextDisiance of 6,
        /// the wrap width is 200-(2+10+18+6)=164.
        /// </summary>
        public override Size CalcMinimumSize(float maxWidth)
        {
            using (Graphics g = CreateGraphics())
            {
                int borderWidth = FlatStyle == FlatStyle.Flat ? FlatAppearance.BorderSize : 0;

                bool descriptionHasBeenDrawn = false;
                float textWidth = 0f, textHeight = 0f;
                SizeF textRecSize;

                SizeF measurableSize = SizeF.Empty;
                if (!float.IsNaN(maxWidth))
                {
                    float partition = CommonTypes.Unscaled(maxWidth, Dpi) - (
                        2 * borderWidth
                        + Padding.Horizontal
                        + ORIG_BOX_SIZE + TextDisiance);

                    // Clamps the width to 1 so that MeasureString always gets a positive width.
                    // The int.MaxValue height lets wrapped text grow without limit.
                    measurableSize = new SizeF(partition > 0 ? partition : 1f, int.MaxValue);
                }

                foreach (var serviceDomain in serviceDomains)
                {
                    SizeF descriptionRecSize;
                    if (float.IsNaN(maxWidth))
                    {
                        textRecSize = g.MeasureString(serviceDomain.Domain, Font);
                        descriptionRecSize = g.MeasureString(serviceDomain.Description, DescriptionFont);
                    }
                    else
                    {
                        descriptionRecSize = g.MeasureString(serviceDomain.Description, DescriptionFont, measurableSize);
                        textRecSize = g.MeasureString(serviceDomain.Domain, Font, measurableSize);
                    }

                    // Width is the widest single item among all descriptions, domains and the
                    // status.
                    if (textWidth < descriptionRecSize.Width)
                        textWidth = descriptionRecSize.Width;

                    if (textWidth < textRecSize.Width)
                        textWidth = textRecSize.Width;

                    // For two blocks with a description height of 15, a domain height of 17,
                    // LineSpacing 1 and BlockOffset 4, the total is 32 + 32 + 4 = 68.
                    textHeight += descriptionRecSize.Height * LineSpacing + textRecSize.Height;
                    if (descriptionHasBeenDrawn)
                    {
                        textHeight += BlockOffset;
                    }
                    else
                    {
                        descriptionHasBeenDrawn = true;
                    }
                }

                if (isStatusVisible)
                {
                    // The status is measured without the wrap width, even when maxWidth is given.
                    textRecSize = g.MeasureString(statusText, this.Font);
                    if (textWidth < textRecSize.Width)
                        textWidth = textRecSize.Width;

                    textHeight += textRecSize.Height * LineSpacing;
                }

                float width = 2 * borderWidth
                    + Padding.Horizontal
                    + ORIG_BOX_SIZE + TextDisiance
                    + textWidth;

                // Height is never below the box size. With no domains and no status, textHeight is
                // 0, so the height is 2*border + padding + 18.
                float height = 2 * borderWidth
                    + Padding.Vertical
                    + (ORIG_BOX_SIZE > textHeight ? ORIG_BOX_SIZE : textHeight);

                return Size.Ceiling(new SizeF(width, height));
            }
        }

        /// <summary>
        /// descriptionColor changes only when it equals the previous ForeColor, so an explicitly
        /// different description color is kept.
        /// </summary>
        protected override void OnForeColorChanged(EventArgs e)
        {
            if (prevForeColor != this.ForeColor)
            {
                if (descriptionColor == prevForeColor)
                    descriptionColor = this.ForeColor;

                prevForeColor = this.ForeColor;
            }

            base.OnForeColorChanged(e);
        }

        /// <summary>
        /// Paints in this order: background, border, icon, then the text column to the right of the
        /// icon, then the status and the focus cue.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pEvent)
        {
            base.OnPaint(pEvent);

            using (Brush textBrush = new SolidBrush(ForeColor))
            using (Brush descriptionBrush = new SolidBrush(DescriptionColor))
            using (Brush backgroundBrush = new SolidBrush(BackColor))
            {
                Rectangle totalRec = ClientRectangle;
                pEvent.Graphics.FillRectangle(backgroundBrush, totalRec);

                int borderWidth = FlatStyle == FlatStyle.Flat ? FlatAppearance.BorderSize : 0;
                if (borderWidth > 0)
                {
                    Color borderColor = FlatAppearance.BorderColor;
                    ButtonBorderStyle borderStyle = ButtonBorderStyle.Solid;
                    // totalRec is replaced by the rectangle DrawBorder returns, and padding is
                    // then removed from that rectangle.
                    totalRec = CommonTypes.DrawBorder(pEvent.Graphics, totalRec, borderColor, borderWidth, borderStyle, Dpi);
                }

                RectangleF rec = CommonTypes.DeflateScaled(totalRec, Padding, Dpi);
                Rectangle drawableRec = Rectangle.Round(rec);

                float boxSize = CommonTypes.Scaled(ORIG_BOX_SIZE, Dpi);
                rec.Size = new SizeF(boxSize, boxSize);

                // Centers the box vertically. For example, a drawable height of 40 with a box of
                // 18 gives an offset of 11.
                float offset = (drawableRec.Height - boxSize) / 2f;
                rec.Y += offset;
                // The icon is looked up by a key made of Theme, SelectState and Enabled.
                Image boxImage = getOriginIcon(Tuple.Create(true, Theme, SelectState, Enabled));
                CommonTypes.DrawImage(pEvent.Graphics, rec, boxImage, Dpi, InterpolationMode.HighQualityBicubic);

                Rectangle currentPrintableRec = drawableRec;
                // The text column starts after the scaled box and the scaled TextDisiance, and its
                // width shrinks by the same amount.
                currentPrintableRec.X += (int)Math.Round(rec.Width + CommonTypes.Scaled(TextDisiance, Dpi));
                currentPrintableRec.Width -= (int)Math.Round(rec.Width + CommonTypes.Scaled(TextDisiance, Dpi));

                foreach (var serviceDomain in serviceDomains)
                {
                    Rectangle domainPrintRec = CommonTypes.DrawText(
                            pEvent.Graphics, serviceDomain.Description,
                            DescriptionFont, descriptionBrush,
                            currentPrintableRec, Dpi);

                    // The domain line is drawn below the description, shifted by the description's
                    // drawn height times LineSpacing.
                    int descriptionSumOffset = (int)Math.Round(domainPrintRec.Height * LineSpacing);
                    currentPrintableRec.Y += descriptionSumOffset;
                    currentPrintableRec.Height -= descriptionSumOffset;

                    domainPrintRec = CommonTypes.DrawText(
                        pEvent.Graphics, serviceDomain.Domain,
                        Font, textBrush,
                        currentPrintableRec, Dpi);

                    int textSumOffset = domainPrintRec.Height + BlockOffset;
                    currentPrintableRec.Y += textSumOffset;
                    currentPrintableRec.Height -= textSumOffset;
                }

                if (this.isStatusVisible)
                {
                    using (Brush statusBrush = new SolidBrush(statusColor))
                    {
                        // The loop already added one BlockOffset after the last block, so
                        // subtracting two places the status BlockOffset above the bottom of the
                        // last domain text.
                        currentPrintableRec.Y -= BlockOffset * 2;
                        Rectangle domainPrintRec = CommonTypes.DrawText(
                                pEvent.Graphics, statusText,
                                Font, statusBrush,
                                currentPrintableRec, Dpi);
                    }
                }

                // Drawn last so that the focus rectangle sits on top of everything else.
                if (Focused && ShowFocusCues)
                    ControlPaint.DrawFocusRectangle(pEvent.Graphics, ClientRectangle);
            }
        }

        #endregion
    }
}
