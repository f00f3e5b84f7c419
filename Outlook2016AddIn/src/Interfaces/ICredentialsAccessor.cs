/*
 * Write-only setters for the chosen account and service id.
 */
using ClientTypes;

namespace Outlook2016AddIn.Interfaces
{
    interface ICredentialsAccessor
    {
        EmailAddress Account { set; }
        string ServiceId { set; }
    }
}
