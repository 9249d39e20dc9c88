/*
 * Shows the basket contents as a templated summary: a header, one item template per basket line, a
 * footer, and a part that differs for anonymous and signed-in users. Everything is built in
 * OnInit. An empty basket shows an empty notice, and a missing shipment or payment choice shows a
 * message. Otherwise the templates are processed around the dataList repeater and the user part is
 * placed before the finish-order button. ItemDataBound fills each line's template with its goods
 * and basket item, while unknownToken and formatFieldValue finish tokens and field values.
 */
using System;
using System.Configuration;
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

namespace FENDANIA.Shop.Controls
{
    public class BasketSummary : QIUserControl
    {
        private TemplateHelper _itemTemplateHelper;
        private TemplateHelper _authorizedPartHelper;
        private TemplateHelper _headerTemplateHelper;
        private TemplateHelper _footerTemplateHelper;
        private IBasketItem[] _basketItems;
        protected Repeater dataList;
        protected Panel authorizedPart;
        private IQIGoods _goods;
        protected Panel anonymousUserInfo;
        protected HtmlGenericControl emptyInfo;
        protected HtmlInputSubmit btn_finishOrder;
        protected HtmlInputSubmit btn_basket;
        RepeaterItemEventArgs _itemEventArgs = null;

        #region Initialization

        public BasketSummary()
        {
            FunctionName = "BasketSummary";
        }

        protected override void OnInit(EventArgs e)
        {
            string modulePath = getModulePath();
            _headerTemplateHelper = new TemplateHelper(Page, modulePath, @"BasketSummaryListHeader.htm", unknownToken, null, null);
            _footerTemplateHelper = new TemplateHelper(Page, modulePath, @"BasketSummaryListFooter.htm", unknownToken, null, null);
            _itemTemplateHelper = new TemplateHelper(Page, modulePath, @"BasketSummaryListItem.htm", unknownToken, null, null);
            // Starts with no template name; the name is set just below from the user's state.
            _authorizedPartHelper = new TemplateHelper(Page, modulePath, @"", null, null, null);

            IUser user = PortalController.GetUser();
            IBasket basket = ShopController.Basket.GetBasket();
            IQIBasket iqBasket = basket as IQIBasket;
            _basketItems = basket.GetItems(false, true);

            if (user == null || user.IsAnonymous)
            {
                _authorizedPartHelper.TemplateName = @"BasketSummaryAnonymous.htm";
            }
            else
            {
                _authorizedPartHelper.TemplateName = @"BasketSummaryUser.htm";
            }

            // All four helpers share one field formatter.
            _footerTemplateHelper.FormatFieldValueHandler = _itemTemplateHelper.FormatFieldValueHandler = _headerTemplateHelper.FormatFieldValueHandler =
                _authorizedPartHelper.FormatFieldValueHandler = formatFieldValue;

            // Base initialization runs first, and the code below then works with authorizedPart,
            // dataList and emptyInfo.
            base.OnInit(e);

            var goodsListFromBasket = ShopController.Goods.GetGoodsListFromBasket();
            // With no goods in the basket, the authorized part is hidden and the emptyInfo element
            // is shown. If the markup has no emptyInfo element, a localised text is appended
            // instead.
            if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(goodsListFromBasket))
            {
                authorizedPart.Visible = false;
                if (emptyInfo != null)
                    emptyInfo.Visible = true;
                else
                {
                    string message = PortalController.Globalization.GetText("Text.EmptyBasket", @"Košík je prázdný");
                    Controls.Add(new LiteralControl(message));
                }
            }
            else
            {
                IQIShipmentService shipment;
                IQIPaymentService payment;
                ShopController.PaymentShipment.GetPaymentShipmentServices(out shipment, out payment);
                // The shipment check passes when there is no method, when the method's transport
                // process IC is 0, or when that IC is positive and the basket has a transport
                // location. For example, process 5 with location 0 fails.
                bool check = true;
                if (shipment != null)
                {
                    var method = shipment.ShipmentMethod;
                    check = method == null || method.TransportProcessIC == 0 ||
                            (method.TransportProcessIC > 0 && iqBasket.TransportLocationIC > 0);
                }

                // The order part is hidden when shipment or payment is unchosen while such methods
                // exist, or when the transport check failed; the message is added to the first
                // child control.
                if ((shipment == null && EntityHelper.GetEntitiesCount<IShipmentMethod>() > 0) ||
                    (payment == null && EntityHelper.GetEntitiesCount<IPaymentMethod>() > 0) || !check)
                {
                    authorizedPart.Visible = false;

                    HtmlGenericControl msg = new HtmlGenericControl("h2");
                    msg.Attributes["class"] = "ShipmentPaymentNotSelMsg";
                    msg.InnerHtml = PortalController.Globalization.GetText("Text.ShipmentPaymentNotSel",
                        "Není vybrán způsob dopravy nebo úhrady.");
                    Controls[0].Controls.Add(msg);
                }
                else
                {
                    // Header, repeater and footer are placed as in the accessory list: the header
                    // goes at the repeater's index and the footer right after the repeater.
                    int pos = dataList.Parent.Controls.IndexOf(dataList);
                    _headerTemplateHelper.AddEntity("Basket", basket);
                    Control header = _headerTemplateHelper.Process();
                    if (header != null) dataList.Parent.Controls.AddAt(pos, header);

                    _itemTemplateHelper.AddEntity("Basket", basket);
                    dataList.ItemDataBound += ItemDataBound;
                    dataList.DataSource = _basketItems;
                    dataList.DataBind();

                    _footerTemplateHelper.AddEntity("Basket", basket);
                    Control footer = _footerTemplateHelper.Process();
                    if (footer != null) dataList.Parent.Controls.AddAt(header == null ? pos + 1 : pos + 2, footer);

                    if (_authorizedPartHelper != null)
                    {
                        Control authorizedCtrl = _authorizedPartHelper.Process();
                        if (authorizedCtrl != null)
                        {
                            // The user-specific part goes just before the finish-order button when
                            // there is one, otherwise at the end of authorizedPart.
                            if (btn_finishOrder != null)
                                authorizedPart.Controls.AddAt(authorizedPart.Controls.IndexOf(btn_finishOrder), authorizedCtrl);
                            else
                                authorizedPart.Controls.Add(authorizedCtrl);
                        }
                    }

                    markExpiresImmediately();
                }
            }
        }

