/*
 * Resolves dotted property names such as "RecipientCountry.FullName" into values from the country
 * that an entity refers to. HasProperty only checks two things: that the prefix is Country.,
 * RecipientCountry. or CustomerCountry., and that the second segment is listed in
 * QICountry.EntityProperties. GetProperty uses the same prefix to choose which IC, U and name
 * fields of the entity to read. It finds the matching QICountry by key, or by name through
 * CompareCountry, and falls back first to ISOName and then to the entity's own country text. The
 * lazy singleton holds no state, and every working method is static.
 */
using System;
using System.Linq;

namespace FENDANIA.Portal.src
{
    public sealed class CountryPropertyMapperHelper
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the single instance the first time
        /// Instance is read.
        /// </summary>
        private static readonly Lazy<CountryPropertyMapperHelper> _lazyInstance = new Lazy<CountryPropertyMapperHelper>(() => new CountryPropertyMapperHelper());

        private CountryPropertyMapperHelper()
        {
        }

        public static CountryPropertyMapperHelper Instance
        {
            get
            {
                return _lazyInstance.Value;
            }
        }

        /// <summary>
        /// Работи за профили, които не са Customer
        /// </summary>
        public static bool HasProperty(string propertyName)
        {
            // StartsWith is case-sensitive here, so "country.ISOName" fails the prefix test, while
            // "Country.isoname" passes it and is then matched case-insensitively below.
            if ((propertyName.StartsWith("Country.")
                || propertyName.StartsWith("RecipientCountry."))
                || propertyName.StartsWith("CustomerCountry."))
            {
                // Only the segment after the first dot is used, so "Country.ISOName.Extra" is
                // checked as ISOName.
                string countryProperty = propertyName.Split('.')[1];
                if (QICountry.EntityProperties.Any((ep) => ep.ToLowerInvariant() == countryProperty.ToLowerInvariant()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Работи за профили, които не са Customer
        /// </summary>
        public static string GetProperty(string propertyName, IEntity entity)
        {
            if ((propertyName.StartsWith("Country.")
                || propertyName.StartsWith("RecipientCountry."))
                || propertyName.StartsWith("CustomerCountry."))
            {
                // An empty prefix maps "Country." to the CountryIC, CountryU and Country fields.
                // "Recipient" or "Customer" maps to fields such as RecipientCountryIC,
                // RecipientCountryU and RecipientCountry.
                string prefix = "";
                if (propertyName.StartsWith("RecipientCountry."))
                {
                    prefix = "Recipient";
                }
                else if (propertyName.StartsWith("CustomerCountry."))
                {
                    prefix = "Customer";
                }
                string countryProperty = propertyName.Split('.')[1];

                // The as casts yield null, and so 0, when a field is absent or boxed as a
                // different type, such as an int stored in CountryIC. That sends the lookup to the
                // name-based branch.
                long countryIC = (EntityHelper.GetEntityProperty(entity, prefix + "CountryIC") as long?).GetValueOrDefault();
                int countryU = (EntityHelper.GetEntityProperty(entity, prefix + "CountryU") as int?).GetValueOrDefault();
                string country = EntityHelper.GetEntityProperty(entity, prefix + "Country") as string;
                var countries = EntityHelper.GetEntities<QICountry>();
                // Both key parts must be non-zero for the key lookup; IC 12 with U 0 falls through
                // to matching by name.
                if (countryIC != 0 && countryU != 0)
                {
                    var qiCountry = countries.FirstOrDefault(c => c.IC == countryIC && c.U == countryU);
                    if (qiCountry != null)
                    {
                        // A requested property whose value is not a string gives null here and
                        // falls back to ISOName, then to the entity's own country text.
                        var value = qiCountry[countryProperty] as string;
                        if (value == null)
                        {
                            value = qiCountry["ISOName"] as string;
                            if (value == null)
                            {
                                return country;
                            }
                        }
                        return value;
                    }
                    return country;
                }
                else
                {
                    // With a null country text CompareCountry never matches, so the raw country
                    // value, null, is returned.
                    var qiCountry = countries.FirstOrDefault(c => CompareCountry(country, c));
                    if (qiCountry != null)
                    {
                        var value = qiCountry[countryProperty] as string;
                        if (value == null)
                        {
                            value = qiCountry["ISOName"] as string;
                            if (value == null)
                            {
                                return country;
                            }
                        }
                        return value;
                    }
                    return country;
                }
            }
            return null;
        }

        /// <summary>
        /// Both sides go through the same RemoveDiacritics and culture-sensitive ToLower, and null
        /// name fields compare as empty strings. A match on any one of ISOName, FullName, ShortName
        /// or UserName is enough.
        /// </summary>
        private static bool CompareCountry(string country, QICountry objectCountry)
        {
            if (country == null || objectCountry == null)
            {
                return false;
            }
            var countryText = TELVINIA.Utils.Tools.RemoveDiacritics(country).ToLower();
            return
                TELVINIA.Utils.Tools.RemoveDiacritics(objectCountry.ISOName ?? "").ToLower() == countryText
                || TELVINIA.Utils.Tools.RemoveDiacritics(objectCountry.FullName ?? "").ToLower() == countryText
                || TELVINIA.Utils.Tools.RemoveDiacritics(objectCountry.ShortName ?? "").ToLower() == countryText
                || TELVINIA.Utils.Tools.RemoveDiacritics(objectCountry.UserName ?? "").ToLower() == countryText
                ;
        }
    }
}
