/*
 * A WinForms pane that shows one box per external user inside a flow panel and keeps those boxes
 * in step with user lists passed in by callers. SetExtUsers matches the existing boxes to a new
 * list by login: it disables boxes whose user had no rights, updates matched ones, removes the
 * rest, then adds boxes for the logins left over. SyncAddresses only removes boxes whose login is
 * gone. Any change clears the cached preferred size, so the next GetPreferredSize recomputes it
 * from the box and label widths. Validation is forwarded to each box.
 */
namespace Outlook2016AddIn.EmailDetails
{
    using ClientTypes;
    using ControlsLibrary;
    using ControlsLibrary.Controls;
    using ControlsLibrary.Interfaces;
    using ControlsLibrary.Scalables;
    using Outlook2016AddIn.Controls;
    using Outlook2016AddIn.Interfaces;
    using Outlook2016AddIn.Utils;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using SettingsManager = Utils.SettingsManager;

    /// <summary>
    /// Панель со списком адресов для писем с защитой
    /// </summary>
    public class StbExternalUsers : ScScalableUserControl, IPane, System.ComponentModel.DataAnnotations.IValidatableObject
    {
        /// <summary>
        /// Set only by SetExtUsers and never reset. Until then GetExtUsers returns null rather than
        /// an empty list, which separates "never loaded" from "loaded with no users".
        /// </summary>
        private bool extUsersActual;
        private bool isDisposed;
        /// <summary>
        /// Cached result of CalcMinimumSize. Null means it must be recomputed; InvalidateSize
        /// clears it.
        /// </summary>
        private Size? preferredSize;

        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel flpExtUsers;
        private ScLabel lblInfo;
        private TableLayoutPanel tlpExtUsers;

        #region IValidatableObject
        /// <summary>
        /// A lazy iterator, so nothing runs until the results are enumerated. Each box's result
        /// gets the pane key prepended: a result with members ["Phone"] becomes
        /// ["edeExternalUsers", "Phone"].
        /// </summary>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> System.ComponentModel.DataAnnotations.IValidatableObject.Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            foreach (var validatable in flpExtUsers.Controls.OfType<System.ComponentModel.DataAnnotations.IValidatableObject>())
            {
                var validationResults = validatable.Validate(validationContext);
                foreach (var validationResult in validationResults)
                {
                    var memberNames = validationResult.MemberNames.ToList();
                    memberNames.Insert(0, EmailDetailsEnum.edeExternalUsers.ToString());
                    yield return new System.ComponentModel.DataAnnotations.ValidationResult(validationResult.ErrorMessage, memberNames);
                }
            }
        }
        #endregion

        public StbExternalUsers()
        {
            InitializeComponent();

            // Отключение контекстного меню
            lblInfo.ContextMenu = new ContextMenu();
            // Runs after InitializeComponent because it reads flpExtUsers, which only exists once
            // the designer code has run.
            CustomDesigner();
        }

        /// <summary>
        /// Only the label is scaled through this list; each user box gets its ScaleFactor when
        /// TryAdd creates it.
        /// </summary>
        public override IEnumerable<Control> GetScalableChilds()
        {
            yield return lblInfo;
        }

        internal void SyncAddresses(IEnumerable<User> users)
        {
            // The boxes are copied into a list first because TryRemove changes the Controls
            // collection being walked. The users sequence is searched again for every box.
            flpExtUsers
                .Controls.OfType<IExtUserBox>()
                .ToList()
                .ForEach(delegate(IExtUserBox userBox)
                {
                    var existUser = userBox.UserValue;
                    var currentExistUser = users.FirstOrDefault(u => u.Login == existUser.Login);
                    if (currentExistUser == null)
                    {
                        TryRemove(userBox);
                        // This return only leaves the delegate for the current box; it acts like
                        // continue.
                        return;
                    }
                });

            InvalidateSize();
        }

        internal void SetExtUsers(IEnumerable<User> extUsers, IEnumerable<ICountryPhoneCode> supportedCountries)
        {
            var usersList = extUsers.ToList();

            // Iterates a snapshot, because TryRemove changes the panel's Controls during the loop.
            foreach (var userBox in flpExtUsers.Controls.OfType<IExtUserBox>().ToList())
            {
                var oldUser = userBox.UserValue;
                var newUser = usersList.FirstOrDefault(u => u.Login == oldUser.Login);

                // Tests the old box's result, not the new user's. Such a box is kept and disabled
                // even if its login is absent from the new list, and its match is dropped so no
                // duplicate box is added.
                if (oldUser.SetResult == UserSetResultEnum.HasNoRights)
                {
                    TryDisable(userBox);
                    usersList.Remove(newUser);
                    continue;
                }

                if (newUser == null)
                {
                    TryRemove(userBox);
                    continue;
                }

                // Removing each match leaves only unseen logins in usersList. For example, with
                // boxes A and B and the list B, C: A is removed, B is updated and C is added
                // below.
                usersList.Remove(newUser);

                userBox.UpdateResult(newUser);
            }

            foreach (var user in usersList)
            {
                TryAdd(user, supportedCountries);
            }
            extUsersActual = true;

            InvalidateSize();
        }

        /// <summary>
        /// Returns every box's UserValue in panel order, disabled boxes included.
        /// </summary>
        internal IEnumerable<User> GetExtUsers()
        {
            if (!extUsersActual)
            {
                return null;
            }
            var users = new List<User>();
            foreach (var box in flpExtUsers.Controls.OfType<IExtUserBox>())
            {
                var user = box.UserValue;
                users.Add(user);
            }
            return users;
        }

        #region IPaneDetailsControl

