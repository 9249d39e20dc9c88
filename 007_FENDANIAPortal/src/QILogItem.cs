/*
 * Represents one log entry as a persistable entity whose values live in the base property bag,
 * under the names listed in EntityProperties. The Create overloads fill a new item through the
 * private create method. The CreateAndSave overloads do the same and then save through
 * EntityHelper, ignoring any save exception and still returning the item. Internal items are
 * marked by ProcessStatus -1 and others by 0. FunctionName is cut to 30 characters, and CustomData
 * is held but excluded from persistence.
 */
using System;
using System.Collections.Generic;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;

namespace FENDANIA.Portal
{
	public class QILogItem : EntityBase, IQILogItem
	{
		#region properties

		/// <summary>
		/// The list backing this property is declared at the end of the class.
		/// </summary>
		public static string[] EntityProperties => _entityProperties;

		#endregion

		#region variables
	
		/// <summary>
		/// These values are returned by the ObjectUID and version overrides: version 1.0 and a
		/// fixed type identifier.
		/// </summary>
		private readonly Guid _objectUID = new Guid("{2C205D40-ED18-4590-97D9-9DC17FAF37B7}");
		private readonly ushort _objectMajorVersion = 1;
		private readonly ushort _objectMinorVersion = 0;

		#endregion

        #region constructors

        public QILogItem() : base()
		{
            initialize();
        }

        #endregion

        #region private functions

        private void initialize()
        {            
            // Adds every name in EntityProperties to the base propertiesList, which the property
            // accessors below read and write by name.
            propertiesList.AddRange(EntityProperties);
        }

        #endregion

        #region static functions

        public static QILogItem CreateAndSave(ILogItem item)
        {
            // An IQILogItem goes through the overload that keeps its internal flag. Any other
            // ILogItem is saved as non-internal.
            if (item is IQILogItem)
                return CreateAndSave(item as IQILogItem);
            else
                return CreateAndSave(item.LogType, item.Login, item.SessionID, item.FunctionName, item.CorrelationID, item.MessageText, item.StackTrace);
        }

        public static QILogItem CreateAndSave(IQILogItem item)
        {
            // create stores an internal item as ProcessStatus -1, so -1 maps back to
            // isInternalItem true. Status 0, or any other value, gives false.
            return CreateAndSave(item.LogType, item.Login, item.SessionID, item.FunctionName, item.CorrelationID, item.MessageText, item.StackTrace, item.ProcessStatus == -1);
        }

