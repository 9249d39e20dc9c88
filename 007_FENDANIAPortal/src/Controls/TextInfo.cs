/*
 * Shows one UI text entity chosen by the TextIC and TextU request parameters. OnInit parses the
 * parameters and loads the entity; OnLoad runs the text through the template helper and places it
 * in a child named Content if one exists, otherwise in the control itself. ControlName takes the
 * page title from the entity's text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace FENDANIA.Portal.Controls
{
	using TELVINIA.Utils;
	using FENDANIA.Portal;

	/// <summary>
	///		Summary description for Text info
	/// </summary>
	public  class TextInfo : QIUserControl
	{
		IQIUIText _textDef;
		long _textIC;
		int _textU;

    public TextInfo()
    {
      FunctionName = "TextInfo";
    }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			string textIC = Request["TextIC"];
			string textU = Request["TextU"];
			// A bad value adds a message, but TryParse leaves zero, and the lookup below still
			// runs with that key.
			if (!long.TryParse(textIC, out _textIC))
			{
				this.Controls.Add(new LiteralControl("Invalid TextIC: " + HttpUtility.HtmlEncode(textIC)));
			}

			if (!int.TryParse(textU, out _textU))
			{
				this.Controls.Add(new LiteralControl("Invalid TextU: " + HttpUtility.HtmlEncode(textU)));
			}

			_textDef = PortalController.Entity.GetEntityByICU<IUIText>(_textIC, _textU) as IQIUIText;
		}

		protected override void OnLoad(EventArgs e)
		{
			if (_textDef == null)
			{
				this.Controls.Add(new LiteralControl(string.Format("Text with ID \"{0},{1}\" not found.", _textIC, _textU)));
				return;
			}

			bool hasHtml = false;
			string text = _textDef.LongTextHTML;
			// When LongTextHTML is empty, LongText and then Text are used and passed through
			// AutoFormatText; a non-empty LongTextHTML is inserted unchanged.
			if (string.IsNullOrEmpty(text))
			{
        hasHtml = true;
				text = _textDef.LongText;
				if (string.IsNullOrEmpty(text)) text = _textDef.Text;
			}
			
			if (!string.IsNullOrEmpty(text))
			{
				TemplateHelper th = new TemplateHelper(Page, getModulePath(), null, null, null, null);
        ControlCollection cc = this.Controls;
        Control content = FindControl("Content");
        if (content != null) cc = content.Controls;

        cc.Add(th.Process("<div class=\"Normal TextInformation\">" + (hasHtml ? PortalController.Globalization.AutoFormatText(text) : text) + "</div>"));
			}

			base.OnLoad (e);
		}

		public override string ControlName
		{
			get
			{
				string name = null;
				if (_textDef != null) name = _textDef.Text;
				// Title fallback order: the entity's Text, then the function name, then a fixed
				// English string.
				if (string.IsNullOrEmpty(name))
				{
					if (FunctionDefinition != null) name = FunctionDefinition.Name;
				}
				if (string.IsNullOrEmpty(name)) name = "Text Information";

				return name;
			}
		}
	}
}
