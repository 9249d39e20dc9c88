/*
 * Reads distinguishing-attribute definitions and values from the database through string-formatted
 * SELECT statements and turns each result row into a definition or value object. The query methods
 * only build SQL for one table or join, filtered by IC/U pairs, and then hand it to one of two row
 * mappers. Each mapper opens its own SqlHelper on the portal connection string. Both mappers
 * return null rather than an empty list when no rows come back, so every caller must check for
 * null.
 */
namespace FENDANIA.Shop
{
    using TELVINIA.Utils;
    using TELVINIA.Utils.Data;
    using FENDANIA.Portal;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class QIGoodsDAHelper
	{
        public static IList<QIGoodsDADefinition> GetGoodsDAList(QIGoodsDistingAttrs owner, IQIGoods goods)
        {
            // A zero group IC returns null at once, without querying the database.
            if (goods.DistingAttrGroupIC == 0)
                return null;

            // The column order here is the positional layout that createGoodsDAList reads, so
            // adding or reordering columns must be mirrored there.
            string strSql = string.Format("SELECT IC, U, DistingAttrGroupIC, DistingAttrGroupU, AttributeIC, AttributeU, Name, InputValueType, ParentIC, ParentU, DefaultValueIC, DefaultValueU, Hidden FROM {0} " +
                " WHERE DistingAttrGroupIC = {1} AND DistingAttrGroupU = {2}", SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_GoodsDistingAttrGroups"), goods.DistingAttrGroupIC, goods.DistingAttrGroupU);
            return createGoodsDAList(strSql, owner);
        }

        /// <summary>
        /// The using block disposes the SqlHelper on every exit, including the early null return.
        /// </summary>
        internal static IList<QIGoodsDADefinition> createGoodsDAList(string sql, QIGoodsDistingAttrs owner)
        {
            using (SqlHelper objSqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                // The parameter list stays empty because all values are already formatted into the
                // SQL text.
                System.Collections.Generic.List<string> parameters = new System.Collections.Generic.List<string>();

                ArrayList list = objSqlHelper.ExecSqlReaderToArrayList(sql, parameters);
                // Null or zero rows yields null, not an empty list.
                if (list == null || list.Count == 0)
                    return null;
                IList<QIGoodsDADefinition> result = new List<QIGoodsDADefinition>();
                for (int i = 0; i < list.Count; i++)
                {
                    object[] attrArray = list[i] as object[];
                    // Columns 2 and 3 (the group IC/U) are skipped. The casts require IC columns
                    // to arrive as long and U columns as int, otherwise they throw
                    // InvalidCastException. DBNull in the parent and default-value columns maps to
                    // 0, so a row with NULL ParentIC gets ParentIC 0.
                    QIGoodsDADefinition ent = new QIGoodsDADefinition(owner,
                        (long)attrArray[0], //ic
                        (int)attrArray[1], //u
                        (long)attrArray[4], //AttributeIC
                        (int)attrArray[5], //AttributeU
                        attrArray[6] as string, //Name
                        (int)attrArray[7], //InputValueType
                        attrArray[8] is DBNull ? 0 : (long)attrArray[8], //ParentIC
                        attrArray[9] is DBNull ? 0 : (int)attrArray[9], //ParentU
                        attrArray[10] is DBNull ? 0 : (long)attrArray[10], // DefaultValueIC
                        attrArray[11] is DBNull ? 0 : (int)attrArray[11], // DefaultValueU
                        Tools.ToBool(attrArray[12])
                        );
                    result.Add(ent);
                }
                return result;
            }
        }

        internal static IQIGoodsDistingAttrValue getAttrValue(long ic, int u)
        {
            // IC 0 returns null without a query.
            if (ic == 0)
                return null;
            string sql = string.Format("SELECT IC, U, AttributeIC, AttributeU, Value, DisplayValue FROM {0} WHERE IC = {1} AND U = {2}", SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_DistingAttrValues"), ic, u);
            // Filters on the full IC/U key. Only the first row is returned if several match, and
            // null if none match.
            var list = createValuesList(sql);
            if (list == null || list.Count == 0)
                return null;
            return list[0];
        }

        /// <summary>
        /// Returns every value of the attribute, or null when it has none.
        /// </summary>
        internal static IList<IQIGoodsDistingAttrValue> getAllAttrValues(long attributeIC, int attributeU)
        {
            string sql = string.Format("SELECT IC, U, AttributeIC, AttributeU, Value, DisplayValue FROM {0} " +
                " WHERE AttributeIC = {1} AND AttributeU = {2}", SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_DistingAttrValues"), attributeIC, attributeU);
            return createValuesList(sql);
        }

        internal static IList<IQIGoodsDistingAttrValue> getGoodsAttrValues(long attributeIC, int attributeU, long distingAttrGroupValueIC, int distingAttrGroupValueU)
        {
            // Joining the goods link table to the value table restricts the result to values of
            // the given attribute that are attached to the given group value.
            string sql = string.Format("SELECT v.IC, v.U, v.AttributeIC, v.AttributeU, v.Value, v.DisplayValue FROM {0} gv INNER JOIN {1} v ON v.IC = gv.ValueIC and v.U = gv.ValueU " +
                " WHERE gv.DistingAttrGroupValueIC = {2} AND gv.DistingAttrGroupValueU = {3} AND v.AttributeIC = {4} AND v.AttributeU = {5}", SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_GoodsDistingAttrValues"),
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_DistingAttrValues"), distingAttrGroupValueIC, distingAttrGroupValueU, attributeIC, attributeU);
            return createValuesList(sql);
        }

        /// <summary>
        /// Vrati seznam hodnot daneho atributu dane hodnoty parentu
        /// </summary>
        public static IList<IQIGoodsDistingAttrValue> GetRelatedValues(long attributeIC, int attributeU, long parentValueIC, int parentValueU)
        {
            // Uses the same join shape as getGoodsAttrValues, but through the relations table and
            // filtered on a parent value instead of a group value.
            string sql = string.Format("SELECT v.IC, v.U, v.AttributeIC, v.AttributeU, v.Value, v.DisplayValue FROM {0} rel INNER JOIN {1} v ON v.IC = rel.ValueIC and v.U = rel.ValueU " +
                " WHERE rel.ParentValueIC = {2} AND rel.ParentValueU = {3} AND v.AttributeIC = {4} AND v.AttributeU = {5} ", 
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_DistingAttrValueRelations"),
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_DistingAttrValues"), 
                parentValueIC, parentValueU, attributeIC, attributeU);
            return createValuesList(sql);
        }

        /// <summary>
        /// Every SELECT fed to this mapper must return IC, U, AttributeIC, AttributeU, Value and
        /// DisplayValue in exactly this order.
        /// </summary>
        private static IList<IQIGoodsDistingAttrValue> createValuesList(string sql)
        {
            using (SqlHelper objSqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                System.Collections.Generic.List<string> parameters = new System.Collections.Generic.List<string>();

                ArrayList list = objSqlHelper.ExecSqlReaderToArrayList(sql, parameters);
                if (list == null || list.Count == 0)
                    return null;

                IList<IQIGoodsDistingAttrValue> result = new List<IQIGoodsDistingAttrValue>();
                for (int i = 0; i < list.Count; i++)
                {
                    object[] attrArray = list[i] as object[];
                    // Value and DisplayValue are read with "as string", so a DBNull column becomes
                    // null instead of throwing.
                    QIGoodsDistingAttrValue attr = new QIGoodsDistingAttrValue(
                        (long)attrArray[0], //ic
                        (int)attrArray[1], //u
                        (long)attrArray[2], //AttributeIC
                        (int)attrArray[3],//AttributeU
                        attrArray[4] as string, //Value
                        attrArray[5] as string
                        );
                    result.Add(attr);
                }
                return result;
            }
        }
    }
}
