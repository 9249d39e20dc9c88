/*
 * Holds one parameter value of a goods item: keys for the goods, the parameter and the selected
 * parameter value, plus Value, Existence, Note and TextValue, all kept in the base property store.
 * The related parameter and parameter value are nested entities held in _param and _paramValue.
 * Callers can assign them directly, or they are built lazily from stored values whose names start
 * with "param." or "value.", which hasProperty admits as dynamic properties. ParamName, ParamCode,
 * ParamType, CurrentValue and CurrentValueAnsi are computed from these, and GetPropertyWithNoCheck
 * routes those names to the computed getters.
 */
using System;
using System.Collections.Generic;
using FENDANIA.Portal;
using TELVINIA.Utils;

namespace FENDANIA.Shop
{
  /// <summary>
  /// Entity representing 'qi.GoodsParamValues'.
  /// </summary>
  public class QIGoodsParamValue : EntityBase, IQIGoodsParamValue
  {
    #region Constants ------------------------------------------------------

    /// <summary>
    /// A new array is built on each call; initialize registers these names, including the computed
    /// ones that GetPropertyWithNoCheck answers.
    /// </summary>
    public static string[] EntityProperties
    {
      get
      {
        return new string[]
        {
          "GoodsIC", "GoodsU", "ParamIC", "ParamU", "ParamValueIC", "ParamValueU"
          , "Value", "Existence", "Note", "TextValue"
          , "ParamName", "ParamCode", "ParamValue", "CurrentValue", "CurrentValueAnsi", "ParamType"
        };
      }
    }

    #endregion Constants ---------------------------------------------------

    #region Fields ---------------------------------------------------------

    private readonly Guid _objectUID = new Guid("{77DC1469-78BF-4386-A54A-53B7ACF5ABC9}");
    /// <summary>
    /// Cached nested entities; null until Param or ParamValue builds them or a caller assigns them.
    /// </summary>
    private IQIParam _param = null;
    private IQIParamValue _paramValue = null;

    #endregion Fields ------------------------------------------------------

    #region Constructors ---------------------------------------------------

    public QIGoodsParamValue()
    {
      initialize();
    }

    #endregion Constructors ------------------------------------------------

    #region Public methods -------------------------------------------------

    #endregion Public methods ----------------------------------------------

    #region Public properties ----------------------------------------------

    public long GoodsIC
    {
      get { return GetPropertyWithNoCheck<long>("GoodsIC"); }
      set { SetPropertyWithNoCheck("GoodsIC", value); }
    }

    public int GoodsU
    {
      get { return GetPropertyWithNoCheck<int>("GoodsU"); }
      set { SetPropertyWithNoCheck("GoodsU", value); }
    }

    /// <summary>
    /// Param IC
    /// </summary>
    public long ParamIC
    {
      get { return GetPropertyWithNoCheck<long>("ParamIC"); }
      set { SetPropertyWithNoCheck("ParamIC", value); }
    }

    /// <summary>
    /// Param U
    /// </summary>
    public int ParamU
    {
      get { return GetPropertyWithNoCheck<int>("ParamU"); }
      set { SetPropertyWithNoCheck("ParamU", value); }
    }

    /// <summary>
    /// ParamValue IC
    /// </summary>
    public long ParamValueIC
    {
      get { return GetPropertyWithNoCheck<long>("ParamValueIC"); }
      set { SetPropertyWithNoCheck("ParamValueIC", value); }
    }

    /// <summary>
    /// ParamValue U
    /// </summary>
    public int ParamValueU
    {
      get { return GetPropertyWithNoCheck<int>("ParamValueU"); }
      set { SetPropertyWithNoCheck("ParamValueU", value); }
    }

    /// <summary>
    /// Numeric value.
    /// </summary>
    public decimal Value
    {
      get { return GetPropertyWithNoCheck<decimal>("Value"); }
      set { SetPropertyWithNoCheck("Value", value); }
    }

    /// <summary>
    /// Yes/No value
    /// </summary>
    public bool Existence
    {
      get { return GetPropertyWithNoCheck<bool>("Existence"); }
      set { SetPropertyWithNoCheck("Existence", value); }
    }

    /// <summary>
    /// Optional note.
    /// </summary>
    public string Note
    {
      get { return GetPropertyWithNoCheck<string>("Note"); }
      set { SetPropertyWithNoCheck("Note", value); }
    }

    public string TextValue
    {
      get { return GetPropertyWithNoCheck<string>("TextValue"); }
      set { SetPropertyWithNoCheck("TextValue", value); }
    }

    public IQIParam Param
    {
      get
      {
        if (_param == null)
        {
          // Built only once: "param." values added to the store after this point are not copied
          // into the cached parameter.
          _param = EntityHelper.CreateNewEntity<IQIParam>();
          IEntity paramEntity = _param as IEntity;
          foreach (KeyValuePair<string, object> kv in _values)
          {
            // "param." is six characters, so Substring(6) keeps the rest; for example
            // "param.ParamName" sets ParamName on the nested entity.
            if (kv.Key.StartsWith("param."))
              paramEntity[kv.Key.Substring(6)] = kv.Value;
          }
        }
        return _param;
      }
      set { _param = value; }
    }

    public int ParamType
    {
      // Reads the _param field, not the Param property, so it never triggers the lazy build and
      // gives -1 while no parameter is cached or assigned.
      get
      {
        if (_param != null)
          return _param.ParamType;
        return -1;
      }
    }

