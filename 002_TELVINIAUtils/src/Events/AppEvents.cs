/*
 * Event argument objects that carry a sender, an optional ticket and named parameters reached
 * through a string indexer. AppEventBase and NamedAppEvent create their parameter dictionary on
 * the first indexer assignment and add entries with Add, so each name can be set only once.
 * AsyncOpStatusChangeRequest keeps a user dictionary that always exists and lets values be
 * overwritten. Reserved names such as "Sender" are answered from properties before any dictionary
 * lookup, and all name matching is case-sensitive.
 */
using System;
using System.Collections.Generic;
using TELVINIA.Utils.Web;

namespace TELVINIA.Utils.Events
{
	public class ApplicationStatusChangedEvent : AppEventBase, IApplicationStatusChangedEvent
	{
		private ApplicationStatus status;

		/// <summary>
		/// Chains to the two-argument constructor with a null sender, so Sender reads as null for
		/// events made this way.
		/// </summary>
		public ApplicationStatusChangedEvent(ApplicationStatus status)
			:this(null, status)
		{
			this.status = status;
        }

		public ApplicationStatusChangedEvent(object sender, ApplicationStatus status)
			: base(sender)
		{
			this.status = status;
        }

		public ApplicationStatus Status { get { return status; } }

        
    }

    public class AsyncOpStatusChangeRequest : IAsyncOpStatusChangeRequest
    {
        private object _sender;
        private AsyncOpStatus _status;
        private Boolean _waitFor;
        /// <summary>
        /// Created up front, so the indexer never meets a null dictionary. UserData exposes this
        /// same instance, so entries added there are visible through the indexer and the other way
        /// round.
        /// </summary>
        private IDictionary<string, object> _userData = new Dictionary<string, object>();

        public AsyncOpStatusChangeRequest(object sender, AsyncOpStatus status, Boolean waitFor)
        {
            _sender = sender;
            _status = status;
            _waitFor = waitFor;
        }

        #region IAsyncOpStatusChangeRequest Members

        public object this[string paramName]
        {
            get
            {
                // The three property names are checked first, so user data can never shadow them;
                // any other name missing from the dictionary reads as null.
                if ("Sender".Equals(paramName))
                    return Sender;
                else if("RequestedStatus".Equals(paramName))
                    return RequestedStatus;
                else if ("WaitFor".Equals(paramName))
                    return WaitFor;
                else
                {
                    object retValue;
                    if (_userData.TryGetValue(paramName, out retValue))
                        return retValue;
                    return null;
                }
            }
            set
            {
                // Writing to a reserved name throws instead of being stored. Any other name is
                // added or replaced, so repeated assignments keep the last value.
                if ("Sender".Equals(paramName) || "RequestedStatus".Equals(paramName) || "WaitFor".Equals(paramName))
                    throw new Exception(string.Format("Property \"{0}\" cannot be set.", paramName));

                _userData[paramName] = value;
            }
        }

        public object Sender
        {
            get { return _sender; }
        }

        public AsyncOpStatus RequestedStatus
        {
            get { return _status; }
        }

        public bool WaitFor
        {
            get { return _waitFor; }
        }

        public IDictionary<string, object> UserData
        {
            get { return _userData; }
        }

        #endregion
    }

	/// <summary>
	/// Used to build event info to pass around throug the events hooked up to the knowledgebase event raising mechanism, in order to facilitate information access between components.
	/// </summary>
	public abstract class AppEventBase : IAppEvent
	{

        #region Properties

        public object Sender
        {
            get;
            protected set;
        }

        public IInstanceTicket Ticket
        {
            get;
            protected set;
        }

        /// <summary>
        /// Null until the first indexer assignment, unless the constructor received a dictionary;
        /// in that case the caller's dictionary is the one read and added to.
        /// </summary>
        protected IDictionary<string, object> @params;

        public virtual object this[string paramName]
        {
            get
            {
                // Sender and Ticket come from the properties, so a dictionary entry under either
                // name is stored but never returned.
                if ("Sender".Equals(paramName))
                    return Sender;
                if ("Ticket".Equals(paramName))
                    return Ticket;

                if (@params == null)
                    return null;

                object retValue;
                if (!@params.TryGetValue(paramName, out retValue))
                    retValue = null;

                return retValue;
            }
            set
            {
               // The lock only guards creating the dictionary: the null check sits outside it, and
               // so does the Add that follows.
               if(@params == null)
                {
                    lock(this)
                    {
                        @params = new Dictionary<string, object>();
                    }
                }
                // Dictionary.Add throws ArgumentException for a name already present, so assigning
                // the same name twice fails rather than overwriting.
                @params.Add(paramName, value);
            }
        }
        #endregion

        #region Constructors

        public AppEventBase()
            :this(null)
        {
        }

        public AppEventBase(object sender)
            : this(sender, null)
        {
        }

        /// <summary>
        /// No constructor sets Ticket; derived types assign it through the protected setter.
        /// </summary>
        public AppEventBase(object sender, IDictionary<string, object> @params)
        {
            Sender = sender;
            this.@params = @params;
        }

        #endregion

	}

    /// <summary>
    /// Can be used to generate and pass a named application event
    /// </summary>
    public class NamedAppEvent : INamedAppEvent
    {

        private object _sender;
        private string _eventName;
        private IDictionary<string, object> _params;

        #region Properties
        public object Sender
        {
            get { return _sender; }
        }

        /// <summary>
        /// Named events have no ticket, so this is always null.
        /// </summary>
        public IInstanceTicket Ticket
        {
            get { return null; }
        }

        public string EventName
        {
            get { return _eventName; }
        }

        /// <summary>
        /// No names are reserved here: "Sender" and "EventName" are looked up in the parameter
        /// dictionary like any other key. A missing dictionary or key reads as null.
        /// </summary>
        public object this[string paramName]
        {
            get 
            {
               if(_params == null)
                    return null;
                object retValue;
                if (!_params.TryGetValue(paramName, out retValue))
                    retValue = null;
                
                return retValue;
            }
            set 
            {
                // Created lazily under a lock as in AppEventBase and filled with Add, so a
                // repeated name throws.
                if (_params == null)
                {
                    lock (this)
                    {
                        _params = new Dictionary<string, object>();
                    }
                }
                _params.Add(paramName, value);
            }
        }
        #endregion

        public NamedAppEvent(object sender, string eventName, IDictionary<string, object> @params) 
        {
            _sender = sender;
            _eventName = eventName;
            _params = @params;
        }


    }


    /// <summary>
    /// Adds a Key, fixed at construction, to AppEventBase. The shorter constructors pass null for
    /// the sender and parameters down the chain.
    /// </summary>
    public abstract class KeyedAppEventBase : AppEventBase, IKeydAppEvent
    {

        public object Key { get; }

        /// <summary>
        /// Creates the event info
        /// </summary>
        /// <param name="key">Key identifying the event subject</param>
        public KeyedAppEventBase(object key) :this(null, key) { } 


        public KeyedAppEventBase(object sender, object key) :this(sender, key, null) { } 
            

        public KeyedAppEventBase(object sender, object key, IDictionary<string, object> @params):base(sender, @params ) =>  Key = key;

    }


}
