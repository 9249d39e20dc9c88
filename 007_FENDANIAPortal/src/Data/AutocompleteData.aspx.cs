/*
 * Serves autocomplete results for a keyword search. OnLoad runs ProcessTemplate, which scans the
 * Autocomplete.htm template for entity sections, loads search hits and suggested terms into
 * _entities, and then renders the template. During rendering, unknownTokenDelegate handles section
 * and item tokens, moves rendered controls into _resultControl and expands each item template once
 * per matching entity. Section state lives in instance fields (_templateSections, _sections,
 * _currentSectionToken, _noEntries), so PreprocessTemplate must run before GetDataForSections and
 * before the token callbacks. OrgOnLoad builds comparable data as JSON from a posted attribute
 * list.
 */
#region Using directives

using Newtonsoft.Json;
using FENDANIA.Portal.Common;
using FENDANIA.Shop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using TELVINIA.Utils.Extensions;
using Enum = System.Enum;

#endregion

namespace FENDANIA.Portal.Data
{
	/// <summary>
	/// Page that answers one autocomplete request; its working state sits in the fields below and
	/// is filled during a ProcessTemplate call.
	/// </summary>
	public class AutocompleteData : Page
	{
		/// <summary>
		/// Template info last preprocessed; when the helper reports the same info,
		/// PreprocessTemplate is skipped and the existing _templateSections are reused.
		/// </summary>
		private TemplateInfo			_tInfo;
		/// <summary>
		/// Raw attributes starting with "[Placeholder" (case-insensitive), kept verbatim and
		/// rendered per entity by GetRequiedProperties with their own text as key.
		/// </summary>
		private List<string>			_placeholderStrings	= new List<string>();
		/// <summary>
		/// Maps each section Entity name, exactly as written in the template, to the most items
		/// that section shows.
		/// </summary>
		private Dictionary<string, int>	_templateSections	= new Dictionary<string, int>();
		/// <summary>
		/// One entry per open [Section]; true marks an entity section, which cannot be nested
		/// inside another entity section.
		/// </summary>
		private Stack<bool>				_sections			= new Stack<bool>();
		/// <summary>
		/// Section token most recently opened; item tokens read its Entity to know which entities
		/// to list.
		/// </summary>
		private TokenInfo				_currentSectionToken;
		/// <summary>
		/// Search hits first, then one TermEntity per suggested term, appended in that order by
		/// GetDataForSections.
		/// </summary>
		private List<IEntity>			_entities			= new List<IEntity>() ;
		/// <summary>
		/// True while the open entity section has no matching entities; it holds back copying of
		/// rendered content and swallows tokens inside the section.
		/// </summary>
		private bool					_noEntries			= false;
		/// <summary>
		/// Accumulates the finished output; controls are moved here from the template as tokens are
		/// met.
		/// </summary>
		private Control					_resultControl;
		/// <summary>
		/// Number of search hits, counted before the term entities are added.
		/// </summary>
		private int						_totalRecCount;
		/// <summary>
		/// (entity, SortBy value) pairs, created on the first token callback and filled as entity
		/// sections open.
		/// </summary>
		private List<(string, string)>	_entitiesSortAttributes;
		/// <summary>
		/// Shape of the JSON body OrgOnLoad reads; attributesToFill lists the attribute and
		/// placeholder strings to render.
		/// </summary>
		class DataDef
		{
			public string[] attributesToFill { get; set; }
		}

		protected override void OnLoad( EventArgs e)
		{
			Context.Response.ContentType = "text/html";
			Context.Response.Write(this.ProcessTemplate());
		}

