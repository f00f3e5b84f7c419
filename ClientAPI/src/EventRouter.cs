using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ClientAPI.Interfaces;
using ClientAPI.StatusMachines;
using ClientTypes;
using xClientAPI;
using ILogger = NLog.ILogger;

namespace ClientAPI
{
    /// <summary>
    /// Base of the status machines. Once the machine starts its first request, every event its dispatcher hands
    /// out goes to the machine's IEventHandler&lt;T&gt; for the event's type; an event that carries a request id
    /// reaches it only when the machine started that request, unless IsEventsFilteredByRequestId is off.
    /// A finished machine gets no more events.
    /// </summary>
    internal abstract class EventRouter : IDisposable
    {
        private readonly RequestDispatcher dispatcher;
        /// <summary>
        /// The requests this machine started; the first one is RequestId.
        /// </summary>
        private readonly List<int> requestIds = new List<int>();
        private OperationStatusEnum status;

        protected EventRouter(RequestDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public int RequestId { get; private set; }

        /// <summary>
        /// The request id while the operation runs, the error once it failed.
        /// </summary>
        public IResult Result { get; private set; }
        public bool IsDisposed { get; private set; }

        public event EventHandler StartRequest;
        public event EventHandler ResultChanged;

        internal ILogger Logger => dispatcher.Logger;

        protected virtual bool IsEventsFilteredByRequestId
        {
            get { return true; }
        }

        public void Cancel()
        {
            if (status >= OperationStatusEnum.Undefined)
            {
                FailStatus();
                SetFinish(TypesExt.ErrCancelled);
            }
        }

        protected void NextStatus(OperationStatusEnum nextStatus)
        {
            status = nextStatus;
        }

        protected void FailStatus()
        {
            status = OperationStatusEnum.Failed;
        }

        protected void SetResult(IResult result)
        {
            Result = result;
            ResultChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void SetFinish(IResult result)
        {
            SetResult(result);
        }

        protected IResult StartMethod(StartMethodDelegate method)
        {
            Listen();
            return Started(method());
        }

        protected IResult StartMethod<A1>(StartMethodDelegate<A1> method, A1 a1)
        {
            Listen();
            return Started(method(a1));
        }

        protected IResult StartMethod<A1, A2>(StartMethodDelegate<A1, A2> method, A1 a1, A2 a2)
        {
            Listen();
            return Started(method(a1, a2));
        }

        protected IResult StartMethod<A1, A2, A3>(StartMethodDelegate<A1, A2, A3> method, A1 a1, A2 a2, A3 a3)
        {
            Listen();
            return Started(method(a1, a2, a3));
        }

        protected IResult StartMethod<A1, A2, A3, A4>(StartMethodDelegate<A1, A2, A3, A4> method, A1 a1, A2 a2, A3 a3, A4 a4)
        {
            Listen();
            return Started(method(a1, a2, a3, a4));
        }

        private void Listen()
        {
            if (RequestId == 0)
            {
                dispatcher.ClientEvent -= Dispatcher_ClientEvent;
                dispatcher.ClientEvent += Dispatcher_ClientEvent;
            }
        }

        /// <summary>
        /// A request id is positive; else it is the eRequestStartResult of a request that did not start, which
        /// fails the machine when it was its first request. Null when the request started.
        /// </summary>
        private IResult Started(int requestId)
        {
            if (requestId <= 0)
            {
                var error = ((eRequestStartResult)requestId).AsResultCode().CreateError(RequestId);
                if (RequestId == 0)
                {
                    FailStatus();
                    SetFinish(error);
                }
                return error;
            }
            lock (requestIds)
            {
                requestIds.Add(requestId);
            }
            if (RequestId == 0)
            {
                RequestId = requestId;
                SetResult(requestId.CreateResult());
                StartRequest?.Invoke(this, EventArgs.Empty);
            }
            return null;
        }

        private bool IsMine(int requestId)
        {
            lock (requestIds)
            {
                return requestIds.Contains(requestId);
            }
        }

        private void Dispatcher_ClientEvent(object sender, EventArgs<eClientEvent> e)
        {
            var clientEvent = e.Value;
            if (IsDisposed || status < OperationStatusEnum.Undefined)
            {
                return;
            }
            var requestId = clientEvent.GetType().GetMethod("RequestId", Type.EmptyTypes);
            if (IsEventsFilteredByRequestId && requestId != null && !IsMine((int)requestId.Invoke(clientEvent, null)))
            {
                return;
            }
            var handler = typeof(IEventHandler<>).MakeGenericType(clientEvent.GetType());
            if (!handler.IsInstanceOfType(this))
            {
                return;
            }
            try
            {
                handler.GetMethod(nameof(IEventHandler<eClientEvent>.HandleEvent)).Invoke(this, new object[] { clientEvent });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                dispatcher.ClientEvent -= Dispatcher_ClientEvent;
            }
            IsDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Base of the status machines of a client.
    /// </summary>
    internal abstract class ClientEventRouter : EventRouter
    {
        protected readonly RdClientImpl client;

        /// <summary>
        /// The waiting state (code, password, new password) the user was last asked about, until he answers.
        /// </summary>
        private eClientState? askedState;

        protected ClientEventRouter(RdClientImpl client) : base(client)
        {
            this.client = client;
        }

        /// <summary>
        /// True for the update of a waiting state already asked about: the state read when a result arrives
        /// reaches the machine again as its own update, and the user is not asked twice.
        /// </summary>
        protected bool IsAsked(eClientState state)
        {
            if (state == askedState)
            {
                return true;
            }
            if (state == eClientState.WAIT_APPROVE_CODE || state == eClientState.WAIT_AUTH_CHECK || state == eClientState.WAIT_AUTH_SET)
            {
                askedState = state;
            }
            return false;
        }

        /// <summary>
        /// Starts a lobby step with the code or password the user gave; pending tells whether its result is due.
        /// </summary>
        protected IResult Apply(IResult<string> value, StartMethodDelegate<string> method, Action<bool> pending, Action<IResult> failed)
        {
            if (value.IsError())
            {
                Prompted(value, failed);
                return null;
            }
            pending(true);
            askedState = null;
            SetResult(RequestId.CreateResult());
            var started = StartMethod(method, value.Value);
            // Only a refused start clears it: the step's result may already have been dispatched on the UI thread.
            if (started.IsError())
            {
                pending(false);
            }
            return started;
        }

        /// <summary>
        /// A prompt answered with an error (cancelled) logs the client out and ends the flow as failed.
        /// </summary>
        protected void Prompted(IResult prompted, Action<IResult> failed)
        {
            if (prompted.IsError())
            {
                client.Client.Logout();
                failed(prompted);
            }
        }
    }

    /// <summary>
    /// Base of the status machines of the client manager.
    /// </summary>
    internal abstract class ManagerEventRouter : EventRouter
    {
        protected readonly RdClientManagerImpl manager;

        protected ManagerEventRouter(RdClientManagerImpl manager) : base(manager)
        {
            this.manager = manager;
        }
    }
}
