/*
 * Contract for a window-backed control that is set up with text and font, shows state updates, and
 * raises Recall.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ControlsLibrary.Interfaces
{
    public interface IRecallControl : IWin32Window
    {
        event EventHandler Recall;
        void Init(string displayText, Font titleFont);
        void UpdateState(string stateText, Image stateImage);
    }
}
