using System;
using System.Configuration;
using System.Xml;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Specialized;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Xml;


namespace TELVINIA.Utils.Data
{
	public abstract class DataProviderBase : IDataProvider, IConfigurable
	{
		protected NameValueCollection _settings;

		#region sqlStatement
		protected class sqlStatement 
		{
			public sqlStatement(XmlElement definition)
			{
				_name = definition.GetAttribute("Name");
				_commandType = definition.GetAttribute("Type");
				_useTransaction = Tools.StringToBool(definition.GetAttribute("Transaction"));
				_selectSqlStatement = definition.GetAttribute("Select");

				// A definition without a Sql child leaves the command null, and any Parameter
				// child then fails at the Add below.
				if (definition["Sql"] != null)
					_sqlCommand = new SqlCommand(definition["Sql"].InnerText);
				
				_langParam = definition.GetAttribute("LanguageParameter");
				// The stored name carries the "@" prefix so FillParameters can index
				// cmd.Parameters by it directly.
				if (_langParam != "") _langParam = "@" + _langParam;
				
				_description = definition.GetAttribute("Description");
				if (_description == String.Empty) 
				{
					XmlNode descrNode = definition["Description"];
					if (descrNode != null) _description = descrNode.InnerText;
				}
					
                XmlNodeList parameters = XPathCache.SelectNodes(definition, "./Parameter");
                foreach (XmlElement parameter in parameters)
                {
                    // Type is parsed case-insensitively against SqlDbType names; an unknown or
                    // missing name throws and aborts loading of the whole provider.
                    SqlParameter param = new SqlParameter("@" + parameter.GetAttribute("Name"), 
								(SqlDbType)Enum.Parse(typeof(SqlDbType), 
								parameter.GetAttribute("Type"), 
								true));
                    string size = parameter.GetAttribute("Size");
                    string direction  = parameter.GetAttribute("Direction");
                    string sourceColumn  = parameter.GetAttribute("SourceColumn");
                    
					if (size != "") param.Size = Int32.Parse(size);
					if (direction != "") param.Direction = (ParameterDirection)Enum.Parse(typeof(ParameterDirection), direction, true);
					if (sourceColumn != "") param.SourceColumn = sourceColumn;

					_sqlCommand.Parameters.Add(param);
                }                
			}

			public sqlStatement(string name, SqlCommand command, string languageParameter, string commandType,
									string description, bool useTransaction)
			{
				_name = name;
				_sqlCommand = command;
				_langParam = languageParameter;
				_commandType = commandType;
				_description = description;
				_useTransaction = useTransaction;
			}

			public string Name
			{
				get { return _name; }
			}

			public SqlCommand SqlCommand
			{
				get 
				{ 
                    // Hands out a clone so each caller fills its own parameter values; the stored
                    // command stays an unfilled template shared by every call.
                    return ((ICloneable)_sqlCommand).Clone() as SqlCommand;
				}
			}

			public string LanguageParameter
			{
				get { return _langParam; }
			}

			public string CommandType 
			{
				get { return _commandType; }
			}

			public string Description 
			{
				get { return _description; }
			}

			public bool UseTransaction 
			{
				get { return _useTransaction; }
			}

			public string SelectSqlStatement 
			{
				get { return _selectSqlStatement; }
			}

			private string _langParam;
			private string _commandType;
			private string _name = "";
			private SqlCommand _sqlCommand = null;
			private string _description = "";
			private bool _useTransaction = false;
			private string _selectSqlStatement = null;
		}

		#endregion

		#region c'tors

		public DataProviderBase()
		{
			_sqlStatements = new Hashtable();
			_sqlCommands = new ArrayList();
			_settings = new NameValueCollection();
		}

		
		public DataProviderBase(string fileName) : this()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			// ProviderName is read here, during base construction, so a subclass override must not
			// depend on its own constructor having run. The default null gives a Name of '' in the
			// path, which selects only Command nodes whose Provider has an empty Name.
			XmlNodeList commands = XPathCache.SelectNodes(doc, string.Format("//Provider[@Name='{0}']/Command", ProviderName));
			parseCommands(commands);
		}

