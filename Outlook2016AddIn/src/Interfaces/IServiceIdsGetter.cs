/*
 * Read view of service ids and whether they have been received.
 */
using ClientTypes;

namespace Outlook2016AddIn.Interfaces
{
    interface IServiceIdsGetter
    {
        IServices ServiceIds { get; }
        bool IsServicesReceived { get; }
    }
}
