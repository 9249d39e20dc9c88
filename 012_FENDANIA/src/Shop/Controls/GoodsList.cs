using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Data;
using Label = System.Web.UI.WebControls.Label;

namespace FENDANIA.Shop
{
	/// <summary>
	/// Called with the goods a goods list has read, before they are bound; may replace the array.
	/// </summary>
	public delegate void GoodsListReadDelegate(ref IGoods[] goods);
}

namespace FENDANIA.Shop.Controls
{
	/// <summary>
	/// The goods list (function GoodsList): the goods of the selected goods group, narrowed by the
	/// goods filter, the shop's fixed filters and the full-text search, sorted and paged by the
	/// selected view. Rows come from the GoodsListItem template (GoodsListItem_&lt;view&gt;.htm first),
	/// with GoodsListHeader and GoodsListFooter around them. A standalone list (e.g. the variants
	/// of a goods detail) reads only its own condition and templates.
	/// </summary>
	public class GoodsList : QIUserControl, ITokenAware
	{
		protected Repeater dataList;
		public IGoods[] goodsList;
		internal string _fullText;
		internal int _page = 1;

		private readonly bool _standalone;
		private readonly Condition _condition;
		private readonly string _headerTemplate = "GoodsListHeader";
		private readonly string _itemsTemplate = "GoodsListItem";
		private readonly string _footerTemplate = "GoodsListFooter";
		private string _groupICU;
		private IGoodsFilterController _filterController;
		private string _sortBy;
		private string _layout;
		private int _pageSize;
		private bool _created;
		private bool _initialized;
		private TokenInfo _tokenInfo;
		private TemplateHelper _itemsHelper;
		private RepeaterItemEventArgs _itemEventArgs;
		private int _currentRecNo;

		public GoodsList()
		{
			FunctionName = "GoodsList";
			CheckUrlFormat = true;
			ProcessHeaderFooterWhenNoData = true;
		}

		public GoodsList(bool standalone, Condition condition, string headerTemplate, string itemsTemplate, string footerTemplate)
			: this()
		{
			_standalone = standalone;
			_condition = condition;
			if (!string.IsNullOrEmpty(headerTemplate)) _headerTemplate = headerTemplate;
			if (!string.IsNullOrEmpty(itemsTemplate)) _itemsTemplate = itemsTemplate;
			if (!string.IsNullOrEmpty(footerTemplate)) _footerTemplate = footerTemplate;
		}

		#region properties

		/// <summary>Rows only: no header and footer (AJAX paging appends rows to a list already shown).</summary>
		public bool IgnoreHeaderFooter { get; set; }
		/// <summary>Old-style group addresses (?GoodsGroup=IC_U or ?GroupIC=..&amp;GroupU=..) are redirected to the group's link.</summary>
		public bool CheckUrlFormat { get; set; }
		/// <summary>Header and footer also when no goods were found.</summary>
		public bool ProcessHeaderFooterWhenNoData { get; set; }
		/// <summary>The entity the list belongs to (the goods of a variant list), as "Parent" in the templates.</summary>
		public IEntity ParentEntity { get; set; }
		public GoodsListReadDelegate GoodsListRead { get; set; }
		public int CurrentPage { get; private set; }
		public int PageCount { get; private set; }
		public int TotalCount { get; private set; }

		#endregion

		#region initialization (also called by the AJAX paging handler)

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			InternalOnInit();
		}

		/// <summary>
		/// Creates the repeater and reads the page number (request "page", "N" or "N-M") and the
		/// search text (request "FullText").
		/// </summary>
		public void InternalOnInit()
		{
			if (dataList == null)
			{
				dataList = new Repeater();
				Controls.Add(dataList);
			}
			if (_initialized || Page == null) return;
			_initialized = true;
			if (!_standalone)
			{
				_fullText = Request["FullText"];
				string page = Request["page"];
				int p;
				if (!string.IsNullOrEmpty(page) && int.TryParse(page.Split('-').Last(), out p) && p > 0) _page = p;
			}
		}

