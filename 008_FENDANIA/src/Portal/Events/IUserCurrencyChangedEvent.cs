using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    //
    // Summary:
    //     Represents the event data fired when the user currency is changed
    public interface IUserCurrencyChangedEvent : IAppEvent, IAppEventInstanceInfo
    {
        string OriginalValue { get; }
        string NewValue { get; }
    }
}
