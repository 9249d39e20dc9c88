/*
 * Combines three configuration sources: the XML given to the base ConfigurationManager, an
 * optional user configuration set later through SetUserConfiguration, and Name/Value rows read
 * once from the qi_Configuration table when a connection string is supplied. initialize loads the
 * table rows into the parallel _colNames and _values lists. initCommonConfig then copies the user
 * common settings and after them the table rows into _commonConfig, so a table value replaces a
 * user value with the same key. getValueInternal asks the user configuration first, then the table
 * rows, then dotted and underscored key forms, and finally the base class. The GetConfiguration
 * overrides fall back to the merged common collection rather than null when no user configuration
 * is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.IO;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Configuration;

namespace FENDANIA.Portal
{
  public class QIConfigurationManager : ConfigurationManager, IQIConfigManager
  {
    private string _extAppTypeID;
    private List<string> _colNames;
    /// <summary>
    /// Holds the Value cells in the same order as _colNames, so index i pairs a name with its
    /// value; stays null when there is no connection string or the query returns no rows.
    /// </summary>
    private object[] _values = null;
    private ConfigurationManager _userConfigManager = null;
    /// <summary>
    /// Merged common settings returned by CommonConfiguration; created up front so it is never
    /// null, even while empty.
    /// </summary>
    private NameValueCollection _commonConfig = new NameValueCollection();

    /// <summary>
    /// The base constructor parses the XML first, so initialize can merge the table on top of an
    /// already loaded configuration.
    /// </summary>
    public QIConfigurationManager(string connectionString, string extAppTypeID, Stream configurationStream)
      : base(configurationStream)
    {
      initialize(connectionString, extAppTypeID);
    }

    public QIConfigurationManager(string connectionString, string extAppTypeID, XmlDocument document)
      : base(document)
    {
      initialize(connectionString, extAppTypeID);
    }

    /// <summary>
    /// Replaces any earlier user configuration and merges again; _commonConfig is not cleared, so
    /// keys from a previous user configuration remain unless the new one overwrites them.
    /// </summary>
    public void SetUserConfiguration(Stream configurationStream)
    {
      _userConfigManager = new ConfigurationManager(configurationStream);
      initCommonConfig();
    }

    public void SetUserConfiguration(XmlDocument configurationDocument)
    {
      _userConfigManager = new ConfigurationManager(configurationDocument);

      initCommonConfig();
    }

    private void initialize(string connectionString, string extAppTypeID)
    {
      _extAppTypeID = extAppTypeID;

      // With no connection string this returns before initCommonConfig, so _commonConfig stays
      // empty until SetUserConfiguration is called.
      if (String.IsNullOrEmpty(connectionString)) return;

      ArrayList list = null;
      using (SqlHelper sqlHelper = new SqlHelper(connectionString))
      {
        // Created before the query runs, so when no rows come back _colNames is empty but not null
        // while _values stays null.
        _colNames = new List<string>();

        string sqlCmd = String.Format("SELECT [Name], [Value] FROM {0}", SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Configuration"));

        list = sqlHelper.ExecSqlReaderToArrayList(sqlCmd);
      }

      if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(list))
      {
        List<string> values = new List<string>();

        // Each row is an object[] with Name at index 0 and Value at index 1; a cell that is not a
        // string becomes null through the as cast.
        for (int i = 0; i < list.Count; i++)
        {
          object[] row = list[i] as object[];

          _colNames.Add(row[0] as String);
          values.Add(row[1] as String);
        }

        _values = values.ToArray();
      }

      initCommonConfig();
    }

    private void initCommonConfig()
    {
      //find first global configuration

      if (_userConfigManager != null && _userConfigManager.CommonConfiguration != null)
      {
        NameValueCollection user = _userConfigManager.CommonConfiguration;
        for (int i = 0; i < user.Count; i++)
        {
          _commonConfig[user.Keys[i]] = user[i];
        }
      }

      // Runs after the user settings so that table rows win; a NULL Value is stored as an empty
      // string, so the key is still present in _commonConfig.
      for (int i = 0; _colNames != null && i < _colNames.Count; i++)
      {
        if (_values == null || _values[i] == null) _commonConfig[_colNames[i]] = String.Empty;
        else _commonConfig[_colNames[i]] = _values[i].ToString();
      }

    }

    public override NameValueCollection CommonConfiguration
    {
      get
      {
        return _commonConfig;
      }
    }

    /// <summary>
    /// For an empty id or "system" (any case), only the base is read: with configId "System" and
    /// property "Url" it tries "Url", then "System_Url", then "System.Url". For other ids that
    /// resolve to the common collection or to nothing, the first lookup passes the id string itself
    /// so the user configuration is searched by id. Any other resolved configuration is queried
    /// directly.
    /// </summary>
    public override string GetValue(string configId, string property)
    {
      object config = GetConfiguration(configId);

      if (string.IsNullOrEmpty(configId) || configId.Equals("system", StringComparison.InvariantCultureIgnoreCase))
      {
        string value = base.GetValue(configId, property);

        if (value == null && !string.IsNullOrEmpty(configId))
        {
          value = base.GetValue(configId, configId + "_" + property);
          if (value == null) value = base.GetValue(configId, configId + "." + property);
        }

        return value;
      }

      if (config == CommonConfiguration || config == null)
      {
        string value = getValueInternal(configId, property);
        if (value == null) value = getValueInternal(config, configId + "_" + property);
        if (value == null) value = getValueInternal(config, configId + "." + property);

        return value;
      }
      else
        return getValueInternal(config, property);
    }


    #region Overriden methods

    /// <summary>
    /// Only a null object goes through the layered lookup, using whatever configuration
    /// GetConfiguration resolves for null; a real object is handled by the base.
    /// </summary>
    public override string GetValue(IConfigurable configurableObject, string property)
    {
      object config = GetConfiguration(configurableObject);

      if (configurableObject == null)
        return getValueInternal(config, property);

      return base.GetValue(configurableObject, property);
    }

    /// <summary>
    /// Lookup order: the user configuration, chosen by the runtime type of config; then the table
    /// rows, only for the common collection or null; then, for a string id, "id.property" followed
    /// by "id_property" through a recursive call with null config; otherwise the base. Example:
    /// config "mail" and property "Host" try user "mail"/"Host", then "mail.Host", then
    /// "mail_Host". The recursive call passes null, which is not a string, so it cannot recurse
    /// again.
    /// </summary>
    protected override string getValueInternal(object config, string property)
    {
      string value = null;

      if (_userConfigManager != null)
      {
        if (config is System.Guid)
          value = _userConfigManager.GetValue((System.Guid)config, property);
        else if (config is String)
        {
          value = _userConfigManager.GetValue((config as string), property);
        }
        else if (config is IConfigurable)
          value = _userConfigManager.GetValue(config as IConfigurable, property);
        else
          value = _userConfigManager.GetValue((IConfigurable)null, property);

        if (value != null)
          return value;
      }

      if (_values != null && (config == CommonConfiguration || config == null))
      {
        // IndexOf is case-sensitive and finds the first row when a name appears more than once.
        int colIndex = _colNames.IndexOf(property);
        if (colIndex > -1)
        {
          //common configuration
          if (_values[colIndex] == null) return null;
          return _values[colIndex].ToString();
        }
      }

      if ((_values != null || _userConfigManager != null) && config is string)
      {
        value = getValueInternal(null, String.Format("{0}.{1}", config, property));
        if (value != null)
          return value;

        return getValueInternal(null, String.Format("{0}_{1}", config, property));
      }
      return base.getValueInternal(config, property);
    }

    public object GetUserConfiguration(System.Guid configGuid)
    {
      return _userConfigManager == null ? null : _userConfigManager.GetConfiguration(configGuid);
    }
    public object GetUserConfiguration(string configId)
    {
      return _userConfigManager == null ? null : _userConfigManager.GetConfiguration(configId);
    }
    public object GetUserConfiguration(IConfigurable configurableObject)
    {
      return _userConfigManager == null ? null : _userConfigManager.GetConfiguration(configurableObject);
    }

    /// <summary>
    /// The base answer is kept unless it is null or the common collection. In that case the user
    /// configuration decides: if both sides give their common collection, the merged _commonConfig
    /// is returned; otherwise the user result is returned, which can be a specific configuration,
    /// the user common collection when the base had nothing, or null.
    /// </summary>
    public override object GetConfiguration(string configId)
    {
      object cfg = null;
      bool isCommon = false;

      cfg = base.GetConfiguration(configId);
      isCommon = cfg == CommonConfiguration;

      if (cfg == null || isCommon)
      {
        if (_userConfigManager != null)
        {
          object userCfg = _userConfigManager.GetConfiguration(configId);

          if (userCfg == _userConfigManager.CommonConfiguration && isCommon)
            cfg = _commonConfig;
          else
            cfg = userCfg;
        }
        else
        {
          //we can't return null here... we must return at least common configuration
          cfg = _commonConfig;
        }
      }

      return cfg;
    }

    /// <summary>
    /// True when either the base XML or the user configuration defines the id.
    /// </summary>
    public override bool ConfigurationExists(string configId)
    {
      if (base.ConfigurationExists(configId))
        return true;
      else if (_userConfigManager != null && _userConfigManager.ConfigurationExists(configId))
        return true;

      return false;
    }

    /// <summary>
    /// Same resolution as the string overload, keyed by Guid.
    /// </summary>
    public override object GetConfiguration(Guid configGuid)
    {
      object cfg = null;
      bool isCommon = false;

      cfg = base.GetConfiguration(configGuid);
      isCommon = cfg == CommonConfiguration;

      if (cfg == null || isCommon)
      {
        if (_userConfigManager != null)
        {
          object userCfg = _userConfigManager.GetConfiguration(configGuid);

          if (userCfg == _userConfigManager.CommonConfiguration && isCommon)
            cfg = _commonConfig;
          else
            cfg = userCfg;
        }
        else
        {
          //we can't return null here... we must return at least common configuration
          cfg = _commonConfig;
        }
      }

      return cfg;
    }

    #endregion
  }
}
