/*
 * Disposable mail item contract that raises forward-as-attachment and reply-with-meeting events.
 */
using System;

namespace xOfficeHelper
{
    public interface ISafeMailItem : IDisposable
    {
        event ForwardAsAttachmentEventHandler ForwardAsAttachment;

        event ReplyWithMeetingEventHandler ReplyWithMeeting;
    }
}
