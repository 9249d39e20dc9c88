using System;
using System.Collections.Generic;
using FENDANIA.Portal;
using TELVINIA.Utils.Data;

namespace FENDANIA.Shop
{
  /// <summary>
  /// Implements the entity 'GoodsOrganizationPrice'.
  /// </summary>
  public class QIGoodsOrganizationPrice : GoodsOrganizationPrice, IQIGoodsOrganizationPrice
  {
    #region Constants ------------------------------------------------------

    new public static string[] EntityProperties
    {
      get
      {
        // The list is built once on first read and reused after that; two threads arriving here
        // together may each build it, but they produce the same contents.
        if (_propCache == null)
        {
          // Starts from the base entity's property list so the derived entity keeps every
          // inherited property and adds its own on top.
          List<string> props = new List<string>(GoodsOrganizationPrice.EntityProperties);
          props.AddRange(new string[] { "GoodsIC", "GoodsU", "PriceType", "OrganizationIC", "OrganizationU" });
          // The goods reference is exposed as the GoodsIC/GoodsU pair, so the single GoodsID
          // property is dropped from the list.
          props.Remove("GoodsID");
          _propCache = props.ToArray();
        }
        return _propCache;
      }
    }

    private static string[] _propCache = null;

    private readonly Guid _objectUID = new Guid("{3295CC80-F574-4895-9613-4A18F02C0539}");

    #endregion Constants ---------------------------------------------------

    #region Constructors ---------------------------------------------------

    /// <summary>
    /// Registers the common FENDANIA properties first and then the entity's own, so the property
    /// list exists before any getter is used.
    /// </summary>
    public QIGoodsOrganizationPrice()
    {
      initialize();
    }

    #endregion Constructors ------------------------------------------------

    #region Public methods -------------------------------------------------

    #endregion Public methods ----------------------------------------------

    #region Public properties ----------------------------------------------

    /// <summary>
    /// Read-only; the value is only set through the property bag when a row is loaded.
    /// </summary>
    public long GoodsIC
    {
      get { return GetPropertyWithNoCheck<long>("GoodsIC"); }
    }

    public int GoodsU
    {
      get { return GetPropertyWithNoCheck<int>("GoodsU"); }
    }

    /// <summary>
    /// The 'organization' item for which the price is valid.
    /// </summary>
    public long OrganizationIC
    {
      get { return GetPropertyWithNoCheck<long>("OrganizationIC"); }
    }
    /// <summary>
    /// The 'organization' item for which the price is valid.
    /// </summary>
    public int OrganizationU
    {
      get { return GetPropertyWithNoCheck<int>("OrganizationU"); }
    }

    /// <summary>
    /// Creates a new instance of this derived type, so a clone keeps the extra FENDANIA properties
    /// and the ObjectUID.
    /// </summary>
    public override object Clone()
    {
      QIGoodsOrganizationPrice entity = new QIGoodsOrganizationPrice();
      CloneTo(entity);
      return entity;
    }

    /// <summary>
    ///  Returns the unique id of the entity.
    /// </summary>
    public override Guid ObjectUID
    {
      get { return _objectUID; }
    }

    #endregion Public properties -------------------------------------------

    #region Private methods ------------------------------------------------

    private void initialize()
    {
      //Adding properties defined by the base QIObject class.
      this.propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
      this.propertiesList.AddRange(EntityProperties);
    }

    #endregion Private methods ---------------------------------------------
  }
}
