/*
 * Holds one goods-filter parameter: its key, type and selection mode, two value sets with goods
 * counts (initial and current), the selected values, and optional static values and numeric split
 * points. Callers fill both value sets through the Add methods, which for type 0 also track the
 * lowest and highest number seen. The Values setter then filters an incoming selection against the
 * initial set and records whether it changed. String lookups in GetGoodsParamValue convert text by
 * parameter type and serve selection checks, RealValues and GetControl, which builds a
 * CheckBoxList for the page. Redefinitions are sorted by limit on first read and define the bands
 * used for goods counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.Data.SqlClient;
using System.Data.Sql;
using System.Data.SqlTypes;

using FENDANIA.Portal;
using TemplateHelper = FENDANIA.Portal.TemplateHelper;
using PortalController = FENDANIA.Portal.PortalController;
using Tools = TELVINIA.Utils.Tools;
using Collections = TELVINIA.Utils.Collections;

using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace FENDANIA.Shop {
	/// <summary>
	/// Popisuje konkrétní parametr filtrování
	/// </summary>
	public class FilterGoodsParam {
		#region Members

		/// <summary>
		/// _paramIC and _paramU together form the parameter key; ICU and both Equals overloads
		/// compare on the pair.
		/// </summary>
		long _paramIC;
		int _paramU;
		string _paramName;
		int _paramType;
		int _valuesDisplayType;
		int _valuesSelectionType;
		/// <summary>
		/// The initial set serves selection checks, TotalGoodsCount and the default control; the
		/// current set serves RealValues, redefinition counts and the control built with
		/// currentValues true.
		/// </summary>
		List<FilterGoodsParamValue> _initParamValues = new List<FilterGoodsParamValue>();
		List<FilterGoodsParamValue> _paramValues = new List<FilterGoodsParamValue>();
		/// <summary>
		/// Selected values as strings, kept only after the Values setter has filtered them.
		/// </summary>
		List<string> _values = new List<string>();
		/// <summary>
		/// Stays null until the constructor gets display type 1 or AddStaticValue runs.
		/// </summary>
		List<Tuple<long, int, string>> _staticValues = null;
		List<FilterGoodsParamRedefinition> _redefinitions = null;
		/// <summary>
		/// Min starts at decimal.MaxValue and max at decimal.MinValue, so the first numeric value
		/// replaces both; if none is added, min stays greater than max.
		/// </summary>
		decimal _minValue = decimal.MaxValue;
		decimal _maxValue = decimal.MinValue;
		decimal _initMinValue = decimal.MaxValue;
		decimal _initMaxValue = decimal.MinValue;
        /// <summary>
        /// Bounds of the selected range, set by the Values setter in Range mode and reset to these
        /// sentinels when the selection is cleared; ValueMinValue and ValueMaxValue clamp them to
        /// the current bounds, e.g. a selected minimum of 10 with a current minimum of 12 gives 12.
        /// </summary>
        decimal _valueMinValue = decimal.MaxValue;
        decimal _valueMaxValue = decimal.MinValue;
        /// <summary>
        /// Set once the Redefinitions getter has sorted the list, so later reads skip the sort.
        /// </summary>
        bool _redefSorted = false;
        bool _valueChanged = false;
        long? _measurementUnitIC;
        int? _measurementUnitU;

		#endregion Members

		#region Static fields

		/// <summary>
		/// Vrací prázdný parametr filtrování zboží
		/// </summary>
		public static readonly FilterGoodsParam Empty = new FilterGoodsParam(0, 0);

		#endregion Static fields

		#region Private constructors

		/// <summary>
		/// Inicializuje novou instanci třídy <see cref="FilterGoodsParam"/>
		/// </summary>
		private FilterGoodsParam(long paramIC, int paramU) {
			// Used by Empty: name stays null, type 0, and every value list is empty.
			_paramIC = paramIC;
			_paramU = paramU;
		}

		#endregion Private constructors

		#region Public constructors

		/// <summary>
		/// Inicializuje novou instanci třídy <see cref="FilterGoodsParam"/>
		/// </summary>
		public FilterGoodsParam(long paramIC, int paramU, string paramName, int paramType, int valuesDisplayType, int valuesSelectionType,
                                long? measurementUnitIC, int? measurementUnitU) {
			_paramIC = paramIC;
			_paramU = paramU;
			_paramName = paramName;
			_paramType = paramType;
			_valuesDisplayType = valuesDisplayType;
			_valuesSelectionType = valuesSelectionType;
            _measurementUnitIC = measurementUnitIC;
            _measurementUnitU = measurementUnitU;
            // Display type 1 gets the static list up front; AddStaticValue creates it lazily for
            // other types.
            if (valuesDisplayType == 1) {
				_staticValues = new List<Tuple<long, int, string>>();
			}
		}

		#endregion Public constructors

		#region Public properties

		/// <summary>
		/// Vrací IC parametru
		/// </summary>
		/// <value>Klíč parametru</value>
		public long ParamIC { get { return _paramIC; } }

		/// <summary>
		/// Vrací U parametru
		/// </summary>
		/// <value>Verze parametru</value>
		public int ParamU { get { return _paramU; } }

		/// <summary>
		/// Vrací ICU klíč parametru
		/// </summary>
		/// <value>ICU klíč parametru</value>
		public string ICU { get { return string.Format("{0}_{1}", ParamIC, ParamU); } }

		/// <summary>
		/// Vrací název parametru
		/// </summary>
		/// <value>Název parametru</value>
		public string ParamName { get { return _paramName; } }

		/// <summary>
		/// Vrací typ parametru
		/// </summary>
		public int ParamType { get { return _paramType; } }

		/// <summary>
		/// Vrací způsob zobrazení parametru
		/// </summary>
		public int ValuesDisplayType { get { return _valuesDisplayType; } }

		/// <summary>
		/// Vrací způsob výběru hodnot parametru
		/// </summary>
		public int ValuesSelectionType { get { return _valuesSelectionType; } }

        /// <summary>
        /// Měrná jednotka parametru
        /// </summary>
        public long? MeasurementUnitIC { get { return _measurementUnitIC; } }

        /// <summary>
        /// Verze měrné jednotky parametru
        /// </summary>
        public int? MeasurementUnitU { get { return _measurementUnitU; } }

		/// <summary>
		/// Vrací minimální hodnotu parametru (aktuální)
		/// </summary>
		public decimal MinValue { get { return _minValue; } }

		/// <summary>
		/// Max. hodnota parametru (aktuální)
		/// </summary>
		public decimal MaxValue { get { return _maxValue; } }

		/// <summary>
		/// Min. hodnota parametru
		/// </summary>
		public decimal InitMinValue { get { return _initMinValue; } }

		/// <summary>
		/// Max. hodnota parametru
		/// </summary>
		public decimal InitMaxValue { get { return _initMaxValue; } }

		/// <summary>
		/// Vrací minimální hodnotu parametru, kterou parametr nabývá v nastavených podmínkách selekce zboží
		/// </summary>
        public decimal ValueMinValue { get { return Math.Max(_valueMinValue, _minValue); } }

		/// <summary>
		/// Vrací maximální hodnotu parametru, kterou parametr nabývá v nastavených podmínkách selekce zboží
		/// </summary>
        public decimal ValueMaxValue { get { return Math.Min(_valueMaxValue, _maxValue); } }

		#endregion Public properties
		
        #region Public methods

        /// <summary>
		/// Přidá aktuální hodnotu parametru
		/// </summary>
		public void AddParamValue(FilterGoodsParamValue paramValue) {
			// Every value is stored, but only type 0 with a non-null Value widens the bounds;
			// adding 5, 12, then 8 leaves min 5 and max 12.
			_paramValues.Add(paramValue);
			if (_paramType == 0 && paramValue.Value.HasValue) {
				decimal val = paramValue.Value.Value;
				if (val < _minValue)
					_minValue = val;
				if (val > _maxValue)
					_maxValue = val;
			}
		}

		/// <summary>
		/// Přidá aktuální hodnotu parametru (na základě parametrů <see cref="FilterGoodsParamValue"/>)
		/// </summary>
		public void AddParamValue(decimal? value, bool? existence, string textValue, long? paramValueIC, 
								  int? paramValueU, string paramValue, int goodsCount) {
			AddParamValue(new FilterGoodsParamValue(value,
													existence,
													textValue,
													paramValueIC,
													paramValueU,
													paramValue,
													goodsCount));
		}

		/// <summary>
		/// Přidá včetně init value
		/// </summary>
		public void AddInitParamValue(FilterGoodsParamValue paramValue) {
			// Same bound tracking on the initial set; GetControl shows these bounds as Range
			// defaults when nothing is selected.
			_initParamValues.Add(paramValue);
			if (_paramType == 0 && paramValue.Value.HasValue) {
				decimal val = paramValue.Value.Value;
				if (val < _initMinValue)
					_initMinValue = val;
				if (val > _initMaxValue)
					_initMaxValue = val;
			}
		}

		/// <summary>
		/// Přidá včetně init value
		/// </summary>
		public void AddInitParamValue(decimal? value, bool? existence, string textValue, long? paramValueIC, 
									  int? paramValueU, string paramValue, int goodsCount) {
			AddInitParamValue(new FilterGoodsParamValue(value,
														existence,
														textValue,
														paramValueIC,
														paramValueU,
														paramValue,
														goodsCount));
		}

		/// <summary>
		/// Přidá statickou hodnotu parametru
		/// </summary>
		public void AddStaticValue(long valueIC, int valueU, string value) {
			if (_staticValues == null)
				_staticValues = new List<Tuple<long, int, string>>();

			_staticValues.Add(new Tuple<long, int, string>(valueIC, valueU, value));
		}

		/// <summary>
		/// Přidá rozdělovací hodnotu
		/// </summary>
		public void AddRedefinition(string text, decimal limitValue, int redefinitionValue) {
			// Appended unsorted; the Redefinitions getter does the sorting.
			if (_redefinitions == null)
				_redefinitions = new List<FilterGoodsParamRedefinition>();

			_redefinitions.Add(new FilterGoodsParamRedefinition(text, limitValue, redefinitionValue));
		}

		/// <summary>
		/// Vrací počet hodnot parametru (aktuálních nebo výchozích)
		/// </summary>
		public int GetGoodsParamValuesCount(bool currentValues) {
			// Counts pair with the index overload below, whose list indexer throws for an index
			// outside 0 to count minus one.
			if (currentValues)
				return _paramValues.Count;
			else
				return _initParamValues.Count;
		}

		/// <summary>
		/// Vrací hodnotu parametru na zadaném indexu (aktuální nebo výchozí)
		/// </summary>
		public FilterGoodsParamValue GetGoodsParamValue(int index, bool currentValues) {
			if (currentValues)
				return _paramValues[index];
			else
				return _initParamValues[index];
		}

		/// <summary>
		/// Vrací celkový počet zboží přes všechny výchozí hodnoty parametru
		/// </summary>
		public int TotalGoodsCount {
			get {
				int count = 0;
				// Sums over the initial values only, not the current ones.
				List<FilterGoodsParamValue> values = _initParamValues;
				for (int i = 0; i < values.Count; i++) {
					FilterGoodsParamValue paramValue = values[i];
					count += paramValue.GoodsCount;
				}
				return count;
			}
		}

		/// <summary>
		/// Vrací pole hodnot parametru
		/// </summary>
        public virtual string[] Values {
            get {
                // Returns a copy, so the selection changes only through the setter.
                return _values.ToArray();
               }
 
            set
	        {
                // The old selection is copied only when the counts match, for an order-insensitive
                // comparison further down.
                List<string> currentValue = null;
                // Every assignment starts with the flag cleared.
                _valueChanged = false;

                // Null or empty input clears the selection and range bounds; if nothing was
                // selected, it returns with the flag still false.
                if (value == null || value.Length == 0) {
                    _valueMinValue = decimal.MaxValue;
                    _valueMaxValue = decimal.MinValue;

                    if (_values.Count == 0)
                        return;

                    _values.Clear();
                    _valueChanged = true;
                }
                else
                {
                    // pokud je to rozsah, kontroluje se, jestli není min nebo max prázdný
                    if (this._valuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Range) {
                        // Range input "10|20" splits into "10" and "20"; a single "15" becomes
                        // "15" twice, so min and max are equal.
                        if (value[0].IndexOf("|") > -1)
                        {
                            value = value[0].Split('|');
                        }
                        else
                        {
                            value = new string[] { value[0], value[0] };
                        }

                        // Parsed with invariant culture and NumberStyles.Any; an unparsable
                        // minimum becomes decimal.MinValue, so "|20" gives an open lower bound and
                        // a maximum of 20.
                        if (!decimal.TryParse(value[0], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out _valueMinValue))
                            _valueMinValue = decimal.MinValue;

                        if (!decimal.TryParse(value[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out _valueMaxValue))
                            _valueMaxValue = decimal.MaxValue;

                    }

                    // Compares the raw input count, before the filtering below drops anything.
                    if (_values.Count != value.Length)
                    {
                        _valueChanged = true;
                    }
                    else
                        currentValue = new List<string>(_values);
                        
                    _values.Clear();
                    for (int i = 0; i < value.Length; i++) {
                        string val = value[i];
                        // A value is dropped only when all hold: not an Existence parameter with
                        // valid boolean text, absent from the initial values, selection mode not
                        // Range, and no redefinitions; so range bounds and band keys survive
                        // though they match no initial value.
                        if ((ParamType != (int)Shared.FilterGoods.ParameterType.Existence || !Tools.IsValidBoolValue(val)) && !this.checkValueExists(val)
                                && this._valuesSelectionType != (int)Shared.FilterGoods.ValuesSelectionType.Range
                                && Collections.Tools.IsNullOrEmpty(this._redefinitions))
                            continue;
                        _values.Add(val);
    			    }
    
                    // With equal counts, the flag is set if any kept value is missing from the old
                    // selection; changing "a","b" to "b","a" is not a change.
                    if (currentValue!=null)
                    {
                        for (int i = 0; i < this._values.Count; i++)
                        {
                            if (currentValue.IndexOf(_values[i])==-1)
                            {
                                _valueChanged = true;
                                break;
                            }
                        }
                    }
                    

                }
	        }
        }

        /// <summary>
        /// Pole hodnot parametru (reálné hodnoty)
        /// </summary>
        public string[] RealValues {
            get {
                // Null when nothing is selected or there are no current values.
                if (_values == null || _values.Count == 0 || _paramValues == null || _paramValues.Count == 0)
                    return null;

                List<string> values = new List<string>();
                for (int i = 0; i < _values.Count; i++) {
                    string value = _values[i];
                    // Selected values not found among the current values are skipped; found ones
                    // are returned in the form GetValueAsString gives.
                    FilterGoodsParamValue paramValue = GetGoodsParamValue(value, true);
                    if (paramValue != null) {
                        values.Add(paramValue.GetValueAsString(_paramType));
                    }
                }

                return values.ToArray();
            }
        }

		public Tuple<long, int, string>[] StaticValues {
			get {
				// Null for a missing or empty list, otherwise a copy.
				if (Collections.Tools.IsNullOrEmpty(_staticValues))
					return null;
				else
					return _staticValues.ToArray();
			}
		}

		public List<FilterGoodsParamRedefinition> Redefinitions {
			get {
				// Sorts in place, ascending by LimitValue, on the first read only.
				if (_redefinitions != null && !_redefSorted) {
					_redefinitions.Sort(delegate(FilterGoodsParamRedefinition redef1, FilterGoodsParamRedefinition redef2) {
						return redef1.LimitValue.CompareTo(redef2.LimitValue);
					});
					_redefSorted = true;
				}
				return _redefinitions;
			}
		}

		#endregion Public methods
		
	
		#region Private methods

        bool checkValueExists(string value)
        {
            // Checks against the initial values, not the current ones.
            return GetGoodsParamValue(value, false) != null;
        } 

        /// <summary>
        /// Vrací, jestli je parametr rozdělen
        /// </summary>
        public bool IsRedefined
        {
            get
            {
                // Reads through Redefinitions, so this check also triggers the sort.
                return !Collections.Tools.IsNullOrEmpty(Redefinitions);
            }
        }

		/// <summary>
		/// Vrací počet zboží pro zadanou redefinici. Redefinicí se rozumí odvozená hodnota
		/// </summary>
		/// <param name="redefintionValue">Hodnota redefinice (hodnota redefinice kde nestojí konstrukt least nebo pouze ho obsahuje, se předá jako -1)</param>
		/// <returns></returns>
		public int GetGoodsCountForRedefinition(string redefintionValue) {
            // "*" maps to -1, matching the All item GetControl adds; any other text must parse as
            // an int, or int.Parse throws.
            return GetGoodsCountForRedefinition(redefintionValue == "*" ? -1 : int.Parse(redefintionValue));
		}

		/// <summary>
		/// Vrací počet zboží pro zadanou redefinici. Redefinicí se rozumí odvozená hodnota
		/// </summary>
		/// <param name="redefintionValue">Hodnota redefinice (hodnota redefinice kde nestojí konstrukt least nebo pouze ho obsahuje, se předá jako -1)</param>
		/// <returns></returns>
		public int GetGoodsCountForRedefinition(int redefintionValue) {
			int retval = 0;

			if (IsRedefined) {
				// For the redefinition at sorted position i the band is (limit i-1, limit i], and
				// the first band starts above 0; with limits 10, 20, 50, the second band counts
				// values v where 10 < v <= 20. An unknown redefinition value leaves both limits 0,
				// so nothing matches and the result is 0.
				decimal limitMax = 0;
				decimal limitMin = 0;
				// Spans the whole decimal range; only decimal.MinValue itself is excluded.
				if (redefintionValue == -1) {
                    limitMin = decimal.MinValue;
                    limitMax = decimal.MaxValue;
				} else {
                    for (int i = 0; i < Redefinitions.Count; i++)
                    {
                        FilterGoodsParamRedefinition redef = Redefinitions[i];
                        if (redef.RedefinitionValue == redefintionValue)
                        {
                            limitMax = redef.LimitValue;

                            if (i > 0)
                                limitMin = Redefinitions[i - 1].LimitValue;
                            break;
                        }
                    }
                }

				// Counts come from the current values; entries with no number are skipped, and an
				// unsplit parameter returns 0.
				if (!Collections.Tools.IsNullOrEmpty(_paramValues)) {
					for (int i = 0; i < _paramValues.Count; i++) {
						FilterGoodsParamValue paramValue = _paramValues[i];
						if (paramValue.Value.HasValue) {
							decimal paramVal = paramValue.Value.Value;
							if (paramVal > limitMin && paramVal <= limitMax) {
								retval += paramValue.GoodsCount;
							}
						}
					}
				}
			}

			return retval;
		}

		/// <summary>
		/// Vrací atribut <see cref="FilterGoodsParamValue"/> na základě textové hodnoty parametru
		/// </summary>
		/// <returns>Textová hodnota reprezentující hodnotu atributu filtr <see cref="FilterGoodsParamValue"/></returns>
		public FilterGoodsParamValue GetGoodsParamValue(string value, bool currentValues) {
			FilterGoodsParamValue retval = null;
			decimal decimalVal = 0;
			bool booleanVal = false;
			List<FilterGoodsParamValue> values = currentValues ? _paramValues : _initParamValues;

			if (Collections.Tools.IsNullOrEmpty(values))
				return null;

			// Konverze parametru dle typu parametru
			switch (_paramType) {
				case (int)Shared.FilterGoods.ParameterType.Number:
					if (!decimal.TryParse(value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out decimalVal))
						return null;
					break;
				case (int)Shared.FilterGoods.ParameterType.Existence:
					bool isBool;
					booleanVal = Tools.StringToBool(value, out isBool);
					if (!isBool)
						return null;
                    break;
			}

			for (int i = 0; i < values.Count; i++) {
				FilterGoodsParamValue paramValue = values[i];
				switch (_paramType) {
					case (int)Shared.FilterGoods.ParameterType.Number:
						// Decimal equality ignores scale, so "10.0" matches a stored 10.
						if (paramValue.Value.HasValue && paramValue.Value.Value == decimalVal)
							retval = paramValue;
						break;
					case (int)Shared.FilterGoods.ParameterType.Existence:
						if (paramValue.Existence.HasValue && paramValue.Existence.Value == booleanVal)
							retval = paramValue;
						break;
					case (int)Shared.FilterGoods.ParameterType.Reference:
						// Matches the "IC_U" form of the referenced value, e.g. "7_1".
						if (paramValue.ParamValueICU == value)
							retval = paramValue;
						break;
					case (int)Shared.FilterGoods.ParameterType.Text:
						// An empty stored text never matches.
						if (!string.IsNullOrEmpty(paramValue.TextValue) && paramValue.TextValue == value)
							retval = paramValue;
						break;
				}

				// The first match wins; for a type outside these four cases nothing matches and
				// null is returned.
				if (retval != null)
					break;
			}

			return retval;
		}

        public bool ValueChanged
        {
            get
            {
                return this._valueChanged;
            }
            // The protected setter lets subclasses set the flag directly.
            protected set
            {
                this._valueChanged = value;
            }
        }

		#endregion Private methods


		#region Util methods

		public void ClearParamValues() {
			// Resets the current values and their bounds; the initial values and the selection
			// stay.
			_paramValues.Clear();
			_minValue = decimal.MaxValue;
			_maxValue = decimal.MinValue;
		}

		public void ClearValues() {
			_values.Clear();
		}

		#endregion Util methods


		#region IFilterParam members


		public virtual Control Control
		{
			// Builds from the initial values.
			get { return GetControl(false); }
		}

		public virtual Control GetControl(bool currentValues)
		{
			// Always a CheckBoxList, with ID "pa_" plus the parameter name.
			ListControl control = new CheckBoxList();
			control.ID = "pa_" + ParamName;

			// With no initial values an empty list is returned, even when currentValues is true.
			if (_initParamValues == null || _initParamValues.Count == 0)
				return control;

            // The All text comes from key "Text.All" with a configured default; text containing
            // '[' is processed as a template.
            string selectorAll = PortalController.Globalization.GetText("Text.All",
                                                                        PortalController.Configuration.GetConfigurationValue("GoodsFilters", "SelectorTextAll", ""));
            if (!string.IsNullOrEmpty(selectorAll) && selectorAll.IndexOf('[')>-1) {
                selectorAll = TemplateHelper.ProcessTextTemplateAsString(selectorAll,null);
                }

            // Every mode except OnlyOne gets a "*" item, which
            // GetGoodsCountForRedefinition(string) reads as -1.
            if (_valuesSelectionType != (int)Shared.FilterGoods.ValuesSelectionType.OnlyOne)
                control.Items.Add(new ListItem(selectorAll, "*"));


			if (_valuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.OnlyOne) {
				// u jedné možnosti neni seznam, ale pouze checkbox, tedy true a false
				ListItem li = new ListItem(PortalController.Globalization.GetText("text.Yes"), "1");
				// OnlyOne shows a single "1" item, checked when the first selected value reads as
				// true.
				if (_values != null && _values.Count > 0) {
					if (Tools.StringToBool(_values[0])) {
						li.Selected = true;
					}
				}
				control.Items.Add(li);
			}
			else if (_paramType == (int)Shared.FilterGoods.ParameterType.Number
			         && !Collections.Tools.IsNullOrEmpty(Redefinitions)) {
				// U čísla je definován rozdělovák, zobrazí se jako seznam definovaný atributem <see cref="FilterGoodsParamRedefinition.Text" />
				for (int i = 0; i < Redefinitions.Count; i++) {
					FilterGoodsParamRedefinition redef = Redefinitions[i];
					ListItem li = new ListItem(redef.Text, redef.RedefinitionValue.ToString(CultureInfo.InvariantCulture));
					control.Items.Add(li);
					if (_values != null && _values.Count > 0) {
						li.Selected = _values.IndexOf(redef.RedefinitionValue.ToString(CultureInfo.InvariantCulture)) > -1;
					}
				}
			}
			else if (_paramType == (int)Shared.FilterGoods.ParameterType.Existence) {
				// U existence se zobrazuje modifikovaný alternativní rozsah výběru
				// All, Yes, No
				control.Items.Add(new ListItem(PortalController.Globalization.GetText("Text.Yes"), "1"));
				control.Items.Add(new ListItem(PortalController.Globalization.GetText("Text.No"), "0"));
				if (_values != null && _values.Count > 0) {
					// This branch runs only when the mode is not OnlyOne, so "*" is at index 0,
					// Yes at 1 and No at 2.
					int i = control.Items[0].Value == "*" ? 1 : 0;
					if (Tools.StringToBool(_values[0])) {
						control.Items[i].Selected = true;
					}
					else {
						control.Items[i + 1].Selected = true;
					}
				}
            }
            else if (_valuesSelectionType == (int)Shared.FilterGoods.ValuesSelectionType.Range)
            {
                // Two items, min then max: the initial bounds when nothing is selected, else the
                // first two selected values, which the setter stored as min and max.
                if (_values.Count == 0)
                {
                    control.Items.Add(_initMinValue.ToString(NumberFormatInfo.InvariantInfo));
                    control.Items.Add(_initMaxValue.ToString(NumberFormatInfo.InvariantInfo));
                }
                else
                {
                    control.Items.Add(_values[0]);
                    control.Items.Add(_values[1]);
                }
            }
			else {
				// With currentValues, lists only selected values found among the current values;
				// otherwise lists all initial values, checking those whose string form is in the
				// selection.
				if (currentValues) {
					for (int i = 0; i < _values.Count; i++) {
						string value = _values[i];
						FilterGoodsParamValue paramValue = GetGoodsParamValue(value, true);
						if (paramValue != null) {
							string strValue = paramValue.GetValueAsString(_paramType);
							ListItem li = paramValue.GetValueAsListItem(_paramType);
							li.Selected = _values != null && _values.IndexOf(strValue) > -1;
							control.Items.Add(li);
						}
					}
				}
				else {
					for (int i = 0; i < _initParamValues.Count; i++) {
						FilterGoodsParamValue paramValue = _initParamValues[i];
						ListItem li = paramValue.GetValueAsListItem(_paramType);
						string strValue = paramValue.GetValueAsString(_paramType);
						li.Selected = _values != null && _values.IndexOf(strValue) > -1;
						control.Items.Add(li);
					}
				}
			}

			return control;
		}

		#endregion IFilterParam members


		public bool Equals(long ic, int u) {
			return (_paramIC == ic && _paramU == u);
		}

		public bool Equals(string icu) {
			// Compares the "IC_U" string, e.g. key 42 and version 3 give "42_3".
			return ICU.Equals(icu);
		}
	}
}
