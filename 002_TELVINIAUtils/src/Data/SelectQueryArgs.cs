/*
 * Collects the parts of a SELECT query for a builder such as MsSqlSelectQueryBuilder to turn into
 * SQL. These are the table, schema and alias, the columns, the WHERE and HAVING conditions, the
 * GROUP BY and ORDER BY columns, and DISTINCT and TOP. The three column lists are created in the
 * constructor and exposed without setters, so callers fill them through the Add methods. Each Add
 * method returns this for chaining. The string-based Add methods build their columns through
 * protected virtual create methods, which a subclass can override to change the column types.
 */
using System;
using System.Collections.Generic;

namespace TELVINIA.Utils.Data
{
    public class SelectQueryArgs
    {
        protected bool _distinct;
        /// <summary>
        /// A value of zero or below means no TOP clause is written. When _topPercent is set, the
        /// number is read as a percentage.
        /// </summary>
        protected int _top;
        protected bool _topPercent;

        protected string _queryName;
        protected string _tableName;
        /// <summary>
        /// Used as the prefix for every column and condition when the query is built. It is written
        /// as AS alias unless it equals the table name.
        /// </summary>
        protected string _tableAlias;
        /// <summary>
        /// Read by the builder's default getTableName, which is used only when no table name is
        /// set.
        /// </summary>
        protected string _DBSchema;

        protected List<SelectColumn> _columns;
        #region WHERE / HAVING

        protected Condition _where;

        #endregion

        #region GROUP BY

        protected List<SelectColumn> _groupBy;
        protected Condition _having;

        #endregion

        #region ORDER BY

        protected List<SelectColumn> _orderBy;

        #endregion

        #region SELECT (from sub query)

        /// <summary>
        /// Created on first access, so UserParams never returns null.
        /// </summary>
        private Dictionary<String, String> _userParams;

        #endregion

        public SelectQueryArgs()
        {
            _columns = new List<SelectColumn>();
            _groupBy = new List<SelectColumn>();
            _orderBy = new List<SelectColumn>();
        }

        public bool Distinct
        {
            get { return _distinct; }
            set { _distinct = value; }
        }

        public int Top
        {
            get { return _top; }
            set { _top = value; }
        }

        public bool TopPercent
        {
            get { return _topPercent; }
            set { _topPercent = value; }
        }

        /// <summary>
        /// The list itself is returned, so changes made by callers, and the * column the builder
        /// may add, show up here.
        /// </summary>
        public List<SelectColumn> Columns
        {
            get { return _columns; }
        }

        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public string TableAlias
        {
            get { return _tableAlias; }
            set { _tableAlias = value; }
        }

        public string DBSchema
        {
            get { return _DBSchema; }
            set { _DBSchema = value; }
        }

        #region WHERE / HAVING

        public Condition Where
        {
            get { return _where; }
            set { _where = value; }
        }


        #endregion

        #region GROUP BY

        public List<SelectColumn> GroupBy
        {
            get { return _groupBy; }
        }

        public Condition Having
        {
            get { return _having; }
            set { _having = value; }
        }
        #endregion

        #region ORDER BY

        public List<SelectColumn> OrderBy
        {
            get { return _orderBy; }
        }

        #endregion

        #region SELECT (from sub query)

        public Dictionary<String, String> UserParams
        {
            get
            {
                if (_userParams == null)
                    _userParams = new Dictionary<string, string>();
                return _userParams;
            }
        }
        #endregion
        #region Query Name
        public string QueryName
        {
            get { return _queryName; }
            set { _queryName = value; }
        }
        #endregion

        public SelectQueryArgs AddColumn(SelectColumn column)
        {
            Columns.Add(column);
            return this;
        }

        /// <summary>
        /// Adds the given column objects in order. The list must not be null.
        /// </summary>
        public SelectQueryArgs AddColumns(IList<SelectColumn> columns)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                Columns.Add(columns[i]);
            }
            return this;
        }

        public SelectQueryArgs AddColumn(string columnName)
        {
            Columns.Add(createSelectColumn(columnName));
            return this;
        }
        /// <summary>
        /// Kein Tabellenname wird dem Clolumn-Namen angehängt
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public SelectQueryArgs AddLiteralColumn(string columnName)
        {
            Columns.Add(createLiteralSelectColumn(columnName));
            return this;
        }

        /// <summary>
        /// A null array adds nothing. Each name becomes a column through createSelectColumn.
        /// </summary>
        public SelectQueryArgs AddColumns(params string[] columnNames)
        {
            if (columnNames != null)
            {
                for (int i = 0; i < columnNames.Length; i++)
                {
                    Columns.Add(createSelectColumn(columnNames[i]));
                }
            }
            return this;
        }

        public SelectQueryArgs AddColumns(IList<string> columnNames)
        {
            if (columnNames != null)
            {
                for (int i = 0; i < columnNames.Count; i++)
                {
                    Columns.Add(createSelectColumn(columnNames[i]));
                }
            }
            return this;

        }
        #region GROUP BY

        public SelectQueryArgs AddGroupBy(SelectColumn column)
        {
            GroupBy.Add(column);
            return this;
        }

        /// <summary>
        /// A name containing commas is split into one column per part, and empty parts, as in a,,b,
        /// are dropped. The parts are passed on as split, without trimming. columnName must not be
        /// null.
        /// </summary>
        public SelectQueryArgs AddGroupBy(string columnName)
        {
            //allow "column1, column2, column3" as column parameter
            string names = columnName;
            if (names.IndexOf(",") > -1)
            {
                string[] parts = names.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length; i++)
                {
                    GroupBy.Add(createGroupByColumn(parts[i]));
                }
            }
            else
                GroupBy.Add(createGroupByColumn(columnName));
            return this;
        }
        #endregion

        #region ORDER BY

        public SelectQueryArgs AddOrderBy(SelectColumn column)
        {
            OrderBy.Add(column);
            return this;
        }

        /// <summary>
        /// Works like AddGroupBy, but each part goes to OrderByColumn, which trims it and reads a
        /// trailing ASC or DESC. Name DESC, Id gives Name descending, then Id ascending.
        /// </summary>
        public SelectQueryArgs AddOrderBy(string columnName)
        {
            string names = columnName;
            if (names.IndexOf(",") > -1)
            {
                string[] parts = names.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length; i++)
                {
                    OrderBy.Add(createOrderByColumn(parts[i]));
                }
            }
            else
                OrderBy.Add(createOrderByColumn(columnName));
            return this;
        }

        #endregion

        /// <summary>
        /// Factory used by AddColumn(string) and by both string AddColumns overloads.
        /// </summary>
        protected virtual SelectColumn createSelectColumn(string columnName)
        {
            return new SelectColumn(columnName);
        }
        protected virtual SelectColumn createLiteralSelectColumn(string columnName)
        {
            return new LiteralSelectColumn(columnName);
        }

        /// <summary>
        /// Overriding this changes the column type that AddOrderBy(string) produces for each part.
        /// </summary>
        protected virtual SelectColumn createOrderByColumn(string columnName)
        {
            return new OrderByColumn(columnName);
        }

        protected virtual SelectColumn createGroupByColumn(string columnName)
        {
            return new GroupByColumn(columnName);
        }

    }
}
