/*
 * A value string attached to one parameter, which is named by IC and U.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIParamValue: IQIEntity {
long ParamIC { get; set; }
int ParamU { get; set; }
string ParamValue { get; set; }
}
}
