/*
 * An application event whose only payload is the IUser it concerns.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface IInitializeUserInfo : IAppEvent
    {
        IUser User { get; }
    }
}
