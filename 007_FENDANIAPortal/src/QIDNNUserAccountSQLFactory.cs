/*
 * Adjusts the user SQL factory's load, save, delete and null-column rules for user accounts. After
 * entities are created, each one's login is recorded. Before saving, an account with no password
 * gets a "#" marker. On forced updates, ClearPassword is decoded, first with AES and then with
 * RC6, and the question, answer and user-data columns are left out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace FENDANIA.Portal {
    public class QIDNNUserAccountSQLFactory : QIUserSQLFactory {
        public QIDNNUserAccountSQLFactory() : base() { }

        public QIDNNUserAccountSQLFactory(SqlConnection connection) : base(connection) { }

        public QIDNNUserAccountSQLFactory(string connectionString) : base(connectionString) { }

        protected override IEnumerable<QIUser> entitiesCreated(IEnumerable<QIUser> entities) {
            if (entities != null) {
                foreach (QIUser e in entities) {
                    // Copies each loaded entity's Login into __internalOrgLogin before the base
                    // class handles the list.
                    e.__internalOrgLogin = e.Login;
                }
            }
            return base.entitiesCreated(entities);
        }

        protected override void saveEntity(QIUser entity, string[] updateTestColumns, bool useTransaction) {
            IEntityPropertyMapper mapper = PortalController.Entity.GetEntityPropertyMapper(entity);
            // With neither password set, "#" marks that nothing needs decoding, so the
            // forced-update block below is skipped.
            if (entity.ClearPassword == null && entity.Password == null) {
                mapper.SetProperty(entity, "ClearPassword", "#");
            }
            string clearPassword = mapper.GetProperty(entity, "ClearPassword") as string;
            if ((entity.State & EntityState.ForceUpdate) == EntityState.ForceUpdate && (!"#".Equals(clearPassword))) {
                try {
                    FENDANIA.Portal.Security.AesQI asEexQi = new Security.AesQI();
                    // If AES decryption throws FormatException, the value is decoded with RC6 and
                    // its built-in key instead.
                    clearPassword = asEexQi.Decrypt(entity.ClearPassword);
                }
                catch (FormatException) {
                    TELVINIA.Utils.Security.RC6_QI qiSec = new TELVINIA.Utils.Security.RC6_QI(TELVINIA.Utils.Security.RC6_QI.RC6Key, true);
                    clearPassword = (string)qiSec.DecodeQIText(entity.ClearPassword);
                }
                entity.ClearPassword = clearPassword;
            }

            // Calls the base event directly, because this class's own override is empty, so the
            // event is raised only here.
            base.invokeBeforeEntitySavedEvent(entity);
            if (entity.LoginType == (int)LoginType.Normal) {
                base.saveEntity(entity, updateTestColumns, useTransaction);
            }
            else base.saveEntity(entity, updateTestColumns, useTransaction);
        }


        protected override bool checkUpdateColumnForSave(QIUser entity, string colName) {
            if ((entity.State & EntityState.ForceUpdate) == EntityState.ForceUpdate) {
                // Returning false leaves these three columns out of a forced update; all other
                // columns are allowed.
                if (colName.Equals("ControlQuestion") || colName.Equals("Answer") || colName.Equals("UserData")) return false;
            }
            return true;
        }

        protected override void invokeBeforeEntitySavedEvent(QIUser entity) {
        }


        /// <summary>
        /// A null entity is ignored rather than passed to the base class.
        /// </summary>
        protected override void removeEntity(QIUser entity) {
            if (entity != null) {
                base.removeEntity(entity);
            }
        }

        protected override bool columnAllowsNull(string columnName) {
            // Names in the list below are nullable; any other column falls back to the base class
            // rule.
            int nullableIndex = Array.IndexOf(_nullableColumns, columnName);
            if (nullableIndex > -1) return true;
            return base.columnAllowsNull(columnName);
        }

        private static readonly string[] _nullableColumns = new string[] {
            "OrganizationIC",
            "OrganizationU",
            "UserName",
            "Email",
            "PersonIC",
            "PersonU",
            "ControlQuestion",
            "Answer",
            "XMLRegistrationData",
            "UserData",
            "ErrorMessage",
            "SyncStartDate",
            "SyncEndDate",
            "SyncLastCallDate"
        };
    }
}
