using System;
using System.Data;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
    /// <summary>
    /// A function of the portal (a row of qi_Functions): what a page shows (control, template or text), its module,
    /// its UI text and who may use it.
    /// </summary>
    public class QIFunction : EntityBase, IQIFunction
    {
        public static string[] EntityProperties
        {
            get { return new[] { "IC", "U", "FunctionModuleID", "FunctionID", "Name", "ShortName", "Description", "ShortDescription", "ProgramType", "SystemFunction", "FunctionType", "TextID", "Keywords", "ISLoginRequired", "FormIC", "FormU" }; }
        }

        private readonly Guid _objectUID = new Guid("{5E0B7C21-93D4-4F6A-B8E2-0C4D71A9F356}");
        private bool? _isSole;

        public QIFunction()
        {
            propertiesList.AddRange(EntityProperties);
        }

        public override Guid ObjectUID
        {
            get { return _objectUID; }
        }

        public int? FunctionModuleID
        {
            get { return GetPropertyWithNoCheck<int?>("FunctionModuleID"); }
            set { SetPropertyWithNoCheck("FunctionModuleID", value); }
        }

        public string FunctionID
        {
            get { return GetPropertyWithNoCheck<string>("FunctionID"); }
            set { SetPropertyWithNoCheck("FunctionID", value); }
        }

        public string Name
        {
            get { return GetPropertyWithNoCheck<string>("Name"); }
            set { SetPropertyWithNoCheck("Name", value); }
        }

        public string ShortName
        {
            get { return GetPropertyWithNoCheck<string>("ShortName"); }
            set { SetPropertyWithNoCheck("ShortName", value); }
        }

        public string Description
        {
            get { return GetPropertyWithNoCheck<string>("Description"); }
            set { SetPropertyWithNoCheck("Description", value); }
        }

        public string ShortDescription
        {
            get { return GetPropertyWithNoCheck<string>("ShortDescription"); }
            set { SetPropertyWithNoCheck("ShortDescription", value); }
        }

        public int ProgramType
        {
            get { return GetPropertyWithNoCheck<int>("ProgramType"); }
            set { SetPropertyWithNoCheck("ProgramType", value); }
        }

        public bool SystemFunction
        {
            get { return GetPropertyWithNoCheck<bool>("SystemFunction"); }
            set { SetPropertyWithNoCheck("SystemFunction", value); }
        }

        public int FunctionType
        {
            get { return GetPropertyWithNoCheck<int>("FunctionType"); }
            set { SetPropertyWithNoCheck("FunctionType", value); }
        }

        public string TextID
        {
            get { return GetPropertyWithNoCheck<string>("TextID"); }
            set { SetPropertyWithNoCheck("TextID", value); }
        }

        public string Keywords
        {
            get { return GetPropertyWithNoCheck<string>("Keywords"); }
            set { SetPropertyWithNoCheck("Keywords", value); }
        }

        public bool ISLoginRequired
        {
            get { return GetPropertyWithNoCheck<bool>("ISLoginRequired"); }
            set { SetPropertyWithNoCheck("ISLoginRequired", value); }
        }

        public long? FormIC
        {
            get { return GetPropertyWithNoCheck<long?>("FormIC"); }
            set { SetPropertyWithNoCheck("FormIC", value); }
        }

        public int? FormU
        {
            get { return GetPropertyWithNoCheck<int?>("FormU"); }
            set { SetPropertyWithNoCheck("FormU", value); }
        }

        public long IC
        {
            get { return GetPropertyWithNoCheck<long>("IC"); }
            set { SetPropertyWithNoCheck("IC", value); }
        }

        public int U
        {
            get { return GetPropertyWithNoCheck<int>("U"); }
            set { SetPropertyWithNoCheck("U", value); }
        }

        /// <summary>
        /// The module of FunctionModuleID; Unknown when the function has none (its module then follows the context).
        /// </summary>
        public FunctionModule FunctionModule
        {
            get { return FunctionModuleID.HasValue ? (FunctionModule)FunctionModuleID.Value : FunctionModule.Unknown; }
        }

        /// <summary>
        /// A function showing a form of the IC module (FormIC, FormU), whose pages need the IC scripts.
        /// </summary>
        public bool IsICFunction
        {
            get { return FormIC.HasValue && FormIC.Value != 0; }
        }

        /// <summary>
        /// Shown as a sole view: a module definition (qi_ModuleDefinitions) places it with SoleView set.
        /// </summary>
        public bool IsSole
        {
            get
            {
                if (!_isSole.HasValue)
                {
                    using (SqlHelper sql = new SqlHelper(PortalController.Settings.ConnectionString))
                    using (IDbCommand cmd = sql.CreateCommand())
                    {
                        cmd.CommandText = string.Format("SELECT COUNT(*) FROM {0} WHERE FunctionID = @functionID AND [SoleView] = 1",
                            SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), PortalController.Settings.DefaultTablePrefix + "ModuleDefinitions"));
                        cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@functionID", SqlDbType.NVarChar, FunctionID));
                        _isSole = Convert.ToInt32(sql.ExecSqlScalar(cmd)) > 0;
                    }
                }
                return _isSole.Value;
            }
        }

        /// <summary>
        /// The UI text TextID names (null when it has none).
        /// </summary>
        public string Text
        {
            get { return string.IsNullOrEmpty(TextID) ? null : PortalController.Globalization.GetUIText(TextID, null)?.Text; }
        }

        public bool IsAccessible()
        {
            return PortalController.Security.IsAccessible(FunctionID);
        }

        public bool IsAccessible(IUser user)
        {
            return PortalController.Security.IsAccessible(FunctionID, user);
        }

        public bool Equals(long ic, int u)
        {
            return IC == ic && U == u;
        }

        public override object Clone()
        {
            QIFunction clone = new QIFunction();
            CloneTo(clone);
            return clone;
        }
    }
}
