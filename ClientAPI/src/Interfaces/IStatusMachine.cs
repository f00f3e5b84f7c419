/*
 * Public contract for a disposable operation that can be started or cancelled, exposes its request
 * id and result, and raises start, change and finish events.
 */
using System;
using ClientTypes;

namespace ClientAPI.Interfaces
{
    public interface IStatusMachine : IDisposable
    {
        int RequestId { get; }

        void Start();
        void Cancel();

        IResult Result { get; }

        event EventHandler StartRequest;
        event EventHandler ResultChanged;
        event EventHandler Finish;

        bool IsDisposed { get; }
    }
}
