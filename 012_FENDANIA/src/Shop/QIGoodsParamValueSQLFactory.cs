/*
 * Loads and saves QIGoodsParamValue entities against the GoodsParamValues table. Standard queries
 * join the parameter and parameter value tables under the aliases param and value and select
 * columns with matching prefixes, while computed and nested properties are kept out of
 * persistence. GetGoodsParamValues instead runs its own recursive query for one goods item, builds
 * parameter, parameter value and parameter group entities straight from the rows, links groups to
 * their parents, and drops duplicate unassigned entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
  public class QIGoodsParamValueSQLFactory : QIEntitySQLFactoryBase<QIGoodsParamValue>
  {
    #region Constructors ---------------------------------------------------

    public QIGoodsParamValueSQLFactory()
      : base()
    {
      initialize();
    }

    public QIGoodsParamValueSQLFactory(SqlConnection connection)
      : base(connection)
    {
      initialize();
    }

    public QIGoodsParamValueSQLFactory(string connectionString)
      : base(connectionString)
    {
      initialize();
    }

    #endregion Constructors ------------------------------------------------

    public IQIGoodsParamValue[] GetGoodsParamValues(long goodsIC, int goodsU)
    {
      // The recursive part adds one row per parent group of a group already found, with all
      // parameter columns null, GroupOrder 0 and ParentGroupOrder 999; those rows carry no parent
      // of their own, so the recursion stops after one level. Missing orders default to 999, and
      // the goods keys are formatted from long and int values.
      string sql = string.Format(@"
;WITH SubQuery
AS
(
  SELECT p.IC ParamIC, p.U ParamU, p.ParamCode, p.ParamName, p.ParamType, p.MeasurementUnitIC, p.MeasurementUnitU, gpv.Note, gpv.TextValue, gpv.Value, gpv.Existence, gpv.ParamValueIC, pv.ParamValue, pg.IC ParamGroupIC, pg.U ParamGroupU, pg.ParamGroupName, COALESCE(ppg.[Order], 999) GroupOrder, pgr.ParentParamGroupIC, pgr.ParentParamGroupU, COALESCE(pgr.[Order], 999) ParentGroupOrder
  FROM qi_GoodsParamValues gpv
  INNER JOIN qi_Params p ON p.IC = gpv.ParamIC AND p.U = gpv.ParamU
  LEFT JOIN qi_ParamValues pv ON pv.IC = gpv.ParamValueIC AND pv.U = gpv.ParamValueU
  LEFT JOIN qi_ParamParamGroups ppg ON ppg.ParamIC = p.IC AND ppg.ParamU = p.U
  LEFT JOIN qi_ParamGroups pg ON pg.IC = ppg.ParamGroupIC AND pg.U = ppg.ParamGroupU
  LEFT JOIN qi_ParamGroupRelations pgr ON pg.IC = pgr.ParamGroupIC AND pg.U = pgr.ParamGroupU
  WHERE gpv.GoodsIC = {0} AND gpv.GoodsU = {1}
  
  UNION ALL

  SELECT null, null, null, null, null, null, null, null, null, null, null, null, null, pg.IC ParamGroupIC, pg.U ParamGroupU, pg.ParamGroupName, 0, null, null, 999 
  FROM qi_ParamGroups pg 
  INNER JOIN SubQuery sq ON pg.IC = sq.ParentParamGroupIC AND pg.U = sq.ParentParamGroupU
)
SELECT DISTINCT  *
FROM SubQuery
ORDER BY ParentGroupOrder, GroupOrder
", goodsIC.ToString(), goodsU.ToString());
      TELVINIA.Utils.Data.ISqlBasedProvider sqlHelper = getSqlHelper();
      System.Data.DataSet ds = sqlHelper.ExecSqlDataSet(sql);
      // Only the first result table is read.
      System.Data.DataTable table = ds.Tables[0];

      List<IQIGoodsParamValue> result = new List<IQIGoodsParamValue>();
      // Groups found so far, reused so every item in the same group shares one QIParamGroup
      // instance.
      List<QIParamGroup> groupsList = new List<QIParamGroup>();
      foreach (System.Data.DataRow row in table.Rows)
      {
        QIParamGroup pg = null;
        // Parent-group rows from the recursive part only register a group here; they have no
        // ParamIC and add no item.
        if (!row.IsNull("ParamGroupIC"))
        {
          // Direct unboxing requires these columns to come back as bigint and int exactly; another
          // SQL type would throw InvalidCastException.
          long pgIC = (long)row["ParamGroupIC"];
          int pgU = (int)row["ParamGroupU"];
          pg = groupsList.FirstOrDefault(g => g.Equals(pgIC, pgU));
          if (pg == null)
          {
            pg = new QIParamGroup();
            pg["IC"] = pgIC;
            pg["U"] = pgU;
            pg["ParamGroupName"] = row["ParamGroupName"];
            // Parent keys are stored under "System." names for the linking pass below.
            pg["System.ParentParamGroupIC"] = row["ParentParamGroupIC"];
            pg["System.ParentParamGroupU"] = row["ParentParamGroupU"];
            pg["ParentGroupOrder"] = row["ParentGroupOrder"];


            groupsList.Add(pg);
          }
        }

        // Every row with a parameter becomes one item, so a parameter in two groups gives two
        // items until the RemoveAll below.
        if (!row.IsNull("ParamIC"))
        {
          QIGoodsParamValue item = new QIGoodsParamValue();
          item.GoodsIC = goodsIC;
          item.GoodsU = goodsU;
          item["ParamIC"] = row["ParamIC"];
          item["ParamU"] = row["ParamU"];
          item["Value"] = row["Value"];
          item["Existence"] = row["Existence"];
          item["Note"] = row["Note"];
          item["TextValue"] = row["TextValue"];
          QIParam param = new QIParam();
          param["IC"] = row["ParamIC"];
          param["U"] = row["ParamU"];
          param["ParamCode"] = row["ParamCode"];
          param["ParamName"] = row["ParamName"];
          param["ParamType"] = row["ParamType"];
          param["MeasurementUnitIC"] = row["MeasurementUnitIC"];
          param["MeasurementUnitU"] = row["MeasurementUnitU"];
          // A parameter without a group on its row keeps no ParamGroup and no ParamGroupOrder.
          if (pg != null)
          {
            param.ParamGroup = pg;
            param["ParamGroupOrder"] = row["GroupOrder"];
          }
          item.Param = param;

          // The nested value gets only its text and the parameter keys from the row.
          if (!row.IsNull("ParamValueIC"))
          {
            QIParamValue pv = new QIParamValue();
            pv["ParamValue"] = row["ParamValue"];
            pv["ParamIC"] = row["ParamIC"];
            pv["ParamU"] = row["ParamU"];
            item.ParamValue = pv;
          }
          result.Add(item);
        }
      }


      // Runs after all rows are read, so parent groups that appear later in the ordering can still
      // be found.
      for (int i = 0; i < groupsList.Count; i++)
      {
        QIParamGroup pg = groupsList[i];
        if (!pg.IsPropertyEmpty("System.ParentParamGroupIC"))
        {
          object objParentIC = pg["System.ParentParamGroupIC"];
          long parentIC;
          // The parent key may arrive as int or long; any other type is parsed from its string
          // form.
          if (objParentIC is int || objParentIC is long)
            parentIC = Convert.ToInt64(objParentIC);
          else
            parentIC = long.Parse(objParentIC.ToString());
          for (int j = 0; j < groupsList.Count; j++)
          {
            QIParamGroup otherPg = groupsList[j];
            // Takes the first group with the same IC; the U part of the parent key is not
            // compared.
            if (otherPg.IC == parentIC)
            {
              pg.ParentGroup = otherPg;
              break;
            }
          }
        }
      }

      //Remove all items where there is another duplicate item (ParamGroupIC different) and where the ParamGroupOrder is 999 (non assigned params, just assigned to some other param group that was not selected). This avoids that the user has that duplicate item (with 999 ParamGroupOrder), in the UI.
      result.RemoveAll(i => result.Exists(i2 => i2.ParamIC == i.ParamIC && i2.Param.ParamGroup?.IC != i.Param.ParamGroup?.IC && i.Param.ParamGroupOrder == 999));

      // Example for the removal above: parameter 5 in group 10 with order 2 and in group 11 with
      // order 999 keeps only the group 10 item; if both copies had order 999 and different groups,
      // both would be removed.
      return result.ToArray();
    }

    #region Private methods ------------------------------------------------

    private void initialize()
    {
      // _sqlTableName is assigned by its field initializer before any constructor body runs, so it
      // is already set here.
      base.initialize(_sqlTableName, QIGoodsParamValue.EntityProperties);
      // The identity is the whole set of stored fields rather than one key: the fields Equals
      // compares, plus TextValue.
      identityColumnName = "GoodsIC, GoodsU, ParamIC, ParamU, Value, Existence, ParamValueIC, ParamValueU, Note, TextValue";
      checkForExistenceOnSave = true;
      pagingSupported = false;
      // Factories for the joined entities, used for their table names in addJoinsToSqlQuery and
      // their column lists in getSelectSQLColumnList.
      _paramFact = EntityHelper.GetEntityFactory<IQIParam>();
      _paramValueFact = EntityHelper.GetEntityFactory<IQIParamValue>();
    }

    protected override string[] getSelectSQLColumnList()
    {
      // The list is built once per factory under syncLock and then returned from _cols on every
      // call.
      lock (syncLock)
      {
        if (_cols == null)
        {
          List<string> colsList = new List<string>();
          for (int i = 0; i < sqlColumns.Length; i++)
          {
            // Own columns are qualified with the table name so they do not clash with the joined
            // tables.
            colsList.Add(TableName + "." + SqlHelper.MakeColumnName(sqlColumns[i]));
          }
          string[] cols = (_paramFact as EntitySQLFactoryBase).GetSelectSQLColumnList();
          for (int i = 0; i < cols.Length; i++)
          {
            // Aliases take the form [param.Name], the prefix that QIGoodsParamValue.hasProperty
            // admits and its Param getter copies back.
            colsList.Add(string.Format("{0}.{1} as [{0}.{1}]", "param", SqlHelper.MakeColumnName(sqlColumns[i])));
          }
          cols = (_paramValueFact as EntitySQLFactoryBase).GetSelectSQLColumnList();
          for (int i = 0; i < cols.Length; i++)
          {
            // Same alias form with the value prefix, which the ParamValue getter reads back.
            colsList.Add(string.Format("{0}.{1} as [{0}.{1}]", "value", SqlHelper.MakeColumnName(sqlColumns[i])));
          }

          // The barrier keeps the list complete before _cols is published.
          System.Threading.Thread.MemoryBarrier();
          _cols = colsList.ToArray();
        }

        return _cols;
      }
    }

    protected override bool isPropertyPersistable(IEntityPropertyMapper mapper, QIGoodsParamValue entity, string propertyName, bool isSaveQuery)
    {
      // Lower-casing lets the ordinal comparisons match any casing of the name.
      string p = propertyName.ToLowerInvariant();
      // These are computed or nested properties of the entity with no column in the table, so they
      // are kept out of the query.
      if ("param".Equals(p, StringComparison.Ordinal)
        || "paramname".Equals(p, StringComparison.Ordinal)
        || "paramtype".Equals(p, StringComparison.Ordinal)
        || "paramcode".Equals(p, StringComparison.Ordinal)
        || "paramvalue".Equals(p, StringComparison.Ordinal)
        || "currentvalue".Equals(p, StringComparison.Ordinal)
        || "currentvalueansi".Equals(p, StringComparison.Ordinal))
        return false;
      return base.isPropertyPersistable(mapper, entity, propertyName, isSaveQuery);
    }

    /// <summary>
    /// These four columns may be null; under CurrentValue's rules each ParamType reads only one of
    /// Value, Existence or the selected parameter value.
    /// </summary>
    private static string[] _nullable = new string[] {  "value", "existence", "paramvalueic", "paramvalueu" };
    protected override bool columnAllowsNull(string columnName)
    {
      if (Array.IndexOf(_nullable, columnName.ToLowerInvariant()) > -1)
        return true;
      return base.columnAllowsNull(columnName);
    }

    protected override string addJoinsToSqlQuery(string queryType, string sql)
    {
      string newSql = base.addJoinsToSqlQuery(queryType, sql);
      newSql = newSql.Replace("/*JOIN*/", string.Format("INNER JOIN {0} param ON param.IC = {1}.ParamIC AND param.U = {1}.ParamU /*JOIN*/", _paramFact.FullTableName, TableName));
      // The parameter join is INNER, so rows whose parameter is missing drop out; this LEFT join
      // keeps rows with no selected value, leaving the value columns null.
      newSql = newSql.Replace("/*JOIN*/", string.Format("LEFT JOIN {0} value ON value.IC = {1}.ParamValueIC AND value.U = {1}.ParamValueU /*JOIN*/", _paramValueFact.FullTableName, TableName));
      return newSql;
    }

    private string _sqlTableName = "GoodsParamValues";
    /// <summary>
    /// Both factories are set in initialize and stay null before it runs.
    /// </summary>
    private IEntityFactory _paramFact = null;
    private IEntityFactory _paramValueFact = null;
    private string[] _cols = null;
    #endregion Private methods ---------------------------------------------
  }
}
