/*
 * Represents a price agreed for one goods item, quantity band and price type, stored as a
 * property-bag entity whose typed getters read named properties from the base class. The
 * constructor registers the entity's property names, and the fixed identifier and version describe
 * the entity type to the entity layer. Equality compares business values rather than identity, and
 * cloning copies the properties into a fresh instance.
 */
using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
  public class GoodsOrganizationPrice : EntityBase, IGoodsOrganizationPrice
  {
    #region Constructors and Fields

    public GoodsOrganizationPrice()
    {
      initialize();
    }

    /// <summary>
    /// A new array is built on each read, so callers cannot change the registered list through it.
    /// </summary>
    public static string[] EntityProperties
    {
      get
      {
        return new string[] { "InternalID",
                              "GoodsID",
                              "QuantityFrom",
                              "QuantityTo",
                              "PriceExclVAT",
                              "PriceInclVAT"
        };
      }
    }

    /// <summary>
    /// The fixed identifier of this entity type, the same for every instance, returned by
    /// ObjectUID.
    /// </summary>
    private readonly Guid _objectUID = new Guid("{8968C32B-95A6-4977-AAEA-DD1B227CA0D1}");
    private ushort _objectMajorVersion = 1;
    private ushort _objectMinorVersion = 0;

    /// <summary>
    /// Registers the property names with the base class so they can be read by name through the
    /// getters below.
    /// </summary>
    private void initialize()
    {
      propertiesList.AddRange(EntityProperties);
    }

    #endregion

    public override Guid ObjectUID
    {
      get { return _objectUID; }
    }

    public override ushort ObjectMajorVersion
    {
      get { return _objectMajorVersion; }
    }

    public override ushort ObjectMinorVersion
    {
      get { return _objectMinorVersion; }
    }

    /// <summary>
    /// Typed as object because the goods key is compared with object.Equals here and with Equals in
    /// the price provider, not as a specific type.
    /// </summary>
    public object GoodsID
    {
      get { return GetPropertyWithNoCheck<object>("GoodsID"); }
    }

    public decimal QuantityFrom
    {
      get { return GetPropertyWithNoCheck<decimal>("QuantityFrom"); }
    }

    public decimal QuantityTo
    {
      get { return GetPropertyWithNoCheck<decimal>("QuantityTo"); }
    }

    public decimal PriceExclVAT
    {
      get { return GetPropertyWithNoCheck<decimal>("PriceExclVAT"); }
    }

    public decimal PriceInclVAT
    {
      get { return GetPropertyWithNoCheck<decimal>("PriceInclVAT"); }
    }

    public int PriceType
    {
      get { return GetPropertyWithNoCheck<int>("PriceType"); }
    }

    /// <summary>
    /// Two prices are equal when goods, quantity band, both prices and price type all match;
    /// InternalID is not compared, so separately stored records with the same values count as
    /// equal. Anything that is not an IGoodsOrganizationPrice gives false.
    /// </summary>
    public override bool Equals(IEntity entity)
    {
      IGoodsOrganizationPrice egoodsOrganizationPrice = entity as IGoodsOrganizationPrice;
      if (egoodsOrganizationPrice == null) return false;
      return object.Equals(GoodsID, egoodsOrganizationPrice.GoodsID) &&
                QuantityFrom == egoodsOrganizationPrice.QuantityFrom &&
                QuantityTo == egoodsOrganizationPrice.QuantityTo &&
                PriceExclVAT == egoodsOrganizationPrice.PriceExclVAT &&
                PriceInclVAT == egoodsOrganizationPrice.PriceInclVAT &&
                PriceType == egoodsOrganizationPrice.PriceType;
    }

    /// <summary>
    /// Copies the property values through the base CloneTo into a new instance built by the
    /// parameterless constructor, so its property list is registered before the copy.
    /// </summary>
    public override object Clone()
    {
      GoodsOrganizationPrice result = new GoodsOrganizationPrice();
      CloneTo(result);
      return result;
    }
  }
}
