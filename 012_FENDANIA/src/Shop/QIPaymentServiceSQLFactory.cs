using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;

namespace FENDANIA.Shop {

    /// <summary>
    /// Payment services are stored per payment method and goods item (the charge of the payment); the
    /// method's name is read from the "PaymentMethods" table and the goods item by its IC and U.
    /// </summary>
    public class QIPaymentServiceSQLFactory : QIEntitySQLFactoryBase<QIPaymentService> {
        private readonly string _sqlTableName = "PaymentServices";

        public QIPaymentServiceSQLFactory() {
            initialize();
        }

        public QIPaymentServiceSQLFactory(SqlConnection connection) : base(connection) {
            initialize();
        }

        public QIPaymentServiceSQLFactory(string connectionString) : base(connectionString) {
            initialize();
        }

        private void initialize() {
            base.initialize(_sqlTableName, QIPaymentService.EntityProperties);
        }

        protected override IEnumerable<QIPaymentService> getEntities(Condition condition, string orderBy, int maxCount) {
            // The two tables share no column name, so conditions and ordering need no table alias.
            string sqlMaxCount = maxCount > 0 && maxCount < Int32.MaxValue ? "TOP " + maxCount.ToString() : String.Empty;
            string sqlCondition = condition != null ? "WHERE " + condition.ToString() : String.Empty;
            string sqlOrderBy = !String.IsNullOrEmpty(orderBy) ? "ORDER BY " + orderBy : String.Empty;
            string sqlString = String.Format("SELECT {0} t1.[InternalID], t1.[PaymentMethodIC], t1.[PaymentMethodU], t2.[PaymentMethodName], t1.[LimitPrice], t1.[GoodsIC], t1.[GoodsU] FROM {1} t1 inner join {2} t2 on t2.IC = t1.PaymentMethodIC and t2.U = t1.PaymentMethodU {3} {4}",
                sqlMaxCount, SqlHelper.MakeTableName(dbSchema, this.TableName), SqlHelper.MakeTableName(dbSchema, "qi_PaymentMethods"), sqlCondition, sqlOrderBy);

            List<String> columnNameList = new List<string>();
            ArrayList entityArrayList = getSqlHelper().ExecSqlReaderToArrayList(sqlString, columnNameList);
            // As for shipment services, null (not an empty sequence) when no rows match.
            if (entityArrayList.Count == 0) return null;
            List<QIPaymentService> entityList = new List<QIPaymentService>();
            foreach (object[] values in entityArrayList) {
                QIPaymentService entity = createEntityInstance();
                for (int i = 0; i < 5; i++)
                    setEntityProperty(null, entity, columnNameList[i], values[i]);
                // The goods item carrying the payment's charge; none when the row names no goods.
                IQIGoods goodsItem = null;
                if (values[5] != null && values[5] != DBNull.Value)
                    goodsItem = PortalController.Entity.GetEntityByICU<IGoods>(Convert.ToInt64(values[5]), Convert.ToInt32(values[6])) as IQIGoods;
                setEntityProperty(null, entity, "PaymentGoodsItem", goodsItem);
                entityList.Add(entity);
            }
            return entitiesCreated(entityList.ToArray());
        }
    }
}
