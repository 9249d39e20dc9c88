/*
 * LabelEx looks up its displayed text in the portal's UI texts. The key is TextID or, failing
 * that, the control ID, and several spellings of the key are tried. Text assigned through the Text
 * setter is the fallback. A result containing '[' is expanded as a template, and a trailing colon
 * can be appended. Label is an obsolete alias with no members of its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using FENDANIA.Portal;

namespace FENDANIA.Portal.Controls
{
[Obsolete("Use FENDANIA.Portal.Controls.LabelEx instead.")]
public class Label : LabelEx
{

}

public class LabelEx : System.Web.UI.WebControls.Label
  {
	private bool _addDoubledot = false;
	private string _textType = "text";
	private string _redefinition = null;
	private string _textId = null;
	private string _baseText = null;

	public override string Text
	{
	  get
	  {
		string returnText = null;
		string tID = this.TextID;
		if (string.IsNullOrEmpty(tID))
		{
		  tID = this.ID;
		  // An ID containing '[' is itself a template and is expanded before it is used as a key.
		  if (!string.IsNullOrEmpty(tID) && tID.IndexOf('[') > -1)
			tID = TemplateHelper.GetControlTexts(new TemplateHelper().Process(tID));
		}
		if (!string.IsNullOrEmpty(tID))
		{
		  string id = tID;
		  // Example: "lbl_Text_NewPassword" becomes "Text_NewPassword" and then
		  // "Text.NewPassword". The prefix check ignores case but keeps the original letters, so
		  // "text_X" becomes "text.X".
		  if (id.StartsWith("lbl_")) id = id.Substring(4);
		  if (id.StartsWith("Text_", StringComparison.InvariantCultureIgnoreCase)) id = id.Substring(0, 4) + '.' + id.Substring(5);
		  returnText = getText(id);
		  // Fallbacks for "User_Login_Name": first only the first underscore becomes a dot
		  // ("User.Login_Name"), then every underscore does ("User.Login.Name"). Replace swaps
		  // every occurrence of the prefix, not only the leading one.
		  if (returnText == null)
		  {
			string id2;
			int pos = id.IndexOf("_");
			if (pos > -1)
			{
			  id2 = id.Replace(id.Substring(0, pos + 1), id.Substring(0, pos) + '.');
			  returnText = getText(id2);
			}
			if (returnText == null)
			{
			  id2 = id.Replace("_", ".");
			  returnText = getText(id2);
			}
		  }
		}
		// Reached when no spelling yields a non-null text, for example when ShortText is null for
		// every key tried.
		if (returnText == null) returnText = _baseText;
		if (!string.IsNullOrEmpty(returnText) && returnText.IndexOf('[') > -1)
		{			
		  returnText = TemplateHelper.GetControlTexts(new TemplateHelper().Process(returnText));
		}
		// A null result stays null. "Name" becomes "Name:", while "Name: " is left as it is.
		if (_addDoubledot && returnText != null && !returnText.TrimEnd().EndsWith(":")) returnText += ':';
		return returnText;
	  }
	  set
	  {
		_baseText = value;
		base.Text = value;
	  }
	}

	/// <summary>
	/// Returns null when no IQIUIText exists for the key, which makes the getter try its next
	/// spelling.
	/// </summary>
	private string getText(string id)
	{
	  string returnText = null;
	  var uit = PortalController.Globalization.GetUIText(id, this.Redefinition) as FENDANIA.Portal.IQIUIText;
	  if (uit != null)
	  {
		string type = this.TextType;
		if (string.IsNullOrEmpty(type)) type = "text";
		returnText = uit.Text;
		// Type matching ignores case, and an unknown type keeps the plain Text set above.
		switch (type.ToLowerInvariant())
		{
		  case "text":
			returnText = uit.Text;
			break;
		  case "longtext":
			returnText = uit.LongTextHTML;
			// Existing HTML long text is returned unformatted. Only without it is LongText used,
			// or Text when that is empty too, and that result is run through AutoFormatText.
			if (string.IsNullOrEmpty(returnText))
			{
			  returnText = uit.LongText;
			  if (string.IsNullOrEmpty(returnText)) returnText = uit.Text;
			  returnText = PortalController.Globalization.AutoFormatText(returnText);
			}
			break;
		  case "shorttext":
			returnText = uit.ShortText;
			break;
		}
	  }
	  return returnText;
	}

	public string TextID
	{
	  get
	  {
		if (!string.IsNullOrEmpty(_textId) && _textId.IndexOf('[') > -1) return TemplateHelper.GetControlTexts(new TemplateHelper().Process(_textId));
		else return _textId;
	  }
	  set
	  {
		_textId = value;
	  }
	}

	public bool AppendEndingDoubledot
	{
	  get
	  {
		return _addDoubledot;
	  }
	  set
	  {
		_addDoubledot = value;
	  }
	}

	public string TextType
	{
	  get
	  {
		return _textType;
	  }
	  set
	  {
		_textType = value;
	  }
	}

	public string Redefinition
	{
	  get
	  {
		return _redefinition;
	  }
	  set
	  {
		_redefinition = value;
	  }
	}

	protected override void LoadViewState(object savedState)
	{
	  base.LoadViewState(savedState);

	}

	protected override object SaveViewState()
	{
	  return base.SaveViewState();
	}
  }
}
