/*
 * An entity factory whose three methods take a Condition and an isList flag, and return a
 * Condition with availability rules, date rules, or all rules set.
 */
using TELVINIA.Utils.Data;
using FENDANIA.Portal;


namespace FENDANIA.Publish
{
    public interface IQIPublishPostSQLFactory : IEntityFactory
    {
        Condition SetAvailabilityCondition(Condition condition, bool isList);
        Condition SetDatesCondition(Condition condition, bool isList);
        Condition SetAllConditions(Condition condition, bool isList);
    }
}