		/// <summary>
		/// Reads keywords and display options from request parameters and the attribute list from a
		/// URL-encoded JSON body, runs the search, and writes a JSON object with one list of
		/// key/value maps per result kind, plus UI texts and the hit count. Returns without writing
		/// when the body is empty or cannot be deserialized.
		/// </summary>
		private void OrgOnLoad(EventArgs e)
		{
            // Initializes the portal controller when no ticket exists yet, before any of its
            // services are used.
            if (null == Portal.PortalController.GetTicket()) Portal.PortalController.Initialization.Initialize();

			var sKeyWords					    = this.Context.Request.Params["keywords"];
			var normalSearch				    = this.Context.Request.Params["normalSearch"];
			var functionModule				    = this.Context.Request.Params["functionModule"];
			var ftAttrs						    = this.Context.Request.Params["ftAttrs"];
			var imgWidthStr					    = this.Context.Request.Params["imgWidth"];
			var imgHeightStr				    = this.Context.Request.Params["imgHeight"];
			string numberOfGoodsStr			    = this.Context.Request.Params["numberOfGoods"];
			string numberOfGoodsGroupStr	    = this.Context.Request.Params["numberOfGoodsGroup"];
			string numberOfPostStr			    = this.Context.Request.Params["numberOfPost"];
			string numberOfPostGroupStr		    = this.Context.Request.Params["numberOfPostGroup"];
			string numberOfTicketStr		    = this.Context.Request.Params["numberOfTicket"];
			string numberOfFunctionStr		    = this.Context.Request.Params["numberOfFunction"];
			string numberOfSearchedTermStr      = this.Context.Request.Params["numberOfSearchedTerm"];

			var reader							= new StreamReader(HttpContext.Current.Request.InputStream);
			var jsonData						= reader.ReadToEnd();
			// The body arrives URL-encoded, so it is decoded before JSON parsing.
			var unEscapedJsonData				= HttpUtility.UrlDecode(jsonData);

			if (string.IsNullOrEmpty(unEscapedJsonData))
				// Invalid input string -> abort
				return;
			
			DataDef data;
			
			try
			{
				data = JsonConvert.DeserializeObject<DataDef>(unEscapedJsonData);
			}
			catch (Exception ex)
			{
				Portal.PortalController.Logging.LogException(ex);
				return;
			}

			// Read in the placeholder strings.
			var attrsToFill						= new List<string>();
			// Attributes starting with "[Placeholder" are kept whole; every other attribute has $,
			// brackets and braces removed, so "[$Goods.Name]" becomes "Goods.Name" and matches the
			// prefix filters below.
			foreach (var attr in data.attributesToFill)
			{
				if ( attr.StartsWith("[Placeholder", StringComparison.InvariantCultureIgnoreCase))
				{
					_placeholderStrings.Add(attr);
				}
				else
					attrsToFill.Add (System.Text.RegularExpressions.Regex.Replace(attr, @"[$\[\]\{\}]", ""));
			}

			// For the specific modules, determine width and height.
			// We gather these if both are explicitely set to 0 or if they're missing.
			var imgWidthUndefined				= String.IsNullOrEmpty(imgWidthStr) || int.Parse(imgWidthStr) == 0;
			// A size counts as undefined when it is missing or "0"; a non-numeric value makes
			// int.Parse throw.
			var imgHeightUndefined				= String.IsNullOrEmpty(imgHeightStr) || int.Parse(imgHeightStr) == 0;

			// Configured sizes are used only when both are undefined; width "0" with height "40"
			// keeps "0" and "40".
			if ( imgWidthUndefined && imgHeightUndefined )
			{
				// Both are empty or missing.
				imgWidthStr						= Portal.PortalController.Configuration.GetConfigurationValue("AutocompleteImageWidth");
				imgHeightStr					= Portal.PortalController.Configuration.GetConfigurationValue("AutocompleteImageHeight");
			}

			// If both are null, take a default.
			if (string.IsNullOrEmpty(imgWidthStr) && string.IsNullOrEmpty(imgHeightStr))
			{
				// Fallback height of 50 when neither the request nor the configuration gave a
				// size; the width stays empty.
				imgHeightStr					= "50";
			}

			// Parse recordcount indicators.
			int.TryParse(numberOfGoodsStr,out int numberOfGoods);
			// A missing or non-numeric count parses to 0, and the later Take(0) drops that whole
			// result kind.
			int.TryParse(numberOfGoodsGroupStr,out int numberOfGoodsGroup);
			int.TryParse(numberOfPostStr,out int numberOfPosts);
			int.TryParse(numberOfPostGroupStr,out int numberOfPostGroups);
			int.TryParse(numberOfTicketStr,out int numberOfTickets);
			int.TryParse(numberOfFunctionStr,out int numberOfFunctions);
			int.TryParse(numberOfSearchedTermStr,out int numberOfSearchedTerms);

			// Store these value in a List
			List<int> maxVals					= new List<int>() { numberOfGoods, numberOfGoodsGroup, numberOfPosts, numberOfPostGroups, numberOfTickets, numberOfFunctions, numberOfSearchedTerms } ;

			// Create the fulltext param.
			var ftAttrList						= PortalController.Search.GetFullTextAttrsByFlags(ftAttrs).ToList();
			var globalSearch					= new GlobalSearch();
			var fm								= new FunctionModule();

			try
			{
				// Enum.Parse ignores case; an unknown name falls back to All, and so does a
				// missing one, since ArgumentNullException derives from ArgumentException.
				fm								= (FunctionModule) Enum.Parse(typeof(FunctionModule),functionModule, true);
			}
			catch (ArgumentException)
			{
				fm								= FunctionModule.All;
			}
			bool useContext						= TELVINIA.Utils.Tools.StringToBool(Portal.PortalController.Configuration.GetConfigurationValue("", "AutocompleteModuleContextOnly", "true"));
			IList<IEntity> records				= null;
			int recordCnt						= 0;
			IList<string> terms;
			
			bool normalSearchFlag				= TELVINIA.Utils.Tools.StringToBool(normalSearch);
			// The search is limited to the requested module only when normalSearch is true and
			// AutocompleteModuleContextOnly (default "true") is on. Terms are capped at the
			// largest of the seven counts and cut to numberOfSearchedTerms later: with goods 5 and
			// terms 3, five terms are fetched and three returned.
			if (normalSearchFlag && useContext)
			{
				records							= globalSearch.Autocomplete(sKeyWords, ftAttrList, (int)fm);
				recordCnt						= records.Count;
				// Create the terms block.
				terms							= new Autocomplete().GetTerms(sKeyWords, (int)fm).Take(maxVals.Max()).ToList();
			}
			else
			{
				records							= globalSearch.Autocomplete(sKeyWords, ftAttrList, (int)FunctionModule.All);
				recordCnt						= records.Count;
				// Create the terms block.
				terms							= new Autocomplete().GetTerms(sKeyWords, (int)FunctionModule.All).Take(maxVals.Max()).ToList();
			}

			var posTerms						= new List<Dictionary<string,string>>();
			var posPosts						= new List<Dictionary<string,string>>();
			var posGoodsGroups					= new List<Dictionary<string,string>>();
			var posGoods						= new List<Dictionary<string,string>>();
			var posPostsGroups					= new List<Dictionary<string,string>>();
			var posTickets						= new List<Dictionary<string,string>>();
			var posFunctions					= new List<Dictionary<string,string>>();

			// Each term becomes a one-entry map keyed "Term".
			for (int i = 0; i < terms.Count; i++)
			{
				posTerms.Add( item: new Dictionary<string, string>()
				{
					{"Term", terms[i]}
				});
			}

			var tokenList						= new List<TokenInfo>();
			// One TokenInfo per "Attachment::" attribute, built once and reused for every entity.
			// Its original text is stored in UserValues["orgDef"], so image tags are keyed under
			// the attribute the caller sent.
			var attachments						= attrsToFill.Where(a => a.StartsWith("Attachment::")).ToList();
			foreach (string att in attachments)
			{
				var token						= new TokenInfo("[" + att + "]",
																TextTemplateController.ParseToken(att),
																null,
																null,
																null);
				tokenList.Add(token);
				((Dictionary<string,object>)token.UserValues)["orgDef"]	= att;
			}

			var postController					= PortalController.GetService<Publish.IPublishController>();
			var postGroupController				= PortalController.GetService<Publish.IQIPublishPostGroupsController>();
			var shopController					= PortalController.GetService<IShopController>();

			// Each entity is checked against every kind, so one implementing several interfaces
			// lands in several lists. Each branch renders the attributes carrying that kind's
			// prefix and adds a detail link under a fixed key.
			foreach (var entity in records)
			{
				Dictionary<string,string> kVPairs;

				if (entity is Publish.IQIPublishPostGroup)
				{
					kVPairs						= GetRequiedProperties( entity: entity,
															attrsToFill: attrsToFill.Where( a => a.StartsWith("PostGroup.")).ToList(),
															prefix: "PostGroup.");
					// Get the link for the detail page.
					var link					= postGroupController.CreateGroupLink(entity as Publish.IQIPublishPostGroup);
					kVPairs.Add("PostGroupDetailLink::DisplayType=Url", link);
					posPostsGroups.Add(kVPairs);
				}
				if (entity is Publish.IQIPublishPost)
				{
					kVPairs						= GetRequiedProperties( entity: entity,
															attrsToFill: attrsToFill.Where( a => a.StartsWith("Post.")).ToList(),
															prefix: "Post.");
					// Get the link for the detail page.
					var linkPost				= postGroupController.CreateDetailLink(entity as Publish.IQIPublishPost);
					kVPairs.Add("PostDetailLink::DisplayType=Url", linkPost);

					// Attachment tokens whose Entity property is "Post" get Url display and a
					// MainPicture search code by default; these settings stay on the shared token
					// for later entities.
					var imageTokens				= tokenList.Where(a => ("Post").Equals(a.GetPropertyValue("Entity")));
					foreach (var imageToken in imageTokens)
					{
						if ( ! imageToken.HasProperty("DisplayType")) imageToken.SetProperty("DisplayType", "Url");
						if ( string.IsNullOrEmpty(imageToken.GetPropertyValue("SearchCode"))) imageToken.SetProperty("SearchCode", "MainPicture");
						Control att				= postController.GetAttachment(entity as Publish.IQIPublishPost, null, imageToken);
						string imageLink		= TELVINIA.Web.Utils.GetControlValue(att, true);
						string imageTag			= GetImageTag(imageLink, imgWidthStr, imgHeightStr);
						kVPairs.Add((string)((Dictionary<string,object>)imageToken.UserValues)["orgDef"], imageTag);
					}
					posPosts.Add(kVPairs);
				}
				if (entity is IQIGoodsGroup)
				{
					kVPairs						= GetRequiedProperties( entity: entity,
															attrsToFill: attrsToFill.Where( a => a.StartsWith("GoodsGroup.")).ToList(),
															prefix: "GoodsGroup.");
					// Get the link for the detail page.

					var link = (PortalController.Settings.ApplicationPath + shopController.CreateGroupLink(entity as IQIGoodsGroup));
					kVPairs.Add("GoodsGroupDetailLink::DisplayType=Url", link);

					var imageTokens				= tokenList.Where(a => ("GoodsGroup").Equals(a.GetPropertyValue("Entity")));
					foreach (var imageToken in imageTokens)
					{
						if ( ! imageToken.HasProperty("DisplayType")) imageToken.SetProperty("DisplayType", "Url");
						// The group's IC and U are written into the shared token before each
						// attachment is created, replacing the previous group's values.
						imageToken.SetProperty("GroupIC", ((IQIGoodsGroup) (entity)).IC.ToString());
						imageToken.SetProperty("GroupU", ((IQIGoodsGroup) (entity)).U.ToString());
						Control att				= shopController.CreateGoodsGroupAttachment(imageToken);
						string imageLink		= TELVINIA.Web.Utils.GetControlValue(att, true);
						string imageTag			= GetImageTag(imageLink, imgWidthStr, imgHeightStr);
						kVPairs.Add((string)((Dictionary<string,object>)imageToken.UserValues)["orgDef"], imageTag);
					}
					posGoodsGroups.Add(kVPairs);
				}
				if (entity is IQIGoods goods)
				{
					// Goods are listed only when the GoodsDetail function exists and is
					// accessible.
					var function				= PortalController.Functions.GetFunction("GoodsDetail");

					if (function != null && function.IsAccessible())
					{
						kVPairs						= GetRequiedProperties( entity: goods,
																attrsToFill: attrsToFill.Where( a => a.StartsWith("Goods.")).ToList(),
																prefix: "Goods.");
						// Get the link for the detail page.
						var link				= shopController.CreateDetailLink(goods);
						kVPairs.Add("GoodsDetailLink::DisplayType=Url", link);

						var imageTokens			= tokenList.Where(a => ("Goods").Equals(a.GetPropertyValue("Entity")));
						foreach (var imageToken in imageTokens)
						{
							if ( ! imageToken.HasProperty("DisplayType")) imageToken.SetProperty("DisplayType", "ImageUrl");
							if ( string.IsNullOrEmpty(imageToken.GetPropertyValue("SearchCode"))) imageToken.SetProperty("SearchCode", "MainPicture");
							Control att			= shopController.GetGoodsAttachment(goods, null, imageToken);
							string imageLink	= TELVINIA.Web.Utils.GetControlValue(att, true);
							string imageTag		= GetImageTag(imageLink, imgWidthStr, imgHeightStr);
							kVPairs.Add((string)((Dictionary<string,object>)imageToken.UserValues)["orgDef"], imageTag);
						}
						posGoods.Add(kVPairs);
					}
				}
				if (entity is HelpDesk.IQIHelpDeskTicket)
				{
					kVPairs						= GetRequiedProperties( entity: entity,
															attrsToFill: attrsToFill.Where( a => a.StartsWith("Ticket.")).ToList(),
															prefix: "Ticket.");
					// Get the link for the detail page.
					var function				= PortalController.Functions.GetFunction("TicketDetail");
					// Short URLs give "~/<name>-td<IC>"; otherwise "<name>-_td<IC>_<U>.aspx",
					// where <name> is the web name of the TicketDetail function.
					var link					= PortalController.Settings.UseShortUrls
											? $"~/{TELVINIA.Web.Utils.CreateWebName(function.Name)}-td{((HelpDesk.IQIHelpDeskTicket) (entity)).IC}"
											: $"{TELVINIA.Web.Utils.CreateWebName(function.Name)}-_td{((HelpDesk.IQIHelpDeskTicket) (entity)).IC}_{((HelpDesk.IQIHelpDeskTicket) (entity)).U}.aspx";

					kVPairs.Add("TicketDetailLink::DisplayType=Url", link);
					posTickets.Add(kVPairs);
				}
				if (entity is IQIFunction)
                {
					// Inaccessible functions are left out.
					if (((IQIFunction)entity).IsAccessible())
					{
						kVPairs						= GetRequiedProperties( entity: entity,
																attrsToFill: attrsToFill.Where( a => a.StartsWith("Function.")).ToList(),
																prefix: "Function.");
						// Get the link for the detail page.
						var link				= $"~/{TELVINIA.Web.Utils.CreateWebName(((IQIFunction) (entity)).Name)}.aspx";
						kVPairs.Add("FunctionLink::DisplayType=Url", link);
						posFunctions.Add(kVPairs);
					}
				}
			}

			// Get the UI tags
			var userInterfaceDefString			= new Dictionary<string, string>();
			// Each "UI::" attribute is parsed as a token and resolved to localized text from its
			// ID, Redefinition and Text properties, keyed by the attribute text.
			var userInterfaceTokens				= attrsToFill.Where(a => a.StartsWith("UI::")).ToList();
			foreach (var uit in userInterfaceTokens)
			{
				var token						= new TokenInfo(uit,
																TextTemplateController.ParseToken(uit),
																null,
																null,
																null);
				var gt							= PortalController.Globalization.GetText(token.GetPropertyValue("ID"), token.GetPropertyValue("Redefinition"), token.GetPropertyValue("Text"));
				userInterfaceDefString.Add(uit, gt);
			}

			// Each list is cut to the count requested for its kind.
			var terms_filtered					= posTerms.Take(numberOfSearchedTerms);
			var goods_filtered					= posGoods.Take(numberOfGoods);
			var goodsgroup_filtered				= posGoodsGroups.Take(numberOfGoodsGroup);
			var posttickets_filtered			= posTickets.Take(numberOfTickets);
			var posts_filtered					= posPosts.Take(numberOfPosts);
			var postgroups_filtered				= posPostsGroups.Take(numberOfPostGroups);
			var function_filtered				= posFunctions.Take(numberOfFunctions);

			// totalRecCount is the uncut hit count and includes no terms.
			var result							= new
													  {
														  posTerms			= terms_filtered.ToList(),
														  posGoods			= goods_filtered.ToList(),
														  posGoodsGroup		= goodsgroup_filtered.ToList(),
														  posTickets		= posttickets_filtered.ToList(),
														  posPosts			= posts_filtered.ToList(),
														  posPostsGroup		= postgroups_filtered.ToList(),
														  posFunctions		= function_filtered.ToList(),
														  userInterfaceTexts= userInterfaceDefString,
														  totalRecCount		= recordCnt
													  };

			var jsonString						= JsonConvert.SerializeObject(result);
			Context.Response.ContentType		= "text/json";
			Context.Response.Write( jsonString);
		}

