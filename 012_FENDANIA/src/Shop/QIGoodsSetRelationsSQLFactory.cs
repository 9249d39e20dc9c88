/*
 * Supplies SQL access for the GoodsSetRelations table, which links a goods set to its items. Every
 * constructor ends in initialize, which sets a five-column composite key and binds the table and
 * QIGoodsSetRelations properties, while columnAllowsNull widens the base nullability rule with a
 * fixed column list.
 */
using System;
using System.Data.SqlClient;
using TELVINIA.Utils.Data;
using FENDANIA.Shop;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Obsahuje SQL příkazy pro tabulku QIGoodsSetRelations
    /// </summary>
    public class QIGoodsSetRelationsSQLFactory : FENDANIA.Portal.QIEntitySQLFactoryBase<QIGoodsSetRelations>
    {
        /// <summary>
        /// název tabulky
        /// </summary>
        private string _sqlTableName = "GoodsSetRelations";


        /// <summary>
        /// Optional relation settings reported as nullable on top of whatever the base factory
        /// allows.
        /// </summary>
        private static string[] _nullableColumns = new[] { "Required", "DefaultSelected", "DefaultGoodsVariantIC", "DefaultGoodsVariantU", "IndQuantity", "MinQuantity", "MaxQuantity", "SetItemGroupIC", "SetItemGroupU", "PriceAsPct", "ItemDisplayType", "AffectsSetPicture" };

        public QIGoodsSetRelationsSQLFactory()
            : base()
        {
            initialize();
        }

        public QIGoodsSetRelationsSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        public QIGoodsSetRelationsSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            // The key includes SetItemOrder, so the same goods item can sit in one set several
            // times at different positions.
            identityColumnName = "GoodsSetIC,GoodsSetU,GoodsItemIC,GoodsItemU,SetItemOrder";
            alwaysUseIdentityColumns = true;
            base.initialize(_sqlTableName, QIGoodsSetRelations.EntityProperties);
        }

        protected override bool columnAllowsNull(string columnName)
        {
            // Array.IndexOf compares exactly and case-sensitively, so "required" would not match
            // "Required" and falls through to the base rule.
            if (Array.IndexOf(_nullableColumns, columnName) > -1) return true;
            return base.columnAllowsNull(columnName);
        }


    }
}
