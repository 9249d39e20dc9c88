namespace FENDANIA.Shop
{
    /// <summary>
    /// Numeric values are stored as ints, so renumbering an existing member changes the meaning of
    /// already stored goods. Service kinds sit in decade blocks: goods-level 100s, basket-level
    /// 110s, order-level 120s.
    /// </summary>
    public enum GoodsType : int
    {
        Normal = 0,
        Service = 1,
        Representative = 2,
        Set = 3,
        GoodsServiceUserCount = 100,
        GoodsServiceYesNo = 101,
        GoodsServiceByItemsCount = 102,
        GoodsServiceByItemsPrice = 103,
        BasketServiceUserCount = 110,
        BasketServiceYesNo = 111,
        BasketServiceByItemsCount = 112,
        BasketServiceByItemsPrice = 113,
        OrderServiceUserCount = 120,
        OrderServiceYesNo = 121,
        OrderServiceByItemsCount = 122,
        OrderServiceByItemsPrice = 123,

        // Kinds the shop names whose numbers no code gives: numbers of their own, kept in the order the
        // callers compare them in (every type from NonstandardGoods up skips the stock check; the basket
        // services lie between BasketService and BasketDependentServiceWithQuantity).
        GoodsSetWithVariantGroups = 4,
        NonstandardGoods = 5,
        ExactlyOnceService = 6,
        PeriodicService = 7,
        MultiComponent = 8,
        BasketIndependentService = 114,
        BasketIndependentServiceWithQuantity = 115,
        BasketIndependentServiceVariant = 116,
        BasketIndependentServiceVariantWithQuantity = 117,
        BasketDependentServiceVariantWithQuantity = 118,
        BasketDependentServiceWithQuantity = 119,

        // Other names the shop uses for the types above.
        Goods = Normal, Physical = Normal, Material = Normal,
        GoodsSet = Set,
        // A set goods wraps its component lines in the basket (its line is the parent, priced from the
        // lines beneath it: QIBasketItem, "bundle product (GoodsType 3)").
        GoodsWrapper = Set,
        // Bounds of the service blocks, as the shop compares them (>=, <=): goods-level (item) services,
        // basket-level and order-level services; ServiceRelated..OrderRelated_ServiceBilling spans all of them.
        ServiceRelated = GoodsServiceUserCount,
        ServiceRelated_ServiceFree = GoodsServiceUserCount, ServiceRelated_ServiceBilling = GoodsServiceByItemsPrice,
        BasketService = BasketServiceUserCount,
        OrderRelated_ServiceFree = OrderServiceUserCount, OrderRelated_ServiceBilling = OrderServiceByItemsPrice,
    }
}
