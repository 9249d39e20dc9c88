/*
 * Keeps event handlers in two tables and calls them when an event is invoked: global handlers per
 * event type, and per-instance handlers per event type and ticket. addHandler stores a handler per
 * ticket only when the event type implements IAppEventInstanceInfo and PortalController.GetTicket
 * returns a ticket; otherwise the handler becomes global. Invoke calls the global handlers for
 * IAppEvent and then for the exact type, then the handlers stored under the event's own ticket,
 * or, when the event has no ticket, the handlers of every ticket. A ticket's handlers are dropped
 * when a ticket-removed event arrives, and the constructor subscribes to that event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FENDANIA.Portal.Events
{
    /// <summary>
    /// na trenutke ob sproženi eventu je potrebno prebrati slovar _handlers in poiskati gonilno metodo za trenuten ticket
    /// posledično je vse elemente potuh ki so vezani na zadani ticket potrebno sprožiti
    /// </summary>
    public class WeakAppEventsController : TELVINIA.Utils.Events.IAppEventsController
    {
        /// <summary>
        /// One multicast delegate per event type; Combine appends, so handlers run in the order
        /// they were added.
        /// </summary>
        private IDictionary<Type, Delegate> _globalHandlers = new Dictionary<Type, Delegate>();
        /// <summary>
        /// Per event type, one multicast delegate per instance ticket; TicketRemoved deletes a
        /// ticket's entries, but the inner dictionaries stay even when they become empty.
        /// </summary>
        private IDictionary<Type, IDictionary<TELVINIA.Utils.Web.IInstanceTicket, Delegate>> _handlers = new Dictionary<Type, IDictionary<TELVINIA.Utils.Web.IInstanceTicket, Delegate>>();

        public WeakAppEventsController()
            : base()
        {
            // Every instance subscribes to the ticket-removed event itself, so a ticket's handlers
            // are cleared as soon as that event is invoked through this controller.
            this.AddGlobalHandler<TELVINIA.Utils.Web.IInstanceTicketRemovedEvent>(ticketRemoved);
        }

        private void ticketRemoved(TELVINIA.Utils.Web.IInstanceTicketRemovedEvent appevent)
        {
            // Removal events without a ticket are ignored.
            if (appevent == null || appevent.Ticket == null) return;
            TicketRemoved(appevent.Ticket);
        }

        /// <summary>
        /// Removes the ticket from each event type's table; Dictionary.Remove on a missing key
        /// returns false, so tickets without handlers pass through without error.
        /// </summary>
        public void TicketRemoved(TELVINIA.Utils.Web.IInstanceTicket ticket)
        {
            foreach(var pair in _handlers)
            {
                pair.Value?.Remove(ticket);
            }
        }

        public void AddHandler<T>(TELVINIA.Utils.Events.AppEventHandler<T> methodDelegate) where T : TELVINIA.Utils.Events.IAppEvent
        {
            addHandler(typeof(T), methodDelegate);
        }

        public void AddHandler(Type eventType, TELVINIA.Utils.Events.AppEventHandler<TELVINIA.Utils.Events.IAppEvent> methodDelegate)
        {
            addHandler(eventType, methodDelegate);
        }

        /// <summary>
        /// The decision uses the registered type, not an event instance; the lock is the static
        /// _syncLock, which all instances share.
        /// </summary>
        private void addHandler(Type eventType, Delegate methodDelegate)
        {
            lock (_syncLock)
            {
                // Only event types that implement IAppEventInstanceInfo can be scoped to a ticket.
                if (!(typeof(TELVINIA.Utils.Events.IAppEventInstanceInfo).IsAssignableFrom(eventType)))
                {
                    addGlobalHandler(eventType, methodDelegate);
                    return;
                }

                // Without a current ticket the handler falls back to the global table, so it then
                // runs for the events of every instance.
                TELVINIA.Utils.Web.IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket == null)
                {
                    addGlobalHandler(eventType, methodDelegate);
                    return;
                }
                IDictionary<TELVINIA.Utils.Web.IInstanceTicket, Delegate> handlers;
                if (_handlers.TryGetValue(eventType, out handlers))
                {
                    Delegate curr;
                    if (handlers.TryGetValue(ticket, out curr))
                    {
                        // Delegate.Combine returns a new delegate, so the dictionary entry must be
                        // reassigned.
                        handlers[ticket] = Delegate.Combine(curr, methodDelegate);
                    }
                    else
                    {
                        handlers.Add(ticket, methodDelegate);
                    }
                }
                else
                {
                    handlers = new Dictionary<TELVINIA.Utils.Web.IInstanceTicket, Delegate>();
                    handlers.Add(ticket, methodDelegate);
                    _handlers.Add(eventType, handlers);
                }
            }
        }

        public void AddGlobalHandler<T>(TELVINIA.Utils.Events.AppEventHandler<T> methodDelegate) where T : TELVINIA.Utils.Events.IAppEvent
        {
            addGlobalHandler(typeof(T), methodDelegate);
        }

        public void AddGlobalHandler(Type eventType, TELVINIA.Utils.Events.AppEventHandler<TELVINIA.Utils.Events.IAppEvent> methodDelegate)
        {
            addGlobalHandler(eventType, methodDelegate);
        }

        /// <summary>
        /// Used by both public overloads and by addHandler's fallbacks; adding the same delegate
        /// twice registers it twice, and it then runs twice per event.
        /// </summary>
        protected virtual void addGlobalHandler(Type eventType, Delegate methodDelegate)
        {
            lock (_syncLock)
            {
                Delegate curr;
                if (_globalHandlers.TryGetValue(eventType, out curr))
                {
                    _globalHandlers[eventType] = Delegate.Combine(curr, methodDelegate);
                }
                else
                {
                    _globalHandlers.Add(eventType, methodDelegate);
                }
            }
        }

        public bool GlobalHandlerExists<T>(TELVINIA.Utils.Events.AppEventHandler<T> methodDelegate) where T : TELVINIA.Utils.Events.IAppEvent
        {
            return globalHandlerExists(typeof(T), methodDelegate);
        }

        public bool GlobalHandlerExists(Type eventType, TELVINIA.Utils.Events.AppEventHandler<TELVINIA.Utils.Events.IAppEvent> methodDelegate)
        {
            return globalHandlerExists(eventType, methodDelegate);
        }

        public bool AnyHandlerExists<T>(bool includeAllEventsHandler) where T : TELVINIA.Utils.Events.IAppEvent
        {
            // Both AnyHandlerExists overloads throw NotSupportedException on every call.
            throw new NotSupportedException();
        }

        public bool AnyHandlerExists(Type eventType, bool includeAllEventsHandler)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Compares each entry of the invocation list with Equals, which for delegates means the
        /// same target and method, so a delegate built again for the same method is found; only the
        /// global table is searched.
        /// </summary>
        protected virtual bool globalHandlerExists(Type eventType, Delegate methodDelegate)
        {
            if (methodDelegate == null) return false;

            lock (_syncLock)
            {
                Delegate curr;
                if (_globalHandlers.TryGetValue(eventType, out curr))
                {
                    foreach (Delegate del in curr.GetInvocationList())
                    {
                        if (del.Equals(methodDelegate)) return true;
                    }
                }
                return false;
            }
        }

        public void RemoveHandler<T>(TELVINIA.Utils.Events.AppEventHandler<T> methodDelegate) where T : TELVINIA.Utils.Events.IAppEvent
        {
            removeHandler(typeof(T), methodDelegate);
        }

        public void RemoveHandler(Type eventType, TELVINIA.Utils.Events.AppEventHandler<TELVINIA.Utils.Events.IAppEvent> methodDelegate)
        {
            removeHandler(eventType, methodDelegate);
        }

        /// <summary>
        /// Removes from the global table first and then, if there is a current ticket, from that
        /// ticket's entry. RemoveAll removes every occurrence, so a handler added twice disappears
        /// in one call. When the result is empty, the key itself is removed.
        /// </summary>
        protected virtual void removeHandler(Type eventType, Delegate methodDelegate)
        {
            lock (_syncLock)
            {
                Delegate curr;

                if (_globalHandlers.TryGetValue(eventType, out curr))
                {
                    if (curr == null)
                        _globalHandlers.Remove(eventType);
                    else
                    {
                        Delegate cnew = Delegate.RemoveAll(curr, methodDelegate);
                        if (cnew != null)
                            _globalHandlers[eventType] = cnew;
                        else
                            _globalHandlers.Remove(eventType);
                    }
                }

                // Per-ticket removal affects only the ticket of the current call; handlers stored
                // under other tickets stay.
                TELVINIA.Utils.Web.IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket == null) return;

                IDictionary<TELVINIA.Utils.Web.IInstanceTicket, Delegate> handlers;
                if (_handlers.TryGetValue(eventType, out handlers))
                {
                    if (handlers == null)
                    {
                        _handlers.Remove(eventType);
                    }
                    else
                    {
                        if (handlers.TryGetValue(ticket, out curr))
                        {
                            if (curr == null)
                            {
                                handlers.Remove(ticket);
                            }
                            else
                            {
                                Delegate cnew = Delegate.RemoveAll(curr, methodDelegate);
                                if (cnew != null)
                                    handlers[ticket] = cnew;
                                else
                                    handlers.Remove(ticket);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order: global IAppEvent handlers, global handlers for T, per-ticket IAppEvent handlers,
        /// then per-ticket handlers for T. T is the caller's type argument, so handlers registered
        /// for an interface run only when the caller's T is exactly that interface. DynamicInvoke
        /// wraps a handler's exception in TargetInvocationException, and the handlers after it do
        /// not run.
        /// </summary>
        public void Invoke<T>(T appEvent) where T : TELVINIA.Utils.Events.IAppEvent
        {
            Delegate methodInvoker;
            if (_globalHandlers.TryGetValue(typeof(TELVINIA.Utils.Events.IAppEvent/*all delegates registered with IAppEvent are to be invoked*/), out methodInvoker) && (methodInvoker != null))
            {
                methodInvoker.DynamicInvoke(appEvent);
            }
            if (_globalHandlers.TryGetValue(typeof(T), out methodInvoker) && (methodInvoker != null))
            {
                methodInvoker.DynamicInvoke(appEvent);
            }

            // When the event carries a ticket, only handlers stored under that same ticket run;
            // matching follows the ticket type's Equals and GetHashCode.
            if (appEvent is TELVINIA.Utils.Events.IAppEventInstanceInfo && (appEvent as TELVINIA.Utils.Events.IAppEventInstanceInfo).Ticket != null)
            {
                IDictionary<TELVINIA.Utils.Web.IInstanceTicket, Delegate> handler;
                if (_handlers.TryGetValue(typeof(TELVINIA.Utils.Events.IAppEvent), out handler) && handler != null)
                {
                    if (handler.TryGetValue((appEvent as TELVINIA.Utils.Events.IAppEventInstanceInfo).Ticket, out methodInvoker))
                    {
                        methodInvoker.DynamicInvoke(appEvent);
                    }
                }

                if (_handlers.TryGetValue(typeof(T), out handler))
                {
                    if (handler.TryGetValue((appEvent as TELVINIA.Utils.Events.IAppEventInstanceInfo).Ticket, out methodInvoker) && (methodInvoker != null))
                    {
                        if (appEvent is TELVINIA.Utils.Events.ICancellableEvent)
                        {
                            cancelableInvoke(methodInvoker, appEvent);
                        }
                        else
                        {
                            methodInvoker.DynamicInvoke(appEvent);
                        }
                    }
                }
            }
            else
            {
                // The event has no ticket, so the handlers of every ticket run, in dictionary
                // order.
                IDictionary<TELVINIA.Utils.Web.IInstanceTicket, Delegate> handlers;
                if (_handlers.TryGetValue(typeof(TELVINIA.Utils.Events.IAppEvent), out handlers) && handlers != null)
                {
                    foreach (KeyValuePair<TELVINIA.Utils.Web.IInstanceTicket, Delegate> pair in handlers)
                    {
                        pair.Value.DynamicInvoke(appEvent);
                    }
                }

                if (_handlers.TryGetValue(typeof(T), out handlers) && handlers != null)
                {
                    foreach (KeyValuePair<TELVINIA.Utils.Web.IInstanceTicket, Delegate> pair in handlers)
                    {
                        if (appEvent is TELVINIA.Utils.Events.ICancellableEvent)
                        {
                            cancelableInvoke(pair.Value, appEvent);
                        }
                        else
                        {
                            pair.Value.DynamicInvoke(appEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Invokes the whole multicast delegate in one DynamicInvoke call, the same as the
        /// non-cancellable path, and does nothing when del is null or the event is not cancellable.
        /// </summary>
        private void cancelableInvoke(Delegate del, TELVINIA.Utils.Events.IAppEvent appEvent)
        {
            if (del == null) return;
            if (!(appEvent is TELVINIA.Utils.Events.ICancellableEvent)) return;
            del.DynamicInvoke(appEvent);
        }

        /// <summary>
        /// Static, so one lock guards both tables across every controller instance.
        /// </summary>
        private static Object _syncLock = new object();
    }
}
