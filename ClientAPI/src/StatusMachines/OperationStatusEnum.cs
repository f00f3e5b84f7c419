/*
 * Operation states: Failed is -2, so Successful is -1 and Undefined is 0, and the states from
 * Started on count upward from 1.
 */
namespace ClientAPI.StatusMachines
{
    internal enum OperationStatusEnum
    {
        /// <summary>
        /// Failed
        /// </summary>
        Failed = -2,
        Successful,
        Undefined,
        Started,
        Processing,
        Completing,
        WaitAuthCheck, WaitAuthSet,
        RequestedPassword,
        RequestedNewPassword,
        AuthCheck,
        AuthSet,
        WaitApproveCode,
        RequestedApproveCode,
        ApproveCode
    }
}
