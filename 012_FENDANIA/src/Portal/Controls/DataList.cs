/*
 * Renders a templated list of entities in a Repeater, picking the data source from the entity
 * prefix: an order detail control for orders, top-level basket items for the basket, a post list
 * control for posts, or a filtered and sorted entity query for everything else. CreateControl
 * builds that query from the filter and sort properties and from token properties, fetches the
 * entities, and binds them, in pages of 100 when more than 100 match. dataItemBound runs the items
 * template for each row, and unknownToken resolves list-level tokens such as record counts.
 * SetToken has to run before CreateControl for token options and a function module override to
 * take effect; the current function module is switched while the list is built and restored
 * afterwards. For random sorting, the shown order is written to a hidden field at pre-render and
 * read back on postback, so the same rows come back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal.Controls
{
	/// <summary>
	/// Creation can be driven by a parent through CreateControl or happen lazily in Load or Render;
	/// the IsCreated flag keeps the list from being built twice once a build has finished.
	/// </summary>
	public class DataList : QIUserControl, TELVINIA.Web.Controls.IDataListControl, TELVINIA.Web.Controls.IStandaloneControl, ITokenAware
	{
		/// <summary>
		/// Raw prefix as assigned; the prefix branches in CreateControl test this field, while
		/// lookups go through EntityPrefix, which maps Basket to BasketItem.
		/// </summary>
		private string _entityPrefix;
		private int _itemsCount;
		private string _headerTemplate;
		private string _itemsTemplate;
		private string _footerTemplate;
		private string _filterAttribute;
		private bool _filterAttributeIsLiteral;
		private string _filterValue;
		private string _filterOperator;
		private string _filterName;
		private string _sortBy;
		private bool _created;
		private bool _filterByGroup;
		/// <summary>
		/// Value of the RecordCount token: the total match count when paging, otherwise the number
		/// of fetched entities.
		/// </summary>
		private int _entitiesCount = 0;
		/// <summary>
		/// Incremented once per visible bound item and not reset between pages, so with paging it
		/// keeps counting across pages; feeds the section and PageRecordNumber tokens.
		/// </summary>
		private int _currentRecNo = 0;
		private object[] _entities = null;
		/// <summary>
		/// The value -2 marks "no module chosen"; getModulePath and SetToken compare against it.
		/// </summary>
		private FunctionModule _currentFM = (FunctionModule) (-2);
		/// <summary>
		/// True only when the token carries an explicit FunctionModule property; CreateControl then
		/// applies _currentFM instead of the per-prefix default module.
		/// </summary>
		private bool _fmSet = false;
		private bool _doPaging = false;
		/// <summary>
		/// -1 means not counted yet; the TotalRecordCount token counts lazily when it is still -1.
		/// </summary>
		private int _totalRecCount = -1;
		/// <summary>
		/// One query description for the control's lifetime; CreateControl adds Top, order, columns
		/// and Where to it step by step.
		/// </summary>
		private readonly EntitySelectQueryArgs _selectQueryArgs = new FENDANIA.Portal.Data.EntitySelectQueryArgs();
		/// <summary>
		/// Used by counting instead of the select Where when set; only the goods branch sets it.
		/// </summary>
		private Condition _countCondition = null;
		private bool _isRandom = false;
		/// <summary>
		/// Collects "ItemIndex=IC_U;" pairs while binding; written to the hidden random-order field
		/// at pre-render.
		/// </summary>
		private StringBuilder _randomSB = new StringBuilder();
		/// <summary>
		/// Filled by the full-text search step; when non-null, entities are fetched by this ID list
		/// instead of by a plain query.
		/// </summary>
		private IList<QIObjectID> _fullTextIDList = null;

		private TokenInfo _tokenInfo;
		protected Repeater dataList;
		protected DynamicControlsPlaceholder dcp;
		private TemplateHelper _headerHelper;
		private TemplateHelper _itemsHelper;
		private TemplateHelper _footerHelper;
		private IEntityFactory _entityFactory;

		protected System.Web.UI.Control dataListHeader;
		protected System.Web.UI.Control dataListFooter;
		private EntityDefinition _entityDef;
		protected System.Web.UI.WebControls.Panel dataListPanel;		

		public DataList()
		{
			// Captures the module current at construction; SetToken may replace it later.
			_currentFM = PortalController.Functions.GetCurrentFunctionModule();
		}

		public string EntityPrefix
		{
			get
			{
				// Maps "Basket" (any case) to "BasketItem", so the entity definition lookup and
				// the template entity name use the basket item type.
				if ("Basket".Equals(_entityPrefix, StringComparison.InvariantCultureIgnoreCase))
					return "BasketItem";
				else
					return _entityPrefix;
			}
			set { _entityPrefix = value; }
		}

		public int ItemsCount
		{
			get { return _itemsCount; }
			set { _itemsCount = value; }
		}

		public string HeaderTemplate
		{
			get { return _headerTemplate; }
			set { _headerTemplate = value; }
		}

		public string ItemsTemplate
		{
			get { return _itemsTemplate; }
			set { _itemsTemplate = value; }
		}

		public string FooterTemplate
		{
			get { return _footerTemplate; }
			set { _footerTemplate = value; }
		}

		public string FilterAttribute
		{
			get { return _filterAttribute; }
			set { _filterAttribute = value; }
		}

		public bool FilterAttributeIsLiteral
		{
			get { return _filterAttributeIsLiteral; }
			set { _filterAttributeIsLiteral = value; }
		}

		public string FilterValue
		{
			get { return _filterValue; }
			set
			{
				// The first stored value is kept as given; later assignments translate wildcards.
				// Underscores are escaped before "?" becomes "_", so "a_b*c?" turns into
				// "a[_]b%c_" and the new underscore stays a wildcard.
				if (string.IsNullOrEmpty(_filterValue))
					_filterValue = value;
				else
					_filterValue = value.Replace("_", "[_]").Replace('*', '%').Replace('?', '_');
			}
		}

		public string FilterOperator
		{
			get { return _filterOperator; }
			set { _filterOperator = value; }
		}

		public string FilterName
		{
			get { return _filterName; }
			set { _filterName = value; }
		}


		public string SortBy
		{
			get { return _sortBy; }
			set { _sortBy = value; }
		}

		public bool FilterByGroup
		{
			get { return _filterByGroup; }
			set { _filterByGroup = value; }
		}

		public override string getModulePath()
		{
			// Templates resolve files from the chosen module's directory, falling back to the base
			// path when no module is chosen.
			if (_currentFM != (FunctionModule) (-2))
			{
				return PortalController.Settings.GetModuleDirectory(_currentFM);
			}
			else
				return base.getModulePath();
		}


		#region Custom Templates

		/// <summary>
		/// Lazily built and reused; null when no header template is set, which also skips header
		/// output.
		/// </summary>
		protected TemplateHelper headerHelper
		{
			get
			{
				if (string.IsNullOrEmpty(this.HeaderTemplate))
					return null;
				else
				{
					if (_headerHelper == null)
					{
						_headerHelper = new TemplateHelper(this.Page, getModulePath(), this.HeaderTemplate,
							new ProcessTokenDelegate(unknownToken), null,
							new UnknownTemplateFieldValueDelegate(unknownTemplateFieldValue));
						_headerHelper.FormatFieldValueHandler = formatGoodsFieldValue;
					}
					return _headerHelper;
				}
			}
		}

		protected TemplateHelper footerHelper
		{
			get
			{
				if (string.IsNullOrEmpty(this.FooterTemplate))
					return null;
				else
				{
					if (_footerHelper == null)
					{
						_footerHelper = new TemplateHelper(this.Page, getModulePath(), this.FooterTemplate,
							new ProcessTokenDelegate(unknownToken), null,
							new UnknownTemplateFieldValueDelegate(unknownTemplateFieldValue));
						_footerHelper.FormatFieldValueHandler = formatGoodsFieldValue;
					}
					return _footerHelper;
				}
			}
		}

		/// <summary>
		/// Built once, but every access re-registers the current User and Basket entities, so
		/// templates always see their current state.
		/// </summary>
		protected TemplateHelper itemsHelper
		{
			get
			{
				if (_itemsHelper == null)
				{
					_itemsHelper = new TemplateHelper(this.Page, getModulePath(), this.ItemsTemplate,
						new ProcessTokenDelegate(unknownToken), null,
						new UnknownTemplateFieldValueDelegate(unknownTemplateFieldValue));
					_itemsHelper.FormatFieldValueHandler = formatGoodsFieldValue;
				}
				IUser user = PortalController.GetUser();
				if (user != null)
					_itemsHelper.AddEntity("User", user);

				FENDANIA.Shop.IBasket basket = FENDANIA.Shop.ShopController.Basket.GetBasket();
				if (basket != null)
					_itemsHelper.AddEntity("Basket", basket);


				return _itemsHelper;
			}
		}

		#endregion

		public bool IsCreated
		{
			get { return _created; }
		}


		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.startWatcher();

			// Creates the repeater when markup did not supply one, placing it inside the panel
			// when present.
			if (dataList == null)
			{
				dataList = new Repeater();
				if (dataListPanel != null)
					dataListPanel.Controls.Add(dataList);
				else
					this.Controls.Add(dataList);
			}

			// Random mode is fixed here, so SortBy must be set before Init.
			_isRandom = "random".Equals(this.SortBy, StringComparison.InvariantCultureIgnoreCase);
			this.stopWatcher();
		}

		/// <summary>
		/// Parallel tables: the position of the lower-cased operator text selects the comparison,
		/// e.g. "lte" sits at index 7 and maps to LessThanOrEquals. Both arrays hold 16 entries and
		/// must stay in step.
		/// </summary>
		private readonly string[] _stringOps = new string[] { "=", "eq", "<", "lt", ">", "gt", "<=", "lte", ">=", "gte", "<>", "!=", "ne", "like", "is null", "not like" };
		private readonly ComparsionOperator[] _compOps = new ComparsionOperator[] { ComparsionOperator.Equals, ComparsionOperator.Equals, ComparsionOperator.LessThan, ComparsionOperator.LessThan, ComparsionOperator.GreaterThan, ComparsionOperator.GreaterThan, ComparsionOperator.LessThanOrEquals, ComparsionOperator.LessThanOrEquals, ComparsionOperator.GreaterThanOrEquals, ComparsionOperator.GreaterThanOrEquals, ComparsionOperator.NotEquals, ComparsionOperator.NotEquals, ComparsionOperator.NotEquals, ComparsionOperator.Like, ComparsionOperator.IsNull, ComparsionOperator.NotLike };


		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.startWatcher();

			var sw = System.Diagnostics.Stopwatch.StartNew();

			// On a random-sorted postback the posted order is restored first; _entities is then
			// non-null, so CreateControl skips the query and binds the same rows, and cart click
			// handlers can find their row.
			if ((dcp == null) && (_isRandom) && (Page.IsPostBack))
			{
				handleRandomSorting();
				CreateControl();
			}

			if ((dcp == null) || (!Page.IsPostBack))
			{
				if (!this.IsCreated)
					CreateControl();
			}
			else
				if (_isRandom)
					dataList = ((System.Web.UI.Control) this.dcp).Controls[0] as Repeater;

			this.stopWatcher();

			// Load timing is added to the page as a debug comment, tagged with the token text.
			string html = string.Format("<!-- DataList ({0}) OnLoad Total: {1}ms --> ", (this._tokenInfo != null ? this._tokenInfo.ToString() : ""), sw.ElapsedMilliseconds.ToString());
			PortalController.WebPage.AddPageDebugInfo(html);
		}

		/// <summary>
		/// Handle OnPreRender event
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			this.startWatcher();

			// Only random lists that bound at least one item emit state.
			if ((_isRandom) && (_randomSB.Length > 0))
			{
				string text = this.SortBy.ToString();
				// When SortBy begins with "-1", the entities are logged as a semicolon list
				// instead of writing the field.
				if (text.StartsWith("-1"))
				{
					if (_entities != null)
					{
						string s = "";
						for (int i = 0; i < _entities.Length; i++)
						{
							object item = _entities[i];

							s += item.ToString() + ";";
						}
						PortalController.Logging.LogItem(LogItemTypes.Application,
							"DataList", null,
							string.Format("Invalid DataList ({0}) data : {1}", this._tokenInfo, s), null);
					}
				}
				else
					this.Controls.Add(new LiteralControl(
						string.Format("<input type=\"hidden\" name=\"rnd_{0}\" id=\"rnd_{0}\" value=\"{1}\" />", ClientID, _randomSB))
						);
			}

			this.stopWatcher();
		}


		public override void RenderControl(HtmlTextWriter writer)
		{
			// Ensures the list exists even when rendering happens without a prior Load, such as a
			// manual RenderControl call.
			if (!this.IsCreated)
				CreateControl();
			base.RenderControl(writer);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (!this.IsCreated)
				CreateControl();
			base.Render(writer);
		}

		/// <summary>
		/// Will cause divergence of displayed entities -> must do actual sorting
		/// </summary>
		private void handleRandomSorting()
		{
			int i;
			// Expects the pre-render format, e.g. "0=5_1;1=7_2;" yields IDs "5_1" and "7_2" in
			// display order.
			string s = this.Request.Form["rnd_" + this.ClientID];
			if (string.IsNullOrEmpty(s))
				return;

			Condition con = null;
			var l = new List<string>();
			string[] arr = s.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			for (int j = 0; j < arr.Length; j++)
			{
				string item = arr[j];
				//1=1040_2;
				i = item.IndexOf('=');
				// Entries without "=" are ignored.
				if (i == -1)
					continue;
				string id = item.Substring(i + 1);
				l.Add(id);
				
				long ic;
				int u;
				PortalUtils.SplitICU(id, out ic, out u);

				// Accumulates one condition covering every posted IC/U pair so all rows load in a
				// single query.
				con = PortalUtils.AddICUCondition(con, ic, u);
			}

			// Nothing usable was posted; _entities stays null and CreateControl runs the normal
			// query.
			if (con == null)
				return;

			_entityDef = PortalController.Entity.GetEntityDefinition(this.EntityPrefix);
			if (_entityDef == null)
			{
				this.Controls.Add(new LiteralControl(string.Format("Entity definition for {0} not found.", EntityPrefix)));
				return;
			}

			IEntityFactory entityFactory = EntityHelper.GetEntityFactory(_entityDef.EntityType);
			var entities = entityFactory.GetEntities(con, null, int.MaxValue);
			if (entities != null)
			{
				// Sized to the posted count; IDs with no matching entity leave null slots at the
				// end because i only advances on a match.
				_entities = new object[l.Count];

				i = 0;
				// Walks the posted IDs in order, so the array follows the earlier display order
				// rather than the query order.
				for (var j = 0; j < l.Count; j++)
				{
					string s1 = l[j];
					foreach (IQIObjectBase entity in entities)
					{
						string id = string.Format("{0}_{1}", entity.IC, entity.U);
						if (s1.Equals(id))
						{
							_entities[i] = entity;
							i++;
							break;
						}
					}
				}
			}
		}

		public void CreateControl()
		{
			//can't create standard way due to there is a logic of PostBack 
			//for the list displaying with xDataSource.Xml and dynamic filters.
			if (TELVINIA.Web.Utils.IsCrawlByBot())
				System.Threading.Thread.Sleep(500);

			string order = null;
			bool isGoodsList = false;

			IQIUser user = PortalController.GetUser() as IQIUser;
			// Without a user nothing is built, yet the list counts as created so later hooks do
			// not retry.
			if (user == null)
			{
				_created = true;
				return;
			}
			
			if (dataList == null)
			{
				dataList = new Repeater();
				if (dataListPanel != null)
					dataListPanel.Controls.Add(dataList);
				else
					this.Controls.Add(dataList);
			}

			TemplateHelper th = null;
			// Template helper of the enclosing token, used to reuse Order or Basket entities
			// already known to the surrounding template.
			if (_tokenInfo != null)
				th = TemplateHelper.GetInstanceFromToken(_tokenInfo);

			_entityDef = PortalController.Entity.GetEntityDefinition(this.EntityPrefix);
			if (_entityDef == null)
			{
				this.Controls.Add(new LiteralControl(string.Format("Entity definition for {0} not found.", EntityPrefix)));
				return;
			}

			// Saved here and restored in the finally block, whatever branch or exception occurs.
			var currentFM = PortalController.Functions.GetCurrentFunctionModule();

			_entityFactory = EntityHelper.GetEntityFactory(_entityDef.EntityType);

			try
			{
				// An explicit token module applies to every branch; the per-prefix defaults below
				// apply only without it.
				if (_fmSet)
					PortalController.Functions.SetCurrentFunctionModule((FunctionModule)_currentFM);

				// Orders are delegated to an order detail control; preloaded entities bypass this
				// branch.
				if (("OrderItem".Equals(this._entityPrefix, StringComparison.OrdinalIgnoreCase) ||
				     "Order".Equals(this._entityPrefix, StringComparison.OrdinalIgnoreCase))
				    && (_entities == null)
				   )
				{
					if (!_fmSet)
						PortalController.Functions.SetCurrentFunctionModule(FunctionModule.Shop);
					FENDANIA.Shop.IQIOrder order1 = null;
					if (th != null)
						order1 = th.GetEntity("Order") as FENDANIA.Shop.IQIOrder;
					if (order1 == null)
					{
						if (_tokenInfo != null)
						{
							// OrderID wins over OrderIC; with OrderIC, OrderU must also be present
							// and numeric or the parse throws.
							if (_tokenInfo.HasProperty("OrderID"))
								order1 = EntityHelper.GetEntityById<FENDANIA.Shop.IOrder>(_tokenInfo.GetPropertyValue("OrderID")) as FENDANIA.Shop.IQIOrder;
							else if (_tokenInfo.HasProperty("OrderIC"))
								order1 = PortalController.Entity.GetEntityByICU<FENDANIA.Shop.IOrder>(
									long.Parse(_tokenInfo.GetPropertyValue("OrderIC")), 
									int.Parse(_tokenInfo.GetPropertyValue("OrderU"))) as FENDANIA.Shop.IQIOrder;
						}
					}

					if (order1 != null)
					{
						// The repeater is hidden and the resolved order detail type is created
						// with (true, order, header, items, footer) as constructor arguments.
						dataList.Visible = false;
						ITypeResolver itr = PortalController.GetService<ITypeResolver>();
						if (itr == null)
							itr = TypeResolver.CommonTypeResolver;

						object od = Activator.CreateInstance(itr.GetType("FENDANIA.Shop.Controls.OrderDetail"),
						                                     new object[]
						                                     {true, order1, this.HeaderTemplate, this.ItemsTemplate, this.FooterTemplate});
						if (od is System.Web.UI.Control)
						{
							System.Web.UI.Control od1 = od as System.Web.UI.Control;
							object o;
							// With System.ImmediateEval set to "1", the detail control builds its
							// content now instead of lazily.
							if ((th != null) 
								&& (th.UserValues.TryGetValue("System.ImmediateEval", out o))
								&& ("1".Equals(o)))
							{
								if (od1 is TELVINIA.Web.Controls.IStandaloneControl)
									(od1 as TELVINIA.Web.Controls.IStandaloneControl).CreateControl();
							}
							if (dataListPanel != null)
								dataListPanel.Controls.Add(od1);
							else
								this.Controls.Add(od1);
						}
					}
				}
				else
				if ("Basket".Equals(_entityPrefix)
				       && (_entities == null)
				   )
				{
					if (!_fmSet)
						PortalController.Functions.SetCurrentFunctionModule(FunctionModule.Shop);

					FENDANIA.Shop.IQIBasket basket = null;
					if (th != null)
						basket = th.GetEntity("Basket") as FENDANIA.Shop.IQIBasket;
					if (basket == null)
						basket = FENDANIA.Shop.ShopController.Basket.GetBasket() as FENDANIA.Shop.IQIBasket;

					if (basket != null)
					{
						// Keeps only top-level items that have goods; items with a
						// ParentInternalID are left out. A null Items list leaves _entities null
						// and nothing renders.
						this._entities = basket.Items?.Where(x => x.ParentInternalID == null && x.Goods != null).ToArray();
					}
				}
				else
				if (_entities == null)
				{
					// Zero or int.MaxValue means no limit, which also lets the count-and-page step
					// below run.
					if ((_itemsCount > 0) && (_itemsCount < int.MaxValue))
						_selectQueryArgs.Top = this._itemsCount;

					if (!string.IsNullOrEmpty(_sortBy))
					{
						if ("random".Equals(_sortBy, StringComparison.InvariantCultureIgnoreCase))
						{
							// Random order selects all columns and sorts by NEWID() so the
							// database shuffles rows.
							_selectQueryArgs.AddColumn(new SelectColumn("*"));
							_selectQueryArgs.AddOrderBy(new EntityLiteralSelectColumn("NEWID()"));
						}
						else
						{
							_selectQueryArgs.AddOrderBy(_sortBy);
						}
					}

					if (!string.IsNullOrEmpty(this.FilterAttribute))
					{
						string op = this.FilterOperator;

						if (string.IsNullOrEmpty(op))
							op = "=";

						// An empty operator means "="; text not in the table throws.
						var i = Array.IndexOf(_stringOps, op.ToLowerInvariant());
						if (i == -1)
							throw new Exception(string.Format("FilterOperator \"{0}\" is not valid.", op));

						var compOp = _compOps[i];
						// The literal value "null" turns = into IsNull and != into IsNotNull; e.g.
						// "ne" with "null" gives IsNotNull. Any other operator with "null" throws.
						if ("null".Equals(FilterValue))
						{
							if (compOp == ComparsionOperator.Equals)
								compOp = ComparsionOperator.IsNull;
							else if (compOp == ComparsionOperator.NotEquals)
								compOp = ComparsionOperator.IsNotNull;
							else
								throw new Exception("NULL value supports only \"equals\" or \"not equal\".");
						}

						SelectColumn col;
						// A literal attribute is used as column text verbatim; otherwise the
						// entity property is mapped to the factory's column.
						if (FilterAttributeIsLiteral)
							col = new LiteralSelectColumn(this.FilterAttribute);
						else
							col = new EntitySelectColumn(_entityFactory.MapEntityToFactoryProperty(this.FilterAttribute));
						// Null tests need no value; other operators add a filter only when
						// FilterValue is non-empty.
						if ((compOp == ComparsionOperator.IsNull) || (compOp == ComparsionOperator.IsNotNull))
						{
							_selectQueryArgs.Where = new SqlEntityCondition(col, null,
								compOp
								);
						}
						else if (!string.IsNullOrEmpty(FilterValue))
						{
							_selectQueryArgs.Where = new SqlEntityCondition(col, FilterValue,
								compOp
								);
						}
					}

					// The named global condition is ANDed in unless the token sets
					// IgnoreGlobalFilter; its text output, when present, becomes a search
					// condition and may fill _fullTextIDList.
					if ((_tokenInfo == null) || 
					    (!Tools.StringToBool(
							this._tokenInfo.GetPropertyValue("IgnoreGlobalFilter")))
						)
					{
						string txt;
						var globalCond = FENDANIA.Shop.ShopController.GoodsList.GetFixedCondition(this.FilterName ?? string.Empty, out txt);
						if (globalCond != null)
						{
							if (_selectQueryArgs.Where == null)
								_selectQueryArgs.Where = globalCond;
							else
								_selectQueryArgs.Where = _selectQueryArgs.Where.And(globalCond);
						}

						if (!string.IsNullOrEmpty(txt))
						{
							_selectQueryArgs.Where = FENDANIA.Shop.ShopController.GoodsList.SetSearchCondition(_selectQueryArgs.Where, txt, Request["FullTextAttrs"], out _fullTextIDList);
						}
					}

					// Group filtering is enabled by the property or by the FilterByGoodsGroup
					// token flag.
					if ((_filterByGroup)
					    || ((_tokenInfo != null)
					        && (Tools.StringToBool(this._tokenInfo.GetPropertyValue("FilterByGoodsGroup")))
					       )
						)
					{
						// Applies only to goods types or to entities whose fresh instance has both
						// GoodsIC and GoodsU properties.
						var accept = typeof (FENDANIA.Shop.IGoods).IsAssignableFrom(_entityDef.EntityType);
						if (!accept)
						{
							var pom = _entityFactory.CreateNewEntity() as IEntity;
							if (pom != null)
								accept = pom.HasProperty("GoodsIC") && pom.HasProperty("GoodsU");
						}
						if (accept)
						{
							var condition = getGroupCondition();
							if (condition != null)
							{
								// An EmptyCondition counts as no condition and is replaced instead
								// of combined.
								if ((_selectQueryArgs.Where == null) || (_selectQueryArgs.Where is EmptyCondition))
									_selectQueryArgs.Where = condition;
								else
									_selectQueryArgs.Where = _selectQueryArgs.Where.And(condition);
							}
						}
					}

					if ("Post".Equals(_entityPrefix, StringComparison.InvariantCultureIgnoreCase))
					{
						// Posts need the PostList right; without it the list counts as created and
						// shows nothing.
						if (!PortalController.Security.IsAccessible("PostList"))
						{
							_created = true;
							return;
						}

						if (!_fmSet)
							PortalController.Functions.SetCurrentFunctionModule(FunctionModule.Publish);
						// Posts are delegated to the PostList control, loaded through a new
						// UserControl and fed this list's templates, filters, paging and sort.
						var pl = ((new UserControl())).LoadControl(PortalController.Settings.GetControlsDirectory(FunctionModule.Publish) + "PostList.ascx") as FENDANIA.Publish.Controls.IPostList;
						if (pl != null)
						{
							pl.Standalone = true;

							pl.PageSize = this._itemsCount;

							if (_isRandom)
								pl.SortBy = "# NEWID() #";
							else
								pl.SortBy = this._sortBy;

							pl.HeaderTemplate = this.HeaderTemplate;
							pl.ItemsTemplate = this.ItemsTemplate;
							pl.FooterTemplate = this.FooterTemplate;

							pl.FilterAttribute = this.FilterAttribute;
							pl.FilterOperator = this.FilterOperator;
							pl.FilterValue = this.FilterValue;
							if (this._tokenInfo != null)
							{
								// GroupIC/GroupU take precedence over PostGroupIC/PostGroupU; both
								// need numeric pairs.
								if (this._tokenInfo.HasProperty("GroupIC"))
								{
									pl.GroupIC = long.Parse(this._tokenInfo.GetPropertyValue("GroupIC"));
									pl.GroupU = int.Parse(this._tokenInfo.GetPropertyValue("GroupU"));
								}
								else
								if (this._tokenInfo.HasProperty("PostGroupIC"))
								{
									pl.GroupIC = long.Parse(this._tokenInfo.GetPropertyValue("PostGroupIC"));
									pl.GroupU = int.Parse(this._tokenInfo.GetPropertyValue("PostGroupU"));
								}
							}

							if (dataListPanel != null)
								dataListPanel.Controls.Add(pl as System.Web.UI.Control);
							else
								this.Controls.Add(pl as System.Web.UI.Control);

							_created = true;
							return;
						}
						else
						{
							//Standalone Posts not supported
							var cond = _selectQueryArgs.Where;

							var f = _entityFactory as FENDANIA.Publish.IQIPublishPostSQLFactory;
							if (f != null)
							{
								cond = f.SetAllConditions(cond, true);
								_selectQueryArgs.Where = cond;
							}
						}
					}
					else
					if ("Ticket".Equals(_entityPrefix, StringComparison.InvariantCultureIgnoreCase))
					{
						if (!_fmSet)
							PortalController.Functions.SetCurrentFunctionModule(FunctionModule.TicketEventLog);

						var cond = _selectQueryArgs.Where;

						// Anonymous users see nothing without the PublicTicket right, and only
						// public tickets with it.
						if (user.IsAnonymous)
						{
							if (!PortalController.Security.HasAccessRights("PublicTicket"))
								cond = new NonMatchingCondition();
							else
							{
								var cond2 = new SqlEntityCondition("IsPublic", 1, ComparsionOperator.Equals);
								cond = (cond == null) ? cond2 : cond.And(cond2);
							}
						}
						else
						{
							// Logged-in users start from their own tickets; organization,
							// recipient and child-organization conditions follow, and public
							// tickets are ORed in last, each combined in call order.
							cond = PortalUtils.AddICUCondition(cond, "LoginIC", "LoginU", user.IC, user.U);

							if (PortalController.Security.HasAccessRights("OrganizationTicket") && (user.OrganizationIC > 0))
							{
								var cond2 = PortalUtils.AddICUCondition(null, "OrganizationIC", "OrganizationU", user.OrganizationIC, user.OrganizationU);

								if (user.NextOrganizationIC != 0)
								{
									var cond3 = PortalUtils.AddICUCondition(null, "RecipientIC", "RecipientU", user.NextOrganizationIC, user.NextOrganizationU, LogicalOperator.Or);
									cond2 = cond2.And(cond3);
								}

								if (PortalController.Security.HasAccessRights("ChildOrganizationTicket"))
								{
									Condition cond3 = null;
									// With a next organization set, the child part repeats the
									// organization match; otherwise a subquery matches tickets of
									// direct child organizations.
									if (user.NextOrganizationIC != 0)
									{
										cond3 = PortalUtils.AddICUCondition(null, "OrganizationIC", "OrganizationU", user.OrganizationIC, user.OrganizationU);
									}
									else
									{
										//in case of IQUser, we must add sub-organizations filter as well
										string orgFil =
											string.Format(
												"EXISTS (SELECT * FROM qi_Organizations org WHERE org.IC = /*TABLEORALIAS*/OrganizationIC AND org.U = /*TABLEORALIAS*/OrganizationU AND org.ParentOrganizationIC = {0} AND org.ParentOrganizationU = {1}) /*WHERE2*/",
												user.Organization.IC,
												user.Organization.U);

										cond3 = new LiteralCondition(orgFil);
									}
									cond2 = cond2.Or(cond3);
								}

								cond = (cond == null) ? cond2 : cond.And(cond2);
							}

							if (PortalController.Security.HasAccessRights("PublicTicket"))
							{
								var cond2 = new SqlEntityCondition("IsPublic", 1, ComparsionOperator.Equals);
								cond = (cond == null) ? cond2 : cond.Or(cond2);
							}
						}

						this._selectQueryArgs.Where = cond;
					}
					else
					if ("Goods".Equals(_entityPrefix, StringComparison.InvariantCultureIgnoreCase))
					{
						isGoodsList = true;

						if (!_fmSet)
							PortalController.Functions.SetCurrentFunctionModule(FunctionModule.Shop);

						// A NonMatchingCondition already yields no rows, so the goods visibility
						// rules are skipped.
						if (!(this._selectQueryArgs.Where is NonMatchingCondition))
						{
							//exclude variants, "Display In Lists" property
							var condition = this._selectQueryArgs.Where;
							var cond3 = new SqlEntityCondition("DisplayInLists", 1, ComparsionOperator.Equals);

							if (condition == null)
								condition = cond3;
							else
								condition = condition.And(cond3);

							LiteralCondition condDispInLists = null;
							// With IncludeVariants, variants hidden from lists are added back when
							// they have a representative.
							if (Tools.StringToBool(this._tokenInfo.GetPropertyValue("IncludeVariants", true)))
							{
								//include "representative" variants
								var cond2 = new SqlEntityCondition("GoodsType", 0, ComparsionOperator.Equals).And("DisplayInLists", 0, ComparsionOperator.Equals).And("RepresentativeIC", 0, ComparsionOperator.NotEquals);
								// An empty literal is inserted first; the count condition is
								// cloned before the literal gets its text, which refers to the
								// gRepre alias.
								condDispInLists = new LiteralCondition();
								cond2 = cond2.And(condDispInLists);
								condition = condition.Or(cond2);
							}
							if (this._tokenInfo.HasProperty("IncludeRepresentative") && !Tools.StringToBool(this._tokenInfo.GetPropertyValue("IncludeRepresentative", true)))
							{
								//exclude "representative" variants
								condition = condition.AndNot("GoodsType", (int)FENDANIA.Shop.GoodsTypes.Representative, ComparsionOperator.Equals);
							}
							_countCondition = condition.Clone();
							if (condDispInLists != null)
							{
								condDispInLists.Set(" (gRepre.DisplayInLists = 1)");
							}
							this._selectQueryArgs.Where = condition;
						}
					}

					//do not count records if TOP is set
					if (this._selectQueryArgs.Top <= 0)
					{
						_totalRecCount = this._entityFactory.GetEntitiesCount(_countCondition ?? this._selectQueryArgs.Where);
						if (_totalRecCount > 100)
						{
							_doPaging = true;
							_selectQueryArgs.Top = 100;
							//truncate table-alias/prefix for order by in qtext function
							order = getOrderByString();
						}
					}

					// Both the factory and the query are set to distinct.
					_entityFactory.Distinct = true;
					this._selectQueryArgs.Distinct = true;

					if (_fullTextIDList != null)
					{
						// If the factory lacks the ID-list interface, _entities stays null and
						// nothing renders.
						IQIEntityFactory factory = _entityFactory as IQIEntityFactory;
						if (factory != null)
						{
							if (string.IsNullOrEmpty(order))
								order = getOrderByString();
							_entities = factory.GetEntitiesByICUList(_fullTextIDList, _selectQueryArgs.Where, order, _selectQueryArgs.Top);
						}
					}
					else
						_entities = this._entityFactory.GetEntities(this._selectQueryArgs)
							?.ToArray();
				}

				if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(_entities))
				{
					var pf = _entityFactory as IPagingFactory;
					int pageNo = 1;

					if (_doPaging)
						_entitiesCount = _totalRecCount;
					else
						_entitiesCount = _entities.Length;

					if (headerHelper != null)
					{
						var sec = headerHelper.Process();
						if (sec != null)
						{
							// The header section goes just before the repeater in its parent, the
							// footer just after it.
							this.dataList.Parent.Controls.AddAt(this.dataList.Parent.Controls.IndexOf(this.dataList), sec);
						}
					}

					// Each page is bound into its own nested repeater; the loop ends without
					// paging, when the client disconnects, or when a page fetch returns null.
					do
					{
						if (isGoodsList)
						{
							// Copies into a goods array when the array is not already one, so
							// prices and main pictures can be filled in bulk.
							var tmp = _entities as FENDANIA.Shop.IGoods[];
							if (tmp == null)
							{
								tmp = new FENDANIA.Shop.IGoods[_entities.Length];
								Array.Copy(_entities, tmp, _entities.Length);
							}
							FENDANIA.Shop.ShopController.Goods.FillGoodsPrices(FENDANIA.Shop.PriceType.Sell, tmp);
							FENDANIA.Shop.ShopController.Goods.FillGoodsMainPictures(tmp);
						}

						//fill cache
						PortalController.Entity.CacheEntities(_entities.OfType<IEntity>());

						Repeater dl = new Repeater();
						dataList.Controls.Add(dl);
						dl.ItemDataBound += new RepeaterItemEventHandler(dataItemBound);
						dl.DataSource = _entities;
						dl.DataBind();

						PortalController.Entity.RemoveCachedEntities(_entities.OfType<IEntity>());

						if (_doPaging)
						{
							if (!TELVINIA.Web.Utils.IsClientConnected())
								break;
							else
							{
								_entities = null;

								pageNo++;
								if (_fullTextIDList != null)
								{
									var pf2 = pf as IQIPagingFactory<FENDANIA.Shop.QIGoods>;
									if (pf2 != null)
										_entities = pf2.GetEntitiesOnPage(_fullTextIDList, _selectQueryArgs.Where, order, pageNo, 100)?.ToArray();
								}
								else
									_entities = pf.GetEntitiesOnPage<object>(_selectQueryArgs.Where, order, pageNo, 100)?.ToArray();

								if (_entities == null)
									break;

								// Every even page that came back full sleeps 32 ms, or 500 ms for
								// crawlers.
								if ((pageNo%2 == 0) && (_entities.Length == 100))
								{
									System.Threading.Thread.Sleep(TELVINIA.Web.Utils.IsCrawlByBot() ? 500 : 32);
								}
							}
						}
						else
						{
							break;
						}

					} while (true);

					if (footerHelper != null)
					{
						var sec = footerHelper.Process();
						if (sec != null)
						{
							this.dataList.Parent.Controls.AddAt(this.dataList.Parent.Controls.IndexOf(this.dataList) + 1, sec);
						}
					}
				}

				TELVINIA.Utils.Web.IInstanceTicket verifyTicket = PortalController.GetTicket();
				if (verifyTicket != null)
				{
					// A basket modal left in the ticket is added to the main page at its PreRender
					// and removed from the ticket, so it appears once; its opening script is
					// registered only once per page.
					var modalDialog = verifyTicket.Items["System.BasketModal"] as System.Web.UI.Control;
					if (modalDialog != null)
					{
						if (Main.Instance != null)
						{
							Main.Instance.PreRender += (sender, args) => Main.Instance.Controls.Add(modalDialog);
						}
						verifyTicket.Items.Remove("System.BasketModal");
						if (!PortalController.WebPage.IsDocReadyScriptRegistered("BasketModalDialog"))
						{
							string modalId = "basketModal";
							PortalController.WebPage.RegisterDocReadyScript("BasketModalDialog", string.Format("$('#{0}').modal();\n", modalId));
						}
					}
				}

				_created = true;
			}
			catch (Exception ex)
			{
				// A ThreadAbortException anywhere in the inner chain, as Server.Transfer and
				// redirects raise, is swallowed; everything else is rethrown. In both cases
				// _created stays false.
				var allowThrow = true;
				var ptr = ex;
				while (ptr != null)
				{
					if (ptr is System.Threading.ThreadAbortException)
					{
						allowThrow = false;
						break;
					}
					ptr = ptr.InnerException;
				}
				if (allowThrow)
					throw;
			}
			finally
			{
				// Runs on every path: the factory is released and the saved module restored.
				EntityHelper.DisposeEntityFactory(_entityFactory);
				PortalController.Functions.SetCurrentFunctionModule(currentFM);
			}
		}

		private string getOrderByString()
		{
			string res;
			// Sets each order column's table prefix to the query alias, then joins names with
			// commas; entity columns resolve through the factory. No order columns yields an empty
			// string.
			var arr = new string[_selectQueryArgs.OrderBy.Count];
			for (int i = 0; i < _selectQueryArgs.OrderBy.Count; i++)
			{
				var selCol = _selectQueryArgs.OrderBy[i];
				var col = selCol as FENDANIA.Portal.Data.EntitySelectColumn;
				selCol.TablePrefix = _selectQueryArgs.TableAlias;
				if (col != null)
				{
					arr[i] = col.GetNameWithPrefix(_entityFactory);
				}
				else
				{
					arr[i] = selCol.GetNameWithPrefix();
				}
			}
			res = string.Join(",", arr);
			return res;
		}

		private Condition getGroupCondition()
		{
			string groupID;
			// Token GoodsGroupIC/GoodsGroupU wins over the selected group; either way the ID has
			// the form "IC_U".
			if ((this._tokenInfo != null) &&
			    this._tokenInfo.HasProperty("GoodsGroupIC"))
				groupID = string.Format("{0}_{1}", this._tokenInfo.GetPropertyValue("GoodsGroupIC"), this._tokenInfo.GetPropertyValue("GoodsGroupU"));
			else
				groupID = FENDANIA.Shop.ShopController.GoodsGroups.GetSelectedGoodsGroup();

			// No group or the root group means no group filter.
			if (string.IsNullOrEmpty(groupID) || FENDANIA.Shop.ShopController.GoodsGroups.IsRoot(groupID))
				return null;

			long groupIC;
			int groupU;
			PortalUtils.SplitICU(groupID, out groupIC, out groupU);

			bool showSubGroup = Tools.StringToBool(
				PortalController.Configuration.GetConfigurationValue("GoodsList", "ShowItemsFromSubGroups", "true"));

			var condition = FENDANIA.Shop.ShopController.GoodsGroups.BuildGroupCondition(groupIC, groupU, showSubGroup);
			// A group that yields no condition matches nothing instead of leaving the list
			// unfiltered.
			if (condition == null) condition = new NonMatchingCondition();
			
			return condition;
		}

		/// <summary>
		/// Current item for token and field callbacks; the last-item reference and counter number
		/// the cart tokens within one item.
		/// </summary>
		private RepeaterItemEventArgs _itemEventArgs = null;
		private RepeaterItemEventArgs _lastItemEventArgs = null;
		private int _cartsCnt = 0;
		private void dataItemBound(object sender, RepeaterItemEventArgs e)
		{
			// Hidden item templates skip the whole row, including record numbering.
			if ((this.itemsHelper == null) || (!this.itemsHelper.IsCurrentVisible))
				return;

			_currentRecNo++;
			_itemEventArgs = e;

			string s = string.Empty;

			var row = _itemEventArgs.Item.DataItem as IQIObjectBase;
			if (row != null)
			{
				// Hidden labels with IDs IC and U carry the row's identity inside the item.
				LabelEx lblID;
				lblID = new LabelEx();
				lblID.ID = "IC";
				lblID.Visible = false;
				lblID.Text = row.IC.ToString();
				Label lblU = new Label();
				lblU.ID = "U";
				lblU.Visible = false;
				lblU.Text = row.U.ToString();
				e.Item.Controls.Add(lblID);
				e.Item.Controls.Add(lblU);

				if (_isRandom)
				{
					// Rows without IC/U contribute an empty ID to the random order.
					s += string.Format("{0}_{1}", row.IC, row.U);
				}
			}

			var row1 = _itemEventArgs.Item.DataItem as FENDANIA.Shop.IBasketItem;
			var goods = _itemEventArgs.Item.DataItem as FENDANIA.Shop.IGoods;
			// Goods rows get a BasketItem: the existing basket line for that goods, or a new
			// unsaved one pointing at the goods, so templates can read it either way.
			if (goods != null)
			{
				FENDANIA.Shop.IBasketItem bi = null;
				var basket = FENDANIA.Shop.ShopController.Basket.GetBasket();
				if (basket != null)
					bi = basket.GetItemByGoods(goods);

				if (bi == null)
				{
					bi = EntityHelper.CreateNewEntity<FENDANIA.Shop.IBasketItem>();
					if (row != null)
					{
						bi["GoodsIC"] = row.IC;
						bi["GoodsU"] = row.U;
					}
				}

				this.itemsHelper.AddEntity("BasketItem", bi);
			}
			else
				if (row1 != null)
				{
					this.itemsHelper.AddEntity("BasketItem", row1);
					this.itemsHelper.AddEntity("Goods", row1.Goods);
				}

			// Push and pop bracket template processing; the pop sits in finally so a failing
			// template still unwinds.
			if (PortalController.Entity.ActiveEntitiesManager != null)
				PortalController.Entity.ActiveEntitiesManager.Push(_entityDef.EntityType, _itemEventArgs.Item.DataItem);
			try
			{

				// Basket item rows were already registered as BasketItem and Goods.
				if (row1 == null)
					this.itemsHelper.AddEntity(this.EntityPrefix, _itemEventArgs.Item.DataItem as IEntity);

				var sec = itemsHelper.Process();

				if (sec != null)
				{
					_itemEventArgs.Item.Controls.Add(sec);
				}


			}
			finally
			{
				if (PortalController.Entity.ActiveEntitiesManager != null)
					PortalController.Entity.ActiveEntitiesManager.Pop(_entityDef.EntityType);
			}

			// Records the display order, e.g. "0=12_1;" for the first row.
			if (_isRandom)
			{
				this._randomSB.AppendFormat("{0}={1};", e.Item.ItemIndex, s);
			}
		}

		private Control unknownToken(TokenInfo tokenInfo)
		{
			// List-level token names are matched case-insensitively.
			string token = tokenInfo.TokenName.ToLowerInvariant();
			if ("recordcount".Equals(token))
			{
				tokenInfo.Handled = true;
				return new LiteralControl(_entitiesCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			else
			if ("totalrecordcount".Equals(token))
			{
				tokenInfo.Handled = true;
				if ((this._entityFactory != null) && (this._selectQueryArgs != null))
				{
					// Counts on first use when CreateControl did not count, using the goods count
					// condition when present.
					if (this._totalRecCount == -1)
					{
						this._totalRecCount = this._entityFactory.GetEntitiesCount(_countCondition ?? this._selectQueryArgs.Where);
					}
					return new LiteralControl(this._totalRecCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}				
			}
			else if (token.Equals("section"))
			{
				// Section tokens get the current record number and total so they can test position
				// in the list.
				Control sec = CommonTemplateTokenHandlers.ProcessSection(tokenInfo, this._currentRecNo, _entitiesCount);
				return sec;
			}
			else if (token.Equals("/section"))
			{
				Control sec = CommonTemplateTokenHandlers.ProcessSectionEnd(tokenInfo);
				return sec;
			}
			else
			if ("pagerecordnumber".Equals(token))
				{
					tokenInfo.Handled = true;
					LiteralControl lc = new LiteralControl();
					lc.Text = this._currentRecNo.ToString(System.Globalization.CultureInfo.InvariantCulture);
					return lc;
				}

			var th = TemplateHelper.GetInstanceFromToken(tokenInfo);
			// Tokens inside a hidden template part produce nothing.
			if ((th != null) && (! th.IsCurrentVisible))
				return null;

			if (_itemEventArgs != null && _itemEventArgs.Item != null)
			{
				if (_itemEventArgs.Item.DataItem is FENDANIA.Shop.IBasketItem)
				{
					return FENDANIA.Shop.ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
				}
				else if (_itemEventArgs.Item.DataItem is FENDANIA.Shop.IOrderItem)
				{
					return FENDANIA.Shop.ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
				}
				else
				if ((_itemEventArgs.Item.DataItem is FENDANIA.Shop.IGoods))
				{
					Control ctrl;
					if ("shoppingcart".Equals(token))
					{
						tokenInfo.Handled = true;
						// The click handler captures this token so its properties reach
						// putIntoBasket.
						ctrl = FENDANIA.Shop.ShopUtils.ProcessShoppingCartControl(tokenInfo, _itemEventArgs, (sender, e) => cartClick(sender, e, tokenInfo));

						if (_lastItemEventArgs != _itemEventArgs)
						{
							_cartsCnt = 0;
							_lastItemEventArgs = _itemEventArgs;
						}
						_cartsCnt++;
						// From the second cart token in the same item, the image button ID gets
						// "_" plus the item index to stay unique, e.g. index 3 gives "..._3".
						if (_cartsCnt > 1)
						{
							var im = ctrl.Controls[0] as System.Web.UI.WebControls.ImageButton;
							if (im != null)
								im.ID = im.ID + "_" + _itemEventArgs.Item.ItemIndex.ToString();
						}

						return ctrl;
					}

					ctrl = FENDANIA.Shop.ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);

					if (tokenInfo.Handled)
					{
						// In random lists the quantity control is wrapped in a naming container
						// named after the item index, and the Value property pre-fills its text.
						if (_isRandom && "shoppingcartquantity".Equals(token))
						{
							var ctrl2 = ctrl;
							ctrl = new TELVINIA.Web.Controls.NamingControl();
							ctrl.ID = "cartQuantity_" + _itemEventArgs.Item.ItemIndex.ToString();
							ctrl.Controls.Add(ctrl2);

							if (tokenInfo.HasProperty("Value"))
							{
								string val = tokenInfo.GetPropertyValue("Value", true);
								setControlText(ctrl2, val);
							}
						}

						return ctrl;
					}
					else
						return null;
				}
			}
			else
			{
				// Outside item binding, such as header and footer, goods lists let shop handlers
				// resolve summary tokens.
				if ((_entityDef != null) && typeof(FENDANIA.Shop.IGoods).IsAssignableFrom(_entityDef.EntityType))
				{
					if (!tokenInfo.Handled)
					{
						//summary goods-only helpers
						var ctrl = FENDANIA.Shop.ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);

						if (!tokenInfo.Handled)
							//summary goods-only helpers
							ctrl = FENDANIA.Shop.ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
						return ctrl;
					}
				}
			}
			return null;
		}

		private void unknownTemplateFieldValue(UnknownPropertyEventArgs args)
		{
			// Reads the current bound item, so it only applies during item binding.
			if (_itemEventArgs.Item.DataItem is FENDANIA.Shop.IGoods)
			{
				FENDANIA.Shop.ShopUtils.UnknownTemplateFieldValue(_itemEventArgs, args);
				if (args.Handled)
					return;
			}
		}

		/// <summary>
		/// Format goods specific values
		/// </summary>
		private object formatGoodsFieldValue(string fieldName, object value, TokenInfo tokenInfo)
		{
			return FENDANIA.Shop.ShopUtils.FormatFieldValue(fieldName, value, tokenInfo);
		}


		private void cartClick(object sender, EventArgs e, TokenInfo tokenInfo)
		{
			// The text after the first underscore of the sender ID is the row key: "btn_4" gives
			// row index 4, while "btn_12_1" gives goods "12_1".
			var dataList1 = TELVINIA.Web.Utils.FindParentControlByType<Repeater>(sender as Control) as Repeater;
			var id = (sender as Control).ID;
			int ptr = id.IndexOf("_");
			if (ptr > -1) id = id.Substring(ptr + 1);
			putIntoBasket(dataList1, id, tokenInfo);
		}

		private void putIntoBasket(Repeater repeater, string index, TokenInfo tokenInfo)
		{
			RepeaterItem item = null;
			// A key with an underscore is matched by goods IC/U across rows; otherwise it is used
			// as a row index.
			if (index.Contains("_"))
			{
				long ic, ric;
				int u;
				PortalUtils.SplitICU(index, out ic, out u);
				int rU;
				for (int i = 0; i < repeater.Items.Count; i++)
				{
					var ir1 = repeater.Items[i];
					FENDANIA.Shop.ShopUtils.GetGoodsICU(ir1, out ric, out rU);
					if ((ic == ric) && (u == rU))
					{
						item = ir1;
						break;
					}
				}
			}
			else
			{
				int k = int.Parse(index);
				item = repeater.Items[k];
			}

			if (item == null) return;

			// UpdateAll puts every row into the basket, not just the clicked one.
			if (tokenInfo != null && tokenInfo.HasProperty("UpdateAll") && Tools.StringToBool(tokenInfo.GetPropertyValue("UpdateAll")))
			{
				for (int i = 0; i < repeater.Items.Count; i++)
				{
					putIntoBasket(repeater.Items[i], tokenInfo, true);
				}
			}
			else
			{
				putIntoBasket(item, tokenInfo, false);
			}
			
			// The firstGoods request value survives the transfer through the ticket.
			PortalController.GetTicket().Items["goodsList.firstGoods"] = this.GetRequestValueByControlId("firstGoods");

			// Re-executes the current page so it reflects the updated basket; this ends the
			// current request.
			Server.Transfer(Request.AppRelativeCurrentExecutionFilePath);
		}

		private void putIntoBasket(RepeaterItem item, TokenInfo tokenInfo, bool isUpdateAll)
		{
			bool isOk = true;
			try
			{
				// The token is published for the duration of the basket update and always removed
				// in finally.
				TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.CurrentShoppingCartToken"] = tokenInfo;

				FENDANIA.Shop.IQIGoods goods = item.DataItem as FENDANIA.Shop.IQIGoods;

				if (goods == null)
				{
					long goodsIC;
					int goodsU;
					FENDANIA.Shop.ShopUtils.GetGoodsICU(item, out goodsIC, out goodsU);
					if (goodsIC != 0)
						goods = PortalController.Entity.GetEntityByICU<FENDANIA.Shop.IGoods>(goodsIC, goodsU) as FENDANIA.Shop.IQIGoods;
				}

				if (goods == null)
					return;

				// Representative goods or goods with dependents need a variant choice: skipped
				// during update-all, otherwise the user is sent to the detail page.
				if ((goods != null) &&
				    ((goods.GoodsType == (int) FENDANIA.Shop.GoodsTypes.Representative) || (goods.DependentsCount > 0))
					)
				{
					if (isUpdateAll)
						return;

					string strVar = string.Empty;
					Decimal testQty = -1;
					var quantCtrl = TELVINIA.Web.Utils.FindControlByIDStarting(item, "quantity", true, true);
					// Commas become dots and parsing is invariant, so "2,5" gives "?quantity=2.5";
					// a missing or unparsable field adds no quantity.
					if (quantCtrl != null && !Decimal.TryParse(TELVINIA.Web.Utils.GetControlValue(quantCtrl).Replace(",", "."), 
					                                           System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out testQty))
						testQty = -1;
					if (testQty > -1)
						strVar = "?quantity=" + testQty.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
					string goodsUrl = FENDANIA.Shop.ShopUtils.CreateDetailLink(goods, null) + strVar;
					PortalController.Navigation.Redirect(goodsUrl);
					return;
				}
				else
				{
					var bi = FENDANIA.Shop.ShopController.Basket.UpdateBasketFromGoodsRepeaterItem(item);
					// Returns above skip the added-to-basket action; it runs only when the basket
					// update returned an item.
					isOk = bi != null;
				}
			}
			finally
			{
				TELVINIA.Utils.Web.HttpCallContext.Current.Items.Remove("System.CurrentShoppingCartToken");
			}

			if (isOk)
				FENDANIA.Shop.ShopUtils.HandleActionWhenGoodsAddedToBasket(tokenInfo);
		}

		#region ITokenAware Members

		public void SetToken(TokenInfo tokenInfo)
		{
			// Stores the token in both this control's field and the inherited one.
			_tokenInfo = this.tokenInfo = tokenInfo;

			if (_tokenInfo != null)
			{
				FunctionModule fm = unchecked((FunctionModule) (-2));
				if (_tokenInfo.FunctionModule.HasValue)
					fm = (FunctionModule)_tokenInfo.FunctionModule.Value;
				// An explicit FunctionModule property overrides the token's module value and marks
				// the override for CreateControl.
				if (_tokenInfo.HasProperty("FunctionModule"))
				{
					fm = PortalController.Functions.GetFunctionModule(_tokenInfo.GetPropertyValue("FunctionModule", true));
					_fmSet = true;
				}
				if (fm != (FunctionModule) (-2))
					_currentFM = fm;
			}
		}

		#endregion
	}
}
