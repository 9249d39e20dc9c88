/*
 * A typed event that carries an array of entities, all of one IEntity type T.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface IEntitySavedEvent<T> : IAppEvent 
        where T : IEntity
    {
        T[] Entities { get; }
    }
}
