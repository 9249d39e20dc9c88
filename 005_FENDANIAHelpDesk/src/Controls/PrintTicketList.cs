/*
 * Renders a printable ticket list from three templates: a header, one item per ticket, and a
 * footer. The header goes into ContentHeader, the repeater into ContentBody and the footer into
 * ContentFooter when those controls exist; otherwise each goes into this control. Tickets are read
 * through HelpDeskTickets using the request parameters, and the item template is processed again
 * for every bound ticket.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using FENDANIA.Portal;
using FENDANIA.HelpDesk.Data;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Extensions;
using TELVINIA.Utils;
using TELVINIA.Utils.Security;
using TELVINIA.Utils.Data;
using TELVINIA.Web;

namespace FENDANIA.HelpDesk.Controls
{
	public class PrintTicketList : QIUserControl
	{
		private TemplateHelper _templateHelper;


		public PrintTicketList()
		{
			FunctionName = "TicketList";
		}

		protected override void OnInit(EventArgs e)
		{
			HelpDeskController.InitializePage(Page, false, false);
			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			var modulePath = getModulePath();
			var tempHeader = new TemplateHelper(this, modulePath, "PrintTicketListHeader.htm", unknownToken);
			_templateHelper = new TemplateHelper(this, modulePath, "PrintTicketListItem.htm", unknownToken);
			var tempFooter = new TemplateHelper(this, modulePath, "PrintTicketListFooter.htm", unknownToken);

			// All three helpers share the same field formatter.
			tempHeader.FormatFieldValueHandler = tempFooter.FormatFieldValueHandler = _templateHelper.FormatFieldValueHandler = TemplateHelper.FormatFieldValue;

			var content = Utils.FindControlByID(this, "ContentHeader", true);
			var html = tempHeader.Process();
			if (html != null)
			{
				if (content != null)
					content.Controls.Add(html);
				else
					Controls.Add(html);
			}

			//stranka sa pridava vzdy
			content = Utils.FindControlByID(this, "ContentBody", true);
			var rTicket = new Repeater();
			if (content != null)
				content.Controls.Add(rTicket);
			else
				Controls.Add(rTicket);

			var bTicket = new HelpDeskTickets();
			var eTicket = new List<QIHelpDeskTicket>();
			int page;

			// A missing or non-numeric page parameter falls back to the first page.
			if (!int.TryParse(Request["page"], out page))
				page = 1;

			// Reads with a page size of 9999 and the sorting stored in HelpDeskController. The
			// repeater is bound only when at least one ticket came back.
			var count = bTicket.ReadData(Request.Params, eTicket, 9999, page);
			if (eTicket.Count > 0)
			{
				rTicket.ItemDataBound += itemDatabound;
				rTicket.DataSource = eTicket;
				rTicket.DataBind();
			}

			
			content = Utils.FindControlByID(this, "ContentFooter", true);
			html = tempFooter.Process();

			if(html != null)
			{
				if (content != null)
					content.Controls.Add(html);
				else
					Controls.Add(html);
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
			// The single item helper is reused, so each call replaces the Ticket entity and the
			// default entity before processing.
			_templateHelper.AddEntity("Ticket", ticket);
			_templateHelper.DefaultEntity = ticket;
			var html = _templateHelper.Process();
			e.Item.Controls.Add(html);
		}

        /// <summary>
        /// Returns null for every token, so these templates get no extra token handling.
        /// </summary>
        private Control unknownToken(TokenInfo tokenInfo)
		{
			return null;
		}
	}
}
