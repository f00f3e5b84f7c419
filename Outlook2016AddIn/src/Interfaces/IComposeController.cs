/*
 * Contract for the controller of one mail being composed. It is initialised from a mail item or
 * from a window, and can take over a security bar and a details pane that the Withdraw methods
 * later hand back. CheckSending decides whether a send may go ahead.
 */
using ControlsLibrary.Interfaces;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.EmailDetails;
using System;

namespace Outlook2016AddIn.Interfaces
{
    interface IComposeController : IDisposable
    {
        MailItem MailItem { get; }
        object Window { get; }
        void Init(MailItem mailItem);
        void Init(object window, ScComposingSecurityBar takeSecurityBar = null, IIndexedPane takeDetailsPane = null);
        ScComposingSecurityBar WithdrawSecurityBar();
        IIndexedPane WithdrawDetailsPane();
        bool CheckSending();

        bool GetSecureBarVisibled();

        void SecureBarClick(bool pressed);
    }
}
