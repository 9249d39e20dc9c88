using System;
using System.Collections.Generic;
using TELVINIA.Utils;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Web;
using Xunit;

namespace QIPortal.Tests.Utils
{
	public class ServiceContainerTests
	{
		/// <summary>
		/// Records the events the container raises (the real controller lives in the portal).
		/// </summary>
		private class RecordingEventsController : IAppEventsController
		{
			public readonly List<IAppEvent> Invoked = new List<IAppEvent>();
			public void Invoke<T>(T appEvent) where T : IAppEvent { Invoked.Add(appEvent); }
			public void AddHandler<T>(AppEventHandler<T> methodDelegate) where T : IAppEvent { }
			public void AddHandler(Type eventType, AppEventHandler<IAppEvent> methodDelegate) { }
			public void AddGlobalHandler<T>(AppEventHandler<T> methodDelegate) where T : IAppEvent { }
			public void AddGlobalHandler(Type eventType, AppEventHandler<IAppEvent> methodDelegate) { }
			public bool GlobalHandlerExists<T>(AppEventHandler<T> methodDelegate) where T : IAppEvent { return false; }
			public bool GlobalHandlerExists(Type eventType, AppEventHandler<IAppEvent> methodDelegate) { return false; }
			public bool AnyHandlerExists<T>(bool includeAllEventsHandler) where T : IAppEvent { return false; }
			public bool AnyHandlerExists(Type eventType, bool includeAllEventsHandler) { return false; }
			public void RemoveHandler<T>(AppEventHandler<T> methodDelegate) where T : IAppEvent { }
			public void RemoveHandler(Type eventType, AppEventHandler<IAppEvent> methodDelegate) { }
			public void TicketRemoved(IInstanceTicket ticket) { }
		}

		[Fact]
		public void ServicesAreFoundThroughTheChainAndAddRemoveRaiseEvents()
		{
			ServiceContainer parent = new ServiceContainer(false);
			ServiceContainer child = new ServiceContainer(parent);
			RecordingEventsController events = new RecordingEventsController();
			child.AddService<IAppEventsController>(events);
			parent.AddService<IFormatProvider>(System.Globalization.CultureInfo.InvariantCulture);

			Uri service = new Uri("http://127.0.0.1/");
			child.AddService(typeof(Uri), service);
			child.AddService("named", "by key");

			Assert.Same(service, child.GetService<Uri>());
			Assert.Same(System.Globalization.CultureInfo.InvariantCulture, child.GetService<IFormatProvider>());
			Assert.Equal("by key", child.GetService((object)"named"));

			child.RemoveService(typeof(Uri));
			Assert.Null(child.GetService<Uri>());

			IServiceAddedEvent added = Assert.IsAssignableFrom<IServiceAddedEvent>(events.Invoked[events.Invoked.Count - 2]);
			Assert.Equal(typeof(Uri), added.ServiceType);
			Assert.Same(service, added.ServiceInstance);
			IServiceRemovedEvent removed = Assert.IsAssignableFrom<IServiceRemovedEvent>(events.Invoked[events.Invoked.Count - 1]);
			Assert.Same(service, removed.ServiceInstance);
			Assert.Same(child, removed["Sender"]);
		}

		[Fact]
		public void AppEventsCarryTheirParameters()
		{
			ApplicationStatusChangedEvent status = new ApplicationStatusChangedEvent(this, ApplicationStatus.ShutDown);
			Assert.Same(this, status["Sender"]);
			Assert.Equal(ApplicationStatus.ShutDown, status.Status);

			AsyncOpStatusChangeRequest request = new AsyncOpStatusChangeRequest(this, AsyncOpStatus.Pause, true);
			request["Progress"] = 50;
			Assert.Equal(50, request["Progress"]);
			Assert.Equal(AsyncOpStatus.Pause, request["RequestedStatus"]);
			Assert.Throws<Exception>(() => request["WaitFor"] = false);
		}
	}
}
