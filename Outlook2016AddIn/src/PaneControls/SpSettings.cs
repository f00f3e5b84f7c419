/*
 * A settings pane that shows a SpSettingsInfo in its controls and reports each later user edit
 * through a typed event. Init(SpSettingsInfo) writes the info into the controls and then sets
 * initialized. Every change handler checks that flag first, so the pane's own setup assignments
 * never raise events. ChangeCulture reapplies localized resources and rebuilds the combobox lists
 * with the flag cleared, then restores it. The two radio groups are read and written through
 * properties that map them to a SecureModeEnum value and to numeric autodownload codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Helpers;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Utils;
using Outlook2016AddIn.Helpers;

namespace Outlook2016AddIn.PaneControls
{
    public partial class SpSettings : SpBasePane, IInitablePane<SpSettingsInfo>, IInitablePane, ILocalizable
    {
        /// <summary>
        /// Stays false until Init(SpSettingsInfo) has finished and is cleared for the length of
        /// ChangeCulture. While it is false, every change handler returns at once and no event is
        /// raised.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Read again on each access. It is the fallback when SettingsManager.TempPath is null and
        /// the path shown after a reset.
        /// </summary>
        private string DEF_TEMP_PATH { get { return FilesHelper.GetSystemTempPath(); } }

        /// <summary>
        /// Each of these events carries the value read from the control after the change, and is
        /// raised only while initialized is true.
        /// </summary>
        public event EventHandler<EventArgs<bool>> ShowContentInstantlyChanged;
        public event EventHandler<EventArgs<SecureModeEnum>> DefaultSecurityModeChanged;
        public event EventHandler<EventArgs<decimal>> AutodownloadChanged;
        public event EventHandler<EventArgs<decimal>> IdleDurationForLockChanged;
        public event EventHandler<EventArgs<CultureInfo>> LocalizationChanged;
        public event EventHandler<EventArgs<string>> TempPathChanged;
        public event EventHandler<EventArgs<bool>> CrashReportGenerateChanged;
        public event EventHandler<EventArgs<bool>> CrashReportSendAutoChanged;

        public SecureModeEnum DefaultSecurityMode
        {
            // Returns Undefined when neither button is checked.
            get
            {
                if (rbtSecure.Checked) return SecureModeEnum.Secured;
                else if (rbtUnprotected.Checked) return SecureModeEnum.Unprotected;
                return SecureModeEnum.Undefined;
            }
            // Any value other than Secured or Unprotected clears both buttons, so the getter then
            // returns Undefined.
            private set
            {
                switch (value)
                {
                    case SecureModeEnum.Secured:
                        rbtSecure.Checked = true;
                        break;
                    case SecureModeEnum.Unprotected:
                        rbtUnprotected.Checked = true;
                        break;
                    default:
                        rbtSecure.Checked = false;
                        rbtUnprotected.Checked = false;
                        break;
                }
            }
        }

        public decimal Autodownload
        {
            get
            {
                // Codes: -1 for always, 20 and 5 for the size limits, 0 for manual, and -2 when no
                // button is checked.
                if (rbtLimitAlways.Checked) return -1;
                else if (rbtLimit20Mb.Checked) return 20;
                else if (rbtLimit5Mb.Checked) return 5;
                else if (rbtLimitManual.Checked) return 0;
                return -2;
            }
            // A value that is not one of the four codes clears every button. For example, 10
            // leaves all four unchecked, so the getter then returns -2.
            private set {
                if (value == 20) rbtLimit20Mb.Checked = true;
                else if (value == 5) rbtLimit5Mb.Checked = true;
                else if (value == 0) rbtLimitManual.Checked = true;
                else if (value == -1) rbtLimitAlways.Checked = true;
                else
                {
                    rbtLimitAlways.Checked = false;
                    rbtLimit20Mb.Checked = false;
                    rbtLimit5Mb.Checked = false;
                    rbtLimitManual.Checked = false;
                }
            }
        }

        /// <summary>
        /// The order matters: the controls must exist before InitValues sets their fonts, and
        /// OnCustomDesigner fills the comboboxes. initialized is still false here, so none of this
        /// raises events.
        /// </summary>
        public SpSettings() : base()
        {
            this.InitializeComponent();
            this.InitValues();
            this.OnCustomDesigner();
        }

        /// <summary>
        /// Section titles get the H2 semibold font and the pane itself gets the base font, both
        /// scaled by the pane's ScaleFactor.
        /// </summary>
        private void InitValues()
        {
            this.lblContentTitle.Font = ControlsLibrary.CommonTypes.Scaled(SettingsManager.Font_H2Semibold, ScaleFactor);
            this.lblConnectionTitle.Font = ControlsLibrary.CommonTypes.Scaled(SettingsManager.Font_H2Semibold, ScaleFactor);
            this.lblSecurityModeTitle.Font = ControlsLibrary.CommonTypes.Scaled(SettingsManager.Font_H2Semibold, ScaleFactor);
            this.lblAutodownloadTitle.Font = ControlsLibrary.CommonTypes.Scaled(SettingsManager.Font_H2Semibold, ScaleFactor);
            this.lblLocalizationTitle.Font = ControlsLibrary.CommonTypes.Scaled(SettingsManager.Font_H2Semibold, ScaleFactor);
            this.lblTempPathTitle.Font = ControlsLibrary.CommonTypes.Scaled(SettingsManager.Font_H2Semibold, ScaleFactor);
            this.lblCrashReporterTitle.Font = ControlsLibrary.CommonTypes.Scaled(SettingsManager.Font_H2Semibold, ScaleFactor);
            Font = ControlsLibrary.CommonTypes.Scaled(SettingsManager.Font_Base, ScaleFactor);
        }

        /// <summary>
        /// Runs at construction and again from ChangeCulture. It rebuilds both comboboxes from the
        /// array resources of the current language and keeps the selected position where it can.
        /// </summary>
        protected override void OnCustomDesigner()
        {
            // Send-automatically is only usable while report generation is checked. Init and the
            // generate handler turn it back on.
            if (!this.chkCrashReportGenerate.Checked)
            {
                this.chkCrashReportSendAuto.Enabled = false;
            }

            // Localize controls
            chkShowContentInstantly.UpdateResources();
            chkCrashReportGenerate.UpdateResources();
            chkCrashReportSendAuto.UpdateResources();
            Dictionary<String, decimal> idleDurationValues = new Dictionary<string, decimal>();
            String[] values = MessageHelper.GetArrayResource("IdleDurationValues");
            String[] names = MessageHelper.GetArrayResource("IdleDurationNames");
            // When there are fewer names than values, the raw value text is shown instead. For
            // example, values ["5","10"] with names ["5 min"] give the keys "5 min" and "10". A
            // repeated name makes Dictionary.Add throw.
            for (int i = 0; i < values.Length; i++)
            {
                String name = i < names.Length ? names[i] : values[i];
                // Parsed with the "en" culture, so the resource values use '.' as the decimal
                // separator whatever the UI language is.
                idleDurationValues.Add(name, Decimal.Parse(values[i], CultureInfo.GetCultureInfo("en")));
            }
            // The index is saved because assigning a new DataSource resets the selection. It is
            // restored only if it still fits the new list.
            int selIndex1 = cbxIdleDuration.SelectedIndex;
            // "Key" and "Value" are the KeyValuePair properties, so SelectedValue is the decimal
            // that the idle handler casts.
            cbxIdleDuration.ValueMember = "Value";
            cbxIdleDuration.DisplayMember = "Key";
            cbxIdleDuration.DataSource = idleDurationValues.ToList();
            if (selIndex1 >= 0 && selIndex1 < idleDurationValues.Count) cbxIdleDuration.SelectedIndex = selIndex1;
            cbxIdleDuration.UpdateResources();
            rbtSecure.UpdateResources(false);
            rbtUnprotected.UpdateResources(false);
            rbtLimitAlways.UpdateResources(false);
            rbtLimit20Mb.UpdateResources(false);
            rbtLimit5Mb.UpdateResources(false);
            rbtLimitManual.UpdateResources(false);
            // Localization combobox
            Dictionary<String, CultureInfo> localizationValues = new Dictionary<string, CultureInfo>();
            names = MessageHelper.GetArrayResource("LocalizationNames");
            values = MessageHelper.GetArrayResource("LocalizationValues");
            // Each name is paired with the culture parsed from the entry at the same index in
            // LocalizationValues.
            for (int i = 0; i < names.Length; i++)
            {
                localizationValues.Add(names[i], ControlsLibrary.CommonTypes.ParseCulture(values[i]));
            }
            int selIndex2 = cbxLocalization.SelectedIndex;
            cbxLocalization.ValueMember = "Value";
            cbxLocalization.DisplayMember = "Key";
            cbxLocalization.DataSource = localizationValues.ToList();
            if (selIndex2 >= 0 && selIndex2 < localizationValues.Count) cbxLocalization.SelectedIndex = selIndex2;
            cbxLocalization.UpdateResources();

            // With no saved TempPath, the label shows the system temp folder.
            lblTempPath.Text = SettingsManager.TempPath ?? DEF_TEMP_PATH;
            base.OnCustomDesigner();
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed && disposing)
            {
                // Drawing is suspended before the child components are disposed.
                this.SuspendDrawing();
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
            }
            base.Dispose(disposing);
        }

        #region IInitablePane implementation

        /// <summary>
        /// This pane can only be initialized through the SpSettingsInfo overload.
        /// </summary>
        void IInitablePane.Init()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// On the first call initialized is false, so none of these assignments raises an event. On
        /// a repeated call it is already true, and any assignment that changes a control raises the
        /// matching event.
        /// </summary>
        void IInitablePane<SpSettingsInfo>.Init(SpSettingsInfo info)
        {
            chkShowContentInstantly.Checked = info.ShowContentInstantly;
            // The selection changes only if the list holds an equal decimal.
            cbxIdleDuration.SelectedValue = info.IdleDurationForLock;
            DefaultSecurityMode = info.DefaultSecurityMode;
            Autodownload = info.Autodownload;
            // SelectedValue is typed object, so != compares references here. The assignment is
            // skipped only when the combobox already holds the same CultureInfo instance.
            if ((cbxLocalization.SelectedValue == null && info.Localization != null) || cbxLocalization.SelectedValue != info.Localization)
            {
                cbxLocalization.SelectedValue = info.Localization;
            }
            // A null or empty TempPath keeps the path that OnCustomDesigner set.
            if (!string.IsNullOrEmpty(info.TempPath))
            {
                lblTempPath.Text = info.TempPath;
            }

            this.chkCrashReportGenerate.Checked = info.CrashReportGenerate;
            this.chkCrashReportSendAuto.Checked = info.CrashReportSendAuto;
            // This only enables the box. Disabling is left to OnCustomDesigner and to the generate
            // handler.
            if (this.chkCrashReportGenerate.Checked) this.chkCrashReportSendAuto.Enabled = true;

            initialized = true;
        }

        #endregion

        #region ILocalizable implementation

        void ILocalizable.ChangeCulture(CultureInfo culture)
        {
            // The previous flag is saved and restored in finally, so an exception cannot leave
            // change events switched off, or switch them on for a pane that was never initialized.
            bool wasInit = initialized;
            try
            {
                initialized = false;
                this.SuspendDrawing();
                var resources = new ComponentResourceManager(typeof(SpSettings));
                // The comboboxes are not in this list because OnCustomDesigner rebuilds them.
                // lblTempPath keeps its path text.
                var controls = new List<Control>() { lblContentTitle, chkShowContentInstantly, lblConnectionTitle, lblCloseReason, lblSecurityModeTitle,
                    rbtSecure, rbtUnprotected, lblAutodownloadTitle, lblAutodownloadReason, rbtLimitAlways, rbtLimit20Mb, rbtLimit5Mb, rbtLimitManual, lblLocalizationTitle,
                    lblTempPathTitle, btnTempBrowse, btnReset, lblCrashReporterTitle, chkCrashReportGenerate, chkCrashReportSendAuto };

                controls.ForEach((c) =>
                {
                    try
                    {
                        c.SuspendDrawing();
                        c.SuspendLayout();
                        // Each control's resources are looked up by its Name, so a renamed control
                        // must keep the same key in the .resx file.
                        resources.ApplyResources(c, c.Name);
                    }
                    finally
                    {
                        c.ResumeLayout(false);
                        c.ResumeDrawing();
                    }
                });
                Title = resources.GetString("$this.Title");
                this.OnCustomDesigner();
                // Runs after the text changes because the new text can change control heights, and
                // the table height is computed from the last row.
                this.AdjustControlsSizes();
            }
            finally
            {
                initialized = wasInit;
                this.ResumeDrawing();
            }
        }

        #endregion

        protected override void OnResize(EventArgs e)
        {
            // The null check covers a resize that happens before InitializeComponent has created
            // the table.
            if (tlpControlsPanel != null) this.AdjustControlsSizes();
            base.OnResize(e);
        }

        /// <summary>
        /// The reason labels, the temp path label and the two buttons are not part of this scaled
        /// set.
        /// </summary>
        public override IEnumerable<Control> GetScalableChilds()
        {
            return new Control[] { lblContentTitle, chkShowContentInstantly, lblConnectionTitle, lblSecurityModeTitle, rbtUnprotected, rbtSecure, lblAutodownloadTitle, rbtLimitAlways, rbtLimit5Mb, rbtLimit20Mb, rbtLimitManual, lblLocalizationTitle, lblTempPathTitle, cbxIdleDuration, cbxLocalization, lblCrashReporterTitle, chkCrashReportGenerate, chkCrashReportSendAuto };
        }

        #region Form Controls events

        private void chkShowContentInstantly_CheckedChanged(object sender, EventArgs e)
        {
            if (!initialized) return;
            var tmp = ShowContentInstantlyChanged;
            tmp?.Invoke(sender, EventArgsExt.Create(chkShowContentInstantly.Checked));
        }

        private void SecurityMode_Changed(object sender, EventArgs e)
        {
            // CheckedChanged fires on both the button being cleared and the button being checked.
            // Testing Checked raises a single event per switch, carrying the new mode.
            if (!((RadioButton)sender).Checked || !initialized) return;
            var tmp = DefaultSecurityModeChanged;
            tmp?.Invoke(sender, EventArgsExt.Create(DefaultSecurityMode));
        }

        private void Autodownload_Changed(object sender, EventArgs e)
        {
            if (!((RadioButton)sender).Checked || !initialized) return;
            var tmp = AutodownloadChanged;
            tmp?.Invoke(sender, EventArgsExt.Create(Autodownload));
        }

        private void cbxIdleDuration_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!initialized) return;
            var tmp = IdleDurationForLockChanged;
            // The cast relies on the DataSource built in OnCustomDesigner, whose values are
            // decimals.
            tmp?.Invoke(sender, EventArgsExt.Create((decimal)cbxIdleDuration.SelectedValue));
        }

        private void cbxLocalization_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!initialized) return;
            var tmp = LocalizationChanged;
            // Unlike the other handlers, this one passes the pane as sender. The 'as' cast yields
            // null if the value is not a CultureInfo.
            tmp?.Invoke(this, EventArgsExt.Create(cbxLocalization.SelectedValue as CultureInfo));
        }

        // Ajust size and positions of controls on panel
        private void AdjustControlsSizes()
        {
            float scaleFactor = ScaleFactor;
            // The offsets scale with ScaleFactor. At 1.5, the tops become 31, 63 and 94, since
            // (int) truncates 31.5 and 94.5.
            rbtUnprotected.Top = (int)(scaleFactor * 21);
            rbtLimit20Mb.Top = (int)(scaleFactor * 21);
            rbtLimit5Mb.Top = (int)(scaleFactor * 42);
            rbtLimitManual.Top = (int)(scaleFactor * 63);
            int panelWidth = ClientSize.Width - 8;
            // The width is clamped to at least 150: a client width of 120 gives 112, which becomes
            // 150.
            this.tlpControlsPanel.Width = panelWidth > 150 ? panelWidth : 150;
            var cbx = this.chkCrashReportSendAuto;
            // The table height ends 8 px below the bottom of its last row, the crash-report switch.
            this.tlpControlsPanel.Height = cbx.Top + cbx.Height + 8;
        }

        // Temporary files path control
        private void btnTempBrowse_Click(object sender, EventArgs e)
        {
            if (!initialized) return;
            using (var folderBrowserDialog1 = new FolderBrowserDialog())
            {
                // If the current path is not an existing directory, the dialog starts at
                // LocalApplicationData\Temp.
                if (Directory.Exists(lblTempPath.Text)) folderBrowserDialog1.SelectedPath = lblTempPath.Text;
                else folderBrowserDialog1.SelectedPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp");
                if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                {
                    // A blank selection leaves the path as it was and raises no event.
                    if (!String.IsNullOrWhiteSpace(folderBrowserDialog1.SelectedPath))
                    {
                        lblTempPath.Text = folderBrowserDialog1.SelectedPath;
                        var tmp = TempPathChanged;
                        tmp?.Invoke(sender, EventArgsExt.Create(lblTempPath.Text));
                    }
                }
            }
        }

        // Temporary files path control
        private void btnReset_Click(object sender, EventArgs e)
        {
            if (!initialized) return;
            // The label shows the system temp path, but the event carries null, the same value for
            // which OnCustomDesigner falls back to that default.
            lblTempPath.Text = DEF_TEMP_PATH;
            var tmp = TempPathChanged;
            tmp?.Invoke(sender, EventArgsExt.Create((string)null));
        }

        private void crashReporterGenerateReports_CheckedChanged(object sender, EventArgs e)
        {
            if (!initialized) return;
            var tmp = CrashReportGenerateChanged;
            tmp?.Invoke(sender, EventArgsExt.Create(chkCrashReportGenerate.Checked));

            // The send box is enabled only while generate is checked. Clearing generate also
            // clears send, and because initialized is true, that raises
            // CrashReportSendAutoChanged(false) through its own handler.
            this.chkCrashReportSendAuto.Enabled = this.chkCrashReportGenerate.Checked;
            if (this.chkCrashReportSendAuto.Checked && !this.chkCrashReportGenerate.Checked)
                this.chkCrashReportSendAuto.Checked = false;
        }

        private void crashReporterSendAutomatically_CheckedChanged(object sender, EventArgs e)
        {
            if (!initialized) return;
            var tmp = CrashReportSendAutoChanged;
            tmp?.Invoke(sender, EventArgsExt.Create(chkCrashReportSendAuto.Checked));
        }

        #endregion
    }
}
