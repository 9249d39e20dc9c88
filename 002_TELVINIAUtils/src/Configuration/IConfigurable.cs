using System;

namespace TELVINIA.Utils.Configuration {

  /// <summary>
  /// 	<para>Specifies the properties and methods that every configurable object must support.</para>
  /// </summary>
  /// <remarks>
  /// 	<para>Each configurable object must have a unique stable ID, which can by searched for them in the configuration store.</para>
  /// 	<para>Each configurable object must have one string property that returns the name of the file, where its configuration is saved in string format.</para>
  /// 	<para>The information about the configured properties is serialized and saved in the config file using the following syntax:</para>
  /// 	<para>[configurable_object_id].[property_name] | [property_value]</para>
  /// 	<para>For instance:</para>
  /// 	<para>HomeElementId.Width | 300</para>
  /// 	<para>HomeElementId.Height | 200</para>
  /// </remarks>
  public interface IConfigurable
  {
    /// <summary>
    /// Both ids must be unique and stable, since the configuration store is searched by them and
    /// stored entries use the "id.property | value" form.
    /// </summary>
    Guid ConfigurableObjectGuid { get; }

    string ConfigurableObjectId { get; }

		bool HasCustomConfigDialog { get; }

    object ShowConfigDialog();

    ConfigTypes SupportedConfigType { get;}

    bool SupportsPushConfig { get;}

    object Configuration { get; set; }
    
    /// <summary>
    /// Write-only, so the manager is injected into the object and cannot be read back from it.
    /// </summary>
    IConfigManager ConfigManager { set; }
  }
}
