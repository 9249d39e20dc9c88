using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using TELVINIA.Utils;
using TELVINIA.Web;
using static FENDANIA.Shop.ShopController;
using static FENDANIA.Shop.ShopController.ExchangeRates;
using PaymentShipmentController = FENDANIA.Shop.ShopController.PaymentShipment;
using System.Web.UI.HtmlControls;

namespace FENDANIA.Shop.Controls
{
    public class PaymentShipment : QIUserControl
    {
        List<string> _scripts = new List<string>();
        private IQIUser _user = null;
        private RepeaterItemEventArgs _itemEventArgs = null;

        protected Repeater dataList;
        protected Control authorizedPart;

        protected TextBox userName;
        protected TextBox email;
        protected TextBox companyRegId;
        protected TextBox VATRegId;
        protected TextBox street;
        protected TextBox city;
        protected TextBox postalCode;
        protected TextBox country;


        protected HtmlInputSubmit btn_continue;
        protected HtmlInputSubmit btn_basket;

        protected Control nextStepControl;
        protected Control paymentControl;
        protected Control shipmentControl;

        public HiddenField selShipment;
        public HiddenField selPayment;

        private TemplateHelper _itemTemplateHelper = null;

        IBasketItem[] _basketItems;
        IQIGoods _goods;

        int _basketCount;
        decimal _basketTotalPriceInclVAT = 0;
        decimal _basketTotalPriceExclVAT = 0;
        decimal _basketTotalQuantity = 0;
        decimal _basketVolumeDiscount = 0;
        decimal _basketOrderDiscount = 0;
        decimal _basketTotalPriceWithDiscount;

        bool _showNegativeItems;
        bool _hasLocationSelector = false;

        TokenInfo _paymentToken;
        TokenInfo _shipmentToken;

        IList<PaymentShipmentController.PaymentDef> _paymentDefs;
        IList<PaymentShipmentController.ShipmentDef> _shipmentDefs;

        protected HtmlInputSubmit btn_test;

        public PaymentShipment()
        {
            FunctionName = "PaymentShipment";
        }

