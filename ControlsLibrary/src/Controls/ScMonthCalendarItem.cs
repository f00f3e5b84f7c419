using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Tool strip item hosting a month calendar; choosing a date closes the drop-down that shows it.
    /// </summary>
    public class ScMonthCalendarItem : ToolStripControlHost
    {
        private MonthCalendar Calendar => (MonthCalendar)Control;

        public DateTime MinDate
        {
            get { return Calendar.MinDate; }
            set { Calendar.MinDate = value; }
        }

        public DateTime SelectedDate
        {
            get { return Calendar.SelectionStart; }
            // SetDate sets a one-day selection, which agrees with the MaxSelectionCount of one.
            set { Calendar.SetDate(value); }
        }

        public override Color BackColor
        {
            get { return Calendar.BackColor; }
            set { Calendar.BackColor = value; }
        }

        public override Color ForeColor
        {
            get { return Calendar.ForeColor; }
            set { Calendar.ForeColor = value; }
        }

        public ScMonthCalendarItem()
            : base(new MonthCalendar { MaxSelectionCount = 1 })
        {
            // Closing with ItemClicked makes picking a date act like choosing a menu item; when
            // the owner is not a drop-down, nothing is closed.
            Calendar.DateSelected += (s, e) => (Owner as ToolStripDropDown)?.Close(ToolStripDropDownCloseReason.ItemClicked);
        }

        public ScMonthCalendarItem(IContainer container)
            : this()
        {
            container.Add(this);
        }
    }
}
