/*
 * Turns help desk template tokens into web controls. ProcessToken hands off to ProcessTokenInfo,
 * which lowercases the token name and dispatches to a builder for either a ticket detail hyperlink
 * or a list of ticket descriptions. The description list renders a header template, then an item
 * template once per description, then a footer template. The item template resolves its unknown
 * tokens through unknownTokenDelegate, which reads the record position that the list builder
 * stores before each item. AttachmentUpload chooses between a file-upload control and a user
 * control based on a token property.
 */
using System;
using System.Web;
using System.Web.UI;
using FENDANIA.Portal;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using TELVINIA.Web;

namespace FENDANIA.HelpDesk
{
    /// <summary>
    /// A collection of token handlers
    /// </summary>
    public class HelpDeskTemplateTokenHandlers : ITokenHandler<IQIHelpDeskTicket>
    {
        #region ITokenHandler Members

        public Control ProcessToken(TokenInfo tokenInfo)
        {
            return ProcessTokenInfo(tokenInfo);
        }

        /// <summary>
        /// Processes a control that is being added to the Helpdesk page.
        /// </summary>
        public static Control ProcessTokenInfo(TokenInfo tokenInfo) 
        {
            Control result = null;
            // Matching ignores case because the name is lowercased. "ticketdetaillink" and
            // "detaillink" reach the same builder, and any other name leaves result null.
            switch (tokenInfo.TokenName.ToLowerInvariant())
            {
                case "ticketdescriptions":
                    result = CreateTicketDescriptions(tokenInfo);
                    break;
                case "ticketdetaillink":
                case "detaillink":
                    result = CreateTicketDetailLink(tokenInfo);
                    break;
            }
            return result; 

        }

        public static Control AttachmentUpload(TokenInfo tokenInfo)
        {
            Control result = null;
            // Only the exact string "2" selects the file-upload control; any other value falls
            // through to the AttachmentUpload.ascx user control.
            if (tokenInfo.GetPropertyValue("UploadType") == "2")
            {
                Helpdesk.src.FileUpload attach = new Helpdesk.src.FileUpload();
                // The posted qiTempNames value is attribute-encoded before it is written back, so
                // quotes in it cannot close the value attribute.
                result = attach.CreateControl(tokenInfo);
                //write tempnames to hidden control..
                result.Controls.Add(new LiteralControl("<input type=\"hidden\" id=\"qiTempNames\" name=\"qiTempNames\" value=\"" + HttpUtility.HtmlAttributeEncode(HttpCallContext.Current.Request.Form["qiTempNames"]) + "\">"));
            }
            else
            {


                result = PortalUtils.GetControl("AttachmentUpload.ascx",
                               PortalController.GetUser());
                // The token is passed on only when the loaded control implements ITokenAware;
                // otherwise the control is returned without it.
                if (result is ITokenAware)
                    ((ITokenAware)result).SetToken(tokenInfo);
            }


            return result;
        }

        // This create the detail link that shows when we show tickets in a list.  At this time, the link rendered is the 
        // ticket detail view.
        private static Control CreateTicketDetailLink(TokenInfo tokenInfo)
        {
            // The token is marked handled before any lookup, so it stays handled even when no
            // ticket is found and null is returned.
            tokenInfo.Handled = true;

            IQIFunction fnc = PortalController.Functions.GetFunction("TicketDetail");

            string text = tokenInfo.GetPropertyValue("Text", true);

            string ic = null;
            string u = null;
            // Explicit TicketIC/TicketU properties take precedence. In this branch a missing Text
            // is not replaced by the ticket subject.
            if (tokenInfo.HasProperty("TicketIC"))
            {
                ic = tokenInfo.GetPropertyValue("TicketIC", true);
                u = tokenInfo.GetPropertyValue("TicketU", true);
            }
            else
            {
                // Falls back from the "Ticket" entity to the template helper's default entity; the
                // null-conditional covers a token that has no helper.
                IQIHelpDeskTicket ticket = tokenInfo.GetEntity("Ticket") as IQIHelpDeskTicket;
                if (ticket == null)
                {
                    var helper = TemplateHelper.GetInstanceFromToken(tokenInfo);
                    ticket = helper?.DefaultEntity as IQIHelpDeskTicket;
                }
                if (ticket == null) return null;

                if (text == null) text = ticket.Subject;

                ic = ticket["IC"].ToString();
                u = ticket["U"].ToString();
            }

            string link;
            // Short URLs carry only the IC, e.g. "~/name-td42". The long form adds U and .aspx, so
            // IC 42 with U 3 gives "~/name-_td42_3.aspx".
            if (PortalController.Settings.UseShortUrls)
                link = string.Format("~/{0}-td{1}", Utils.CreateWebName(fnc.Name), ic);
            else
                link = string.Format("~/{0}-_td{1}_{2}.aspx", Utils.CreateWebName(fnc.Name), ic, u);

            var lnk = new System.Web.UI.WebControls.HyperLink();
            lnk.NavigateUrl = link;
            lnk.Text = text;
            return lnk;
        }

