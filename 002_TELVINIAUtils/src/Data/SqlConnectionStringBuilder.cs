/*
 * Parses, edits and rebuilds SQL Server connection strings as a set of known properties. Parse
 * splits on ';', resolves each name through the alias table or a match against csNames, and stores
 * the value under the KnownProperties member name. ToString writes the values back under their
 * keywords, quoting any that contain spaces, semicolons or quotes. Keywords not recognized are
 * dropped.
 */
using System;
using System.Text;
using System.Collections;

namespace TELVINIA.Utils.Data
{
	public class SqlConnectionStringBuilder
	{
		#region KnownProperties
		public enum KnownProperties
		{
			ApplicationName,
			AsynchronousProcessing,
			AttachDBFilename,
			ConnectionReset,
			ConnectionTimeout,
			CurrentLanguage,
			DataSource,
			Encrypt,
			Enlist,
			FailoverPartner,
			InitialCatalog,
			IntegratedSecurity,
			LoadBalanceTimeout,
			MaxPoolSize,
			MinPoolSize,
			MultipleActiveResultSets,
			NetworkLibrary,
			PacketSize,
			Password,
			PersistSecurityInfo,
			Pooling,
			Replication,
			UserID,
			WorkstationID,
		}

		/// <summary>
		/// This array runs parallel to the declaration order of KnownProperties, because Parse maps
		/// csNames[k] to Enum.GetNames()[k]; a new enum member needs its keyword at the same
		/// position.
		/// </summary>
		private static readonly string[] csNames={
											 "Application Name",
											 "",
											 "AttachDBFilename",
											 "Connection Reset",
											 "Connection Timeout",
											 "Current Language",
											 "Data Source",
											 "Encrypt",
											 "Enlist",
											 "",
											 "Initial Catalog",
											 "Integrated Security",
											 "",
											 "Max Pool Size",
											 "Min Pool Size",
											 "",
											 "Network Library",
											 "Packet Size",
											 "Password",
											 "Persist Security Info",
											 "Pooling",
											 "Replication",
											 "User ID",
											 "Workstation ID"
										 };

		/// <summary>
		/// Alias names compare case-insensitively; the values are KnownProperties member names, not
		/// keywords.
		/// </summary>
		private static Hashtable _aliases;

		static SqlConnectionStringBuilder()
		{
			_aliases=new Hashtable(StringComparer.InvariantCultureIgnoreCase);
			_aliases.Add("extended properties","AttachDBFilename");
			_aliases.Add("Initial File Name","AttachDBFilename");
			_aliases.Add("Connect Timeout","ConnectionTimeout");
			_aliases.Add("Server","DataSource");
			_aliases.Add("Address","DataSource");
			_aliases.Add("Addr","DataSource");
			_aliases.Add("Network Address","DataSource");
			_aliases.Add("Database","InitialCatalog");
			_aliases.Add("Trusted_Connection","IntegratedSecurity");
			_aliases.Add("Net","NetworkLibrary");
			_aliases.Add("Pwd","Password");

		}
		#endregion

		#region Events
		public event System.EventHandler PropertyChanged;
		#endregion

		#region Private
		private Hashtable _values;
		#endregion

		#region Constructor
		public SqlConnectionStringBuilder()
		{
			_values=new Hashtable();
		}

		public SqlConnectionStringBuilder(string connectionString):this()
		{
			Parse(connectionString);
		}
		#endregion

		#region Methods
		public void Parse(string connectionString)
		{
			string[] values=Tools.SplitEx(connectionString,';');
			string[] names=Enum.GetNames(typeof(KnownProperties));
			for(int i=0;i<values.Length;i++)
			{
				string propertyNameValue=values[i];

				if(Tools.IsEmptyString(propertyNameValue))
					continue;

				// Segments without '=' are ignored, and only the first '=' splits, so a value may
				// itself contain '='.
				int pos=propertyNameValue.IndexOf('=');
				if(pos>-1)
				{
					string pname=propertyNameValue.Substring(0,pos).Trim();
					string pval=propertyNameValue.Substring(pos+1).Trim();

					//Try to get alias representation
					string knownProperty=_aliases[pname] as string;

					if(knownProperty!=null)
					{
						setProperty(knownProperty,pval);
					}
					else
					{
						//Search for propertyName in enumeration
						for(int k=0;k<csNames.Length;k++)
						{
							if(Tools.IsSameStr(csNames[k],pname,true))
							{
								setProperty(names[k],pval);
								break;
							}
						}
					}
				}
			}
		}

		public string ConnectionString
		{
			get{return ToString();}
		}

		/// <summary>
		/// Output order follows Hashtable enumeration, not parse order.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb=new StringBuilder();
			string[] names=Enum.GetNames(typeof(KnownProperties));
			foreach(DictionaryEntry entry in _values)
			{
				int knownPropertyIndex=Array.IndexOf(names,entry.Key as string);
				// Single quotes are doubled before the check, so any value containing a quote is
				// always wrapped; O'Neil becomes 'O''Neil'.
				string ss=(entry.Value as string).Replace("'","''");

				if(ss.IndexOfAny(new char[] {' ',';','\''})>-1)
					sb.AppendFormat("{0}='{1}';",csNames[knownPropertyIndex],ss);
				else
					sb.AppendFormat("{0}={1};",csNames[knownPropertyIndex],ss);
			}
			return sb.ToString();
		}

		public string this[KnownProperties property]
		{
			get{return GetProperty(property);}
			set{SetProperty(property,value);}
		}

		/// <summary>
		/// One matching pair of outer quotes is stripped first; an empty result removes the
		/// property, so setting "" clears it.
		/// </summary>
		private void setProperty(string propertyName,string value)
		{
			value=removeOuterQuotes(value);

			//If new value null or empty string remove propertyname value
			if(Tools.IsEmptyString(value))
				_values.Remove(propertyName);
			else
				//Add a the end of _propertyNames collection if does not exist, overwrite value if already exists
				_values[propertyName]=value;
		}

		public void SetProperty(KnownProperties property,string value)
		{			
			// The old value is read before the write, so PropertyChanged fires only when the
			// stored text differs.
			string currentPropertyValue=this[property];

			setProperty(property.ToString(),value);

			//Raise event
			if(PropertyChanged!=null)
			{
				if(value!=currentPropertyValue)
					PropertyChanged(this,EventArgs.Empty);
			}
		}

		private string removeOuterQuotes(string value)
		{
			if((value.StartsWith("'") && value.EndsWith("'")) ||
				(value.StartsWith("\"") && value.EndsWith("\"")))
				return value.Substring(1,value.Length-2);
			else
				return value;
		}

		public string GetProperty(KnownProperties property)
		{
			object val=_values[property.ToString()];

			return (val==null)?string.Empty:val.ToString();
		}

		public bool TestConnection(int timeout)
		{
			Exception ex;
			return TestConnection(timeout,out ex);
		}

		/// <summary>
		/// Temporarily sets Connection Timeout to the given value, tests with the resulting string,
		/// then writes back the old value; an empty old value removes the property again.
		/// </summary>
		public bool TestConnection(int timeout,out Exception exception)
		{
			string oldTimeoutValue=GetProperty(KnownProperties.ConnectionTimeout);

			setProperty(SqlConnectionStringBuilder.KnownProperties.ConnectionTimeout.ToString(),timeout.ToString());
			bool testSuccess=SqlHelper.TestConnection(this.ToString(),out exception);

			setProperty(SqlConnectionStringBuilder.KnownProperties.ConnectionTimeout.ToString(),oldTimeoutValue);

			return testSuccess;
		}
		#endregion
	}
}
