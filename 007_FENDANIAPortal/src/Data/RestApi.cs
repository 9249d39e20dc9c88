/*
 * Answers small JSON requests about the current user, chosen by route values, inside a
 * session-enabled page. OnInit makes sure a portal ticket exists. OnLoad then reads the "agenda"
 * and "action" route values and sends "user" requests to HandleUserApi. That method adds a literal
 * JSON text control for each operation: reading or storing cookie consent through
 * IPortalPersistence, reporting whether the user is anonymous, reporting minutes left on the
 * forms-authentication ticket, and renewing the auth cookie.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using FENDANIA.Portal;

namespace FENDANIA.Portal.Data
{
    public class RestApi : System.Web.UI.Page, IRequiresSessionState
    {
        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"/> event. This method notifies the server control that it should perform actions common to each HTTP request for the page it is associated with, such as setting up a database query.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            var ticket = PortalController.GetTicket();
            if (ticket == null)
                PortalController.Initialization.Initialize();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // The "agenda" value selects the area and "action" selects the operation. A missing
            // "agenda" value leaves null, and ToLowerInvariant then throws.
            var actionType = Page.RouteData.Values["agenda"] as string;
            var typeOfAgent = Page.RouteData.Values["action"] as string;

            // Only "user" is handled, and any other area gets no output from this page.
            switch (actionType.ToLowerInvariant())
            {
                case "user":
                    HandleUserApi(typeOfAgent);
                    break;
            }

        }
        /// <summary>
        /// Returns null when there is no auth cookie or Decrypt throws, so a malformed cookie is
        /// handled the same as a missing one.
        /// </summary>
        private FormsAuthenticationTicket GetAuthenticationTicket()
        {
            FormsAuthenticationTicket ticket = null;
            HttpCookie authCookie = Request.Cookies[FormsAuthentication.FormsCookieName];
            if (authCookie != null)
            {
                try
                {
                    ticket = FormsAuthentication.Decrypt(authCookie.Value);
                }
                catch (Exception) 
                { 

                }
            }
            return ticket;
        }
        protected void HandleUserApi(string action)
        {
            switch (action.ToLowerInvariant())
            {
                // Returns the stored consent for the current user, or "" when there is no
                // persistence service or nothing is stored.
                case "getcookiestate":
                    var persistService = PortalController.GetService<IPortalPersistence>();
                    string prevState;
                    if (persistService == null)
                        prevState = null;
                    else
                        prevState = persistService.Get("CookiesConsent", null, PortalController.User.CurrentUserId);

                    if (prevState == null)
                        prevState = "";

                    Response.ContentType = "application/json";
                    Controls.Add(new System.Web.UI.LiteralControl("{ \"result\": \"" + prevState + "\" }"));
                    break;
                case "isanonymous":
                    var isAnonymous = PortalController.User.IsAnonymous();
                    Response.ContentType = "application/json";
                    Controls.Add(new System.Web.UI.LiteralControl("{ \"result\": \"" + (isAnonymous ? "1" : "0") + "\" }"));
                    break;

                // Reports whole minutes until the ticket expires, rounded down, so 29.6 gives 29.
                // The result is -1 for anonymous users and for missing or expired tickets.
                case "logintimeout":
                    var timeout = -1;
                    if (!PortalController.GetUser().IsAnonymous)
                    {
                        var ticket = GetAuthenticationTicket();
                        if (ticket != null && !ticket.Expired)
                        {
                            TimeSpan ts = ticket.Expiration - DateTime.Now;
                            timeout = (int)Math.Floor(ts.TotalMinutes);
                        }
                    }
                    Response.ContentType = "application/json";
                    Controls.Add(new System.Web.UI.LiteralControl(string.Format("{{ \"result\": \"{0}\" }}", timeout)));
                    break;

                case "renewauthticket":
                    var timeoutAuth = -1;
                    if (!PortalController.GetUser().IsAnonymous)
                    {
                        var ticket = GetAuthenticationTicket();
                        if (ticket != null && !ticket.Expired)
                        {

                            // A fresh cookie is issued with the same name and persistence, and the
                            // reply gives the configured timeout in minutes instead of the
                            // remaining time.
                            FormsAuthentication.SetAuthCookie(ticket.Name, ticket.IsPersistent);
                            TimeSpan ts = FormsAuthentication.Timeout;
                            timeoutAuth = (int)ts.TotalMinutes;

                        }
                    }
                    Response.ContentType = "application/json";
                    Controls.Add(new System.Web.UI.LiteralControl(string.Format("{{ \"result\": \"{0}\" }}", timeoutAuth)));
                    break;

                // The previous consent is read before Request["value"] is stored, so the reply
                // carries the old state. Without a service nothing is stored and prevState is "".
                case "setcookiestate":
                    var persistService2 = PortalController.GetService<IPortalPersistence>();
                    string prevState2;
                    if (persistService2 == null)
                        prevState2 = null;
                    else
                        prevState2 = persistService2.Get("CookiesConsent", null, PortalController.User.CurrentUserId);

                    if (prevState2 == null)
                        prevState2 = "";

                    if(persistService2!=null) persistService2.Set("CookiesConsent", null, PortalController.User.CurrentUserId, Request["value"]);

                    Response.ContentType = "application/json";
                    Controls.Add(new System.Web.UI.LiteralControl("{ \"prevState\": \"" + prevState2 + "\" }"));
                    break;
            }
        }

    }

}
