/*
 * Renders pager links for a list: first, previous, a window of numbered pages, next and last. The
 * current page and page count come from CurrentPage and PageCount. When CurrentPage is left at -1,
 * they come from the nearest ancestor IPagingEnabledDataList instead. OnPreRender builds a base
 * URL without any page parameter, from the rewritten original URL or the executing path, and
 * appends "page=N" for other pages. SetToken lets a token override texts, images, glyphs and the
 * window size. With AJAX enabled, each link also gets an onclick that loads its page through
 * QIShop.getGoodsListItems.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Web;

namespace FENDANIA.Portal.Controls
{

public class NavigationPageSelection : System.Web.UI.UserControl, ITokenAware
  {
	protected PlaceHolder prev;
	protected HyperLink fp;
	protected HyperLink pp;
	protected PlaceHolder pager;
	protected PlaceHolder next;
	protected HyperLink np;
	protected HyperLink lp;

	/// <summary>
	/// -1 means not set; OnPreRender then looks among the parent controls for a paging data list.
	/// </summary>
	private int _currentPage = -1, _pageCount = -1;
	/// <summary>
	/// Total number of numbered links, which is always odd when set through BeforeAfterCount.
	/// </summary>
	private int _pagerNumCount = 5;
	private string _fpText = " << ", _ppText = " < ", _npText = " > ", _lpText = " >> ";
	private string _fpImage = null, _ppImage = null, _npImage = null, _lpImage = null;
	private string _fpGlyph = null, _ppGlyph = null, _npGlyph = null, _lpGlyph = null;
	private string _glyphType = null;
	private TextTemplateController _ttc = null;

	#region ITokenAware Members

	private TokenInfo _tokenInfo = null;
	/// <summary>
	/// Each property keeps its current value when the token lacks that property. Values are stored
	/// raw, and templates in them are expanded later by the getters.
	/// </summary>
	public void SetToken(TokenInfo tokenInfo)
	{
	  _tokenInfo = tokenInfo;
	  if (_tokenInfo != null)
	  {
		TextFirst = _tokenInfo.GetPropertyValue("TextFirst") ?? _fpText;
		TextPrevious = _tokenInfo.GetPropertyValue("TextPrevious") ?? _ppText;
		TextNext = _tokenInfo.GetPropertyValue("TextNext") ?? _npText;
		TextLast = _tokenInfo.GetPropertyValue("TextLast") ?? _lpText;
		ImageFirst = _tokenInfo.GetPropertyValue("ImageFirst") ?? _fpImage;
		ImagePrevious = _tokenInfo.GetPropertyValue("ImagePrevious") ?? _ppImage;
		ImageNext = _tokenInfo.GetPropertyValue("ImageNext") ?? _npImage;
		ImageLast = _tokenInfo.GetPropertyValue("ImageLast") ?? _lpImage;
		GlyphFirst = _tokenInfo.GetPropertyValue("GlyphNameFirst") ?? _fpGlyph;
		GlyphPrevious = _tokenInfo.GetPropertyValue("GlyphNamePrevious") ?? _ppGlyph;
		GlyphNext = _tokenInfo.GetPropertyValue("GlyphNameNext") ?? _npGlyph;
		GlyphLast = _tokenInfo.GetPropertyValue("GlyphNameLast") ?? _lpGlyph;
		GlyphType = _tokenInfo.GetPropertyValue("GlyphType") ?? _glyphType;
		if (_tokenInfo.HasProperty("BeforeAfterCount"))
		{
		  string bac = _tokenInfo.GetPropertyValue("BeforeAfterCount");
		  // int.Parse throws a FormatException for a non-numeric value. A value of 3 gives a
		  // window of 7 numbered links.
		  if (bac != null) BeforeAfterCount = int.Parse(bac);
		}
	  }
	}
	public int BeforeAfterCount
	{
	  get
	  {
		// With the default of 5 links, this returns 2: two pages on each side of the current one.
		return (_pagerNumCount - 1) / 2;
	  }
	  set
	  {
		_pagerNumCount = value * 2 + 1;
	  }
	}

	public int CurrentPage
	{
	  get
	  {
		return _currentPage;
	  }
	  set
	  {
		_currentPage = value;
	  }
	}

	public int PageCount
	{
	  get
	  {
		return _pageCount;
	  }
	  set
	  {
		_pageCount = value;
	  }
	}

	public string TextFirst
	{
	  get
	  {
		// Text and glyph settings pass through checkValue, while the image properties are returned
		// as stored.
		return checkValue(_fpText);
	  }
	  set
	  {
		_fpText = value;
	  }
	}
	public string TextPrevious
	{
	  get
	  {
		return checkValue(_ppText);
	  }
	  set
	  {
		_ppText = value;
	  }
	}
	public string TextNext
	{
	  get
	  {
		return checkValue(_npText);
	  }
	  set
	  {
		_npText = value;
	  }
	}
	public string TextLast
	{
	  get
	  {
		return checkValue(_lpText);
	  }
	  set
	  {
		_lpText = value;
	  }
	}

	public string ImageFirst
	{
	  get
	  {
		return _fpImage;
	  }
	  set
	  {
		_fpImage = value;
	  }
	}
	public string ImagePrevious
	{
	  get
	  {
		return _ppImage;
	  }
	  set
	  {
		_ppImage = value;
	  }
	}
	public string ImageNext
	{
	  get
	  {
		return _npImage;
	  }
	  set
	  {
		_npImage = value;
	  }
	}
	public string ImageLast
	{
	  get
	  {
		return _lpImage;
	  }
	  set
	  {
		_lpImage = value;
	  }
	}
	public string GlyphFirst
	{
	  get
	  {
		return checkValue(_fpGlyph);
	  }
	  set
	  {
		_fpGlyph = value;
	  }
	}
	public string GlyphPrevious
	{
	  get
	  {
		return checkValue(_ppGlyph);
	  }
	  set
	  {
		_ppGlyph = value;
	  }
	}
	public string GlyphNext
	{
	  get
	  {
		return checkValue(_npGlyph);
	  }
	  set
	  {
		_npGlyph = value;
	  }
	}
	public string GlyphLast
	{
	  get
	  {
		return checkValue(_lpGlyph);
	  }
	  set
	  {
		_lpGlyph = value;
	  }
	}
	public string GlyphType
	{
	  get
	  {
		return checkValue(_glyphType);
	  }
	  set
	  {
		_glyphType = value;
	  }
	}

	/// <summary>
	/// A value whose trimmed form starts with '[' is parsed as a template. The token parses it when
	/// one is set; otherwise a TextTemplateController, created once and reused, does. Other values,
	/// including null and empty ones, are returned unchanged.
	/// </summary>
	private string checkValue(string value)
	{
	  if (string.IsNullOrEmpty(value) || !value.Trim().StartsWith("["))
		return value;
	  else if (_tokenInfo != null) return TemplateHelper.GetControlTexts(_tokenInfo.ParseTemplate(value), true);
	  else
	  {
		if (_ttc == null) _ttc = new TextTemplateController();
		return TemplateHelper.GetControlTexts(_ttc.ParseTemplate(value, null, null, null), true);
	  }
	}

	#endregion

	protected override void OnPreRender(EventArgs e)
	{
	  bool isAjax = PortalController.Settings.AjaxEnabled;
	  int page = CurrentPage,
		pageCount = PageCount;
	  string href,
		hrefAppendNext,
		currentURL;
	  if (page == -1)
	  {
		TELVINIA.Web.Controls.IPagingEnabledDataList datable = null;
		Control p;
		// Takes the paging data from the first ancestor that implements IPagingEnabledDataList. If
		// there is none, page stays -1.
		for (p = this.Parent; p != null; p = p.Parent)
		{
		  datable = p as TELVINIA.Web.Controls.IPagingEnabledDataList;
		  if (datable != null) break;
		}
		if (datable != null)
		{
		  page = datable.CurrentPage;
		  pageCount = datable.PageCount;
		}
	  }
	  currentURL = this.Context.Items["UrlRewrite:OriginalUrl"] as string;
	  // For AJAX requests the original URL names AjaxData.aspx. It is rewritten to the goods list
	  // or ticket list function URL, and the query is rebuilt from the current request without the
	  // AJAX-only parameters.
	  if (PortalController.WebPage.IsAjaxRequest())
	  {
		if (PortalController.Functions.GetCurrentFunctionModule() == FunctionModule.QIShop)
		  currentURL = currentURL.Replace("AjaxData.aspx", PortalController.Functions.GetFunctionUrl("GoodsList").Replace("~/", ""));
		else if (PortalController.Functions.GetCurrentFunctionModule() == FunctionModule.QIHelpDesk)
		  currentURL = currentURL.Replace("AjaxData.aspx", PortalController.Functions.GetFunctionUrl("TicketList").Replace("~/", ""));
		int queryStart = currentURL.IndexOf('?');
		if (queryStart > -1)
		{
		  HttpRequest request = TELVINIA.Utils.Web.HttpCallContext.Current.Request;
		  currentURL = currentURL.Substring(0, queryStart) + "?" + string.Join("&", TELVINIA.Web.Utils.GetQueryStringItemsWithRemove(request.QueryString, PortalController.WebPage.AjaxQueryStringProperties).ToArray());
		}
	  }
	  // With zero pages the whole pager is hidden.
	  if (pageCount == 0)
	  {
		this.Visible = false;
	  }
	  else
	  {
		if (string.IsNullOrEmpty(currentURL))
		{
		  // Without a rewritten URL, Page is dropped from the request query. "page" is then
		  // appended as the last item, so formatting with "={n}" yields "...&page=n".
		  List<string> queryStrings = TELVINIA.Web.Utils.GetQueryStringItemsWithRemove(Request.QueryString, new string[] { "Page" });
		  if (queryStrings.Count == 0) href = Request.CurrentExecutionFilePath;
		  else href = Request.CurrentExecutionFilePath + "?" + string.Join("&", queryStrings.ToArray());
		  queryStrings.Add("page");
		  hrefAppendNext = Request.CurrentExecutionFilePath + "?" + string.Join("&", queryStrings.ToArray());
		}
		else
		{
		  int pageStart = currentURL.IndexOf("/page/", StringComparison.InvariantCultureIgnoreCase);
		  Uri currentUrl;
		  if (pageStart > -1)
		  {
			int end_page = currentURL.IndexOf("/", pageStart + 6);
			currentURL = currentURL.Remove(pageStart, end_page - pageStart);
		  }
		  currentUrl = new Uri(currentURL);
		  href = currentUrl.LocalPath;
		  if (!string.IsNullOrEmpty(currentUrl.Query))
		  {
			List<string> queryStrings = new List<string>(currentUrl.Query.Substring(1).Split(new char[] { '&' }));
			for (int i = queryStrings.Count - 1; i >= 0; i--)
			{
			  string qs = queryStrings[i];
			  // Any query item that begins with "page", ignoring case, is removed so that each
			  // link can set its own page.
			  if (qs.StartsWith("page", StringComparison.InvariantCultureIgnoreCase))
				queryStrings.RemoveAt(i);
			}
			if (queryStrings.Count > 0) href = currentUrl.LocalPath + "?" + string.Join("&", queryStrings.ToArray());
			queryStrings.Add("page");
			hrefAppendNext = currentUrl.LocalPath + "?" + string.Join("&", queryStrings.ToArray());
		  }
		  else
		  {
			// With no query, the page parameter starts the query, as in "/list?page=2".
			hrefAppendNext = currentUrl.LocalPath + "?page";
		  }
		}
		checkImage(fp, TextFirst, ImageFirst, GlyphFirst);
		checkImage(pp, TextPrevious, ImagePrevious, GlyphPrevious);
		checkImage(np, TextNext, ImageNext, GlyphNext);
		checkImage(lp, TextLast, ImageLast, GlyphLast);
		fp.CssClass += " pgNav-first";
		pp.CssClass += " pgNav-prev";
		np.CssClass += " pgNav-next";
		lp.CssClass += " pgNav-last";
		np.ToolTip = (page + 1).ToString();
		lp.ToolTip = pageCount.ToString();
		// The first-page link always uses href, the URL without a page parameter.
		fp.NavigateUrl = href;
		if (isAjax)
		{
		  fp.Attributes["onclick"] = "QIShop.getGoodsListItems(1); QIPortalAPI.cancelEvent(event); return false;";
		}
		if (page > 1)
		{
		  // Going back to page 1 also uses href rather than "page=1".
		  pp.NavigateUrl = page == 2 ? href : string.Format("{0}={1}", hrefAppendNext, page - 1);
		  if (isAjax)
		  {
			pp.Attributes["onclick"] = string.Format("QIShop.getGoodsListItems({0}); QIPortalAPI.cancelEvent(event); return false;", page - 1);
		  }
		}
		// The next link gets a URL only when a later page exists.
		if (page < pageCount)
		{
		  np.NavigateUrl = string.Format("{0}={1}", hrefAppendNext, page + 1);
		  if (isAjax)
		  {
			np.Attributes["onclick"] = string.Format("QIShop.getGoodsListItems({0}); QIPortalAPI.cancelEvent(event); return false;", page + 1);
		  }
		}
		lp.NavigateUrl = string.Format("{0}={1}", hrefAppendNext, pageCount);
		if (isAjax)
		{
		  lp.Attributes["onclick"] = string.Format("QIShop.getGoodsListItems({0}); QIPortalAPI.cancelEvent(event); return false;", pageCount);
		}
		// Window examples with 5 links. For page 10 of 12, i1 walks down to 8; 8+5 exceeds 12, so
		// it is set to 12-5+1 = 8, giving pages 8 to 12. For page 2 of 20, i1 stops at 1, giving
		// pages 1 to 5. For page 2 of 3, i1 becomes -1, is raised to 1, and the loop stops after
		// page 3.
		int pagerNumCountBefore = (_pagerNumCount - 1) / 2;
		int i1 = page;
		while (i1 > 1 && i1 > page - pagerNumCountBefore) i1--;
		if (i1 + _pagerNumCount > pageCount)
		  i1 = pageCount - _pagerNumCount + 1;
		if (i1 < 1) i1 = 1;
		for (int i2 = i1; i2 < i1 + _pagerNumCount; i2++)
		{
		  if (i2 > pageCount) break;
		  HyperLink l = new HyperLink();
		  l.NavigateUrl = i2 == 1 ? href : string.Format("{0}={1}", hrefAppendNext, i2);
		  if (isAjax)
		  {
			l.Attributes["onclick"] = string.Format("QIShop.getGoodsListItems({0}); QIPortalAPI.cancelEvent(event); return false;", i2);
		  }
		  l.CssClass = "pgNav-item";
		  if (i2 == page) l.CssClass += " pgNav-currPage CurrentPage";
		  l.Text = i2.ToString();
		  pager.Controls.Add(l);
		}
		// The previous block is hidden on the first page and the next block on the last.
		if (page <= 1) prev.Visible = false;
		if (page == pageCount) next.Visible = false;
		if (PortalController.Settings.AjaxEnabled)
		{
		  // With AJAX enabled in settings, the pager output is wrapped in a
		  // qishop-NavPageSelectionModuleContent div.
		  this.Controls.AddAt(0, new LiteralControl("<div class=\"qishop-NavPageSelectionModuleContent\">"));
		  this.Controls.Add(new LiteralControl("</div>"));
		}
		base.OnPreRender(e);
	  }
	}

	/// <summary>
	/// An image takes precedence over a glyph, and a glyph over text. An image gets the text as its
	/// alt. A glyph adds its name as a CSS class only when GlyphHelper.ReadGlyphConfiguration
	/// accepts GlyphType. The link text is cleared for both images and glyphs.
	/// </summary>
	private void checkImage(HyperLink link, string text, string image, string glyph)
	{
	  if (!String.IsNullOrEmpty(image))
	  {
		System.Web.UI.HtmlControls.HtmlImage img = new System.Web.UI.HtmlControls.HtmlImage();
		img.Alt = text;
		img.Src = PortalUtils.GetImageUrl(image);
		link.Text = "";
		link.Controls.Add(img);
	  }
	  else if (!String.IsNullOrEmpty(glyph))
	  {
		string glyphName = "";
		if (FENDANIA.Portal.src.GlyphHelper.ReadGlyphConfiguration(GlyphType))
		{
		  glyphName = glyph;
		}
		link.CssClass += ' ' + glyphName;
		link.Text = "";
	  }
	  else
		link.Text = text;
	}
	#region Ajax Rendering
	protected bool isAjax
	{
	  get;
	  private set;
	}

	/// <summary>
	/// Runs the control's init, load and pre-render steps directly, outside the normal page
	/// lifecycle.
	/// </summary>
	public void PrepareForAjaxRender()
	{
	  isAjax = true;
	  prepareForRender();
	}

	protected virtual void prepareForRender()
	{
	  OnInit(new EventArgs());
	  this.OnLoad(new EventArgs());
	  OnPreRender(new EventArgs());
	}
	#endregion
  }
}
