using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;

namespace TELVINIA.Utils.Configuration {

  /// <summary>
  /// Configuration manager over a configuration XML:
  /// <code>
  /// &lt;Configuration&gt;
  ///   &lt;Common&gt;&lt;Item Key="k" Value="v"/&gt;...&lt;/Common&gt;
  ///   &lt;AppConfig&gt;&lt;Application&gt;
  ///     &lt;Common&gt;...&lt;/Common&gt;
  ///     &lt;Object Id=".." Guid=".." ConfigType="NameValue|Xml" IncludeCommon="true"&gt;&lt;Item .../&gt;&lt;/Object&gt;
  ///   &lt;/Application&gt;&lt;/AppConfig&gt;
  /// &lt;/Configuration&gt;
  /// </code>
  /// The common items (the application's override the top-level ones) form the common
  /// configuration, a NameValueCollection, used for a null/empty id and for any object without its
  /// own entry. An object's entry is a NameValueCollection of its items (with the common ones first
  /// when IncludeCommon is set) or, for ConfigType="Xml", its first child node, where a property
  /// is an XPath. An Item's value is its Value attribute or else its text.
  /// </summary>
  public class ConfigManagerBase : IConfigManager {
    protected Hashtable configurations = new Hashtable();
    protected Hashtable configObjects = new Hashtable();
    protected NameValueCollection commonConfiguration = new NameValueCollection();

    public ConfigManagerBase(XmlNode configNode) {
      XmlDocument doc = configNode as XmlDocument ?? configNode.OwnerDocument;
      XmlElement root = (configNode is XmlDocument ? configNode.SelectSingleNode("Configuration") : configNode) as XmlElement;
      if (root == null || root.Name != "Configuration")
        throw new Exception("Invalid configuration file.");
      readItems(root.SelectSingleNode("Common"), commonConfiguration);
      readItems(root.SelectSingleNode("AppConfig/Application/Common"), commonConfiguration);
      foreach (XmlElement obj in root.SelectNodes("AppConfig/Application/Object")) {
        object conf;
        if (obj.GetAttribute("ConfigType") == "Xml") {
          if (obj.FirstChild == null) continue;
          conf = obj.FirstChild.Clone();
        } else {
          NameValueCollection nv = new NameValueCollection();
          if (Tools.StringToBool(obj.GetAttribute("IncludeCommon"))) nv.Add(commonConfiguration);
          readItems(obj, nv);
          conf = nv;
        }
        string id = obj.GetAttribute("Id");
        if (obj.GetAttribute("Guid") != "") configurations[new Guid(obj.GetAttribute("Guid"))] = conf;
        configurations[id] = conf;
      }
    }

    private static void readItems(XmlNode section, NameValueCollection values) {
      if (section == null) return;
      foreach (XmlElement item in section.SelectNodes("Item"))
        values.Set(item.GetAttribute("Key"), item.HasAttribute("Value") ? item.GetAttribute("Value") : item.InnerText);
    }

    /// <summary>
    /// The key an object is registered and stored under: its Guid when it has one, else its Id.
    /// </summary>
    protected static object GetObjectKey(IConfigurable configurableObject) {
      if (configurableObject == null) return null;
      if (configurableObject.ConfigurableObjectGuid != Guid.Empty) return configurableObject.ConfigurableObjectGuid;
      return configurableObject.ConfigurableObjectId;
    }

    public virtual bool SupportsObjectRegistration { get { return true; } }

    /// <summary>
    /// Registers the object and hands it its configuration (if it takes pushed configuration) and
    /// this manager.
    /// </summary>
    public virtual void RegisterConfigurableObject(IConfigurable configurableObject) {
      object key = GetObjectKey(configurableObject);
      if (key == null) return;
      ArrayList objs = configObjects[key] as ArrayList;
      if (objs == null) configObjects[key] = objs = new ArrayList();
      if (objs.Contains(configurableObject)) return;
      objs.Add(configurableObject);
      if (configurableObject.SupportsPushConfig)
        configurableObject.Configuration = GetConfiguration(configurableObject);
      configurableObject.ConfigManager = this;
    }

    public virtual void UnRegisterConfigurableObject(IConfigurable configurableObject) {
      ArrayList objs = configObjects[GetObjectKey(configurableObject) ?? ""] as ArrayList;
      if (objs != null) objs.Remove(configurableObject);
    }

    private object lookup(object key) {
      if (key == null || (key is Guid && (Guid)key == Guid.Empty) || (key is string && (string)key == "")) return null;
      return configurations[key];
    }

