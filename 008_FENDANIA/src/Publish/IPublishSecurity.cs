using System.Security.Principal;
using FENDANIA.Portal;

namespace FENDANIA.Publish
{
    public interface IPublishSecurity
    {
        // Returns true if the specified post is accessible for current user, otherwise returns false
        bool IsPostAccessible(IQIPublishPost post);

        // Returns true if the specified post is accessible for the specified user, otherwise returns false
        bool IsPostAccessible(IQIPublishPost post, IUser user);
    }
}