		/// <summary>
		/// The goods group of the list: the request's GoodsGroup (IC_U) or GroupIC and GroupU become
		/// the selected group, else the group selected before.
		/// </summary>
		public void initGoodsGroup()
		{
			if (_standalone) return;
			string icu = Page != null ? Request["GoodsGroup"] : null;
			if (string.IsNullOrEmpty(icu) && Page != null && !string.IsNullOrEmpty(Request["GroupIC"]))
				icu = Request["GroupIC"] + "_" + Request["GroupU"];
			if (!string.IsNullOrEmpty(icu))
			{
				ShopController.GoodsGroups.SetSelectedGoodsGroup(icu.Replace(",", "_"));
				// only an address the client wrote with the group in its query (not one the rewriter made)
				int query = Request.RawUrl.IndexOf('?');
				var rawQuery = System.Web.HttpUtility.ParseQueryString(query > -1 ? Request.RawUrl.Substring(query + 1) : string.Empty);
				if (CheckUrlFormat && PortalController.Settings.UseShortUrls && !Page.IsPostBack && (rawQuery["GoodsGroup"] != null || rawQuery["GroupIC"] != null))
				{
					IQIGoodsGroup group = ShopController.GoodsGroups.GetGroup(icu.Replace(",", "_"));
					if (group != null && !ShopController.GoodsGroups.IsRoot(group))
						PortalController.Navigation.Redirect(ShopUtils.CreateGroupLink(group, false));
				}
			}
			_groupICU = ShopController.GoodsGroups.GetSelectedGoodsGroup();
		}

		/// <summary>
		/// The goods filter of the portal (service IGoodsFilterController), set to the list's group.
		/// </summary>
		public void initFilterController()
		{
			if (_standalone) return;
			_filterController = PortalController.GetService<IGoodsFilterController>();
			if (_filterController != null && !string.IsNullOrEmpty(_groupICU))
				_filterController.SetCurrentGoodsGroup(_groupICU);
		}

		/// <summary>
		/// Sorting from the request's SortBy (kept as the selected sorting), else the selected one,
		/// else the configured GoodsList DefaultSorting, else by name.
		/// </summary>
		public void setSorting()
		{
			if (!string.IsNullOrEmpty(_sortBy)) return;
			string requested = Page != null ? Request["SortBy"] : null;
			if (!string.IsNullOrEmpty(requested) && isValidSorting(requested))
				ShopController.GoodsList.SetSelectedGoodsSorting(requested);
			string sortBy = ShopController.GoodsList.GetSelectedGoodsSorting();
			if (string.IsNullOrEmpty(sortBy) || !isValidSorting(sortBy))
				sortBy = PortalController.Configuration.GetConfigurationValue("GoodsList", "DefaultSorting", "Name asc");
			_sortBy = sortBy;
		}

		public void SetSorting(string sortBy)
		{
			_sortBy = sortBy;
		}

		/// <summary>
		/// Column names with an optional direction only, as the sort selection writes them
		/// ("Name asc, Price desc"); anything else would reach the SQL ORDER BY.
		/// </summary>
		private static bool isValidSorting(string sortBy)
		{
			foreach (string part in sortBy.Split(','))
			{
				string[] words = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0 || words.Length > 2) return false;
				if (!words[0].All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.')) return false;
				if (words.Length == 2 && !"asc".Equals(words[1], StringComparison.OrdinalIgnoreCase) && !"desc".Equals(words[1], StringComparison.OrdinalIgnoreCase)) return false;
			}
			return true;
		}

