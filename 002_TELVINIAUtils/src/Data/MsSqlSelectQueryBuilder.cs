using System;
using System.Collections.Generic;
using System.Text;

namespace TELVINIA.Utils.Data
{
    public class MsSqlSelectQueryBuilder
    {
        /// <summary>
        /// When true, the template puts SELECT, FROM and JOIN in a derived table named __tbl, and
        /// WHERE, GROUP BY, HAVING and ORDER BY are applied to that table from outside.
        /// </summary>
        private bool _encapsulate = false;

        /// <summary>
        /// Set by BuildQuery and read by buildQuery and the hooks. It holds only the args of the
        /// latest call, so one instance cannot build two queries at the same time.
        /// </summary>
        protected SelectQueryArgs queryArgs;

        public string BuildQuery(SelectQueryArgs queryArgs)
        {
            this.queryArgs = queryArgs;
            return buildQuery();
        }

        public bool Encapsulate
        {
            get { return _encapsulate; }
            set { _encapsulate = value; }
        }

        /// <summary>
        /// The markers are SQL block comments, so a marker that is left unreplaced does not change
        /// the statement.
        /// </summary>
        protected virtual string queryTemplate
        {
            get
            {
                if (_encapsulate)
                    return "SELECT * FROM(SELECT /*DISTINCT*/ /*TOP*/ /*COLUMNS*/ FROM /*TABLENAME*/ /*JOIN*/) __tbl /*WHERE*/ /*GROUP*/ /*HAVING*/ /*ORDER*/\n";
                else
                    return "SELECT /*DISTINCT*/ /*TOP*/ /*COLUMNS*/ FROM /*TABLENAME*/ /*JOIN*/ /*WHERE*/ /*GROUP*/ /*HAVING*/ /*ORDER*/\n";
            }
        }

