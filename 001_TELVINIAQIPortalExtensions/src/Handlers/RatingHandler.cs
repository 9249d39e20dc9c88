/*
 * Stores a rating posted from the browser. It reads the form fields value, entity, ic and u; when
 * entity is "ticket" in any letter case, it loads the ticket by ic and u, checks that the
 * help-desk security service allows closing it, then sets SolutionRating and saves. Session state
 * is required through IRequiresSessionState.
 */
using System;
using System.Web;
using System.Web.SessionState;
using TELVINIA.Utils;
using TELVINIA.Web.Utils;
using FENDANIA.HelpDesk;
using FENDANIA.Portal;

namespace TELVINIA.QIPortal.Extensions.Handlers
{
    /// <summary>
    ///     Zpracovani XmlHttpRequestu pro ulozeni hodnoceni tiketu
    /// </summary>
    public class RatingHandler : IHttpHandler, IRequiresSessionState
    {
        public RatingHandler()
        {
        }

        #region IHttpHandler Members

        public bool IsReusable
        {
            // A new handler instance serves each request.
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            //Indikuje nepocitat zbozi v kosiku
            //---------------------------------
            context.Items["System.IgnoreBasket"] = "1";


            // The portal controller is initialized before any of its services are used.
            PortalController.Initialization.Initialize();

            string value = context.Request.Form["value"];
            string entity = context.Request.Form["entity"];
            string ic = context.Request.Form["ic"];
            string u = context.Request.Form["u"];

            // Unrecognized entity values store nothing and still get status 200.
            switch (entity.ToLowerInvariant())
            {
                case "ticket":
                    saveTicketRating(ic, u, value);
                    break;
            }

            context.Response.StatusCode = 200;


        }

        private void saveTicketRating(string ic, string u, string rating)
        {
            // ic must parse as long and u as int. A non-numeric value throws, and the exception is
            // not caught in this handler.
            var ticket = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(long.Parse(ic), int.Parse(u));
            if (ticket != null)
            {

                var security = PortalController.GetService<IHelpDeskSecurity>();
                // With no security service or no close permission, the method returns silently:
                // the rating is unchanged and the response is still 200.
                if (security == null || !security.CanCloseTicket(ticket))
                    return;


                // The rating must parse as an int before the ticket is saved through EntityHelper.
                ticket.SolutionRating = int.Parse(rating);
                EntityHelper.UpdateEntity(ticket);
            }
        }
        
        #endregion
    }
}