        private static Control CreateTicketDescriptions(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            tokenInfo.IgnoreProperties = true;

            // Both parses throw if TicketIC or TicketU is missing or not numeric. The ticket
            // lookup below only decides whether descriptions are fetched.
            long ic = long.Parse(tokenInfo.GetPropertyValue("TicketIC", true));
            int u = int.Parse(tokenInfo.GetPropertyValue("TicketU", true));

            // Get the ticket obj and stop processing if we do not find it.
            IQIHelpDeskTicket ticket = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(ic, u);
            if (ticket == null) return null;

            Condition cond = PortalUtils.AddICUCondition("TicketIC", "TicketU", ic, u);

            // Newest first by default; a true SortAscending switches to ascending order by Date.
            string sortExpression = "Date DESC";
            if (Tools.StringToBool(tokenInfo.GetPropertyValue("SortAscending")))
            {
                sortExpression = "Date";
            }

            var descs = EntityHelper.GetEntities<IQIHelpDeskTicketDesc>(cond, sortExpression, -1);
            // With no descriptions, neither header nor footer is rendered.
            if (descs == null || descs.Length == 0)
                return null;

            Control result = new Control();

            TemplateHelper helper = TemplateHelper.GetInstanceFromToken(tokenInfo);
            string baseDir = PortalController.Settings.GetModuleDirectory(FunctionModule.HelpDesk);


            TemplateHelper headerTemplate = new TemplateHelper(helper.WebControl, baseDir,
                tokenInfo.GetPropertyValue("HeaderTemplate"),
                helper.UnknownTokenDelegate, null, null);

            // Header and footer keep the page helper's unknown-token delegate. Items use
            // unknownTokenDelegate so that section tokens see the record position, and that
            // delegate chains to the parent delegate stored in UserValues.
            TemplateHelper itemsTemplate = new TemplateHelper(helper.WebControl, baseDir,
                tokenInfo.GetPropertyValue("ItemsTemplate"),
                unknownTokenDelegate, null, null);

            TemplateHelper footerTemplate = new TemplateHelper(helper.WebControl, baseDir,
                tokenInfo.GetPropertyValue("FooterTemplate"),
                helper.UnknownTokenDelegate, null, null);

            // Each part renders only when its template info is non-null, and the outputs are
            // appended in header, items, footer order.
            if (headerTemplate.GetTemplateInfo() != null)
            {
                // Passes the token's own "Ticket" entity, not the ticket loaded above.
                headerTemplate.AddEntity("Ticket", tokenInfo.Entities["Ticket"]);

                Control control = headerTemplate.Process();
                if (control != null)
                    result.Controls.Add(control);
            }

            if (itemsTemplate.GetTemplateInfo() != null)
            {
                itemsTemplate.KeepUserValues = true;
                itemsTemplate.UserValues["System.EntitiesCount"] = descs.Length;
                itemsTemplate.UserValues["System.ParentTokenDelegate"] = helper.UnknownTokenDelegate;
                itemsTemplate.AddEntity("Ticket", tokenInfo.Entities["Ticket"]);

                for (int i = 0; i < descs.Length; i++)
                {
                    // CurrentRecord is 1-based: with 3 descriptions the passes see 1, 2 and 3
                    // against an EntitiesCount of 3. The same helper is reused, and TicketDesc is
                    // replaced on each pass.
                    itemsTemplate.UserValues["System.CurrentRecord"] = i + 1;
                    itemsTemplate.AddEntity("TicketDesc", descs[i]);

                    Control control = itemsTemplate.Process();
                    if (control != null)
                        result.Controls.Add(control);
                }
            }

            if (footerTemplate.GetTemplateInfo() != null)
            {
                footerTemplate.AddEntity("Ticket", tokenInfo.Entities["Ticket"]);

                Control control = footerTemplate.Process();
                if (control != null)
                    result.Controls.Add(control);
            }

            return result;
        }

        private static Control unknownTokenDelegate(TokenInfo tokenInfo)
        {
            Control result = null;
            TemplateHelper helper = TemplateHelper.GetInstanceFromToken(tokenInfo);

            // These unboxing casts need CurrentRecord and EntitiesCount stored as ints, as
            // CreateTicketDescriptions does; otherwise they throw.
            int i = (int)helper.UserValues["System.CurrentRecord"];
            int count = (int)helper.UserValues["System.EntitiesCount"];
            var parentTokenDelegate = helper.UserValues["System.ParentTokenDelegate"] as ProcessTokenDelegate;
            if (parentTokenDelegate == null) parentTokenDelegate = helper.UnknownTokenDelegate;

            // "section" and "/section" go to the common section handlers with the position and
            // count. Every other token goes to the parent delegate, or yields null when there is
            // none.
            string name = tokenInfo.TokenName.ToLowerInvariant();
            if (name.Equals("section"))
            {
                result = CommonTemplateTokenHandlers.ProcessSection(tokenInfo, i, count);
            }
            else if (name.Equals("/section"))
            {
                result = CommonTemplateTokenHandlers.ProcessSectionEnd(tokenInfo);
            }
            else
            {
                if (parentTokenDelegate != null) result = parentTokenDelegate(tokenInfo);
            }

            return result;
        }

        #endregion
    }
}
