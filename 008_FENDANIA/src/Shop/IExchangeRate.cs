/*
 * Rate between two named currencies, quoted for a number of target-currency units.
 */
namespace FENDANIA.Shop
{
    public interface IExchangeRate
    {
        string InitialCurrency { get; set; }
        string TargetCurrency { get; set; }
        decimal ExchangeRate { get; set; }
        int NumberTargetCurrUnits { get; set; }
    }
}
