/*
 * A masked text box that, when PasteEvent has subscribers, raises PasteEvent with the clipboard
 * text instead of pasting normally.
 */
using System;
using System.Windows.Forms;

namespace ControlsLibrary.ControlsWithPaste
{
    internal class MaskedTextBoxWithPaste : MaskedTextBox, IControlWithPaste
    {
        public event EventHandler<ClipboardEventArgs> PasteEvent;

        protected override void WndProc(ref Message m)
        {
            if (this.TryPaste(PasteEvent, m))
                return;

            base.WndProc(ref m);
        }
    }
}
