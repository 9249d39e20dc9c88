/*
 * Turns a user's country, or an order recipient's country, into a small JSON object and registers
 * it as a document-ready script that assigns QIPortalAPI.userCountry or
 * QIPortalAPI.userRecipientCountry in the page. Each inject method looks the country up by its
 * IC/U pair when both are nonzero, and otherwise by its name, compared without diacritics and case
 * against four name fields. A match yields CodeA2, a display name chosen by the attribute
 * argument, and an input value "IC_U_0". No match echoes the raw text in all three fields, with
 * type suffix 1 after a failed IC/U lookup or 2 after a failed name lookup. All the work is
 * static.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Web;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Class for injector if user has country set in account or in company
    /// </summary>
    public sealed class AddressAutocompleteCountryDataInclude
    {
        /// <summary>
        /// Lazy builds the single instance on first read of Instance; the class holds no instance
        /// state, so the instance carries nothing the static methods use.
        /// </summary>
        private static readonly Lazy<AddressAutocompleteCountryDataInclude> LazyInstance = new Lazy<AddressAutocompleteCountryDataInclude>(() => new AddressAutocompleteCountryDataInclude());

        private AddressAutocompleteCountryDataInclude()
        {
        }

        public static AddressAutocompleteCountryDataInclude Instance => LazyInstance.Value;

        /// <summary>
        /// Method, which inject script with account country. Depended on countryAttribute
        /// </summary>
        /// <param name="country"></param>
        /// <param name="countryIC"></param>
        /// <param name="countryU"></param>
        /// <param name="qICountries"></param>
        /// <param name="countryAttribute"></param>
        public static void InjectUserCountryScript(string country, long countryIC, int countryU, IEnumerable<QICountry> qICountries, string countryAttribute)
        {
            // A null or empty country returns before any lookup, so this call registers no script.
            if (string.IsNullOrEmpty(country))
            {
                return;
            }

            QICountry foundCountry;
            UserCountry userCountryForData;

            // Both IC and U must be nonzero for the IC/U lookup; for example IC 5 with U 0 falls
            // through to the name lookup.
            if (CheckICU(countryIC, countryU))
            {
                foundCountry = FindCountryByICU(countryIC, countryU, qICountries);
                // The fallback has type 1, so an unmatched "Atlantis" gives Code and DisplayName
                // "Atlantis" and InputValue "Atlantis_1".
                userCountryForData = foundCountry != null
                    ? MapUserCountry(foundCountry, countryAttribute)
                    : new UserCountry(country, country, country, 1);
            }
            else
            {
                foundCountry = FindNameInQICountries(country, qICountries);
                // The fallback has type 2, which marks a failed name match rather than a failed
                // IC/U match.
                userCountryForData = foundCountry != null
                    ? MapUserCountry(foundCountry, countryAttribute)
                    : new UserCountry(country, country, country, 2);
            }

            RegisterSavedCountryScript(userCountryForData);
        }

        /// <summary>
        /// Method, which inject script with order recipient country
        /// </summary>
        /// <param name="recipientCountry"></param>
        /// <param name="recipientCountryIC"></param>
        /// <param name="recipientCountryU"></param>
        /// <param name="qICountries"></param>
        /// <param name="recipientCountryAttribute"></param>
        public static void InjectUserRecipientCountryScript(string recipientCountry, long recipientCountryIC,
            int recipientCountryU, IEnumerable<QICountry> qICountries, string recipientCountryAttribute)
        {
            if (string.IsNullOrEmpty(recipientCountry))
            {
                return;
            }

            QICountry country;
            UserCountry userCountryForData;

            // Follows the same rule as the user path; the results differ only in the script key
            // and the JavaScript property they set.
            if (CheckRecipientICU(recipientCountryIC, recipientCountryU))
            {
                country = FindCountryByICU(recipientCountryIC, recipientCountryU, qICountries);
                userCountryForData = country != null
                    ? MapUserCountry(country, recipientCountryAttribute)
                    : new UserCountry(recipientCountry, recipientCountry, recipientCountry, 1);
            }
            else
            {
                country = FindNameInQICountries(recipientCountry, qICountries);
                userCountryForData = country != null
                    ? MapUserCountry(country, recipientCountryAttribute)
                    : new UserCountry(recipientCountry, recipientCountry, recipientCountry, 2);
            }

            RegisterSavedRecipientCountryScript(userCountryForData);
        }

        /// <summary>
        /// For example IC 12 and U 3 give "12_3"; MapUserCountry then passes it to UserCountry,
        /// which appends type 0 to give "12_3_0".
        /// </summary>
        private static string StringifyICU(long ic, int u) => $"{ic}_{u}";

        /// <summary>
        /// Returns the first country whose IC and U both match, or null when none does.
        /// </summary>
        public static QICountry FindCountryByICU(long ic, int u, IEnumerable<QICountry> qICountries)
            => qICountries.FirstOrDefault(country => country.IC == ic && country.U == u);

        /// <summary>
        /// Returns the first country in enumeration order that matches on any of its names, so a
        /// name shared by two countries resolves to the earlier one.
        /// </summary>
        private static QICountry FindNameInQICountries(string country, IEnumerable<QICountry> qiCountries)
            => qiCountries.FirstOrDefault(qiCountry => CompareCountry(country, qiCountry));

        private static bool CheckICU(long countryIC, int countryU) =>
            !countryIC.Equals(0) && !countryU.Equals(0);

        private static bool CheckRecipientICU(long recipientCountryIC, int recipientCountryU) =>
            !recipientCountryIC.Equals(0) && !recipientCountryU.Equals(0);

        private static string AddType(string value, int type) => $"{value}_{type}";

        /// <summary>
        /// Type 0 marks a country resolved from the list, and the input value carries the IC/U pair
        /// rather than the text the user typed.
        /// </summary>
        private static UserCountry MapUserCountry(QICountry qICountry, string attribute) =>
            new UserCountry(qICountry.CodeA2, SetDisplayName(qICountry, attribute), StringifyICU(qICountry.IC, qICountry.U), 0);

        private static string SetDisplayName(QICountry qICountry, string attribute)
        {
            // With no attribute, or with one that names no property or holds a non-string value,
            // the display name is FullName.
            if (string.IsNullOrEmpty(attribute))
            {
                return qICountry.FullName;
            }

            if (qICountry.PropertyNames.Contains(attribute))
            {
                var value = qICountry[attribute];
                if (value is string)
                {
                    return value.ToString() ?? qICountry.FullName;
                }
            }

            return qICountry.FullName;
        }

        private static bool CompareCountry(string country, QICountry objectCountry)
        {
            // Both sides lose their diacritics and are lowercased in the current culture; null
            // names are compared as empty strings, so a missing name can't throw here.
            var countryName = Tools.RemoveDiacritics(country).ToLower();
            return Tools.RemoveDiacritics(objectCountry.ISOName ?? "").ToLower() == countryName
                   || Tools.RemoveDiacritics(objectCountry.FullName ?? "").ToLower() == countryName
                   || Tools.RemoveDiacritics(objectCountry.ShortName ?? "").ToLower() == countryName
                   || Tools.RemoveDiacritics(objectCountry.UserName ?? "").ToLower() == countryName;
        }

        private static void RegisterSavedCountryScript(UserCountry country)
        {
            // The result looks like QIPortalAPI.userCountry =
            // {"Code":"XX","DisplayName":"...","InputValue":"12_3_0"}; with the property names
            // taken from UserCountry.
            var serializedCountry = JsonConvert.SerializeObject(country);
            var script = "QIPortalAPI.userCountry = " + serializedCountry + ";";

            PortalController.WebPage.RegisterDocReadyScript("SavedCountryScript", script);
        }

        private static void RegisterSavedRecipientCountryScript(UserCountry country)
        {
            var serializedCountry = JsonConvert.SerializeObject(country);
            var script = "QIPortalAPI.userRecipientCountry = " + serializedCountry + ";";

            PortalController.WebPage.RegisterDocReadyScript("SavedRecipientCountryScript", script);
        }

        /// <summary>
        /// Class, which contain data want post to address autocomplete api
        /// </summary>
        public class UserCountry
        {
            /// <summary>
            /// Leaves Code, DisplayName and InputValue null.
            /// </summary>
            public UserCountry()
            {
            }

            public UserCountry(string code, string displayName, string inputValue, int type)
            {
                Code = code;
                DisplayName = displayName;
                // InputValue always ends in "_" plus the type, so client code can tell resolved
                // (0) values from unresolved ones (1 or 2).
                InputValue = AddType(inputValue, type);
            }

            public string Code { get; set; }

            public string DisplayName { get; set; }

            public string InputValue { get; set; }
        }
    }
}