		public DataProviderBase(XmlDocument commandsDocument) : this()
		{
			XmlNodeList commands = XPathCache.SelectNodes(commandsDocument, string.Format("//Provider[@Name='{0}']/Command", ProviderName));
			parseCommands(commands);

		}

		private void parseCommands(XmlNodeList commands)
		{
			foreach (XmlElement command in commands)
			{
				sqlStatement stmt = new sqlStatement(command);
				_sqlCommands.Add(stmt.Name);
				// Hashtable.Add throws on a duplicate name, but the name list was already appended
				// one line earlier, so after that exception the list shows a command the table
				// lacks.
				_sqlStatements.Add(stmt.Name, stmt);
			}
		}

		#endregion

		#region Public members
		protected virtual string[] StaticCommands
		{
			get { return new string[]{}; }
		}

		protected virtual string[] SqlCommands
		{
			get { return _sqlCommands.ToArray(typeof(string)) as string[];}
		}

		protected void AddSqlCommand(XmlElement definition)
		{
			sqlStatement stmt = new sqlStatement(definition);
			// Here the table is added first, so a duplicate name throws before the list changes.
			_sqlStatements.Add(stmt.Name, stmt);
			_sqlCommands.Add(stmt.Name);
		}

		protected void AddSqlCommand(string name, SqlCommand command, string languageParameter, string commandType)
		{
			AddSqlCommand(name, command, languageParameter, commandType, String.Empty, false);
		}

		protected void AddSqlCommand(string name, SqlCommand command, string languageParameter, string commandType,
									string description, bool useTransaction)
		{
			_sqlStatements.Add(name, new sqlStatement(name, command, languageParameter, commandType, description, useTransaction));
			_sqlCommands.Add(name);
		}

		/// <summary>
		/// If you override this method you must return string array of all supported commnands.
		/// </summary>
		/// <returns> String array of commands or null.</returns>
		public virtual string[] GetCommands()
		{
			string[] staticCommands = SqlCommands;
			// SqlCommands come first, then StaticCommands; a name present in both is listed twice.
			string[] result = new string[staticCommands.Length + StaticCommands.Length];
			staticCommands.CopyTo(result, 0);
			StaticCommands.CopyTo(result, staticCommands.Length);
			return result;
		}

		/// <summary>
		/// You may override this method to provide description for inserted command. Default 
		/// implementation returns the description of the sql command.
		/// </summary>
		/// <param name="command">Sql command name</param>
		/// <returns>Description of command if any. Otherwise null.</returns>
		public virtual string GetCommandDescription(string command)
		{
			sqlStatement stmt = _sqlStatements[command] as sqlStatement;
			if (stmt != null) return stmt.Description;
			return null;
		}
		

		/// <summary>
		/// Returns a result of execution of specified command. Default implementation executes SQL statements defined in .sql file and 
		/// static SQL commands specified in the provider subclasses. If you need to implement custom commands not defined in .sql
		/// file you may override this method and provide custom implementation of them or you may override <see cref="ExecuteNonSqlCommand"/>
		/// method. In this case this method must be called as base class implementation for those commands that must be implemented in .sql file. If you
		/// execute custom command and command is not found this method raises ApplicationException telling "No such command found". 
		/// </summary>
		/// <param name="command">Command to execute</param>
		/// <param name="inputFormat">Input format</param>
		/// <param name="outputFormat">Output format</param>
		/// <param name="commandParams">Parameters for provided command</param>
		/// <returns>Result of specified command</returns>
		/// <remarks>Supported output formats are:
		/// Xml - For output of DataSets and DataTables it returns XmlDocument with schema;
		/// DataSet - Returns DataSet for multitable outputs;
		/// DataTable - Returns DataTable for single table output;
		/// SerializedDataSet - For DataSets returns an xml in format of serialized DataSet. Read serialization details on <see cref="SerializeDataSetToXml"/> method;
		/// </remarks>
		public virtual object ExecuteCommand(string command, string inputFormat, string outputFormat, object[] commandParams)
		{
			object result = null;
			this._lastError = 0;
			this._errorMessage = "";
			
			// Static commands are checked before the SQL table, so a static name hides a SQL
			// command of the same name.
			if (Array.IndexOf(StaticCommands, command) > -1) 
			{
				// Non .sql file command execution
				result = ExecuteNonSqlCommand(command, inputFormat, outputFormat, commandParams);
			}
			else
			{			
				sqlStatement stmt = _sqlStatements[command] as sqlStatement;
				if (stmt == null) throw new ApplicationException("No such command found: " + command);
				// Update commands return nothing, so FormatResult gets null and passes it back
				// unchanged.
				if (stmt.CommandType == "Update" || stmt.CommandType == "AutoUpdate") ExecuteUpdate(stmt, commandParams);
				else result = ExecuteStatement(stmt, commandParams);
			}
			
			return FormatResult(result, outputFormat);
		}

