/*
 * Renders the detail view of one goods item as a user control and turns the shop's template tokens
 * into live controls. OnLoad reads the goods key from the request and loads and caches the entity.
 * It resolves the representative goods or the goods-set controller, enforces the canonical URL,
 * binds the goods to a one-item repeater and sets the title, keywords and description; if the
 * goods is not found it redirects or shows a not-found message. ItemDataBound pairs the goods with
 * a basket item and runs the TemplateHelper, whose callbacks build stock, availability, variant,
 * parameter, rating and shopping-cart controls. Cart clicks and the hidden quantity button both
 * end in putIntoBasket, which updates the basket and redirects. Fields such as _refreshStock,
 * _redirectRaw, _itemEventArgs, basketItem and goodsSetSelectionTokenInfo carry state from OnLoad
 * through binding and LoadComplete to PreRender, so that order of stages must hold.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;
using TELVINIA.Web;
using Newtonsoft.Json;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Handlers;
using FENDANIA.Portal.src;
using FENDANIA.Shop.Events;
using Label = System.Web.UI.WebControls.Label;

namespace FENDANIA.Shop.Controls
{
	/// <summary>
	/// Page module for a single goods item; all of its work runs from OnInit and OnLoad through the
	/// LoadComplete handler and the PreRender delegates it attaches to the controls it creates.
	/// </summary>
	public class GoodsDetail : QIUserControl
	{
		protected System.Web.UI.WebControls.Repeater dataList;
		protected HtmlInputSubmit btn_stock;

		/// <summary>
		/// Set by createDistingAttrsAndVariantsControls to the wrapped selector block that gets the
		/// ID "GASelection"; it stays null when the goods has neither variants nor editable disting
		/// attributes.
		/// </summary>
		protected Control goodsGAControl = null;
		/// <summary>
		/// Holds the literal most recently created for a basketitem.quantity token; each such token
		/// replaces it, so only the last one stays referenced here.
		/// </summary>
		protected LiteralControl basketItemQuantity = null;
		/// <summary>
		/// Set during ItemDataBound from the "bid" basket line, from the basket match for the
		/// goods, or as a new temporary entity; the quantity PreRender delegate may overwrite it,
		/// and setGoodsSetData reads it to restore an edited set.
		/// </summary>
		protected IBasketItem basketItem = null;
		/// <summary>
		/// Loaded lazily by createParamList and reused by the goodsparamitem token, so both read
		/// the same parameter values in one request.
		/// </summary>
		protected IQIGoodsParamValue[] paramValues = null;
		/// <summary>
		/// Together with quantitySubmit, lets the Enter key in a quantity box place goods in the
		/// basket: client script writes the repeater index here and clicks the hidden button.
		/// </summary>
		protected HiddenField targetEventField;
		protected HtmlInputButton quantitySubmit;
		private IQIGoods _goods = null;
		private IQIGoods _representative = null;
		/// <summary>
		/// Non-null only when the goods is a goods set and ShopController returned a controller for
		/// it; every goods-set path checks it or assumes it.
		/// </summary>
		protected IQIGoodsSetController goodsSetController = null;
		/// <summary>
		/// Settings object for the client-side goods-set widget; it is filled from a JSON file or
		/// defaults, then changed by tokenProcessed and prepareGoodsSetSettings before being
		/// serialized.
		/// </summary>
		protected GoodsSetSettingsSerializer.Root goodsSetSettings = null;
		/// <summary>
		/// The set selection posted during a stock refresh, kept so that CreateDataJson can restore
		/// the user's choices after the refresh.
		/// </summary>
		protected List<GoodsSetOrderSerializer.Item> goodsSetStockSelectedValues = null;
		/// <summary>
		/// All goods rows belonging to the set; processSelectedGoodsSetItems queries them by IC, U,
		/// SetItemOrder, GoodsType and RepresentativeIC/U columns.
		/// </summary>
		protected DataTable allSetGoods = null;
		/// <summary>
		/// Captured when the goodssetselection token is met during binding; pageLoadComplete uses
		/// it to emit the widget script, and a null value means no such token was in the template.
		/// </summary>
		protected TokenInfo goodsSetSelectionTokenInfo = null;
		protected IList<IBasketItem> basketSetItems = null;
		/// <summary>
		/// True only while setGoodsSetData runs; token handlers then compute values at once and
		/// skip AJAX wrapping instead of deferring work to PreRender.
		/// </summary>
		protected bool processingSetTemplates = false;
		protected IQIGoodsGroup currentGoodsGroup = null;
		private TemplateHelper _templateHelper;
		/// <summary>
		/// Set by handleStockButton or the RefreshStock property. OnLoad clears it after refreshing
		/// plain goods, so any later check that finds it true concerns a goods set or goods with
		/// disting attributes.
		/// </summary>
		private bool _refreshStock = false;
		/// <summary>
		/// When true at LoadComplete, the request is re-executed through Server.Transfer; it is set
		/// by the disting-attribute change event and by a stock refresh of goods with disting
		/// attributes.
		/// </summary>
		private bool _redirectRaw = false;
		/// <summary>
		/// Error text set by cartClick or putIntoBasket during postback events; the PreRender
		/// delegate of the selector block shows it, which works because those events run before
		/// PreRender.
		/// </summary>
		private string _DAError = null;

		/// <summary>
		/// The control produced by the shop.stocklevel token, remembered so that
		/// prepareGoodsSetSettings can mark it for the goods-set widget.
		/// </summary>
		private Control _stockLevelRefreshControl;
		/// <summary>
		/// The image that acts as the goods-set picture; tokenProcessed allows only one per page
		/// and prepareGoodsSetSettings reads its URL.
		/// </summary>
		private Control _dynamicImage = null;
		/// <summary>
		/// The repeater item currently being bound; token callbacks that run later still read it to
		/// reach the bound goods and its controls.
		/// </summary>
		RepeaterItemEventArgs _itemEventArgs = null;
		/// <summary>
		/// Counts shoppingcart tokens so that every cart after the first gets a suffixed control
		/// ID.
		/// </summary>
		private int _cartsCnt = 0;
		/// <summary>
		/// Shared counter that keeps the IDs of generated literals, images and wrappers distinct
		/// within the control.
		/// </summary>
		private int idCounter = 0;
		private IEntityPropertyMapper _basketItemMapper = null;

		public GoodsDetail()
		{
			// Fixes the function name this module registers under; it does not depend on the
			// request.
			FunctionName = "GoodsDetail";
		}

		protected override void OnInit(EventArgs e)
		{
			// Subscribes before base.OnInit so pageLoadComplete runs once per request; the handler
			// unsubscribes itself.
			Page.LoadComplete += new EventHandler(pageLoadComplete);
			base.OnInit(e);
			markExpiresImmediately();
		}

		protected override void OnLoad(EventArgs e)
		{
			// While the portal is shutting down, nothing is loaded or registered and the control
			// renders empty.
			if (QIPortalController.Instance.IsShuttingDown) return;

			// Registered on every load and removed again in OnUnload, so the handler never
			// outlives the request.
			PortalController.Events.AddHandler<IGoodsDistingAttrValueChangedEvent>(distinctAttrValueChanged);

			string templateName = "GoodsDetail.htm";
			// The "itemTpl" request value may replace the default template only if
			// isRelativeTemplateName accepts it; "Alt/Goods.htm" is accepted, while "../x.htm" and
			// "C:\x.htm" fall back to GoodsDetail.htm.
			string requestedTemplate = Request["itemTpl"];
			if (!string.IsNullOrEmpty(requestedTemplate) && isRelativeTemplateName(requestedTemplate))
				templateName = requestedTemplate;
			// The helper routes unknown tokens, unknown fields, unknown properties, value
			// formatting and post-processing back into this class, so every token in the template
			// passes through these callbacks.
			_templateHelper = new TemplateHelper(this, getModulePath(), templateName, unknownToken, null, unknownTemplateFieldValue) { ProcessPropertyTokenHandler = unknownProperty };
			_templateHelper.FormatFieldValueHandler = formatFieldValue;
			_templateHelper.TokenProcessedHandler = tokenProcessed;

			// The hidden field and the hidden button are created here rather than in markup; their
			// fixed IDs keep the client IDs stable across postbacks so the server click can be
			// raised.
			targetEventField = new HiddenField();
			targetEventField.ID = "targetEventField";
			Controls.Add(targetEventField);
			quantitySubmit = new HtmlInputButton();
			quantitySubmit.ID = "quantitySubmit";
			quantitySubmit.ServerClick += quantitySubmitServerClick;
			quantitySubmit.CausesValidation = false;
			quantitySubmit.Style["display"] = "none";
			Controls.Add(quantitySubmit);

			base.OnLoad(e);

			// Runs before the goods is loaded so that _refreshStock is already known when the
			// goods-type branches below decide whether to refresh stock.
			handleStockButton();

			long goodsIC = 0;
			int goodsU = 0;
			// A combined "Goods" value is split by PortalUtils.SplitICU; otherwise GoodsIC and
			// GoodsU are read separately. A value that fails to parse leaves goodsIC at 0, which
			// leads to the not-found handling.
			string goodsICU = Request["Goods"];
			if (!string.IsNullOrEmpty(goodsICU))
			{
				PortalUtils.SplitICU(goodsICU, out goodsIC, out goodsU);
			}
			else // If ICU not specified, use IC and U.
			{
				string goodsICstr = Request["GoodsIC"];
				string goodsUstr = GetNodeIfEmpty(Request["GoodsU"]);
				if (!string.IsNullOrEmpty(goodsICstr))
				{
					long.TryParse(goodsICstr, out goodsIC);
					int.TryParse(goodsUstr, out goodsU);
				}
			}

			if (goodsIC > 0)
			{
				// The cast to IQIGoods yields null for any other entity type, and the control then
				// treats the goods as not found.
				_goods = PortalController.Entity.GetEntityByICU<IGoods>(goodsIC, goodsU) as IQIGoods;
				if (_goods != null)
				{
					// Cache the goods - this should ensure that a goods returned by the entity
					// factory (which is unaware that it is a representative goods because the DAs
					// are validated only after the query is completed) will be replaced
					// by the goods built according to the URL (which are related to the representative goods)
					PortalController.Entity.CacheEntity(_goods);

					// A representative goods is its own representative. A variant uses its
					// representative only when that one has DisplayInLists other than 0. A goods
					// set gets its controller, the hidden result field, its set rows and its
					// widget settings.
					if (_goods.GoodsType == (int)GoodsType.Representative)
					{

						_representative = _goods;
					}
					else if (_goods.IsVariant)
					{
						_representative = _goods.Representative;
						if (_representative != null && _representative.DisplayInLists == 0)
							_representative = null;
					}
					else if (_goods.GoodsType == (int)GoodsType.GoodsSet)
					{
						goodsSetController = ShopController.Goods.GetGoodsSetController(_goods);
						if (goodsSetController != null)
						{
							// This hidden input receives the client widget's selection as JSON;
							// processGoodsSetBasket and refreshStockForGoodsSet read it back from
							// Request.Form.
							Controls.Add(new LiteralControl("<input id=\"goodsSetResult\" name=\"goodsSetResult\" type=\"hidden\"/>"));
							allSetGoods = goodsSetController.GetAllSetGoods();
							initGoodsSetSettings();
						}
						// A stock refresh of a set needs the posted selection, so
						// refreshStockForGoodsSet throws when goodsSetResult is empty.
						if (_refreshStock)
						{
							refreshStockForGoodsSet();
						}

					}

					// CheckUrl issues a permanent redirect when the request path is not canonical;
					// the return stops all further rendering for this request.
					if (!CheckUrl(_goods)) return;

					// Goods without disting attributes refresh stock at once. Goods with them wait
					// for pageLoadComplete, which first checks the current attribute values.
					// Clearing the flag keeps the scroll and set-data steps from treating this as
					// a pending refresh.
					if (_refreshStock && _goods.GoodsType != (int)GoodsType.GoodsSet && !_goods.HasDistingAttrs)
					{
						ShopController.Goods.GetGoodsStock(_goods, true);
						_refreshStock = false;
					}

					setGoodsGroup();

					// The repeater may come from markup; a missing one is created. The one-element
					// data source makes ItemDataBound run exactly once, for this goods.
					if (dataList == null)
					{
						dataList = new Repeater();
						Controls.Add(dataList);
					}
					dataList.ItemDataBound += ItemDataBound;
					dataList.DataSource = new object[] { _goods };
					dataList.DataBind();

					// Another module may already have set the title and flagged it with a true
					// boolean in Context.Items; only then is the title left alone.
					object titleSetObj = Context.Items["System.TitleSet"];

					// 20100929 - nastavím titulek jen pokud nebyl nastaven předtím v modulu (pokud je nastaven, je Context.Items["System.TitleSet"] = true)
					if (!(titleSetObj != null && titleSetObj is bool && (bool)titleSetObj))
					{
						string titleName;
						string allTheGoodsNameInTitle = PortalController.Configuration.GetConfigurationValue(null, "UseFullNameInTitle", string.Empty);
						// Any configuration value containing "goods", in any case, selects the
						// full name; otherwise ShortName is used and Name is the fallback when
						// ShortName is empty.
						if (allTheGoodsNameInTitle.IndexOf("goods", StringComparison.InvariantCultureIgnoreCase) > -1)
						{
							titleName = _goods.Name;
						}
						else
						{
							titleName = !string.IsNullOrEmpty(_goods.ShortName) ? _goods.ShortName : _goods.Name;
						}
						setPageTitle(titleName, true);
					}

					if (Context != null)
					{
						QIPageBase page = Page as QIPageBase;
						if (page != null)
						{
							// Keywords are added to the page only when some were built; with the
							// LogKeywords setting on, they are also logged comma-joined as a debug
							// entry.
							IList<string> keywords = ShopController.Goods.BuildKeywords(_goods);
							if (keywords != null && keywords.Count > 0)
							{
								if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("LogKeywords")))
									PortalController.Logging.LogItem(LogItemTypes.Debug, "Keywords", "GoodsDetail", string.Join(",", keywords), null);
								page.AddKeywords(keywords, true);
							}
							string desc = buildDescription();
							// Only a null description is skipped, so an empty string returned by
							// buildDescription is still passed to the page.
							if (desc != null)
								page.SetDescription(desc, false);

							// At this point the flag can be true only for goods sets or goods with
							// disting attributes, so the page keeps its scroll position after
							// those refresh postbacks.
							if (_refreshStock)
							{
								page.SetPageScrollPosition();
							}
						}
					}

					PortalController.Events.Invoke<IGoodsDetailDisplayedEvent>(new GoodsDetailDisplayedEvent(this, _goods));
				}
			}

			// Fallbacks are tried in a fixed order: goods redirect URL, goods redirect function,
			// group redirect URL, group redirect function. The first non-empty setting wins and
			// ends the load.
			if (_goods == null)
			{
				string goodsNotFoundUrl = PortalController.Configuration.GetConfigurationValue(null, "InvalidGoodsRedirectUrl");
				if (!string.IsNullOrEmpty(goodsNotFoundUrl))
				{
					PortalController.Navigation.Redirect(goodsNotFoundUrl);
					return;
				}
				string goodsNotFoundFunction = PortalController.Configuration.GetConfigurationValue(null, "InvalidGoodsRedirectFunction");
				if (!string.IsNullOrEmpty(goodsNotFoundFunction))
				{
					PortalController.Navigation.RedirectToFunction(goodsNotFoundFunction);
					return;
				}
				goodsNotFoundUrl = PortalController.Configuration.GetConfigurationValue(null, "InvalidGroupRedirectUrl");
				if (!string.IsNullOrEmpty(goodsNotFoundUrl))
				{
					PortalController.Navigation.Redirect(goodsNotFoundUrl);
					return;
				}
				goodsNotFoundFunction = PortalController.Configuration.GetConfigurationValue(null, "InvalidGroupRedirectFunction");
				if (!string.IsNullOrEmpty(goodsNotFoundFunction))
				{
					PortalController.Navigation.RedirectToFunction(goodsNotFoundFunction);
					return;
				}

				// 20110404 - pokud je nastavena šablona GoodsNotFound.htm, je zobrazena;
				// pokud není nastavena tak se vkládá standardní informace o tom, že zboží nebylo nalezeno
				TemplateHelper templateHelper = new TemplateHelper(this, getModulePath(), "GoodsNotFound.htm");
				// Without a GoodsNotFound.htm template, a div with the localized not-found text,
				// or its default, is rendered. The HTTP status then comes from the
				// InvalidGoodsHttpStatus setting.
				if (templateHelper.GetTemplateInfo() != null)
				{
					Controls.Add(templateHelper.Process());
				}
				else
				{
					Controls.Add(new LiteralControl(string.Format("<div class=\"GoodsNotFound\">{0}</div>", PortalController.Globalization.GetText("Text.GoodsNotFound", "Zboží nenalezeno"))));
				}

				SetHttpStatusByConfig("InvalidGoodsHttpStatus");
			}

			HtmlInputButton btn_update = FindControl("btn_update") as HtmlInputButton;
			if (btn_update != null) btn_update.ServerClick += UpdateValues;

			// A modal basket control left in the ticket under "System.BasketModal" is shown once
			// and then removed, so it does not reappear on later requests.
			Control modalBasket = PortalController.GetTicket().Items["System.BasketModal"] as Control;
			if (modalBasket != null)
			{
				Controls.Add(modalBasket);
				PortalController.GetTicket().Items.Remove("System.BasketModal");

				// The check stops a second registration of the doc-ready script that opens the
				// element with id "basketModal".
				if (!PortalController.WebPage.IsStartupScriptRegistered("BasketModalDialog"))
				{
					string uniqueDialogID = "basketModal";
					PortalController.WebPage.RegisterDocReadyScript("BasketModalDialog", string.Format("$('#{0}').modal();\n", uniqueDialogID));
				}
			}
		}

		/// <summary>
		/// Accepts only names that stay relative: no invalid path characters, no colon, not rooted,
		/// and no segment equal to ".." after trimming. For example, "a/ ../b" is rejected because
		/// the segment " .." trims to "..".
		/// </summary>
		private static bool isRelativeTemplateName(string name)
		{
			if (name.IndexOfAny(Path.GetInvalidPathChars()) > -1 || name.IndexOf(':') > -1 || Path.IsPathRooted(name))
				return false;
			return !name.Split('/', '\\').Any(segment => segment.Trim() == "..");
		}

		/// <summary>
		/// Builds the canonical detail link from the goods and its representative. When
		/// AlwaysUseMainGoodsGroupPath is on (the default is "true"), the request path without its
		/// query is compared to the link's absolute path. Example: RawUrl "/old/item?x=1" against a
		/// link with path "/main/item" redirects to the link plus "?x=1".
		/// </summary>
		private bool CheckUrl(IQIGoods goods)
		{
			string displayUrl = ShopUtils.CreateDetailLink(goods, _representative);
			bool alwaysGeneratePath = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "AlwaysUseMainGoodsGroupPath", "true"));
			if (alwaysGeneratePath)
			{
				// The Uri constructor needs displayUrl to be an absolute URL; only its
				// AbsolutePath is compared.
				Uri uri = new Uri(displayUrl);
				string queryStr = "";
				string url = Request.RawUrl;
				int question = url.IndexOf('?');
				if (question > -1)
				{
					queryStr = url.Substring(question);
					url = url.Substring(0, question);
				}
				if (url != uri.AbsolutePath)
				{
					PortalController.Navigation.RedirectPermanent(displayUrl + queryStr);
					return false;
				}
			}
			// Reached only when no redirect happened; it emits the self-referencing canonical link
			// for the display URL.
			CreateSelfRefCanon(displayUrl);
			return true;
		}

		public bool RefreshStock
		{
			get { return _refreshStock; }
			set { _refreshStock = value; }
		}

		/// <summary>
		/// Walks up from the currently selected group until it finds one of whose child groups
		/// contains a group of this goods. It prefers the goods' primary group over the first match
		/// in the goods' own group order. If neither the goods nor its representative has any
		/// group, the default group is selected at once. With no selected group, the loop is
		/// skipped and currentGoodsGroup ends up null.
		/// </summary>
		protected virtual void setGoodsGroup()
		{
			IQIGoodsGroup selectedGroup = ShopController.GoodsGroups.GetGroup(ShopController.GoodsGroups.GetSelectedGoodsGroup());

			IQIGoodsGroup[] goodsGroups = ShopController.GoodsGroups.Controller.GetGroupsForGoods(_goods);

			bool groupFound = false;
			while (!groupFound && selectedGroup != null)
			{
				IQIGoodsGroup[] childGroups = ShopController.GoodsGroups.Controller.GetChildGroups(selectedGroup, true, -1);

				// A variant without its own group assignments falls back to the groups of its
				// representative.
				if ((goodsGroups == null || goodsGroups.Length == 0) && _representative != null) // fallback
					goodsGroups = ShopController.GoodsGroups.Controller.GetGroupsForGoods(_representative);

				if (goodsGroups == null || goodsGroups.Length == 0)
				{
					ShopController.GoodsGroups.SetSelectedGoodsGroup(ShopController.GoodsGroups.GetDefaultGoodsGroup());
					groupFound = true;
				}
				else
				{
					if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(childGroups) && !TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(goodsGroups))
					{
						IQIGoodsGroup primaryGroup = ShopController.GoodsGroups.Controller.GetPrimaryGroup(_goods);
						if (primaryGroup != null && Array.IndexOf(childGroups, primaryGroup) > -1)
						{
							ShopController.GoodsGroups.SetSelectedGoodsGroup(String.Format("{0}_{1}", primaryGroup.IC, primaryGroup.U));
							groupFound = true;
						}
						else
						{
							for (int i = 0; i < goodsGroups.Length; ++i)
							{
								IQIGoodsGroup loopGroup = goodsGroups[i];
								if (Array.IndexOf(childGroups, loopGroup) > -1)
								{
									ShopController.GoodsGroups.SetSelectedGoodsGroup(String.Format("{0}_{1}", loopGroup.IC, loopGroup.U));
									groupFound = true;
									break;
								}
							}
						}
					}
				}

				// Moving to the parent widens the search; once the parent is null the loop ends,
				// and currentGoodsGroup is null as well.
				if (!groupFound)
					selectedGroup = ShopController.GoodsGroups.Controller.GetParentGroup(selectedGroup);
			}

			// The level where the match was found, not the group written to SetSelectedGoodsGroup,
			// becomes currentGoodsGroup.
			currentGoodsGroup = selectedGroup;
		}

		/// <summary>
		/// Prefers the short description and falls back to the full one; the result may be null or
		/// empty, and OnLoad skips only null.
		/// </summary>
		protected virtual string buildDescription()
		{
			string desc = _goods.ShortDescription;
			if (string.IsNullOrEmpty(desc))
				desc = _goods.Description;

			return desc;
		}

		protected void pageLoadComplete(object sender, EventArgs eventArgs)
		{
			// Detaching first keeps the handler single-shot even if LoadComplete were raised
			// again.
			Page.LoadComplete -= pageLoadComplete;

			// Counts the disting attributes whose current value validates. If all or none
			// validate, or the goods has no attribute object, the count becomes 0 and stock is
			// refreshed, followed by a raw redirect. Example: 3 attributes with 2 valid leave the
			// count at 2, and nothing is refreshed.
			if (_refreshStock && _goods.GoodsType != (int)GoodsType.GoodsSet && _goods.HasDistingAttrs)
			{
				QIGoodsDistingAttrs goodsDA = ShopController.Goods.GetGoodsDistingAttrs(_goods);
				int valuesNullCount = 0;
				if (goodsDA != null)
				{
					for (int i = 0; i < goodsDA.Attributes.Count; ++i)
					{
						QIGoodsDADefinition qdaDef = goodsDA.Attributes[i];
						if (qdaDef.ValidateCurrentValue()) 
							valuesNullCount++;
					}
					if (valuesNullCount == goodsDA.Attributes.Count)
						valuesNullCount = 0;
				}
				if (valuesNullCount == 0)
				{
					ShopController.Goods.GetGoodsStock(_goods, true);
					_redirectRaw = true;
				}
			}

			// The set widget script is emitted only when the goodssetselection token was met, and
			// only on the first request or on a stock refresh.
			if (_goods != null && _goods.GoodsType == (int)GoodsType.GoodsSet && goodsSetController != null && goodsSetSelectionTokenInfo != null && (!Page.IsPostBack || _refreshStock))
			{
				setGoodsSetData(goodsSetSelectionTokenInfo);
			}

			// Server.Transfer re-executes the current page server-side so the refreshed state is
			// rendered; during an async postback it is skipped.
			if (_redirectRaw && !ScriptManager.GetCurrent(Page).IsInAsyncPostBack)
				Server.Transfer(Request.AppRelativeCurrentExecutionFilePath);
		}

		protected override void OnUnload(EventArgs e)
		{

			// Pairs with the AddHandler in OnLoad so the event source keeps no reference to this
			// control.
			PortalController.Events.RemoveHandler<IGoodsDistingAttrValueChangedEvent>(distinctAttrValueChanged);

			base.OnUnload(e);
		}

		private void distinctAttrValueChanged(IGoodsDistingAttrValueChangedEvent changeEvent)
		{
			_redirectRaw = true;
		}

		/// <summary>
		/// Runs only on postbacks. It sets _refreshStock in three ways: from btn_stock, from an
		/// __EVENTTARGET ending in "QIShopRefreshStock", or from the first posted form key with
		/// that ending whose value is non-empty.
		/// </summary>
		void handleStockButton()
		{
			// Stock refreshing
			if (!Page.IsPostBack) return;
			if (btn_stock != null && btn_stock.Visible)
			{
				// The caption is localized before the comparison below, because a submit input
				// posts its caption as its value; a match means this button was clicked.
				btn_stock.Value = PortalController.Globalization.GetText("Shop.StockLevel", PortalController.Globalization.GetText("Text.StockLevel", btn_stock.Value));
				// With no access rights or a disallowed Shop.StockLevel function, the button is
				// hidden and can no longer trigger a refresh through this path.
				if (PortalController.Security.GetAccessRights("Shop.StockLevel") == 0 || !PortalController.Security.CheckAllowedFunction("Shop.StockLevel"))
				{
					// Prava na refresh stock nemam
					btn_stock.Visible = false;
				}
				if (btn_stock.Visible && !btn_stock.Disabled && GetRequestValueByControlId(btn_stock.ID) == btn_stock.Value)
				{
					_refreshStock = true;
					return;
				}
			}

			string postBackTarget = Request.Form["__EVENTTARGET"];
			if (!string.IsNullOrEmpty(postBackTarget) && postBackTarget.EndsWith("QIShopRefreshStock")) // button Tag is set to "QIShopRefreshStock"
			{
				_refreshStock = true;
			}
			else
			{
				// Only the first key with the matching ending is considered; the loop breaks
				// whether or not its value is empty.
				var formKeys = Request.Form.AllKeys;
				for (int i = 0; i < formKeys.Length; ++i)
				{
					postBackTarget = formKeys[i];
					if (postBackTarget != null && postBackTarget.EndsWith("QIShopRefreshStock"))
					{
						if (!string.IsNullOrEmpty(Request.Form[i]))
						{
							_refreshStock = true;
						}
						break;
					}
				}
			}
		}

		// Updating basket items bound to repeater //////////////////////////////////////////////////
		void UpdateValues(object sender, System.EventArgs e)
		{
			// Writes every repeater item's edits into the basket, then redirects to the current
			// URL so that a reload does not post the form again.
			ShopController.Basket.UpdateBasketFromGoodsRepeater(dataList.Items);
			PortalController.Navigation.RedirectToCurrentUrl(Request);
		}
		//////////////////////////////////////////////////////////////////////////////////////////

		protected virtual void ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
		{

			// Items without data, such as headers or separators, are ignored.
			if (!(e != null && e.Item != null) || e.Item.DataItem == null) return;

			// Token callbacks run later, during template processing and PreRender, and read the
			// item through this field.
			_itemEventArgs = e; // Assure that global var with item is always set

			IQIGoods itemGoods = e.Item.DataItem as IQIGoods;

			ActiveEntitiesManager activeEntitiesMgr = PortalController.Entity.ActiveEntitiesManager;
			// The goods is pushed for the duration of template processing and popped in finally,
			// so the stack stays balanced even when a redirect or an exception leaves the method.
			if (activeEntitiesMgr != null)
				activeEntitiesMgr.Push<IGoods>(itemGoods);
			try
			{
				_templateHelper.AddEntity("Goods", itemGoods);
				_templateHelper.DefaultEntity = itemGoods;

				// If distinct attributes are displayed somewhere else on the page (using GoodsAttrDefaultSelection module) using goods data, this doesn't work without good distinct attribute values
				// When the distinct attributes values are incomplete (enough to display the goods ). Therefore we don't use shopping cart goods data
				// in simple templates, but we do in variant list template.

				QIGoodsDistingAttrs goodsDistAttrs = ShopController.Goods.GetGoodsDistingAttrs(itemGoods);

				// "bid" names a basket line to edit. A value that is not in Guid format makes the
				// Guid constructor throw. An unknown line, or any line that is not a set, ends in
				// a redirect to the same URL with the bid parameter removed; for example
				// "/d?q=1&bid=X" becomes "/d?q=1".
				string bid = Request.QueryString["bid"];
				if (!string.IsNullOrEmpty(bid))
				{
					IBasket basket = ShopController.Basket.GetBasket();
					IQIBasketItem bi = basket.GetItemByInternalID(new Guid(bid)) as IQIBasketItem;
					if (bi != null)
					{
						// For a set line, the line and its child lines are kept, and each child's
						// saved disting-attribute values are loaded into its goods' attribute
						// object, so that the set widget can show the earlier choices.
						if (_goods.GoodsType == (int)GoodsType.GoodsSet)
						{
							basketItem = bi;
							basketSetItems = basket.GetItemsByParentInternalID(bi.InternalID);

							for (int i = 0; i < basketSetItems.Count; ++i)
							{
								IQIBasketItem bsi = basketSetItems[i] as IQIBasketItem;
								IQIGoods setGoods = bsi.Goods as IQIGoods;
								goodsDistAttrs = ShopController.Goods.GetGoodsDistingAttrs(setGoods);
								if (goodsDistAttrs != null)
								{
									goodsDistAttrs.SetAttributesCurrentValues(bsi.DistingAttrValues);
								}
							}
						}
						else
						{
							if (goodsDistAttrs != null)
							{
								goodsDistAttrs.SetAttributesCurrentValues(bi.DistingAttrValues);
								basketItem = bi;
							}
							string toRemove = "bid=" + bid;
							PortalController.Navigation.Redirect(Request.RawUrl.Replace("?" + toRemove, "").Replace("&" + toRemove, ""));
							return;
						}
					}
					else
					{
						string toRemove = "bid=" + bid;
						PortalController.Navigation.Redirect(Request.RawUrl.Replace("?" + toRemove, "").Replace("&" + toRemove, ""));
						return;
					}
				}
				else if (itemGoods.GoodsType != (int)GoodsType.GoodsSet)
				{
					// A basket match is looked up only when the goods has no disting attributes or
					// all of their current values validate; with partial values there is no single
					// basket line to show.
					if (goodsDistAttrs == null || goodsDistAttrs.ValidateCurrentValues()) // Display goods without dist. attrs or if they are assigned both
						basketItem = ShopController.Basket.GetBasket().GetItemByGoods(itemGoods);
				}

				// When no real line exists, a temporary entity carrying the goods key and
				// "System.Temporary" = "1" stands in; setGoodsSetData checks that marker before
				// passing an internal ID.
				if (basketItem == null)
				{
					basketItem = EntityHelper.CreateNewEntity<IBasketItem>();
					basketItem["GoodsIC"] = itemGoods.IC;
					basketItem["GoodsU"] = itemGoods.U;
					basketItem["System.Temporary"] = "1";
				}

				_templateHelper.AddEntity("BasketItem", basketItem);

				// Invisible labels with the goods' IC and U are added to the repeater item;
				// Visible = false means they are not rendered as HTML.
				Label goodsIC = new Label();
				goodsIC.ID = "GoodsIC";
				goodsIC.Visible = false;
				goodsIC.Text = itemGoods.IC.ToString();

				Label goodsU = new Label();
				goodsU.ID = "GoodsU";
				goodsU.Visible = false;
				goodsU.Text = itemGoods.U.ToString();

				e.Item.Controls.Add(goodsIC);
				e.Item.Controls.Add(goodsU);

				Control item = _templateHelper.Process();
				if (item != null) e.Item.Controls.Add(item);

				// The first control whose ID starts with "quantity" is searched recursively in the
				// processed template.
				Control inputQuantity = item.FindControlByIDStarting("quantity", true, true);
				HtmlInputText txt = inputQuantity as HtmlInputText;
				if (txt != null)
				{
					// The key handler is appended at PreRender, when the client IDs are final. It
					// passes the hidden field's ID, the item index and the hidden button's ID to
					// the client API, which posts back through quantitySubmit.
					txt.PreRender += new EventHandler(delegate (object a, EventArgs b)
					{
						txt.Attributes["onkeypress"] += string.Format("return QIPortalAPI.inlinePlaceToBasket(event, '{0}', {1}, '{2}');",
							targetEventField.ClientID, e.Item.ItemIndex, quantitySubmit.ClientID);
					});
				}
			}
			finally
			{
				if (activeEntitiesMgr != null)
					activeEntitiesMgr.Pop<IGoods>();
			}
		}

		#region Template tokens

		/// <summary>
		/// Central token dispatcher. It returns the control to render for a token, or null to leave
		/// the default handling in place; a part of the template that is not currently visible
		/// yields null at once.
		/// </summary>
		private Control unknownToken(TokenInfo tokenInfo)
		{
			TemplateHelper th = TemplateHelper.GetInstanceFromToken(tokenInfo);
			if (th != null && !th.IsCurrentVisible)
				return null;

			string token = tokenInfo.TokenName.ToLowerInvariant();

			// Tokens without their own "Goods" entity use the item bound in ItemDataBound.
			IEntity goodsEntity = tokenInfo.GetEntity("Goods") ?? _itemEventArgs.Item.DataItem as IEntity;

			IQIGoods goodsObj = goodsEntity as IQIGoods;
			// A representative goods never shows a basket quantity. For goods with disting
			// attributes and auto-refresh on, the literal is filled at PreRender. Without
			// attributes, or with all values valid, it shows the matching line's quantity or "0".
			// With none chosen it shows the basket total for that goods, and with a partial choice
			// "0". Example: no values chosen and lines of 1 and 3 give "4".
			if (goodsObj != null && token.Equals("basketitem.quantity"))
			{
				if (goodsObj.GoodsType == (int)GoodsType.Representative)
				{
					return null;
				}
				else if (goodsObj.HasDistingAttrs && autoRefresh(tokenInfo))
				{
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;

					basketItemQuantity = new LiteralControl();
					basketItemQuantity.ID = "basketItemQuantity" + idCounter++;
					basketItemQuantity.PreRender += new EventHandler(delegate (object a, EventArgs b)
					{

						QIGoodsDistingAttrs goodsDA = ShopController.Goods.GetGoodsDistingAttrs(_goods);
						if (goodsDA == null || goodsDA.ValidateCurrentValues()) // Display goods without dist. attrs or if they are assigned both
						{
							basketItem = ShopController.Basket.GetBasket().GetItemByGoods(goodsObj);
							if (basketItem == null)
								basketItemQuantity.Text = "0";
							else
								basketItemQuantity.Text = EntityHelper.GetEntityProperty(basketItem, "Quantity").ToString();
						}
						else
						{
							int validCount = 0;
							int invalidCount = 0;
							for (int i = 0; i < goodsDA.Attributes.Count; ++i)
							{
								QIGoodsDADefinition qdaDef = goodsDA.Attributes[i];
								if (qdaDef.ValidateCurrentValue())
									validCount++;
								else
									invalidCount++;
							}

							string qtyStr;
							if (invalidCount == 0)
								qtyStr = "--";
							else
							{
								if (validCount == 0) // sum quantity of all given item in the basket
								{
									decimal sumPerSelection = decimal.Zero;
									var items = ShopController.Basket.GetBasket().Items;
									for (int i = 0; i < items.Length; ++i)
									{
										IQIBasketItem bItem = items[i] as IQIBasketItem;
										IQIGoods bGoods = bItem.Goods as IQIGoods;
										if (bGoods != null && bGoods.Equals(goodsObj.IC, goodsObj.U))
											sumPerSelection = sumPerSelection + bItem.Quantity;
									}
									qtyStr = sumPerSelection.ToString();
								}
								else
								{
									qtyStr = "0";
								}
							}


							basketItemQuantity.Text = qtyStr;
						}
					});


					// During set processing the bare literal is returned; otherwise it is wrapped
					// in an AJAX update panel so that it refreshes with the selector postbacks.
					return processingSetTemplates ? basketItemQuantity : getAJAXWrappedControl(basketItemQuantity);
				}
				else
					return null;
			}
			else if (token.Equals("shop.stocklevel"))
			{
				// The stock-level control is also remembered for the goods-set widget settings.
				Control stockLevelLiteral = ShopUtils.ProcessStockLevelControl(tokenInfo);
				_stockLevelRefreshControl = stockLevelLiteral;
				return stockLevelLiteral;
			}
			else if (goodsObj != null && token.Equals("goods.stocklevel") && tokenInfo.IsValueToken)
			{
				// A representative goods, or a token evaluated as a variable, falls back to
				// default handling by returning null.
				if (goodsObj.GoodsType == (int)GoodsType.Representative || tokenInfo.UserValues.ContainsKey("System.EvalVariable"))
				{
					return null;
				}
				else if (goodsObj.HasDistingAttrs && autoRefresh(tokenInfo))
				{
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;

					LiteralControl stockLevel = new LiteralControl();
					stockLevel.ID = "stockLevel" + idCounter++;

					Image redefImg = new Image();
					// The literal takes the counter before incrementing and the image takes it
					// after, so a counter of 0 yields "stockLevel0", "stockLevelImg1" and
					// "stockLevelOuter1".
					redefImg.ID = "stockLevelImg" + idCounter.ToString();

					EventHandler eh = new EventHandler(delegate (object a, EventArgs b)
					{
						// An Image result is copied into the wrapper's image and the text is
						// hidden; any other value becomes text and the image is hidden, and null
						// clears the text.
						object stockLevelValue = th.GetTemplateFieldValue("Goods.StockLevel", tokenInfo, true);
						if (stockLevelValue != null)
						{
							Image imgVal;
							if ((imgVal = stockLevelValue as Image) != null)
							{
								redefImg.AlternateText = imgVal.AlternateText;
								redefImg.ToolTip = imgVal.ToolTip;
								redefImg.ImageUrl = imgVal.ImageUrl;
								stockLevel.Visible = false;
							}
							else
							{
								stockLevel.Text = stockLevelValue.ToString();
								redefImg.Visible = false;
							}
						}
						else
							stockLevel.Text = string.Empty;
					});
					// Values are resolved at PreRender, after postback events may have changed the
					// attribute selection, except while set templates are processed, where they
					// are needed immediately.
					if (processingSetTemplates) eh(null, null); else stockLevel.PreRender += eh;

					Control stockCtrl = new Control();
					stockCtrl.ID = "stockLevelOuter" + idCounter.ToString();
					stockCtrl.Controls.Add(stockLevel);
					stockCtrl.Controls.Add(redefImg);

					var result = processingSetTemplates ? (Control)stockCtrl : getAJAXWrappedControl(stockCtrl);
					return result;
				}
				else
					return null;
			}


			else if (goodsObj != null && token.Equals("goods.stocklevelvalidity") && tokenInfo.IsValueToken)
			{
				// Uses the same rule as the stock-level token: a representative goods or a
				// variable evaluation is left to default handling.
				if (goodsObj.GoodsType == (int)GoodsType.Representative || tokenInfo.UserValues.ContainsKey("System.EvalVariable"))
				{
					return null;
				}
				else if (goodsObj.HasDistingAttrs && autoRefresh(tokenInfo))
				{
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;

					LiteralControl stockLevelValidity = new LiteralControl();
					stockLevelValidity.ID = "stockLevelValidity" + idCounter++;

					EventHandler eh = new EventHandler(delegate (object a, EventArgs b)
					{
						// Exact validity
						object stockLevelValidityValue = th.GetTemplateFieldValue("Goods.StockLevelValidity", tokenInfo, true);
						if (stockLevelValidityValue != null)
							stockLevelValidity.Text = stockLevelValidityValue.ToString();
						else
							stockLevelValidity.Text = string.Empty;
					});
					if (processingSetTemplates) eh(null, null); else stockLevelValidity.PreRender += eh;

					return processingSetTemplates ? (Control)stockLevelValidity : getAJAXWrappedControl(stockLevelValidity);
				}
				else
					return null;
			}
			else if (goodsObj != null && token.Equals("goods.availability") && tokenInfo.IsValueToken)
			{
				if (goodsObj.GoodsType == (int)GoodsType.Representative || tokenInfo.UserValues.ContainsKey("System.EvalVariable"))
				{
					return null;
				}
				else if (goodsObj.HasDistingAttrs && autoRefresh(tokenInfo))
				{
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;

					LiteralControl availability = new LiteralControl();
					availability.ID = "availability" + idCounter++;

					Image redefImg = new Image();
					redefImg.ID = "availabilityImg" + idCounter.ToString();

					EventHandler eh = new EventHandler(delegate (object a, EventArgs b)
					{
						// Exact availability

						// First, get raw availability value
						object availabilityValue = EntityHelper.GetEntityProperty(goodsObj, "Availability");

						// Second, get representation for this value
						object redefValue = TemplateHelper.GetRedefinedValue("Goods.Availability", availabilityValue, tokenInfo, true, formatFieldValue);
						if (availabilityValue == redefValue)
							availabilityValue = formatFieldValue("Goods.Availability", availabilityValue, tokenInfo);
						else
							availabilityValue = redefValue;


						if (availabilityValue != null)
						{
							Image imgVal;
							if ((imgVal = availabilityValue as Image) != null)
							{
								redefImg.AlternateText = imgVal.AlternateText;
								redefImg.ToolTip = imgVal.ToolTip;
								redefImg.ImageUrl = imgVal.ImageUrl;
								availability.Visible = false;
							}
							else
							{
								if (availabilityValue is int)
								{
									// An int.MinValue availability is shown as 0.
									if ((int)availabilityValue == int.MinValue)
										availabilityValue = 0;
								}

								availability.Text = availabilityValue.ToString();
								redefImg.Visible = false;
							}
						}
						else
							availability.Text = string.Empty;
					});
					if (processingSetTemplates) eh(null, null); else availability.PreRender += eh;


					Control avCtrl = new Control();
					avCtrl.ID = "availabilityOuter" + idCounter.ToString();
					avCtrl.Controls.Add(availability);
					avCtrl.Controls.Add(redefImg);

					var result = processingSetTemplates ? (Control)avCtrl : getAJAXWrappedControl(avCtrl);
					return result;
				}
				else
					return null;
			}
			else if (token.Equals("shoppingcart"))
			{
				tokenInfo.Handled = true;

				// The click handler closes over this tokenInfo so that cartClick can pass the
				// exact token on to putIntoBasket and to the added-to-basket action.
				Control ctrl = ShopUtils.ProcessShoppingCartControl(tokenInfo, _itemEventArgs, new EventHandler(delegate (object sender, EventArgs e) { cartClick(sender, e, tokenInfo); }));

				// The "_goodsSetCart" class matches the order selector that
				// prepareGoodsSetSettings registers with the set widget.
				if (_goods.GoodsType == (int)GoodsType.GoodsSet && tokenInfo.MainControl is WebControl)
				{
					(tokenInfo.MainControl as WebControl).CssClass += " _goodsSetCart";
				}

				_cartsCnt++;
				// From the second cart on, the first child control gets a "_n" suffix; for
				// example, a second cart whose child ID is "C" gets "C_2".
				if (_cartsCnt > 1)
				{
					Control programm1Ctrl = ctrl.Controls[0];
					if (programm1Ctrl != null)
						programm1Ctrl.ID = programm1Ctrl.ID + "_" + _cartsCnt.ToString();
				}

				return ctrl;
			}
			else if (token.Equals("accessories"))
			{
				tokenInfo.Handled = true;

				Control accessories = getControl("Accessories.ascx");
				(accessories as ITokenAware)?.SetToken(tokenInfo);

				return accessories;
			}
			else if (token.Equals("accessoriescount"))
			{
				tokenInfo.Handled = true;

				IEntityFactory entityFactory = EntityHelper.GetEntityFactory<IRelatedGoods>();
				QIRelatedGoodsSQLFactory qRGFactory = entityFactory as QIRelatedGoodsSQLFactory;
				// Counts the accessory relations of the displayed goods, not of the token's goods,
				// and exposes the count both as the token's value and as invariant-culture text.
				int accesCount = qRGFactory.GetRelatedEntitiesCount(_goods.IC, _goods.U, RelatedGoodsType.Accessory);
				tokenInfo.Value = accesCount;
				Control result = new LiteralControl(accesCount.ToString(CultureInfo.InvariantCulture));

				return result;
			}
			else if (token.Equals("goodsparamsselection"))
			{
				return createDistingAttrsAndVariantsControls(tokenInfo);
			}
			else if (token.Equals("goodsparams"))
			{
				return ShopUtils.ProcessDistingAttrsAndVariantsDisplayControls(tokenInfo, _itemEventArgs.Item.DataItem as IQIGoods);
			}
			else
			{
				// 20101001 - Some templates e.g. GoodsCategoryTree or GoodsBreadCrumb expects goods only e.g. to show category tree for the goods
				// e.g. template contains <field(GoodsCategoryTree(Goods.IC,Goods.U,GroupsList)>
				// Only when the GroupsList is specified, the goods are not actually displayed.
				// Therefore we need to set Goods only (because they are not already set)
				if (goodsObj != null && token.Equals("breadcrumb"))
				{
					// Breadcrumb and category-tree tokens only get their Goods property adjusted
					// here. They fall through to ShopTemplateTokenHandlers at the end, which
					// builds the actual control.
					IQIGoodsGroup primaryGroup = ShopController.GoodsGroups.Controller.GetPrimaryGroup(goodsObj);
					// Goods without a primary group borrow the representative's key, and
					// conflicting GoodsIC, GoodsU and Group properties are removed so that only
					// Goods applies.
					if (primaryGroup == null && _representative != null)
					{
						tokenInfo.SetProperty("Goods", string.Format("{0}_{1}", _representative.IC, _representative.U));
						tokenInfo.RemoveProperty("GoodsIC");
						tokenInfo.RemoveProperty("GoodsU");
						tokenInfo.RemoveProperty("Group");
					}

					// 20120402 When no goods are given to the token, we should use the representative or the displayed goods
					// e.g. using only <field(BreadCrumb(Goods))>
					if (!tokenInfo.HasProperty("Goods") && !tokenInfo.HasProperty("GoodsIC"))
					{
						if (_representative != null)
							tokenInfo.AddProperty("Goods", string.Format("{0}_{1}", _representative.IC, _representative.U));
						else
							tokenInfo.AddProperty("Goods", string.Format("{0}_{1}", goodsObj.IC, goodsObj.U));
					}


				}

				// 20101001 - Some templates e.g. GoodsCategoryTree or GoodsBreadCrumb expects goods only e.g. to show category tree for the goods
				// e.g. template contains <field(GoodsCategoryTree(Goods.IC,Goods.U,GroupsList)>
				// Only when the GroupsList is specified, the goods are not actually displayed.
				// Therefore we need to set Goods only (because they are not already set)
				if (goodsObj != null && token.Equals("categorytree"))
				{
					IQIGoodsGroup primaryGroup = ShopController.GoodsGroups.Controller.GetPrimaryGroup(goodsObj);
					if (primaryGroup == null && _representative != null)
						tokenInfo.SetProperty("Goods", string.Format("{0}_{1}", _representative.IC, _representative.U));
					else
						tokenInfo.SetProperty("Goods", string.Format("{0}_{1}", goodsObj.IC, goodsObj.U));

				}

				if (token.Equals("goodsvariantlist"))
				{
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;

					return createVariantList(tokenInfo);
				}
				else if (token.Equals("goodsparamlist"))
				{
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;

					return createParamList(tokenInfo);
				}
				else if (token.Equals("goodsparamitem"))
				{
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;

					return ShopUtils.CreateGoodsParamItem(tokenInfo, paramValues, _goods);
				}
				else
				{
					if (token.Equals("goodssetselection"))
					{
						tokenInfo.Handled = true;
						tokenInfo.IgnoreProperties = true;

						// For a set, only the placeholder div is rendered here and the token is
						// stored. pageLoadComplete later emits the script that fills the div,
						// using the token's properties.
						if (goodsObj.GoodsType == (int)GoodsType.GoodsSet)
						{
							goodsSetSelectionTokenInfo = tokenInfo;
							return CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, new LiteralControl("<div id=\"goodsSet\"></div>"));
						}

					}

					// 20120910 - aplikování podmíněného zobrazování výsledku hodnocení uživatele
					if (token.Equals("ratinginput"))
					{
						tokenInfo.Handled = true;
						tokenInfo.IgnoreProperties = true;

						// for representative goods, no ratingInput is generated
						var user = PortalController.GetUser() as IQIUser;
						// Anonymous users and representative goods get no rating input.
						if ((user == null || user.IsAnonymous) || _goods.IsRepresentative)
							return null;

						string goodsIC = tokenInfo.GetPropertyValue("GoodsIC", true);
						if (string.IsNullOrEmpty(goodsIC))
							goodsIC = _goods.IC.ToString();
						string goodsU = tokenInfo.GetPropertyValue("GoodsU", true);
						if (string.IsNullOrEmpty(goodsU))
							goodsU = _goods.U.ToString();

						string displayType = tokenInfo.GetPropertyValue("DisplayType");
						// The stored rating is read for the displayed goods, even when the token's
						// GoodsIC and GoodsU name another one.
						string value = new RatingHandler().GetUserGoodsRating(_goods.IC, _goods.U);


						// nastavím data-ic a data-u
						HtmlGenericControl ratingInputDiv = new HtmlGenericControl("div");

						ratingInputDiv.Attributes.Add("data-ic", goodsIC);
						ratingInputDiv.Attributes.Add("data-u", goodsU);
						ratingInputDiv.Attributes.Add("data-entity", "goods");
						ratingInputDiv.Attributes.Add("data-rating-value", value);
						ratingInputDiv.Attributes.Add("class", "rating goodsRatingInput " + tokenInfo.GetPropertyValue("Class"));
						tokenInfo.RemoveProperty("Class");

						// vytvořím skrytý element, tj. kam zapíši data-ic a data-u, jakmile se odešlou data přes AJAX, 
						// tak si můžu přečíst odpovídající data kvůli zavolání odpovídající stránky
						string foundRatingDataElementId = "GoodsDetailRatingInputData";
						// Adds a hidden div with fixed ID GoodsDetailRatingInputData holding the
						// goods key, for the rating script to read after its AJAX submit.
						var sbMainScript = "\r\nvar hiddenInput = document.createElement('div');" +
											"\r\nhiddenInput.style.display = 'none';" +
											"\r\nhiddenInput.id = '" + foundRatingDataElementId + "';" +
											"\r\nhiddenInput.setAttribute('data-ic', '" + goodsIC + "');" +
											"\r\nhiddenInput.setAttribute('data-u', '" + goodsU + "');" +
											"\r\ndocument.body.appendChild(hiddenInput);\r\n";
						PortalController.WebPage.RegisterDocReadyScript("ratingInputDataScript", sbMainScript);

						// Display type defaults to "text". "glyph" adds glyph names after reading
						// the glyph configuration, and "image" adds resolved image URLs; any other
						// value adds no type attributes.
						if (displayType == null) { displayType = "text"; }
						Control result = ratingInputDiv;

						if (displayType.ToLowerInvariant() == "glyph")
						{
							GlyphHelper.ReadGlyphConfiguration(tokenInfo.GetPropertyValue("GlyphType"));

							ratingInputDiv.Attributes.Add("data-display-type", "glyph");
							string glyphFull = tokenInfo.GetPropertyValue("GlyphNameFull");
							string glyphEmpty = tokenInfo.GetPropertyValue("GlyphNameEmpty");
							ratingInputDiv.Attributes.Add("data-glyph-name-full", glyphFull);
							ratingInputDiv.Attributes.Add("data-glyph-name-empty", glyphEmpty);

						}
						else if (displayType.ToLowerInvariant() == "image")
						{
							string imgEmpty = tokenInfo.GetPropertyValue("ImageEmpty");
							string imgFull = tokenInfo.GetPropertyValue("ImageFull");
							string imageUrlEmpty = PortalController.WebPage.Instance.ResolveUrl(PortalUtils.GetImageUrl(imgEmpty));
							string imageUrlFull = PortalController.WebPage.Instance.ResolveUrl(PortalUtils.GetImageUrl(imgFull));
							ratingInputDiv.Attributes.Add("data-display-type", "image");
							ratingInputDiv.Attributes.Add("data-image-empty", imageUrlEmpty);
							ratingInputDiv.Attributes.Add("data-image-full", imageUrlFull);
						}

						// nastavím šířku a výšku elementu 'div'
						var width = tokenInfo.GetPropertyValue("Width");
						var height = tokenInfo.GetPropertyValue("Height");
						ratingInputDiv.Attributes.Add("data-width", width);
						ratingInputDiv.Attributes.Add("data-height", height);

						// The rater library include is registered once; the rating script include
						// follows it.
						if (!PortalController.WebPage.IsScriptIncludeRegistered("jquery-rater"))
						{
							PortalController.WebPage.RegisterScriptInclude(FunctionModule.None, PortalController.WebPage.Instance, "jquery-rater", PortalController.WebPage.UseDebugScripts, "rater.min.js", "rater.js");
						}

						PortalController.WebPage.RegisterScriptInclude(FunctionModule.None, PortalController.WebPage.Instance, "GoodsDetailRating", "RatingInput.js");

						CommonTemplateTokenHandlers.SetControlAttributes(result, tokenInfo);
						result = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, result);
						return result;
					}
					else
					{
						if (token.Equals("goodssetselectionsummary"))
						{
							tokenInfo.Handled = true;
							tokenInfo.IgnoreProperties = true;

							// The summary container is emitted only on first load for a set with a
							// controller; its ID and lowercased price type, "price" by default, go
							// into the widget settings.
							if (goodsObj.GoodsType == (int)GoodsType.GoodsSet && goodsSetController != null && !Page.IsPostBack)
							{
								goodsSetSettings.RemoteControllers.SetSummary.Id = "goodsSetSummary";
								goodsSetSettings.RemoteControllers.SetSummary.PriceType = (tokenInfo.GetPropertyValue("PriceType") ?? "price").ToLowerInvariant();
								return new LiteralControl("<div id=\"goodsSetSummary\"></div>");
							}
						}

						// All other tokens go to the shared shop handlers; their control is
						// returned only if the token was marked handled.
						Control control = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
						if (token.Equals("shoppingcartquantity"))
						{
							// A "quantity" query value is parsed with comma turned into dot under
							// invariant culture, so "1,5" becomes 1.5, and it is written into the
							// control at PreRender.
							string qtyParam = Request.QueryString["quantity"];
							decimal quantity;
							if (!string.IsNullOrEmpty(qtyParam) && decimal.TryParse(qtyParam.Replace(",", "."), System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out quantity))
							{
								control.PreRender += new EventHandler(delegate (object a, EventArgs b) { control.SetControlValue(quantity); });
							}
						}

						if (tokenInfo.Handled)
							return control;
						else
							return null;
					}
				}
			}
		}

		/// <summary>
		/// Post-processes each token's control, and only for goods sets. It marks the dynamic
		/// attachment as the set picture, and wraps auto-refreshing value tokens in spans whose
		/// class names the remote controller callback.
		/// </summary>
		private void tokenProcessed(TokenInfo tokenInfo, ref Control result)
		{
			string token = tokenInfo.TokenName.ToLowerInvariant();

			if (_goods.GoodsType == (int)GoodsType.GoodsSet)
			{
				if (token == "attachment" && Tools.StringToBool(tokenInfo.GetPropertyValue("Dynamic")) && goodsSetController != null)
				{
					// Dynamic attachment acts as set picture
					Control attachment = tokenInfo.MainControl ?? result;
					// A second dynamic attachment throws, because the set widget drives a single
					// picture.
					if (_dynamicImage != null) throw new DisplayableException("Only one dynamic image can be defined.");

					if (attachment != null)
					{
						// An Image nested inside the attachment is preferred, so that the class
						// and the URL lookup target the actual img element.
						Image image = attachment.FindControlByType<Image>(true) as Image;
						if (image != null)
							attachment = image;
					}

					if (attachment != null)
					{
						if (attachment is WebControl)
						{
							(attachment as WebControl).CssClass += " setPicture";
						}
						else if (attachment is HtmlControl)
						{
							(attachment as HtmlControl).Attributes["class"] += " setPicture";
						}

						_dynamicImage = attachment;

					}
					else
					{
						// With no attachment control at all, a new image is created with the
						// "setPicture" class and a fixed GetFile.aspx URL from the portal module
						// directory.
						Image setImage = new Image();
						setImage.CssClass = "setPicture";
						setImage.ImageUrl = PortalController.Settings.GetModuleDirectory(FunctionModule.None) + "GetFile.aspx?pic=0&pu=1";
						tokenInfo.Handled = true;
						result = setImage;
						_dynamicImage = setImage;
					}
				}
				else if (tokenInfo.IsValueToken)
				{
					string controllerCallback = null;
					// AutoRefresh defaults to "true". Each known value token maps to a callback
					// name that is both stored in the widget settings and used as the span class.
					// The three goods.orgpromotionprice tokens reuse the partner-price class names
					// but fill the PartnerPromotion settings.
					if (Tools.ToBool(tokenInfo.GetPropertyValue("AutoRefresh", true, "true")))
					{
						switch (token)
						{
							case "goods.stocklevel":
								controllerCallback = "goods_stockLevel";
								goodsSetSettings.RemoteControllers.StockLevel = controllerCallback;
								break;
							case "goods.availability":
								controllerCallback = "goods_availability";
								goodsSetSettings.RemoteControllers.Availability = controllerCallback;
								break;
							case "goods.availabilitydate":
								controllerCallback = "goods_availabilityDate";
								goodsSetSettings.RemoteControllers.AvailabilityDate = controllerCallback;
								break;
							case "goods.quantityreserved":
								controllerCallback = "goods_quantityReserved";
								goodsSetSettings.RemoteControllers.QuantityReserved = controllerCallback;
								break;
							case "goods.quantityonway":
								controllerCallback = "goods_quantityOnWay";
								goodsSetSettings.RemoteControllers.QuantityOnWay = controllerCallback;
								break;

							case "goods.recyclingfee":
								controllerCallback = "goods_recyclingFee";
								goodsSetSettings.RemoteControllers.RecyclingFee = controllerCallback;
								break;

							case "goods.price":
								controllerCallback = "goods_price";
								goodsSetSettings.RemoteControllers.Price = controllerCallback;
								break;
							case "goods.priceinclvat":
								controllerCallback = "goods_priceInclVat";
								goodsSetSettings.RemoteControllers.PriceInclVat = controllerCallback;
								break;
							case "goods.priceexclvat":
								controllerCallback = "goods_priceExclVat";
								goodsSetSettings.RemoteControllers.PriceExclVat = controllerCallback;
								break;

							case "goods.promotionprice":
								controllerCallback = "goods_promotionPrice";
								goodsSetSettings.RemoteControllers.PromotionPrice = controllerCallback;
								break;
							case "goods.promotionpriceinclvat":
								controllerCallback = "goods_promotionPriceInclVat";
								goodsSetSettings.RemoteControllers.PromotionPriceInclVat = controllerCallback;
								break;
							case "goods.promotionpriceexclvat":
								controllerCallback = "goods_promotionPriceExclVat";
								goodsSetSettings.RemoteControllers.PromotionPriceExclVat = controllerCallback;
								break;

							case "goods.basicprice":
								controllerCallback = "goods_basicPrice";
								goodsSetSettings.RemoteControllers.BasicPrice = controllerCallback;
								break;
							case "goods.basicpriceinclvat":
								controllerCallback = "goods_basicPriceInclVat";
								goodsSetSettings.RemoteControllers.BasicPriceInclVat = controllerCallback;
								break;
							case "goods.basicpriceexclvat":
								controllerCallback = "goods_basicPriceExclVat";
								goodsSetSettings.RemoteControllers.BasicPriceExclVat = controllerCallback;
								break;

							case "goods.dealerprice":
								controllerCallback = "goods_dealerPrice";
								goodsSetSettings.RemoteControllers.DealerPrice = controllerCallback;
								break;
							case "goods.dealerpriceinclvat":
								controllerCallback = "goods_dealerPriceInclVat";
								goodsSetSettings.RemoteControllers.DealerPriceInclVat = controllerCallback;
								break;
							case "goods.dealerpriceexclvat":
								controllerCallback = "goods_dealerPriceExclVat";
								goodsSetSettings.RemoteControllers.DealerPriceExclVat = controllerCallback;
								break;

							case "goods.orgprice":
								controllerCallback = "goods_partnerPrice";
								goodsSetSettings.RemoteControllers.PartnerPrice = controllerCallback;
								break;
							case "goods.orgpriceinclvat":
								controllerCallback = "goods_partnerPriceInclVat";
								goodsSetSettings.RemoteControllers.PartnerPriceInclVat = controllerCallback;
								break;
							case "goods.orgpriceexclvat":
								controllerCallback = "goods_partnerPriceExclVat";
								goodsSetSettings.RemoteControllers.PartnerPriceExclVat = controllerCallback;
								break;

							case "goods.orgpromotionprice":
								controllerCallback = "goods_partnerPrice";
								goodsSetSettings.RemoteControllers.PartnerPromotionPrice = controllerCallback;
								break;
							case "goods.orgpromotionpriceinclvat":
								controllerCallback = "goods_partnerPriceInclVat";
								goodsSetSettings.RemoteControllers.PartnerPromotionPriceInclVat = controllerCallback;
								break;
							case "goods.orgpromotionpriceexclvat":
								controllerCallback = "goods_partnerPriceExclVat";
								goodsSetSettings.RemoteControllers.PartnerPromotionPriceExclVat = controllerCallback;
								break;
						}
					}

					// Unknown tokens leave the callback null and are not wrapped. For example,
					// goods.price becomes <span class="goods_price">…</span> around the original
					// control.
					if (!string.IsNullOrEmpty(controllerCallback))
					{
						Control wrap = new Control();
						wrap.Controls.Add(new LiteralControl(string.Format("<span class=\"{0}\">", controllerCallback)));
						if (result != null)
							wrap.Controls.Add(result);
						wrap.Controls.Add(new LiteralControl("</span>"));
						result = (Control)wrap;
					}
				}
			}
		}

		/// <summary>
		/// Renders the goods' parameter values grouped by parameter group; with no values it
		/// returns null.
		/// </summary>
		private Control createParamList(TokenInfo tokenInfo)
		{
			if (paramValues == null)
			{
				using (QIGoodsParamValueSQLFactory entityFactory = EntityHelper.GetEntityFactory<IQIGoodsParamValue>() as QIGoodsParamValueSQLFactory)
				{
					paramValues = entityFactory.GetGoodsParamValues(_goods.IC, _goods.U);
				}
			}

			if (paramValues == null || paramValues.Length == 0)
				return null;


			// NoteDisplayType defaults to "hint" and is lowercased; buildParamGroups accepts
			// "hint", "column" and "value".
			string noteDisplayType = "hint";
			if (tokenInfo.HasProperty("NoteDisplayType"))
				noteDisplayType = tokenInfo.GetPropertyValue("NoteDisplayType").ToLowerInvariant();

			Control result = null;
			IQIParamGroup actualGroup = null;

			List<IQIParamGroup> rootGroups = new List<IQIParamGroup>();
			Dictionary<IQIParam, IQIGoodsParamValue> dictParamValues = new Dictionary<IQIParam, IQIGoodsParamValue>();
			bool goodsParamGroupFound = false;

			// Every value is keyed by its parameter, so each parameter may occur only once
			// (Dictionary.Add throws on duplicates). Root groups are gathered in order of first
			// appearance.
			for (int i = 0; i < paramValues.Length; ++i)
			{
				IQIGoodsParamValue paramValue = paramValues[i];

				dictParamValues.Add(paramValue.Param, paramValue);
				if (goodsParamGroupFound)
					continue;

				actualGroup = null;
				if (paramValue.Param.ParamGroup != null)
				{
					// When a value belongs to the goods' own parameter group, that group replaces
					// all roots found so far and later values no longer add roots. It is added
					// only if it has no parent.
					if (_goods.ParamGroupIC > 0 && paramValue.Param.ParamGroup.Equals(_goods.ParamGroupIC, _goods.ParamGroupU))
					{
						actualGroup = paramValue.Param.ParamGroup;
						rootGroups.Clear();
						goodsParamGroupFound = true;
					}

					if (actualGroup == null)
					{
						actualGroup = paramValue.Param.ParamGroup;
						// Walks from the parameter's group up to its topmost ancestor.
						for (; actualGroup.ParentGroup != null; actualGroup = actualGroup.ParentGroup) ;
					}
				}

				if (actualGroup != null && actualGroup.ParentGroup == null && !rootGroups.Contains(actualGroup))
					rootGroups.Add(actualGroup);
			}

			// With no root groups, the output holds only the wrapper divs.
			result = new Control();
			result.Controls.Add(new LiteralControl("<div class=\"GoodsParams\">\n"));

			for (int i = 0; i < rootGroups.Count; ++i)
			{
				actualGroup = rootGroups[i];
				buildParamGroups(actualGroup, dictParamValues, 0, noteDisplayType, result.Controls);
			}

			result.Controls.Add(new LiteralControl("<div class=\"Clear\"></div>\n</div>"));
			result = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, result);

			return result;
		}

		/// <summary>
		/// Emits one div per group, then recurses into the ordered child groups after closing it,
		/// so child groups become siblings in the markup. A null group returns at once below the
		/// root level.
		/// </summary>
		private void buildParamGroups(IQIParamGroup group, IDictionary<IQIParam, IQIGoodsParamValue> dict, int level, string noteDisplayType, ControlCollection controlCollection)
		{
			if (group == null && level > 0)
				return;

			controlCollection.Add(new LiteralControl(
				"<div class=\"ParamGroup" + (level == 0 ? " RootParamGroup" : "") + "\">\n"));

			IList<IQIParam> orderedParams = group != null ? group.GetOrderedParams() : new List<IQIParam>();
			Control group_name = null;
			// Group names appear for child levels and for roots without children. The name is held
			// back and emitted just before the first parameter line, so a group with no displayed
			// values shows no heading.
			if (level > 0 || group != null && group.ChildGroups.Count == 0)
				group_name = new LiteralControl(string.Format("<div class=\"ParamGroupName\">{0}</div>\n", group.ParamGroupName));

			if (level == 0)
			{
				if (group == null)
				{
					// With no group at the root, values are reduced to one per ParamIC.
					dict = dict.GroupBy(pair => pair.Value.ParamIC).Select(param => param.First())
						.ToDictionary(pair => pair.Key, pair => pair.Value);
				}

				// At the root level, every parameter whose top ancestor is not this group,
				// ungrouped ones included, is appended unless a parameter with the same IC is
				// already listed.
				foreach (KeyValuePair<IQIParam, IQIGoodsParamValue> pair in dict)
				{
					IQIParam param = pair.Key;
					IQIParamGroup topAscGroup = param.ParamGroup;
					if (topAscGroup != null)
					{
						for (; topAscGroup.ParentGroup != null; topAscGroup = topAscGroup.ParentGroup)
							;
					}
					if (!(param.ParamGroup != null && group != null && topAscGroup == group)
						&& orderedParams.All(p => p.IC != param.IC))
					{
						orderedParams.Add(param);
					}
				}
			}

			bool displayValueAsNote = "hint".Equals(noteDisplayType);
			bool displayNoteAsColumn = "column".Equals(noteDisplayType);
			bool displayNoteAsValue = "value".Equals(noteDisplayType);
			for (int i = 0; i < orderedParams.Count; ++i)
			{
				IQIParam param = orderedParams[i];
				if (!dict.ContainsKey(param)) continue;

				IQIGoodsParamValue paramValue = dict[param];
				string val = paramValue.CurrentValue;
				// Parameters without a value in the dictionary, or with an empty value, are
				// skipped.
				if (string.IsNullOrEmpty(val)) continue;

				string measurementUnit = null;
				if (param.MeasurementUnitIC > 0)
				{
					// A measurement unit is appended after a space, so "2.5" with unit "kg" shows
					// "2.5 kg".
					IMeasurementUnit iUnits = ShopController.Goods.GetMeasurementUnit(param.MeasurementUnitIC, param.MeasurementUnitU);
					if (iUnits != null)
						measurementUnit = " " + iUnits.MeasurementUnit;
				}
				// "hint" puts the note in a title attribute, "column" in an extra ParamNote div,
				// and "value" shows the note in place of the value.
				string hint = displayValueAsNote ? string.Format(" title=\"{0}\"", paramValue.Note) : "";
				string note = displayNoteAsColumn ? string.Format("<div class=\"ParamNote\">{0}</div>", paramValue.Note) : "";

				if (group_name != null)
				{
					controlCollection.Add(group_name);
					group_name = null;
				}
				controlCollection.Add(new LiteralControl(string.Format("<div class=\"ParamLine\"{2}><div class=\"ParamName\">{0}</div><div class=\"ParamValue\">{1}</div>{3}</div>\n",
					paramValue.ParamName, displayNoteAsValue ? paramValue.Note : val + measurementUnit, hint, note)));
			}

			controlCollection.Add(new LiteralControl("</div>\n"));

			if (group != null)
			{
				IList<IQIParamGroup> childGroups = group.GetOrderedChildGroups();
				for (int i = 0; i < childGroups.Count; ++i)
				{
					IQIParamGroup child = childGroups[i];
					buildParamGroups(child, dict, level + 1, noteDisplayType, controlCollection);
				}
			}
		}

		/// <summary>
		/// Lists the variants of a representative, taken from the token's RepresentativeIC and
		/// RepresentativeU, which must both parse, or from the resolved representative; with
		/// neither it returns null.
		/// </summary>
		private GoodsList createVariantList(TokenInfo tokenInfo)
		{
			long repIC = 0;
			int repU = 0;
			if (tokenInfo.HasProperty("RepresentativeIC"))
			{
				repIC = long.Parse(tokenInfo.GetPropertyValue("RepresentativeIC"));
				repU = int.Parse(tokenInfo.GetPropertyValue("RepresentativeU"));
			}
			else if (_representative != null)
			{
				repIC = _representative.IC;
				repU = _representative.U;
			}

			if (repIC > 0)
			{
				Condition listCondition = new SqlEntityCondition("RepresentativeIC", repIC, ComparsionOperator.Eq)
					.And("RepresentativeU", repU, ComparsionOperator.Eq);
				GoodsList goodsList = new GoodsList(true, listCondition,
					tokenInfo.GetPropertyValue("HeaderTemplate"), tokenInfo.GetPropertyValue("ItemsTemplate"), tokenInfo.GetPropertyValue("FooterTemplate"));

				// 20130319 for variant goodslist, do not display anything outside list (header/footer) when no goods are found
				goodsList.ProcessHeaderFooterWhenNoData = false;
				goodsList.ParentEntity = _goods;


				bool includeAll = Tools.StringToBool(tokenInfo.GetPropertyValue("IncludeGoodsWithDA", "false"));

				// Drops goods with DependentsCount above 0 unless IncludeGoodsWithDA is true. The
				// array is replaced only when something was dropped.
				GoodsListReadDelegate reader = delegate (ref IGoods[] readGoods)
				{
					if (readGoods == null) return;
					bool replaceGoodsList = false;
					List<IGoods> newGoodsList = new List<IGoods>();

					for (int i = 0; i < readGoods.Length; ++i)
					{
						IQIGoods tempGoods = readGoods[i] as IQIGoods;
						if (tempGoods != null && tempGoods.DependentsCount > 0 && !includeAll)
						{
							// vyhazujeme zavislé zboží, pokud includeAll není true
							replaceGoodsList = true;
						}
						else
						{
							newGoodsList.Add(tempGoods);
						}
					}

					if (replaceGoodsList)
						readGoods = newGoodsList.ToArray();
				};

				goodsList.GoodsListRead = reader;

				// SortBy overrides the default "Name asc" ordering.
				if (tokenInfo.HasProperty("SortBy"))
					goodsList.SetSorting(tokenInfo.GetPropertyValue("SortBy"));
				else
					goodsList.SetSorting("Name asc");

				return goodsList;
			}
			else
				return null;
		}

		/// <summary>
		/// An empty or missing AutoRefresh property counts as true.
		/// </summary>
		private bool autoRefresh(TokenInfo tokenInfo)
		{
			string autoRefresh = tokenInfo.GetPropertyValue("AutoRefresh");
			if (string.IsNullOrEmpty(autoRefresh)) // when not specified, the default is true
				return true;
			return Tools.StringToBool(autoRefresh);
		}

		/// <summary>
		/// Builds the variant selector and the disting-attribute editors, laid out either in a
		/// table ("Vertical" direction) or inline with separators. It returns the block wrapped in
		/// an AJAX panel with progress, or null when nothing was built.
		/// </summary>
		private Control createDistingAttrsAndVariantsControls(TokenInfo tokenInfo)
		{
			tokenInfo.Handled = true;
			tokenInfo.IgnoreProperties = true;

			string direction = tokenInfo.GetPropertyValue("Direction") ?? String.Empty;
			bool vertical = "Vertical".Equals(direction.Trim(), StringComparison.InvariantCultureIgnoreCase);

			HtmlTable table = null;
			if (vertical)
			{
				table = new HtmlTable();
				table.Attributes.Add("class", "Normal GoodsDistingAttr");
			}

			bool displayGA = false;
			Control ctrl = new Control();

			if (_representative != null)
			{
				QIGoodsDistingAttrs repDistAttrs = ShopController.Goods.GetGoodsDistingAttrs(_representative);
				if (repDistAttrs != null && repDistAttrs.Variants != null && repDistAttrs.Variants.Count > 0)
				{
					ListControl goodsTypes;
					string goodsIC = Request["GoodsIC"];
					string goodsU = Request["GoodsU"];

					// A representative with exactly one variant redirects to that variant by
					// rewriting the key in the current URL. With short URLs "-d100" becomes
					// "-d205" for variant 205; otherwise "100_0" becomes "205_0".
					if (_goods.GoodsType == (int)GoodsType.Representative && repDistAttrs.Variants.Count == 1)
					{
						IQIGoods variantToBeDisplayed = repDistAttrs.Variants[0];
						string displayUrl = Request.RawUrl;
						displayUrl = PortalController.Settings.UseShortUrls ? displayUrl.Replace("-d" + goodsIC, string.Format("-d{0}", variantToBeDisplayed.IC)) : displayUrl.Replace(goodsIC + "_" + goodsU, string.Format("{0}_{1}", variantToBeDisplayed.IC, variantToBeDisplayed.U));
						PortalController.Navigation.Redirect(displayUrl);
						return null;
					}

					displayGA = true;
					string variantDisplayAttr = "Name";
					if (tokenInfo.HasProperty("VariantDisplayAttr"))
					{
						variantDisplayAttr = tokenInfo.GetPropertyValue("VariantDisplayAttr");
						// A "Goods." prefix is stripped, so "Goods.Color" reads the Color property
						// of each variant.
						if (!string.IsNullOrEmpty(variantDisplayAttr) && variantDisplayAttr.StartsWith("Goods.", StringComparison.InvariantCultureIgnoreCase))
						{
							variantDisplayAttr = variantDisplayAttr.Substring("Goods.".Length);
						}
					}


					string displayType = "combobox";
					if (tokenInfo.HasProperty("DisplayType"))
						displayType = tokenInfo.GetPropertyValue("DisplayType").ToLowerInvariant();

					// "combobox" and unknown values give a drop-down; "radiobutton" or
					// "radiobuttons" give a radio list, horizontal unless the layout is vertical.
					if ("combobox".Equals(displayType))
						goodsTypes = new DropDownList();
					else if ("radiobutton".Equals(displayType) || "radiobuttons".Equals(displayType))
					{
						goodsTypes = new RadioButtonList();
						if (!vertical)
							(goodsTypes as RadioButtonList).RepeatDirection = System.Web.UI.WebControls.RepeatDirection.Horizontal;
					}
					else
						goodsTypes = new DropDownList();

					goodsTypes.AutoPostBack = true;
					goodsTypes.CssClass = "Normal GoodsDistingAttrSelection";
					// The first entry is the placeholder text, and its value is the
					// representative's key.
					goodsTypes.Items.Add(new ListItem(PortalController.Globalization.GetText("Text.SelectValue", "- vyberte hodnotu -"),
						string.Format("{0}_{1}", _representative.IC, _representative.U)));

					for (int i = 0; i < repDistAttrs.Variants.Count; ++i)
					{
						IQIGoods goodsVariant = repDistAttrs.Variants[i];
						// Item values are the variant IC alone under short URLs, otherwise "IC_U".
						// An item is preselected when both GoodsIC and GoodsU from the request
						// match the variant.
						ListItem item = new ListItem(((IEntity)goodsVariant)[variantDisplayAttr].ToString(), 
							PortalController.Settings.UseShortUrls ? string.Format("{0}", goodsVariant.IC) : string.Format("{0}_{1}", goodsVariant.IC, goodsVariant.U));
						if (goodsIC == goodsVariant.IC.ToString() && goodsU == goodsVariant.U.ToString())
							item.Selected = true;
						goodsTypes.Items.Add(item);
					}
					// With only the placeholder left, the list is emptied and disabled.
					if (goodsTypes.Items.Count == 1)
					{
						goodsTypes.Items.Clear();
						goodsTypes.Enabled = false;
					}
					else
					{
						// Choosing a variant posts back and redirects to the same URL with the
						// current key replaced by the selected value.
						goodsTypes.SelectedIndexChanged += new EventHandler(delegate (object a, EventArgs b)
								{
									string displayUrl = Request.RawUrl;
									displayUrl = PortalController.Settings.UseShortUrls ? displayUrl.Replace("-d" + goodsIC, "-d" + goodsTypes.SelectedValue) : displayUrl.Replace(goodsIC + "_" + goodsU, goodsTypes.SelectedValue);
									PortalController.Navigation.Redirect(displayUrl);
								});
					}

					LabelEx typeLabel = new LabelEx();
					typeLabel.Text = PortalController.Globalization.GetText("Text.GoodsType", "Typ zboží") + (tokenInfo.HasProperty("LabelSeparator") ? tokenInfo.GetPropertyValue("LabelSeparator") :
						string.Empty);
					typeLabel.CssClass = "Normal GoodsTypeLabel";

					if (vertical)
					{
						HtmlTableRow row = new HtmlTableRow();
						HtmlTableCell typeLabelCell = new HtmlTableCell();
						typeLabelCell.Controls.Add(typeLabel);
						HtmlTableCell typeValueCell = new HtmlTableCell();
						typeValueCell.Controls.Add(goodsTypes);
						row.Cells.Add(typeLabelCell);
						row.Cells.Add(typeValueCell);
						table.Rows.Add(row);
					}
					else
					{
						ctrl.Controls.Add(typeLabel);
						ctrl.Controls.Add(goodsTypes);
					}
				}
			}

			QIGoodsDistingAttrs distAttrs = ShopController.Goods.GetGoodsDistingAttrs(_goods);
			if (distAttrs != null)
			{
				IList<IList<QIGoodsDADefinition>> attrGroups = distAttrs.OrderedAttributes;
				if (attrGroups != null && attrGroups.Count > 0)
				{
					string separator;
					// "Separator" takes precedence over "ItemSeparator"; when neither property is
					// present, "<br/>" is used between items.
					bool separatorFound = tokenInfo.HasProperty("Separator");
					if (separatorFound)
						separator = tokenInfo.GetPropertyValue("Separator");
					else
					{
						separatorFound = tokenInfo.HasProperty("ItemSeparator");
						separator = tokenInfo.GetPropertyValue("ItemSeparator");
					}

					if (displayGA && !vertical)
					{
						if (separatorFound)
							ctrl.Controls.Add(new LiteralControl(separator));
						else
							ctrl.Controls.Add(new LiteralControl("<br/>"));
					}

					List<Control> validators = new List<Control>();

					for (int i = 0; i < attrGroups.Count; ++i)
					{
						IList<QIGoodsDADefinition> siblings = attrGroups[i];
						for (int j = 0; j < siblings.Count; ++j)
						{
							QIGoodsDADefinition qdaDef = siblings[j];

							Control editLabel, edit;
							QIDataType inputValueType;
							// Attributes that yield no edit control are skipped.
							qdaDef.GetEditControl(tokenInfo, out editLabel, out edit, out inputValueType);

							if (edit == null)
								continue;

							validators.Add(edit);

							// Numeric inputs get client checks and a CustomValidator in the
							// "GoodsDA" group, which cartClick validates. An empty value fails,
							// and values parse with comma turned into dot, so "2,5" passes as 2.5.
							if (edit is TextBox)
							{
								TextBox input = edit as TextBox;
								switch (inputValueType)
								{
									case QIDataType.Int16:
									case QIDataType.Int32:
									case QIDataType.Decimal:
									case QIDataType.DecimalOrNull:
										input.Attributes["onblur"] = "if ((typeof(checkForNumber) != 'undefined') && (!checkForNumber(this, 0, -1, true))) {QIPortalAPI.cancelEvent.apply(this, arguments); this.select(); this.focus(); return false;}";
										input.Attributes["onkeypress"] = "return QIPortalAPI.checkKeyIsNumber.apply(this, arguments)";
										CustomValidator validator = new CustomValidator();
										validator.ControlToValidate = input.ID;
										validator.ValidationGroup = "GoodsDA";
										validator.ServerValidate += new ServerValidateEventHandler(delegate (object source, ServerValidateEventArgs args)
										{
											if (string.IsNullOrEmpty(args.Value))
												args.IsValid = false;
											else
											{
												decimal value;
												args.IsValid = decimal.TryParse(args.Value.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
											}
										});
										edit = new Control();
										edit.Controls.Add(input);
										edit.Controls.Add(validator);
										break;
								}
							}

							if (vertical)
							{
								HtmlTableRow row = new HtmlTableRow();
								HtmlTableCell cellLabel = new HtmlTableCell();
								cellLabel.Controls.Add(editLabel);
								HtmlTableCell cellValue = new HtmlTableCell();
								cellValue.Controls.Add(edit);

								row.Cells.Add(cellLabel);
								row.Cells.Add(cellValue);
								table.Rows.Add(row);
							}
							else
							{
								if (edit is RadioButtonList)
									(edit as RadioButtonList).RepeatDirection = System.Web.UI.WebControls.RepeatDirection.Horizontal;
								ctrl.Controls.Add(editLabel);
								ctrl.Controls.Add(edit);
							}

							// In inline mode, separators go between siblings inside a group and
							// between groups, never after the last item.
							if (!vertical && j < siblings.Count - 1)
							{
								if (separatorFound)
									ctrl.Controls.Add(new LiteralControl(separator));
								else
									ctrl.Controls.Add(new LiteralControl("<br/>"));
							}
						}

						if (!vertical && i < attrGroups.Count - 1)
						{
							if (separatorFound)
								ctrl.Controls.Add(new LiteralControl(separator));
							else
								ctrl.Controls.Add(new LiteralControl("<br/>"));
						}
					}
				}
			}

			if (vertical)
				ctrl = table;

			if (ctrl.Controls.Count > 0)
			{
				// The error label is added at PreRender, after the postback events that set
				// _DAError; in a table it spans both columns.
				ctrl.PreRender += new EventHandler(delegate (object a, EventArgs b)
				{
					if (!string.IsNullOrEmpty(_DAError))
					{
						Label err = new Label();
						err.CssClass = "ErrorMessage InvalidGoodsParams";
						err.Text = vertical ? _DAError : "<br/>" + _DAError;
						if (vertical)
						{
							HtmlTableRow row = new HtmlTableRow();
							HtmlTableCell cell = new HtmlTableCell();
							cell.Controls.Add(err);
							cell.ColSpan = 2;
							row.Cells.Add(cell);
							table.Rows.Add(row);
						}
						else
						{
							ctrl.Controls.Add(err);
						}
					}
				});

				goodsGAControl = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, ctrl);
				// The fixed ID gives the selector block a stable client ID across postbacks.
				goodsGAControl.ID = "GASelection";
				return getAJAXWrappedControl(goodsGAControl, true);
			}
			else
				return null;
		}

		protected Control getAJAXWrappedControl(Control orgControl)
		{
			return getAJAXWrappedControl(orgControl, false);
		}

		protected Control getAJAXWrappedControl(Control orgControl, bool displayProgress)
		{
			// Wraps the control in an AJAX update panel; displayProgress controls the progress
			// indicator.
			return PortalController.WebPage.CreateAjaxUpdatePanelControl(orgControl, false, displayProgress);
		}

		/// <summary>
		/// Forwards every unknown token property to the shopping-cart property setter, never
		/// cancels, and returns the value unchanged.
		/// </summary>
		private object unknownProperty(TokenInfo tokenInfo, Control control, string propertyName, string value, out bool cancel)
		{
			ShopUtils.SetShoppingCartProperties(control, propertyName, value);

			cancel = false;
			return value;
		}

		private void unknownTemplateFieldValue(UnknownPropertyEventArgs args)
		{
			ShopUtils.UnknownTemplateFieldValue(_itemEventArgs, args);
		}

		object formatFieldValue(string fieldName, object value, TokenInfo tokenInfo)
		{
			return ShopUtils.FormatFieldValue(fieldName, value, tokenInfo);
		}

		// Shopping cart /////////////////////////////////////////////////////////////////////////
		private void quantitySubmitServerClick(object sender, EventArgs e)
		{
			// The hidden field holds the repeater index written by the client script on Enter.
			string index = targetEventField.Value;
			putIntoBasket(index, null);
		}

		/// <summary>
		/// For goods with disting attributes, the "GoodsDA" validators must pass first, or an error
		/// is stored and nothing is added. The index is the part of the sender's ID after its first
		/// underscore: "cart_0" gives "0", and "cart_123_0" gives the key "123_0".
		/// </summary>
		private void cartClick(object sender, EventArgs e, TokenInfo tokenInfo)
		{
			if (_goods.HasDistingAttrs)
			{
				Page.Validate("GoodsDA");
				if (!Page.IsValid)
				{
					_DAError = PortalController.Globalization.GetText("Text.InvalidValues", "Byly zadány neplatné hodnoty.");
					return;
				}
			}

			string index = (sender as Control).ID;
			int dashPos = index.IndexOf("_");
			if (dashPos > -1) index = index.Substring(dashPos + 1);

			putIntoBasket(index, tokenInfo);
		}

		/// <summary>
		/// Finds the repeater item, either by a goods key containing an underscore or by a numeric
		/// index. A representative goods, or goods whose disting attributes are not all set, stops
		/// with an error and no redirect, so that the error is shown. Otherwise the basket is
		/// updated, edit fields are saved, the added-to-basket action runs and the page redirects.
		/// </summary>
		private void putIntoBasket(string index, TokenInfo tokenInfo)
		{
			// The token is kept in the call context so that code further down the basket path can
			// read it.
			HttpCallContext.Current.Items["System.CurrentShoppingCartToken"] = tokenInfo;

			RepeaterItem item = null;
			if (index.Contains("_"))
			{
				// handle variant selection shopping cart and container
				long goodsICTarget;
				int goodsUTarget;
				PortalUtils.SplitICU(index, out goodsICTarget, out goodsUTarget);

				long goodsICIndex;
				int goodsUIndex;

				for (int i = 0; i < dataList.Items.Count; ++i)
				{
					// index
					RepeaterItem itemTemp = dataList.Items[i];
					ShopUtils.GetGoodsICU(itemTemp, out goodsICIndex, out goodsUIndex);
					if (goodsICTarget == goodsICIndex && goodsUTarget == goodsUIndex)
					{
						item = itemTemp;
						break;
					}
				}
			}
			else
			{
				// A non-numeric index makes int.Parse throw, and an out-of-range one makes the
				// indexer throw.
				int goodsIndex = int.Parse(index);
				item = dataList.Items[goodsIndex];
			}

			bool goodsAdded = true;
			if (_goods.GoodsType == (int)GoodsType.GoodsSet)
			{
				processGoodsSetBasket(_goods, tokenInfo);
			}
			else
			{
				if (_goods.GoodsType == (int)GoodsType.Representative)
				{
					_DAError = PortalController.Globalization.GetText("Text.InvalidGoodsParams", "Nebyly zadány všechny parametry zboží.");
					return;
				}
				else if (_goods.HasDistingAttrs)
				{
					// 20120424 - Zboží má distinct atributy, všechny musí být zadané
					QIGoodsDistingAttrs goodsDistAttrs = ShopController.Goods.GetGoodsDistingAttrs(_goods);
					if (goodsDistAttrs != null && !goodsDistAttrs.ValidateCurrentValues())
					{
						_DAError = PortalController.Globalization.GetText("Text.InvalidGoodsParams", "Nebyly zadány všechny parametry zboží.");
						return;
					}
				}

				IBasketItem bi = ShopController.Basket.UpdateBasketFromGoodsRepeaterItem(item);
				goodsAdded = (bi != null);
			}
			processEditControls(item, handleInputFields);

			string nextUrl = Request.RawUrl;
			if (!string.IsNullOrEmpty(Request.QueryString["quantity"]))
			{
				// Removes the quantity parameter so the redirect does not prefill it again;
				// "/d?quantity=2" becomes "/d?" and then "/d".
				nextUrl = nextUrl.Replace("quantity=" + Request.QueryString["quantity"], string.Empty);
				if (nextUrl.EndsWith("?"))
					nextUrl = nextUrl.Remove(nextUrl.Length - 1);
			}

			if(goodsAdded)
				ShopUtils.HandleActionWhenGoodsAddedToBasket(tokenInfo);

			PortalController.Navigation.Redirect(nextUrl);
		}

		/// <summary>
		/// Only BasketItem fields are handled. The repeater item is found by walking up the
		/// parents, and the posted value is saved as the line's ItemNote, with empty text stored as
		/// null. It saves only when the note changed and always returns true.
		/// </summary>
		private bool handleInputFields(Control edit, string fullName, string entityName, string attrName, string value)
		{
			if (entityName.Equals("BasketItem"))
			{
				if (_basketItemMapper == null)
					_basketItemMapper = EntityHelper.GetEntityPropertyMapper<IBasketItem>();

				Control cParent = edit.Parent;
				RepeaterItem rItem = cParent as RepeaterItem;
				while (cParent != null && rItem == null)
				{
					cParent = cParent.Parent;
					rItem = cParent as RepeaterItem;
				}

				if (rItem != null)
				{
					long goodsIC;
					int goodsU;
					ShopUtils.GetICUFromRepeaterItem(rItem, out goodsIC, out goodsU);

					IQIBasket basket = ShopController.Basket.GetBasket() as IQIBasket;
					if (basket != null)
					{
						IBasketItem basketItem = basket.GetItemByGoodsICU(goodsIC, goodsU);
						if (basketItem != null)
						{
							// save item note
							if (string.Empty.Equals(value)) value = null;
							if (!string.Equals(basketItem.ItemNote, value))
							{
								basketItem.ItemNote = value;
								EntityHelper.SaveEntity(basketItem);
							}
						}
					}
				}
			}
			return true;
		}
		#endregion

		#region Goods set
		/// <summary>
		/// Reads QIShop.goodsSet.settings.json from the shop scripts directory when present;
		/// otherwise the controller prepares default settings.
		/// </summary>
		private void initGoodsSetSettings()
		{
			string rawJson = null;

			// from file
			FileInfo gsFile = new FileInfo(HostingEnvironment.MapPath(PortalController.Settings.GetScriptsDirectory(FunctionModule.Shop) + "QIShop.goodsSet.settings.json"));
			if (gsFile.Exists)
			{
				rawJson = File.ReadAllText(gsFile.FullName);
				goodsSetSettings = goodsSetController.ParseSettingsJson(rawJson);
			}
			else
			{
				goodsSetSettings = goodsSetController.PrepareSettingsJson(null);
			}
		}

		/// <summary>
		/// Builds the set widget's settings and data JSON and registers a doc-ready script that
		/// creates the widget on #goodsSet and loads the data. The doubled braces in the format
		/// string emit literal braces around the settings.
		/// </summary>
		private void setGoodsSetData(TokenInfo tokenInfo)
		{
			processingSetTemplates = true;
			goodsSetController.Initialize(0, 0, tokenInfo);

			// Kvůli inicializaci restauruji případný editační stav košíku, pokud tomu tak je
			object setInternalID = basketItem != null && basketItem["System.Temporary"] == null ? basketItem.InternalID : null;

			prepareGoodsSetSettings(tokenInfo, goodsSetSettings);

			string jsonSetting = goodsSetController.SerializeToJson(goodsSetSettings);
			string jsonData = goodsSetController.CreateDataJson(setInternalID, basketItem, basketSetItems, goodsSetStockSelectedValues, _refreshStock);

			string initSetScript = string.Format(
					"\t$('#goodsSet').goodsSet({{settings: {0}}});\n" +
					"\t$('#goodsSet').goodsSet('instance').load({1});\n",
					jsonSetting,
					jsonData);
			PortalController.WebPage.RegisterQIShopGoodsSetScripts(Page);
			PortalController.WebPage.RegisterDocReadyScript("goodsSetConfig", initSetScript);

			processingSetTemplates = false;
		}

		/// <summary>
		/// Copies token properties into the widget settings. Unknown values of TabsNavDisplayType,
		/// DisplayType, PriceType, DistingAttrDisplayType and DetailOpenType throw a
		/// DisplayableException. The settings parameter and the goodsSetSettings field are the same
		/// object when setGoodsSetData calls this.
		/// </summary>
		private void prepareGoodsSetSettings(TokenInfo tokenInfo, GoodsSetSettingsSerializer.Root settings)
		{
			if (tokenInfo == null) return;

			if (tokenInfo.HasProperty("RenderType"))
				settings.Styles.RenderType = tokenInfo.GetPropertyValue("RenderType");

			// Tab navigation options apply only when the render type is "tabs",
			// case-insensitively.
			if ("tabs".Equals(settings.Styles.RenderType, StringComparison.InvariantCultureIgnoreCase))
			{
				if (tokenInfo.HasProperty("TabsNavDisplayType"))
				{
					string tabsNavDisplayType = tokenInfo.GetPropertyValue("TabsNavDisplayType").ToLowerInvariant();
					switch (tabsNavDisplayType)
					{
						case "none":
							settings.Styles.TabsStyle.ShowControls = false;
							break;
						case "button":
							settings.Styles.TabsStyle.ControlsType = "button";
							break;
						case "image":
							settings.Styles.TabsStyle.ControlsType = "img";
							break;
						case "link": // default
							settings.Styles.TabsStyle.ControlsType = "link";
							break;
						default:
							throw new DisplayableException("Invalid TabsNavDisplayType: " + tokenInfo.GetPropertyValue("TabsNavDisplayType"));
					}
				}

				if (tokenInfo.HasProperty("TabsNavImgPrev"))
					settings.Styles.TabsStyle.PrevPictureUrl = Page.ResolveUrl(PortalUtils.GetImageUrl(tokenInfo.GetPropertyValue("TabsNavImgPrev"), FunctionModule.Shop));

				if (tokenInfo.HasProperty("TabsNavImgNext"))
					settings.Styles.TabsStyle.NextPictureUrl = Page.ResolveUrl(PortalUtils.GetImageUrl(tokenInfo.GetPropertyValue("TabsNavImgNext"), FunctionModule.Shop));
			}

			if (tokenInfo.HasProperty("Collapsible"))
				settings.Styles.ItemStyle.Collapsible = Tools.StringToBool(tokenInfo.GetPropertyValue("Collapsible"));

			if (tokenInfo.HasProperty("AllItemsHeader"))
				settings.Styles.ItemStyle.ShowIndividualItemHeader = Tools.StringToBool(tokenInfo.GetPropertyValue("AllItemsHeader"));

			if (tokenInfo.HasProperty("DisplayType"))
			{
				if ("RadioButton".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
				{
					settings.Styles.VariantStyle.DisplayType = "radioButton";
					settings.Styles.DAStyle.DisplayType = "radioButton";
				}
				else if ("CheckBox".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
				{
					settings.Styles.VariantStyle.DisplayType = "checkBox";
					settings.Styles.DAStyle.DisplayType = "checkBox";
				}
				else if ("ComboBox".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
				{
					settings.Styles.VariantStyle.DisplayType = "comboBox";
					settings.Styles.VariantStyle.AllowIndividualAsComboBox = true;
					settings.Styles.DAStyle.DisplayType = "comboBox";
				}
				else
					throw new DisplayableException("Invalid DisplayType: " + tokenInfo.GetPropertyValue("DisplayType"));
			}

			if (tokenInfo.HasProperty("Direction"))
				settings.Styles.VariantStyle.Horizontal = "horizontal".Equals(tokenInfo.GetPropertyValue("Direction"), StringComparison.InvariantCultureIgnoreCase);

			if (tokenInfo.HasProperty("PriceType"))
			{
				string priceType = tokenInfo.GetPropertyValue("PriceType", true).ToLowerInvariant();
				// "none" or "0" hides variant prices; "absolute"/"1", "relative"/"2" and
				// "defaultrelative"/"3" map to "abs", "rel" and "defRel".
				if ("none".Equals(priceType) || "0".Equals(priceType))
				{
					settings.Styles.VariantStyle.ShowPrice = false;
				}
				else
				{
					settings.Styles.VariantStyle.ShowPrice = true;
					switch (priceType)
					{
						case "absolute":
						case "1":
							settings.Styles.VariantStyle.PriceType = "abs";
							break;
						case "relative":
						case "2":
							settings.Styles.VariantStyle.PriceType = "rel";
							break;
						case "defaultrelative":
						case "3":
							settings.Styles.VariantStyle.PriceType = "defRel";
							break;
						default:
							throw new DisplayableException("Invalid PriceType: " + priceType);
					}
				}
			}

			if (tokenInfo.HasProperty("DisplayStockLevel"))
				settings.Styles.VariantStyle.ShowStock = Tools.StringToBool(tokenInfo.GetPropertyValue("DisplayStockLevel", true));

			if (tokenInfo.HasProperty("DistingAttrDisplayType"))
			{
				if ("RadioButton".Equals(tokenInfo.GetPropertyValue("DistingAttrDisplayType"), StringComparison.InvariantCultureIgnoreCase))
					settings.Styles.DAStyle.DisplayType = "radioButton";
				else if ("CheckBox".Equals(tokenInfo.GetPropertyValue("DistingAttrDisplayType"), StringComparison.InvariantCultureIgnoreCase))
					settings.Styles.DAStyle.DisplayType = "checkBox";
				else if ("ComboBox".Equals(tokenInfo.GetPropertyValue("DistingAttrDisplayType"), StringComparison.InvariantCultureIgnoreCase))
					settings.Styles.DAStyle.DisplayType = "comboBox";
				else
					throw new DisplayableException("Invalid DistingAttrDisplayType: " + tokenInfo.GetPropertyValue("DistingAttrDisplayType"));

			}

			if (tokenInfo.HasProperty("DetailOpenType"))
			{
				string detailOpenType = tokenInfo.GetPropertyValue("DetailOpenType", true);
				if (!string.IsNullOrEmpty(detailOpenType))
				{
					detailOpenType = detailOpenType.ToLowerInvariant();
					switch (detailOpenType)
					{
						case "none":
						case "0": // default
							settings.Styles.DetailStyle = "none";
							break;
						case "newwindow":
						case "1":
							settings.Styles.DetailStyle = "blank";
							break;
						case "lightbox":
						case "2":
							settings.Styles.DetailStyle = "lightbox";
							break;
						default:
							throw new DisplayableException("Invalid DetailOpenType: " + tokenInfo.GetPropertyValue("DetailOpenType"));
					}
				}
			}

			if (tokenInfo.HasProperty("DisplaySetItemQuantity"))
				settings.Styles.ItemQuantityStyle.ShowAlways = Tools.StringToBool(tokenInfo.GetPropertyValue("DisplaySetItemQuantity", true));


			if (tokenInfo.HasProperty("ShortDetailDelay"))
				settings.Styles.ShortDetailDelay = tokenInfo.GetPropertyValue("ShortDetailDelay");

			if (tokenInfo.HasProperty("BasketMode"))
				settings.BasketMode = int.Parse(tokenInfo.GetPropertyValue("BasketMode", true));

			// If you change the class name, don't forget that this is
			// also necessary for goodsDetailResult.aspx
			// shopping cart id in goodsSet is set by css class only
			goodsSetSettings.RemoteControllers.AddCompleteOrder("_goodsSetCart");

			// The stock-level control gets the "_stockLevelRefresh" class for the widget, and a
			// Button loses its client click handler.
			if (_stockLevelRefreshControl != null)
			{
				// If you change the class name, don't forget that this is
				// also necessary for goodsDetailResult.aspx
				var webControl = _stockLevelRefreshControl as WebControl;
				webControl.Attributes["class"] += " _stockLevelRefresh";

				if (_stockLevelRefreshControl is Button)
				{
					(_stockLevelRefreshControl as Button).OnClientClick = null;
				}

				goodsSetSettings.RemoteControllers.StockLevelRefresh = "_stockLevelRefresh";
			}

			// If you change the class name, don't forget that this is
			// also necessary for goodsDetailResult.aspx
			goodsSetSettings.RemoteControllers.SetPicture.PictureUrl = null;
			Image image = _dynamicImage as Image;
			if (image != null)
			{
				// A lazy-load "data-src" URL is preferred and removed from the image; otherwise
				// the resolved ImageUrl is used.
				if (!string.IsNullOrEmpty(image.Attributes["data-src"]))
				{
					goodsSetSettings.RemoteControllers.SetPicture.PictureUrl = image.Attributes["data-src"];
					image.Attributes.Remove("data-src");
				}
				else
				{
					goodsSetSettings.RemoteControllers.SetPicture.PictureUrl = Page.ResolveUrl(image.ImageUrl);
				}
			}

			// Price decimals are passed on only when the setting holds a real value rather than
			// int.MinValue or int.MaxValue.
			if (PortalController.Settings.GoodsPriceDecimals != int.MinValue && PortalController.Settings.GoodsPriceDecimals != int.MaxValue)
				settings.Styles.GoodsDecimalCount = PortalController.Settings.GoodsPriceDecimals;

			if (tokenInfo.HasProperty("SetClassItemID"))
				settings.Styles.SetClassItemID = Tools.StringToBool(tokenInfo.GetPropertyValue("SetClassItemID"));

			string redef = tokenInfo.GetPropertyValue("AvailabilityRedefinition");
			object redefValue;
			// Looks up the availability redefinition for the value -1; the returned id, if any, is
			// stored as UnavailableDisp.
			object id = PortalController.Entity.GetRedefinedValue("Goods.Availability", -1, redef, out redefValue);
			if (id != null)
				settings.Styles.UnavailableDisp = id.ToString();
		}

		/// <summary>
		/// Adds a posted set selection to the basket; empty goodsSetResult data throws. The set
		/// quantity comes from the item's "quantity" input, so "2,5" gives 2.5, and unparsable text
		/// falls back to 1. In basket mode 0 the set line is created, or it is reused with its
		/// children removed and its quantity updated.
		/// </summary>
		private void processGoodsSetBasket(IQIGoods set, TokenInfo tokenInfo)
		{
			string goodsSetResult = Request.Form["goodsSetResult"];
			if (string.IsNullOrEmpty(goodsSetResult))
				throw new DisplayableException("Empty Good Set data.", true);

			IBasket basket = ShopController.Basket.GetBasket();

			GoodsSetOrderSerializer.SelectedValues setSelection = goodsSetController.ParseSelectedItemsJson(goodsSetResult);
			decimal setQuantity = decimal.One;
			Control quantityInput = _itemEventArgs.Item.FindControlByIDStarting("quantity", true, true);
			if (quantityInput != null)
			{
				string quantityStr = quantityInput.GetControlValue().Replace(",", ".");
				if (!string.IsNullOrEmpty(quantityStr) && !decimal.TryParse(quantityStr, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out setQuantity))
				{
					setQuantity = decimal.One;
				}
			}

			Guid setID = Guid.Empty;
			IBasketItem setBasketItem = null;
			if (!string.IsNullOrEmpty(setSelection.SetID))
			{
				setID = new Guid(setSelection.SetID);
				setBasketItem = basket.GetItemByInternalID(setID);
			}
			// The basket mode comes from the posted selection, not from the token; for modes other
			// than 0, items are added without a set line or parent ID.
			int basketMode = setSelection.BasketMode;


			if (basketMode == 0)
			{
				if (setBasketItem == null)
				{
					setBasketItem = (IBasketItem)ShopController.Basket.AddOrUpdateBasketItems(new IGoods[] { set }, new decimal[] { setQuantity })[0];
					setID = (Guid)setBasketItem.InternalID;
				}
				else
				{
					basket.RemoveChildItems(setBasketItem.InternalID);
					if (setBasketItem.Quantity != setQuantity)
					{
						setBasketItem.Quantity = setQuantity;
						EntityHelper.SaveEntity(setBasketItem);
					}
				}

			}


			List<IGoods> goodsItemInSetList = new List<IGoods>();
			List<decimal> quantityList = new List<decimal>();

			processSelectedGoodsSetItems(set, setID, basketMode, setQuantity, setSelection.Items, goodsItemInSetList, quantityList);
			// The last-added marker is stored as "IC,U" of the set, and only when at least one
			// item was built.
			if (goodsItemInSetList.Count > 0)
			{
				ShopController.Basket.AddOrUpdateBasketItems(goodsItemInSetList.ToArray(), quantityList.ToArray());

				PortalController.GetTicket().Items["System.LastBasketItem"] = string.Format("{0},{1}", set.IC, set.U);
				ShopUtils.HandleActionWhenGoodsAddedToBasket(tokenInfo);
			}
		}

		/// <summary>
		/// Turns selection items into goods entities from the set rows, and quantity into item
		/// quantity times set quantity. Each item ID is "IC,U". It also attaches set keys, the set
		/// order and parent line in mode 0, and disting-attribute values.
		/// </summary>
		private void processSelectedGoodsSetItems(IQIGoods set, Guid setID, int basketMode, decimal quantity, List<GoodsSetOrderSerializer.Item> items, List<IGoods> goodsList, List<decimal> quantityList)
		{
			EnumerableRowCollection<DataRow> setDA = goodsSetController.GetSetDefinition().Tables[6].AsEnumerable();
			EnumerableRowCollection<DataRow> goodsInSetQuery = allSetGoods.AsEnumerable();

			foreach (var item in items)
			{
				long itemIC;
				int itemU;
				PortalUtils.SplitICU(item.ID, new char[] { ',' }, out itemIC, out itemU);

				// An exact match on SetItemOrder wins. Otherwise the row is chosen by whether
				// SetItemOrder is above or at most -9999999, depending on whether the item has a
				// variant; SingleOrDefault throws if more than one row matches.
				var goodsInSet = goodsInSetQuery.Where(x => x.Field<long>("IC") == itemIC && x.Field<int>("U") == itemU && x.Field<int>("SetItemOrder") == item.SetItemOrder).ToList();
				DataRow goodsRow;
				if (goodsInSet.Count == 1)
				{
					goodsRow = goodsInSet[0];
				}
				else
				{
					if (item.Variant == null)
						goodsRow = goodsInSetQuery.SingleOrDefault(x => x.Field<long>("IC") == itemIC && x.Field<int>("U") == itemU && x.Field<int>("SetItemOrder") > -9999999);
					else
						goodsRow = goodsInSetQuery.SingleOrDefault(x => x.Field<long>("IC") == itemIC && x.Field<int>("U") == itemU && x.Field<int>("SetItemOrder") <= -9999999);
				}

				if (goodsRow != null)
				{
					IQIGoods goods;
					List<GoodsSetOrderSerializer.DistingAttr> distingAttrs;

					// A representative row with a chosen variant is replaced by the variant row
					// that names it as representative, with the same order or one at most
					// -9999999. The quantity then multiplies, so 2 per set times 3 sets gives 6.
					if ((int)goodsRow["GoodsType"] == (int)GoodsType.Representative && item.Variant != null)
					{
						long variantIC;
						int variantU;
						PortalUtils.SplitICU(item.Variant.ID, new char[] { ',' }, out variantIC, out variantU);

						DataRow varGoodsRow = goodsInSetQuery.SingleOrDefault(x =>
							x.Field<long>("IC") == variantIC && x.Field<int>("U") == variantU &&
							x.Field<long>("RepresentativeIC") == itemIC && x.Field<int>("RepresentativeU") == itemU &&
							(x.Field<int>("SetItemOrder") <= -9999999 || x.Field<int>("SetItemOrder") == goodsRow.Field<int>("SetItemOrder")));

						goods = EntityHelper.CreateNewEntity<IGoods>(varGoodsRow) as IQIGoods;
						goodsList.Add(goods);
						if (quantityList != null)
							quantityList.Add(item.Variant.Quantity * quantity);

						distingAttrs = item.Variant.DistingAttrs;

					}
					else
					{
						goods = EntityHelper.CreateNewEntity<IGoods>(goodsRow) as IQIGoods;
						goodsList.Add(goods);
						if (quantityList != null)
							quantityList.Add(item.Quantity.Value * quantity);

						distingAttrs = item.DistingAttrs;
					}

					if (set != null)
					{
						goods.GoodsSetIC = set.IC;
						goods.GoodsSetU = set.U;
					}

					if (basketMode == 0)
					{
						goods.GoodsSetOrder = (int)goodsRow["SetItemOrder"];
						goods.GoodsSetBasketParentInternalID = setID;
					}

					if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(distingAttrs))
					{
						// Goods carrying disting-attribute choices get DependentsCount 1 when it
						// was 0.
						if (goods.DependentsCount == 0)
							goods["DependentsCount"] = 1;

						QIGoodsDistingAttrs goodsDistAttrs = ShopController.Goods.GetGoodsDistingAttrs(goods);
						if (goodsDistAttrs != null)
						{
							EnumerableRowCollection<DataRow> allSetDA = setDA.Where(x => x.Field<long>("GoodsIC") == goods.IC && x.Field<int>("GoodsU") == goods.U);
							IList<IQIGoodsDistingAttrValue> gda = new List<IQIGoodsDistingAttrValue>();

							for (int i = 0; i < distingAttrs.Count; ++i)
							{
								GoodsSetOrderSerializer.DistingAttr setDAItem = distingAttrs[i];

								long attrIC = 0, valueIC = 0;
								int attrU = 0, valueU = 0;
								PortalUtils.SplitICU(setDAItem.ID, new char[] { ',' }, out attrIC, out attrU);

								string value = null;
								QIGoodsDADefinition daDef = null;
								var goodsDADefinitions = goodsDistAttrs.Attributes.Where(x => x.AttributeIC == attrIC && x.AttributeU == attrU).ToList();
								if (goodsDADefinitions.Count > 0)
									daDef = goodsDADefinitions[0];
								if (daDef != null)
								{
									// Input type 0 takes the posted text as the value. Other types
									// post an "IC,U" value key whose text is looked up in the
									// set's attribute rows. Attributes not defined for the goods
									// are skipped.
									if (daDef.InputValueType == 0)
									{
										value = setDAItem.Value;
									}
									else
									{
										PortalUtils.SplitICU(setDAItem.Value, new char[] { ',' }, out valueIC, out valueU);
										value = allSetDA.SingleOrDefault(x => x.Field<long>("AttributeIC") == attrIC && x.Field<int>("AttributeU") == attrU && x.Field<long>("IC") == valueIC && x.Field<int>("U") == valueU).Field<string>("Value");
									}

									IQIGoodsDistingAttrValue aGDA = new QIGoodsDistingAttrValue(valueIC, valueU, attrIC, attrU, value);
									gda.Add(aGDA);
								}
							}

							goods.DistingAttrValues = gda;
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the posted selection's goods without set keys or quantities, refreshes their
		/// stock in one call and caches them; the selection is kept for restoring the widget after
		/// the refresh.
		/// </summary>
		private void refreshStockForGoodsSet()
		{
			string goodsSetResult = Request.Form["goodsSetResult"];
			if (string.IsNullOrEmpty(goodsSetResult))
				throw new DisplayableException("Empty Goods Set data.", true);

			List<IGoods> goodsItemInSetList = new List<IGoods>();

			GoodsSetOrderSerializer.SelectedValues setSelection = goodsSetController.ParseSelectedItemsJson(goodsSetResult);
			goodsSetStockSelectedValues = setSelection.Items;

			processSelectedGoodsSetItems(null, Guid.Empty, setSelection.BasketMode, decimal.One, setSelection.Items, goodsItemInSetList, null);

			if (goodsItemInSetList.Count > 0)
			{
				ShopController.Goods.GetGoodsStock(goodsItemInSetList.ToArray(), true);
				for (int i = 0; i < goodsItemInSetList.Count; ++i)
				{
					PortalController.Entity.CacheEntity(goodsItemInSetList[i] as IQIEntity); // refreshed goods use cache instead of returning original instances.
				}
			}
		}

		#endregion
	}
}