		/// <summary>
		/// Builds an img tag for an image URL, appending width= and height= when absent: "pic?id=7"
		/// with 40 and 30 becomes "pic?id=7&amp;width=40&amp;height=30". An empty link, or one
		/// RemoteFileExists rejects, yields a hidden AutocompleteNoImage img that carries the size
		/// as inline style.
		/// </summary>
		private string GetImageTag(string imageLink, string imgWidth, string imgHeight)
		{
			if (!string.IsNullOrEmpty(imageLink))
			{
				if (!imageLink.Contains("width="))
					imageLink					= imageLink + "&width=" + imgWidth;

				if (!imageLink.Contains("height="))
					imageLink					= imageLink + "&height=" + imgHeight;
			}

			string result;
			if (string.IsNullOrEmpty(imageLink) || !RemoteFileExists(imageLink))
			{
				// Create a placeholder for the goods entries	
				var width						= ! string.IsNullOrEmpty(imgWidth) ? $"width: {imgWidth}px;" : "";
				// Without a height, the width is reused as the height, giving a square
				// placeholder.
				if (!string.IsNullOrEmpty(imgHeight)) width += $"height: {imgHeight}px;";
				else                                  width += $"height: {imgWidth}px;";

				result							= "<img " +
												  "class=\"AutocompleteNoImage\" " +
												  $"style=\"display:inline-block; visibility:hidden; {width}\">" +
												  "</img>";
			}
			else
			{
				result							= $"<img class=\"AutocompleteImage\" src=\"{imageLink}\">";
			}

			return result;
		}
		
