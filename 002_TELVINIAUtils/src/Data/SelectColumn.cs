/*
 * Describes one column reference and renders it as SQL text for a select list, GROUP BY or ORDER
 * BY. GetFullName gives the select-list form with optional function wrapping and an alias, and
 * GetNameWithPrefix gives the bare qualified name. Both public methods call protected virtual
 * versions that the subclasses override. OrderByColumn adds a sort direction, GroupByColumn is a
 * column without an alias, and LiteralSelectColumn writes its text unchanged.
 */
using System;

namespace TELVINIA.Utils.Data
{
    public class SelectColumn
    {
        /// <summary>
        /// Must not be null for a column that is not literal, because getNameWithPrefix calls
        /// IndexOf on it.
        /// </summary>
        protected string _columnName;
        /// <summary>
        /// A prefix set here wins over the one passed to GetFullName or GetNameWithPrefix. The
        /// query builder overwrites it with the table alias.
        /// </summary>
        protected string _tablePrefix;
        protected string _alias;
        protected bool _isLiteral;
        /// <summary>
        /// Either a plain function name, which wraps the column as NAME(column), or a format string
        /// containing {0}, which receives the qualified column.
        /// </summary>
        protected string _functionName;

        protected SelectColumn()
        {

        }

        public SelectColumn(string columnName)
            : this(null, columnName, null)
        {
        }

        public SelectColumn(string columnName, string alias)
            : this(null, columnName, alias)
        {
        }

        public SelectColumn(string tablePrefix, string columnName, string alias)
            : this(null, tablePrefix, columnName, alias)
        {
        }

        public SelectColumn(string functionName, string tablePrefix, string columnName, string alias)
        {
            initialize(functionName, tablePrefix, columnName, alias);
        }

        /// <summary>
        /// Protected so that subclass constructors which first parse their input, such as
        /// OrderByColumn, can set the fields after parsing.
        /// </summary>
        protected void initialize(string functionName, string tablePrefix, string columnName, string alias)
        {
            _functionName = functionName;
            _columnName = columnName;
            _tablePrefix = tablePrefix;
            _alias = alias;
        }

        public string TablePrefix
        {
            get { return _tablePrefix; }
            set { _tablePrefix = value; }
        }

        public bool IsLiteral
        {
            get { return _isLiteral; }
            set { _isLiteral = value; }
        }

        public string FunctionName
        {
            get { return _functionName; }
            set { _functionName = value; }
        }

        public string ColumnName
        {
            get { return _columnName; }
        }

        public string GetFullName()
        {
            return getFullName(null);
        }

        public string GetFullName(string tablePrefix)
        {
            return getFullName(tablePrefix);
        }

        /// <summary>
        /// Example: function COUNT, prefix u, column Id and alias cnt give COUNT(u.Id) cnt, with Id
        /// formatted by SqlHelper.MakeColumnName. Function ISNULL({0},0) gives ISNULL(u.Id,0) cnt.
        /// The alias follows a space, without AS.
        /// </summary>
        protected virtual string getFullName(string tablePrefix)
        {
            if (IsLiteral)
                return _columnName;
            else
            {
                string result = GetNameWithPrefix(tablePrefix);
                if (!String.IsNullOrEmpty(FunctionName))
                {
                    if (FunctionName.IndexOf("{0}") > -1)// function name contains place holder
                        result = String.Format(FunctionName, result);
                    else
                        result = String.Format("{0}({1})", FunctionName, result);
                }
                if (!String.IsNullOrEmpty(_alias))
                    result = result + " " + _alias;
                return result;
            }
        }

        public string GetNameWithPrefix()
        {
            return getNameWithPrefix(null);
        }

        public string GetNameWithPrefix(string tablePrefix)
        {
            return getNameWithPrefix(tablePrefix);
        }

