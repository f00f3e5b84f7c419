using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Drop-down that hosts a control item, such as ScMonthCalendarItem, without a margin.
    /// </summary>
    public class ScCustomToolStripDropDown : ToolStripDropDown
    {
        public ScCustomToolStripDropDown()
        {
            Padding = Padding.Empty;
        }
    }
}
