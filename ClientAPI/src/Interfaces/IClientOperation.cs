/*
 * Declares a disposable operation contract whose steps share an integer request id.
 */
using ClientTypes;
using System;

namespace ClientAPI.Interfaces
{
    interface IClientOperation : IDisposable
    {
        IResult<int> Start();

        IResult Proceed(ref int requestId);

        void Failed(int requestId, IResult ex);
    }

    interface IClientOperation<T> : IClientOperation
    {
        /// <summary>
        /// Hides the base Proceed with a typed result; implementers must supply both versions.
        /// </summary>
        new IResult<T> Proceed(ref int requestId);
    }
}
