/*
 * Supplies help desk ticket data for list pages and for the rData request, which writes one page
 * of tickets in the format named by fmt. Reads go through the base readData, whose filter comes
 * from buildRequestCondition. That condition combines the base request condition, the optional
 * filter controller output, the common access condition, any status values and a full-text search.
 * GetCommonTicketCondition limits results to what the current user may see. The sorting chosen by
 * the request is kept in HelpDeskController so that the typed ReadData overload can reuse it, and
 * serialized tickets gain editability flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Xml;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Extensions;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;
using Newtonsoft.Json;

namespace FENDANIA.HelpDesk.Data
{
	public class HelpDeskTickets : HelpDeskDataPageBase<QIHelpDeskTicket>
	{
		/// <summary>
		/// When false, buildRequestCondition does not let the filter controller parse the request
		/// parameters.
		/// </summary>
		private bool _parseFilters = true;

		public bool ParseFilters
		{
			get { return _parseFilters; }
			set { _parseFilters = value; }
		}

		#region overrides

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if ("rData".Equals(Request["act"]))
			{
				var entities = new List<QIHelpDeskTicket>();
				var count = ReadData(Request.Params, entities, pageSize, pageNumber);
				writeEntitiesToOutput(pageSize, pageNumber, count, entities, "Ticket", Request.Params["fmt"]);
			}
		}

		/// <summary>
		/// Stores the request's sorting in HelpDeskController whenever it differs from the value
		/// already stored.
		/// </summary>
		protected override string getSorting(NameValueCollection @params, string defaultOrderColumn)
		{
			string selectedSorting = HelpDeskController.SelectedSorting;
			string sorting = base.getSorting(@params, defaultOrderColumn);

			if (!string.Equals(selectedSorting, sorting))
			{
				HelpDeskController.SelectedSorting = sorting;
			}

			return sorting;
		}

		public virtual int ReadData(NameValueCollection @params, List<QIHelpDeskTicket> ticketList, int pSize, int pNumber)
		{
			// Uses the stored sorting rather than a fixed column, so it follows whatever
			// getSorting last saved.
			var sortBy = HelpDeskController.SelectedSorting;
			
			return readData(@params, ticketList, pSize, pNumber, sortBy);
		}

		public override int ReadData(NameValueCollection @params, ArrayList entitiesList, int pSize, int pNumber)
		{
			var list = new List<QIHelpDeskTicket>();
			// Sorted by Version. Only tickets that pass IsTicketAccessible are copied into
			// entitiesList, while the returned count is the one readData reports.
			var count = readData(@params, list, pSize, pNumber, "Version");
			
			entitiesList.Clear();
			if (list.Count > 0)
			{
				for (var i = 0; i < list.Count; i++)
				{
					IQIHelpDeskTicket t = list[i];
					if (HelpDeskController.Security.IsTicketAccessible(t))
						entitiesList.Add(t);
				}
			}

			return count;
		}

		protected override Condition buildRequestCondition(NameValueCollection @params)
		{
            var condition = base.buildRequestCondition(@params);
			Condition commonTicketCondition = GetCommonTicketCondition();

			var user = PortalController.GetUser() as IQIUser;

			// A non-matching access or base condition is returned at once, so no filter or search
			// is applied.
			if (commonTicketCondition is NonMatchingCondition)
				return commonTicketCondition;

			if (condition is NonMatchingCondition)
				return condition;

			var controller = PortalController.GetService<IHelpDeskFilterController>();
			if (controller != null)
			{
				controller.ExactAttributeValueMatch = false;
				if (_parseFilters) controller.ParseFilters(@params);
				controller.SetCommonTicketCondition(commonTicketCondition);				
				
				var filterCondition = controller.FilterCondition;

				if(filterCondition != null)
				{
					var filterStr = filterCondition.ToString();
					if (!string.IsNullOrEmpty(filterStr))
					{
						// Qualifies the Login column reference with the schema's
						// qi_HelpDeskTickets table name, then wraps the filter text as a literal
						// condition.
						filterStr = filterStr.Replace("= t.Login", string.Format("= {0}.Login", 
							SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_HelpDeskTickets")));
						filterCondition = new LiteralCondition(filterStr);
						condition = condition == null ? filterCondition : condition.And(filterCondition);
					}
				}
			}
            
            // The common access condition is always combined with AND, so filters cannot widen
            // what the user can see.
            condition = condition == null ? commonTicketCondition : condition.And(commonTicketCondition);

			if (@params != null)
			{
				var st = @params["Status"];
				if (!string.IsNullOrEmpty(st))
				{
					Condition statusCondition = new SqlEntityCondition();
					
					// Status is a comma-separated list of numbers. For example, '1,3' yields
					// TicketStatus = 1 OR TicketStatus = 3, which is then combined with AND. A
					// non-numeric entry makes int.Parse throw.
					var statuses = st.Split(',');
					if(statuses.Length > 0)
					{
						for (int i = 0; i < statuses.Length; i++)
						{
							var s = int.Parse(statuses[i]);
							statusCondition = statusCondition.Or("TicketStatus", s, ComparsionOperator.Equals);
						}
						condition = condition.And(statusCondition);
					}
				}

				var fullText = @params["FullText"];
				// Search is used only when FullText is absent, not when it is present but empty.
				if (fullText == null) fullText = @params["Search"];

				if (!string.IsNullOrEmpty(fullText))
				{
					var searchAttrs = new List<string>();
					searchAttrs.AddRange(PortalController.Search.GetFullTextAttributes("Ticket", false));
					searchAttrs.AddRange(PortalController.Search.GetFullTextAttributes("TicketDesc", false));

					string fullTextSelectedAttrs = null;
					// With AdvSearch=1, the attributes to search come first from the request, then
					// from the ticket items, and finally from the user's persisted settings.
					if ("1".Equals(@params["AdvSearch"]))
					{
						//V prípade že tykám priamo na vyhladávací formulár
						fullTextSelectedAttrs = @params["FullTextAttrs"] ?? @params["SearchAttrs"];
						//Advanced search z headera
						if (string.IsNullOrEmpty(fullTextSelectedAttrs))
							fullTextSelectedAttrs = PortalController.GetTicket().Items["System.FullTextAttrs"] as string;						
						//Advanced search - posledne nastavenia
						if (string.IsNullOrEmpty(fullTextSelectedAttrs))
						{
							var persistence = PortalController.GetService<IPortalPersistence>();
							fullTextSelectedAttrs = persistence?.Get("SearchFullTextAttrs", null, PortalController.User.CurrentUserId);
						}
					}


					fullText = HttpUtility.UrlDecode(fullText);
					PortalController.Search.SetSearchCondition<IQIHelpDeskTicket>(searchAttrs, null, fullText,
						fullTextSelectedAttrs, true, out fullTextIDList);

					if (fullTextIDList == null) fullTextIDList = new List<QIObjectID>();
					// The search term is saved for autocomplete only when the search found tickets
					// and no page parameter is set.
					if (fullTextIDList.Count > 0 && string.IsNullOrEmpty(@params["page"]))
					{
						var moduleId = (int)PortalController.Functions.GetCurrentFunctionModule();
						var ac = new Autocomplete();
						ac.SaveTerm(fullText, moduleId);
					}
				}
			}

			return condition;
		}

		/// <summary>
		/// Without TicketList rights, nothing matches. Anonymous users see only public tickets, and
		/// only if they hold PublicTicket rights. Signed-in users see their own tickets or their
		/// organizations' tickets, plus public tickets when they hold PublicTicket.
		/// </summary>
		public Condition GetCommonTicketCondition()
		{
			if (!PortalController.Security.HasAccessRights("TicketList"))
				return new NonMatchingCondition();

			Condition condition = null;
			
			var user = PortalController.GetUser() as IQIUser;
			if (user == null || user.IsAnonymous)
			{
				if (!PortalController.Security.HasAccessRights("PublicTicket"))
					return new NonMatchingCondition();

				var tmp = new SqlEntityCondition("IsPublic", 1, ComparsionOperator.Equals);
				condition = condition == null ? tmp : condition.And(tmp);
			}
			else
			{
				condition = addLoginCondition(condition);
				condition = condition.Or(CreateOrganizationCondition(null, "ChildOrganizationTicket", PortalController.Security.HasAccessRights("OrganizationTicket"), false));

				if (PortalController.Security.HasAccessRights("PublicTicket"))
				{
					var tmp = new SqlEntityCondition("IsPublic", 1, ComparsionOperator.Equals);
					condition = condition == null ? tmp : condition.Or(tmp);
				}
			}

			return condition;
		}

		protected override void writeCustomEntityProperties(XmlTextWriter writer, EntityBase entity)
		{
			base.writeCustomEntityProperties(writer, entity);

            var t = entity as IQIHelpDeskTicket;
			writer.WriteElementString("IsEditable", HelpDeskController.Security.IsTicketEditable(t) ? "1" : "0");
			writer.WriteElementString("CanAddDesc", HelpDeskController.Security.CanAddNewTicketDescription(t) ? "1" : "0");
            // InternalID is written only for tickets whose U is 0.
            if (t.U == 0)
            {
                writer.WriteElementString("InternalID", t.InternalID.ToString());                
            }
		}

		/// <summary>
		/// Mirrors the XML writer, emitting the same flags and InternalID rule as JSON properties.
		/// </summary>
		protected override void writeCustomEntityProperties(JsonTextWriter writer, EntityBase entity)
		{
			base.writeCustomEntityProperties(writer, entity);

			var t = entity as IQIHelpDeskTicket;
			writer.WriteProperty("IsEditable", HelpDeskController.Security.IsTicketEditable(t) ? "1" : "0");
			writer.WriteProperty("CanAddDesc", HelpDeskController.Security.CanAddNewTicketDescription(t) ? "1" : "0");
			if (t.U == 0)
			{
				writer.WriteProperty("InternalID", t.InternalID.ToString());
			}
		}


		#endregion overrides
	}
}
