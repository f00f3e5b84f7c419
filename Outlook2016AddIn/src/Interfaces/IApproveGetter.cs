/*
 * Read view of what an approval step needs: account, client state and phone hint.
 */
using ClientTypes;

namespace Outlook2016AddIn.Interfaces
{
    interface IApproveGetter
    {
        EmailAddress Account { get; }
        ClientStateEnum ClientState { get; }
        string PhoneHint { get; }
    }
}