		/// <summary>
		/// Collects the rendered values of the requested attributes and placeholder strings of an entity.
		/// </summary>
		/// <param name="entity"></param>
		/// <param name="attrsToFill"></param>
		/// <param name="prefix">Typename of the entity</param>
		private Dictionary<string, string> GetRequiedProperties(IEntity entity, List<string> attrsToFill, string prefix)
		{
			// Keys are the attributes with the prefix removed; values come from the template
			// helper or the redefined entity property.
			var entityAttributes				= new Dictionary<string, string>();

			// Nothing to render: a null entity, or no attributes and no placeholders.
			if (entity == null || (attrsToFill == null || attrsToFill.Count == 0) && _placeholderStrings.Count == 0)
				return entityAttributes;

			// The helper renders tokens against this entity as its default.
			var helper							= new TemplateHelper();
			helper.DefaultEntity				= entity;
			helper.AddEntity(entity);

			for (int i = 0; i < attrsToFill.Count; i++)
			{
				string itemAttribute			= attrsToFill[i];
				// Replace removes the prefix wherever it occurs: "Goods.Name" with prefix "Goods."
				// gives key "Name". Keys must be distinct, because Dictionary.Add throws on a
				// duplicate.
				string itemAttributeClean		= itemAttribute.Replace(prefix, "");
				string finalAttr				= itemAttributeClean;

				TokenInfo ti					= null;
				object val						= null;
				string tmp						= null;

				// Parsing the possible HTML from the entity's property (aka "redefval:").
				if (itemAttributeClean.IndexOf("::", StringComparison.Ordinal) > -1)
				{
					// An attribute containing "::" carries token options. Its TokenName becomes
					// the attribute handed to Format, and the full attribute is rendered to HTML
					// as "[$...]".
					ti							= new TokenInfo(itemAttributeClean, null, null, null, null);

					finalAttr					= ti.TokenName;

					tmp							= TemplateHelper.GetControlHtml(helper.Process(@"[$" + attrsToFill[i] + "]"));
				}

				// Without rendered HTML, or without options, the redefined property is read using
				// the full prefixed attribute and formatted with the token, which is null for
				// plain attributes.
				if (string.IsNullOrEmpty(tmp))
				{
					val							= PortalController.Entity.GetRedefinedEntityProperty(entity, itemAttribute);

					if (val != null)
					{
						tmp						= PortalController.Format(ti, val, finalAttr);
					}
				}
				
				// Empty results are left out, so callers find no key rather than an empty value.
				if (!string.IsNullOrEmpty(tmp))
					entityAttributes.Add(itemAttributeClean, tmp);
			}

			if (_placeholderStrings.Count > 0)
			{
				// Every placeholder is rendered for every entity; whitespace-only output is stored
				// as "".
				foreach (String str in _placeholderStrings)
				{
					string tmp					= TemplateHelper.GetControlHtml(helper.Process(str));
					
					var s						= tmp?.Trim();
					entityAttributes.Add(str, !String.IsNullOrEmpty(s) ? tmp : "");
				}
			}

			return entityAttributes;
		}

