using System;
using System.IO;
using System.Threading;
using System.Xml;
using FENDANIA.HelpDesk;
using FENDANIA.Portal;
using Moq;
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.HelpDesk
{
	/// <summary>
	/// The ERP senders as the site starts them: the "SyncQueue" entity of QIPortal.config (a ThreadedQueue made at
	/// start from its definition, its items in the configuration it names) starts with the portal's asynchronous operations
	/// and calls the senders on its thread. The ticket factory stands in for the database and records what it is asked.
	/// </summary>
	[Collection("EntityServices")]
	public class SynchronizationQueueTests : HelpDeskTestBase
	{
		[Fact]
		public void TheSitesQueue_StartsWithThePortal_AndTheTicketSenderAsksForTheTicketsToSend()
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			var config = new XmlDocument();
			config.Load(Path.Combine(repo, "site", "Modules", "QIPortal", "QIPortal.config"));
			Services.AddService(typeof(IConfigManager), new FENDANIA.Portal.ConfigurationManager(config));
			var definition = new EntityDefinition((XmlElement)config.SelectSingleNode("/Configuration/Entities/Entity[@Prefix='SyncQueue']"), name => Type.GetType(name, false));

			Condition asked = null;
			var sent = new ManualResetEventSlim();
			var tickets = new Mock<IEntityFactory>();
			tickets.Setup(f => f.GetEntities<IQIHelpDeskTicket>(It.IsAny<Condition>(), It.IsAny<string>(), It.IsAny<int>()))
				.Returns((Condition c, string o, int n) => { asked = c; sent.Set(); return new IQIHelpDeskTicket[0]; });
			Factories.AddFactory(typeof(IQIHelpDeskTicket), tickets.Object);

			Assert.True(definition.AutoCreate);
			var queue = (ThreadedQueue)Activator.CreateInstance(definition.ClassType, Services, definition);
			try
			{
				Assert.False(sent.Wait(300));   // nothing is sent before the portal starts its asynchronous operations
				PortalController.StartAsyncOperations(true);
				Assert.True(sent.Wait(10000));
			}
			finally
			{
				queue.Stop(true);
				queue.Dispose();
			}
			Assert.Contains("XMLTicketData", asked.ToString());
		}
	}
}
