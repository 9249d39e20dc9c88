/*
 * Maps QIGoodsOrganizationPrice entities to the GoodsOrganizationPrices_Import table, with the
 * same property list and price column renaming as QIGoodsOrganizationPriceSQLFactory. It differs
 * in marking the factory insert-only, which initialize does before the base is given the table
 * name and columns, and in leaving paging at the base default.
 */
using System;
using System.Data;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
  public class QIGoodsOrganizationPriceSQLFactory_Import : EntitySQLFactoryBase<QIGoodsOrganizationPrice>
  {
    #region Constants ------------------------------------------------------

    private readonly string _sqlTableName = "GoodsOrganizationPrices_Import";
    #endregion Constants ---------------------------------------------------

    #region Constructors ---------------------------------------------------

    public QIGoodsOrganizationPriceSQLFactory_Import()
      : base()
    {
      initialize();
    }

    public QIGoodsOrganizationPriceSQLFactory_Import(IDbConnection connection)
      : base(connection)
    {
      initialize();
    }

    public QIGoodsOrganizationPriceSQLFactory_Import(string connectionString)
      : base(connectionString)
    {
      initialize();
    }

    #endregion Constructors ------------------------------------------------

    #region Private methods ------------------------------------------------

    private void initialize()
    {
      // The insert-only flag is set before base.initialize runs; keep that order if more setup is
      // added here.
      insertOnly = true;
      base.initialize(_sqlTableName, QIGoodsOrganizationPrice.EntityProperties);
    }

    protected override string mapEntityToFactoryProperty(string entityPropertyName)
    {
      // Same renaming as the main organization price factory: the two price properties map to the
      // OrgPriceExclVAT and OrgPriceInclVAT columns.
      if ("PriceExclVAT".Equals(entityPropertyName))
        return "OrgPriceExclVAT";
      else if ("PriceInclVAT".Equals(entityPropertyName))
        return "OrgPriceInclVAT";
      return base.mapEntityToFactoryProperty(entityPropertyName);
    }

    protected override string mapFactoryToEntityProperty(string sqlName)
    {
      // Reverse mapping; it must mirror mapEntityToFactoryProperty above so a price read back
      // lands on the same property.
      if ("OrgPriceExclVAT".Equals(sqlName))
        return "PriceExclVAT";
      else if ("OrgPriceInclVAT".Equals(sqlName))
        return "PriceInclVAT";
      return base.mapFactoryToEntityProperty(sqlName);
    }
    #endregion Private methods ---------------------------------------------


  }
}
