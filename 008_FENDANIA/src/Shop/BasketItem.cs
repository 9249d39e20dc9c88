using System;
using System.Data.SqlClient;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
  /// <summary>
  /// Represents a basket item in Quality Portal shop.
  /// </summary>
  public class BasketItem : EntityBase, IBasketItem
  {
    /// <summary>
    /// Names of every persisted property; each constructor copies them into propertiesList, so a
    /// name left out here is not treated as an entity property.
    /// </summary>
    public static new string[] EntityProperties
    {
        get
        {
            // A new array is built on each read, so callers may change the result without
            // affecting other instances.
            string[] keys = {
                "InternalID",
                "SessionID",
                "UserID",
                "GoodsID",
                "Quantity",
                "PriceExclVAT",
                "PriceInclVAT",
                "VATPct",
                "ItemNote",
                "ParentInternalID"
            };
            return keys;
        }
    }
    #region Constructors

    /// <summary>
    /// Fixed class identifier returned by ObjectUID; every BasketItem shares it, so it must not
    /// change for stored items to keep their identity.
    /// </summary>
    private readonly Guid _objectUID = new Guid("{A72DB49A-28A8-498e-9DF2-E455777D1E62}");
    private ushort _objectMajorVersion = 1;
    private ushort _objectMinorVersion = 0;
    /// <summary>
    /// Initializes a new instance of the <see cref="BasketItem" /> class.
    /// </summary>
    public BasketItem()      
    {
      // Registers the property names before any value is stored.
      initialize();
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="BasketItem" /> class.
    /// </summary>
    /// <param name="GoodsID">The goods ID.</param>
    /// <param name="quantity">The quantity.</param>
    /// <param name="price">The price.</param>
    /// <param name="priceInclVAT">Price incl. VAT</param>
    /// <param name="VATPct">VAT percentage.</param>
    /// <param name="itemNote">Note of the item.</param>
    public BasketItem(object GoodsID, decimal quantity, decimal price, decimal priceInclVAT, decimal VATPct, string itemNote)
    {
      initialize();
      // Dictionary Add throws on a duplicate key, so each key is added once and only after
      // initialize.
      _values.Add("GoodsID", GoodsID);
      _values.Add("Quantity", quantity);
      _values.Add("PriceExclVAT", price);
      _values.Add("PriceInclVAT", priceInclVAT);
      _values.Add("VATPct", VATPct);
      _values.Add("ItemNote", itemNote);
      // Marks the supplied values as changed so they are written out on save.
      this.AddModifiedProperties("GoodsID", "Quantity", "PriceExclVAT", "PriceInclVAT", "VATPct", "ItemNote");
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="BasketItem" /> class.
    /// </summary>
    /// <param name="sessionId">The session id.</param>
    /// <param name="GoodsID">The goods ID.</param>
    /// <param name="quantity">The quantity.</param>
    /// <param name="price">The price.</param>
    /// <param name="priceInclVAT">Price incl. VAT</param>
    /// <param name="VATPct">VAT percentage.</param>
    /// <param name="itemNote">Note of the item.</param>
    public BasketItem(object sessionId, object GoodsID, decimal quantity, decimal price, decimal priceInclVAT, decimal VATPct, string itemNote)
    {
      initialize();
      // Same as the constructor without a session, with SessionID also stored and marked as
      // changed.
      _values.Add("SessionID", sessionId);
      _values.Add("GoodsID", GoodsID);
      _values.Add("Quantity", quantity);
      _values.Add("PriceExclVAT", price);
      _values.Add("PriceInclVAT", priceInclVAT);
      _values.Add("VATPct", VATPct);
      _values.Add("ItemNote", itemNote);
      this.AddModifiedProperties("SessionID", "GoodsID", "Quantity", "PriceExclVAT", "PriceInclVAT", "VATPct", "ItemNote");
    }

    /// <summary>
    /// Private method for initializing member variables of the object.
    /// </summary>
    private void initialize()
    {
      propertiesList.AddRange(EntityProperties);
    }

    /// <summary>
    /// Gets the unique identifier of the entity's class.
    /// </summary>
    /// <value>The unique identifier of the entity's class.</value>
    public override Guid ObjectUID { get { return _objectUID; } }
    /// <summary>
    /// Gets the major version number of the entity's class.
    /// </summary>
    /// <value>The major version number of the entity's class.</value>
    public override ushort ObjectMajorVersion { get { return _objectMajorVersion; } }
    /// <summary>
    /// Gets the minor version number of the entity's class.
    /// </summary>
    /// <value>The minor version number of the entity's class.</value>
    public override ushort ObjectMinorVersion { get { return _objectMinorVersion; } }
    #endregion

    #region Entity properties
    public object GoodsID { get { return GetPropertyWithNoCheck<object>("GoodsID"); } }

    /// <summary>
    /// Holds the loaded goods; null means not yet loaded.
    /// </summary>
    protected IGoods cachedGoods = null;
    
    /// <summary>
    /// Loaded on first read through EntityHelper by GoodsID and reused afterwards; assigning a
    /// value replaces the cached goods without changing GoodsID.
    /// </summary>
    public virtual IGoods Goods
    {
        get
        {
            // A lookup that returns null leaves the cache empty, so the next read tries again.
            if (cachedGoods == null)
                cachedGoods = EntityHelper.GetEntityById<IGoods>(this.GoodsID);

            return cachedGoods;
        }

        set
        { cachedGoods = value; }
    }
    
    public object UserID { get { return GetPropertyWithNoCheck<object>("UserID"); } }
    public decimal Quantity { get { return GetPropertyWithNoCheck<decimal>("Quantity"); } set { SetPropertyWithNoCheck("Quantity", value); } }
    public decimal PriceExclVAT { get { return GetPropertyWithNoCheck<decimal>("PriceExclVAT"); } set { SetPropertyWithNoCheck("PriceExclVAT", value); } }
    public decimal PriceInclVAT { get { return GetPropertyWithNoCheck<decimal>("PriceInclVAT"); } set { SetPropertyWithNoCheck("PriceInclVAT", value); } }
    public decimal VATPct { get { return GetPropertyWithNoCheck<decimal>("VATPct"); } set { SetPropertyWithNoCheck("VATPct", value); } }
    public string ItemNote { get { return GetPropertyWithNoCheck<string>("ItemNote"); } set { SetPropertyWithNoCheck("ItemNote", value); } }
    public object ParentInternalID { get { return GetPropertyWithNoCheck<object>("ParentInternalID"); } }
    #endregion
    /// <summary>
    /// Returns true if compared object is equal to this one. Only InternalID is compared.
    /// </summary>
    /// <param name="entity">Compared object.</param>
    /// <returns>True on equality, false otherwise.</returns>
    public override bool Equals(IEntity entity)
    {
      // Two items are equal when their InternalID matches, even if quantity, prices or note
      // differ.
      return InternalIDEquals(entity);
    }

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>A new object that is a copy of this instance.</returns>
    public override object Clone()
    {
        // Uses the parameterless constructor so the copy has its property list set up before
        // CloneTo fills it.
        BasketItem item = new BasketItem();
        this.CloneTo(item);
        return item;
    }
  }
}
