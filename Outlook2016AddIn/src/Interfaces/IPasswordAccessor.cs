/*
 * Write-only setter for the password the user entered.
 */
namespace Outlook2016AddIn.Interfaces
{
    interface IPasswordAccessor
    {
        string Password { set; }
    }
}
