/*
 * An owner-drawn drop-down list with a painted border and its own scaling. The constructor fixes
 * the base to owner-drawn variable mode, list style, formatting and flat style, which the hiding
 * properties report as read-only. Font, item height and bounds are recorded at scale 1 and
 * rescaled from those values whenever ScaleFactor changes, while the framework's own scaling is
 * skipped. Items are drawn by DrawItem subscribers that cancel the event, or otherwise as padded,
 * vertically centred text; the border is drawn after each paint message.
 */
using System.Drawing;
using System.Windows.Forms;
using ControlsLibrary.ControlsWithPaste;
using ControlsLibrary.Interfaces;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ControlsLibrary.Controls
{
    public class SwpComboBox : ComboBoxWithPaste, IScalable
    {
        const string DEFAULT_PADDING = "0, 0, 0, 0";
        const int WM_PAINT = 0x0F;

        [Category("Appearance")]
        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                // Each border setter repaints only on a real change, which makes WndProc draw the
                // border again.
                if (borderColor != value)
                {
                    borderColor = value;
                    Refresh();
                }
            }
        }

        [Category("Appearance"), DefaultValue(ButtonBorderStyle.Solid)]
        public ButtonBorderStyle BorderStyle
        {
            get { return borderStyle; }
            set
            {
                if (borderStyle != value)
                {
                    borderStyle = value;
                    Refresh();
                }
            }
        }

        [Category("Appearance"), DefaultValue(typeof(float), "1")]
        public float BorderWidth
        {
            get { return borderWidth; }
            set
            {
                if (borderWidth != value)
                {
                    borderWidth = value;
                    Refresh();
                }
            }
        }

        private Color borderColor = Color.Black;
        private ButtonBorderStyle borderStyle = ButtonBorderStyle.Solid;
        private float borderWidth = 1f;

        float scaleFactor = 1f;
        /// <summary>
        /// Deflates the item text bounds in OnDrawItem, scaled by ScaleFactor.
        /// </summary>
        [Category("Layout"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always),
        DefaultValue(typeof(Padding), DEFAULT_PADDING)]
        public Padding Padding { get; set; } = CommonTypes.ParsePadding(DEFAULT_PADDING);

        public SwpComboBox()
        {
            // The new properties below only hide the base members, so the base values are set here
            // from their fixed getters; code holding a plain ComboBox reference can still change
            // them.
            base.DrawMode = this.DrawMode;
            base.DropDownStyle = this.DropDownStyle;
            base.FormattingEnabled = this.FormattingEnabled;
            base.FlatStyle = this.FlatStyle;
        }

        [Browsable(false), DefaultValue(typeof(float), "1"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float ScaleFactor
        {
            get { return scaleFactor; }
            set
            {
                // Equal values are ignored, so OnScaleFactorChanged always receives a previous
                // scale that differs from the new one.
                if (scaleFactor != value)
                {
                    var prevScale = scaleFactor;
                    scaleFactor   = value;
                    OnScaleFactorChanged(prevScale);
                }
            }
        }

        /// <summary>
        /// The scale is applied relative to the previous one. Original font and bounds are captured
        /// at the first scale from 1. ItemHeight is rescaled only while it matches the scaled
        /// original, so a manual height survives.
        /// </summary>
        protected virtual void OnScaleFactorChanged(float prevScale)
        {
            var scale = ScaleFactor/prevScale;
            if (prevScale == 1f && originFont == null)
            {
                originFont       = Font;
                originItemHeight = ItemHeight;
                origBounds       = Bounds;
            }
            CommonTypes.SetScaled(this, originFont.Size, origBounds, scale);
            if (ItemHeight == (int) Math.Round(CommonTypes.Scaled(originItemHeight, prevScale)))
            {
                ItemHeight = (int) Math.Round(CommonTypes.Scaled(originItemHeight, ScaleFactor));
            }
        }
        public virtual IEnumerable<Control> GetScalableChilds() { return null; }

        /// <summary>
        /// Reference values for scaling, captured at scale 1 or by an original-factor ScaleControl
        /// call, and read by every later scale change.
        /// </summary>
        Font originFont;
        float originItemHeight;
        Rectangle origBounds;

        /// <summary>
        /// In some ocasions this.Font will set by default font values
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFontChanged(EventArgs e)
        {
            // Captures the first font seen while unscaled so later scaling works from it.
            if (ScaleFactor == 1f && originFont == null)
            {
                originFont       = Font;
                originItemHeight = ItemHeight;
                origBounds       = Bounds;
            }
            base.OnFontChanged(e);
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // Recaptures the reference values when the framework scales with the original factor
            // and the font has changed.
            if (factor == CommonTypes.OriginalScaleFactor && originFont != this.Font)
            {
                originFont       = Font;
                originItemHeight = ItemHeight;
                origBounds       = Bounds;
            }
            //necessary to prevent scaling handled by Framework
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            e.ItemHeight = this.ItemHeight;
            base.OnMeasureItem(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // The base raises DrawItem with the cancellable wrapper; when a handler sets Cancel,
            // it has drawn the item itself and the default drawing is skipped.
            var ce = new CancellableDrawItemEventArgs(e);
            base.OnDrawItem(ce);
            if (ce.Cancel)
            {
                return;
            }
            e.DrawBackground();

            Brush brush = new SolidBrush(e.ForeColor);
            var itemValue = CommonTypes.GetDisplayValue(this, e.Index);
            var paddedBounds = CommonTypes.DeflateScaled(e.Bounds, Padding, ScaleFactor);
            var size = e.Graphics.MeasureString(itemValue, e.Font);
            // Centres the text in the padded bounds: with a padded height of 23 and a text height
            // of 15, the top moves down by 4 and the height becomes 15. Text that does not fit
            // leaves the bounds unchanged.
            if (paddedBounds.Height > size.Height)
            {
                var offsetY = (paddedBounds.Height - size.Height) / 2;
                paddedBounds.Y += offsetY;
                paddedBounds.Height = (int)Math.Ceiling(paddedBounds.Height - offsetY * 2);
            }

            e.Graphics.DrawString(itemValue, e.Font, brush, paddedBounds, StringFormat.GenericDefault);
        }
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // The border is drawn over the client area after the base has painted, using a scaled,
            // truncated width: width 1 stays 1 at scale 1.5 and becomes 2 at scale 2.
            if (m.Msg == WM_PAINT)
            {
                float borderWidth = this.BorderWidth * ScaleFactor;
                Rectangle borderRect = this.ClientRectangle;

                Graphics g = Graphics.FromHwnd(this.Handle);

                ControlPaint.DrawBorder(g, borderRect,
                    borderColor, (int)borderWidth, this.BorderStyle, // left
                    borderColor, (int)borderWidth, this.BorderStyle, // top
                    borderColor, (int)borderWidth, this.BorderStyle, // right
                    borderColor, (int)borderWidth, this.BorderStyle  //bottom
                    );
                g.Dispose();
            }
        }

        protected override bool ShowFocusCues { get { return false; } }

        #region Hiding base members:

        [ReadOnly(true), Description("Overridden. Read only. Always is OwnerDrawVariable")]
        new public DrawMode DrawMode { get { return System.Windows.Forms.DrawMode.OwnerDrawVariable; } }
        [ReadOnly(true), Description("Overridden. Read only. Always is DropDownList")]
        new public ComboBoxStyle DropDownStyle { get { return System.Windows.Forms.ComboBoxStyle.DropDownList; } }
        [ReadOnly(true), Description("Overridden. Read only. Always is true")]
        new public bool FormattingEnabled { get { return true; } }
        [ReadOnly(true)]
        new public FlatStyle FlatStyle { get { return System.Windows.Forms.FlatStyle.Flat; } }

        #endregion
    }

    /// <summary>
    /// A DrawItemEventArgs copy on which a DrawItem handler can set Cancel to suppress
    /// SwpComboBox's default item drawing; only this assembly can create one.
    /// </summary>
    public class CancellableDrawItemEventArgs : DrawItemEventArgs
    {
        internal CancellableDrawItemEventArgs(DrawItemEventArgs src)
            : base(src.Graphics, src.Font, src.Bounds, src.Index, src.State, src.ForeColor, src.BackColor)
        {
            Cancel = false;
        }

        public bool Cancel { get; set; }
    }
}
