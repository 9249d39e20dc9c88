/*
 * Holds one resolved price for goods: the prices without and with VAT, the VAT rate, the price
 * type and an optional quantity band. Constructors build it from raw values, from a stored
 * organization price, from a basket item or from another instance, and unset fields keep the
 * decimal default of zero. Its setters are public, and the price provider changes the prices and
 * type in place while choosing the final price.
 */
namespace FENDANIA.Shop
{
  public class GoodsPriceInfo
  {
    #region Constructors

    /// <summary>
    /// Leaves the price type Undefined and both quantity bounds at zero.
    /// </summary>
    public GoodsPriceInfo(decimal priceExclVAT, decimal priceInclVAT, decimal VATPct)
      : this(priceExclVAT, priceInclVAT, VATPct, PriceType.Undefined)
    {
    }

    public GoodsPriceInfo(decimal priceExclVAT, decimal priceInclVAT, decimal VATPct, PriceType priceType)
    {
      PriceExclVAT = priceExclVAT;
      PriceInclVAT = priceInclVAT;
      this.VATPct = VATPct;
      PriceType = priceType;
    }

    public GoodsPriceInfo(decimal priceExclVAT, decimal priceInclVAT, decimal VATPct, PriceType priceType, decimal quantityFrom, decimal quantityTo)
      : this(priceExclVAT, priceInclVAT, VATPct, priceType)
    {
      QuantityFrom = quantityFrom;
      QuantityTo = quantityTo;
    }

    /// <summary>
    /// Takes the prices, type and quantity band from the stored price record, but the VAT rate must
    /// be passed in because the record does not carry one; the integer type is cast straight to
    /// PriceType.
    /// </summary>
    public GoodsPriceInfo(IGoodsOrganizationPrice priceItem, decimal VATPct)
      : this(priceItem.PriceExclVAT, priceItem.PriceInclVAT, VATPct, (PriceType)priceItem.PriceType, priceItem.QuantityFrom, priceItem.QuantityTo)
    {
    }

    public GoodsPriceInfo(GoodsPriceInfo originalGoodsPriceInfo)
    {
      PriceExclVAT = originalGoodsPriceInfo.PriceExclVAT;
      PriceInclVAT = originalGoodsPriceInfo.PriceInclVAT;
      PriceType = originalGoodsPriceInfo.PriceType;
      QuantityFrom = originalGoodsPriceInfo.QuantityFrom;
      QuantityTo = originalGoodsPriceInfo.QuantityTo;
      VATPct = originalGoodsPriceInfo.VATPct;
    }

    /// <summary>
    /// Keeps the basket item's prices and VAT rate but not its type or quantity band, so those stay
    /// Undefined and zero.
    /// </summary>
    public GoodsPriceInfo(IBasketItem basketItem)
      : this(basketItem.PriceExclVAT, basketItem.PriceInclVAT, basketItem.VATPct, PriceType.Undefined)
    {
    }

    #endregion

    /// <summary>
    /// Returns a separate copy, so the provider can change the result without touching the source.
    /// </summary>
    public GoodsPriceInfo Clone()
    {
      return new GoodsPriceInfo(this);
    }

    #region Properties

    public decimal PriceExclVAT { get; set; }
    public decimal PriceInclVAT { get; set; }
    public PriceType PriceType { get; set; }
    public decimal QuantityFrom { get; set; }
    public decimal QuantityTo { get; set; }
    public decimal VATPct { get; set; }

    #endregion
  }
}
