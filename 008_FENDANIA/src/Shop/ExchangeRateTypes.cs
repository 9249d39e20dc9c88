namespace FENDANIA.Shop
{
    /// <summary>
    /// Which exchange rate applies; Dual covers both.
    /// </summary>
    public enum ExchangeRateTypes
    {
        Accounting = 0,
        Business = 1,
        Dual = 2
    }
}