		public object ExecuteCommand(string command, string outputFormat, object[] commandParams)
		{
			return ExecuteCommand(command, _defaultInputFormat, outputFormat, commandParams);
		}

		public object ExecuteCommand(string command, object[] commandParams)
		{
			return ExecuteCommand(command, _defaultInputFormat, _defaultOutputFormat, commandParams);
		}

		/// <summary>
		/// Formats result of command execution according the output format specified for command execution
		/// <see cref="ExecuteCommand"/>
		/// </summary>
		/// <param name="result">Command execution result</param>
		/// <param name="outputFormat">Format to use to output</param>
		/// <returns>Formatted result of command execution</returns>
		protected virtual object FormatResult(object result, string outputFormat)
		{
			// An empty or null format returns the raw result, whatever its type.
			if (Tools.IsEmptyString(outputFormat)) return result;

			if (result is DataSet) 
			{
				DataSet resultSet = result as DataSet;
				switch (outputFormat.ToLower()) 
				{
					case "xml": 
					case "datasetxml":
						return resultSet.GetXml();
					case "dataset":
						return resultSet;
					case "datatable":
						return resultSet.Tables[0];
					case "serializeddataset":
						return SqlHelper.SerializeDataSetToXml(resultSet);
					// Returns the first cell of the first table, or null when there is no table or
					// no row.
					case "item":
						if (resultSet.Tables.Count > 0 && resultSet.Tables[0].Rows.Count > 0)
							return resultSet.Tables[0].Rows[0][0];
						else 
							return null;
				}
			}
			// Non-DataSet results and unrecognised formats fall through unchanged.
			return result;
		}


		public virtual string GetInputSchema(string command, string inputFormat)
		{
			return null;
		}

		public virtual string GetOutputSchema(string command, string inputFormat)
		{
			return null;
		}
		
		public virtual NameValueCollection Settings
		{
			get
			{
				return _settings;
			}
			set
			{
				_settings = value;
			}
		}

		public virtual bool HasCustomSetup
		{
			get { return false; }
		}

		public virtual void Setup()
		{
		}

		public virtual string[] GetParamNames(string command, string inputFormat)
		{
			return null;
		}

		public virtual string[] GetParamTypes(string command, string inputFormat)
		{
			return null;
		}

		public virtual string[] GetParamDescriptions(string command, string inputFormat)
		{
			return null;
		}

		public virtual string[] GetInputFormats(string command)
		{
			return null;
		}

		public virtual string[] GetOutputFormats(string command)
		{
			return null;
		}

		public string Language
		{
			set { _lang = value; }
		}
	
		public virtual string ProviderName
		{
			get { return null; }
		}
								
		public int LastError 
		{
			get { return _lastError;}
		}

		public string GetLastErrorMessage(int errorNumber)
		{
			return _errorMessage;
		}
		#endregion

		#region IConfigurable members

		public  virtual Guid ConfigurableObjectGuid
		{
			get { return Guid.Empty; }
		}

