using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Typy zboží QI (hodnota GoodsType zboží a položek jako int); základní typy jsou typy
    /// GoodsType, služby košíku (110–113) a objednávky (120–123) jsou služby síťové licence.
    /// </summary>
    public static class GoodsTypes
    {
        public const int Goods = (int)GoodsType.Normal;
        public const int Service = (int)GoodsType.Service;
        public const int Representative = (int)GoodsType.Representative;
        public const int GoodsSet = (int)GoodsType.Set;
        public const int Dynamic = 4;
        public const int Operation = 5;
        public const int Package = 6;
        public const int Discount = 7;
        public const int DiscountCoupon = 8;
        public const int GiftCertificate = 9;
        public const int VoucherShipment = 10;
        public const int WorkPlace_NetServices = (int)GoodsType.BasketServiceUserCount;
        public const int WorkPlace_Net = (int)GoodsType.BasketServiceYesNo;
        public const int WorkPlace_NetServices_Account = (int)GoodsType.BasketServiceByItemsPrice;
        public const int Order_NetServices = (int)GoodsType.OrderServiceUserCount;
        public const int Order_Net_WorkPlace = (int)GoodsType.OrderServiceYesNo;
        public const int Order_Services = (int)GoodsType.OrderServiceByItemsCount;
        public const int Order_NetServices_Account = (int)GoodsType.OrderServiceByItemsPrice;
    }

    /// <summary>
    /// Typy zboží z pohledu variant a sortimentu QI.
    /// </summary>
    public static class QIGoodsTypes
    {
        /// <summary>Varianta (člen) zastupitelského zboží.</summary>
        public const int Member = (int)GoodsType.Normal;
        /// <summary>Zastupitelské zboží s definovanými volitelnými variantami.</summary>
        public const int DefinedSelectableVariants = (int)GoodsType.Representative;
        /// <summary>Sortiment (sada zboží).</summary>
        public const int Assortment = (int)GoodsType.Set;
    }

    /// <summary>
    /// Typy zboží služeb a sad QI.
    /// </summary>
    public static class QIGoodsType
    {
        public const int BaseService = (int)GoodsType.Service;
        public const int GoodsSet = (int)GoodsType.Set;
        public const int ShipmentService = 11;
        public const int SupplierService = 12;
    }

    /// <summary>
    /// Konstanty zboží.
    /// </summary>
    public static class GoodsConstant
    {
        /// <summary>Hlavní (zastupitelské) zboží s variantami.</summary>
        public const int GOODS_TYPE_MAIN = (int)GoodsType.Representative;
    }

    /// <summary>
    /// Stav prodeje zboží (SalesStatus).
    /// </summary>
    public static class SalesStatus
    {
        public const int ForSale = 0;
        /// <summary>Výprodej: lze koupit jen do výše zásoby.</summary>
        public const int SellOut = 1;
        /// <summary>Už se nenakupuje, doprodává se ze skladu.</summary>
        public const int NotForSale = 2;
    }

    /// <summary>
    /// Stav platby objednávky v QI (sloupec PaymentStatus objednávky, viz PaymentStatus).
    /// </summary>
    public static class PaymentStatuses
    {
        public const int NotPayed = (int)FENDANIA.Portal.Payments.PaymentStatus.Unknown;
        public const int Payed = (int)FENDANIA.Portal.Payments.PaymentStatus.Completed;
        public const int Completed = (int)FENDANIA.Portal.Payments.PaymentStatus.Completed;
        public const int Refunded = (int)FENDANIA.Portal.Payments.PaymentStatus.Refunded;
        /// <summary>Platbu nelze provést (zrušena).</summary>
        public const int NotAllowed = (int)FENDANIA.Portal.Payments.PaymentStatus.Cancelled;
    }

    /// <summary>
    /// Stavy zpracování (ProcessStatus) a stavy (OrderStatus) objednávky.
    /// </summary>
    public static class OrderStatuses
    {
        /// <summary>ProcessStatus: nová objednávka k odeslání do QI.</summary>
        public const int JustAdded = 0;
        /// <summary>ProcessStatus: objednávku právě zpracovává synchronizace.</summary>
        public const int PaymentProcessInProgress = 1;
        /// <summary>OrderStatus: objednávka nepřijatá (čeká na platbu).</summary>
        public const int NotAccepted = -1;
        /// <summary>OrderStatus: zrušená uživatelem.</summary>
        public const int CancelledByUser = -99;
    }

    /// <summary>
    /// ProcessStatus objednávky: 0 k odeslání, 2 odeslaná (dokončená).
    /// </summary>
    public static class ProcessStatuses
    {
        public const int Registered = 0;
        public const int Completed = 2;
    }

    /// <summary>
    /// Stav dokončené synchronizace (ISyncStatusChangedEvent.ProcessStatus).
    /// </summary>
    public static class SyncProcessStatuses
    {
        public const int Synchronized = ProcessStatus.Finished;
    }

    /// <summary>
    /// Hodnoty IUser.Active z pohledu obchodu.
    /// </summary>
    public static class UserActiveStates
    {
        public const int Inactive = (int)UsersActive.NotActive;
        /// <summary>Registrace nepotvrzená, přihlášení povoleno.</summary>
        public const int RegLoginAllowed = (int)UsersActive.NotActiveTmp;
    }

    /// <summary>
    /// Způsob přihlášení uživatele (IUser.LoginType).
    /// </summary>
    public static class LoginTypeEnum
    {
        public const int AnonymousWithoutLogin = (int)LoginType.Anonymous;
        public const int Certificate = 3;
    }

    /// <summary>
    /// Způsob zaokrouhlení převedené ceny (QIExchangeRate.RoundingMethod).
    /// </summary>
    public enum QIRoundingMethods
    {
        Math = 0,
        Hi = 1,
        Lo = 2
    }

    /// <summary>
    /// Způsob převodu kurzem (QIExchangeRate.CalculationMethod): násobení, nebo dělení kurzem.
    /// </summary>
    public enum ExchangeRateCalculationMethods
    {
        Multiplication = 0,
        Division = 1
    }

    /// <summary>
    /// Datový typ hodnoty atributu QI.
    /// </summary>
    public enum QIDAInstanceTypes
    {
        String = 0,
        Integer = 1,
        LongInteger = 2,
        Float = 3
    }

    /// <summary>
    /// Kategorie výjimek, které si portál pamatuje pro uživatele.
    /// </summary>
    public static class PortalExceptionCategories
    {
        public const string OrderException = "OrderException";
    }

    /// <summary>
    /// Druh uzlu stromu kategorií: skupina s podskupinami, nebo list.
    /// </summary>
    public enum FieldNodeType
    {
        Item = 0,
        Folder = 1
    }
}

namespace FENDANIA.Shop.Shared.FilterGoods
{
    /// <summary>
    /// Typ parametru zboží (QIParam.ParamType); číselný je typ 0 (jen ten mění rozsah hodnot filtru).
    /// </summary>
    public enum ParameterType
    {
        Number = 0,
        Existence = 1,
        Reference = 2,
        Text = 3
    }

    /// <summary>
    /// Výběr hodnot parametru ve filtru: jedna, více, rozsah, existence.
    /// </summary>
    public enum ValuesSelectionType
    {
        OnlyOne = 0,
        Multiple = 1,
        Range = 2,
        // 3: a single "yes" checkbox (the value exists), as the portal's filter controller reads it
        Exists = 3,
        // the lowest price only; no code numbers it, so a number of its own
        MinUp = 4
    }
}
