/*
 * A registration stage filled from existing values through SetPredefinedParam.
 */
using ControlsLibrary.Interfaces;
using System;

namespace Outlook2016AddIn.Interfaces
{
    interface IPredefinedParams<T> : IRegistrationStage, IScalable, IDisposable
    {
        void SetPredefinedParam(T getter);
    }
}