		/// <summary>
		/// The selected view (request "View" by its Order, kept in the ticket) and its page size
		/// (request "Records" when the view offers it). Returns the view's TextID, which names the
		/// view's own item template.
		/// </summary>
		public string SetviewSettings()
		{
			var ticket = PortalController.GetTicket();
			ShopController.GoodsList.ViewSettings view;
			string requested = Page != null ? Request["View"] : null;
			int order;
			if (ShopController.GoodsList.ViewsCount > 0 && !string.IsNullOrEmpty(requested) && int.TryParse(requested, out order))
			{
				view = ShopController.GoodsList.GetViewSettingsByOrder(order);
				if (ticket != null) ticket.Items["System.GoodsListView"] = view.Order;
			}
			else if (ShopController.GoodsList.ViewsCount > 0 && ticket != null && ticket.Items["System.GoodsListView"] is int)
				view = ShopController.GoodsList.GetViewSettingsByOrder((int)ticket.Items["System.GoodsListView"]);
			else
				view = ShopController.GoodsList.GetViewSettings(0);

			int records;
			if (Page != null && int.TryParse(Request["Records"], out records) && view.RecordsList.Contains(records))
				view.Records = records;
			_pageSize = view.Records;
			if (_tokenInfo != null && _tokenInfo.HasProperty("PageSize"))
				int.TryParse(_tokenInfo.GetPropertyValue("PageSize"), out _pageSize);
			// a standalone list (the variants of a goods) shows all its goods
			if (_pageSize <= 0 || _standalone) _pageSize = int.MaxValue;
			_layout = view.TextID;
			return _layout;
		}

		/// <summary>
		/// Template <paramref name="name"/>_<paramref name="layout"/>.htm, else <paramref name="name"/>.htm.
		/// </summary>
		public TemplateHelper getTemplate(string modulePath, string name, string layout)
		{
			if (!name.EndsWith(".htm", StringComparison.OrdinalIgnoreCase))
			{
				TemplateHelper byLayout = string.IsNullOrEmpty(layout) ? null
					: new TemplateHelper(Page, modulePath, name + "_" + layout + ".htm", unknownToken, null, unknownTemplateFieldValue);
				if (byLayout != null && byLayout.GetTemplateInfo() != null)
				{
					byLayout.FormatFieldValueHandler = ShopUtils.FormatFieldValue;
					return byLayout;
				}
				name = name + ".htm";
			}
			TemplateHelper helper = new TemplateHelper(Page, modulePath, name, unknownToken, null, unknownTemplateFieldValue);
			helper.FormatFieldValueHandler = ShopUtils.FormatFieldValue;
			return helper;
		}

		#endregion

		#region reading

		/// <summary>
		/// Reads the goods of the current page into <see cref="goodsList"/> and sets the counts.
		/// </summary>
		public void readData()
		{
			Condition condition = _condition;
			IList<QIObjectID> fullTextIDs = null;
			if (!_standalone)
			{
				condition = and(condition, new SqlEntityCondition("DisplayInLists", 1, ComparsionOperator.Equals));
				if (!string.IsNullOrEmpty(_groupICU) && !ShopController.GoodsGroups.IsRoot(_groupICU))
				{
					long groupIC;
					int groupU;
					PortalUtils.SplitICU(_groupICU, out groupIC, out groupU);
					bool subGroups = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("GoodsList", "ShowItemsFromSubGroups", "true"));
					condition = and(condition, ShopController.GoodsGroups.BuildGroupCondition(groupIC, groupU, subGroups) ?? new NonMatchingCondition());
				}
				if (_filterController != null)
					condition = and(condition, _filterController.FilterCondition);
				string fixedText;
				string filterName = _tokenInfo != null ? _tokenInfo.GetPropertyValue("FilterName") : Request["FilterName"];
				condition = and(condition, ShopController.GoodsList.GetFixedCondition(filterName ?? string.Empty, out fixedText));
				string text = string.IsNullOrEmpty(fixedText) ? _fullText : (string.IsNullOrEmpty(_fullText) ? fixedText : fixedText + " and " + _fullText);
				if (!string.IsNullOrEmpty(text))
					condition = ShopController.GoodsList.SetSearchCondition(condition, text, Request["FullTextAttrs"], out fullTextIDs);
			}
			if (condition == null) condition = new EmptyCondition();