    public virtual object GetConfiguration(Guid configGuid) { return lookup(configGuid) ?? commonConfiguration; }
    public virtual object GetConfiguration(string configId) { return lookup(configId) ?? commonConfiguration; }
    public virtual object GetConfiguration(IConfigurable configurableObject) {
      if (configurableObject == null) return commonConfiguration;
      return lookup(configurableObject.ConfigurableObjectGuid) ?? lookup(configurableObject.ConfigurableObjectId) ?? commonConfiguration;
    }

    public virtual bool ConfigurationExists(Guid configGuid) { return configGuid == Guid.Empty || lookup(configGuid) != null; }
    public virtual bool ConfigurationExists(string configId) { return string.IsNullOrEmpty(configId) || lookup(configId) != null; }
    public virtual bool ConfigurationExists(IConfigurable configurableObject) {
      if (configurableObject == null) return true;
      return (lookup(configurableObject.ConfigurableObjectGuid) ?? lookup(configurableObject.ConfigurableObjectId)) != null;
    }

    public virtual void SetConfiguration(Guid configGuid, object configuration) { setConfiguration(configGuid, configuration); }
    public virtual void SetConfiguration(string configId, object configuration) { setConfiguration(configId, configuration); }
    public virtual void SetConfiguration(IConfigurable configurableObject) {
      object key = GetObjectKey(configurableObject);
      if (key != null) setConfiguration(key, configurableObject.Configuration);
    }

    /// <summary>
    /// Stores the configuration and pushes it to the objects registered under the key.
    /// </summary>
    private void setConfiguration(object key, object configuration) {
      configurations[key] = configuration;
      ArrayList objs = configObjects[key] as ArrayList;
      if (objs == null) return;
      foreach (IConfigurable obj in objs.ToArray())
        if (obj.SupportsPushConfig) obj.Configuration = configuration;
    }

    public virtual string GetValue(string property) { return getValue(commonConfiguration, property); }
    public virtual string GetValue(Guid configGuid, string property) { return getValue(GetConfiguration(configGuid), property); }
    public virtual string GetValue(string configId, string property) { return getValue(GetConfiguration(configId), property); }
    public virtual string GetValue(IConfigurable configurableObject, string property) { return getValue(GetConfiguration(configurableObject), property); }

    /// <summary>
    /// A NameValueCollection gives the value of the key, an XmlNode the text of the node the
    /// property selects (an XPath), a string configuration is the value itself.
    /// </summary>
    protected virtual string getValue(object config, string property) {
      if (config is NameValueCollection) return ((NameValueCollection)config)[property];
      if (config is XmlNode) {
        XmlNode node = ((XmlNode)config).SelectSingleNode(property);
        return node == null ? null : node.InnerText;
      }
      return config as string;
    }

    public virtual bool HasValue(Guid configGuid, string property) { return hasValue(GetConfiguration(configGuid), property); }
    public virtual bool HasValue(string configId, string property) { return hasValue(GetConfiguration(configId), property); }
    public virtual bool HasValue(IConfigurable configurableObject, string property) { return hasValue(GetConfiguration(configurableObject), property); }

    protected virtual bool hasValue(object config, string property) {
      if (config is NameValueCollection) return Array.IndexOf(((NameValueCollection)config).AllKeys, property) > -1;
      if (config is XmlNode) return ((XmlNode)config).SelectSingleNode(property) != null;
      return !string.IsNullOrEmpty(config as string);
    }

    public virtual void SetValue(Guid configGuid, string property, string value) {
      setValue(configGuid == Guid.Empty ? commonConfiguration : lookup(configGuid), property, value);
    }
    public virtual void SetValue(string configId, string property, string value) {
      setValue(string.IsNullOrEmpty(configId) ? commonConfiguration : lookup(configId), property, value);
    }
    public virtual void SetValue(IConfigurable configurableObject, string property, string value) {
      setValue(configurableObject == null ? commonConfiguration : lookup(GetObjectKey(configurableObject)), property, value);
    }

    /// <summary>
    /// Sets a value in the common configuration (no id) or in an object's own configuration; an
    /// id without a configuration of its own is left alone. Only NameValue configurations take
    /// single values; a null value removes the key.
    /// </summary>
    protected virtual void setValue(object config, string property, string value) {
      NameValueCollection nv = config as NameValueCollection;
      if (nv == null) return;
      if (value == null) nv.Remove(property);
      else nv.Set(property, value);
    }
  }
}
