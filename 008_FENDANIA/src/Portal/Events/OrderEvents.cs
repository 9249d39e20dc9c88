/*
 * Order-related event types sharing one base that stores the instance ticket and the order and
 * exposes the order under the indexer key "Order". The base also tags the event with the order's
 * InternalID as its correlation ID. The Before events add a Cancel flag, false by default, that
 * handlers can set. BeforeOrderSyncEvent also carries the XML document for the sync.
 */
using System.Xml;

using TELVINIA.Utils.Events;
using TELVINIA.Utils.Web;

using FENDANIA.Shop;

namespace FENDANIA.Portal.Events
{
	public abstract class OrderEvent : AppEventBase
	{
		public OrderEvent(object sender, IInstanceTicket ticket, IOrder order) : base(sender)
		{
			this.Ticket = ticket;
			this.Order = order;
			// Without an order no correlation ID is set. The write goes through the indexer
			// setter, which stores it in the base parameters.
			if (order != null)
				this["Event.CorrelationID"] = order.InternalID;
		}

		public override object this[string paramName]
		{
			get
			{
				switch (paramName)
				{
					case "Order": return this.Order;
					default: return base[paramName];
				}
			}
			set
			{
				base[paramName] = value;
			}
		}

		public IOrder Order { get; private set; }
	}

	public class BeforeOrderCompletedEvent : OrderEvent, IBeforeOrderCompletedEvent
	{
		public bool Cancel { get; set; } = false;

		public BeforeOrderCompletedEvent(object sender, IInstanceTicket ticket, IOrder order) : base(sender, ticket, order)
		{
		}

		/// <summary>
		/// The explicit implementation forwards the interface's Ticket to the Ticket set in the
		/// OrderEvent constructor.
		/// </summary>
		IInstanceTicket IAppEventInstanceInfo.Ticket => base.Ticket;
	}

	public class BeforeOrderSyncEvent : OrderEvent, IBeforeOrderSyncEvent
	{
		public bool Cancel { get; set; } = false;

		public BeforeOrderSyncEvent(object sender, IInstanceTicket ticket, IOrder order, XmlDocument orderDoc) : base(sender, ticket, order)
		{ 
			this.OrderDocument = orderDoc;
		}

		public XmlDocument OrderDocument { get; private set; }

		IInstanceTicket IAppEventInstanceInfo.Ticket => base.Ticket;
	}

	public class OrderCompletedEvent : OrderEvent, IOrderCompletedEvent
    {
        public OrderCompletedEvent(object sender, IInstanceTicket ticket, IOrder order) : base(sender, ticket, order)
        {
        }
		
		IInstanceTicket IAppEventInstanceInfo.Ticket => base.Ticket;
	}

	public class OrderPaymentPendingEvent : OrderEvent, IOrderPaymentPendingEvent
	{
		public OrderPaymentPendingEvent(object sender, IInstanceTicket ticket, IOrder order) : base(sender, ticket, order)
		{
		}

		IInstanceTicket IAppEventInstanceInfo.Ticket => base.Ticket;
	}

	public class OrderPaymentCancelledEvent : OrderEvent, IOrderPaymentCancelledEvent
	{
		public OrderPaymentCancelledEvent(object sender, IInstanceTicket ticket, IOrder order) : base(sender, ticket, order)
		{
		}

		IInstanceTicket IAppEventInstanceInfo.Ticket => base.Ticket;
	}

	/// <summary>
	/// Deriving from OrderCompletedEvent makes this event also an OrderCompletedEvent and an
	/// IOrderCompletedEvent, so type checks for completion match it too.
	/// </summary>
	public class OrderSynchronizedEvent : OrderCompletedEvent, IOrderSynchronizedEvent
	{
		public OrderSynchronizedEvent(object sender, IInstanceTicket ticket, IOrder order) : base(sender, ticket, order)
        {
        }

		IInstanceTicket IAppEventInstanceInfo.Ticket => base.Ticket;
	}
}
