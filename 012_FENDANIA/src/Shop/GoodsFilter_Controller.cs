/*
 * Builds the goods filter for a shop page from three sources: global filter attributes, local
 * attributes tied to goods groups, and per-group goods parameters. Each source becomes both an
 * item list for its filter control and an SQL condition that selects goods. readFilterAttributes
 * loads the attribute definitions at most once per HTTP call, and nearly every public entry point
 * calls it first. parseFilters copies posted values into attributes and parameters, then runs the
 * global refresh, the local refresh and refreshParamValues in that order, because each later pass
 * reads the conditions stored by the earlier ones. Reset drops all cached state and reloads the
 * definitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Threading;

using System.Globalization;

namespace FENDANIA.Shop
{
#region GroupsFilter
/// <summary>
/// Keeps state across calls. The attribute lists live until Reset, while the parameter lists are
/// rebuilt only when they are requested for a different goods group than the one they were loaded
/// for.
/// </summary>
public class GoodsFilterController : FENDANIA.Portal.FilterController, IGoodsFilterController
{
    /// <summary>
    /// Attributes whose definition is marked FilterIsGlobal, sorted by Order. The load in
    /// readFilterAttributes runs only while this list is empty, so the list must be cleared before
    /// definitions can be read again.
    /// </summary>
    private List<FENDANIA.Portal.FilterAttribute> _globalFilterAttributes = new List<FENDANIA.Portal.FilterAttribute>();
    /// <summary>
    /// Group assignments read from qi_GroupsAttributes. After loading, only entries whose attribute
    /// is defined as non-global remain, and each of them carries the PortalID of that definition as
    /// its AttributeID.
    /// </summary>
    private List<FENDANIA.Portal.FilterLocalAttribute> _localFilterAttributes = new List<FENDANIA.Portal.FilterLocalAttribute>();
    /// <summary>
    /// Raw result of qi_GetGoodsParamValues for the group held in _paramsGroupIC and _paramsGroupU.
    /// </summary>
    private DataTable _paramsTable = null;
    /// <summary>
    /// Parameters grouped by their parameter group key, built as "IC_U". The display order of the
    /// groups is kept in _paramGroupsIDList, not in this dictionary.
    /// </summary>
    private Dictionary<string, List<FilterGoodsParam>> _params = null;
    /// <summary>
    /// Parallel lists. Index i of _paramGroupsList holds the name of the group whose key is at
    /// index i of _paramGroupsIDList, and every key in that list is also a key of _params.
    /// </summary>
    private List<string> _paramGroupsList = null;
    private List<string> _paramGroupsIDList = null;
    /// <summary>
    /// Group pair for which the parameters were last loaded. initializeParams returns early when
    /// asked for the same pair, so a first request for 0/0 loads nothing and leaves the lists null.
    /// </summary>
    private long _paramsGroupIC = 0;
    private int _paramsGroupU = 0;
    /// <summary>
    /// Group whose local attributes and parameters are shown. It may be null, and checkCurrentGroup
    /// replaces it with the group picked in the group filter.
    /// </summary>
    private IQIGoodsGroup _currentGoodsGroup = null;
    /// <summary>
    /// Global attribute with AttributeID Goods.GroupName or Goods.GroupCode. Its Value is read as a
    /// group key whenever _hasGroupFilter is true.
    /// </summary>
    private FENDANIA.Portal.FilterAttribute _groupAttr = null;
    /// <summary>
    /// Global or local attribute with AttributeID Goods.FilterSortPrice. Its bounds drive the
    /// price-aware value queries.
    /// </summary>
    private FENDANIA.Portal.FilterAttribute _priceAttr = null;
    private string _lastSelectedGoodsGroup = null;
    /// <summary>
    /// -1 marks a price bound that is not known yet. initializeMinMaxPrices fills both bounds, and
    /// ClearFilters sets them back to -1.
    /// </summary>
    private decimal _minPrice = decimal.MinusOne;
    private decimal _maxPrice = decimal.MinusOne;

    /// <summary>
    /// AND of the global attribute conditions built by the last global refresh. The local pass and
    /// refreshParamValues both combine it with their own conditions.
    /// </summary>
    private TELVINIA.Utils.Data.Condition _globalFilterCondition = null;
    /// <summary>
    /// AND of the local attribute conditions built by the last local refresh. refreshParamValues
    /// adds it to the parameter queries.
    /// </summary>
    private TELVINIA.Utils.Data.Condition _localFilterCondition = null;
    private TELVINIA.Utils.Data.Condition _filterItemsSubCondition = null;
    /// <summary>
    /// Group restriction chosen by the global pass, or by the local pass when the global pass left
    /// it null. Null means the goods are not restricted by group.
    /// </summary>
    private TELVINIA.Utils.Data.Condition _groupCondition = null;
    /// <summary>
    /// Base restriction to goods with DisplayInLists = 1. Every population query in both refresh
    /// passes is ANDed with it.
    /// </summary>
    private TELVINIA.Utils.Data.Condition _goodsTypeCondition = new FENDANIA.Portal.Data.SqlEntityCondition("DisplayInLists", 1, TELVINIA.Utils.Data.ComparsionOperator.Equal);
    /// <summary>
    /// Set only when the group filter attribute held at least one value during the last global
    /// refresh.
    /// </summary>
    private bool _hasGroupFilter = false;

    /// <summary>
    /// Re-entrancy guard. readFilterAttributes calls the refresh methods, which call
    /// readFilterAttributes again, and this flag makes those inner calls return at once.
    /// </summary>
    private bool _readingAttributes = false;

    /// <summary>
    /// Drops all cached filter state once a ParamValueRedefinitions or GoodsGroups sync has
    /// finished, since both feed data cached here. Other syncs, and other statuses of these two,
    /// are ignored.
    /// </summary>
    protected override void syncFinished(FENDANIA.Portal.Events.ISyncStatusChangedEvent evnt)
    {
        if (("ParamValueRedefinitions".Equals(evnt.SyncName) || "GoodsGroups".Equals(evnt.SyncName)) && evnt.ProcessStatus == FENDANIA.Portal.ProcessStatus.Finished)
        {
            this.Reset();
        }
    }

    /// <summary>
    /// Accepts a group key in the "IC_U" form. Null or empty clears the current group, while a key
    /// that SplitICU rejects leaves the previous group unchanged.
    /// </summary>
    public void SetCurrentGoodsGroup(string icu)
    {
        if (String.IsNullOrEmpty(icu))
        {
            _currentGoodsGroup = null;
        }
        else
        {
            long ic;
            int u;
            if (FENDANIA.Portal.PortalUtils.SplitICU(icu, out ic, out u))
            {
                SetCurrentGoodsGroup(ic, u);
            }
        }
    }

    public void SetCurrentGoodsGroup(long ic, int u)
    {
        _currentGoodsGroup = ShopController.GoodsGroups.Controller.GetGroup(ic, u);
    }

    public bool HasGroupFilter
    {
        get { return _hasGroupFilter; }
    }

    /// <summary>
    /// Reads _groupAttr directly, so it needs a loaded group attribute; before one exists,
    /// _groupAttr is null.
    /// </summary>
    public string GetGroupFilterICU()
    {
        return _groupAttr.Value;
    }

    /// <summary>
    /// Picks the effective group: a group filter value overrides the current group. Example:
    /// current group 5/1 and filter value "7_1" switch _currentGoodsGroup to 7/1.
    /// </summary>
    private void checkCurrentGroup()
    {
        long ic = 0;
        int u = 0;

        if (_currentGoodsGroup != null)
        {
            ic = _currentGoodsGroup.IC;
            u = _currentGoodsGroup.U;
        }

        if (_hasGroupFilter)
        {
            FENDANIA.Portal.PortalUtils.SplitICU(_groupAttr.Value, out ic, out u);
        }

        // 0/0 means neither source supplied a group, so the current group stays as it is.
        if (ic == 0 && u == 0)
            return;

        _currentGoodsGroup = ShopController.GoodsGroups.Controller.GetGroup(ic, u);
    }

    public bool HasPriceFilter
    {
        get { return _priceAttr != null; }
    }

    /// <summary>
    /// Bit flags: 1 when FilterGlobalSequence is on and 2 when FilterLocalSequence is on, so both
    /// on gives 3. The setting is reread from configuration on every access.
    /// </summary>
    public override int SequenceType
    {
        get
        {
            int sequenceType = 0;
            if (TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("eShop", "FilterGlobalSequence")))
                sequenceType = 1;

            if (TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("eShop", "FilterLocalSequence")))
                sequenceType |= 2;

            return sequenceType;
        }
    }

    /// <summary>
    /// Returns a new array each time. Callers cannot change the list itself, but they share the
    /// attribute objects it holds.
    /// </summary>
    public override FENDANIA.Portal.FilterAttribute[] GetGlobalAttributes()
    {
        readFilterAttributes();
        return _globalFilterAttributes.ToArray();
    }

    /// <summary>
    /// Local attributes for the effective group, including those inherited from ancestor groups.
    /// 0/0 is used when no group is known.
    /// </summary>
    public override FENDANIA.Portal.FilterAttribute[] GetLocalAttributes()
    {
        readFilterAttributes();
        checkCurrentGroup();

        if (_currentGoodsGroup == null)
            return this.GetLocalAttributes(0, 0);

        return this.GetLocalAttributes(_currentGoodsGroup.IC, _currentGoodsGroup.U);
    }

    /// <summary>
    /// Builds a fresh list for each call, so the result reflects the group hierarchy at call time.
    /// </summary>
    public FENDANIA.Portal.FilterAttribute[] GetLocalAttributes(long groupIC, int groupU)
    {
        readFilterAttributes();
        List<FENDANIA.Portal.FilterLocalAttribute> currentLocalAttrs = new List<FENDANIA.Portal.FilterLocalAttribute>();
        findAllLocalAttrs(currentLocalAttrs, groupIC, groupU);
        FENDANIA.Portal.FilterAttribute[] result = currentLocalAttrs.ToArray();
        return result;
    }

    /// <summary>
    /// Searches every parameter group in turn and returns the first parameter whose ICU equals id.
    /// Returns null before any parameters are loaded or when nothing matches.
    /// </summary>
    public virtual FilterGoodsParam GetParam(string id)
    {
        readFilterAttributes();
        if (_params == null)
            return null;
        foreach (var kvp in _params)
        {            
            for (int i = 0; i < kvp.Value.Count; i++)
            {
                FilterGoodsParam param = kvp.Value[i];
                if (param.ICU == id)
                    return param;
            }
        }

        return null;
    }

    /// <summary>
    /// Chooses the group the same way checkCurrentGroup does, but leaves _currentGoodsGroup
    /// untouched.
    /// </summary>
    public virtual List<Tuple<string, string, FilterGoodsParam[]>> GetParams()
    {
        readFilterAttributes();
        long ic = 0;
        int u = 0;

        if (_currentGoodsGroup != null)
        {
            ic = _currentGoodsGroup.IC;
            u = _currentGoodsGroup.U;
        }

        if (_hasGroupFilter)
        {
            FENDANIA.Portal.PortalUtils.SplitICU(_groupAttr.Value, out ic, out u);
        }

        return GetParams(ic, u);
    }

    /// <summary>
    /// Returns one tuple per parameter group, in load order: group key, group name, and an array
    /// copy of its parameters. Returns null when no parameters have been loaded.
    /// </summary>
    public List<Tuple<string, string, FilterGoodsParam[]>> GetParams(long groupIC, int groupU)
    {
        readFilterAttributes();
        initializeParams(groupIC, groupU);
        if (_paramGroupsIDList == null)
            return null;

        List<Tuple<string, string, FilterGoodsParam[]>> result = new List<Tuple<string, string, FilterGoodsParam[]>>();
        for (int i = 0; i < _paramGroupsIDList.Count; i++)
        {
            string paramGroupID = _paramGroupsIDList[i];
            string paramGroupName = _paramGroupsList[i];
            // The lookup cannot miss, because each key was added to _params and to
            // _paramGroupsIDList together.
            List<FilterGoodsParam> paramsForGroup = _params[paramGroupID];
            result.Add(new Tuple<string, string, FilterGoodsParam[]>(paramGroupID, paramGroupName, paramsForGroup.ToArray()));
        }

        return result;
    }

    private void readFilterAttributes()
    {
        readFilterAttributes(true);
    }

    /// <summary>
    /// Loads the attribute definitions and, when refreshControls is true, repopulates the global
    /// and then the local controls without binding them to controls. The refresh methods pass false
    /// when they have no controls, so they do not start another refresh of themselves.
    /// </summary>
    private void readFilterAttributes(bool refreshControls)
    {
        if (_readingAttributes)
            return;

        // The per-call flag is set in the finally block, so a load that failed is not retried
        // within the same HTTP call.
        bool r = TELVINIA.Utils.Tools.ToBool(TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.GoodsFilterController.filtersRead"]);
        if (r)
            return;

        _readingAttributes = true;
        try
        {
            // The current group is reset from the selected group on every load, which discards any
            // group set earlier in the call.
            SetCurrentGoodsGroup(ShopController.GoodsGroups.GetSelectedGoodsGroup());

            initializeAttributes();

            // Definitions are read only while the global list is empty. Later HTTP calls on the
            // same instance skip the database and only refresh the controls.
            if (_globalFilterAttributes.Count == 0)
            {
                _localFilterAttributes.Clear();

                ArrayList attrs = null;
                // Reads every group-to-attribute assignment whose attribute PortalID starts with
                // Goods. Each row gets the data type of the matching UI text: the row for the
                // attribute's filter redefinition when one is set, or the default row otherwise.
                string sql = string.Format(@"SELECT ga.AttributeIC, ga.AttributeU, ga.GoodsGroupIC, ga.GoodsGroupU, ga.FilterOrder, a.PortalID, a.ValuesDisplayType, a.ValuesSelectionType, a.FilterRedefinitionID, (SELECT TOP 1 DataType from {2} t WHERE t.IC = a.IC AND t.U = a.U AND ((a.FilterRedefinitionID IS NOT NULL AND t.RedefinitionID = a.FilterRedefinitionID) OR t.DefaultRedefinition = 1)) as DataType FROM {0} ga
INNER JOIN {1} a ON a.IC = ga.AttributeIC AND a.U = ga.AttributeU WHERE a.PortalID like 'Goods.%'",
                TELVINIA.Utils.Data.SqlHelper.MakeTableName(FENDANIA.Portal.PortalController.Settings.GetDBSchema(), "qi_GroupsAttributes"),
                TELVINIA.Utils.Data.SqlHelper.MakeTableName(FENDANIA.Portal.PortalController.Settings.GetDBSchema(), "qi_Attributes"),
                TELVINIA.Utils.Data.SqlHelper.MakeTableName(FENDANIA.Portal.PortalController.Settings.GetDBSchema(), "qi_UITexts"));

                using (TELVINIA.Utils.Data.SqlHelper helper = new TELVINIA.Utils.Data.SqlHelper(FENDANIA.Portal.PortalController.Settings.ConnectionString))
                {
                    TELVINIA.Utils.Data.SqlHelper.MultiProblemHandledQuery(delegate
                    {
                        attrs = helper.ExecSqlReaderToArrayList(sql);
                    });
                }

                if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(attrs))
                {
                    for (int i = 0; i < attrs.Count; i++)
                    {
                        // Column positions follow the SELECT list above. The casts expect bigint
                        // IC columns and int U, order and type columns.
                        object[] data = attrs[i] as object[];
                        long ic = (long)data[0];
                        int u = (int)data[1];
                        long groupIC = (long)data[2];
                        int groupU = (int)data[3];
                        int order = (int)data[4];
                        string portalID = data[5] as string;
                        int valuesDisplayType = (int)data[6];
                        int valuesSelectionType = (int)data[7];
                        string filterRedefinitionID = data[8] as string;
                        object val = data[9];
                        // When no UI text row matches, the data type falls back to 1.
                        int dataType = (val == null || val is DBNull) ? 1 : (int)val;

                        // The stock level filter is left out for users who have no access rights
                        // to Shop.StockLevel or are not allowed that function.
                        if ("Goods.StockLevel".Equals(portalID, StringComparison.InvariantCultureIgnoreCase)
                            && (FENDANIA.Portal.PortalController.Security.GetAccessRights("Shop.StockLevel") == (int)FENDANIA.Portal.AccessTypes.None
                            || !FENDANIA.Portal.PortalController.Security.CheckAllowedFunction("Shop.StockLevel")))
                        {
                            continue;
                        }

                        FENDANIA.Portal.FilterLocalAttribute attr = new FENDANIA.Portal.FilterLocalAttribute(ic, u, groupIC, groupU, order, valuesDisplayType, valuesSelectionType, filterRedefinitionID, dataType);
                        _localFilterAttributes.Add(attr);
                    }
                }

                // Collects the local entries whose attribute is defined as non-global. Every other
                // entry is removed below.
                List<FENDANIA.Portal.FilterLocalAttribute> attributesToLeaveLocal = new List<FENDANIA.Portal.FilterLocalAttribute>();
                if (attributesDef != null)
                {
                    foreach (DataRow row in attributesDef.Values)
                    {
                        string portalID = row["PortalID"] as string;
                        // Only Goods.* definitions take part. A definition with a null PortalID
                        // would throw here.
                        if (!portalID.StartsWith("Goods."))
                            continue;

                        if ("Goods.StockLevel".Equals(portalID, StringComparison.InvariantCultureIgnoreCase)
                            && (FENDANIA.Portal.PortalController.Security.GetAccessRights("Shop.StockLevel") == (int)FENDANIA.Portal.AccessTypes.None
                            || !FENDANIA.Portal.PortalController.Security.CheckAllowedFunction("Shop.StockLevel")))
                        {
                            continue;
                        }

                        long ic = (long)row["IC"];
                        int u = (int)row["U"];
                        bool isGlobal = TELVINIA.Utils.Tools.ToBool(row["FilterIsGlobal"]);
                        int order = (int)row["FilterOrder"];
                        int valuesDisplayType = (int)row["ValuesDisplayType"];
                        int valuesSelectionType = (int)row["ValuesSelectionType"];
                        string filterRedefinitionID = row["FilterRedefinitionID"] as string;
                        int dataType = (int)row["DataType"];

                        // Global definitions become new attribute objects. Non-global ones only
                        // confirm and name entries already read from the group assignments.
                        if (isGlobal)
                        {
                            FENDANIA.Portal.FilterAttribute attrDef = new FENDANIA.Portal.FilterAttribute(ic, u, portalID, order, valuesDisplayType, valuesSelectionType, filterRedefinitionID, dataType);
                            _globalFilterAttributes.Add(attrDef);

                            // Keeps direct references to the group and price attributes. If both
                            // GroupName and GroupCode are global, the one met later in
                            // attributesDef becomes _groupAttr.
                            if ("Goods.GroupName".Equals(attrDef.AttributeID) || "Goods.GroupCode".Equals(attrDef.AttributeID))
                                _groupAttr = attrDef;

                            if ("Goods.FilterSortPrice".Equals(attrDef.AttributeID))
                            {   
                                _priceAttr = attrDef;
                                // The bounds are rounded right away so the first display already
                                // shows shop-rounded prices.
                                roundPrice(attrDef);
                            }
                        }
                        else
                        {
                            // An attribute can be assigned to several groups, so every matching
                            // entry is kept and named.
                            for (int j = 0; j < _localFilterAttributes.Count; j++)
                            {
                                FENDANIA.Portal.FilterLocalAttribute localAttr = _localFilterAttributes[j];
                                if (localAttr.Equals(ic, u))
                                {
                                    attributesToLeaveLocal.Add(localAttr);
                                    localAttr.AttributeID = portalID;
                                }
                            }
                        }
                    }
                }

                // Walks backwards so that RemoveAt does not shift entries that are still to be
                // checked.
                for (int i = _localFilterAttributes.Count - 1; i >= 0; i--)
                {
                    if (attributesToLeaveLocal.IndexOf(_localFilterAttributes[i]) == -1)
                        _localFilterAttributes.RemoveAt(i);
                }

                // List.Sort is not stable, so attributes with equal Order may end up in any order.
                _globalFilterAttributes.Sort(new Comparison<FENDANIA.Portal.FilterAttribute>(delegate(FENDANIA.Portal.FilterAttribute attr1, FENDANIA.Portal.FilterAttribute attr2)
                {
                    return attr1.Order.CompareTo(attr2.Order);
                }));
            }

            // Fills the controls' items without binding them, since no control list exists here.
            if (refreshControls)
            {
                RefreshGlobalAttrControls(null);
                RefreshLocalAttrControls(null);
            }
        }
        finally
        {
            // Both flags are set even when the load throws, so the guard never stays stuck and the
            // load is not repeated within the call.
            _readingAttributes = false;
            TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.GoodsFilterController.filtersRead"] = true;
        }
    }

    /// <summary>
    /// Waits in 100 ms steps while a load is running, then clears every cache, the stored
    /// conditions and the per-call flag. It then reloads at once, so the attribute lists are filled
    /// again before it returns.
    /// </summary>
    public override void Reset()
    {
        while (_readingAttributes)
            Thread.Sleep(100);

        base.Reset();
        _globalFilterAttributes.Clear();
        _localFilterAttributes.Clear();
        _paramsTable = null;
        _params = null;
        _paramGroupsList = null;
        _paramGroupsIDList = null;
        _groupAttr = null;
        _lastSelectedGoodsGroup = null;
        _globalFilterCondition = null;
        _localFilterCondition = null;
        _filterItemsSubCondition = null;
        _groupCondition = null;
        _hasGroupFilter = false;
        _groupAttr = null;
        _priceAttr = null;
        TELVINIA.Utils.Web.HttpCallContext.Current.Items.Remove("System.GoodsFilterController.filtersRead");
        readFilterAttributes();
    }

    /// <summary>
    /// Routes posted values by control ID. "ga_" IDs are matched to global attributes by
    /// AttributeName after the prefix is removed. Without a global match, the local attributes of
    /// the effective group are searched. If still nothing matches, parameters are searched by ICU
    /// after removing an optional "pa_" prefix.
    /// </summary>
    public void SetValues(string controlID, string[] values)
    {
        readFilterAttributes();
        List<FENDANIA.Portal.FilterAttribute> list = _globalFilterAttributes;
        FENDANIA.Portal.FilterAttribute attr = null;
        bool isLocal = false;

        if (controlID.StartsWith("ga_"))
        {
            if (_globalFilterAttributes.Count > 0)
            {
                controlID = controlID.Substring(3);

                for (int i = 0; i < _globalFilterAttributes.Count; i++)
                {
                    FENDANIA.Portal.FilterAttribute at = _globalFilterAttributes[i];
                    if (at.AttributeName.Equals(controlID))
                    {
                        attr = at;
                        break;
                    }
                }
            }
        }
        isLocal = attr != null && controlID.StartsWith("la_");
        if (attr == null || isLocal)
        {
            if (isLocal)
                controlID = controlID.Substring(3);

            long groupIC = _currentGoodsGroup == null ? 0 : _currentGoodsGroup.IC;
            int groupU = _currentGoodsGroup == null ? 0 : _currentGoodsGroup.U;

            if (_hasGroupFilter)
            {
                FENDANIA.Portal.PortalUtils.SplitICU(_groupAttr.Value, out groupIC, out groupU);
            }

            List<FENDANIA.Portal.FilterLocalAttribute> currentLocalAttrs = new List<FENDANIA.Portal.FilterLocalAttribute>();
            findAllLocalAttrs(currentLocalAttrs, groupIC, groupU);
            for (int i = 0; i < currentLocalAttrs.Count; i++)
            {
                FENDANIA.Portal.FilterLocalAttribute at = currentLocalAttrs[i];
                if (at.AttributeName.Equals(controlID))
                {
                    attr = at;
                    // Copies the matched local attributes into a list of the base attribute type,
                    // in the form setValue takes.
                    list = new List<FENDANIA.Portal.FilterAttribute>(currentLocalAttrs.Count);
                    for (int j = 0; j < currentLocalAttrs.Count; j++)
                        list.Add(currentLocalAttrs[j]);

                    break;
                }
            }
        }

        if (attr != null)
        {
            setValue(list, attr, values);
        }

        // Parameters are matched only when no attribute matched and parameters have been loaded.
        // The search stops at the first parameter whose ICU equals the ID.
        if (attr == null && _paramGroupsList != null)
        {
            if (controlID.StartsWith("pa_"))
                controlID = controlID.Substring(3);

            bool handled = false;
            for (int i = 0; i < _paramGroupsList.Count; i++)
            {
                List<FilterGoodsParam> paramsList = _params[_paramGroupsIDList[i]];

                for (int j = 0; j < paramsList.Count; j++)
                {
                    FilterGoodsParam fg = paramsList[j];
                    if (fg.ICU.Equals(controlID))
                    {
                        fg.Values = values;                        
                        handled = true;
                        break;
                    }
                }

                if (handled)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Stores the values on the attribute. Later refresh passes read them back through Values and
    /// ValueChanged.
    /// </summary>
    private void setValue(List<FENDANIA.Portal.FilterAttribute> attrList, FENDANIA.Portal.FilterAttribute attr, string[] values)
    {
        attr.Values = values;
    }

    /// <summary>
    /// Recomputes the items of every global filter control. A first pass rebuilds the group
    /// restriction and, in sequence mode, the conditions of the leading attributes. A second pass
    /// requeries each attribute from continueFrom + 1 onward against the accumulated conditions.
    /// Attributes whose query condition is unchanged since their last population are not requeried.
    /// </summary>
    public override void RefreshGlobalAttrControls(IList<Control> controls)
    {
        if (FENDANIA.Portal.QIPortalController.Instance.IsShuttingDown)
            return;

        // A null control list means no binding is wanted, and it also stops the nested read from
        // triggering another refresh.
        readFilterAttributes(controls != null);

        // Writes trace entries only when the first control belongs to a page with tracing enabled.
        bool tracing = controls != null && controls.Count > 0 && controls[0].Page != null && controls[0].Page.Trace.IsEnabled;
        FENDANIA.Portal.IEntityFactory factory = null;
        try
        {
            if (tracing)
                (controls[0] as UserControl).Trace.Write("QIPortal", "RefreshGlobalAttrControls Begin");

            // -2 means no starting point has been found yet, and -1 means repopulate from the
            // first attribute. Any index i keeps the items of attributes 0..i and requeries from i
            // + 1. Example: with four attributes and the one at index 1 changed in sequence mode,
            // indexes 2 and 3 are requeried.
            int continueFrom = -2;
            // Builds the group key in the same "IC_U" form that SplitICU reads elsewhere, falling
            // back to the selected group when there is no current group.
            string selectedGoodsGroup = _currentGoodsGroup != null ? string.Format("{0}_{1}", _currentGoodsGroup.IC, _currentGoodsGroup.U) : ShopController.GoodsGroups.GetSelectedGoodsGroup();
            // A change of group clears the stored conditions and forces a full repopulation.
            if (_lastSelectedGoodsGroup != selectedGoodsGroup)
            {
                ClearFilters();
                _lastSelectedGoodsGroup = selectedGoodsGroup;
                continueFrom = -1;
            }

            if (_globalFilterAttributes.Count == 0)
                return;
	
            factory = FENDANIA.Portal.EntityHelper.GetEntityFactory<IGoods>();
	        FENDANIA.Portal.IEntity entity = factory.CreateNewEntity() as FENDANIA.Portal.IEntity;
            bool sequence = TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("eShop", "FilterGlobalSequence"));
            // Recomputed on every pass; it stays true only if the group attribute still has
            // values.
            _hasGroupFilter = false;
            TELVINIA.Utils.Data.Condition condition = new FENDANIA.Portal.Data.SqlEntityCondition();
            TELVINIA.Utils.Data.Condition groupCondition = null;            

            //Build the global conditions
            if (_globalFilterAttributes[0].HasBeenPopulated)
            {
                // Before the first population no values can be selected, so only the second pass
                // runs.
                for (int i = 0; i < _globalFilterAttributes.Count; i++)
                {
                    FENDANIA.Portal.FilterAttribute attrDef = _globalFilterAttributes[i];

                    roundPrice(attrDef);

                    // Group attributes add no attribute condition. They only set the group
                    // restriction, and in sequence mode they can become the starting point.
                    if ("Goods.GroupName".Equals(attrDef.AttributeID) || "Goods.GroupCode".Equals(attrDef.AttributeID))
                    {
                        string[] values = attrDef.Values;
                        if (values != null && values.Length > 0)
                        {
                            _hasGroupFilter = true;
                            // A single value gives one group condition, and several values are
                            // ORed. Example: values "3_1" and "8_1" give condition(3/1) OR
                            // condition(8/1).
                            if (values.Length == 1)
                            {
                                long ic;
                                int u;
                                FENDANIA.Portal.PortalUtils.SplitICU(values[0], out ic, out u);
                                groupCondition = buildGoodsGroupCondition(ic, u);
                            }
                            else
                            {
                                groupCondition = new FENDANIA.Portal.Data.SqlEntityCondition();
                                for (int j = 0; j < values.Length; j++)
                                {
                                    long ic;
                                    int u;
                                    FENDANIA.Portal.PortalUtils.SplitICU(values[j], out ic, out u);
                                    groupCondition = groupCondition.Or(buildGoodsGroupCondition(ic, u));
                                }
                            }
                        }

                        // Among the leading attributes, the first one that changed becomes the
                        // starting point for requeries.
                        if (sequence && continueFrom == -2 && attrDef.ValueChanged)
                            continueFrom = i;

                        continue;
                    }

                    // The price attribute adds no condition here; its bounds are applied by the
                    // price-aware value query instead.
                    if ("Goods.FilterSortPrice".Equals(attrDef.AttributeID))
                    {                        
                        _priceAttr = attrDef;

                        if (sequence && continueFrom == -2 && attrDef.ValueChanged)
                            continueFrom = i;

                        continue;
                    }

                    // In sequence mode, each attribute up to and including the first changed one
                    // narrows the goods seen by the attributes after it. Without sequencing
                    // nothing is added here, so every attribute is queried against the group
                    // restriction alone.
                    if (sequence && continueFrom == -2)
                    {
                        string[] attrValues = attrDef.Values;
                        if (attrValues != null && attrValues.Length > 0)
                        {
                            condition = condition.And(getAttributeCondition(attrDef));
                        }

                        if (attrDef.ValueChanged)
                            continueFrom = i;
                    }
                }
            }

            // No changed attribute, or no sequencing, means every attribute is repopulated.
            if (continueFrom == -2)
                continueFrom = -1;

            //In case of filter by group condition
            if (!_hasGroupFilter && _currentGoodsGroup != null)
            {
                // Without a group filter, the current group's display type decides the
                // restriction. 0 restricts to the group through buildGoodsGroupCondition, which
                // gives null for the root. 1 uses BuildGroupCondition with false. 2 matches no
                // goods at all. Any other value leaves no restriction.
                int displayGoodsType = ShopController.GoodsGroups.GetDisplayGoodsType(_currentGoodsGroup);
                if (displayGoodsType == 0)
                    groupCondition = buildGoodsGroupCondition(_currentGoodsGroup.IC, _currentGoodsGroup.U);
                else if (displayGoodsType == 1)
                    groupCondition = ShopController.GoodsGroups.BuildGroupCondition(_currentGoodsGroup.IC, _currentGoodsGroup.U, false);
                else if(displayGoodsType == 2)
                    groupCondition = new TELVINIA.Utils.Data.NonMatchingCondition();
            }

            _groupCondition = groupCondition;

            // Attributes up to continueFrom keep their items; everything after it is requeried.
            for (int i = continueFrom + 1; i < _globalFilterAttributes.Count; i++)
            {
                //We need to repopulate the rest of filters
                FENDANIA.Portal.FilterAttribute attrDef = _globalFilterAttributes[i];

                // The redefinition ID is read only when the redefinition service exists and
                // attributesDef holds the attribute. Otherwise values are listed unredefined.
                FENDANIA.Portal.IAttrValueRedefinitionsController attrRedefController = FENDANIA.Portal.PortalController.GetService<FENDANIA.Portal.IAttrValueRedefinitionsController>();
                string filterRedefinitionID = null;
                DataRow attrDefRow;
                if (attrRedefController != null &&
                    attributesDef != null &&
                    attributesDef.TryGetValue(attrDef.ICU, out attrDefRow))
                {
                    filterRedefinitionID = attrDefRow["FilterRedefinitionID"] as string;
                }

                // A control is bound only if its ID equals the attribute's AttributeName exactly.
                // A control with a null ID in the list would throw here.
                Control control = null;
                if (controls != null)
                {
                    for (int j = 0; j < controls.Count; j++)
                    {
                        Control crtlTemp = controls[j];
                        if (crtlTemp.ID.Equals(attrDef.AttributeName))
                        {
                            control = crtlTemp;
                            break;
                        }
                    }
                }

                // Query condition is the attribute chain so far, then the group restriction, then
                // the sub-condition when set.
                TELVINIA.Utils.Data.Condition conditionToUse = condition;
                if (_groupCondition != null)
                {
                    if (conditionToUse == null)
                        conditionToUse = _groupCondition;
                    else
                        conditionToUse = conditionToUse.And(_groupCondition);
                }

                if (_filterItemsSubCondition != null)
                {
                    if (conditionToUse == null)
                        conditionToUse = _filterItemsSubCondition;
                    else
                        conditionToUse = conditionToUse.And(_filterItemsSubCondition);
                }

                // Every query is also limited to goods shown in lists.
                TELVINIA.Utils.Data.Condition conditionToSet = _goodsTypeCondition.And(conditionToUse);

                // Skips the database when the attribute was last populated under an equal
                // condition. Its stored condition still feeds the later attributes, so the chain
                // keeps the same shape.
                if (attrDef.HasBeenPopulated && attrDef.LastCondition != null && attrDef.LastCondition.Equals(conditionToSet))
                {
                    //If the conditions are the same, there is no point to repopulate the filters
                    if (attrDef.AttributeCondition != null)
                        condition = condition.And(attrDef.AttributeCondition);
                    continue;
                }

                bool handledWithMinMax = false;
                List<string> itemsForControl = new List<string>();

                // Group attributes list the goods groups themselves instead of values read from
                // goods.
                if ("Goods.GroupName".Equals(attrDef.AttributeID) || "Goods.GroupCode".Equals(attrDef.AttributeID))
                {
                    bool groupCode = ("Goods.GroupCode".Equals(attrDef.AttributeID));
                    // With a sub-condition set, the group attribute is emptied and marked
                    // populated.
                    if (_filterItemsSubCondition != null && _filterItemsSubCondition.ToString() != null)
                    {
                        attrDef.Value = null;
                        attrDef.SetControlItems(null, null);
                        attrDef.HasBeenPopulated = true;
                        continue;
                    }

                    IQIGoodsGroup[] allGoodsGroups = this.getGoodsGroups();
                    if (allGoodsGroups == null)
                        continue;

                    // When a non-root group is selected and the attribute has no value yet, that
                    // group becomes the preset value and the all-values item is hidden.
                    if (!ShopController.GoodsGroups.IsRoot(selectedGoodsGroup) && selectedGoodsGroup != null && attrDef.Value == null)
                    {
                        attrDef.Value = selectedGoodsGroup;
                        attrDef.IncludeAllValuesItem = false;
                    }
                    else
                        attrDef.IncludeAllValuesItem = true;

                    // Each item has the form "text|value": the name or code indented by two dots
                    // per level, followed by the group key. Example: a level-2 group named Tools
                    // with key 12_1 gives "....Tools|12_1".
                    for (int j = 0; j < allGoodsGroups.Length; j++)
                    {
                        IQIGoodsGroup group = allGoodsGroups[j];
                        int level = getGoodsGroupLevel(allGoodsGroups, group);
                        string levelStr = new string('.', level * 2);
                        itemsForControl.Add(string.Format("{0}{1}|{2}_{3}",
                                                          levelStr,
                                                          groupCode ? group.GroupCode : group.GroupName,
                                                          group.IC,
                                                          group.U));

                        // Groups get a goods count of -1, since they are not counted here.
                        attrDef.SetGoodsCounts(string.Format("{0}_{1}", group.IC, group.U), -1);
                    }

                    attrDef.SetControlItems(control, itemsForControl);
                    attrDef.HasBeenPopulated = true;

                    continue;
                }

                // Maps the Goods.* attribute ID to the entity property name used in queries.
                string portalAttr = FENDANIA.Portal.EntityHelper.GetAttributeName(attrDef.AttributeID);
                object[] vals = null;
                // Uses the price-aware query either when a price attribute with a set lower bound
                // exists or when the attribute is the price itself. Otherwise the goods factory
                // returns the values along with their counts.
                if (_priceAttr != null &&
                    (_priceAttr.ValueMinValue != decimal.MaxValue && _priceAttr.ValueMinValue != decimal.MinValue) ||
                    "FilterSortPrice".Equals(portalAttr))
                {
                    vals = getAllGoodsAttrValuesWithPriceFilter(portalAttr, _priceAttr, conditionToSet);
                }
                else
                {
                    IQIGoodsSQLFactory factory2 = FENDANIA.Portal.EntityHelper.GetEntityFactory<IGoods>() as IQIGoodsSQLFactory;
                    factory2.UserParams.Add("IgnoreAttachments", "1");
                    vals = factory2.GetFilterAttributeValues(portalAttr, conditionToSet);
                }

                // The condition is stored before the results are read, so the next pass can detect
                // an unchanged query even when it returned no rows.
                attrDef.LastCondition = conditionToSet;
                attrDef.HasBeenPopulated = true;

                // An empty result clears the goods counts and leaves the control with no items.
                if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(vals))
                {
                    bool hasEnumTexts = FENDANIA.Portal.PortalController.Globalization.HasEnumTexts(attrDef.AttributeID);
                    FENDANIA.Portal.IQIUIText uitext = FENDANIA.Portal.PortalController.Globalization.GetUIText(attrDef.AttributeID) as FENDANIA.Portal.IQIUIText;
                    // Boolean and enum attributes get display texts. All other values are shown as
                    // formatted text.
                    bool isBoolean = uitext != null && uitext.DataType == FENDANIA.Portal.QIDataType.Boolean;
                    List<string> itemValues = new List<string>();
                    List<string> itemTexts = new List<string>();
                    for (int j = 0; j < vals.Length; j++)
                    {
                        object val = vals[j];

                        object valueToUse = val;
                        int count = 0;
                        // Factory results are goods entities that carry the attribute value and a
                        // _GoodsCount_ column. Plain values from the price query keep a count of
                        // 0.
                        IGoods goods = val as IGoods;
                        if (goods != null)
                        {                            
                            ((FENDANIA.Portal.IEntity)goods)["System.NoPriceCache"] = 1;
                            val = FENDANIA.Portal.EntityHelper.GetEntityProperty(goods, portalAttr);
                            valueToUse = val;

                            count = (int)((FENDANIA.Portal.IEntity)goods)["_GoodsCount_"];
                        } 

                        object originalVal = val;
                        // Null and DBNull values are left out of the items.
                        if (val == null || val is DBNull)
                            continue;

                        object redefinedValue;
                        string redefinitionText = null;
                        // With a redefinition, the redefined value is preferred and the redefined
                        // text is used next. Enum attributes also use that text as their label.
                        if (!String.IsNullOrEmpty(filterRedefinitionID))
                        {
                            object redefinedText = (uitext != null ? FENDANIA.Portal.PortalController.Entity.GetRedefinedValue(uitext, val, filterRedefinitionID, out redefinedValue) : FENDANIA.Portal.PortalController.Entity.GetRedefinedValue("Goods." + portalAttr, val, filterRedefinitionID, out redefinedValue));

                            if (redefinedValue != null)
                                valueToUse = redefinedValue;
                            else if (redefinedText != null)
                                valueToUse = redefinedText;

                            if (hasEnumTexts)
                                redefinitionText = redefinedText.ToString();
                        }

                        // Booleans become 1 or 0 with Yes or No texts, giving items such as
                        // "Yes|1". The counts are keyed by "1" or "0".
                        if (isBoolean)
                        {
                            if (val is Boolean)
                                val = ((bool)val) ? 1 : 0;

                            int intVal = (int)TELVINIA.Utils.TypeConverter.ChangeType(val, typeof(int));
                            itemsForControl.Add(string.Format("{0}|{1}",
                                                 FENDANIA.Portal.PortalController.Globalization.GetText(intVal == 1 ? "Text.Yes" : "Text.No"),
                                                 intVal));

                            string valText = intVal.ToString(NumberFormatInfo.InvariantInfo);
                            itemValues.Add(valText);
                            itemTexts.Add(valueToUse.ToString());
                            attrDef.SetGoodsCounts(valText, count);
                        }
                        else if (hasEnumTexts)
                        {
                            // Enum values are converted to int. The label is the redefinition text
                            // if there is one, otherwise the enum text, for example "Red|3".
                            if (val is Boolean)
                                val = ((bool)val) ? 1 : 0;

                            int intVal = (int)TELVINIA.Utils.TypeConverter.ChangeType(val, typeof(int));
                            string valText = intVal.ToString(NumberFormatInfo.InvariantInfo);
                            itemsForControl.Add(string.Format("{0}|{1}",
                                                 redefinitionText ?? FENDANIA.Portal.PortalController.Globalization.GetEnumText(attrDef.AttributeID, intVal),
                                                 intVal));

                            itemValues.Add(valText);
                            itemTexts.Add(valText);
                            attrDef.SetGoodsCounts(valText, count);
                        }
                        else
                        {
                            // Decimals use invariant formatting and DateTimes the configured
                            // DateFormat, defaulting to dd.MM.yyyy. Example: 12.5m gives "12.5",
                            // which becomes both the item and the count key.
                            string text;
                            string text2;
                            if (originalVal == val)
                            {
                                text = originalVal is decimal ? ((decimal)originalVal).ToString(NumberFormatInfo.InvariantInfo) :
                                           originalVal is DateTime ? FENDANIA.Portal.PortalController.FormatDateTime((DateTime)originalVal, FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy") :
                                           originalVal.ToString();

                                // text2 formats the redefined value the same way. It becomes the
                                // label form used when posted values are restored below.
                                text2 = valueToUse is decimal ? ((decimal)valueToUse).ToString(NumberFormatInfo.InvariantInfo) :
                                           valueToUse is DateTime ? FENDANIA.Portal.PortalController.FormatDateTime((DateTime)valueToUse, FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy") :
                                           valueToUse.ToString();
                                itemsForControl.Add(text);
                                attrDef.SetGoodsCounts(text, count);
                            }
                            else
                            {
                                itemsForControl.Add(string.Format("{0}|{1}",
                                    val,
                                    originalVal));

                                text = originalVal.ToString();
                                text2 = valueToUse.ToString();
                            }

                            itemValues.Add(text);
                            itemTexts.Add(text2);
                        }
                    }

                    // In sequence mode, an attribute that already has values also adds its own
                    // condition, which narrows the attributes after it.
                    if (sequence && attrDef.Values != null && attrDef.Values.Length > 0)
                    {
                        // Range attributes keep their posted bounds and are bound here. The price
                        // attribute is skipped because its bounds go through the price query
                        // instead.
                        if (attrDef.ValuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Range)
                        {
                            attrDef.SetControlItems(control, itemsForControl);
                            handledWithMinMax = true;

                            //The price filter selects its goods by its own logic
                            if (attrDef != _priceAttr)
                            {
                                attrDef.AttributeCondition = getAttributeCondition(attrDef);
                                condition = condition.And(attrDef.AttributeCondition);
                            }
                        }
                        else
                        {
                            //When the boolean or enum attributes are sequential, make sure that the attrDef.Values values remain the same
                            //because their item values could have been identical
                            if (attrDef.ValuesDisplayType == (int)FENDANIA.Portal.FilterAttribute.DisplayType.AsLabels)
                            {
                                // Label-style attributes keep a posted value only if it still
                                // appears among the texts or values now offered. Anything else is
                                // dropped, so a vanished choice stops filtering.
                                List<string> newList = new List<string>(attrDef.Values.Length);
                                for (int j = 0; j < attrDef.Values.Length; j++)
                                {
                                    string valueToPlace = attrDef.Values[j];
                                    int index = itemTexts.IndexOf(valueToPlace);
                                    if (index > -1)
                                    {
                                        newList.Add(itemTexts[index]);
                                    }
                                    else if (itemValues.IndexOf(valueToPlace) > -1)
                                    {
                                        newList.Add(valueToPlace);
                                    }
                                }
                                attrDef.Values = newList.ToArray();
                            }

                            // No surviving value means no condition from this attribute.
                            if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(attrDef.Values))
                            {
                                attrDef.AttributeCondition = getAttributeCondition(attrDef);
                                condition = condition.And(attrDef.AttributeCondition);
                            }
                        }
                    }
                }
                else
                {
                    // Clears the counts so the control shows no stale numbers.
                    attrDef.ClearGoodsCounts();
                }

                if (!handledWithMinMax)
                    attrDef.SetControlItems(control, itemsForControl);

                // Rounds the bounds again after the items are set; this affects only the price
                // attribute.
                roundPrice(attrDef);
            }

            // Stored for the local pass, refreshParamValues and the next run of this method.
            _globalFilterCondition = condition;
        }
        finally
        {
            // Runs even on early return or exception; the factory may still be null here.
            FENDANIA.Portal.EntityHelper.DisposeEntityFactory(factory);
            if (tracing)
                (controls[0] as UserControl).Trace.Write("QIPortal", "RefreshGlobalAttrControls End");
        }
    }

    /// <summary>
    /// Touches only the price attribute. Bounds still at their sentinels, MaxValue for the minimum
    /// and MinValue for the maximum, are left alone. Each bound goes through the shop's price
    /// rounding as both the excluding-VAT and including-VAT price, and the side matching
    /// ShopPricesInclVAT is kept.
    /// </summary>
    private void roundPrice(FENDANIA.Portal.FilterAttribute attr)
    {
        if ("Goods.FilterSortPrice".Equals(attr.AttributeID))
        {
            if (attr.MinValue != decimal.MaxValue)
            {
                GoodsPriceInfo gpi = new GoodsPriceInfo(attr.MinValue, attr.MinValue, 0);
                ShopController.Goods.RoundGoodsPriceInfo(gpi);
                attr.MinValue = FENDANIA.Portal.PortalController.Settings.ShopPricesInclVAT ? gpi.PriceInclVAT : gpi.PriceExclVAT;
            }

            if (attr.MaxValue != decimal.MinValue)
            {
                GoodsPriceInfo gpi = new GoodsPriceInfo(attr.MaxValue, attr.MaxValue, 0);
                ShopController.Goods.RoundGoodsPriceInfo(gpi);
                attr.MaxValue = FENDANIA.Portal.PortalController.Settings.ShopPricesInclVAT ? gpi.PriceInclVAT : gpi.PriceExclVAT;
            }
        }
    }

    /// <summary>
    /// Clears the base state first, then the conditions and price bounds held here.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        ClearFilters();
    }

    /// <summary>
    /// Leaves attribute values and parameters untouched; only conditions and price bounds are
    /// reset.
    /// </summary>
    public override void ClearFilters()
    {
        _groupCondition = null;
        _globalFilterCondition = null;
        _minPrice = decimal.MinusOne;
        _maxPrice = decimal.MinusOne;
    }

    /// <summary>
    /// Returns null, meaning no restriction, for 0/0, an unknown group or the root. Otherwise it
    /// returns BuildGroupCondition with true for the pair.
    /// </summary>
    private TELVINIA.Utils.Data.Condition buildGoodsGroupCondition(long groupIC, int groupU)
    {
        IQIGoodsGroup rootGroup = ShopController.GoodsGroups.Controller.GetRoot();
        IQIGoodsGroup currentGroup = ShopController.GoodsGroups.Controller.GetGroup(groupIC, groupU);
        if (currentGroup == null || currentGroup.Equals(rootGroup) || (groupIC == 0 && groupU == 0))
            return null;

        TELVINIA.Utils.Data.Condition sec = ShopController.GoodsGroups.BuildGroupCondition(groupIC, groupU, true);
        return sec;
    }

    /// <summary>
    /// Matches the attribute ID without regard to case and returns null when nothing matches.
    /// </summary>
    public override FENDANIA.Portal.FilterAttribute GetGlobalAttribute(string attributeID)
    {        
        readFilterAttributes();
        for (int i = 0; i < _globalFilterAttributes.Count; i++)
        {
            FENDANIA.Portal.FilterAttribute fattr = _globalFilterAttributes[i];
            if (fattr.AttributeID.Equals(attributeID, StringComparison.InvariantCultureIgnoreCase))
                return fattr;
        }

        return null;
    }

    public Control GetGlobalAttributeControl(string attributeID)
    {
        readFilterAttributes();
        for (int i = 0; i < _globalFilterAttributes.Count; i++)
        {
            FENDANIA.Portal.FilterAttribute fattr = _globalFilterAttributes[i];
            if (fattr.AttributeID.Equals(attributeID, StringComparison.InvariantCultureIgnoreCase))
                return fattr.Control;
        }

        return null;
    }

    /// <summary>
    /// Returns the controls of all global attributes in their sorted order.
    /// </summary>
    public Control[] GetGlobalAttributesControls()
    {
        readFilterAttributes();
        List<Control> list = new List<Control>();
        for (int i = 0; i < _globalFilterAttributes.Count; i++)
        {
            list.Add(_globalFilterAttributes[i].Control);
        }

        return list.ToArray();
    }

    /// <summary>
    /// Builds the list of groups offered by the group filter. It returns null when the current
    /// group's display type is above 0. From the root it takes the child groups, and otherwise the
    /// current group plus its children, down to the configured depth. The result is reordered so
    /// children follow their parents.
    /// </summary>
    private IQIGoodsGroup[] getGoodsGroups()
    {
        // Depth defaults to 2 when the setting is not set. A non-numeric setting makes Int32.Parse
        // throw.
        string gg = FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("eShop", "FilterGoodsGroupsLevel");
        if (String.IsNullOrEmpty(gg))
            gg = "2";

        int levels = Int32.Parse(gg);
        IQIGoodsGroup[] allGoodsGroups = null;

        // A missing current group, the root, or IC 0 all count as the root.
        bool isRootGroup = _currentGoodsGroup == null || (ShopController.GoodsGroups.Controller.IsRoot(_currentGoodsGroup.IC, _currentGoodsGroup.U) || _currentGoodsGroup.IC == 0);

        long currentGroupIC = _currentGoodsGroup == null ? 0 : _currentGoodsGroup.IC;
        int currentGroupU = _currentGoodsGroup == null ? 0 : _currentGoodsGroup.U;

        var group = ShopController.GoodsGroups.Controller.GetGroup(currentGroupIC, currentGroupU);
        if (group != null)
        {
            int displayGoodsType = ShopController.GoodsGroups.GetDisplayGoodsType(group);
            if (displayGoodsType > 0)
                return null;
        }

        if (isRootGroup)
        {
            // levels - 1 is passed as the child depth, so the default of 2 asks for one level of
            // children.
            allGoodsGroups = ShopController.GoodsGroups.Controller.GetChildGroups((IQIGoodsGroup)null, true, levels - 1);
        }
        else
        {
            allGoodsGroups = new IQIGoodsGroup[] { ShopController.GoodsGroups.Controller.GetGroup(currentGroupIC, currentGroupU) };
            IQIGoodsGroup[] groups = ShopController.GoodsGroups.Controller.GetChildGroups(allGoodsGroups, true, levels - 1);
            if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(groups))
            {
                allGoodsGroups = TELVINIA.Utils.Collections.Tools.JoinArrays(allGoodsGroups, groups) as IQIGoodsGroup[];
            }
        }

        if (allGoodsGroups != null && allGoodsGroups.Length > 0)
        {
            List<IQIGoodsGroup> newGroups = new List<IQIGoodsGroup>(allGoodsGroups.Length);
            buildTree(new List<IQIGoodsGroup>(allGoodsGroups), newGroups, currentGroupIC, currentGroupU, 0);

            // The current group has its own parent, so buildTree never adds it; it is inserted at
            // the front instead.
            if(currentGroupIC > 0)
                newGroups.Insert(0, ShopController.GoodsGroups.Controller.GetGroup(currentGroupIC, currentGroupU));

            allGoodsGroups = newGroups.ToArray();
        }

        return allGoodsGroups;
    }

    /// <summary>
    /// Appends each group whose parent matches, removes it from the pool, and recurses for its
    /// children starting from the same position, so children found there follow their parent.
    /// Groups that never connect to the starting parent are left out.
    /// </summary>
    private void buildTree(List<IQIGoodsGroup> groups, List<IQIGoodsGroup> newGroups, long parentIC, int parentU, int start)
    {
        int count = groups.Count;

        for (int i = start; i < count; i++)
        {
            IQIGoodsGroup gr = groups[i];
            if (gr != null && !gr.IsRoot && gr.ParentIC.Equals(parentIC) && gr.ParentU.Equals(parentU))
            {
                newGroups.Add(gr);
                groups.RemoveAt(i);
                buildTree(groups, newGroups, gr.IC, gr.U, i);

                //Keep the order
                i -= 1;
            }

            // The pool shrinks as groups are taken, so the bound is reread after each step.
            count = groups.Count;
        }        
    }

    /// <summary>
    /// Counts ancestors by following ParentIC and ParentU through the array. It stops at a parent
    /// whose ParentIC is 0 or at a parent that is not present. Example: C under B under A, with A's
    /// ParentIC 0, gives 2. A group whose own ParentIC is 0 gets level 0.
    /// </summary>
    private int getGoodsGroupLevel(IQIGoodsGroup[] groups, IQIGoodsGroup group)
    {
        int result = 0;
        bool ok = false;
        if (group.ParentIC > 0)
        {
            while (true)
            {
                for (int i = 0; i < groups.Length; i++)
                {
                    IQIGoodsGroup gr = groups[i];
                    if (gr.Equals(group.ParentIC, group.ParentU))
                    {
                        result++;
                        group = gr;
                        if (group.ParentIC == 0)
                            ok = true;
                        break;
                    }
                    else
                    {
                        // Reaching the last entry without a match ends the walk at the current
                        // count.
                        if (i == groups.Length - 1)
                            ok = true;
                    }
                }

                if (ok)
                {
                    break;
                }                
            }
        }

        return result;
    }

    /// <summary>
    /// Refreshes the local controls for the effective group, including the attributes inherited
    /// from ancestor groups.
    /// </summary>
    public override void RefreshLocalAttrControls(IList<Control> controls)
    {
        readFilterAttributes(controls != null);

        // Falls back to the selected group when there is no current group or its IC is 0. With no
        // group at all, there is nothing to refresh.
        if (_currentGoodsGroup == null || _currentGoodsGroup.IC == 0)
        {
            _currentGoodsGroup = ShopController.GoodsGroups.GetGroup(ShopController.GoodsGroups.GetSelectedGoodsGroup());
        }

        if (_currentGoodsGroup == null)
            return;

        long currentGroupIC = _currentGoodsGroup.IC;
        int currentGroupU = _currentGoodsGroup.U;

        if (_hasGroupFilter)
        {
            FENDANIA.Portal.PortalUtils.SplitICU(_groupAttr.Value, out currentGroupIC, out currentGroupU);
        }

        List<FENDANIA.Portal.FilterLocalAttribute> currentLocalAttrs = new List<FENDANIA.Portal.FilterLocalAttribute>();
        findAllLocalAttrs(currentLocalAttrs, currentGroupIC, currentGroupU);

        refreshLocalAttrControls(currentLocalAttrs, controls);
    }

    /// <summary>
    /// Works like the global refresh but starts from continueFrom -1. After the first population it
    /// ANDs the conditions of the leading attributes up to the first changed one, regardless of the
    /// sequence setting. It returns early when neither a global nor a local value changed.
    /// </summary>
    private void refreshLocalAttrControls(List<FENDANIA.Portal.FilterLocalAttribute> localFilterAttributes, IList<Control> controls)
    {
        if (localFilterAttributes == null || localFilterAttributes.Count == 0)
            return;

        FENDANIA.Portal.IEntityFactory factory = null;
        try
        {
            factory = FENDANIA.Portal.EntityHelper.GetEntityFactory<IGoods>();
	        FENDANIA.Portal.IEntity entity = factory.CreateNewEntity() as FENDANIA.Portal.IEntity;
            bool sequence = TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("eShop", "FilterLocalSequence"));
            TELVINIA.Utils.Data.Condition condition = new FENDANIA.Portal.Data.SqlEntityCondition();
            // A change in any global attribute forces requeries, because the global condition
            // feeds every local query.
            bool anyValueChanged = false;

            for (int i = 0; i < _globalFilterAttributes.Count; i++)
            {
                if (_globalFilterAttributes[i].ValueChanged)
                {
                    anyValueChanged = true;
                    break;
                }
            }

            int continueFrom = -1;
            if (localFilterAttributes[0].HasBeenPopulated)
            {
                for (int i = 0; i < localFilterAttributes.Count; i++)
                {
                    FENDANIA.Portal.FilterLocalAttribute attrDef = localFilterAttributes[i];

                    // A local price attribute replaces _priceAttr, so later price-aware queries
                    // use its bounds.
                    if ("Goods.FilterSortPrice".Equals(attrDef.AttributeID))
                    {                        
                        _priceAttr = attrDef;
                    }
                    else if (continueFrom == -1)
                    {
                        string[] attrValues = attrDef.Values;
                        if (attrValues != null && attrValues.Length > 0)
                        {
                            condition = condition.And(getAttributeCondition(attrDef));
                        }

                        if (attrDef.ValueChanged)
                            continueFrom = i;
                    }

                    roundPrice(attrDef);
                }

                if (!anyValueChanged && continueFrom == -1)
                    return;
            }

            // The group restriction is built here only when no global condition exists or no group
            // filter is active, and only if the global pass left it null.
            bool applyGoodsType = (_globalFilterCondition == null || !_hasGroupFilter);

            if (applyGoodsType && _groupCondition == null && _currentGoodsGroup != null)
            {
                int displayGoodsType = ShopController.GoodsGroups.GetDisplayGoodsType(_currentGoodsGroup);
                if (displayGoodsType == 0)
                    _groupCondition = buildGoodsGroupCondition(_currentGoodsGroup.IC, _currentGoodsGroup.U);
                else if (displayGoodsType == 1)
                    _groupCondition = ShopController.GoodsGroups.BuildGroupCondition(_currentGoodsGroup.IC, _currentGoodsGroup.U, false);
                else if(displayGoodsType == 2)
                    _groupCondition = new TELVINIA.Utils.Data.NonMatchingCondition();
            }

            // Attributes after continueFrom are requeried; earlier ones keep their items.
            for (int i = continueFrom + 1; i < localFilterAttributes.Count; i++)
            {
                //We need to repopulate the rest of filters
                FENDANIA.Portal.FilterLocalAttribute attrDef = localFilterAttributes[i];
                string attrPortalID = FENDANIA.Portal.EntityHelper.GetAttributeName(attrDef.AttributeID);
                
                Control control = null;
                if (controls != null)
                {
                    for (int j = 0; j < controls.Count; j++)
                    {
                        Control crtlTemp = controls[j];
                        if (crtlTemp.ID.Equals(attrDef.AttributeName))
                        {
                            control = crtlTemp;
                            break;
                        }
                    }
                }

                TELVINIA.Utils.Data.Condition conditionToUse = condition;

                // The global condition comes first, then the local chain. The group restriction
                // and then DisplayInLists are wrapped around both.
                if (_globalFilterCondition != null)
                {
                    if (conditionToUse == null)
                        conditionToUse = _globalFilterCondition;
                    else
                        conditionToUse = _globalFilterCondition.And(conditionToUse);
                }

                if (_groupCondition != null)
                    conditionToUse = _groupCondition.And(conditionToUse);

                TELVINIA.Utils.Data.Condition conditionToSet = _goodsTypeCondition.And(conditionToUse);

                // Skips the query when the attribute was last populated under an equal condition,
                // while still passing its stored condition on to later attributes.
                if (attrDef.HasBeenPopulated && attrDef.LastCondition != null && attrDef.LastCondition.Equals(conditionToSet))
                {
                    //If the conditions are the same, there is no point to repopulate the filters
                    if (attrDef.AttributeCondition != null)
                        condition = condition.And(attrDef.AttributeCondition);
                    continue;
                }

                bool handledWithMinMax = false;
                List<string> itemsForControl = new List<string>();

                // Attributes whose entity property cannot be resolved are skipped after the
                // unchanged-condition check.
                if (String.IsNullOrEmpty(attrPortalID))
                    continue;
                
                object[] vals = null;                
                if (_priceAttr != null &&
                    (_priceAttr.ValueMinValue != decimal.MaxValue && _priceAttr.ValueMinValue != decimal.MinValue) ||
                    "FilterSortPrice".Equals(attrPortalID))
                {
                    vals = getAllGoodsAttrValuesWithPriceFilter(attrPortalID, _priceAttr, conditionToSet);
                }
                else
                {                
                    // Groups the goods by the attribute column and counts each value into
                    // _GoodsCount_, ordered by value, under the query name System.GoodsFilter.
                    TELVINIA.Utils.Data.SelectQueryArgs args = new FENDANIA.Portal.Data.EntitySelectQueryArgs();
                    args.AddColumn(attrPortalID);
                    args.AddColumn(new TELVINIA.Utils.Data.LiteralSelectColumn("COUNT(*) AS [_GoodsCount_]"));
                    args.Distinct = true;
                    args.Where = conditionToSet;
                    args.QueryName = "System.GoodsFilter";
                    args.AddGroupBy(attrPortalID);
                    args.AddOrderBy(attrPortalID);
                    FENDANIA.Portal.IEntityFactory factory2 = FENDANIA.Portal.EntityHelper.GetEntityFactory<IGoods>();
                    factory2.UserParams.Add("IgnoreAttachments", "1");
                    IEnumerable<IGoods> entities = factory2.GetEntities<IGoods>(args);
                    vals = (entities != null ? entities.Cast<object>().ToArray() : null);
                }

                // Stored before the results are read, as in the global pass.
                attrDef.LastCondition = conditionToSet;
                attrDef.HasBeenPopulated = true;

                if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(vals))
                {
                    bool hasEnumTexts = FENDANIA.Portal.PortalController.Globalization.HasEnumTexts(attrDef.AttributeID);
                    FENDANIA.Portal.IQIUIText uitext = FENDANIA.Portal.PortalController.Globalization.GetUIText(attrDef.AttributeID) as FENDANIA.Portal.IQIUIText;
                    bool isBoolean = uitext != null && uitext.DataType == FENDANIA.Portal.QIDataType.Boolean;

                    List<string> itemValues = new List<string>();

                    for (int j = 0; j < vals.Length; j++)
                    {
                        object val = vals[j];
                        int count = 0;
                        IGoods goods = val as IGoods;
                        if (goods != null)
                        {
                            // Each result entity carries one distinct value together with the
                            // number of goods that have it.
                            val = FENDANIA.Portal.EntityHelper.GetEntityProperty(goods, attrPortalID);
                            count = (int)((FENDANIA.Portal.IEntity)goods)["_GoodsCount_"];
                        } 

                        object originalVal = val;
                        if (val == null || val is DBNull)
                            continue;

                        // Booleans become 1 or 0 with Yes or No labels. Enum values use their enum
                        // texts, keyed by the integer value.
                        if (isBoolean)
                        {
                            if (val is Boolean)
                                val = ((bool)val) ? 1 : 0;

                            int intVal = (int)TELVINIA.Utils.TypeConverter.ChangeType(val, typeof(int));
                            string valText = intVal.ToString(NumberFormatInfo.InvariantInfo);
                            itemsForControl.Add(string.Format("{0}|{1}",
                                                 FENDANIA.Portal.PortalController.Globalization.GetText(intVal == 1 ? "Text.Yes" : "Text.No"),
                                                 intVal));
                            itemValues.Add(valText);
                            attrDef.SetGoodsCounts(valText, count);
                        }
                        else if (hasEnumTexts)
                        {
                            int intVal = (int)TELVINIA.Utils.TypeConverter.ChangeType(val, typeof(int));
                            string valText = intVal.ToString(NumberFormatInfo.InvariantInfo);
                            itemsForControl.Add(string.Format("{0}|{1}",
                                                 FENDANIA.Portal.PortalController.Globalization.GetEnumText(attrDef.AttributeID, intVal),
                                                 intVal));
                            itemValues.Add(valText);
                            attrDef.SetGoodsCounts(valText, count);
                        }
                        else
                        {
                            string text;
                            if (originalVal == val)
                            {
                                // Decimals use invariant formatting and DateTimes the configured
                                // date format. The formatted text is both the item and the count
                                // key.
                                text = originalVal is decimal ? ((decimal)originalVal).ToString(NumberFormatInfo.InvariantInfo) :
                                          originalVal is DateTime ? FENDANIA.Portal.PortalController.FormatDateTime((DateTime)originalVal, FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy") :
                                          originalVal.ToString();
                                itemsForControl.Add(text);
                                attrDef.SetGoodsCounts(text, count);
                            }
                            else
                            {
                                itemsForControl.Add(string.Format("{0}|{1}",
                                                 val,
                                                 originalVal));
                                text = originalVal.ToString();
                            }
                            itemValues.Add(text);
                        }
                    }

                    // In sequence mode, an attribute with values narrows the attributes after it.
                    if (sequence && attrDef.Values != null && attrDef.Values.Length > 0)
                    {
                        if (attrDef.ValuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Range)
                        {
                            attrDef.SetControlItems(control, itemsForControl);
                            handledWithMinMax = true;
                            attrDef.AttributeCondition = getAttributeCondition(attrDef);
                            condition = condition.And(attrDef.AttributeCondition);
                        }
                        else
                        {
                                // Keeps only the posted values still offered for the current
                                // goods. If none survive, no condition is added.
                                List<string> newList = new List<string>(attrDef.Values.Length);
                                for (int j = 0; j < attrDef.Values.Length; j++)
                                {
                                    string valueToPlace = attrDef.Values[j];
                                    if (itemValues.IndexOf(valueToPlace) > -1)
                                    {
                                        newList.Add(valueToPlace);
                                    }
                                }
                                attrDef.Values = newList.ToArray();
                                
                            if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(attrDef.Values))
                            {
                                attrDef.AttributeCondition = getAttributeCondition(attrDef);
                                condition = condition.And(attrDef.AttributeCondition);
                            }
                        }
                    }
                }
                else
                {
                    attrDef.ClearGoodsCounts();
                }

                if (!handledWithMinMax)
                    attrDef.SetControlItems(control, itemsForControl);

                roundPrice(attrDef);
            }

            // Read by refreshParamValues when the parameters are filtered.
            _localFilterCondition = condition;
        }
        finally
        {
            FENDANIA.Portal.EntityHelper.DisposeEntityFactory(factory);
        }
    }

    /// <summary>
    /// Returns null when there is no current group; otherwise it uses the group filter value when
    /// one is set.
    /// </summary>
    public Control[] GetLocalFilterControls()
    {   
        readFilterAttributes();
        if (_currentGoodsGroup == null)
            return null;

        long currentGroupIC = _currentGoodsGroup.IC;
        int currentGroupU = _currentGoodsGroup.U;

        if (_hasGroupFilter)
        {
            FENDANIA.Portal.PortalUtils.SplitICU(_groupAttr.Value, out currentGroupIC, out currentGroupU);
        }

        return GetLocalFilterControls(currentGroupIC, currentGroupU);
    }

    /// <summary>
    /// Refreshes the attributes without binding any controls, then returns their Control properties
    /// in order.
    /// </summary>
    public Control[] GetLocalFilterControls(long groupIC, int groupU)
    {   
        List<FENDANIA.Portal.FilterLocalAttribute> currentLocalAttrs = new List<FENDANIA.Portal.FilterLocalAttribute>();
        findAllLocalAttrs(currentLocalAttrs, groupIC, groupU);

        refreshLocalAttrControls(currentLocalAttrs, null);

        List<Control> currnetLocalControls = new List<Control>();
        for (int i = 0; i < currentLocalAttrs.Count; i++)
        {
            currnetLocalControls.Add(currentLocalAttrs[i].Control);
        }

        return currnetLocalControls.ToArray();
    }

    /// <summary>
    /// Collects local attributes from the root down to the given group: the recursion adds the
    /// ancestors' attributes first, then this level's. An attribute that is global, or already
    /// taken from an ancestor with the same IC and U, is skipped. Each level's new attributes are
    /// sorted by Order before being appended.
    /// </summary>
    private void findAllLocalAttrs(List<FENDANIA.Portal.FilterLocalAttribute> attributes, long groupIC, int groupU)
    {
        IQIGoodsGroup group = ShopController.GoodsGroups.Controller.GetGroup(groupIC, groupU);
        // The root ends the recursion, as does a group that cannot be found.
        if (group != null && !group.IsRoot)
            findAllLocalAttrs(attributes, group.ParentIC, group.ParentU);

        List<FENDANIA.Portal.FilterLocalAttribute> newAttrs = new List<FENDANIA.Portal.FilterLocalAttribute>();
        for (int i = 0; i < _localFilterAttributes.Count; i++)
        {
            FENDANIA.Portal.FilterLocalAttribute attr = _localFilterAttributes[i];
            // A match either on the group's GoodsGroupIC and GoodsGroupU or on the pair passed in
            // counts.
            if ((group != null && attr.IsInGroup(group.GoodsGroupIC, group.GoodsGroupU)) || attr.IsInGroup(groupIC, groupU))
            {
                bool found = false;
                for (int j = 0; j < _globalFilterAttributes.Count; j++)
                {
                    FENDANIA.Portal.FilterAttribute gA = _globalFilterAttributes[j];
                    if (gA.IC.Equals(attr.IC) && gA.U.Equals(attr.U))
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                    continue;

                for (int j = 0; j < attributes.Count; j++)
                {
                    FENDANIA.Portal.FilterAttribute gA = attributes[j];
                    if (gA.IC.Equals(attr.IC) && gA.U.Equals(attr.U))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // Price bounds are rounded each time the attribute is collected.
                    if ("Goods.FilterSortPrice".Equals(attr.AttributeID))
                    {
                        roundPrice(attr);
                    }

                    newAttrs.Add(attr);
                }
            }
        }

        // Levels that contribute nothing leave the list untouched.
        if (newAttrs.Count == 0)
            return;

        newAttrs.Sort(new Comparison<FENDANIA.Portal.FilterLocalAttribute>(delegate(FENDANIA.Portal.FilterLocalAttribute attr1, FENDANIA.Portal.FilterLocalAttribute attr2)
        {
            return attr1.Order.CompareTo(attr2.Order);
        }));

        attributes.AddRange(newAttrs);
    }

    /// <summary>
    /// Applies the posted filter values in three stages: global attributes, local attributes, then
    /// parameters. Each attribute stage refreshes its controls after the values are set. Parameter
    /// values are recomputed at the end when anything changed or the group changed.
    /// </summary>
    protected override void parseFilters(System.Collections.Specialized.NameValueCollection filters)
    {
        readFilterAttributes();
        // Returns when there is nothing to filter. The local part counts as empty when
        // _localFilterCondition is null or there are no local attributes.
        if ((_globalFilterAttributes == null || _globalFilterAttributes.Count == 0) && 
            (_localFilterCondition == null || _localFilterAttributes == null || _localFilterAttributes.Count == 0) && 
            (_paramGroupsList == null || _paramGroupsList.Count == 0))
            return;

        // Falls back to the selected group when there is no current group or its IC is 0.
        if (_currentGoodsGroup == null || _currentGoodsGroup.IC == 0)
        {
            _currentGoodsGroup = ShopController.GoodsGroups.GetGroup(ShopController.GoodsGroups.GetSelectedGoodsGroup());
        }

        // filterValues, read below, is keyed by ICU and maps each key to its posted values.
        base.parseFilters(filters);
        string[] disabledFilters = null;
        // For a missing or anonymous user, DisableAnonymousFilters lists attribute IDs or
        // parameter names whose values are cleared, separated by commas and compared trimmed and
        // without regard to case. SingleOrDefault throws if the list names the same filter twice.
        FENDANIA.Portal.IUser user = FENDANIA.Portal.PortalController.GetUser();
        if (user == null || user.IsAnonymous)
        {
            string attrs = FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "DisableAnonymousFilters");
            if (!string.IsNullOrEmpty(attrs))
            {
                disabledFilters = attrs.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        bool handledGlobalAttrs = false;
        if (_globalFilterAttributes.Count > 0)
        {
            for (int i = 0; i < _globalFilterAttributes.Count; i++)
            {
                FENDANIA.Portal.FilterAttribute attr = _globalFilterAttributes[i];

                if (disabledFilters != null)
                {
                    string disabled = disabledFilters.SingleOrDefault(x => attr.AttributeID.Equals(x.Trim(), StringComparison.InvariantCultureIgnoreCase));
                    if (disabled != null)
                    {                        
                        attr.Values = null;
                        continue;
                    }
                }

                List<string> vals;
                // A key that was not posted clears the attribute's values.
                if (filterValues.TryGetValue(attr.ICU, out vals))
                    attr.Values = vals.ToArray();
                else
                    attr.Values = null;

                // Records whether any global value changed, which later triggers the parameter
                // recount.
                if(!handledGlobalAttrs && attr.ValueChanged)
                {
                    handledGlobalAttrs = true;
                }
            }

            // The global refresh must run before the local one, since the local pass reads
            // _globalFilterCondition and _groupCondition.
            RefreshGlobalAttrControls(null);
        }

        bool handledLocalAttrs = false;
        if (_localFilterAttributes.Count > 0)
        {
            for (int i = 0; i < _localFilterAttributes.Count; i++)
            {
                FENDANIA.Portal.FilterLocalAttribute attr = _localFilterAttributes[i];

                if (disabledFilters != null)
                {
                    string disabled = disabledFilters.SingleOrDefault(x => attr.AttributeID.Equals(x.Trim(), StringComparison.InvariantCultureIgnoreCase));
                    if (disabled != null)
                    {                        
                        attr.Values = null;
                        continue;
                    }
                }

                List<string> vals;
                if (filterValues.TryGetValue(attr.ICU, out vals))
                    attr.Values = vals.ToArray();
                else
                    attr.Values = null;

                if(!handledLocalAttrs && attr.ValueChanged)
                {
                    handledLocalAttrs = true;
                }
            }

            RefreshLocalAttrControls(null);
        }

        bool handledParams = false;

        // The group filter may have changed the effective group, so it is resolved again before
        // the parameters are loaded.
        checkCurrentGroup();

        // Parameters and price bounds are reloaded only when the effective group differs from the
        // one they were loaded for.
        if (_currentGoodsGroup != null && (_paramsGroupIC != _currentGoodsGroup.IC || !_paramsGroupU.Equals(_currentGoodsGroup.U)))
        {
            initializeParams(_currentGoodsGroup.IC, _currentGoodsGroup.U);
            initializeMinMaxPrices(_currentGoodsGroup.IC, _currentGoodsGroup.U);
            handledParams = true;
        }

        bool handledParamsValues = false;
        // Parameters use the same disabled list, matched by ParamName, and the same posted values
        // keyed by ICU.
        if (_paramGroupsList != null)
        {
            for (int j = 0; j < _paramGroupsList.Count; j++)
            {
                List<FilterGoodsParam> paramsList = _params[_paramGroupsIDList[j]];

                for (int i = 0; i < paramsList.Count; i++)
                {
                    var param = paramsList[i];

                    if (disabledFilters != null)
                    {
                        string disabled = disabledFilters.SingleOrDefault(x => param.ParamName.Equals(x.Trim(), StringComparison.InvariantCultureIgnoreCase));
                        if (disabled != null)
                        {                            
                            param.Values = null;
                            continue;
                        }
                    }

                    List<string> vals;
                    if (filterValues.TryGetValue(param.ICU, out vals))
                        param.Values = vals.ToArray();
                    else
                        param.Values = null;

                    if(!handledParamsValues && param.ValueChanged)
                    {
                        handledParamsValues = true;
                    }
                }
            }
        }

        // Recounts the parameter values under every current condition when any value or the group
        // changed.
        if (_currentGoodsGroup != null && (handledGlobalAttrs || handledLocalAttrs || handledParamsValues || handledParams))
        {
            refreshParamValues(_currentGoodsGroup.IC, _currentGoodsGroup.U, true);            
        }
    }

    /// <summary>
    /// Returns null when there is no current group; otherwise it uses the group filter value when
    /// one is set.
    /// </summary>
    public string[] GetValues(string attributeID)
    {
        readFilterAttributes();
        if (_currentGoodsGroup == null)
            return null;

        long groupIC = _currentGoodsGroup.IC;
        int groupU = _currentGoodsGroup.U;

        if (_hasGroupFilter)
        {
            FENDANIA.Portal.PortalUtils.SplitICU(_groupAttr.Value, out groupIC, out groupU);
        }

        List<FENDANIA.Portal.FilterLocalAttribute> currentLocalAttrs = new List<FENDANIA.Portal.FilterLocalAttribute>();
        findAllLocalAttrs(currentLocalAttrs, groupIC, groupU);

        return GetValues(attributeID, groupIC, groupU);
    }

    /// <summary>
    /// Searches global attributes by entity attribute name first, then the local attributes of the
    /// given group. Returns that attribute's Values, which can be null, or null when no attribute
    /// matches.
    /// </summary>
    public string[] GetValues(string attributeID, long groupIC, int groupU)
    {
        readFilterAttributes();

        if (_globalFilterAttributes.Count > 0)
        {
            for (int i = 0; i < _globalFilterAttributes.Count; i++)
            {
                FENDANIA.Portal.FilterAttribute attr = _globalFilterAttributes[i];
                // GetAttributeName maps the stored Goods.* ID to the entity property name that
                // callers pass in.
                if (FENDANIA.Portal.EntityHelper.GetAttributeName(attr.AttributeID).Equals(attributeID))
                {
                    //This is a global filter attribute
                    return attr.Values;
                }
            }
        }

        List<FENDANIA.Portal.FilterLocalAttribute> currentLocalAttrs = new List<FENDANIA.Portal.FilterLocalAttribute>();
        findAllLocalAttrs(currentLocalAttrs, groupIC, groupU);

        for (int i = 0; i < currentLocalAttrs.Count; i++)
        {
            FENDANIA.Portal.FilterLocalAttribute attr = currentLocalAttrs[i];
            if (FENDANIA.Portal.EntityHelper.GetAttributeName(attr.AttributeID).Equals(attributeID))
            {
                return attr.Values;
            }
        }

        return null;
    }

    /// <summary>
    /// ANDs the conditions of all global attributes with selected values, except the group ones,
    /// with the stored group restriction and the price condition. It then adds the local attributes
    /// of the effective group. Only the local conditions are also reported to conditionsList, keyed
    /// by AttributeID.
    /// </summary>
    protected override TELVINIA.Utils.Data.Condition getAttributesCondition(List<Tuple<string, TELVINIA.Utils.Data.Condition>> conditionsList)
    {
        TELVINIA.Utils.Data.Condition condition = new FENDANIA.Portal.Data.SqlEntityCondition();
        if (_globalFilterAttributes.Count > 0)
        {
            for (int i = 0; i < _globalFilterAttributes.Count; i++)
            {
                FENDANIA.Portal.FilterAttribute attr = _globalFilterAttributes[i];
                string[] vals = attr.Values;
                if (vals == null || vals.Length == 0)
                    continue;

                // Group attributes are covered by _groupCondition, added below.
                if ("Goods.GroupName".Equals(attr.AttributeID) || "Goods.GroupCode".Equals(attr.AttributeID))
                    continue;

                TELVINIA.Utils.Data.Condition c2 = getAttributeCondition(attr.ICU, attr.AttributeID, vals);
                condition = condition.And(c2);
            }

            if (_groupCondition != null)
            {   
                condition = condition.And(_groupCondition);
            }

            if (_priceAttr != null && _priceAttr.Values != null && _priceAttr.Values.Length > 0)
            {
                condition = condition.And(getAttributeCondition(_priceAttr));
            }
        }

        // Local conditions are added only when a current group exists.
        if (_currentGoodsGroup != null)
        {
            long groupIC = _currentGoodsGroup.IC;
            int groupU = _currentGoodsGroup.U;

            if (_hasGroupFilter)
            {
                FENDANIA.Portal.PortalUtils.SplitICU(_groupAttr.Value, out groupIC, out groupU);
            }

            List<FENDANIA.Portal.FilterLocalAttribute> currentLocalAttrs = new List<FENDANIA.Portal.FilterLocalAttribute>();
            findAllLocalAttrs(currentLocalAttrs, groupIC, groupU);
            
            for (int i = 0; i < currentLocalAttrs.Count; i++)
            {
                FENDANIA.Portal.FilterLocalAttribute attr = currentLocalAttrs[i];

                string[] vals = attr.Values;
                if (vals == null || vals.Length == 0)
                    continue;

                TELVINIA.Utils.Data.Condition c = getAttributeCondition(attr.ICU, attr.AttributeID, vals);
                condition = condition.And(c);
                if (conditionsList != null)
                {
                    conditionsList.Add(new Tuple<string, TELVINIA.Utils.Data.Condition>(attr.AttributeID, c));
                }
            }
        }

        return condition;
    }

    /// <summary>
    /// Loads the parameter definitions of a goods group and fills the parallel group lists and the
    /// _params dictionary. It then loads the unfiltered value counts. A repeated call for the same
    /// group returns after initializeParamDefs.
    /// </summary>
    private void initializeParams(long goodsGroupIC, int goodsGroupU)
    {
        initializeParamDefs();

        // The cache key is updated before the query runs, so a failing query is not retried for
        // the same group.
        if (_paramsGroupIC == goodsGroupIC && _paramsGroupU == goodsGroupU)
            return;

        _paramsGroupIC = goodsGroupIC;
        _paramsGroupU = goodsGroupU;

        // Group IC and U are numbers formatted straight into the exec statement.
        string sql = string.Format("exec {0}qi_GetGoodsParamValues {1}, {2}", FENDANIA.Portal.PortalController.Settings.GetDBSchema(), goodsGroupIC, goodsGroupU);

        using (TELVINIA.Utils.Data.SqlHelper helper = new TELVINIA.Utils.Data.SqlHelper(FENDANIA.Portal.PortalController.Settings.ConnectionString))
        {
            TELVINIA.Utils.Data.SqlHelper.MultiProblemHandledQuery(delegate
            {
                _paramsTable = helper.ExecSqlDataSet(sql).Tables[0];
            });
        }

        _params = new Dictionary<string, List<FilterGoodsParam>>();
        _paramGroupsList = new List<string>();
        _paramGroupsIDList = new List<string>();
        List<FilterGoodsParam> params1 = null;
        long paramGroupsIC = 0;
        int paramGroupsU = 0;

        long paramsIC = 0;
        int paramsU = 0;
        FilterGoodsParam param = null;

        bool alreadyInserted = false;

        Dictionary<string, object> inserted = new Dictionary<string, object>();
        // The rows are copied into a list before the walk.
        List<DataRow> rows = new List<DataRow>(_paramsTable.Rows.Count);
        foreach (DataRow row in _paramsTable.Rows)
        {
            rows.Add(row);
        };

        // Rows are expected to be grouped by parameter group and then by parameter; a new group or
        // parameter starts when its pair differs from the previous row. A parameter already met
        // under any group is skipped together with its following rows, so each parameter appears
        // only once.
        foreach (DataRow row in rows)
        {
            long paramGroupIC = (long)row["ParamGroupIC"];
            int paramGroupU = (int)row["ParamGroupU"];
            string paramGroupName = row["ParamGroupName"] as string;
            long paramIC = (long)row["ParamIC"];
            int paramU = (int)row["ParamU"];
            string paramName = row["ParamName"] as string;
            int paramType = (int)row["ParamType"];
            int valuesDisplayType = (int)row["ValuesDisplayType"];
            int valuesSelectionType = (int)row["ValuesSelectionType"];
            long? measurementUnitIC = (long?)checkValue(row["MeasurementUnitIC"]);
            int? measurementUnitU = (int?)checkValue(row["MeasurementUnitU"]);
            long? staticValueIC = (long?)checkValue(row["StaticValueIC"]);
            int? staticValueU = (int?)checkValue(row["StaticValueU"]);
            string staticValue = row["StaticValue"] as string;

            if (paramGroupsIC != paramGroupIC || !(paramGroupsU == paramGroupU))
            {
                params1 = new List<FilterGoodsParam>();
                string ID = (paramGroupIC.ToString() + "_" + paramGroupU.ToString());
                // A parameter group that reappears later in the rows reuses its existing list and
                // keeps its first name.
                if (!_params.ContainsKey(ID))
                {
                    _params.Add(ID, params1);
                    _paramGroupsIDList.Add(ID);
                    _paramGroupsList.Add(paramGroupName);
                }
                else 
                {
                    params1 = _params[ID];
                }

                paramGroupsIC = paramGroupIC;
                paramGroupsU = paramGroupU;

                // Resetting the parameter pair makes the first row of a new group always start a
                // parameter.
                paramsIC = 0;
                paramsU = 0;
            }

            if (paramsIC != paramIC || !paramsU.Equals(paramU))
            {
                var val = paramIC.ToString() + "_" + paramU.ToString();
                if (inserted.ContainsKey(val))
                {
                    alreadyInserted = true;
                    continue;
                }
                else
                {
                    alreadyInserted = false;
                    inserted.Add(val, null);
                }
                
                param = new FilterGoodsParam(paramIC, paramU, paramName, paramType, valuesDisplayType, valuesSelectionType, measurementUnitIC, measurementUnitU);
                params1.Add(param);

                paramsIC = paramIC;
                paramsU = paramU;

                // Each redefinition row for the parameter adds an enum display text, its limit
                // value and its redefinition value.
                DataRow[] redefs = FENDANIA.Portal.FilterController.paramValuesRedefTable.Select(string.Format("(ParamIC = {0}) AND (ParamU = {1})", paramIC, paramU));
                if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(redefs))
                {
                    for (int j = 0; j < redefs.Length; j++)
                    {
                        DataRow redefRow = redefs[j];
                        string textId = redefRow["TextID"] as string;

                        decimal limitValue = (decimal)redefRow["LimitValue"];
                        int redefValue = (int)redefRow["RedefinitionValue"];
                        param.AddRedefinition(FENDANIA.Portal.PortalController.Globalization.GetEnumText(textId, redefValue), limitValue, redefValue);
                    }
                }
            }
            else if (alreadyInserted)
            {
                continue;
            }

            // Box-displayed parameters collect one static value from each row that supplies both
            // IC and U.
            if (valuesDisplayType == FENDANIA.Portal.FilterAttribute.DISPLAY_TYPE_BOX && param != null && staticValueIC != null && staticValueU != null)
            {
                param.AddStaticValue((long)staticValueIC, (int)staticValueU, staticValue);
            }
        }

        // The first load counts values without any filter applied.
        refreshParamValues(goodsGroupIC, goodsGroupU, false);
    }

    /// <summary>
    /// Turns DBNull into null so the nullable casts succeed.
    /// </summary>
    private object checkValue(object value)
    {
        if (value is DBNull)
            return null;

        return value;
    }

    /// <summary>
    /// Extends the base parameter condition. For each posted key that names a parameter definition,
    /// it ANDs an OR of EXISTS subqueries over qi_GoodsParamValues, one per posted value. The
    /// subquery shape depends on the parameter type and its values selection type.
    /// </summary>
    protected override TELVINIA.Utils.Data.Condition getParamsCondition(List<Tuple<string, TELVINIA.Utils.Data.Condition>> conditionsList)
    {
        TELVINIA.Utils.Data.Condition condition = base.getParamsCondition(conditionsList);
        string schema = FENDANIA.Portal.PortalController.Settings.GetDBSchema();
        // Written in front of the outer IC and U column names of every subquery exactly as given.
        string schemaAlias = "/*DBSCHEMA*/.";

        if (condition == null)
            condition = new TELVINIA.Utils.Data.LiteralCondition();

        foreach (var item in filterValues)
        {
            string itemKey = item.Key;
            List<string> vals = item.Value;

            DataRow row;
            if (FENDANIA.Portal.FilterController.paramsDef.TryGetValue(itemKey, out row))
            {
                long paramIC = (long)row["IC"];
                int paramU = (int)row["U"];
                int paramType = (int)row["ParamType"];
                int valuesSelectionType = (int)row["ValuesSelectionType"];

                TELVINIA.Utils.Data.Condition orCond = new FENDANIA.Portal.Data.SqlEntityCondition();

                // Looks the parameter up among the loaded ones; it can be null if parameters were
                // not loaded for this group.
                FilterGoodsParam paramAttr = GetParam(itemKey);

                for (int j = 0; j < vals.Count; j++)
                {
                    string sql = null;
                    var value = vals[j];
                    bool hasAssociatedLimitValue = false;
                    decimal limitValue = default(decimal);
                    // A posted value equal to a redefinition value is replaced by that
                    // redefinition's limit value, and the previous redefinition's limit becomes
                    // the lower bound. Example: limits 10, 20 and 50 with values 1, 2 and 3.
                    // Posting "2" gives Value > 10 AND Value <= 20, and posting "1" gives Value >
                    // 0 AND Value <= 10.
                    List<FilterGoodsParamRedefinition> redefinitions = paramAttr?.Redefinitions;
                    if (paramAttr != null && redefinitions != null)
                    {
                        for (int k = 0; k < redefinitions.Count; k++)
                        {
                            FilterGoodsParamRedefinition redefValue = redefinitions[k];
                            if (redefValue.RedefinitionValue.ToString(CultureInfo.InvariantCulture) == value)
                            {
                                value = redefValue.LimitValue.ToString(CultureInfo.InvariantCulture);
                                hasAssociatedLimitValue = true;
                                if (k > 0)
                                    limitValue = paramAttr.Redefinitions[k - 1].LimitValue;
                                break;
                            }
                        }
                    }

                    if (paramType == (int)Shared.FilterGoods.ParameterType.Number)
                    {
                        if (valuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Exists)
                        {
                            // With a matching redefinition, Exists spans from the first limit to
                            // the last one. In the example above that is Value > 10 AND Value <=
                            // 50.
                            if (hasAssociatedLimitValue)
                            {
                                decimal minValueDecimal = redefinitions[0].LimitValue;
                                decimal maxValueDecimal = redefinitions[redefinitions.Count - 1].LimitValue;

                                sql = string.Format(
                                @" EXISTS (SELECT * FROM {0} gpv " +
                                @" WHERE gpv.GoodsIC = {1}IC AND gpv.GoodsU = {1}U AND gpv.ParamIC = {2} AND gpv.ParamU = {3} AND gpv.Value > {4} AND gpv.Value <= {5})",
                                TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_GoodsParamValues"), schemaAlias, paramIC, paramU,
                                TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(minValueDecimal), TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(maxValueDecimal));
                            }
                            else
                            {
                                // Without one, any non-null number counts.
                                sql = string.Format(
                                @" EXISTS (SELECT * FROM {0} gpv " +
                                @" WHERE gpv.GoodsIC = {1}IC AND gpv.GoodsU = {1}U AND gpv.ParamIC = {2} AND gpv.ParamU = {3} AND gpv.Value IS NOT NULL)",
                                TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_GoodsParamValues"), schemaAlias, paramIC, paramU);
                            }
                        }
                        else if (valuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Range)
                        {
                            // The value holds "min|max", with commas read as decimal points.
                            // Example: "5,5|20" selects 5.5 to 20 inclusive. A value that does not
                            // split into two parsable parts adds nothing.
                            string[] minmax = value.Split('|');
                            if (minmax.Length == 2)
                            {
                                decimal minValueDecimal;
                                decimal maxValueDecimal;

                                if (decimal.TryParse(minmax[0].Replace(",", "."), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out minValueDecimal) &&
                                    decimal.TryParse(minmax[1].Replace(",", "."), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out maxValueDecimal))
                                {
                                    sql = string.Format(
                                    @" EXISTS (SELECT * FROM {0} gpv " +
                                    @" WHERE gpv.GoodsIC = {1}IC AND gpv.GoodsU = {1}U AND gpv.ParamIC = {2} AND gpv.ParamU = {3} AND gpv.Value >= {4} AND gpv.Value <= {5})",
                                    TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_GoodsParamValues"), schemaAlias, paramIC, paramU,
                                    TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(minValueDecimal), TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(maxValueDecimal));
                                }
                            }
                        }
                        else
                        {
                            // A value that is not a number makes decimal.Parse throw.
                            decimal valueDecimal = decimal.Parse(value.Replace(",", "."), NumberFormatInfo.InvariantInfo);
                            string condText;
                            if (hasAssociatedLimitValue)
                            {
                                if (valueDecimal == limitValue)
                                    condText = string.Format("gpv.Value = {0}", TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(valueDecimal));
                                else
                                    condText = string.Format("gpv.Value > {0} AND gpv.Value <= {1}", TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(limitValue), TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(valueDecimal));

                            }
                            else
                            {
                                condText = string.Format("gpv.Value = {0}", TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(valueDecimal));
                            }

                            sql = string.Format(
                            @" EXISTS (SELECT * FROM {0} gpv " +
                            @" WHERE gpv.GoodsIC = {1}IC AND gpv.GoodsU = {1}U AND gpv.ParamIC = {2} AND gpv.ParamU = {3} AND {4})",
                            TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_GoodsParamValues"), schemaAlias, paramIC, paramU,
                            condText);
                        }
                    }
                    else if (paramType == (int)Shared.FilterGoods.ParameterType.Existence)
                    {
                        // Existence parameters either require Existence = 1, or turn the posted
                        // value into a bool and match Existence 1 or 0.
                        if (valuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Exists)
                        {
                            sql = string.Format(
                            @" EXISTS (SELECT * FROM {0} gpv " +
                            @" WHERE gpv.GoodsIC = {1}IC AND gpv.GoodsU = {1}U AND gpv.ParamIC = {2} AND gpv.ParamU = {3} AND gpv.Existence = 1)",
                            TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_GoodsParamValues"), schemaAlias, paramIC, paramU);
                        }
                        else
                        {
                            bool valueBool = TELVINIA.Utils.Tools.StringToBool(value);
                            sql = string.Format(
                            @" EXISTS (SELECT * FROM {0} gpv " +
                            @" WHERE gpv.GoodsIC = {1}IC AND gpv.GoodsU = {1}U AND gpv.ParamIC = {2} AND gpv.ParamU = {3} AND gpv.Existence = " + (valueBool ? "1" : "0") + ")",
                            TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_GoodsParamValues"), schemaAlias, paramIC, paramU);
                        }
                    }
                    else if (paramType == (int)Shared.FilterGoods.ParameterType.Reference)
                    {
                        if (valuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Exists)
                        {
                            sql = string.Format(
                            @" EXISTS (SELECT * FROM {0} gpv " +
                            @" WHERE gpv.GoodsIC = {1}IC AND gpv.GoodsU = {1}U AND gpv.ParamIC = {2} AND gpv.ParamU = {3} AND gpv.ParamValueIC IS NOT NULL AND gpv.ParamValueU IS NOT NULL)",
                            TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_GoodsParamValues"), schemaAlias, paramIC, paramU);
                        }
                        else
                        {
                            long dictICValue;
                            int dictUValue;
                            // Reference values are group-style keys split into the parameter
                            // value's IC and U, matched through qi_ParamValues.
                            FENDANIA.Portal.PortalUtils.SplitICU(value, out dictICValue, out dictUValue);

                            sql = string.Format(
                            @" EXISTS (SELECT * FROM {0} gpv " +
                            @" INNER JOIN {1} pv ON pv.IC = gpv.ParamValueIC AND pv.U = gpv.ParamValueU " +
                            @" WHERE gpv.GoodsIC = {2}IC AND gpv.GoodsU = {2}U AND gpv.ParamIC = {3} AND gpv.ParamU = {4} AND pv.IC = {5} AND pv.U = {6})",
                            TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_GoodsParamValues"),
                            TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_ParamValues"),
                            schemaAlias, paramIC, paramU, dictICValue, dictUValue);
                        }
                    }
                    else if (paramType == (int)Shared.FilterGoods.ParameterType.Text)
                    {
                        if (valuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Exists)
                        {
                            sql = string.Format(
                            @" EXISTS (SELECT * FROM {0} gpv " +
                            @" WHERE gpv.GoodsIC = {1}IC AND gpv.GoodsU = {1}U AND gpv.ParamIC = {2} AND gpv.ParamU = {3} AND gpv.TextValue IS NOT NULL)",
                            TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_GoodsParamValues"), schemaAlias, paramIC, paramU);
                        }
                        else
                        {
                            // Text values are compared as literals rendered by MakeSQLValue.
                            sql = string.Format(
                            @" EXISTS (SELECT * FROM {0} gpv " +
                            @" WHERE gpv.GoodsIC = {1}IC AND gpv.GoodsU = {1}U AND gpv.ParamIC = {2} AND gpv.ParamU = {3} AND gpv.TextValue = {4})",
                            TELVINIA.Utils.Data.SqlHelper.MakeTableName(schema, "qi_GoodsParamValues"), schemaAlias, paramIC, paramU, TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(value));
                        }
                    }
                    else
                    {
                        // An unknown parameter type is logged and the value is skipped.
                        FENDANIA.Portal.PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "Filter", paramIC + "_" + paramU, "Unknown ParamType: " + paramType.ToString());
                        continue;
                    }

                    if (!String.IsNullOrEmpty(sql))
                        orCond = orCond.Or(new TELVINIA.Utils.Data.LiteralCondition(sql));
                }

                // Values of one parameter are ORed and different parameters are ANDed.
                condition = condition.And(orCond);
                if (conditionsList != null)
                {
                    // The report key is the parameter's ICU, or the IC_U pair from the definition
                    // when the parameter is not loaded.
                    string pGroupAttr = (paramAttr != null ? paramAttr.ICU : (paramIC + "_" + paramU));
                    conditionsList.Add(new Tuple<string, TELVINIA.Utils.Data.Condition>(pGroupAttr, orCond));
                }
            }
        }
        
        return condition;
    }

    /// <summary>
    /// Returns null when there is no current group; otherwise it uses the group filter value when
    /// one is set.
    /// </summary>
    public List<Tuple<string, string, List<Tuple<string, string, Control>>>> GetParamControls()
    {
        readFilterAttributes();
        if (_currentGoodsGroup == null)
            return null;

        long groupIC = _currentGoodsGroup.IC;
        int groupU = _currentGoodsGroup.U;

        if (_hasGroupFilter)
        {
            FENDANIA.Portal.PortalUtils.SplitICU(_groupAttr.Value, out groupIC, out groupU);
        }

        return GetParamControls(groupIC, groupU);
    }

    /// <summary>
    /// Returns, per parameter group in load order, its key, its name and a list of (ICU, ParamName,
    /// Control) for its parameters.
    /// </summary>
    private List<Tuple<string, string, List<Tuple<string, string, Control>>>> GetParamControls(long groupIC, int groupU)
    {
        readFilterAttributes();
        initializeParams(groupIC, groupU);
        if (_paramGroupsIDList == null)
            return null;

        List<Tuple<string, string, List<Tuple<string, string, Control>>>> result = new List<Tuple<string, string, List<Tuple<string, string, Control>>>>();
        for (int i = 0; i < _paramGroupsIDList.Count; i++)
        {
            string paramGroupID = _paramGroupsIDList[i];
            string paramGroupName = _paramGroupsList[i];
            List<Tuple<string, string, Control>> controlsForGroup = new List<Tuple<string, string, Control>>();
            List<FilterGoodsParam> paramsForGroup = _params[paramGroupID];
            for (int j = 0; j < paramsForGroup.Count; j++)
            {
                FilterGoodsParam param = paramsForGroup[j];
                controlsForGroup.Add(new Tuple<string, string, Control>(param.ICU, param.ParamName, param.Control));
            }

            result.Add(new Tuple<string, string, List<Tuple<string, string, Control>>>(paramGroupID, paramGroupName, controlsForGroup));
        }

        return result;
    }
    
    /// <summary>
    /// Requires loaded parameters; before initializeParams these lists are null.
    /// </summary>
    public string[] GetParamGroupIDs()
    {
        return _paramGroupsIDList.ToArray();
    }

    public string[] GetParamGroupNames()
    {
        return _paramGroupsList.ToArray();
    }

    /// <summary>
    /// Returns null for an unknown key.
    /// </summary>
    public string GetParamGroupName(string paramGroupID)
    {
        int index = _paramGroupsIDList.IndexOf(paramGroupID);
        return index == -1 ? null : _paramGroupsList[index];
    }

    /// <summary>
    /// Recomputes the values offered for every parameter, with goods counts. Slot 0 of
    /// conditionsList runs one query for all parameters under every parameter selection. Each
    /// selected parameter adds a slot whose query covers only that parameter, under all selections
    /// except its own, so a choice does not hide its own alternatives. Without
    /// applyFilterConditions only slot 0 runs, unfiltered.
    /// </summary>
    private void refreshParamValues(long goodsGroupIC, int goodsGroupU, bool applyFilterConditions)
    {   
        string mainJoin = string.Empty;
        List<Tuple<FilterGoodsParam, TELVINIA.Utils.Data.Condition>> conditionsList = new List<Tuple<FilterGoodsParam, TELVINIA.Utils.Data.Condition>>();

        TELVINIA.Utils.Data.Condition globalCondition = null;
        TELVINIA.Utils.Data.Condition mainCondition = null;
        // Slot 0 is reserved now and replaced once all parameter conditions are known.
        conditionsList.Add(new Tuple<FilterGoodsParam, TELVINIA.Utils.Data.Condition>(FilterGoodsParam.Empty, null));

        if (applyFilterConditions)
        {
            mainCondition = new FENDANIA.Portal.Data.SqlEntityCondition();
            globalCondition = new FENDANIA.Portal.Data.SqlEntityCondition();

            if(_globalFilterCondition != null)
                globalCondition = globalCondition.And(_globalFilterCondition);

            if (_localFilterCondition != null)
                globalCondition = globalCondition.And(_localFilterCondition);

            // A slot is added only for parameters that produce a condition.
            if (_paramGroupsList != null)
            {
                for (int pgInd = 0; pgInd < _paramGroupsList.Count; pgInd++)
                {
                    List<FilterGoodsParam> paramsList = _params[_paramGroupsIDList[pgInd]];
                    TELVINIA.Utils.Data.Condition itemCondition = null;
                    for (int i = 0; i < paramsList.Count; i++)
                    {
                        FilterGoodsParam fg = paramsList[i];
                        itemCondition = getParamConditionList(fg);
                        if (itemCondition != null)
                        {
                            mainCondition = mainCondition.And(itemCondition);
                            conditionsList.Add(new Tuple<FilterGoodsParam, TELVINIA.Utils.Data.Condition>(fg, itemCondition));
                        }
                    }
                }
            }

            // A group filter replaces the group whose goods are counted.
            if (_hasGroupFilter)
            {
                IQIGoodsGroup gr = ShopController.GoodsGroups.GetGroup(_groupAttr.Value);
                if (gr != null)
                {
                    goodsGroupIC = gr.IC;
                    goodsGroupU = gr.U;
                }
            }
        }

        conditionsList[0] = new Tuple<FilterGoodsParam, TELVINIA.Utils.Data.Condition>(FilterGoodsParam.Empty, mainCondition);

        // All parameter values are cleared up front, so parameters that get no rows show nothing.
        if (_paramGroupsList != null)
        {
            for (int k = 0; k < _paramGroupsList.Count; k++)
            {
                List<FilterGoodsParam> paramsList = _params[_paramGroupsIDList[k]];
                for (int i = 0; i < paramsList.Count; i++)
                {
                    FilterGoodsParam fg = paramsList[i];
                    fg.ClearParamValues();                    
                }
            }
        }

        for (int h = 0; h < conditionsList.Count; h++)
        {
            var orAller = conditionsList[h];        
            mainCondition = orAller.Item2;

            string condString = string.Empty;
            if (applyFilterConditions)
            {
                // For a parameter slot, the condition is rebuilt from every other slot, leaving
                // out its own.
                if (h > 0)
                {
                    mainCondition = new FENDANIA.Portal.Data.SqlEntityCondition();
                    for (int i = 1; i < conditionsList.Count; i++)
                    {
                        if (i == h)
                            continue;

                        mainCondition = mainCondition.And(conditionsList[i].Item2);
                    }
                }

                // The global and local conditions are rendered with format "g" and joined against
                // qi_Goods as alias g. A condition that mentions FilterSortPrice ends the whole
                // method, so the remaining slots are not queried.
                string groupCond = globalCondition.ToString("g");
                if (!string.IsNullOrEmpty(groupCond))
                {
                    if (groupCond.Contains("FilterSortPrice"))
                        return;

                    mainJoin = string.Format(@"INNER JOIN {0}qi_Goods g ON g.IC = gpv.GoodsIC AND g.U = gpv.GoodsU", FENDANIA.Portal.PortalController.Settings.GetDBSchema());
                    mainCondition = mainCondition.And(new TELVINIA.Utils.Data.LiteralCondition(groupCond));
                }

                condString = mainCondition.ToString();
                if (!String.IsNullOrEmpty(condString))
                {
                    condString = " WHERE\n" + condString;
                    if (h > 0)
                    {
                        // Limits the query of a parameter slot to that parameter.
                        condString += String.Format("AND (p.IC = {0}) AND (p.U = {1})", orAller.Item1.ParamIC, orAller.Item1.ParamU);
                    }
                }
                else
                {
                    if (h > 0)
                    {
                        condString = String.Format("WHERE (p.IC = {0}) AND (p.U = {1})", orAller.Item1.ParamIC, orAller.Item1.ParamU);
                    }
                }
            }

            // The recursive CTE collects the group and all its descendants. Goods related to those
            // groups are joined to their parameter values and counted per distinct value. Rows
            // whose number, existence and reference columns are all null are left out, and the
            // rows come ordered by parameter.
            string sql = string.Format(@"
;WITH SubQuery
AS
(
SELECT gg.IC AS GroupIC, gg.U AS GroupU, gg.GoodsGroupIC, gg.GoodsGroupU
FROM {0}qi_GoodsGroups gg
WHERE gg.IC = {1} AND gg.U = {2}


UNION ALL

SELECT gg.IC AS GroupIC, gg.U AS GroupU, gg.GoodsGroupIC, gg.GoodsGroupU
FROM {0}qi_GoodsGroups gg
INNER JOIN SubQuery sq ON gg.ParentIC = sq.GroupIC AND gg.ParentU = sq.GroupU
)
SELECT
ParamIC, ParamU
, q.Value, q.Existence, q.TextValue, q.ParamValueIC, q.ParamValueU, q.ParamValue
, COUNT(*) [GoodsCount]
FROM
(
  SELECT DISTINCT
		 gpv.GoodsIC, gpv.GoodsU, p.IC ParamIC, p.U ParamU, p.ParamCode, p.ParamName, p.ParamType,
		 gpv.Note, gpv.Value, gpv.Existence, gpv.TextValue, gpv.ParamValueIC, gpv.ParamValueU, pv.ParamValue

  FROM SubQuery sq
  INNER JOIN {0}qi_GoodsGroupRelations ggr ON ggr.GoodsGroupIC = sq.GoodsGroupIC AND ggr.GoodsGroupU = sq.GoodsGroupU
  INNER JOIN {0}qi_GoodsParamValues gpv ON gpv.GoodsIC = ggr.GoodsIC AND gpv.GoodsU = ggr.GoodsU
  INNER JOIN {0}qi_Params p ON p.IC = gpv.ParamIC AND p.U = gpv.ParamU
  LEFT JOIN {0}qi_ParamValues pv ON pv.IC = gpv.ParamValueIC AND pv.U = gpv.ParamValueU
  {3}

  {4}
) q
WHERE NOT ((Value IS NULL) AND (Existence IS NULL) AND (ParamValueIC IS NULL) AND (ParamValueU IS NULL))
GROUP BY q.ParamIC, q.ParamU, q.Value, q.Existence, q.TextValue, q.ParamValueIC, q.ParamValueU, q.ParamValue
ORDER BY q.ParamIC, q.ParamU
",
                FENDANIA.Portal.PortalController.Settings.GetDBSchema(), goodsGroupIC, goodsGroupU, mainJoin, condString);

            ArrayList values = null;
            try
            {
                using (TELVINIA.Utils.Data.SqlHelper helper = new TELVINIA.Utils.Data.SqlHelper(FENDANIA.Portal.PortalController.Settings.ConnectionString))
                {
                    TELVINIA.Utils.Data.SqlHelper.MultiProblemHandledQuery(delegate
                    {
                        values = helper.ExecSqlReaderToArrayList(sql);
                    });
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // Wraps the SQL error together with the statement text.
                throw new TELVINIA.Utils.Data.SqlQueryException(sql, null, ex);
            }
            
            // Rows are ordered by parameter, so each parameter's rows form one run and the lookup
            // below runs once per run.
            FilterGoodsParam currentParam = null;
            for (int i = 0; i < values.Count; i++)
            {
                object[] data = values[i] as object[];
                long paramIC = (long)data[0];
                int paramU = (int)data[1];
                decimal? value = (decimal?)checkValue(data[2]);
                bool? existence = null;
                // Existence stays null for DBNull and is otherwise converted to a bool.
                if (checkValue(data[3]) != null)
                    existence = TELVINIA.Utils.Tools.ToBool(data[3]);

                string textValue = data[4] as string;
                long? paramValueIC = (long?)checkValue(data[5]);
                int? paramValueU = (int?)checkValue(data[6]);
                string paramValue = data[7] as string;
                int count = (int)data[8];

                // When a new parameter is met, its values are cleared first, so a later slot's
                // rows replace what slot 0 stored for it.
                if (currentParam == null || !currentParam.Equals(paramIC, paramU))
                {
                    currentParam = null;
                    if (_paramGroupsList != null)
                    {
                        for (int j = 0; j < _paramGroupsList.Count; j++)
                        {
                            List<FilterGoodsParam> paramsList = _params[_paramGroupsIDList[j]];
                            for (int k = 0; k < paramsList.Count; k++)
                            {
                                FilterGoodsParam fg = paramsList[k];
                                if (fg.Equals(paramIC, paramU))
                                {
                                    currentParam = fg;
                                    currentParam.ClearParamValues();
                                    break;
                                }
                            }
                        }
                    }
                }

                // With filters applied, values go through AddParamValue; on the initial load they
                // go through AddInitParamValue.
                if (currentParam != null)
                {
                    if (applyFilterConditions)
                    {
                        currentParam.AddParamValue(value, existence, textValue, paramValueIC, paramValueU, paramValue, count);
                    }
                    else
                    {
                        currentParam.AddInitParamValue(value, existence, textValue, paramValueIC, paramValueU, paramValue, count);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the condition for one parameter's selection, tied to the gpv alias of the
    /// refreshParamValues query. Returns null when nothing is selected. Each value becomes an
    /// EXISTS clause, and the clauses are ORed.
    /// </summary>
    private TELVINIA.Utils.Data.Condition getParamConditionList(FilterGoodsParam param)
    {
        string[] vals = param.Values;
        if (vals == null || vals.Length == 0)
            return null;

        string sql;
        TELVINIA.Utils.Data.Condition condition = new FENDANIA.Portal.Data.SqlEntityCondition();
        string pSchema = FENDANIA.Portal.PortalController.Settings.GetDBSchema();

        // A Number range with exactly two values uses the parameter's MinValue and MaxValue. With
        // any other count, each value is matched exactly instead.
        if (param.ParamType == (int)Shared.FilterGoods.ParameterType.Number && param.ValuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Range)
        {
            if (vals.Length == 2)
            {
                sql = string.Format(
                @"EXISTS (SELECT * FROM {0} xpv WHERE xpv.ParamIC = {1} AND xpv.ParamU = {2} AND xpv.Value >= {3} AND xpv.Value <= {4} AND xpv.GoodsIC = gpv.GoodsIC AND xpv.GoodsU = gpv.GoodsU)",
                TELVINIA.Utils.Data.SqlHelper.MakeTableName(pSchema, "qi_GoodsParamValues"), param.ParamIC, param.ParamU,
                TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(param.MinValue), TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(param.MaxValue));

                return new TELVINIA.Utils.Data.LiteralCondition(sql);
            }
        }

        for (int i = 0; i < vals.Length; i++)
        {
            var val = vals[i];

            if (param.ParamType == (int)Shared.FilterGoods.ParameterType.Number)
            {
                sql = string.Format(
                @"EXISTS (SELECT * FROM {0} xpv WHERE xpv.ParamIC = {1} AND xpv.ParamU = {2} AND xpv.Value = {3} AND xpv.GoodsIC = gpv.GoodsIC AND xpv.GoodsU = gpv.GoodsU)",
                TELVINIA.Utils.Data.SqlHelper.MakeTableName(pSchema, "qi_GoodsParamValues"), param.ParamIC, param.ParamU,
                TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(decimal.Parse(val.Replace(",", "."), NumberFormatInfo.InvariantInfo)));
            }
            else if (param.ParamType == (int)Shared.FilterGoods.ParameterType.Existence)
            {
                // Only true values add a clause; false or unreadable values are skipped.
                bool b = TELVINIA.Utils.Tools.StringToBool(val);
                if (!b)
                    continue;

                sql = string.Format(
                @"EXISTS (SELECT * FROM {0} xpv WHERE xpv.ParamIC = {1} AND xpv.ParamU = {2} AND xpv.Existence = 1 AND xpv.GoodsIC = gpv.GoodsIC AND xpv.GoodsU = gpv.GoodsU)",
                TELVINIA.Utils.Data.SqlHelper.MakeTableName(pSchema, "qi_GoodsParamValues"), param.ParamIC, param.ParamU);
            }
            else if (param.ParamType == (int)Shared.FilterGoods.ParameterType.Reference)
            {
                long icv;
                int uv;
                // Reference values are split into the parameter value's IC and U.
                FENDANIA.Portal.PortalUtils.SplitICU(val, out icv, out uv);
                sql = string.Format(
                @"EXISTS (SELECT * FROM {0} xpv WHERE xpv.ParamIC = {1} AND xpv.ParamU = {2} AND xpv.ParamValueIC = {3} AND xpv.ParamValueU = {4} AND xpv.GoodsIC = gpv.GoodsIC AND xpv.GoodsU = gpv.GoodsU)",
                TELVINIA.Utils.Data.SqlHelper.MakeTableName(pSchema, "qi_GoodsParamValues"), param.ParamIC, param.ParamU, icv, uv);
            }
            else if (param.ParamType == (int)Shared.FilterGoods.ParameterType.Text)
            {
                sql = string.Format(
                @"EXISTS (SELECT * FROM {0} xpv WHERE xpv.ParamIC = {1} AND xpv.ParamU = {2} AND xpv.TextValue = {3} AND xpv.GoodsIC = gpv.GoodsIC AND xpv.GoodsU = gpv.GoodsU)",
                TELVINIA.Utils.Data.SqlHelper.MakeTableName(pSchema, "qi_GoodsParamValues"), param.ParamIC, param.ParamU, TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(val));
            }
            else 
                continue;

            condition = condition.Or(new TELVINIA.Utils.Data.LiteralCondition(sql));
        }

        return condition;
    }

    /// <summary>
    /// Asks qi_GetMinMaxPriceForGoodsInGroup for the group's price bounds, passing the user's
    /// organization or -1/-1 without one, and the dealer pair. Does nothing without an
    /// IQIGoodsPriceProvider.
    /// </summary>
    private void initializeMinMaxPrices(long goodsGroupIC, int goodsGroupU)
    {
        long dealerIC;
        int dealerU;
        long org2IC = -1;
        int org2U = -1;

        IQIGoodsPriceProvider gpp = FENDANIA.Portal.PortalController.GetService<IGoodsPriceProvider>() as IQIGoodsPriceProvider;
        if (gpp == null)
            return;

        FENDANIA.Portal.IQIUser user = FENDANIA.Portal.PortalController.User.CurrentUser as FENDANIA.Portal.IQIUser;
        if (user != null && user.OrganizationIC > 0)
        {
            org2IC = user.OrganizationIC;
            org2U = user.OrganizationU;
        }

        gpp.GetDealerICU(user, out dealerIC, out dealerU);

        string sql = string.Format(@"exec {0}qi_GetMinMaxPriceForGoodsInGroup {1}, {2}, {3}, {4}, {5}, {6}",
            FENDANIA.Portal.PortalController.Settings.GetDBSchema(), goodsGroupIC, goodsGroupU, org2IC, org2U, dealerIC, dealerU);
        
        ArrayList result = null;
        using (TELVINIA.Utils.Data.SqlHelper helper = new TELVINIA.Utils.Data.SqlHelper(FENDANIA.Portal.PortalController.Settings.ConnectionString))
        {
            TELVINIA.Utils.Data.SqlHelper.MultiProblemHandledQuery(delegate
            {
                result = helper.ExecSqlReaderToArrayList(sql);
            });
        }

        // A non-decimal maximum, such as NULL, copies the minimum, while a non-decimal minimum
        // leaves _minPrice unchanged.
        if (result != null && result.Count > 0)
        {
            object[] vals = result[0] as object[];
            if(vals[0] is decimal)
                _minPrice = (decimal)vals[0];
            if (vals[1] is decimal)
                _maxPrice = (decimal)vals[1];
            else
                _maxPrice = _minPrice;
        }
    }

    /// <summary>
    /// Returns the distinct values of attrName among goods matching otherAttrsCondition. A
    /// per-goods effective price is computed first and filtered by the price attribute's selection.
    /// For the price attribute itself it returns the distinct prices. Returns null without a price
    /// attribute or price provider, or when no rows come back.
    /// </summary>
    private object[] getAllGoodsAttrValuesWithPriceFilter(string attrName, FENDANIA.Portal.FilterAttribute priceAttribute, TELVINIA.Utils.Data.Condition otherAttrsCondition)
    {
        if (priceAttribute == null)
            return null;

        long dealerIC = 0;
        long org2IC = 0;
        int dealerU = 0;
        int org2U = 0;

        FENDANIA.Portal.IQIUser user = FENDANIA.Portal.PortalController.User.CurrentUser as FENDANIA.Portal.IQIUser;
        // Without a user, only the price attribute itself is served.
        if (user == null && !"FilterSortPrice".Equals(attrName))
            return null;

        IQIGoodsPriceProvider gpp = FENDANIA.Portal.PortalController.GetService<IGoodsPriceProvider>() as IQIGoodsPriceProvider;
        if (gpp == null)
            return null;

        if (user != null && user.OrganizationIC > 0)
        {
            org2IC = user.OrganizationIC;
            org2U = user.OrganizationU;
        }        
        gpp.GetDealerICU(user, out dealerIC, out dealerU);

        // The other attributes' condition is rendered with format "g" and becomes the inner WHERE
        // clause.
        string conds = otherAttrsCondition.ToString("g");
        if (!String.IsNullOrEmpty(conds))
            conds = "WHERE " + conds;

        string priceFilter = "";
        // For the price attribute, the selected column is the computed Price and no price filter
        // is applied.
        if ("FilterSortPrice".Equals(attrName))
        {
            attrName = "Price";
        }
        else
        {
            // MinUp selects goods whose price equals the set lower bound exactly.
            if (priceAttribute.ValuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.MinUp)
            {
                decimal d = priceAttribute.ValueMinValue;
                if (d != decimal.MaxValue && d != decimal.MinValue)
                    priceFilter = "WHERE q.Price = " + d.ToString(CultureInfo.InvariantCulture);
            }

            // For selection type 1, the condition of the selected price values is rendered with
            // format "q" and becomes the outer WHERE clause.
            if (priceAttribute.ValuesSelectionType == 1)
            {
                string[] priceValues = priceAttribute.Values;
                if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(priceValues))
                {
                    TELVINIA.Utils.Data.Condition atrr = getAttributeCondition(priceAttribute);
                    if (atrr != null)
                    {
                        priceFilter = atrr.ToString("q");
                        if (!string.IsNullOrEmpty(priceFilter))
                            priceFilter = "WHERE " + priceFilter;
                    }
                }
            }

            // Example: bounds 10 and 50 give WHERE q.Price >= 10 AND q.Price <= 50, with both
            // values in invariant format.
            if (priceAttribute.ValuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Range)
            {
                decimal minValueDecimal = priceAttribute.ValueMinValue;
                decimal maxValueDecimal = priceAttribute.ValueMaxValue;
                priceFilter = string.Format("WHERE q.Price >= {0} AND q.Price <= {1}",
                    minValueDecimal.ToString(CultureInfo.InvariantCulture),
                    maxValueDecimal.ToString(CultureInfo.InvariantCulture));
            }
        }

        string inner = "";
        // When the condition refers to GoodsGroupIC, goods are joined to their group relations and
        // the condition's g.[GoodsGroup columns are redirected to that join.
        if(!string.IsNullOrEmpty(conds) && conds.IndexOf("GoodsGroupIC") > -1) 
        {
            inner = string.Format("INNER JOIN {0}qi_GoodsGroupRelations grel ON grel.GoodsIC = g.IC AND grel.GoodsU = g.U", FENDANIA.Portal.PortalController.Settings.GetDBSchema());
            conds = conds.Replace("g.[GoodsGroup", "grel.[GoodsGroup");
        }

        var factory = FENDANIA.Portal.EntityHelper.GetEntityFactory<IGoods>();
        // Maps the entity property to the column name the factory uses in SQL.
        string factoryAttrName = factory.MapEntityToFactoryProperty(attrName);

        // The inner query computes each goods item's Price. GoodsType 2 uses
        // qi_RepresentativePriceFn. Otherwise the organization price of type 1 or 2 is used, then
        // the dealer price or a lower promotion price, then the promotion price, and finally the
        // basic price.
        string sql = string.Format(@"SELECT DISTINCT [{0}] FROM
(
SELECT {1}
    CASE
      WHEN (GoodsType = 2) THEN {2}qi_RepresentativePriceFn(IC, U)
      WHEN (gop1.PriceType IS NOT NULL) THEN gop1.OrgPriceExclVAT
      WHEN (gop2.PriceType IS NOT NULL) THEN gop2.OrgPriceExclVAT
      WHEN (gdp.PriceType IS NOT NULL) THEN
          CASE 
            WHEN ((g.PromotionPriceExclVAT IS NULL) OR (g.PromotionPriceExclVAT > gdp.DealerPriceExclVAT)) THEN
              gdp.DealerPriceExclVAT
            ELSE
              g.PromotionPriceExclVAT
          END
         
      ELSE
        CASE 
          WHEN (g.PromotionPriceExclVAT IS NULL) THEN
            g.BasicPriceExclVAT
          ELSE
            g.PromotionPriceExclVAT
        END
    END AS Price
FROM {2}qi_Goods g
LEFT JOIN {2}qi_GoodsOrganizationPrices gop1 ON gop1.GoodsIC = g.IC AND gop1.GoodsU = g.U AND gop1.OrganizationIC = {3} AND gop1.OrganizationU = {4} AND gop1.PriceType = 1
LEFT JOIN {2}qi_GoodsOrganizationPrices gop2 ON gop2.GoodsIC = g.IC AND gop2.GoodsU = g.U AND gop2.OrganizationIC = {3} AND gop2.OrganizationU = {4} AND gop2.PriceType = 2
LEFT JOIN {2}qi_GoodsDealerPrices gdp ON gdp.GoodsIC = g.IC AND gdp.GoodsU = g.U AND gdp.DealerCategoryIC = {5} AND gdp.DealerCategoryU = {6} AND gdp.PriceType = 4
{7}
{8}
) q
{9}
ORDER BY [{0}]
",
factoryAttrName, "Price".Equals(attrName) ? "" : "g." + factoryAttrName + ",", 
FENDANIA.Portal.PortalController.Settings.GetDBSchema(),
org2IC, org2U, dealerIC, dealerU, inner, conds, priceFilter);

        bool priceIncludesVAT = FENDANIA.Portal.PortalController.Settings.ShopPricesInclVAT;
        // With VAT-inclusive shop prices, every ExclVAT column in the statement is swapped for its
        // InclVAT form.
        if (priceIncludesVAT)
            sql = sql.Replace("ExclVAT", "InclVAT");

        object[] vals = null;
        ArrayList result = null;
        try
        {
            using (TELVINIA.Utils.Data.SqlHelper helper = new TELVINIA.Utils.Data.SqlHelper(FENDANIA.Portal.PortalController.Settings.ConnectionString))
            {
                TELVINIA.Utils.Data.SqlHelper.MultiProblemHandledQuery(delegate
                {
                    result = helper.ExecSqlReaderToArrayList(sql);
                });
            }
        }
        catch (System.Data.SqlClient.SqlException ex)
        {
            throw new TELVINIA.Utils.Data.SqlQueryException(sql, null, ex);
        }

        // Only the first column of each row is returned.
        if (result != null && result.Count > 0)
        {
            vals = new object[result.Count];
            for (int i = 0; i < result.Count; i++)
            {
                object[] data = result[i] as object[];
                vals[i] = data[0];
            }
        }

        return vals;
    }
}
#endregion
}
