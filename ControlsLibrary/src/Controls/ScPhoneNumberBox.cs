/*
 * Combines a country combo box and a masked text box into one phone number input. Loading a
 * country list fills the combo with names and fills arrays with the phone codes used for prefix
 * matching, one mask per country, and the keys of flag images drawn next to each name. Picking a
 * country clears the number and switches its mask. Value reads the number with its literals,
 * caches it and strips formatting characters, while setting Value or pasting selects the country
 * whose code prefixes the input. The internalChanging flag brackets every temporary switch of the
 * mask format, so text changes made meanwhile raise no ValueChanged and leave the cache untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using ControlsLibrary.ControlsWithPaste;

namespace ControlsLibrary.Controls
{
    public class ScPhoneNumberBox : SwpBorderedControl
    {
        /// <summary>
        /// Reads the combo's live item height, so any size computed from it follows changes to
        /// phoneCode.ItemHeight, even later in the same method.
        /// </summary>
        int ItemHeight
        {
            get { return phoneCode.ItemHeight; }
        }

        #region Events

        [Browsable(true)]
        [Category("PRIDETIA")]
        [Description("Occurs when the Value property is changed. (c)PRIDETIA")]
        public event EventHandler ValueChanged;

        /// <summary>
        /// Marks the cached Value as stale and raises ValueChanged, except while the control itself
        /// is switching the mask format or assigning Value.
        /// </summary>
        private void OnValueChanged()
        {
            if (internalChanging)
            {
                return;
            }

            textChanged = true;
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Properties

        [Category("Pridetia")]
        public int NumberOffset
        {
            get { return phoneCode.Width; }
            // Relayout happens only on a real change. The number box starts after the combo plus a
            // gap and fills the rest, minus a right margin. With ItemHeight 18 and value 50 on a
            // 198-wide control, the gap is (int)(0.27778*18)=5 and the margin is 8, so the number
            // box sits at 55 and is 140 wide. Width is then reassigned its earlier value.
            set
            {
                if (phoneCode.Width != value)
                {
                    var oldWidth = Width;
                    phoneCode.Width = value;
                    phoneNumber.Left = value + (int)(NUM_TOP_KOEF * ItemHeight);
                    phoneNumber.Width = oldWidth - phoneCode.Width - (int)(NUM_RHT_KOEF * ItemHeight);
                    Width = oldWidth;
                }
            }
        }

        private List<string> flagKeys = new List<string>();

        [Category("Pridetia")]
        public ImageList CountryFlags
        {
            get { return countryFlags; }
            set
            {
                countryFlags = value;
                OnCountryFlagsChanged();
            }
        }
        /// <summary>
        /// Flag image keys, matched to countries by list position when items are drawn. The getter
        /// returns a copy, and the setter copies the given array, which must not be null.
        /// </summary>
        public string[] CountryFlagKeys
        {
            get { return flagKeys.ToArray(); }
            set { flagKeys = new List<string>(value); }
        }

        [Category("Pridetia")]
        public string[] Countries
        {
            get
            {
                return phoneCode.Items.Cast<string>().ToArray();
            }
            // Items are read back with Cast<string>, so only strings should be added.
            set
            {
                phoneCode.Items.Clear();
                phoneCode.Items.AddRange(value);
            }
        }

        /// <summary>
        /// One mask per country, at the same index as Countries. PhoneCode_SelectedIndexChanged
        /// applies a mask only when the index lies within this array.
        /// </summary>
        [Category("Pridetia")]
        public string[] CountryPhoneMasks { get; set; }

        [Category("Pridetia")]
        public int CountryCodeSelectedIndex
        {
            get { return phoneCode.SelectedIndex; }
            // Skipping equal values avoids SelectedIndexChanged, which would clear the typed
            // number.
            set
            {
                if (phoneCode.SelectedIndex != value)
                {
                    phoneCode.SelectedIndex = value;
                }
            }
        }

        /// <summary>
        /// Outside internal switches the masked box uses ExcludePromptAndLiterals, so Text carries
        /// only the entered characters.
        /// </summary>
        public override string Text
        {
            get { return phoneNumber.Text; }
            set
            {
                if (phoneNumber.Text != value)
                {
                    phoneNumber.Text = value;
                    OnTextChanged(EventArgs.Empty);
                }
            }
        }

        [Category("Pridetia")]
        public string Value
        {
            get
            {
                // The masked text is reread only after a reported change; otherwise the cached
                // phoneValue is reused.
                if (textChanged)
                {
                    try
                    {
                        internalChanging = true;
                        phoneNumber.TextMaskFormat = MaskFormat.IncludePromptAndLiterals;
                        phoneValue = phoneNumber.Text;
                        textChanged = false;
                    }
                    finally
                    {
                        phoneNumber.TextMaskFormat = MaskFormat.ExcludePromptAndLiterals;
                        internalChanging = false;
                    }
                }
                // Strips formatting from the text with literals; for example, "+1 (23) 456-78"
                // gives "+12345678". Prompt characters of unfilled slots are kept.
                return (phoneValue ?? string.Empty).Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "");
            }
            set
            {
                try
                {
                    // The flag is held for the whole assignment. Selecting a country below raises
                    // SelectedIndexChanged, which clears the number, and the ValueChanged calls
                    // from that and from the text changes made here are suppressed.
                    internalChanging = true;
                    phoneNumber.TextMaskFormat = MaskFormat.IncludePromptAndLiterals;
                    if (phoneNumber.Text != value)
                    {
                        // The first country whose phone code prefixes the value is selected and
                        // the code is removed.
                        var str = value ?? string.Empty;
                        foreach (string code in phoneCodes ?? new string[0])
                        {
                            if (str.StartsWith(code))
                            {
                                phoneCode.SelectedIndex = Array.IndexOf(phoneCodes, code);
                                str = str.Substring(code.Length);
                                break;
                            }
                        }
                        // Spaces are dropped and '*' becomes a space before the text enters the
                        // mask. phoneValue is refreshed directly because the suppressed
                        // TextChanged cannot mark the cache stale.
                        phoneNumber.Text = str.Replace(" ", "").Replace("*", " ");
                        phoneValue = phoneNumber.Text;
                    }
                }
                finally{
                    phoneNumber.TextMaskFormat = MaskFormat.ExcludePromptAndLiterals;                    
                    internalChanging = false;
                }
            }
        }

        [Category("Pridetia")]
        public bool MaskCompleted
        {
            get { return phoneNumber.MaskCompleted; }
        }

        #endregion

        #region Constants

        const int MASK_LENGTH      = 12;

        /// <summary>
        /// Layout ratios multiplied by the combo's item height; for ItemHeight 18, the offset ratio
        /// gives 50, the height ratio 28 and the width ratio 198.
        /// </summary>
        const double WIDTH_KOEF    = 11.0;
        const double OFFSET_KOEF   = 2.77778;
        const double HEIGHT_KOEF   = 1.55556;
        const double COD_HGH_KOEF  = 1.06;
        const double IMG_WDH_KOEF  = 0.88889;
        const double IMG_HGH_KOEF  = 0.66667;
        const double NUM_RHT_KOEF  = 0.44445;
        const double NUM_TOP_KOEF  = 0.27778;

        /// <summary>
        /// Constants may refer to one declared later. The gap between a flag and its country name
        /// is 0.11112 item heights.
        /// </summary>
        const double COD_LFT_KOEF  = ITEM_TOP_KOEF * 2.00;
        const double ITEM_TOP_KOEF = 0.05556;

        #endregion

        private ImageList countryFlags;
        private SwpComboBox phoneCode;
        private MaskedTextBoxWithPaste phoneNumber;

        /// <summary>
        /// The colour handlers are called once so the children take on the control's back and fore
        /// colours. The null checks in those handlers cover calls made before the children exist.
        /// </summary>
        public ScPhoneNumberBox()
        {
            InitializeComponent();
            OnBackColorChanged(EventArgs.Empty);
            OnForeColorChanged(EventArgs.Empty);
            DisabledForeColor = SettingsManager.Clr_Text_Disabled;
            DisabledBackColor = SettingsManager.Clr_Background_Input_Disabled;
            phoneCode.BorderColor = SettingsManager.Clr_Background_Input_Enabled;
        }

        /// <summary>
        /// phoneNumber is anchored left and right, so resizing the control stretches the number
        /// box. Paste events from both children go to one handler, so pasting into either box can
        /// select a country.
        /// </summary>
        private void InitializeComponent()
        {
            this.phoneCode = new SwpComboBox();
            this.phoneNumber = new ControlsLibrary.ControlsWithPaste.MaskedTextBoxWithPaste();
            this.SuspendLayout();
            // 
            // phoneCode
            // 
            this.phoneCode.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.phoneCode.Location = new System.Drawing.Point(1, 1);
            this.phoneCode.Name = "phoneCode";
            this.phoneCode.Size = new System.Drawing.Size(65, 23);
            this.phoneCode.TabIndex = 0;
            this.phoneCode.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.PhoneCode_DrawItem);
            this.phoneCode.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.PhoneCode_MeasureItem);
            this.phoneCode.DropDownClosed += new System.EventHandler(this.PhoneCode_DropDownClosed);
            this.phoneCode.SelectedIndexChanged += new System.EventHandler(this.PhoneCode_SelectedIndexChanged);
            this.phoneCode.KeyPress += this.phoneCode_KeyPress;
            this.phoneCode.PasteEvent += this.PhoneNumber_Pasted;
            // 
            // phoneNumber
            // 
            this.phoneNumber.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.phoneNumber.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.phoneNumber.Location = new System.Drawing.Point(70, 6);
            this.phoneNumber.Mask = "+ 000000000000";
            this.phoneNumber.Name = "phoneNumber";
            this.phoneNumber.Size = new System.Drawing.Size(100, 15);
            this.phoneNumber.TabIndex = 1;
            this.phoneNumber.TextMaskFormat = System.Windows.Forms.MaskFormat.ExcludePromptAndLiterals;
            this.phoneNumber.TextChanged += new System.EventHandler(this.PhoneNumber_TextChanged);
            this.phoneNumber.GotFocus += new System.EventHandler(this.PhoneNumber_GotFocus);
            this.phoneNumber.PasteEvent += this.PhoneNumber_Pasted;
            // 
            // ScPhoneNumberBox
            // 
            this.AutoSize = false;
            this.Controls.Add(this.phoneNumber);
            this.Controls.Add(this.phoneCode);
            this.Name = "ScPhoneNumberBox";
            this.Size = new System.Drawing.Size(175, 26);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// NumberOffset is always set from the current ItemHeight. With an empty sequence nothing
        /// else changes and phoneCodes stays null, so a later paste selects no country.
        /// </summary>
        public void LoadCountryPhoneCodes(
            IEnumerable<CountryPhoneCode> countries,
            ResourceManager resourceManager)
        {
            // The offset is computed from the item height before AdjustSizes enlarges it, and
            // NumberOffset's setter keeps the current Width.
            NumberOffset = (int)(OFFSET_KOEF * ItemHeight);
            if (countries.Any())
            {
                AdjustSizes();
                phoneCodes = countries.Select(c => c.PhoneCode).ToArray();
                // Names are stored with four leading spaces; the key-press search trims them
                // before matching the first character.
                Countries  = countries.Select(c => "    " + c.Country).ToArray();
                CountryPhoneMasks = countries
                    .Select(c => c.PhoneMask ?? CommonTypes.BuildDefaultPhoneMask(c.PhoneCode))
                    .ToArray();
                // Keys are appended to the existing list, whereas names, codes and masks are
                // replaced. DrawItem looks up a flag by the item's index into this list.
                flagKeys.AddRange(countries.Select(c => c.FlagId));

                // CountryFlags must be set whenever any country has a FlagId. Resources the
                // manager cannot find come back null and are skipped; each image is stored under
                // its flag id for DrawItem.
                countries.Where(c => c.FlagId != null).ToList().ForEach(c =>
                    {
                        var newFlag = (System.Drawing.Image) resourceManager.GetObject(c.FlagId);
                        if (newFlag != null)
                        {
                            CountryFlags.Images.Add(c.FlagId, newFlag);
                        }
                    });
            }
        }

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);
            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }

        #region Event handlers
        protected override void OnResize(EventArgs e)
        {
            // The drop-down list is made as wide as the whole control rather than the narrow code
            // box.
            phoneCode.DropDownWidth = Width;
            base.OnResize(e);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            if (phoneCode != null) phoneCode.BackColor = this.BackColor;
            if (phoneNumber != null) phoneNumber.BackColor = this.BackColor;
            base.OnBackColorChanged(e);
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            if (phoneCode != null) phoneCode.ForeColor = this.ForeColor;
            if (phoneNumber != null) phoneNumber.ForeColor = this.ForeColor;
            base.OnForeColorChanged(e);
        }

        private void PhoneCode_DropDownClosed(object sender, EventArgs e)
        {
            // After a country is picked, focus moves to the number box so typing can continue
            // there.
            if (!phoneNumber.Focused && phoneNumber.CanFocus)
            {
                phoneNumber.Focus();
            }
        }

        private void PhoneCode_SelectedIndexChanged(object sender, EventArgs e)
        {
            var index = phoneCode.SelectedIndex;
            // The number is cleared on every country change, including those made by Value and by
            // pasting, so both of those set the number only afterwards.
            phoneNumber.Text = "";

            if (CountryPhoneMasks != null && 0 <= index && index < CountryPhoneMasks.Count())
            {
                phoneNumber.Mask = CountryPhoneMasks[index];
            }
            // The caret can only be placed in a focused box; otherwise isPositionReset defers the
            // move to the next GotFocus.
            if (phoneNumber.Focused)
            {
                SetPhoneNumberStartPosition();
            }
            else
            {
                isPositionReset = true;
            }

            OnValueChanged();
        }

        /// <summary>
        /// Dashes, parentheses and whitespace are removed, then the first phone code that prefixes
        /// the result selects its country. The country is chosen before Text is set because the
        /// selection change clears the number; the whole string, code included, is then assigned.
        /// </summary>
        private void PhoneNumber_Pasted(object sender, ClipboardEventArgs e)
        {
            var chars2remove = new[] {'(', ')', '-'};
            var pasteStr = new string(e.ClipboardText.Where(c => !chars2remove.Contains(c) && !char.IsWhiteSpace(c)).ToArray());
            var codeIndex = Array.FindIndex(phoneCodes ?? new string[0], a => pasteStr.StartsWith(a));
            if (codeIndex >= 0)
            {
                phoneCode.SelectedIndex = codeIndex;
            }
            Text = pasteStr;
        }

        private void PhoneNumber_GotFocus(object sender, EventArgs e)
        {
            // Applies a caret reset deferred by a country change made while the box was unfocused;
            // it runs once per such change.
            if (isPositionReset)
            {
                isPositionReset = false;
                SetPhoneNumberStartPosition();
            }
        }

        private void PhoneNumber_TextChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }


        /// <summary>
        /// Set by OnValueChanged and cleared when Value rereads the masked text.
        /// </summary>
        bool textChanged;
        /// <summary>
        /// True while the control switches the mask format or assigns Value itself; OnValueChanged
        /// ignores changes during that time.
        /// </summary>
        bool internalChanging;
        bool isPositionReset;
        /// <summary>
        /// Cached number including literals and prompts, as last read or assigned.
        /// </summary>
        string phoneValue;
        /// <summary>
        /// Phone codes at the same indexes as Countries, used for prefix matching in Value and on
        /// paste.
        /// </summary>
        string[] phoneCodes;

        private void PhoneCode_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            var itemHeight = phoneCode.ItemHeight;
            // Every item gets the combo's current item height.
            e.ItemHeight = itemHeight;
        }

        /// <summary>
        /// Draws the flag vertically centred and indented by 0.27778 item heights, then the name
        /// shifted right by the flag width plus a gap. Without a flag, the name starts at the
        /// item's left edge. Setting Cancel makes SwpComboBox.OnDrawItem skip its own drawing.
        /// </summary>
        private void PhoneCode_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            var index = e.Index;
            if (0 <= index && index < phoneCode.Items.Count)
            {
                var item = phoneCode.Items[index].ToString();
                int lft = e.Bounds.Left;
                Image flag = null;
                if (flagKeys.Count > index && CountryFlags != null)
                {
                    var flagKey = flagKeys[index];
                    if (flagKey != null && CountryFlags.Images.ContainsKey(flagKey))
                    {
                        flag = CountryFlags.Images[flagKey];
                        lft += flag.Width + (int)(COD_LFT_KOEF * ItemHeight);
                    }
                }
                if (flag != null)
                {
                    var flagTop = e.Bounds.Top + (e.Bounds.Height - flag.Height) / 2;
                    e.Graphics.DrawImage(flag, e.Bounds.Left + (int)(NUM_TOP_KOEF * ItemHeight), flagTop);
                }

                // When the control is disabled, names are drawn in DisabledForeColor instead of
                // the item's fore colour.
                using (var brush = new SolidBrush(Enabled ? e.ForeColor : DisabledForeColor))
                {
                    e.Graphics.DrawString(item, e.Font, brush, lft, e.Bounds.Top + (int)(ITEM_TOP_KOEF * ItemHeight));
                }

                var cancellableEventArgs = e as CancellableDrawItemEventArgs;
                if (cancellableEventArgs != null)
                {
                    cancellableEventArgs.Cancel = true;
                }
            }
        }


        #endregion


        private void OnCountryFlagsChanged()
        {
            if (countryFlags != null && phoneCode != null)
            {
                AdjustSizes();
            }
        }

        /// <summary>
        /// The image size uses the item height before it is enlarged; every statement after the
        /// ItemHeight assignment reads the new value. Starting at 18, flags become 16x12, the item
        /// height becomes (int)(1.06*18)=19, and the control becomes 29 high and 209 wide.
        /// </summary>
        private void AdjustSizes()
        {
            if (CountryFlags != null)
            {
                CountryFlags.ImageSize = new Size((int) (IMG_WDH_KOEF * ItemHeight), (int) (IMG_HGH_KOEF * ItemHeight));
            }
            phoneCode.ItemHeight = (int) (COD_HGH_KOEF * ItemHeight);
            Height = (int) (HEIGHT_KOEF * ItemHeight);
            Width  = (int) (WIDTH_KOEF * ItemHeight);
            phoneCode.Top    = (Height - phoneCode.Height)/2;
            phoneNumber.Top = (Height - phoneCode.Height) / 2 + (int)(NUM_TOP_KOEF * ItemHeight);
            Invalidate();
        }

        /// <summary>
        /// The text is read with prompts and literals so its indexes match caret positions. The
        /// caret goes to the first prompt character, which is the first empty slot, or to the end
        /// when the mask is full; with "+ 12___" it lands at index 4.
        /// </summary>
        private void SetPhoneNumberStartPosition()
        {
            string text;
            try
            {
                internalChanging = true;
                phoneNumber.TextMaskFormat = MaskFormat.IncludePromptAndLiterals;
                text = phoneNumber.Text;
            }
            finally
            {
                phoneNumber.TextMaskFormat = MaskFormat.ExcludePromptAndLiterals;
                internalChanging = false;
            }
            var start = text.IndexOf(phoneNumber.PromptChar);
            if (start < 0) start = text.Length;
            phoneNumber.SelectionStart = start;
            phoneNumber.SelectionLength = 0;
        }

        private void phoneCode_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Raises this control's KeyPress for keys typed in the combo. Letters and digits then
            // search forward from the selected item, wrapping at the end, for a name whose trimmed
            // text starts with that character, ignoring case.
            base.OnKeyPress(e);
            if (!char.IsLetterOrDigit(e.KeyChar))
            {
                return;
            }

            // loopCount counts wraps; a second wrap means the list held no match, and the
            // selection is cleared to -1. With Austria, Belgium and Brazil and Belgium selected,
            // 'b' picks Brazil, and pressing it again wraps once and picks Belgium.
            var loopCount = 0;
            var nextIndex = phoneCode.SelectedIndex;
            do
            {
                nextIndex ++;
                if (nextIndex == phoneCode.Items.Count)
                {
                    nextIndex = 0;
                    loopCount++;
                }
                if ((phoneCode.Items[nextIndex] as string).Trim().StartsWith(e.KeyChar.ToString(),
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    break;
                }
            }
            while(loopCount < 2);

            if (nextIndex >= 0 && loopCount < 2)
            {
                phoneCode.SelectedIndex = nextIndex;
            }
            else
            {
                phoneCode.SelectedIndex = -1;
            }
        }
    }
}
