using System;
using System.Collections;
using System.ComponentModel.Design;
using TELVINIA.Utils;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Ticket of a web user (one session): its id, values and service container, valid until invalidated.
    /// </summary>
    public class WebUserInstanceTicket : IInstanceTicket, IDisposable
    {
        private readonly Hashtable _items = Hashtable.Synchronized(new Hashtable());
        private readonly TELVINIA.Utils.ServiceContainer _serviceContainer = new TELVINIA.Utils.ServiceContainer((IServiceProvider)null);
        private bool _isValid = true;

        public WebUserInstanceTicket() : this(Guid.NewGuid().ToString("N"))
        {
        }

        public WebUserInstanceTicket(string id)
        {
            Id = id;
            LastAccess = DateTime.Now;
        }

        public string Id { get; }
        public object SyncRoot { get => _items.SyncRoot; }
        public IServiceContainer ServiceContainer { get => _serviceContainer; }
        public IDictionary Items { get => _items; }
        public DateTime LastAccess { get; private set; }
        public bool IsValid { get => _isValid; }
        public bool IsAuthenticated { get; set; }

        public void Refresh()
        {
            LastAccess = DateTime.Now;
        }

        public void Invalidate()
        {
            _isValid = false;
            IsAuthenticated = false;
        }

        public void Dispose()
        {
            _isValid = false;
            _serviceContainer.Dispose();
            _items.Clear();
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
