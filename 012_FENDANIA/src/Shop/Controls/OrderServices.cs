/*
 * Builds the order step where the customer chooses services (goods types 120 to 123) related to
 * the basket. OnLoad drops service lines no longer offered, then renders one item template per
 * offered service with a No/Yes list and collects client script of incompatible goods. Selection
 * changes update _relatedServicesInBasket and the basket. OnPreRender's recalculate then re-adds
 * every listed service with a fresh price before redirecting or registering the script. With no
 * offered services the step redirects onward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Web;
using FENDANIA.Portal;

namespace FENDANIA.Shop.Controls
{
  /// <summary>
  /// Displays page for ordering services with order (delivery, prints run, cardholder, ...).
  ///
  /// This control uses <see cref="FENDANIA.Portal.TemplateHelper"/> , predefined tokens <see cref="FENDANIA.Portal.TemplateHelper"/> and
  /// token <see cref="ShopTemplateTokenHandlers"/> :
  /// <list type="table">
  ///     <listheader><description>token</description><description>format</description><description>description</description></listheader>
  ///     <item>
  ///         <description><strong>ServicePrice</strong></description>
  ///         <description>${ServicePrice([<strong>basis</strong>])}</description>
  ///         <description>Displays service price, singular, plural. <strong>basis</strong> inclvat or exclvat (default)</description>
  ///     </item>
  ///     <item>
  ///         <description><strong>ServiceQuantity</strong></description>
  ///         <description>${ServiceQuantity()}</description>
  ///         <description>Displays service quantity</description>
  ///     </item>
  ///     <item>
  ///         <description><strong>ServiceSelection</strong></description>
  ///         <description>${ServiceSelection(<strong>displayType</strong> , ...)}</description>
  ///         <description>Displays service selection. <strong>displayType</strong> RadioButton (default) or CheckBox</description>
  ///     </item>
  /// </list>
  ///
  /// </summary>
  /// <example>
  /// Template can has a format of :
  /// <code>
  /// <![CDATA[
  /// ${Goods.Image(Width=110, Height=60)}
  /// ${Goods.PrintedName[.CZ]}
  /// <div id="item-price">
  /// (${Goods.PriceExclVAT.Currency} <span>${Text[Without VAT]}</span>) ~ (${Goods.PriceInclVAT.Currency} <span>${Text[With VAT]}</span>)
  /// </div>
  /// <div id="item-basis">
  /// 	  ${Goods.BasisText}
  /// </div>
  /// <div id="item-desc">
  ///  	${Goods.Description}
  /// </div>
  /// ]]>
  /// </code>
  /// </example>
  /// <seealso cref="H:FENDANIA.Shop.Controls.OrderServices"/>
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
  public class OrderServices : FENDANIA.Portal.Controls.QIUserControl
  {
    #region private fields

    private IQIBasket _basket;
    /// <summary>
    /// Each tuple holds the service goods, two quantities (Item2 for types 121 and 122, Item3 for
    /// type 123) and the keys of goods incompatible with it.
    /// </summary>
    private List<Tuple<IGoods, decimal, decimal, List<string>>> _relatedServicesForOrder;
    private List<IBasketItem> _relatedServicesBasketItems;
    private List<IGoods> _relatedServicesInBasket;
    private StringBuilder _script = new StringBuilder();
    /// <summary>
    /// Set before each item template is processed, so that token handling knows which service the
    /// tokens belong to.
    /// </summary>
    private IQIGoods _currentService = null;

    #endregion private fields

    #region function access rights

    /// <summary>
    /// Reports access as granted on every call, whatever throwException is.
    /// </summary>
    protected override bool checkFunctionAccessRights(bool throwException)
    {
      return true;
    }

    #endregion function access rights

    #region event handlers

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      PortalController.WebPage.RegisterScriptInclude(FunctionModule.Shop, "QIShop.services", "QIShop.services.js");

      _basket = ShopController.Basket.GetBasket() as IQIBasket;

      _relatedServicesForOrder = ShopController.Basket.FindAllRelatedServicesForOrder(_basket);

      // Remove unavailable services from basket
      IBasketItem[] basketItems = _basket.GetItems(true, true);
      // Service lines are those whose goods type lies between 120 and 123 inclusive.
      _relatedServicesBasketItems = basketItems.Where(x => (x.Goods as FENDANIA.Shop.IQIGoods).GoodsType >= 120 && (x.Goods as FENDANIA.Shop.IQIGoods).GoodsType <= 123).ToList();
      if (_relatedServicesBasketItems != null && _relatedServicesBasketItems.Count > 0)
      {
        // With no offered services every service line is removed; otherwise a line is removed when
        // its GoodsIC matches no offered service's IC (U is not compared).
        var itemsToRemove = _relatedServicesForOrder == null || _relatedServicesForOrder.Count == 0 ?
                          _relatedServicesBasketItems :
                          _relatedServicesBasketItems.Where(p => _relatedServicesForOrder.All(p2 =>
                            (p2.Item1 as IQIGoods).IC != (p as IQIBasketItem).GoodsIC));

        bool changed = false;
        foreach (var item in itemsToRemove)
        {
          _basket.RemoveItem(item);
          changed = true;
        }
        // Re-reads the basket after removals so the cached service lines match what remains.
        if (changed)
        {
          basketItems = _basket.GetItems(true, true);
          _relatedServicesBasketItems = basketItems.Where(x => (x.Goods as FENDANIA.Shop.IQIGoods).GoodsType >= 120 && (x.Goods as FENDANIA.Shop.IQIGoods).GoodsType <= 123).ToList();
        }
      }
      // Nothing to choose means the step is skipped by redirecting to the next action.
      if (_relatedServicesForOrder == null || _relatedServicesForOrder.Count == 0)
      {
        PortalController.Navigation.RedirectToNextAction();
      }
      else
      {
        if (_relatedServicesBasketItems != null)
          _relatedServicesInBasket = _relatedServicesBasketItems.Select(x => x.Goods).ToList();

        Portal.TemplateHelper h = new Portal.TemplateHelper(this.Page, Portal.FunctionModule.Shop, "OrderServicesHeader.htm", unknownToken);
        Portal.TemplateHelper tg = new Portal.TemplateHelper(this.Page, Portal.FunctionModule.Shop, "OrderServicesItem.htm", unknownToken);
        Portal.TemplateHelper endT = new Portal.TemplateHelper(this.Page, Portal.FunctionModule.Shop, "OrderServicesFooter.htm", unknownToken);

        // The header and footer templates are optional and are added only when their template
        // exists.
        if (h.GetTemplateInfo() != null) Controls.Add(h.Process());
        _script.Append("QIShop.services = QIShop.services || {}; \n");
        _script.AppendFormat("QIShop.services.yesText = '{0}'; \n", PortalController.Globalization.GetText("Text.Yes", "Ano"));
        _script.Append("QIShop.services.incompatibleGoods = []; \n");

        for (int i = 0; i < _relatedServicesForOrder.Count; i++)
        {
          _currentService = _relatedServicesForOrder[i].Item1 as IQIGoods;
          tg.AddEntity("Goods", _currentService);
          tg.AddEntity("Service", _currentService);
          Control c = tg.Process();
          Controls.Add(c);
          List<string> incompatibleGoods = _relatedServicesForOrder[i].Item4;
          if (incompatibleGoods != null && incompatibleGoods.Count > 0)
          {
            string elementId = null;
            Control ctrl = Utils.FindControlByType<RadioButtonList>(c, true);
            if (ctrl == null)
              ctrl = Utils.FindControlByType<CheckBoxList>(c, true);
            if (ctrl != null)
              elementId = ctrl.ClientID;
            var dist = incompatibleGoods.Distinct();
            string ig = string.Join(",", dist.Select(x => string.Format("'{0}'", x)).ToArray());
            // For example, a service with IC 5 and U 1 and keys a, a, b gives
            // incompatibleGoods['5,1'] = { c: clientId, i: ['a','b'] }; Distinct drops the
            // repeated key. c holds the client ID of the rendered selection list, or is empty if
            // none was found.
            _script.Append(
              string.Format("QIShop.services.incompatibleGoods['{0}'] = {{ c: '{1}', i: [{2}] }};\n",
              string.Format("{0},{1}", _currentService.IC, _currentService.U),
              elementId,
              ig)
              );
          }

        }

        if (endT.GetTemplateInfo() != null) Controls.Add(endT.Process());
      }

    }

    /// <summary>
    /// recalculate runs before any redirect, so the basket already reflects the selections handled
    /// during postback when the customer navigates away.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
      recalculate();

      if ("Prev".Equals(navigationAction))
      {
        PortalController.Navigation.RedirectToPreviousAction();
      }
      else if ("Next".Equals(navigationAction))
      {
        PortalController.Navigation.RedirectToNextAction();
      }
      else
      {
        // The incompatibility script is registered only when the page stays rendered.
        if (_script.Length > 0)
          this.Page.ClientScript.RegisterClientScriptBlock(typeof(OrderServices), "incompatible", _script.ToString(), true);
        base.OnPreRender(e);
      }
    }

    #endregion event handlers

    #region Handlers

    /// <summary>
    /// Resolves the ServicePrice, ServiceQuantity and ServiceSelection tokens for _currentService
    /// and passes the rest to the shared shop handlers.
    /// </summary>
    private Control unknownToken(Portal.TokenInfo tokenInfo)
    {
      string name = tokenInfo.TokenName.ToLowerInvariant();
      Control ret = null;

      if (name.StartsWith("serviceprice"))
      {
        // Prices come from the tuple whose goods equals the current service, using its Item2 and
        // Item3 quantities.
        var svc = _relatedServicesForOrder.FirstOrDefault(x => x.Item1.Equals(_currentService));
        object val = BasketServices.handleServicePrice(tokenInfo, _currentService, svc.Item2, svc.Item3);
        // If the price handler leaves the token unhandled, processing falls through to the later
        // checks.
        if (tokenInfo.Handled)
          return val == null ? null : new LiteralControl(val.ToString());
      }

      if (name.StartsWith("servicequantity"))
      {
        decimal d = 0;
        // The quantity is 1 for type 121, Item2 for 122, Item3 for 123 and 0 for any other type.
        if (_currentService.GoodsType == 121) // Doprava
          d = 1;
        else if (_currentService.GoodsType == 122) // CardHolder
          d = _relatedServicesForOrder.FirstOrDefault(x => x.Item1.Equals(_currentService)).Item2;
        else if (_currentService.GoodsType == 123) // bulk tisk
          d = _relatedServicesForOrder.FirstOrDefault(x => x.Item1.Equals(_currentService)).Item3;

        tokenInfo.Handled = true;
        tokenInfo.Value = d;
        object val = ShopUtils.FormatFieldValue(tokenInfo.TokenName, d, tokenInfo);
        if (val == null)
          return null;

        return new LiteralControl(val.ToString());
      }

      if ("serviceselection".Equals(name))
      {
        ret = createServiceSelectionControl(tokenInfo);
      }

      // Any control returned, or a token already handled, counts as handled; otherwise the shared
      // shop token handlers get a chance.
      if (ret == null && !tokenInfo.Handled)
      {
        ret = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
      }
      else
      {
        tokenInfo.Handled = true;
      }

      return ret;
    }

    #endregion Handlers

    #region private members

    /// <summary>
    /// Re-adds each chosen service with a quantity taken from its offer tuple and an organization
    /// price for that quantity.
    /// </summary>
    private void recalculate()
    {
      if (_relatedServicesInBasket == null || _relatedServicesForOrder == null) return;

      for (int i = 0; i < _relatedServicesInBasket.Count; i++)
      {
        IGoods svc = _relatedServicesInBasket[i];
        decimal q = 1;
        if (svc.GoodsType == 121 || svc.GoodsType == 122) // Doprava or cardholder
          q = _relatedServicesForOrder.FirstOrDefault(x => x.Item1.Equals(svc)).Item2;
        else if (svc.GoodsType == 123) // bulk tisk
          q = _relatedServicesForOrder.FirstOrDefault(x => x.Item1.Equals(svc)).Item3;

        // The price is looked up for the tuple quantity before type 121 is reset to 1. A type 121
        // service with Item2 = 3 is therefore priced for 3 but added with quantity 1.
        GoodsPriceInfo pi = ShopController.Goods.GetGoodsOrganizationPriceInfo(svc, q);

        if (svc.GoodsType == 121)
          q = 1;

        _basket.AddItem(svc, q, pi.PriceExclVAT, pi.PriceInclVAT, pi.VATPct, null);
      }
    }

    /// <summary>
    /// Creates a two-item No/Yes list, as radio buttons or check boxes, reflecting whether the
    /// current service is already in the basket.
    /// </summary>
    private Control createServiceSelectionControl(Portal.TokenInfo tokenInfo)
    {
      Control ret = null;

      var svc = tokenInfo.GetEntity("Goods") as IGoods;
      // DisplayType defaults to radiobutton; any value other than radiobutton or checkbox yields
      // no control.
      var displayType = (tokenInfo.GetPropertyValue("DisplayType") ?? "radiobutton").ToLowerInvariant();

      ListControl list = null;

      if ("radiobutton".Equals(displayType))
      {
        var l = new RadioButtonList();
        l.RepeatDirection = "vertical".Equals(tokenInfo.GetPropertyValue("Direction"), StringComparison.InvariantCultureIgnoreCase) ? RepeatDirection.Vertical : RepeatDirection.Horizontal;
        list = l;
      }
      else if ("checkbox".Equals(displayType))
      {
        var l = new CheckBoxList();
        l.RepeatDirection = "vertical".Equals(tokenInfo.GetPropertyValue("Direction"), StringComparison.InvariantCultureIgnoreCase) ? RepeatDirection.Vertical : RepeatDirection.Horizontal;
        list = l;
      }

      if (list != null)
      {
        IBasketItem bi = _relatedServicesBasketItems?.FirstOrDefault(x => x.Goods.Equals(svc));
        list.EnableViewState = false;
        // No is index 0 and Yes is index 1; the selection handler relies on this order.
        list.Items.Add(PortalController.Globalization.GetText("Text.No", "Ne"));
        list.Items.Add(PortalController.Globalization.GetText("Text.Yes", "Ano"));
        // Yes is preselected when a service line for this goods already exists.
        list.SelectedIndex = bi == null ? 0 : 1;
        // Fires on postback after OnLoad and before OnPreRender, so changes made here feed
        // recalculate.
        list.SelectedIndexChanged += (sender, args) =>
        {
          int idx = list.SelectedIndex;
          if (idx == 1)
          {
            // Choosing Yes for a service not yet in the basket only records it; recalculate adds
            // the basket line during OnPreRender.
            if (bi == null)
            {
              if (_relatedServicesInBasket == null) _relatedServicesInBasket = new List<IGoods>();
              _relatedServicesInBasket.Add(svc);
            }
          }
          else
          {
            // Choosing No drops the service from the pending list and removes any existing basket
            // line.
            _relatedServicesInBasket?.RemoveAll(x => x.Equals(svc));
            if (bi != null)
            {
              _basket.RemoveItem(bi);
            }
          }
        };
        // Registered as the token's main control so the template helper can treat the list as the
        // token's output.
        tokenInfo.MainControl = list;
        ret = list;
      }
      return ret;
    }

    #endregion private members
  }
}
