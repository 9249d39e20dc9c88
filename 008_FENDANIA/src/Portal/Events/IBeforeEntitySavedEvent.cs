/*
 * The untyped counterpart, which carries its entities as a plain IEntity array.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface IBeforeEntitySavedEvent : IAppEvent
    {
        IEntity[] Entities { get; }
    }
}
