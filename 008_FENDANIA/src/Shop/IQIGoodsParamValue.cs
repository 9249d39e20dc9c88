/*
 * One parameter value of goods: goods, parameter and parameter value keys by IC/U, a number, an
 * existence flag, text and note, plus the parameter and value objects.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsParamValue
    {
        long GoodsIC { get; set; }
        int GoodsU { get; set; }
        long ParamIC { get; set; }
        int ParamU { get; set; }
        long ParamValueIC { get; set; }
        int ParamValueU { get; set; }
        decimal Value { get; set; }
        bool Existence { get; set; }
        string Note { get; set; }
        string TextValue { get; set; }
        IQIParam Param { get; set; }
        IQIParamValue ParamValue { get; set; }
        /// <summary>
        /// Read-only display strings: the parameter name and the current value.
        /// </summary>
        string ParamName { get; }
        string CurrentValue { get; }
    }
}
