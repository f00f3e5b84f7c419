/*
 * Hosts three inverted permission check boxes (reply, forward, copy), where an unchecked box means
 * the action is allowed, and exposes them as a RestrictionsEnum flag set. Code sets Restrictions
 * to push flags onto the boxes through OnRestrictionChanged and PublishChecked. User clicks go
 * through Restrictions_Click, which lets RestrictionsChanging handlers cancel, toggles the box
 * itself and only marks the flags dirty. The getter then rebuilds the flags from the boxes, so
 * reads after clicks see the current state. Validation reports an error when forwarding is allowed
 * but copying is not, and Error shows a message in a label that starts hidden.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Scalables;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows.Forms;

namespace Outlook2016AddIn.EmailDetails
{
    public partial class StbRestrictions : ScScalableUserControl, IPane, IValidatableObject, ILocalizable
    {
        /// <summary>
        /// Raised from Restrictions_Click before a box toggles; setting Cancel on the args leaves
        /// both the box and the flags untouched.
        /// </summary>
        internal event EventHandler<RestrictionsChangingEventArgs> RestrictionsChanging;

        /// <summary>
        /// Set by clicks and cleared when the Restrictions getter rebuilds the flags from the
        /// boxes.
        /// </summary>
        private bool isDirty;

        private RestrictionsEnum restrictions;
        public RestrictionsEnum Restrictions
        {
            get
            {
                // Clicks only mark the pane dirty; the flags are rebuilt lazily here and any
                // unchecked box counts as a permission.
                if (isDirty)
                {
                    // A set flag means allowed: with all three boxes unchecked this yields CanCopy
                    // | CanReply | CanForward.
                    restrictions = RestrictionsEnum.NoAccess;
                    if (chkCopy.CheckState == CheckState.Unchecked)
                        restrictions |= RestrictionsEnum.CanCopy;
                    if (chkReply.CheckState == CheckState.Unchecked)
                        restrictions |= RestrictionsEnum.CanReply;
                    if (chkForward.CheckState == CheckState.Unchecked)
                        restrictions |= RestrictionsEnum.CanForward;
                    isDirty = false;
                }
                return restrictions;
            }
            set
            {
                // Reading through the getter first folds in pending clicks, so the comparison is
                // against what the boxes currently show.
                if (Restrictions != value)
                {
                    restrictions = value;
                    // Pushes the new flags onto the boxes; clicks never reach this path, they only
                    // set isDirty.
                    OnRestrictionChanged();
                }
            }
        }

        private string error;
        public string Error
        {
            get
            {
                return error;
            }
            set
            {
                // Assigning the same message again skips the redisplay.
                if (error != value)
                {
                    error = value;
                    OnErrorChanged();
                }
            }
        }

        public StbRestrictions()
        {
            InitializeComponent();

            //Set up first default
            Restrictions = RestrictionsEnum.FullAccess;
            lblErrorMessage.Visible = false;
            ((IPane)this).CustomDesigner();
        }

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            ValidationResult validationResult;
            var displayName = EmailDetailsEnum.edeRestrictions.ToString();
            // The only rule: forwarding allowed while copying is forbidden yields one result
            // naming edeRestrictions; otherwise nothing is yielded.
            if ((!Restrictions.CanCopy() && Restrictions.CanForward()))
            {
                validationResult = new ValidationResult("MsgComposingNoAccess", new string[] { displayName });
                yield return validationResult;
            }
        }

        #region Implement validation error as localized string
        void ILocalizable.ChangeCulture(CultureInfo culture)
        {
            // Shows the current Error again through MessageHelper so the message is redisplayed
            // after the culture change.
            OnErrorChanged();
        }
        #endregion

        #region Implement IPane
        //
        //     Default design of the Pane
        void IPane.CustomDesigner()
        {
            this.BackColor = SettingsManager.Clr_Theme_Background;
            this.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            this.Font = SettingsManager.Font_Base;

            chkReply.UpdateResources();
            chkForward.UpdateResources();
            chkCopy.UpdateResources();
        }

        protected override void OnResize(EventArgs e)
        {
            // Guards resize calls that arrive before InitializeComponent has created the panel.
            if (tlpMain != null)
                tlpMain.Width = ClientSize.Width;
            base.OnResize(e);
        }

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);
            // Rescales this control using both the new factor and the previous one.
            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }
        #endregion

        #region Implement IScalable
        public override IEnumerable<Control> GetScalableChilds()
        {
            return new Control[]
            {
                lblInfo,
                chkCopy,
                chkForward,
                chkReply
            };
        }
        #endregion

        private void Restrictions_Click(object sender, EventArgs e)
        {
            // The boxes have AutoCheck turned off, so this handler is the only thing that toggles
            // them on a click.
            if (!(sender is CheckBox chkBox))
                return;

            RestrictionsEnum flag = (RestrictionsEnum)chkBox.Tag;
            // An unchecked box means the action is allowed, so change is true when the click
            // would forbid it.
            bool change = chkBox.CheckState == CheckState.Unchecked;
            // The second argument is true exactly when the click would make the action allowed
            // again.
            RestrictionsChangingEventArgs args = new RestrictionsChangingEventArgs(flag, !change);
            RestrictionsChanging?.Invoke(this, args);
            if (args.Cancel)
                return;
            // A click sets Checked, whereas code sets Indeterminate; the getter treats both as
            // forbidden because only Unchecked counts as allowed.
            chkBox.CheckState = (change) ? CheckState.Checked : CheckState.Unchecked;
            isDirty = true;
            if (flag == RestrictionsEnum.CanCopy)
                chkForward.Enabled = !change;
        }

        private void OnErrorChanged()
        {
            MessageHelper.ShowError(lblErrorMessage, Error);
            // Re-runs the width fit so the panel adapts after the label's content changes.
            OnResize(EventArgs.Empty);

        }

        private void OnRestrictionChanged()
        {
            PublishChecked(chkReply, !Restrictions.CanReply());
            PublishChecked(chkForward, !Restrictions.CanForward());
            // The forward box's Enabled state is only touched when the copy box actually changed.
            if (PublishChecked(chkCopy, !Restrictions.CanCopy()))
                chkForward.Enabled = !Restrictions.CanCopy();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Returns true only when the box state changed; a forbidden action shows as Indeterminate,
        /// not Checked, when set from code.
        /// </summary>
        private bool PublishChecked(CheckBox chkBox, bool chkChecked)
        {
            if (chkChecked && chkBox.CheckState == CheckState.Unchecked)
            {
                chkBox.CheckState = CheckState.Indeterminate;
                return true;
            }
            else if (chkChecked == false && chkBox.CheckState != CheckState.Unchecked)
            {
                chkBox.CheckState = CheckState.Unchecked;
                return true;
            }
            return false;
        }
    }
}
