/*
 * Maps application event types to pairs of function and event identifiers and subscribes one
 * shared handler to them through the portal's event controller. When an event is raised, the
 * handler reads the matching rows from the function-event operations table joined with UI texts,
 * and passes each row whose OperationType is "0" to the mail sender. FunctionEventOperation is a
 * read-only record of one such row, built by GetOperations, while GetOperationsCollection returns
 * the same rows as name/value collections keyed by column name. The controller also keeps the
 * first usable HTTP context it sees at request begin, so event handling that finds no usable
 * current context can restore it before querying and mailing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal.Events
{
    /// <summary>
    /// Class object določa akcije, ki se izvedejo za ustrezne događke (ob določenih funkcijah)
    /// </summary>
    public class FunctionEventOperation : IFunctionEventOperation
    {
        /// <summary>
        /// The fields hold one row of the operations table as read; only the constructor sets them
        /// and the properties only read them, so an instance never changes after creation.
        /// </summary>
        private string _functionID = null;
        private string _eventID = null;
        private int _operationType = 0;
        private int _addressType = 0;
        private string _address = null;
        private string _textID = null;
        private string _parameters = null;

        /// <summary>
        /// The arguments follow the column order of the query in getOperations (FunctionID,
        /// EventID, OperationType, AddressType, Address, TextID, Parameters), which GetOperations
        /// relies on when it passes row values by position.
        /// </summary>
        public FunctionEventOperation(string functionId, string eventId, int operationType, int addressType, string address, string textId, string parameters)
        {
            _functionID = functionId;
            _eventID = eventId;
            _operationType = operationType;
            _addressType = addressType;
            _address = address;
            _textID = textId;
            _parameters = parameters;
        }

        public string FunctionID
        {
            get { return _functionID; }
        }

        public string EventID
        {
            get { return _eventID; }
        }

        public int OperationType
        {
            get { return _operationType;}
        }

        public int AddressType
        {
            get { return _addressType; }
        }

        public string Address
        {
            get { return _address; }
        }

        public string TextID
        {
            get { return _textID; }
        }
    
        public string Parameters
        {
            get { return _parameters; }
        }
    }

    /// <summary>
    /// Class se postavi oz. inicializira v Global asax
    /// </summary>
    public class EventOperationController
    {
        /// <summary>
        /// Maps each event interface to {function ID, event ID}, which handleEvents uses as the
        /// query keys; the keys also decide which event types AttachToEvents and DetachFromEvents
        /// subscribe.
        /// </summary>
        private IDictionary<Type, string[]> _eventMappings = new Dictionary<Type, string[]>();
        /// <summary>
        /// Set at the first begin-request that has a usable context and never replaced afterwards;
        /// checkContext restores it when the current context cannot be read.
        /// </summary>
        HttpContext _context = null;

        /// <summary>
        /// Subscribing happens in the constructor, so creating an instance registers its handlers
        /// with the portal's event controller straight away.
        /// </summary>
        public EventOperationController()
        {
            AttachToEvents();
        }

        public void AttachToEvents()
        {
            System.Collections.Specialized.NameValueCollection eventOps = null;
            if(PortalController.Configuration.GetConfigurationManager().ConfigurationExists("EventOperations"))
                eventOps = PortalController.Configuration.GetConfigurationManager().GetConfiguration("EventOperations") as System.Collections.Specialized.NameValueCollection;

            // The four default mappings are added only when no "EventOperations" configuration
            // exists or it is not a NameValueCollection; when it exists, the mapping is left as it
            // is and only the begin-request handler below is added.
            if (eventOps == null)
            {
                _eventMappings.Add(typeof(IOrderCompletedEvent), new string[] { "OrderCompleted", "AfterInsert" });
                _eventMappings.Add(typeof(IOrderSynchronizedEvent), new string[] { "OrderCompleted", "AfterSynchronization" });
                _eventMappings.Add(typeof(IRegistrationCompletedEvent), new string[] { "Registration", "AfterInsert" });
                _eventMappings.Add(typeof(INewPasswordEvent), new string[] { "NewPassword", "OnActivate" }); // za odpošiljanje e-maila
            }

            // Each mapped type gets a new delegate to the same handleEvents method, typed for the
            // base event interface, so one method serves all mapped event types.
            foreach (var pair in _eventMappings)
            {
                PortalController.Events.AddGlobalHandler(pair.Key, new TELVINIA.Utils.Events.AppEventHandler<TELVINIA.Utils.Events.IAppEvent>(handleEvents));
            }

            // request begin je vedno globalen handler
            PortalController.Events.AddGlobalHandler<IBeginRequestEvent>(new TELVINIA.Utils.Events.AppEventHandler<IBeginRequestEvent>(requestBegin));
        }

        /// <summary>
        /// RemoveHandler uses Delegate.RemoveAll, and delegates compare equal when they have the
        /// same target and method, so a newly built delegate to handleEvents removes the one added
        /// in AttachToEvents.
        /// </summary>
        public void DetachFromEvents()
        {
            foreach (var pair in _eventMappings)
            {
                PortalController.Events.RemoveHandler(pair.Key, new TELVINIA.Utils.Events.AppEventHandler<TELVINIA.Utils.Events.IAppEvent>(handleEvents));
            }
        }

        /// <summary>
        /// Runs on every begin-request but captures only once: after _context is set, it returns at
        /// the first check.
        /// </summary>
        private void requestBegin(IBeginRequestEvent appevent)
        {
            if (_context != null) return;

            HttpContext context = HttpCallContext.Current;
            if (context == null) return;
            // v primeru da je bil request sprožen s strani threada, lahko filter trig izvede brez http contexta
            try
            {
                // http context se prenese ter se uporablja Thread filter
                bool e = HttpCallContext.Current.Request.Browser.Tables;
                // Reached only when reading Request.Browser.Tables on the current context did not
                // throw; that read checks that the context is usable, and on failure the empty
                // catch leaves _context null so a later request can try again.
                _context = context;
            }
            catch (Exception) { }
            return;
        }

        /// <summary>
        /// Called for every mapped event type. It finds the function/event pair by testing
        /// interfaces in a fixed order, so an event implementing both the synchronized and the
        /// completed order interfaces uses the synchronization pair. Exceptions are logged and not
        /// rethrown to the code that raised the event.
        /// </summary>
        private void handleEvents(TELVINIA.Utils.Events.IAppEvent appEvent)
        {
            try
            {
                // Restores the stored HTTP context, when the current one cannot be read, before
                // any database or mail work runs.
                checkContext();

                // glede na type eventa poišči ustrezen FuncEvent oz. FuncId
                string[] eventVars;
                if (appEvent is IRegistrationCompletedEvent) eventVars = _eventMappings[typeof(IRegistrationCompletedEvent)];
                else if (appEvent is IOrderSynchronizedEvent) eventVars = _eventMappings[typeof(IOrderSynchronizedEvent)];
                else if (appEvent is IOrderCompletedEvent) eventVars = _eventMappings[typeof(IOrderCompletedEvent)];
                else if (appEvent is INewPasswordEvent) eventVars = _eventMappings[typeof(INewPasswordEvent)];
                else
                {
                    PortalController.Logging.LogItem(LogItemTypes.Warning, "EventOpController", null, "Unknown AppEvent " + appEvent.GetType().ToString());
                    return;
                }

                // Becomes true as soon as any mail row is found, even if sending it fails; it only
                // decides whether the information entry below is logged.
                bool success = false;

                // Pridobi vse funkcijske povezave
                IList<System.Collections.Specialized.NameValueCollection> funcEventsCollection = EventOperationController.GetOperationsCollection(eventVars[0], eventVars[1], -1);
                
                // Loop all connections
                if(funcEventsCollection != null && funcEventsCollection.Count > 0)
                {
                    // The query above was run with -1, which fetches every operation type, so
                    // filtering to mail happens here on the text value "0";
                    // GetOperationsCollection stores every column as a string.
                    for (int i = 0; i < funcEventsCollection.Count; i++)
                    {
                        // Check if OperationType == 0 (mail)
                        System.Collections.Specialized.NameValueCollection funcEvent = funcEventsCollection[i];
                        if(funcEvent != null && funcEvent.Count > 0 && funcEvent["OperationType"] == "0")
                        {
                            // Each send has its own try, so a failing row is logged and the loop
                            // goes on with the next one.
                            success = true;
                            // Send mail
                            try { EventMailSender.SendMail(appEvent, funcEvent); }
                            catch (Exception mailexc) { PortalController.Logging.LogException(mailexc, "handleEvents: " + appEvent.GetType().ToString()); }
                        }
                    }
                }

                // Logged when no row had OperationType "0", which includes the case where the
                // query returned no rows.
                if(!success)
                {
                    PortalController.Logging.LogItem(LogItemTypes.Information, "EventOpController", null, string.Format("No function event operation found for {0}, {1} with OperationType=0 (mail).", eventVars[0], eventVars[1]));
                }   
            }
            catch (Exception exc) { PortalController.Logging.LogException(exc, "handleEvents: " + appEvent.GetType().ToString()); }
        }

        private void checkContext()
        {
            try
            {
                // http context se prenese ter se uporablja Thread filter
                bool e = HttpCallContext.Current.Request.Browser.Tables;
            }
            catch (Exception)
            {
                if (_context != null)
                {
                    HttpCallContext.SetContext(_context);
                }
            }
        }

        /// <summary>
        /// Builds one query that joins operations with UI texts on TextID = PortalID, so rows
        /// without a matching text are left out. The result has ten columns: the seven operation
        /// columns, then Subject, Body and HtmlBody. A negative operationType drops the type
        /// filter, so -1 returns every type for the pair and 0 returns only mail rows.
        /// GetOperationsCollection indexes fieldNames by column position, so it relies on the
        /// reader filling that list.
        /// </summary>
        private static System.Collections.ArrayList getOperations(string functionID, string eventID, int operationType, IList<string> fieldNames)
        {
            string sql = string.Format("SELECT op.FunctionID, op.EventID, op.OperationType, op.AddressType, op.Address, op.TextID, op.Parameters, ui.[Text] as Subject, ui.[LongText] as Body, ui.[LongTextHTML] as HtmlBody FROM {0} op INNER JOIN {1} ui ON ui.PortalID = op.TextID WHERE op.FunctionID = {2} AND op.EventID = {3}", 
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_FuncEventOperations"), 
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_UITexts"), 
                SqlHelper.MakeSQLValue(functionID), 
                SqlHelper.MakeSQLValue(eventID));

            if(operationType >= 0) sql += " AND op.OperationType = " + SqlHelper.MakeSQLValue(operationType);

            System.Collections.ArrayList ret = null;
            // The connection helper is disposed when the using block ends, before the rows are
            // returned.
            using (SqlHelper sqlHlp = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                ret = sqlHlp.ExecSqlReaderToArrayList(sql, fieldNames);
            }
            return ret;
        }

        /// <summary>
        /// Returns null, not an empty array, when no rows match. It reads only the first seven
        /// columns by position. The unboxing casts for OperationType and AddressType require those
        /// values to be boxed int, otherwise they throw InvalidCastException. Text values that are
        /// not strings become null through "as string".
        /// </summary>
        public static IFunctionEventOperation[] GetOperations(string functionID, string eventID, int operationType)
        {
            IFunctionEventOperation[] ret = null;

            IList<string> columnNames = new List<string>();

            System.Collections.ArrayList foundEvents = getOperations(functionID, eventID, operationType, columnNames);

            if (foundEvents != null && foundEvents.Count > 0)
            {
                ret = new IFunctionEventOperation[foundEvents.Count];
                for (int i = 0; i < foundEvents.Count; i++)
                {
                    object[] eventProperties = foundEvents[i] as object[];
                    ret[i] = new FunctionEventOperation(
                        eventProperties[0] as string, 
                        eventProperties[1] as string, 
                        (int)eventProperties[2], 
                        (int)eventProperties[3], 
                        eventProperties[4] as string, 
                        eventProperties[5] as string, 
                        eventProperties[6] as string);
                }
            }
            return ret;
        }

        /// <summary>
        /// Unlike GetOperations, this returns an empty list rather than null when nothing matches.
        /// Each row becomes a NameValueCollection whose keys come from columnNames by position; for
        /// example, row value [2] is stored under columnNames[2], the OperationType column that
        /// handleEvents reads.
        /// </summary>
        public static IList<System.Collections.Specialized.NameValueCollection> GetOperationsCollection(string functionID, string eventID, int operationType)
        {
            IList<System.Collections.Specialized.NameValueCollection> ret = new List<System.Collections.Specialized.NameValueCollection>();
            System.Collections.Specialized.NameValueCollection evCol = null;

            IList<string> columnNames = new List<string>();

                System.Collections.ArrayList foundEvents = getOperations(functionID, eventID, operationType, columnNames);
            if (foundEvents != null && foundEvents.Count > 0)
            {
                for (int i = 0; i < foundEvents.Count; i++)
                {
                    object[] eventProperties = foundEvents[i] as object[];
                    evCol = new System.Collections.Specialized.NameValueCollection();

                    for (int j = 0; j < eventProperties.Length; j++)
                    {
                        evCol.Add(columnNames[j], eventProperties[j].ToString());
                    }                        

                    ret.Add(evCol);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the TextID of every operation row in reader order, keeping duplicates; an
        /// element that is not a string becomes null through "as string".
        /// </summary>
        public static IList<string> GetOperationsTextID()
        {
            string sql = string.Format("SELECT TextID FROM {0}",
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_FuncEventOperations"));

            System.Collections.ArrayList @select;
            using (SqlHelper sqlHlp = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                @select = sqlHlp.ExecSqlReaderToArrayList(sql);
            }

            System.Collections.Generic.List<string> ret = new System.Collections.Generic.List<string>(@select.Count);
            ret.AddRange(from object t in @select select t as string);
            return ret; 
        }
    }
}