        protected virtual void ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            _itemEventArgs = e;
            IQIBasketItem item = e.Item.DataItem as IQIBasketItem;
            _goods = item.Goods as IQIGoods;
            _itemTemplateHelper.AddEntity("Goods", _goods);
            _itemTemplateHelper.DefaultEntity = _goods;

            // The goods' distinguishing attributes are set to the values stored on this basket
            // line, so the template shows the chosen variant.
            QIGoodsDistingAttrs qid = ShopController.Goods.GetGoodsDistingAttrs(_goods);
            if (qid != null)
                qid.SetAttributesCurrentValues(item.DistingAttrValues);

            _itemTemplateHelper.AddEntity("BasketItem", item);
            Control c = _itemTemplateHelper.Process();
            if (c != null) e.Item.Controls.Add(c);

            // _goods is cleared once the row is rendered.
            _goods = null;
        }

        #endregion

        #region Token Handling
        Control unknownToken(TokenInfo tokenInfo)
        {
            var instance = TemplateHelper.GetInstanceFromToken(tokenInfo);
            if (instance != null && !instance.IsCurrentVisible)
                return null;

            Control ctrl = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
            if (tokenInfo.Handled)
                return ctrl;

            return null;
        }

        object formatFieldValue(string fieldName, object value, TokenInfo tokenInfo)
        {
            // Basket.DeliveryDate, matched in any case, is formatted with the configured
            // DateFormat when its value is a DateTime, falling back to dd.MM.yyyy. All other
            // fields go to the shop formatter.
            if (@"Basket.DeliveryDate".Equals(fieldName, StringComparison.InvariantCultureIgnoreCase) && value is DateTime)
            {
                DateTime dt = (DateTime)value;
                return PortalController.FormatDateTime(dt, PortalController.Configuration.GetConfigurationValue(@"DateFormat") ?? @"dd.MM.yyyy");
            }

            return ShopUtils.FormatFieldValue(fieldName, value, tokenInfo);
        }
        #endregion

    }
}
