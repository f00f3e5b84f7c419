/*
 * Lets the user choose whether to schedule a recall and at which date and time, keeping the choice
 * at least five minutes ahead. The date picker, time picker and drop-down month calendar all write
 * into SelectedDate. Its setter raises the value to minDate, then writes it back into both pickers
 * under the internalChanging guard and validates. A one-minute timer moves minDate forward. Init
 * resets the pane to the disabled option, while the DateTime overload shows a stored time and
 * locks the pane.
 */
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Scalables;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Outlook2016AddIn.EmailDetails
{
    public class StbScheduleRecall : ScScalableUserControl, IPane, IInitablePane<DateTime>, IInitablePane, IValidatableObject, ILocalizable
    {
        /// <summary>
        /// The calendar icon is 16/23 of the square button's side, so a 23-pixel picker height
        /// gives a 16-pixel image.
        /// </summary>
        private const float ICON_SCALE = 16f / 23;

        private ValidationResult validationResult = null;
        /// <summary>
        /// While true, the pickers' ValueChanged handlers return at once, so values written by code
        /// don't loop back into SelectedDate.
        /// </summary>
        private bool internalChanging = false;

        private DateTime? selectedDate = null;
        /// <summary>
        /// Earliest allowed time: now plus five minutes from UpdateMinDate, or lowered to a stored
        /// time by the DateTime Init.
        /// </summary>
        private DateTime minDate;
        /// <summary>
        /// Holds a resource key name or null; every assignment refreshes lblError and relays out,
        /// even if the value is unchanged.
        /// </summary>
        internal string Error
        {
            get { return error; }
            set { error = value; OnErrorChanged(); }
        }
        private string error = null;

        internal DateTime? SelectedDate
        {
            // Reads null whenever the enabled option is unchecked, whatever the field holds.
            get { return btnEnabled.Checked ? selectedDate : null; }
            set
            {
                if (selectedDate != value)
                {
                    // A non-null value earlier than minDate is raised to it: with minDate 10:05,
                    // setting 10:00 stores 10:05. Null is stored as is.
                    selectedDate = value != null ? (value >= minDate ? value : minDate) : value;
                    OnSelectedDateChanged();
                }
            }
        }

        public StbScheduleRecall()
        {
            InitializeComponent();
            InitCalendarImages();
            CustomDesigner();
        }

        private void InitCalendarImages()
        {
            btnCalendar.Size = new Size(dtpDate.Height, dtpDate.Height);
            lstCalendarImages.ImageSize = Size.Ceiling(btnCalendar.Size.Scaled(ICON_SCALE));

            // Clearing before adding lets repeated calls rebuild the list at the current ImageSize
            // under the same keys.
            lstCalendarImages.Images.Clear();
            lstCalendarImages.Images.Add("calendar_enabled", Resources.calendar_enabled);
            lstCalendarImages.Images.Add("calendar_disabled", Resources.calendar_disabled);
        }

        public void CustomDesigner()
        {
            btnCalendar.BackColor = SettingsManager.Clr_Background_Btn_Enabled;
            btnCalendar.FlatAppearance.BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
            monthCalendarItem.BackColor = SettingsManager.Clr_Theme_EnableBtn_Background;
            monthCalendarItem.ForeColor = SettingsManager.Clr_Theme_EnableBtn;
            btnEnabled.UpdateResources(false);
            btnDisabled.UpdateResources(false);

            BackColor = SettingsManager.Clr_Theme_Background;
            Font = SettingsManager.Font_Base;
            ForeColor = SettingsManager.Clr_Theme_Text_Primary;
        }

        void ILocalizable.ChangeCulture(CultureInfo culture)
        {
            OnErrorChanged();
        }

        void IInitablePane.Init()
        {
            tlpMain.Enabled = true;
            btnDisabled.Checked = true;

            // The guard keeps picker changes caused by the new minimums from being fed back into
            // SelectedDate.
            internalChanging = true;
            UpdateMinDate();
            internalChanging = false;
        }

        void IInitablePane<DateTime>.Init(DateTime recallDelayed)
        {
            ((IInitablePane)this).Init();
            // When the check state changes, btnEnabled_CheckedChanged shows the pickers and copies
            // their current values into SelectedDate before the stored time is written.
            btnEnabled.Checked = true;
            // A stored time already past or under five minutes ahead is still shown as it is: the
            // minimum drops to it and stops moving, and no choice error is shown on the locked pane.
            bool belowMin = recallDelayed < minDate;
            if (belowMin)
            {
                // Stopping the timer keeps a later tick from raising minDate and clamping the
                // shown time away.
                timerMinDate.Enabled = false;
                minDate = recallDelayed;
                dtpDate.MinDate = minDate;
                dtpTime.MinDate = minDate;
            }
            dtpDate.Value = recallDelayed;
            dtpTime.Value = recallDelayed;
            if (belowMin)
                Error = null;
            // Disabling the whole layout leaves the shown schedule read-only.
            tlpMain.Enabled = false;
        }

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // As an iterator, this runs only when the caller enumerates it, and it yields nothing
            // when the data is valid.
            validationResult = ValidateData();
            if (validationResult != null)
            {
                yield return validationResult;
            }
        }

        public override IEnumerable<Control> GetScalableChilds()
        {
            return new Control[] { lblInfo, btnDisabled, btnEnabled };
        }
        #region Overrides

        protected override void OnResize(EventArgs e)
        {
            if (tlpMain != null)
            {
                // The null check guards resize calls made before tlpMain is created.
                tlpMain.Width = base.ClientSize.Width;
            }
            base.OnResize(e);
        }

        protected override void OnScaleFactorChanged(float prevScale)
        {
            var prevImageSize = lstCalendarImages.ImageSize;

            CommonTypes.SetScaled(this, ScaleFactor, prevScale);

            // If SetScaled left the image size unchanged, it is rebuilt from the scaled button so
            // the icon follows the new scale.
            if (lstCalendarImages.ImageSize == prevImageSize)
                InitCalendarImages();

            base.OnScaleFactorChanged(prevScale);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Overrides
        #region Handlers

        private void btnEnabled_CheckedChanged(object sender, EventArgs e)
        {
            bool enabled = btnEnabled.Checked;
            lblDate.Visible = enabled;
            pnlDate.Visible = enabled;
            btnCalendar.Enabled = enabled;
            dtpDate.Enabled = enabled;

            lblTime.Visible = enabled;
            dtpTime.Visible = enabled;
            dtpTime.Enabled = enabled;

            if (enabled)
            {
                // Joins the date picker's day with the time picker's time of day, e.g. any day
                // plus 14:30 gives that day at 14:30.
                SelectedDate = dtpDate.Value.Date + dtpTime.Value.TimeOfDay;
                OnErrorChanged();
            }
            else
            {
                SelectedDate = null;
                // Only the label is hidden; Error keeps its value.
                lblError.Visible = false;
            }
        }

        private void btnCalendar_Click(object sender, EventArgs e)
        {
            // SelectedDate has a value here because the button is enabled only while the enabled
            // option is checked.
            monthCalendarItem.SelectedDate = SelectedDate.Value;
            ctxCalendarMenuStrip.Show(dtpDate, new Point(0, dtpDate.Height));
        }

        private void CalendarMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Only the day is replaced and the time of day is kept; the setter clamps if the
            // result falls before minDate.
            TimeSpan timePart = SelectedDate.Value.TimeOfDay;
            SelectedDate = monthCalendarItem.SelectedDate.Date + timePart;
        }

        private void Date_ValueChanged(object sender, EventArgs e)
        {
            if (internalChanging)
                return;

            var dateTime = dtpDate.Value.Date + dtpTime.Value.TimeOfDay;
            SelectedDate = dateTime;
        }

        private void Time_ValueChanged(object sender, EventArgs e)
        {
            if (internalChanging)
                return;

            var dateTime = dtpDate.Value.Date + dtpTime.Value.TimeOfDay;

            SelectedDate = dateTime;
        }

        /// <summary>
        /// Fires every 60000 ms, once a minute.
        /// </summary>
        private void timerMinDate_Tick(object sender, EventArgs e)
        {
            UpdateMinDate();
        }

        #endregion Handlers
        #region Methods

        private void OnErrorChanged()
        {
            lblError.ShowError(Error);
            // Relays out because the error text can change the label's height.
            OnResize(EventArgs.Empty);
        }

        private void UpdateMinDate()
        {
            minDate = DateTime.Now.AddMinutes(5);

            // Moves a stale selection forward, e.g. 10:03 becomes 10:04 when a tick at 09:59 sets
            // minDate to 10:04.
            if (SelectedDate != null && SelectedDate < minDate)
                SelectedDate = minDate;

            // The calendar picks days (Mono refuses a minimum with a time of day above the selected day).
            monthCalendarItem.MinDate = minDate.Date;
            // The selection is raised before the picker minimums change, so the pickers already
            // hold a value that meets them.
            dtpDate.MinDate = minDate;
            dtpTime.MinDate = minDate;
        }

        private void OnSelectedDateChanged()
        {
            if (SelectedDate != null)
            {
                // Restoring the previous flag, not clearing it, keeps a call made inside an
                // already guarded section guarded.
                var oldIc = internalChanging;
                internalChanging = true;
                dtpDate.Value = SelectedDate.Value;
                dtpTime.Value = SelectedDate.Value;
                internalChanging = oldIc;
            }
            validationResult = ValidateData();
        }

        private ValidationResult ValidateData()
        {
            ValidationResult result = null;

            string memberName = EmailDetailsEnum.edeScheduledRecall.ToString();
            string errorKey = null;

            // With the disabled option checked, there is no result and Error is left untouched.
            if (btnDisabled.Checked)
                return result;

            // The 4.5-minute limit is below the five-minute minimum, so a value just clamped to
            // minDate passes. For example, a selection of 10:05 fails once the clock passes
            // 10:00:30.
            if (SelectedDate != null &&
                (SelectedDate.Value - DateTime.Now).TotalMinutes < 4.5)
                errorKey = nameof(Resources.MsgPastRecallDate);

            if (errorKey != null)
                result = new ValidationResult(errorKey, new string[] { memberName });

            // Set on every validation of the enabled option, and cleared to null when the data is
            // valid.
            Error = errorKey;
            return result;
        }

        #endregion Methods
        #region Designer

        private IContainer components = null;
        private TableLayoutPanel tlpMain;
        private ScLabel lblInfo;
        private SwpRadioButton btnEnabled;
        private SwpRadioButton btnDisabled;
        private Label lblDate;
        private DateTimePicker dtpDate;
        private Panel pnlDate;
        private Button btnCalendar;
        private Label lblTime;
        private DateTimePicker dtpTime;
        private Label lblError;
        /// <summary>
        /// The drop-down holds the month calendar, and closing it writes the chosen day into
        /// SelectedDate.
        /// </summary>
        private ScCustomToolStripDropDown ctxCalendarMenuStrip;
        private ScMonthCalendarItem monthCalendarItem;
        /// <summary>
        /// Enabled from construction, it moves minDate forward on each tick until the DateTime Init
        /// stops it.
        /// </summary>
        private Timer timerMinDate;
        private ImageList lstCalendarImages;

        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(StbScheduleRecall));
            timerMinDate = new Timer(components);
            tlpMain = new TableLayoutPanel();
            lblInfo = new ScLabel();
            btnDisabled = new SwpRadioButton(components);
            btnEnabled = new SwpRadioButton(components);
            lblDate = new Label();
            lblTime = new Label();
            pnlDate = new Panel();
            btnCalendar = new Button();
            lstCalendarImages = new ImageList(components);
            dtpDate = new DateTimePicker();
            dtpTime = new DateTimePicker();
            lblError = new Label();
            ctxCalendarMenuStrip = new ScCustomToolStripDropDown();
            monthCalendarItem = new ScMonthCalendarItem(components);
            tlpMain.SuspendLayout();
            pnlDate.SuspendLayout();
            ctxCalendarMenuStrip.SuspendLayout();
            SuspendLayout();

            // timerMinDate
            timerMinDate.Enabled = true;
            timerMinDate.Interval = 60000;
            timerMinDate.Tick += new EventHandler(timerMinDate_Tick);

            // tlpMain
            resources.ApplyResources(tlpMain, "tlpMain");
            tlpMain.Controls.Add(lblInfo, 0, 0);
            tlpMain.Controls.Add(btnDisabled, 0, 1);
            tlpMain.Controls.Add(btnEnabled, 0, 2);
            tlpMain.Controls.Add(lblDate, 0, 3);
            tlpMain.Controls.Add(lblTime, 0, 5);
            tlpMain.Controls.Add(pnlDate, 0, 4);
            tlpMain.Controls.Add(dtpTime, 0, 6);
            tlpMain.Controls.Add(lblError, 0, 7);
            tlpMain.Name = "tlpMain";

            // lblInfo
            resources.ApplyResources(lblInfo, "lblInfo");
            lblInfo.Name = "lblInfo";

            // btnDisabled
            resources.ApplyResources(btnDisabled, "btnDisabled");
            btnDisabled.Name = "btnDisabled";
            btnDisabled.UseVisualStyleBackColor = true;

            // btnEnabled
            btnEnabled.Checked = true;
            resources.ApplyResources(btnEnabled, "btnEnabled");
            btnEnabled.Name = "btnEnabled";
            btnEnabled.TabStop = true;
            btnEnabled.UseVisualStyleBackColor = true;
            btnEnabled.CheckedChanged += new EventHandler(btnEnabled_CheckedChanged);

            // lblDate
            resources.ApplyResources(lblDate, "lblDate");
            lblDate.Name = "lblDate";

            // lblTime
            resources.ApplyResources(lblTime, "lblTime");
            lblTime.Name = "lblTime";

            // pnlDate
            pnlDate.Controls.Add(btnCalendar);
            pnlDate.Controls.Add(dtpDate);
            resources.ApplyResources(pnlDate, "pnlDate");
            pnlDate.Name = "pnlDate";

            // btnCalendar
            resources.ApplyResources(btnCalendar, "btnCalendar");
            btnCalendar.ImageList = lstCalendarImages;
            btnCalendar.Name = "btnCalendar";
            btnCalendar.UseVisualStyleBackColor = true;
            btnCalendar.Click += new EventHandler(btnCalendar_Click);

            // lstCalendarImages
            lstCalendarImages.ImageStream = (ImageListStreamer)resources.GetObject("lstCalendarImages.ImageStream");
            lstCalendarImages.TransparentColor = Color.Transparent;
            lstCalendarImages.Images.SetKeyName(0, "calendar_enabled");
            lstCalendarImages.Images.SetKeyName(1, "calendar_disabled");

            // dtpDate
            resources.ApplyResources(dtpDate, "dtpDate");
            dtpDate.Format = DateTimePickerFormat.Custom;
            dtpDate.Name = "dtpDate";
            dtpDate.ShowUpDown = true;
            dtpDate.ValueChanged += new EventHandler(Date_ValueChanged);

            // dtpTime
            resources.ApplyResources(dtpTime, "dtpTime");
            dtpTime.Format = DateTimePickerFormat.Custom;
            dtpTime.Name = "dtpTime";
            dtpTime.ShowUpDown = true;
            dtpTime.ValueChanged += new EventHandler(Time_ValueChanged);

            // lblError
            resources.ApplyResources(lblError, "lblError");
            lblError.Name = "lblError";

            // ctxCalendarMenuStrip
            ctxCalendarMenuStrip.Items.AddRange(new ToolStripItem[] { monthCalendarItem });
            ctxCalendarMenuStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
            ctxCalendarMenuStrip.Name = "ctxCalendarMenuStrip";
            resources.ApplyResources(ctxCalendarMenuStrip, "ctxCalendarMenuStrip");
            ctxCalendarMenuStrip.Closed += new ToolStripDropDownClosedEventHandler(CalendarMenu_Closed);

            // monthCalendarItem
            monthCalendarItem.Name = "monthCalendarItem";
            resources.ApplyResources(monthCalendarItem, "monthCalendarItem");

            // StbScheduleRecall
            AutoScaleMode = AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            Controls.Add(tlpMain);
            Name = "StbScheduleRecall";
            tlpMain.ResumeLayout(false);
            tlpMain.PerformLayout();
            pnlDate.ResumeLayout(false);
            ctxCalendarMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Designer
    }
}
