/*
 * An entity factory whose SetAllConditions takes a Condition and returns one.
 */
using TELVINIA.Utils.Data;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskTicketSQLFactory : IEntityFactory
    {
        Condition SetAllConditions(Condition condition);
    }
}
