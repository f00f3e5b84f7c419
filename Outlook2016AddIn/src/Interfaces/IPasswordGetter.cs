/*
 * Read view of the account and client state for a password stage.
 */
using ClientTypes;

namespace Outlook2016AddIn.Interfaces
{
    interface IPasswordGetter
    {
        EmailAddress Account { get; }
        ClientStateEnum ClientState { get; }
    }
}
