using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    public partial class WebBrowserWrapper
    {
        /// <summary>
        /// Hooks the click and ready-state events of the document's DOM; any earlier document is
        /// unhooked first. A document without a DOM object leaves nothing hooked.
        /// </summary>
        private void AttachHtmlDocEvents(HtmlDocument document)
        {
            this.DetachHtmlDocEvents();
            this.htmlDocEvents = document?.DomDocument as mshtml.HTMLDocumentEvents2_Event;
            if (this.htmlDocEvents != null)
            {
                this.htmlDocEvents.onclick += this.docEvents_onclick;
                this.htmlDocEvents.onreadystatechange += this.docEvents_onreadystatechange;
            }
        }

        private void DetachHtmlDocEvents()
        {
            if (this.htmlDocEvents != null)
            {
                this.htmlDocEvents.onclick -= this.docEvents_onclick;
                this.htmlDocEvents.onreadystatechange -= this.docEvents_onreadystatechange;
                this.htmlDocEvents = null;
            }
        }
    }
}
