namespace FENDANIA.Publish
{
    using FENDANIA.Portal;

    public class PublishSecurity : IPublishSecurity
    {
        /// <summary>
        /// Checks the post against the current portal user.
        /// </summary>
        public bool IsPostAccessible(IQIPublishPost post)
        {
            return IsPostAccessible(post, PortalController.GetUser());
        }

        public bool IsPostAccessible(IQIPublishPost post, IUser user)
        {
            // A null post, or a user that is not an IQIUser, returns false.
            if (post == null)
                return false;

            bool result = false;
            IQIUser qiUser = user as IQIUser;
            if (qiUser == null) return false;
            return result;
        }
    }
}
