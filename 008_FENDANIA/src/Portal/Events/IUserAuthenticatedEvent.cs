using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    //
    // Summary:
    //     Represents the event data fired when a user is enterely authenticated
    public interface IUserAuthenticatedEvent : IAppEvent, IAppEventInstanceInfo
    {
        string Login { get; }
        IUser User { get; }
    }
}
