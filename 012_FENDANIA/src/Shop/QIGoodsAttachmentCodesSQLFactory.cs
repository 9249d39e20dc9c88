using System.Data.SqlClient;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Trida pro vytvoreni SQL prikazu pro persistentni IQIGoodsAttachmentCodes.
    /// </summary>
    public class QIGoodsAttachmentCodesSQLFactory : QIEntitySQLFactoryBase<QIGoodsAttachmentCodes>
    {
        private string _sqlTableName = "GoodsAttachmentCodes";

        /// <summary>
        /// (nemelo by se pouzivat) Konstruktor <see cref="QIGoodsAttachmentCodesSQLFactory"/> tridy.
        /// </summary>
        public QIGoodsAttachmentCodesSQLFactory()
        {
            initialize();
        }

        /// <summary>
        /// (nemelo by se pouzivat) Konstruktor <see cref="QIGoodsAttachmentCodesSQLFactory"/> tridy s danou konfiguraci.
        /// </summary>
        /// <param name="connection">Spojeni s databazi.</param>
        public QIGoodsAttachmentCodesSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        /// <summary>
        /// (nemelo by se pouzivat) Konstruktor <see cref="QIGoodsAttachmentCodesSQLFactory"/> tridy s danou konfiguraci.
        /// </summary>
        /// <param name="connectionString">Retezec s konfiguraci pro pripojeni k databazi.</param>
        public QIGoodsAttachmentCodesSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            // Columns come only from the entity's persistable property list; this factory sets no
            // key or insert-only rules of its own.
            base.initialize(_sqlTableName, QIGoodsAttachmentCodes.EntityProperties);
        }
    }
}
