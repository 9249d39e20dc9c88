using System;
using System.Collections.Generic;
using System.Web.UI;

namespace FENDANIA.Shop
{
public interface IGoodsFilterController : FENDANIA.Portal.IFilterController
{
    FENDANIA.Portal.FilterAttribute GetGlobalAttribute(string attributeID);
    Control GetGlobalAttributeControl(string attributeID);
    Control[] GetGlobalAttributesControls();
    Control[] GetLocalFilterControls();
    Control[] GetLocalFilterControls(long groupIC, int groupU);

    bool HasGroupFilter { get; }
    string GetGroupFilterICU();
    string[] GetValues(string attributeID);
    string[] GetValues(string attributeID, long groupIC, int groupU);

    FilterGoodsParam GetParam(string id);
    List<Tuple<string, string, FilterGoodsParam[]>> GetParams();
    List<Tuple<string, string, FilterGoodsParam[]>> GetParams(long groupIC, int groupU);

    void SetCurrentGoodsGroup(string icu);
    List<Tuple<string, string, List<Tuple<string, string, Control>>>> GetParamControls();
}
}
