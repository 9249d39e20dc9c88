namespace FENDANIA.Shop
{
    /// <summary>
    /// Exchange rate controller that also selects rates by rate type.
    /// </summary>
    public interface IQIExchangeRatesController : IExchangeRatesController
    {
        /// <summary>
        /// Dohvata listu svih kontrolisanih kurseva.
        /// </summary>
        new IQIExchangeRate[] AllRates { get; }

        /// <summary>
        /// Funkcija dohvata kurs izmedju navedenih valuta.
        /// </summary>
        /// <param name="initialCurrency">ICU polazne valute.</param>
        /// <param name="targetCurrency">ICU valute u koju se koverzija vrsi.</param>
        /// <param name="rateType">Tip kursa.</param>
        IQIExchangeRate GetRate(string initialCurrency, string targetCurrency, ExchangeRateTypes rateType);

        /// <summary>
        /// Funkcija dohvata sve moguće konverzione odnose za navedenu polaznu valutu.
        /// </summary>
        /// <param name="initialCurrency">ICU polazne valute.</param>
        new IQIExchangeRate[] GetAllTargetRates(string initialCurrency);

        /// <summary>
        /// Funkcija dohvata sve moguće konverzione odnose za navedenu polaznu valutu.
        /// </summary>
        /// <param name="initialCurrency">ICU polazne valute.</param>
        /// <param name="rateType">Tip kursa.</param>
        IQIExchangeRate[] GetAllTargetRates(string initialCurrency, ExchangeRateTypes rateType);

        /// <summary>
        /// Funkcija vraca konverzioni odnos izmedju navedenih valuta.
        /// </summary>
        /// <param name="value">Vrednost koju je potrebno konvertovati.</param>
        /// <param name="initialCurrency">Polazna valuta.</param>
        /// <param name="targetCurrency">Valuta u koju je potrebno konvertovati.</param>
        /// <param name="rateType">Tip kursa.</param>
        /// <param name="convertedValue">Konvertovana vrednost.</param>
        /// <returns>Funkcija vraca true ukoliko je konverzija uspesno izvrsena ili false ako nije bilo moguce objaviti konverziju.</returns>
        bool ConvertValue(decimal value, string initialCurrency, string targetCurrency, ExchangeRateTypes rateType, out decimal convertedValue);
    }
}
