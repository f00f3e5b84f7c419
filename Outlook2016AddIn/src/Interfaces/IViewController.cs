/*
 * Contract for the controller of one mail being read, tied to its entry id and window. It is
 * initialised either from a window getter with a security bar and viewer, or from a window with a
 * taken-over details pane. It can hand that pane back, and can be suspended and resumed.
 */
using ControlsLibrary.Interfaces;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.EmailDetails;
using System;

namespace Outlook2016AddIn.Interfaces
{
    interface IViewController : IDisposable
    {
        string MailEntryID { get; }
        object Window { get; }
        bool IsDetailsVisibled { get; set; }
        bool IsDisposed { get; }

        void Init(Func<object> getWindowFunction, MailItem mailItem, ScReadingSecurityBar securityBar, IMailViewerControl mailViewer);
        void Init(object window, MailItem mailItem, IIndexedPane takeDetailsPane);
        IIndexedPane WithdrawDetailsPane();
        void Suspend();
        void Resume();
    }
}
