/*
 * Read side of credentials: the accounts on offer, the chosen account and service, and whether the
 * account and company are set.
 */
using ClientTypes;
using System.Collections.Generic;

namespace Outlook2016AddIn.Interfaces
{
    interface ICredentialsGetter
    {
        IEnumerable<EmailAddress> AvailableAccounts { get; }
        EmailAddress Account { get; }
        string ServiceId { get; }
        bool IsAccountDefined { get; }
        bool IsCompanyDefined { get; }
    }
}
