/*
 * Shows the header of one mail item: subject, sender line with a generated icon, To/CC/BCC rows
 * and the date, plus buttons and a context menu that raise the Reply, ReplyAll, Forward,
 * ForwardAsAttachment and Meeting events. Callers push data through the IMailHeaderControl
 * members; each setter or AddRecipient/ClearRecipients call leads to an On...Changed method that
 * rebuilds the matching text from the fields and invalidates. Fonts are scaled from stored
 * unscaled originals, which ScaleControl and OnScaleFactorChanged capture. CustomDesigner
 * reapplies theme, localized texts and scaled fonts and then forces OnResize, which positions the
 * detail rows by hand and hides button captions when space is short.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Controls;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.Interfaces;

namespace Outlook2016AddIn.Controls
{
    public partial class O16MailHeaderControl : UserControl, IMailHeaderControl, IScalable
    {
        /// <summary>
        /// Kept so CustomDesigner and OnResize can reload the localized texts of buttons, labels
        /// and menu items after they were changed at run time.
        /// </summary>
        readonly System.ComponentModel.ComponentResourceManager resources;
        ThemeEnum theme;

        /// <summary>
        /// Starts at 1.0; OnScaleFactorChanged treats a previous factor of 1.0 as proof that the
        /// current fonts are still unscaled.
        /// </summary>
        float scaleFactor = 1.0f;
        DateTime creationDate;
        string senderName;
        EmailAddress senderAddress;
        List<EmailAddress> toRecipients;
        List<EmailAddress> ccRecipients;
        List<EmailAddress> bccRecipients;

        /// <summary>
        /// Unscaled fonts; every scaled font is computed from these and the current factor, not
        /// from the font currently on the control, so a new factor is never applied on top of an
        /// older one.
        /// </summary>
        Font origFont;
        Font origSubjectFont;
        Font origSenderFont;
        /// <summary>
        /// Width that tlpRight lost when the button captions were cleared; 0 means the captions are
        /// currently shown.
        /// </summary>
        int diffRightWidth;
		/// <summary>
		/// Set while OnResize runs, because moving and resizing child controls inside it can raise
		/// Resize again.
		/// </summary>
		bool isResizing;

        public O16MailHeaderControl()
        {
            // The fonts and border colors below are set after InitializeComponent so they replace
            // whatever the designer resources applied.
            InitializeComponent();

            this.txtSubject.Font = Utils.SettingsManager.Font_H3Semibold;
            this.txtSender.Font = Utils.SettingsManager.Font_H4;
            this.Font = Utils.SettingsManager.Font_Base;

            this.btnOtherActions.FlatAppearance.BorderColor = Utils.SettingsManager.Clr_Button_Border;
            this.btnReply.FlatAppearance.BorderColor = Utils.SettingsManager.Clr_Button_Border;
            this.btnReplyAll.FlatAppearance.BorderColor = Utils.SettingsManager.Clr_Button_Border;
            this.btnForward.FlatAppearance.BorderColor = Utils.SettingsManager.Clr_Button_Border;

            // Created here so AddRecipient, ClearRecipients and OnRecipientsChanged never meet a
            // null list.
            this.toRecipients = new List<EmailAddress>();
            this.ccRecipients = new List<EmailAddress>();
            this.bccRecipients = new List<EmailAddress>();

            this.resources = new System.ComponentModel.ComponentResourceManager(typeof(O16MailHeaderControl));
        }

        public ThemeEnum Theme
        {
            get
            {
                return this.theme;
            }
            set
            {
                // OnThemeChanged reads its colors from SettingsManager, not from this value, and
                // it runs on every set, even when the theme is unchanged.
                this.theme = value;
                this.OnThemeChanged();
            }
        }

        DateTime IMailHeaderControl.CreationDate
        {
            get
            {
                return this.creationDate;
            }
            set
            {
                // The date text is rebuilt only when the value actually differs from the stored
                // one.
                if (this.creationDate != value)
                {
                    this.creationDate = value;
                    this.OnCreationDateChanged();
                }
            }
        }

        string IMailHeaderControl.Subject
        {
            get
            {
                return this.txtSubject.Text;
            }
            set
            {
                // Written straight into the text box; no change handler or relayout runs.
                this.txtSubject.Text = value;
            }
        }

        public string SenderName
        {
            get
            {
                return this.senderName;
            }
            set
            {
                // SenderName and SenderAddress both lead to OnSenderChanged, so setting both runs
                // it twice, the first time with the other value still old.
                if (this.senderName != value)
                {
                    this.senderName = value;
                    this.OnSenderChanged();
                }
            }
        }

        EmailAddress IMailHeaderControl.SenderAddress
        {
            get
            {
                return this.senderAddress;
            }
            set
            {
                if (this.senderAddress != value)
                {
                    this.senderAddress = value;
                    this.OnSenderChanged();
                }
            }
        }

        Image IMailHeaderControl.SenderImage
        {
            get
            {
                return this.imgSender.Image;
            }
            set
            {
                // OnSenderChanged replaces this image with a generated icon, so an image set here
                // lasts only until the sender name or address next changes.
                this.imgSender.Image = value;
                this.Invalidate();
            }
        }

        Size IMailHeaderControl.PreferredSenderImageSize
        {
            // Fixed at 48 x 48; OnSenderChanged passes this size together with ScaleFactor to
            // CreateSenderIcon.
            get { return new Size(48, 48); }
        }

        IEnumerable<EmailAddress> IMailHeaderControl.ToRecipients
        {
            // Returns the internal list itself, typed as IEnumerable.
            get { return this.toRecipients; }
        }

        IEnumerable<EmailAddress> IMailHeaderControl.CcRecipients
        {
            get { return this.ccRecipients; }
        }

        IEnumerable<EmailAddress> IMailHeaderControl.BccRecipients
        {
            get { return this.bccRecipients; }
        }

        public event EventHandler Reply;
        public event EventHandler ReplyAll;
        public event EventHandler Forward;
        public event EventHandler ForwardAsAttachment;
        public event EventHandler Meeting;

        bool IMailHeaderControl.AddRecipient(OlMailRecipientType type, EmailAddress recipient)
        {
            // Picks the target list by recipient type; any type other than To, CC or BCC returns
            // false and changes nothing.
            List<EmailAddress> list = null;
            switch (type)
            {
            case OlMailRecipientType.olTo:
                list = this.toRecipients;
                break;
            case OlMailRecipientType.olCC:
                list = this.ccRecipients;
                break;
            case OlMailRecipientType.olBCC:
                list = this.bccRecipients;
                break;
            default:
                return false;
            }

            // Duplicates are found with List.Contains, i.e. by EmailAddress equality, and are
            // rejected with false; on success all three rows are rebuilt.
            if (list.Contains(recipient))
                return false;

            list.Add(recipient);
            this.OnRecipientsChanged();
            return true;
        }

        void IMailHeaderControl.ClearRecipients()
        {
            // After clearing, OnRecipientsChanged empties the To text and hides both the CC and
            // BCC rows.
            this.toRecipients.Clear();
            this.ccRecipients.Clear();
            this.bccRecipients.Clear();
            this.OnRecipientsChanged();
        }

        void IMailHeaderControl.CustomDesigner()
        {
            // Order matters: theme colors first, then captions assumed visible (diffRightWidth 0),
            // localized texts reloaded, tooltip reset, fonts rescaled, and last OnResize, which
            // may clear the captions again if the panel is too narrow.
            this.Theme = Utils.SettingsManager.CurrentTheme;

            this.diffRightWidth = 0;

            HeaderExt.ReloadControlResources(this.resources, new object[]{
                this.btnReply,
                this.btnReplyAll,
                this.btnForward,
                this.lblToTitle,
                this.lblCC,
                this.lblBCC,
                this.mniMeeting,
                this.mniForwardAsAttachment
            });

            string toolTip = this.resources.GetString("btnOtherActions.ToolTip");
            this.toolTipOtherActions.SetToolTip(this.btnOtherActions, toolTip);

			// Fonts are rescaled only when originals were captured and the factor is not 1.0; at
			// 1.0 the current fonts are left as they are.
			if (this.origFont != null && this.ScaleFactor != 1.0f)
			{
				var scaledFont = CommonTypes.Scaled(this.origFont, this.ScaleFactor);
				if (!object.ReferenceEquals(this.Font, scaledFont))
					this.Font = scaledFont;
			}

			if (this.origSubjectFont != null && this.ScaleFactor != 1.0f)
			{
				var scaledFont = CommonTypes.Scaled(this.origSubjectFont, this.ScaleFactor);
				if (!object.ReferenceEquals(this.txtSubject.Font, scaledFont))
					this.txtSubject.Font = scaledFont;
			}

			if (this.origSenderFont != null && this.ScaleFactor != 1.0f)
			{
				var scaledFont = CommonTypes.Scaled(this.origSenderFont, this.ScaleFactor);
				if (!object.ReferenceEquals(this.txtSender.Font, scaledFont))
					this.txtSender.Font = scaledFont;
			}

            this.OnResize(EventArgs.Empty);
        }

        void IMailHeaderControl.ResetData()
        {
            // Clears only the displayed texts and hides the CC/BCC rows; the recipient lists,
            // sender fields, creation date and the To row's visibility stay as they were.
            this.txtDate.Text = string.Empty;
            this.txtSender.Text = string.Empty;
            this.txtSubject.Text = string.Empty;
            this.txtTo.Text = string.Empty;
            this.txtCC.Text = string.Empty;
            this.txtBCC.Text = string.Empty;

            this.lblCC.Visible = false;
            this.txtCC.Visible = false;
            this.lblBCC.Visible = false;
            this.txtBCC.Visible = false;
        }

        public void OnThemeChanged()
        {
            // Four color groups: button background, header background for the control and all text
            // boxes, button text, and primary text for the control, labels and text boxes.
            var clrButtonBg = Utils.SettingsManager.Clr_Theme_EnableBtn_Background;
            this.btnReply.BackColor = clrButtonBg;
            this.btnReplyAll.BackColor = clrButtonBg;
            this.btnForward.BackColor = clrButtonBg;
            this.btnOtherActions.BackColor = clrButtonBg;

            var clrButton = Utils.SettingsManager.Clr_Theme_MailHeader_Background;
            this.BackColor = clrButton;
            this.txtDate.BackColor = clrButton;
            this.txtSender.BackColor = clrButton;
            this.txtSubject.BackColor = clrButton;
            this.txtTo.BackColor = clrButton;
            this.txtCC.BackColor = clrButton;
            this.txtBCC.BackColor = clrButton;

            var clrButtonFore = Utils.SettingsManager.Clr_Theme_EnableBtn;
            this.btnReply.ForeColor = clrButtonFore;
            this.btnReplyAll.ForeColor = clrButtonFore;
            this.btnForward.ForeColor = clrButtonFore;
            this.btnOtherActions.ForeColor = clrButtonFore;

            var clrHeader = Utils.SettingsManager.Clr_Theme_Text_Primary;
            this.ForeColor = clrHeader;
            this.txtDate.ForeColor = clrHeader;
            this.txtSender.ForeColor = clrHeader;
            this.txtSubject.ForeColor = clrHeader;
            this.lblToTitle.ForeColor = clrHeader;
            this.txtTo.ForeColor = clrHeader;
            this.lblCC.ForeColor = clrHeader;
            this.txtCC.ForeColor = clrHeader;
            this.lblBCC.ForeColor = clrHeader;
            this.txtBCC.ForeColor = clrHeader;
        }

        public float ScaleFactor
        {
            get
            {
                return this.scaleFactor;
            }
            set
            {
                // The previous factor is passed on so OnScaleFactorChanged can tell whether the
                // current fonts are still unscaled.
                if (this.scaleFactor != value)
                {
                    float prevFactor = this.scaleFactor;
                    this.scaleFactor = value;
                    this.OnScaleFactorChanged(prevFactor);
                }
            }
        }

        /// <summary>
        /// Callers receive null rather than an empty sequence.
        /// </summary>
        IEnumerable<Control> IScalable.GetScalableChilds()
        {
            // Kein fixes Tree-Layout, da selber erstellt (Design), d.h. keine weiteren Skalierungen notwendig
            return null;
        }

        protected virtual void OnScaleFactorChanged(float prevFactor)
        {
			// Originals are captured only once and only while the previous factor was 1.0.
			// Example: 1.0 to 1.25 stores the base font and applies Scaled(base, 1.25); a later
			// 1.25 to 1.5 keeps that base and applies Scaled(base, 1.5).
			if (this.origFont == null && prevFactor == 1.0f)
                this.origFont = this.Font;

			if (this.origSubjectFont == null && prevFactor == 1.0f)
				this.origSubjectFont = this.txtSubject.Font;

			if (this.origSenderFont == null && prevFactor == 1.0f)
				this.origSenderFont = this.txtSender.Font;

            var scaledFont = CommonTypes.Scaled(this.origFont, this.ScaleFactor);
            // Assigns only when Scaled returns a different instance from the font already in
            // place.
            if (!object.ReferenceEquals(this.Font, scaledFont))
                this.Font = scaledFont;

            scaledFont = CommonTypes.Scaled(this.origSubjectFont, this.ScaleFactor);
            if (!object.ReferenceEquals(this.txtSubject.Font, scaledFont))
                this.txtSubject.Font = scaledFont;

            scaledFont = CommonTypes.Scaled(this.origSenderFont, this.ScaleFactor);
            if (!object.ReferenceEquals(this.txtSender.Font, scaledFont))
                this.txtSender.Font = scaledFont;
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
			// When WinForms scales with the original factor, the fonts in place at that moment
			// become the new unscaled originals before the base scaling runs.
			if (factor == CommonTypes.OriginalScaleFactor)
			{
				if (!object.ReferenceEquals(this.origFont, this.Font))
					this.origFont = this.Font;

				if (!object.ReferenceEquals(this.origSubjectFont, this.txtSubject.Font))
					this.origSubjectFont = this.txtSubject.Font;

				if (!object.ReferenceEquals(this.origSenderFont, this.txtSender.Font))
					this.origSenderFont = this.txtSender.Font;
			}

            base.ScaleControl(factor, specified);
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            // Each null check covers the case where this runs before the matching field has been
            // assigned; the labels are not updated here.
            if (this.txtDate != null)
                this.txtDate.ForeColor = this.ForeColor;

            if (this.txtSender != null)
                this.txtSender.ForeColor = this.ForeColor;

            if (this.txtSubject != null)
                this.txtSubject.ForeColor = this.ForeColor;

            if (this.txtTo != null)
                this.txtTo.ForeColor = this.ForeColor;

            if (this.txtCC != null)
                this.txtCC.ForeColor = this.ForeColor;

            if (this.txtBCC != null)
                this.txtBCC.ForeColor = this.ForeColor;

            base.OnForeColorChanged(e);
        }

        protected override void OnResize(EventArgs e)
        {
			// Re-entrant calls return at once, without even raising the base Resize event.
			if (this.isResizing)
				return;

            base.OnResize(e);

			this.isResizing = true;
            try
            {
                // Drawing stays suspended until the finally block, so the intermediate moves are
                // not painted.
                CommonTypes.SuspendDrawing(this);

                // Bei Breiten von mehr als 150 px Text in Buttons anzeigen,
                // ansonsten nur Icons mit Tooltip-Texten
                if (this.diffRightWidth == 0 && this.pnlDetails.Width < 150)
                {
                    // Captions are cleared when pnlDetails is under 150 px, and the width tlpRight
                    // gives up is recorded. Example: tlpRight shrinks from 240 to 120, so
                    // diffRightWidth is 120; captions return only once pnlDetails exceeds 270, so
                    // that after giving the 120 px back it still keeps more than 150 and does not
                    // flip straight back.
                    int oldRightWidth = this.tlpRight.Width;
                    this.btnReply.Text = string.Empty;
                    this.btnReplyAll.Text = string.Empty;
                    this.btnForward.Text = string.Empty;
                    this.diffRightWidth = oldRightWidth - this.tlpRight.Width;
                }
                else if (this.diffRightWidth != 0 && this.pnlDetails.Width > 150 + this.diffRightWidth)
                {
                    this.diffRightWidth = 0;
                    HeaderExt.ReloadControlResources(this.resources, new object[]{
                        this.btnReply,
                        this.btnReplyAll,
                        this.btnForward
                    });
                }

                // Resize to/cc/bcc label/textbox
                int betweenElementsTopDistance = this.txtSubject.Top + this.txtSubject.Height + (int)(this.ScaleFactor * 8);

                this.lblToTitle.Top = betweenElementsTopDistance;
                this.txtTo.Top = betweenElementsTopDistance;

                // All three text boxes share one left edge, 5 px times scale plus the width of the
                // lowest visible label (BCC, then CC, then To).
                int textBoxLeft = (int)(this.ScaleFactor * 5);
                textBoxLeft += this.lblBCC.Visible ? this.lblBCC.Width : this.lblCC.Visible ? this.lblCC.Width : this.lblToTitle.Width;
                int widthCut = (int)(this.ScaleFactor * 10);

                // The sender box fills the panel from its own left edge, less a right margin of 10
                // px times scale.
                this.txtSender.Width = this.pnlDetails.Width - this.txtSender.Left - widthCut;

                int newPnlDetailsHeight = 0;
                // Visible rows are stacked from the sender box down, each starting at the previous
                // bottom plus 4 px times scale. Example at scale 1: sender at top 0 with height 20
                // gives 24; a 20 px To row ends at 48; with CC and BCC hidden and the final 4 px
                // added, the panel height is 52.
                int currentBottom = this.txtSender.Top + this.txtSender.Height + (int)(this.ScaleFactor * 4);
                newPnlDetailsHeight = currentBottom;

                if (this.lblToTitle.Visible)
                {
                    this.lblToTitle.Top = currentBottom;
                    
                    this.txtTo.Top = currentBottom;
                    this.txtTo.Left = textBoxLeft;
                    this.txtTo.Width = this.pnlDetails.Width - widthCut;

                    currentBottom = this.txtTo.Top + this.txtTo.Height + (int)(this.ScaleFactor * 4);
                    newPnlDetailsHeight = currentBottom;
                }

                if (this.lblCC.Visible)
                {
                    this.lblCC.Top = currentBottom;

                    this.txtCC.Top = currentBottom;
                    this.txtCC.Left = textBoxLeft;
                    this.txtCC.Width = this.pnlDetails.Width - widthCut;

                    currentBottom = this.txtCC.Top + this.txtCC.Height + (int)(this.ScaleFactor * 4);
                    newPnlDetailsHeight = currentBottom;
                }

                if (this.lblBCC.Visible)
                {
                    this.lblBCC.Top = currentBottom;

                    this.txtBCC.Top = currentBottom;
                    this.txtBCC.Left = textBoxLeft;
                    this.txtBCC.Width = this.pnlDetails.Width - widthCut;

                    currentBottom = this.txtBCC.Top + this.txtBCC.Height + (int)(this.ScaleFactor * 4);
                    newPnlDetailsHeight = currentBottom;
                }

                // Bottom padding under the last visible row.
                newPnlDetailsHeight += (int)(this.ScaleFactor * 4);

                // Assigned only on change, since every height change triggers another layout.
                if (this.pnlDetails.Height != newPnlDetailsHeight)
                    this.pnlDetails.Height = newPnlDetailsHeight;
            }
            finally
            {
                // Runs even when the layout throws, so drawing is resumed and later resizes are
                // not blocked by the flag.
                CommonTypes.ResumeDrawing(this);
				this.isResizing = false;
            }
        }

        private void btnReply_Click(object sender, EventArgs e)
        {
            // The delegate is copied to a local before the null check, and the clicked control,
            // not this header, is passed on as the event sender; the other four click handlers
            // follow the same pattern.
            EventHandler evt = Reply;
            if (evt != null)
                evt(sender, e);
        }

        private void btnReplyAll_Click(object sender, EventArgs e)
        {
            EventHandler evt = ReplyAll;
            if (evt != null)
                evt(sender, e);
        }

        private void btnForward_Click(object sender, EventArgs e)
        {
            EventHandler evt = Forward;
            if (evt != null)
                evt(sender, e);
        }

        private void forwardAsAttachmentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var evt = this.ForwardAsAttachment;
            if (evt != null)
                evt(sender, e);
        }

        private void mniMeeting_Click(object sender, EventArgs e)
        {
            var evt = this.Meeting;
            if (evt != null)
                evt(sender, e);
        }

        private void btnOtherActions_MouseClick(object sender, MouseEventArgs e)
        {
            // Button.Bounds is in the parent's coordinates, so the lower-left corner is converted
            // through the parent to place the menu directly under the button.
            var button = (Button)sender;
            var point = new System.Drawing.Point(button.Bounds.Left, button.Bounds.Bottom);
            point = button.Parent.PointToScreen(point);

            this.mnuOtherActions.Show(point);
        }

        private void txtSender_MouseClick(object sender, MouseEventArgs e)
        {
            // Selects the whole sender line on click, because the read-only box has no other way
            // to select it quickly.
            this.txtSender.SelectAll();
        }

        private void lblToTitle_MouseClick(object sender, MouseEventArgs e)
        {
            // CanFocus is false while the box is hidden or disabled, so clicking a label of a
            // hidden row does nothing.
            if (this.txtTo.CanFocus)
            {
                this.txtTo.SelectAll();
                this.txtTo.Focus();
            }
        }

        private void lblCC_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.txtCC.CanFocus)
            {
                this.txtCC.SelectAll();
                this.txtCC.Focus();
            }
        }

        private void lblBCC_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.txtBCC.CanFocus)
            {
                this.txtBCC.SelectAll();
                this.txtBCC.Focus();
            }
        }

        private void OnCreationDateChanged()
        {
            // Abbreviated weekday, short date and short time, each formatted with the current
            // culture and joined by single spaces.
            string weekday = this.creationDate.ToString("ddd");
            string date = this.creationDate.ToShortDateString();
            string time = this.creationDate.ToShortTimeString();
            this.txtDate.Text = weekday + " " + date + " " + time;

            this.Invalidate();
        }

        private void OnSenderChanged()
        {
            // If the name equals the address text, ignoring case, only the address is shown;
            // otherwise "name <address>" when the address is valid, or the name alone.
            if (string.Equals(this.senderName, (string)this.senderAddress, StringComparison.InvariantCultureIgnoreCase))
                this.txtSender.Text = string.Format("{0}", this.senderAddress);
            else
            {
                if (this.senderAddress.IsValid)
                    this.txtSender.Text = string.Format("{0} <{1}>", this.senderName, this.senderAddress);
                else
                    this.txtSender.Text = this.senderName;
            }

            IMailHeaderControl _this = (IMailHeaderControl)this;
            // The icon is generated from name and address joined together, at the preferred size
            // and current scale, and replaces any image set through SenderImage.
            this.imgSender.Image = HeaderExt.CreateSenderIcon(_this.PreferredSenderImageSize, _this.SenderName + (string)_this.SenderAddress, this.ScaleFactor);

            this.Invalidate();
        }

        private void OnRecipientsChanged()
        {
            // All three texts are rebuilt from scratch, entries joined by "; "; the CC and BCC
            // rows become visible only if their list has at least one entry, and the To row's
            // visibility is never changed here.
            this.txtTo.Text = string.Empty;

            this.lblCC.Visible = false;
            this.txtCC.Visible = false;
            this.txtCC.Text = string.Empty;

            this.lblBCC.Visible = false;
            this.txtBCC.Visible = false;
            this.txtBCC.Text = string.Empty;

            foreach (var item in this.toRecipients)
            {
                if (this.txtTo.Text.Length > 0)
                    this.txtTo.Text += "; ";
                this.txtTo.Text += (string)item;
            }

            foreach (var item in this.ccRecipients)
            {
                this.lblCC.Visible = true;
                this.txtCC.Visible = true;

                if (this.txtCC.Text.Length > 0)
                    this.txtCC.Text += "; ";
                this.txtCC.Text += (string)item;
            }

            foreach (var item in this.bccRecipients)
            {
                this.lblBCC.Visible = true;
                this.txtBCC.Visible = true;

                if (this.txtBCC.Text.Length > 0)
                    this.txtBCC.Text += "; ";
                this.txtBCC.Text += (string)item;
            }

            this.Invalidate();
        }
    }
}
