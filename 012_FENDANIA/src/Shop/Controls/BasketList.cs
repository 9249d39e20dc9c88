/*
 * Shows the shopping basket as a templated list and handles the postbacks that change it. OnLoad
 * loads the basket and builds header, row and footer controls from HTML templates. It binds one
 * goods record per top-level basket item into a Repeater and attaches the update, checkout, delete
 * and quick-add handlers. Template tokens the generic handlers do not resolve go to unknownToken,
 * which builds quantity inputs, update buttons, detail links and delete controls for the row being
 * bound; ItemDataBound records that row in _itemEventArgs. Each row carries hidden GoodsIC, GoodsU
 * and InternalID labels. UpdateBasketItems, DeleteItem, showDetail and handleInputFields read
 * these labels back on postback to find the basket item, and most actions finish with a redirect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using ADC = TELVINIA.Web.Utils;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using TELVINIA.Web;
using FENDANIA.Portal.Controls;
using TELVINIA.Utils.Collections;
using FENDANIA.Portal.src;
using Label = System.Web.UI.WebControls.Label;

namespace FENDANIA.Shop.Controls
{
    [QIFunction("BasketList")]
    public class BasketList : QIUserControl
    {
        #region Fields

        /// <summary>
        /// Function names skipped when a "Prev" action walks back through the ticket's action
        /// history, so going back never lands on any of these five functions.
        /// </summary>
        private static string[]   ignoreActions = { "BasketList", "GoodsAddedToBasket", "PaymentShipment", "DeliveryData", "BasketSummary" };

        /// <summary>
        /// Goods bound to the repeater, one per top-level basket item, filled by getGoodsList and
        /// possibly extended by loadData with placeholder goods. Stays null when no goods were
        /// found, and setDataSource then skips binding.
        /// </summary>
        protected IGoods[]          goodsList;
        /// <summary>
        /// Controls bound by ID from the control's markup; several of them are optional, and the
        /// code checks them for null before use.
        /// </summary>
        protected HtmlGenericControl basketListPanel;
        protected Repeater			basketList;
        protected HtmlGenericControl emptyInfo;
        protected HtmlInputSubmit	btn_checkout;
        protected HtmlInputSubmit	btn_stock;
        protected HtmlInputSubmit	btn_stock_template;
        protected HtmlInputSubmit   btn_update;
        protected HtmlGenericControl pnl_noPriceGoodsInBasket;
        protected HtmlGenericControl pnl_buttons;
        protected TextBox           edt_GoodsID;
        protected TextBox           edt_quantity;
        protected Button            btn_quickBasket;

        /// <summary>
        /// Row template shared by every row. ItemDataBound replaces its Goods and BasketItem
        /// entities before each Process call, so it always renders the current row.
        /// </summary>
        private FENDANIA.Portal.TemplateHelper _itemTemplateHelper;
        private IQIBasket            _basket;

        /// <summary>
        /// Basket Items without child items.
        /// </summary>
        private IBasketItem[]       _basketItems;

        /// <summary>
        /// All Basket Items including child items.
        /// </summary>
        private IBasketItem[]       _allBasketItems;

        /// <summary>
        /// Basket item named by the ticket's System.LastBasketItem value, exposed to all three
        /// templates as LastBasketItem and LastBasketItemGoods.
        /// </summary>
        private IBasketItem         _lastBasketItem;

        /// <summary>
        /// Set by handleStockButton when the request asks for fresh stock levels, and read by
        /// getGoodsList. OnLoad therefore has to call handleStockButton before loadData.
        /// </summary>
        private bool                _refreshStock      = false;

        /// <summary>
        /// Repeater row currently being bound. unknownToken, createBasketItemDeleteControl and
        /// unknownTemplateFieldValue read it while the row template is processed. ItemDataBound
        /// resets it first, so a row without data leaves it null.
        /// </summary>
        private RepeaterItemEventArgs _itemEventArgs     = null;
        private IQIGoods            _goods             = null;
        /// <summary>
        /// Update button or link created for a ShoppingCartUpdate token; the enter-key script uses
        /// it as its target when btn_update is absent.
        /// </summary>
        private IButtonControl      _updateCartControl = null;

        public IQIGoodsSetController _goodsSetController = null;

        private IEntityPropertyMapper _basketItemMapper = null;


        #endregion // Fields


        public BasketList()
        {
            // Same name as the QIFunction attribute and as the "BasketList" entry in
            // ignoreActions.
            FunctionName = "BasketList";
        }

        #region Event Handling


        protected override void OnInit(EventArgs e)
        {
            base.OnInit (e);
            #region Check need to go again to previous page

            // On a "Prev" navigation action, redirects to the newest remembered action that is not
            // a basket step. If there is no ticket, no ActionList, or every entry is ignored, it
            // falls back to the GoodsList function URL.
            if ("Prev".Equals (navigationAction))
            {
                // Redirect to previous action and ignore (never return to BasketList navigate to self, etc.)
                IInstanceTicket ticket = PortalController.GetTicket ();

                if (ticket != null)
                {
                    Object objActionList = ticket.Items["ActionList"];
                    List<KeyValuePair<string, string>> actionList = objActionList as List<KeyValuePair<string, string>>;

                    if (actionList != null)
                    {
                        // Walks from the end of the list, newest first. Example: [GoodsList,
                        // GoodsDetail, BasketList] skips index 2 and redirects to the URL stored
                        // for GoodsDetail at index 1.
                        for (int i = actionList.Count - 1; i>=0; i--)
                        {
                            KeyValuePair<string, string> prevAction = actionList[i];
                            if (Array.IndexOf(ignoreActions, prevAction.Key)==-1)
                            {
                                PortalController.Navigation.Redirect(prevAction.Value);
                                // The return keeps the GoodsList fallback redirect below from
                                // running after a match.
                                return;
                            }
                        }
                    }
                }

                PortalController.Navigation.Redirect(Page.ResolveUrl(PortalController.Functions.GetFunctionUrl("GoodsList")));
            }
            #endregion
        }

        protected override void OnLoad(EventArgs e)
        {
            // A basket that is not an IQIBasket leaves _basket null, so none of the basket
            // entities below are added to the templates.
            _basket = ShopController.Basket.GetBasket() as IQIBasket;

            string modulePath = getModulePath ();

            // Create a template helper and load the layout template.
            //

            var templateHelper = new TemplateHelper (Page, modulePath, "BasketListHeader.htm",
                unknownToken, null, unknownTemplateFieldValue);

            var footerTemplateHelper = new TemplateHelper(Page, modulePath, "BasketListFooter.htm",
                unknownToken, null, unknownTemplateFieldValue);

            // Row template; when BasketListItem.htm does not exist, GoodsItemBasket.htm is used
            // instead.
            _itemTemplateHelper = new TemplateHelper (Page, modulePath, "BasketListItem.htm",
                unknownToken, null, unknownTemplateFieldValue);

            if (_itemTemplateHelper.GetTemplateInfo () == null)
            {
                _itemTemplateHelper = new TemplateHelper (Page, modulePath, "GoodsItemBasket.htm",
                unknownToken, null, unknownTemplateFieldValue);
            }

            // All three templates format field values through formatFieldValue, which passes them
            // to ShopUtils.FormatFieldValue.
            templateHelper.FormatFieldValueHandler =
            footerTemplateHelper.FormatFieldValueHandler =
                _itemTemplateHelper.FormatFieldValueHandler = new FormatFieldValueDelegate(formatFieldValue);

            if (_basket != null)
            {
                // GetItems(true) includes child items of goods sets and GetItems(false) does not.
                // ItemDataBound and unknownToken index _basketItems by the repeater's ItemIndex.
                _allBasketItems = _basket.GetItems(true);
                _basketItems    = _basket.GetItems(false);

                templateHelper.AddEntity  ("Basket", _basket);

                footerTemplateHelper.AddEntity("Basket", _basket);
                _itemTemplateHelper.AddEntity ("Basket", _basket);

                // The ticket stores the last added item as a single string that
                // PortalUtils.SplitICU splits into the goods IC and U used for the lookup.
                string strLastBasketItem = PortalController.GetTicket().Items["System.LastBasketItem"] as string;
                if (!string.IsNullOrEmpty(strLastBasketItem))
                {
                    long last_ic;
                    int  last_u;
                    PortalUtils.SplitICU(strLastBasketItem, out last_ic, out last_u);
                    _lastBasketItem = _basket.GetItemByGoodsICU(last_ic, last_u);
                    if (_lastBasketItem!=null)
                    {
                        templateHelper.AddEntity  ("LastBasketItem", _lastBasketItem);
                        footerTemplateHelper.AddEntity("LastBasketItem", _lastBasketItem);
                        _itemTemplateHelper.AddEntity ("LastBasketItem", _lastBasketItem);
                        templateHelper.AddEntity("LastBasketItemGoods", _lastBasketItem.Goods);
                        footerTemplateHelper.AddEntity("LastBasketItemGoods", _lastBasketItem.Goods);
                        _itemTemplateHelper.AddEntity("LastBasketItemGoods", _lastBasketItem.Goods);
                    }
                }
            }

            // The header is inserted at the repeater's index, which pushes the repeater one place
            // down. The footer therefore goes to headerIdx+2 when a header was added and to
            // headerIdx+1 otherwise. Example: repeater at 3 with a header gives header 3, repeater
            // 4, footer 5.
            int  headerIdx = basketList.Parent.Controls.IndexOf (basketList);

            Control header = templateHelper.Process();

            if (header != null)
                basketList.Parent.Controls.AddAt (headerIdx, header);

            // handleStockButton must run before loadData so that getGoodsList knows whether to
            // reload stock.
            setButtonTexts ();
            handleStockButton();

            // Defaults for a non-empty basket; loadData reverses them when the basket has no
            // items.
            emptyInfo.Visible    = false;
            basketListPanel.Visible = true;

            loadData ();

            // The handler must be attached before setDataSource calls DataBind, otherwise rows
            // would bind without their template content.
            basketList.ItemDataBound += ItemDataBound;
            setDataSource (goodsList);

            // Every repeater command, such as RemoveItem from the delete links, goes to
            // DeleteItem.
            basketList.ItemCommand += DeleteItem;

            if (btn_update!=null)
            {
                btn_update.ServerClick += UpdateValues;
            }

            //----- Footer ----------
            Control footer = footerTemplateHelper.Process();
            if (footer != null)
                basketList.Parent.Controls.AddAt (headerIdx + (header==null ? 1 : 2), footer);


            // With nothing bound, the action buttons are hidden and focus goes to the quick-add
            // code field.
            if (goodsList.IsNullOrEmpty())
            {
                if (pnl_buttons != null)
                    pnl_buttons.Visible = false;

                if (edt_GoodsID != null)
                    edt_GoodsID.Focus ();
            }
            else
            {
                // Sets up each row's lnk_detail anchor that has no href. A "_blank" target gets a
                // GoodsDetail URL built from the row's hidden IC and U labels so it opens
                // directly; any other target posts back to showDetail, which redirects.
                foreach (Control item in basketList.Controls)
                {
                    RepeaterItem row = item as RepeaterItem;
                    if (row != null)
                    {
                        HtmlAnchor anchor = row.FindControl("lnk_detail") as HtmlAnchor;
                        if (anchor != null)
                        {
                            if (!string.IsNullOrEmpty(anchor.HRef))
                            {
                            }
                            else
                            {
                                if (anchor.Target.Equals ("_blank", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string strGoodsIC = getControlText(row.FindControl("GoodsIC"));
                                    string strGoodsU = getControlText(row.FindControl("GoodsU"));
                                    anchor.HRef = string.Format ("{0}?GoodsIC={1}&GoodsU={2}", PortalController.Navigation.BuildUrl ("GoodsDetail"), strGoodsIC, strGoodsU);
                                }
                                else
                                {
                                    anchor.ServerClick += this.showDetail;
                                }
                            }
                        }
                    }
                }
            }

            if (btn_checkout != null)
            {
                btn_checkout.ServerClick += doCheckout;
            }

			if (btn_quickBasket != null)
			{
                // The quick-add button caption comes from resources, with a built-in default text.
                btn_quickBasket.Text = PortalController.Globalization.GetText("Text.AddInBasket", "Přidat");
				btn_quickBasket.Click += btn_quickBasket_Click;
			}
        }

		/// <summary>
		/// Builds goodsList, then handles the empty basket. EmptyBasket.htm, if it exists, is
		/// inserted just before emptyInfo (or appended when emptyInfo is absent); otherwise
		/// emptyInfo itself is shown. The list panel is hidden in both cases.
		/// </summary>
		protected virtual void loadData()
		{
			getGoodsList ();

            if (_basketItems.IsNullOrEmpty())
            {
                // Take EmptyBasket.htm if exists else Take emptyInfo control from template 
                // (emptyInfo text under BasketListItem/ItemTemplate.

                TemplateHelper templateHelper = new TemplateHelper(Page, getModulePath (), "EmptyBasket.htm",
                    unknownToken, null, null);

                if (templateHelper.GetTemplateInfo()!=null)
                {
                    Control control = templateHelper.Process ();
                    if (emptyInfo!=null)
                        emptyInfo.Parent.Controls.AddAt (emptyInfo.Parent.Controls.IndexOf(emptyInfo), control);
                    else
                        Controls.Add (control);
                }
                else
                {
                    emptyInfo.Visible    = true;
                }
                basketListPanel.Visible = false;
            }
            else
            {
                // Odstran katalogove, ktere neexistuji
                if (_basketItems.CompareSize(goodsList)>0)
                {
                    #region Wrong goodsList
                    // When CompareSize reports more top-level items than loaded goods, each item
                    // with no goods matching its IC and U gets a placeholder appended after the
                    // real goods. Example: items A, B, C with only A and C loaded gives [A, C,
                    // placeholder B].
                    List<IGoods>  goods = new List<IGoods>();
                    if (goodsList!=null)
                        goods.AddRange(goodsList);

                    for (int i=0; i<_basketItems.Length; i++)
                    {
                        IQIBasketItem item = _basketItems[i] as IQIBasketItem;

                        bool exists = false;
                        if (goodsList!=null && goodsList.IsNullOrEmpty()==false)
                        {
                            for (int ig=0; ig<goodsList.Length; ig++)
                            {
                                IQIGoods itemGoods = goodsList[ig] as IQIGoods;
                                if (itemGoods!=null && itemGoods.Equals(item.GoodsIC, item.GoodsU))
                                {
                                    exists = true;
                                    break;
                                }
                            }
                        }

                        if (!exists)
                        {
                            // Vytvor pozadky katalog
                            QIGoods goodsItem = new QIGoods();
                            // The placeholder carries the item's IC and U, the DataConflict state,
                            // zero prices, and a "not found" name followed by "(IC,U)", so the row
                            // still renders.
                            goodsItem.IC = item.GoodsIC;
                            goodsItem.U  = item.GoodsU;
                            goodsItem.State = EntityState.DataConflict;
                            goodsItem.Name = PortalController.Globalization.GetText("Text.GoodsNotFound", "Zboží nenalezeno") +
                                string.Format(" ({0},{1})", item.GoodsIC, item.GoodsU);
                            goodsItem.BasicPriceInclVAT     = 0;
                            goodsItem.BasicPriceExclVAT     = 0;
                            goodsItem.PromotionPriceExclVAT = 0;
                            goodsItem.PromotionPriceInclVAT = 0;

                            goods.Add(goodsItem);
                        }
                    }

                    goodsList = goods.ToArray();

                    #endregion
                }
            }
		}

        protected override void OnPreRender(EventArgs e)
        {
			// A "Next" navigation action runs checkout during PreRender, after the control events
			// of this request have been handled.
			if ("Next".Equals (navigationAction))
				doCheckout (this, EventArgs.Empty);

			setEnterKeyHandler (edt_GoodsID, btn_quickBasket);
			setEnterKeyHandler (edt_quantity, btn_quickBasket);

            base.OnPreRender (e);
        }


        protected override void OnUnload(EventArgs e)
        {
            // Clears the distinguishing attributes held by the service; UpdateBasketItems and
            // ItemDataBound load them per item during the request.
            IGoodsDistingAttrsController goodsDistingAttrsController =
                PortalController.GetService<IGoodsDistingAttrsController>();
            if (goodsDistingAttrsController != null)
            {
                goodsDistingAttrsController.RemoveAllGoodsDistingAttrs();
            }

            base.OnUnload (e);
        }

        #endregion

        #region Handler Methods

        /// <summary>
        /// Set texts of buttons according to resources.
        /// </summary>
        private void setButtonTexts ()
        {
            // update basket
            if (btn_update != null)
                btn_update.Value    = PortalController.Globalization.GetText ("Text.UpdateBasket", btn_update.Value);

            // checkout
            if (btn_checkout != null)
            {
                // Each resource lookup uses the button's current markup value as its default text.
                btn_checkout.Value      = PortalController.Globalization.GetText ("Text.Order", btn_checkout.Value);
            }

            // Stock Level
            if (btn_stock != null)
            {
                // Tries the Shop.StockLevel key first, then Text.StockLevel, then the markup
                // value.
                btn_stock.Value         = PortalController.Globalization.GetText ("Shop.StockLevel",
                                          PortalController.Globalization.GetText ("Text.StockLevel", btn_stock.Value));
            }
        }

        /// <summary>
        /// Refresh stock severity
        /// </summary>
        private void handleStockButton()
        {
            // handle refresh StockLevel
            // (first test for button control, if not found search request form variables)
            //
            if (btn_stock!=null && btn_stock.Visible)
            {
                // The button is hidden when the user has no access rights for Shop.StockLevel or
                // that function is not allowed.
                if  (PortalController.Security.GetAccessRights ("Shop.StockLevel") == 0 ||
                     !PortalController.Security.CheckAllowedFunction("Shop.StockLevel"))
                {
                    btn_stock.Visible = false;
                }

                if (btn_stock.Visible && !btn_stock.Disabled)
                {
                     // A submit button posts its value only when it was clicked, so a posted value
                     // equal to the caption means this button sent the form.
                     if (GetRequestValueByControlId(btn_stock.ID) == btn_stock.Value)
                     {
                         _refreshStock = true;
                         return;
                     }
                }
            }

            // Without the button, a refresh is also requested by a postback whose event target
            // ends in QIShopRefreshStock, or by a form field with that suffix and a non-empty
            // value.
            string target = Request.Form["__EVENTTARGET"];
            if (!string.IsNullOrEmpty(target) && target.EndsWith("QIShopRefreshStock"))
            {
                _refreshStock = true;
            }
            else
            {
                string[] keys = Request.Form.AllKeys;
                for (int i=0; i<keys.Length; i++)
                {
                    target = keys[i];
                    if (target.EndsWith("QIShopRefreshStock"))
                    {
                        if(!string.IsNullOrEmpty(Request.Form[i]))
                            _refreshStock = true;
                        // Stops at the first key with the suffix, whether or not its value was
                        // empty.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The overridable method that is used for obtaining the data source for a binding operation on a BaseDataList control
        /// </summary>
        protected virtual void getGoodsList()
        {
            // Skips child items of goods sets and items without loaded goods. When none remain,
            // this.goodsList keeps its previous value.
            if (_basketItems!=null)
            {
                List<IGoods> goodsList  = new List<IGoods>();
                for (int i=0; i<_basketItems.Length; i++)
                {
                    IQIBasketItem basketItem = _basketItems[i] as IQIBasketItem;

                    if (basketItem.ParentInternalID != null)
                        continue;			// jedna se se o goods set

                    if (basketItem.Goods!=null)
                        goodsList.Add(basketItem.Goods);
                }

                if (goodsList.Count > 0)
                    this.goodsList           = goodsList.ToArray();

                // Reloads stock for the goods about to be bound only when handleStockButton asked
                // for it.
                if (_refreshStock)
                    ShopController.Goods.GetGoodsStock(this.goodsList, true);
            }
        }


        /// <summary>
        /// Sets the the DataSource property of the data list control to DataTable object specified by dataSource parameter.
        /// Than call to DataBind method.
        /// </summary>
        /// <param name="dataSource">Source data.</param>
        protected virtual void setDataSource(object dataSource)
        {
            if (dataSource != null)
            {
                basketList.DataSource = dataSource;
                basketList.DataBind();
            }
        }

        /// <summary>
        /// Used for doing checkout of basket. At first change amount in basket items, than send a request for checkout via basket.
        /// </summary>
        /// <param name="sender">Object that was the sender of the event.</param>
        /// <param name="e">EventArgs that describes the event.</param>
        protected void doCheckout(object sender, System.EventArgs e)
        {
            // Saves the edited quantities and notes first, so that CanCheckout judges the basket
            // as shown on screen.
            UpdateBasketItems(sender);

            IBasket basket = ShopController.Basket.GetBasket ();

            string reason;

            if (basket!=null && basket.CanCheckout (out reason)==false)
            {
                Label msg = null;

                // Without a pnl_noPriceGoodsInBasket panel in the markup, a div holding a Label
                // with ID "msg" is created to carry the message.
                if (pnl_noPriceGoodsInBasket == null)
                {
                    pnl_noPriceGoodsInBasket = new HtmlGenericControl("div");
                    pnl_noPriceGoodsInBasket.ID = "pnl_noPriceGoodsInBasket";

                    msg = new Label();
                    msg.ID = "msg";
                    pnl_noPriceGoodsInBasket.Controls.Add(msg);
                }

                if (msg == null)
                    msg = pnl_noPriceGoodsInBasket.FindControl("msg") as Label;

                // Only these three reasons set a message. Any other refusal shows nothing and does
                // not redirect.
                if ("PricelessItem".Equals(reason))
                {
                    msg.Text = PortalController.Globalization.GetText ("Text.BasketNotComplete", "Objednávku nelze dokončit, košík obsahuje položky bez určené ceny.");
                    pnl_noPriceGoodsInBasket.Visible = true;
                }
                else if ("NoAccountingRate".Equals(reason))
                {
                    msg.Text = PortalController.Globalization.GetText("Text.BasketNotCompleteRate", "Objednávku nelze dokončit, není stanoven účetní směnný kurz.");
                    pnl_noPriceGoodsInBasket.Visible = true;
                }
                else if ("NoItems".Equals(reason))
                {
                    msg.Text = PortalController.Globalization.GetText ("Text.BasketIsEmpty", "Objednávku nelze dokončit, košík neobsahuje žádné položky.");
                    pnl_noPriceGoodsInBasket.Visible = true;
                }

            }
            else
                PortalController.Navigation.RedirectToNextAction();
        }


        /// <summary>
        /// Used for updating values when the basket update control is clicked.
        /// </summary>
        /// <param name="sender">Object that invokes the event.</param>
        protected virtual void UpdateValues(object sender, System.EventArgs e)
        {
            // After saving, redirects to the same URL so the page is rebuilt from the stored
            // basket.
            UpdateBasketItems(sender);
            PortalController.Navigation.RedirectToCurrentUrl (Request);
        }

        protected virtual void UpdateBasketItems(object sender)
        {
            // Applies template input fields (item notes and basket custom data) through
            // handleInputFields before any quantities are read.
            processEditControls(this, handleInputFields);

			TELVINIA.Utils.Data.Condition condition = null;

			IQIBasket qiBasket     = (IQIBasket)_basket;
			RepeaterItemCollection items = this.basketList.Items;
			IList<ItemDef> itemDefs = new List<ItemDef> (items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				RepeaterItem item = items[i];
                Control idField = item.FindControl("GoodsIC");
                // Row templates may name the identity controls IC and U instead of GoodsIC and
                // GoodsU.
                if (idField == null) idField = item.FindControl("IC");
                Control uField = item.FindControl("GoodsU");
                if (uField == null) uField = item.FindControl("U");
                Control iiField = item.FindControl("InternalID");

                long read_ic = long.Parse(getControlText(idField));
                int read_u = int.Parse(getControlText(uField));
                Guid read_id = new Guid(getControlText(iiField));
                // -1 marks a row with no usable quantity: no quantity field, text that does not
                // parse, or a negative value. The second loop skips such rows.
                decimal read_quantity = -1;

                Control quantityField = ADC.FindControlByIDStarting(item, "quantity", true, true);
                if (quantityField!=null)
                {
                    // Commas become dots before an invariant parse, so "1,5" reads as 1.5 whatever
                    // the page culture.
                    if (decimal.TryParse(getControlText(quantityField).Replace(",", "."), NumberStyles.Number, 
                        NumberFormatInfo.InvariantInfo, out read_quantity) && 
                        read_quantity > -1)
                    {
                        // ShopUtils.CheckBasketMultiplier may change the quantity according to the
                        // quantity field.
                        read_quantity = ShopUtils.CheckBasketMultiplier(quantityField, read_quantity);
                        condition = FENDANIA.Portal.PortalUtils.AddICUCondition (condition, read_ic, read_u);
                    }
                    else read_quantity = -1;
                }

                // Definitions are stored in row order, so the second loop can pair itemDefs[i]
                // with items[i].
                itemDefs.Add (new ItemDef (read_ic, read_u, read_id, read_quantity));
            }

			// update BasketItems
			for (int i = 0; i < items.Count; i++)
			{
                ItemDef itemDef = itemDefs [i];
                if (itemDef.Quantity < 0)
                    continue;			// Quantity field not defined

				// Read basket item (old)
                IQIBasketItem qiBasketItem = qiBasket.GetItemByInternalID (itemDef.InternalID) as IQIBasketItem;
                // Items are looked up by InternalID, so the row order need not match the basket
                // order; a missing item is skipped.
                if (qiBasketItem!=null)
                {
                    IQIGoods goods = qiBasketItem.Goods as IQIGoods;
                    if (goods == null)
                        continue;

                    // Loads the goods' distinguishing attributes with this item's stored values
                    // before the item is changed.
                    QIGoodsDistingAttrs distingAttributes = ShopController.Goods.GetGoodsDistingAttrs(goods);

                    distingAttributes?.SetAttributesCurrentValues(qiBasketItem.DistingAttrValues);

                    // A quantity of zero removes the item from the basket.
                    if (itemDef.Quantity==0)
                    {
                        _basket.RemoveItem(qiBasketItem);
                    }
                    else
                    {
                        decimal oldQuantity = qiBasketItem.Quantity;
                        decimal newQuantity = itemDef.Quantity;

                        // With LimitSellOutGoodsToStockLevel enabled, a sell-out item cannot
                        // exceed its stock. Example: stock 3, requested 5, so the row is skipped,
                        // its quantity stays as it was, and a changed note is not saved.
                        if (TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("LimitSellOutGoodsToStockLevel")) && 
                            goods.SalesStatus == (int)SalesStatus.SellOut)
                        {
                            if (newQuantity > goods.StockLevel)
                                continue;
                        }

                        // A changed item note alone is enough to save the item, even when the
                        // quantity is unchanged.
                        bool commit = qiBasketItem.IsPropertyModified("ItemNote");

                        if (oldQuantity != newQuantity)
                        {
                            qiBasketItem.Quantity = newQuantity;
                            commit = true;
                        }

                        if (commit)
                        {
                            EntityHelper.SaveEntity(qiBasketItem);
                        }

                        // Child items of a multi-component set are scaled by the new/old ratio and
                        // saved together. Example: child 4, parent changed from 2 to 3, gives
                        // 4/2*3 = 6.
                        if (goods.GoodsType == (int)GoodsType.MultiComponent)
                        {
                            IList<IBasketItem> subsetItems = _basket.GetItemsByParentInternalID(qiBasketItem.InternalID);
                            for (int is_ = 0; is_ < subsetItems.Count; is_++)
                            {
                                IBasketItem subsetItem = subsetItems[is_];
                                subsetItem.Quantity = subsetItem.Quantity / oldQuantity * newQuantity;
                            }

                            IEntity[] qiEntities = subsetItems.ToArray();
                            EntityHelper.SaveEntities(qiEntities);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Builds one row: sets the row's entities on the shared template, processes it, and
		/// appends hidden labels that identify the goods and basket item for later postbacks.
		/// </summary>
		protected virtual void ItemDataBound (Object sender, RepeaterItemEventArgs e)
		{
		    _goods = null;
		    _itemEventArgs = null;

			// Header, footer and separator rows have no DataItem and get no content.
			if (e.Item.DataItem == null)
				return;

			_itemEventArgs = e;

            IQIBasketItem qiBasketItem = _basketItems[e.Item.ItemIndex] as IQIBasketItem;

		    // Child items of a set are not rendered as rows of their own.
		    if (qiBasketItem != null && qiBasketItem.ParentInternalID != null)
		        return;		// podrizena komponenta setu

			_goods = e.Item.DataItem as IQIGoods;

			_itemTemplateHelper.AddEntity   ("Goods", _goods);
			_itemTemplateHelper.DefaultEntity = _goods;

		    // Without a matching basket item, a new empty one is created so that BasketItem tokens
		    // in the template still resolve.
		    if (qiBasketItem == null)
			    qiBasketItem = EntityHelper.CreateNewEntity<IBasketItem> () as IQIBasketItem;
            else
            {
                QIGoodsDistingAttrs distingAttributes = ShopController.Goods.GetGoodsDistingAttrs(_goods);
                if (distingAttributes != null)
                    distingAttributes.SetAttributesCurrentValues(qiBasketItem.DistingAttrValues);
            }

            if (_goods.GoodsType == (int)GoodsType.MultiComponent)
		    {
                // Assigns the goods to the item so the set price can be calculated from it.
                qiBasketItem.Goods = _goods;		// to be able to calculate setset price
		    }

			_itemTemplateHelper.AddEntity   ("BasketItem", qiBasketItem);

			Control ctrlItem = _itemTemplateHelper.Process ();

			if (ctrlItem!=null)
				e.Item.Controls.Add (ctrlItem);

			// additional fields
			Label goodsIC = new Label();
			// Invisible labels are not rendered but stay in the control tree. UpdateBasketItems,
			// DeleteItem, showDetail, handleInputFields and the detail anchors read them to find
			// the row's goods and basket item.
			goodsIC.ID = "GoodsIC";
			goodsIC.Visible = false;
			goodsIC.Text = _goods.IC.ToString ();

			Label goodsU = new Label();
			goodsU.ID = "GoodsU";
			goodsU.Visible = false;
			goodsU.Text = _goods.U.ToString ();

			Label internalID = new Label();
			internalID.ID = "InternalID";
			internalID.Visible = false;
			internalID.Text = qiBasketItem.InternalID.ToString();

			e.Item.Controls.Add(goodsIC);
			e.Item.Controls.Add(goodsU);
			e.Item.Controls.Add(internalID);

            // podpora enter key
            setTextBoxesEnterKeySupport();
		}

        /// <summary>
        /// Nici form submit, místo toho se vytvoří náhodná událost.
        /// Kvůli tomu, že je jich více, a chceme přehrát jen jednu.
        /// </summary>
        private void setTextBoxesEnterKeySupport()
        {
            // Searches the whole control, not only the current row, for text boxes.
            IList<System.Web.UI.Control> textboxes = new List<System.Web.UI.Control>();
            TELVINIA.Web.Utils.FindTextBoxControls (this, textboxes, true);

            for (int i = 0; i < textboxes.Count; i++)
            {
                System.Web.UI.Control currentControl = textboxes[i];

                // Multi-line text boxes are left alone so Enter still inserts a new line.
                if (currentControl is TextBox && (currentControl as TextBox).TextMode==TextBoxMode.MultiLine)
                    continue;

                AttributeCollection attrs;
                if (currentControl is System.Web.UI.WebControls.WebControl)
                    attrs = (currentControl as System.Web.UI.WebControls.WebControl).Attributes;
                else if (currentControl is System.Web.UI.HtmlControls.HtmlControl)
                    attrs = (currentControl as System.Web.UI.HtmlControls.HtmlControl).Attributes;
                else
                    continue;

                // The script is chosen at PreRender, once it is known whether an update control
                // exists. With one, a key press calls QIPortalAPI.inlinePlaceToBasket with that
                // control's client ID; without one, Enter is cancelled so it does not submit the
                // form.
                currentControl.PreRender += 
                    (sender, e) =>
                {
                    string updateButtonId = null;

                    if (btn_update!=null)
                        updateButtonId = btn_update.ClientID;
                    else if (_updateCartControl!=null)
                        updateButtonId = ((Control)(object)_updateCartControl).ClientID;

                    if (!string.IsNullOrEmpty(updateButtonId))
                    {
                        attrs["onkeypress"] += string.Format (
                            "return QIPortalAPI.inlinePlaceToBasket(event, '{0}', {1}, '{2}');",
                            "", -1, updateButtonId);
                    }
                    else
                    {
                        attrs["onkeypress"] += "if (QIPortalAPI.keyCode(event) == 13) { QIPortalAPI.cancelEvent(event); return false; }; return true;";
                    }
                };
            }
        }


        #endregion

        #region Template and Browser Functions

        /// <summary>
        /// Resolves the template tokens the template helpers pass on as unknown. Token names are
        /// compared in lower case, and sections the template marks as not visible yield no control.
        /// </summary>
        private Control	unknownToken (TokenInfo tokenInfo)
        {
            TemplateHelper fromTemplate = TemplateHelper.GetInstanceFromToken (tokenInfo);
            if (fromTemplate!=null && fromTemplate.IsCurrentVisible==false)
                return null;

		    string token = tokenInfo.TokenName.ToLowerInvariant ();
            Control ctrl;

            if (token.Equals("shop.stocklevel") ||
                token.Equals("stocklevel"))
            {
                Control c = ShopUtils.ProcessStockLevelControl (tokenInfo);
                return c;
            }

            if (token.Equals("shoppingcartquickadd"))
            {
                // When ShoppingCartQuickAdd.ascx cannot be loaded, the token falls through to the
                // checks below and ends in ShopTemplateTokenHandlers.
                Control c = getControl("ShoppingCartQuickAdd.ascx", tokenInfo);
                if (c != null)
                {
                    tokenInfo.Handled = true;
                    c = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty (tokenInfo, c);
                    return c;
                }
            }

            if (token.Equals("shoppingcartupdate"))
            {
                return createShoppingCartUpdateControl (tokenInfo);
            }
            else if (token.Equals("shoppingcartquantity"))
            {
                tokenInfo.Handled = true;

                // If the token already has a main control, that control gets the attributes
                // instead of the one just built.
                Control c = ShopUtils.ProcessShoppingCartQuantityControl (tokenInfo);

			    if (tokenInfo.MainControl!=null)
				    c = tokenInfo.MainControl;

                HtmlControl htmlControl = c as HtmlControl;
                if (htmlControl!=null)
                {
                    // Exposes the item's original quantity, IC and U to client script, and calls a
                    // page-level quantityChanged function on change if the page defines one.
                    htmlControl.Attributes["orgValue"] = TemplateHelper.GetControlTexts (tokenInfo.ParseTemplate ("[$BasketItem.Quantity]"));
                    htmlControl.Attributes["qi_ic"] =	 TemplateHelper.GetControlTexts (tokenInfo.ParseTemplate ("[$Goods.IC]"));
                    htmlControl.Attributes["qi_u"] =	 TemplateHelper.GetControlTexts (tokenInfo.ParseTemplate ("[$Goods.U]"));
                    htmlControl.Attributes["onchange"] =	 "if (typeof(quantityChanged) != 'undefined') {quantityChanged(this)}";
                }

                return c;
            }
            else if (token.Equals("detaillink"))
            {
                tokenInfo.Handled = true;

                // Adds the basket item's InternalID as a "bid" query parameter to the detail link.
                IQIBasketItem qiBasketItem = _basketItems [_itemEventArgs.Item.ItemIndex] as IQIBasketItem;
                if (qiBasketItem!=null)
                    tokenInfo.AddProperty ("QueryParams", "bid="+HttpUtility.UrlEncode(qiBasketItem.InternalID.ToString()));

                Control c = ShopUtils.ProcessDetailLinkControl (tokenInfo);
                return c;
            }
            else if (token.Equals("deletebasket"))
            {
                return createDeleteBasketControl(tokenInfo);
            }
            else
            {
                // All other tokens go to the shared shop handlers; their result is used only when
                // they mark the token as handled.
                ctrl = ShopTemplateTokenHandlers.ProcessTokenInfo (tokenInfo);
                if (tokenInfo.Handled)
                    return ctrl;
            }

			return null;
        }

        /// <summary>
        /// Builds the update control as a button, a glyph link or a text link (the default). Each
        /// click stores the token in the call context under System.CurrentShoppingCartToken while
        /// UpdateValues runs. A display type not listed here produces no control.
        /// </summary>
        private Control createShoppingCartUpdateControl (TokenInfo tokenInfo)
        {
            Control ctrl = null;

            // odstranit - je to tu kvuli kompatibilite
            if (btn_update!=null)
            {
                // A server-side btn_update still works, but its presence is logged as a warning.
                PortalController.Logging.LogItem (LogItemTypes.Warning, "Basket", 
                    null, "<input id=\"btn_update\" type=\"submit\" runat=\"server\" value=\"Aktualizovat\" /> is now obsolete. Please remove it from your user templates!", null);
            }

            string displayType = tokenInfo.GetPropertyValue ("DisplayType");
            if (string.IsNullOrEmpty(displayType))
                displayType = "link";

            string text;
            if (tokenInfo.HasProperty ("Text"))
                text = tokenInfo.GetPropertyValue ("Text", true);
            else
                text = PortalController.Globalization.GetText ("Text.UpdateBasket", "Aktualizovat");

            if ("button".Equals (displayType, StringComparison.InvariantCultureIgnoreCase))
            {
                // Create Button
                tokenInfo.Handled = true;
                Button button = new Button();
                // UseSubmitBehavior false makes the button post back through script instead of
                // acting as the form's submit button.
                button.UseSubmitBehavior = false;
                button.Text = text;

                if (!tokenInfo.HasProperty ("class"))
                    button.CssClass = "StandardButton UpdateBasketButton";

				button.Click += (sender, e) =>
				{
					HttpCallContext.Current.Items["System.CurrentShoppingCartToken"] = tokenInfo;
					UpdateValues(sender, e);
					HttpCallContext.Current.Items.Remove("System.CurrentShoppingCartToken");
				};

                ctrl = button;

                _updateCartControl = button;
            }
            else if ("glyph".Equals (displayType, StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                LinkButton button = new LinkButton ();

				if (!tokenInfo.HasProperty ("class"))
					button.Attributes.Add ("class", "UpdateBasketLink");

				// Glyph classes from the token are appended to the link's CssClass; the link gets
				// no text.
				string cssClass = GlyphHelper.CreateGlyphClassString(tokenInfo);
				if (cssClass != null)
				{
					button.CssClass += " " + cssClass;
				}

				button.Click += (sender, e) =>
				{
					HttpCallContext.Current.Items["System.CurrentShoppingCartToken"] = tokenInfo;
					UpdateValues(sender, e);
					HttpCallContext.Current.Items.Remove("System.CurrentShoppingCartToken");
				};

				ctrl = button;

                _updateCartControl = button;
            }
            else if ("link".Equals (displayType, StringComparison.InvariantCultureIgnoreCase))
            {
                // Create Link
                tokenInfo.Handled = true;
                LinkButton button = new LinkButton();
                button.Text = text;

                if (!tokenInfo.HasProperty ("class"))
                    button.Attributes.Add("class", "UpdateBasketLink");

				button.Click += (sender, e) =>
				{
					HttpCallContext.Current.Items["System.CurrentShoppingCartToken"] = tokenInfo;
					UpdateValues(sender, e);
					HttpCallContext.Current.Items.Remove("System.CurrentShoppingCartToken");
				};

				ctrl = button;

                _updateCartControl = button;
            }

            this.setControlAttributes(tokenInfo, ctrl);

            ctrl = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty (tokenInfo, ctrl);

            return ctrl;
        }

	    private Control createDeleteBasketControl (TokenInfo tokenInfo)
	    {
            // DeleteType "item" removes one row and "all" clears the basket, compared without
            // regard to case. Any other value, or none, yields no control.
            string deleteType = tokenInfo.GetPropertyValue("DeleteType");
            if (string.IsNullOrEmpty(deleteType))
                return null;

            deleteType = deleteType.ToLowerInvariant ();

            if ("item".Equals(deleteType))
                return createBasketItemDeleteControl(tokenInfo);
            else if ("all".Equals(deleteType))
                return createClearBasketControl(tokenInfo);

            return null;
	    }

        private Control createBasketItemDeleteControl (TokenInfo tokenInfo)
        {
            LinkButton lnkRemove = new LinkButton();
            // The row's IC and U are appended to make the ID unique per row. CommandName
            // RemoveItem bubbles to the repeater's ItemCommand and so reaches DeleteItem.
            lnkRemove.ID = "lnkRemove";

            if (_itemEventArgs != null)
            {
                RepeaterItem item = this._itemEventArgs.Item;
                IQIGoods goods = item.DataItem as IQIGoods;
                lnkRemove.ID += string.Format ("_{0}_{1}", goods.IC, goods.U);
            }

            lnkRemove.CommandName = "RemoveItem";

            // Display type defaults to image; an unknown type returns null and leaves the token
            // unhandled.
            string          dspType = tokenInfo.GetPropertyValue("DisplayType", "image").ToLowerInvariant();

            if ("link".Equals(dspType))
            {
                // link
                lnkRemove.Text = tokenInfo.GetPropertyValue("Text", true, PortalController.Globalization.GetText("Text.DeleteBasketItem", "Vymazat"));
            }
            else if ("glyph".Equals(dspType))
            {
                // glyph
				string cssClass = GlyphHelper.CreateGlyphClassString(tokenInfo);
				// Glyph mode clears the text and removes the Text property so the generic
				// attribute handling cannot write it back.
				lnkRemove.CssClass += " " + cssClass;

                // Umozni override Text property a provede jeho spravne vycisteni
                lnkRemove.Text = "";
				tokenInfo.RemoveProperty ("Text");
            }
            else if ("image".Equals(dspType))
            {
                Image img = new Image();
                // Uses the Image property, or DeleteBasketItem.gif when that gives no URL.
                img.ImageUrl = PortalUtils.GetImageUrl (tokenInfo.GetPropertyValue("Image"));

                if (string.IsNullOrEmpty(img.ImageUrl))
                    img.ImageUrl = PortalUtils.GetImageUrl ("DeleteBasketItem.gif");

                lnkRemove.Controls.Add (img);
            }
            else
            {
                return null;
            }
            tokenInfo.Handled       = true;
            // IgnoreProperties is set because the properties are applied explicitly by
            // setControlAttributes below.
            tokenInfo.IgnoreProperties = true;

			// When a GtmId is configured and the template sets no data-gtm, tracking attributes
			// with the goods IC and the price excluding VAT are added. The price pattern contains
			// a no-break space literal.
			if ((string.IsNullOrEmpty(tokenInfo.GetPropertyValue("data-gtm"))) && (!string.IsNullOrEmpty(PortalController.Configuration.GetConfigurationValue("GtmId"))))
            {
                IQIGoods goods = tokenInfo.GetEntity("Goods") as IQIGoods;
                tokenInfo.AddProperty("data-gtm", "deleteItem");
                tokenInfo.AddProperty("data-gtm-id", EntityHelper.GetEntityProperty(goods, "IC").ToString());
                tokenInfo.AddProperty("data-gtm-price", EntityHelper.GetEntityProperty<decimal>(goods, "PriceExclVAT").ToString("###\u00A0##0.00"));
            }
            setControlAttributes(tokenInfo, lnkRemove);

            return CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, lnkRemove);
        }

	    private Control createClearBasketControl (TokenInfo tokenInfo)
	    {
            // Builds a control that empties the whole basket and reloads the page, as a button
            // (the default), link, glyph or image button. Any other display type leaves the
            // control null.
            tokenInfo.Handled = true;
            tokenInfo.IgnoreProperties = true;

            Control control = null;
            string displayType = tokenInfo.GetPropertyValue("DisplayType");
            if (string.IsNullOrEmpty(displayType))
                displayType = "button";

            string text = tokenInfo.GetPropertyValue ("Text", true, 
                PortalController.Globalization.GetText ("Text.DeleteBasketAll", "Vymazat"));

            switch (displayType.ToLowerInvariant ())
            {
                case "link":
                    {
                        LinkButton button = new LinkButton();
                        button.Text = text;
                        button.Click += (a, b) =>
                        {
                            IQIBasket qiBasket = ShopController.Basket.GetBasket() as IQIBasket;
                            qiBasket.RemoveAllItems();
                            PortalController.Navigation.RedirectToCurrentUrl(Request);
                        };
                        control = button;
                    }
                    break;
                case "glyph":
                    {
                        LinkButton button = new LinkButton ();
				        string cssClass = GlyphHelper.CreateGlyphClassString(tokenInfo);
				        if (cssClass != null)
				        {
					        button.CssClass += " " + cssClass;
				        }

				        // Umozni override Text property a provede jeho spravne vycisteni
				        button.Text = "";
				        // As for a single-item glyph, the Text property is removed so it cannot
				        // reappear on the glyph link.
				        tokenInfo.RemoveProperty ("Text");

                        button.Click += (a, b) =>
                        {
                            IQIBasket qiBasket = ShopController.Basket.GetBasket() as IQIBasket;
                            qiBasket.RemoveAllItems();
                            PortalController.Navigation.RedirectToCurrentUrl(Request);
                        };

                        control = button;
                    }
                    break;
                case "button":
                    {
                        Button button = new Button();
                        // Posts back through script rather than acting as the form's submit
                        // button.
                        button.UseSubmitBehavior = false;
                        button.Text = text;
                        button.Click += (a, b) =>
                        {
                            IQIBasket qiBasket = ShopController.Basket.GetBasket() as IQIBasket;
                            qiBasket.RemoveAllItems();
                            PortalController.Navigation.RedirectToCurrentUrl(Request);
                        };

                        control = button;
                    }
                    break;
                case "image":
                    {
                        ImageButton button = new ImageButton();
                        button.ImageUrl = "";
                        string image = tokenInfo.GetPropertyValue("Image");
                        string imageUrl = PortalUtils.GetImageUrl(image);
                        button.ImageUrl = imageUrl;
                        button.Click += (a, b) =>
                        {
                            IQIBasket qiBasket = ShopController.Basket.GetBasket() as IQIBasket;
                            qiBasket.RemoveAllItems();
                            PortalController.Navigation.RedirectToCurrentUrl(Request);
                        };
                        control = button;
                    }
                    break;
            }

			if ((string.IsNullOrEmpty(tokenInfo.GetPropertyValue("data-gtm"))) && (!string.IsNullOrEmpty(PortalController.Configuration.GetConfigurationValue("GtmId"))))
			{
				// Marks the control with data-gtm "deleteAll" under the same conditions as the
				// single-item delete.
				tokenInfo.AddProperty("data-gtm", "deleteAll");
			}
			setControlAttributes(tokenInfo, control);

            control = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, control);
            return control;
	    }


        /// <summary>
        /// Null controls, for example from an unknown display type, are passed over.
        /// </summary>
        private void setControlAttributes (TokenInfo tokenInfo, Control ctrl)
        {
            if (ctrl != null)
            {
                CommonTemplateTokenHandlers.SetControlAttributes(ctrl, tokenInfo);
            }
        }

        /// <summary>
        /// Hlavickove bunky budou nahrazovany pri natahovani kazdeho vzorove prvku vzorove polozky UserListItem
        /// </summary>
        /// <param name="args"></param>
        private void unknownTemplateFieldValue (UnknownPropertyEventArgs args)
        {
            // Passes the current row's event args so unknown fields can be resolved for that row.
            ShopUtils.UnknownTemplateFieldValue (_itemEventArgs, args);
        }

        private object formatFieldValue (string fieldName, object value, TokenInfo tokenInfo)
        {
            return ShopUtils.FormatFieldValue (fieldName, value, tokenInfo);
        }

        #endregion

        #region Handling Buttons

        /// <summary>
        /// Handler for detail link, used for zobrazeni detailu.
        /// </summary>
        /// <param name="sender">Object that was the sender of the event. The button whose text is to be converted.</param>
        /// <param name="e">EventArgs that describes the event.</param>
        protected virtual void showDetail(object sender, EventArgs e)
        {
            // Relies on the hidden labels sitting in the same parent as the clicked anchor, which
            // holds for anchors placed directly in a repeater row.
            string read_ic = getControlText ((sender as Control).Parent.FindControl("GoodsIC"));
            string read_u  = getControlText ((sender as Control).Parent.FindControl("GoodsU" ));

            PortalController.Navigation.Redirect (
                PortalController.Functions.GetFunctionUrl ("GoodsDetail") +
                "?GoodsIC="+read_ic+"&GoodsU="+read_u);
        }

		private void btn_quickBasket_Click(object sender, EventArgs e)
		{
			// Turns the user wildcards * and ? into SQL % and _, and searches with Like only when
			// a wildcard is present. Example: "AB*" becomes "AB%".
			string checkCode = edt_GoodsID.Text.Replace('*', '%').Replace('?', '_');
			TELVINIA.Utils.Data.ComparsionOperator qualify = TELVINIA.Utils.Data.ComparsionOperator.Equal;
			if (TELVINIA.Utils.Data.SqlHelper.ContainsWildcard (checkCode))
				qualify = TELVINIA.Utils.Data.ComparsionOperator.Like;

			TELVINIA.Utils.Data.Condition condition = new FENDANIA.Portal.Data.SqlEntityCondition ("Code", checkCode, qualify);
			IGoods[] goods = EntityHelper.GetEntities<IGoods> (condition);

            string selectFunctionUrl = null;
            // URL of the BasketGoodsSelect function, used to let the user pick among several
            // matches, with or without the .aspx extension depending on UseShortUrls.
            IQIFunction selectFunction = PortalController.Functions.GetFunction ("BasketGoodsSelect");
            if (selectFunction!=null && !string.IsNullOrEmpty (selectFunction.Name))
            {
                selectFunctionUrl = PortalController.Settings.UseShortUrls ? 
                    string.Format ("~/{0}", selectFunction.Name.CreateWebName()) : 
                    string.Format ("~/{0}.aspx", selectFunction.Name.CreateWebName());
            }

			// No exact match: retries as a prefix search by appending % when there is no wildcard.
			// It does nothing when that also finds no goods, and otherwise opens the selection
			// page in Like mode.
			if (goods.IsNullOrEmpty ())
			{
				// Not found, search like
				if (!TELVINIA.Utils.Data.SqlHelper.ContainsWildcard (checkCode))
	                checkCode += '%';

				condition = new FENDANIA.Portal.Data.SqlEntityCondition ("Code", checkCode, TELVINIA.Utils.Data.ComparsionOperator.Like);
				int count = EntityHelper.GetEntitiesCount<IGoods> (condition);
				if (count == 0)
					return;

                PortalController.Navigation.Redirect (
                    string.Format ("{0}?QIShopGoodsCode={1}&QIShopOp=L", selectFunctionUrl, HttpUtility.UrlEncode(checkCode)));
			}
			else if (goods.Length > 1)
			{
				// More matches.
				if (qualify == TELVINIA.Utils.Data.ComparsionOperator.Like)
                {
					PortalController.Navigation.Redirect (
						string.Format ("{0}?QIShopGoodsCode={1}&QIShopOp=L", selectFunctionUrl, HttpUtility.UrlEncode(checkCode)));
                }
				else
                {
					PortalController.Navigation.Redirect (
						string.Format ("{0}?QIShopGoodsCode={1}&QIShopOp=EQ", selectFunctionUrl, HttpUtility.UrlEncode(checkCode)));
                }

			}
			else
			{
				decimal addQuantity;
				// Exactly one match. An empty quantity means 1, and unparsable text returns focus
				// to the field without adding anything.
				if (string.IsNullOrEmpty (edt_quantity.Text))
					addQuantity = 1;
				else
					if (!decimal.TryParse (edt_quantity.Text, out addQuantity))
					{
						edt_quantity.Focus ();
						return;
					}

				// The quantity already in the basket is added because AddOrUpdateBasketItems
				// receives the new total. Example: 2 in the basket plus 3 entered sets 5.
				addQuantity += ShopController.Goods.GetQuantityInBasket (goods[0]);
				ShopController.Basket.AddOrUpdateBasketItems (new IGoods[]{ goods [0] }, new decimal[]{ addQuantity });

				PortalController.Navigation.Redirect (PortalController.Functions.GetFunctionUrl ("BasketList"));
			}
		}

		#endregion

		#region BasketItem Commands

		/// <summary>
		/// Used for deleting items from BasketItems. Redirects to the current page after deleting.
		/// </summary>
		/// <param name="sender">Object that was the sender of the event.</param>
		/// <param name="e">EventArgs that describes the event. It contains command name.</param>
		[TELVINIA.Usage("QIShop")]
		protected virtual void DeleteItem(object sender, RepeaterCommandEventArgs e)
		{
			IBasket basket = ShopController.Basket.GetBasket ();
			if (basket==null)
				return;

			if (basket is FENDANIA.Portal.IQIObject)
			{
				// Baskets implementing IQIObject remove items by an "IC,U" key built from the
				// row's labels; other baskets remove by the InternalID text.
				basket.RemoveItem (((ITextControl)e.Item.FindControl("GoodsIC")).Text + "," +
					((ITextControl)e.Item.FindControl("GoodsU")).Text);
			}
			else
			{
				basket.RemoveItem (((ITextControl)e.Item.FindControl("InternalID")).Text);
			}

			// Reloads the raw URL so the list is rebuilt without the removed item.
			PortalController.Navigation.Redirect (Context.Request.RawUrl);
		}

        /// <summary>
        /// Called by processEditControls for each edit field bound to an entity attribute. It
        /// always returns true.
        /// </summary>
        private bool handleInputFields (Control edit, string fullName, string entityName, string attrName, string value)
        {
            if ("BasketItem".Equals (entityName))
            {
                if (_basketItemMapper == null)
                    _basketItemMapper = EntityHelper.GetEntityPropertyMapper<IBasketItem>();

                Control ctrlParent = edit.Parent;
                RepeaterItem parentItem = ctrlParent as RepeaterItem;

                // Climbs the parent chain until it reaches the repeater row that contains the
                // field; fields outside the repeater are ignored.
                while (ctrlParent != null && parentItem == null)
                {
                    ctrlParent   = ctrlParent.Parent;
                    parentItem = ctrlParent as RepeaterItem;
                }
                if (parentItem != null)
                {
                    // Je v ramci definice prvku v BasketList
                    long basketGoodsIC;
                    int basketGoodsU;
                    ShopUtils.GetICUFromRepeaterItem(parentItem, out basketGoodsIC, out basketGoodsU);
                    // The row's hidden InternalID label identifies the basket item the field
                    // belongs to.
                    Guid itemInternalID = new Guid (getControlText (parentItem.FindControl ("InternalID")));

                    IQIBasket basket = ShopController.Basket.GetBasket() as IQIBasket;
                    if (basket != null)
                    {
                        // read basket
                        IBasketItem basketItem = basket.GetItemByInternalID(itemInternalID);

                        if (basketItem != null)
                        {
                            // An empty string becomes null, so clearing a note and having no note
                            // compare as equal.
                            if (string.Empty.Equals(value))
                                value = null;

                            if (!string.Equals(basketItem.ItemNote, value))
                            {
                                // Only the ItemNote attribute is applied to the basket item; it is
                                // saved later by UpdateBasketItems when the item reports the
                                // property as modified.
                                if (attrName.Equals ("ItemNote"))
                                    basketItem.ItemNote = value;
                            }
                        }
                    }
                }
            }
            else if ("Basket".Equals(entityName))
            {
                // Basket-level fields are applied only for CustomDataItem.* attributes, written
                // through EntityHelper to the basket loaded in OnLoad.
                if (attrName.StartsWith("CustomDataItem."))
                {
                    EntityHelper.SetEntityProperty(_basket, attrName, value);
                }
            }

            return true;
        }

		#endregion

        /// <summary>
        /// Private structure used for storing item definitions.
        /// </summary>
		private class ItemDef
        {
            /// <summary>
            /// Values read from one repeater row during UpdateBasketItems; a Quantity of -1 means
            /// the row had no usable quantity.
            /// </summary>
            public long IC;
            public int U;
            public Guid InternalID;
            public decimal Quantity;
            public ItemDef (long ic, int u, Guid internalID, decimal quantity)
            {
                IC = ic;
                U = u;
                InternalID = internalID;
                Quantity = quantity;
            }
        }
    }

}
