/*
 * An application event that carries only an IUser, the same payload shape as IInitializeUserInfo.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface INewPasswordEvent : IAppEvent
    {
        IUser User { get; }
    }
}