		public  virtual string ConfigurableObjectId 
		{
			get { return null; }
		}
		
		public  virtual bool HasCustomConfigDialog
		{
			get { return false; }
		}
		
		/// <summary>
		/// Must show configuration dialog for exacutable drivers. Default implementation does nothing.
		/// </summary>
		/// <returns>An object that represents configuration</returns>
		public virtual object ShowConfigDialog()
		{
			return null;
		}
		
		/// <summary>
		/// Must return config types supported by data provider
		/// </summary>
		public virtual ConfigTypes SupportedConfigType
		{
			get { return ConfigTypes.NameValue; }
		}

		/// <summary>
		/// Specifies if pushes (event fired by object when configuration is changed outside of the object (by configuration manager, for example)) are supported.
		/// Dafault behaviour is true. 
		/// </summary>
		public virtual bool SupportsPushConfig
		{
			get { return true; }
		}
		
		public virtual IConfigManager ConfigManager
		{
			set {}
		}
		
		public virtual object Configuration
		{
			// Both directions copy the collection so outside edits do not reach _settings. A value
			// that is not a NameValueCollection becomes null in the setter, which the collection
			// constructor rejects.
			get { return new NameValueCollection(_settings); }
			set { _settings = new NameValueCollection(value as NameValueCollection); }
		}

		#endregion
		
		/// <summary>
		/// Must return database connection string.
		/// </summary>
		protected abstract string ConnectionString
		{
			get;
		}

		protected string _lang = "";
		protected int _lastError = 0;
		protected string _errorMessage = "";
		protected SqlHelper _sqlHelper = null;
		protected ArrayList _sqlCommands = null;
		protected Hashtable  _sqlStatements = null;
		
		protected SqlHelper SqlHelper
		{
			get
			{
				// Built on first use with ConnectionString at that time; later changes to the
				// connection string do not reach this cached helper.
				if (_sqlHelper == null) 
					_sqlHelper = new SqlHelper(ConnectionString);
				return _sqlHelper;
			}
		}

		private string _defaultInputFormat = "";
		public string DefaultInputFormat
		{
			get { return _defaultInputFormat; }
			set { _defaultInputFormat = value; }
		}

		private string _defaultOutputFormat = "DataSet";
		public string DefaultOutputFormat
		{
			get { return _defaultOutputFormat; }
			set { _defaultOutputFormat = value; }
		}

		#region Smple SQL Statement executors
		protected virtual object ExecuteStatement(sqlStatement stmt, object[] commandParams)
		{
			SqlCommand cmd = stmt.SqlCommand;
			
			FillParameters(cmd, stmt, commandParams);
			// The flag is set on the shared helper before each call, so every statement overwrites
			// the setting left by the previous one.
			SqlHelper.UseTransaction = stmt.UseTransaction;

			switch (stmt.CommandType) 
			{
				case "NonQuery":
					SqlHelper.ExecSqlNonQuery(cmd);
					return null;
				case "Scalar":
					return SqlHelper.ExecSqlScalar(cmd);
                case "ArrayList":
                    return SqlHelper.ExecSqlReaderToArrayList(cmd);
				default:
					// Any type not listed, including an empty one, runs as a DataSet query.
					return SqlHelper.ExecSqlDataSet(cmd);
			}
		}

		protected XmlElement CreateCustomXmlElement(string parentElementName, string childElementName,
												DataTable table, System.Collections.ArrayList colNames)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement parent = doc.CreateElement(parentElementName);
			doc.AppendChild(parent);

