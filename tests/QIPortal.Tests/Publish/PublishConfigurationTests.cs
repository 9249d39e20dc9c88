using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using FENDANIA.Portal;
using FENDANIA.Publish;
using Xunit;

namespace QIPortal.Tests.Publish
{
	/// <summary>
	/// Publishing as the site's configuration joins it: the entity rows of QIPortal.config resolve as the portal's start
	/// reads them, their factories serve the entity classes from tables the site's schema scripts create, and the
	/// publish services are registered under the interfaces the code asks for.
	/// </summary>
	public class PublishConfigurationTests
	{
		[Fact]
		public void TheSiteConfigurationRegistersThePublishEntitiesAndServices()
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			var config = new XmlDocument();
			config.Load(Path.Combine(repo, "site", "Modules", "QIPortal", "QIPortal.config"));
			string db = Path.Combine(repo, "site", "Install", "QIPortal", "Install", "DB");
			var tables = Directory.GetFiles(db, "Portal_schema*.sql")
				.SelectMany(f => Regex.Matches(File.ReadAllText(f), @"CREATE TABLE \{DBOwner\}\[(\w+)\]").Cast<Match>().Select(m => m.Groups[1].Value)).ToList();

			var definitions = config.SelectNodes("/Configuration/Entities/Entity").Cast<XmlElement>()
				.Select(e => new EntityDefinition(e, name => Type.GetType(name, false)))
				.Where(d => d.ClassType.Assembly == typeof(PublishController).Assembly).ToList();

			var entities = definitions.Where(d => d.FactoryType != null).ToList();
			Assert.Equal(8, entities.Count);
			foreach (EntityDefinition def in entities)
			{
				var factory = (IEntityFactory)Activator.CreateInstance(def.FactoryType);
				Assert.Equal(def.ClassType, factory.EntityType);
				Assert.True(def.EntityType.IsAssignableFrom(def.ClassType), def.ToString());
				Assert.Contains(factory.TableName, tables);
			}

			Type[] services = { typeof(IPublishController), typeof(IPublishSecurity), typeof(IQIPublishPostGroupsController),
				typeof(IPostFileProvider), typeof(IPostGroupImageFileProvider), typeof(ITokenHandler<IQIPublishPost>) };
			var registered = definitions.Where(d => d.RegisterAsService).ToList();
			Assert.Equal(services, registered.Select(d => d.EntityType).ToArray());
			Assert.All(registered, d => Assert.True(d.EntityType.IsAssignableFrom(d.ClassType), d.ToString()));
		}
	}
}
