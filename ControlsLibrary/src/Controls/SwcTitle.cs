/*
 * A label that sizes itself to its text and shows ampersands literally instead of as mnemonic
 * underlines.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Title label of a section.
    /// </summary>
    public class SwcTitle : Label
    {
        public SwcTitle()
        {
            AutoSize = true;
            UseMnemonic = false;
        }

        public SwcTitle(IContainer container)
            : this()
        {
            container.Add(this);
        }
    }
}
