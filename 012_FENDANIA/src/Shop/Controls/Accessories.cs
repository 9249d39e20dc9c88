/*
 * Renders the accessories related to one product as a templated list, with a header and footer
 * placed around the repeater and shopping-cart tokens in each row. OnLoad finds the main product
 * from the token, from the token's template instance or from the page's active entities. It then
 * loads that product's accessory relations through the SQL factory and binds them. Each bound row
 * pushes its relation, fills the item template with the product, the accessory and a basket item,
 * and adds hidden IC/U labels. Template tokens come back through unknownToken, which reads row
 * state shared in _itemEventArgs and _currentRecNo. A server-side cart click reaches
 * putIntoBasket, which either redirects to the detail page or updates the basket and reloads the
 * current URL.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Entities;
using Label = System.Web.UI.WebControls.Label;


namespace FENDANIA.Shop.Controls
{
    /// <summary>
    /// Receives its product context through ITokenAware.SetToken; OnLoad reads _tokenInfo only if
    /// SetToken was called before it.
    /// </summary>
    public class Accessories : QIUserControl, ITokenAware
    {
        private TemplateHelper _templateHelper;
        protected Repeater accesoryList;
        private TokenInfo _tokenInfo;
        /// <summary>
        /// Counts the rows actually rendered and is passed with the list length to section tokens;
        /// skipped accessories don't advance it.
        /// </summary>
        private int _currentRecNo = 0;
        protected IGoods goods;
        private IRelatedGoods[] _relatedGoodsList = null;

        /// <summary>
        /// Event args of the row being bound, read by the token and unknown-field callbacks that
        /// run while that row's template is processed.
        /// </summary>
        private RepeaterItemEventArgs _itemEventArgs = null;
        /// <summary>
        /// Together with _lastItemEventArgs, counts cart tokens within one row so that repeated
        /// cart controls get distinct IDs.
        /// </summary>
        private int _cartsCnt = 0;
        private RepeaterItemEventArgs _lastItemEventArgs = null;
        /// <summary>
        /// Created on first use in handleInputFields and then reused.
        /// </summary>
        private IEntityPropertyMapper _basketItemMapper = null;

        public Accessories()
        {
            FunctionName = @"GoodsList";
        }

        protected override void OnLoad(EventArgs e)
        {
            string modulePath = getModulePath();
            // The header and footer have their own helpers but share the token and unknown-field
            // callbacks with the item helper, and all three get the same field formatter.
            TemplateHelper headerTemplateHelper = new TemplateHelper(Page, modulePath, @"AccessoryListHeader.htm", unknownToken, null, unknownTemplateFieldValue);
            TemplateHelper footerTemplateHelper = new TemplateHelper(Page, modulePath, @"AccessoryListFooter.htm", unknownToken, null, unknownTemplateFieldValue);
            _templateHelper = new TemplateHelper(Page, modulePath, @"AccessoryListItem.htm", unknownToken, null, unknownTemplateFieldValue);
            _templateHelper.FormatFieldValueHandler = footerTemplateHelper.FormatFieldValueHandler = headerTemplateHelper.FormatFieldValueHandler = formatFieldValue;
            var factory = EntityHelper.GetEntityFactory<IRelatedGoods>();
            // relatedGoodsSQLFactory is null when the registered factory is of another type, and
            // then no accessories are loaded.
            var relatedGoodsSQLFactory = factory as QIRelatedGoodsSQLFactory;
            if (_tokenInfo != null)
            {
                if (_tokenInfo.HasProperty(@"GoodsIC"))
                {
                    // IC and U from the token select the product; text that is not a number makes
                    // Parse throw.
                    long ic = long.Parse(_tokenInfo.GetPropertyValue(@"GoodsIC", true));
                    int u = int.Parse(_tokenInfo.GetPropertyValue(@"GoodsU", true));
                    goods = PortalController.Entity.GetEntityByICU<IGoods>(ic, u);
                }

                // The first fallback is the entity named Goods on the template instance the token
                // belongs to.
                if (goods == null)
                {
                    goods = TemplateHelper.GetInstanceFromToken(_tokenInfo).GetEntity("Goods") as IGoods;
                }
            }

            // The last fallback is the product currently active on the page.
            if (goods == null && PortalController.Entity.ActiveEntitiesManager != null)
                goods = PortalController.Entity.ActiveEntitiesManager.Get<IGoods>() as IGoods;

            var qiGoods = goods as IQIGoods;
            if (relatedGoodsSQLFactory != null && qiGoods != null)
            {
                // The ?. leaves _relatedGoodsList null when the factory returns nothing, which
                // leads to the empty-message branch.
                _relatedGoodsList = relatedGoodsSQLFactory.GetRelatedEntities(qiGoods.IC, qiGoods.U, RelatedGoodsType.Accessory)?.ToArray();
            }

            if (_relatedGoodsList != null && _relatedGoodsList.Length > 0)
            {
                // When the markup declares no repeater, one is created and appended to this
                // control.
                if (accesoryList == null)
                {
                    accesoryList = new Repeater();
                    Controls.Add(accesoryList);
                }

                accesoryList.ItemDataBound += accesoryList_ItemDataBound;
                accesoryList.DataSource = _relatedGoodsList;
                accesoryList.DataBind();

                // The header takes the repeater's old position and pushes the repeater one place
                // down, so the footer lands after it. With the repeater at 3, the header takes 3,
                // the repeater moves to 4 and the footer goes to 5, or to 4 when there is no
                // header.
                int pos = accesoryList.Parent.Controls.IndexOf(accesoryList);
                Control header = headerTemplateHelper.Process();
                if (header != null) accesoryList.Parent.Controls.AddAt(pos, header);

                // The header is registered with the footer helper before the footer is processed.
                footerTemplateHelper.AddRelatedControl(header);

                Control footer = footerTemplateHelper.Process();
                if (footer != null) accesoryList.Parent.Controls.AddAt(header == null ? pos + 1 : pos + 2, footer);
            }
            else
            {
                // Without accessories, an optional NoAccesories.htm template is rendered with the
                // main product in place of the list, but only if that template exists.
                var emptyMessage = new TemplateHelper(Page, getModulePath(), @"NoAccesories.htm", unknownToken, null, null);
                if (emptyMessage.GetTemplateInfo() != null)
                {
                    emptyMessage.AddEntity(@"Goods", qiGoods);
                    var ctrl = emptyMessage.Process();
                    Controls.Add(ctrl);
                }
            }

            base.OnLoad(e);
        }


            private void accesoryList_ItemDataBound(object sender, RepeaterItemEventArgs e)
            {
                // Stored before any template processing so that the callbacks see this row.
                _itemEventArgs = e;

                // The relation is active for this row only and is popped in finally, so the stack
                // stays balanced even on the early return below.
                if (PortalController.Entity.ActiveEntitiesManager != null)
                    PortalController.Entity.ActiveEntitiesManager.Push<IRelatedGoods>(e.Item.DataItem);
                try
                {
                    IRelatedGoods relatedGood = e.Item.DataItem as IRelatedGoods;
                    IQIGoods accessory = relatedGood?.RelatedGoods as IQIGoods;
                    // Rows with no goods accessory, or whose accessory is marked not to show in
                    // lists, render nothing and don't advance _currentRecNo.
                    if (accessory == null || accessory.DisplayInLists == DisplayIn.No)
                    {
                        return;
                    }

                    _currentRecNo++;

                    _templateHelper.AddEntity(@"Goods", goods);
                    _templateHelper.AddEntity(@"Accessory", relatedGood.RelatedGoods);
                    _templateHelper.DefaultEntity = relatedGood.RelatedGoods;

                    IBasketItem item = null;

                    // Uses the basket's existing line for this accessory when there is one.
                    // Otherwise a newly created item carrying only the accessory's IC and U is
                    // used, so basket fields in the template still have an entity.
                    IBasket basket = ShopController.Basket.GetBasket();
                    if (basket != null)
                        item = basket.GetItemByGoods(relatedGood.RelatedGoods);

                    if (item == null)
                    {
                        item = EntityHelper.CreateNewEntity<IBasketItem>();
                        if (relatedGood.RelatedGoods is IQIGoods)
                        {
                            item[@"GoodsIC"] = (relatedGood.RelatedGoods as IQIGoods).IC;
                            item[@"GoodsU"] = (relatedGood.RelatedGoods as IQIGoods).U;
                        }
                    }

                    _templateHelper.AddEntity(@"BasketItem", item);

                    // Hidden labels keep the accessory's IC and U in the row. showDetail and
                    // putIntoBasket look them up by these IDs to identify the product, and
                    // Visible=false keeps them out of the rendered HTML.
                    var goodsICLabel = new Label();
                    goodsICLabel.ID = @"GoodsIC";
                    goodsICLabel.Visible = false;
                    goodsICLabel.Text = (relatedGood.RelatedGoods as IQIEntity).IC.ToString();

                    var goodsULabel = new Label();
                    goodsULabel.ID = @"GoodsU";
                    goodsULabel.Visible = false;
                    goodsULabel.Text = (relatedGood.RelatedGoods as IQIEntity).U.ToString();

                    e.Item.Controls.Add(goodsICLabel);
                    e.Item.Controls.Add(goodsULabel);

                    Control c = _templateHelper.Process();
                    if (c != null) e.Item.Controls.Add(c);
                }
                finally
                {
                    if (PortalController.Entity.ActiveEntitiesManager != null)
                        PortalController.Entity.ActiveEntitiesManager.Pop<IRelatedGoods>();
                }
            }


        public override string ControlName
        {
            // Localised control name, with a built-in default text when the key has no
            // translation.
            get { return PortalController.Globalization.GetText("Text.Accessories", "Příslušenství"); }
        }

        private Control unknownToken(TokenInfo tokenInfo)
        {
            // Token names are compared lower-cased.
            string tokenName = tokenInfo.TokenName.ToLowerInvariant();
            // Section tokens are handled before the visibility check, using the count of shown
            // rows and the total list length.
            if (Utils.Equals(tokenName,
                @"section"))
            {
                Control check = CommonTemplateTokenHandlers.ProcessSection(tokenInfo,
                    _currentRecNo, _relatedGoodsList.Length);
                {
                    return check;
                }
            }
            if (Utils.Equals(tokenName, @"/section"))
            {
                Control check = CommonTemplateTokenHandlers.ProcessSectionEnd(tokenInfo);
                {
                    return check;
                }
            }

            // Tokens inside a template instance that is currently hidden produce nothing.
            var instance = TemplateHelper.GetInstanceFromToken(tokenInfo);
            if (instance != null && !instance.IsCurrentVisible)
                return null;

            if (Utils.Equals(tokenName, @"shoppingcart"))
            {
                tokenInfo.Handled = true;

                Control ctrl;
                // With Ajax on, the cart control gets a client-side onclick that calls
                // placeToBasket with an IC_U identifier. With Ajax off, it gets a server click
                // handler that calls cartClick with this token.
                if (PortalController.Settings.AjaxEnabled)
                {
                    ctrl = ShopUtils.ProcessShoppingCartControl(tokenInfo, _itemEventArgs, null);

                    AttributeCollection attributes = null;
                    Control main = tokenInfo.MainControl;
                    if (main is HtmlControl)
                    {
                        attributes = (main as HtmlControl).Attributes;
                    }
                    else if (main is WebControl)
                    {
                        attributes = (main as WebControl).Attributes;
                    }

                    if (attributes != null)
                    {
                        IQIGoods goodsItem = _itemEventArgs.Item.DataItem as IQIGoods;
                        attributes[@"onclick"] +=
                            $"return QIPortalAPI.placeToBasket(event, null, '{goodsItem.IC}_{goodsItem.U}', null);";
                    }
                }
                else
                {
                    ctrl = ShopUtils.ProcessShoppingCartControl(tokenInfo, _itemEventArgs,
                        (sender, e) => { cartClick(sender, e, tokenInfo); });
                }

                Control mainControl = tokenInfo.MainControl;

                // The counter restarts at each new row. The second cart token in the same row gets
                // the ID suffix _2, the third _3, and so on, which keeps IDs unique within the
                // row.
                if (!ReferenceEquals(_lastItemEventArgs, _itemEventArgs))
                {
                    _cartsCnt = 0;
                    _lastItemEventArgs = _itemEventArgs;
                }
                _cartsCnt++;
                if (_cartsCnt > 1)
                {
                    if (mainControl != null) mainControl.ID = mainControl.ID + "_" + _cartsCnt.ToString();
                }

                return ctrl;
            }

            // Other tokens go to the shop token handlers, and their control is used only if they
            // marked the token handled.
            Control c = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
            if (tokenInfo.Handled)
                return c;

            return null;
        }

        private void unknownTemplateFieldValue(UnknownPropertyEventArgs args)
        {
            // Unknown fields are resolved against the row currently being bound.
            ShopUtils.UnknownTemplateFieldValue(_itemEventArgs, args);
        }

        private object formatFieldValue(string fieldName, object value, TokenInfo tokenInfo)
        {
            return ShopUtils.FormatFieldValue(fieldName, value, tokenInfo);
        }

        protected virtual void showDetail(object sender, EventArgs e)
        {
            // Reads IC and U from the hidden labels of the sender's parent and redirects to the
            // GoodsDetail function with both in the query string.
            string goodsIC = getControlText((sender as Control).Parent.FindControl(@"GoodsIC"));
            string goodsU = getControlText((sender as Control).Parent.FindControl(@"GoodsU"));
            PortalController.Navigation.Redirect(PortalController.Functions.GetFunctionUrl(@"GoodsDetail") + @"?GoodsIC=" + goodsIC + @"&GoodsU=" + goodsU);
        }

        private void cartClick(object sender, EventArgs e, TokenInfo tokenInfo)
        {
            // The part of the sender's ID after the first underscore becomes the index, so
            // cart_12_3 gives 12_3. An ID without an underscore is used whole.
            string index = (sender as Control).ID;
            int underscorePos = index.IndexOf(@"_");
            if (underscorePos > -1)
                index = index.Substring(underscorePos + 1);

            putIntoBasket(index, tokenInfo);
        }

        private void putIntoBasket(string index, TokenInfo tokenInfo)
        {
            RepeaterItem item = null;
            // An index that still contains an underscore is read as IC_U and matched against each
            // repeater row's goods; otherwise it is parsed as a row number into Items.
            if (index.Contains(@"_"))
            {
                long goodsIC1;
                int goodsU1;
                PortalUtils.SplitICU(index, out goodsIC1, out goodsU1);

                long goodsIC2;
                int goodsU2;
                for (int i = 0; i < accesoryList.Items.Count; i++)
                {
                    RepeaterItem rItem = accesoryList.Items[i];
                    ShopUtils.GetGoodsICU(rItem, out goodsIC2, out goodsU2);
                    if (goodsIC1 == goodsIC2 && goodsU1 == goodsU2)
                    {
                        item = rItem;
                        break;
                    }
                }
            }
            else
            {
                int intIndex = int.Parse(index);
                item = accesoryList.Items[intIndex];
            }

            // When the row's data item is not goods itself, the goods is loaded by IC and U taken
            // from the row's controls named GoodsIC/GoodsU, or else IC/U.
            var goods = item.DataItem as IQIGoods;
            if (goods == null)
            {
                Control ictrl = item.FindControl(@"GoodsIC") ??
                                item.FindControl(@"IC");
                Control uctrl = item.FindControl(@"GoodsU") ??
                                item.FindControl(@"U");

                long goodsIC = long.Parse(Utils.GetControlValue(ictrl));
                int goodsU = int.Parse(Utils.GetControlValue(uctrl));
                goods = PortalController.Entity.GetEntityByICU<IGoods>(goodsIC, goodsU) as IQIGoods;
            }

            // Representatives (virtual groups of variants) and goods with dependents cannot go straight into the basket, so the
            // visitor is sent to the detail page, with the typed quantity carried in the query
            // string.
            if (goods != null && (goods.GoodsType == (int)GoodsType.Representative || goods.DependentsCount > 0))
            {
                string queryString = string.Empty;
                decimal quantity = -1M;
                // -1 means no quantity and is kept when no control ID starts with quantity or its
                // text won't parse. A comma counts as the decimal point, so 2,5 becomes 2.5 and
                // gives ?quantity=2.5.
                Control qi = Utils.FindControlByIDStarting(item, @"quantity", true, true);
                if (qi != null &&
                    !decimal.TryParse(Utils.GetControlValue(qi).Replace(@",", @"."), System.Globalization.NumberStyles.Number,
                        System.Globalization.NumberFormatInfo.InvariantInfo, out quantity))
                    quantity =
                        -1M;
                if (quantity > -1M)
                    queryString = @"?quantity=" +
                                  quantity.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);

                string url = ShopUtils.CreateDetailLink(goods, null) + queryString;
                PortalController.Navigation.Redirect(url);
            }
            else
            {
                // Otherwise the basket is updated from the row and the input fields go through
                // handleInputFields. The posted firstGoods value is then stored on the ticket and
                // the current URL is reloaded.
                ShopController.Basket.UpdateBasketFromGoodsRepeaterItem(item);

                processEditControls(item, handleInputFields);

                PortalController.GetTicket().Items[@"goodsList.firstGoods"] = base.GetRequestValueByControlId(
                    "firstGoods");
                PortalController.Navigation.RedirectToCurrentUrl(Request);
            }
        }

        private bool handleInputFields(Control edit, string fullName, string entityName, string attrName, string value)
        {
            // Only BasketItem fields are handled: the value becomes the note on the basket line
            // for the goods of the nearest enclosing repeater row.
            if (Utils.Equals(entityName, @"BasketItem"))
            {
                if (_basketItemMapper == null)
                    _basketItemMapper = EntityHelper.GetEntityPropertyMapper<IBasketItem>();

                Control parent = edit.Parent;
                RepeaterItem ri = parent as RepeaterItem;
                // Walks up from the edit control until a RepeaterItem is found or there are no
                // more parents.
                while (parent != null && ri == null)
                {
                    parent = parent.Parent;
                    ri = parent as RepeaterItem;
                }

                if (ri != null)
                {
                    long goodsIC;
                    int goodsU;
                    ShopUtils.GetICUFromRepeaterItem(ri, out goodsIC, out goodsU);

                    var basket = ShopController.Basket.GetBasket() as IQIBasket;
                    if (basket != null)
                    {
                        IBasketItem item = basket.GetItemByGoodsICU(goodsIC, goodsU);
                        if (item != null)
                        {
                            // Empty text counts as no note, and the item is saved only when the
                            // note actually changes.
                            if (Utils.Equals(string.Empty, value)) value = null;
                            if (!Utils.Equals(item.ItemNote, value))
                            {
                                item.ItemNote = value;
                                EntityHelper.SaveEntity(item);
                            }
                        }
                    }
                }
            }


            // Returns true on every path, whether or not anything was handled.
            return true;
        }


        #region ITokenAware Members

        public void SetToken(TokenInfo tokenInfo)
        {
            setToken(tokenInfo);
        }


        /// <summary>
        /// Overridable; stores the token for OnLoad to read.
        /// </summary>
        protected virtual void setToken(TokenInfo tokenInfo)
        {
            _tokenInfo = tokenInfo;
        }

        #endregion
    }
}
