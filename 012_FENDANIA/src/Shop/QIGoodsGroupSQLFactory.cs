/*
 * Persists goods-group entities to the GoodsGroups table through the shared entity SQL factory
 * base, with a hand-written save path. Every constructor runs initialize, which registers the
 * table name and the entity's property list with the base class before any query is built. Saving
 * either defers to the base in temporary-table mode or sends one UPDATE-then-INSERT batch keyed on
 * IC and U, raising the before-save and saved events around it. The overrides tell the base which
 * columns may hold NULL and keep the picture out of non-save queries, and Index hands entities to
 * the portal search service.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public class QIGoodsGroupSQLFactory : QIEntitySQLFactoryBase<QIGoodsGroup>, IIndexingFactory
    {
        /// <summary>
        /// Registered with the base in initialize; the hand-written SQL reads it back through
        /// TableName and combines it with dbSchema via SqlHelper.MakeTableName.
        /// </summary>
        private readonly string _sqlTableName = "GoodsGroups";

        public QIGoodsGroupSQLFactory()
        {
            initialize();
        }

        public QIGoodsGroupSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        public QIGoodsGroupSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        /// <summary>
        /// Must run from every constructor, because the base needs the table name and property list
        /// before saveEntity, TableName or any generated query is used.
        /// </summary>
        private void initialize()
        {
            base.initialize(_sqlTableName, QIGoodsGroup.EntityProperties);
        }

        /// <summary>
        /// Columns the base must treat as nullable; saveEntity binds null for each of these when
        /// the matching entity property is empty.
        /// </summary>
        private static readonly string[] _nullableColumns = { "ParamGroupIC", "ParamGroupU", "DisplaySubgroups", "DisplayGoods" };

        /// <summary>
        /// Answers true for the four listed columns whatever the base would say, and falls back to
        /// the base for every other column; the match is an exact, case-sensitive comparison
        /// through Array.IndexOf.
        /// </summary>
        protected override bool columnAllowsNull(string columnName)
        {
            if (Array.IndexOf(_nullableColumns, columnName) > -1)
                return true;

            return base.columnAllowsNull(columnName);
        }


		
		/// <summary>
		/// Upserts one group; a null entity is ignored without error. In the non-temporary path the
		/// entity gets an ID and LastUpdate when missing, every column is bound as a parameter, and
		/// the batch runs between the before-save and saved events, so the saved event is raised
		/// only if execution does not throw.
		/// </summary>
		protected override void saveEntity(QIGoodsGroup entity, string[] updateTestColumns, bool useTransaction)
		{
			if (entity == null)
				return;
			
			var sqlHelper = getSqlHelper();

            // Temporary-table mode uses the base implementation unchanged, so none of the SQL
            // below applies there.
            if (this.UseTemporaryTable)
            {
                base.saveEntity(entity, updateTestColumns, useTransaction);
            }
            else
            {
                using (IDbCommand cmd = sqlHelper.CreateCommand())
                {
                    // The picture column is written only when the property was modified, so an
                    // unchanged blob is neither sent nor overwritten; apart from that column the
                    // two command texts are identical, and the INSERT in the second omits
                    // GroupPicture entirely.
                    bool saveImage = entity.IsPropertyModified("GroupPicture");
                    // The UPDATE is tried first by IC and U; an @@ROWCOUNT of 0 means no row
                    // existed and the INSERT runs in the same batch. GroupKeywords appears only in
                    // the INSERT, so saving an existing row leaves its stored keywords as they
                    // are.
                    if (saveImage)
                        cmd.CommandText = String.Format(
                            "SET DATEFORMAT ymd\n" +
                            "UPDATE {0} SET [LastUpdate]=@LastUpdate, [GroupCode]=@GroupCode, [GroupName]=@GroupName, [GroupDescription]=@GroupDescription, [Order]=@Order, [ParentIC]=@ParentIC, [ParentU]=@ParentU, [GoodsGroupIC]=@GoodsGroupIC, [GoodsGroupU]=@GoodsGroupU, [GroupShortDescription]=@GroupShortDescription, [GroupShortName]=@GroupShortName, [GroupShortPath]=@GroupShortPath, [Primary]=@Primary, [ParamGroupIC]=@ParamGroupIC, [ParamGroupU]=@ParamGroupU, [IgnoreParentParamGroups]=@IgnoreParentParamGroups, [DisplaySubgroups]=@DisplaySubgroups, [DisplayGoods]=@DisplayGoods, [GroupPicture]=@GroupPicture WHERE [IC]=@IC AND [U]=@U \n" +
                            "IF (@@ROWCOUNT = 0) INSERT INTO {0} ([IC],[U],[LastUpdate],[GroupCode],[GroupName],[GroupDescription],[Order],[ParentIC],[ParentU],[GoodsGroupIC],[GoodsGroupU],[GroupKeywords],[GroupShortDescription],[GroupShortName],[GroupShortPath],[Primary],[ParamGroupIC],[ParamGroupU],[IgnoreParentParamGroups],[DisplaySubgroups],[DisplayGoods],[GroupPicture]) VALUES (@IC,@U,@LastUpdate,@GroupCode,@GroupName,@GroupDescription,@Order,@ParentIC,@ParentU,@GoodsGroupIC,@GoodsGroupU,@GroupKeywords,@GroupShortDescription,@GroupShortName,@GroupShortPath,@Primary,@ParamGroupIC,@ParamGroupU,@IgnoreParentParamGroups,@DisplaySubgroups,@DisplayGoods,@GroupPicture)"
                            , SqlHelper.MakeTableName(dbSchema, TableName) );
                    else
                        cmd.CommandText = String.Format(
                            "SET DATEFORMAT ymd\n" +
                            "UPDATE {0} SET [LastUpdate]=@LastUpdate, [GroupCode]=@GroupCode, [GroupName]=@GroupName, [GroupDescription]=@GroupDescription, [Order]=@Order, [ParentIC]=@ParentIC, [ParentU]=@ParentU, [GoodsGroupIC]=@GoodsGroupIC, [GoodsGroupU]=@GoodsGroupU, [GroupShortDescription]=@GroupShortDescription, [GroupShortName]=@GroupShortName, [GroupShortPath]=@GroupShortPath, [Primary]=@Primary, [ParamGroupIC]=@ParamGroupIC, [ParamGroupU]=@ParamGroupU, [IgnoreParentParamGroups]=@IgnoreParentParamGroups, [DisplaySubgroups]=@DisplaySubgroups, [DisplayGoods]=@DisplayGoods WHERE [IC]=@IC AND [U]=@U \n" +
                            "IF (@@ROWCOUNT = 0) INSERT INTO {0} ([IC],[U],[LastUpdate],[GroupCode],[GroupName],[GroupDescription],[Order],[ParentIC],[ParentU],[GoodsGroupIC],[GoodsGroupU],[GroupKeywords],[GroupShortDescription],[GroupShortName],[GroupShortPath],[Primary],[ParamGroupIC],[ParamGroupU],[IgnoreParentParamGroups],[DisplaySubgroups],[DisplayGoods]) VALUES (@IC,@U,@LastUpdate,@GroupCode,@GroupName,@GroupDescription,@Order,@ParentIC,@ParentU,@GoodsGroupIC,@GoodsGroupU,@GroupKeywords,@GroupShortDescription,@GroupShortName,@GroupShortPath,@Primary,@ParamGroupIC,@ParamGroupU,@IgnoreParentParamGroups,@DisplaySubgroups,@DisplayGoods)"
                            , SqlHelper.MakeTableName(dbSchema, TableName) );

					// A null InternalID or Guid.Empty marks an unsaved entity; the new ID is
					// created here, before IC and U are read into the @IC and @U parameters below.
					if (entity.InternalID == null || (entity.InternalID is Guid && (Guid)entity.InternalID == Guid.Empty) )
					{
                        entity.CreateNewId();
					}

                    // Only an empty LastUpdate is replaced with the local time, so a value the
                    // caller set is kept.
                    if (entity.IsPropertyEmpty("LastUpdate"))
                        entity["LastUpdate"] = DateTime.Now;
                    
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@IC", System.Data.SqlDbType.BigInt, entity.IC));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@U", System.Data.SqlDbType.Int, entity.U));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@LastUpdate", System.Data.SqlDbType.DateTime, entity.LastUpdate));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GroupCode", System.Data.SqlDbType.NVarChar, entity.GroupCode));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GroupName", System.Data.SqlDbType.NVarChar, entity.GroupName));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GroupDescription", System.Data.SqlDbType.NVarChar, entity.GroupDescription));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Order", System.Data.SqlDbType.Int, entity.Order));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@ParentIC", System.Data.SqlDbType.BigInt, entity.ParentIC));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@ParentU", System.Data.SqlDbType.Int, entity.ParentU));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GoodsGroupIC", System.Data.SqlDbType.BigInt, entity.GoodsGroupIC));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GoodsGroupU", System.Data.SqlDbType.Int, entity.GoodsGroupU));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GroupKeywords", System.Data.SqlDbType.NVarChar, entity.GroupKeywords));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GroupShortDescription", System.Data.SqlDbType.NVarChar, entity.GroupShortDescription));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GroupShortName", System.Data.SqlDbType.NVarChar, entity.GroupShortName));
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GroupShortPath", System.Data.SqlDbType.NVarChar, entity.GroupShortPath));
                    // Booleans are stored as TinyInt 1 or 0.
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Primary", System.Data.SqlDbType.TinyInt, entity.Primary ? 1 : 0));
                    
                    // For the nullable columns an empty property binds null instead of reading the
                    // property, so an unset ParamGroupIC is written as NULL rather than as
                    // whatever the getter would return.
                    object value = null;
                    if (!entity.IsPropertyEmpty("ParamGroupIC"))
                    {
                        value = entity.ParamGroupIC;
                    }
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@ParamGroupIC", System.Data.SqlDbType.BigInt, value));
                    
                    value = null;
                    if (!entity.IsPropertyEmpty("ParamGroupU"))
                    {
                        value = entity.ParamGroupU;
                    }
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@ParamGroupU", System.Data.SqlDbType.Int, value));
                    
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@IgnoreParentParamGroups", System.Data.SqlDbType.TinyInt, entity.IgnoreParentParamGroups ? 1 : 0));
                    
                    value = null;
                    // Unlike Primary, DisplaySubgroups keeps three states: an empty property gives
                    // NULL, otherwise 1 or 0.
                    if (!entity.IsPropertyEmpty("DisplaySubgroups"))
                    {
                        value = entity.DisplaySubgroups ? 1 : 0;
                    }
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@DisplaySubgroups", System.Data.SqlDbType.TinyInt, value));
                    
                    value = null;
                    if (!entity.IsPropertyEmpty("DisplayGoods"))
                    {
                        // DisplayGoods is bound as it is with SqlDbType.Int, not converted to 1 or
                        // 0.
                        value = entity.DisplayGoods;
                    }
                    cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@DisplayGoods", System.Data.SqlDbType.Int, value));
                    
                    // The @GroupPicture parameter is added only when the chosen command text
                    // references it.
                    if (saveImage)
                    {
                        cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@GroupPicture", System.Data.SqlDbType.VarBinary, entity.GroupPicture));
                    }
                    
                    invokeBeforeEntitySavedEvent(entity);
                    
                    sqlHelper.ExecSqlNonQuery(cmd);
                    
                    invokeEntitySavedEvent(entity);
                }
            }
        }

        /// <summary>
        /// Resolves the goods-group search provider from the portal service registry on every call
        /// and passes it with the entities to the portal search indexer.
        /// </summary>
        public void Index(System.Collections.Generic.IList<IEntity> entities)
        {
            var searchProvider = PortalController.GetService<IQIEntitySearchProvider<IQIGoodsGroup>>();
            PortalController.Search.Index(searchProvider, entities);
        }

        /// <summary>
        /// For any query other than a save, GroupPicture is reported as not persistable, keeping
        /// the picture blob out of it; save queries and all other properties follow the base rule.
        /// </summary>
        protected override bool isPropertyPersistable(IEntityPropertyMapper mapper, QIGoodsGroup entity, string propertyName, bool isSaveQuery)
        {
            if (!isSaveQuery && "GroupPicture".Equals(propertyName))
                return false;
            
            return base.isPropertyPersistable(mapper, entity, propertyName, isSaveQuery);
        }

    }
}
