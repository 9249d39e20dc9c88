/*
 * An entity factory extended to find entities by their IC and U pair, either singly or from a
 * QIObjectID list. List lookups take a sub-condition, an order and a maxCount, and
 * GetEntitiesCount counts the matches. CreateTempICU hands out a new pair through out parameters.
 */
using System.Collections.Generic;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
    public interface IQIEntityFactory : IEntityFactory
    {
        eT GetEntityByICU<eT>(long ic, int u);
        object GetEntityByICU(long ic, int u);

        IEnumerable<eT> GetEntitiesByICUList<eT>(IList<QIObjectID> ICUList, Condition subCondition, string orderBy, int maxCount);        
        object[] GetEntitiesByICUList(IList<QIObjectID> ICUList, Condition subCondition, string orderBy, int maxCount);
        int GetEntitiesCount(IList<QIObjectID> ICUList, Condition subCondition);

        void CreateTempICU(out long ic, out int u);
    }
}
