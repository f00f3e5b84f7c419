/*
 * Write-only setter for the approval code entered during registration.
 */
namespace Outlook2016AddIn.Interfaces
{
    interface IRegistrationAccessor
    {
        string ApproveCode { set; }
    }
}
