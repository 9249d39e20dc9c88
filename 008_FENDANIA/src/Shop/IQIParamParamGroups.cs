/*
 * Row that places a parameter into a parameter group by IC and U, with an order.
 */
using FENDANIA.Portal;


namespace FENDANIA.Shop {
public interface IQIParamParamGroups {
long ParamGroupIC { get; set; }
int ParamGroupU { get; set; }
long ParamIC { get; set; }
int ParamU { get; set; }
int Order { get; set; }
}
}
