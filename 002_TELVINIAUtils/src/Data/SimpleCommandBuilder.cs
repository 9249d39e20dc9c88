/*
 * Generates and runs SQL Server INSERT, UPDATE and DELETE batches from the pending changes of a
 * DataSet, using schema metadata read once per command. The constructor runs the command with
 * SchemaOnly and KeyInfo, groups the result columns by base table into tableInfo records, adds
 * details from INFORMATION_SCHEMA.COLUMNS and caches the result under the connection string plus
 * command text. The Create methods walk Added, Modified and Deleted rows and append statements
 * whose WHERE clauses use key, row-version or all original column values. When RefreshUpdatedRows
 * is on, each statement is followed by a SELECT tagged with the row's hash code.
 * ExecuteCompleteUpdate merges those result sets back into the DataSet and returns unmatched rows
 * as conflicts.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using TELVINIA.Utils.Caching;
using System.Data.SqlClient;
using TELVINIA.Utils.Collections;

namespace TELVINIA.Utils.Data
{
	#region Declarations
	public class SimpleCommandBuilder
	{
		/// <summary>
		/// Handlers get the args object and may overwrite SourceTableName; getTableInfo reads it
		/// back after the event to retry the lookup.
		/// </summary>
		public delegate void TableMissingDelegate(TableMissingArgs tableMissingArgs);
		public class TableMissingArgs:EventArgs
		{
			private DataSet _ds;
			private string
				_dataSetTableName;
			private string
				_sourceTableName;

			public TableMissingArgs(DataSet ds,string dataSetTableName)
			{
				_ds=ds;
				_dataSetTableName=dataSetTableName;
				// The source name starts out equal to the DataSet table name, so an unhandled
				// event leaves the lookup key unchanged.
				_sourceTableName=_dataSetTableName;
			}
			public string DataSetTableName
			{get{return _dataSetTableName;}}
			public string SourceTableName
			{
				get{return _sourceTableName;}
				set{_sourceTableName=value;}
			}
		}
		public event TableMissingDelegate TableMissing;
		/// <summary>
		/// Selects which follow-up SELECT createSelectAfterUpdate emits.
		/// </summary>
		private enum sqlStatementTypes
		{
			Insert,
			Update,
			Delete,

		}

		/// <summary>
		/// Metadata for one base table; the list entries are rows of the reader's schema table, not
		/// column names.
		/// </summary>
		protected class tableInfo
		{
			public string               TableName=string.Empty;
			public ArrayList    AllColumns=new ArrayList();
			public ArrayList    UpdateableColumns=new ArrayList();
			public ArrayList    KeyColumns=new ArrayList();
			/// <summary>
			/// If several columns qualify, the later one in schema order is kept for both the row
			/// version and the identity.
			/// </summary>
			public DataRow      RowVersionColumn=null;
			public DataRow      IdentityColumn=null;
			/// <summary>
			/// Rows from INFORMATION_SCHEMA.COLUMNS for this table, sorted by COLUMN_NAME through
			/// its DefaultView so that Find can look up a column.
			/// </summary>
			public DataTable    SchemaTable=null;
		}
		#endregion

		#region Class Members
		private IDbCommand                      _cmd=null;            
		/// <summary>
		/// Static and shared by all instances; each entry is one Hashtable of tableInfo, keyed by
		/// connection string, "_" and command text.
		/// </summary>
		private static readonly Caching.HashtableCacheStore     _cache=new TELVINIA.Utils.Caching.HashtableCacheStore(100,50,300);
		/// <summary>
		/// Maps base table name to tableInfo; it is built in the constructor or taken from the
		/// cache.
		/// </summary>
		private Hashtable                       _tables=null;                        
		private DataTableMappingCollection      _tableMappings=null;                        
        /// <summary>
        /// Maps result column name to the tableInfo that owns it; createWhere uses it to skip
        /// columns of other tables when comparing all columns.
        /// </summary>
        private Hashtable                       _columnTableMappings=null;         
		private bool                            _useCache=true;                            
		private ConcurrencyOptions              _concurrencyChecking=ConcurrencyOptions.NoChecking;                      
		private bool                            _refreshUpdatedRows=false;                      
		/// <summary>
		/// Set by combineDataSets when the refresh results hold rows that matched no original row.
		/// </summary>
		private DataSet                         _updateConflicts=null;                         
		#endregion

		#region Constructors
		public SimpleCommandBuilder(IDbCommand cmd)
		{
			if(cmd==null)
				throw new ArgumentNullException("cmd");

			_cmd=cmd;

			if(_useCache)
			{
				// The key includes the connection string, so the same SQL against another database
				// gets its own metadata.
				_tables=_cache.GetCachedItemValue(cmd.Connection.ConnectionString+"_"+cmd.CommandText) as Hashtable;

				// A cache hit skips the schema query entirely.
				if(_tables!=null)
					return;
			}

			_tables=new Hashtable();
			_columnTableMappings=new Hashtable();
			
			//cache command text, striped table and column names
			bool closeConnection=false;
			IDbConnection cn=cmd.Connection;
			SqlConnection scn=cn as SqlConnection;
			try
			{
				// The connection is opened here only if it is closed, and then closed in finally,
				// so a connection the caller opened stays open.
				if((cn.State&ConnectionState.Open)==0)
				{
					cn.Open();
					closeConnection=true;
				}

				DataTable schemaTable=null;

				// SchemaOnly runs no data query; KeyInfo supplies IsKey, IsHidden and the base
				// table and column names that the loop below needs.
				using(IDataReader reader=cmd.ExecuteReader(CommandBehavior.SchemaOnly|CommandBehavior.KeyInfo))
					schemaTable=reader.GetSchemaTable();

				DataTable table=null;
				DataView columnView=null;

				//Define additional data columns
				schemaTable.Columns.Add("DefaultValue");
				schemaTable.Columns.Add("SqlDataType");
				schemaTable.Columns.Add("CharacterSetName");
				schemaTable.Columns.Add("CollationName");


				// The four columns added above receive INFORMATION_SCHEMA values for each row, so
				// later code reads DefaultValue from the same schema row.
				foreach(DataRow row in schemaTable.Rows)
				{
					string tableName=row["BaseTableName"].ToString();
					string columnName=row["BaseColumnName"].ToString();

					// Columns with no base table, such as computed expressions, are never written
					// back.
					if(tableName=="")
					{
						//ignore column
						continue;
					}
								
					//Get information about columns IsKey, DefaultValue and DataType
					tableInfo ti=_tables[tableName] as tableInfo;
					// The metadata query runs once per base table; later columns of the same table
					// reuse its sorted view.
					if(ti==null)
					{
						ti=new tableInfo();
						ti.TableName=tableName;
						_tables.Add(tableName,ti);

						SqlCommand cmdGetCreateTable=new SqlCommand("SELECT COLUMN_NAME, ORDINAL_POSITION, COLUMN_DEFAULT, DATA_TYPE, CHARACTER_SET_NAME, COLLATION_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName",scn);
						cmdGetCreateTable.Parameters.AddWithValue("@tableName",tableName);

						SqlDataAdapter da=new SqlDataAdapter(cmdGetCreateTable);
						DataSet ds=new DataSet();
						da.Fill(ds);
						table=ds.Tables[0];
						ti.SchemaTable=table;

						columnView=table.DefaultView;
						columnView.Sort="COLUMN_NAME ASC";
					}
					else
					{
                        columnView=ti.SchemaTable.DefaultView;
					}

					// Find works because the view is sorted on COLUMN_NAME; -1 means the base
					// column is not listed, and such a column is left out of every list.
					int index=columnView.Find(columnName);

					if(index==-1)
					{
						continue;
					}

					DataRow columnRow=columnView[index].Row;
										
					row["DefaultValue"]=columnRow["COLUMN_DEFAULT"];
					row["SqlDataType"]=columnRow["DATA_TYPE"];
					row["CharacterSetName"]=columnRow["CHARACTER_SET_NAME"];
					row["CollationName"]=columnRow["COLLATION_NAME"];

					// Hidden columns, which KeyInfo adds without their being selected, are
					// excluded from the key, update and mapping lists.
					bool isHidden=(bool)row["IsHidden"];
					bool isReadOnly=(bool)row["IsReadOnly"];

					ti.AllColumns.Add(row);

					// Hashtable.Add throws if two visible columns share the same result column
					// name.
					if(!isHidden)
					{
						//TIMESTAMP
						if((bool)row["IsRowVersion"]==true)
							ti.RowVersionColumn=row;
						if((bool)row["IsKey"]==true)
							ti.KeyColumns.Add(row);
						if((bool)row["IsIdentity"]==true)
							ti.IdentityColumn=row;
						// Read-only columns never appear in INSERT or SET lists.
						if(!isReadOnly)
							ti.UpdateableColumns.Add(row);

						//add column to main column tables mappings
						_columnTableMappings.Add(row["ColumnName"],ti);
					}
				}
			}
			finally
			{
				if(closeConnection)
					cn.Close();
			}
			
			if(_useCache)
			{
				CacheItem dl=new CacheItem(cmd.Connection.ConnectionString+"_"+cmd.CommandText,
					_tables,
					CacheItemPriority.Default);
				// With sliding expiration, an entry not accessed for one hour is dropped.
				dl.AddExpirationChecker(new SlidingTimeExpirationChecker(new TimeSpan(1,0,0)));

				_cache.Add(dl);
			}

		}

		#endregion

		#region Properties
		/// <summary>
		/// getTableInfo uses these mappings to translate DataSet table names into source table
		/// names; null disables mapping.
		/// </summary>
		public System.Data.Common.DataTableMappingCollection TableMappings
		{
			get{return _tableMappings;}
			set{_tableMappings=value;}
		}

		public bool UseCache
		{
			get{return _useCache;}
			set{_useCache=value;}
		}

		/// <summary>
		/// With NoChecking, updates and deletes need key columns; the other options add row-version
		/// or all-column conditions in createWhere.
		/// </summary>
		public ConcurrencyOptions ConcurrencyChecking
		{
			get{return _concurrencyChecking;}
			set{_concurrencyChecking=value;}
		}

		/// <summary>
		/// Read by the one-argument ExecuteCompleteUpdate and by createSelectAfterUpdate, which
		/// emits refresh SELECTs only when this is true.
		/// </summary>
		public bool RefreshUpdatedRows
		{
			get{return _refreshUpdatedRows;}
			set{_refreshUpdatedRows=value;}
		}

		public DataSet UpdateConflicts
		{
			// Returns a copy, so callers cannot alter the stored conflicts.
			get{return (_updateConflicts!=null)?_updateConflicts.Copy():null;}
		}
		#endregion

        #region Static Methods
		/// <summary>
		/// Drops the metadata for every command; the next constructor reads the schema again.
		/// </summary>
		public static void ClearCache()
		{
			_cache.RemoveAll();
		}

		public static void ClearCachedCommand(IDbCommand cmd)
		{
			if(cmd==null)
				throw new ArgumentNullException("cmd");

			CacheItem cacheItem=_cache.GetCachedItem(cmd.CommandText);

			_cache.Remove(cacheItem);
		}

		public static void ClearCachedCommand(string commandText)
		{
			if(commandText==null)
				throw new ArgumentNullException("commandText");

			CacheItem cacheItem=_cache.GetCachedItem(commandText);

			_cache.Remove(cacheItem);
		}
		#endregion

		#region Events
		protected virtual void OnTableMissing(TableMissingArgs e)
		{
			if(TableMissing!=null)
				TableMissing(e);
		}
		#endregion

		#region Public Methods		

		public string CreateInsert(DataSet ds)
		{
			StringBuilder sb=new StringBuilder();

			foreach(DataTable table in ds.Tables)
				CreateInsert(sb,table);

			return sb.ToString();
		}

		public string CreateInsert(DataTable tbl)
		{
			StringBuilder sb=new StringBuilder();

			CreateInsert(sb,tbl);

			return sb.ToString();
		}

		/// <summary>
		/// For each Added row, one INSERT is written for every base table in _tables, using only
		/// updateable columns that also exist in tbl. A DBNull value is left out when the column
		/// has a server default, so the server fills it; with no default, the DBNull goes to
		/// MakeSQLValue.
		/// </summary>
		protected virtual string CreateInsert(StringBuilder sb,DataTable tbl)
		{
			foreach(DataRow row in tbl.Rows)
			{
				if(row.RowState!=DataRowState.Added)
					continue;

				foreach(DictionaryEntry entry in _tables)
				{
					tableInfo ti=entry.Value as tableInfo;

                    StringBuilder values=new StringBuilder();

					sb.AppendFormat("INSERT INTO {0}(",SqlHelper.MakeColumnName(ti.TableName));

					int columnCount=0;
					int updateableColumnCount=ti.UpdateableColumns.Count;

					for(int i=0;i<updateableColumnCount;i++)
					{
						//Append update columns
						DataRow columnRow=ti.UpdateableColumns[i] as DataRow;
						string columnName=columnRow["ColumnName"].ToString();
						string baseColumnName=columnRow["BaseColumnName"].ToString();

						if(tbl.Columns.IndexOf(columnName)==-1)
							continue;

						//Append values
						object columnValue=row[columnName];

						if(columnValue is DBNull && !(columnRow["DefaultValue"] is DBNull))
							continue;

						columnCount++;

						// Separators are added to both builders together, so column and value
						// positions stay aligned.
						if(columnCount>1)
						{
							sb.Append(", ");
							values.Append(", ");
						}
							

						sb.Append(SqlHelper.MakeColumnName(baseColumnName));
						values.Append(SqlHelper.MakeSQLValue(columnValue));
					}

					sb.Append(") VALUES ("+values.ToString()+")");
					sb.Append("\n");

					// The refresh SELECT follows the INSERT in the same batch so that
					// SCOPE_IDENTITY() still refers to it.
					createSelectAfterUpdate(ti,row,sb,sqlStatementTypes.Insert);
					sb.Append("\n");
				}
			}

			return sb.ToString();
		}

		public string CreateUpdate(DataSet ds)
		{
			StringBuilder sb=new StringBuilder();

			foreach(DataTable table in ds.Tables)
				CreateUpdate(sb,table);

			return sb.ToString();
		}

		public string CreateUpdate(DataTable tbl)
		{
			StringBuilder sb=new StringBuilder();

			CreateUpdate(sb,tbl);

			return sb.ToString();
		}

		/// <summary>
		/// For each Modified row, builds one UPDATE per base table that sets only the columns whose
		/// current value differs from the original. The statement is dropped when nothing changed,
		/// so an unchanged table produces neither an UPDATE nor a refresh SELECT.
		/// </summary>
		protected virtual void CreateUpdate(StringBuilder sb,DataTable tbl)
		{
			foreach(DataRow row in tbl.Rows)
			{
				if(row.RowState!=DataRowState.Modified)
					continue;
                
				foreach(DictionaryEntry entry in _tables)
				{
					tableInfo ti=entry.Value as tableInfo;

					bool rowHasUpdateableColumns=false;
					StringBuilder su=new StringBuilder();

					su.AppendFormat("UPDATE {0} SET ",SqlHelper.MakeColumnName(ti.TableName));

					int columnCount=0;
					int updCount=ti.UpdateableColumns.Count;

					for(int i=0;i<updCount;i++)
					{
						//Append update columns
						DataRow columnRow=ti.UpdateableColumns[i] as DataRow;
						string columnName=columnRow["ColumnName"].ToString();
						string baseColumnName=columnRow["BaseColumnName"].ToString();

						if(tbl.Columns.IndexOf(columnName)==-1)
							continue;
                        
						//Append values
						object currColumnValue=row[columnName];
						object originColumnValue=row[columnName,DataRowVersion.Original];

						// Equals compares the boxed contents, so an original of 5 and a current
						// value of 5 skip the column.
						if(currColumnValue.Equals(originColumnValue))
							continue;

						rowHasUpdateableColumns=true;

						columnCount++;
						
						if(columnCount>1)
							su.Append(", ");						

						su.Append(SqlHelper.MakeColumnName(baseColumnName)+" = "+SqlHelper.MakeSQLValue(currColumnValue));
					}

					// The WHERE uses original key values, so an UPDATE that changes a key still
					// finds the stored row.
					createWhere(ti,row,su);

					su.Append("\n");
					createSelectAfterUpdate(ti,row,su,sqlStatementTypes.Update);
					su.Append("\n");

					if(rowHasUpdateableColumns)
						sb.Append(su.ToString());
				}
			}
		}

		public string CreateDelete(DataSet ds)
		{
			StringBuilder sb=new StringBuilder();

			foreach(DataTable table in ds.Tables)
				CreateDelete(sb,table);

			return sb.ToString();
		}

		public string CreateDelete(DataTable tbl)
		{
			StringBuilder sb=new StringBuilder();

			CreateDelete(sb,tbl);

			return sb.ToString();
		}

        /// <summary>
        /// Unlike insert and update, delete resolves a single target table through getTableInfo,
        /// which may raise TableMissing or throw.
        /// </summary>
        public virtual string CreateDelete(StringBuilder sb,DataTable tbl)
		{
			string tableName=string.Empty;

			// The lookup runs before the row loop, so it happens even when tbl has no deleted
			// rows.
			tableInfo ti=getTableInfo(tbl,out tableName);

			foreach(DataRow row in tbl.Rows)
			{
				if(row.RowState!=DataRowState.Deleted)
					continue;

				sb.Append("DELETE FROM "+SqlHelper.MakeColumnName(tableName));
				// Deleted rows expose only their Original version, which is the version the WHERE
				// reads.
				createWhere(ti,row,sb);

				sb.Append("\n");
				createSelectAfterUpdate(ti,row,sb,sqlStatementTypes.Delete);
				sb.Append("\n");
			}

			return sb.ToString();
		}

		/// <summary>
		/// The batch order is all inserts, then all updates, then all deletes, each across every
		/// table.
		/// </summary>
		public string CreateCompleteUpdate(DataSet ds)
		{
			StringBuilder sbq=new StringBuilder();
            
			sbq.Append(CreateInsert(ds));
			sbq.Append(CreateUpdate(ds));
			sbq.Append(CreateDelete(ds));

			return sbq.ToString();
		}

		public DataSet ExecuteCompleteUpdate(DataSet ds)
		{
			return ExecuteCompleteUpdate(ds,_refreshUpdatedRows);
		}

		/// <summary>
		/// Executes complete update to database. Complete update means: INSERT, UPDATE and DELETE
		/// </summary>
        /// <returns>DataSet containing NON-existing or CHANGED rows</returns> 
        public DataSet ExecuteCompleteUpdate(DataSet ds,bool updateDataSet)
		{
			string commandText="DECLARE @conflicts INT; SET @conflicts = 0;\n"+CreateCompleteUpdate(ds);

			bool closeConnection=false;
			IDbConnection cn=_cmd.Connection;
			try
			{
				if((cn.State&ConnectionState.Open)==0)
				{
					cn.Open();
					closeConnection=true;
				}

				DataSet combinedResult=new DataSet();
				DataSet updateResult=new DataSet();
				// Fill turns each SELECT in the batch into its own table; with no SELECTs there
				// are no tables and nothing to merge.
				SqlDataAdapter da=new SqlDataAdapter(commandText,(_cmd as SqlCommand).Connection);
				da.Fill(updateResult);
				da=null;

				_updateConflicts=null;

				if(updateResult.Tables.Count>0)
				{
					//Find first result that describes an existing row
					int rt=0;
					// The template needs the full column set, so tables from the short "row
					// missing" SELECT are passed over, unless every table is one.
					while(rt<updateResult.Tables.Count && containsNonExistingRow(updateResult.Tables[rt]))
						rt++;
					
					if(rt==updateResult.Tables.Count)
						rt=0;

					//This table of update result will be used as template
					combinedResult.Tables.Add(updateResult.Tables[rt].Copy());
					// BeginLoadData suspends notifications, constraints and index maintenance
					// while rows are added.
					combinedResult.Tables[0].BeginLoadData();

					//Fill template with rows from all other update results
					for(int t=1;t<updateResult.Tables.Count;t++)
					{
						if(updateResult.Tables[t].Rows.Count==0)
							continue;

						// Each result set contributes its first row; a missing-row result becomes
						// a template row holding only the hash and _isRowUpdated_ = 0.
						if(containsNonExistingRow(updateResult.Tables[t]))
						{
							DataRow row=combinedResult.Tables[0].NewRow();
							row["_rowHash_"]=updateResult.Tables[t].Rows[0][0];
							row["_isRowUpdated_"]=0;
							combinedResult.Tables[0].Rows.Add(row);
						}
						else
							combinedResult.Tables[0].ImportRow(updateResult.Tables[t].Rows[0]);
					}

					combinedResult.Tables[0].EndLoadData();
					updateResult=null;

					if(updateDataSet)
						combineDataSets(ds,combinedResult);
				}
			}
			finally
			{
				if(closeConnection)
					cn.Close();
			}

			// Null unless combineDataSets ran and left unmatched result rows.
			return _updateConflicts;
		}

		private bool containsNonExistingRow(DataTable table)
		{
			// Recognizes a result table with exactly two columns whose first column is _rowHash_.
			return table.Columns.Count==2 && table.Columns[0].ColumnName=="_rowHash_";
		}

		/// <summary>
		/// Matches the merged results back to the first table of originalDS by the hash code
		/// embedded in each SELECT. Matched rows receive the server values and are accepted. Each
		/// matched result row is deleted from newDT, so whatever remains is reported as conflicts.
		/// </summary>
		private void combineDataSets(DataSet originalDS,DataSet newDS)
		{
			string tableName=string.Empty;
			_updateConflicts=null;

			DataTable originalDT=originalDS.Tables[0];

			tableInfo ti=getTableInfo(originalDT,out tableName);
			NameValueCollection columnNames=new NameValueCollection();
			foreach(DataRow dr in ti.AllColumns)
			{
				columnNames.Add(dr["ColumnName"].ToString(),dr["BaseColumnName"].ToString());
			}

			DataTable newDT=newDS.Tables[0];

			//Index newDT on _rowHash_ column
			DataView newDTview=new DataView(newDT);
			// Sorting on _rowHash_ lets Find locate the result for each original row.
			newDTview.Sort="_rowHash_ ASC";

			ArrayList refreshedRows=new ArrayList();

			DataView originalDTview=new DataView(originalDT);
            // Only changed rows are visited, because unchanged rows produced no statements and no
            // results.
            originalDTview.RowStateFilter=DataViewRowState.Added|DataViewRowState.Deleted|DataViewRowState.ModifiedCurrent;

			originalDT.BeginLoadData();
						
			//Iterate through originalDT and find row in newDS
			for(int i=0;i<originalDTview.Count;i++)
			{
				DataRow originalRow=originalDTview[i].Row;
				// This is the same GetHashCode value that was written into the SQL, so it matches
				// only the DataRow instances the batch was built from.
				int hashCode=originalRow.GetHashCode();
				int rowIndex=newDTview.Find(hashCode);

				//Row for place original was inserted not exists (= it wasn't edited, deleted...)
				if(rowIndex==-1)
				{
					// With no result, Added and Modified rows stay pending; a Deleted row is
					// accepted, because its SELECT runs only when the DELETE removed nothing.
					if(originalRow.RowState==DataRowState.Modified || originalRow.RowState==DataRowState.Added)
						continue;

					refreshedRows.Add(originalRow);
				}
				else
				{
					// A Deleted row with a result removed nothing, and a Modified row with
					// _isRowUpdated_ 0 matched no row; both are left pending.
					DataRow newRow=newDTview[rowIndex].Row;

					//Row became invalid - was deleted
					if(originalRow.RowState==DataRowState.Deleted)
						continue;

                    //Row has validity flag set to 0 = referenced row was modified
                    if(originalRow.RowState==DataRowState.Modified && (int)newRow["_isRowUpdated_"]==0)
						continue;

					// Every column of the original row is overwritten from the server row, so
					// Added rows pick up values the server generated.
					originalRow.BeginEdit();
					for(int colIndex=0;colIndex<originalDT.Columns.Count;colIndex++)
					{
						string valueName=originalDT.Columns[colIndex].ColumnName;
						// columnNames maps result names to base names, because the refresh SELECT
						// * returns the table's own column names.
						originalRow[valueName]=newRow[columnNames[valueName]];
					}
                    originalRow.EndEdit();

					// Deleting the matched result row keeps it out of the conflicts set.
					refreshedRows.Add(originalRow);

					//Rows no longer exists
					newRow.Delete();
				}
			}

			originalDT.EndLoadData();

			// AcceptChanges removes the deleted result rows, leaving only the unmatched ones.
			newDT.AcceptChanges();

			if(newDS.Tables.Count>0 && newDS.Tables[0].Rows.Count>0)
				_updateConflicts=newDS;


			// Accepting marks the refreshed rows Unchanged, so the next batch does not generate
			// them again.
			for(int i=0;i<refreshedRows.Count;i++)
			{
				(refreshedRows[i] as DataRow).AcceptChanges();
			}
		}

        private void createSelectAfterUpdate(tableInfo ti,DataRow row,StringBuilder sb,sqlStatementTypes statementType)
		{
			if(_refreshUpdatedRows && Collections.Tools.IsNullOrEmpty(ti.KeyColumns)==false)
			{
				if(statementType==sqlStatementTypes.Insert)
				{
					if(ti.IdentityColumn!=null)
					{
						sb.AppendFormat("SELECT *, {0} as _rowHash_, @@ROWCOUNT AS _isRowUpdated_ FROM {1} WHERE {2} = SCOPE_IDENTITY()",
							row.GetHashCode(),SqlHelper.MakeColumnName(ti.TableName),
							SqlHelper.MakeColumnName(ti.IdentityColumn["BaseColumnName"].ToString()));
					}
				}
				else
				{
					if(statementType==sqlStatementTypes.Delete)
						sb.Append("IF @@ROWCOUNT = 0 BEGIN\n\t");

					sb.AppendFormat("SELECT *, {0} as _rowHash_, @@ROWCOUNT AS _isRowUpdated_ FROM {1} ",row.GetHashCode(),SqlHelper.MakeColumnName(ti.TableName));

					bool useAnd=false;
				
					foreach(DataRow keyRow in ti.KeyColumns)
					{
						// An update may change a key, so its refresh uses current values, while a
						// deleted row only has originals.
						addEqualColumn(keyRow,row,sb,useAnd,(statementType==sqlStatementTypes.Update)?DataRowVersion.Default:DataRowVersion.Original);
						useAnd=true;
					}

					//If row does not exist show all columns with no value
					sb.Append("\tIF @@ROWCOUNT = 0 \n\t\t");
					sb.AppendFormat("SELECT {0} as _rowHash_\n",row.GetHashCode());

					if(statementType==sqlStatementTypes.Delete)
					{
						sb.Append("END\n");
					}
				}
			}
		}

		/// <summary>
		/// Resolves a DataTable to metadata in three steps: first the mapped source name, then the
		/// name the TableMissing handler supplies, and finally, when the DataSet holds only this
		/// table, the first _tables entry. Throws ApplicationException when all three fail;
		/// tableName returns the name actually used.
		/// </summary>
		private tableInfo getTableInfo(DataTable tbl,out string tableName)
		{
			tableName=tbl.TableName;

			if(_tableMappings!=null)
			{
				int index=_tableMappings.IndexOfDataSetTable(tableName);
				if(index>-1)
				{
					tableName=_tableMappings[index].SourceTable;
				}
			}

			tableInfo ti=_tables[tableName] as tableInfo;

			//Not found - rise trigger to try to discover true source table name
			if(ti==null)
			{
				TableMissingArgs tma=new TableMissingArgs(tbl.DataSet,tbl.TableName);
				OnTableMissing(tma);

				//Try to find information for overriden source table name
				tableName=tma.SourceTableName;
				ti=_tables[tableName] as tableInfo;

				//Still not found? - if dataset contains one table, try to empirically find source table
				if(ti==null && tbl.DataSet!=null && tbl.DataSet.Tables.Count==1)
				{
					IDictionaryEnumerator en=_tables.GetEnumerator();
					// When there are several base tables, Hashtable enumeration order decides
					// which one is taken.
					en.MoveNext();
					tableName=en.Key as string;
					ti=en.Value as tableInfo;
				}
			}

			//Still not found - could't map table to result row
			if(ti==null)
				throw new ApplicationException("Table "+tableName+" not defined in query");

			return ti;
		}

		#endregion
        
		#region Private Methods

		/// <summary>
		/// Uses the instance's ConcurrencyChecking setting.
		/// </summary>
		protected virtual void createWhere(tableInfo ti,DataRow row,StringBuilder sb)
		{
			createWhere(ti,row,sb,_concurrencyChecking);
		}

		/// <summary>
		/// Appends the original key values, and then, if concurrency checking is on, either the
		/// original row-version value or, when there is none, every column of this table at its
		/// original value. With no keys and checking off it throws, so an UPDATE or DELETE without
		/// conditions is never produced.
		/// </summary>
		protected virtual void createWhere(tableInfo ti,DataRow row,StringBuilder sb, ConcurrencyOptions concurrencyChecking)
		{
			bool useAnd=false;
            bool useAllColumns=true;

			if(Collections.Tools.IsNullOrEmpty(ti.KeyColumns) && concurrencyChecking==ConcurrencyOptions.NoChecking)
				throw new ApplicationException("There is no key column defined for update and delete and concurrency checking is disabled!");

			foreach(DataRow keyRow in ti.KeyColumns)
			{
				addEqualColumn(keyRow,row,sb,useAnd,DataRowVersion.Original);
				useAnd=true;
			}

			if(concurrencyChecking!=ConcurrencyOptions.NoChecking)
			{
				if(ti.RowVersionColumn!=null)
				{
					//TIMESTAMP
					addEqualColumn(ti.RowVersionColumn,row,sb,useAnd,DataRowVersion.Original);
					useAnd=true;
					useAllColumns=false;
				}

				if(useAllColumns)
				{
					int allRowsCount=ti.AllColumns.Count;
					
					for(int i=0;i<allRowsCount;i++)
					{
						//Append update columns
						DataRow columnRow=ti.AllColumns[i] as DataRow;
						string columnName=columnRow["ColumnName"].ToString();
						string baseColumnName=SqlHelper.MakeColumnName(columnRow["BaseColumnName"].ToString());
						// Columns that map to another base table belong to a different statement
						// and are skipped.
						tableInfo columnInfo=_columnTableMappings[columnName] as tableInfo;

						//Skip not own columns
						if(!Object.ReferenceEquals(columnInfo,ti))
							continue;

						if(useAnd)
							sb.Append(" AND ");
						else
							sb.Append(" WHERE ");
						useAnd=true;

						string columnValue=SqlHelper.MakeSQLValue(row[columnName,DataRowVersion.Original]);
						// SQL "= NULL" is never true, so a null original value becomes "IS NULL".
						if(Tools.IsSameStr(columnValue,"NULL"))                            
							sb.Append(baseColumnName+" IS "+columnValue);
						else
							sb.Append(baseColumnName+" = "+columnValue);
					}

					// Reached only with no keys and no columns of its own; "WHERE 1 = 0" then
					// matches nothing, so the statement changes no row.
					if(!useAnd)
						sb.Append(" WHERE 1 = 0");
				}
			}
		}

		/// <summary>
		/// Uses DataRowVersion.Default.
		/// </summary>
		protected virtual void addEqualColumn(DataRow keyColumn,DataRow row,StringBuilder sb,bool useAnd)
		{
			addEqualColumn(keyColumn,row,sb,useAnd,DataRowVersion.Default);
		}

		/// <summary>
		/// Falls back to the default value when the requested version is missing; for example, an
		/// Added row has no Original version.
		/// </summary>
		protected virtual void addEqualColumn(DataRow keyColumn,DataRow row,StringBuilder sb,bool useAnd,DataRowVersion rowVersion)
		{
			string columnName=keyColumn["ColumnName"].ToString();
			string baseColumnName=keyColumn["BaseColumnName"].ToString();

			if(useAnd)
				sb.Append(" AND ");
			else
				sb.Append(" WHERE ");

			object valueObj;
			if(row.HasVersion(rowVersion))
				valueObj=row[columnName,rowVersion];
			else
				valueObj=row[columnName];

			sb.Append(SqlHelper.MakeColumnName(baseColumnName)+" = "+SqlHelper.MakeSQLValue(valueObj));
		}

		#endregion
	}
}
