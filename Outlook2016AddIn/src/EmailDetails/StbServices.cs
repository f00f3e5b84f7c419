/*
 * Shows one radio button per service account in a flow panel, with an info label above it and an
 * add-account button below it. ChangeAccount and Init rebuild the buttons from a list of accounts,
 * StateChanged adds, removes or updates a single button, and InfoChanged refreshes a button's
 * domains. The user's explicit choice is kept in selectedServiceId. When there is no explicit
 * choice and an address is assigned, a checked button counts as preselected. The preferred size is
 * cached and cleared by InvalidateSize whenever the buttons or texts change.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Scalables;
using Outlook2016AddIn.Controllers;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Outlook2016AddIn.EmailDetails
{
    public partial class StbServices : ScScalableUserControl, IPane, ILocalizable
    {
        /// <summary>
        /// Each button's Name is this prefix plus its ServiceId, so SearchButtonByKey can find it
        /// with Controls.Find. For example, ServiceId "abc" gives "chkCompany_abc".
        /// </summary>
        private const string COMPANY_PREFIX = "chkCompany_";

        /// <summary>
        /// Set only by Button_SelectStateChanged when a button reaches Selected. Null means the
        /// user has made no explicit choice.
        /// </summary>
        private string selectedServiceId;
        private EmailAddress address;

        /// <summary>
        /// Cached result of CalcMinimumSize. Null forces a recalculation on the next
        /// GetPreferredSize.
        /// </summary>
        private Size? preferredSize;

        public StbServices()
        {
            // Must run first, because CustomDesigner reads flpButtons, which InitializeComponent
            // creates.
            InitializeComponent();
            ((IPane)this).CustomDesigner();
        }

        public event EventHandler AddClient;

        void ILocalizable.ChangeCulture(CultureInfo culture)
        {
            var resources = new ComponentResourceManager(GetType());

            resources.ApplyResources(lblInfo, lblInfo.Name, culture);

            // Re-reads the status message and color from each button's Tag. Buttons whose Tag is
            // not an IClientInfo, or which report no connect state, are left as they are.
            flpButtons.Controls.OfType<SwcCompanyRadioButton>().ToList().ForEach(btn => {
                if (btn.Tag is IClientInfo info && info.TryGetConnectState(out var color, out var msg))
                {
                    btn.ShowServiceStatus(msg, color);
                }
            });

            // The label text may change length, so the cached size is dropped.
            InvalidateSize();
        }

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);

            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }

        public override IEnumerable<Control> GetScalableChilds()
        {
            // Only the label is scaled as a child. Buttons get fonts scaled by ScaleFactor when
            // CreateButton makes them.
            return new Control[] { lblInfo, };
        }

        #region PublicContract

        public void Init(EmailAddress email)
        {
            var accounts = email.GetAvailableAccounts();

            // Replaces every existing button with one per available account of the given address.
            ChangeAccount(accounts);
        }

        #endregion PublicContract

        #region IPane Contract

        void IPane.CustomDesigner()
        {
            flpButtons.Controls.OfType<IRadioButton>().All(b => b.UpdateResources());

            this.Font = SettingsManager.Font_Base;

            this.BackColor = SettingsManager.Clr_Theme_Background;
            this.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
        }

        #endregion IPane Contract

        public void AssignAddress(EmailAddress address)
        {
            // A different address drops the explicit choice. Reassigning an equal address keeps
            // it.
            if (this.address != address)
            {
                this.address = address;
                this.selectedServiceId = null;
            }
        }

        /// <summary>
        /// Three cases. An unknown button is created and shown, whatever its state. A known button
        /// whose state is closed is disposed, and the panel is hidden once it is empty. Any other
        /// state only refreshes the status text and color.
        /// </summary>
        public void StateChanged(IAccountInfo info)
        {
            var serviceId = info.ServiceId;
            var state = info.ClientState;

            var btnKey = GetButtonKey(info);
            var btn = SearchButtonByKey(btnKey);

            if (btn == null)
            {
                btn = CreateButton(btnKey, info.AsClientInfo());

                flpButtons.Controls.Add((Control)btn);
                flpButtons.Visible = true;
            }
            else if (state == ClientStateEnum.cseClosed)
            {
                // If the closing service was the chosen one, the choice is cleared, so
                // GetSelectedState falls back to Preselected or Unselected.
                if (selectedServiceId == serviceId)
                {
                    selectedServiceId = null;
                }

                ReleaseButton(btn);

                // Disposing a WinForms control removes it from its parent's Controls, so this
                // count already excludes the released button.
                if (flpButtons.Controls.Count == 0)
                {
                    flpButtons.Visible = false;
                }
            }
            else
            {
                if (btn is SwcCompanyRadioButton companyBtn)
                {
                    var color = info.GetConnectStateColor();

                    var text = info.GetConnectState();


                    companyBtn.ShowServiceStatus(text, color);
                }
            }

            InvalidateSize();
        }


        public void InfoChanged(IClientInfo info)
        {
            UpdateServiceDomains(info);
        }

        internal void ClearSelected()
        {
            selectedServiceId = null;
        }

        /// <summary>
        /// Returns the explicit choice first. Otherwise, when an address is assigned, it returns
        /// the ServiceId of the first checked button in panel order. Otherwise it returns null.
        /// </summary>
        internal string GetSelectedServiceId()
        {
            var result = selectedServiceId;

            if (string.IsNullOrEmpty(result) && address != EmailAddress.Empty)
            {
                result = SearchButtonByService(b => b.Checked)?.ServiceId;
            }

            return result;
        }
        /// <summary>
        /// Mirrors GetSelectedServiceId. An explicit choice gives Selected, a checked button with
        /// an assigned address gives Preselected, and anything else gives Unselected.
        /// </summary>
        internal TriSelectEnum GetSelectedState()
        {
            if (string.IsNullOrEmpty(selectedServiceId))
            {
                if (address != EmailAddress.Empty)
                {
                    if (SearchButtonByService(b => b.Checked) != null)
                    {
                        return TriSelectEnum.Preselected;
                    }
                }
            }
            else
            {
                return TriSelectEnum.Selected;
            }

            return TriSelectEnum.Unselected;
        }

        internal void ChangeAccount(IEnumerable<IAccountInfo> availableClients)
        {
            ClearButtons();
            // availableClients is enumerated twice, here and in the Select below.
            if (availableClients.Any())
            {
                flpButtons.Controls.AddRange(
                    availableClients
                    .Select(c => CreateButton(GetButtonKey(c), c.AsClientInfo()))
                    .Cast<Control>()
                    .ToArray());

                flpButtons.Visible = true;
            }
            else
            {
                flpButtons.Visible = false;
            }

            return;
        }
        internal void UpdateRecipients(IEnumerable<RecipientInfo> recipients)
        {
            IRadioButton radioButton = null;
            // An explicit choice wins if its button still exists. If the button is gone, the
            // choice is cleared and a preferred service is looked up instead.
            if (!string.IsNullOrEmpty(selectedServiceId))
            {
                radioButton = SearchButtonByService(selectedServiceId);
                if (radioButton != null)
                {
                    radioButton.SelectState = TriSelectEnum.Selected;
                    return;
                }
                selectedServiceId = null;
            }

            // The recipients pick the button. A null result leaves every button's state unchanged.
            radioButton = recipients.FindPreferredService(SearchButtonByService);

            if (radioButton != null)
            {
                radioButton.SelectState = TriSelectEnum.Preselected;
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            // On a cache hit, proposedSize is ignored until InvalidateSize clears the cache.
            if (!preferredSize.HasValue)
            {
                preferredSize = CalcMinimumSize(proposedSize);
            }

            return preferredSize.Value;
        }


        protected override void OnResize(System.EventArgs e)
        {
            var spans = flpButtons.Controls.OfType<Control>().ToList();
            if (spans.Any())
            {
                // Stretches every button to the table width minus this control's horizontal
                // margin, before the base class lays out.
                spans.ForEach(s => s.Width = tlpMain.Width - Margin.Horizontal);
            }

            base.OnResize(e);
        }

        private void Button_SelectStateChanged(object sender, EventArgs e)
        {
            var btn = (IRadioButton)sender;
            // Only a change to Selected is recorded. Changes to Preselected or Unselected leave
            // selectedServiceId unchanged.
            if (btn.SelectState == TriSelectEnum.Selected)
            {
                selectedServiceId = btn?.ServiceId;
            }
        }

        private void btnAddAccount_Click(object sender, EventArgs e)
        {
            // Forwards the click with the original sender.
            AddClient?.Invoke(sender, EventArgs.Empty);
        }

        private void InvalidateSize()
        {
            preferredSize = null;
            Invalidate();
        }

        /// <summary>
        /// Starts from the base preferred size and widens it to the widest button. If the label is
        /// wider still, the width becomes the label width capped at proposedSize.Width, which can
        /// lower it below the widest button. Example: base 150, widest button 200, label 300,
        /// proposed 250 gives a minWidth of 250, so the width becomes 250 plus the margin and the
        /// height becomes ClientSize.Height. The height is then raised to at least the add button's
        /// bottom edge.
        /// </summary>
        private Size CalcMinimumSize(Size proposedSize)
        {
            var availableSize = base.GetPreferredSize(proposedSize);

            var minWidth = availableSize.Width;

            var spans = flpButtons.Controls.OfType<Control>().ToList();
            if (spans.Any())
            {
                spans.ForEach(s => { if (minWidth < s.Width) minWidth = s.Width; });
            }

            if (minWidth < lblInfo.Width)
            {
                minWidth = lblInfo.Width > proposedSize.Width ? proposedSize.Width : lblInfo.Width;
            }

            if (minWidth < lblInfo.Width)
            {
                minWidth = lblInfo.Width > proposedSize.Width ? proposedSize.Width : lblInfo.Width;
            }

            if (availableSize.Width < minWidth + Margin.Horizontal)
            {
                availableSize = new Size(minWidth + Margin.Horizontal, ClientSize.Height);
            }

            if (availableSize.Height < btnAddAccount.Bottom)
            {
                availableSize = new Size(availableSize.Width, btnAddAccount.Bottom);
            }

            return availableSize;
        }

        private void UpdateServiceDomains(IClientInfo info)
        {
            // The lookup key comes from info.Key, not from info itself.
            var btnKey = GetButtonKey(info.Key);

            var btn = SearchButtonByKey(btnKey);

            // An empty domain list creates no button and changes nothing. Otherwise the button is
            // created once, and Init runs once per domain, each time with the same preferred
            // domains.
            foreach (var domain in info.UserServiceDomains)
            {
                if (btn == null)
                {
                    btn = CreateButton(btnKey, info);

                    flpButtons.Controls.Add((Control)btn);
                    flpButtons.Visible = true;
                    InvalidateSize();
                }

                if (btn is SwcCompanyRadioButton companyBtn)
                {
                    companyBtn.Init(info.GetPreferedDomains());
                }
            }
        }

        private IRadioButton CreateButton(string key, IClientInfo info)
        {
            // Fonts are scaled by the current ScaleFactor at creation time.
            var baseFont = SettingsManager.Font_Base.Scaled(ScaleFactor);

            var baseFontSemiBold = SettingsManager.Font_H2Semibold.Scaled(ScaleFactor);

            // Name must equal the key for SearchButtonByKey. Tag holds the info that ChangeCulture
            // reads back.
            var result = new SwcCompanyRadioButton(info.Key.ServiceId, info.IsInternal)
            {
                Name = key,
                DescriptionFont = baseFontSemiBold,
                TextDisiance = 10,
                LineSpacing = 0.8f,
                FlatStyle = FlatStyle.Flat,
                Font = baseFont,
                Padding = new Padding(10, 2, 5, 4),
                MinimumSize = new Size(200, 0),
                Tag = info,
            };

            result.FlatAppearance.BorderSize = 1;

            // This handler is detached again in ReleaseButton.
            result.SelectChanged += Button_SelectStateChanged;
            result.UpdateResources();

            result.Init(info.GetPreferedDomains());

            // The initial status is shown only when the info reports a connect state.
            if(info.TryGetConnectState(out var color, out var msg))
            {
                result.ShowServiceStatus(msg, color);
            }

            return result;
        }

        private IRadioButton SearchButtonByKey(string key)
        {
            // Searches only direct children of the panel. Any control found under the key must
            // implement IRadioButton, or Cast throws.
            return flpButtons.Controls.Find(key, false).Cast<IRadioButton>().FirstOrDefault();
        }

        private IRadioButton SearchButtonByService(Func<IRadioButton, bool> condition)
        {
            // Returns the first matching button in panel order, or null when none matches.
            return flpButtons.Controls.OfType<IRadioButton>().FirstOrDefault(b => condition(b));
        }

        private IRadioButton SearchButtonByService(string serviceId)
        {
            // Matches by prefix of the stored id. For example, "svc1.x" matches a button whose
            // ServiceId is "svc1".
            return SearchButtonByService(b => serviceId.StartsWith(b.ServiceId));
        }

        private void ClearButtons()
        {
            // Copied to a list because disposing each button removes it from the Controls
            // collection being read.
            var btns = flpButtons.Controls.OfType<IRadioButton>().ToList();

            if (btns.Count > 0)
            {
                btns.ForEach(rb => { ReleaseButton(rb); });

                // The size is invalidated only if at least one button was removed.
                InvalidateSize();
            }
        }

        private void ReleaseButton(IRadioButton btn)
        {
            // Unsubscribes before disposing, so the disposed button keeps no reference to this
            // control.
            btn.SelectChanged -= Button_SelectStateChanged;
            ((IDisposable)btn).Dispose();
        }

        private string GetButtonKey(IClientKey info)
        {
            // Called with both IAccountInfo and IClientInfo.Key, so keys built from either match.
            return COMPANY_PREFIX + info.ServiceId;
        }
    }
}
