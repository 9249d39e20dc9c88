/*
 * Builds the organization filter shared by help-desk data pages. CreateOrganizationCondition takes
 * a page's request filter and ANDs onto it a condition that limits rows to the current user's
 * organization. It can also limit rows to those addressed to the user's next organization, and
 * widen the result to child organizations when the user holds a given access right. Subclasses
 * call it from their buildRequestCondition overrides.
 */
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;

namespace FENDANIA.HelpDesk.Data
{
	public abstract class HelpDeskDataPageBase<T> : DataPageBase<T> where T : IQIObjectBase
    {
        protected Condition CreateOrganizationCondition(Condition condition, string childAccessRights, bool addOrgCondition = true, bool addRecipientNullCondition = true)
		{
            var user = PortalController.User.CurrentUser as IQIUser;
            // Without a user or an organization, the caller's condition is dropped and a
            // NonMatchingCondition is returned in its place.
            if (user == null || user.OrganizationIC == 0)
		    {
                return new NonMatchingCondition();
		    }

		    Condition organizationCondition = new SqlEntityCondition();

            if (addOrgCondition)
            {
                organizationCondition = addOrganizationCondition(null, user);
                if (user.NextOrganizationIC != 0)
                {
                    Condition recipientCondition = null;

                    // With addRecipientNullCondition, rows with no recipient also pass:
                    // (RecipientIC and RecipientU null) OR recipient equal to the next
                    // organization. Without it, only the next-organization match is added.
                    if (addRecipientNullCondition)
                    {
                        recipientCondition = new SqlEntityCondition(SqlEntityCondition.CreateExpression("RecipientIC", null, ComparsionOperator.IsNull),
                                                SqlEntityCondition.CreateExpression("RecipientU", null, ComparsionOperator.IsNull), LogicalOperator.And);
                    }

                    recipientCondition = PortalUtils.AddICUCondition(recipientCondition, "RecipientIC", "RecipientU", user.NextOrganizationIC, user.NextOrganizationU, LogicalOperator.Or);
                    organizationCondition = organizationCondition.And(recipientCondition);
                }
            }

		    if (!string.IsNullOrEmpty(childAccessRights) && PortalController.Security.HasAccessRights(childAccessRights))
            {
                Condition childCondition = null;

                //We want to reach (search/count) only direct children of logon organization. Child's child organizations must be reached on WCF and MNGPages (to switch Org)
                if (user.NextOrganizationIC != 0)
                {
                    childCondition = addOrganizationCondition(null, user);
                }
                else
                {
                    // Example: logon organization 10_1 with no next organization adds rows whose
                    // own organization has parent IC 10 and parent U 1, which covers direct
                    // children only.
                    string exists =
                        string.Format(
                            "EXISTS (SELECT * FROM qi_Organizations org WHERE org.IC = /*TABLEORALIAS*/OrganizationIC AND org.U = /*TABLEORALIAS*/OrganizationU AND org.ParentOrganizationIC = {0} AND org.ParentOrganizationU = {1}) /*WHERE2*/",
                            user.OrganizationIC, user.OrganizationU);
                    childCondition = new LiteralCondition(exists);
                }
                organizationCondition = organizationCondition.Or(childCondition);
            }

		    // A null incoming condition means the organization filter is used alone; otherwise the
		    // two are joined with AND.
		    condition = condition == null ? organizationCondition : condition.And(organizationCondition);
            return condition;
		}
	}
}
