namespace FENDANIA.Shop
{
    /// <summary>
    /// Objednávky obchodu.
    /// </summary>
    public static class OrderController
    {
        /// <summary>
        /// Funkce portálu, jejíž práva (a licence) opravňují dokončit objednávku.
        /// </summary>
        public const string ORDER_COMPLETED_FNC = "OrderCompleted";
    }

    /// <summary>
    /// Nastavení eShop/UsePreferredPaymentShipmentMethod (bitová maska): u organizace se nabízí
    /// jen její upřednostněný způsob dopravy, platby, nebo obojí.
    /// </summary>
    [System.Flags]
    public enum UsePreferredPaymentShipment
    {
        None = 0,
        Shipment = 1,
        Payment = 2
    }
}
