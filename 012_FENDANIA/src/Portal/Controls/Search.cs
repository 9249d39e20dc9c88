/*
 * A search box control for the portal. It decides which entity type to search: the token's
 * "Entity" property if set, otherwise one chosen from the current function module. It collects
 * that entity's full-text attribute names and, from token properties or portal configuration,
 * registers an autocomplete start-up script. When a POST is recognised as a press of the submit
 * control, it builds a comma-separated set of attribute selection flags, optionally stores it, and
 * redirects to the goods, ticket, post or general result list with the encoded keywords in the
 * FullText query parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using TELVINIA.Web;
using FENDANIA.Shop;

namespace FENDANIA.Portal.Controls
{
	public class Search : FENDANIA.Portal.Controls.SearchBase
	{
		/// <summary>
		/// Values of SearchBase.searchMode: 0 searches the current module's entity (full text); 1, the
		/// user's "combined list" setting, searches all modules.
		/// </summary>
		public static class SearchMode
		{
			public const int fullText = 0;
		}

		/// <summary>
		/// An empty result means no single entity is chosen, so getFullTextAttributes collects
		/// every permitted entity and doSearch_Click redirects to SearchResultList.
		/// </summary>
		protected override string EntityPrefix
		{
			get
			{
                // An explicit "Entity" on the template token always wins over the module-based
                // choice below.
                if (tokenInfo != null && tokenInfo.HasProperty("Entity"))
                {
                    return tokenInfo.GetPropertyValue("Entity");
                }
                else
                {
                    if (searchMode == FENDANIA.Portal.Controls.Search.SearchMode.fullText)
                    {
                        FENDANIA.Portal.FunctionModule fm = FENDANIA.Portal.PortalController.Functions.GetCurrentFunctionModule();

                        if (fm == FunctionModule.HelpDesk) return "Ticket";
                        if (fm == FunctionModule.Shop) return "Goods";
                        if (fm == FunctionModule.Publish) return "Post";

                        // Core and Account pages have no entity of their own, so the first
                        // permitted function gives one: Shop.Core is tried before HelpDesk.Core.
                        if (fm == FunctionModule.Core || fm == FunctionModule.Account)
                        {
                            if (FENDANIA.Portal.PortalController.Security.CheckAllowedFunction("Shop.Core")) return "Goods";
                            if (FENDANIA.Portal.PortalController.Security.CheckAllowedFunction("HelpDesk.Core")) return "Ticket";
                        }
                    }

                    return "";
                }
			}
		}
		/// <summary>
		/// Returns the first template file found, in this order: user_Autocomplete.htm, then
		/// Autocomplete.htm, in the Core templates directory plus the configured TemplatesDir; then
		/// the same two names under ~/Modules/QIPortal/templates.
		/// </summary>
		private string LoadTemplate()
		{
			string templatesDir = FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("TemplatesDir");
			// The configured TemplatesDir is treated as a subfolder of the Core module's templates
			// directory, and the result always ends with a slash.
			templatesDir = VirtualPathUtility.AppendTrailingSlash(FENDANIA.Portal.PortalController.Settings.GetTemplatesDirectory(FunctionModule.Core) + (!String.IsNullOrEmpty(templatesDir) ? templatesDir : ""));

            if (System.IO.File.Exists(Server.MapPath(templatesDir + "/user_Autocomplete.htm"))) return System.IO.File.ReadAllText(Server.MapPath(templatesDir + "/user_Autocomplete.htm"));
            else
            if (System.IO.File.Exists(Server.MapPath(templatesDir + "/Autocomplete.htm"))) return System.IO.File.ReadAllText(Server.MapPath(templatesDir + "/Autocomplete.htm"));
            else
            if (System.IO.File.Exists(Server.MapPath("~/Modules/QIPortal/templates/user_Autocomplete.htm"))) return System.IO.File.ReadAllText(Server.MapPath("~/Modules/QIPortal/templates/user_Autocomplete.htm"));
            else
            if (System.IO.File.Exists(Server.MapPath("~/Modules/QIPortal/templates/Autocomplete.htm"))) return System.IO.File.ReadAllText(Server.MapPath("~/Modules/QIPortal/templates/Autocomplete.htm"));

			// An empty string means no template file exists at any of the four locations.
			return "";
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			IList<string> fullTextAttributes = getFullTextAttributes();
			// A visible marker is rendered when no full-text attributes exist for the chosen
			// entity or entities; the control still loads.
			if (fullTextAttributes == null || fullTextAttributes.Count == 0) this.Controls.Add(new LiteralControl("* no fulltext attributes defined! *"));

			if (tokenInfo != null)
			{
				if (tokenInfo.HasProperty("MaxLength")) edt_keywords.MaxLength = Int32.Parse(tokenInfo.GetPropertyValue("MaxLength"));
				CommonTemplateTokenHandlers.SetControlAttributes(edt_keywords, tokenInfo);

				// "AutocompleteItems" is read first; "AutocompleteItemsCount" is used only when it
				// is missing.
				string acItemsCount = tokenInfo.GetPropertyValue("AutocompleteItems", tokenInfo.GetPropertyValue("AutocompleteItemsCount"));
                if (String.IsNullOrEmpty(acItemsCount))
                {
                    // With no token value, autocomplete is on unless configuration sets
                    // AutocompleteEnabled to false. An empty count then skips the whole script
                    // block.
                    if (!Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("", "AutocompleteEnabled", "true")))
                    {
                        acItemsCount = "";
                    }
                    else
                    {
                        acItemsCount = PortalController.Configuration.GetConfigurationValue("", "AutocompleteItemsCount", "3");
                    }
                }
				if (!String.IsNullOrEmpty(acItemsCount))
				{
					var script = StringBuilderCache.Acquire(128);
					script.AppendLine("if (typeof(QIPortalAPI.autocomplete)!='undefined') {");

					// The count is written into the script as is, for example "3" gives
					// "QIPortalAPI.autocomplete.itemsCount= 3;".
					script.AppendLine("QIPortalAPI.autocomplete.itemsCount= " + acItemsCount + ";");

					// The minimum typed length follows the same order: token property first, then
					// configuration, defaulting to 3.
					string minAcLength = tokenInfo.GetPropertyValue("AutocompleteDisplayFromCharCount");
                    if (String.IsNullOrEmpty(minAcLength))
                    {
                        minAcLength = PortalController.Configuration.GetConfigurationValue("", "AutocompleteDisplayFromCharCount", "3");
                    }
					if (!String.IsNullOrEmpty(minAcLength))
					{
                        if (script.Length == 0) script.AppendLine("if (typeof(QIPortalAPI.autocomplete)!='undefined') {");
                        script.AppendLine("QIPortalAPI.autocomplete.autocompleteDisplayFromCharCount=" + minAcLength + ";");
					}

					if (script.Length > 0)
					{
						script.AppendLine("QIPortalAPI.autocomplete.Initialize();");
						script.AppendLine("}");

						// The script runs on document ready and calls Initialize only if the
						// client-side autocomplete object exists.
						PortalController.WebPage.RegisterDocReadyScript("searchAutocompleteInit", script.ToString());
					}
				}
			}

			// Submit detection runs after the keyword box's MaxLength and attributes are applied.
			CheckSubmitControlClicked();
		}
		/// <summary>
		/// Runs the search from OnLoad when the POST came from this control's submit control,
		/// without waiting for a click event.
		/// </summary>
		private void CheckSubmitControlClicked()
		{
			if (Request.HttpMethod == "POST")
			{
				string ctrlId = (sumbitControl as Control).UniqueID;
				string ctrlTarget = Request.Form["__EventTarget"];

				// A submit counts if __EventTarget names the submit control (a script-driven
				// postback) or the form carries a value under its UniqueID (a button's own
				// name/value pair).
				bool searchSubmited = ctrlId == ctrlTarget;
				if (!searchSubmited) searchSubmited = !String.IsNullOrEmpty(Request.Form[(sumbitControl as Control).UniqueID]);

				if (searchSubmited)
				{
					// If the text box is still empty, the raw posted value for its UniqueID is
					// used instead.
					if (String.IsNullOrEmpty(edt_keywords.Text.Trim()))
					{
						string keywords = Request.Form[edt_keywords.UniqueID];
						edt_keywords.Text = keywords;
					}

					doSearch_Click(null, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Gathers attributes for the entity from EntityPrefix; an empty prefix gathers every
		/// entity the allow flags permit.
		/// </summary>
		protected override IList<string> getFullTextAttributes(bool includePrefix = false)
		{
			string entityPrefix = EntityPrefix;
			bool allEntities = String.IsNullOrEmpty(entityPrefix);

			var attrs = new List<string>();

			// For example, with prefix "Goods" and allowShop set, only the Goods list (including
			// GoodsAttachment) is added, not GoodsGroup.
			if (allowShop && (allEntities || "Goods".Equals(entityPrefix))) attrs.AddRange(getFullTextAttributes("Goods", includePrefix));
			if (allowShop && (allEntities || "GoodsGroup".Equals(entityPrefix))) attrs.AddRange(getFullTextAttributes("GoodsGroup", includePrefix));
			if (allowHelpDesk && allEntities || "Ticket".Equals(entityPrefix)) attrs.AddRange(getFullTextAttributes("Ticket", includePrefix));
			if (allowPublish && allEntities || "Post".Equals(entityPrefix)) attrs.AddRange(getFullTextAttributes("Post", includePrefix));
			if (allowPublish && allEntities || "PostGroup".Equals(entityPrefix)) attrs.AddRange(getFullTextAttributes("PostGroup", includePrefix));
			// Function attributes depend on no allow flag.
			if (allEntities || "Function".Equals(entityPrefix)) attrs.AddRange(getFullTextAttributes("Function", includePrefix));

			return attrs;
		}

		/// <summary>
		/// Starts from the base list for the entity and appends its related attribute sets:
		/// GoodsAttachment for Goods, TicketDesc and TicketAttachment for Ticket, PostAttachment
		/// for Post. Null lists are skipped.
		/// </summary>
		protected override IList<string> getFullTextAttributes(string entityPrefix, bool includePrefix = false)
		{
			var attrs = new List<string>();

			var attrList = base.getFullTextAttributes(entityPrefix, includePrefix);
			if (attrList != null) attrs.AddRange(attrList);

			if ("Goods".Equals(entityPrefix))
			{
				attrList = PortalController.Search.GetFullTextAttributes("GoodsAttachment", includePrefix);
				if (attrList != null) attrs.AddRange(attrList);
			}

			if ("Ticket".Equals(entityPrefix))
			{
				attrList = PortalController.Search.GetFullTextAttributes("TicketDesc", includePrefix);
				if (attrList != null) attrs.AddRange(attrList);

				attrList = PortalController.Search.GetFullTextAttributes("TicketAttachment", includePrefix);
				if (attrList != null) attrs.AddRange(attrList);
			}

			if ("Post".Equals(entityPrefix))
			{
				attrList = PortalController.Search.GetFullTextAttributes("PostAttachment", includePrefix);
				if (attrList != null) attrs.AddRange(attrList);
			}

			return attrs;
		}
		/// <summary>
		/// For tickets, the Description label comes from the "TicketDesc.Description" text key,
		/// with the bare attribute name as fallback text.
		/// </summary>
		protected override string getAttributeText(string attributeName)
		{
			if ("Ticket".Equals(EntityPrefix) && "Description".Equals(attributeName))
			{
				return PortalController.Globalization.GetText(String.Format("TicketDesc.{0}", attributeName), attributeName);
			}
			else return base.getAttributeText(attributeName);
		}
		/// <summary>
		/// Returns one flag per checkbox in list order, for example prefix "g." with only the
		/// second of three checked gives ["g.0","g.1","g.0"]. A null list gives null.
		/// </summary>
		private string[] getSelectedAttrsString(CheckBoxList list, string itemPrefix)
		{
			if (list != null)
			{
				var result = new string[list.Items.Count];

				for (int i = 0; i < list.Items.Count; i++)
				{
					if (list.Items[i].Selected) result[i] = itemPrefix + "1"; else result[i] = itemPrefix + "0";
				}

				return result;
			}
			else return null;
		}
		/// <summary>
		/// Blank keywords clear the search by redirecting to the current URL; otherwise the request
		/// redirects to the list page that matches EntityPrefix.
		/// </summary>
		protected override void doSearch_Click(object sender, EventArgs e)
		{
			if (String.IsNullOrEmpty(edt_keywords.Text.Trim()))
			{
                string url = this.Request.RawUrl;

                // Both search parameters are removed, so the reloaded page shows no search filter.
                url = Utils.RemoveQueryStringFromUrl(url, "FullText");
                url = Utils.RemoveQueryStringFromUrl(url, "FullTextAttrs");

                PortalController.Navigation.Redirect(url);
			}
			else
			{
				string entityPrefix = EntityPrefix;

				string keywords = edt_keywords.Text;

				string attrsString = null;
				if (attrItems != null)
				{
					// With a single attribute list, the prefix is the lowercased first letter of
					// the entity, so "Goods" gives "g." flags.
					string[] attrs = getSelectedAttrsString(attrItems, entityPrefix.Substring(0, 1).ToLowerInvariant() + ".");
					attrsString = String.Join(",", attrs);
				}
				else
				{
					var attrsList = new List<string>();
					// Without a single list, each per-entity list adds its own prefixed flags, for
					// example "g.1,g.0,t.1".
					if (goodsAttrItems != null) attrsList.Add(String.Join(",", getSelectedAttrsString(goodsAttrItems, "g.")));
					if (ticketAttrItems != null) attrsList.Add(String.Join(",", getSelectedAttrsString(ticketAttrItems, "t.")));
					if (postAttrItems != null) attrsList.Add(String.Join(",", getSelectedAttrsString(postAttrItems, "p.")));
					if (functionsAttrItems != null) attrsList.Add(String.Join(",", getSelectedAttrsString(functionsAttrItems, "f.")));

					attrsString = String.Join(",", attrsList.ToArray());
				}

				// Flags are persisted only when the token's "attrSelection" property is true.
				bool advSearch = Tools.StringToBool(tokenInfo.GetPropertyValue("attrSelection"));
				if (advSearch) persistAttrs(attrsString);

				// Goods searches reset any active goods filters and sort by full-text score before
				// the redirect. The flags are not in the URL; only AdvSearch=1 is added.
				if (allowShop && "Goods".Equals(entityPrefix))
				{
					isSubmited = true;

					var fsGC = PortalController.GetService<IGoodsFilterController>();
					if (fsGC != null)
					{
						fsGC.FilterItemsSubCondition = null;
						fsGC.ClearFilters();
					}

					ShopController.GoodsList.SetSelectedGoodsSorting("FullTextScoring");

					var searchUrl = "~/" + PortalController.Navigation.BuildUrl("GoodsList") + "?FullText=" + PortalController.Search.EncodeSearchString(keywords);
					var redirUrl = searchUrl;

					// Only when there are no attribute flags may the keywords trigger a special
					// redirect before the goods list redirect.
					if (!String.IsNullOrEmpty(attrsString)) 
					{
						if (advSearch) redirUrl = searchUrl + "&AdvSearch=1";
					}
					else
					{
						PortalController.Search.checkSpecialRedirect(keywords, "");
					}

					PortalController.Navigation.Redirect(redirUrl);
					// Returning stops the later entity branches from running after a goods
					// redirect.
					return;
				}

				// With advSearch, the flags are replaced by "&AdvSearch=1" in the URL, and the
				// list page can rely on the stored value instead.
				if (allowHelpDesk && "Ticket".Equals(entityPrefix))
				{
					if (advSearch) attrsString = "&AdvSearch=1";

					string redirUrl = PortalController.Navigation.BuildUrl("TicketList") + "?FullText=" + PortalController.Search.EncodeSearchString(keywords) + attrsString;
					PortalController.Navigation.Redirect(redirUrl);
				}

				if (allowPublish && "Post".Equals(entityPrefix))
				{
					if (advSearch) attrsString = "&AdvSearch=1";

					string redirUrl = PortalController.Navigation.BuildUrl("PostList") + "?FullText=" + PortalController.Search.EncodeSearchString(keywords) + attrsString;
					PortalController.Navigation.Redirect(redirUrl);
				}

				// An empty entity prefix sends the search to the combined SearchResultList page.
				if (String.IsNullOrEmpty(entityPrefix))
				{
					if (advSearch) attrsString = "&AdvSearch=1";

					string redirUrl = PortalController.Navigation.BuildUrl("SearchResultList") + "?FullText=" + PortalController.Search.EncodeSearchString(keywords) + attrsString;
					PortalController.Navigation.Redirect(redirUrl);
				}
			}
		}
		/// <summary>
		/// Stores the flags in the ticket item "System.FullTextAttrs" and, if a persistence service
		/// exists, in the current user's "SearchFullTextAttrs" setting. An empty string removes
		/// both.
		/// </summary>
		private void persistAttrs(string attrStr)
		{
			var persistence = PortalController.GetService<IPortalPersistence>();

			if (String.IsNullOrEmpty(attrStr))
			{
				PortalController.GetTicket().Items.Remove("System.FullTextAttrs");
				if (persistence != null) persistence.Remove("SearchFullTextAttrs", null, PortalController.User.CurrentUserId);
			}
			else
			{
				PortalController.GetTicket().Items["System.FullTextAttrs"] = attrStr;
				if (persistence != null) persistence.Set("SearchFullTextAttrs", null, PortalController.User.CurrentUserId, attrStr);
			}
		}
		/// <summary>
		/// The keyword text box becomes the token's main control, so token-level settings target
		/// the input field.
		/// </summary>
		public override void SetToken(TokenInfo tokenInfo)
		{
			base.SetToken(tokenInfo);

			tokenInfo.MainControl = edt_keywords;
		}
	}
}
