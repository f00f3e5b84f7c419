/*
 * Base class that tracks running request state machines and relays events from the native SDK. A
 * dispatch fetches a batch through caller-supplied delegates under the shared static lock, queues
 * its non-null events, releases the batch, and then raises ClientEvent for each queued event
 * outside the lock. CreateRequest registers a machine and subscribes to its start, result and
 * finish events. Finishing, cancelling or an immediate error result removes and disposes the
 * machine through DeleteRequest. An interlocked flag lets only one fetch run at a time, and
 * StopDispatchEvents claims that flag permanently.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using xClientAPI;
using ClientAPI.Interfaces;
using NLog;
using ILogger = NLog.ILogger;
using ClientTypes;

namespace ClientAPI
{
    /// <summary>
    /// RequestDispatcher handles the dispatching of events pushed from the asynchronous C++ SDK
    /// </summary>   
    public abstract class RequestDispatcher
    {
        /// <summary>
        /// 0 while no fetch runs; 1 while OutEventsDispatch is fetching or after StopDispatchEvents
        /// has claimed it. It is only read and written through Interlocked.
        /// </summary>
        private int dispatchingEvents;
        /// <summary>
        /// Counts fetch attempts since the last CreateRequest reset it, and appears only in trace
        /// output.
        /// </summary>
        private long callbackCounter;

        /// <summary>
        /// Holds events that have been fetched but not yet raised. Any thread in DispatchEvents may
        /// drain it, including events that another thread queued.
        /// </summary>
        private readonly ConcurrentQueue<eClientEvent> clientEvents = new ConcurrentQueue<eClientEvent>();

        internal event EventHandler<EventArgs<eClientEvent>> ClientEvent;
        internal abstract ILogger Logger { get; }

        /// <summary>
        /// Dispatches all the event notifications from the SDK
        /// </summary>
        /// <param name="dispatchEvents">
        /// The delegate that causes the SDK to dispatch all pending events.
        /// This could be a call event like `InitializeCall` or `StartCallMedia`, or
        /// a dedicated `dispatchEvents` call into ClientAPI etc.
        /// </param>
        /// <param name="releaseEvents">
        /// The delegate that releases the events dispatched in the `dispatchEvents` delegate
        /// </param>
        public void DispatchEvents(OutEventsDelegate dispatchEvents, OutEventsDelegate releaseEvents)
        {
            // This method is called in lock, but the events are processed and dispatched out from the lock.
            lock (lockRunOperation)
            {
                OutEventsDispatch(dispatchEvents, releaseEvents);
            }
            // Draining starts after the lock is released, so ClientEvent handlers run without
            // holding lockRunOperation.
            eClientEvent clientEvent;
            while (clientEvents.TryDequeue(out clientEvent))
            {
                var args = clientEvent.Create();
                // CompareExchange with null and null only reads the current delegate atomically.
                // When nothing is subscribed the snapshot is null and the event is simply dropped.
                Interlocked.CompareExchange(ref ClientEvent, null, null)?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Returns false when no tracked machine has this id. Otherwise it cancels the machine
        /// outside the lock, then unhooks, logs, removes and disposes it through DeleteRequest.
        /// </summary>
        public bool CancelRequest(int requestId)
        {
            // Reads workingMachines under lockRunOperation, where Add and Remove also happen.
            IStatusMachine machine;
            lock (lockRunOperation)
            {
                machine = this.workingMachines.FirstOrDefault(sm => sm.RequestId == requestId);
            }
            if (machine == null)
            {
                return false;
            }
            machine.Cancel();
            DeleteRequest(machine);

            return true;
        }
        
        /// <summary>
        /// The batch is passed by ref, so the SDK side can fill or clear the caller's variable.
        /// </summary>
        public delegate void OutEventsDelegate(ref eEvents events);
          
        private void OutEventsDispatch(OutEventsDelegate dispatchEvents, OutEventsDelegate releaseEvents)
        {
            if (dispatchEvents == null || releaseEvents == null)
            {
                throw new NullReferenceException($"Arguments ({nameof(dispatchEvents)}, {nameof(releaseEvents)}) can not be null");
            }
            // Incremented on every call, even when the flag check below returns early.
            ++callbackCounter;
            // Claims the flag by swapping 0 to 1. If the flag was already 1 (another fetch is
            // running, or StopDispatchEvents claimed it), the method returns without calling
            // either delegate.
            if (Interlocked.CompareExchange(ref dispatchingEvents, 1, 0) == 1)
            {
                // Dispatch is already running (can happen on multiple callbacks running on different threads)
                return;
            }
            eEvents events = null;            
            try
            {
                dispatchEvents(ref events);
                // A null or empty batch skips queuing but is still released in the finally block.
                // Count is evaluated again on each pass of the loop.
                if (events != null && events.Count() > 0)
                {
                    this.Logger.Trace($"EnqueueEvents(counter:{this.callbackCounter})");
                    for (uint i = 0; i < events.Count(); i++)
                    {
                        var clientEvent = events.Get(i);
                        // Null entries are logged with their index and skipped, so the remaining
                        // events are still queued.
                        if (clientEvent == null)
                        {
                            this.Logger.Error($"Error: '{nameof(clientEvent)}' cannot be 'NULL'.{Environment.NewLine}   Index into dispatched '{nameof(events)}': {i} of {events.Count()}.");
                        }
                        else
                        {
                            this.clientEvents.Enqueue(clientEvent);
                            this.Logger.Info("+ " + clientEvent.AsString());
                        }
                    }
                    this.Logger.Trace("EnqueueEvents");
                }
            }
            finally
            {
                try
                {
                    // Release runs whether or not dispatchEvents threw. It gets the same ref
                    // variable, which may still be null.
                    releaseEvents(ref events);
                }
                finally
                {
                    // The flag is cleared even when fetching, logging or release throws.
                    Interlocked.Decrement(ref dispatchingEvents);
                }
            }
        }

        /// <summary>
        /// Sleeps in 5 ms steps until it can swap the flag from 0 to 1. Nothing in this class sets
        /// the flag back, so every later OutEventsDispatch returns before fetching.
        /// </summary>
        protected void StopDispatchEvents()
        {
            int dispatchStatus = 1;
            // Wait for the current "callback" dispatching to end and 
            // set the dispatching to 1. (guarded until the Client SDK context is disposed)
            while (dispatchStatus == 1)
            {
                dispatchStatus = Interlocked.CompareExchange(ref this.dispatchingEvents, 1, 0);
                if (dispatchStatus == 1)
                {
                    Thread.Sleep(5);
                }
            }
        }

        /// <summary>
        /// ReleaseOperations cancels each key's token source and then empties the map.
        /// </summary>
        private readonly ConcurrentDictionary<CancellationTokenSource, bool> startedActions = new ConcurrentDictionary<CancellationTokenSource, bool>();

        private readonly List<IStatusMachine> workingMachines = new List<IStatusMachine>();
        /// <summary>
        /// Static, so every dispatcher instance in the process shares this one lock.
        /// </summary>
        protected static object lockRunOperation = new object();

        protected void ReleaseCollections()
        {
            ReleaseOperations();
        }

        private void ReleaseOperations()
        {
            // ToList takes a snapshot before iterating the concurrent dictionary.
            this.startedActions.ToList().ForEach(t =>
            {
                if (t.Key.Token.CanBeCanceled)
                {
                    t.Key.Cancel();
                }
            });
            this.startedActions.Clear();

            // Disposes each tracked machine and empties the list. Unlike DeleteRequest, this path
            // does not detach the event handlers.
            this.workingMachines.ForEach(t => t.Dispose());
            this.workingMachines.Clear();
        }

        private void DeleteRequest(IStatusMachine operation)
        {
            lock (RequestDispatcher.lockRunOperation)
            {
                // Handlers are removed before disposal, so later start, result or finish events
                // from this machine no longer reach this dispatcher.
                operation.StartRequest -= this.StatusMachine_StartRequest;
                operation.ResultChanged -= this.StatusMachine_SetResult;
                operation.Finish -= this.StatusMachine_Finished;

                var machineName = operation.ToString();
                this.Logger.Info($"< {machineName}(request:{operation.RequestId}) => result:{operation.Result}");
                this.workingMachines.Remove(operation);
                operation.Dispose();
            }
        }
        protected IResult CreateRequest(IStatusMachine operation)
        {
            // Resets the fetch counter each time a new request starts.
            callbackCounter = 0;
            operation.ToString();
            lock (RequestDispatcher.lockRunOperation)
            {
                this.workingMachines.Add(operation);                
                // Handlers are attached before Start, so events that Start raises synchronously
                // are already logged and handled.
                operation.StartRequest += this.StatusMachine_StartRequest;
                operation.ResultChanged += this.StatusMachine_SetResult;
                operation.Finish += this.StatusMachine_Finished;
                operation.Start();
            }

            // If Start has already left an error result, the finish path runs at once to remove
            // and dispose the machine. The error result is still returned to the caller.
            var result = operation.Result;
            if (result.IsError())
            {
                this.StatusMachine_Finished(operation, EventArgs.Empty);
            }

            return result;
        }
        private void StatusMachine_StartRequest(object sender, EventArgs e)
        {
            if (sender is IStatusMachine machine)
            {
                var strOperation = machine.ToString();
                // SecondValue is shown only when Result is an IResult<int, string>; otherwise the
                // brackets are empty.
                var strForeignId = (machine.Result as IResult<int, string>)?.SecondValue;
                this.Logger.Info($"> {strOperation}[{strForeignId}]({e}) => request:{machine.RequestId}");
            }
        }
        private void StatusMachine_SetResult(object sender, EventArgs e)
        {
            if (sender is IStatusMachine machine)
            {
                var strOperation = machine.ToString();
                // Error results log at Warn and other non-null results at Debug.
                if (machine.Result.IsError())
                {
                    this.Logger.Warn($"- {strOperation}(request:{machine.RequestId}) > Fail:{machine.Result}");
                }
                else if (machine.Result != null)
                {
                    this.Logger.Debug($"- {strOperation}(request:{machine.RequestId}) > Result:{machine.Result}");
                }
            }
        }
        private void StatusMachine_Finished(object sender, EventArgs e)
        {
            // Senders that are not an IStatusMachine are ignored.
            if (sender is IStatusMachine machine)
            {
                this.DeleteRequest(machine);
            }
        }
    }
}
