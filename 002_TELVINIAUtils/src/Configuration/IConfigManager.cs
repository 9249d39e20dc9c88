/*
 * Defines a client configuration manager in which each configuration can be addressed three ways:
 * by Guid, by string id, or through an IConfigurable object. Whole configurations are read, tested
 * and written as objects, and single properties as strings.
 */
using System;
using TELVINIA.Utils.Configuration;

namespace TELVINIA.Utils.Configuration {

  /// <summary>
  /// 	<para>
  /// 	  Provides management of configuration on the client.
  /// 	</para>
  /// </summary>
  public interface IConfigManager
  {
		bool SupportsObjectRegistration { get; }
		void RegisterConfigurableObject(IConfigurable configurableObject);
    void UnRegisterConfigurableObject(IConfigurable configurableObject);

    object GetConfiguration(Guid configGuid);
    object GetConfiguration(string configId);
    object GetConfiguration(IConfigurable configurableObject);

		bool ConfigurationExists(Guid configGuid);
		bool ConfigurationExists(string configId);
		bool ConfigurationExists(IConfigurable configurableObject);

		void SetConfiguration(Guid configGuid, object configuration);
    void SetConfiguration(string configId, object configuration);
    /// <summary>
    /// Unlike the other two overloads, this one takes no configuration value, so whatever is stored
    /// must come from the object passed in.
    /// </summary>
    void SetConfiguration(IConfigurable configurableObject);

    /// <summary>
    /// The only lookup that takes no configuration key; HasValue and SetValue have no such
    /// overload.
    /// </summary>
    string GetValue(string property);
    string GetValue(Guid configGuid, string property);
    string GetValue(string configId, string property);
    string GetValue(IConfigurable configurableObject, string property);

		bool HasValue(Guid configGuid, string property);
		bool HasValue(string configId, string property);
		bool HasValue(IConfigurable configurableObject, string property);
		
		void SetValue(Guid configGuid, string property, string value);
    void SetValue(string configId, string property, string value);
    void SetValue(IConfigurable configurableObject, string property, string value);
  }
}
