/*
 * Binds the generic entity SQL factory to the DistingAttrValues table and its entity property
 * list, keeping the base defaults for keys and paging. Each constructor runs the same setup after
 * choosing the connection source.
 */
namespace FENDANIA.Shop
{
    using System.Data.SqlClient;
    using FENDANIA.Portal;

    public class QIDistingAttrValuesSQLFactory : QIEntitySQLFactoryBase<QIDistingAttrValues>
    {

        public QIDistingAttrValuesSQLFactory()
        {
            initialize();
        }

        public QIDistingAttrValuesSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        public QIDistingAttrValuesSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            initialize("DistingAttrValues", QIDistingAttrValues.EntityProperties);
        }
    }
}
