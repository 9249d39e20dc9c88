/*
 * Reads, writes and removes per-user setting values through the IPortalPersistence service, keyed
 * by name, id and user id. The action comes from the act parameter or, when that is absent, from
 * the HTTP method: GET reads and POST writes. The user is the current portal user or, failing
 * that, the one found by getUser. When the service exists, the response is cleared and set to 200
 * before any action, so each early return sends an empty 200.
 */
using System;
using System.Web;
using System.Web.SessionState;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Web;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal.Handlers
{
    public class UserSettings : IHttpHandler
    {
        public void ProcessRequest(HttpContext context) 
        {
            IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
            if (persistence != null)
            {
                string action = context.Request["act"];
                if (string.IsNullOrEmpty(action))
                {
                    if ("get".Equals(context.Request.HttpMethod.ToLowerInvariant()))
                        action = "get";
                    else
                        if ("post".Equals(context.Request.HttpMethod.ToLowerInvariant()))
                        action = "set";
                }

                context.Response.Clear();
                context.Response.StatusCode = 200;

                // Any other method without act, such as PUT, leaves the action empty and returns
                // here.
                if (string.IsNullOrEmpty(action))
                    return;

                string userId;
                if (PortalController.User.CurrentUser == null)
                {
                    IUser currentUser = getUser(context);
                    if (currentUser == null)
                        return;
                    userId = PortalController.User.GetUserId(currentUser);
                }
                else
                {
                    userId = PortalController.User.CurrentUserId;
                }
                action = action.ToLowerInvariant();
                string name = context.Request["name"];
                string id = context.Request["id"];
                string value = context.Request["value"];
                switch (action)
                {
                    case "get":
                        // Only get writes a body; set and remove send an empty 200, and unknown
                        // actions do nothing.
                        context.Response.ContentType = TELVINIA.Utils.Web.MimeTypes.GetMimeType("txt");
                        context.Response.Write(persistence.Get(name, id, userId));
                        break;
                    case "set":
                        persistence.Set(name, id, userId, value);
                        break;
                    case "remove":
                        persistence.Remove(name, id, userId);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Authenticated requests match the Login column to the identity name; otherwise the first
        /// active user with the anonymous login type is used. At most one row is fetched, and no
        /// match returns null, which ends the request.
        /// </summary>
        private IUser getUser(HttpContext context)
        {
            TELVINIA.Utils.Data.Condition condition;
            if (context.User.Identity != null && context.User.Identity.IsAuthenticated)
            {
                condition = new FENDANIA.Portal.Data.SqlEntityCondition("Login", context.User.Identity.Name, ComparsionOperator.Equals);
            }
            else
            {
                condition = new FENDANIA.Portal.Data.SqlEntityCondition("LoginType", (int)LoginType.Anonymous, ComparsionOperator.Equals)
                    .And("Active", 1, ComparsionOperator.Equals);
            }
            var users = EntityHelper.GetEntities<IUser>(condition, null, 1);
            if (!Tools.IsNullOrEmpty(users))
            {
                return users[0];
            }
            return null;
        }

        public bool IsReusable
        {
            get
            {
                return true;
            }
        }
    }
}
