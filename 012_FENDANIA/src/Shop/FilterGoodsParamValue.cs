using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

using PortalController = FENDANIA.Portal.PortalController;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Hodnota parametru pro filtrování zboží
    /// </summary>
    public class FilterGoodsParamValue
    {
        #region Members

        decimal? _value;
        bool? _existence;
        string _textValue;
        long? _paramValueIC;
        int? _paramValueU;
        string _paramValue;
        int _goodsCount;

        #endregion Members
    
        #region Constructors

        public FilterGoodsParamValue(decimal? value, bool? existence, string textValue, long? paramValueIC, int? paramValueU, string paramValue, int goodsCount) {
            _value = value;
            _existence = existence;
            _textValue = textValue;
            _paramValueIC = paramValueIC;
            _paramValueU = paramValueU;
            _paramValue = paramValue;
            _goodsCount = goodsCount;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Hodnota parametru reprezentující číslo
        /// </summary>
        public decimal? Value { get { return _value; } }

        /// <summary>
        /// Hodnota parametru reprezentující boolean
        /// </summary>
        public bool? Existence { get { return _existence; } }

        /// <summary>
        /// Hodnota parametru reprezentující text
        /// </summary>
        public string TextValue { get { return _textValue; } }

        /// <summary>
        /// Klíč parametru referencovaného číselníkem
        /// </summary>
        public long? ParamValueIC { get { return _paramValueIC; } }

        /// <summary>
        /// Verze parametru referencovaného číselníkem
        /// </summary>
        public int? ParamValueU { get { return _paramValueU; } }

        /// <summary>
        /// IC_U klíč parametru referencovaného číselníkem
        /// </summary>
        public string ParamValueICU { get { return string.Format("{0}_{1}", _paramValueIC, _paramValueU); } }

        /// <summary>
        /// Hodnota parametru referencovaného číselníkem
        /// </summary>
        public string ParamValue { get { return _paramValue; } }

        /// <summary>
        /// Počet zboží pro danou hodnotu parametru
        /// </summary>
        public int GoodsCount { get { return _goodsCount; } }

        #endregion Properties
    
        #region Public methods

        /// <summary>
        /// Vrací textovou hodnotu reprezentující hodnotu atributu filtr <see cref="FilterGoodsParamValue"/>
        /// </summary>
        /// <param name="paramType">Typ parametru</param>
        /// <returns>Textová hodnota reprezentující hodnotu atributu filtr <see cref="FilterGoodsParamValue"/></returns>
        public string GetValueAsString(int paramType) {
            string retval = string.Empty;

            switch (paramType) {
                case (int)Shared.FilterGoods.ParameterType.Number:
                    // Number and Existence assume that Value or Existence is set. A null here
                    // throws InvalidOperationException.
                    retval = PortalController.FormatDecimal(Value.Value, "FilterDecimalMask", NumberFormatInfo.InvariantInfo);
                    break;
                case (int)Shared.FilterGoods.ParameterType.Existence:
                    retval = Existence.Value ? "1" : "0";
                    break;
                case (int)Shared.FilterGoods.ParameterType.Reference:
                    // For Reference, the key reads as "IC_U". Null parts format as empty, giving
                    // "_" when both parts are null.
                    retval = ParamValueICU;
                    break;
                case (int)Shared.FilterGoods.ParameterType.Text:
                    retval = TextValue;
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Vrací listitem control s hodnotou a textem
        /// </summary>
        /// <param name="paramType">Typ parametru</param>
        /// <returns>Listitem control s hodnotou a textem</returns>
        public ListItem GetValueAsListItem(int paramType) {
            ListItem retval = null;

            // Unknown parameter types return null, and callers that set Selected would then fail.
            switch (paramType) {
                case (int)Shared.FilterGoods.ParameterType.Number:
                    // Number and Text items use the same string as text and value, so selection
                    // matches the string from GetValueAsString.
                    retval = new ListItem(PortalController.FormatDecimal(Value.Value, "FilterDecimalMask", NumberFormatInfo.InvariantInfo));
                    break;
                case (int)Shared.FilterGoods.ParameterType.Existence:
                    retval = new ListItem(Existence.Value 
                        ? PortalController.Globalization.GetText("Text.Yes")
                        : PortalController.Globalization.GetText("Text.No"),
                        Existence.Value ? "1" : "0");
                    break;
                case (int)Shared.FilterGoods.ParameterType.Reference:
                    retval = new ListItem(ParamValue, ParamValueICU);
                    break;
                case (int)Shared.FilterGoods.ParameterType.Text:
                    retval = new ListItem(TextValue);
                    break;
            }

            return retval;
        }

        #endregion Public methods
    }
}
