/*
 * Pane for secured mail content, initialised either empty or with a content manager. It raises
 * events to show content, mark links read and recall a link, takes per-link status updates, and
 * can be suspended and resumed.
 */
using ClientTypes;
using ControlsLibrary.Interfaces;
using System;
using System.Collections.Generic;

namespace Outlook2016AddIn.Interfaces
{
    interface IMailViewerControl : IPane, IDisposable
    {
        event EventHandler ShowSecuredContent;
        event EventHandler<EventArgs<IEnumerable<StealthLink>>> Read;
        event EventHandler<EventArgs<StealthLink>> Recall;
        bool AllowCopyAndPrint { get; set; }

        void Init();
        void Init(IContentManager manager);
        void StatusUpdate(StealthLink link, ResourceStatusInfo status, bool isSender);
        void Suspend();
        bool Resume();
    }
}
