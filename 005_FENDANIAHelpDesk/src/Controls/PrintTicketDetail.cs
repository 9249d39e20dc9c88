/*
 * Renders a print view of a single help desk ticket through the PrintTicketDetail.htm template.
 * OnLoad finds the ticket from the request in one of three ways: directly from TicketIC and
 * TicketU, from an encrypted id or plain icu value, or finally by InternalID from iid. A ticket
 * reached through id skips the IsTicketAccessible check, while the other paths require it. The
 * ticket is bound to a one-item repeater whose ItemDataBound handler fills the shared
 * TemplateHelper. unknownToken handles template tokens that the helper does not recognise itself.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Extensions;
using TELVINIA.Utils;
using TELVINIA.Utils.Security;
using TELVINIA.Web;
using TELVINIA.Utils.Data;

namespace FENDANIA.HelpDesk.Controls
{
	public class PrintTicketDetail : QIUserControl
	{
		private TemplateHelper _templateHelper;

		private string _ticketIC;
		private string _ticketU;

		public PrintTicketDetail()
		{
			FunctionName = "TicketDetail";
		}

		protected override void OnInit(EventArgs e)
		{
			HelpDeskController.InitializePage(Page, false, false);
			base.OnInit(e);
		}

        /// <summary>
        /// When an id is supplied, only the function itself has to be allowed. Other requests fall
        /// back to the base check and its throwException behaviour.
        /// </summary>
        protected override bool checkFunctionAccessRights(bool throwException)
        {
            if (Request["id"] != null)
                return PortalController.Security.CheckAllowedFunction(FunctionName);
            else
                return base.checkFunctionAccessRights(throwException);
        }


		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			var modulePath = getModulePath();
			// Created before binding, because itemDatabound and unknownToken both depend on this
			// helper.
			_templateHelper = new TemplateHelper(this, modulePath, "PrintTicketDetail.htm", unknownToken);
			_templateHelper.FormatFieldValueHandler = TemplateHelper.FormatFieldValue;
			
			//Ak je definovana content oblast tak sa vykresli tam
			var content = Utils.FindControlByID(this, "ContentBody", true);
			var rTicket = new Repeater();

			if (content != null)
				content.Controls.Add(rTicket);
			else
				this.Controls.Add(rTicket);

			_ticketIC = Request["TicketIC"];
			_ticketU = Request["TicketU"];
			bool checkBaseCondition = true;

			IQIHelpDeskTicket ticket = null;
			if (string.IsNullOrEmpty(_ticketIC))
			{
				var encodedIC = Request["icu"];
				var id = Request["id"];

				if (!string.IsNullOrEmpty(id))
				{
					try
					{
						// A leading underscore marks an AES-encrypted value keyed by ExtAppID. Any
						// other id is treated as base64 RC6 data, using the ASCII bytes of
						// ExtAppID as the key. Each form is retried once after URL decoding, and
						// any failure ends in a DisplayableException.
						if (id[0] == '_')
						{
							id = id.Substring(1);
							var aes = new FENDANIA.Portal.Security.AesQI(PortalController.Settings.ExtAppID);
							try
							{
								encodedIC = aes.Decrypt(id);
							}
							catch (Exception)
							{
								encodedIC = aes.Decrypt(HttpUtility.UrlDecode(id));
							}
						}
						else
						{
							var key = Encoding.ASCII.GetBytes(PortalController.Settings.ExtAppID);
							var rc6 = new RC6_QI(key, false);
							try
							{
								encodedIC = rc6.Decode(Convert.FromBase64String(id));
							}
							catch (Exception)
							{
								encodedIC = rc6.Decode(Convert.FromBase64String(HttpUtility.UrlDecode(id)));
							}
						}
					}
					catch (Exception ex)
					{
						throw new DisplayableException("Invalid ticket id:" + id, ex);
					}

					//Vynecham z id volajucu aplikaciu
					int positionAppId = encodedIC.IndexOf('|');
					if (positionAppId > -1)
					{
						encodedIC = encodedIC.Substring(positionAppId + 1);
					}

					// A successfully decoded id is treated as granting access, so the
					// accessibility check is skipped for this ticket.
					checkBaseCondition = false;
				}

				if (!string.IsNullOrEmpty(encodedIC))
				{
					// Splits on '_' or ','. '123_4' gives IC 123 and U 4, and '123' alone uses the
					// default node as U. Three or more parts leave the ticket unresolved.
					var tmp = encodedIC.Split('_', ',');
					if (tmp.Length == 1)
					{
						_ticketIC = tmp[0];
						_ticketU = PortalController.Settings.GetDefaultNode();
					}
					if (tmp.Length == 2)
					{
						_ticketIC = tmp[0];
						_ticketU = tmp[1];
					}
				}
			}

			if (!string.IsNullOrEmpty(_ticketIC))
			{
				// Both values must parse as numbers, otherwise long.Parse or int.Parse throws.
				ticket = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(long.Parse(_ticketIC), int.Parse(_ticketU));
			}

			if (ticket == null && !string.IsNullOrEmpty(Request["iid"]))
			{
				ticket = EntityHelper.GetEntity<IQIHelpDeskTicket>("InternalID", Request["iid"]);
				// A ticket found by InternalID always goes through the accessibility check, even
				// if id decoding cleared the flag earlier.
				checkBaseCondition = true;
			}

			if (ticket != null)
			{
				// If the ticket is not displayable, nothing is bound and the page renders without
				// any ticket content.
				var display = !checkBaseCondition || HelpDeskController.Security.IsTicketAccessible(ticket);

				if(display)
				{
					rTicket.ItemDataBound += itemDatabound;
					rTicket.DataSource = new object[] { ticket };
					rTicket.DataBind();
				}
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			
			HelpDeskUtils.SetPageVariables(Page);
		}

		private void itemDatabound(object sender, RepeaterItemEventArgs e)
		{
			if (e == null || e.Item == null || e.Item.DataItem == null)
				return;

			var ticket = e.Item.DataItem as IQIHelpDeskTicket;
			_templateHelper.AddEntity("Ticket", ticket);
			_templateHelper.DefaultEntity = ticket;
			var html = _templateHelper.Process();

			if (html != null)
				e.Item.Controls.Add(html);
		}

        /// <summary>
        /// Handles attachment tokens itself. It rejects input tokens whose Attribute starts with
        /// 'Ticket.' (ignoring case) by marking them handled and rendering an error span. Every
        /// remaining unhandled token is passed to HelpDeskTemplateTokenHandlers.
        /// </summary>
        private Control unknownToken(TokenInfo tokenInfo)
		{
			Control processed = null;
			string tokenName = tokenInfo.TokenName.ToLowerInvariant();

			if ("attachment".Equals(tokenName))
			{
				return HelpDeskUtils.GetTicketDescAttachment(tokenInfo);
			}
			if ("input".Equals(tokenName))
			{
				var attr = tokenInfo.GetPropertyValue("Attribute");
				if (attr.StartsWith("Ticket.", StringComparison.InvariantCultureIgnoreCase))
				{
					tokenInfo.Handled = true;
					processed = new LiteralControl("<span class=\"error\">Ticket editing not allowed in this function. Please check your template.</span>");
				}
			}

			if (!tokenInfo.Handled)
				processed = HelpDeskTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);

			return processed;
		}
	}
}
