/*
 * Builds an SQL filter condition for portal entities from request parameters whose names start
 * with flt_. ParseFilters clears the instance state, then stores each decoded value under its
 * stripped name in filterValues and keeps the raw values for GetLastFilterUrlParams.
 * FilterCondition lazily combines one condition per selected attribute, matching filter names
 * against attribute definitions that are loaded from the database once and held in static fields
 * shared by every instance under SyncObject. Reset drops those shared caches so the next build
 * reloads them. It runs on the portal initialized event and on the named event System.FiltersSet,
 * both subscribed in the constructor and removed by Dispose.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;

#endregion

namespace FENDANIA.Portal
{
    /// <summary>
    /// Per-instance state (selected values, cached condition, last raw filter) belongs to one
    /// filter use, while the definition tables are static and shared by all instances.
    /// </summary>
    public class FilterController: IFilterController, IDisposable 
    {
        /// <summary>
        /// One static lock for every instance; it serializes handler registration and each database
        /// load of the definition caches.
        /// </summary>
        public static readonly object SyncObject = new object();

        private static volatile bool _isInitialized = false;

        /// <summary>
        /// attributesDefTable holds the attribute definition rows, and attributesDef indexes the
        /// same rows by "IC_U" built from each row's IC and U columns; both stay null until the
        /// first load and after Reset.
        /// </summary>
        protected volatile static DataTable attributesDefTable = null;
        protected volatile static Dictionary<string, DataRow> attributesDef = null;

        /// <summary>
        /// Param definitions are cached the same way as attributes, and paramValuesRedefTable holds
        /// every row of the param value redefinition table; none of them feed a condition here,
        /// since getParamsCondition returns null.
        /// </summary>
        protected volatile static DataTable paramsDefTable = null;
        protected volatile static DataTable paramValuesRedefTable = null;
        protected volatile static Dictionary<string, DataRow> paramsDef = null;

        /// <summary>
        /// Maps a filter name (query key without flt_ and a trailing []) to its selected values in
        /// request order; repeated values are kept, not merged.
        /// </summary>
        protected Dictionary<string, List<string>> filterValues = new Dictionary<string, List<string>>();

        /// <summary>
        /// When true, string attributes match by equality; when false, they match by prefix with
        /// LIKE 'value%'.
        /// </summary>
        private bool _exactAttributeValueMatch = true;

        /// <summary>
        /// Cached result of getFilterCondition; Clear sets it back to null so the next
        /// FilterCondition read rebuilds it.
        /// </summary>
        private Condition _filterCondition = null;
        private Condition _filterItemsSubCondition = null;
        /// <summary>
        /// Raw, still URL-encoded values from the last parse, keyed like filterValues; parseFilters
        /// replaces the whole dictionary.
        /// </summary>
        private Dictionary<String, String[]> _lastFilter = new Dictionary<string, string[]>();

        /// <summary>
        /// Each instance adds its own handler delegates, so Dispose must remove them, or the event
        /// source keeps the instance reachable.
        /// </summary>
        public FilterController()
        {
            var isInitialized = _isInitialized;
            lock (SyncObject)
            {
                PortalController.Events.AddHandler<INamedAppEvent>(businessEvent);
                PortalController.Events.AddHandler<IPortalInitializedEvent>(portalInitialized);
            }

            _isInitialized = true;
        }

        protected virtual void syncFinished(ISyncStatusChangedEvent evnt)
        {

        }

        protected virtual void userAuthenticated(IUserAuthenticatedEvent appevent)
        {
            Reset();
        }

        protected virtual void portalInitialized(IPortalInitializedEvent appevent)
        {
            Reset();
        }

        /// <summary>
        /// Only this exact, case-sensitive event name clears the shared definition caches; any
        /// other named event is ignored.
        /// </summary>
        protected virtual void businessEvent(INamedAppEvent eventArgs)
        {
            if ("System.FiltersSet".Equals(eventArgs.EventName))
                Reset();
        }

        /// <summary>
        /// Filter condition
        /// </summary>
        public Condition FilterCondition
        {
            get
            {
                // A null result is not kept, so while no filter applies every read calls
                // getFilterCondition and rebuilds it.
                if (_filterCondition == null)
                {
                    _filterCondition = getFilterCondition();
                }

                return _filterCondition;
            }
        }

        public Condition FilterItemsSubCondition 
        { 
            get 
            {
                return _filterItemsSubCondition;
            }
            set 
            {
                // && binds tighter than ||, so this skips when both conditions print the same text
                // or when both are the same reference (including both null).
                if (_filterItemsSubCondition != null && value != null 
                    && _filterItemsSubCondition.ToString() == value.ToString()
                    || _filterItemsSubCondition == value)
                {
                    return;
                }

                // ClearFilters runs only on a real change and before the new value is stored; the
                // base version does nothing, so subclasses hook their own clearing here.
                ClearFilters();
                _filterItemsSubCondition = value;
            }

        }

        protected virtual Condition getFilterCondition()
        {
            // _filterCondition is overwritten here, but the getter then assigns the return value,
            // so an empty filter still ends up as null.
            _filterCondition = new SqlEntityCondition();

            Condition attrConditions = getAttributesCondition();
            Condition paramConditions = getParamsCondition();

            // When neither the attribute part nor the param part adds anything, the result is null
            // rather than an empty condition, so callers must check for null.
            if ((attrConditions == null || attrConditions.IsEmpty) && (paramConditions == null || paramConditions.IsEmpty))
            {
                return null;
            }

            _filterCondition = _filterCondition.And(attrConditions).And(paramConditions);
            return _filterCondition;
        }


        /// <summary>
        /// Filter condition for product attributes
        /// </summary>
        /// <returns></returns>
        protected Condition getAttributesCondition()
        {
            return getAttributesCondition(null);
        }


        /// <summary>
        /// Filter condition for product attributes
        /// </summary>
        /// <returns></returns>
        protected virtual Condition getAttributesCondition(List<Tuple<string, Condition>> conditionsList)
        {
            // Ensures attributesDef exists before lookups; after a Reset this reloads the
            // definitions from the database.
            initializeAttributes();

            Condition condition = new SqlEntityCondition();

            // Conditions for different attributes are ANDed together; filter names with no values
            // are skipped.
            foreach (KeyValuePair<string, List<string>> attributeDef in filterValues)
            {
                var attrICU = attributeDef.Key;
                var values = attributeDef.Value;

                if (values == null || values.Count == 0)
                {
                    continue;
                }

                DataRow attDefRow = null;

                // Names that are not the "IC_U" key of a filterable attribute are silently
                // ignored, so unknown flt_ parameters add no condition.
                if (attributesDef.TryGetValue(attrICU, out attDefRow))
                {
                    // PortalID is the "Entity.Property" path that getAttributeCondition splits to
                    // find the entity and the column.
                    string attrID = attDefRow["PortalID"] as string;

                    Condition condt = getAttributeCondition(attrICU, attrID, values.ToArray());
                    condition = condition.And(condt);

                    if (conditionsList != null)
                    {
                        // The optional list receives each (PortalID, condition) pair, in the same
                        // order they were ANDed, so callers can inspect per-attribute parts.
                        conditionsList.Add(new Tuple<string, Condition>(attrID, condt));
                    }
                }
            }

            // An attribute set that produces nothing yields null, matching the null check in
            // getFilterCondition.
            return condition.IsEmpty ? null : condition;
        }

        /// <summary>
        /// Filter condition for single product attribute
        /// </summary>
        /// <param name="attribute">Filter attribute</param>
        /// <returns></returns>
        protected Condition getAttributeCondition(FilterAttribute attribute)
        {
            // Forwards the attribute's key, PortalID and selected values to the string-based
            // overload.
            return getAttributeCondition(attribute.ICU, attribute.AttributeID, attribute.Values);
        }

        /// <summary>
        /// Filter condition for single product attribute
        /// </summary>
        /// <param name="attrICU">Attribute key</param>
        /// <param name="attrID">Attribute PortalID</param>
        /// <param name="values">Selected values</param>
        /// <returns></returns>
        protected virtual Condition getAttributeCondition(string attrICU, string attrID, string[] values)
        {
            // No selected values means no restriction, signalled by null.
            if (values == null || values.Length == 0)
            {
                return null;
            }

            if (attributesDef == null)
                initializeAttributes();

            Condition condition = null;

            // PortalID is split on dots: "Entity.Prop" gives entity "Entity" and property "Prop",
            // while "A.B.C" gives entity "B" and property "C". An ID with no dot makes Substring
            // throw ArgumentOutOfRangeException.
            int dotIndex = attrID.IndexOf(".", StringComparison.Ordinal);
            string entityName = attrID.Substring(0, dotIndex);
            string propertyName = attrID.Substring(dotIndex + 1);

            dotIndex = propertyName.IndexOf(".", StringComparison.Ordinal);
            if (dotIndex > -1)
            {
                entityName = propertyName.Substring(0, dotIndex);
                propertyName = propertyName.Substring(dotIndex + 1);
            }

            // If the entity name is unknown, condition stays null and the method returns null.
            EntityDefinition entityDef = PortalController.Entity.GetEntityDefinition(entityName);

            if (entityDef != null)
            {
                condition = new SqlEntityCondition();

                string fieldName;
                Type propertyType;

                // The factory is only needed to map the property name to its stored field name and
                // is released in finally even if the mapping throws.
                IEntityFactory factory = EntityHelper.GetEntityFactory(entityDef);
                try
                {
                    // FilterSortPrice bypasses mapping: it is used as the field name as is and
                    // treated as decimal.
                    if ("FilterSortPrice".Equals(propertyName))
                    {
                        fieldName = propertyName;
                        propertyType = typeof(decimal);
                    }
                    else
                    {
                        fieldName = factory.MapEntityToFactoryProperty(propertyName);
                        propertyType = entityDef.Mapper.GetPropertyType(propertyName);
                    }
                }
                finally
                {
                    EntityHelper.DisposeEntityFactory(factory);
                }

                int selectionType = 0;
                DataRow attDefRow;

                // For an attribute not in the definitions, selectionType stays 0 and attDefRow
                // stays null, which also leaves redefs null below.
                if (attributesDef.TryGetValue(attrICU, out attDefRow))
                {
                    // The column value is unboxed straight to int, so it must come back from the
                    // database as an int.
                    selectionType = (int)attDefRow["ValuesSelectionType"];
                }

                IAttrValueRedefinition[] redefs = null;
                decimal limitValue, prevLimitValue;

                var redefController = PortalController.GetService<IAttrValueRedefinitionsController>();
                // Redefinitions map small selection numbers to numeric limits; they are looked up
                // per attribute and the definition's FilterRedefinitionID.
                if (redefController != null && attDefRow != null)
                {
                    string redefinitionID = attDefRow["FilterRedefinitionID"] as string;
                    redefs = redefController.GetRedefinitions(attrID, redefinitionID);

                    if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(redefs))
                    {
                        // Sorting by LimitValue ascending is what lets getLimitValues take the
                        // previous entry as the lower bound of a band.
                        Array.Sort(redefs, (redef1, redef2) => redef1.LimitValue.CompareTo(redef2.LimitValue));
                    }
                }

                // Selection type 3 acts like a checkbox: only a first value of "1" adds a
                // condition; any other value adds none and the method returns null.
                if (selectionType == 3)
                {
                    var uiText = PortalController.Globalization.GetUIText(attrID) as IQIUIText;

                    if (values[0] == "1")
                    {
                        if (uiText.DataType == QIDataType.Bit)
                        {
                            // Bit columns count as set when the stored value is 1 or more.
                            condition = condition.And(fieldName, 1, ComparsionOperator.GreaterThanOrEqual);
                        }
                        else if (uiText.DataType == QIDataType.Enumeration)
                        {
                            // Enumeration columns match any of the enum values defined for the
                            // attribute, ORed inside one group that is then ANDed in.
                            Condition enumCondition = condition.CreateCondition();
                            foreach (int enumValue in uiText.EnumValues)
                                enumCondition = enumCondition.Or(fieldName, enumValue, ComparsionOperator.Equals);

                            condition = condition.And(enumCondition);
                        }
                        else if (redefs != null)
                        {
                            // With redefinitions the checkbox means 'within the defined bands':
                            // above the smallest limit and up to the largest; for limits 10, 50,
                            // 100 that is > 10 and <= 100.
                            decimal minLimit = redefs[0].LimitValue;
                            decimal maxLimit = redefs[redefs.Length - 1].LimitValue;

                            Condition rangeCondition = condition.CreateCondition(fieldName, minLimit, ComparsionOperator.GreaterThan)
                                .And(fieldName, maxLimit, ComparsionOperator.LessThanOrEqual);
                            condition = condition.And(rangeCondition);
                        }
                    }
                }
                else if (selectionType == 2)
                {
                    // Selection type 2 is a range; a single value may carry both bounds as
                    // "from|to", so "10|20" becomes >= 10 and <= 20.
                    if (values.Length == 1)
                        values = values[0].Split('|');

                    // A single bound is treated as from-only: "10" becomes { "10", "" } and yields
                    // just >= 10.
                    if (values.Length == 1)
                        values = new string[] { values[0], "" };

                    // Any other count of parts, such as "1|2|3", adds no range condition.
                    if (values.Length == 2)
                    {
                        object fromValue = null;
                        object toValue = null;

                        // Dates use year-month-day by default, or day.month.year when either bound
                        // contains a dot.
                        if (propertyType == typeof(DateTime))
                        {
                            string step = "1";
                            string format = "yyyy-M-d";

                            if (values[0].IndexOf(".", StringComparison.Ordinal) > -1 || values[1].IndexOf(".", StringComparison.Ordinal) > -1)
                                format = "d.M.yyyy";

                            try
                            {
                                if (!string.IsNullOrEmpty(values[0]))
                                    fromValue = DateTime.ParseExact(values[0], format, null);

                                // step records which bound was being parsed, so the exception
                                // message tells whether the from (1) or the to (2) value failed.
                                step = "2";

                                if (!string.IsNullOrEmpty(values[1]))
                                {
                                    DateTime toDate = DateTime.ParseExact(values[1], format, null);
                                    // A to-date with no time part is moved to 23:59:59 of the same
                                    // day, so the whole last day falls inside the range.
                                    if (toDate.Hour == 0 && toDate.Minute == 0 && toDate.Second == 0)
                                    {
                                        toDate = toDate.AddDays(1).Subtract(TimeSpan.FromSeconds(1));
                                    }
                                    toValue = toDate;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Parse failures are rethrown with both raw values, the chosen
                                // format and the step, keeping the original exception as inner.
                                throw new Exception(String.Format("Invalid DateTime value: {0}, {1}, {2}, {3} ", values[0], values[1], format, step), ex);
                            }
                        }
                        else
                        {
                            // Non-date bounds are converted to the column's property type; empty
                            // bounds stay null and add no comparison.
                            if (!string.IsNullOrEmpty(values[0]))
                                fromValue = TypeConverter.ChangeType(values[0], propertyType);

                            if (!string.IsNullOrEmpty(values[1]))
                                toValue = TypeConverter.ChangeType(values[1], propertyType);
                        }

                        if (fromValue != null)
                            condition = condition.And(fieldName, fromValue, ComparsionOperator.GreaterThanOrEqual);

                        if (toValue != null)
                            condition = condition.And(fieldName, toValue, ComparsionOperator.LessThanOrEqual);
                    }
                }
                else if (values.Length == 1)
                {
                    // A single value with redefinitions, and no enum texts for the attribute,
                    // selects one band; enum texts or no redefinitions fall through to a plain
                    // value match.
                    if (redefs != null && !PortalController.Globalization.HasEnumTexts(attrID))
                    {
                        limitValue = -1;
                        prevLimitValue = 0;

                        int redefValue;
                        // A value that is not an integer or matches no RedefinitionValue leaves
                        // limitValue at -1, which triggers the decimal fallback below.
                        if (int.TryParse(values[0], out redefValue))
                        {
                            getLimitValues(redefs, redefValue, out limitValue, out prevLimitValue);
                        }

                        if (limitValue == -1)
                        {
                            // The raw value is parsed as an invariant-culture decimal and used as
                            // both bounds, giving an exact match; a non-numeric value makes
                            // decimal.Parse throw FormatException.
                            prevLimitValue = limitValue = decimal.Parse(values[0], System.Globalization.NumberFormatInfo.InvariantInfo);
                        }

                        // Equal bounds mean an exact match, as in the fallback or a first band
                        // whose limit is 0.
                        if (limitValue == prevLimitValue)
                        {
                            condition = condition.And(fieldName, limitValue, ComparsionOperator.Equals);
                        }
                        else
                        {
                            // A band is half open: with sorted limits 10, 50, 100, the second band
                            // gives > 10 and <= 50.
                            condition = condition.And(fieldName, prevLimitValue, ComparsionOperator.GreaterThan)
                                .And(fieldName, limitValue, ComparsionOperator.LessThanOrEqual);
                        }
                    }
                    else
                    {
                        // Date values compare on the date part only, written as a literal SQL CAST
                        // with the value formatted by SqlHelper.
                        if (propertyType == typeof(DateTime))
                        {
                            DateTime date = (DateTime)TypeConverter.ChangeType(values[0], propertyType);
                            string sql = String.Format("CAST({0} AS DATE) = {1}", fieldName, SqlHelper.MakeSQLValue(date));
                            condition = condition.And(new LiteralCondition(sql));
                        }
                        else if (ExactAttributeValueMatch || propertyType != typeof(string))
                        {
                            // Equality is used for every non-string type and for strings when
                            // ExactAttributeValueMatch is on.
                            condition = condition.And(fieldName, TypeConverter.ChangeType(values[0], propertyType), ComparsionOperator.Equals);
                        }
                        else
                        {
                            // Prefix match: a value "ab" becomes LIKE 'ab%'.
                            condition = condition.And(fieldName, TypeConverter.ChangeType(values[0], propertyType)?.ToString() + "%", ComparsionOperator.Like);
                        }
                    }
                }
                else
                {
                    // Several selected values are ORed inside one group, so the attribute matches
                    // if any value matches; the group is then ANDed into the attribute condition.
                    Condition valuesCondition = new SqlEntityCondition();

                    for (int i = 0; i < values.Length; i++)
                    {
                        string value = values[i];

                        // Each value goes through the same band, date, equality or prefix rules as
                        // the single-value case, but is ORed instead of ANDed.
                        if (redefs != null && !PortalController.Globalization.HasEnumTexts(attrID))
                        {
                            limitValue = -1;
                            prevLimitValue = 0;

                            int redefValue;
                            if (int.TryParse(value, out redefValue))
                            {
                                getLimitValues(redefs, redefValue, out limitValue, out prevLimitValue);
                            }

                            if (limitValue == -1)
                            {
                                prevLimitValue = limitValue = decimal.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
                            }

                            Condition valueCondition = new SqlEntityCondition();

                            if (prevLimitValue == limitValue)
                            {
                                valueCondition = valueCondition.And(fieldName, limitValue, ComparsionOperator.Equals);
                            }
                            else
                            {
                                valueCondition = valueCondition.And(fieldName, prevLimitValue, ComparsionOperator.GreaterThan)
                                    .And(fieldName, limitValue, ComparsionOperator.LessThanOrEqual);
                            }

                            valuesCondition = valuesCondition.Or(valueCondition);
                        }
                        else
                        {
                            if (propertyType == typeof(DateTime))
                            {
                                DateTime date = (DateTime)TypeConverter.ChangeType(value, propertyType);
                                string sql = String.Format("CAST({0} AS DATE) = {1}", fieldName, SqlHelper.MakeSQLValue(date));
                                valuesCondition = valuesCondition.Or(new LiteralCondition(sql));
                            }
                            else if (ExactAttributeValueMatch || propertyType != typeof(string))
                            {
                                valuesCondition = valuesCondition.Or(fieldName, TypeConverter.ChangeType(value, propertyType), ComparsionOperator.Equals);
                            }
                            else
                            {
                                valuesCondition = valuesCondition.Or(fieldName, TypeConverter.ChangeType(value, propertyType)?.ToString() + "%", ComparsionOperator.Like);
                            }
                        }
                    }

                    // For values "1" and "2" over bands 10, 50, 100 this yields (> 0 AND <= 10) OR
                    // (> 10 AND <= 50).
                    condition = condition.And(valuesCondition);
                }
            }

            // An empty condition is returned as null, the same signal used when there are no
            // values or the entity is unknown.
            return condition == null || condition.IsEmpty ? null : condition;
        }

        /// <summary>
        /// Finds the redefinition whose RedefinitionValue equals redefValue and returns its
        /// LimitValue, with the previous entry's limit as the lower bound (0 for the first entry).
        /// With sorted limits 10, 50, 100 and value matching the third, the result is limit 100,
        /// previous 50. With no match, limit stays -1 and previous 0. Expects redefs sorted
        /// ascending by LimitValue.
        /// </summary>
        private void getLimitValues(IAttrValueRedefinition[] redefs, int redefValue, out decimal limitValue, out decimal prevLimitValue)
        {
            limitValue = -1;
            prevLimitValue = 0;

            for (int i = 0; i < redefs.Length; i++)
            {
                var redef = redefs[i];
                if (redef.RedefinitionValue == redefValue)
                {
                    limitValue = redef.LimitValue;

                    if (i > 0) prevLimitValue = redefs[i - 1].LimitValue;

                    return;
                }
            }
        }


        /// <summary>
        /// Filter condition for product params
        /// </summary>
        /// <returns></returns>
        protected Condition getParamsCondition()
        {
            return getParamsCondition(null);
        }


        /// <summary>
        /// Filter condition for product params
        /// </summary>
        /// <returns></returns>
        protected virtual Condition getParamsCondition(List<Tuple<string, Condition>> conditionsList)
        {
            // Only loads or restores the param definition caches; the base version builds no param
            // condition and returns null for subclasses to override.
            initializeParamDefs();

            return null;
        }

        /// <summary>
        /// Filter exact attribute values
        /// </summary>
        public bool ExactAttributeValueMatch
        {
            get { return _exactAttributeValueMatch; }
            set { _exactAttributeValueMatch = value; }
        }

        /// <summary>
        /// Is product param selected by filter
        /// </summary>
        /// <param name="paramID">Parameter PortalID</param>
        /// <param name="paramValue">Parameter value</param>
        /// <returns></returns>
        public bool IsParamSelected(String paramID, String paramValue)
        {
            List<String> values;

            // Keys are names after prefix stripping, and values are compared by exact ordinal
            // string equality.
            if (filterValues.TryGetValue(paramID, out values))
            {
                for (int i = 0; i < values.Count; i++)
                    if (values[i] == paramValue)
                        return true;
            }

            return false;
        }

        public virtual int SequenceType
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Clear filter values
        /// </summary>
        public virtual void Clear()
        {
            // Drops selected values and the cached condition, but leaves _lastFilter and the
            // shared definition caches intact.
            filterValues.Clear();
            _filterCondition = null;
        }
        /// <summary>
        /// Clear filter values and data
        /// </summary>
        public virtual void ClearFilters()
        {
        }
        /// <summary>
        /// Reset filter controller
        /// </summary>
        public virtual void Reset()
        {
            // The caches are static, so this clears them for every instance; the next
            // initializeAttributes or initializeParamDefs call reloads them from the database.
            attributesDefTable = null;
            attributesDef = null;
            paramsDefTable = null;
            paramsDef = null;
            paramValuesRedefTable = null;
        }

        /// <summary>
        /// Parse request params
        /// </summary>
        /// <param name="filters">Request params</param>
        public void ParseFilters(NameValueCollection filters)
        {
            // Selections are replaced, not merged: earlier values are cleared before the new ones
            // are added.
            Clear();
            parseFilters(filters);
        }

        /// <summary>
        /// Parse request params
        /// </summary>
        /// <param name="filters">Request params</param>
        protected virtual void parseFilters(NameValueCollection filters)
        {
            // _lastFilter is emptied first, so a null collection leaves GetLastFilterUrlParams
            // returning null.
            _lastFilter.Clear();

            if (filters == null)
                return;

            // Fix issue: .NET changes querystring params with [] to more params 
            // e.g. ?flt_abc_def[]=123.5  becomes ?flt_abc_def[]=123.5&flt_abc_def=123.5

            Dictionary<string, string[]> dataFilters = new Dictionary<string, string[]>();

            for (int i = 0; i < filters.Count; i++)
            {
                string key = filters.GetKey(i);

                if (string.IsNullOrEmpty(key))
                    continue;

                // The prefix test ignores case, and four characters are cut off, so "FLT_12_3[]"
                // and "flt_12_3" both become "12_3".
                if (key.StartsWith("flt_", StringComparison.InvariantCultureIgnoreCase))
                {
                    key = key.Substring(4);

                    if (key.EndsWith("[]"))
                        key = key.Substring(0, key.Length - 2);

                    // GetValues returns each value sent for the key, so a repeated parameter gives
                    // several values under one name.
                    string[] vals = filters.GetValues(i);

                    if (vals == null)
                        continue;

                    // Add throws ArgumentException if two keys reduce to the same name, for
                    // example one with [] and one without.
                    dataFilters.Add(key, vals);
                }
            }

            // Each value is URL-decoded before it is stored, so filterValues holds decoded text
            // while dataFilters keeps the raw strings.
            foreach (var item in dataFilters)
            {
                var name = item.Key;
                var vals = item.Value;

                if (vals.Length == 1) {
                    processFilterDef(name, HttpUtility.UrlDecode(vals[0]));
                } else {
                    for (var j = 0; j < vals.Length; j++) {
                        var value = HttpUtility.UrlDecode(vals[j]);
                        processFilterDef(name, value);
                    }
                }
            }
        
            // The raw, undecoded values are kept for rebuilding the query string in
            // GetLastFilterUrlParams.
            _lastFilter = dataFilters;
        }


        /// <summary>
        /// Rebuilds the last parsed filter as a query string, one pair per value: {"12_3": ["a",
        /// "b"]} gives "flt_12_3=a&amp;flt_12_3=b". Any [] suffix is not restored, and an empty
        /// filter returns null.
        /// </summary>
        public virtual string GetLastFilterUrlParams()
        {
            if (_lastFilter.Count == 0)
            {
                return null;
            }
            var lastFilters = new List<String>();

            foreach (var item in _lastFilter)
            {
                var name = item.Key;
                var vals = item.Value;

                if (vals.Length == 1)
                {
                    // Values are URL-encoded from the raw strings stored in _lastFilter.
                    lastFilters.Add(String.Format("flt_{0}={1}", name, HttpUtility.UrlEncode(vals[0])));
                }
                else
                {
                    for (var j = 0; j < vals.Length; j++)
                    {
                        lastFilters.Add(String.Format("flt_{0}={1}", name, HttpUtility.UrlEncode(vals[j])));
                    }
                }

            }

            return String.Join("&", lastFilters);
        }


        /// <summary>
        /// Global filter attribute
        /// </summary>
        /// <param name="attributeID">Attribute ID</param>
        /// <returns>FilterAttribute</returns>
        public virtual FilterAttribute GetGlobalAttribute(String attributeID)
        {
            return null;
        }

        public virtual void RefreshGlobalAttrControls(IList<Control> controls)
        {
        }

        /// <summary>
        /// All global filter attributes
        /// </summary>
        public virtual FilterAttribute[] GetGlobalAttributes()
        {
            return null;
        }

        /// <summary>
        /// Refresh filter controls
        /// </summary>
        /// <param name="controls">Filter controls</param>
        public virtual void RefreshLocalAttrControls(IList<Control> controls)
        {
        }

        /// <summary>
        /// All local filter attributes
        /// </summary>
        public virtual FilterAttribute[] GetLocalAttributes()
        {
            return null;
        }

        /// <summary>
        /// Appends one value under a name, creating the list on the first value; subclasses can
        /// override this to interpret names differently.
        /// </summary>
        protected virtual void processFilterDef(string name, string value)
        {
            List<string> values;

            if (!filterValues.TryGetValue(name, out values))
            {
                values = new List<string>();
                filterValues.Add(name, values);
            }
            values.Add(value);
        }

        /// <summary>
        /// Cache filter attributes definitions
        /// </summary>
        protected virtual void initializeAttributes()
        {
            // The table is read once into a local, so the null checks below use one snapshot even
            // if Reset runs on another thread.
            var tbl = attributesDefTable;

            if (tbl == null)
            {
                var dicAttrs = new Dictionary<string, DataRow>();

                // Only the lock serializes the database load; a thread that saw null before
                // entering still reloads and republishes.
                lock (SyncObject)
                {
                    // Loads only attributes with EnableFiltering = 1, ordered by FilterOrder (null
                    // as 0), and picks one DataType from the UI texts matching the attribute's
                    // redefinition or the default one.
                    string sql = String.Format("SELECT a.IC, a.U, a.PortalID, a.FilterIsGlobal, COALESCE(a.FilterOrder, 0) FilterOrder, a.ValuesDisplayType, a.ValuesSelectionType, a.FilterRedefinitionID, " +
                        "(SELECT TOP 1 DataType from {1} t WHERE t.IC = a.IC AND t.U = a.U AND ((a.FilterRedefinitionID IS NOT NULL AND t.RedefinitionID = a.FilterRedefinitionID) OR t.DefaultRedefinition = 1)) as DataType " +
                        "FROM {0} a WHERE a.EnableFiltering = 1 ORDER BY COALESCE(a.FilterOrder, 0)",
                           SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes"),
                           SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_UITexts"));
                    using (var db = new SqlHelper(PortalController.Settings.ConnectionString))
                    {
                        tbl = db.ExecSqlDataSet(sql).Tables[0];
                    }

                    foreach (DataRow row in tbl.Rows)
                    {
                        // Keys have the form "IC_U"; two rows with the same IC and U make Add
                        // throw ArgumentException.
                        dicAttrs.Add(String.Format("{0}_{1}", row["IC"], row["U"]), row);
                    }

                    // The table is published before the dictionary, so a reader may briefly see
                    // the table without its index, and the else branch below covers that by
                    // rebuilding the index.
                    attributesDefTable = tbl;
                    attributesDef = dicAttrs;
                }
            }
            else if (attributesDef == null)
            {
                // Rebuilds only the key index from the cached table, without a database query.
                var dicAttrs = new Dictionary<string, DataRow>();

                lock (SyncObject)
                {
                    foreach (DataRow row in tbl.Rows)
                    {
                        dicAttrs.Add(String.Format("{0}_{1}", row["IC"], row["U"]), row);
                    }

                    attributesDefTable = tbl;
                    attributesDef = dicAttrs;
                }
            }
        }

        /// <summary>
        /// Cache params definitions
        /// </summary>
        protected virtual void initializeParamDefs()
        {
            // Same snapshot-and-load pattern as initializeAttributes, for params with
            // EnableFiltering = 1 keyed by "IC_U".
            var tbl = paramsDefTable;

            if (tbl == null)
            {
                var dicParams = new Dictionary<string, DataRow>();

                lock (SyncObject)
                {
                    string sql = String.Format("SELECT IC, U, ParamCode, ParamName, ParamType, EnableFiltering, ValuesSelectionType, ValuesDisplayType FROM {0} WHERE EnableFiltering = 1",
                        SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Params"));
                    using (var db = new SqlHelper(PortalController.Settings.ConnectionString))
                    {
                        tbl = db.ExecSqlDataSet(sql).Tables[0];
                    }

                    foreach (DataRow row in tbl.Rows)
                    {
                        dicParams.Add(String.Format("{0}_{1}", row["IC"], row["U"]), row);
                    }

                    paramsDefTable = tbl;
                    paramsDef = dicParams;
                }
            }
            else if (paramsDef == null)
            {
                var dicParams = new Dictionary<string, DataRow>();

                lock (SyncObject)
                {
                    foreach (DataRow row in tbl.Rows)
                    {
                        dicParams.Add(String.Format("{0}_{1}", row["IC"], row["U"]), row);
                    }

                    // Only the index is rebuilt here; the cached table is reused.
                    paramsDef = dicParams;
                }
            }

            // The redefinition table is loaded independently of the param definitions, once until
            // the next Reset, and is not indexed.
            var tblRedef = paramValuesRedefTable;

            if (tblRedef == null)
            {
                lock (SyncObject)
                {
                    string sql = String.Format("SELECT ParamIC, ParamU, TextID, LimitValue, RedefinitionValue FROM {0}",
                        SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_ParamValueRedefinitions"));
                    using (var db = new SqlHelper(PortalController.Settings.ConnectionString))
                    {
                        tblRedef = db.ExecSqlDataSet(sql).Tables[0];
                    }

                    paramValuesRedefTable = tblRedef;
                }
            }
        }


        #region IDisposable Members

        private bool _isDisposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls, including the one from the finalizer, remove
            // the handlers only once.
            if (!_isDisposed)
            {
                PortalController.Events.RemoveHandler<INamedAppEvent>(businessEvent);
                PortalController.Events.RemoveHandler<IPortalInitializedEvent>(portalInitialized);

                _isDisposed = true;
            }
        }

        /// <summary>
        /// The finalizer also removes the event handlers, since disposing is not checked in
        /// Dispose(bool).
        /// </summary>
        ~FilterController()
        {
          Dispose(false);
      }

        #endregion
    }
}
