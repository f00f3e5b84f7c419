/*
 * Listener, identified by a client key, that receives delivery info results and single delivery
 * updates for a StealthLink.
 */
using ClientTypes;

namespace ControlsLibrary.Interfaces
{
    public interface IDeliveryInfosListener
    {
        IClientKey ClientKey { get; }

        void GetDeliveryInfosResult(StealthLink link, IResult<ClientTypes.DeliveryInfos> infos);

        void DeliveryInfoUpdate(StealthLink link, DeliveryInfo info);
    }
}
