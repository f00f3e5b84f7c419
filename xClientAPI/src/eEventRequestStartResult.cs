/*
 * Base event holding a request id and a started flag, set once in the constructor and read back
 * through accessors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace xClientAPI
{
    public abstract class eEventRequestStartResult : eClientEvent, IDisposable
    {
        protected int requestId;
        protected bool isStarted;

        /// <summary>
        /// Declared with new, so it hides the inherited Type instead of overriding it; only calls
        /// made through this class or a subclass reach the subclass implementation.
        /// </summary>
        public new abstract eEventType Type();

        public eEventRequestStartResult(int _requestId, bool _isStarted)
        {
            requestId = _requestId;
            isStarted = _isStarted;
        }

        public int RequestId()
        {
            return requestId;
        }

        public bool IsStarted()
        {
            return isStarted;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
