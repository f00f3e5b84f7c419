/*
 * A registration stage that receives entered values through SubmitParam.
 */
using ControlsLibrary.Interfaces;
using System;

namespace Outlook2016AddIn.Interfaces
{
    interface IEnteredParams<T> : IRegistrationStage, IScalable, IDisposable
    {
        void SubmitParam(T propertyAccessor);
    }
}
