/*
 * Builds help desk URLs and page-level pieces for ticket pages: link strings that point to portal
 * functions, a control that lists a ticket description's attachments as links, a startup script
 * with function names and the upload limit, and an onclick prefix that turns on client validation.
 * All methods are static and keep no state. Each one reads portal configuration, access rights and
 * function data through the portal controller at call time. The attachment method finds a
 * description entity from the token, checks each file on disk, and then gives each file either a
 * download URL or an alert link.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using TELVINIA.Utils;
using FENDANIA.Portal;
using TELVINIA.Web;
using System.Globalization;
using System.Web.UI.WebControls;
using System.IO;

namespace FENDANIA.HelpDesk
{
    /// <summary>
    /// Utility class for QIHelpDesk
    /// </summary>
    public class HelpDeskUtils
    {
        /// <summary>
        /// Creates the ticket detail link.
        /// </summary>
        /// <param name="ticket">The ticket.</param>
        /// <returns></returns>
        public static string CreateTicketDetailLink(IQIHelpDeskTicket ticket)
        {
            return createLink(ticket.IC, ticket.U, "TicketDetail");
        }

        /// <summary>
        /// Creates the new ticket desc link.
        /// </summary>
        /// <param name="ticket">The ticket.</param>
        /// <returns></returns>
        public static string CreateNewTicketDescLink(IQIHelpDeskTicket ticket)
        {
            return createLink(ticket.IC, ticket.U, "NewTicketDesc");
        }

        /// <summary>
        /// Creates the new ticket desc link.
        /// </summary>
        /// <param name="ic">The ic.</param>
        /// <param name="u">The u.</param>
        /// <returns></returns>
        public static string CreateNewTicketDescLink(long ic, int u)
        {
            return createLink(ic, u, "NewTicketDesc");
        }

        /// <summary>
        /// Shared by the public link builders. It appends the IC and U values as a single icu query
        /// value joined by an underscore, so IC=42 and U=3 give "&lt;function url&gt;?icu=42_3".
        /// </summary>
        private static string createLink(long IC, int U, string fnName)
        {
            // A zero or negative IC yields the bare function URL with no query string, and U is
            // then ignored.
            if (IC <= 0)
                return String.Format("{0}", PortalController.Functions.GetFunctionUrl(fnName));

            return String.Format("{0}?icu={1}_{2}", PortalController.Functions.GetFunctionUrl(fnName), IC, U);
        }
        /// <summary>
        /// Gets the ticket desc attachment.
        /// </summary>
        /// <param name="tokenInfo">The token info.</param>
        /// <returns></returns>
        public static Control GetTicketDescAttachment(TokenInfo tokenInfo)
        {
            // When this flag is on, a difference between the stored size and the size on disk no
            // longer blocks the download link below.
            bool noDataAttach = PortalController.Configuration.GetConfigurationValue("HelpDesk", "NoDataAttachments").StringToBool();
            IQIHelpDeskTicketDesc htDesc = null;
            string sHTDescICA = tokenInfo.GetPropertyValue("TicketDescIC", true);
            string sHTDescUA = tokenInfo.GetPropertyValue("TicketDescU", true);
            // The description is looked up in this order: a value the caller put in the token's
            // user values, then the template's entity, but only when no TicketDescIC property is
            // given.
            if (tokenInfo.UserValues.ContainsKey("TicketDesc"))
            {
                htDesc = tokenInfo.UserValues["TicketDesc"] as IQIHelpDeskTicketDesc;
            }
            else if (String.IsNullOrEmpty(sHTDescICA))
            {
                TemplateHelper th = TemplateHelper.GetInstanceFromToken(tokenInfo);
                htDesc = th.GetEntity("TicketDesc") as IQIHelpDeskTicketDesc;
            }
            if (htDesc == null)
            {
                if (!String.IsNullOrEmpty(sHTDescICA))
                {
                    // This is the last fallback. It runs only when TicketDescIC is present, and
                    // both properties must parse as numbers or Parse throws.
                    htDesc = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicketDesc>(Int64.Parse(sHTDescICA), int.Parse(sHTDescUA));
                }
            }

            if (htDesc == null)
                return null;
            // The parent ticket is needed later to work out each attachment's path on disk.
            IQIHelpDeskTicket ticket = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(htDesc.TicketIC, htDesc.TicketU);
            // These flags are set only after a description was found, so the early null return
            // above leaves the token unhandled. An empty attachment list further down still
            // returns null with the token marked handled.
            tokenInfo.Handled = true;
            tokenInfo.IgnoreProperties = true;

            #region get properties
            string sortBy = tokenInfo.GetPropertyValue("SortBy");
            #endregion

            IQIHelpDeskAttachment[] helpAttachs = HelpDeskController.Attachments.GetAttachments(htDesc, sortBy);
            if (helpAttachs == null || helpAttachs.Length == 0)
                return null;

            Control container = new Control();

            for (int i = 0; i < helpAttachs.Length; i++)
            {
                IQIHelpDeskAttachment help = helpAttachs[i];
                string fileName = help.FileName;
                // Each attachment builds its own query suffix, so the noContentDisp and iid parts
                // never carry over from one file to the next.
                string sAfter = "?fm=1";
                if (tokenInfo.HasProperty("noContentDisp"))
                {
                    sAfter += "&noContentDisp=" + tokenInfo.GetPropertyValue("noContentDisp");
                }
                HyperLink linkCtrl = new HyperLink();
                // The stored file name is shown only when DisplayFileName is true and a name
                // exists; otherwise the entity's Name is shown. Either value is HTML-encoded.
                linkCtrl.Text = HttpUtility.HtmlEncode(tokenInfo.GetPropertyValue("DisplayFileName").StringToBool() && !string.IsNullOrEmpty(help.FileName) ? help.FileName : help.Name);
                if (tokenInfo.GetPropertyValue("DisplayFileSize").StringToBool())
                {
                    // The size is divided by one million in decimal, so 2500000 bytes shows as "
                    // (2.5 MB)".
                    linkCtrl.Text += String.Format(" ({0} MB)", help.FileSize / ((decimal)1000000));
                }
                CommonTemplateTokenHandlers.SetControlAttributes(linkCtrl, tokenInfo);
                linkCtrl.Target = tokenInfo.HasProperty("Target") ? tokenInfo.GetPropertyValue("Target") : "_blank";
                string attachPath = HelpDeskController.Attachments.GetAttachmentFullPath(ticket, help);
                // An empty path counts as a missing file, and no disk access is attempted for it.
                bool fileExists = !string.IsNullOrEmpty(attachPath);
                long fileSize = 0;
                if (fileExists)
                {
                    try
                    {
                        // The file is opened only to read its real length. Any exception here,
                        // such as a missing file or denied access, makes the file count as
                        // missing.
                        using(FileStream f = File.OpenRead(attachPath))
                        {
                            fileSize = f.Length;
                            f.Close();
                        }
                    }
                    catch 
                    {
                        //problém při čtení
                        fileExists = false;
                    }
                }

                if (fileExists)
                {
                    // An imported attachment, or one whose size on disk differs from the stored
                    // size while size checking is on, gets an alert link instead of a URL. The
                    // target is cleared so the script runs in the current window.
                    if (help.IsImported || (help.FileSize != fileSize && !noDataAttach))
                    {
                        linkCtrl.NavigateUrl = String.Format("javascript:QIPortalAPI.alert('{0}')", PortalController.Globalization.GetText("Text.AttachmentDownload", "Příloha se synchronizuje"));
                        linkCtrl.Target = null;
                    }
                    else
                    {
                        // When U is zero, the entity's internal ID is also added to the query.
                        if (help.U == 0)
                            sAfter += "&iid=" + ((IEntity)help).InternalID;

                        // The URL has the form "~/<web name>-_a<IC>_<U>.aspx?fm=1…", built from
                        // the stored file name with "Default" as the second argument.
                        linkCtrl.NavigateUrl = PortalUtils.PrepareUrl(String.Format("~/{0}-_a{1}_{2}.aspx{3}", Utils.CreateWebName(fileName, "Default"), help.IC, help.U, sAfter));
                    }
                }
                else
                {
                    linkCtrl.NavigateUrl = String.Format("javascript:QIPortalAPI.alert('{0}')", PortalController.Globalization.GetText("Text.AttachmentNotFound", "Příloha nenalezena"));
                    linkCtrl.Target = null;
                }

                container.Controls.Add(linkCtrl);
                // The separator goes only between links, never after the last one. It defaults to
                // a "<br/>" line break.
                if (i < helpAttachs.Length - 1)
                {
                    if (tokenInfo.HasProperty("Separator"))
                        container.Controls.Add(new LiteralControl(tokenInfo.GetPropertyValue("Separator")));
                    else
                        container.Controls.Add(new LiteralControl("<br/>"));
                }
            }
            // The token's before/after HTML properties are applied last, and that call may return
            // a different container.
            container = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, container); 
            return container;
        }

        #region Page related things

        /// <summary>
        /// Sets the page variables.
        /// </summary>
        public static void SetPageVariables(Page page)
        {
            IQIUser user = PortalController.GetUser() as IQIUser;
            // -1 stands for "no limit" and is kept when the setting is empty or cannot be parsed.
            decimal maxAttachSize = -1;
            string sMaxAttachSize = PortalController.Configuration.GetConfigurationValue("HelpDesk", "MaxAttachmentSize");
            if (!String.IsNullOrEmpty(sMaxAttachSize))
            {
                //ak je tam znak B, parsuje sa to ako pocet bajtov
                if (sMaxAttachSize.IndexOf("B", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    maxAttachSize = Tools.ParseSize(sMaxAttachSize);
                }
                //inak je to v megabajtoch
                else if (Decimal.TryParse(sMaxAttachSize.Replace(",", "."), System.Globalization.NumberStyles.Any, NumberFormatInfo.InvariantInfo, out maxAttachSize))
                {
                    // A plain number is taken as megabytes, with a comma accepted as the decimal
                    // mark, so "2,5" becomes 2.5 × 1024 × 1024 = 2621440 bytes.
                    maxAttachSize = maxAttachSize * 1024 * 1024;
                }
                else
                {
                    maxAttachSize = -1;
                }
            }


            // Each URL name is empty when the user lacks the right. The edit name is also empty
            // for anonymous users, and the ticket detail name is always filled in. The size is
            // written in invariant culture so the script gets a dot as the decimal mark.
            string regScript = String.Format(@"QIHelpDesk.urls.editTicket.name = '{0}';
QIHelpDesk.urls.newTicket.name = '{1}';
QIHelpDesk.urls.newTicketDesc.name = '{2}';
QIHelpDesk.urls.ticketDetail.name = '{3}';
QIHelpDesk.maxUploadSize = {4};
QIHelpDesk.attachmentTooBigMsg = '{5}';
",
            PortalController.Security.HasAccessRights("EditTicket") && !PortalController.User.IsAnonymous() ? Utils.CreateWebName(PortalController.Functions.GetFunction("EditTicket").Name, "") : "",
            PortalController.Security.HasAccessRights("NewTicket") ? Utils.CreateWebName(PortalController.Functions.GetFunction("NewTicket").Name, "") : "",
            PortalController.Security.HasAccessRights("NewTicketDesc") ? Utils.CreateWebName(PortalController.Functions.GetFunction("NewTicketDesc").Name, "") : "",
            Utils.CreateWebName(PortalController.Functions.GetFunction("TicketDetail").Name, ""),
            maxAttachSize.ToString(CultureInfo.InvariantCulture),
            PortalController.Globalization.GetText("Text.AttachmentTooLarge", "Byla překročena povolená maximální velikost přílohy.")
            );

            // The script is registered under a fixed key, so calling this again on the same page
            // uses the same key.
            PortalController.WebPage.RegisterDocReadyScript("UrlsNames", regScript);
        }

        public static void SetOnClickValidation(Control control, bool validate)
        {
            // A missing onclick attribute is treated as empty, so the result is just the
            // validation flag statement.
            string validateOnClick = Utils.GetControlAttributeValue(control, "onclick") ?? "";
            int str = validateOnClick.IndexOf("javascript:", StringComparison.InvariantCultureIgnoreCase);
            // The flag goes right after a "javascript:" prefix if there is one, or at the very
            // start otherwise. For example, "javascript:foo()" becomes
            // "javascript:QIHelpDesk.performValidation=true;foo()".
            validateOnClick = validateOnClick.Insert(str < 0 ? 0 : str + "javascript:".Length, "QIHelpDesk.performValidation=true;");
            Utils.SetControlAttributeValue(control, "onclick", validateOnClick);
        }


        #endregion
    }
}
