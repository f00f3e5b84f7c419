using ControlsLibrary.Interfaces;

namespace Outlook2016AddIn.Utils
{
    /// <summary>
    /// Cancelled is -2 and Failed is -1, so stages below zero mean the send stopped; Undefined is
    /// 0.
    /// </summary>
    enum ComposingSendStageEnum
    {
        Cancelled = -2,
        Failed,
        Undefined,
        Starting,
        Preparing,
        CheckUsers,
        SetUsers,
        Validation,                 
        Upload,
        Sending,
        Finished,                   
        /// <summary>
        /// Waiting stages pause the matching step until login or the service is ready.
        /// </summary>
        WaitingToLogin,  
        WaitingToCheckUsers,
        WaitingToSetUsers,
        WaitingToUpload
    }

    static class ComposingSendStageExt
    {
        /// <summary>
        /// A send stage is running: from Starting to Sending.
        /// </summary>
        internal static bool IsSending(this ComposingSendStageEnum stage)
        {
            return stage >= ComposingSendStageEnum.Starting && stage <= ComposingSendStageEnum.Sending;
        }

        /// <summary>
        /// The send waits for the login or the service (the WaitingTo stages).
        /// </summary>
        internal static bool IsWaiting(this ComposingSendStageEnum stage)
        {
            return stage >= ComposingSendStageEnum.WaitingToLogin;
        }
    }
}
