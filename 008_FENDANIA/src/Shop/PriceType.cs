namespace FENDANIA.Shop
{
    /// <summary>
    /// Kinds of price. The numbers are not a continuous range, and two of them are negative.
    /// </summary>
    public enum PriceType
    {
        Undefined = 0,
        PartnerPromotion = 1,
        Partner = 2,
        GoodsPromotion = 3,
        Dealer = 4,
        Quantity = 5,
        Goods = 6,
        CalculatedSetPrice = 95,
        Percentage = 98,
        External = -1,
        Recommended = -2
    }
}