        public static QILogItem CreateAndSave(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
        {
            return CreateAndSave(type, login, sessionID, functionName, correlationID, message, stackTrace, false);
        }

        public static QILogItem CreateAndSave(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, IDictionary<string, object> customData)
        {
            return CreateAndSave(type, login, sessionID, functionName, correlationID, message, stackTrace, false, customData);
        }

        public static QILogItem CreateAndSave(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, bool isInternalItem)
        {
            return CreateAndSave(type, login, sessionID, functionName, correlationID, message, stackTrace, isInternalItem, null);
        }

        public static QILogItem CreateAndSave(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, bool isInternalItem, IDictionary<string, object> customData)
        {
            QILogItem item = new QILogItem();
            item.create(type, login, sessionID, functionName, correlationID, message, stackTrace, isInternalItem, customData);
            
            // A failed save is swallowed. The caller gets the item either way, with no sign of
            // whether it was stored.
            try
            {
                EntityHelper.SaveEntity(item);
            }
            catch (Exception)
            {
            }

            return item;
        }

        public static QILogItem Create(ILogItem item)
        {
            // This calls the non-internal CreateAndSave overload, so the item is also saved and
            // gets ProcessStatus 0.
            return CreateAndSave(item.LogType, item.Login, item.SessionID, item.FunctionName, item.CorrelationID, item.MessageText, item.StackTrace);            
        }

        /// <summary>
        /// This overload takes stackTrace third and sessionID last, unlike the others, and passes
        /// them on in the usual order.
        /// </summary>
        public static QILogItem Create(LogItemTypes type, string login, string stackTrace, string functionName, string correlationID, string message, string sessionID)
        {
            return Create(type, login, sessionID, functionName, correlationID, message, stackTrace, null);
        }

        public static QILogItem Create(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, IDictionary<string, object> customData)
        {
            return Create(type, login, sessionID, functionName, correlationID, message, stackTrace, false, customData);
        }

        public static QILogItem Create(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, bool isInternalItem)
        {
            return Create(type, login, sessionID, functionName, correlationID, message, stackTrace, isInternalItem, null);
        }

        public static QILogItem Create(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, bool isInternalItem, IDictionary<string, object> customData)
        {
            QILogItem item = new QILogItem();
            item.create(type, login, sessionID, functionName, correlationID, message, stackTrace, isInternalItem, customData);
            return item;
        }

        /// <summary>
        /// Any exception from the save is swallowed here as well.
        /// </summary>
        public static void Save(IQILogItem item)
        {
            try
            {
                EntityHelper.SaveEntity(item);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region private functions

        private void create(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace, bool isInternalItem, IDictionary<string, object> customData)
		{
            // Only null becomes "eShop". An empty string is kept as it is.
            if (functionName == null)
                functionName = "eShop";

			SetPropertyWithNoCheck("LogType", type);
			// Date is taken from local time at creation, and SentDate later reads this same stored
			// value.
			SetPropertyWithNoCheck("Date", DateTime.Now);
			SetPropertyWithNoCheck("FunctionName", functionName);
			SetPropertyWithNoCheck("CorrelationID", correlationID);
			SetPropertyWithNoCheck("MessageText", message);
			SetPropertyWithNoCheck("StackTrace", stackTrace);
			SetPropertyWithNoCheck("CustomData", customData);
			// -1 marks an internal item, which the IQILogItem overload of CreateAndSave reads
			// back.
			SetPropertyWithNoCheck("ProcessStatus", isInternalItem ? -1 : 0);
            SetPropertyWithNoCheck("Login", login);
            SetPropertyWithNoCheck("SessionID", sessionID);
        }

        #endregion

        #region properties

        public override Guid ObjectUID => _objectUID;

        public override ushort ObjectMajorVersion => _objectMajorVersion;

        public override ushort ObjectMinorVersion => _objectMinorVersion;

		#endregion

		#region IQILogItem

		/// <summary>
		/// This is a plain auto-property outside the property bag, and its name is not in
		/// EntityProperties.
		/// </summary>
		public bool AllwaysWriteToLog { get; set; }

		public DateTime Date
		{
			get { return GetPropertyWithNoCheck<DateTime>("Date"); }
			set { SetPropertyWithNoCheck("Date", value); }
		}

		public LogItemTypes LogType
		{
			get { return (LogItemTypes)GetPropertyWithNoCheck<int>("LogType"); }
			set { SetPropertyWithNoCheck("LogType", value); }
		}

		public string FunctionName
		{
			get { return GetPropertyWithNoCheck<string>("FunctionName"); }
			set { SetPropertyWithNoCheck("FunctionName", value); }
		}
        
		public string CorrelationID
		{
			get { return GetPropertyWithNoCheck<string>("CorrelationID"); }
			set { SetPropertyWithNoCheck("CorrelationID", value); }
		}

		public string MessageText
		{
			get { return GetPropertyWithNoCheck<string>("MessageText"); }
			set { SetPropertyWithNoCheck("MessageText", value); }
		}

		public string StackTrace
		{
			get { return GetPropertyWithNoCheck<string>("StackTrace"); }
			set { SetPropertyWithNoCheck("StackTrace", value); }
		}

        /// <summary>
        /// CustomData, ProcessStatus and ErrorMessage have no setters here. The first two are set
        /// only by create, and ErrorMessage is not set anywhere in this class.
        /// </summary>
        public IDictionary<string, object> CustomData => GetPropertyWithNoCheck<IDictionary<string, object>>("CustomData");

        public int ProcessStatus => GetPropertyWithNoCheck<int>("ProcessStatus");

        /// <summary>
        /// SentDate has no value of its own; it reads the "Date" entry, the same one the Date
        /// property uses.
        /// </summary>
        public DateTime SentDate => GetPropertyWithNoCheck<DateTime>("Date");

        public string ErrorMessage => GetPropertyWithNoCheck<string>("ErrorMessage");

        public string Login
		{
			get { return GetPropertyWithNoCheck<string>("Login"); }
			set { SetPropertyWithNoCheck("Login", value); }
		}

        public string SessionID
        {
            get { return GetPropertyWithNoCheck<string>("SessionID"); }
            set { SetPropertyWithNoCheck("SessionID", value); }
        }

        #endregion

        #region protected functions

        /// <summary>
        /// Both create and the FunctionName setter route through here. For example, a 45-character
        /// name keeps its first 30 characters, while null or names of up to 30 characters pass
        /// unchanged.
        /// </summary>
        protected override void SetPropertyWithNoCheck(string propertyName, object value)
		{
			if ("FunctionName".Equals(propertyName))
			{
				string sValue = value as string;

				if (!string.IsNullOrEmpty(sValue) && sValue.Length > 30)
					value = sValue.Substring(0, 30);
			}

			base.SetPropertyWithNoCheck(propertyName, value);
		}

        protected override bool isPropertyPersistable(string propertyName)
        {
            // CustomData is excluded from persistence, and every other name is decided by the base
            // class.
            if ("CustomData".Equals(propertyName))
                return false;
            else
                return base.isPropertyPersistable(propertyName);
        }

        #endregion

        #region IEntity

        /// <summary>
        /// This overload reports no log item as equal to any entity.
        /// </summary>
        public override bool Equals(IEntity entity)
		{
			return false;
		}

		public override object Clone()
		{
			// The new item's constructor has already registered the property names before CloneTo
			// copies the values into it.
			QILogItem clone = new QILogItem();
			CloneTo(clone);
			return clone;
		}

		#endregion

		#region static

		/// <summary>
		/// SyncStartDate, SyncEndDate and SyncLastCallDate are registered here, but this class has
		/// no accessors for them.
		/// </summary>
		private static readonly string[] _entityProperties = new[] { "InternalID", "Date", "LogType", "FunctionName", "CorrelationID", "MessageText", "StackTrace", "Login", "SessionID", "CustomData", "ProcessStatus", "SentDate", "ErrorMessage", "SyncStartDate", "SyncEndDate", "SyncLastCallDate" };

		#endregion
	}
}
