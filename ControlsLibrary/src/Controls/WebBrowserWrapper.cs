/*
 * Wraps a WinForms WebBrowser that shows HTML set by the host or reached by navigation, and raises
 * link and image clicks as events carrying a string. Body drags are cancelled and the browser
 * context menu is off unless AllowCopyAndPrint is set. The browser is set up lazily: InitBrowser,
 * SetBrowserContent or Navigate call CreateBrowser, which sets isBrowserInited and hooks
 * navigation events, and Dispose undoes this through ReleaseBrowser. Once a document reaches the
 * Interactive or Complete state, the font is applied to its body and click and drag handlers are
 * attached to its elements. Suspend swaps the live browser for a screenshot in a PictureBox, and
 * Resume removes it; both are gated by suspendCount.
 */
using ClientTypes;
using ControlsLibrary.Helpers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    public partial class WebBrowserWrapper : UserControl
    {
        private WebBrowser webBrowser;
        /// <summary>
        /// Set by CreateBrowser and cleared by ReleaseBrowser; it decides whether content can be
        /// written into the existing browser or the browser must first be created.
        /// </summary>
        private bool isBrowserInited;
        /// <summary>
        /// True only while SetBrowserContent runs, so WebBrowser_Navigated does not attach document
        /// events a second time for content this control writes itself.
        /// </summary>
        private bool internalNavigate;
        private bool allowCopyAndPrint;
        private Font font;
        private mshtml.HTMLDocumentEvents2_Event htmlDocEvents;
        /// <summary>
        /// Screenshot of the browser shown in its place between Suspend and Resume; null when
        /// nothing is suspended.
        /// </summary>
        private PictureBox suspendedPicture;
        /// <summary>
        /// Suspend returns early when this is above 1, Resume does nothing while it is above 0, and
        /// OnResize resizes the browser only when it is 0.
        /// </summary>
        private int suspendCount;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // ReleaseBrowser runs only on an explicit dispose of a live control, so the browser is
            // unhooked and disposed once and never from a finalizer.
            if (disposing && !IsDisposed)
            {
                ReleaseBrowser();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        ///  This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        ///  not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.webBrowser = new WebBrowser();
            this.SuspendLayout();

            // 
            // webBrowser
            // 
            this.webBrowser.AllowWebBrowserDrop = false;
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.Location = new Point(0, 0);
            this.webBrowser.MinimumSize = new Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = this.ClientSize;
            this.webBrowser.TabIndex = 0;
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            // 
            // WebBrowserWrapper
            // 
            this.Controls.Add(this.webBrowser);
            this.Name = "WebBrowserWrapper";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Gets or sets flag indicating whether text from browser can be copied, printed and browser context-menu activated.
        /// </summary>
        public bool AllowCopyAndPrint
        {
            get { return this.allowCopyAndPrint; }
            set
            {
                // The browser is touched only on a real change, and the context-menu setting is
                // written only when it differs. Drag suppression reads the field on every drag, so
                // it needs no update here.
                if (this.allowCopyAndPrint != value)
                {
                    this.allowCopyAndPrint = value;
                    if (this.webBrowser.IsWebBrowserContextMenuEnabled != this.allowCopyAndPrint)
                    {
                        this.webBrowser.IsWebBrowserContextMenuEnabled = this.allowCopyAndPrint;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Font of the text displayed by the WebBrowserWrapper.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Font Font
        {
            // This property hides the inherited Control.Font, so the value lives only in the field
            // and reaches the page through OnFontChanged, not through normal font inheritance.
            get { return this.font; }
            set
            {
                // Assigning the same Font reference again does not restyle the document.
                if (this.font != value)
                {
                    this.font = value;
                    this.OnFontChanged();
                }
            }
        }

        public WebBrowserWrapper()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Occurs when a link within the text is clicked. Event argument contain clicked link value.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public event EventHandler<EventArgs<string>> LinkClick;

        /// <summary>
        /// Occurs when image in the text is clicked. Event argument contain clicked image value.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public event EventHandler<EventArgs<string>> ImageClick;

        /// <summary>
        /// Occurs before a new document is navigated to.
        /// </summary>
        public event WebBrowserNavigatingEventHandler Navigating;

        /// <summary>
        /// Initializes browser with a blank document.
        /// </summary>
        public void InitBrowser()
        {
            // The blank page comes from a resource string, so the browser starts with a document
            // that the font and element handlers can later be applied to.
            var defaultContent = SettingsManager.GetResourceString("Mail_ViewerBlankHtml");
            this.CreateBrowser(defaultContent);
        }

        /// <summary>
        /// Sets the content of the WebBrowserWrapper as HTML.
        /// </summary>
        /// <param name="content">Content as HTML.</param>
        public void SetBrowserContent(string content)
        {
            // The flag is raised before any branch so that a Navigated event raised during the
            // write is ignored by WebBrowser_Navigated.
            this.internalNavigate = true;
            HtmlDocument document = null;
            // Three cases: no browser yet (create it with the content), a browser with no document
            // (load through DocumentText), or a live document, which is replaced in place.
            if (!this.isBrowserInited)
            {
                this.CreateBrowser(content);
            }
            else if (this.webBrowser.Document == null)
            {
                this.webBrowser.DocumentText = content;
            }
            else
            {
                // Document events are detached before OpenNew(true) replaces the document, so
                // handlers are not left on the old document.
                this.DetachHtmlDocEvents();

                document = this.webBrowser.Document.OpenNew(true);
                document.Write(content);
            }

            // In the first two branches document stays null, so events are attached to whatever
            // document the browser holds at this moment.
            this.AttachHtmlDocEvents(document ?? this.webBrowser.Document);
            this.internalNavigate = false;
        }

        /// <summary>
        /// Navigates to the specified Uniform Resource Locator (URL).
        /// </summary>
        /// <param name="htmlFilePath">A string representing the URL to navigate to.</param>
        public void Navigate(string htmlFilePath)
        {
            if (!this.isBrowserInited)
            {
                // A null argument hooks the browser events without loading any default content, so
                // the only page loaded is the requested one.
                this.CreateBrowser(null);
            }

            this.webBrowser.Navigate(htmlFilePath);
        }

        /// <summary>
        /// Suspends drawing the text.
        /// </summary>
        /// <remarks>
        /// You can only call WebBrowserWrapper.Suspend() to de-activate a WebBrowser object; WebBrowser object cannot be activated since it certainly is activated already.
        /// </remarks>
        public void Suspend()
        {
            // Returns only when all three are false: the browser has never been created and both
            // this control and the browser are hidden. In any other case a snapshot is taken.
            if (!this.isBrowserInited && !this.Visible && !this.webBrowser.Visible)
            {
                return;
            }

            if (this.suspendCount > 1)
            {
                return;
            }

            try
            {
                CommonTypes.SuspendDrawing(this);
                // The screenshot must be taken while the browser is still visible and sized,
                // because the next steps hide it and shrink it to zero.
                var currentImage = this.GetCurrentImage(this.webBrowser);

                // Any earlier snapshot is disposed first, so a repeated Suspend keeps only one
                // PictureBox and one bitmap.
                this.ReleaseSuspendedImage();

                this.suspendedPicture = new PictureBox
                {
                    Image = currentImage,
                    Bounds = this.webBrowser.Bounds
                };

                this.Controls.Add(this.suspendedPicture);

                this.webBrowser.Visible = false;
                // The browser is zeroed as well as hidden; OnResize leaves it at this size while
                // suspendCount is non-zero, and Resume restores it to ClientSize.
                this.webBrowser.Size = Size.Empty;
            }
            finally
            {
                // Drawing is resumed in finally, so an exception while capturing or swapping
                // controls cannot leave the control with drawing suspended.
                CommonTypes.ResumeDrawing(this);
            }
        }

        /// <summary>
        /// Resumes draw the text.
        /// </summary>
        /// <remarks>
        /// From MSDN: Resumes painting the WebBrowserWrapper control after painting is suspended by the WebBrowserWrapper::Suspend() method.
        /// </remarks>
        /// <returns>
        /// True if the text suspend flag was successfully released.
        /// </returns>
        public bool Resume()
        {
            // A false return tells the caller nothing was restored while suspendCount is above
            // zero.
            if (this.suspendCount > 0)
            {
                return false;
            }

            try
            {
                CommonTypes.SuspendDrawing(this);
                this.ReleaseSuspendedImage();

                // Only the snapshot is removed when the browser was never created, since there is
                // no browser to show.
                if (this.isBrowserInited)
                {
                    this.webBrowser.Visible = true;
                    this.webBrowser.Size = this.ClientSize;
                }
            }
            finally
            {
                CommonTypes.ResumeDrawing(this);
            }

            return true;
        }

        private void ReleaseSuspendedImage()
        {
            if (this.suspendedPicture != null)
            {
                this.Controls.Remove(this.suspendedPicture);
                // The bitmap is disposed apart from the PictureBox, and the field is nulled
                // afterwards, so calling this again does nothing.
                this.suspendedPicture.Image.Dispose();
                this.suspendedPicture.Image = null;
                this.suspendedPicture.Dispose();
                this.suspendedPicture = null;
            }
        }

        private void WebBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            var handler = this.Navigating;
            handler?.Invoke(sender, e);
        }

        private void WebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Covers navigations this control did not start, such as Navigate, where the new
            // document still needs its document-level events.
            if (!this.internalNavigate)
            {
                this.AttachHtmlDocEvents(this.webBrowser.Document);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // A suspended or not yet created browser keeps its size; only a live browser follows
            // the client area.
            if (this.isBrowserInited && this.suspendCount == 0)
            {
                this.webBrowser.Size = this.ClientSize;
            }

            base.OnResize(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The browser's own shortcuts are turned off in InitializeComponent, so Ctrl+C is
            // handled here by running the copy command on the current selection's text range.
            // Nothing happens when there is no document, no selection or no copy support.
            if (e.KeyData == (Keys.C | Keys.Control))
            {
                var document = this.webBrowser.Document?.DomDocument as mshtml.IHTMLDocument2;
                var textRange = document?.selection?.createRange() as mshtml.IHTMLTxtRange;
                if (textRange != null && textRange.queryCommandSupported("copy"))
                {
                    textRange.execCommand("copy", false, Type.Missing);
                }
            }

            base.OnKeyDown(e);
        }

        private void docEvents_onreadystatechange(mshtml.IHTMLEventObj pEvtObj)
        {
            var readyState = this.webBrowser.ReadyState;
            // Both states are accepted, so this work can run twice for one load;
            // AttachElementsHandlers is written to be safe on repeat calls.
            if (readyState == WebBrowserReadyState.Interactive ||
                readyState == WebBrowserReadyState.Complete)
            {
                this.OnFontChanged();
                this.AttachElementsHandlers(this.webBrowser.Document, this.webBrowser.ReadyState);
            }
        }

        private bool docEvents_onclick(mshtml.IHTMLEventObj pEvtObj)
        {
            // The click is stopped from bubbling and its default action cancelled; returning true
            // is the handler's result to the event source.
            pEvtObj.cancelBubble = true;
            pEvtObj.returnValue = false;
            return true;
        }

        private void Body_Drag(object sender, HtmlElementEventArgs e)
        {
            if (!this.AllowCopyAndPrint)
            {
                e.ReturnValue = false;
            }
        }

        private void Link_Click(object sender, HtmlElementEventArgs e)
        {
            // A link whose inner text equals the LinkTag resource string is left alone: the method
            // returns before cancelling, so the browser handles that click itself.
            var outsidedContainerLinkTag = SettingsManager.GetResourceString("LinkTag");
            var hrefElement = (HtmlElement)sender;
            if (hrefElement.InnerText == outsidedContainerLinkTag)
            {
                return;
            }

            var hrefValue = HtmlHelper.GetATagsAttribute(hrefElement.OuterHtml, "href");
            // The href is taken from the raw outer HTML, so entities are decoded first; for
            // example "&amp;" becomes "&" before the URI check.
            hrefValue = WebUtility.HtmlDecode(hrefValue);
            // Only absolute, well-formed URIs raise LinkClick; a relative href such as "page.html"
            // raises nothing but is still cancelled below.
            if (Uri.IsWellFormedUriString(hrefValue, UriKind.Absolute))
            {
                var eventArgs = EventArgsExt.Create(hrefValue);
                var handler = this.LinkClick;
                handler?.Invoke(sender, eventArgs);
            }

            // Every other link click is cancelled, so the browser never follows these links itself
            // and navigation is left to LinkClick subscribers.
            e.ReturnValue = false;
        }

        private void Image_Click(object sender, HtmlElementEventArgs e)
        {
            var altText = HtmlHelper.GetTagAttributeValue(((HtmlElement)sender).OuterHtml, "img", "alt");
            // Images without an alt attribute raise no event, and the click is never cancelled
            // here.
            if (altText == null)
            {
                return;
            }

            var eventArgs = EventArgsExt.Create(altText);
            var handler = this.ImageClick;
            handler?.Invoke(sender, eventArgs);
        }

        private void OnFontChanged()
        {
            var document = this.webBrowser.Document?.DomDocument as mshtml.HTMLDocument;
            // Nothing is applied until the document has a body and a Font has been set;
            // docEvents_onreadystatechange calls this again once the page is ready.
            if (document?.body != null && this.Font != null)
            {
                document.body.style.fontFamily = this.Font.Name;
                document.body.style.fontSize = this.Font.Size;
            }
        }

        private void CreateBrowser(string defaultContent)
        {
            // The flag is set before the browser is configured, so any later SetBrowserContent
            // writes into the existing browser instead of creating it again.
            this.isBrowserInited = true;
            this.webBrowser.IsWebBrowserContextMenuEnabled = this.AllowCopyAndPrint;
            // Script errors in the shown HTML are suppressed instead of showing browser dialogs.
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.Navigating += this.WebBrowser_Navigating;
            this.webBrowser.Navigated += this.WebBrowser_Navigated;

            this.AutoScroll = true;
            // Null means the caller will navigate next, as Navigate does, so no default content is
            // loaded.
            if (defaultContent != null)
            {
                this.webBrowser.DocumentText = defaultContent;
            }
        }

        private void ReleaseBrowser()
        {
            if (!this.isBrowserInited)
            {
                return;
            }

            // The flag is cleared first, so a second call returns at once and nothing is unhooked
            // or disposed twice.
            this.isBrowserInited = false;
            var webBrowser = this.webBrowser;
            this.DetachHtmlDocEvents();
            webBrowser.Navigating -= this.WebBrowser_Navigating;
            webBrowser.Navigated -= this.WebBrowser_Navigated;

            if (!webBrowser.IsDisposed)
            {
                // Loading in progress is stopped before the element handlers are removed and the
                // control is disposed.
                if (webBrowser.IsBusy)
                {
                    webBrowser.Stop();
                }

                if (webBrowser.Document != null)
                {
                    this.DetachElementsHandlers(webBrowser.Document);
                }
            }

            // The disposed browser stays referenced by the field, and isBrowserInited stays false
            // after this.
            this.Controls.Remove(webBrowser);
            webBrowser.Dispose();
        }

        private void AttachElementsHandlers(HtmlDocument document, WebBrowserReadyState readyState)
        {
            // Repeats the ready-state check so callers may pass any state; links and images are
            // only enumerated once the document is at least Interactive.
            if (document == null || (readyState != WebBrowserReadyState.Complete && readyState != WebBrowserReadyState.Interactive))
            {
                return;
            }

            if (document.Body != null)
            {
                // Suppress dragging any object by mouse
                document.Body.Drag -= this.Body_Drag;
                // Removing before adding keeps exactly one subscription per element when this runs
                // for both Interactive and Complete.
                document.Body.Drag += this.Body_Drag;
            }

            if (document.Links != null)
            {
                foreach (HtmlElement link in document.Links)
                {
                    link.Click -= this.Link_Click;
                    link.Click += this.Link_Click;
                }
            }

            if (document.Images != null)
            {
                foreach (HtmlElement image in document.Images)
                {
                    image.Click -= this.Image_Click;
                    image.Click += this.Image_Click;
                }
            }
        }

        private void DetachElementsHandlers(HtmlDocument document)
        {
            // Each null-conditional check lets this run on a null document or one with no body,
            // links or images.
            if (document?.Body != null)
            {
                document.Body.Drag -= this.Body_Drag;
            }

            if (document?.Links != null)
            {
                foreach (HtmlElement link in document.Links)
                {
                    link.Click -= this.Link_Click;
                }
            }

            if (document?.Images != null)
            {
                foreach (HtmlElement image in document.Images)
                {
                    image.Click -= this.Image_Click;
                }
            }
        }

        /// <remarks>
        /// Desctiption: Source is http://social.msdn.microsoft.com/Forums/windows/en-US/8fd19501-2e88-4beb-8e79-9a0d15d8d413/weird-exception-when-screen-capturebmptpnggetgraphics-ands-cstr?forum=winforms
        /// </remarks>
        private Bitmap GetCurrentImage(Control source)
        {
            // The rectangle's top-left is the control's Location passed through PointToScreen, and
            // its size is the control's size; those screen pixels are copied into a new bitmap.
            var clientLocation = source.PointToScreen(source.Location);
            var clientRect = new Rectangle(clientLocation, source.Size);
            var bitmap = new Bitmap(clientRect.Width, clientRect.Height);
            using (var memoryGraphic = Graphics.FromImage(bitmap))
            {
                try
                {
                    memoryGraphic.CopyFromScreen(new Point(clientRect.Left, clientRect.Top), Point.Empty, clientRect.Size);
                }
                catch (COMException ex)
                {
                    // A COMException is rethrown only when its message contains "successfully".
                    // Any other COMException is swallowed, and the bitmap is returned with
                    // whatever was drawn before the failure.
                    if (ex.Message.Contains("successfully"))
                    {
                        throw;
                    }
                }
            }

            return bitmap;
        }
    }
}
