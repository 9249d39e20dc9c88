/*
 * Holds configuration data read from XML and hands it out by Guid, by string id or by
 * IConfigurable object, falling back to a shared NameValueCollection when no specific entry is
 * found. Load parses the Configuration root and merges the Common sections at
 * /Configuration/Common and under AppConfig/Application into the shared collection. It then stores
 * each Application/Object entry under its Guid and Id, as a NameValueCollection or as a cloned
 * XmlNode. RegisterConfigurableObject keeps registered objects in per-key lists, and parsing
 * pushes new entries to the matching ones. After the first parse, newly registered objects receive
 * their configuration immediately.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;

namespace FENDANIA.Portal
{
	//     Class ConfigurationManager works as a contol for configuraiton.
	public class ConfigurationManager : IConfigManager
	{
		#region Protected members

		/// <summary>
		/// Maps an object key (a Guid or string, as chosen by GetObjectId) to an ArrayList of
		/// registered IConfigurable instances; PropagateChanges reads these lists.
		/// </summary>
		protected Hashtable configObjects = new Hashtable();
		/// <summary>
		/// One table holds every specific configuration, keyed by both Guid and string id; values
		/// are a NameValueCollection, an XmlNode or whatever SetConfiguration stored.
		/// </summary>
		protected Hashtable configurations = new Hashtable();
		protected NameValueCollection commonConfiguration = new NameValueCollection();
		/// <summary>
		/// Set from the Version attribute of the root element; stays 1.0 when that attribute is
		/// absent.
		/// </summary>
		protected ushort majorVersion = 1;
		protected ushort minorVersion = 0;
		/// <summary>
		/// Becomes true at the end of ParseConfiguration; until then RegisterConfigurableObject
		/// does not push configuration to new objects.
		/// </summary>
		protected bool isConfigured = false;

		#endregion Protected members

		#region Constructors

		/// <summary>
		/// Leaves the manager unconfigured; a Load overload must run before specific entries exist.
		/// </summary>
		public ConfigurationManager()
		{
		}

		public ConfigurationManager(XmlDocument configDocument)
		{
			Load(configDocument);
		}

		public ConfigurationManager(XmlNode configNode)
		{
			Load(configNode);
		}

		public ConfigurationManager(XmlReader configReader)
		{
			Load(configReader);
		}

		public ConfigurationManager(Stream configurationStream)
		{
			Load(configurationStream);
		}

		#endregion Constructors

		#region Load methods

		/// <summary>
		/// Load can be called repeatedly: entries with the same keys are overwritten and common
		/// values accumulate.
		/// </summary>
		public void Load(XmlDocument configDocument)
		{
			ParseConfiguration(configDocument);
		}

		public void Load(XmlNode configNode)
		{
			ParseConfiguration(configNode);
		}

		public void Load(XmlReader configReader)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(configReader);
			ParseConfiguration(doc);
		}

		public void Load(Stream configurationStream)
		{
			// With XmlResolver set to null, the reader does not resolve external DTDs or entities
			// referenced by the stream.
			XmlTextReader doc = new XmlTextReader(configurationStream);
			doc.XmlResolver = null;
			Load(doc);
		}

		#endregion Load methods

		#region IConfigManager Members

		public virtual bool SupportsObjectRegistration
		{
			get { return true; }
		}

		public virtual NameValueCollection CommonConfiguration
		{
			get { return commonConfiguration; }
		}

		public virtual void RegisterConfigurableObject(IConfigurable configurableObject)
		{
			// Objects are registered under their Guid when it is non-empty, otherwise under their
			// string id; when that key is null nothing is registered.
			object objKey = GetObjectId(configurableObject);
			if (objKey == null) return;
			ArrayList confObjs = configObjects[objKey] as ArrayList;
			// A missing list, or one set to null by UnRegisterConfigurableObject, starts a new
			// list; registering an object already in the list has no further effect.
			if (confObjs == null) {
				confObjs = new ArrayList();
				configObjects[objKey] = confObjs;
			}	else if (confObjs.IndexOf(configurableObject) > -1) return;
			confObjs.Add(configurableObject);
			// Configuration is pushed here only after a parse has completed; before that the
			// object receives it when ParseConfiguration calls PropagateChanges.
			if (isConfigured && configurableObject.SupportsPushConfig) {
				configurableObject.Configuration = GetConfiguration(configurableObject);
			}
			// The back reference is set on every newly added object, whether or not it accepted
			// pushed configuration.
			configurableObject.ConfigManager = this;
		}

		public virtual void UnRegisterConfigurableObject(IConfigurable configurableObject)
		{
			object objKey = GetObjectId(configurableObject);
			if (objKey == null) return;
			ArrayList confObjs = configObjects[objKey] as ArrayList;
			if (confObjs == null) return;
			if (confObjs.IndexOf(configurableObject) > -1)
				confObjs.Remove(configurableObject);
			// An emptied list is replaced by a null entry rather than removed; the lookups here
			// treat that the same as a missing key.
			if (confObjs.Count == 0)
			{
            configObjects[objKey] = null;
			}
		}

		/// <summary>
		/// Guid.Empty and Guids with no stored entry both resolve to CommonConfiguration.
		/// </summary>
		public virtual object GetConfiguration(Guid configGuid)
		{
			if (configGuid == Guid.Empty)
				return CommonConfiguration;
			object conf = configurations[configGuid];
			if (conf == null)
				conf = CommonConfiguration;
			return conf;
		}

		public virtual object GetConfiguration(string configId)
		{
			if (string.IsNullOrEmpty(configId))
				return CommonConfiguration;
			object conf = configurations[configId];
			if (conf == null)
				conf = CommonConfiguration;
			return conf;
		}

		/// <summary>
		/// Tries the object's Guid, then its string id, then CommonConfiguration; an object whose
		/// Guid has no entry but whose Id 'menu' does gets the 'menu' entry.
		/// </summary>
		public virtual object GetConfiguration(IConfigurable configurableObject)
		{
			if (configurableObject == null)
				return CommonConfiguration;
			object conf = configurations[configurableObject.ConfigurableObjectGuid];
			if (conf == null && configurableObject.ConfigurableObjectId != null)
				conf = configurations[configurableObject.ConfigurableObjectId];
			if (conf == null)
				conf = CommonConfiguration;
			return conf;
		}

		/// <summary>
		/// Unlike GetConfiguration, this reports false for unknown keys instead of falling back;
		/// only the empty Guid checks the common collection.
		/// </summary>
		public virtual bool ConfigurationExists(Guid configGuid)
		{
			if (configGuid == Guid.Empty)
				return CommonConfiguration != null;
			return configurations[configGuid] != null;
		}

		public virtual bool ConfigurationExists(string configId)
		{
			if (string.IsNullOrEmpty(configId))
				return CommonConfiguration != null;
			return configurations[configId] != null;
		}

		public virtual bool ConfigurationExists(IConfigurable configurableObject)
		{
			if (configurableObject == null)
				return CommonConfiguration != null;
			object conf = configurations[configurableObject.ConfigurableObjectGuid];
			if (conf == null && configurableObject.ConfigurableObjectId != null)
				conf = configurations[configurableObject.ConfigurableObjectId];
			return conf != null;
		}

		public virtual void SetConfiguration(Guid configGuid, object configuration)
		{
			configurations[configGuid] = configuration;
		}

		public virtual void SetConfiguration(string configId, object configuration)
		{
			configurations[configId] = configuration;
		}

		/// <summary>
		/// Stores the object's current Configuration under its registration key; registered objects
		/// are not notified.
		/// </summary>
		public virtual void SetConfiguration(IConfigurable configurableObject)
		{
			object objKey = GetObjectId(configurableObject);
			if (objKey == null) return;
			configurations[objKey] = configurableObject.Configuration;
		}

		public string GetValue(string property)
		{
			// Casting null selects the string overload, so this reads from CommonConfiguration.
			return GetValue((string)null, property);
		}

		public string GetValue(Guid configGuid, string property)
		{
			object conf = GetConfiguration(configGuid);
			return getValueInternal(conf, property);
		}

		public virtual string GetValue(string configId, string property)
		{
			object conf = GetConfiguration(configId);
			return getValueInternal(conf, property);
		}

		/// <summary>
		/// The configuration found must match the object's SupportedConfigType, otherwise an
		/// Exception is thrown. An object declaring ConfigTypes.Xml with no entry of its own falls
		/// back to the NameValueCollection and so throws. A null object skips the check.
		/// </summary>
		public virtual string GetValue(IConfigurable configurableObject, string property)
		{
			object conf = GetConfiguration(configurableObject);
			if (configurableObject != null)
			{
				if (configurableObject.SupportedConfigType == ConfigTypes.NameValue && !(conf is NameValueCollection))
				{
					throw new Exception("Error getting value from config. ConfigType of ConfigurableObject does not match the configuration type.");
				}
				if (configurableObject.SupportedConfigType == ConfigTypes.String && !(conf is string))
				{
					throw new Exception("Error getting value from config. ConfigType of ConfigurableObject does not match the configuration type.");
				}
				if (configurableObject.SupportedConfigType == ConfigTypes.Xml && !(conf is XmlNode))
				{
					throw new Exception("Error getting value from config. ConfigType of ConfigurableObject does not match the configuration type.");
				}
			}
			return getValueInternal(conf, property);
		}

		/// <summary>
		/// Property means a key for a NameValueCollection and an XPath relative to the node for an
		/// XmlNode. A string config is returned whole, ignoring property, and any other type yields
		/// null.
		/// </summary>
		protected virtual string getValueInternal(object config, string property)
		{
			if (config == null) return null;
			else if (config is NameValueCollection)
			{
				return (config as NameValueCollection)[property];
			}
			else if (config is string)
			{
				return config as string;
			}
			else if (config is XmlNode)
			{
				XmlNode node = (config as XmlNode).SelectSingleNode(property);
				return node != null ? node.InnerText : null;
			}
			else return null;
		}

		public bool HasValue(Guid configGuid, string property)
		{
			object conf = GetConfiguration(configGuid);
			return hasValueInternal(conf, property);
		}

		public virtual bool HasValue(string configId, string property)
		{
			object conf = GetConfiguration(configId);
			return hasValueInternal(conf, property);
		}

		public virtual bool HasValue(IConfigurable configurableObject, string property)
		{
			object conf = GetConfiguration(configurableObject);
			if (configurableObject != null)
			{
				if (configurableObject.SupportedConfigType == ConfigTypes.NameValue && !(conf is NameValueCollection))
				{
					throw new Exception("Error getting value from config. ConfigType of ConfigurableObject does not match the configuration type.");
				}
				if (configurableObject.SupportedConfigType == ConfigTypes.String && !(conf is string))
				{
					throw new Exception("Error getting value from config. ConfigType of ConfigurableObject does not match the configuration type.");
				}
				if (configurableObject.SupportedConfigType == ConfigTypes.Xml && !(conf is XmlNode))
				{
					throw new Exception("Error getting value from config. ConfigType of ConfigurableObject does not match the configuration type.");
				}
			}
			return hasValueInternal(conf, property);
		}

		/// <summary>
		/// Array.IndexOf requires an exact, case-sensitive match with one of AllKeys. A string
		/// config counts when it is non-empty, whatever property is, and an XmlNode counts when the
		/// XPath selects a node.
		/// </summary>
		protected virtual bool hasValueInternal(object config, string property)
		{
			if (config == null) return false;
			NameValueCollection nameValueCfg = config as NameValueCollection;
			if (nameValueCfg != null)
			{
				return !(Array.IndexOf(nameValueCfg.AllKeys, property) == -1);
			}
			else if (config is string && !string.IsNullOrEmpty(config as string)) return true;
			else
			{
				XmlNode xmlNode = config as XmlNode;
				if (xmlNode != null)
				{
					XmlNode node = xmlNode.SelectSingleNode(property);
					return node != null;
				}
				else return false;
			}
		}

		/// <summary>
		/// Guid.Empty writes to the common collection; any other Guid writes only into an existing
		/// entry, and nothing happens when none is stored.
		/// </summary>
		public virtual void SetValue(Guid configGuid, string property, string value)
		{
			if (configGuid == Guid.Empty)
			{
				CommonConfiguration[property] = value;
			}
			else
			{
				object conf = configurations[configGuid];
				setValueInternal(conf, property, value);
			}
		}

		public virtual void SetValue(string configId, string property, string value)
		{
			// Only null selects the common collection here; an empty string is looked up as an
			// ordinary key.
			if (configId == null)
			{
				CommonConfiguration[property] = value;
			}
			else
			{
				object conf = configurations[configId];
				setValueInternal(conf, property, value);
			}
		}

		public virtual void SetValue(IConfigurable configurableObject, string property, string value)
		{
			if (configurableObject == null)
			{
				CommonConfiguration[property] = value;
			}
			else
			{
				// Uses the registration key, so an object with a non-empty Guid writes into the
				// Guid entry even when an entry exists under its Id.
				object objKey = GetObjectId(configurableObject);
				if (objKey == null) return;
				object conf = configurations[objKey];
				setValueInternal(conf, property, value);
			}
		}

		#endregion IConfigManager Members

		#region Other methods

		/// <summary>
		/// Prefers the Guid; when the Guid is empty it returns the string id, which may be null.
		/// </summary>
		protected virtual object GetObjectId(IConfigurable configurableObject)
		{
			if (configurableObject == null) return null;
			object objKey = configurableObject.ConfigurableObjectId;
			if (configurableObject.ConfigurableObjectGuid != Guid.Empty)
			{
				objKey = configurableObject.ConfigurableObjectGuid;
			}
			return objKey;
		}

		protected virtual void PropagateChanges(Guid configurableObjectGuid, object configuration)
		{
			ArrayList objects = configObjects[configurableObjectGuid] as ArrayList;
			if (objects == null) return;
			PropagateChanges(objects, configuration);
		}

		protected virtual void PropagateChanges(string configurableObjectId, object configuration)
		{
			ArrayList objects = configObjects[configurableObjectId] as ArrayList;
			if (objects == null) return;
			PropagateChanges(objects, configuration);
		}

		/// <summary>
		/// Replaces Configuration on each listed object whose SupportsPushConfig is true; other
		/// objects keep their current value.
		/// </summary>
		protected virtual void PropagateChanges(ArrayList configurableObjectList, object configuration)
		{
			int objCount = configurableObjectList.Count;
			for (int i = 0; i < objCount; i++)
			{
				IConfigurable confObj = configurableObjectList[i] as IConfigurable;
				if (confObj == null) continue;
				if (confObj.SupportsPushConfig)
				{
					confObj.Configuration = configuration;
				}
			}
		}

		/// <summary>
		/// A null value removes the key, and any other value replaces all existing values for it; a
		/// config that is not a NameValueCollection, or is missing, is left unchanged.
		/// </summary>
		protected virtual void setValueInternal(object config, string property, string value)
		{
			if (config is NameValueCollection)
			{
				NameValueCollection nv = config as NameValueCollection;
				if (value == null)
				{
					nv.Remove(property);
				}
				else
				{
					nv.Set(property, value);
				}
			}
			// Does not make sense for Object config type.
		}

		protected virtual void ParseConfiguration(XmlNode doc)
		{
			NameValueCollection nv;
			// A Configuration element must be a child of the node passed in (for an XmlDocument,
			// its root element), or an Exception is thrown.
			XmlElement root = doc.SelectSingleNode("Configuration") as XmlElement;
			if (root == null)
			{
				throw new Exception("Invalid configuration file.");
			}
			string version = root.GetAttribute("Version");
			if (!string.IsNullOrEmpty(version))
			{
				// Version '2.5' gives major 2, minor 5, and '3' gives 3.0; ushort.Parse throws for
				// non-numeric parts or values above 65535.
				int idx = version.IndexOf('.');
				if (idx == -1)
				{
					majorVersion = ushort.Parse(version);
					minorVersion = 0;
				}
				else
				{
					majorVersion = ushort.Parse(version.Substring(0, idx));
					minorVersion = ushort.Parse(version.Substring(idx + 1));
				}
			}

			// parsing common section
			XmlNode commonSection = doc.SelectSingleNode("/Configuration/Common");
			// These absolute paths are evaluated from the owning document's root. Both sections
			// merge into one collection, so a key in the Application Common section overrides the
			// same key from /Configuration/Common.
			if (commonSection != null)
			{
				ParseConfiguration(commonSection, CommonConfiguration);
			}
			commonSection = doc.SelectSingleNode("/Configuration/AppConfig/Application/Common");
			if (commonSection != null)
			{
				ParseConfiguration(commonSection, CommonConfiguration);
			}

			// parsing object section
			XmlNodeList objectSection = doc.SelectNodes("/Configuration/AppConfig/Application/Object");
			// Objects are processed in document order, so a later Object with the same Guid or Id
			// replaces an earlier entry.
			for (int j = 0; j < objectSection.Count; j++)
			{
				XmlElement node = objectSection[j] as XmlElement;
				if (node != null)
				{
					string configType = node.GetAttribute("ConfigType");
					string gId = node.GetAttribute("Guid");
					string id = node.GetAttribute("Id");
					Guid guid = Guid.Empty;
					// new Guid throws FormatException on a malformed attribute; an absent
					// attribute reads as an empty string and leaves Guid.Empty.
					if (gId != "")
					{
						guid = new Guid(gId);
					}
					switch (configType)
					{
						case "":
						case "NameValue":
							// With IncludeCommon, the common values are copied in first and the
							// object's own Items then override them through Set; common Lang=en
							// plus an Item Lang=de yields Lang=de.
							bool includeCommon = Tools.StringToBool(node.GetAttribute("IncludeCommon"));
							nv = new NameValueCollection();
							if (includeCommon) nv.Add(CommonConfiguration);
							ParseConfiguration(node, nv);
							if (guid != Guid.Empty)
							{
								// Stored under both keys, so a lookup by Guid or by Id finds the
								// same collection; a missing Id attribute stores it under the
								// empty string.
								configurations[guid] = nv;
								configurations[id] = nv;
								// In this branch, only objects registered under the Guid receive
								// the push.
								PropagateChanges(guid, nv);
							}
							else
							{
								configurations[id] = nv;
								PropagateChanges(id, nv);
							}
							break;
						case "Xml":
							// Only the first child of the Object element is kept, cloned so it has
							// no parent in the source tree; an Object without children stores
							// nothing.
							if (node.FirstChild != null)
							{
								object cfg = node.FirstChild.Clone();
								if (guid != Guid.Empty)
								{
									configurations[guid] = cfg;
									configurations[id] = cfg;
									PropagateChanges(guid, cfg);
								}
								else
								{
									configurations[id] = cfg;
									PropagateChanges(id, cfg);
								}
							}
							break;
					}
				}
			}
			// Set after all entries are stored, so objects registered from now on receive their
			// configuration immediately.
			isConfigured = true;
		}

		protected virtual void ParseConfiguration(XmlNode configNode, NameValueCollection values)
		{
			// Items are read only when ConfigType is absent, empty or NameValue; other types leave
			// values unchanged.
			XmlAttribute configTypeAttr = configNode.Attributes["ConfigType"];
			string configType = configTypeAttr== null? "": configTypeAttr.Value;
			if (configType == "NameValue" || configType == "")
			{
				// Only direct Item children are read. The value comes from the Value attribute or,
				// without it, from the inner text, and Set replaces any earlier value for the same
				// Key.
				XmlNodeList nodes = configNode.SelectNodes("./Item");
				foreach (XmlNode node in nodes)
				{
					if (node is XmlElement)
					{
						XmlElement item = node as XmlElement;
						string key = item.GetAttribute("Key");
						string val;
						if (item.HasAttribute("Value"))
						{
							val = item.GetAttribute("Value");
						}
						else
						{
							val = item.InnerText;
						}
						values.Set(key, val);
					}
				}
			}
		}
		#endregion
	}
}
