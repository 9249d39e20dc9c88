/*
 * Describes one SQL table column and renders it as a T-SQL column definition. The shorter
 * constructors chain into the full one, which lower-cases the type name. SqlDbType and IsNumeric
 * are derived from that type name through SqlHelper and SqlDataTypes lookups. ToString(tableName)
 * builds the definition by reading only the properties, so a subclass can override them.
 */
using System;
using System.Data;
using System.ComponentModel;

    namespace TELVINIA.Utils.Data
    {

        public class SqlColumnInfo

        
	    {

		    #region "Private Stuff"

		    string _name = null;

		    string _dataTypeName = null;

		    int _length;
		    byte _precision;
		    int _scale;
		    string _defaultValue;
		    string _collation;
		    string _description;
		    bool _nullable;
		    #endregion
		
		    /// <summary>
		    /// Leaves length and scale at -1, precision at 0, and description, default and
		    /// collation null.
		    /// </summary>
		    public SqlColumnInfo(string name, string dataTypeName, bool nullable):this(name, dataTypeName, -1, 0, -1, nullable, null, null, null)
		    {		
		    }
		
		    /// <summary>
		    /// Same as the three-argument form, but also sets a length for types such as varchar.
		    /// </summary>
		    public SqlColumnInfo(string name, string dataTypeName, int length, bool nullable):this(name, dataTypeName, length, 0, -1, nullable, null, null, null)
		    {
		    }
		

            public SqlColumnInfo(string name, string dataTypeName, int length, byte precision, int scale, bool nullable, string description, string defaultValue, string collation)
		    {

			    _name = name;
			    // Stored lower-cased so the exact comparisons with "decimal" and "numeric" in
			    // ToString match whatever case the caller used. A null type name throws here.
			    _dataTypeName = dataTypeName.ToLowerInvariant();
			    _length = length;
			    _precision = precision;
			    _scale = scale;
			    this.Nullable = nullable;
			    _description = description;
			    _defaultValue = defaultValue;
			    _collation = collation;
            }

            public string Name 
		    {
                get { return _name; }
                set { _name = value; }

            }

            public string DataTypeName 
		    {
                get { return _dataTypeName; }
                set { _dataTypeName = value; }
            }

            public SqlDbType SqlDbType
            {
                get { return SqlHelper.GetSqlDbType(this.DataTypeName); }
                
            }


            public int Length {
			    get { return _length; }
			    set { _length = value; }
		    }

		    public byte Precision {
			    get { return _precision; }
			    set { _precision = value; }
		    }

		    public int Scale {
			    get { return _scale; }
			    set { _scale = value; }
		    }

		    public string DefaultValue {
			    get { return _defaultValue; }
			    set { _defaultValue = value; }
		    }


		    public string Collation {
			    get { return _collation; }
			    set { _collation = value; }
		    }

		    public string Description {
			    get { return _description; }
			    set { _description = value; }
		    }


		    public bool Nullable {
			    get { return _nullable; }
			    set { _nullable = value; }
		    }


		    public virtual bool IsNumeric
		    {
			    get 
                {
                    // Lower-cases again because the DataTypeName setter stores its value
                    // unchanged.
                    return System.Array.IndexOf<string>(SqlDataTypes.NumericSqlTypeNames, this.DataTypeName.ToLowerInvariant()) > -1;
                }
		    }

		    public override string ToString()
		    {
			    // With no table name, any default is written as a bare DEFAULT clause with no
			    // named constraint.
			    return this.ToString(null);
		    }





		    public virtual string ToString(string tableName)
		    {
			    //build the field definition
			    //BUT do not use Privates so that properties can be inherited
			    //this way..
			    //.. if tables can be read in from some other provider different sql defs can still be used.

			    string output = string.Format("[{0}] [{1}]", this.Name, this.DataTypeName);

			    // Types in the length list get the length appended, e.g. Name "Code", type
			    // "varchar", length 50 gives "[Code] [varchar](50)".
			    if (System.Array.IndexOf<string>(SqlDataTypes.SqlTypeNamesWithLength, this.DataTypeName) > -1)
				    output += "(" + this.Length.ToString() + ")";
			    else if (this.DataTypeName.Equals("decimal") || this.DataTypeName.Equals("numeric"))
				    output += "(" + this.Precision.ToString() + ", " + this.Scale.ToString() + ")";
                
			    // A null or empty collation adds no COLLATE clause.
			    if (! string.IsNullOrEmpty(this.Collation))
				    output += " COLLATE " + this.Collation;
                
			    if (this.Nullable)
                    output += " NULL";
                else
                    output += " NOT NULL";

			    // A null DefaultValue means no DEFAULT clause at all; the default text is inserted
			    // verbatim inside the parentheses.
			    if (this.DefaultValue != null)
			    {
				    //CONSTRAINT [DF_production_categories_dateadded]  DEFAULT (getdate()) 
                    if (tableName == null)
                        return output + string.Format(" DEFAULT ({0})", this.DefaultValue);
                    // Strips any schema prefix and brackets, so "dbo.[categories]" with column
                    // "Added" yields the constraint name "DF_categories_Added".
                    int lastIndex = tableName.LastIndexOf('.');
                    if (lastIndex > -1) tableName = tableName.Substring(lastIndex + 1);
                    tableName = tableName.Replace("[", "").Replace("]", "");
				    output += string.Format(" CONSTRAINT [DF_{0}_{1}] DEFAULT ({2})", tableName, this.Name, this.DefaultValue);
			    }

			    return output;
            }
	    
        }
    }
