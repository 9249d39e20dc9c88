/*
 * Sets up a file attachment uploader that is driven by a template token. OnInit registers the help
 * desk scripts and adds an empty div with the ID attachmentUpload. OnLoad tries to load
 * AttachmentUploadAdvanced.ascx, passes it the token, and writes the posted qiTempNames value back
 * into a hidden input. OnPreRender then builds a document-ready script that configures and starts
 * the client-side uploader, but only if that control was found. OnPreRender and JSLibraryPrefix
 * both read the token given to SetToken, and OnPreRender uses it directly, so SetToken has to run
 * before the page reaches PreRender.
 */
using System;
using System.Text;

using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using TELVINIA.Utils;
using TELVINIA.Web;

namespace FENDANIA.HelpDesk.Controls
{
	public class AttachmentUpload : QIUserControl, ITokenAware
	{
		private TokenInfo _tokenInfo;
		/// <summary>
		/// Set in OnLoad and true only when the advanced upload control was loaded. When it is
		/// false, OnPreRender emits no script.
		/// </summary>
		private bool _isJQueryUpload = false;
		private Control _div;

		protected override void OnInit(EventArgs e)
		{
			PortalController.WebPage.RegisterQIHelpDeskScripts(Page, true);
			base.OnInit(e);
			
			var div = Utils.FindControlByID(this, "ContentBody", true);
			Control control;

			if (div != null)
				control = div;
			else
				control = this;

			// A placeholder div with a fixed client ID, added to this control's own child
			// collection.
			_div = new HtmlGenericControl("div");
			_div.ID = "attachmentUpload";
			Controls.Add(_div);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			_isJQueryUpload = true;

			// Looked up in the controls directory of the undefined function module. A null result
			// means the jQuery uploader is not set up at all.
			Control ctrl = PortalUtils.GetControl(PortalController.Settings.GetControlsDirectory(FunctionModule.Undefined), "AttachmentUploadAdvanced.ascx", null);
			if (ctrl != null)
			{
				if (ctrl is ITokenAware)
					((ITokenAware)ctrl).SetToken(_tokenInfo);
				this.Controls.Add(ctrl);

				// Writes the posted qiTempNames value back into the form, attribute-encoded, so
				// the list of temporary names carries over to the next post.
				this.Controls.Add(new LiteralControl("<input type=\"hidden\" id=\"qiTempNames\" name=\"qiTempNames\" value=\"" + HttpUtility.HtmlAttributeEncode(Request.Form["qiTempNames"]) + "\">"));
			}
			else
			{
                _isJQueryUpload = false;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Count defaults to 1 and is raised to at least 1, so Count=0 or Count=-3 both become
			// 1. A non-numeric Count makes int.Parse throw.
			int count = 1;
			if (_tokenInfo.HasProperty("Count"))
			{
				count = int.Parse(_tokenInfo.GetPropertyValue("Count"));
				if (count < 1)
					count = 1;
			}
			
			if (!_isJQueryUpload)
			{
			}
			else
			{				
				var sb = new StringBuilder();
                sb.AppendLine("tmpl.encode = function (s) { return s; }");

				// The upload limit is sent only when AllowAdd is not true. With AllowAdd, the
				// client gets no maxUploadCount.
				if (!_tokenInfo.GetPropertyValue("AllowAdd").StringToBool())
				{
					sb.AppendFormat("{0}.maxUploadCount={1};\n", JSLibraryPrefix, count);
				}

				string removeText = null;
				string addText = null;
				string errorText = null;
				string attachmentAlreadyAddedText = null;

				if (_tokenInfo != null)
				{
					removeText = _tokenInfo.GetPropertyValue("RemoveButtonText", true);
					addText = _tokenInfo.GetPropertyValue("AddButtonText", true);
					errorText = _tokenInfo.GetPropertyValue("ErrorText", true);
					attachmentAlreadyAddedText = _tokenInfo.GetPropertyValue("AlreadyAttachedText", true);
				}

				// Each label comes from the token first. Otherwise it comes from the globalization
				// text key, with a built-in default string as the last fallback.
				if (String.IsNullOrEmpty(removeText))
					removeText = PortalController.Globalization.GetText("Text.RemoveAttachments", "Odebrat");

				if (String.IsNullOrEmpty(addText))
					addText = PortalController.Globalization.GetText("Text.AddAttachments", "Vložit přílohy");

				if (String.IsNullOrEmpty(errorText))
					errorText = PortalController.Globalization.GetText("Text.AttachmentUploadError", "Chyba při nahrávání přílohy");

				if (String.IsNullOrEmpty(attachmentAlreadyAddedText))
					attachmentAlreadyAddedText = PortalController.Globalization.GetText("Text.AttachmentAlreadyAdded", "Příloha je již připojena");

				var fileType = _tokenInfo.GetPropertyValue("UploadFileType");
				if(!String.IsNullOrEmpty(fileType))
					sb.AppendFormat("{0}.fileUploadType='{1}';\n", JSLibraryPrefix, fileType);

				var functionModuleName = _tokenInfo.GetPropertyValue("FunctionModule");
				if (!String.IsNullOrEmpty(functionModuleName))
					sb.AppendFormat("{0}.functionModule='{1}';\n", JSLibraryPrefix, (int) PortalController.Functions.GetFunctionModule(functionModuleName));

				// Placeholder {0} is the library prefix and {5} is the resolved HelpDesk module
				// directory, so the uploader posts to FileUpload.ashx in that directory.
				sb.AppendFormat("{0}.JQueryUploadRemoveText='{1}';\n" + 
				  "{0}.JQueryUploadAddText='{2}';\n" +
				  "{0}.JQueryUploadErrorText='{3}';\n" +
				  "{0}.AttachmentAlreadyAddedText='{4}';\n" +
				  "{0}.jQueryUploadInit('{5}FileUpload.ashx');\n",
				  JSLibraryPrefix, removeText, addText, errorText, attachmentAlreadyAddedText, ResolveUrl(PortalController.Settings.GetModuleDirectory(FunctionModule.HelpDesk)));

				// Registered under the key fileUpload so that it runs once the document is ready.
				PortalController.WebPage.RegisterDocReadyScript("fileUpload", sb.ToString());
			}
		}
		/// <summary>
		/// Chooses which client object the script configures. It returns QIHelpDesk for the
		/// HelpDesk module, which is also the default when the token has no FunctionModule, and
		/// QIPortal.upload for any other module.
		/// </summary>
		protected virtual string JSLibraryPrefix
		{
			get
			{
				var module = FunctionModule.HelpDesk;
				if (_tokenInfo != null && _tokenInfo.HasProperty("FunctionModule"))
				{
					module = PortalController.Functions.GetFunctionModule(_tokenInfo.GetPropertyValue("FunctionModule", true));
				}

				return module == FunctionModule.HelpDesk ? "QIHelpDesk" : "QIPortal.upload";
			}
		}

		public void SetToken(TokenInfo tokenInfo)
		{
			_tokenInfo = tokenInfo;
		}
	}
}