        protected override void OnInit(EventArgs e)
        {
            checkFunctionAccessRights();

            if (authorizedPart == null)
                authorizedPart = this;
            if (!PortalController.Security.IsAccessible("OrderCompleted"))
            {
                authorizedPart.Controls.Clear();

                HtmlGenericControl noRights = new HtmlGenericControl("h2");
                noRights.Attributes["class"] = "eShop_NoOrderRightsMsg";
                noRights.InnerHtml = PortalController.Globalization.GetText("Text.NoOrderRights", "Nemáte oprávnění na dokončení objednávky.");
                authorizedPart.Controls.Add(noRights);
            }
            else
            {
                _user = PortalController.GetUser() as IQIUser;
                if(_user.Active == (int)UserActiveStates.RegLoginAllowed)
                {
                    authorizedPart.Controls.Clear();
                    HtmlGenericControl tmpLogged = new HtmlGenericControl("h2");
                    tmpLogged.Attributes["class"] = "TemporaryLoginMsg";
                    tmpLogged.InnerHtml = PortalController.Globalization.GetText("Text.RegNotConfirmed", "Vyčkejte do potvrzení Vaší registrace ze strany provozovatele.");
                    authorizedPart.Controls.Add(tmpLogged);
                }
                else
                {
                    _showNegativeItems = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("eShop", "ShowNegativePaymentShipmentItems", "false"));

                    IBasket _basket = ShopController.Basket.GetBasket();
                    ShopController.Basket.GetBasketInfo(true, out _basketCount, out _basketTotalQuantity, out _basketTotalPriceExclVAT, out _basketTotalPriceInclVAT, out _basketVolumeDiscount, out _basketOrderDiscount);
                    if (PortalController.Settings.ShopPricesInclVAT)
                        _basketTotalPriceWithDiscount = ShopController.Basket.GetTotalPriceWithDiscount(_basketTotalPriceInclVAT, _basketVolumeDiscount, _basketOrderDiscount);
                    else
                        _basketTotalPriceWithDiscount = ShopController.Basket.GetTotalPriceWithDiscount(_basketTotalPriceExclVAT, _basketVolumeDiscount, _basketOrderDiscount);

                    string tplPath = getModulePath();
                    TemplateHelper header = new TemplateHelper(Page, tplPath, "PaymentShipmentListHeader.htm", unknownToken, null, unknownTemplateFieldValue);
                    TemplateHelper footer = new TemplateHelper(Page, tplPath, "PaymentShipmentListFooter.htm", unknownToken, null, unknownTemplateFieldValue);
                    _itemTemplateHelper = new TemplateHelper(Page, tplPath, "PaymentShipmentListItem.htm", unknownToken, null, unknownTemplateFieldValue);

                    header.FormatFieldValueHandler = footer.FormatFieldValueHandler = _itemTemplateHelper.FormatFieldValueHandler = formatFieldValue;
                    header.TokenProcessedHandler = footer.TokenProcessedHandler = _itemTemplateHelper.TokenProcessedHandler = TokenProcessed;

                    base.OnInit(e);

                    IGoods[] goodsList = ShopController.Goods.GetGoodsListFromBasket();
                    if(TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(goodsList))
                    {
                        authorizedPart.Visible = false;
                        return;
                    }

                    PaymentShipmentController.GetPaymentsShipments(out _shipmentDefs, out _paymentDefs);
                    if(_shipmentDefs == null || _shipmentDefs.Count == 0)
                    {
                        var shipmentId = Utils.FindControlByID(this, "ShipmentID", true);
                        var paymentId = Utils.FindControlByID(this, "PaymentID", true);
                        if(shipmentId != null && paymentId != null)
                        {
                            // Vlozeni skrytych HiddenField na misto ShipmentID a PaymentID
                            selShipment = new HiddenField { ID = "SelectedShipment", Value = getControlText(shipmentId) };
                            selPayment = new HiddenField { ID = "SelectedPayment", Value = getControlText(paymentId) };
                            captchaControl = null;
                            saveData(this, new EventArgs()); // Ulozi a provede presmerovani na dalsi krok
                        }
                        else
                        {
                            // V sablone pro danou funkci jsou vynechany tokeny Captcha a ShipmentsList, neprovadime zadne zmeny
                            if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(PaymentShipmentController.GetAllPaymentMethods()) && TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(PaymentShipmentController.GetAllShipmentMethods()))
                            {
                                if (Request["navPrev"] == "1")
                                {
                                    PortalController.Navigation.RedirectToPreviousAction();
                                }
                                doRedirect();
                            }
                        }

                        // V tabulce ShipmentMethodPaymentMethod je navazany nejaky zpusob dopravy nebo platby,
                        //	ale zadny ze standardnich zpusobu navigace (definovane ve Functions.xml) nebyl nalezen
                        //	(tj. pokud byl spusten navigacni mechanizmus na formular, musi existovat nejaky zpusob dopravy nebo platby).
                        // A pokud se podarilo zachytit jeste nejaky token, tak zobrazime chybu.
                        writeErrorMessage(PortalController.Globalization.GetText("Text.NoMatchingShipmentPayment", "Nenalezen žádný odpovídající způsob dopravy a platby. Kontaktujte prosím provozovatele."));
                        return;
                    }

                    _shipmentDefs = _shipmentDefs.OrderBy(x => x.Method.Order).ToList();
                    if (_paymentDefs != null)
                    {
                        _paymentDefs = _paymentDefs.OrderBy(x => x.Method.Order).ToList();
                    }

                    if(dataList == null)
                    {
                        dataList = new Repeater();
                        Controls.Add(dataList);
                    }

                    var pos = dataList.Parent.Controls.IndexOf(dataList);

                    _basketItems = _basket.GetItems(false, true);

                    header.AddEntity("Basket", _basket);
                    Control hdr = header.Process();
                    if(hdr != null)
                        dataList.Parent.Controls.AddAt(pos, hdr);

                    List<IBasketItem> itemList = new List<IBasketItem>();
                    if(_basketItems != null)
                        itemList.AddRange(_basketItems);

                    _itemTemplateHelper.AddEntity("Basket", _basket);
                    dataList.ItemDataBound += new RepeaterItemEventHandler(ItemDataBound);
                    dataList.DataSource = itemList;
                    dataList.DataBind();

                    footer.AddEntity("Basket", _basket);
                    Control ftr = footer.Process();
                    if(ftr != null)
                        dataList.Parent.Controls.AddAt(hdr == null ? pos + 1 : pos + 2, ftr);

                    if(btn_basket != null)
                    {
                        btn_basket.ServerClick += new EventHandler(gotoBasket);
                        btn_basket.Value = PortalController.Functions.GetFunctionShortName("BasketList", btn_basket.Value);
                    }

                    if (btn_continue != null)
                    {
                        btn_continue.ServerClick += new EventHandler(saveData);
                        btn_continue.Value = PortalController.Globalization.GetText("Text.Continue", btn_continue.Value);
                    }

                    // V šabloně PaymentShipment*.htm není požadován token ShipmentsList ani PaymentsList
                    if (shipmentControl == null && paymentControl == null)
                    {
                        var shipmentId = Utils.FindControlByID(this, "ShipmentID", true);
                        var paymentId = Utils.FindControlByID(this, "PaymentID", true);
                        if (shipmentId == null && paymentId == null)
                        {
                            if (Request["navPrev"] == "1")
                            {
                                PortalController.Navigation.RedirectToPreviousAction();
                            }
                            doRedirect();
                        }
                    }

                    if (btn_test != null)
                        btn_test.ServerClick += btn_test_ServerClick;
                }
            }
        }

        private void btn_test_ServerClick(object sender, EventArgs e)
        {
            var user = PortalController.User.CurrentUser as IQIUser;
            var org = user.Organization;
            if (org != null)
            {
                org["DealerCategoryIC"] = 85635;
                org["DealerCategoryU"] = 999;
                foreach (IQIBasketItem item in FENDANIA.Shop.ShopController.Basket.GetBasket().Items)
                {
                    var priceInfo = ShopController.Goods.GetGoodsOrganizationPriceInfo(item.Goods, item.Quantity);
                    item.PriceInclVAT = priceInfo.PriceInclVAT;
                    item.PriceExclVAT = priceInfo.PriceExclVAT;
                }
                PortalController.Navigation.RedirectToCurrentUrl(Request);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // When called within the Next action, we must execute it after data source is bound (thus postpone the execution to LoadComplete event).
            // Otherwise it would try to create singleton twice what leads to its incorrect state.
            Page.LoadComplete += (a, b) =>
            {
                if ("Next".Equals(navigationAction))
                    saveData(this, new EventArgs());
            };

            createScripts();
        }

        /// <summary>
        /// Creates the scripts responsible for checking if an item was selected
        ///   and preselecting shipment or payment item from Basket.
        /// </summary>
        private void createScripts()
        {
            // Vlozeni skrytych hodnot
            selShipment = new HiddenField { ID = "SelectedShipment" };
            selPayment = new HiddenField { ID = "SelectedPayment" };
            Controls.Add(selShipment);
            Controls.Add(selPayment);

            var serializer = new Newtonsoft.Json.JsonSerializer();
            serializer.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;

            Page.PreRender += (a, b) =>
            {
                if (_shipmentDefs == null || _shipmentDefs.Count == 0)
                    return; // No methods available

                // Predvyplneni nize prevedenych hodnot
                var service = PortalController.GetService<IPortalPersistence>();
                if(service != null)
                {
                    selShipment.Value = service.Get("SelectedShipment", null, PortalController.User.CurrentUserId);
                    selPayment.Value = service.Get("SelectedPayment", null, PortalController.User.CurrentUserId);
                }
                _scripts.Add($"QIShop.paymentShipment.selectedShipmentElemId = '{selShipment.ClientID}';\n");
                _scripts.Add($"QIShop.paymentShipment.selectedPaymentElemId = '{selPayment.ClientID}';\n");

                var priceInBaseCurrency = _shipmentToken != null ? _shipmentToken.GetPropertyValue("ShowPricesInclVAT") : null;

                // Prevod relevantnich dat vyberu do vhodne formy pro JavaScript
                var redefService = PortalController.GetService<IAttrValueRedefinitionsController>();
                for (int i = 0; i < _shipmentDefs.Count; ++i)
                {
                    var def = _shipmentDefs[i];

                    // Text a cena
                    string text = null;
                    object price = 0M;
                    if (def.Service != null)
                    {
                        decimal prc;
                        if (string.IsNullOrEmpty(priceInBaseCurrency))
                        {
                            prc = ShopController.Goods.GetGoodsOrganizationPrice((IGoods)def.Service.ShipmentGoodsItem, 1);
                        }
                        else
                        {
                            var pi = ShopController.Goods.GetGoodsOrganizationPriceInfo((IGoods)def.Service.ShipmentGoodsItem, 1);
                            if (Tools.StringToBool(priceInBaseCurrency))
                                prc = pi.PriceInclVAT;
                            else
                                prc = pi.PriceExclVAT;
                        }

                        if (prc < 0 && !_showNegativeItems)
                            price = null;
                        else
                            price = ShopController.GetPriceInUserCurrency(prc);
                    }

                    if (price == null)
                        continue; // Preskocit metody s neplatnou cenou

                    if (redefService != null)
                    {
                        var redef = redefService.GetRedefinition("Basket.ShipmentPrice", _shipmentToken != null ? _shipmentToken.GetPropertyValue("Redefinition") : null, price);
                        if (redef != null)
                        {
                            text = $"{def.text} {checkRedefinedValue(redef) ?? string.Empty}";
                        }
                    }
                    if(string.IsNullOrEmpty(text))
                    {
                        text = def.text;

                        if(price is decimal)
                        {
                            decimal curPrice = (decimal)price;
                            string priceText = null;
                            if(curPrice == decimal.Zero)
                            {
                                priceText = _shipmentToken?.GetPropertyValue("ZeroPriceText", true);
                            }
                            if(string.IsNullOrEmpty(priceText))
                            {
                                priceText = PortalController.FormatPrice(curPrice);
                                def.currency = ShopController.Currency.GetCurrency();
                            }
                            def.price = priceText;
                        }
                        else
                        {
                            if (price != null && !string.Empty.Equals(price as string))
                            {
                                def.price = price as string;
                            }
                        }
                    }
                    def.text = text;

                    // Platby
                    if(_paymentDefs != null)
                    {
                        var arr = new List<int>();
                        if(def.PaymentsIds == null || def.PaymentsIds.Length == 0)
                        {
                            for (int j = 0; j < _paymentDefs.Count; j++)
                            {
                                arr.Add(j);
                            }
                        }
                        else
                        {
                            for (int j = 0; j < def.PaymentsIds.Length; j++)
                            {
                                var pid = def.PaymentsIds[j];
                                for (int k = 0; k < _paymentDefs.Count; k++)
                                {
                                    var p1 = _paymentDefs[k];
                                    if(p1.id == pid)
                                    {
                                        arr.Add(k);
                                        break;
                                    }
                                }
                            }
                        }
                        // Musi byt razene, v JS a v GUI se predpoklada vzestupne razeni indexu
                        arr.Sort();
                        def.payments = arr.ToArray();
                    }
                    else
                    {
                        def.payments = new int[0];
                    }
                }

                priceInBaseCurrency = _paymentToken != null ? _paymentToken.GetPropertyValue("ShowPricesInclVAT") : null;

                if (_paymentDefs != null)
                {
                    for (int i = 0; i < _paymentDefs.Count; ++i)
                    {
                        var def = _paymentDefs[i];

                        // Text a cena
                        string text = null;
                        object price = 0M;
                        if (def.Service != null)
                        {
                            decimal prc;
                            if (string.IsNullOrEmpty(priceInBaseCurrency))
                            {
                                prc = ShopController.Goods.GetGoodsOrganizationPrice((IGoods)def.Service.PaymentGoodsItem, 1);
                            }
                            else
                            {
                                var pi = ShopController.Goods.GetGoodsOrganizationPriceInfo((IGoods)def.Service.PaymentGoodsItem, 1);
                                if (Tools.StringToBool(priceInBaseCurrency))
                                    prc = pi.PriceInclVAT;
                                else
                                    prc = pi.PriceExclVAT;
                            }

                            if (prc < 0 && !_showNegativeItems)
                                price = null;
                            else
                                price = ShopController.GetPriceInUserCurrency(prc);
                        }

                        if (price == null)
                            continue; // Preskocit metody s neplatnou cenou

                        if (redefService != null)
                        {
                            var redef = redefService.GetRedefinition("Basket.PaymentPrice", _paymentToken != null ? _paymentToken.GetPropertyValue("Redefinition") : null, price);
                            if (redef != null)
                            {
                                text = $"{def.text} {checkRedefinedValue(redef) ?? string.Empty}";
                            }
                        }
                        if(string.IsNullOrEmpty(text))
                        {
                            text = def.text;
                            if(price is decimal)
                            {
                                decimal curPrice = (decimal)price;
                                string priceText = null;
                                if(curPrice == decimal.Zero)
                                {
                                    priceText = _paymentToken?.GetPropertyValue("ZeroPriceText", true);
                                }
                                if(string.IsNullOrEmpty(priceText))
                                {
                                    priceText = PortalController.FormatPrice(curPrice);
                                    def.currency = ShopController.Currency.GetCurrency();
                                }
                                def.price = priceText;
                            }
                            else
                            {
                                if (price != null && !string.Empty.Equals(price as string))
                                {
                                    def.price = price as string;
                                }
                            }
                        }
                        def.text = text;
                    }

                    StringWriter sb = new StringWriter();
                    using (var jWriter = new Newtonsoft.Json.JsonTextWriter(sb))
                    {
                        jWriter.QuoteName = true; // Vyzadovano pro prevod objektu do objektove notace
                        serializer.Serialize(jWriter, _paymentDefs);
                    }
                    _scripts.Add($"QIShop.paymentShipment.payments={sb.ToString()};\n");
                }
                else
                {
                    _scripts.Add($"QIShop.paymentShipment.payments=[];\n");
                }

                using (var sw2 = new StringWriter())
                {
                    using (var jw2 = new Newtonsoft.Json.JsonTextWriter(sw2))
                    {
                        jw2.QuoteName = true;
                        serializer.Serialize(jw2, _shipmentDefs);
                    }
                    _scripts.Add($"QIShop.paymentShipment.definition={sw2.ToString()};\n");
                }

                // Specificka definice prechodu na dalsi krok - linkovane platebni kanaly
                if (nextStepControl != null)
                {
                    if (_shipmentDefs.Any(def => !string.IsNullOrEmpty(def.tpId)))
                    {
                        _scripts.Add("QIShop.paymentShipment.nextStepId = '" + nextStepControl.ClientID + "';\n");
                    }
                }

                // Inicializace vzhledu tokenu
                if(_shipmentToken != null)
                {
                    string dt = _shipmentToken.GetPropertyValue("DisplayType") ?? "combobox";
                    string txt = $"what: 0, displayType: '{dt.ToLowerInvariant()}', parentControl: '{shipmentControl.ClientID}'";

                    if (_shipmentToken.HasProperty("Rows"))
                        txt += $", rows: {_shipmentToken.GetPropertyValue("Rows")}";
                    if (_shipmentToken.HasProperty("Direction"))
                        txt += $", direction: {_shipmentToken.GetPropertyValue("Direction")}";

                    _scripts.Add("QIShop.paymentShipment.init({" + txt + "});\n");
                }

                if(_paymentToken != null)
                {
                    string dt = _paymentToken.GetPropertyValue("DisplayType") ?? "combobox";
                    string txt = $"what: 1, displayType: '{dt.ToLowerInvariant()}', parentControl: '{paymentControl.ClientID}'";

                    if (_paymentToken.HasProperty("Rows"))
                        txt += $", rows: {_paymentToken.GetPropertyValue("Rows")}";
                    if (_paymentToken.HasProperty("Direction"))
                        txt += $", direction: {_paymentToken.GetPropertyValue("Direction")}";

                    _scripts.Add("QIShop.paymentShipment.init({" + txt + "});\n");
                }

                PortalController.WebPage.RegisterDocReadyScript("paymentShipmentMethods", string.Join("", _scripts.ToArray()));

                Page.ClientScript.RegisterOnSubmitStatement(typeof(PaymentShipment), "checkPaymentShipment", "if (! QIShop.paymentShipment.isSelected()) return false;");
            };
        }

        protected virtual void ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            _itemEventArgs = e;
            IQIBasketItem item = e.Item.DataItem as IQIBasketItem;
            _goods = item.Goods as IQIGoods;

            _itemTemplateHelper.AddEntity("Goods", _goods);
            _itemTemplateHelper.DefaultEntity = _goods;

            // Settings values of discriminating attributes
            QIGoodsDistingAttrs distingAttrs = ShopController.Goods.GetGoodsDistingAttrs(_goods);
            if (distingAttrs != null)
                distingAttrs.SetAttributesCurrentValues(item.DistingAttrValues);

            _itemTemplateHelper.AddEntity("BasketItem", item);
            Control ctrl = _itemTemplateHelper.Process();
            if(ctrl != null)
                e.Item.Controls.Add(ctrl);

            _goods = null;
        }