			foreach (DataRow row in table.Rows) 
			{
				XmlElement child = doc.CreateElement(childElementName);

				// colNames holds pairs: source column name, then attribute name. The extra i++
				// steps over the pair, so a count of 4 gives two attributes; an odd count reads
				// one past the end.
				for (int i=0; i<colNames.Count; i++) 
				{
					string colName = colNames[i].ToString();
					i++;
					string elemName = colNames[i].ToString();
					child.SetAttribute(elemName, row[colName].ToString());
				}
				parent.AppendChild(child);
			}
			return parent;
		}

		protected void FillParameters(SqlCommand cmd, sqlStatement stmt, object[] commandParams)
		{
			// Nothing is filled, not even the language parameter, when the command has no
			// parameters or no values are given.
			if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(cmd.Parameters) && !TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(commandParams))
			{
				// A single NameObjectCollection sets parameters by name, so its keys must include
				// the "@" prefix. Otherwise values bind by position: values[0] goes to
				// Parameters[0], and more values than parameters throw.
				if (commandParams.Length == 1 && commandParams[0] is NameObjectCollection)
				{
					NameObjectCollection par = commandParams[0] as NameObjectCollection;
					for (int i=0; i<par.Keys.Count; i++)
					{
						string name = par.Keys[i];
						cmd.Parameters[name].Value = 
							TELVINIA.Utils.Data.SqlHelper.ConvertBySqlDbType(cmd.Parameters[name].SqlDbType, par[name]);
					}
				}
				else
				{			
					for (int i=0; i<commandParams.Length; i++) 
					{
						cmd.Parameters[i].Value = 
							TELVINIA.Utils.Data.SqlHelper.ConvertBySqlDbType(cmd.Parameters[i].SqlDbType, commandParams[i]);
					}
				}
				// The language value is applied after the caller's values, so it replaces any
				// value passed for that parameter.
				if (stmt.LanguageParameter != "") 
				{
					cmd.Parameters[stmt.LanguageParameter].Value = _lang;
				}
			}
		}
		#endregion
		
		protected virtual void ExecuteUpdate(sqlStatement stmt, object[] commandParams)
		{
			// The Select attribute names another statement whose SELECT drives the update builder.
			// If that name is unknown, stmt becomes null and the next line throws.
			if (!Tools.IsEmptyString(stmt.SelectSqlStatement)) 
			{
				stmt = _sqlStatements[stmt.SelectSqlStatement] as sqlStatement;
			}
			
			SqlCommand cmd = stmt.SqlCommand;
			
			// With one argument it is only the DataSet, so there are no filter values to bind.
			if (commandParams.Length > 1) FillParameters(cmd, stmt, commandParams);
			
			// The DataSet must always be the last argument, after any parameter values. An empty
			// array throws an index error here.
			DataSet dataSetToUpdate = commandParams[commandParams.Length-1] as DataSet;
			if (dataSetToUpdate == null) throw new ArgumentException("Last argument must be DataSet with changed data!");
			
			using(SqlConnection conn = new SqlConnection(ConnectionString)) 
			{
				conn.Open();
				
				cmd.Connection = conn;
				SimpleCommandBuilder sqlBuilder = new SimpleCommandBuilder(cmd);
				sqlBuilder.ConcurrencyChecking = ConcurrencyOptions.IgnoreConflicts;

				string updateSql = sqlBuilder.CreateCompleteUpdate(dataSetToUpdate);
				// No changes means no SQL to run, and AcceptChanges is skipped; the connection is
				// closed by the using block.
				if (updateSql == "") return;
				
				using(SqlCommand updateCmd = new SqlCommand(updateSql, conn))
				{								
					// All generated statements run as one batch in one transaction: either every
					// change commits or none does.
					SqlTransaction sqlTransaction = conn.BeginTransaction();
					updateCmd.Transaction = sqlTransaction;
										
					try				
					{
						updateCmd.ExecuteNonQuery();
						sqlTransaction.Commit();
					}
					catch 
					{						
						// Rollback happens before the rethrow, so the DataSet keeps its pending
						// changes and can be resubmitted.
						sqlTransaction.Rollback();
						throw;
					}
				}
				conn.Close();
			}

			// Marks rows unchanged only after a successful commit, so a failure never clears
			// pending edits.
			dataSetToUpdate.AcceptChanges();

		}

		protected virtual object ExecuteNonSqlCommand(string command, string inputFormat, string outputFormat, object[] commandParams) 
		{
			return null;
		}

	}
}
