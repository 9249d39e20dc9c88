/*
 * Sets up the entity SQL factory for the GoodsDistingAttrGroups table, the same table
 * GetGoodsDAList reads definitions from, and widens its null handling. The parent, default-value
 * and Name columns are reported as nullable on top of whatever the base class allows.
 */
namespace FENDANIA.Shop
{
    using System.Data.SqlClient;
    using FENDANIA.Portal;

    public class QIGoodsDistingAttrGroupsSQLFactory : QIEntitySQLFactoryBase<QIGoodsDistingAttrGroups>
    {
        /// <summary>
        /// columnAllowsNull matches these names exactly and case-sensitively.
        /// </summary>
        private readonly string[] _nullableColumns = { "ParentIC", "ParentU", "DefaultValueIC", "DefaultValueU", "Name" };

        public QIGoodsDistingAttrGroupsSQLFactory()
        {
            initialize();
        }

        public QIGoodsDistingAttrGroupsSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        public QIGoodsDistingAttrGroupsSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            initialize("GoodsDistingAttrGroups", QIGoodsDistingAttrGroups.EntityProperties);
        }

        protected override bool columnAllowsNull(string columnName)
        {
            // Array.IndexOf returns -1 for a name not in the list, and in that case the base rule
            // decides.
            int columnPos = System.Array.IndexOf<string>(_nullableColumns, columnName);
            if (columnPos > -1)
                return true;
            return base.columnAllowsNull(columnName);
        }
    }
}
