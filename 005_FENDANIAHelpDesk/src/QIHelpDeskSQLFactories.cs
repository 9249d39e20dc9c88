using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using TELVINIA.Utils;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Data;

namespace FENDANIA.HelpDesk
{
    /// <summary>
    /// This class creates, updates, and deletes the IQIHelpDeskTicket plugins in FENDANIA Manager.  QIEntitySQLFactory provides basic functionality, including
    /// creating, deleting, and updating entities to and from the SQL database.  The main purpose of this class is to connect the database columns for 
    /// the IQIHelpDeskTicket plugin to this class and allow new columns to be added to the plugin.
    /// </summary>
    public class QIHelpDeskTicketSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskTicket>, IQIHelpDeskTicketSQLFactory
    {
        #region Variables

        // These are the columns that can be NULL in the database.  Because we are using extended properties,
        // we need to get ensure that we are adding NULL columns because Manager uses NULL columns by default.
        private readonly string[] _nullable = new string[] { "LastISUpdate", "DeviceIC", "DeviceU", "DeviceVersionIC", "DeviceVersionU",
                                                            "ProductIC", "ProductU", "ProductVersionIC", "ProductVersionU", "TopicIC", "TopicU",
                                                            "ImportanceIC", "ImportanceU", "ContractIC", "ContractU", "OrganizationIC", "OrganizationU",                                                        
                                                            "RecipientIC", "RecipientU", "TicketType", "RequiredSolutionDate", "RegistrationDate",                                                                  
                                                            "CreateDate", "ConfirmedSolutionDate", "ReactionDate", "SolutionRating", "LastChangeDate", 
                                                            "TicketStatus", "ConfirmationDate", "IsPublic"};

        #endregion Variables

        #region Constructor

        public QIHelpDeskTicketSQLFactory() : base()
        {
            initialize();
        }

        public QIHelpDeskTicketSQLFactory(SqlConnection connection) : base(connection)
        {
            initialize();
        }

        public QIHelpDeskTicketSQLFactory(string connectionString) : base(connectionString)
        {
            initialize();
        }

        // Initialize the SQL factory functionality with the table that is being interacted with and a list of 
        // database column to IQIHelpDeskTicket properties (QIPropertyDefinition values).
        private void initialize()
        {
            initialize("HelpDeskTickets", QIHelpDeskTicket.EntityProperties);
        }
        #endregion Constructor

        #region Methods

        // This ensures that the database column will be allow to contain NULL.  This is an override method to
        // FENDANIA.Portal.QIEntitySQLFactoryBase.columnAllowsNull(string).
        protected override bool columnAllowsNull(string columnName)
        {
            // Columns in _nullable are always nullable; any other column falls back to the base
            // rule.
            if (System.Array.IndexOf(_nullable, columnName) > -1) return true;
            return base.columnAllowsNull(columnName);
        }

