using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    /// <summary>
    /// Raised before an order is completed; a handler sets Cancel to stop the completion.
    /// </summary>
    public interface IBeforeOrderCompletedEvent : IOrderEvent, ICancellableEvent
    {
    }

    public interface IOrderCompletedEvent : IOrderEvent
    {
    }

    public interface IOrderPaymentPendingEvent : IOrderEvent
    {
    }

    public interface IOrderPaymentCancelledEvent : IOrderEvent
    {
    }

    /// <summary>
    /// An order sent to the ERP; it is a completed order as well.
    /// </summary>
    public interface IOrderSynchronizedEvent : IOrderCompletedEvent
    {
    }
}
