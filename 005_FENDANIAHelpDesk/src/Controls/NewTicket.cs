/*
 * Builds the page control for creating a new help-desk ticket, on top of the shared ticket editor.
 * ReadTicket prefills a fresh ticket from the current user and configuration and registers an
 * empty first description with the template. Template hooks pick up the captcha, the attachment
 * upload, the submit control and the required-solution-date input, and preRender turns them into
 * client script. SaveData checks attachment sizes, then hands off to the base save, which inserts
 * the ticket through saveTicket unless an identical recent ticket is found. After that it inserts
 * the first description with its attachments and sets the ticket's ProcessStatus.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using TELVINIA.Web.Controls;
using TELVINIA.Web.Controls.Captcha;
using TELVINIA.Utils.Data;
using TELVINIA.Utils;
using System.Web.SessionState;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal.Controls;
using TELVINIA.Utils.Web;
using Lucene.Net.Search;
using TELVINIA.Web;

namespace FENDANIA.HelpDesk.Controls
{
  public class NewTicket : EditTicket
  {
    /// <summary>
    /// Set only when the template contains a captcha token; additionalValidation skips the captcha
    /// check while this is null.
    /// </summary>
    private ICaptchaControl _captcha = null;
    private Control _nextStep = null;
    private string _script = null;
    private Control _reqSolutionDate = null;
    /// <summary>
    /// Cleared by saveTicket when it finds a duplicate; SaveData reads it after the base save and
    /// then skips the description and status update.
    /// </summary>
    private bool _doSave = true;

    public NewTicket()
    {
      FunctionName = "NewTicket";
    }

    protected override void preRender(EventArgs e)
    {
      base.preRender(e);
      DateTime dt = ticket.RegistrationDate;
      // JavaScript Date months are zero-based, so March (3) is written as 2, which gives the
      // client the server's registration time.
      string script = "QIHelpDesk.isNewTicket = true;\n" + string.Format("QIHelpDesk.newTicketDate = new Date({0}, {1}, {2}, {3}, {4}, {5});\n",
                dt.Year, dt.Month - 1, dt.Day, dt.Hour, dt.Minute, dt.Second) + _script;
      // The client-side date check is emitted only when the required-solution-date token was bound
      // to a TextBox.
      if(_reqSolutionDate is TextBox)
      {
        script += string.Format("QIHelpDesk.requiredSolutionDateErrText = '{0}';\nQIHelpDesk.checkRequiredSolutionDate('{1}', QIHelpDesk.newTicketDate);\n",
                PortalController.Globalization.GetText("Text.ReqSolutionDateErr", "Datum požadovaného řešení nemůže být menší než datum zaevidování."),
                _reqSolutionDate.ClientID);
      }
      PortalController.WebPage.RegisterDocReadyScript("newTicket", script);
      if(_nextStep != null)
      {
        PortalController.WebPage.RegisterDocReadyScript("submitBtn", "QIHelpDesk.submitButtonID = '" + _nextStep.ClientID + "';\n");
      }
    }

    /// <summary>
    /// Empty override, so no access check runs for a ticket that is being created.
    /// </summary>
    protected override void checkAccessRights(IQIHelpDeskTicket ticket)
    {
    }

    protected override IQIHelpDeskTicket ReadTicket()
    {
      IQIHelpDeskTicket ticket = EntityHelper.CreateNewEntity<IQIHelpDeskTicket>();
      IQIUser user = PortalController.GetUser() as IQIUser;

      ticket.LoginIC = user.IC;
      ticket.LoginU = user.U;
      ticket.UserName = string.IsNullOrEmpty(user.UserName) ? user.Login : user.UserName;
      ticket.RegistrationDate = DateTime.Now;

      int ticketStatus;
      // A missing or non-numeric TicketStatusNew setting falls back to status 1; for example,
      // "abc" gives 1.
      if ( ! int.TryParse( PortalController.Configuration.GetConfigurationValue("HelpDesk", "TicketStatusNew"), out ticketStatus))
        ticketStatus = 1;

      ticket.TicketStatus = ticketStatus;

      string defaultType = PortalController.Configuration.GetConfigurationValue("HelpDesk", "DefaultTicketType");
      // The ticket type is set only when DefaultTicketType is configured, and an unparseable value
      // becomes 0.
      if (!string.IsNullOrEmpty(defaultType))
      {
        int ttIC;
        if (!int.TryParse(defaultType, out ttIC))
          ttIC = 0;

        ticket.TicketType = ttIC;
      }

      // The recipient is copied only when the user has an organization and also a non-zero next
      // organization.
      if(user.OrganizationIC != 0)
      {
        ticket.OrganizationIC = user.OrganizationIC;
        ticket.OrganizationU = user.OrganizationU;

        if(user.NextOrganizationIC != 0)
        {
          ticket.RecipientIC = user.NextOrganizationIC;
          ticket.RecipientU = user.NextOrganizationU;
        }
      }

      // Anonymous users get no contact prefill, so the template fields start empty for them.
      if (!user.IsAnonymous)
      {
        ticket.ContactName = user.UserName;
        ticket.ContactEmail = user.Email;
        ticket.ContactPhone = string.IsNullOrEmpty(user.MobilePhone) ? user.Phone : user.MobilePhone;
      }

      ticket.ProcessStatus = -1;

      // Registered with the template as "TicketDesc" so that description inputs bind to this
      // entity, which SaveData later inserts.
      ticketDesc = EntityHelper.CreateNewEntity<IQIHelpDeskTicketDesc>();
      templateHelper.AddEntity("TicketDesc", ticketDesc);

      return ticket;
    }

    protected override string GetTemplateName()
    {
      return "NewTicket.htm";
    }

    protected override System.Web.UI.Control UnknownToken(TokenInfo tokenInfo)
    {
      Control result = null;
      // Token names are lower-cased, so template tokens match regardless of case.
      string tokenName = tokenInfo.TokenName.ToLowerInvariant();

      if ("attachmentupload".Equals(tokenName))
      {
        result = HelpDeskTemplateTokenHandlers.AttachmentUpload(tokenInfo);
        // A null result leaves the token unhandled, so the base handler below still gets a chance
        // at it.
        if (result != null)
        {
          tokenInfo.Handled = true;
          tokenInfo.IgnoreProperties = true;
        }
      }

      if (tokenName.Equals("captcha"))
      {
          // Marked handled before the captcha is created, so the base handler never sees captcha
          // tokens.
          tokenInfo.Handled = true;
          _captcha = CommonTemplateTokenHandlers.CreateCaptchaControl(tokenInfo);
          result = _captcha.GetControl();   
      }
      if (!tokenInfo.Handled)
        result = base.UnknownToken(tokenInfo);
      
      return result;
    }

    protected override void TokenProcessed(TokenInfo tokenInfo, ref Control result)
    {
      string tokenName = tokenInfo.TokenName.ToLowerInvariant();
      // The base runs first, so result is the final control before it is captured below.
      base.TokenProcessed(tokenInfo, ref result);

      if("nextstep".Equals(tokenName))
      {
        _nextStep = result;
        // The submit control is stored for the client submitButtonID script and gets client-side
        // validation on click.
        HelpDeskUtils.SetOnClickValidation(result, true);
      }
      else if("input".Equals(tokenName) && "Ticket.RequiredSolutionDate".Equals(tokenInfo.GetPropertyValue("Attribute"), StringComparison.InvariantCultureIgnoreCase)
         && tokenInfo.Handled)
      {
        // Kept only when the input token is bound to Ticket.RequiredSolutionDate
        // (case-insensitive) and the token was handled.
        _reqSolutionDate = tokenInfo.MainControl;
      }
    }

    protected override bool SaveData(bool sendImmediately)
    {
      // Oversized uploads stop the save before anything is written, and the message goes through
      // handleException.
      if (!HelpDeskController.Attachments.CheckAttachmentSizes(Request))
      {
        handleException(new Exception(PortalController.Globalization.GetText("Text.AttachmentTooLarge", 
                                                                             "Byla překročena povolená maximální velikost přílohy.")));
        return false;
      }

      // NewTicketIsPublic defaults to "false" when not configured.
      ticket.IsPublic = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("HelpDesk", "NewTicketIsPublic", "false"));
      ticket.LastUpdate = new DateTime(1800, 1, 1);   //this is essential for InternalID generation
      if (!base.SaveData(sendImmediately)) return false;
      // A duplicate found by saveTicket still returns true, so the caller carries on as if the
      // save had succeeded.
      if (!_doSave) return true;

      IInstanceTicket instanceTicket = PortalController.GetTicket();
      try
      {
        // A temporary IC/U pair is assigned only when the description has none yet.
        if (ticketDesc.IC == 0)
        {
          long fakeIC;
          int fakeU;

          PortalController.Entity.CreateTempICU(out fakeIC, out fakeU);

          ticketDesc.IC = fakeIC;
          ticketDesc.U = fakeU;
        }

        ticketDesc.LastUpdate = new DateTime(1800, 1, 1);//this is essential for InternalID generation
        ticketDesc.Date = DateTime.Now;
        ticketDesc.TicketIC = ticket.IC;
        ticketDesc.TicketU = ticket.U;
        ticketDesc.LoginIC = ticket.LoginIC;
        ticketDesc.LoginU = ticket.LoginU;
        ticketDesc.UserName = ticket.UserName;
        ticketDesc.IsFirst = true;
        ticketDesc.Direction = 0;

        // Plain text is XML-escaped, so characters such as < and & become entities, before
        // auto-formatting into HTML; existing HTML is left as is.
        if (string.IsNullOrEmpty(ticketDesc.DescriptionHTML) && !string.IsNullOrEmpty(ticketDesc.Description))
        {
          ticketDesc.DescriptionHTML = PortalController.Globalization.AutoFormatText(System.Security.SecurityElement.Escape(ticketDesc.Description));
        }
          
        // Attachment failures are logged under "NewTicketDesc" and swallowed, so the description
        // is inserted even without its attachments.
        try
        {
          checkAttachments();
        }
        catch(Exception ex)
        {
          PortalController.Logging.LogException(ex, "NewTicketDesc", null);
          //consume exception
        }

        EntityHelper.InsertEntity(ticketDesc);

        if(instanceTicket != null) //if nonstandard application do not generate sending email
        {
          instanceTicket.Items["System.LastHelpdeskTicketDescSaved"] = ticketDesc.InternalID?.ToString();
        }
      }
      finally
      {
        // Being in the finally block, the status is set and the ticket updated even when inserting
        // the description throws.
        if(sendImmediately)
        {
          ticket.ProcessStatus = 0; //ready for send
        }
        else
        {
          ticket.ProcessStatus = -1; //we will wait for the desctiption to be saved on the next page
        }
        EntityHelper.UpdateEntity(ticket);
      }

      if (instanceTicket != null) //if nonstandard application do not generate sending email
      {
        instanceTicket.Items["System.LastHelpdeskTicketSaved"] = ticket.InternalID?.ToString();
      }

      return true;
    }

    /// <summary>
    /// Validates the captcha on top of the base validation; it can only turn isAllValid from true
    /// to false.
    /// </summary>
    protected override void additionalValidation()
    {
      if(_captcha != null)
      {
        _captcha.Validate();
        if(isAllValid) isAllValid = _captcha.IsValid;
        // The captcha becomes firstInvalid only when no earlier control has already claimed it.
        if(!isAllValid && firstInvalid == null) firstInvalid = _captcha.GetControl();
      }
    }

    /// <summary>
    /// Before inserting, searches for an existing ticket with the same device, product, topic,
    /// login, subject, custom number and required solution date; an empty value matches only NULL
    /// columns.
    /// </summary>
    protected override void saveTicket(IQIHelpDeskTicket ticket)
    {
      long handlingRequesterIC = ticket.DeviceIC; int handlingRequesterU = ticket.DeviceU;
      long ticketTypeIC = ticket.ProductIC; int ticketTypeU = ticket.ProductU;
      long ticketCategoryIC = ticket.TopicIC; int ticketCategoryU = ticket.TopicU;
      long loginIC = ticket.LoginIC; int loginU = ticket.LoginU;
      string subject = ticket.Subject;
      string bugReport = ticket.CustomTicketNumber;
      // RequiredSolutionDate is read only when the property is filled, so an unset date is matched
      // as NULL.
      DateTime? requiredSolutionDate = null;
      if(!ticket.IsPropertyEmpty("RequiredSolutionDate"))
        requiredSolutionDate = ticket.RequiredSolutionDate;

      Condition condition = new SqlEntityCondition();

      if (handlingRequesterIC > 0)
        condition = PortalUtils.AddICUCondition(condition, "DeviceIC", "DeviceU", handlingRequesterIC, handlingRequesterU, LogicalOperator.And);
      else
        condition = condition.And("DeviceIC", null, ComparsionOperator.Null);

      if (ticketTypeIC > 0)
        condition = PortalUtils.AddICUCondition(condition, "ProductIC", "ProductU", ticketTypeIC, ticketTypeU, LogicalOperator.And);
      else
        condition = condition.And("ProductIC", null, ComparsionOperator.Null);

      if (ticketCategoryIC > 0)
        condition = PortalUtils.AddICUCondition(condition, "TopicIC", "TopicU", ticketCategoryIC, ticketCategoryU, LogicalOperator.And);
      else
        condition = condition.And("TopicIC", null, ComparsionOperator.Null);

      condition = PortalUtils.AddICUCondition(condition , "LoginIC", "LoginU", loginIC, loginU, LogicalOperator.And);

      if(!string.IsNullOrEmpty(subject))
        condition = condition.And("Subject", subject, ComparsionOperator.Equal);
      else
        condition = condition.And("Subject", null, ComparsionOperator.Null);

      if (!string.IsNullOrEmpty(bugReport))
        condition = condition.And("CustomTicketNumber", bugReport, ComparsionOperator.Equal);
      else
        condition = condition.And("CustomTicketNumber", null, ComparsionOperator.Null);

      if (requiredSolutionDate.HasValue)
        condition = condition.And("RequiredSolutionDate", requiredSolutionDate.Value, ComparsionOperator.Equal);
      else
        condition = condition.And("RequiredSolutionDate", null, ComparsionOperator.Null);

      IQIHelpDeskTicket existTicket = EntityHelper.GetEntity<IQIHelpDeskTicket>(condition);

      // A match counts as a duplicate only if its U is 0 or it was registered less than 5 minutes
      // ago; for example, one registered 3 minutes earlier qualifies and one from 10 minutes
      // earlier does not.
      if (existTicket != null && (existTicket.U == 0 || (DateTime.Now - existTicket.RegistrationDate).TotalMinutes < 5))
      {
        condition = PortalUtils.AddICUCondition("TicketIC", "TicketU", existTicket);
        // Loads the newest description of the matching ticket ("Date DESC") to compare its text
        // with the one being submitted.
        IQIHelpDeskTicketDesc existTicketDesc = EntityHelper.GetEntity<IQIHelpDeskTicketDesc>(condition, "Date DESC");

        if(existTicketDesc != null && ticketDesc != null)
        {
          // Only identical description text suppresses the insert; the same fields with a
          // different description still create a new ticket.
          if(string.Equals(existTicketDesc.Description, ticketDesc.Description))
          {
            PortalController.Logging.LogItem(LogItemTypes.Warning, "NewTicket", ticket.InternalID?.ToString(), "Same Ticket has already been created: " + existTicket.InternalID.ToString(), (new System.Diagnostics.StackTrace(true)).ToString());
            _doSave = false;
          }


        }

      }

      if(_doSave)
      {
        EntityHelper.InsertEntity(ticket);

        IInstanceTicket instanceTicket = PortalController.GetTicket();
        if (instanceTicket != null) //if nonstandard application do not generate sending email
        {
          instanceTicket.Items["System.LastHelpdeskTicketSaved"] = ticket.InternalID?.ToString();
        }
      }
    }
    private void checkAttachments()
    {
      // A non-empty qiTempNames form field means files were already uploaded as temporary files;
      // otherwise the files are taken from the request.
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
