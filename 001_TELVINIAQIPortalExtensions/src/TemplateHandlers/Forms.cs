/*
 * Wires form handling into the portal by registering a global template token handler and a
 * begin-request handler in the constructor, and removing both in Dispose. The Form, FormResult and
 * ClearFormResult tokens are handled, matched without regard to case. Rendering a Form token sets
 * the ticket flag System.HasFormResults to "1". At each request start, stored form results are
 * kept only if that flag is set, and the flag is then removed.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Events;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Security.Principal;
using TELVINIA.QIPortal.Extensions.TemplateHandlers;

namespace TELVINIA.QIPortal.Extensions.TemplateHandlers
{
    public class Forms : IDisposable
    {
        public Forms()
        {
            TemplateHelper.AddGlobalTokenHandler(tokenHandler);
            PortalController.Events.AddGlobalHandler<IBeginRequestEvent>(requestBegin);
        }

        private void requestBegin(IBeginRequestEvent appevent)
        {
            IInstanceTicket ticket = PortalController.GetTicket();

            // display form results if flag is on
            if (!"1".Equals(ticket.Items["System.HasFormResults"]))
                FormHandler.RemoveAllFormResults();

            // Removed in every case, so a Form token must set the flag again for results to
            // survive another request start.
            ticket.Items.Remove("System.HasFormResults");
        }

        private Control tokenHandler(TokenInfo tokenInfo)
        {
            TemplateHelper thelper = TemplateHelper.GetInstanceFromToken(tokenInfo);
            // A null helper counts as visible, so the tokens are still processed.
            bool isNotCurVis = thelper != null && !thelper.IsCurrentVisible;


            if ("FormResult".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
            {
                // Handled is set before the visibility check, so a token that is not currently
                // visible is still consumed and renders nothing.
                tokenInfo.Handled = true;
                if (isNotCurVis)
                    return null;

                Control res = FormHandler.GetFormResult(tokenInfo);

                // The result is fetched before it is removed, so with Clear on it is shown once
                // and then dropped.
                if (Tools.ToBool(tokenInfo.GetPropertyValue("Clear")))
                {
                    FormHandler.RemoveFormResult(tokenInfo.GetPropertyValue("ResultContentID"));
                }

                return res;
            }
            else if ("ClearFormResult".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                if (isNotCurVis)
                    return null;

                FormHandler.RemoveFormResult(tokenInfo.GetPropertyValue("ResultContentID"));

                return null;
            }
            else if ("Form".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                if (isNotCurVis)
                    return null;

                PortalController.GetTicket().Items["System.HasFormResults"] = "1";
                FormHandler handler = new FormHandler();
                return handler.Process(tokenInfo);
            }

            // Any other token name is left unhandled for other handlers.
            return null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Method-group delegates equal those passed in the constructor, so these calls
                // target the same registrations.
                TemplateHelper.RemoveGlobalTokenHandler(tokenHandler);
                PortalController.Events.RemoveHandler<IBeginRequestEvent>(requestBegin);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