        protected virtual string getNameWithPrefix(string tablePrefix)
        {
            // A dot after the first character means the name is already qualified, so it is
            // returned as given and no prefix is added.
            if (IsLiteral || _columnName.IndexOf('.') > 0)
                return _columnName;
            else
            {
                string result = String.Empty;
                if (!String.IsNullOrEmpty(TablePrefix))
                    result = result + TablePrefix + '.';
                else if (!String.IsNullOrEmpty(tablePrefix))
                {
                    result = result + tablePrefix + ".";
                }

                // * is kept as is so that u.* stays valid; every other name goes through
                // SqlHelper.MakeColumnName.
                result += _columnName == "*" ? _columnName : SqlHelper.MakeColumnName(_columnName);
                return result;
            }
        }

        /// <summary>
        /// A shallow copy made by MemberwiseClone, so a clone of a subclass keeps its type and its
        /// extra fields, such as the sort direction.
        /// </summary>
        public SelectColumn Clone()
        {
            return MemberwiseClone() as SelectColumn;
        }

    }

    public class OrderByColumn : SelectColumn
    {
        protected ColumnOrderDirection _direction;

        public OrderByColumn(string columnName)
            : this(null, columnName)
        {
        }

        /// <summary>
        /// Reads a trailing direction keyword without regard to case. Name desc gives column Name
        /// sorted Desc, Name ASC gives Name sorted Asc, and text without either keyword sorts
        /// ascending.
        /// </summary>
        public OrderByColumn(string tablePrefix, string columnName)
        {
            string colName = columnName.Trim();
            ColumnOrderDirection direction = ColumnOrderDirection.Asc;
            if (colName.EndsWith(" DESC", StringComparison.InvariantCultureIgnoreCase))
            {
                colName = colName.Substring(0, colName.Length - 5);
                direction = ColumnOrderDirection.Desc;
            }
            else if (colName.EndsWith(" ASC", StringComparison.InvariantCultureIgnoreCase))
            {
                colName = colName.Substring(0, colName.Length - 4);
            }
            initialize(null, tablePrefix, colName, null);
            _direction = direction;
        }

        public OrderByColumn(string columnName, ColumnOrderDirection orderDirection)
            : this(null, columnName, orderDirection)
        {
        }

        public OrderByColumn(string tablePrefix, string columnName, ColumnOrderDirection orderDirection)
            : this(null, tablePrefix, columnName, orderDirection)
        {
        }
        public OrderByColumn(string functionName, string tablePrefix, string columnName, ColumnOrderDirection orderDirection)
            : base(functionName, tablePrefix, columnName, null)
        {
            _direction = orderDirection;
        }

        /// <summary>
        /// Uses the ORDER BY form for the full name as well, so an alias never appears and DESC is
        /// also added through GetFullName.
        /// </summary>
        protected override string getFullName(string tablePrefix)
        {
            return getNameWithPrefix(tablePrefix);
        }

        /// <summary>
        /// Unlike the base getFullName, this writes a function always as NAME(column) and does not
        /// fill a {0} placeholder. A literal column returns its text without a direction.
        /// </summary>
        protected override string getNameWithPrefix(string tablePrefix)
        {
            if (IsLiteral)
                return ColumnName;
            string result = base.getNameWithPrefix(tablePrefix);
            if (!String.IsNullOrEmpty(FunctionName))
                result = (String.Format("{0}({1})", FunctionName, result));
            if (_direction == ColumnOrderDirection.Desc)
                result = result + " DESC";
            return result;
        }
    }

    public class GroupByColumn : SelectColumn
    {
        public GroupByColumn(string columnName)
            : this(null, null, columnName)
        {
        }

        public GroupByColumn(string functionName, string tablePrefix, string columnName)
            : base(functionName, tablePrefix, columnName, null)
        {
        }
    }

    /// <summary>
    /// Marks itself literal and returns its text unchanged from both name methods, so prefix,
    /// function and alias are all ignored.
    /// </summary>
    public class LiteralSelectColumn : SelectColumn
    {
        public LiteralSelectColumn(string columnName)
            : base(columnName)
        {
            this._isLiteral = true;
        }

        protected override string getFullName(string tablePrefix)
        {
            return _columnName;
        }

        protected override string getNameWithPrefix(string tablePrefix)
        {
            return _columnName;
        }
    }
}
