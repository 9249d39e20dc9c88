using System.Collections.Generic;
using FENDANIA.Portal;
using TELVINIA.Utils.Data;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Factory of QI orders that also reads the orders of a whole organisation (for users whose
    /// organisation access lets them see its orders), a page at a time.
    /// </summary>
    public interface IQIOrderEntityFactory : IEntityFactory
    {
        IEnumerable<IQIOrder> GetOrdersByOrganization(long organizationIC, int organizationU, int pageNumber, int pageSize, Condition subCondition);
        int GetOrdersCountByOrganization(long organizationIC, int organizationU, Condition subCondition);
    }
}
