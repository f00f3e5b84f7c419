/*
 * Exposes two cancellable .NET events, ForwardAsAttachment and ReplyWithMeeting, on an item object
 * that also holds native COM pointers for a connection point, an item handler and an item sink,
 * plus an advise cookie. Callbacks enter through the private Raise_*Event methods, which forward
 * to the protected virtual raise_* methods, which invoke whatever handlers are subscribed at that
 * moment. Every teardown path (Dispose(), Dispose(bool), Destroy) funnels into Release, which
 * calls Unadvise, so the connection-point cleanup lives in that one call.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace xOfficeHelper
{
    internal partial class CSafeMailItem : ISafeMailItem
    {
        private ForwardAsAttachmentEventHandler forwardAsAttachmentHandler;

        private ReplyWithMeetingEventHandler replyWithMeetingHandler;

        /// <summary>
        /// Native connection-point pointer, used alongside cookie_.
        /// </summary>
        private unsafe IConnectionPoint* pItemCP_;

        /// <summary>
        /// Advise cookie; the constructor starts it at 0.
        /// </summary>
        private uint cookie_;

        private unsafe CItemHandler* pHandler_;

        private unsafe CItemSink* pSink_;

        /// <summary>
        /// Starts with a zero cookie and null handler and sink pointers; pItemCP_ is not assigned
        /// here.
        /// </summary>
        public unsafe CSafeMailItem()
        {
            cookie_ = 0u;
            pHandler_ = null;
            pSink_ = null;
        }

        private void Release()
        {
            Unadvise();
        }

        private void Destroy()
        {
            Release();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Both values of A_0 end in Release, so explicit disposal and finalizer-path disposal
            // perform the same Unadvise.
            if (A_0)
            {
                Release();
                return;
            }
            Release();
        }

        public virtual event ForwardAsAttachmentEventHandler ForwardAsAttachment
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Lock-free subscribe: snapshot the field, build the combined delegate, then swap
                // it in only if the field still equals the snapshot.
                ForwardAsAttachmentEventHandler forwardAsAttachmentEventHandler = forwardAsAttachmentHandler;
                ForwardAsAttachmentEventHandler forwardAsAttachmentEventHandler2;
                do
                {
                    forwardAsAttachmentEventHandler2 = forwardAsAttachmentEventHandler;
                    ForwardAsAttachmentEventHandler value2 = (ForwardAsAttachmentEventHandler)Delegate.Combine(forwardAsAttachmentEventHandler2, value);
                    // CompareExchange returns what the field held before the swap; if another
                    // thread changed it after the snapshot, that returned value differs from
                    // forwardAsAttachmentEventHandler2, so the loop retries starting from it.
                    forwardAsAttachmentEventHandler = Interlocked.CompareExchange(ref forwardAsAttachmentHandler, value2, forwardAsAttachmentEventHandler2);
                }
                while (forwardAsAttachmentEventHandler != forwardAsAttachmentEventHandler2);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                // Same retry loop as add, but with Delegate.Remove; removing a handler that is not
                // subscribed leaves the list unchanged and the loop ends after one pass.
                ForwardAsAttachmentEventHandler forwardAsAttachmentEventHandler = forwardAsAttachmentHandler;
                ForwardAsAttachmentEventHandler forwardAsAttachmentEventHandler2;
                do
                {
                    forwardAsAttachmentEventHandler2 = forwardAsAttachmentEventHandler;
                    ForwardAsAttachmentEventHandler value2 = (ForwardAsAttachmentEventHandler)Delegate.Remove(forwardAsAttachmentEventHandler2, value);
                    forwardAsAttachmentEventHandler = Interlocked.CompareExchange(ref forwardAsAttachmentHandler, value2, forwardAsAttachmentEventHandler2);
                }
                while (forwardAsAttachmentEventHandler != forwardAsAttachmentEventHandler2);
            }
        }

        [SpecialName]
        protected virtual void raise_ForwardAsAttachment(object value0, ref bool value1)
        {
            // Copying the field to a local means an unsubscribe on another thread between the null
            // check and the call cannot cause a null invocation.
            ForwardAsAttachmentEventHandler forwardAsAttachment = forwardAsAttachmentHandler;
            if (forwardAsAttachment != null)
            {
                // The ref flag passes through each handler in turn; if the first sets it to true
                // and the second sets it back to false, the caller receives false.
                forwardAsAttachment(value0, ref value1);
            }
        }

        public virtual event ReplyWithMeetingEventHandler ReplyWithMeeting
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ReplyWithMeetingEventHandler replyWithMeetingEventHandler = replyWithMeetingHandler;
                ReplyWithMeetingEventHandler replyWithMeetingEventHandler2;
                do
                {
                    replyWithMeetingEventHandler2 = replyWithMeetingEventHandler;
                    ReplyWithMeetingEventHandler value2 = (ReplyWithMeetingEventHandler)Delegate.Combine(replyWithMeetingEventHandler2, value);
                    replyWithMeetingEventHandler = Interlocked.CompareExchange(ref replyWithMeetingHandler, value2, replyWithMeetingEventHandler2);
                }
                while (replyWithMeetingEventHandler != replyWithMeetingEventHandler2);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ReplyWithMeetingEventHandler replyWithMeetingEventHandler = replyWithMeetingHandler;
                ReplyWithMeetingEventHandler replyWithMeetingEventHandler2;
                do
                {
                    replyWithMeetingEventHandler2 = replyWithMeetingEventHandler;
                    ReplyWithMeetingEventHandler value2 = (ReplyWithMeetingEventHandler)Delegate.Remove(replyWithMeetingEventHandler2, value);
                    replyWithMeetingEventHandler = Interlocked.CompareExchange(ref replyWithMeetingHandler, value2, replyWithMeetingEventHandler2);
                }
                while (replyWithMeetingEventHandler != replyWithMeetingEventHandler2);
            }
        }

        [SpecialName]
        protected virtual void raise_ReplyWithMeeting(object value0, ref bool value1)
        {
            ReplyWithMeetingEventHandler replyWithMeeting = replyWithMeetingHandler;
            if (replyWithMeeting != null)
            {
                replyWithMeeting(value0, ref value1);
            }
        }

        /// <summary>
        /// Entry point for the forward-as-attachment callback; Cancel is passed by ref so handlers
        /// can change the caller's value.
        /// </summary>
        private void Raise_ForwardAsAttachmentEvent(object Forward, ref bool Cancel)
        {
            raise_ForwardAsAttachment(Forward, ref Cancel);
        }

        /// <summary>
        /// Same forwarding for reply-with-meeting; Cancel flows back to the caller.
        /// </summary>
        private void Raise_ReplyWithMeetingEvent(object Item, ref bool Cancel)
        {
            raise_ReplyWithMeeting(Item, ref Cancel);
        }

        [DebuggerNonUserCode]
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization stops a later finalizer run from calling Release a second
            // time.
            GC.SuppressFinalize(this);
        }
    }
}