		private static bool RemoteFileExists(string url)
		{
			return true;
		}


		/// <summary>
		/// Renders Autocomplete.htm. Returns null when the template has no entity section, "" when
		/// the search found nothing, and otherwise the HTML of _resultControl. A
		/// DisplayableException replaces the whole response with its message and ends it.
		/// </summary>
		private String ProcessTemplate()
		{
			try
			{
				TemplateHelper					th;
				th								= new TemplateHelper(this, FunctionModule.QIPortal, "Autocomplete.htm", unknownTokenDelegate);

				// Sections are rebuilt only when the template info differs from the one last
				// preprocessed.
				if (th.GetTemplateInfo() != _tInfo)
				{
					PreprocessTemplate(th);
					_tInfo						= th.GetTemplateInfo();
				}
				
				if (_templateSections.Count == 0)
				{
					return null;
				}

				// Data is loaded after preprocessing, because the terms cap uses the section
				// counts.
				GetDataForSections();

				if (_entities.Count == 0)
				{
					return "";
				}

				// Must exist before Process, because the token callback moves controls into it.
				_resultControl					= new Control();
				
				var tc							= th.Process();

				// An entry left on the stack means a [Section] was never closed.
				if (_sections.Count > 0)
				{
					throw new DisplayableException("Missing [/Section].");
				}

				// Moves whatever was rendered after the last handled token.
				CopyTemplateControlsToResult(tc);

				return TemplateHelper.GetControlHtml(_resultControl);
			}
			catch (DisplayableException de)
			{
				Response.Clear();
				Response.Write(de.Message);
				Response.End();
			}
			return null;
		}

