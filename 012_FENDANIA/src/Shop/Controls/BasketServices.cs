/*
 * Renders a basket step where the shopper picks extra services for the current basket, and writes
 * the choices back into the basket. OnLoad loads the candidate services and the service rows
 * already in the basket. It then renders header, item and footer templates, and builds a client
 * script of item ids and incompatibility rules. Template tokens go to unknownToken, or to
 * unknownTokenVariant for variant rows; both read the shared _currentService and _representative,
 * so tokens must resolve while those fields point at the row being rendered. Selection controls
 * change _relatedServicesInBasket and remove basket rows in their postback handlers. OnPreRender
 * then re-adds every remaining selection with fresh prices before registering scripts or
 * redirecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using FENDANIA.Shop;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;

using Utils = TELVINIA.Web.Utils;

namespace FENDANIA.Shop.Controls
{
    public class BasketServices : QIUserControl
    {
        /// <summary>
        /// Client script built up during OnLoad and token handling, and registered as one block in
        /// OnPreRender.
        /// </summary>
        private StringBuilder _script = new StringBuilder();
        /// <summary>
        /// Goods whose template is being rendered; read by the token handlers and by
        /// setIncompatibleGoods for price, quantity and the "IC_U" key.
        /// </summary>
        private IQIGoods _currentService = null;
        /// <summary>
        /// Set only while a service with variants is rendered; price tokens render nothing for it
        /// and variant radio buttons group under its id.
        /// </summary>
        private IQIGoods _representative = null;
        /// <summary>
        /// One "IC_U" id per rendered service row, in render order, emitted as
        /// QIShop.services.items.
        /// </summary>
        private List<string> _itemIds = new List<string>();
        /// <summary>
        /// Selection lists of services that have variants, keyed "IC,U" with a comma, so a variant
        /// already in the basket can switch its parent's list to the Yes item.
        /// </summary>
        private Dictionary<string, ListControl> _repreControls = new Dictionary<string, ListControl>();
        private IList<IQIGoods> _variants = null;

        private IQIBasket _basket;
        /// <summary>
        /// One tuple per candidate service: the goods, two quantities (Item2 for independent, Item3
        /// for dependent services) and the ids of goods it excludes.
        /// </summary>
        private List<Tuple<IGoods, decimal, decimal, List<string>>> _relatedServicesForBasketItems;
        private IBasketItem[] _relatedServicesBasketItems;
        /// <summary>
        /// Working set of selected services; handlers edit it and recalculate writes it back into
        /// the basket.
        /// </summary>
        private List<IGoods> _relatedServicesInBasket;

        /// <summary>
        /// Grants access without any rights check, whatever throwException says.
        /// </summary>
        protected override bool checkFunctionAccessRights(bool throwException)
        {
            return true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            PortalController.WebPage.RegisterScriptInclude(FunctionModule.NoModule, "QIShop.services", "QIShop.services.js");

            // The basket, its candidate services and its existing service rows are loaded before
            // any template runs, because token handlers read them.
            _basket = ShopController.Basket.GetBasket() as IQIBasket;
			_relatedServicesForBasketItems = ShopController.Basket.FindAllRelatedServicesForBasket(_basket);

			var allItems = _basket.GetItems(true, true);
			// Keeps basket rows whose goods type lies numerically between BasketService and
			// BasketDependentServiceWithQuantity, inclusive.
			_relatedServicesBasketItems = allItems.Where(x => ((IGoods)x.Goods as IQIGoods).GoodsType >= (int)GoodsType.BasketService && ((IGoods)x.Goods as IQIGoods).GoodsType <= (int)GoodsType.BasketDependentServiceWithQuantity).ToArray();

            // With no candidate services there is nothing to offer, so the step is skipped and no
            // template is rendered.
            if (_relatedServicesForBasketItems == null || _relatedServicesForBasketItems.Count == 0)
            {
                PortalController.Navigation.RedirectToNextAction();
                return;
            }
            if (_relatedServicesBasketItems != null) _relatedServicesInBasket = _relatedServicesBasketItems.Select(x => x.Goods).ToList();

            var templateHelper = new TemplateHelper(this.Page, FunctionModule.NoModule, "BasketServicesHeader.htm", unknownToken);
            var itemTemplateHelper = new TemplateHelper(this.Page, FunctionModule.NoModule, "BasketServicesItem.htm", unknownToken);
            var footerTemplateHelper = new TemplateHelper(this.Page, FunctionModule.NoModule, "BasketServicesFooter.htm", unknownToken);
            
            // The chained assignment gives all three templates the same field formatter.
            itemTemplateHelper.FormatFieldValueHandler = footerTemplateHelper.FormatFieldValueHandler = templateHelper.FormatFieldValueHandler = ShopUtils.FormatFieldValue;

            if (templateHelper.GetTemplateInfo() != null) this.Controls.Add(templateHelper.Process());
            _script.Append("QIShop.services = QIShop.services || {}; \n");
            // Yes/No captions come from globalization, with the given defaults if the keys are
            // missing.
            _script.AppendFormat("QIShop.services.yesText = '{0}'; \n", PortalController.Globalization.GetText("Text.Yes", "Ano"));
            _script.AppendFormat("QIShop.services.noText = '{0}'; \n", PortalController.Globalization.GetText("Text.No", "Ne"));
            _script.Append("QIShop.services.incompatibleGoods = []; \n");
            for (int i = 0; i < _relatedServicesForBasketItems.Count; i++)
            {
                var servicePriceq = _relatedServicesForBasketItems[i];
                var svc = servicePriceq.Item1 as IQIGoods;

                // Variants are kept in a field so the basketservicevariants token inside this
                // row's template can list them.
                _variants = svc.VariantsCount > 0 ? ShopUtils.GetVariants(svc, "Code") : null;

                _representative = null;
                if (_variants != null)
                {
                    // A service with variants renders as one row for the representative. Each
                    // variant registers its own incompatibilities later, with type 2, while the
                    // variant list is rendered.
                    _representative = svc;
                    // Row id is IC and U joined by an underscore; IC 15, U 2 gives "15_2".
                    _itemIds.Add(string.Format("{0}_{1}", _representative.IC, _representative.U));
                    _currentService = _representative;
                    itemTemplateHelper.AddEntity("Goods", _representative);
                    itemTemplateHelper.AddEntity("Service", _representative);
                    Control c = itemTemplateHelper.Process();
                    this.Controls.Add(c);
                }
                else
                {
                    _currentService = servicePriceq.Item1 as IQIGoods;
                    _itemIds.Add(string.Format("{0}_{1}", _currentService.IC, _currentService.U));
                    itemTemplateHelper.AddEntity("Goods", _currentService);
                    itemTemplateHelper.AddEntity("Service", _currentService);
					Control c = itemTemplateHelper.Process();
                    this.Controls.Add(c);
                    // Plain services register incompatibilities with type 0, using the list
                    // control found in the row just rendered.
                    setIncompatibleGoods(servicePriceq.Item4, c, 0);
                }
            }
            // Cleared so the footer template's tokens are not resolved against the last service.
            _currentService = null;
            if (footerTemplateHelper.GetTemplateInfo() != null) this.Controls.Add(footerTemplateHelper.Process());

            // Two rows "15_2" and "16_1" give QIShop.services.items = ['15_2','16_1'];.
            _script.Append(String.Format("QIShop.services.items = [{0}];\n", String.Join(",", _itemIds.Select(x => String.Format("'{0}'", x)).ToArray())));
        }

        /// <summary>
        /// Appends one incompatibleGoods entry for _currentService when incList has ids; empty or
        /// null lists add nothing.
        /// </summary>
        private void setIncompatibleGoods(List<string> incList, Control item, int type)
        {
            if (incList != null && incList.Count > 0)
            {
                string controlContainerId = null;
                if (item != null)
                {
                    // The client id used is that of the first RadioButtonList, else CheckBoxList,
                    // else RadioButton inside the row; with none found, or with no row, c is
                    // rendered empty.
                    Control radioControl = Utils.FindControlByType<RadioButtonList>(item, true);
                    if (radioControl == null) radioControl = Utils.FindControlByType<CheckBoxList>(item, true);
                    if (radioControl == null) radioControl = Utils.FindControlByType<RadioButton>(item, true);
                    if (radioControl != null) controlContainerId = radioControl.ClientID;
                }
                // Duplicate ids are dropped. ['7_1','9_1','7_1'] yields i: ['7_1','9_1'], giving
                // an entry like { c: 'ctl00_x', t: 0, i: ['7_1','9_1'] }.
                string incListString = String.Join(",", incList.Distinct().Select(x => String.Format("'{0}'", x)).ToArray());
                _script.Append(String.Format("QIShop.services.incompatibleGoods['{0}'] = {{ c: '{1}', t: {2}, i: [{3}] }};\n", _currentService.IC + "_" + _currentService.U, controlContainerId, type, incListString));
            }
        }
        
        protected override void OnPreRender(EventArgs e)
        {
            // Runs after the postback change handlers, so the edited selection is stored in the
            // basket before any redirect below leaves the page.
            recalculate();

            if ("Prev".Equals(navigationAction))
            {
                PortalController.Navigation.RedirectToPreviousAction();
                return;
            }
            if ("Next".Equals(navigationAction))
            {
                PortalController.Navigation.RedirectToNextAction();
                return;
            }

            if (_script.Length > 0)
                this.Page.ClientScript.RegisterClientScriptBlock(typeof(BasketServices), "BasketService", _script.ToString(), true);

            // The form submits only when checkBeforeSubmit returns a truthy value.
            this.Page.ClientScript.RegisterOnSubmitStatement(typeof(BasketServices), "onSubmit", "return QIShop.services.checkBeforeSubmit();");
            PortalController.WebPage.RegisterDocReadyScript("incompatibleGoods", "QIShop.services.attachSelectors();\n");

            base.OnPreRender(e);
        }

        /// <summary>
        /// Resolves this control's own tokens against _currentService. Tokens it leaves unhandled
        /// go to ShopTemplateTokenHandlers.
        /// </summary>
        private Control unknownToken(TokenInfo tokenInfo)
        {
            string tk = tokenInfo.TokenName.ToLowerInvariant();
            Control ctrl = null;

            if (tk.StartsWith("serviceprice"))
            {
                // The representative row of a service with variants shows no price; its variants
                // show theirs. The token is marked handled so nothing else renders it.
                if (_currentService == _representative)
                {
                    tokenInfo.Handled = true;
                    return null;
                }
                var item = _currentService;
                // A variant is not a candidate itself, so its quantities come from its
                // representative's tuple, while the price is still looked up for the variant.
                if (_currentService.RepresentativeIC > 0) {
                    item = ShopController.Basket.FindServiceRepresentative(_relatedServicesForBasketItems, _currentService).Item1 as IQIGoods;
                }
                var priceq = _relatedServicesForBasketItems.FirstOrDefault(x => x.Item1.Equals(item));
                var r = handleServicePrice(tokenInfo, _currentService, priceq.Item2, priceq.Item3);
                // Price tokens that handleServicePrice does not recognise fall through to the
                // checks below and finally to the shared handlers.
                if (tokenInfo.Handled) return r == null ? null : new LiteralControl(r.ToString());
            }
            if (tk.StartsWith("servicequantity"))
            {
                // Plain independent services show 1, independent ones with quantity show Item2,
                // dependent ones with quantity show Item3, and any other type shows 0.
                decimal quantity = default(decimal);
                if (_currentService.GoodsType == (int)GoodsType.BasketIndependentService) quantity = decimal.One;
                else if (_currentService.GoodsType == (int)GoodsType.BasketIndependentServiceWithQuantity) quantity = _relatedServicesForBasketItems.FirstOrDefault(x => x.Item1.Equals(_currentService)).Item2;
                else if (_currentService.GoodsType == (int)GoodsType.BasketDependentServiceWithQuantity) quantity = _relatedServicesForBasketItems.FirstOrDefault(x => x.Item1.Equals(_currentService)).Item3;

                tokenInfo.Handled = true;
                tokenInfo.Value = quantity;
                var val = ShopUtils.FormatFieldValue(tokenInfo.TokenName, quantity, tokenInfo);
                ctrl = val == null ? null : new LiteralControl(val.ToString());
            }
            else
                if ("basketservicevariants".Equals(tk))
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;

                // Without variants the token renders nothing but is still marked handled.
                if (_variants != null)
                {
                    Control c = null;
                    ctrl = new Control();
                    // Template may be overridden by the token's Template property.
                    var templateName = tokenInfo.GetPropertyValue("Template");
                    if (String.IsNullOrEmpty(templateName)) templateName = "BasketServicesItemVariant.htm";
                    var templHlpr = new TemplateHelper(this.Page, FunctionModule.NoModule, templateName, unknownTokenVariant);
                    templHlpr.FormatFieldValueHandler = ShopUtils.FormatFieldValue;
                    ctrl.Controls.Add(new LiteralControl(String.Format("<div id=\"sv_{0}_{1}\" class=\"serviceVariants\">", _representative.IC, _representative.U)));

                    foreach (var variant in _variants.OrderBy(x => x.Code))
                    {
                        // Each variant becomes _currentService so nested price tokens and
                        // setIncompatibleGoods use the variant; the field keeps the last variant
                        // until OnLoad's loop moves on.
                        _currentService = variant;

                        if (templHlpr.GetTemplateInfo() != null)
                        {
                            templHlpr.AddEntity("Goods", _currentService);
                            templHlpr.AddEntity("Service", _currentService);
                            c = templHlpr.Process();
                            if (c != null) ctrl.Controls.Add(c);
                        }
                        // A variant's incompatibilities come from its System.IncompatibleGoods
                        // entity value, not from a candidate tuple.
                        var incList = (_currentService as IEntity)["System.IncompatibleGoods"] as List<string>;
                        if (incList != null) setIncompatibleGoods(incList, c, 2);
                    }
                    ctrl.Controls.Add(new LiteralControl(String.Format("</div>")));
                }
            }
            else
                if ("serviceselection".Equals(tk))
            {
                ctrl = createServiceSelectionControl(tokenInfo);
            }
            // Anything that produced a control or was handled is marked handled; everything else
            // is delegated.
            if (ctrl == null && !tokenInfo.Handled)
            {
                ctrl = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
            }
            else
            {
                tokenInfo.Handled = true;
            }
            return ctrl;
        }

        /// <summary>
        /// Token handler for variant rows. It builds the variant radio button and passes every
        /// other token to unknownToken, so price and quantity tokens still see the variant as
        /// _currentService.
        /// </summary>
        private Control unknownTokenVariant(TokenInfo tokenInfo)
        {
            Control ctrl = null;

            if (String.Equals(tokenInfo.TokenName, "serviceselection", StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                var svc = tokenInfo.GetEntity("Service") as IQIGoods;
                // A variant already in the basket is found by comparing goods with the basket
                // service rows.
                var bi = _relatedServicesBasketItems?.FirstOrDefault(x => x.Goods.Equals(svc));

                long representativeIC = _representative.IC;
                int representativeU = _representative.U;
                long svcIC = svc.IC; int svcU = svc.U;

                var radioButton = new RadioButton();
                radioButton.Text = tokenInfo.GetPropertyValue("Text", true);
                // One radio group per representative, so at most one of its variants can be
                // chosen.
                radioButton.GroupName = String.Format("svcgrp_{0}_{1}", representativeIC, representativeU);
                if (bi != null)
                {
                    radioButton.Checked = true;
                    // Needs the representative's list to have been registered by its
                    // serviceselection token earlier in the same row; otherwise the dictionary
                    // lookup throws. Index 1 is the Yes item.
                    ListControl c = _repreControls[String.Format("{0},{1}", representativeIC, representativeU)];
                    c.SelectedIndex = 1;
                }
                // svcid and repreid attributes tie the button to its variant and parent for the
                // client script.
                radioButton.Attributes["svcid"] = String.Format("{0}_{1}", svcIC, svcU);
                radioButton.Attributes["repreid"] = String.Format("{0}_{1}", representativeIC, representativeU);
                // On postback a checked button puts the variant into the selection and an
                // unchecked one removes it.
                radioButton.CheckedChanged += (sender, args) =>
                {
                    if (radioButton.Checked)
                    {
                        putItemToBasket(bi, svc);
                    }
                    else
                    {
                        removeItemFromBasket(bi, svc);
                    }
                };
                ctrl = radioButton;
            }
            if (ctrl != null)
            {
                tokenInfo.Handled = true;
            }
            else if (!tokenInfo.Handled) ctrl = unknownToken(tokenInfo);
            return ctrl;
        }

        /// <summary>
        /// Formats a service price token. For q1 = 3 and unit price 100 excl. VAT, a with-quantity
        /// type shows 300, while a plain independent service shows 100 because its multiplier is
        /// reset to 1.
        /// </summary>
        internal static object handleServicePrice(TokenInfo tokenInfo, IGoods goods, decimal q1, decimal q2)
        {
            if (goods == null) return null;

            var tk = tokenInfo.TokenName.ToLowerInvariant();
            object val = null;

            bool vatClaim = false;
			var shopUser = PortalController.GetUser() as IQIUser;
			// An organization with NoVATClaim equal to 1 always sees prices without VAT.
			if (shopUser != null && shopUser.Organization != null) vatClaim = shopUser.Organization.NoVATClaim == 1;
			var showWithVat = PortalController.Settings.ShopPricesInclVAT && !vatClaim;

			decimal quantity;
            // Independent types use q1, dependent types with quantity use q2; any other type
            // returns null and leaves the token unhandled.
            if (goods.GoodsType == (int)GoodsType.BasketIndependentService || goods.GoodsType == (int)GoodsType.BasketIndependentServiceVariant ||
                goods.GoodsType == (int)GoodsType.BasketIndependentServiceWithQuantity || goods.GoodsType == (int)GoodsType.BasketIndependentServiceVariantWithQuantity) quantity = q1;
            else if (goods.GoodsType == (int)GoodsType.BasketDependentServiceWithQuantity || goods.GoodsType == (int)GoodsType.BasketDependentServiceVariantWithQuantity) quantity = q2;
            else return null;

            // Price info is looked up for the quantity before the multiplier is reset below.
            GoodsPriceInfo pi = ShopController.Goods.GetGoodsOrganizationPriceInfo(goods, quantity);

            ShopController.Goods.RoundGoodsPriceInfo(pi);

            if (goods.GoodsType == (int)GoodsType.BasketIndependentService || goods.GoodsType == (int)GoodsType.BasketIndependentServiceVariant) quantity = decimal.One;

			if ("serviceprice".Equals(tk, StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                val = ShopController.Goods.RoundPrice((showWithVat ? pi.PriceInclVAT : pi.PriceExclVAT) * quantity);
            }
            else if ("servicepriceinclvat".Equals(tk, StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                // The incl. VAT token still shows the excl. VAT price to organizations without a
                // VAT claim.
                val = ShopController.Goods.RoundPrice((vatClaim ? pi.PriceExclVAT : pi.PriceInclVAT) * quantity);
            }
            else if ("servicepriceexclvat".Equals(tk, StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                val = ShopController.Goods.RoundPrice(pi.PriceExclVAT * quantity);
            }
            // Only a recognised token is stored on tokenInfo and formatted; otherwise null is
            // returned.
            if (val != null)
            {
                tokenInfo.Value = val;
                val = ShopUtils.FormatFieldValue(tk, val, tokenInfo);
            }
            return val;
        }

        /// <summary>
        /// Writes every selected service back into the basket with a quantity and organization
        /// price computed for this request.
        /// </summary>
        private void recalculate()
        {
            if (_relatedServicesInBasket == null || _relatedServicesForBasketItems == null) return;
            for (int i = 0; i < _relatedServicesInBasket.Count; i++)
            {
                var svc = _relatedServicesInBasket[i] as IQIGoods;
                decimal q = decimal.One;
                // Independent services ask the basket controller for their quantity; dependent
                // ones with quantity use Item3; other types keep 1.
                if (svc.GoodsType == (int)GoodsType.BasketIndependentService || svc.GoodsType == (int)GoodsType.BasketIndependentServiceWithQuantity) {
                    q = ShopController.Basket.GetQuantityForService(_relatedServicesForBasketItems, svc);
                }
                else if (svc.GoodsType == (int)GoodsType.BasketDependentServiceWithQuantity) q = _relatedServicesForBasketItems.FirstOrDefault(x => x.Item1.Equals(svc)).Item3;

                var pi = ShopController.Goods.GetGoodsOrganizationPriceInfo(svc, q);
                // Plain independent services are priced at the computed quantity but stored with
                // quantity 1.
                if (svc.GoodsType == (int)GoodsType.BasketIndependentService) q = decimal.One;
                _basket.AddItem(svc, q, pi.PriceExclVAT, pi.PriceInclVAT, pi.VATPct, null);
            }
        }

        private Control createServiceSelectionControl(TokenInfo tokenInfo)
        {
            Control ctrl = null;
            var svc = tokenInfo.GetEntity("Goods") as IQIGoods;
            // DisplayType defaults to radiobutton. Values other than radiobutton or checkbox
            // produce no control, and unknownToken then delegates the token.
            var displayType = (tokenInfo.GetPropertyValue("DisplayType") ?? "radiobutton").ToLowerInvariant();

            ListControl lc = null;
            if ("radiobutton".Equals(displayType))
            {
                var radioButtonList = new RadioButtonList();
                radioButtonList.RepeatDirection = "vertical".Equals(tokenInfo.GetPropertyValue("Direction"), StringComparison.InvariantCultureIgnoreCase) ? RepeatDirection.Vertical : RepeatDirection.Horizontal;
                lc = radioButtonList;
            }
            else if ("checkbox".Equals(displayType))
            {
                var checkBoxList = new CheckBoxList();
                checkBoxList.RepeatDirection = "vertical".Equals(tokenInfo.GetPropertyValue("Direction"), StringComparison.InvariantCultureIgnoreCase) ? RepeatDirection.Vertical : RepeatDirection.Horizontal;
                lc = checkBoxList;
            }
            if (lc != null)
            {
                lc.Attributes["svcid"] = String.Format("{0}_{1}", svc.IC, svc.U);
                var bi = _relatedServicesBasketItems?.FirstOrDefault(x => x.Goods.Equals(svc));

                // View state is off, so the initial selection is rebuilt from the basket on every
                // load.
                lc.EnableViewState = false;
                ListItem liNone = new ListItem(PortalController.Globalization.GetText("Text.No", "Ne"));
                ListItem liYes = new ListItem(PortalController.Globalization.GetText("Text.Yes", "Ano"));

                // Order matters: index 0 is No and index 1 is Yes, which the change handler and
                // the variant radio buttons rely on.
                lc.Items.Add(liNone);
                lc.Items.Add(liYes);

                lc.SelectedIndex = bi == null ? 0 : 1;
                // Selecting Yes puts the service into the selection; any other index removes it.
                lc.SelectedIndexChanged += (sender, args) =>
                {
                    int si = lc.SelectedIndex;
                    if (si == 1)
                    {
                        putItemToBasket(bi, svc);
                    }
                    else
                    {
                        removeItemFromBasket(bi, svc);
                    }
                };
                // Only services with variants are registered; Add throws if the same IC,U appears
                // twice in one request.
                if (svc.VariantsCount > 0) _repreControls.Add(String.Format("{0},{1}", svc.IC, svc.U), lc);

                tokenInfo.MainControl = lc;
                ctrl = lc;
            }
            return ctrl;
        }
        
        /// <summary>
        /// Services with variants are never added themselves, and nothing happens if the service
        /// already has a basket row.
        /// </summary>
        private void putItemToBasket(IBasketItem bi, IQIGoods svc)
        {
            if (svc.VariantsCount > 0) return;
            if (bi == null)
            {
                if (_relatedServicesInBasket == null) _relatedServicesInBasket = new List<IGoods>();

                List<string> incList = null;
                // A candidate service is added with its tuple's incompatibility list.
                var servicePriceq = _relatedServicesForBasketItems.FirstOrDefault(x => x.Item1 == svc);
                if (servicePriceq != null)
                {
                    _relatedServicesInBasket.Add(svc);
                    incList = servicePriceq.Item4;
                }
                else if (svc.RepresentativeIC > 0) {
                    _relatedServicesInBasket?.RemoveAll(x => (x as IQIGoods).RepresentativeIC == svc.RepresentativeIC && (x as IQIGoods).RepresentativeU == svc.RepresentativeU);
                    var svcitemq = _relatedServicesBasketItems?.Where(x => (x.Goods as IQIGoods).RepresentativeIC == svc.RepresentativeIC && (x.Goods as IQIGoods).RepresentativeU == svc.RepresentativeU);
                    foreach (var svcitem in svcitemq)
                    {
                        _basket.RemoveItem(svcitem);
                    }
                    _relatedServicesInBasket.Add(svc);
                    incList = (svc as IEntity)["System.IncompatibleGoods"] as List<string>;
                }
                if (incList != null && incList.Count > 0)
                {
                    // Each incompatible "IC_U" id is split and any matching selected service is
                    // dropped from both the selection and the basket.
                    for (int i = 0; i < incList.Count; i++)
                    {
                        long incIC; int incU;
                        PortalUtils.SplitICU(incList[i], out incIC, out incU);
                        var incSvc = _relatedServicesInBasket?.FirstOrDefault(x => (x as IQIObjectBase).Equals(incIC, incU));
                        if (incSvc != null)
                        {
                            _relatedServicesInBasket?.RemoveAll(x => x.Equals(incSvc));
                            var bItem = _relatedServicesBasketItems?.FirstOrDefault(x => x.Goods.Equals(incSvc));
                            if (bItem != null)
                            {
                                _basket.RemoveItem(bItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the service from the selection and deletes its basket row if one exists.
        /// </summary>
        private void removeItemFromBasket(IBasketItem bi, IQIGoods svc)
        {
            _relatedServicesInBasket?.RemoveAll(x => x.Equals(svc));
            // For a representative, every variant is also removed from the selection and the
            // basket.
            if (svc.VariantsCount > 0)
            {
                var allVariants = ShopUtils.GetVariants(svc, null);
                if (allVariants != null)
                {
                    foreach (var variant in allVariants)
                    {
                        _relatedServicesInBasket?.RemoveAll(x => x.Equals(variant));
                        var bItem = _relatedServicesBasketItems?.FirstOrDefault(x => x.Goods.Equals(variant));
                        if (bItem != null) _basket.RemoveItem(bItem);
                    }
                }
            }
            if (bi != null)
            {
                _basket.RemoveItem(bi);
            }
        }
    }
}
