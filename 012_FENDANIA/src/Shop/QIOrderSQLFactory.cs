using System.Collections.Generic;
using System.Data;
using System.Linq;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Objednávky v tabulce Orders (klíč InternalID); s objednávkou se ukládají i její položky (OrderItems).
    /// Objednávky organizace jsou objednávky jejích uživatelů.
    /// </summary>
    public class QIOrderSQLFactory : EntitySQLFactoryBase<QIOrder>, IQIOrderEntityFactory
    {
        private readonly string _sqlTableName = "Orders";

        public QIOrderSQLFactory()
        {
            initialize();
        }

        public QIOrderSQLFactory(IDbConnection connection) : base(connection)
        {
            initialize();
        }

        public QIOrderSQLFactory(string connectionString) : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            initialize(_sqlTableName, QIOrder.EntityProperties);
        }

        protected override void saveEntity(QIOrder entity, string[] updateTestColumns, bool useTransaction)
        {
            // Položky se čtou před uložením: uložená objednávka by je jinak načítala z tabulky.
            IOrderItem[] items = entity?.Items;
            base.saveEntity(entity, updateTestColumns, useTransaction);
            if (items == null || items.Length == 0) return;
            using (var itemFactory = new QIOrderItemSQLFactory(connectionString))
            {
                foreach (QIOrderItem item in items.OfType<QIOrderItem>())
                    itemFactory.SaveEntity(item);
            }
        }

        public IEnumerable<IQIOrder> GetOrdersByOrganization(long organizationIC, int organizationU, int pageNumber, int pageSize, Condition subCondition)
        {
            Condition condition = organizationCondition(organizationIC, organizationU, subCondition);
            return condition == null ? null : GetEntitiesOnPage(condition, "RegistrationDate DESC", pageNumber, pageSize)?.Cast<IQIOrder>();
        }

        public int GetOrdersCountByOrganization(long organizationIC, int organizationU, Condition subCondition)
        {
            Condition condition = organizationCondition(organizationIC, organizationU, subCondition);
            return condition == null ? 0 : GetEntitiesCount(condition);
        }

        /// <summary>
        /// Objednávky uživatelů organizace (LoginIC a LoginU), s podmínkou volajícího; null, když organizace nemá uživatele.
        /// </summary>
        private static Condition organizationCondition(long organizationIC, int organizationU, Condition subCondition)
        {
            Condition usersCondition = new SqlEntityCondition("OrganizationIC", organizationIC, ComparsionOperator.Equals)
                .And("OrganizationU", organizationU, ComparsionOperator.Equals);
            IUser[] users = EntityHelper.GetEntities<IUser>(usersCondition);
            IList<IQIObjectBase> logins = users?.OfType<IQIObjectBase>().ToList();
            if (logins == null || logins.Count == 0) return null;
            Condition condition = PortalUtils.AddICUCondition("LoginIC", "LoginU", logins);
            return subCondition == null ? condition : condition.And(subCondition);
        }
    }

    /// <summary>
    /// Položky objednávek v tabulce OrderItems (klíč InternalID, objednávka v OrderInternalID).
    /// </summary>
    public class QIOrderItemSQLFactory : EntitySQLFactoryBase<QIOrderItem>
    {
        private readonly string _sqlTableName = "OrderItems";

        public QIOrderItemSQLFactory()
        {
            initialize();
        }

        public QIOrderItemSQLFactory(IDbConnection connection) : base(connection)
        {
            initialize();
        }

        public QIOrderItemSQLFactory(string connectionString) : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            initialize(_sqlTableName, QIOrderItem.EntityProperties);
        }
    }
}
