using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface IBeforeUserLogoutEvent : IAppEvent, IAppEventInstanceInfo
    {
    }

    public interface IAfterUserLogoutEvent : IAppEvent, IAppEventInstanceInfo
    {
    }
}
