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
        Recommended = -2,
        // A release price (shown as "no price" like the standard one); no code gives its number.
        Release = 7,
        // Names the shop uses: the goods' own basic and promotion price, the organization's fixed
        // and promotion price, and any (best) price.
        Basic = Goods,
        Standard = Goods,
        BasicPriceIncludingOrganizationPrice = Goods,
        Promotion = GoodsPromotion,
        PromotionPrice = GoodsPromotion,
        PromotionPriceIncludingOrganizationPrice = GoodsPromotion,
        RelatedOrganization = Partner,
        NotRelatedOrganization = PartnerPromotion,
        Any = Undefined,
        Sell = Undefined
    }
}
