using System.Data;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Factory of the portal's functions (<see cref="QIFunction"/>, table Functions).
    /// </summary>
    public class QIFunctionSQLFactory : QIEntitySQLFactoryBase<QIFunction>
    {
        private readonly string _sqlTableName = "Functions";

        public QIFunctionSQLFactory()
        {
            initialize();
        }

        public QIFunctionSQLFactory(IDbConnection connection)
            : base(connection)
        {
            initialize();
        }

        public QIFunctionSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            initialize(_sqlTableName, QIFunction.EntityProperties);
        }
    }
}
