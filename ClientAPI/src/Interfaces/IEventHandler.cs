/*
 * Contract for a class that handles one client event type.
 */
namespace ClientAPI.Interfaces
{
    internal interface IEventHandler<T>
    {
        void HandleEvent(T clientEvent);
    }
}
