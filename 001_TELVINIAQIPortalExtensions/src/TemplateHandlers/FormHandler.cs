/*
 * Renders a "Form" template token into page controls and records each input control under its
 * Attribute name. When a submit button is clicked, it copies the "Form."-prefixed values into a
 * form entity and accepts the uploaded temp files. It can post an XML rendering of the entity to a
 * SOAP web service, turning the XML reply into named entity lists in _resultEntities, and it can
 * send a mail built from another template. The web service and mail outcomes then pick the result
 * or error path, optional clearing, and a redirect. Shown controls are collected in
 * _completeResult and either stored in the ticket's "System.FormResults" dictionary for
 * GetFormResult after a redirect, or attached to the Result placeholder at PreRenderComplete.
 * Process must run first so that inputs, submit handlers and the placeholder exist before
 * submitClick fires.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using TELVINIA.QIPortal.Extensions;
using TELVINIA.Utils;
using TELVINIA.Utils.Logging;
using static TELVINIA.Utils.TypeResolver;
using TELVINIA.Utils.Xml;
using TELVINIA.Utils.Web;
using TELVINIA.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Security;

namespace TELVINIA.QIPortal.Extensions.TemplateHandlers
{
  /// <summary>
  /// Holds per-form state for one rendering and its postback; every field below is filled by
  /// Process and the token callbacks, then read by submitClick and the display helpers.
  /// </summary>
  internal class FormHandler
  {
    /// <summary>
    /// The Form token itself; its Configuration is the fallback for submit tokens that have none,
    /// and its Log property switches writeToLog on.
    /// </summary>
    private TokenInfo _formDefTokenInfo;
    /// <summary>
    /// Empty container created for the Result token; DisplayInPage's PreRenderComplete handler adds
    /// _completeResult into it.
    /// </summary>
    private Control _resultControl;
    private TokenInfo _resultTokenInfo;
    private string _resultContentID;
    /// <summary>
    /// "Form_" plus the configuration name; it is given to the template as InputsValidationGroup
    /// and to validating submit buttons, so they validate the same inputs.
    /// </summary>
    private string _validationGroup;
    /// <summary>
    /// Set by an AttachmentUpload token; when non-null, setPageVariables emits the upload startup
    /// script.
    /// </summary>
    private TokenInfo _attachmentToken;
    /// <summary>
    /// Parsed from the global WSLogError setting; stays 0 when the value is missing or not an
    /// integer.
    /// </summary>
    private int _wsLogError;
    /// <summary>
    /// Input controls keyed by their Attribute property; Dictionary.Add throws if two Input tokens
    /// use the same attribute.
    /// </summary>
    private Dictionary<string, Control> _formControls = new Dictionary<string, Control>();
    /// <summary>
    /// Named entity lists: "Form" is added on submit, then one list per collection parsed from the
    /// web service reply; result, mail and DataList templates bind to these.
    /// </summary>
    private Dictionary<string, List<IEntity>> _resultEntities = new Dictionary<string, List<IEntity>>();
    private bool _doRedirect = false;
    private bool _wsCalled = false;
    private bool _mailCalled = false;
    private bool _wsOK = true;
    private bool _mailOK = true;
    private Exception _wsException = null;
    private Exception _mailException = null;
    /// <summary>
    /// Every rendered submit button with its token, used to build the client ID list for the upload
    /// script.
    /// </summary>
    private List<Tuple<Control, TokenInfo>> _submits = new List<Tuple<Control, TokenInfo>>();
    /// <summary>
    /// Selects the temp upload directory; set from the AttachmentUpload token's FunctionModule
    /// property, otherwise Unknown.
    /// </summary>
    private FunctionModule _attachmentFM = FunctionModule.Unknown;
    /// <summary>
    /// Temp file names accepted from the posted qiTempNames field; null until a submit posts at
    /// least one name, and reset to null by clearAttachments.
    /// </summary>
    private List<string> _attachmens = null;
    /// <summary>
    /// Entity names that DataList hands to the common token handler instead of looking them up in
    /// _resultEntities.
    /// </summary>
    private readonly string[] _knownEntities = new[] { "user", "goods", "ticket", "ticketdesc" };
    private bool _prerenderSet = false;
    /// <summary>
    /// Accumulates every control passed to DisplayInPage, so several outputs in one request show
    /// together.
    /// </summary>
    private Control _completeResult = new Control();

    public FormHandler()
    {
      int.TryParse(PortalController.Configuration.GetConfigurationValue(null, "WSLogError", "0"), out _wsLogError);
    }

    /// <summary>
    /// Looks up the control stored by DisplayInPage under the token's ResultContentID and wraps it
    /// in the token's before/after HTML; returns null when nothing is stored.
    /// </summary>
    public static Control GetFormResult(TokenInfo tokenInfo)
    {
      var resId = tokenInfo.GetPropertyValue("ResultContentID");
      var d = PortalController.GetTicket().Items["System.FormResults"] as Dictionary<string, Control>;
      if (d == null)
        return null;
      d.TryGetValue(resId, out Control ctrl);
      if (ctrl != null)
        ctrl = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, ctrl);
      return ctrl;
    }

    /// <summary>
    /// Drops one stored result so it is not shown again; does nothing when no result dictionary
    /// exists yet.
    /// </summary>
    public static void RemoveFormResult(string id)
    {
      var d = PortalController.GetTicket().Items["System.FormResults"] as Dictionary<string, Control>;
      if (d == null)
        return;
      d.Remove(id);
    }

    public static void RemoveAllFormResults()
    {
      PortalController.GetTicket().Items.Remove("System.FormResults");
    }

    /// <summary>
    /// Handles only tokens named "Form" (case-insensitive); any other token returns null and stays
    /// unhandled.
    /// </summary>
    public Control Process(TokenInfo tokenInfo)
    {
      if (!"Form".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
        return null;
      tokenInfo.Handled = true;

      _formDefTokenInfo = tokenInfo;
      var config = _formDefTokenInfo.GetPropertyValue("Configuration");
      // Without a Configuration the name becomes a random one, so configuration lookups find
      // nothing and the validation group is unique to this form.
      if (string.IsNullOrEmpty(config))
        config = string.Format("$_${0}", Guid.NewGuid());
      var templateName = PortalController.Configuration.GetConfigurationValue(config, "Template");
      // A Template property on the token overrides the Template setting of the configuration.
      if (tokenInfo.HasProperty("Template"))
        templateName = tokenInfo.GetPropertyValue("Template", true);
      var formEntity = new FormEntity();
      var tp = new TemplateHelper(null, FunctionModule.Unknown, templateName, unknownToken);
      tp.KeepUserValues = true;
      _validationGroup = "Form_" + config;
      tp.UserValues["InputsValidationGroup"] = _validationGroup;
      tp.AddEntity("Form", formEntity);
      // Called for every processed token so Input tokens register their controls in _formControls.
      tp.TokenProcessedHandler = checkControlCreated;
      var res2 = tp.Process();
      // Deferred to PreRender: by then the whole template has been processed, so _submits lists
      // every button and the buttons sit in the page with their final ClientIDs.
      res2.PreRender += (sender, args) => setPageVariables();
      return res2;
    }

    /// <summary>
    /// Registers a document-ready script only when the form contains an AttachmentUpload token; it
    /// passes the submit button IDs and the size limit to the client upload code.
    /// </summary>
    private void setPageVariables()
    {
      var sb = new StringBuilder();
      if (_attachmentToken != null)
      {
        var submitClientIds = new string[_submits.Count];
        for (var i = 0; i < _submits.Count; i++)
        {
          var res = _submits[i].Item1.ClientID;
          // A leading "!" marks buttons whose token has NoAttachmentUpload, so the array could
          // read ["btnA","!btnB"].
          if (Tools.StringToBool(_submits[i].Item2.GetPropertyValue("NoAttachmentUpload")))
            res = "!" + res;
          submitClientIds[i] = string.Format("\"{0}\"", res);
        }
        sb.AppendFormat("QIPortal.upload.setSubmitButtonID([{0}]);\n", string.Join(",", submitClientIds));
        // Stays -1 when neither the token nor the global configuration gives MaxAttachmentSize;
        // otherwise Tools.ParseSize converts the text.
        long maxSize = -1;
        var maxSizeStr = _attachmentToken.GetPropertyValue("MaxAttachmentSize");
        if (string.IsNullOrEmpty(maxSizeStr))
          maxSizeStr = PortalController.Configuration.GetConfigurationValue(null, "MaxAttachmentSize");
        if (!string.IsNullOrEmpty(maxSizeStr))
        {
          maxSize = Tools.ParseSize(maxSizeStr);
        }
        // The raw size text and a localized "attachment too large" message, with a built-in
        // fallback text, are passed along for client-side messages.
        sb.AppendFormat(
          "QIPortal.upload.maxUploadSize = {0};\nQIPortal.upload.maxUploadSizeStr = '{1}';\nQIPortal.upload.attachmentTooBigMsg = '{2}';\n",
          maxSize,
          maxSizeStr,
          PortalController.Globalization.GetText("Text.AttachmentTooLarge",
            "Byla překročena povolená maximální velikost přílohy."));
        PortalController.WebPage.RegisterDocReadyScript("FormsOnStartup", sb.ToString());
      }
    }

    /// <summary>
    /// Registers Input tokens only, preferring the token's MainControl over the returned control,
    /// since the returned one may be a wrapper.
    /// </summary>
    private void checkControlCreated(TokenInfo tokenInfo, ref Control result)
    {
      var attr = tokenInfo.GetPropertyValue("Attribute", true);
      if ("Input".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
        _formControls.Add(attr, tokenInfo.MainControl ?? result);
    }

    /// <summary>
    /// Fallback handler for tokens the template engine does not know. It is passed to every
    /// TemplateHelper in this class, so form, web service, mail and result templates share these
    /// tokens; returning null leaves a token unhandled.
    /// </summary>
    private Control unknownToken(TokenInfo tokenInfo)
    {
      Control result = null;
      var tokenName = tokenInfo.TokenName.ToLowerInvariant();

      // Sections
      if (tokenName.Equals("section"))
      {
        var resSection = CommonTemplateTokenHandlers.ProcessSection(tokenInfo, 0, 0);
        return resSection;
      }

      if (tokenName.Equals("/section"))
      {
        var resSectionEnd = CommonTemplateTokenHandlers.ProcessSectionEnd(tokenInfo);
        return resSectionEnd;
      }

      // Tokens inside a section that is currently hidden produce nothing.
      var tpOpt = TemplateHelper.GetInstanceFromToken(tokenInfo);
      if (tpOpt?.IsCurrentVisible == false)
        return null;

      if (tokenName.Equals("wsstate"))
      {
        // The state text is also stored in tokenInfo.Value, so the template can use it as a value
        // as well as render it.
        var str = GetWSState();
        result = new LiteralControl(str);
        tokenInfo.Value = str;
      }
      else if (tokenName.Equals("mailstate"))
      {
        var str = GetMailState();
        result = new LiteralControl(str);
        tokenInfo.Value = str;
      }
      else if (tokenName.Equals("wsexception"))
      {
        // Exception tokens are marked handled even without an exception, so they render as nothing
        // instead of staying unknown.
        tokenInfo.Handled = true;
        if (_wsException != null)
          result = new LiteralControl(_wsException.Message);
      }
      else if (tokenName.Equals("mailexception"))
      {
        tokenInfo.Handled = true;
        if (_mailException != null)
          result = new LiteralControl(_mailException.Message);
      }
      else if (tokenName.Equals("wsstacktrace"))
      {
        tokenInfo.Handled = true;
        if (_wsException != null)
          result = new LiteralControl(_wsException.StackTrace);
      }
      else if (tokenName.Equals("mailstacktrace"))
      {
        tokenInfo.Handled = true;
        if (_mailException != null)
          result = new LiteralControl(_mailException.StackTrace);
      }
      else if ("datalist".Equals(tokenName))
      {
        // Known entity names go through the generic handler; any other name builds the list from
        // _resultEntities with this class's own callbacks.
        var entity = tokenInfo.GetPropertyValue("Entity");
        if (!string.IsNullOrEmpty(entity) &&
            Array.IndexOf(_knownEntities, entity.ToLowerInvariant()) > -1)
        {
          result = CommonTemplateTokenHandlers.ProcessToken(tokenInfo);
        }
        else
        {
          result = Common.CreateDataList(tokenInfo, _resultEntities, unknownToken, checkControlCreated);
        }
      }
      else if ("enumattributes".Equals(tokenName))
      {
        result = Common.EnumAttributes(tokenInfo);
      }
      else if ("submit".Equals(tokenName))
      {
        // Submit tokens become ASP.NET buttons; their properties are read in submitClick rather
        // than applied to the button.
        tokenInfo.IgnoreProperties = true;
        var config = tokenInfo.HasProperty("Configuration") ? tokenInfo.GetPropertyValue("Configuration") : _formDefTokenInfo.GetPropertyValue("Configuration");
        var submitButton = new Button();
        submitButton.Text = tokenInfo.GetPropertyValue("Text", true);
        // Buttons with NoValidation keep the Button defaults and are not put in the form's
        // validation group.
        if (!tokenInfo.GetPropertyValue("NoValidation").ToBool())
        {
          submitButton.CausesValidation = true;
          submitButton.ValidationGroup = _validationGroup;
        }

        // The closure captures this button's own token, so RedirectOK, MailTemplate, Clear and the
        // others come from the button that was clicked.
        submitButton.Click += (sender, args) =>
        {
          submitClick(sender, args, tokenInfo);
        };
        _submits.Add(new Tuple<Control, TokenInfo>(submitButton, tokenInfo));
        result = submitButton;
      }
      else if (tokenName.StartsWith("data."))
      {
        // "data.X" renders a whole entity list; "data.X.Field" renders one field of the first
        // entity of X.
        tokenInfo.Handled = true;
        tokenInfo.IgnoreProperties = true;
        var toks = tokenInfo.TokenName.Split('.');
        List<IEntity> col;
        IEntity e = null;
        IList<IEntity> el;
        // Two parts: a copy of the matching result list is wrapped, or the template's own entity
        // list when no result list has that name.
        if (toks.Length == 2)
        {
          if (_resultEntities.TryGetValue(toks[1], out col))
          {
            el = new List<IEntity>(col);
          }
          else
          {
            el = tpOpt.GetEntities(toks[1]);
          }

          return new ObjectWrapperControl(el);
        }

        // With three parts, e.g. "data.Order.Total", the Total property of the first "Order"
        // result entity is read; when there is no such result list, the template's single entity
        // is tried first, then the first of its list.
        if (_resultEntities.TryGetValue(toks[1], out col))
        {
          if (col != null && col.Count > 0)
          {
            e = col[0];
          }
        }
        else
        {
          e = tpOpt.GetEntity(toks[1]);
          if (e == null)
          {
            el = tpOpt.GetEntities(toks[1]);
            if (el != null && el.Count > 0)
              e = el[0];
          }
        }

        // The parts come from the original TokenName, so entity and field names keep their case; a
        // missing entity is formatted as a null value.
        var value2 = TemplateHelper.FormatFieldValue(toks[2], e == null ? null : EntityHelper.GetEntityProperty(e, toks[2]), tokenInfo);
        var str = value2 == null ? string.Empty : value2.ToString();

        result = new LiteralControl(str);
        // Before/after HTML is added only when there is a value, so empty fields leave no
        // surrounding markup.
        if (!string.IsNullOrEmpty(str))
          result = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, result);
      }
      else if ("result".Equals(tokenName))
      {
        // Remembers the Result token and returns an empty placeholder that DisplayInPage fills
        // later.
        _resultTokenInfo = tokenInfo;
        _resultControl = new Control();
        result = _resultControl;
      }
      else if ("attachmentxml".Equals(tokenName))
      {
        result = createAttachmentsXml(tokenInfo);
      }
      else if ("attachmentupload".Equals(tokenName))
      {
        // The FunctionModule property selects the temp upload directory; when it is absent the
        // token gets "QIPortal" for the upload control to read, while _attachmentFM stays Unknown.
        _attachmentToken = tokenInfo;
        _attachmentFM = FunctionModule.Unknown;
        if (tokenInfo.HasProperty("FunctionModule"))
        {
          _attachmentFM = PortalController.Functions.GetFunctionModule(tokenInfo.GetPropertyValue("FunctionModule"));
        }
        else
        {
          tokenInfo.AddProperty("FunctionModule", "QIPortal");
        }

        PortalController.WebPage.RegisterScriptInclude(FunctionModule.Unknown, PortalController.WebPage.Instance, "QIPortalUpload", "QIPortal.upload.min.js", "QIPortal.upload.js");

        var attachmentUploadCtrl = PortalUtils.GetControl(PortalController.Settings.GetControlsDirectory(FunctionModule.QIPortal), "AttachmentUpload.ascx", null);
        // The upload control gets the token only if it implements ITokenAware.
        if (attachmentUploadCtrl is ITokenAware taController)
          taController.SetToken(tokenInfo);
        result = attachmentUploadCtrl;
      }

      if (result != null)
        tokenInfo.Handled = true;
      return result;
    }

    /// <summary>
    /// Builds an &lt;Attachments&gt; XML fragment with one &lt;Attachment Name Size&gt; element per
    /// accepted file, holding the file's bytes as base64. Returns null when no files were accepted
    /// or the temp directory is missing; files that no longer exist are skipped.
    /// </summary>
    private Control createAttachmentsXml(TokenInfo tokenInfo)
    {
      tokenInfo.Handled = true;
      tokenInfo.IgnoreProperties = true;
      if (_attachmens == null || _attachmens.Count == 0)
        return null;
      var tempAttachDir =
        PortalController.Settings.GetPhysicalTempUploadDirectory(_attachmentFM);
      if (!Directory.Exists(tempAttachDir))
      {
        return null;
      }

      Control result;
      using (var sw = new StringWriter())
      {
        var xmlSettings = new XmlWriterSettings();
        xmlSettings.OmitXmlDeclaration = true;
        // Fragment output without an XML declaration, so the text can be placed inside an XML
        // template such as the web service template.
        xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
        xmlSettings.CloseOutput = false;
        xmlSettings.Indent = true;
        xmlSettings.IndentChars = "\t";
        using (var xw = XmlWriter.Create(sw, xmlSettings))
        {
          xw.WriteStartElement("Attachments");
          foreach (var filename in _attachmens)
          {
            // The name is appended to the directory string as is, the same way isInsideDirectory
            // checks it.
            var fi = new FileInfo(tempAttachDir + filename);
            if (fi.Exists)
            {
              xw.WriteStartElement("Attachment");
              xw.WriteAttributeString("Name", filename);
              xw.WriteAttributeString("Size", fi.Length.ToString());
              // The whole file is read into memory and its length is cast to int for WriteBase64.
              xw.WriteBase64(File.ReadAllBytes(tempAttachDir + filename), 0, (int)fi.Length);
              xw.WriteEndElement();
            }
          }

          xw.WriteEndElement();
          xw.Flush();
          sw.Flush();
          result = new LiteralControl(sw.ToString());
        }
      }

      return result;
    }

    /// <summary>
    /// "None" until a web service call is attempted, then "OK" or "Error" depending on whether the
    /// call threw.
    /// </summary>
    private string GetWSState()
    {
      var s = "None";
      if (_wsCalled)
      {
        s = _wsOK ? "OK" : "Error";
      }

      return s;
    }

    private string GetMailState()
    {
      var s = "None";
      if (_mailCalled)
      {
        s = _mailOK ? "OK" : "Error";
      }

      return s;
    }

    /// <summary>
    /// Sets every registered input back to a null value; used when the submit token has Clear.
    /// </summary>
    private void clearFormControls()
    {
      foreach (var kvp in _formControls)
      {
        if (kvp.Value != null)
        {
          kvp.Value.SetControlValue(null);
        }
      }
    }

    /// <summary>
    /// Deletes the accepted temp files and forgets their names, so later tokens and mails no longer
    /// see them.
    /// </summary>
    private void clearAttachments()
    {
      if (_attachmens != null && _attachmens.Count > 0)
      {
        var tempAttachDir = PortalController.Settings.GetPhysicalTempUploadDirectory(_attachmentFM);
        foreach (var fn in _attachmens)
        {
          var fi = new FileInfo(tempAttachDir + fn);
          fi.Delete();
        }

        _attachmens = null;
      }
    }

    /// <summary>
    /// Runs the submit pipeline in order: build the Form entity, accept attachments, render and
    /// post the web service XML and parse its reply, send mail as SendMail allows, then choose the
    /// result or error path and redirect. Each later step reads state written by the earlier ones.
    /// </summary>
    private void submitClick(object sender, EventArgs e, TokenInfo tokenInfo)
    {
      var redirOK = tokenInfo.GetPropertyValue("RedirectOK");
      var redirErr = tokenInfo.GetPropertyValue("RedirectError");
      var errTemplate = tokenInfo.GetPropertyValue("ErrorTemplate");
      // The button's own Configuration overrides the form's, so one form can post to different
      // services.
      var config = tokenInfo.HasProperty("Configuration") ? tokenInfo.GetPropertyValue("Configuration") : _formDefTokenInfo.GetPropertyValue("Configuration");
      writeToLog("\r\n--------------------- tokenInfo: " + tokenInfo.TokenDefinition);
      var resultFormTemplate = tokenInfo.HasProperty("WSTemplate") ? tokenInfo.GetPropertyValue("WSTemplate") : PortalController.Configuration.GetConfigurationValue(config, "WSTemplate");

      string sbResult = null, mailBody = null;

      var total = _formControls == null ? "null" : _formControls.Count.ToString();
      writeToLog("\r\n--------------------- Processing form controls: " + total);
      var formEntity = new FormEntity();
      // Only attributes starting with "Form." are copied, with the prefix removed: "Form.Email"
      // becomes formEntity["Email"].
      foreach (var kvp in _formControls)
      {
        var attrName = kvp.Key;
        if (attrName.StartsWith("Form.", StringComparison.InvariantCultureIgnoreCase))
        {
          formEntity[attrName.Substring(5)] = kvp.Value.GetControlValue();
        }
      }

      // Added before the web service reply is parsed, so the Form values sit in _resultEntities
      // beside the parsed collections.
      _resultEntities.Add("Form", new List<IEntity>(new[] { formEntity }));

      // Pipe-separated temp names posted by the upload script; after removing empty entries,
      // "a.pdf|b.png|a.pdf" accepts a.pdf and b.png once each, and any name resolving outside the
      // temp directory is dropped.
      var str = HttpCallContext.Current.Request.Form["qiTempNames"]?.Normalize();
      var str2 = str ?? "null";
      writeToLog("\r\n--------------------- Processing attachments: " + str2 + "\r\n");
      if (!string.IsNullOrEmpty(str))
      {
        _attachmens = new List<string>();
        var tempAttachDir = PortalController.Settings.GetPhysicalTempUploadDirectory(_attachmentFM);
        var attachmentNames = str.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var filename in attachmentNames)
        {
          if (string.IsNullOrEmpty(filename) ||
              _attachmens.Contains(filename) ||
              !isInsideDirectory(tempAttachDir, filename))
          {
            continue;
          }

          _attachmens.Add(filename);
        }
      }

      TemplateHelper tp;
      // XML for the web service is produced only when WSTemplate names an existing template; it is
      // rendered with the Form entity and may embed files through AttachmentXml.
      if (!string.IsNullOrEmpty(resultFormTemplate))
      {
        writeToLog("\r\n--------------------- Processing form using template " + resultFormTemplate + " \r\n");

        tp = new TemplateHelper(null, FunctionModule.Unknown, resultFormTemplate, unknownToken);
        if (tp.GetTemplateInfo() != null)
        {
          tp.KeepUserValues = true;
          tp.AddEntity("Form", formEntity);
          tp.IsXmlTemplate = true;
          sbResult = tp.ProcessAsHtml();
        }
      }
      else
      {
        writeToLog("\r\n--------------------- No WSTemplate, Configuration: " + config + "\r\n");
      }

      try
      {
        // The call happens only when the template produced text; a missing WSName makes
        // SendResultByWebService return null, yet the state still becomes "OK".
        if (!string.IsNullOrEmpty(sbResult))
        {
          _wsCalled = true;
          writeToLog("\r\n--------------------- calling web service with xml:\r\n" + sbResult + "\r\n");
          var res = SendResultByWebService(config, sbResult);
          if (!string.IsNullOrEmpty(res))
          {
            writeToLog("\r\n--------------------- processing web service result\r\n");
            ProcessWSCallResult(tokenInfo, res);
          }
        }
      }
      catch (Exception ex)
      {
        _wsOK = false;
        _wsException = ex;
      }

      // SendMail is "Always" (the default), "WSOK" or "WSError", compared case-insensitively; for
      // example "WSError" after a successful call, or any other value, skips the mail.
      var sendMail = PortalController.Configuration.GetConfigurationValue(config, "SendMail");
      if (string.IsNullOrEmpty(sendMail))
        sendMail = "Always";
      sendMail = sendMail.ToLowerInvariant();
      if ("always".Equals(sendMail) || (_wsOK && "wsok".Equals(sendMail)) || (!_wsOK && "wserror".Equals(sendMail)))
      {
        var mailTemplateName = tokenInfo.HasProperty("MailTemplate") ? tokenInfo.GetPropertyValue("MailTemplate") : PortalController.Configuration.GetConfigurationValue(config, "MailTemplate");
        if (!string.IsNullOrEmpty(mailTemplateName))
        {
          tp = new TemplateHelper(null, FunctionModule.Unknown, mailTemplateName, unknownToken);
          if (tp.GetTemplateInfo() != null)
          {
            tp.KeepUserValues = true;
            tp.AddEntity("Form", formEntity);
            // Besides Form, the mail template gets Data and the default entity from the first
            // entity of the dictionary's first list, and the first entity of every other list
            // under its own name.
            if (_resultEntities.Count > 0)
            {
              IEntity e2 = null;
              var col = _resultEntities.First().Value;
              if (col.Count > 0)
              {
                e2 = col[0];
              }

              tp.DefaultEntity = e2;
              tp.AddEntity("Data", e2);
              foreach (var kvp in _resultEntities)
              {
                if (kvp.Value != null && kvp.Value.Count > 0)
                  tp.AddEntity(kvp.Key, kvp.Value.First());
              }
            }

            writeToLog("Processing mail template\r\n");
            mailBody = tp.ProcessAsHtml();
          }
          else
          {
            writeToLog("Mail template: " + mailTemplateName + " not found.\r\n");
          }
        }
        else
        {
          writeToLog("Mail template not defined.\r\n");
        }

        try
        {
          // An empty mail body sends nothing and leaves the mail state at "None".
          if (!string.IsNullOrEmpty(mailBody))
          {
            _mailCalled = true;
            SendResultByMail(tokenInfo, formEntity, mailBody);
          }
          else
          {
            writeToLog("Mail content is empty, not sending.\r\n");
          }
        }
        catch (Exception ex)
        {
          _mailOK = false;
          _mailException = ex;
        }
      }
      else
      {
        writeToLog("Mail condition returned false.\r\n");
      }

      // Success path: neither state is "Error", or the web service failed but the mail was sent
      // under SendMail "WSError". Every other combination goes to the error path, e.g. web service
      // OK with mail Error.
      var wsState = GetWSState();
      var mailState = GetMailState();

      if (((wsState == "None") && (mailState == "None")) ||
          ((wsState == "OK") && (mailState == "None")) ||
          ((wsState == "None") && (mailState == "OK")) ||
          ((wsState == "Error") && (mailState == "OK") && "wserror".Equals(sendMail)) ||
          ((wsState == "OK") && (mailState == "OK")))
      {
        // The finally block clears inputs and attachments even when the result template throws.
        try
        {
          ProcessResultTemplate(tokenInfo);
        }
        finally
        {
          if (tokenInfo.GetPropertyValue("Clear").ToBool())
            clearFormControls();
          if (Tools.StringToBool(tokenInfo.GetPropertyValue("ClearAttachments")))
            clearAttachments();
        }

        if (!string.IsNullOrEmpty(redirOK))
        {
          // A value containing "/" is treated as a URL; anything else as a portal function name.
          if (redirOK.Contains("/"))
          {
            PortalController.Navigation.Redirect(redirOK);
          }
          else
          {
            PortalController.Navigation.RedirectToFunction(redirOK);
          }
        }
        else if (_doRedirect)
        {
          PortalController.Navigation.Redirect(HttpCallContext.Current.Request.RawUrl);
        }
      }
      else
      {
        // Error path: both exceptions are logged before the error template or the raw messages are
        // shown.
        if (_wsException != null)
          PortalController.Logging.LogException(_wsException);
        if (_mailException != null)
          PortalController.Logging.LogException(_mailException);

        ProcessException(tokenInfo, errTemplate, _wsException, _mailException);
        if (!string.IsNullOrEmpty(redirErr))
        {
          if (redirErr.Contains("/"))
          {
            PortalController.Navigation.Redirect(redirErr);
          }
          else
          {
            PortalController.Navigation.RedirectToFunction(redirErr);
          }
        }
        else if (_doRedirect)
        {
          PortalController.Navigation.Redirect(HttpCallContext.Current.Request.RawUrl);
        }
      }
    }

    /// <summary>
    /// Resolves both paths and accepts the name only if the full path starts with the base
    /// directory plus a separator and is longer. For example "..\x.txt" resolves above the base and
    /// fails, an empty name equals the base and fails, and names with invalid characters throw and
    /// return false.
    /// </summary>
    private static bool isInsideDirectory(string baseDir, string filename)
    {
      try
      {
        var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
        if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
          fullBase += Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(baseDir + filename);
        return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase) && fullPath.Length > fullBase.Length;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Static, so every form instance in the process serializes its writes to the same Forms.log.
    /// </summary>
    private static readonly object _logLock = new object();

    /// <summary>
    /// Logs only when the Form token's Log property is true, appending to Forms.log in the site
    /// root.
    /// </summary>
    private void writeToLog(string message)
    {
      if (!Tools.StringToBool(_formDefTokenInfo?.GetPropertyValue("Log")))
        return;
      lock (_logLock)
      {
        File.AppendAllText(HostingEnvironment.MapPath("~")+"\\Forms.log", message);
      }
    }

    /// <summary>
    /// With an ErrorTemplate, that template is shown with no entities or exception data; otherwise
    /// each exception is shown as its message, a separator line and its stack trace.
    /// </summary>
    private void ProcessException(TokenInfo tokenInfo, string templateName, Exception wsEx, Exception mailEx)
    {
      var templ = templateName;
      if (!string.IsNullOrEmpty(templ))
      {
        var tp = new TemplateHelper(null, FunctionModule.Unknown, templ, unknownToken);
        tp.KeepUserValues = true;
        DisplayInPage(tokenInfo, null, tp.Process(), null);
      }
      else
      {
        if (wsEx != null)
          DisplayInPage(tokenInfo, null, new LiteralControl(wsEx.Message + "\n---------------------\n" + wsEx.StackTrace), null);
        if (mailEx != null)
          DisplayInPage(tokenInfo, null, new LiteralControl(mailEx.Message + "\n---------------------\n" + mailEx.StackTrace), null);
      }
    }

    /// <summary>
    /// Does nothing without ResultTemplate; otherwise the first entity of the dictionary's first
    /// list becomes Data and the default entity, and each non-empty list's first entity is added
    /// under its name.
    /// </summary>
    private void ProcessResultTemplate(TokenInfo tokenInfo)
    {
      var resultTemplate = tokenInfo.GetPropertyValue("ResultTemplate");
      if (string.IsNullOrEmpty(resultTemplate))
        return;

      IEntity defEntity = null;
      var col = _resultEntities.First().Value;
      if (col.Count > 0)
      {
        defEntity = col[0];
      }

      var th = new TemplateHelper(null, FunctionModule.Unknown, resultTemplate, unknownToken);
      if (defEntity != null)
      {
        th.DefaultEntity = defEntity;
        th.AddEntity("Data", defEntity);
        foreach (var kvp in _resultEntities)
        {
          if (kvp.Value != null && kvp.Value.Count > 0)
            th.AddEntity(kvp.Key, kvp.Value.First());
        }
      }

      DisplayInPage(tokenInfo, null, th.Process(), null);
    }

    /// <summary>
    /// Returns null when the configuration has no WSName. The endpoint comes from WSUrl; when that
    /// is empty, the global UrlWSIS is used and QI.Proxy supplies a proxy type if WSProxy is empty.
    /// </summary>
    private string SendResultByWebService(string configName, string resultString)
    {
      var wsMethodName = PortalController.Configuration.GetConfigurationValue(configName, "WSName");
      if (string.IsNullOrEmpty(wsMethodName))
      {
        return null;
      }

      var wsProxy = PortalController.Configuration.GetConfigurationValue(configName, "WSProxy");
      var wsUrl = PortalController.Configuration.GetConfigurationValue(configName, "WSUrl");
      if (string.IsNullOrEmpty(wsUrl))
      {
        wsUrl = PortalController.Configuration.GetConfigurationValue(null, "UrlWSIS");
        if (string.IsNullOrEmpty(wsProxy))
          wsProxy = PortalController.Configuration.GetConfigurationValue(null, "QI.Proxy");
      }

      Type proxyInstanceType = null;
      MethodInfo wsMethod;
      object proxyInstance = null;

      var wasWsdl = false;
      var wsdlUrl = wsUrl;
      // The first pass uses the configured proxy type if one is set; if that type lacks the
      // method, wsProxy is cleared and the next pass builds a proxy from the WSDL, where a missing
      // method throws. So there are at most two passes.
      for (; ; )
      {
        if (string.IsNullOrEmpty(wsProxy))
        {
          // A URL containing "act=soap" gets "act=wsdl"; a URL without "wsdl" anywhere gets
          // "?wsdl", or "&wsdl" when it already has a query.
          if (wsdlUrl.IndexOf("act=soap", StringComparison.InvariantCultureIgnoreCase) > -1)
            wsdlUrl = wsdlUrl.Replace("act=soap", "act=wsdl");
          if (wsdlUrl.IndexOf("wsdl", StringComparison.InvariantCultureIgnoreCase) == -1)
          {
            wsdlUrl = wsdlUrl + (wsdlUrl.Contains("?") ? "&" : "?") + "wsdl";
          }

          proxyInstanceType = Common.CreateWsdlProxy(wsdlUrl);
          wasWsdl = true;
        }
        else
        {
          proxyInstanceType = CommonTypeResolver.GetType(wsProxy);
        }

        if (proxyInstanceType == null)
          throw new Exception("Invalid proxy definition: " + wsProxy);

        // WCF proxies derived from ClientBase get a BasicHttpBinding and the endpoint address; any
        // other base type except SoapHttpClientProtocol throws.
        if (proxyInstanceType.BaseType.FullName.IndexOf("ClientBase", StringComparison.Ordinal) > -1)
        {
          Binding wsIsBinding = new BasicHttpBinding();
          var wsIsAddress = new EndpointAddress(new Uri(wsUrl));
          proxyInstance = Activator.CreateInstance(proxyInstanceType, wsIsBinding, wsIsAddress);
        }
        else if (proxyInstanceType.IsSubclassOf(typeof (System.Web.Services.Protocols.SoapHttpClientProtocol)))
        {
          proxyInstance = Activator.CreateInstance(proxyInstanceType);
          PropertyInfo prop;
          // A proxy generated from the WSDL already points at the service, so only a named proxy
          // type has its Url set.
          if (!wasWsdl)
          {
            prop = proxyInstanceType.GetProperty("Url");
            if (prop != null)
              prop.SetValue(proxyInstance, wsUrl, null);
          }

          // 900000 ms, fifteen minutes, for proxies that have a Timeout property.
          prop = proxyInstanceType.GetProperty("Timeout");
          if (prop != null)
            prop.SetValue(proxyInstance, 900000, null);
        }
        else
        {
          throw new Exception(string.Format("Invalid proxy type: {0}({1})", proxyInstanceType,
            proxyInstanceType.BaseType.FullName));
        }

        wsMethod = proxyInstanceType.GetMethod(wsMethodName);
        if (wsMethod == null)
        {
          if (wasWsdl)
            throw new Exception(string.Format("Method \"{0}\" not found in wsdl returned from \"{1}\".", wsMethodName,
              wsdlUrl));
          wsProxy = null;
        }
        else
          break;
      }

      // Login and password come from the configuration, falling back to the global LoginIS and to
      // PasswordIS decrypted through AesQI.
      var wsIsUser = PortalController.Configuration.GetConfigurationValue(configName, "WSLogin");
      if (string.IsNullOrEmpty(wsIsUser))
        wsIsUser = PortalController.Configuration.GetConfigurationValue(null, "LoginIS");

      var wsIsPassword = PortalController.Configuration.GetConfigurationValue(configName, "WSPassword");
      if (string.IsNullOrEmpty(wsIsPassword))
      {
        var aes = new AesQI();
        wsIsPassword = aes.Decrypt(PortalController.Configuration.GetConfigurationValue(null, "PasswordIS"));
      }

      object wsResult = null;
      // Methods ending in "_ex" take user, password and XML in one call; the others go Login, then
      // the method with the session id, then Logout.
      if (wsMethodName.EndsWith("_ex", StringComparison.InvariantCultureIgnoreCase))
      {
        var args = new object[] { wsIsUser, wsIsPassword, resultString };
        wsResult = QIWS.CallQIWS(null, null, wsMethod, proxyInstance, args, 1, 1000);
      }
      else
      {
        var login = proxyInstanceType.GetMethod("Login");
        var logout = proxyInstanceType.GetMethod("Logout");
        var sessId = QIWS.CallQIWS(null, null, login, proxyInstance, new object[] { wsIsUser, wsIsPassword }, 1, 1000) as string;
        var args = new object[] { sessId, resultString };
        wsResult = QIWS.CallQIWS(null, null, wsMethod, proxyInstance, args, 1, 1000);
        QIWS.CallQIWS(null, null, logout, proxyInstance, new object[] { sessId }, 1, 1000);
      }

      // Null when the call returned nothing; otherwise the result's string form is passed on for
      // parsing.
      return wsResult == null ? null : wsResult.ToString();
    }

    /// <summary>
    /// Parses the reply using WSResultDataDefinition, a comma-separated list of configuration
    /// names. Each name supplies XPaths for Collection, Record, Field, FieldName and FieldValue,
    /// and optionally DataType.&lt;field&gt;. Every collection node becomes one entity list with
    /// one entity per record, which is then rendered through the WSResult templates.
    /// </summary>
    private void ProcessWSCallResult(TokenInfo tokenInfo, string wsCallResult)
    {
      var configName = tokenInfo.HasProperty("Configuration") ? tokenInfo.GetPropertyValue("Configuration") : _formDefTokenInfo.GetPropertyValue("Configuration");
      var dataDef = PortalController.Configuration.GetConfigurationValue(configName, "WSResultDataDefinition");

      if (string.IsNullOrEmpty(wsCallResult) || string.IsNullOrEmpty(dataDef))
        return;

      var xml = new XmlDocument();
      xml.LoadXml(wsCallResult);
      var defs = dataDef.Split(',');
      for (var i = 0; i < defs.Length; i++)
      {
        var curDef = defs[i].Trim();

        var collAttr = PortalController.Configuration.GetConfigurationValue(curDef, "Collection");
        // The token's CollectionId overrides the configured one; it is an XPath on the collection
        // node, and when it selects nothing the XPath text itself is used as the list name.
        var collIdAttr = tokenInfo.GetPropertyValue("CollectionId");
        if (string.IsNullOrEmpty(collIdAttr))
          collIdAttr = PortalController.Configuration.GetConfigurationValue(curDef, "CollectionId");
        var recAttr = PortalController.Configuration.GetConfigurationValue(curDef, "Record");
        var fieldAttr = PortalController.Configuration.GetConfigurationValue(curDef, "Field");
        var fieldNameAttr = PortalController.Configuration.GetConfigurationValue(curDef, "FieldName");
        var fieldValueAttr = PortalController.Configuration.GetConfigurationValue(curDef, "FieldValue");
        var collList = XPathCache.SelectNodes(xml, collAttr);
        if (collList == null)
          continue;
        foreach (XmlNode coll in collList)
        {
          var dataL = new List<IEntity>();
          var stName = collIdAttr;
          if (!string.IsNullOrEmpty(collIdAttr))
          {
            var xidLocal = XPathCache.SelectSingleNode(coll, collIdAttr);
            if (xidLocal != null)
              stName = xidLocal.Value;
          }

          if (string.IsNullOrEmpty(stName))
            stName = curDef;
          // Duplicate names get a numeric suffix: if "Orders" exists, the next list becomes
          // "Orders_1", then "Orders_2".
          if (_resultEntities.ContainsKey(stName))
          {
            var idx = 1;
            while (_resultEntities.ContainsKey(string.Format("{0}_{1}", stName, idx)))
              idx++;
            stName = string.Format("{0}_{1}", stName, idx);
          }

          _resultEntities.Add(stName, dataL);
          var recList = XPathCache.SelectNodes(coll, recAttr);
          for (var j = 0; j < recList.Count; j++)
          {
            var rec = recList[j];
            var ent = new FormEntity();
            dataL.Add(ent);
            var fldList = XPathCache.SelectNodes(rec, fieldAttr);
            for (var k = 0; k < fldList.Count; k++)
            {
              string fieldName = null, fieldValue = null;
              var fld = fldList[k];
              var xid = XPathCache.SelectSingleNode(fld, fieldNameAttr);
              if (xid != null)
                fieldName = xid.Value;
              // Fields whose name XPath yields nothing or an empty string are skipped; a missing
              // value node stores null.
              if (!string.IsNullOrEmpty(fieldName))
              {
                var xid2 = XPathCache.SelectSingleNode(fld, fieldValueAttr);
                if (xid2 != null)
                  fieldValue = xid2.Value;
                // An optional DataType.<fieldName> setting names the type used to convert the
                // field's text.
                Type dataType = null;
                var dataTypeDef = PortalController.Configuration.GetConfigurationValue(curDef,
                  "DataType." + fieldName);
                if (!string.IsNullOrEmpty(dataTypeDef))
                {
                  dataType = CommonTypeResolver.GetType(dataTypeDef);
                }

                ent.SetValue(fieldName, fieldValue, dataType);
              }
            }
          }
        }
      }

      // WSResultTemplate, when set, is rendered alone with every list's first entity; otherwise
      // header, item and footer templates are rendered with only Data and the default entity.
      var sbHeaderTempl = PortalController.Configuration.GetConfigurationValue(configName, "WSResultHeaderTemplate");
      var sbItemTempl = PortalController.Configuration.GetConfigurationValue(configName, "WSResultItemTemplate");
      var sbFooterTempl = PortalController.Configuration.GetConfigurationValue(configName, "WSResultFooterTemplate");
      var sbResultTempl = PortalController.Configuration.GetConfigurationValue(configName, "WSResultTemplate");

      Control header = null;
      Control item = null;
      Control footer = null;
      IEntity de = null;
      var col = _resultEntities.First().Value;

      if (col.Count > 0)
      {
        de = col[0];
      }

      try
      {
        if (!string.IsNullOrEmpty(sbResultTempl))
        {
          var th = new TemplateHelper(null, FunctionModule.Unknown, sbResultTempl, unknownToken);
          if (de != null)
          {
            th.DefaultEntity = de;
            th.AddEntity("Data", de);
            foreach (var kvp in _resultEntities)
            {
              if (kvp.Value != null && kvp.Value.Count > 0)
                th.AddEntity(kvp.Key, kvp.Value.First());
            }
          }

          item = th.Process();
        }
        else
        {
          if (!string.IsNullOrEmpty(sbHeaderTempl))
          {
            var th = new TemplateHelper(null, FunctionModule.Unknown, sbHeaderTempl, unknownToken);
            if (de != null)
            {
              th.DefaultEntity = de;
              th.AddEntity("Data", de);
            }

            header = th.Process();
          }

          if (!string.IsNullOrEmpty(sbItemTempl))
          {
            var th = new TemplateHelper(null, FunctionModule.Unknown, sbItemTempl, unknownToken);
            if (de != null)
            {
              th.DefaultEntity = de;
              th.AddEntity("Data", de);
            }

            item = th.Process();
          }

          if (!string.IsNullOrEmpty(sbFooterTempl))
          {
            var th = new TemplateHelper(null, FunctionModule.Unknown, sbFooterTempl, unknownToken);
            if (de != null)
            {
              th.DefaultEntity = de;
              th.AddEntity("Data", de);
            }

            footer = th.Process();
          }
        }
      }
      catch (Exception ex)
      {
        item = new LiteralControl(ex.Message);
      }

      DisplayInPage(tokenInfo, header, item, footer);
    }

    /// <summary>
    /// Wraps the non-null parts in one container and shows it; does nothing when all three parts
    /// are null.
    /// </summary>
    private void DisplayInPage(TokenInfo tokenInfo, Control header, Control item, Control footer)
    {
      var result = new Control();
      if (header != null)
        result.Controls.Add(header);
      if (item != null)
        result.Controls.Add(item);
      if (footer != null)
        result.Controls.Add(footer);
      if (result.Controls.Count > 0)
      {
        DisplayInPage(tokenInfo, result);
      }
    }

    /// <summary>
    /// With ResultContentID, the control is added to _completeResult, stored in the ticket under
    /// that ID and a redirect is flagged. Otherwise it is added to _completeResult, and one
    /// self-removing PreRenderComplete handler per instance wraps it in the Result token's
    /// before/after HTML and moves it into the placeholder.
    /// </summary>
    private void DisplayInPage(TokenInfo tokenInfo, Control ctrl)
    {
      if (tokenInfo != null && tokenInfo.HasProperty("ResultContentID"))
      {
        _resultContentID = tokenInfo.GetPropertyValue("ResultContentID");
        var d = PortalController.GetTicket().Items["System.FormResults"] as Dictionary<string, Control>;
        if (d == null)
        {
          d = new Dictionary<string, Control>();
          PortalController.GetTicket().Items["System.FormResults"] = d;
        }

        ctrl = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, ctrl);
        _completeResult.Controls.Add(ctrl);
        // The same growing _completeResult is stored each time, so later outputs in this request
        // join earlier ones under the ID.
        d[_resultContentID] = _completeResult;
        _doRedirect = true;
      }
      else
      {
        // Output from the Result token itself is not wrapped here, because the whole
        // _completeResult gets that token's wrapping at PreRenderComplete.
        if (tokenInfo != null && (tokenInfo != _resultTokenInfo))
          ctrl = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, ctrl);

        _completeResult.Controls.Add(ctrl);

        if (!_prerenderSet)
        {
          _prerenderSet = true;

          var p = PortalController.WebPage.Instance;
          EventHandler del = null;
          del = (sender, args) =>
          {
            // Unsubscribing first means a second PreRenderComplete cannot add _completeResult
            // twice.
            p.PreRenderComplete -= del;

            if (_resultTokenInfo != null)
            {
              _completeResult = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(_resultTokenInfo,
                _completeResult);
            }

            if (_resultControl != null)
              _resultControl.Controls.Add(_completeResult);
          };
          p.PreRenderComplete += del;
        }
      }
    }

    private void addEntities(TemplateHelper th, Dictionary<string, IEntity> entities)
    {
      foreach (var kvp in entities)
      {
        th.AddEntity(kvp.Key, kvp.Value);
      }
    }

    /// <summary>
    /// Needs MailRecipient; without it nothing is sent. A recipient containing "[" is rendered as
    /// template text with the form entity as Data, Form and the default entity, so an address can
    /// come from a form field.
    /// </summary>
    private void SendResultByMail(TokenInfo tokenInfo, IEntity entity, string resultString)
    {
      var configName = tokenInfo.HasProperty("Configuration") ? tokenInfo.GetPropertyValue("Configuration") : _formDefTokenInfo.GetPropertyValue("Configuration");
      var mailAddress = PortalController.Configuration.GetConfigurationValue(configName, "MailRecipient");
      var mailSender = PortalController.Configuration.GetConfigurationValue(configName, "MailSender");
      var mailSubject = PortalController.Configuration.GetConfigurationValue(configName, "MailSubject");

      if (string.IsNullOrEmpty(mailAddress))
        return;
      if (mailAddress.Contains("["))
      {
        var th = new TemplateHelper(null, FunctionModule.Unknown, null, unknownToken);
        th.DefaultEntity = entity;
        th.AddEntity("Data", entity);
        th.AddEntity("Form", entity);
        mailAddress = TemplateHelper.GetControlTexts(th.Process(mailAddress));
      }

      // Without MailSender the mail controller's default sender address is used.
      if (string.IsNullOrEmpty(mailSender))
        mailSender = PortalController.Mail.Controller.Settings.SenderAddress;

      var sendAttachments = Tools.StringToBool(tokenInfo.GetPropertyValue("MailSendAttachments"));
      // Attachments go out only when MailSendAttachments is true and files were accepted;
      // otherwise the simple HTML send is used.
      if (!sendAttachments || (_attachmens == null || _attachmens.Count == 0))
      {
        writeToLog("Sending mail without attachments to: " + mailAddress + " \r\n");
        PortalController.Mail.Controller.SendMail(mailSender, mailAddress, mailSubject, resultString, true, false);
      }
      else
      {
        // Disposing the message after sending releases the attachment files, which the Clear step
        // in submitClick may delete afterwards.
        using (var mail = new MailMessage(mailSender, mailAddress))
        {
          mail.Subject = mailSubject;
          mail.SubjectEncoding = Encoding.UTF8;
          mail.IsBodyHtml = true;
          mail.BodyEncoding = Encoding.UTF8;
          mail.Body = resultString;
          mail.Priority = MailPriority.Normal;

          var tempAttachDir =
            PortalController.Settings.GetPhysicalTempUploadDirectory(_attachmentFM);
          // A missing temp directory is logged and the mail is still sent, without attachments.
          if (!Directory.Exists(tempAttachDir))
          {
            PortalController.Logging.LogItem(LogItemTypes.Error, "HelpDeskAttachment", null,
              "Attachment upload directory not found.");
          }
          else
          {
            foreach (var filename in _attachmens)
            {
              var fi = new FileInfo(tempAttachDir + filename);
              if (fi.Exists)
              {
                mail.Attachments.Add(new Attachment(tempAttachDir + filename));
              }
            }
          }

          writeToLog("Sending mail with attachments to: " + mailAddress + " \r\n");
          PortalController.Mail.Controller.SendMail(mail);
        }
      }
    }
  }
}
