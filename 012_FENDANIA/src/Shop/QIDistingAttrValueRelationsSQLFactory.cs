/*
 * Sets up the generic entity SQL factory for the DistingAttrValueRelations table, whose rows tie a
 * value to a parent value and are read back by GetRelatedValues. Every constructor runs the same
 * setup whichever connection source it was given.
 */
namespace FENDANIA.Shop
{
    using System.Data.SqlClient;
    using FENDANIA.Portal;

    public class QIDistingAttrValueRelationsSQLFactory : QIEntitySQLFactoryBase<QIDistingAttrValueRelations>
    {

        public QIDistingAttrValueRelationsSQLFactory()
        {
            initialize();
        }

        public QIDistingAttrValueRelationsSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        public QIDistingAttrValueRelationsSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            initialize("DistingAttrValueRelations", QIDistingAttrValueRelations.EntityProperties);
            // The factory is flagged insert-only with an existence check on save, and its identity
            // is the four-column key given as one comma-separated string. Paging is turned off.
            this.insertOnly = true;
            this.checkForExistenceOnSave = true;
            this.identityColumnName = "ValueIC, ValueU, ParentValueIC, ParentValueU";
            this.pagingSupported = false;
        }
    }
}
