/*
 * Maps QIGoodsOrganizationPrice entities to the GoodsOrganizationPrices table through the shared
 * factory base. Each constructor calls initialize, which gives the base the table name and the
 * entity's property list and turns paging off. The two mapping overrides rename the price
 * properties to their table columns in both directions.
 */
using System;
using System.Data;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
  public class QIGoodsOrganizationPriceSQLFactory : EntitySQLFactoryBase<QIGoodsOrganizationPrice>
  {
    #region Constants ------------------------------------------------------

    private readonly string _sqlTableName = "GoodsOrganizationPrices";
    #endregion Constants ---------------------------------------------------

    #region Constructors ---------------------------------------------------

    public QIGoodsOrganizationPriceSQLFactory()
      : base()
    {
      initialize();
    }

    public QIGoodsOrganizationPriceSQLFactory(IDbConnection connection)
      : base(connection)
    {
      initialize();
    }

    public QIGoodsOrganizationPriceSQLFactory(string connectionString)
      : base(connectionString)
    {
      initialize();
    }

    #endregion Constructors ------------------------------------------------

    #region Private methods ------------------------------------------------

    private void initialize()
    {
      // The column list comes from QIGoodsOrganizationPrice.EntityProperties, so it follows that
      // class's added properties and its removal of GoodsID.
      base.initialize(_sqlTableName, QIGoodsOrganizationPrice.EntityProperties);
      pagingSupported = false;
    }

    protected override string mapEntityToFactoryProperty(string entityPropertyName)
    {
      // PriceExclVAT and PriceInclVAT are stored as OrgPriceExclVAT and OrgPriceInclVAT; every
      // other name goes to the base mapping.
      if ("PriceExclVAT".Equals(entityPropertyName))
        return "OrgPriceExclVAT";
      else if ("PriceInclVAT".Equals(entityPropertyName))
        return "OrgPriceInclVAT";
      return base.mapEntityToFactoryProperty(entityPropertyName);
    }

    protected override string mapFactoryToEntityProperty(string sqlName)
    {
      // Inverse of mapEntityToFactoryProperty; the two must stay in step so a column read back
      // maps to the property it was written from.
      if ("OrgPriceExclVAT".Equals(sqlName))
        return "PriceExclVAT";
      else if ("OrgPriceInclVAT".Equals(sqlName))
        return "PriceInclVAT";
      return base.mapFactoryToEntityProperty(sqlName);
    }
    #endregion Private methods ---------------------------------------------
  }
}
