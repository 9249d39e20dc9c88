/*
 * Holds the state of one goods filter: the values the user picked, the items offered for choosing
 * and the goods count for each value. SetControlItems stores the offered items and, for range
 * filters (selection type 2), finds the lowest and highest number or date among them. The Values
 * setter reads a picked range and sets ValueChanged. setItems fills a web list control from both,
 * and the ValueMin/ValueMax properties keep the picked range inside the offered bounds.
 * GetGoodsCount turns a value into a count, widening it to an interval when the redefinition
 * service returns limits. FilterLocalAttribute is the variant tied to one goods group.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using System.Globalization;

namespace FENDANIA.Portal
{
    public class FilterAttribute
    {
        /// <summary>
        /// Selection type that makes the filter a two-bound range instead of a set of picked
        /// values; every range branch below compares against it.
        /// </summary>
        private const int ValuesSelectionTypeRange = 2;
        public const int FILTER_TYPE_RANGE = ValuesSelectionTypeRange;
        // Values shown as boxes: 1, the display type for which a goods parameter keeps its static values.
        public const int DISPLAY_TYPE_BOX = 1;
        // Combo and labels: no code numbers them, so numbers of their own.
        public const int DISPLAY_TYPE_COMBO = 2;
        public enum DisplayType { AsLabels = 3 }

        /// <summary>
        /// IC and U together identify the attribute: Equals compares both and ICU joins them.
        /// </summary>
        public long IC;
        public int U;
        private string _attributeID;
        private string _attributeName;
        public bool IsGlobal;
        public int Order;
        private IList<string> _controlItems;
        /// <summary>
        /// Currently picked values; for a range filter it holds exactly the two bounds once Values
        /// is set with anything non-empty.
        /// </summary>
        private List<string> _values = new List<string>();
        private int _valuesDisplayType;
        private int _valuesSelectionType;
        private string _filterRedefinitionID;
        private int _dataType;
        /// <summary>
        /// Goods count per value string, filled by SetGoodsCounts; keys must parse as invariant
        /// decimals (or be "--") when GetGoodsCount takes its redefinition path.
        /// </summary>
        private IDictionary<string, int> _goodsCounts = new Dictionary<string, int>();
        private Condition _lastCondition = null;
        private Condition _attributeCondition = null;
        public bool IncludeAllValuesItem = true;

        /// <summary>
        /// Sets only the shared fields; AttributeID, IsGlobal and the date flag are left to the
        /// calling constructor, so a filter built only through this one keeps treating its range as
        /// numbers.
        /// </summary>
        protected FilterAttribute(long ic, int u, int order,  int valuesDisplayType, int valuesSelectionType, string filterRedefinitionID, int dataType)
        {
            this.IC = ic;
            this.U = u;
            this.Order = order;
            _valuesDisplayType = valuesDisplayType;
            _valuesSelectionType = valuesSelectionType;
            _filterRedefinitionID = filterRedefinitionID;
            _dataType = dataType;
        }

        public FilterAttribute(long ic, int u, string portalID, int order, int valuesDisplayType, int valuesSelectionType,string filterRedefinitionID, int dataType)
            : this(ic, u, order, valuesDisplayType, valuesSelectionType, filterRedefinitionID, dataType)
        {
            this.AttributeID = portalID;
            IsGlobal = true;
            // Only IDs containing "Date" are checked. The ID is split at its first '.' into entity
            // and property name, and the entity mapper's property type decides whether range
            // bounds are read as dates.
            if (AttributeID.Contains("Date"))
            {
                int p = AttributeID.IndexOf(".", StringComparison.Ordinal);
                string entityName = AttributeID.Substring(0, p);
                string propertyName = AttributeID.Substring(p + 1);
                Type tp = PortalController.Entity.GetEntityDefinition(entityName).Mapper.GetPropertyType(propertyName);
                if (tp == typeof(System.DateTime)) {
                    _isDateTime = true;
                }
            }
        }

        bool _hasBeenPopulated = false;

        /// <summary>
        /// The setter marks the filter populated whatever value is assigned.
        /// </summary>
        public bool HasBeenPopulated {
            get {
                return _hasBeenPopulated;
            }
            set {
                _hasBeenPopulated = true;
            }
        }
        public string AttributeID {
            get {
                return _attributeID;
            }
            // Setting the ID also refreshes AttributeName through EntityHelper, so the name used
            // in control IDs follows the latest ID.
            set {
                _attributeID = value;
                this._attributeName = EntityHelper.GetAttributeName(this._attributeID);
            }
        }
        public string AttributeName {
            get {
                return this._attributeName;
            }
        }

        /// <summary>
        /// Example: IC 15 and U 2 give "15_2".
        /// </summary>
        public string ICU {
            get {
                return $"{this.IC}_{this.U}";
            }
        }

        /// <summary>
        /// Bounds of the offered items start inverted (min at MaxValue, max at MinValue) so that
        /// the first parsed item replaces both; they stay inverted if no item parses.
        /// </summary>
        private decimal _minValue = decimal.MaxValue;
        private decimal _maxValue = decimal.MinValue;

        private bool _isDateTime = false;
        private DateTime _minDTValue = DateTime.MaxValue;
        private DateTime _maxDTValue = DateTime.MinValue;

        /// <summary>
        /// Bounds of the picked range, reset to the same inverted sentinels when the selection is
        /// cleared.
        /// </summary>
        private decimal _valueMinValue = decimal.MaxValue;
        private decimal _valueMaxValue = decimal.MinValue;

        private DateTime _valueMinDTValue = DateTime.MaxValue;
        private DateTime _valueMaxDTValue = DateTime.MinValue;

        /// <summary>
        /// Single-value view of the list: the getter returns the first value or null. The setter
        /// replaces the whole list.
        /// </summary>
        public virtual string Value {
            get
            {
                if (_values.Count == 0) return null;
                else return _values[0];
            }
            set
            {
                if (value == null && _values.Count == 0)
                {
                    _valueChanged = false;
                    return;
                }
                // Changed unless the list already held exactly this one value; assigning null to
                // an empty list returns early and counts as no change.
                _valueChanged = (_values.Count != 1 || _values[0] != value);
                _values.Clear();
                if(value != null) _values.Add(value);


            }
        }

        private bool _valueChanged = false;
        public virtual string[] Values {
            get
            {

                return _values.ToArray();
            }
            // Clearing resets the picked bounds and reports a change only if values were present
            // before.
            set {
                List<string> old = null;
                _valueChanged = false;
                if (value == null || value.Length == 0) {
                    _valueMinValue = decimal.MaxValue;
                    _valueMaxValue = decimal.MinValue;
                    _valueMinDTValue = DateTime.MaxValue;
                    _valueMaxDTValue = DateTime.MinValue;
                    if(_values.Count == 0) return;
                    _values.Clear();
                    _valueChanged = true;

                } else {
                    // For a range the first element decides both bounds: "10|20" becomes
                    // ["10","20"], and a lone "15" becomes ["15","15"], so a single value is a
                    // zero-width range.
                    if (_valuesSelectionType == ValuesSelectionTypeRange)
                    {
                        if (value[0].IndexOf("|") > -1)
                        {
                            value = value[0].Split('|');
                        }
                        else
                        {
                            value = new[] { value[0], value[0] };
                        }

                        if (_isDateTime)
                        {
                            // A bound that fails to parse becomes open: the minimum falls to
                            // MinValue and the maximum rises to MaxValue, so "|20" keeps
                            // everything up to 20.
                            if (!DateTime.TryParse(value[0], out _valueMinDTValue)) _valueMinDTValue = DateTime.MinValue;
                            if (!DateTime.TryParse(value[1], out _valueMaxDTValue)) _valueMaxDTValue = DateTime.MaxValue;
                        }
                        else
                        {
                            // Numbers parse with the invariant culture, so "12.5" is read the same
                            // whatever culture the server uses.
                            if (!Decimal.TryParse(value[0], System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out _valueMinValue)) _valueMinValue = decimal.MinValue;
                            if (!Decimal.TryParse(value[1], System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out _valueMaxValue)) _valueMaxValue = decimal.MaxValue;
                        }
                    }
                    // Different counts always mean a change. With equal counts only membership is
                    // checked, so reordering the same values is no change, while ["a","b"]
                    // followed by ["a","c"] is one.
                    if (_values.Count != value.Length)
                    {
                        _valueChanged = true;
                    }
                    else
                    {
                        old = new List<string>(_values);
                    }
                    _values.Clear();
                    _values.AddRange(value);
                    if (old != null)
                    {
                        for (int i = 0; i < _values.Count; i++)
                        {
                            if (old.IndexOf(_values[i]) == -1)
                            {
                                _valueChanged = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        public decimal MinValue {
            get {
                return this._minValue;
            }
            set {
                this._minValue = value;
            }
        }
        public decimal MaxValue {
            get {
                return this._maxValue;
            }
            set {
                this._maxValue = value;
            }
        }

        /// <summary>
        /// Признак, что диапазон значений - DateTime
        /// </summary>
        public bool IsDateTime {
            get
            {
                return _isDateTime;
            }
        }
        /// <summary>
        /// Минимальное значение даты
        /// </summary>
        public DateTime MinDateTimeValue
        {
            get
            {
                return this._minDTValue;
            }
        }
        /// <summary>
        /// Максимальное значение даты
        /// </summary>
        public DateTime MaxDateTimeValue
        {
            get
            {
                return this._maxDTValue;
            }
        }
        /// <summary>
        /// Picked minimum clamped to the offered minimum. Example: items span 5..50, picked
        /// "10|100": ValueMinValue 10, ValueMaxValue 50.
        /// </summary>
        public decimal ValueMinValue {
            get {
                return Math.Max(_valueMinValue, _minValue);
            }
        }
        public decimal ValueMaxValue {
            get {

                return Math.Min(_valueMaxValue, _maxValue);
            }
        }

        /// <summary>
        /// Минимальное значение даты
        /// </summary>
        public DateTime ValueMinDateTimeValue
        {
            get
            {
                // Same clamping for dates: the later of the picked and offered minimums.
                return _valueMinDTValue > _minDTValue ? _valueMinDTValue : _minDTValue;
            }
        }
        /// <summary>
        /// Максимальное значение даты
        /// </summary>
        public DateTime ValueMaxDateTimeValue
        {
            get
            {
                // The earlier of the picked and offered maximums.
                return _valueMaxDTValue < _maxDTValue ? _valueMaxDTValue : _maxDTValue;
            }
        }

        public bool ValueChanged {
            get
            {
                return this._valueChanged;
            }
            // Protected so that only subclasses may override the flag the setters compute.
            protected set
            {
                this._valueChanged = value;
            }
        }


        /// <summary>
        /// Prefix of the generated control ID; FilterLocalAttribute overrides it so global and
        /// group filters on the same attribute get different IDs.
        /// </summary>
        internal virtual string attributeControlPrefix {
            get
            {
                return "ga_";
            }
        }

        /// <summary>
        /// Each read builds a new CheckBoxList with ID prefix plus AttributeName and fills it
        /// through setItems; selections are not kept between reads.
        /// </summary>
        public virtual Control Control {
            get {
                CheckBoxList control = new CheckBoxList();
                control.ID = this.attributeControlPrefix + this.AttributeName;
                this.setItems(control);
                return control;
            }
        }

        public int ValuesDisplayType {
            get {
                return _valuesDisplayType;
            }
        }

        public int ValuesSelectionType {
            get {
                return _valuesSelectionType;
            }
        }

        public string FilterRedefinitionID {
            get {
                return _filterRedefinitionID;
            }
        }

        public Condition LastCondition {
            get {
                return _lastCondition;
            }
            set {
                _lastCondition = value;
            }
        }

        public Condition AttributeCondition {
            get {
                return _attributeCondition;
            }
            set {
                _attributeCondition = value;
            }
        }

        public void SetGoodsCounts(string value, int count) {
            _goodsCounts[value] = count;
        }

        public void ClearGoodsCounts() {
            _goodsCounts.Clear();
        }

        public int DataType {
            get {
                return _dataType;
            }
        }
        /// <summary>
        /// Plain sum of all stored counts, without the interval logic of GetGoodsCount.
        /// </summary>
        public int TotalGoodsCount {
            get {
                int cnt = 0;
                foreach (KeyValuePair<string, int> kvp in _goodsCounts) {
                    cnt += kvp.Value;
                }
                return cnt;
            }
        }
        /// <summary>
        /// Without the redefinition service, or without redefinitions for this attribute, the count
        /// is a direct lookup, and an unknown value gives 0. Otherwise the value is turned into a
        /// lower and upper limit and every stored value inside them is summed.
        /// </summary>
        public int GetGoodsCount(string strValue) {
            int cnt = 0, intVal;
            decimal fromValue = 0.00m, tillValue = 0.00m;
            IAttrValueRedefinitionsController redefController = PortalController.GetService<IAttrValueRedefinitionsController>();
            if (redefController == null) {
                _goodsCounts.TryGetValue(strValue, out cnt);
                return cnt;
            } else {
                IAttrValueRedefinition[] redefs;
                // With no filter-specific redefinition ID, the attribute's default text
                // redefinition ID from the globalization service is used.
                if (string.IsNullOrEmpty(FilterRedefinitionID)) {
                    redefs = redefController.GetRedefinitions(AttributeID, PortalController.Globalization.GetDefaultTextRedefinitionID(AttributeID));
                } else {
                    redefs = redefController.GetRedefinitions(AttributeID, FilterRedefinitionID);
                }
                if (Tools.IsNullOrEmpty(redefs)) {
                    _goodsCounts.TryGetValue(strValue, out cnt);
                    return cnt;
                } else {
                    bool found = false;
                    // An integer matching a RedefinitionValue picks an interval ending at that
                    // entry's LimitValue and starting at the previous entry's limit, or at 0 for
                    // the first entry. Example: limits 100 and 500, value matches the second
                    // entry: counts keys in (100, 500].
                    if (int.TryParse(strValue, out intVal)) {
                        for (int i = 0; i < redefs.Length; i++) {
                            IAttrValueRedefinition redef = redefs[i];
                            if (redef.RedefinitionValue == intVal) {
                                tillValue = redef.LimitValue;
                                if (i > 0) fromValue = redefs[i - 1].LimitValue;
                                found = true;
                                break;
                            }
                        }
                    }
                    // A value matching no redefinition becomes a zero-width interval at its own
                    // number; if it is not a number either, both limits stay 0.
                    if (!found) {
                        if (decimal.TryParse(strValue, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out tillValue)) {
                            fromValue = tillValue;
                        }
                    }

                    foreach (KeyValuePair<string, int> kvp in _goodsCounts) {
                        string key = kvp.Key;
                        // "--" is counted as 0.00.
                        if (key == "--") key = "0.00";
                        decimal dc = decimal.Parse(key, NumberFormatInfo.InvariantInfo);
                        // The interval is open at the bottom and closed at the top; the second
                        // test lets a zero-width interval match its single value.
                        if ((dc > fromValue && dc <= tillValue) || (fromValue == tillValue && dc == tillValue)) cnt += kvp.Value;
                    }
                    return cnt;
                }

            }
        }

        /// <summary>
        /// Does nothing for controls that are not list controls. With no stored items the list is
        /// just emptied.
        /// </summary>
        protected virtual void setItems(Control control) {
            ListControl itemsCtrl = control as ListControl;
            if (itemsCtrl == null) return;
            if (this._controlItems != null && this._controlItems.Count > 0) {
                itemsCtrl.Items.Clear();
                // The "All" item, with value "*", is added only for non-range filters. Its text
                // comes from the Text.All resource, with the GoodsFilters/SelectorTextAll setting
                // as default, and is run through the template engine when it contains '['.
                if (IncludeAllValuesItem && !(_valuesSelectionType == ValuesSelectionTypeRange)) {
                    string txtAll = PortalController.Globalization.GetText("Text.All", PortalController.Configuration.GetConfigurationValue("GoodsFilters", "SelectorTextAll", ""));
                    if (!string.IsNullOrEmpty(txtAll) && txtAll.IndexOf('[') > -1) {
                        txtAll = TemplateHelper.ProcessTextTemplateAsString(txtAll, null);
                    }
                    itemsCtrl.Items.Add(new ListItem(txtAll, "*"));
                }
                string[] curVal = this.Values;
                // A range control gets exactly two items, min then max: the picked pair when there
                // is one, else the bounds found among the offered items.
                if (_valuesSelectionType == ValuesSelectionTypeRange) {
                    if (curVal.Length == 2) {
                        itemsCtrl.Items.Add(new ListItem(curVal[0], curVal[0]));
                        itemsCtrl.Items.Add(new ListItem(curVal[1], curVal[1]));
                    } else {
                        if (_isDateTime) {
                            // Dates use the configured DateFormat, or dd.MM.yyyy when none is set,
                            // the same format SetControlItems parses with.
                            string minDt = PortalController.FormatDateTime(_minDTValue, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
                            string maxDt = PortalController.FormatDateTime(_maxDTValue, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
                            itemsCtrl.Items.Add(new ListItem(minDt, minDt));
                            itemsCtrl.Items.Add(new ListItem(maxDt, maxDt));
                        } else {
                            itemsCtrl.Items.Add(new ListItem(_minValue.ToString(CultureInfo.InvariantCulture), _minValue.ToString(CultureInfo.InvariantCulture)));
                            itemsCtrl.Items.Add(new ListItem(_maxValue.ToString(CultureInfo.InvariantCulture), _maxValue.ToString(CultureInfo.InvariantCulture)));
                        }
                    }
                } else {
                    for (int i = 0; i < this._controlItems.Count; i++) {
                        string ctrlItem = this._controlItems[i];
                        // An item "text|value" is split at its first '|' into display text and
                        // value; an item without '|' uses the same string for both. Items whose
                        // value is among the picked values start selected.
                        int pos = ctrlItem.IndexOf('|');
                        if (pos > -1) {
                            string itemValue = ctrlItem.Substring(pos + 1);
                            ListItem itm = new ListItem(ctrlItem.Substring(0, pos), itemValue);
                            if (Array.IndexOf(curVal, itemValue) > -1) itm.Selected = true;
                            itemsCtrl.Items.Add(itm);
                        } else {
                            string itemValue = this._controlItems[i];
                            ListItem itm = new ListItem(itemValue);
                            if (Array.IndexOf(curVal, itemValue) > -1) itm.Selected = true;
                            itemsCtrl.Items.Add(itm);
                        }
                    }
                }
            } else itemsCtrl.Items.Clear();
        }

        /// <summary>
        /// Copies the given items, so later changes to the caller's list do not reach the filter;
        /// null or empty clears them.
        /// </summary>
        public virtual void SetControlItems(Control ctrl ,IList<string> items) {
            if (items == null || items.Count == 0) _controlItems = null;
            else _controlItems = new List<string>(items);
            // setItems runs before the bounds below are recomputed, so a range control filled here
            // without a two-value selection shows the bounds of the previous item list.
            if (ctrl != null) this.setItems(ctrl);
            _minValue = decimal.MaxValue;
            _maxValue = decimal.MinValue;
            _minDTValue = DateTime.MaxValue;
            _maxDTValue = DateTime.MinValue;
            // Bounds are taken only for range filters. Items that fail to parse are skipped: "3",
            // "7.5" and "x" give min 3 and max 7.5.
            if (_valuesSelectionType == ValuesSelectionTypeRange && _controlItems != null && _controlItems.Count>0) {
                    for (int i = 0; i < _controlItems.Count; i++)
                    {
                        string s = _controlItems[i];
                        if (_isDateTime)
                        {
                            DateTime dc;
                            // Dates must match the configured format exactly; the null provider
                            // means the current culture.
                            if (DateTime.TryParseExact(s, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy",null, DateTimeStyles.None, out dc))
                            {
                                if (dc < _minDTValue) _minDTValue = dc;
                                if (dc > _maxDTValue) _maxDTValue = dc;
                            }
                        }
                        else
                        {
                            decimal dc;
                            if (decimal.TryParse(s, System.Globalization.NumberStyles.Any,
                                System.Globalization.NumberFormatInfo.InvariantInfo, out dc))
                            {
                                if (dc < _minValue) _minValue = dc;
                                if (dc > _maxValue) _maxValue = dc;
                            }
                        }
                    }
            }

        }

        /// <summary>
        /// Matches on the IC/U pair only; it is an overload and leaves object equality as it is.
        /// </summary>
        public bool Equals(long ic, int u) {
            if (this.IC.Equals(ic) && this.U.Equals(u)) return true;
            else return false;
        }
    }

    /// <summary>
    /// Filter attribute tied to one goods group, marked as not global, with "la_" as its control ID
    /// prefix. Its constructor does not set AttributeID.
    /// </summary>
    public class FilterLocalAttribute : FilterAttribute
    {
        public long GoodsGroupIC;
        public int GoodsGroupU;

        public FilterLocalAttribute(long ic, int u, long goodsGroupIC, int goodsGroupU, int order, int valuesDisplayType, int valuesSelectionType,string filterRedefinitionID, int dataType)
            : base(ic, u, order, valuesDisplayType, valuesSelectionType, filterRedefinitionID, dataType)
        {
            this.IC = ic;
            this.U = u;
            this.GoodsGroupIC = goodsGroupIC;
            this.GoodsGroupU = goodsGroupU;
            this.Order = order;
            this.IsGlobal = false;
        }

        /// <summary>
        /// True only when both parts of the group key match.
        /// </summary>
        public bool IsInGroup(long goodsGroupIC, int goodsGroupU)
        {
            if (this.GoodsGroupIC.Equals(goodsGroupIC) && this.GoodsGroupU.Equals(goodsGroupU)) return true;
            else return false;
        }
        internal override string attributeControlPrefix {
            get {
                return "la_";
            }
        }
    }

}
