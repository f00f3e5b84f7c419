/*
 * Callback contract notified after services are refreshed.
 */
namespace ControlsLibrary.Interfaces
{
    public interface IClientManagerEventsListener
    {
        void ServicesRefreshed();
    }
}