        public void CustomDesigner()
        {
            BackColor = SettingsManager.Clr_Theme_Background;
            Font = CommonTypes.Scaled(SettingsManager.Font_Base, ScaleFactor);
            ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            // Passes the theme on to each child box that implements IPane.
            flpExtUsers.Controls.OfType<IPane>().ToList().ForEach(delegate(IPane p) 
            { 
                p.CustomDesigner(); 
            });
        }
        #endregion

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);

            // Rescales this control's fonts and sizes from the previous scale to the current one.
            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }

        #region Size

        /// <summary>
        /// The first call after an invalidation computes the size; later calls reuse it whatever
        /// proposedSize they pass.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            if (!preferredSize.HasValue)
            {
                preferredSize = CalcMinimumSize(proposedSize);
            }
            return preferredSize.Value;
        }

        /// <summary>
        /// Stretches each box to the panel width minus this control's horizontal margin before the
        /// base resize runs; a 300-pixel panel with a 6-pixel margin gives 294-pixel boxes.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            var extUsers = flpExtUsers?.Controls.OfType<Control>().ToList();
            if (extUsers != null && extUsers.Any())
            {
                extUsers.ForEach(delegate(Control eu) 
                {
                    eu.Width = flpExtUsers.Width - Margin.Horizontal;
                });
            }
            base.OnResize(e);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            if (lblInfo != null && lblInfo.BackColor != BackColor)
            {
                lblInfo.BackColor = BackColor;
            }
            base.OnBackColorChanged(e);
        }

        private void InvalidateSize()
        {
            preferredSize = null;
            Invalidate();
        }

        /// <summary>
        /// Takes the widest of the base preferred width and the box widths, caps it at the client
        /// width, and lets a wider label raise it up to proposedSize.Width. The margin is then
        /// added. For example, with base 200, widest box 250, client 240 and label 100, the width
        /// is 240. Since 200 &lt; 246, the result is 246 wide and the client height tall.
        /// </summary>
        private Size CalcMinimumSize(Size proposedSize)
        {
            //компоненты определяю размер только в границах своего контейнера
            var minSize = base.GetPreferredSize(proposedSize);
            var minWidth = minSize.Width;

            var controls = flpExtUsers.Controls.OfType<Control>().ToList();
            if (controls.Any())
            {
                controls.ForEach(delegate(Control s) 
                {
                    if (minWidth < s.Width)
                    {
                        minWidth = s.Width;
                    }
                });
            }
            if (minWidth > ClientSize.Width)
            {
                minWidth = ClientSize.Width;
            }
            if (minWidth < lblInfo.Width)
            {
                minWidth = lblInfo.Width > proposedSize.Width ? proposedSize.Width : lblInfo.Width;
            }
            if (minSize.Width < minWidth + Margin.Horizontal)
            {
                minSize = new Size(minWidth + Margin.Horizontal, ClientSize.Height);
            }
            return minSize;
        }
        #endregion

        #region Utils
        /// <summary>
        /// When called off the UI thread, this re-runs itself through a blocking Invoke and
        /// returns.
        /// </summary>
        private void TryAdd(User user, IEnumerable<ICountryPhoneCode> supportedCountries)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(
                    delegate
                    {
                        TryAdd(user, supportedCountries);
                    }
                    ));
                return;
            }

            // ScaleFactor is set before Init so the new box starts at the pane's current scale.
            var userBox = new ScExtUserBox { ScaleFactor = ScaleFactor };
            ((IInitablePane<User, IEnumerable<ICountryPhoneCode>>)userBox).Init(user, supportedCountries);

            userBox.Visible = true;
            flpExtUsers.Controls.Add(userBox);
        }

        private void TryDisable(IExtUserBox userBox)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(
                    delegate
                    {
                        TryDisable(userBox);
                    }
                    ));
                return;
            }
            // A box that is not a Control cannot be disabled and is silently skipped.
            var userControl = userBox as Control;
            if (userControl == null)
            {
                return;
            }
            userControl.Enabled = false;
        }

        private void TryRemove(IExtUserBox userBox)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(
                    delegate
                    {
                        TryRemove(userBox);
                    }
                    ));
                return;
            }
            var userControl = userBox as Control;
            if (userControl == null)
            {
                return;
            }
            // The box is disposed, then detached from the panel.
            userControl.Dispose();
            flpExtUsers.Controls.Remove(userControl);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (isDisposed) return;

            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }

                // Disposes child controls through CommonTypes after the designer components.
                CommonTypes.DisposeAllControls(this);
            }

            base.Dispose(disposing);

            isDisposed = true;
        }

        #region Component Designer generated code

        /// <summary>
        /// Designer layout: a table with the info label in row 0 and the flow panel in row 1, with
        /// sizes and text taken from resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StbExternalUsers));
            this.flpExtUsers = new System.Windows.Forms.FlowLayoutPanel();
            this.lblInfo = new ControlsLibrary.Controls.ScLabel();
            this.tlpExtUsers = new System.Windows.Forms.TableLayoutPanel();
            this.tlpExtUsers.SuspendLayout();
            this.SuspendLayout();
            // 
            // flpExtUsers
            // 
            resources.ApplyResources(this.flpExtUsers, "flpExtUsers");
            this.flpExtUsers.Name = "flpExtUsers";
            // 
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.Name = "lblInfo";
            // 
            // tlpExtUsers
            // 
            resources.ApplyResources(this.tlpExtUsers, "tlpExtUsers");
            this.tlpExtUsers.Controls.Add(this.flpExtUsers, 0, 1);
            this.tlpExtUsers.Controls.Add(this.lblInfo, 0, 0);
            this.tlpExtUsers.Name = "tlpExtUsers";
            // 
            // StbExternalUsers
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.tlpExtUsers);
            this.Name = "StbExternalUsers";
            this.tlpExtUsers.ResumeLayout(false);
            this.tlpExtUsers.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
