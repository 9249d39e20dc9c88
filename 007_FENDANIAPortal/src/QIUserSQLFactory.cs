/*
 * SQL factory for users in the Logins table that controls what is written on save. initialize
 * drops ClearPassword and ClearAnswer from the property list, so those values never map to
 * columns. entityMappings resolves the column list from the IUser mapper, and sqlColumns reuses
 * it. saveEntity prepares each user before the base save: it may decode ClearPassword for deleted
 * users, clear or rebuild the registration XML, and force ProcessStatus. isPropertyPersistable and
 * checkUpdateColumnForSave then filter the columns that save writes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	public class QIUserSQLFactory : QIEntitySQLFactoryBase<QIUser>
	{
		private IEntity _instance;

		private readonly string _sqlTableName = "Logins";
		private IEntityPropertyMapper mapper = null;
		/// <summary>
		/// Columns that accept NULL in addition to those the base allows.
		/// </summary>
		private static readonly string[] _nullableColumns =
			new string[]
			{
				"OrganizationIC",
				"OrganizationU",
				"NextOrganizationIC",
				"NextOrganizationU",
				"UserName",
				"Email",
				"PersonIC",
				"PersonU",
				"ControlQuestion", "Answer",
				"XMLRegistrationData",
				"UserData",
				"ErrorMessage",
				"SyncStartDate",
				"SyncEndDate",
				"SyncLastCallDate"
			};
		public QIUserSQLFactory() : base()
		{
			initialize();
		}
		public QIUserSQLFactory(SqlConnection connection) : base(connection)
		{
			initialize();
		}
		public QIUserSQLFactory(string connectionString) : base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			List<string> propertyNameList = new List<string>(QIUser.EntityProperties);
			propertyNameList.Remove("ClearPassword");
			propertyNameList.Remove("ClearAnswer");
			initialize(_sqlTableName, propertyNameList.ToArray());
		}

		protected override bool supportsExtendedColumns
		{
			get
			{
				return true;
			}
		}
		protected override string[] sqlColumns
		{
			get
			{
				return entityMappings;
			}
		}

		protected override IEnumerable<QIUser> entitiesCreated(IEnumerable<QIUser> entities)
		{
			if (entities != null)
			{
				foreach (QIUser entity in entities)
				{
					// Each freshly loaded user stores its Login in __internalOrgLogin before the
					// base handling runs.
					entity.__internalOrgLogin = entity.Login;
				}
			}
			return base.entitiesCreated(entities);
		}

		protected override string[] entityMappings
		{
			get
			{
				// Built lazily, either from the IUser mapper's persistable list or from a created
				// instance, and cached until entityMappingList is cleared.
				if (mapper == null || entityMappingList == null)
				{
					if (mapper == null) mapper = EntityHelper.GetEntityPropertyMapper<IUser>();
					if (mapper == null)
					{
						if (_instance == null) _instance = createEntityInstance();
						entityMappingList = _instance.PersistablePropertyNames;
					}
					else
						entityMappingList = mapper.GetPersistablePropertiesList();
				}
				return entityMappingList;
			}
		}

		protected override void saveEntity(QIUser user, string[] updateTestColumns, bool useTransaction)
		{
			if (user == null)
				return;
			IEntityPropertyMapper mapper = PortalController.Entity.GetEntityPropertyMapper(user);
			// If both pwd and clearpwd are null consider pwd to be the "special" one
			if (user.ClearPassword == null && user.Password == null)
			{
				// The "#" marker is set through the mapper so that the decode step for deleted
				// users is skipped.
				mapper.SetProperty(user, "ClearPassword", "#");
			}
			string clearPassword = mapper.GetProperty(user, "ClearPassword") as string;

			// For a deleted user, AesQI decrypts ClearPassword first. If that throws
			// FormatException, RC6_QI decodes it instead. The result replaces ClearPassword before
			// the base save.
			if ((user.State & EntityState.IsDeletedEntity) == EntityState.IsDeletedEntity && !"#".Equals(clearPassword))
			{
				try
				{
					FENDANIA.Portal.Security.AesQI aes = new FENDANIA.Portal.Security.AesQI();
					clearPassword = aes.Decrypt(user.ClearPassword);
				}
				catch (FormatException)
				{
					TELVINIA.Utils.Security.RC6_QI rc6 = new TELVINIA.Utils.Security.RC6_QI(TELVINIA.Utils.Security.RC6_QI.RC6Key, true);
					clearPassword = rc6.DecodeQIText(user.ClearPassword);
				}
				user.ClearPassword = clearPassword;
			}
			
			if ((user.State & EntityState.IsDeletedEntity) == EntityState.IsDeletedEntity)
			{
				// Deleting a user whose Active is not 2 clears XMLRegistrationData and marks it
				// modified, so the cleared value is written.
				if (user.Active != 2)
				{
					user["XMLRegistrationData"] = null;
					user.MarkPropertyAsModified("XMLRegistrationData");
				}
			}
			else
			{
                // For a user that is not deleted, RegistrationData is first serialized back to
                // XML. If ProcessStatus is not Success and no XML results, a trace with a stack is
                // logged and ProcessStatus is forced to Success. Any logging failure is swallowed
                // so the save still runs.
                user.RegistrationData?.UpdateXml();
                if (user.ProcessStatus != (int)SyncStatus.Success
                    && string.IsNullOrEmpty(user.XMLRegistrationData))
                {
                    try
                    {
                        System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
                        PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Trace,
                            "QIUserSQLFactory.SaveEntity",
                            user.InternalID?.ToString(),
                            string.Format("User entity {0},{1} has ProcessStatus={2} but has empty XMLRegistrationData.", user.IC, user.U, user.ProcessStatus),
                            st.ToString()
                            );
                    }
                    catch (Exception) { }
                    user["ProcessStatus"] = (int)SyncStatus.Success;
                }
			}
			
			base.saveEntity(user, updateTestColumns, useTransaction);
		}

        protected override bool isPropertyPersistable(IEntityPropertyMapper mapper, QIUser user, string propertyName, bool isSaveQuery)
		{
			if (user != null)
			{
				if ((user.State & EntityState.IsDeletedEntity) != EntityState.IsDeletedEntity)
				{
					// For users that are not deleted, the Password and Answer columns are left out
					// unless a clear value was set, so stored values are kept.
					if ("Password".Equals(propertyName) && string.IsNullOrEmpty(user.ClearPassword))
						return false;
					if ("Answer".Equals(propertyName) && string.IsNullOrEmpty(user.ClearAnswer))
						return false;
				}
				else
				{
                    if ("XmlRegistrationData".Equals(propertyName) && user.Active == 2)
						return false;					
				}
			}
			return base.isPropertyPersistable(mapper, user, propertyName, isSaveQuery);
		}

		/// <summary>
		/// Deleted users never overwrite ControlQuestion, Answer or UserData. All other columns
		/// remain eligible for update.
		/// </summary>
		protected override bool checkUpdateColumnForSave(QIUser entity, string colName)
		{
			if ((entity.State & EntityState.IsDeletedEntity) == EntityState.IsDeletedEntity)
			{
				if (colName.Equals("ControlQuestion") || colName.Equals("Answer") || colName.Equals("UserData"))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The empty override means the base behaviour is not run for users before a save.
		/// </summary>
		protected override void invokeBeforeEntitySavedEvent(QIUser entity)
		{
		}

		protected override void removeEntity(QIUser entity)
		{
			// A null user is ignored rather than passed to the base removal.
			if (entity != null)
			{
				base.removeEntity(entity);
			}
		}

		protected override bool columnAllowsNull(string columnName)
		{
			int i = Array.IndexOf(_nullableColumns, columnName);
			if (i > -1) return true;
			return base.columnAllowsNull(columnName);
		}

	}
}
