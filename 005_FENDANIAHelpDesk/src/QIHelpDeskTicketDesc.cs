using System;
using System.Collections;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskTicketDesc : EntityBase, IQIHelpDeskTicketDesc
	{
		///<summary>Gets the list of properties in this object.</summary>
		public static string[] EntityProperties {
			get {
				return new string[] {
                "InternalID",
                "TicketIC",
                "TicketU",
                "LoginIC",
                "LoginU",
                "UserName",
                "Date",
                "Direction",
                "IsFirst",
                "Description",
                "DescriptionHTML",
                "XMLTicketDescData",
                "ProcessStatus",
                "ErrorMessage",
                "SyncStartDate",
                "SyncEndDate",
                "SyncLastCallDate",
                "SyncRetryCount",
                "IsSystemCreated"};
			}
		}
		
		//Extended version of XMLTicketDescData property.
		private bool _xmlDataModified = false;
		private Hashtable _xmlData = null;
		private string[] _ignoreProps = new string[] {"lastupdate", "xmlticketdata", 
                                                      "processstatus", "errormessage", "syncstartdate", 
                                                      "syncenddate", "synclastcalldate", "syncretrycount"};
		private static string[] _syncProps = new string[] {"processstatus", "errormessage", "syncstartdate", 
                                                              "syncenddate", "synclastcalldate", "syncretrycount"};

		///<summary>The constructor.</summary>
		public QIHelpDeskTicketDesc() {
			initialize();
		}

		private void initialize() {
			propertiesList.Clear();
			propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
			propertiesList.AddRange(QIHelpDeskTicketDesc.EntityProperties);
		}
		
		///<summary>Gets the unique identification of this entity.</summary>
		override public Guid ObjectUID {
			get {
				return new Guid("{82DEB9BA-5536-4d2b-9EEE-82DB7FEE6DB7}");
			}
		}
		 
		///<summary>Gets or sets the value of the IC property.</summary>
		///<value>QIHelpDeskTicketDesc.IC property is of type long.</value>
		public long IC {
			get {
				return GetPropertyWithNoCheck<long>("IC");
			}
			set {
				SetPropertyWithNoCheck("IC", value);
			}
		}

		///<summary>Gets or sets the value of the U property.</summary>
		///<value>QIHelpDeskTicketDesc.U property is of type int.</value>
		public int U {
			get {
				return GetPropertyWithNoCheck<int>("U");
			}
			set {
				SetPropertyWithNoCheck("U", value);
			}
		}

		///<summary>Gets or sets the value of the LastUpdate property.</summary>
		///<value>QIHelpDeskTicketDesc.LastUpdate property is of type DateTime.</value>
		public DateTime LastUpdate {
			get {
				return GetPropertyWithNoCheck<DateTime>("LastUpdate");
			}
			set {
				SetPropertyWithNoCheck("LastUpdate", value);
			}
		}

		///<summary>Gets or sets the value of the TicketIC property.</summary>
		///<value>QIHelpDeskTicketDesc.TicketIC property is of type long.</value>
		public long TicketIC {
			get {
				return GetPropertyWithNoCheck<long>("TicketIC");
			}
			set {
				SetPropertyWithNoCheck("TicketIC", value);
			}
		}

		///<summary>Gets or sets the value of the TicketU property.</summary>
		///<value>QIHelpDeskTicketDesc.TicketU property is of type int.</value>
		public int TicketU {
			get {
				return GetPropertyWithNoCheck<int>("TicketU");
			}
			set {
				SetPropertyWithNoCheck("TicketU", value);
			}
		}

		///<summary>Gets or sets the value of the LoginIC property.</summary>
		///<value>QIHelpDeskTicketDesc.LoginIC property is of type long.</value>
		public long LoginIC {
			get {
				return GetPropertyWithNoCheck<long>("LoginIC");
			}
			set {
				SetPropertyWithNoCheck("LoginIC", value);
			}
		}

		///<summary>Gets or sets the value of the LoginU property.</summary>
		///<value>QIHelpDeskTicketDesc.LoginU property is of type int.</value>
		public int LoginU {
			get {
				return GetPropertyWithNoCheck<int>("LoginU");
			}
			set {
				SetPropertyWithNoCheck("LoginU", value);
			}
		}

		///<summary>Gets or sets the value of the UserName property.</summary>
		///<value>QIHelpDeskTicketDesc.UserName property is of type string.</value>
		public string UserName {
			get {
				return GetPropertyWithNoCheck<string>("UserName");
			}
			set {
				SetPropertyWithNoCheck("UserName", value);
			}
		}

		///<summary>Gets or sets the value of the Date property.</summary>
		///<value>QIHelpDeskTicketDesc.Date property is of type DateTime.</value>
		public DateTime Date {
			get {
				return GetPropertyWithNoCheck<DateTime>("Date");
			}
			set {
				SetPropertyWithNoCheck("Date", value);
			}
		}

		///<summary>Gets or sets the value of the Direction property.</summary>
		///<value>QIHelpDeskTicketDesc.Direction property is of type int.</value>
		public int Direction {
			get {
				return GetPropertyWithNoCheck<int>("Direction");
			}
			set {
				SetPropertyWithNoCheck("Direction", value);
			}
		}

		///<summary>Gets or sets the value of the IsFirst property.</summary>
		///<value>QIHelpDeskTicketDesc.IsFirst property is of type bool.</value>
		public bool IsFirst {
			get {
				return GetPropertyWithNoCheck<bool>("IsFirst");
			}
			set {
				SetPropertyWithNoCheck("IsFirst", value);
			}
		}

		///<summary>Gets or sets the value of the Description property.</summary>
		///<value>QIHelpDeskTicketDesc.Description property is of type string.</value>
		public string Description {
			get {
				return GetPropertyWithNoCheck<string>("Description");
			}
			set {
				SetPropertyWithNoCheck("Description", value);
			}
		}

		///<summary>Gets or sets the value of the DescriptionHTML property.</summary>
		///<value>QIHelpDeskTicketDesc.DescriptionHTML property is of type string.</value>
		public string DescriptionHTML {
			get {
				return GetPropertyWithNoCheck<string>("DescriptionHTML");
			}
			set {
				SetPropertyWithNoCheck("DescriptionHTML", value);
			}
		}

		///<summary>Gets or sets the value of the XMLTicketDescData property.</summary>
		///<value>QIHelpDeskTicketDesc.XMLTicketDescData property is of type string.</value>
		public string XMLTicketDescData {
			get {
				return GetPropertyWithNoCheck<string>("XMLTicketDescData");
			}
			set {
				SetPropertyWithNoCheck("XMLTicketDescData", value);
			}
		}

		///<summary>Gets or sets the value of the ProcessStatus property.</summary>
		///<value>QIHelpDeskTicketDesc.ProcessStatus property is of type int.</value>
		public int ProcessStatus {
			get {
				return GetPropertyWithNoCheck<int>("ProcessStatus");
			}
			set {
				SetPropertyWithNoCheck("ProcessStatus", value);
			}
		}

		///<summary>Gets or sets the value of the ErrorMessage property.</summary>
		///<value>QIHelpDeskTicketDesc.ErrorMessage property is of type string.</value>
		public string ErrorMessage {
			get {
				return GetPropertyWithNoCheck<string>("ErrorMessage");
			}
			set {
				SetPropertyWithNoCheck("ErrorMessage", value);
			}
		}

		///<summary>Gets or sets the value of the SyncStartDate property.</summary>
		///<value>QIHelpDeskTicketDesc.SyncStartDate property is of type DateTime.</value>
		public DateTime SyncStartDate {
			get {
				return GetPropertyWithNoCheck<DateTime>("SyncStartDate");
			}
			set {
				SetPropertyWithNoCheck("SyncStartDate", value);
			}
		}

		///<summary>Gets or sets the value of the SyncEndDate property.</summary>
		///<value>QIHelpDeskTicketDesc.SyncEndDate property is of type DateTime.</value>
		public DateTime SyncEndDate {
			get {
				return GetPropertyWithNoCheck<DateTime>("SyncEndDate");
			}
			set {
				SetPropertyWithNoCheck("SyncEndDate", value);
			}
		}

		///<summary>Gets or sets the value of the SyncLastCallDate property.</summary>
		///<value>QIHelpDeskTicketDesc.SyncLastCallDate property is of type DateTime.</value>
		public DateTime SyncLastCallDate {
			get {
				return GetPropertyWithNoCheck<DateTime>("SyncLastCallDate");
			}
			set {
				SetPropertyWithNoCheck("SyncLastCallDate", value);
			}
		}

		///<summary>Gets or sets the value of the SyncRetryCount property.</summary>
		///<value>QIHelpDeskTicketDesc.SyncRetryCount property is of type int.</value>
		public int SyncRetryCount {
			get {
				return GetPropertyWithNoCheck<int>("SyncRetryCount");
			}
			set {
				SetPropertyWithNoCheck("SyncRetryCount", value);
			}
		}

		///<summary>Gets or sets the value of the IsSystemCreated property.</summary>
		///<value>QIHelpDeskTicketDesc.IsSystemCreated property is of type bool.</value>
		public bool IsSystemCreated {
			get {
				return GetPropertyWithNoCheck<bool>("IsSystemCreated");
			}
			set {
				SetPropertyWithNoCheck("IsSystemCreated", value);
			}
		}

		///<summary>Provides late-bound setting of property value.</summary>
		///<param name="propertyName">Name of the property.</param>
		///<param name="value">Value of the property.</param>
		///<remarks>The value is converted to type Property.Type before storing.
		///Setting the property value causes this object's State to become NotReady or New (if this 
		///object is loaded from DB.</remarks>
		protected override void SetPropertyWithNoCheck(string propertyName, object value) {
            bool valueSet = false;

            if ((State & EntityState.SettingVirtualProps) == EntityState.SettingVirtualProps && value is string)
            {
                if ("Description".Equals(propertyName))
                {
                    value = (value as string).Replace('\u00A0', ' ');
                }
            }

			//Filter the known props
			if((State & EntityState.SettingVirtualProps) != EntityState.SettingVirtualProps 
				&& (State & EntityState.Initializing) != EntityState.Initializing
				&& Array.IndexOf(_syncProps, propertyName.ToLowerInvariant()) == -1)
			{
				if(!"XMLTicketDescData".Equals(propertyName)) //filter when setting individual props
				{
					// When the XML table takes the value, the base store is left untouched and
					// only change notifications go out, for the property and for
					// XMLTicketDescData, whose getter rebuilds the XML.
					if(setPropertyToXML(propertyName, value)) 
					{
						notifyPropertyChanged(propertyName);
						notifyPropertyChanged("XMLTicketDescData");
						//Reset Process status since extended props are not loaded on load.
						ProcessStatus = 0;
						SyncRetryCount = 0;
						valueSet = true; //We shouldn't retrigger the setting
					}
				}
			}

			//Discard extended props.
			if("XMLTicketDescData".Equals(propertyName)) 
			{
				// Assigning null or an empty string to XMLTicketDescData drops every pending
				// change held in the table. The value itself is still passed to the base store
				// below.
				if((value == null || (value as string) == string.Empty) && _xmlData != null)
				{
					_xmlData.Clear();
					_xmlDataModified = false;
					notifyPropertyChanged(propertyName);
				}
			}

			if(!valueSet) 
				base.SetPropertyWithNoCheck(propertyName, value);
		}

		/// <summary>When overridden in derived class, checks if a property has been modified.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>Return <b>true</b> if the property has been modified since this object was 
		/// created or the last value was accepted. Returns <b>false</b> if property value has not been changed.</returns>
		protected override bool isPropertyModified(string propertyName)
		{
			// A property counts as modified whenever the XML table holds it, even if it was since
			// set back to its original value.
			if(_xmlData != null && _xmlData.Contains(propertyName)) return true;
			return base.isPropertyModified(propertyName);
		}

		/// <summary>
		/// Returns true only when the table actually changed. False means the caller must store the
		/// value in the base store instead: during loading, for System.*, IC, U, ignored props, or
		/// when the value equals the one already held.
		/// </summary>
		private bool setPropertyToXML(string propertyName, object value)
		{
			if((State & EntityState.SettingVirtualProps) == EntityState.SettingVirtualProps || (State & EntityState.Initializing) == EntityState.Initializing) return false; //Avoid endless loop
			string pUpper = propertyName.ToLowerInvariant();
			// The name is lowercased for the list lookups, but the table itself is keyed by the
			// exact property name.
			if( propertyName.StartsWith("System.", StringComparison.InvariantCultureIgnoreCase) //Duplicated system prop
				|| "ic".Equals(pUpper) //IC prop need not be stored
				|| "u".Equals(pUpper)) //U prop need not be stored
				return false;
			if(Array.IndexOf(_ignoreProps, pUpper) > -1)	return false;
			// The table is filled lazily from the stored XML on first write, so earlier changes
			// are merged rather than overwritten.
			if(_xmlData == null)
			{
                string sXmlData = XMLTicketDescData;
                
				_xmlData = new Hashtable();
				if(!string.IsNullOrEmpty(sXmlData))
                    parseXMLTicketData(sXmlData);
			}
			if(value is DBNull) value = null; //Support for DBNull
			Object oldValue = _xmlData.ContainsKey(propertyName)?_xmlData[propertyName]:null;
			// Clearing a property that has no pending value is not a change.
			if (value == null && oldValue == null) return false;
			if (value == null) 
			{
				_xmlData.Remove(propertyName);
			} 
			else 
			{
                //We are storing all props in string. So while we are reparsing the XML (not loaded from DB) the currect
                //value is at least different in type.
                Type propertyType = GetPropertyType(propertyName, false);
                // The value is converted to the property type first, so a value parsed from XML
                // text compares equal to the same typed value. For example, "5" and 5 for an int
                // property count as no change.
                value = convertValue(value, propertyType);

				if(value.Equals(oldValue)) return false;

				// An equal value returns here before _xmlDataModified is set, so assigning the
				// same value twice sends only one notification.
				_xmlData[propertyName] = value;
			}
			_xmlDataModified = true;
			return true;
		}

		/// <summary>Provides late-bound reading of property value.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>Value of the property.</returns>
		/// <remarks>Returns null if propertyName is invalid.</remarks>
		protected override object GetPropertyWithNoCheck(string propertyName)
		{
			if( propertyName.StartsWith("system.", StringComparison.InvariantCultureIgnoreCase)) //Duplicated with system
			{
				return base.GetPropertyWithNoCheck(propertyName);
			}
			if(!"XMLTicketDescData".Equals(propertyName)) 
			{
				// Values are served from the XML table only once the entity is loaded or while it
				// is NotReady. Sync properties are always read from the base store.
				if(((State & EntityState.NotLoaded) != EntityState.NotLoaded || (State & EntityState.NotReady) == EntityState.NotReady)
					&& Array.IndexOf(_syncProps, propertyName.ToLowerInvariant()) == -1)
				{
					object value;
					if(getPropertyFromXML(propertyName, out value)) return EscapeStringValue(propertyName, value);
				}
			} 
			else 
			{
				// The XML is rebuilt only after a change. Otherwise the stored string is returned
				// unchanged, so reading it leaves the text as it was.
				if(_xmlData != null && _xmlDataModified)
				{
					return buildXMLTicketData(_xmlData);
				}
			}
			return EscapeStringValue(propertyName, base.GetPropertyWithNoCheck(propertyName));
		}

        private object EscapeStringValue(string propertyName, object value)
        {
            return value;
        }

        /// <summary>
        /// Returns null when no property qualifies, so an entry with no changes stores no XML.
        /// </summary>
        private string buildXMLTicketData(Hashtable xmlTicketData)
		{
			bool hasProps = false; //Keep track of any extended prop have been added to XML string
			using (System.IO.StringWriter stringWriter = new System.IO.StringWriter()) 
			{
				using (System.Xml.XmlTextWriter xmlwriter = new System.Xml.XmlTextWriter(stringWriter))
				{
					xmlwriter.WriteStartDocument();
					xmlwriter.WriteStartElement("TicketDesc");
					//Adding the VERY IMPORTANT attribute
					xmlwriter.WriteAttributeString("LastPortalUpdate", DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss"));

					//Loop through each property in the property list. Compare propertyValue to OrginalValue and save the value and status if it has changed.
					for(int i=0; i < this.propertiesList.Count; i++) 
					{
						string curProp = propertiesList[i];
						bool isInTable = xmlTicketData.ContainsKey(curProp);
						// Properties outside the table are written only if the base store reports
						// them as modified. XMLTicketDescData is never nested inside itself.
						if(!isInTable && ("XMLTicketDescData".Equals(curProp) || !IsPropertyModified(curProp))) continue; //Skip props that hasn't modified.
						if(Array.IndexOf(_ignoreProps, curProp.ToLowerInvariant()) > -1) continue;
						//Save always (if local changed or from XMLTicketData)
						//Get the new value
						//new value and modified state
						object ticketValue = null;
						if(isInTable)
						{
							ticketValue = xmlTicketData[curProp];
						} 
						else if(!IsPropertyEmpty(curProp))
						{ //Only need to store now
							ticketValue = GetPropertyWithNoCheck(curProp);
						}
						object orgValue = base.GetPropertyWithNoCheck(curProp);

						//Don't save the props that are differ to DB, if the ticket is not new.
						if(U > 0
							&& orgValue != null && !(orgValue is DBNull)
							&& orgValue.Equals(ticketValue)) continue;

						//Convert special types
						if(ticketValue is bool) ticketValue = (bool)ticketValue?"1":"0";
						if(ticketValue is DateTime) ticketValue = ((DateTime)ticketValue).ToString("yyyy-MM-dd HH:mm:ss");

						hasProps = true;
						xmlwriter.WriteStartElement(curProp);
						// These are reference comparisons on boxed or converted objects, so they
						// are nearly always unequal. In practice OriginalValue is written whenever
						// a database value exists.
						if(orgValue != null && !(orgValue is DBNull) && orgValue != ticketValue)
						{
							object org = orgValue;
							//Convert special types
							if(org is bool) org = (bool)org?"1":"0";
							if(org is DateTime) org = ((DateTime)org).ToString("yyyy-MM-dd HH:mm:ss");
							if(org != ticketValue) 
								xmlwriter.WriteAttributeString("OriginalValue", org.ToString());
						}
						if (ticketValue != null) 
							xmlwriter.WriteString(ticketValue.ToString());
						else
							xmlwriter.WriteAttributeString("IsNull", "1");
						xmlwriter.WriteEndElement();
					}
					xmlwriter.WriteEndElement();
					xmlwriter.WriteEndDocument();
				} 
				// The return follows the end of the using block so the writer is flushed into
				// stringWriter before it is read.
				if(!hasProps) return null;
                return stringWriter.ToString();
			}
		}

		private bool getPropertyFromXML(string propertyName, out object value)
		{
			value = null;
			if(_xmlData == null)
			{
                string xml = XMLTicketDescData;
				if(string.IsNullOrEmpty(xml)) return false;

				_xmlData = new Hashtable();
                parseXMLTicketData(xml);
			}
			if(!_xmlData.Contains(propertyName)) return false;
            //Convert to local type (we stored in string)
            Type propertyType = GetPropertyType(propertyName, false);
            // Table values may be strings from parsed XML, so they are converted on every read.
            value = convertValue(_xmlData[propertyName], propertyType);
            return true;
		}

		private void parseXMLTicketData(string xmlTicketData)
		{
			//Keep a copy of the ticket IC and U
			long ticketIC = TicketIC;
			int ticketU = TicketU;

			System.IO.StringReader stringReader = new System.IO.StringReader(xmlTicketData);

			using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stringReader))
			{
				// A null resolver keeps external entities and DTD references from being fetched.
				reader.XmlResolver = null;
				reader.Read();

				reader.ReadToFollowing("TicketDesc");
				// The root attribute goes to a System.* property. That prefix skips the XML table
				// and stores the value in the base store.
				SetPropertyWithNoCheck("System.LastPortalUpdate", reader.GetAttribute("LastPortalUpdate"));
				reader.Read(); //Move caret off the root element, so that the loop will start directly into props. 

				while(!reader.EOF) 
				{ 
					// Only elements whose names are in propertiesList are imported. Unknown
					// elements are skipped.
					if(reader.NodeType == System.Xml.XmlNodeType.Element 
						&& propertiesList.IndexOf(reader.Name) > -1) 
					{
						//Convert values to correct types... when used.

						//In case the value contains a white space which is removed by the reader, we need to return an empty string.
						if(reader.IsEmptyElement 
							&& reader.GetAttribute("IsNull") == "1") _xmlData[reader.Name] = null;
						else _xmlData[reader.Name] = reader.ReadString();
						_xmlDataModified = true;
					}

					reader.Read(); 
				} 
			} 

			//If ticket is previously saved and is new now, then we store the original ticket U.
			int newTicketU = TicketU; //Will have a value if a ticket object is available.
			// If the entry previously belonged to a saved ticket (U > 0) but now has TicketU 0,
			// the original ticket keys are written into the table so they go out with the next
			// sync.
			if(ticketU > 0 && newTicketU == 0)
			{
				_xmlData["TicketIC"] = ticketIC;
				_xmlData["TicketU"] = ticketU;
			}
		}

		/// <summary>When overridden in derived class, checks if a property is dirty and should be persisted.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>Return <b>true</b> if the property is dirty and should be persisted. Returns <b>false</b> if property should
		/// not be persisted, e.g. OutKeys property in a read-write entity object that are not persisted in the database..</returns>
		protected override bool isPropertyPersistable(string propertyName)
		{
            // #958638	System.HelpDeskTicketDesc.IsSystemCreated is not saving
            // By design, IsSystemCreated is not saved to db since there is no corresponding column in db.
            // Views only select the columns in the table.
            // This IsSystemCreated is kinda of temporary property.
            if ("IsSystemCreated".Equals(propertyName)) return false; //This is a temporary property. There should be no corresponding column saved in DB.
            return base.isPropertyPersistable(propertyName);
		}

        #region Equals and Clone
        /// <summary>Compares this object to an instance of the entity class.</summary>
        /// <param name="entity">An object to compare to this instance.</param>
        /// <returns><b>true</b> if the value of the entity parameter equals the value of this instance; 
        /// otherwise, <b>false</b>.</returns>
        public override bool Equals(IEntity entity)
        {
            IQIHelpDeskTicketDesc ticketDesc = entity as IQIHelpDeskTicketDesc;
            if(ticketDesc == null) return false;
            // Identity is the IC and U pair only. Two new entries that both have zero keys compare
            // equal.
            return Equals(ticketDesc.IC, ticketDesc.U);
        }

        /// <summary>Compares this object to an instance of the entity class.</summary>
        /// <param name="ticketDesc">An object to compare to this instance.</param>
        /// <returns><b>true</b> if the value of the entity parameter equals the value of this instance; 
        /// otherwise, <b>false</b>.</returns>
        public bool Equals(IQIHelpDeskTicketDesc ticketDesc)
        {
            if(ticketDesc == null) return false;
            return Equals(ticketDesc.IC, ticketDesc.U);
        }

        /// <summary>Determines whether this object is equal to another instance of the entity.</summary>
        /// <param name="ic">IQIHelpDeskTicketDesc IC number.</param>
        /// <param name="u">IQIHelpDeskTicketDesc U number.</param>
        /// <returns><b>true</b> if the current object is equal to the other specified object; otherwise, <b>false</b>.</returns>
        public bool Equals(long ic, int u)
        {
            return (IC.Equals(ic) && U.Equals(u));
        }

        /// <summary>Deep copies the contents of this instance to another.</summary>
        /// <returns>A copy of this instance.</returns>
        public override object Clone()
        {
            QIHelpDeskTicketDesc ticketDesc = new QIHelpDeskTicketDesc();

            //Copies all the props in the Properties
            CloneTo(ticketDesc);

            //Copies all props, also copy flags
            ticketDesc._xmlDataModified = _xmlDataModified;
            if(_xmlData != null)
            {
                ticketDesc._xmlData = _xmlData.Clone() as Hashtable;
            }

            return ticketDesc;
        }
        #endregion
    }

	public class QIHelpDeskAttachmentRelationsSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskAttachmentRelations> 
	{
		//Specifies the DB table name on which the SQL query does SELECT, UPDATE, INSERT, etc.
		private readonly string _sqlTableName = "HelpDeskAttachmentRelations";
		
		/// <summary>Constructor.</summary>
		public QIHelpDeskAttachmentRelationsSQLFactory() 
		{ 
			initialize();
		} 

		/// <summary>Constructor.</summary>
		/// <param name="connection">The Connection object.</param>
		public QIHelpDeskAttachmentRelationsSQLFactory(System.Data.SqlClient.SqlConnection connection) : base(connection) 
		{ 
			initialize();
		} 
	
		/// <summary>Constructor.</summary>
		/// <param name="connectionString">The database connection string.</param>
		public QIHelpDeskAttachmentRelationsSQLFactory(string connectionString) : base(connectionString) 
		{ 
			initialize();
		}
	
		private void initialize() 
		{
			base.initialize(_sqlTableName, QIHelpDeskAttachmentRelations.EntityProperties);
			// Relation rows are only ever inserted. Existing rows are checked before saving so a
			// relation is never inserted twice.
			insertOnly = true; 
			checkForExistenceOnSave = true; //Because the key is inherited from the base, the 'SaveBeforeRelate' function doesn't work as expected. 
				//Records are saved before the Entity instances are saved. So the EntityState is set to New. 
			identityColumnName = "TicketDescIC, TicketDescU, AttachmentIC, AttachmentU";
			pagingSupported = false;
		} 
	}
}
