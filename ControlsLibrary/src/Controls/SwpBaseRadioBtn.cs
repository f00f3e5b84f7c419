using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ControlsLibrary.Interfaces;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Radio button with three selection states. Preselected marks a suggested choice and counts as
    /// checked; Selected is a choice the user made. Checking one button unchecks the other radio
    /// buttons of its parent, which become Unselected. Derived buttons draw themselves with the rb_*
    /// bitmaps and measure their content in CalcMinimumSize.
    /// </summary>
    public abstract class SwpBaseRadioBtn : RadioButton, IRadioButton, IAutoResizable
    {
        /// <summary>
        /// Keyed by (large bitmap set, theme, state, enabled); large bitmaps are rescaled when drawn.
        /// </summary>
        private static readonly Dictionary<Tuple<bool, ThemeEnum, TriSelectEnum, bool>, Image> icons =
            new Dictionary<Tuple<bool, ThemeEnum, TriSelectEnum, bool>, Image>();

        private TriSelectEnum selectState;
        private ThemeEnum theme;
        private Color descriptionColor;

        public event EventHandler SelectChanged;

        public abstract string ServiceId { get; }

        public abstract bool Internal { get; }

        /// <summary>
        /// Scale of the drawing; 1 draws at the unscaled sizes.
        /// </summary>
        [DefaultValue(typeof(float), "1")]
        public float Dpi { get; set; } = 1f;

        /// <summary>
        /// Gap between the selection box and the text, in unscaled units.
        /// </summary>
        [DefaultValue(4)]
        public int TextDisiance { get; set; } = 4;

        /// <summary>
        /// Follows ForeColor while none is set.
        /// </summary>
        public Color DescriptionColor
        {
            get { return descriptionColor.IsEmpty ? ForeColor : descriptionColor; }
            set
            {
                descriptionColor = value;
                Invalidate();
            }
        }

        public Color BorderColor
        {
            get { return FlatAppearance.BorderColor; }
            set { FlatAppearance.BorderColor = value; }
        }

        public ThemeEnum Theme
        {
            get { return theme; }
            set
            {
                theme = value;
                Invalidate();
            }
        }

        [DefaultValue(TriSelectEnum.Unselected)]
        public TriSelectEnum SelectState
        {
            get { return selectState; }
            set
            {
                if (selectState == value)
                    return;
                selectState = value;
                // Checking unchecks the sibling radio buttons, whose states then follow in
                // OnCheckedChanged.
                Checked = value != TriSelectEnum.Unselected;
                Invalidate();
                SelectChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Browsable(false)]
        public SortedList<int, Size> PreferredSizes { get; } = new SortedList<int, Size>();

        public abstract Size CalcMinimumSize(float maxWidth = float.NaN);

        /// <summary>
        /// Drops the measured sizes, so the next layout measures the content again.
        /// </summary>
        public void InvalidateSize()
        {
            PreferredSizes.Clear();
            Parent?.PerformLayout(this, nameof(Size));
            Invalidate();
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return this.FindPreferredSize(proposedSize);
        }

        /// <summary>
        /// A checked state set from outside SelectState counts as the user's choice; unchecked is
        /// always Unselected.
        /// </summary>
        protected override void OnCheckedChanged(EventArgs e)
        {
            if (!Checked)
                SelectState = TriSelectEnum.Unselected;
            else if (SelectState == TriSelectEnum.Unselected)
                SelectState = TriSelectEnum.Selected;
            base.OnCheckedChanged(e);
        }

        /// <summary>
        /// A click is the user's choice, also on a preselected button.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            SelectState = TriSelectEnum.Selected;
            base.OnClick(e);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            InvalidateSize();
            base.OnFontChanged(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            InvalidateSize();
            base.OnTextChanged(e);
        }

        protected override void OnPaddingChanged(EventArgs e)
        {
            InvalidateSize();
            base.OnPaddingChanged(e);
        }

        /// <summary>
        /// The rb_* bitmap for (large set, theme, state, enabled); there is no disabled preselected
        /// bitmap, so a disabled preselected button shows as selected.
        /// </summary>
        protected Image getOriginIcon(Tuple<bool, ThemeEnum, TriSelectEnum, bool> key)
        {
            if (!icons.TryGetValue(key, out var icon))
            {
                var state = key.Item3 == TriSelectEnum.Preselected && !key.Item4 ? TriSelectEnum.Selected : key.Item3;
                var name = $"{(key.Item1 ? "" : "_16_")}rb_{key.Item2}_{state}{(key.Item4 ? "" : "_disabled")}".ToLowerInvariant();
                icon = (Image)Properties.Resources.ResourceManager.GetObject(name, Properties.Resources.Culture);
                icons[key] = icon;
            }
            return icon;
        }
    }
}
