/*
 * Decides whether a post is visible to a user from the post's Availability level, checking
 * organization and login links in the data store for the restricted level.
 */
namespace FENDANIA.Publish
{
    using FENDANIA.Portal;
    using FENDANIA.Portal.Data;
    using TELVINIA.Utils.Data;

    public class PublishSecurity : IPublishSecurity
    {
        public bool IsPostAccessible(IQIPublishPost post)
        {
            return IsPostAccessible(post, PortalController.GetUser());
        }

        /// <summary>
        /// Availability 0 (or none) is for everyone, 1 for signed-in users, 2 for the users of the
        /// organizations and the logins linked to the post (PostOrganizations, PostExternalLogins).
        /// </summary>
        public bool IsPostAccessible(IQIPublishPost post, IUser user)
        {
            if (post == null)
                return false;

            //checked for the given user, otherwise for the current one
            if (user == null) user = PortalController.GetUser();

            // Users that are not IQIUser are refused at every availability level, level 0
            // included.
            IQIUser qiUser = user as IQIUser;
            if (qiUser == null) return false;

            switch (post.Availability)
            {
                case 0:
                    return true;
                case 1:
                    return !qiUser.IsAnonymous;
                case 2:
                    if (qiUser.IsAnonymous) return false;
                    // Selects the link rows for this post by both halves of its id; the two checks
                    // below add their own conditions to it.
                    Condition postCondition = new SqlEntityCondition("PostIC", post.IC, ComparsionOperator.Equals).And("PostU", post.U, ComparsionOperator.Equals);
                    // Users with OrganizationIC 0 skip the organization check and depend on a
                    // direct login link.
                    if (qiUser.OrganizationIC != 0 &&
                        EntityHelper.GetEntitiesCount<IQIPublishPostOrganization>(postCondition.And("OrganizationIC", qiUser.OrganizationIC, ComparsionOperator.Equals).And("OrganizationU", qiUser.OrganizationU, ComparsionOperator.Equals)) > 0)
                        return true;
                    return EntityHelper.GetEntitiesCount<IQIPublishPostExternalLogins>(postCondition.And("LoginIC", qiUser.IC, ComparsionOperator.Equals).And("LoginU", qiUser.U, ComparsionOperator.Equals)) > 0;
                // Unknown availability values deny access.
                default:
                    return false;
            }
        }
    }
}