		/// <summary>
		/// Fills _entities with search hits for the keywords, then with suggested terms wrapped as
		/// TermEntity. Terms are capped at the largest section count: with sections of 3 and 5
		/// items, at most 5 terms are kept.
		/// </summary>
		private void GetDataForSections()
		{
			_entities.Clear();

			bool useContext						= TELVINIA.Utils.Tools.StringToBool(Portal.PortalController.Configuration.GetConfigurationValue("", "AutocompleteModuleContextOnly", "true"));
			var sKeyWords						= this.Context.Request.Params["keywords"];
			bool normalSearch					= TELVINIA.Utils.Tools.StringToBool(this.Context.Request.Params["normalSearch"]);
			var functionModule					= this.Context.Request.Params["functionModule"];
			var ftAttrs							= this.Context.Request.Params["ftAttrs"];
			var ftAttrList						= PortalController.Search.GetFullTextAttrsByFlags(ftAttrs).ToList();
			var globalSearch					= new GlobalSearch();
			FunctionModule fm					= default;

			
			try
			{
				// Unknown or missing module names fall back to All.
				fm								= (FunctionModule) Enum.Parse(typeof(FunctionModule),functionModule, true);
			}
			catch (ArgumentException)
			{
				fm								= FunctionModule.All;
			}

			// Max throws on an empty collection; ProcessTemplate returns before this call when
			// there are no sections.
			int maxVal							= _templateSections.Values.Max();
			IList<string> terms;

			// The search is restricted to the module only when both the request flag and the
			// configuration allow it.
			if (normalSearch && useContext)
			{
				_entities.AddRange(globalSearch.Autocomplete(sKeyWords, ftAttrList, (int)fm));
				// Counted before terms are appended, so terms are excluded.
				_totalRecCount					= _entities.Count;
				// Create the terms block.
				terms				            = new Autocomplete().GetTerms(sKeyWords, (int)fm).Take(maxVal).ToList();
			}
			else
			{
				_entities.AddRange(globalSearch.Autocomplete(sKeyWords, ftAttrList, (int)FunctionModule.All));
				_totalRecCount					= _entities.Count;
				// Create the terms block.
				terms				            = new Autocomplete().GetTerms(sKeyWords, (int)FunctionModule.All).Take(maxVal).ToList();
			}

			foreach (var term in terms)
			{
				_entities.Add(new TermEntity(term));
			}
		}

		/// <summary>
		/// Records every section token in the parsed template that has an Entity, with its
		/// NumberOfItems, else the configured AutocompleteItemsCount, else 3 when that value is not
		/// numeric.
		/// </summary>
		private void PreprocessTemplate(TemplateHelper th)
		{
			_templateSections.Clear();

			if (!int.TryParse(PortalController.Configuration.GetConfigurationValue("AutocompleteItemsCount", "3"), out int defaultItemCount))
				defaultItemCount			= 3;

			string[] tcs					= th.GetTemplateInfo().ParsedContent;
			for (int i = 0; i < tcs.Length; i++)
			{
				string s					= tcs[i];
				// Token strings keep their brackets, so the outer characters are cut before
				// parsing. "/Section" tokens do not start with "Section" and are skipped.
				if (s.StartsWith("["))
				{
					var splittedToken		= TextTemplateController.ParseToken(s.Substring(1,s.Length-2));
					if (splittedToken == null || splittedToken.Length == 0 || ! splittedToken[0].StartsWith("Section", StringComparison.OrdinalIgnoreCase))
						continue;

					var token				= new TokenInfo(s,
															splittedToken,
															null,
															null,
															null);
					var entity				= token.GetPropertyValue("Entity");
					// Sections without Entity are plain grouping sections and are not recorded.
					if (entity.IsNullOrEmpty())
						continue;
					// Each entity may have only one section, since items are looked up by entity
					// name.
					if (_templateSections.ContainsKey(entity))
						throw new DisplayableException("Only sections of unique Entity are supported.");

					// A section with Entity SearchResult.Goods and NumberOfItems 5 stores 5; a
					// missing or non-numeric value stores the default.
					if (!int.TryParse(token.GetPropertyValue("NumberOfItems"), out int entityCount))
						entityCount				= defaultItemCount;

					_templateSections.Add(entity,entityCount);
				}
			}
		}

