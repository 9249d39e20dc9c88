/*
 * The base event for orders, which exposes the IOrder and also implements IAppEventInstanceInfo.
 */
using TELVINIA.Utils.Events;
using FENDANIA.Shop;

namespace FENDANIA.Portal.Events
{
    public interface IOrderEvent : IAppEvent, IAppEventInstanceInfo
    {
        IOrder Order { get; }
    }
}
