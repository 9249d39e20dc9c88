/*
 * Goods entity and indexing factory that also returns goods for a named filter attribute under a
 * condition.
 */
using TELVINIA.Utils.Data;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsSQLFactory : IEntityFactory, IIndexingFactory
    {
        IQIGoods[] GetFilterAttributeValues(string attributeName, Condition condition);
    }

}
