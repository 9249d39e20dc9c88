/*
 * The untyped form, which carries its entities as an IEntity array mixing any entity types.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface IEntitySavedEvent : IAppEvent
    {
        IEntity[] Entities { get; }
    }
}
