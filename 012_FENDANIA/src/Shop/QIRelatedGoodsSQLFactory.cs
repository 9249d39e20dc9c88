using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// SQL factory of the table RelatedGoods: the goods related to a goods item by kind of relation.
    /// </summary>
    public class QIRelatedGoodsSQLFactory : QIEntitySQLFactoryBase<QIRelatedGoods>
    {
        private static readonly string[] _relationColumns = { "GoodsIC", "GoodsU", "RelationType" };

        public QIRelatedGoodsSQLFactory()
            : base()
        {
            initialize();
        }

        public QIRelatedGoodsSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        public QIRelatedGoodsSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            identityColumnName = "GoodsIC,GoodsU,RelatedGoodsIC,RelatedGoodsU,RelationType";
            alwaysUseIdentityColumns = true;
            base.initialize("RelatedGoods", QIRelatedGoods.EntityProperties);
        }

        /// <summary>
        /// The relations of the given kind from the goods (IC, U).
        /// </summary>
        public IEnumerable<IRelatedGoods> GetRelatedEntities(long goodsIC, int goodsU, RelatedGoodsType relationType)
        {
            return GetEntities(_relationColumns, new object[] { goodsIC, goodsU, (int)relationType })?.Cast<IRelatedGoods>();
        }

        public int GetRelatedEntitiesCount(long goodsIC, int goodsU, RelatedGoodsType relationType)
        {
            return GetEntitiesCount(_relationColumns, new object[] { goodsIC, goodsU, (int)relationType });
        }
    }
}
