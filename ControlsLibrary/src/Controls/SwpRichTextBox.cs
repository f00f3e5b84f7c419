using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Rich text box that shows a formatted text whose web and mail addresses become links
    /// (LinkClicked reports them).
    /// </summary>
    public class SwpRichTextBox : RichTextBox
    {
        public SwpRichTextBox()
        {
            DetectUrls = true;
        }

        public SwpRichTextBox(IContainer container)
            : this()
        {
            container.Add(this);
        }

        /// <summary>
        /// Shows format with its {n} items filled from args, e.g. a version and the addresses of
        /// the support pages; without args the text is shown as it is.
        /// </summary>
        public void FormatTextWithLinks(string format, params object[] args)
        {
            Text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}
