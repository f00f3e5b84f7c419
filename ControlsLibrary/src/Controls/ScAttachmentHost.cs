/*
 * Wraps a control as a tool-strip item, defaulting to an empty Control.
 */
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
	public class ScAttachmentHost : ToolStripControlHost
	{
		public ScAttachmentHost()
			: base(new Control())
		{

		}

		public ScAttachmentHost(Control c)
			: base(c)
		{
		}
	}
}
