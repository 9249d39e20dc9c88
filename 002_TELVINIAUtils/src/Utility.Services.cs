/*
 * Declares the contracts used around the service container: consumers that are told when they join
 * or leave a service provider, definitions that describe entities and their configuration, and
 * events raised when a service is added to or removed from a container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


using System.Web;
using System.Web.SessionState;

using System.Windows.Forms;

using System.Resources;
using System.Security;
using System.Xml.Serialization;
using System.Xml.Schema;
using TELVINIA.Utils.Events;
using EventHandler = System.EventHandler;


namespace TELVINIA.Utils
{
	#region Interface IServiceConsumer
	/// <summary>
	/// Implementers receive add and remove notifications for each provider and report which
	/// providers they belong to. SupportsMultipleProviders states whether more than one provider
	/// may hold them at once.
	/// </summary>
	public interface IServiceConsumer
	{
		void AddedToServiceProvider(IServiceProvider provider);
		void RemovedFromServiceProvider(IServiceProvider provider);
		IServiceProvider[] GetServiceProviders();
		bool IsInServiceProvider(IServiceProvider provider);
		bool SupportsMultipleProviders { get;}
	}
	#endregion
	#region Interface IEntityDefinition
	/// <summary>
	/// Describes an entity through its prefix, its related types, its creation and registration
	/// flags and its configuration, which is available as a whole dictionary or as one named entry.
	/// </summary>
	public interface IEntityDefinition
	{
		string						Prefix { get; }
		Type						EntityType { get; }
		Type						ClassType { get; }
		Type						FactoryType { get; }
		bool						AutoCreate { get; }
		bool						RegisterAsService { get; }
		bool						RegisterAsUserService { get; }
		Guid?						    ConfigGuid { get; }
		string						ConfigId { get; }
		IDictionary<string,string>	ConfigData { get; }
		string						GetConfigData( string configName );
		bool						IsOverride { get; }
		string						UserData { get; }
	}
	#endregion
	#region Interface IServiceContainerEvent
	/// <summary>
	/// Carries the type and the instance of the affected service.
	/// </summary>
	public interface IServiceContainerEvent : IAppEvent
	{
		Type ServiceType { get; }
		object ServiceInstance { get; }
	}
	/// <summary>
	/// Raised by a ServiceContainer after a service was added to it.
	/// </summary>
	public interface IServiceAddedEvent : IServiceContainerEvent
	{
	}
	/// <summary>
	/// Raised by a ServiceContainer after a service was removed from it.
	/// </summary>
	public interface IServiceRemovedEvent : IServiceContainerEvent
	{
	}
	#endregion
}
