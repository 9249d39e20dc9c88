namespace FENDANIA.Shop
{
    /// <summary>
    /// Access to the exchange rate list and conversion of values between currencies.
    /// </summary>
    public interface IExchangeRatesController
    {
        //Properties
        IExchangeRate[] AllRates { get; }

        //Functions
        IExchangeRate GetRate(string initialCurrency, string targetCurrency);
        /// <summary>
        /// All rates that start from the given currency.
        /// </summary>
        IExchangeRate[] GetAllTargetRates(string initialCurrency);
        /// <summary>
        /// Funkcija vraca konverzioni odnos izmedju navedenih valuta.
        /// </summary>
        /// <param name="value">Vrednost koju je potrebno konvertovati.</param>
        /// <param name="initialCurrency">Polazna valuta.</param>
        /// <param name="targetCurrency">Valuta u koju je potrebno konvertovati.</param>
        /// <param name="convertedValue">Konvertovana vrednost.</param>
        /// <returns>Funkcija vraca true ukoliko je konverzija uspesno izvrsena ili false ako nije bilo moguce objaviti konverziju.</returns>
        bool ConvertValue(decimal value, string initialCurrency, string targetCurrency, out decimal convertedValue);

        /// <summary>
        /// Funkcija vrši nasilno osvežavanje kursne liste.
        /// </summary>
        void Refresh();
    }
}
