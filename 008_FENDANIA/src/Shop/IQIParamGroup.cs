/*
 * Tree of parameter groups in which each group has a parent, an order value, child groups and
 * parameters.
 */
using System.Collections.Generic;

using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIParamGroup: IQIEntity {
string ParamGroupName { get; set; }
IQIParamGroup ParentGroup { get; set; }
int ParentGroupOrder { get; set; }
IList<IQIParamGroup> ChildGroups { get; }
IList<IQIParam> Params { get; }
/// <summary>
/// Ordered counterparts of ChildGroups and Params, both returned as lists.
/// </summary>
IList<IQIParamGroup> GetOrderedChildGroups();
IList<IQIParam> GetOrderedParams();
}
}
