/*
 * Callback contract for state changes, with or without account info, and for info updates.
 */
using ClientTypes;

namespace ControlsLibrary.Interfaces
{
    public interface IClientEventsListener
    {
        void StateChanged();

        void StateChanged(IAccountInfo info);

        void InfoChanged(IClientInfo info);
    }
}
