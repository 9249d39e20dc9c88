/*
 * Reads goods properties through the SQL-based base mapper and turns price values into a currency.
 * GetProperty strips the extension prefix and, when the remaining name contains "Price" and the
 * value is decimal, converts it into the current ISO currency. The token-aware overload passes
 * that result once more through getUserPrice when the template token names a Currency.
 * getUserPrice widens integer types to decimal, returns other values unchanged, and yields a
 * message text when no exchange rate exists.
 */
using System;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;

namespace FENDANIA.Shop
{
    public class QIGoodsSQLBasedPropertyMapper : QISQLBasedPropertyMapper, ITemplateBasedEntityPropertyMapper
    {


        /// <summary>
        /// detekuje potřebnost zpracování volané vlastnosti a zpracuje jeji hodnotu
        /// </summary>
        /// <param name="entity">entita, jejíž vlastnost je dotazována</param>
        /// <param name="propertyName">nazev dotazované vlastnosti</param>
        public override object GetProperty(IEntity entity, string propertyName)
        {
            object val = base.GetProperty(entity, propertyName);
            string tmpName = propertyName;
            // With the prefix removed, an extended name such as prefix + "UnitPrice" is tested as
            // "UnitPrice"; the match is case-insensitive.
            if (propertyName.StartsWith(QISQLBasedPropertyMapper.extPrefix, StringComparison.InvariantCultureIgnoreCase))
                tmpName = propertyName.Substring(QISQLBasedPropertyMapper.extPrefix.Length);
            // Any name containing "Price" in any case qualifies, e.g. "PriceVAT" or "unitprice",
            // but only a decimal value is converted.
            if (tmpName.IndexOf("Price", StringComparison.InvariantCultureIgnoreCase) > -1 && val is decimal)
            {
                //konverzní computed property
                return getUserPrice(val, ShopController.Currency.GetISOCurrency());
            }

            else
                return val;
        }




        /// <summary>
        /// Konvertuje cenu na požadovanou měnu.
        /// </summary>
        /// <param name="value">cena v základní měně obchodu</param>
        /// <param name="currency">požadovaná měna</param>
        protected virtual object getUserPrice(object value, string currency)
        {
            // Values of type short, int and long become decimal; null, double, string and any
            // other type are returned as they are.
            decimal val;
            if (value is decimal)
                val = (decimal)value;
            else if (value is short)
                val = (decimal)(short)value;
            else if (value is int)
                val = (decimal)(int)value;
            else if (value is long)
                val = (decimal)(long)value;
            else
                return value;

            decimal convVal;
            // The conversion always starts from the shop's base currency; if no rate exists, a
            // string is returned in place of a number, so callers can get text where a price is
            // expected.
            if (((IExchangeRatesController)ShopController.ExchangeRates.Controller).ConvertValue(val, ShopController.Currency.GetShopISOCurrency(), currency, out convVal))
                return convVal;
            else
                return string.Format("{0} ({1} --> {2})", PortalController.Globalization.GetText("Text.RateNotSet", "Směnný kurz nebyl stanoven."), ShopController.Currency.GetShopISOCurrency(), currency);
        }


        #region ITemplateBasedEntityPropertyMapper Members

        public object GetProperty(IEntity entity, string propertyName, TokenInfo tokenInfo)
        {
            object val = this.GetProperty(entity, propertyName);
            // The token's Currency only applies when the token is present and has that property; a
            // non-numeric value such as the rate-missing text passes through unchanged.
            if (tokenInfo != null && tokenInfo.HasProperty("Currency"))
                val = getUserPrice(val, tokenInfo.GetPropertyValue("Currency"));
            return val;
        }

        #endregion
    }

}
