/*
 * Builds the page control that adds a follow-up description to an existing help-desk ticket.
 * OnInit blocks users whose Active value is 2, finds the ticket from the request, checks
 * permission, creates the description and renders the NewTicketDesc.htm template into ContentBody
 * or into the control itself. Saving happens either on the "Next" navigation action at
 * LoadComplete or through intercepted function links. SaveData copies validated edit values into
 * the description, stores it with its attachments, and can clear the ticket's Signature or change
 * its status while triggers are suppressed. The _allowed flag set in OnInit makes the later
 * lifecycle steps skip their work.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using TELVINIA.Utils;
using TELVINIA.Web;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Data;
using TELVINIA.Utils.Logging;
using TELVINIA.Web.Controls.Captcha;
using TELVINIA.Web.Controls;

namespace FENDANIA.HelpDesk.Controls
{
  public class NewTicketDesc : QIUserControl
  {
    private IQIHelpDeskTicket _ticket;
    private Control _parent = null;
    protected IQIHelpDeskTicketDesc ticketDesc;
    private Control _nextStep = null;
    /// <summary>
    /// Cleared in OnInit for users with Active value 2; OnLoad and OnPreRender then do nothing.
    /// </summary>
    private bool _allowed = true;


    public NewTicketDesc()
    {
      FunctionName = "NewTicketDesc";
    }

    override protected void OnInit(EventArgs e)
    {
      // Page initialization runs before base.OnInit and before any ticket lookup.
      HelpDeskController.InitializePage(Page, false, false);

      base.OnInit(e);
      IQIUser user = PortalController.GetUser() as IQIUser;
      // Such users get only the message heading, and no ticket is read and no template is built.
      if(user != null && user.Active == 2)
      {
        HtmlGenericControl control = new HtmlGenericControl("h2");
        control.Attributes["class"] = "TemporaryLoginMsg";
        control.InnerHtml = PortalController.Globalization.GetText("Text.RegNotConfirmed", "Vyčkejte do potvrzení Vaší registrace ze strany provozovatele.");
        Controls.Add(control);
        _allowed = false;
        return;
      }
      _ticket = ReadTicket();
      // Unparseable ticket identifiers, a failed lookup or a denied permission all end in a
      // DisplayableException that carries the reason.
      if(_ticket == null)
        throw new DisplayableException("Ticket does not exist or access denied.");

      if( ! HelpDeskController.Security.CanAddNewTicketDescription(_ticket, out string reason) )
        throw new DisplayableException(reason);

      ticketDesc = EntityHelper.CreateNewEntity<IQIHelpDeskTicketDesc>();
      ticketDesc.TicketIC = _ticket.IC;
      ticketDesc.TicketU = _ticket.U;
      // A signed-in user authors the description; anonymous callers inherit the ticket owner's
      // login and name.
      if (!user.IsAnonymous)
      {
        ticketDesc.LoginIC = user.IC;
        ticketDesc.LoginU = user.U;
        ticketDesc.UserName = user.UserName;
      }
      else
      {
        ticketDesc.LoginIC = _ticket.LoginIC;
        ticketDesc.LoginU = _ticket.LoginU;
        ticketDesc.UserName = _ticket.UserName;
      }

      string modulePath = getModulePath();
      TemplateHelper template = new TemplateHelper(this, modulePath, "NewTicketDesc.htm", new ProcessTokenDelegate(UnknownToken), null, null);
      template.TokenProcessedHandler = new TokenProcessedDelegate(TokenProcessed);
      template.AddEntity("Ticket", _ticket);
      template.AddEntity("TicketDesc", ticketDesc);
      // Searches recursively for a ContentBody control to host the template output and falls back
      // to this control.
      Control ctlContentBody = TELVINIA.Web.Utils.FindControlByID(this, "ContentBody", true);
      if(ctlContentBody != null)
        _parent = ctlContentBody;
      else
        _parent = this;

      Control ctlResult = template.Process();
      if(ctlResult != null) _parent.Controls.Add(ctlResult);
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      if(!_allowed) return;
      // Saving is deferred to LoadComplete, which runs after every control's Load, and it happens
      // only for the "Next" action.
      Page.LoadComplete += delegate(object sender, EventArgs args)
      {
        if("Next".Equals(navigationAction))
        {
          if(SaveData())
          {
            string queryString;
            // The redirect keeps the form the ticket was requested in: TicketIC/TicketU if
            // present, otherwise icu.
            if (Request["TicketIC"] != null)
            {
              queryString = string.Format("TicketIC={0}&TicketU={1}", Request["TicketIC"], Request["TicketU"]);
            }
            else
            {
              queryString = string.Format("icu={0}", Request["icu"]);
            }

            PortalController.Navigation.RedirectToNextAction(queryString);
          }

        }
      };
    }

    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);
      if(!_allowed) return;
      HelpDeskUtils.SetPageVariables(Page);

      if(_nextStep != null)
      {
        PortalController.WebPage.RegisterDocReadyScript("submitBtn", "QIHelpDesk.submitButtonID = '" + _nextStep.ClientID + "';\n");
      }
    }
    /// <summary>
    /// Resolves the ticket from the request in this order: TicketIC/TicketU; if TicketIC is empty,
    /// icu split by SplitICU; if icu is empty, ic with a U from GetNodeIfEmpty.
    /// </summary>
    protected virtual IQIHelpDeskTicket ReadTicket()
    {
      string strIC, strU;
      long ic;
      int u;

      strIC = Request["TicketIC"];
      strU = Request["TicketU"];

      if (string.IsNullOrEmpty(strIC))
      {
        if(string.IsNullOrEmpty(Request["icu"]))
        {
          // Convert.ToInt64 of a missing ic gives 0.
          ic = Convert.ToInt64(Request["ic"]);
          u = Convert.ToInt32(GetNodeIfEmpty(string.Empty));
        }
        else
        {
          PortalUtils.SplitICU(Request["icu"], out ic, out u);
        }
      }
      else
      {
        // A TicketIC that is present but unparseable, or a bad TicketU, returns null right away
        // without the iid fallback.
        if (!long.TryParse(strIC, out ic) || !int.TryParse(strU, out u)) return null;
      }

      IQIHelpDeskTicket ticket = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(ic, u);
      // If the IC/U lookup finds nothing, an iid parameter allows a lookup by InternalID.
      if(ticket == null && ! string.IsNullOrEmpty(Request["iid"])) ticket = EntityHelper.GetEntity<IQIHelpDeskTicket>("InternalID", Request["iid"]);
      return ticket;
    }


    protected virtual Control UnknownToken(TokenInfo tokenInfo)
    {
      Control result = null;
      string tokenName = tokenInfo.TokenName.ToLowerInvariant();
      if ("attachment".Equals(tokenName))
      {
        // Attachment tokens return directly and skip the fallback handler at the end.
        return HelpDeskUtils.GetTicketDescAttachment(tokenInfo);
      }
      else if ("input".Equals(tokenName))
      {
        string attribute = tokenInfo.GetPropertyValue("Attribute");
        // Inputs bound to anything other than TicketDesc attributes are replaced by an inline
        // error span, since this control saves only ticketDesc.
        if (!attribute.StartsWith("TicketDesc.", StringComparison.InvariantCultureIgnoreCase))
        {
          tokenInfo.Handled = true;
          result = new LiteralControl("<span class=\"error\">Only TicketDesc attributes can be edited here. Please check your template.</span>");
        }
      }
      else if ("attachmentupload".Equals(tokenName))
      {
        result = HelpDeskTemplateTokenHandlers.AttachmentUpload(tokenInfo);
        if (result != null)
        {
          tokenInfo.Handled = true;
          tokenInfo.IgnoreProperties = true;
        }
      }
      else if ("functionlink".Equals(tokenName))
      {
        //intercept link by clicked handler
        if (tokenInfo.HasProperty("SaveData"))
        {
          // The clone keeps the SaveData, SendData and Function properties for the click handler,
          // while the rendered link is built without SaveData and SendData.
          TokenInfo cloned = tokenInfo.Clone();
          tokenInfo.Handled = true;
          tokenInfo.RemoveProperty("SaveData");
          tokenInfo.RemoveProperty("SendData");

          result = CommonTemplateTokenHandlers.CreateFunctionLink(tokenInfo, delegate (object sender, EventArgs args)
                                                                                  { functionLinkClicked(sender, args, cloned); });
          result.ID = "Submit";
          // The client script records the clicked link as the submit button, as the "nextstep"
          // script does for the regular button.
          TELVINIA.Web.Utils.SetControlAttributeValue(result, "onclick", "QIHelpDesk.submitButtonID = this.id;");
        }
      }

      if (!tokenInfo.Handled)
        result = HelpDeskTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);

      return result;
    }

    private void functionLinkClicked(object sender, EventArgs e, TokenInfo tokenInfo)
    {
      bool sendData = true;
      if (tokenInfo.HasProperty("SendData"))
      {
        sendData = Tools.ToBool(tokenInfo.GetPropertyValue("SendData"));
      }

      // The redirect to the token's Function happens only after a successful save; a failed save
      // keeps the user on the page.
      if (SaveData())
      {
        PortalController.Navigation.RedirectToFunction(tokenInfo.GetPropertyValue("Function"));
      }
    }

    protected virtual void TokenProcessed(TokenInfo tokenInfo, ref Control result)
    {
      if(tokenInfo.TokenName.ToLowerInvariant() == "nextstep")
      {
        _nextStep = result;
      }
    }

    /// <summary>
    /// Returns false on oversized attachments, a missing description or any failed validator;
    /// otherwise saves the description and possibly the ticket and returns true.
    /// </summary>
    protected virtual bool SaveData()
    {

      if (!HelpDeskController.Attachments.CheckAttachmentSizes(Request))
      {
        handleException(new Exception(PortalController.Globalization.GetText("Text.AttachmentTooLarge",
                                                                             "Byla překročena povolená maximální velikost přílohy.")));
        return false;
      }

      if (ticketDesc == null) 
        return false;

      bool isAllValid = true;
      Control firstInvalid = null;

      IEntityPropertyMapper mapper = EntityHelper.GetEntityPropertyMapper(ticketDesc);
      processEditControls(this, delegate(Control edit, string name, string entityName, string attrName, string value)
      {
        bool validOK = true;
        // Each edit control is validated by a control whose ID is "validator_" plus the edit's ID;
        // edits without one count as valid.
        IValidator validator = TELVINIA.Web.Utils.FindControlByID(this, "validator_" + edit.ID, true) as IValidator;
        if (validator != null)
        {
          validator.Validate();
          if (!validator.IsValid)
          {
            isAllValid = false;
            validOK = false;
            if (firstInvalid == null) firstInvalid = edit;
          }
        }
        if (validOK)
        {
          // An empty input is skipped when the property is already empty, but it overwrites a
          // filled property, so clearing a field is applied.
          if (!string.IsNullOrEmpty(value) || ! ticketDesc.IsPropertyEmpty(attrName))
          {
            Type t = mapper.GetPropertyType(attrName);
            // The posted string is converted to the mapped property type before it is compared
            // with the current value.
            object newValue = TypeConverter.ChangeType(value, t);
            object oldValue = ticketDesc[attrName];
            if ((oldValue == null && !string.IsNullOrEmpty(attrName)) || !oldValue.Equals(newValue))
              ticketDesc[attrName] = newValue;
          }
        }
        return true;
      });
      if (!isAllValid)
      {
        // Focus goes to the first invalid edit found, and nothing is saved.
        firstInvalid.Focus();
        return false;
      }

      long fakeIC;
      int fakeU;

      // A fresh temporary IC/U pair is always assigned here, unlike the new-ticket path, which
      // keeps an existing one.
      PortalController.Entity.CreateTempICU(out fakeIC, out fakeU);

      ticketDesc.IC = fakeIC;
      ticketDesc.U = fakeU;
      ticketDesc.LastUpdate = new DateTime(1800, 1, 1); //this is essential for InternalID generation
      ticketDesc.Date = DateTime.Now;
      // IsFirst is false because this description follows the ticket's first one.
      ticketDesc.IsFirst = false;
      ticketDesc.Direction = 0;

      if (string.IsNullOrEmpty(ticketDesc.DescriptionHTML) && !string.IsNullOrEmpty(ticketDesc.Description))
        ticketDesc.DescriptionHTML = PortalController.Globalization.AutoFormatText(System.Security.SecurityElement.Escape(ticketDesc.Description));

      try
      {
        checkAttachments();
      }
      catch (Exception ex)
      {
        PortalController.Logging.LogException(ex, "NewTicketDesc", null);
        //consume exception
      }

      EntityHelper.SaveEntity(ticketDesc);

      IInstanceTicket instanceTicket = PortalController.GetTicket();
      if (instanceTicket != null) //if nonstandard application do not generate sending email
      {
        instanceTicket.Items["System.LastHelpdeskTicketDescSaved"] = ticketDesc.InternalID?.ToString();
      }

      //Change ticket status if required
      bool needSave = false;
      IEntityPropertyMapper mapper2 = EntityHelper.GetEntityPropertyMapper(_ticket);

      // Signature is cleared only when the ticket's mapper has that property, and that alone
      // forces a ticket save.
      if (mapper2 != null && mapper2.HasProperty("Signature")) //If exists member var. Signature of Table Ticket, set it empty
      {
        _ticket["Signature"] = null;
        needSave = true;
      }

      // TicketStatusNewDesc defaults to -1, which means no change; for example, "3" sets
      // TicketStatus to 3 and marks the ticket for saving.
      if (!int.TryParse(PortalController.Configuration.GetConfigurationValue("HelpDesk", "TicketStatusNewDesc", "-1"), out int newStatus))
        newStatus = -1;

      if (newStatus > -1)
      {
        //no invoke sending - dirty trick
        _ticket.State |= EntityState.DoNotProcessTriggers;
        _ticket.TicketStatus = newStatus;
        needSave = true;
        _ticket.State ^= EntityState.DoNotProcessTriggers;
      }

      if (needSave)
      {
        // Triggers are suppressed only for the duration of this save and the flag is cleared right
        // after.
        _ticket.State |= EntityState.DoNotProcessTriggers;
        EntityHelper.SaveEntity(_ticket);
        _ticket.State ^= EntityState.DoNotProcessTriggers;

        if (instanceTicket != null) //if nonstandard application do not generate sending email
        {
          // The saved-ticket marker is recorded only when the ticket itself was saved.
          instanceTicket.Items["System.LastHelpdeskTicketSaved"] = _ticket.InternalID?.ToString();
        }
      }
      return true;
    }

    private void checkAttachments()
    {
      // Same choice as in new-ticket saving: already-uploaded temporary files named in
      // qiTempNames, or files posted in the request.
      if (!string.IsNullOrEmpty(Request.Form["qiTempNames"]))
      {
        HelpDeskController.Attachments.HandleUploadedAttachments(ticketDesc, Request.Form["qiTempNames"].Normalize());
      }
      else
      {
        HelpDeskController.Attachments.SaveAttachments(ticketDesc, Request);
      }
    }
  }
}
