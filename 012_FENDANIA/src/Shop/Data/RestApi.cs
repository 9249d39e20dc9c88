/*
 * A routed page that serves a small JSON cart API. OnInit makes sure the portal is initialized
 * when no basket can be obtained. OnLoad dispatches on the route's "agenda" value, and only "cart"
 * is handled. HandleCartApi adds goods to the basket or sets their quantity, then writes
 * {"result": "0"} or {"result": "1"} as a literal control.
 */
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.SessionState;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;
using TELVINIA.Utils.Web;
using TELVINIA.Utils.Xml;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Extensions;

namespace FENDANIA.Shop.Data
{
    public class RestApi : Page, IRequiresSessionState
    {
        protected override void OnInit(System.EventArgs e)
        {
            // A null or non-IQIBasket basket is taken as the sign that the portal has not been
            // initialized for this request.
            var basket = ShopController.Basket.GetBasket() as IQIBasket;
            if (basket == null)
                PortalController.Initialization.Initialize();
        }

        protected override void OnLoad(System.EventArgs e)
        {
            string agenda = this.Page.RouteData.Values["agenda"] as string;
            string action = this.Page.RouteData.Values["action"] as string;

            // The route must supply "agenda": a null value throws at ToLowerInvariant. Unknown
            // agendas produce no output.
            switch (agenda.ToLowerInvariant())
            {
                case "cart":
                    HandleCartApi(action);
                    break;
                default:
                    return;
            }
        }

        protected void HandleCartApi(string action)
        {
            Response.ContentType = "application/json";
            string result = "0";
            // Action names are compared case-insensitively. Any action other than add or update
            // leaves result at "0".
            bool add = "add".Equals(action, System.StringComparison.OrdinalIgnoreCase);
            bool update = "update".Equals(action, System.StringComparison.OrdinalIgnoreCase);
            if (add || update)
            {
                long goodsIC = 0;
                int goodsU = 0;
                IQIGoods goods = null;
                string goodsICU = Request["id"];
                if (!string.IsNullOrEmpty(goodsICU))
                {
                    // An "id" value is split into the IC and U parts used for the basket and
                    // entity lookups below.
                    PortalUtils.SplitICU(goodsICU, out goodsIC, out goodsU);
                }
                else
                {
                    // id missing, try with code
                    string code = Request["code"];
                    // Without an id, the goods are looked up by the entity property mapped to
                    // "Code".
                    goods = EntityHelper.GetEntity<IQIGoods>(EntityHelper.GetMappedEntityProperytName<IQIGoods>("Code"), code);
                }

                string q = Request["quantity"];
                // Quantity must be an integer. A missing or non-integer value falls back to 1.
                if (string.IsNullOrEmpty(q) || !int.TryParse(q, out int quantity))
                {
                    quantity = 1;
                }

                var basket = ShopController.Basket.GetBasket() as IQIBasket;
                var itm = basket?.GetItemByGoodsICU(goodsIC, goodsU);
                if (itm == null)
                {
                    // item not found in cart
                    if (goods == null)
                        goods = PortalController.Entity.GetEntityByICU<IQIGoods>(goodsIC, goodsU);
                    if (goods != null)
                    {
                        ShopController.Basket.AddOrUpdateBasketItem(goods, quantity);
                        result = "1";
                    }
                }
                else
                {
                    // already exists in cart, update quantity
                    basket.RemoveItem(itm);

                    if (add)
                    {
                        ShopController.Basket.AddOrUpdateBasketItem(itm.Goods, itm.Quantity + quantity);
                        result = "1";
                    }
                    else
                    {
                        ShopController.Basket.AddOrUpdateBasketItem(itm.Goods, quantity);
                        result = "1";

                    }
                }
            }

            this.Controls.Add(new LiteralControl("{ \"result\": \"" + result + "\" }"));
        }
    }
}