        protected virtual string buildQuery()
        {
            StringBuilder query = new StringBuilder(queryTemplate);
            try
            {
                // Every marker is replaced with clause text or with an empty string;
                // StringBuilder.Replace acts on every occurrence.
                query.Replace("/*DISTINCT*/", queryArgs.Distinct ? "DISTINCT" : "");

                List<SelectColumn> columns = queryArgs.Columns;
                // An empty Columns list is filled through addColumns, by default with a single *
                // column, and that column stays in the caller's args.
                if (columns.Count == 0)
                {
                    addColumns(columns);
                }

                // The count is checked again because an override of addColumns may add nothing, in
                // which case * is written directly.
                if (columns.Count > 0)
                {
                    string[] columnNames = new string[columns.Count];
                    for (int i = 0; i < columns.Count; i++)
                    {
                        SelectColumn col = columns[i];
                        // The alias overwrites any prefix the column already had, and a null alias
                        // clears it. Example: alias u and column Id give u. followed by Id as
                        // SqlHelper.MakeColumnName formats it.
                        col.TablePrefix = queryArgs.TableAlias;
                        columnNames[i] = getColumnFullName(col);
                    }
                    query.Replace("/*COLUMNS*/", String.Join(",", columnNames));
                }
                else
                {
                    query.Replace("/*COLUMNS*/", "*");
                }

                string tableName;

                tableName = queryArgs.TableName;
                // getTableName is used only when TableName is null or empty. If it also gives
                // nothing, building stops with an exception.
                if (string.IsNullOrEmpty(tableName))
                {
                    tableName = getTableName();
                    if (string.IsNullOrEmpty(tableName))
                        throw new Exception("Table name not defined.");
                }
                // AS is written only when an alias is set and differs from the table name.
                // TableName Users with alias u gives Users AS u, while alias Users gives just
                // Users.
                if (string.IsNullOrEmpty(queryArgs.TableAlias) || queryArgs.TableAlias.Equals(tableName))
                    query.Replace("/*TABLENAME*/", tableName);
                else
                    query.Replace("/*TABLENAME*/", tableName + " AS " + queryArgs.TableAlias);

                string whereStr = String.Empty;
                if (queryArgs.Where != null)
                {
                    whereStr = getCondition(queryArgs.Where, queryArgs.TableAlias);
                }
                // A condition that renders to an empty string counts as no condition, so no bare
                // WHERE keyword is written.
                if (!String.IsNullOrEmpty(whereStr))
                    query.Replace("/*WHERE*/", "WHERE " + whereStr);
                else
                    query.Replace("/*WHERE*/", "");


                // GROUP BY and ORDER BY use getNameWithPrefix instead of getColumnFullName, so
                // column aliases are left out there; OrderByColumn adds DESC through its override.
                if (queryArgs.GroupBy.Count > 0)
                {
                    string[] columnNames = new string[queryArgs.GroupBy.Count];
                    for (int i = 0; i < queryArgs.GroupBy.Count; i++)
                    {
                        SelectColumn col = queryArgs.GroupBy[i];
                        col.TablePrefix = queryArgs.TableAlias;
                        columnNames[i] = getNameWithPrefix(col);
                    }
                    query.Replace("/*GROUP*/", "GROUP BY " + String.Join(",", columnNames));
                }
                else
                {
                    query.Replace("/*GROUP*/", "");
                }

                whereStr = String.Empty;
                if (queryArgs.Having != null)
                {
                    whereStr = getCondition(queryArgs.Having, queryArgs.TableAlias);
                }
                if (!String.IsNullOrEmpty(whereStr))
                    query.Replace("/*HAVING*/", "HAVING " + whereStr);
                else
                    query.Replace("/*HAVING*/", "");


                if (queryArgs.OrderBy.Count > 0)
                {
                    string[] columnNames = new string[queryArgs.OrderBy.Count];
                    for (int i = 0; i < queryArgs.OrderBy.Count; i++)
                    {
                        SelectColumn col = queryArgs.OrderBy[i];
                        col.TablePrefix = queryArgs.TableAlias;
                        columnNames[i] = getNameWithPrefix(col);
                    }
                    string orderBy = String.Join(",", columnNames);

                    // SQL Server rejects ORDER BY items that are not in the select list of a
                    // DISTINCT query, so a NEWID() order is applied to an outer query wrapped
                    // around the DISTINCT one. The inner TOP marker is removed and a new marker is
                    // inserted in the outer SELECT, so the TOP step below limits the shuffled
                    // rows. Only ORDER BY text equal to NEWID(), ignoring case, takes this path.
                    if (queryArgs.Distinct && "NEWID()".Equals(orderBy, StringComparison.InvariantCultureIgnoreCase))
                    {
                        query.Replace("/*TOP*/", "");
                        query.Insert(0, "SELECT /*TOP*/ * FROM\r\n(");
                        query.Replace("/*ORDER*/", ") AS [_random_wrapper_tbl]\r\nORDER BY " + orderBy + "\r\n");
                    }
                    else
                    {
                        query.Replace("/*ORDER*/", "ORDER BY " + orderBy);
                    }

                }
                else
                {
                    query.Replace("/*ORDER*/", "");
                }

                // This step must come after the ORDER step, because that step may move the TOP
                // marker. A Top of zero or below writes nothing; Top 10 with TopPercent gives TOP
                // 10 PERCENT.
                if (queryArgs.Top > 0)
                {
                    query.Replace("/*TOP*/", "TOP " + queryArgs.Top.ToString() + (queryArgs.TopPercent ? " PERCENT" : ""));
                }
                else
                {
                    query.Replace("/*TOP*/", "");
                }

            }
            finally
            {
            }

            return query.ToString();
        }

        /// <summary>
        /// Reached only when TableName is empty. It passes DBSchema and TableName to
        /// SqlHelper.MakeTableName.
        /// </summary>
        protected virtual string getTableName()
        {
            return SqlHelper.MakeTableName(queryArgs.DBSchema, queryArgs.TableName);
        }

        /// <summary>
        /// Default filler for an empty select list. It adds to the args' own list, so the column
        /// remains there after the build.
        /// </summary>
        protected virtual void addColumns(List<SelectColumn> columns)
        {
            columns.Add(new SelectColumn("*"));
        }

        protected virtual string getColumnFullName(SelectColumn column)
        {
            return column.GetFullName();
        }

        protected virtual string getNameWithPrefix(SelectColumn column)
        {
            return column.GetNameWithPrefix();
        }

        /// <summary>
        /// Renders a condition with the table alias through Condition.ToString. It is used for both
        /// WHERE and HAVING.
        /// </summary>
        protected virtual string getCondition(Condition cond, string tableAlias)
        {
            return cond.ToString(tableAlias);
        }

    }
}