		/// <summary>
		/// Callback for template tokens the engine does not handle itself. It handles
		/// TotalRecordCount, opens and closes sections, and expands AutocompleteItem tokens inside
		/// a section. It returns null for anything else.
		/// </summary>
		private Control unknownTokenDelegate(TokenInfo ti)
		{
			// The copy that follows moves everything rendered before this token into
			// _resultControl, which keeps output order. While _noEntries is set it copies nothing,
			// and that is how an empty section's content is held back.
			if (_entitiesSortAttributes == null)
				_entitiesSortAttributes = new List<(string, string)>();

			// First copy all existing TemplateControls to _resultControl.
			CopyTemplateControlsToResult(ti.Controller.CurrentTemplateControl);

			if ("TotalRecordCount".Equals(ti.TokenName, StringComparison.OrdinalIgnoreCase))
			{
				ti.Handled						= true;
				ti.IgnoreProperties				= true;
				ti.Value						= _totalRecCount;

				return new LiteralControl(_totalRecCount.ToString());
			}

			if ("Section".Equals(ti.TokenName, StringComparison.OrdinalIgnoreCase))
			{
				ti.Handled						= true;
				ti.IgnoreProperties				= true;
				_currentSectionToken			= ti;

				// An entity section counts its matching entities; when there are none, _noEntries
				// suppresses everything until its [/Section].
				bool isEntitySection			= ti.HasProperty("Entity");
				if (isEntitySection)
				{
					// Any true on the stack means an entity section is already open.
					if (_sections.Any(s => s))
						throw new DisplayableException("Nested sections with Entity are not supported.");

					string currEntityName		= ti.GetPropertyValue("Entity");
					// SortBy is recorded per entity for ProcessAutocompleteItemTemplate; a value
					// such as "Name desc" sorts descending.
					if ( ti.HasProperty("SortBy") )
					{
						string attributeName	= ti.GetPropertyValue("SortBy");
						_entitiesSortAttributes.Add((currEntityName, attributeName));
					}
					int entitiesCount			= GetEntitiesOfType(currEntityName).Count();
					_noEntries					= entitiesCount == 0;
				}

				_sections.Push(isEntitySection);

				return null;
			}

			if ("/Section".Equals(ti.TokenName, StringComparison.OrdinalIgnoreCase))
			{
				ti.Handled						= true;
				ti.IgnoreProperties				= true;

				if (_sections.Count == 0)
				{
					throw new DisplayableException("Superfluous [/Section] found.");
				}

				bool isEntitySection			= _sections.Pop();
				// Content still in the template control was held back by _noEntries, since
				// otherwise the copy at the top already moved it. Clearing it drops an empty
				// section's text.
				if (isEntitySection)
				{
					// Clear content between [Section] and [/Section].
					ti.Controller.CurrentTemplateControl.Controls.Clear();
					_currentSectionToken		= null;
					_noEntries					= false;
				}

				return null;
			}

			// Within an entity section.
			if (_currentSectionToken != null)
			{
				// While the open section has no entities, every token inside it is consumed with
				// no output.
				if (_noEntries)
				{
					ti.Handled					= true;
					ti.IgnoreProperties			= true;
					return null;
				}

				if ("AutocompleteItem".Equals(ti.TokenName, StringComparison.OrdinalIgnoreCase))
				{
					return ProcessAutocompleteItemTemplate(ti); 
				}
			}

			return null;
		}

		/// <summary>
		/// Moves child controls from the template control into _resultControl in order, iterating a
		/// snapshot array, then clears the source. Does nothing while _noEntries is set.
		/// </summary>
		private void CopyTemplateControlsToResult(Control templateControl)
		{
			if (!_noEntries && templateControl.Controls.Count > 0)
			{
				Control[] controls						= new Control[templateControl.Controls.Count];
				templateControl.Controls.CopyTo(controls, 0);
				foreach (Control tc in controls)
				{
					_resultControl.Controls.Add(tc);
				}

				templateControl.Controls.Clear();
			}
		}

		/// <summary>
		/// Expands an AutocompleteItem token. It takes entities of the open section's type, up to
		/// the section's item count, sorts them when a SortBy was recorded, and renders the token's
		/// Template once per entity with that entity registered as "SearchResult". All outputs go
		/// into one container.
		/// </summary>
		private Control ProcessAutocompleteItemTemplate(TokenInfo ti)
		{
			string entity						= _currentSectionToken.GetPropertyValue("Entity");
			var entities						= GetEntitiesOfType(entity);
			
			bool desc							= false;

			// With no SortBy for this entity, FirstOrDefault yields a default pair whose Item2 is
			// null, and no sorting happens.
			string attributeName				= _entitiesSortAttributes.FirstOrDefault(pair => pair.Item1 == entity).Item2 ?? null;
			if (!string.IsNullOrEmpty(attributeName))
			{
				var tmp							= attributeName.Split(' ');
				// "Price desc" splits into attribute Price with descending order.
				if (tmp.Length > 1 && tmp[1].Equals("desc", StringComparison.OrdinalIgnoreCase))
				{
					desc = true;
					attributeName				= tmp[0];
				}
				entities						= SortBy(entities, attributeName, desc);
			}

			string templateName					= ti.GetPropertyValue("Template");
			// Tokens in the item template go to unknownListItemToken.
			var th								= new TemplateHelper(this, FunctionModule.QIPortal, templateName, unknownListItemToken);
			var container						= new Control();
			foreach (IEntity e in entities)
			{
				// The same helper is reused, and each pass registers the current entity as
				// "SearchResult" before Process.
				th.AddEntity("SearchResult",e);
				Control tc						= th.Process();
				if (tc != null) container.Controls.Add(tc);
			}
			ti.Handled							= true;
			ti.IgnoreProperties					= true;
			return container;
		}

