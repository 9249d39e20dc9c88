/*
 * Lets a shopper type a goods code and a quantity and add the goods to the basket in one step.
 * OnLoad hooks the click handler onto whichever button kind btn_quickBasket is and, on first load,
 * prefills the boxes from QIShopGoods and quantity. The click handler searches the configured
 * attributes exactly or by pattern, widens to a contains search when nothing matches, and
 * redirects to BasketGoodsSelect on several matches or to the detail page when the single match
 * cannot go straight into the basket. Otherwise it applies the token's Multiplier, adds the goods
 * and redirects to BasketList.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Data;
using System.Globalization;
using TELVINIA.Web;

namespace FENDANIA.Shop.Controls
{
    public class ShoppingCartQuickAdd : QIUserControl, ITokenAware
    {
        /// <summary>
        /// The button may be an HtmlButton, an HtmlInputButton or any IButtonControl. OnLoad checks
        /// for them in that order.
        /// </summary>
        protected Control btn_quickBasket;

        /// <summary>
        /// The token is set through SetToken. Only its Multiplier property and its template helper
        /// are used.
        /// </summary>
        private TokenInfo _tokenInfo = null;

        protected LabelEx lbl_Goods_Code;
        protected TextBox edt_GoodsID;
        protected LabelEx lbl_OrderItem_Quantity;
        protected TextBox edt_quantity;

        protected override void OnInit(EventArgs e)
        {
            // View state is switched off before base init runs. Posted text box values still
            // return through post data, and the button handler is re-attached on every load.
            this.EnableViewState = false;
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // nastaví text tlačítka
            if (btn_quickBasket == null)
            {
                HtmlInputButton btn = new HtmlInputButton();
                btn.Attributes["class"] = "StandardButton QuickBasketAddButton CartQuickAddButton";
            }
            HtmlButton htmlButton = btn_quickBasket as HtmlButton;
            HtmlInputButton htmlInputButton = btn_quickBasket as HtmlInputButton;

            // Each button kind sets its caption differently (InnerText, Value or Text), but all of
            // them route to the same click handler.
            if (htmlButton != null)
            {
                htmlButton.InnerText = PortalController.Globalization.GetText("Text.AddInBasket", "Přidat");
                htmlButton.ServerClick += new EventHandler(btn_quickBasket_Click);
            }
            else if (htmlInputButton != null)
            {
                htmlInputButton.Value = PortalController.Globalization.GetText("Text.AddInBasket", "Přidat");
                htmlInputButton.ServerClick += new EventHandler(btn_quickBasket_Click);
            }
            else
            {
                IButtonControl btn = btn_quickBasket as IButtonControl;
                if (btn != null)
                {
                    btn.Text = PortalController.Globalization.GetText("Text.AddInBasket", "Přidat");
                    btn.Click += new EventHandler(btn_quickBasket_Click);
                }
            }

            // Prefilling happens only on the first request, so a postback keeps what the user
            // typed. When both values arrive, focus ends on the quantity box.
            if (!Page.IsPostBack)
            {
                if (Request["QIShopGoods"] != null)
                {
                    edt_GoodsID.Text = Request["QIShopGoods"];
                    edt_quantity.Focus();
                }

                if (Request["quantity"] != null)
                {
                    edt_quantity.Text = Request["quantity"];
                    edt_quantity.Focus();
                }
            }
        }
               
        protected override void OnPreRender(EventArgs e)
        {
            // nastaví handler enterkeyhandler pro pole GoodsID
            setEnterKeyHandler(edt_GoodsID, btn_quickBasket);

            // nastaví handler enterkeyhandler pro pole quantity
            setEnterKeyHandler(edt_quantity, btn_quickBasket);

            base.OnPreRender(e);
        }

        /// <summary>
        /// Handler události při kliknutí na tlačítko.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_quickBasket_Click(object sender, EventArgs e)
        {
            string url = null;
            // The selection page URL is built up front for the multi-match redirects. If the
            // function is missing or has no name, url stays null.
            IQIFunction function = PortalController.Functions.GetFunction("BasketGoodsSelect");

            if (function != null && !string.IsNullOrEmpty(function.Name))
            {
                url = PortalController.Settings.UseShortUrls ? string.Format("~/{0}", function.Name.CreateWebName("")) : string.Format("~/{0}.aspx", function.Name.CreateWebName(""));
            }

            // User wildcards are mapped to SQL LIKE syntax: '*' becomes '%', a literal '_' is
            // bracketed as '[_]', and '?' becomes '_'. Example: "AB*" becomes "AB%", which
            // switches the operator to Bw; "A_B" becomes "A[_]B".
            string searchValue = edt_GoodsID.Text.Replace('*', '%').Replace("_", "[_]").Replace('?', '_');
            string searchValue2 = searchValue;
            ComparsionOperator op = ComparsionOperator.Eq;
            // If the mapped value is not seen as containing a wildcard but still holds an
            // underscore, the exact lookup uses the text exactly as typed instead of the escaped
            // value.
            if (SqlHelper.ContainsWildcard(searchValue)) op = ComparsionOperator.Bw;
            else if (searchValue.IndexOf("_") > -1) searchValue2 = edt_GoodsID.Text; // pokud obsahuje '_', pak bereme hledanou hodnotu vcetne escapovacich symbolu 

            // množství
            decimal quantity;

            // An empty quantity means 1. A value that fails decimal.TryParse, or is zero or
            // negative, shows an error message and stops.
            if (string.IsNullOrEmpty(edt_quantity.Text)) quantity = decimal.One;
            else
            {
                if (!decimal.TryParse(edt_quantity.Text, out quantity) || (quantity <= decimal.Zero))
                {
                    HtmlGenericControl div = new HtmlGenericControl();
                    div.Controls.Add(new LiteralControl("<span class=\"ErrorMessage\">" + PortalController.Globalization.GetText("Text.InvalidQuantity", "Neplatná hodnota množství.") + "</span>"));
                    this.Controls.Add(div);
                    edt_quantity.Focus();
                    return;
                }
            }

            // This is the same setting BasketGoodsSelect uses, so the redirect target searches the
            // same attributes.
            var attributes = PortalController.Configuration.GetConfigurationValue(null, "QuickBasket.Attributes", "Code");
            if (string.IsNullOrEmpty(attributes))
            {
                attributes = "Code";
            }
            string[] attArray = attributes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            Condition condition = null;

            for (int index = 0; index < attArray.Length; index++)
            {
                string attName = attArray[index].Trim();
                Condition cond = new SqlEntityCondition(attName, searchValue2, op);
                condition = (condition == null) ? cond : condition.Or(cond);
            }

            EntitySelectQueryArgs egoArgs = new EntitySelectQueryArgs();
            egoArgs.Where = condition;
            IGoods[] goods = EntityHelper.GetEntities<IGoods>(egoArgs);

            // případně uděláme hledání s % - tj. LIKE
            var goodsFactory = EntityHelper.GetEntityFactory<IGoods>();

            if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(goods))
            {
                // As a fallback, a value without wildcards is wrapped as a contains pattern: "123"
                // becomes "%123%". It is then searched with Bw on the factory-mapped property
                // names.
                if (!SqlHelper.ContainsWildcard(searchValue)) searchValue = "%" + searchValue + "%";
                condition = null;

                for (int index = 0; index < attArray.Length; index++)
                {
                    string attName = attArray[index].Trim();
                    Condition cond = new SqlEntityCondition(goodsFactory.MapEntityToFactoryProperty(attName), searchValue, ComparsionOperator.Bw);
                    condition = (condition == null) ? cond : condition.Or(cond);
                }

                // Only the count is fetched first. Zero matches end silently, one match is loaded,
                // and more go to the selection page with the pattern and the quantity.
                var count = EntityHelper.GetEntitiesCount<IGoods>(condition);
                if (count == 0) return;
                if (count == 1)
                {
                    egoArgs = new EntitySelectQueryArgs();
                    egoArgs.Where = condition;
                    goods = EntityHelper.GetEntities<IGoods>(egoArgs);
                }
                else
                {
                    string addCount = string.Empty;
                    // The quantity is written in invariant format, so 2.5 always travels as "2.5"
                    // whatever the culture.
                    if (quantity > 0m) addCount = "quantity=" + quantity.ToString(NumberFormatInfo.InvariantInfo);
                    if (!string.IsNullOrEmpty(addCount)) addCount = "&" + addCount;

                    PortalController.Navigation.Redirect(string.Format("{0}?QIShopGoodsCode={1}&QIShopOp=L{2}", url,  HttpUtility.UrlEncode(searchValue), addCount)); 
                    return;
                }
            }

            // podle odkud dostaneme více záznamů přesměrujeme na BasketGoodsSelect.aspx
            // jednu část přes QIShopGoodsCode + QIShopOp=EQ
            // druhou přes QIShopGoodsCode + QIShopOp=L
            if (goods.Length > 1)
            {
                // The operator passed tells the selection page to repeat the same kind of match.
                // There only L selects Bw; EQ leaves Eq.
                if (op == ComparsionOperator.Bw)
                {
                    PortalController.Navigation.Redirect(string.Format("{0}?QIShopGoodsCode={1}&QIShopOp=L", url, HttpUtility.UrlEncode(searchValue)));
                }
                else
                {
                    PortalController.Navigation.Redirect(string.Format("{0}?QIShopGoodsCode={1}&QIShopOp=EQ", url, HttpUtility.UrlEncode(searchValue)));
                }
                return;
            }

            // pokud máme nalezeno jediné zboží, tak otestujeme, že to je zboží nebo varianta zboží
            IQIGoods item = goods[0] as IQIGoods;
            // Goods that are neither plain goods nor a variant, or that have distinguishing
            // attributes, go to their detail page with the quantity appended, for example
            // "?quantity=3".
            if (((item.GoodsType != GoodsTypes.Goods) && !item.IsVariant) || item.HasDistingAttrs)
            {
                string addCount = string.Empty;
                if (quantity > 0m) addCount = "?quantity=" + quantity.ToString(NumberFormatInfo.InvariantInfo);
                string detailUrl = ShopUtils.CreateDetailLink(item, null) + addCount;
                PortalController.Navigation.Redirect(detailUrl);
                return;
            }

            // pokud má token parametr Multiplier, pak násobím tímto parametrem vkládané množství
            if ((_tokenInfo != null) && _tokenInfo.HasProperty("Multiplier"))
            {
                IEntity goodsEntity = null;
                // The template's Goods entity is temporarily swapped for the found item while
                // Multiplier is read. The previous entity is then put back, or removed if there
                // was none.
                TemplateHelper templateHelper = TemplateHelper.GetInstanceFromToken(_tokenInfo);
                if (templateHelper != null)
                {
                    goodsEntity = templateHelper.GetEntity("Goods");
                    templateHelper.AddEntity("Goods", item);
                }

                // A comma is accepted as the decimal separator: "2,5" parses to 2.5, so an entered
                // 4 becomes 10.
                decimal multipl = decimal.Parse(_tokenInfo.GetPropertyValue("Multiplier", true).Replace(",", "."), NumberStyles.Number, NumberFormatInfo.InvariantInfo);

                quantity *= multipl;

                if (templateHelper != null)
                {
                    if (goodsEntity == null) templateHelper.RemoveEntity("Goods");
                    else templateHelper.AddEntity("Goods", goodsEntity);
                }
            }

            // přidám zboží do košíku
            bool incrementQuantity = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "Basket.IncrementQuantity", "false"));

            // With Basket.IncrementQuantity false, the amount already in the basket is added
            // before saving: 3 in the basket plus 2 entered gives 5. With it true, the entered
            // amount is passed unchanged.
            if (!incrementQuantity) quantity += ShopController.Goods.GetQuantityInBasket(item);
            ShopController.Basket.AddOrUpdateBasketItems(new IGoods[] { item }, new decimal[] { quantity });

            // a přejdu na košík
            PortalController.Navigation.Redirect(PortalController.Functions.GetFunctionUrl("BasketList"));
        }
        
        /// <summary>
        /// This is called with the template token that hosts the control. It must run before the
        /// click for Multiplier to take effect.
        /// </summary>
        public void SetToken(TokenInfo tokenInfo)
        {
            _tokenInfo = tokenInfo;
        }

    }
}
