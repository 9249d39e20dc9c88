/*
 * Builds and handles the checkout step where the buyer reviews basket items and fills in contact,
 * billing and delivery fields. OnInit checks that the basket can be checked out and processes the
 * header, row, footer and edit-form templates into the page. While templates are processed, the
 * token callbacks add the captcha, the rating-consent checkbox, Enter-key suppression and address
 * autocomplete, and they record these in fields that saveData reads later. OnLoad prefills
 * recipient fields on the first request and hooks a LoadComplete handler, so "Next" navigation
 * also saves. saveData decodes each input's ID into entity and property, validates, writes to the
 * basket or user, then redirects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;

using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Web;
using TELVINIA.Web.Controls;
using TELVINIA.Web.Controls.Captcha;
using FENDANIA.Portal;
using FENDANIA.Portal.Entities;
using FENDANIA.Portal.Controls;

namespace FENDANIA.Shop.Controls
{
  /// <summary>
  /// Sekce pro editaci kontaktnich a doplnkovych udaju (a prip. jeste fakturacni a dodaci udaje) objednavky.
  /// </summary>
  public class DeliveryData : QIUserControl
  {
    #region Ovládací prvky

    /// <summary>
    /// Oddíl s kontaktními údaji.
    /// </summary>
    protected Repeater dataList;
    /// <summary>
    /// Oddíl s editačními policky.
    /// </summary>
    protected Panel authorizedPart;

    #region Stránka okrajových údajů pro běžně přihlášeného uživatele

    /// <summary>
    /// Editační pole pro zadání identifikace kupujícího.
    /// </summary>
    protected TextBox userName;
    /// <summary>
    /// Editační pole pro zadání fakturační emailové adresy kupujícího.
    /// </summary>
    protected TextBox email;
    /// <summary>
    /// Editační pole pro zadání IČ.
    /// </summary>
    protected TextBox companyRegId;
    /// <summary>
    /// Editační pole pro zadání DIČ.
    /// </summary>
    protected TextBox VATRegId;
    /// <summary>
    /// Editační pole pro zadání dodací ulice.
    /// </summary>
    protected TextBox street;
    /// <summary>
    /// Editační pole pro zadání dodacího města.
    /// </summary>
    protected TextBox city;
    /// <summary>
    /// Editační pole pro zadání dodacího PSČ.
    /// </summary>
    protected TextBox postalCode;
    /// <summary>
    /// Editační pole pro zadání dodací země.
    /// </summary>
    protected TextBox country;

    #endregion

    /// <summary>
    /// Tlačítko pro potvrzení dokončení objednávky.
    /// </summary>
    protected HtmlInputSubmit btn_finishOrder;

    /// <summary>
    /// Tlačítko pro vrácení se do košíku.
    /// </summary>
    protected HtmlInputSubmit btn_basket;

    #endregion

    #region proměnné

    /// <summary>
    /// One helper serves every repeater row; ItemDataBound swaps its Goods and BasketItem entities
    /// before each Process call.
    /// </summary>
    private TemplateHelper _itemTemplateHelper;
    /// <summary>
    /// Filled in OnInit only when the basket passes CanCheckout, and then used as the repeater's
    /// data source.
    /// </summary>
    private IBasketItem[] _basketItems;
    /// <summary>
    /// These totals are filled together by GetBasketInfo in OnInit; the two prices and both
    /// discounts feed getTotalPriceWithDiscount.
    /// </summary>
    private int _basketCount;
    private decimal _basketTotalPriceInclVAT;
    private decimal _basketTotalPriceExclVAT;
    private decimal _basketTotalQuantity;
    private decimal _basketVolumeDiscount;
    private decimal _basketOrderDiscount;
    /// <summary>
    /// Goods of the row currently being bound; set at the start of ItemDataBound and reset to null
    /// at its end.
    /// </summary>
    private IQIGoods _goods;
    /// <summary>
    /// Set only when a template contains a "captcha" token; saveData validates it only after every
    /// field check has passed.
    /// </summary>
    private ICaptchaControl _captcha;
    /// <summary>
    /// Processes either the anonymous or the logged-in edit template, as chosen in OnInit; its
    /// output is placed before the finish button.
    /// </summary>
    private TemplateHelper _authorizedPartHelper = null;
    /// <summary>
    /// Becomes false when the user lacks OrderCompleted access or has Active equal to 2; it gates
    /// the rest of OnInit and the recipient prefill in OnLoad.
    /// </summary>
    private bool _canFinish = true;
    /// <summary>
    /// Captured in OnInit; saveData writes fields decoded as "User.&lt;property&gt;" into it.
    /// </summary>
    private Portal.IUser user = null;
    /// <summary>
    /// Arguments of the row being bound, which unknownTemplateFieldValue passes to ShopUtils so
    /// unresolved fields can use the current row.
    /// </summary>
    private System.Web.UI.WebControls.RepeaterItemEventArgs _itemEventArgs = null;
    /// <summary>
    /// Rating-consent control found or created in tokenProcessed; saveData stores its checked state
    /// as persistent user data.
    /// </summary>
    private Control _custVerifiedRefuseControl;

    /// <summary>
    /// Keeps the autocomplete script include to one registration when both customer and recipient
    /// address tokens appear.
    /// </summary>
    private bool _addressJsRegistered;
    /// <summary>
    /// Passed by ref to the autocomplete provider for every customer (or recipient) address token,
    /// so all fields of one block share these parameters and client name.
    /// </summary>
    private AddressAutocompleteJavascriptParameters _customerAddressParams;
    private AddressAutocompleteJavascriptParameters _recipientAddressParams;


    private IAddressAutocompleteProvider _addressAutocompleteProvider;

    /// <summary>
    /// Countries loaded once here; used to inject the user's country script and to turn "IC_U"
    /// values back into an ISO name in ResolveCountryType.
    /// </summary>
    private IEnumerable<QICountry> _qiCountries;
    /// <summary>
    /// Country display attribute picked by getDisplayAttribute for the recipient country token;
    /// _CountryDisplayAttribute holds the one for the customer token.
    /// </summary>
    private string _RecipientCountryDisplayAttribute;
    private string _CountryDisplayAttribute;

    #endregion

    /// <summary>
    /// Registers the address autocomplete services when AddressAutocompleteConfig reports they are
    /// not registered yet, so the container lookup below can return a provider.
    /// </summary>
    public DeliveryData()
    {
      base.FunctionName = "DeliveryData";

      //registrace auto-complete adres

      if ( !Portal.Web.AddressAutocompleteConfig.IsRegistered )
      {
        Portal.Web.AddressAutocompleteConfig.RegisterServices();
      }


      _addressAutocompleteProvider = ServiceContainer.CurrentServiceContainer.GetService<IAddressAutocompleteProvider>();

      // The two parameter sets differ only in JavascriptName, which separates the customer and
      // recipient validators on the client.
      _customerAddressParams = new AddressAutocompleteJavascriptParameters
      {
        JavascriptName = "CustomerAddressValidator",
        IsRegistered = false
      };

      _recipientAddressParams = new AddressAutocompleteJavascriptParameters
      {
        JavascriptName = "RecipientAddressValidator",
        IsRegistered = false
      };


      _qiCountries = Portal.EntityHelper.GetEntities<QICountry>();
    }



    /// <summary>
    /// Templates are built and bound here rather than in Load, so their generated inputs already
    /// exist when ASP.NET loads posted values into them; saveData then reads those values.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      base.checkFunctionAccessRights();

      user = PortalController.GetUser();

      var basket = ShopController.Basket.GetBasket();

      string _message = null;
      // With no basket or a failed CanCheckout, the reason (if any) is shown, the edit panel is
      // hidden and init ends early, so no template is processed and no button handler is attached.
      if ( basket == null || !basket.CanCheckout(out _message) )
      {
        if ( !String.IsNullOrEmpty(_message) ) setError(_message);

        authorizedPart.Visible = false;

        base.OnInit(e);
        return;
      }

      _basketItems = basket.GetItems(false, true);

      ShopController.Basket.GetBasketInfo(true, out _basketCount, out _basketTotalQuantity, out _basketTotalPriceExclVAT, out _basketTotalPriceInclVAT, out _basketVolumeDiscount, out _basketOrderDiscount);

      //sestaveni URL pro hledani v cache sablon
      string path = getModulePath();






      //inicializace okraj. udaju
      var headerHelper = new TemplateHelper(this.Page, path, "DeliveryDataListHeader.htm",
        unknownToken, null, unknownTemplateFieldValue);

      var footerHelper = new TemplateHelper(this.Page, path, "DeliveryDataListFooter.htm",
        unknownToken, null, unknownTemplateFieldValue);

      _itemTemplateHelper = new TemplateHelper(this.Page, path, "DeliveryDataListItem.htm",
        unknownToken, null, unknownTemplateFieldValue);


      // The template name is left empty here and set just below from the user's anonymity; this
      // helper resolves unknown fields through unknownAuthTemplateFieldValue.
      _authorizedPartHelper = new TemplateHelper(this.Page, path, "",
        unknownToken, null, unknownAuthTemplateFieldValue);


      if (user == null || user.IsAnonymous)
        _authorizedPartHelper.TemplateName = "DeliveryDataAnonymous.htm";
      else
        _authorizedPartHelper.TemplateName = "DeliveryDataUser.htm";

      // All four helpers share one formatter and one token callback, so Enter-key suppression and
      // autocomplete wiring apply to inputs in any of the templates.
      _itemTemplateHelper.FormatFieldValueHandler = _authorizedPartHelper.FormatFieldValueHandler = headerHelper.FormatFieldValueHandler = footerHelper.FormatFieldValueHandler = formatFieldValue;
        
      _authorizedPartHelper.TokenProcessedHandler = headerHelper.TokenProcessedHandler = footerHelper.TokenProcessedHandler = _itemTemplateHelper.TokenProcessedHandler = tokenProcessed;

      base.OnInit(e);



      // Both checks can apply; only the first one to fail clears the panel (while _canFinish is
      // still true), so the second message is appended. For example, a user lacking rights whose
      // Active is 2 sees both headings.
      if (!PortalController.Security.IsAccessible("OrderCompleted"))
      {
        if (_canFinish) authorizedPart.Controls.Clear();
        var div = new HtmlGenericControl("h2");
        div.Attributes["class"] = "eShop_NoOrderRightsMsg";
        div.InnerHtml = PortalController.Globalization.GetText("Text.NoOrderRights", "Nemáte oprávnění na dokončení objednávky.");
        authorizedPart.Controls.Add(div);
        _canFinish = false;
      }
      if (user.Active == 2)
      {
        if (_canFinish) authorizedPart.Controls.Clear();
        var div = new HtmlGenericControl("h2");
        div.Attributes["class"] = "TemporaryLoginMsg";
        div.InnerHtml = PortalController.Globalization.GetText("Text.RegNotConfirmed", "Vyčkejte do potvrzení Vaší registrace ze strany provozovatele.");
        authorizedPart.Controls.Add(div);
        _canFinish = false;
      }

      if (_canFinish)
      {
        var goodsList = ShopController.Goods.GetGoodsListFromBasket();
        // An empty goods list hides the panel and returns before the basket button below gets its
        // handler.
        if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(goodsList))
        {
          authorizedPart.Visible = false;
          return;
        }

        // The header is inserted at the repeater's own index, pushing the repeater down one place.
        // Example: repeater at 3 gives header 3, repeater 4, and the footer goes to headerPos+2 =
        // 5; without a header, the footer goes to 4.
        int headerPos = dataList.Parent.Controls.IndexOf(dataList);
        headerHelper.AddEntity("Basket", basket);

        Control headerRes = headerHelper.Process();

        if(headerRes != null) dataList.Parent.Controls.AddAt(headerPos, headerRes);

        _itemTemplateHelper.AddEntity("Basket", basket);
        // ItemDataBound runs once per basket item during the DataBind call below, adding each
        // row's processed template.
        dataList.ItemDataBound += new RepeaterItemEventHandler(ItemDataBound);
        dataList.DataSource = _basketItems;
        dataList.DataBind();


        footerHelper.AddEntity("Basket", basket);

        Control footerRes = footerHelper.Process();

        if(footerRes != null) dataList.Parent.Controls.AddAt(headerRes == null ? headerPos + 1 : headerPos + 2, footerRes);

        if (_authorizedPartHelper != null)
        {
          Control authRes = _authorizedPartHelper.Process();

          if (authRes != null)
          {
            // Placed just before the finish button, so the button follows the edit fields.
            if(btn_finishOrder != null) authorizedPart.Controls.AddAt(authorizedPart.Controls.IndexOf(btn_finishOrder), authRes);
            else authorizedPart.Controls.Add(authRes);

          }
        }


        if ( btn_finishOrder != null )
        {
          // saveData can also be reached from the LoadComplete handler registered in OnLoad.
          btn_finishOrder.ServerClick += saveData;
          btn_finishOrder.Value = PortalController.Globalization.GetText("Text.CompleteOrder", btn_finishOrder.Value);
        }
      }

      if ( btn_basket != null )
      {
        btn_basket.ServerClick += gotoBasket;
        // The button caption becomes the short name of the BasketList function, keeping its markup
        // value as the fallback.
        btn_basket.Value = PortalController.Functions.GetFunctionShortName("BasketList", btn_basket.Value);
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      // The handler below runs after the postback events, so a "Next" navigation saves the form
      // even when the finish button was not clicked.
      base.OnLoad(e);

      //kvůli zpracování resizeru pro produkty v košíku sem byla přesunuta metoda saveData
      //ta se ovšem nevolá z gotoBasket, tj. nedocházelo k ukládání dat při klepnutí na běžné tlačítko "tam"
      Page.LoadComplete += (a, b) =>
      {
        if ("Next".Equals(navigationAction)) saveData(this, new EventArgs());
      };

      if (_canFinish)
      {
        IBasket b = ShopController.Basket.GetBasket();
        // Prefill happens only on the first request, so posted recipient values are not
        // overwritten on postback.
        if (!Page.IsPostBack && b != null)
        {
          fillRecipient();
        }
      }
    }

    /// <summary>
    /// Vyplni formularove prvky hodnotami z atributu kosiku. 
    /// </summary>
    private void fillData()
    {
      // Fills edit controls from basket or user attributes using the same ID decoding as saveData.
      List<Control> items = new List<Control>();

      findEditControls(authorizedPart, items);

      IQIBasket basket = ShopController.Basket.GetBasket() as IQIBasket;
      IEntityPropertyMapper mapper = EntityHelper.GetEntityPropertyMapper<IBasket>();

      for (int i = 0; i < items.Count; i++)
      {
        Control ctrl = items[i];
        // The ID is decoded by stripping InputFieldPrefix, turning "_" into "." and then restoring
        // "^d^" as "$" and "^u^" as "_". Example: prefix + "Basket_Note" becomes "Basket.Note",
        // giving entity "Basket" and property "Note".
        string name = ctrl.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_");
        int index = name.IndexOf(".");

        string entityName = name.Substring(0, index);
        string propertyName = name.Substring(index + 1);

        object value = null;
        if (entityName.Equals("Basket"))
        {
          value = basket[propertyName];
        }
        else
          if (entityName.Equals("User"))
        {
          value = user[propertyName];
        }

        // A null attribute leaves the control's current text unchanged.
        if (value != null) setControlText(ctrl, value);
      }
    }

    /// <summary>
    /// Vyplni formularove kontroly udaji o prijemci.
    /// </summary>
    private void fillRecipient()
    {
      List<Control> items = new List<Control>();
      string Country = null;
      string CountryAttName = null;
      // Collects controls whose ID begins with prefix + "Basket_Recipient"; with none found, the
      // method returns without registering any script.
      TELVINIA.Web.Utils.FindControlsByIDStarting(authorizedPart, TemplateHelper.InputFieldPrefix + "Basket_Recipient", items, true, true);

      if (items.Count == 0) return;

      var user = PortalController.GetUser() as IQIUser;
      var userOrg = PortalController.GetService<IOrganization>() as IQIOrganization;

      var organization = userOrg;
      var person = PortalController.GetService<IPerson>() as IQIPerson;

      // The key "User.UsePersonRecipientData" is read first, and "UsePersonRecipientData" is used
      // only when it returns null.
      bool usePersonRecipientData = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "User.UsePersonRecipientData") ??
        PortalController.Configuration.GetConfigurationValue(null, "UsePersonRecipientData"));

      // When person data is preferred, the organization is dropped, so only a shipping address or
      // a person can fill the fields.
      if (usePersonRecipientData) organization = null;

      IQIOrganization shipping = null;

      // With registration data the source is chosen in this order: its Person when person data is
      // preferred, then its ShippingAddress, then the organization's linked shipping address when
      // its U is positive, otherwise its Person.
      if (user.RegistrationData != null)
      {
        if (usePersonRecipientData && user.RegistrationData.Person != null)
        {
          person = user.RegistrationData.Person;
        }
        else
        {
          if (user.RegistrationData.ShippingAddress != null)
            shipping = user.RegistrationData.ShippingAddress;
          else if (user.RegistrationData.Organization != null)
          {
            if (user.RegistrationData.Organization.ShippingAddressU > 0)
              shipping =
                PortalController.Entity.GetEntityByICU<IOrganization>(
                  user.RegistrationData.Organization.ShippingAddressIC,
                  user.RegistrationData.Organization.ShippingAddressU) as IQIOrganization;
          }
          else if (user.RegistrationData.Person != null)
            person = user.RegistrationData.Person;
        }
      }
      else if (!usePersonRecipientData)    //prostě obyčejný uživatel
      {
        // Without registration data, only the organization's linked shipping address (positive
        // ShippingAddressU) is used.
        if (organization != null && organization.ShippingAddressU > 0)
        {
          shipping = PortalController.Entity.GetEntityByICU<IOrganization>(organization.ShippingAddressIC, organization.ShippingAddressU) as IQIOrganization;
        }
      }

      bool isRecipientInfoEmpty = true;
      if (shipping != null)
      {
        if (!string.IsNullOrEmpty(shipping.Country))
        {
          Country = shipping.Country;
        }
        for (int i = 0; i < items.Count; i++)
        {
          // The control suffix after "Basket_Recipient" is the shipping property name, with "Name"
          // mapped to OrganizationName; for example "...Basket_RecipientCity" reads
          // shipping["City"].
          string ctrlName = items[i].ID.Replace(TemplateHelper.InputFieldPrefix + "Basket_Recipient", "");
          if ("Name".Equals(ctrlName, StringComparison.InvariantCultureIgnoreCase)) ctrlName = "OrganizationName";

          if (!shipping.IsPropertyEmpty(ctrlName)) isRecipientInfoEmpty = false;
          TELVINIA.Web.Utils.SetControlValue(items[i], shipping[ctrlName]);


        }
      }

      //pokud jsem nic nezjistil a je tu "druhý" aktivní blok údajů 
      if (person == null && organization == null && userOrg != null)
      {
        // Restoring the user's organization also keeps the person branch below from running.
        organization = userOrg;
        if (organization != null)
        {
          if (!string.IsNullOrEmpty(organization.Country))
          {
            Country = organization.Country;
          }
        }
      }



      // A person fills fields only when neither shipping nor organization is set; here the name
      // keeps the "Recipient" part, e.g. person["RecipientCity"].
      if (shipping == null && organization == null && person != null)
      {
        for (int i = 0; i < items.Count; i++)
        {
          string ctrlName = items[i].ID.Replace(TemplateHelper.InputFieldPrefix + "Basket_", "");
          TELVINIA.Web.Utils.SetControlValue(items[i], person[ctrlName]);
        }
      }

      StringBuilder sb = new StringBuilder(items.Count);

      var basket = ShopController.Basket.GetBasket() as IQIBasket;


      // Without a transport location (IC 0), each field's current value is handed to client script
      // keyed by its client ID; otherwise the script is only told a transport location exists.
      if (basket.TransportLocationIC == 0L)
      {
        for (int i = 0; i < items.Count; i++)
        {
          Control ctrl = items[i];
          string value = TELVINIA.Web.Utils.GetControlValue(ctrl);
          // JavaScriptStringEncode escapes the value for the single-quoted literal, and the
          // doubled braces produce literal braces in the output.
          sb.AppendFormat("QIShop.deliveryData.items['#{0}'] = {{org:'{1}'}};\n", ctrl.ClientID, HttpUtility.JavaScriptStringEncode(value));
          if (!string.IsNullOrEmpty(value)) isRecipientInfoEmpty = false;
        }
      }
      else
      {
        sb.Append("QIShop.deliveryData.hasTl = true;\n");
      }

      // init receives true only when no recipient value was found, either from shipping data or
      // from control values.
      sb.Append("QIShop.deliveryData.init(" + (isRecipientInfoEmpty ? "true" : "false") + ");\n");

      PortalController.WebPage.RegisterDocReadyScript("deliveryData", sb.ToString());
    }



    /// <summary> 
    /// zpracovani jednotlivych polozek kosiku
    /// </summary>
    protected virtual void ItemDataBound(Object sender, RepeaterItemEventArgs e)
    {
      // Kept for unknownTemplateFieldValue, which may be called during the Process call below.
      _itemEventArgs = e;

      var it = e.Item.DataItem as IQIBasketItem;
      _goods = it.Goods as IQIGoods;

      _itemTemplateHelper.AddEntity("Goods", _goods);
      // As the default entity, the goods resolve template fields that name no entity.
      _itemTemplateHelper.DefaultEntity = _goods;
     
      if (it == null)
      {
        it = EntityHelper.CreateNewEntity<IBasketItem>() as IQIBasketItem;
        it["GoodsIC"] = _goods.IC;
        it["GoodsU"] = _goods.U;
      }
      else
      {
        // The goods' distinguishing attributes take the values chosen for this basket item, so the
        // row shows the selected variant.
        QIGoodsDistingAttrs distingAttrs = ShopController.Goods.GetGoodsDistingAttrs(_goods);
        if (distingAttrs != null) distingAttrs.SetAttributesCurrentValues(it.DistingAttrValues);
      }

      _itemTemplateHelper.AddEntity("BasketItem", it);

      Control templateResult = _itemTemplateHelper.Process();


      if(templateResult != null) e.Item.Controls.Add(templateResult);

      // Cleared so the goods of one row cannot leak into later template processing.
      _goods = null;
    }



    private Control unknownToken(TokenInfo tokenInfo)
    {
      var helper = TemplateHelper.GetInstanceFromToken(tokenInfo);
      // Tokens inside a template section that is not currently visible produce no control.
      if (helper != null && !helper.IsCurrentVisible) return null;

      string tokenName = tokenInfo.TokenName.ToLowerInvariant();

      if (tokenName.Equals("captcha"))
      {
        tokenInfo.Handled = true;
        // The captcha is kept in _captcha so saveData can validate it.
        _captcha = CommonTemplateTokenHandlers.CreateCaptchaControl(tokenInfo);
        var captcha = _captcha.GetControl();

        return captcha;
      }
      // 06.10.2011 zgrabeni grafickeho checkboxu; analogii by bylo zjistit kdy cely blok pro dany obchod neresim
      else if (tokenName.Equals("input") && ("Basket.CustVerifiedRefuse".Equals(tokenInfo.GetPropertyValue("Attribute"), StringComparison.InvariantCultureIgnoreCase) || "Basket.HeurekaCustVerifiedRefuse".Equals(tokenInfo.GetPropertyValue("Attribute"), StringComparison.InvariantCultureIgnoreCase)))
      {
        // The shop key is read from "HeurekaCustVerifiedKey" first, then from section
        // "HeurekaOvereno" key "ApiKey".
        var heurekaKey = PortalController.Configuration.GetConfigurationValue("HeurekaCustVerifiedKey");
        if (String.IsNullOrEmpty(heurekaKey))heurekaKey = PortalController.Configuration.GetConfigurationValue("HeurekaOvereno", "ApiKey");// klic s ID shopu presunut do Overeno/ApiKey
        

        var useZboziECommerce = String.IsNullOrEmpty(PortalController.Configuration.GetConfigurationValue("ZboziEcommerceID"));
        var useHeurekaECommerce = String.IsNullOrEmpty(PortalController.Configuration.GetConfigurationValue("HeurekaEcommerceKey")) && String.IsNullOrEmpty(heurekaKey);
        var useGoogleAnalyticsECommerce = String.IsNullOrEmpty(PortalController.Configuration.GetConfigurationValue("GAEcommerceID"));

        // Each flag is true when its setting is empty; when the Zbozi, Heureka and Google
        // Analytics settings are all empty, the consent input is marked handled and renders
        // nothing.
        if (useHeurekaECommerce && useZboziECommerce && useGoogleAnalyticsECommerce)
        {
          tokenInfo.Handled = true;
          return null;
        }
      }
      // Remaining tokens go to the shop handlers, and their result is used only if they marked the
      // token handled.
      var result = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
      if (tokenInfo.Handled) return result;

      return null;
    }

    private void tokenProcessed(TokenInfo tokenInfo, ref Control result)
    {
      string tokenName = tokenInfo.TokenName.ToLowerInvariant();
      string attribute = tokenInfo.GetPropertyValue("attribute");
      WebControl ctrl;

      if (tokenName.Equals("input"))
      {
        // In inputs bound to basket attributes, Enter is cancelled so it does not submit the form;
        // any existing onkeydown script still runs after this check.
        if (attribute.StartsWith("basket.", StringComparison.InvariantCultureIgnoreCase) && (ctrl = tokenInfo.MainControl as WebControl) != null)
        {
          string script = ctrl.Attributes["onkeydown"] ?? "";

          ctrl.Attributes["onkeydown"] = "if (QIPortalAPI.isEnterKey(event)) { QIPortalAPI.cancelEvent(event); return false; }; " + script;
        }
        if ("basket.note".Equals(attribute, StringComparison.InvariantCultureIgnoreCase) || "basket.extendednote".Equals(attribute, StringComparison.InvariantCultureIgnoreCase))
        {
          // ClientID is read at PreRender, after the control is placed in the page, and a
          // per-control script checks the note text for characters invalid in XML.
          tokenInfo.MainControl.PreRender += (a, b) =>
          {
            var id = tokenInfo.MainControl.ClientID;
            PortalController.WebPage.RegisterDocReadyScript("checkNonValiXmlChars_" + id, "if(typeof(QIPortal.checkNonValidXMLCharacters)!='undefined')\n{\n  QIPortal.checkNonValidXMLCharacters('#" + id + "');\n};\n");
          };

        }
         // 06.10.2011 zgrabeni grafickeho checkboxu; analogii by bylo zjistit kdy cely blok pro dany obchod neresim
        else if ("Basket.CustVerifiedRefuse".Equals(tokenInfo.GetPropertyValue("Attribute"), StringComparison.InvariantCultureIgnoreCase) || "Basket.HeurekaCustVerifiedRefuse".Equals(tokenInfo.GetPropertyValue("Attribute"), StringComparison.InvariantCultureIgnoreCase))
        {
          // The token's main control is preferred; the processed result is used when there is
          // none.
          _custVerifiedRefuseControl = tokenInfo.MainControl ?? result;

          // The label comes from the token's Text property, else "Text.HeurekaCustVerifiedRefuse",
          // else "Text.CustVerifiedRefuse" with its built-in default.
          string defText = PortalController.Globalization.GetText("Text.HeurekaCustVerifiedRefuse") ?? PortalController.Globalization.GetText("Text.CustVerifiedRefuse",
            "Nesouhlasím s předáním údajů za účelem nezávislého hodnocení nákupu. Tyto údaje nám pomáhají zlepšovat naše služby.");
          string displayText = tokenInfo.HasProperty("Text") ? tokenInfo.GetPropertyValue("Text", true) : defText;

          if (_custVerifiedRefuseControl == null)
          {
            // With no control and a portal version number below 96, a checkbox is created and
            // wrapped with the token's before/after HTML; otherwise no control is added.
            if (PortalController.Settings.PortalVersionNumber < 96m)
            {
              var checkBox = new CheckBox();
              checkBox.Text = displayText;
              checkBox.TextAlign = TextAlign.Right;

              _custVerifiedRefuseControl = tokenInfo.MainControl = checkBox;
              result = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, checkBox);
            }
          }
          else
          {
            // An existing control gets the label only when its value is empty.
            if (String.IsNullOrEmpty(TELVINIA.Web.Utils.GetControlValue(_custVerifiedRefuseControl))) TELVINIA.Web.Utils.SetControlValue(_custVerifiedRefuseControl, displayText);
          }

          // A refusal saved as "1" in persistent user data keeps the checkbox checked on later
          // orders.
          if (_custVerifiedRefuseControl is CheckBox && "1".Equals(PortalController.User.GetPersistentData("CustVerifiedRefused")))
          {
            (_custVerifiedRefuseControl as CheckBox).Checked = true;
          }
        }

        if (tokenName.Equals("input") && 
            (attribute == "Basket.CustomerCity" ||
             attribute == "Basket.CustomerStreet" ||
             attribute == "Basket.CustomerZIPCode" ||
             attribute == "Basket.CustomerCountry") )
        {
          if (!_addressJsRegistered)
          {
            PortalController.WebPage.RegisterScriptInclude((FunctionModule)(-1), PortalController.WebPage.Instance, "AddressAutocomplete", "QIPortal.addressAutocomplete.min.js",
              "QIPortal.addressAutocomplete.js");
            _addressJsRegistered = true;
          }

          if (attribute == "Basket.CustomerCountry")
          {
            // The display attribute is stored before the provider builds the country controls, and
            // the same value is used for the injected user country script.
            _CountryDisplayAttribute = getDisplayAttribute(tokenInfo);

            _addressAutocompleteProvider.CreateAutoCompleteCountryControls(attribute, ref result, ref _customerAddressParams, _CountryDisplayAttribute);
             
            var user = PortalController.GetUser() as IQIUser;

            // Missing CountryIC or CountryU on the user becomes 0 through the defaults below.
            long? countryIC = EntityHelper.GetEntityProperty(user, "CountryIC") as long?;
            int? countryU = EntityHelper.GetEntityProperty(user, "CountryU") as int?;

            long ic = countryIC ?? default(long);
            int u = countryU ?? default(int);

            var countryName = EntityHelper.GetEntityProperty(user, "Country") as string;

            if (user != null)
            {
              AddressAutocompleteCountryDataInclude.InjectUserCountryScript(countryName, ic, u, _qiCountries, _CountryDisplayAttribute);
            }
            
          }
          else
          {
            // Street, city and ZIP inputs get autocomplete controls sharing the customer
            // parameters.
            _addressAutocompleteProvider.CreateAutoCompleteControls(attribute, ref result, ref _customerAddressParams, tokenInfo);
          }
        }

        if (tokenName.Equals("input") &&
            (attribute == "Basket.RecipientCity" ||
             attribute == "Basket.RecipientStreet" ||
             attribute == "Basket.RecipientZIPCode" ||
             attribute == "Basket.RecipientCountry"))
        {
          if (!_addressJsRegistered)
          {
            PortalController.WebPage.RegisterScriptInclude((FunctionModule)(-1), PortalController.WebPage.Instance, "AddressAutocomplete", "QIPortal.addressAutocomplete.min.js",
              "QIPortal.addressAutocomplete.js");
            _addressJsRegistered = true;
          }

          if (attribute == "Basket.RecipientCountry")
          {
            _RecipientCountryDisplayAttribute = getDisplayAttribute(tokenInfo);

            _addressAutocompleteProvider.CreateAutoCompleteCountryControls(attribute, ref result, ref _recipientAddressParams, _RecipientCountryDisplayAttribute );

            var user = PortalController.GetUser() as IQIUser;

            // Same flow as the customer country, but using the user's Recipient country attributes
            // and the recipient parameters.
            long? countryIC = EntityHelper.GetEntityProperty(user, "RecipientCountryIC") as long?;
            int? countryU = EntityHelper.GetEntityProperty(user, "RecipientCountryU") as int?;

            long ic = countryIC ?? default(long);
            int u = countryU ?? default(int);

            var countryName = EntityHelper.GetEntityProperty(user, "RecipientCountry") as string;

            if (user != null)
            {
              AddressAutocompleteCountryDataInclude.InjectUserRecipientCountryScript(countryName, ic, u, _qiCountries, _RecipientCountryDisplayAttribute);
            }
            
          }
          else
          {
            _addressAutocompleteProvider.CreateAutoCompleteControls(attribute, ref result, ref _recipientAddressParams, tokenInfo);
          }
        }
      }
    }

    private string getDisplayAttribute(TokenInfo tokenInfo)
    {

        // A PreferredDisplayAttr on the token overrides the configuration value; with neither
        // present, "ISOName" is used.
        if (tokenInfo.HasProperty("PreferredDisplayAttr"))
        {
          return tokenInfo.GetPropertyValue("PreferredDisplayAttr");
        }
        return PortalController.Configuration.GetConfigurationValue("CountryPreferredDisplayAttr") ?? "ISOName";
      
    }

    private void unknownTemplateFieldValue(UnknownPropertyEventArgs args)
    {
      // Fields with no prefix or the "Goods" prefix are resolved by ShopUtils against the current
      // row; any other prefix is left unhandled.
      if (string.IsNullOrEmpty(args.Prefix) || args.Prefix.Equals("Goods"))
      {
        ShopUtils.UnknownTemplateFieldValue(_itemEventArgs, args);
      }
      else
        args.Handled = false;
    }

    private void unknownAuthTemplateFieldValue(UnknownPropertyEventArgs args)
    {
      unknownTemplateFieldValue(args);
    }

    private object formatFieldValue(string fieldName, object value, TokenInfo tokenInfo)
    {
      return ShopUtils.FormatFieldValue(fieldName, value, tokenInfo);
    }

    private string getTotalPriceWithDiscount(bool withVAT)
    {
      // The volume and order discounts are applied to the VAT-inclusive or VAT-exclusive total,
      // and the result is formatted as a price.
      if (withVAT)
        return PortalController.FormatPrice(ShopController.Basket.GetTotalPriceWithDiscount(_basketTotalPriceInclVAT, new decimal[] { _basketVolumeDiscount, _basketOrderDiscount }));
      else
        return PortalController.FormatPrice(ShopController.Basket.GetTotalPriceWithDiscount(_basketTotalPriceExclVAT, new decimal[] { _basketVolumeDiscount, _basketOrderDiscount }));
    }

    //   metoda byla upravena tak, aby sloUzila k ulozeni dat do kosiku
    // vola jej tlacitko finish// OnLoad - kdyz je funkce nastavena jako Next
    protected virtual void saveData(Object sender, EventArgs e)
    {
      PortalController.ClearException("System.OrderException");

      IQIBasket basket = ShopController.Basket.GetBasket() as IQIBasket;
      // The basket is checked again because it may have changed since OnInit; on failure the page
      // reloads at the current URL.
      if (basket == null || !basket.CanCheckout())
      {
        PortalController.Navigation.RedirectToCurrentUrl(Request);
        return;
      }

      List<Control> items = new List<Control>();
      findEditControls(authorizedPart, items);

      bool check = true;
      Control firstProblem = null;

      for (int i = 0; i < items.Count; i++)
      {
        Control ctrl = items[i];
        string name = ctrl.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_");
        int index = name.IndexOf(".");

        // This holds the text after the first dot, i.e. the property part including any "^req^"
        // suffix.
        string entityName = name.Substring(index + 1);

        // Recipient fields are not validated while the basket has a transport location.
        if (basket.TransportLocationIC > 0 && entityName.StartsWith("Recipient")) continue;

        // The "^req^" suffix marks a required field; a required checkbox must be checked.
        if (entityName.EndsWith("^req^"))
        {
          if (ctrl is CheckBox && !(ctrl as CheckBox).Checked)
          {
            check = false;
            if (firstProblem == null) firstProblem = ctrl;
          }
        }

        // A validator is looked up by the ID "validator_" + control ID anywhere under this
        // control.
        IValidator ctrlValidator = TELVINIA.Web.Utils.FindControlByID(this, "validator_" + ctrl.ID, true) as IValidator;
        if (ctrlValidator != null)
        {
          ctrlValidator.Validate();

          if (!ctrlValidator.IsValid)
          {
            check = false;
            if (firstProblem == null) firstProblem = ctrl;
          }
        }
      }

      // The captcha is checked only when every field passed, and a failed captcha becomes the
      // control that receives focus.
      if (_captcha != null && check)
      {
        _captcha.Validate();
        check = _captcha.IsValid;

        if (!check) firstProblem = _captcha.GetControl();
      }

      if (!check)
      {
        firstProblem.Focus();
        return;
      }

      // Values are written only after every check above has passed.
      IEntityPropertyMapper mapper = EntityHelper.GetEntityPropertyMapper<IBasket>();

      for (int i = 0; i < items.Count; i++)
      {
        Control ctrl = items[i];
        string name = ctrl.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_");

        // nazev controlu je ve tvaru Prefix_Entity_Property -> [Prefix_,_Property]
        int index = name.IndexOf(".");
        string entityName = name.Substring(0, index);
        string propertyName = name.Substring(index + 1);

        if (propertyName.IndexOf("^req^") > -1)
        {
          propertyName = propertyName.Replace("^req^", "");
        }

        string editValue = TELVINIA.Web.Utils.GetControlValue(ctrl);

        if (entityName.Equals("Basket"))
        {
          if (!string.IsNullOrEmpty(editValue))
          {
            //identification string address identification now additional attribute
            if (propertyName.Equals("CustomerCountry"))
            {
              // ResolveCountryType replaces the coded country value with a country name and may
              // set country IC/U on the basket.
              ResolveCountryType(ref editValue, editValue, false, ref basket);
            }
            if (propertyName.Equals("RecipientCountry"))
            {
              ResolveCountryType(ref editValue, editValue, true, ref basket);
            }

            // First names longer than 20, last names longer than 30 and organization names longer
            // than 120 characters focus the field, add a red "!" after it and stop without
            // redirecting.
            if (propertyName.Equals("CustomerFirstName"))
            {
              if (editValue.Length > 20)
              {
                ctrl.Focus();

                ctrl.Parent.Controls.AddAt(ctrl.Parent.Controls.IndexOf(ctrl) + 1, new LiteralControl("<span style=\"color:red;font-size:18px\" class=\"problemMark\"> !</span>"));
                return;
              }
            }
            if (propertyName.Equals("CustomerLastName"))
            {
              if (editValue.Length > 30)
              {
                ctrl.Focus();
                ctrl.Parent.Controls.AddAt(ctrl.Parent.Controls.IndexOf(ctrl) + 1, new LiteralControl("<span style=\"color:red;font-size:18px\" class=\"problemMark\"> !</span>"));
                return;
              }
            }
            if (propertyName.Equals("CustomerOrganizationName"))
            {
              if (editValue.Length > 120)
              {
                ctrl.Focus();
                ctrl.Parent.Controls.AddAt(ctrl.Parent.Controls.IndexOf(ctrl) + 1, new LiteralControl("<span style=\"color:red;font-size:18px\" class=\"problemMark\"> !</span>"));
                return;
              }
            }

            // LocationCode chooses a transport location by code instead of setting a basket
            // property; an unknown code changes nothing.
            if ("LocationCode".Equals(propertyName))
            {
              IQITransportLocation recipientLocation = EntityHelper.GetEntity<IQITransportLocation>("LocationCode", editValue);
              if (recipientLocation != null)
              {
                ShopController.PaymentShipment.SetTransportLocation(recipientLocation.IC, recipientLocation.U);
              }
            }
            else
            {
              // The text is converted to the basket property's type; if the mapper knows no type,
              // the value is ignored, and a failed conversion marks the field like a too-long
              // value.
              var tValue = mapper.GetPropertyType(propertyName);
              if (tValue != null)
              {
                try
                {
                  EntityHelper.SetEntityProperty(basket, propertyName, TypeConverter.ChangeType(editValue, tValue));
                }
                catch (Exception)
                {
                  ctrl.Focus();
                  ctrl.Parent.Controls.AddAt(ctrl.Parent.Controls.IndexOf(ctrl) + 1, new LiteralControl("<span style=\"color:red;font-size:18px\" class=\"problemMark\"> !</span>"));
                  return;
                }
              }
            }
          }
          else
          {
            // An empty input clears the basket property.
            EntityHelper.SetEntityProperty(basket, propertyName, null);
          }
        }
        else if (entityName.Equals("User"))
        {
          // User fields are written only from text controls and only for properties the user has.
          if (user != null && ctrl is ITextControl)
          {
            if (user.HasProperty(propertyName))
              user[propertyName] = (ctrl as ITextControl).Text;
          }
        }
      }

      if (!string.IsNullOrEmpty(Request["CustomData"])) basket["CustomData"] = Request["CustomData"];

      // Marks the basket as having saved delivery data.
      basket["System.DeliveryDataSaved"] = "1";

      var custVerifiedRefuse = _custVerifiedRefuseControl as CheckBox;
      bool valCustVerifiedRefuse = custVerifiedRefuse != null && custVerifiedRefuse.Checked;

      //Nechame si to i nactenem kosiku na dalsi objednavku
      PortalController.User.SetPersistentData("CustVerifiedRefused", valCustVerifiedRefuse ? "1" : null);  



      PortalController.Navigation.RedirectToNextAction();
    }


    protected virtual void gotoBasket(Object sender, EventArgs e)
    {
      // Returns to the basket list without saving the form.
      PortalController.Navigation.Redirect(PortalController.Functions.GetFunctionUrl("BasketList"));
    }

    /// <summary>
    /// The value ends in a two-character type suffix: "_0" gives type 0, "_1" type 1, "_2" type 2,
    /// "_4" type 3, a single space gives type 5, and anything else type 4. Example: "12_3_0" is
    /// type 0 and becomes "12_3", so IC 12 and U 3 select a country whose ISOName replaces
    /// editValue. Types 1–3 take the name and IC/U from the user and copy IC/U to the basket, type
    /// 5 clears editValue and the IC/U attributes, and type 4 leaves editValue as it is.
    /// </summary>
    private void ResolveCountryType(ref string editValue, string country, bool isRecipient, ref IQIBasket basket)
    {
      var countryAttribute = isRecipient ? "RecipientCountry" : "Country";
      var countryICAttribute = isRecipient ? "RecipientCountryIC" : "CustomerCountryIC";
      var countryUAttribute = isRecipient ? "RecipientCountryU" : "CustomerCountryU";
      var basketCountryIC = isRecipient ? "RecipientCountryIC" : "CountryIC";
      var basketCountryU = isRecipient ? "RecipientCountryU" : "CountryU";

      var countryType = 4;

      if (country == " ")
      {
        countryType = 5;
      }

      if (country.EndsWith("_0"))
      {
        countryType = 0;
      }

      if (country.EndsWith("_1"))
      {
        countryType = 1;
      }

      if (country.EndsWith("_2"))
      {
        countryType = 2;
      }

      if (country.EndsWith("_4"))
      {
        countryType = 3;
      }

      // Trims the two-character suffix from every value except the single space.
      if (country != " ")
      {
        country = country.Substring(0, country.Length - 2);
      }


      if (countryType == 0)
      {
        var countryArray = country.Split('_');
        var countryIC = long.Parse(countryArray[0]);
        var countryU = int.Parse(countryArray[1]);

        var selectedCountry = AddressAutocompleteCountryDataInclude.FindCountryByICU(countryIC, countryU, _qiCountries);

        editValue = selectedCountry.ISOName;
      }

      if (countryType >= 1 && countryType <= 3)
      {
        var user = PortalController.GetUser() as IQIUser;

        long? ic = EntityHelper.GetEntityProperty<long?>(user, basketCountryIC);
        int? u = EntityHelper.GetEntityProperty<int?>(user, basketCountryU);
        var name = EntityHelper.GetEntityProperty<string>(user, countryAttribute);

        editValue = name;

        
        // These are the user's IC and U under basketCountryIC/basketCountryU, written to the
        // basket under the same attribute names.
        EntityHelper.SetEntityProperty(basket, basketCountryIC, ic);
        EntityHelper.SetEntityProperty(basket, basketCountryU, u);
      }

      if (countryType == 5)
      {
        editValue = null;
        EntityHelper.SetEntityProperty(basket, countryICAttribute, null);
        EntityHelper.SetEntityProperty(basket, countryUAttribute, null);

      }
    }
  }
}
