/*
 * An event that carries two IUser values, OrgUser and NewUser, side by side.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface IRegistrationSynchronizedEvent : IAppEvent
    {
        IUser OrgUser { get; }
        IUser NewUser { get; }
    }
}
