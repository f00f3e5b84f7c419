/*
 * Lists the stages of registration and login, and the contract a stage pane follows: it validates
 * input, shows info, wait or error messages, and raises Changed.
 */
using ClientTypes;
using ControlsLibrary.Interfaces;
using System;

namespace Outlook2016AddIn.Interfaces
{
    /// <summary>
    /// seUnknown is the zero default. Registration and login each have their own password stages
    /// before seFinished.
    /// </summary>
    enum StageEnum
    {
        seUnknown,
        seEnterCredentials,
        seStartRegistration,
        seStartLogin,
        seRegtrApproveCode,
        seRegtrNewPassword,
        seRegtrCheckPassword,
        seRegtrObsoletePassword,
        seLoginCheckPassword,
        seLoginObsoletePassword,
        seFinished
    }

    interface IRegistrationStage : IScalable, IDisposable
    {
        StageEnum Stage { get; set; }
        event EventHandler Changed;

        bool StageValidate(bool showMessage=true);

        void ShowInfo(string info, params object[] args);
        void ShowWait(string info, params object[] args);
        void SetError(IResult ex);
    }
}
