/*
 * Row that links a parameter group to its parent group by IC and U, with a sort order.
 */
using FENDANIA.Portal;


namespace FENDANIA.Shop {
public interface IQIParamGroupRelations {
long ParamGroupIC { get; set; }
int ParamGroupU { get; set; }
long ParentParamGroupIC { get; set; }
int ParentParamGroupU { get; set; }
int Order { get; set; }
}
}