			IEntityFactory factory = EntityHelper.GetEntityFactory<IGoods>();
			try
			{
				factory.Distinct = true;
				TotalCount = fullTextIDs != null ? fullTextIDs.Count : factory.GetEntitiesCount(condition);
				if (_pageSize <= 0) _pageSize = int.MaxValue;
				PageCount = TotalCount == 0 ? 0 : (int)((TotalCount + (long)_pageSize - 1) / _pageSize);
				CurrentPage = System.Math.Max(1, _page);

				IEnumerable<IGoods> read = null;
				if (CurrentPage <= System.Math.Max(PageCount, 1))
				{
					int size = _pageSize == int.MaxValue ? System.Math.Max(TotalCount, 1) : _pageSize;
					var qiPaging = factory as IQIPagingFactory<QIGoods>;
					if (fullTextIDs != null && qiPaging != null)
						read = qiPaging.GetEntitiesOnPage(fullTextIDs, condition, _sortBy, CurrentPage, size)?.Cast<IGoods>();
					else
						read = ((IPagingFactory)factory).GetEntitiesOnPage<IGoods>(condition, _sortBy, CurrentPage, size);
				}
				IGoods[] goods = read != null ? read.ToArray() : new IGoods[0];
				GoodsListRead?.Invoke(ref goods);
				if (goods != null && goods.Length > 0)
				{
					ShopController.Goods.FillGoodsPrices(PriceType.Sell, goods);
					ShopController.Goods.FillGoodsMainPictures(goods);
				}
				goodsList = goods ?? new IGoods[0];
			}
			finally
			{
				EntityHelper.DisposeEntityFactory(factory);
			}
		}

		private static Condition and(Condition condition, Condition other)
		{
			if (other == null || other is EmptyCondition) return condition;
			if (condition == null || condition is EmptyCondition) return other;
			return condition.And(other);
		}

		#endregion

		#region rendering

		/// <summary>
		/// Reads and binds the list at once (AJAX rendering of the list without the page's events).
		/// </summary>
		public void PrepareForAjaxRender()
		{
			InternalOnInit();
			initGoodsGroup();
			initFilterController();
			setSorting();
			createControl();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (!_created) createControl();
		}

		private void createControl()
		{
			if (_created) return;
			_created = true;
			if (_groupICU == null) initGoodsGroup();
			if (_filterController == null) initFilterController();
			setSorting();
			string layout = SetviewSettings();
			string modulePath = getModulePath();
			readData();

			_itemsHelper = getTemplate(modulePath, _itemsTemplate, layout);
			bool hasData = goodsList.Length > 0;
			if (!IgnoreHeaderFooter && (hasData || ProcessHeaderFooterWhenNoData))
			{
				Control header = prepareHelper(getTemplate(modulePath, _headerTemplate, layout)).Process();
				if (header != null) dataList.Parent.Controls.AddAt(dataList.Parent.Controls.IndexOf(dataList), header);
			}

			dataList.ItemDataBound += (sender, args) => dataList_ItemDataBound(sender, args, _itemsHelper);
			dataList.DataSource = goodsList;
			dataList.DataBind();

			if (!IgnoreHeaderFooter && (hasData || ProcessHeaderFooterWhenNoData))
			{
				Control footer = prepareHelper(getTemplate(modulePath, _footerTemplate, layout)).Process();
				if (footer != null) dataList.Parent.Controls.AddAt(dataList.Parent.Controls.IndexOf(dataList) + 1, footer);
			}
		}

		private TemplateHelper prepareHelper(TemplateHelper helper)
		{
			if (ParentEntity != null) helper.AddEntity("Parent", ParentEntity);
			IQIGoodsGroup group = string.IsNullOrEmpty(_groupICU) ? null : ShopController.GoodsGroups.GetGroup(_groupICU);
			if (group != null) helper.AddEntity("GoodsGroup", group);
			IBasket basket = ShopController.Basket.GetBasket();
			if (basket != null) helper.AddEntity("Basket", basket);
			return helper;
		}

		/// <summary>
		/// One row: hidden IC and U (the basket buttons find the goods by them), the goods, its basket
		/// item (a new one when the goods is not in the basket) and the row's template.
		/// </summary>
		public void dataList_ItemDataBound(object sender, RepeaterItemEventArgs e, TemplateHelper itemsHelper)
		{
			IQIGoods goods = e.Item.DataItem as IQIGoods;
			if (goods == null || itemsHelper == null) return;
			_itemEventArgs = e;
			_currentRecNo++;

			Label ic = new Label();
			ic.ID = "IC";
			ic.Visible = false;
			ic.Text = goods.IC.ToString();
			Label u = new Label();
			u.ID = "U";
			u.Visible = false;
			u.Text = goods.U.ToString();
			e.Item.Controls.Add(ic);
			e.Item.Controls.Add(u);

			IBasket basket = ShopController.Basket.GetBasket();
			IBasketItem item = basket != null ? basket.GetItemByGoods(goods) : null;
			if (item == null)
			{
				item = EntityHelper.CreateNewEntity<IBasketItem>();
				item["GoodsIC"] = goods.IC;
				item["GoodsU"] = goods.U;
			}
			itemsHelper.AddEntity("BasketItem", item);
			itemsHelper.AddEntity("Goods", goods);
			itemsHelper.DefaultEntity = goods;
			if (ParentEntity != null) itemsHelper.AddEntity("Parent", ParentEntity);

			if (PortalController.Entity.ActiveEntitiesManager != null)
				PortalController.Entity.ActiveEntitiesManager.Push<IGoods>(goods);
			try
			{
				Control row = itemsHelper.Process();
				if (row != null) e.Item.Controls.Add(row);
			}
			finally
			{
				if (PortalController.Entity.ActiveEntitiesManager != null)
					PortalController.Entity.ActiveEntitiesManager.Pop<IGoods>();
			}
		}

		private Control unknownToken(TokenInfo tokenInfo)
		{
			string token = tokenInfo.TokenName.ToLowerInvariant();
			switch (token)
			{
				case "recordcount":
				case "totalrecordcount":
					return countControl(tokenInfo, TotalCount);
				case "pagecount":
					return countControl(tokenInfo, PageCount);
				case "currentpage":
					return countControl(tokenInfo, CurrentPage);
				case "pagerecordnumber":
					return countControl(tokenInfo, _currentRecNo);
				case "section":
					return CommonTemplateTokenHandlers.ProcessSection(tokenInfo, _currentRecNo, goodsList != null ? goodsList.Length : 0);
				case "/section":
					return CommonTemplateTokenHandlers.ProcessSectionEnd(tokenInfo);
			}

			TemplateHelper th = TemplateHelper.GetInstanceFromToken(tokenInfo);
			if (th != null && !th.IsCurrentVisible) return null;

			if ("shoppingcart".Equals(token) && _itemEventArgs != null)
			{
				tokenInfo.Handled = true;
				if (PortalController.Settings.AjaxEnabled)
					return ShopUtils.ProcessShoppingCartControl(tokenInfo, _itemEventArgs, null);
				return ShopUtils.ProcessShoppingCartControl(tokenInfo, _itemEventArgs, (sender, args) => cartClick(sender as Control, tokenInfo));
			}

			Control c = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
			return tokenInfo.Handled ? c : null;
		}

		private static Control countControl(TokenInfo tokenInfo, int value)
		{
			tokenInfo.Handled = true;
			tokenInfo.Value = value;
			return new LiteralControl(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		private void unknownTemplateFieldValue(UnknownPropertyEventArgs args)
		{
			if (_itemEventArgs != null)
				ShopUtils.UnknownTemplateFieldValue(_itemEventArgs, args);
		}

		/// <summary>
		/// A row's basket button: the row's quantity goes into the basket, then the shop's
		/// goods-added action runs and the page is shown again.
		/// </summary>
		private void cartClick(Control sender, TokenInfo tokenInfo)
		{
			RepeaterItem item = TELVINIA.Web.Utils.FindParentControlByType<RepeaterItem>(sender) as RepeaterItem;
			if (item == null) return;
			if (ShopController.Basket.UpdateBasketFromGoodsRepeaterItem(item) != null)
				ShopUtils.HandleActionWhenGoodsAddedToBasket(tokenInfo);
			PortalController.Navigation.RedirectToCurrentUrl(Request);
		}

		#endregion

		#region ITokenAware Members

		public void SetToken(TokenInfo tokenInfo)
		{
			_tokenInfo = tokenInfo;
			if (tokenInfo != null && tokenInfo.HasProperty("SortBy"))
				_sortBy = tokenInfo.GetPropertyValue("SortBy");
		}

		#endregion
	}
}
