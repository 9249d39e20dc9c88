/*
 * Adds a jQuery file-upload widget to the page. On load it registers the plugin scripts, a
 * stylesheet and two form-submit hooks. On pre-render it emits a document-ready script that
 * records the add button's client ID on a client namespace and fills the button. JSLibraryPrefix
 * chooses that namespace from the token's FunctionModule property, so the token passed to SetToken
 * affects both the submit hook and the pre-render script.
 */
using System;

namespace FENDANIA.Portal.Controls
{
public class JQueryUpload : QIUserControl, ITokenAware

  {
	  protected System.Web.UI.Control AddButton;

	  public JQueryUpload() : base()
      {
      }

	  protected override void OnLoad(EventArgs e)
	  {
		base.OnLoad(e);
		registerJavaScripts();
	  }

	  protected override void OnPreRender(EventArgs e)
	  {
		// Without an AddButton in the markup, no button script is emitted.
		if (AddButton != null)
		{
		  string defaultAddButtonText = null;
		  if (_tokenInfo != null) defaultAddButtonText = _tokenInfo.GetPropertyValue("AddButtonText");
		  if (string.IsNullOrEmpty(defaultAddButtonText)) defaultAddButtonText = PortalController.Globalization.GetText("Text.AddAttachments", "Vložit přílohy");
		  // With prefix "QIHelpDesk" and client ID "ctl00_Add", the script sets
		  // QIHelpDesk.jQueryAddUploadButtonID = 'ctl00_Add' and replaces that element's HTML with
		  // QIHelpDesk.JQueryUploadAddText.
		  string script = String.Format(
			"{0}.jQueryAddUploadButtonID = '{1}';\n$('#{1}').html(QIHelpDesk.JQueryUploadAddText);\n", JSLibraryPrefix, AddButton.ClientID);
		  PortalController.WebPage.RegisterDocReadyScript("addFileUploadButton", script);
		}

		base.OnPreRender(e);
	  }

	  private void registerJavaScripts()
	  {
		// The whole block runs once per page. A second upload control finds the
		// "jquery-fileUpload" key already registered and adds no scripts, stylesheet or submit
		// hooks.
		if (!PortalController.WebPage.IsScriptIncludeRegistered("jquery-fileUpload"))
		{
		  // Each include names a minified file and a full file, and this flag chooses between
		  // them.
		  bool debugScripts = PortalController.WebPage.UseDebugScripts;
		  PortalController.WebPage.RegisterScriptInclude(FENDANIA.Portal.FunctionModule.QIPortal, this.Page, "jquery-fileUpload-tmpl", debugScripts, "tmpl.min.js", "tmpl.js");
		  PortalController.WebPage.RegisterScriptInclude(FENDANIA.Portal.FunctionModule.QIPortal, this.Page, "jquery-ui-widget", debugScripts, "jquery.ui.widget.min.js", "jquery.ui.widget.js");
		  PortalController.WebPage.RegisterScriptInclude(FENDANIA.Portal.FunctionModule.QIPortal, this.Page, "jquery-fileUpload", debugScripts, "jquery.fileupload.min.js", "jquery.fileupload.js");
		  PortalController.WebPage.RegisterScriptInclude(FENDANIA.Portal.FunctionModule.QIPortal, this.Page, "jquery-fileUpload-fp", debugScripts, "jquery.fileupload-fp.min.js", "jquery.fileupload-fp.js");
		  PortalController.WebPage.RegisterScriptInclude(FENDANIA.Portal.FunctionModule.QIPortal, this.Page, "jquery-fileUpload-ui", debugScripts, "jquery.fileupload-ui.min.js", "jquery.fileupload-ui.js");
		  PortalController.WebPage.RegisterScriptInclude(FENDANIA.Portal.FunctionModule.QIPortal, this.Page, "jquery-fileUpload-iframe", debugScripts, "jquery.iframe-transport.min.js", "jquery.iframe-transport.js");
		  try
		  {
			// The XDR transport is added only for IE 8 and later; IE 7 reports major version 7 and
			// is skipped. An HttpUnhandledException raised while reading browser data is
			// swallowed, so the rest of the registration still runs.
			if ("ie".Equals(Request.Browser.Browser.ToLower()) && !(Request.Browser.MajorVersion < 8)) PortalController.WebPage.RegisterScriptInclude(FENDANIA.Portal.FunctionModule.QIPortal, this.Page, "jquery-fileUpload-xdr-transport", debugScripts, "jquery.xdr-transport.min.js", "jquery.xdr-transport.js");
		  }
		  catch (System.Web.HttpUnhandledException) { }
		  // Runs ASP.NET client validation first and cancels the submit if it fails. This happens
		  // before the upload hook registered next gets a chance to cancel.
		  this.Page.ClientScript.RegisterOnSubmitStatement(typeof(System.Web.UI.Page), "FormDataValidations", "if (typeof(ValidatorOnSubmit) == \"function\" && ValidatorOnSubmit() == false) return false;\n");
		  this.Page.ClientScript.RegisterOnSubmitStatement(typeof(System.Web.UI.Page), "JQueryUploadOnSumbit", String.Format("if ({0}.jQueryUploadSubmit() === false) return false;\n", JSLibraryPrefix));

		  PortalController.WebPage.RegisterStyleSheet(FENDANIA.Portal.FunctionModule.QIPortal, "jquery-fileUpload-ui", "jquery.fileupload-ui.css");
		}
	  }

	  protected virtual string JSLibraryPrefix
	  {
		get
		{
		  FunctionModule fm = FunctionModule.QIHelpDesk;
		  if (_tokenInfo != null && _tokenInfo.HasProperty("FunctionModule"))
			fm = PortalController.Functions.GetFunctionModule(_tokenInfo.GetPropertyValue("FunctionModule"));
		  // With no token property, QIHelpDesk is kept and the result is "QIHelpDesk". Any other
		  // module, such as QIShop, gives "QIPortal.upload".
		  return fm == FunctionModule.QIHelpDesk ? "QIHelpDesk" : "QIPortal.upload";
		}
	  }
    #region ITokenAware Members
	  
	  private TokenInfo _tokenInfo = null;
	  public void SetToken(TokenInfo tokenInfo)
      {
	    _tokenInfo = tokenInfo;
      }
    #endregion
}
}