    public IQIParamValue ParamValue
    {
      get
      {
        // With nothing cached, a zero ParamValueIC or an empty store means no selected value, so
        // null is returned and nothing is cached.
        if (_paramValue == null)
          if (ParamValueIC == 0 || _values == null || _values.Count == 0)
            return null;

        if (_paramValue == null)
        {
          _paramValue = EntityHelper.CreateNewEntity<IQIParamValue>();
          IEntity paramValueEntity = _paramValue as IEntity;
          foreach (KeyValuePair<string, object> kv in _values)
          {
            // "value." is also six characters; "value.ParamValue" becomes ParamValue on the nested
            // entity.
            if (kv.Key.StartsWith("value."))
              paramValueEntity[kv.Key.Substring(6)] = kv.Value;
          }
        }
        return _paramValue;
      }
      set { _paramValue = value; }
    }

    public string ParamName
    {
      get
      {
        // Like ParamType, uses only an already present _param and gives null otherwise.
        if (_param != null)
          return _param.ParamName;
        return null;
      }
    }

    public string ParamCode
    {
      get
      {
        if (_param != null)
          return _param.ParamCode;
        return null;
      }
    }

    /// <summary>
    /// Returns a string representing the current value, localized for the current culture.
    /// </summary>
    public string CurrentValue
    {
      get
      {
        // Without a cached or assigned parameter the type is unknown, so null is returned.
        if (_param == null)
          return null;
        // ParamType selects the field shown: 0 the numeric Value, 1 the yes/no Existence, 2 the
        // text of the selected ParamValue, 3 TextValue; any other type gives null.
        switch (_param.ParamType)
        {
          case 0:
            // "0.####" keeps at most four decimals and drops trailing zeros, with the current
            // culture's separator: 12.5000 gives "12.5", 3.14159 gives "3.1416".
            return IsPropertyEmpty("Value") ? null : Value.ToString("0.####");
          case 1:
            // The yes/no text comes from the portal's localized texts "Text.Yes" and "Text.No".
            return IsPropertyEmpty("Existence") ? null : Existence ? PortalController.Globalization.GetText("Text.Yes") : PortalController.Globalization.GetText("Text.No");
          case 2:
            // Goes through the ParamValue property, so it may build the nested value from "value."
            // entries.
            return ParamValue == null ? null : ParamValue.ParamValue;
          case 3:
            return TextValue;
          default:
            return null;
        }
      }
    }

    /// <summary>
    /// Returns a string representing the current value, formatted with the invariant culture.
    /// </summary>
    public string CurrentValueAnsi
    {
      get
      {
        if (_param == null)
          return null;
        switch (_param.ParamType)
        {
          case 0:
            // Same rule as CurrentValue but with the invariant number format, so the separator is
            // a dot in every culture: 3.14159 gives "3.1416".
            return IsPropertyEmpty("Value") ? null : Value.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
          case 1:
            // The invariant form of the yes/no value is "1" or "0" instead of localized text.
            return IsPropertyEmpty("Existence") ? null : Existence ? "1" : "0";
          case 2:
            return ParamValue == null ? null : ParamValue.ParamValue;
          case 3:
            return TextValue;
          default:
            return null;
        }
      }
    }

    protected override bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
    {
      // Names with these prefixes are reported as dynamic properties, which lets the prefixed
      // values that Param and ParamValue copy from _values be held in the store.
      if (propertyName.StartsWith("param.") || propertyName.StartsWith("value."))
      {
        propertyOrigin = EntityPropertyOrigin.Dynamic;
        return true;
      }
      return base.hasProperty(propertyName, out propertyOrigin);
    }

    protected override object GetPropertyWithNoCheck(string propertyName)
    {
      // Computed names are answered from their getters instead of the store; every other name
      // falls through to the base lookup.
      switch (propertyName)
      {
        case "ParamName":
          return ParamName;
        case "ParamCode":
          return ParamCode;
        case "ParamValue":
          return ParamValue;
        case "CurrentValue":
          return CurrentValue;
        case "CurrentValueAnsi":
          return CurrentValueAnsi;
        case "ParamType":
          return ParamType;
        default:
          return base.GetPropertyWithNoCheck(propertyName);
      }
    }

    public override bool Equals(IEntity entity)
    {
      IQIGoodsParamValue value = entity as IQIGoodsParamValue;
      // Any entity that is not an IQIGoodsParamValue, including null, is never equal.
      if (value == null)
        return false;
      // Compares the stored keys and value fields; TextValue and the nested Param and ParamValue
      // take no part in the comparison.
      return GoodsIC == value.GoodsIC && GoodsU == value.GoodsU && ParamIC == value.ParamIC && ParamU == value.ParamU &&  ParamValueIC == value.ParamValueIC && ParamValueU == value.ParamValueU && Value == value.Value && Existence == value.Existence && Note == value.Note;
    }

    /// <summary>
    /// Returns a field by field copy of the current entity.
    /// </summary>
    public override object Clone()
    {
      // Creating this derived type keeps the property list and ObjectUID of QIGoodsParamValue;
      // CloneTo then copies the state into it.
      QIGoodsParamValue entity = new QIGoodsParamValue();
      CloneTo(entity);
      return entity;
    }

    public override Guid ObjectUID
    {
      get { return _objectUID; }
    }

    #endregion Public properties -------------------------------------------

    #region Private methods ------------------------------------------------

    private void initialize()
    {
      // Runs from the constructor so the property names are registered before any getter or setter
      // is used.
      this.propertiesList.AddRange(EntityProperties);
    }

    #endregion Private methods ---------------------------------------------
  }
}