		/// <summary>
		/// Orders by the entity indexer's value for the attribute and materializes the result; an
		/// empty name keeps the input order.
		/// </summary>
		private IEnumerable<IEntity> SortBy(IEnumerable<IEntity> entities, string attributeName, bool isDesc)
		{
			if (string.IsNullOrEmpty(attributeName))
			{
				return entities;
			}

			return !isDesc ? entities.OrderBy(e =>e[attributeName]).ToList() : entities.OrderByDescending(e =>e[attributeName]).ToList();
		}

		/// <summary>
		/// Maps a section entity name to a type and returns the matching entities from _entities,
		/// capped at the section's NumberOfItems. The first 13 characters, the length of
		/// "searchresult.", are dropped before matching, so "SearchResult.Goods" maps to IGoods.
		/// The result is lazy and is evaluated again on each enumeration.
		/// </summary>
		private IEnumerable<IEntity> GetEntitiesOfType(string entityName)
		{
			Type type							= null;
			switch (entityName.ToLowerInvariant().Substring(13))
			{
				case "searchedterm": type		= typeof (TermEntity); break;
				case "goods": type				= typeof(IGoods); break;
				case "goodsgroup": type			= typeof(IGoodsGroup); break;
				case "ticket": type				= typeof(HelpDesk.IQIHelpDeskTicket); break;
				case "post": type				= typeof(Publish.IQIPublishPost); break;
				case "postgroup": type			= typeof(Publish.IQIPublishPostGroup); break;
				case "function": type			= typeof(IQIFunction); break;
			}

			// Looked up by the name as written, which must match the key PreprocessTemplate
			// stored.
			int sectionMaxCount					= _templateSections[entityName];
			var filteredEntities				= _entities.Where(e => type.IsInstanceOfType(e)).Take(sectionMaxCount);

			return filteredEntities;
		}

		/// <summary>
		/// Handles tokens inside an item template. For term entities, only IsSearchedTerm and
		/// SearchedTerm.Term produce output. Other entities go to the shared search result list
		/// handler, after attachment tokens lose the "searchresult." prefix on Entity.
		/// </summary>
		private Control unknownListItemToken(TokenInfo tokenInfo)
		{
			var th								= TemplateHelper.GetInstanceFromToken(tokenInfo);
			// Nothing is rendered in a hidden part of the template.
			if (!th.IsCurrentVisible)
				return null;
			var entity							= tokenInfo.GetEntity("SearchResult");
			string tokenFixName					= tokenInfo.TokenName.ToLowerInvariant();

			if (tokenInfo.IsValueToken && tokenFixName.StartsWith("searchresult."))
			{
				// Drops "searchresult.", so "SearchResult.SearchedTerm.Term" becomes
				// "searchedterm.term".
				var attributeName			= tokenFixName.Substring(13);
				if (entity is TermEntity)
				{
					tokenInfo.Handled		= true;
					tokenInfo.IgnoreProperties = true;
					if (attributeName == "issearchedterm")
					{
						tokenInfo.Value		= true;
						return new LiteralControl("True");
					}
					if (attributeName == "searchedterm.term")
					{
						return new LiteralControl((entity as TermEntity).Term);
					}
					return null;
				}
			}

			if ("attachment".Equals(tokenFixName))
			{
				string str = tokenInfo.GetPropertyValue("Entity");
				if (str.StartsWith("searchresult.", StringComparison.OrdinalIgnoreCase))
					tokenInfo.SetProperty("Entity", str.Substring(13));
			}
			// Terms produce nothing beyond the two values above.
			if (entity is TermEntity)
				return null;

			return Portal.Controls.SearchResultList.ResultListUnknownTokenHandler(tokenInfo, 0);
		}

		/// <summary>
		/// Wraps a suggested term as an entity, so terms flow through the same sections and item
		/// templates as search hits. Its only property is Term, and two term entities are equal
		/// when their text matches.
		/// </summary>
		private class TermEntity : EntityBase, IEntity
		{
			/// <summary>
			/// Fixed identifier shared by every term entity.
			/// </summary>
			public override Guid ObjectUID { get; } = new Guid("{0B2836B1-CB76-4076-B5F4-68069B18DA89}");

			public TermEntity()
			{
				// Registers Term so the property getter and setter work on it.
				propertiesList.Add("Term");
			}

			public TermEntity(string term) : this()
			{
				Term				= term;
			}
			
			public override bool Equals(IEntity entity)
			{
				var entity2				= entity as TermEntity;
				return entity2 != null && entity2.Term == Term;
			}

			public string Term
			{
				get => GetPropertyWithNoCheck<string>("Term");
				set => SetPropertyWithNoCheck("Term",value);
			}

			public override object Clone()
			{
				return MemberwiseClone();
			}
		}
	}
}
