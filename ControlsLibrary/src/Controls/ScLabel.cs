using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Label of the panes.
    /// </summary>
    public class ScLabel : Label
    {
    }
}