#region Token processing and parsing
        private Control unknownToken(TokenInfo tokenInfo)
        {
            var helper = TemplateHelper.GetInstanceFromToken(tokenInfo);
            if (helper != null && !helper.IsCurrentVisible)
                return null;

            Control ctrl = null;
            string tokenName = tokenInfo.TokenName.ToLowerInvariant();

            if (tokenName.Equals("captcha"))
            {
                tokenInfo.Handled = true;
                captchaControl = CommonTemplateTokenHandlers.CreateCaptchaControl(tokenInfo);
                return captchaControl.GetControl();
            }

            // --- ShipmentMethodName
            if ("input".Equals(tokenName) && "Basket.ShipmentMethodName".Equals(tokenInfo.GetPropertyValue("Attribute"), StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                if (File.Exists(MapPath(Path.Combine(PortalController.Settings.GetControlsDirectory(FunctionDefinition), "ShipmentMethodNameSelector.ascx"))))
                {
                    try
                    {
                        ctrl = getControl("ShipmentMethodNameSelector.ascx");
                    }
                    catch (Exception e)
                    {
                        PortalController.Logging.LogException(e, "PaymentShipment.unknownToken - cannot load \"ShipmentMethodNameSelector.ascx\"", "");
                    }
                }
                else
                {
                    HtmlGenericControl box = new HtmlGenericControl("span");
                    box.ID = "ShipmentsList";
                    if (tokenInfo.HasProperty("class"))
                        box.Attributes.Add("class", tokenInfo.GetPropertyValue("class"));
                    ctrl = box;

                    shipmentControl = ctrl;
                    _shipmentToken = tokenInfo;
                }
            }

            // --- PaymentMethodName
            if ("input".Equals(tokenName) && "Basket.PaymentMethodName".Equals(tokenInfo.GetPropertyValue("Attribute"), StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                if (File.Exists(MapPath(Path.Combine(PortalController.Settings.GetControlsDirectory(FunctionDefinition), "PaymentMethodNameSelector.ascx"))))
                {
                    try
                    {
                        ctrl = getControl("PaymentMethodNameSelector.ascx");
                    }
                    catch (Exception e)
                    {
                        PortalController.Logging.LogException(e, "PaymentShipment.unknownToken - cannot load \"PaymentMethodNameSelector.ascx\"", "");
                    }
                }
                else
                {
                    HtmlGenericControl box = new HtmlGenericControl("span");
                    box.ID = "PaymentsList";
                    if (tokenInfo.HasProperty("class"))
                        box.Attributes.Add("class", tokenInfo.GetPropertyValue("class"));
                    ctrl = box;

                    paymentControl = ctrl;
                    _paymentToken = tokenInfo;
                }
            }

            if (tokenName == "input" && "Basket.LocationName".Equals(tokenInfo.GetPropertyValue("Attribute"), StringComparison.InvariantCultureIgnoreCase))
            {
                PortalController.WebPage.RegisterTransportLocationsScripts(Page);
                _hasLocationSelector = true;
                tokenInfo.Handled = true;
                bool showPager = false;

                if (_shipmentDefs.Any(def => !string.IsNullOrEmpty(def.tpId)))
                {
                    var className = tokenInfo.HasProperty("Class") ? " class=\"" + tokenInfo.GetPropertyValue("Class") + "\"" : string.Empty;
                    var currentBasket = ShopController.Basket.GetBasket() as IQIBasket;
                    var currentLocation = currentBasket.TransportLocation;

                    StringBuilderCache.Use(sb =>
                    {
                        string strloc = string.Empty;
                        if(currentLocation != null)
                            strloc = $" value=\"{currentLocation.IC}_{currentLocation.U}\"";
                        sb.Append("<input id=\"TransportLocationId\" name=\"TransportLocationId\" type=\"hidden\"" + strloc + ">\n");

                        foreach (var id in PaymentShipmentController.TransportLocationNames)
                        {
                            sb.Append("<input id=\"" + id + "\" name=\"" + id + "\" type=\"hidden\">\n");
                        }
                        // Popisek pro vyber
                        var str = PortalController.Globalization.GetText("Basket.LocationName", "Název místa odběru.");
                        if (tokenInfo.HasProperty("Text")) str = tokenInfo.GetPropertyValue("Text");
                        sb.Append("<div id=\"tlSelection\">\n");
                        if(!string.IsNullOrEmpty(str))
                            sb.Append("<div id=\"tlSelectionLabel\">" + str + "</div>\n");
                        sb.Append("<input id =\"tlSelectionSearch\" type=\"text\" onkeypress=\"return QIPortalAPI.onEnterKey(event, this.nextSibling);\">\n<input type=\"button\" value=\"" +
                        PortalController.Globalization.GetText("Text.Search", "Hledat") +
                        "\" onclick=\"tl.search();\">\n<br>");
                        sb.Append("<table id=\"tlSelectionGrid\"" + className + "></table>\n</div>\n");

                        if (!tokenInfo.HasProperty("ShowPager") || Tools.StringToBool(tokenInfo.GetPropertyValue("ShowPager")))
                        {
                            showPager = true;
                            sb.Append("<div id=\"tlSelectionGridPager\"></div>");
                        }
                        sb.Append("</div>\n");

                        ctrl = new LiteralControl(sb.ToString());
                    }, 256);
                    ctrl = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, ctrl);

                    var url = Utils.GetApplicationRoot();
                    _scripts.Add("{\nlet tl = QIShop.transportLocations;\n");
                    _scripts.Add($"tl.options = {{ url: \"{url}" + "Modules/QIShop/dataProviders/TransportLocations.aspx\"};\n");

                    if (currentLocation != null)
                    {
                        _scripts.Add($"tl.options.orgValues = {{ TransportLocationId: \"{currentLocation.IC}_{currentLocation.U}\", ");
                        var ids = PaymentShipmentController.TransportLocationNames;
                        for (var idx = 0; idx < ids.Length; ++idx)
                        {
                            var id = ids[idx];
                            if (idx < ids.Length - 1)
                            {
                                _scripts.Add($"{id}: \"{currentLocation[id.Substring(17)]}\", ");
                            }
                            else
                            {
                                _scripts.Add($"{id}: \"{currentLocation[id.Substring(17)]}\" ");
                            }
                        }
                        _scripts.Add(" };\n");
                    }

                    if (tokenInfo.HasProperty("ColumnList"))
                    {
                        string[] columns = tokenInfo.GetPropertyValue("ColumnList").Split(',');
                        var jsCols = new List<string>(columns.Length + 1);
                        jsCols.Add("{ name: 'ICU', index: 'ICU', xmlmap: 'ICU', hidden: true }");
                        for (int idx = 0; idx < columns.Length; ++idx)
                        {
                            var colName = columns[idx].Trim();
                            var isHidden = false;
                            if (colName.StartsWith("*"))
                            {
                                colName = colName.Substring(1);
                                isHidden = true;
                            }
                            jsCols.Add($"{{ name: '{colName}', index: '{colName}', xmlmap: '{colName}', text: '{PortalController.Globalization.GetText("Basket.Location." + colName, colName)}'{(isHidden ? ", hidden: true " : "")}}}");
                        }
                        _scripts.Add("tl.options.columns = [" + string.Join(",", jsCols.ToArray()) + "];\n");
                    }

                    if (showPager)
                    {
                        _scripts.Add("tl.options.pagerElement = 'tlSelectionGridPager';\n");
                    }

                    if(tokenInfo.HasProperty("ElementId"))
                    {
                        _scripts.Add("tl.options.elemId = '" + tokenInfo.GetPropertyValue("ElementId") + "';\n");
                    }

                    if(tokenInfo.HasProperty("Width"))
                    {
                        _scripts.Add("tl.options.width = '" + tokenInfo.GetPropertyValue("Width") + "';\n");
                    }
                    if(tokenInfo.HasProperty("Height"))
                    {
                        _scripts.Add("tl.options.height = '" + tokenInfo.GetPropertyValue("Height") + "';\n");
                    }
                    if(tokenInfo.HasProperty("PageSize"))
                    {
                        _scripts.Add("tl.options.rowNum = " + tokenInfo.GetPropertyValue("PageSize") + ";\n");
                    }

                    var incSearch = "true";
                    if (tokenInfo.HasProperty("IncrementalSearch"))
                    {
                        incSearch = Tools.ToBool(tokenInfo.GetPropertyValue("IncrementalSearch")) ? "true" : "false";
                    }
                    _scripts.Add("tl.options.incrementalSearch = " + incSearch + ";\n");
                    _scripts.Add("}\n");
                }
            }

            if (!tokenInfo.Handled)
                ctrl = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
            return ctrl;
        }

        protected virtual void TokenProcessed(TokenInfo tokenInfo, ref Control result)
        {
            string tokenName = tokenInfo.TokenName.ToLowerInvariant();

            if ("nextstep".Equals(tokenName))
            {
                nextStepControl = result;
            }
        }

        private string checkRedefinedValue(IAttrValueRedefinition redef)
        {
            if (redef == null)
                return null;

            string txt = PortalController.Globalization.GetRedefinedEnumText(redef.PortalID, redef.RedefinitionID, redef.RedefinitionValue);
            if (!string.IsNullOrEmpty(txt))
            {
                decimal price;
                if (decimal.TryParse(txt, out price)) // Jde o zmenu na konkretni hodnotu
                    return PortalController.FormatPrice(price);
            }
            return (txt);
        }

        static private decimal userToAccountingShopPrice(decimal shopPrice)
        {
            decimal resultPrice;

            string accSID = ShopController.Currency.GetShopISOCurrencyRecord();
            string userISO = ShopController.Currency.GetISOCurrency();

            if (accSID.Equals(userISO, StringComparison.InvariantCultureIgnoreCase))
                return shopPrice;

            if(Controller.ConvertValue(shopPrice, userISO, accSID, ExchangeRateTypes.Unknown, out resultPrice))
                return resultPrice;
            else
                return 0;
        }

        private ListControl createListControl(TokenInfo tokenInfo)
        {
            ListControl result;
            string displayType = tokenInfo.GetPropertyValue("DisplayType");

            if ("RadioButton".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
            {
                RadioButtonList radio = new RadioButtonList();
                radio.RepeatLayout = RepeatLayout.Flow;

                radio.RepeatDirection = "Horizontal".Equals(tokenInfo.GetPropertyValue("Direction"), StringComparison.InvariantCultureIgnoreCase) ?
                    RepeatDirection.Horizontal : RepeatDirection.Vertical;
                result = radio;
            }
            else if ("ListBox".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
            {
                ListBox list = new ListBox();
                int rows;
                if (int.TryParse(tokenInfo.GetPropertyValue("Rows"), out rows))
                    list.Rows = rows;
                result = list;
            }
            else
            {
                result = new DropDownList();
            }
            result.SelectedIndex = 0;
            return result;
        }

		private void unknownTemplateFieldValue(UnknownPropertyEventArgs args)
		{
			if(string.IsNullOrEmpty(args.Prefix) || args.Prefix.Equals("Goods"))
				ShopUtils.UnknownTemplateFieldValue(_itemEventArgs, args);
			else
				args.Handled = false;
		}

		private void unknownAuthTemplateFieldValue(UnknownPropertyEventArgs args)
		{
			unknownTemplateFieldValue(args);
			if(args.Handled)
			{
			}
		}

		private object formatFieldValue(string fieldName, object value, TokenInfo tokenInfo)
		{
			return ShopUtils.FormatFieldValue(fieldName, value, tokenInfo);
		}

		private string getTotalPriceWithDiscount(bool withVAT)
		{
			if (withVAT)
				return PortalController.FormatPrice(ShopController.Basket.GetTotalPriceWithDiscount(_basketTotalPriceInclVAT, _basketVolumeDiscount, _basketOrderDiscount));
			else
				return PortalController.FormatPrice(ShopController.Basket.GetTotalPriceWithDiscount(_basketTotalPriceExclVAT, _basketVolumeDiscount, _basketOrderDiscount));
		}
#endregion

        protected virtual void saveData(object sender, EventArgs e)
        {
            bool locationFilled = false;
            if (_hasLocationSelector)
            {
                foreach (string key in Request.Form.Keys)
                {
                    if (key.StartsWith("TransportLocation", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var val = Request.Form[key];
                        if(!string.IsNullOrEmpty(val))
                        {
                            locationFilled = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                var ticket = PortalController.GetTicket();
                if (ticket != null)
                    ticket.Items["System.NoTransportLocationSelector"] = "1";
            }
            if(!string.IsNullOrEmpty(selShipment.Value))
            {
                var shipmentService = PaymentShipmentController.GetPaymentShipmentService<IQIShipmentService>(selShipment.Value);
                if(shipmentService == null)
                {
                    writeErrorMessage("Vybrán neplatný způsob dopravy. Pokud se situace bude opakovat, zkuste prosím občerstvit stránku prohlížeče.");
                    return;
                }
                if(_hasLocationSelector && shipmentService.ShipmentMethodIC > 0)
                {
                    var shipmentMethod = PortalController.Entity.GetEntityByICU<IQIShipmentMethod>(shipmentService.ShipmentMethodIC, shipmentService.ShipmentMethodU);
                    if (shipmentMethod.TransportProcessIC > 0 && !locationFilled)
                    {
                        writeErrorMessage("Není vybráno výdejní místo.");
                        return;
                    }
                    PaymentShipmentController.SetTransportLocation(Request.Form);
                }
                else
                {
                    if (shipmentService.ShipmentMethodIC == 0)
                    {
                        PaymentShipmentController.SetTransportLocation(0, 0);
                    }
                    else
                    {
                        PaymentShipmentController.GetPaymentShipmentServices(out var oldShipment, out var _);
                        if (!shipmentService.Equals(oldShipment))
                        {
                            PaymentShipmentController.SetTransportLocation(0, 0);
                        }
                    }
                }
            }
            PaymentShipmentController.SetPaymentShipment(selShipment.Value, selPayment.Value);
            if (!saveData(dataList.Parent)) return;
            doRedirect();
        }

        private void doRedirect()
        {
            PortalController.Navigation.RedirectToNextAction();
        }

        protected virtual void gotoBasket(object sender, EventArgs e)
        {
            var url = PortalController.Functions.GetFunctionUrl("BasketList");
            PortalController.Navigation.Redirect(url);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            if ("Next".Equals(eventArgument, StringComparison.InvariantCultureIgnoreCase))
                saveData(this, new EventArgs());
        }
    }
}
