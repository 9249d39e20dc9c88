using System;
using System.Collections.Specialized;
using TELVINIA.Utils.Configuration;

namespace FENDANIA.Portal
{
    public partial class PortalController
    {
        /// <summary>
        /// Values of the portal's configuration: the XML configuration (QIPortal.config, user_QIPortal.config) and the table qi_Configuration.
        /// </summary>
        public static class Configuration
        {
            public static IConfigManager GetConfigurationManager()
            {
                return _configManager;
            }

            public static string GetConfigurationValue(string key)
            {
                return GetConfigurationValue(null, key, null);
            }

            public static string GetConfigurationValue(string section, string key)
            {
                return GetConfigurationValue(section, key, null);
            }

            /// <summary>
            /// Value of <paramref name="key"/> in the section (null: the common configuration); <paramref name="defaultValue"/> when it has none or it is empty.
            /// </summary>
            public static string GetConfigurationValue(string section, string key, string defaultValue)
            {
                IConfigManager manager = _configManager;
                if (manager == null || key == null) return defaultValue;
                string value = manager.GetValue(string.IsNullOrEmpty(section) ? null : section, key);
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }

            /// <summary>
            /// The section's values joined over the common ones (the section's win).
            /// </summary>
            public static object GetJoinedConfiguration(string configId)
            {
                IConfigManager manager = _configManager;
                if (manager == null) return null;
                NameValueCollection result = new NameValueCollection((manager as ConfigurationManager)?.CommonConfiguration ?? new NameValueCollection());
                NameValueCollection section = manager.GetConfiguration(configId) as NameValueCollection;
                if (section != null)
                    foreach (string key in section.AllKeys) result[key] = section[key];
                return result;
            }
        }
    }
}