        // This method creates the HelpDesk Ticket object in Manager.  It is one of the overridable methods for FENDANIA.Portal.QIEntitySQLFactoryBase.
        // The entitiesCreated(IEnumberable<IQIHelpDeskTicket> is called after a Help Desk Ticket object is created in the Manager UI or is loaded 
        // from the database.  The basic information we need is the Login and Organization UserID and Organization ID for the 
        // new ticket being created.  When we have a Login or Organization ID, we load those objects so that the UserID and Organization 
        // ID can be populated with real values and can show those variables in the UI.
        protected override IEnumerable<QIHelpDeskTicket> entitiesCreated(IEnumerable<QIHelpDeskTicket> entities)
        {
            // Get a list of users and organizations that the plugins have and load those objects
            if (entities != null)
            {
                // Logins and organizations are deduplicated by IC and U so each is loaded once per
                // batch; an IC of 0 or less counts as no reference.
                var allLogins = new List<QIObjectID>();
                var allOrgs = new List<QIObjectID>();

                var userFactory = EntityHelper.GetEntityFactory<IUser>();
                var orgFactory = EntityHelper.GetEntityFactory<IOrganization>();
                try
                {
                    foreach (var ticket in entities)
                    {
                        // Check to see if the login is already in the list before adding and checking to ensure we are getting a valid login id.
                        if (ticket.LoginIC > 0 && !allLogins.Exists(x => x.Equals(ticket.LoginIC, ticket.LoginU)))
                        {
                            allLogins.Add(new QIObjectID(ticket.LoginIC, ticket.LoginU));
                        };

                        // Check to see if the organization is already in the list before adding and checking to ensure we are getting a valid organization id.
                        if (ticket.OrganizationIC > 0 && !allOrgs.Exists(x => x.Equals(ticket.OrganizationIC, ticket.OrganizationU)))
                        {
                            allOrgs.Add(new QIObjectID(ticket.OrganizationIC, ticket.OrganizationU));
                        }
                    }

                    if (allLogins.Count > 0 || allOrgs.Count > 0)
                    {
                        IUser[] users = null;
                        // A single ID is loaded directly; two or more are fetched in one list
                        // query. If a factory is not an IQIEntityFactory, its array stays null and
                        // the matching property is left untouched on every ticket.
                        if (userFactory is IQIEntityFactory && allLogins.Count > 0)
                        {
                            if (allLogins.Count == 1)
                            {
                                users = new IUser[] { PortalController.Entity.GetEntityByICU<IUser>(allLogins[0].IC, allLogins[0].U) };
                            }
                            else
                            {
                                users = ((IQIEntityFactory)userFactory).GetEntitiesByICUList<IUser>((IList<QIObjectID>)allLogins, null, null, 0)?.ToArray();
                            }
                        }

                        IOrganization[] organizations = null;
                        if (orgFactory is IQIEntityFactory && allOrgs.Count > 0)
                        {
                            if (allOrgs.Count == 1)
                            {
                                organizations = new IOrganization[] { PortalController.Entity.GetEntityByICU<IOrganization>(allOrgs[0].IC, allOrgs[0].U) };
                            }
                            else
                            {
                                organizations = ((IQIEntityFactory)orgFactory).GetEntitiesByICUList<IOrganization>((IList<QIObjectID>)allOrgs, null, null, 0)?.ToArray();
                            }
                        }

                        // Now turn all the users and organizations back onto the ticket obj and populate those variables.
                        foreach (var ticket in entities)
                        {
                            // State is set to Normal while User and Organization are assigned and
                            // reset to Unchanged afterwards, so loading a ticket does not leave it
                            // marked as modified.
                            ticket.State = EntityState.Normal;
                            if (ticket.LoginIC > 0 && users != null)
                            {
                                var result = users.OfType<IQIUser>().FirstOrDefault(x => x.IC == ticket.LoginIC && x.U == ticket.LoginU);
                                // Null when the loaded set holds no match for this ticket's IC and
                                // U.
                                ticket["User"] = result;
                            }

                            if (ticket.OrganizationIC > 0 && organizations != null)
                            {
                                var result = organizations.OfType<IQIOrganization>().FirstOrDefault(x => x.IC == ticket.OrganizationIC && x.U == ticket.OrganizationU);
                                ticket["Organization"] = result;
                            }
                            ticket.State = EntityState.Unchanged;
                        }
                        
                    }
                }
                finally
                {
                    // Both factories are released even when a lookup throws.
                    EntityHelper.DisposeEntityFactory(userFactory);
                    EntityHelper.DisposeEntityFactory(orgFactory);
                }
            }

            // Runs for null input as well, since the base call is outside the null check.
            return base.entitiesCreated(entities);
        }

