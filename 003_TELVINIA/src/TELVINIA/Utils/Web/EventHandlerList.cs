namespace TELVINIA.Utils.Web {
    using System;

    /// <devdoc>
    /// This class is just like the Hashtable
    /// provided by the System.Collections namespace except 
    /// the methods inlined for speed and EventHandlerList=null
    /// semantics.    
    /// </devdoc>
    internal sealed class EventHandlerList : IDisposable {
        /// <summary>
        /// Newest entries are placed at the head, so later registrations are found first.
        /// </summary>
        private ListEntry _head;
        
        /// <devdoc>
        /// Adds a delegate to the list.
        /// </devdoc>
        public void AddHandler(string key, Delegate value, IInstanceTicket ticket) {
            // Find the fist entry with the right key (may not be _head)
            // For efficiency still place the value as head though.
            ListEntry e = Find(key, ticket, false);
            if (e != null)
                e.handler = Delegate.Combine(e.handler, value);
            else
                _head = new ListEntry(key, value, ticket, _head);
           }

        /// <devdoc>
        /// Adds all delegates from another list.
        /// </devdoc>
        public void AddHandlers(EventHandlerList listToAddFrom) {

            for (ListEntry currentListEntry = listToAddFrom._head; currentListEntry != null; currentListEntry = currentListEntry.next)
                AddHandler(currentListEntry.key, currentListEntry.handler, currentListEntry.ticket);
        }

        /// <devdoc>
        /// Retrieves the Delegate associated with the given key, or null
        /// if one has not been set.
        /// </devdoc>
        public Delegate Get(string key, IInstanceTicket ticket) {

            Delegate ans = null;

            // See if we have our specifc entry, if so use it
            ListEntry e = Find(key, ticket, false);
            if (e != null)
                ans = e.handler;

            // Add the default handlers registered for a null ticket as well.
            e = Find(key, null, false);
            if (e != null)
                ans = Delegate.Combine(ans, e.handler);

            return ans;
        }

        /// <devdoc>
        /// Finds the entry with the given key and ticket.
        /// </devdoc>
        private ListEntry Find(string key, IInstanceTicket ticket, bool includeNullTicket) {

            for (ListEntry found = _head; found != null; found = found.next) {
                if (found.key == key &&
                    (found.ticket == ticket || (includeNullTicket && (found.ticket == null))))
                    return found;
            }

            return null;
        }

        /// <summary>
        /// Matches on key only, ignoring tickets, and starts at startEntry itself rather than after
        /// it.
        /// </summary>
        private ListEntry Find(string key, ListEntry startEntry) {
            ListEntry found;

            if (startEntry != null)
                found = startEntry;
            else
                found = _head;

            for (; found != null; found = found.next) {
                if (found.key == key)
                    return found;
            }

            return null;
        }

        /// <devdoc>
        /// Removes a delegate to the list.
        /// </devdoc>
        public void RemoveHandler(string key, Delegate value) {
            // To properly handle multiple entries with the same key
            // we have to assume that we have multiple entries ...

            ListEntry e = Find(key, null);
            while (e != null) {
                e.handler = Delegate.Remove(e.handler, value);

                e = Find(key, e.next);
            }
        }

        /// <devdoc>
        /// Gets/sets the delegate stored for the given key and ticket.
        /// </devdoc>
        public Delegate this[string key, IInstanceTicket ticket] {
            get {
                ListEntry e = Find(key, ticket, false);
                if (e != null)
                    return e.handler;
                return null;
            }
            // Replaces the handler rather than combining with it; a null value clears the entry
            // but keeps it in the list.
            set {
                ListEntry e = Find(key, ticket, false);
                if (e != null)
                    e.handler = value;
                else
                    _head = new ListEntry(key, value, ticket, _head);
            }
        }

        /// <devdoc>
        /// Disposes the list by clearing the linked list.
        /// </devdoc>
        public void Dispose() {
            _head = null;
        }

        private sealed class ListEntry {
            internal string key;
            internal Delegate handler;
            internal IInstanceTicket ticket;
            internal ListEntry next;

            public ListEntry(string key, Delegate handler, IInstanceTicket ticket, ListEntry next) {
                this.key = key;
                this.handler = handler;
                this.ticket = ticket;
                this.next = next;
            }
        }
    }
}
