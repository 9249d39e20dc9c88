/*
 * Provides language helpers: the current language ICU from configuration, mappings between ICU
 * strings, culture names and two-letter codes, AutoFormatText for line breaks, and lookups of a UI
 * text's normal, short or long form. Each text getter goes through GetUIText(textID,
 * redefinitionID) and falls back to the caller's default text.
 */
using System;
using System.Configuration;
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal
{
    public partial class PortalController
    {
        public partial class Globalization
        {
            /// <summary>
            /// Read from configuration once and kept for the whole process. A missing setting
            /// becomes "", so it is not read again.
            /// </summary>
            private static string _currentLanguageICU = null;

            public static string CurrentLanguageICU
            {
                get
                {
                    if (_currentLanguageICU == null)
                    {
                        string config = PortalController.Configuration.GetConfigurationValue("DefaultLanguageICU");
                        _currentLanguageICU = config ?? "";
                    }

                    return _currentLanguageICU;
                }
            }

            public static string CultureNameToLangID(string cultureName)
            {
                // cultureName must not be null. Only six cultures map here, compared with thirteen
                // ICUs in the reverse mapping, so "fr" or "en-US" give "".
                switch (cultureName.ToLowerInvariant())
                {
                    case "cs":
                    case "cs-cz":
                        return "401,0";
                    case "en":
                        return "402,0";
                    case "sk":
                        return "403,0";
                    case "pl":
                        return "404,0";
                    case "de":
                        return "405,0";
                    case "ru":
                        return "406,0";
                    default:
                        return string.Empty;
                }
            }

            public static string CurrentLanguageCultureName
            {
                get
                {
                    string icu = CurrentLanguageICU;
                    // An empty ICU, meaning no default language configured, is treated as "cs-CZ";
                    // an unknown ICU gives "".
                    switch (icu)
                    {
                        case ("401,0"):
                        case (""):
                            return "cs-CZ";
                        case ("402,0"):
                            return "en";
                        case ("403,0"):
                            return "sk";
                        case ("404,0"):
                            return "pl";
                        case ("405,0"):
                            return "de";
                        case ("406,0"):
                            return "ru";
                        case ("407,0"):
                            return "bg";
                        case ("408,0"):
                            return "hu";
                        case ("409,0"):
                            return "hr";
                        case ("410,0"):
                            return "fr";
                        case ("411,0"):
                            return "es";
                        case ("412,0"):
                            return "pt-PT";
                        case ("413,0"):
                            return "tr";
                        default:
                            return "";
                    }
                }
            }            

            public static string GetTwoLetterCountryCode(string icu)
            {
                // An unknown ICU is returned unchanged, so "499,0" gives "499,0". "412,0" gives
                // "pt" here but "pt-PT" in CurrentLanguageCultureName.
                switch (icu)
                {
                    case ("401,0"):
                    case (""):
                        return "cs";
                    case ("402,0"):
                        return "en";
                    case ("403,0"):
                        return "sk";
                    case ("404,0"):
                        return "pl";
                    case ("405,0"):
                        return "de";
                    case ("406,0"):
                        return "ru";
                    case ("407,0"):
                        return "bg";
                    case ("408,0"):
                        return "hu";
                    case ("409,0"):
                        return "hr";
                    case ("410,0"):
                        return "fr";
                    case ("411,0"):
                        return "es";
                    case ("412,0"):
                        return "pt";
                    case ("413,0"):
                        return "tr";
                    default:
                        return icu;
                }
            }

            public static System.Globalization.CultureInfo CurrentLanguageCulture
            {
                get
                {
                    string cultureName = CurrentLanguageCultureName;
                    // An empty culture name, meaning an unknown ICU, falls back to the thread's
                    // current culture.
                    return !string.IsNullOrEmpty(cultureName) ? System.Globalization.CultureInfo.GetCultureInfo(cultureName) : System.Globalization.CultureInfo.CurrentCulture;
                }
            }

            public static string AutoFormatText(string text)
            {
                return AutoFormatText(text, null);
            }

			public static string AutoFormatText(string text, TokenInfo tokenInfo)
            {
                if (String.IsNullOrEmpty(text))
                    return text;

                bool autoNewLines = true;
                int start = 0;

                // Markers count only at the very start of the text and are removed. 6 and 14 are
                // the lengths of "[NoBr]" and "[NoAutoFormat]"; both markers only switch
                // line-break conversion off.
                if (text.StartsWith("[NoBr]", StringComparison.InvariantCultureIgnoreCase))
                {
                    autoNewLines = false;
                    start = 6;
                }
                else if (text.StartsWith("[NoAutoFormat]", StringComparison.InvariantCultureIgnoreCase))
                {
                    autoNewLines = false;
                    start = 14;
                }

                // The token's AutoFormat property is consulted only when no marker was found, so
                // it cannot switch conversion back on after a marker.
                if (autoNewLines && tokenInfo != null && tokenInfo.HasProperty("AutoFormat"))
                    autoNewLines = Tools.StringToBool(tokenInfo.GetPropertyValue("AutoFormat"));

                if (start > 0)
                    text = text.Substring(start);

                // "\r\n" is replaced before "\n", so "a\r\nb" becomes "a<br/>b" rather than
                // getting two breaks.
                text = (autoNewLines? text.Replace("\r\n", "<br/>").Replace("\n", "<br/>") : text);

                return text;
            }

            public static string GetText(string textID)
            {
                return GetText(textID, null);
            }

            public static string GetText(string textID, string defaultText)
            {
                return GetText(textID, null, defaultText);
            }

            public static string GetText(string textID, string redefinitionID, string defaultText)
            {
                IUIText uitext = GetUIText(textID, redefinitionID);

                // A missing text and a null Text both yield defaultText.
                if (uitext == null)
                    return defaultText;

                return (uitext.Text ?? defaultText);
            }

            public static string GetShortText(string textID)
            {
                return GetShortText(textID, null);
            }

            public static string GetShortText(string textID, string defaultText)
            {
                return GetShortText(textID, null, defaultText);
            }

            public static string GetShortText(string textID, string redefinitionID, string defaultText)
            {
                // A result that is not an IQIUIText is treated as missing.
                IQIUIText uitext = GetUIText(textID, redefinitionID) as IQIUIText;

                if (uitext == null)
                    return defaultText;

                return (uitext.ShortText ?? defaultText);
            }


            public static string GetLongText(string textID)
            {
                return GetLongText(textID, null);
            }

            public static string GetLongText(string textID, string defaultText)
            {
                return GetLongText(textID, null, defaultText);
            }

            public static string GetLongText(string textID, string redefinitionID, string defaultText)
            {
                IQIUIText uitext = GetUIText(textID, redefinitionID) as IQIUIText;

                if (uitext == null)
                    return defaultText;

                // Unlike the other getters, this returns LongText even when it is null;
                // defaultText is used only when the text itself is missing.
                return (uitext.LongText);
            }

            public static IUIText GetUIText(string textID)
            {
                return GetUIText(textID, null);
            }
        }
    }
}
