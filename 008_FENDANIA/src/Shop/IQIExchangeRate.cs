using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Interfejs koji određuje svojstva tipa objekta koji sadrži informacije o kursnoj listi.
    /// </summary>
    public interface IQIExchangeRate : IExchangeRate, IQIObjectBase, IQIObject
    {
        //Properties
        /// <summary>
        /// Dohvata/postavlja/ažurira tip kursne liste.
        /// </summary>
        short RateType { get; set; }

        /// <summary>
        /// Dohvata/postavlja/ažurira preciznost zaokruživanja nakon konverzije bez poreza.
        /// </summary>
        short RoundingPrecisionExclVAT { get; set; }

        /// <summary>
        /// Dohvata/postavlja/ažurira preciznost zaokruživanja nakon konverzije sa porezom.
        /// </summary>
        short RoundingPrecisionInclVAT { get; set; }

        /// <summary>
        /// Dohvata/postavlja/ažurira metod zaokruživanja posle konverzije.
        /// </summary>
        short RoundingMethod { get; set; }

        /// <summary>
        /// Dohata/postavlja/ažurira metod konvertovanja valute.
        /// </summary>
        short CalculationMethod { get; set; }
    }
}
