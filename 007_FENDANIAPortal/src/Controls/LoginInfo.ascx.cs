/*
 * Shows information about the current user, either in a template or in fixed labels. A missing or
 * anonymous user gets the LoginInfoAnonymous.htm template, and a Normal login type gets
 * LoginInfoUser.htm with the organization. Other login types fill the name and address labels from
 * the organization, or put a message in the title label instead. Templates are rendered by a
 * TemplateHelper that formats each field through PortalController.Format and sees the basket when
 * that service exists. OnLoad sets the user and organization fields before the overridable
 * showValues reads them.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace FENDANIA.Portal.Controls
{
public class LoginInfo : QIUserControl
{
  protected System.Web.UI.WebControls.Label lbl_title;
  protected Panel panel;
  protected System.Web.UI.WebControls.Label name;
  protected System.Web.UI.WebControls.Label street;
  protected System.Web.UI.WebControls.Label city;
  protected System.Web.UI.WebControls.Label postalCode;
  protected System.Web.UI.WebControls.Label regId;
  protected System.Web.UI.WebControls.Label vatId;
  protected System.Web.UI.WebControls.Label dealerCategory;
  private TemplateHelper _templateHelper;
  protected HtmlControl basketInfo;
  protected IQIUser user;
  protected IQIOrganization organization;

  protected override void OnLoad(EventArgs e)
  {
    // The cast yields null when the current user is not an IQIUser, and showValues then takes the
    // anonymous branch.
    user = PortalController.User.CurrentUser as IQIUser;
    if (user != null) organization = user.Organization;
    showValues();
    base.OnLoad(e);
  }

  protected virtual void showValues()
  {
    Control templateControl;
    // Templates are looked up in the module directory of this control's function definition, or of
    // the "LoginInfo" function when none is set.
    string returnText = FunctionDefinition != null ? PortalController.Settings.GetModuleDirectory(FunctionDefinition) : PortalController.Settings.GetModuleDirectory(PortalController.Functions.GetFunction("LoginInfo"));
    _templateHelper = new TemplateHelper(this.Page, returnText, "", null, null, unknownTemplateFieldValue);
    _templateHelper.FormatFieldValueHandler = formatFieldValue;
    FENDANIA.Shop.IBasket basket = PortalController.GetService<FENDANIA.Shop.IBasket>();
    // Templates can use the basket entity only when the IBasket service is registered.
    if (basket != null) _templateHelper.AddEntity("Basket", basket); ;
    if (user == null || user.IsAnonymous)
    {
      // A null user is replaced by the anonymous user, so the template always has a User entity.
      _templateHelper.AddEntity("User", user ?? PortalController.User.AnonymousUser);
      _templateHelper.TemplateName = "LoginInfoAnonymous.htm"; 
	  _templateHelper.DefaultEntity = user;
      templateControl = _templateHelper.Process();
      // Inserting at index 0 places the template output ahead of the panel's other children.
      if (templateControl != null) panel.Controls.AddAt(0, templateControl);
    }
    else    
    {
      _templateHelper.AddEntity("User", user);
      if (user.LoginType == (int)FENDANIA.Portal.LoginType.Normal)
      {
        _templateHelper.TemplateName = "LoginInfoUser.htm";
        _templateHelper.AddEntity("Organization", organization);             
		_templateHelper.DefaultEntity = organization;
        templateControl = _templateHelper.Process();
        if (templateControl != null) panel.Controls.AddAt(0, templateControl);
      }
      else
      {
        try 
        {
          // For other login types the panel shows the organization details when an organization
          // exists; otherwise the panel is hidden and the title label carries a message.
          if (organization != null)
          {
            lbl_title.Visible = false;
            panel.Visible = true;
            name.Text = organization.OrganizationName;
            // Street and house number are joined with a space; for example, "Main" and "5" give
            // "Main 5".
            street.Text = organization.Street + " " + organization.HouseNumber;
            city.Text = organization.City;
            postalCode.Text = organization.ZIPCode;
            regId.Text = organization.RegNumber;
            vatId.Text = organization.VATNumber;
            dealerCategory.Text = organization.DealerCategoryName;
        
          }
          else
          {           
            if (user.IsAnonymous)
            {
              lbl_title.Text = PortalController.Globalization.GetText("Text.UserNotLoggedIn", "Nepihlen");;
            }
            else
            {
              string username;
              if (user != null) username = user.UserName;
              else username = (user.FirstName + ' '+ user.LastName).Trim();
              // An empty user name falls back to the login.
              if (String.IsNullOrEmpty(username)) username = user.Login;
              // The text has the form "<logged-as text>: <name> <br/> <organization-not-found
              // text>", and the br tag is output as markup.
              lbl_title.Text = string.Format("{0}: {1} <br/> {2}", PortalController.Globalization.GetText("Text.UserLoggedAs", "Jste pihlen jako"), username, PortalController.Globalization.GetText("Text.UserOrganizationNotFound", "Informace o organizaci nenalezeny."));
            }            
            lbl_title.Visible = true;
            panel.Visible = false;
          }
        }
        catch (Exception ex)
        {
          // Any failure while filling the labels is logged, and the control still renders.
          PortalController.Logging.LogException(ex, null, null, null, null);
        }
      }
    }
  }
  
  #region Template foos
  
  private void unknownTemplateFieldValue(UnknownPropertyEventArgs args)
  {
    args.Handled = false;
  }
	
  private object formatFieldValue(string fieldName, object value, TokenInfo tokenInfo)
  {
    // Each template field value is formatted by the portal using the field's token and name.
    value = PortalController.Format(tokenInfo, value, fieldName);
    return value;
  }
#endregion
}
}
