namespace FENDANIA.Shop
{
    /// <summary>
    /// Which exchange rate applies; Dual covers both.
    /// </summary>
    public enum ExchangeRateTypes
    {
        Accounting = 0,
        Business = 1,
        Dual = 2,
        // Types the shop names whose numbers no code gives: numbers of their own (Unknown: no type).
        Date = 3,
        DefaultForCurrency = 4,
        Unknown = -1,
        // Name the shop uses where it asks for the "DUAL" rate (GetRate turns any type into Dual for it).
        DateAccess = Dual,
        // The type the shop converts prices with when the caller names none: the business (sales) rate.
        Default = Business
    }
}
