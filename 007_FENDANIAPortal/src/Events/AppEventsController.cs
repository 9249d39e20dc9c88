/*
 * Keeps event handlers in two tables and calls them when an event is raised. Handlers for event
 * types that implement IAppEventInstanceInfo are stored under the current instance ticket when one
 * exists. All other handlers go to a global table, where each event type maps delegate types to
 * one combined delegate. Invoke runs global handlers before per-ticket ones and IAppEvent-wide
 * handlers before type-specific ones. Changes go through _sync.Write and lookups through
 * _sync.Read. A removed ticket's handlers are dropped by a handler that the constructor registers.
 */
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Threading;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal.Events
{
    public class AppEventsController : IAppEventsController
    {
        /// <summary>
        /// Maps event type to delegate type to combined delegate. Keying by delegate type keeps
        /// AppEventHandler&lt;T&gt; and AppEventHandler&lt;IAppEvent&gt; for one event apart, since
        /// Delegate.Combine joins only delegates of the same type.
        /// </summary>
        private IDictionary<Type, IDictionary<Type, Delegate>> _globalHandlers = new Dictionary<Type, IDictionary<Type, Delegate>>();
        /// <summary>
        /// Maps event type to instance ticket to combined delegate; inner dictionaries may stay in
        /// place after they empty.
        /// </summary>
        private IDictionary<Type, IDictionary<IInstanceTicket, Delegate>> _handlers = new Dictionary<Type, IDictionary<IInstanceTicket, Delegate>>();
        /// <summary>
        /// Static, so one Synchronizer guards the tables of every controller instance.
        /// </summary>
        private static Synchronizer _sync = new Synchronizer(false);

        public AppEventsController()
        {
            // Registered globally so it fires for any ticket; without it, a ticket's delegates
            // would stay after the ticket is removed.
            AddGlobalHandler<IInstanceTicketRemovedEvent>(ticketRemoved);
        }

        private void ticketRemoved(IInstanceTicketRemovedEvent appevent)
        {
            if (appevent == null || appevent.Ticket == null)
                return;
            // zabiŇ eventHandlery 
            TicketRemoved(appevent.Ticket);
        }

        /// <summary>
        /// Removes the ticket from each event type's dictionary and keeps the event-type entries,
        /// even when they end up empty.
        /// </summary>
        public void TicketRemoved(IInstanceTicket ticket)
        {
            _sync.Write(delegate (object x)
            {
                foreach (var h in _handlers)
                {
                    h.Value?.Remove(ticket);
                }
            });
        }

        public void AddHandler<T>(AppEventHandler<T> methodDelegate)
            where T : IAppEvent
        {
            addHandler(typeof(T), methodDelegate);
        }

        public void AddHandler(Type eventType, AppEventHandler<IAppEvent> methodDelegate)
        {
            addHandler(eventType, methodDelegate);
        }

        /// <summary>
        /// Event types that do not implement IAppEventInstanceInfo, and calls made when GetTicket
        /// returns null, go to the global table. Otherwise the delegate is combined into that
        /// ticket's entry. For example, two calls for one instance event on one ticket give one
        /// entry with both delegates in its invocation list.
        /// </summary>
        void addHandler(Type eventType, Delegate methodDelegate)
        {
            _sync.Write(delegate (object x)
            {
                if (!typeof(IAppEventInstanceInfo).IsAssignableFrom(eventType))
                {
                    addGlobalHandler(eventType, methodDelegate);
                }
                else
                {
                    IInstanceTicket ticket = PortalController.GetTicket();
                    if (ticket == null)
                    {
                        addGlobalHandler(eventType, methodDelegate);
                    }
                    else
                    {
                        IDictionary<IInstanceTicket, Delegate> evnts;
                        if (_handlers.TryGetValue(eventType, out evnts))
                        {
                            lock (evnts)
                            {
                                Delegate handler;
                                if (evnts.TryGetValue(ticket, out handler))
                                {
                                    evnts[ticket] = Delegate.Combine(handler, methodDelegate);
                                }
                                else
                                {
                                    evnts.Add(ticket, methodDelegate);
                                }
                            }
                        }
                        else
                        {
                            evnts = new Dictionary<IInstanceTicket, Delegate>();
                            evnts.Add(ticket, methodDelegate);
                            _handlers.Add(eventType, evnts);
                        }
                    }
                }
            });
        }

        #region AddGlobalHandler
        public void AddGlobalHandler<T>(AppEventHandler<T> methodDelegate)
            where T : IAppEvent
        {
            _sync.Write(delegate (object x)
            {
                addGlobalHandler(typeof(T), methodDelegate);
            });
        }

        public void AddGlobalHandler(Type eventType, AppEventHandler<IAppEvent> methodDelegate)
        {
            _sync.Write(delegate (object x)
            {
                addGlobalHandler(eventType, methodDelegate);
            });
        }
        /// <summary>
        /// The caller must hold _sync.Write, as addHandler and both AddGlobalHandler overloads do.
        /// Adding the same method twice makes it run twice per event.
        /// </summary>
        protected virtual void addGlobalHandler(Type eventType, Delegate methodDelegate)
        {
            Delegate handler;
            IDictionary<Type, Delegate> evnts;
            Type dlgt = methodDelegate.GetType();
            if (_globalHandlers.TryGetValue(eventType, out evnts))
            {
                lock (evnts)
                {
                    if (evnts.TryGetValue(dlgt, out handler))
                    {
                        evnts[dlgt] = Delegate.Combine(handler, methodDelegate);
                    }
                    else
                    {
                        evnts.Add(dlgt, methodDelegate);
                    }
                }
            }
            else
            {
                evnts = new Dictionary<Type, Delegate>();
                evnts.Add(dlgt, methodDelegate);
                _globalHandlers.Add(eventType, evnts);
            }
        }
        #endregion
        
        #region GlobalHandlerExists
        public bool GlobalHandlerExists<T>(AppEventHandler<T> methodDelegate)
            where T : IAppEvent
        {
            return globalHandlerExists(typeof(T), methodDelegate);
        }

        public bool GlobalHandlerExists(Type eventType, AppEventHandler<IAppEvent> methodDelegate)
        {
            return globalHandlerExists(eventType, methodDelegate);
        }

        /// <summary>
        /// Searches only the global table. A delegate counts when an entry in the invocation list
        /// of the same delegate type Equals it, meaning the same target and method. A null delegate
        /// returns false without taking the lock.
        /// </summary>
        protected virtual bool globalHandlerExists(Type eventType, Delegate methodDelegate)
        {
            bool result;
            if (methodDelegate == null)
                return false;
            result = false;
            _sync.Read(
                delegate (object x)
                {
                    Delegate handler;
                    IDictionary<Type, Delegate> evnts;
                    Type dlgt = methodDelegate.GetType();
                    if (_globalHandlers.TryGetValue(eventType, out evnts))
                    {
                        lock (evnts)
                        {
                            if (evnts.TryGetValue(dlgt, out handler))
                            {
                                foreach (Delegate d in handler.GetInvocationList())
                                {
                                    if (d.Equals(methodDelegate))
                                    {
                                        result = true;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    // Reached only when no match returned early from the anonymous method.
                    result = false;
                }
            );
            return result;
        }
        #endregion
        
        #region RemoveHandler
        public void RemoveHandler<T>(AppEventHandler<T> methodDelegate)
            where T : IAppEvent
        {
            removeHandler(typeof(T), methodDelegate);
        }

        public void RemoveHandler(Type eventType, AppEventHandler<IAppEvent> methodDelegate)
        {
            removeHandler(eventType, methodDelegate);
        }

        /// <summary>
        /// Removes every occurrence of the delegate with Delegate.RemoveAll, first from the global
        /// table and then from the current ticket's entry. An emptied delegate-type entry is
        /// dropped, and the event type is dropped when none are left. Other tickets are untouched,
        /// and an emptied per-ticket dictionary is kept.
        /// </summary>
        protected virtual void removeHandler(Type eventType, Delegate methodDelegate)
        {
            _sync.Write(delegate (object x)
            {
                Delegate handler;
                IDictionary<Type, Delegate> evnts;
                Type dlgt = methodDelegate.GetType();
                if (_globalHandlers.TryGetValue(eventType, out evnts))
                {
                    lock (evnts)
                    {
                        if (evnts.TryGetValue(dlgt, out handler))
                        {
                            if (handler == null)
                                evnts.Remove(dlgt);
                            else
                            {
                                Delegate d = Delegate.RemoveAll(handler, methodDelegate);
                                if (d != null)
                                    evnts[dlgt] = d;
                                else
                                    evnts.Remove(dlgt);
                            }
                            if (evnts.Count == 0)
                            {
                                _globalHandlers.Remove(eventType);
                            }
                        }
                    }
                }
                // With no current ticket only global handlers are removed.
                IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket == null)
                    return;
                IDictionary<IInstanceTicket, Delegate> ticketEvnts;
                if (_handlers.TryGetValue(eventType, out ticketEvnts))
                {
                    if (ticketEvnts == null)
                    {
                        _handlers.Remove(eventType);
                    }
                    else
                    {
                        if (ticketEvnts.TryGetValue(ticket, out handler))
                        {
                            if (handler == null)
                            {
                                ticketEvnts.Remove(ticket);
                            }
                            else
                            {
                                Delegate d = Delegate.RemoveAll(handler, methodDelegate);
                                if (d != null)
                                    ticketEvnts[ticket] = d;
                                else
                                    ticketEvnts.Remove(ticket);
                            }
                        }
                    }
                }
            });
        }
        #endregion
        
        #region Invoke
        /// <summary>
        /// Lookups use typeof(T), the type argument at the call site, not appEvent's runtime type,
        /// so handlers registered for another interface the event implements are not reached. Each
        /// lookup copies delegates into a list inside _sync.Read, and the delegates are called
        /// after the read block ends.
        /// </summary>
        public void Invoke<T>(T appEvent) where T : IAppEvent
        {
            IDictionary<Type, Delegate> handlers;
            Delegate del;
            List<Delegate> dels = null;
            try
            {
                _sync.Read(delegate (object x)
                {
                    if (_globalHandlers.TryGetValue(typeof(IAppEvent), out handlers))
                    {
                        dels = new List<Delegate>(handlers.Values);
                    }
                });
                if (dels != null)
                {
                    foreach (Delegate d in dels)
                    {
                        del = d;
                        del?.DynamicInvoke(appEvent);
                    }
                }
                dels = null;
                _sync.Read(delegate (object x)
                {
                    if (_globalHandlers.TryGetValue(typeof(T), out handlers))
                    {
                        dels = new List<Delegate>(handlers.Values);
                    }
                });
                if (dels != null)
                {
                    foreach (Delegate d in dels)
                    {
                        del = d;
                        del?.DynamicInvoke(appEvent);
                    }
                }
                // An event carrying a ticket reaches only that ticket's handlers; any other event
                // reaches the handlers of every ticket.
                IAppEventInstanceInfo appEventInstanceInfo = appEvent as IAppEventInstanceInfo;
                if (appEventInstanceInfo != null && appEventInstanceInfo.Ticket != null)
                {
                    IDictionary<IInstanceTicket, Delegate> evnts;
                    del = null;
                    _sync.Read(delegate (object x)
                    {
                        if (_handlers.TryGetValue(typeof(IAppEvent), out evnts) && evnts != null)
                        {
                            evnts.TryGetValue(appEventInstanceInfo.Ticket, out del);
                        }
                    });
                    del?.DynamicInvoke(appEvent);
                    del = null;
                    _sync.Read(delegate (object x)
                    {
                        if (_handlers.TryGetValue(typeof(T), out evnts) && evnts != null)
                        {
                            evnts.TryGetValue(appEventInstanceInfo.Ticket, out del);
                        }
                    });
                    if (del != null)
                    {
                        // Both paths end in DynamicInvoke; cancelableInvoke adds only the null and
                        // ICancellableEvent checks.
                        if (appEvent is ICancellableEvent)
                        {
                            cancelableInvoke(del, appEvent);
                        }
                        else
                        {
                            del.DynamicInvoke(appEvent);
                        }
                    }
                }
                else
                {
                    IDictionary<IInstanceTicket, Delegate> evnts;
                    del = null;
                    dels = null;
                    _sync.Read(delegate (object x)
                    {
                        if (_handlers.TryGetValue(typeof(IAppEvent), out evnts) && evnts != null)
                        {
                            dels = new List<Delegate>(evnts.Values);
                        }
                    });
                    if (dels != null)
                    {
                        foreach (Delegate d in dels)
                        {
                            del = d;
                            del?.DynamicInvoke(appEvent);
                        }
                    }
                    dels = null;
                    _sync.Read(delegate (object x)
                    {
                        if (_handlers.TryGetValue(typeof(T), out evnts) && evnts != null)
                        {
                            dels = new List<Delegate>(evnts.Values);
                        }
                    });
                    if (dels != null)
                    {
                        foreach (Delegate d in dels)
                        {
                            del = d;
                            if (appEvent is ICancellableEvent)
                            {
                                cancelableInvoke(del, appEvent);
                            }
                            else
                            {
                                del.DynamicInvoke(appEvent);
                            }
                        }
                    }
                }
            }
            catch (TargetInvocationException tiex)
            {
                // DynamicInvoke wraps a handler's exception in TargetInvocationException;
                // rethrowing the inner exception through ExceptionDispatchInfo keeps its stack
                // trace. The first handler that throws stops all later ones.
                ExceptionDispatchInfo.Capture(tiex.InnerException).Throw();
            }
        }

        /// <summary>
        /// Calls del only when it is non-null and the event is an ICancellableEvent; otherwise it
        /// returns without calling.
        /// </summary>
        private void cancelableInvoke(Delegate del, IAppEvent appEvent)
        {
            if (del == null)
                return;
            if (!(appEvent is ICancellableEvent))
                return;
            del.DynamicInvoke(appEvent);
        }
        #endregion

        #region AnyHandlerExists

        public bool AnyHandlerExists<T>(bool includeAllEventsHandler) where T : IAppEvent
        {
            return AnyHandlerExists(typeof(T), includeAllEventsHandler);
        }

        /// <summary>
        /// Checks, in order, global IAppEvent handlers (only with includeAllEventsHandler), global
        /// handlers for eventType, and then the per-ticket table in the same order across all
        /// tickets. Only a non-empty inner dictionary counts.
        /// </summary>
        public bool AnyHandlerExists(Type eventType, bool includeAllEventsHandler)
        {
            bool result = false;
            _sync.Read(delegate (object x)
            {
                IDictionary<Type, Delegate> evnts;
                if (includeAllEventsHandler && _globalHandlers.TryGetValue(typeof(IAppEvent), out evnts) && evnts != null && evnts.Count > 0)
                {
                    result = true;
                }
                else if (_globalHandlers.TryGetValue(eventType, out evnts) && evnts != null && evnts.Count > 0)
                {
                    result = true;
                }
                else if (typeof(IAppEventInstanceInfo).IsAssignableFrom(eventType))
                {
                    IDictionary<IInstanceTicket, Delegate> hnds;
                    if (includeAllEventsHandler && _handlers.TryGetValue(typeof(IAppEvent), out hnds) && hnds != null && hnds.Count > 0)
                    {
                        result = true;
                    }
                    else if (_handlers.TryGetValue(eventType, out hnds) && hnds != null && hnds.Count > 0)
                    {
                        result = true;
                    }
                    else
                    {
                    }
                }
                else
                {
                    IDictionary<IInstanceTicket, Delegate> hnds;
                    if (includeAllEventsHandler && _handlers.TryGetValue(typeof(IAppEvent), out hnds) && hnds != null && hnds.Count > 0)
                    {
                        result = true;
                    }
                    else if (_handlers.TryGetValue(eventType, out hnds) && hnds != null && hnds.Count > 0)
                    {
                        result = true;
                    }
                    else
                    {
                    }
                }
            });
            return result;
        }

        #endregion
    }
}