        // Save an entity with update test set
        protected override void saveEntityWithCondition(QIHelpDeskTicket entity, string updateTestCondition, bool useTransaction)
        {
            if (entity.IsPropertyEmpty("RegistrationDate") && Debugger.IsAttached) Debugger.Break();
            // Save the updateOnly state in case we are overriding it so that we can correctly restore that state when we are done.
            bool oldUpdateOnly = updateOnly;
            // A per-entity flag takes precedence over the user parameter; the factory's updateOnly
            // is replaced only for this save and restored in the finally block.
            object updatedOnly = entity["System.SaveUpdateOnly"];
            if (updatedOnly != null)
            {
                updateOnly = Tools.ToBool(updatedOnly);
            }
            else
            {
                updatedOnly = getUserParam("UpdateOnly");
                if (updatedOnly != null) updateOnly = Tools.ToBool(updatedOnly);
            }

            try
            {
                bool reindex = false;
                // Stays 0 unless the entity carries an int import method type; a boxed value of
                // any other type leaves it 0, which matches no named method type compared below.
                int importMethodType = 0;
                bool fromXMLImport = (entity.State & EntityState.FromImport) == EntityState.FromImport;
                if (fromXMLImport)
                {
                    object impMethod = entity["System.ImportMethodType"];
                    if (impMethod is int)
                    {
                        importMethodType = (int)impMethod;
                    }
                }

                // Only a normal save or a Replace-mode import can trigger a reindex; other import
                // methods never set the flag.
                if (!fromXMLImport || importMethodType == (int)ImportMethodTypes.DataLoad)
                {
                    // Tickets in any process status other than Normal or Unprocessed are never
                    // reindexed on save.
                    if (entity.ProcessStatus == TicketProcessStatus.Normal || entity.ProcessStatus == TicketProcessStatus.Unprocessed)
                    {
                        var attributes = PortalController.Search.GetFullTextAttributes("Ticket");
                        if (attributes != null && attributes.Count > 0)
                        {
                            for (int i = 0; i < attributes.Count; i++)
                            {
                                string fullTextColumn = attributes[i];
                                // One modified full-text column is enough to reindex, so the loop
                                // stops at the first match.
                                if (entity.IsPropertyModified(fullTextColumn))
                                {
                                    reindex = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Imports keep the caller's update condition; every other save is matched by
                // InternalID alone, whatever condition was passed in.
                if (!fromXMLImport)
                {
                    // Always overwrite the update test condition for non-import case
                    updateTestCondition = this.createUpdateWhereCondition(entity, new string[] { "InternalID" });
                    // The duplicate check only logs and never blocks the save.
                    checkForExistingTicket(entity);
                }

                // Log a warning for an unprocessed ticket that still carries ticket data
                if (!string.IsNullOrEmpty(entity.XMLTicketData) && entity.ProcessStatus == TicketProcessStatus.Unprocessed)
                {
                    // Logging failures are swallowed so the warning can never stop the save.
                    try
                    {
                        StackTrace st = new StackTrace(true);
                        PortalController.Logging.LogItem(LogItemTypes.Warning, "HelpDesk Ticker Save", entity.InternalID.ToString(), "Ticket contains XMLTicketData but ProcessStatus=2. Please send this information, including the Call Stack, to QIGroup.", st.ToString());
                    }
                    catch (Exception){}
                }

                // The index is written after the save, so a failed index write never rolls back
                // the stored ticket.
                base.saveEntityWithCondition(entity, updateTestCondition, useTransaction);
                if (reindex)
                {
                    IQIEntitySearchProvider<IQIHelpDeskTicket> helpDeskSearch = PortalController.GetService<IQIEntitySearchProvider<IQIHelpDeskTicket>>();
                    if (helpDeskSearch != null)
                    {
                        // Up to three Index attempts with a 60 ms pause between them; after the
                        // third failure a full ReIndex is tried once, and if that also fails only
                        // an error is logged.
                        for (int i = 0; i < 3; i++)
                        {
                            try
                            {
                                helpDeskSearch.Index(entity);
                                break;
                            }
                            catch (Exception)
                            {
                                if (i == 2)
                                {
                                    try
                                    {
                                        helpDeskSearch.ReIndex();
                                    }
                                    catch (Exception ex2)
                                    {
                                        PortalController.Logging.LogItem(LogItemTypes.Error, "QIHelpDesk", null, "There are problems writing to HelpDesk's FullText index.\n" + ex2.Message, null);
                                    }
                                    break;
                                }
                                // Wait briefly, then try again
                                System.Threading.Thread.Sleep(60);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when the save or the reindex throws, so a per-entity override never
                // leaks into later saves on the same factory.
                updateOnly = oldUpdateOnly;
            }
        }

        // This checks for an existing ticket base on filters.  This is used when updating via the HDT.
        // The only column that is required is subject.  
        // Other columns are used to narrow down duplicates and if they are all NULL then the check may 
        // not work as expected.
        private void checkForExistingTicket(QIHelpDeskTicket entity)
        {
            // If we are not creating a new ticket, then we do not need to perform this check.
            if (entity.U > 0) return;

            var deviceIC = entity.DeviceIC;
            var deviceU = entity.DeviceU;
            var productIC = entity.ProductIC;
            var productU = entity.ProductU;
            var topicIC = entity.TopicIC;
            var topicU = entity.TopicU;
            var loginIC = entity.LoginIC;
            var loginU = entity.LoginU;
            var subject = entity.Subject;
            var customTicketNum = entity.CustomTicketNumber;
            DateTime? requiredSolDate = null;
            if (!entity.IsPropertyEmpty("RequiredSolutionDate")) requiredSolDate = entity.RequiredSolutionDate;

            // Create the condition where subject is required and the others are only added if they are not empty.
            TELVINIA.Utils.Data.Condition cond = new SqlEntityCondition();
            if (deviceIC > 0) cond = PortalUtils.AddICUCondition(cond, "DeviceIC", "DeviceU", deviceIC, deviceU);
            else cond = cond.And("DeviceIC", null, ComparsionOperator.IsNull);
            if (productIC > 0) cond = PortalUtils.AddICUCondition(cond, "ProductIC", "ProductU", productIC, productU);
            else cond = cond.And("ProductIC", null, ComparsionOperator.IsNull);
            if (topicIC > 0) cond = PortalUtils.AddICUCondition(cond, "TopicIC", "TopicU", topicIC, topicU);
            else cond = cond.And("TopicIC", null, ComparsionOperator.IsNull);
            cond = PortalUtils.AddICUCondition(cond, "LoginIC", "LoginU", loginIC, loginU);
            if (!String.IsNullOrEmpty(subject)) cond = cond.And("Subject", subject, ComparsionOperator.Equals);
            else cond = cond.And("Subject", null, ComparsionOperator.IsNull);
            if (!String.IsNullOrEmpty(customTicketNum)) cond = cond.And("CustomTicketNumber", customTicketNum, ComparsionOperator.Equals);
            else cond = cond.And("CustomTicketNumber", null, ComparsionOperator.IsNull);
            if (requiredSolDate.HasValue) cond = cond.And("RequiredSolutionDate", requiredSolDate.Value, ComparsionOperator.Equals);
            else cond = cond.And("RequiredSolutionDate", null, ComparsionOperator.IsNull);

            // Try to get the entity from the database
            IQIHelpDeskTicket existingTicket = EntityHelper.GetEntity<IQIHelpDeskTicket>(cond);
            // If we found an existing ticket and it is not the same ticket being updated, then log it.
            if (existingTicket != null && entity.InternalID.ToString() != existingTicket.InternalID.ToString())
            {
                PortalController.Logging.LogItem(LogItemTypes.Information, nameof(QIHelpDeskTicketSQLFactory), entity.InternalID?.ToString(), 
                    "Same Ticket has already been created: " + existingTicket.InternalID.ToString(), new StackTrace(true).ToString());
            }
        }

        // This tells the Manager framework that this plugin is utilizing extended columns.
        protected override bool supportsExtendedColumns
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// This method will set the common condition. This means the condition 
        /// that verify if an Organization or the UserOrganization of an User is allowed to see 
        /// the ticket . Additionally all aditional conditions set 
        /// by the invocation of this method will be appended to the result one using And.
        /// </summary>
        /// <param name="condition">Aditional Condition.</param>
        /// <returns>Condition.</returns>
        public TELVINIA.Utils.Data.Condition SetAllConditions(TELVINIA.Utils.Data.Condition condition)
        {
            // The common visibility condition always applies; a null condition returns it alone,
            // otherwise the two are joined with And.
            var consComNoAdmin = new FENDANIA.HelpDesk.Data.HelpDeskTickets().GetCommonTicketCondition();
            return condition == null ? consComNoAdmin : condition.And(consComNoAdmin);
        }

        #endregion Methods
    }


    public class QIHelpDeskTopicSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskTopic>
    {
        #region Constructors

        public QIHelpDeskTopicSQLFactory() : base()
        {
            initialize();
        }

        public QIHelpDeskTopicSQLFactory(SqlConnection connection) : base(connection)
        {
            initialize();
        }

        public QIHelpDeskTopicSQLFactory(string connectionString) : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            initialize("HelpDeskTopics", QIHelpDeskTopic.EntityProperties);
        }
        #endregion
    }


    public class QIProductParamSQLFactory : QIEntitySQLFactoryBase<QIProductParam>
    {
        #region Constructors

        public QIProductParamSQLFactory() : base()
        {
            initialize();
        }

        public QIProductParamSQLFactory(SqlConnection connection) : base(connection)
        {
            initialize();
        }

        public QIProductParamSQLFactory(string connectionString) : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            initialize("ProductParams", QIProductParam.EntityProperties);
        }
        #endregion
    }


    public class QIProductParamValueSQLFactory : QIEntitySQLFactoryBase<QIProductParamValue>
    {
        #region Constructors

        public QIProductParamValueSQLFactory() : base()
        {
            initialize();
        }

        public QIProductParamValueSQLFactory(SqlConnection connection) : base(connection)
        {
            initialize();
        }

        public QIProductParamValueSQLFactory(string connectionString) : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            initialize("ProductParamValues", QIProductParamValue.EntityProperties);
        }
        #endregion
    }
}
