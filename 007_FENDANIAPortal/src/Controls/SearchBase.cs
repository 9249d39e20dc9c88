/*
 * Base for the portal's search user controls. It wires the search button, the keyword box and an
 * optional attribute selection, while each subclass supplies doSearch_Click and may override
 * EntityPrefix to limit the search to one entity type. The constructor fixes permissions and the
 * search mode before any page event. SetToken has to run before OnLoad, because OnLoad reads
 * tokenInfo to choose the button style, the placeholder and whether to build the selection; with
 * no token, all three keep their defaults. The built checkbox lists are kept in protected fields
 * for subclasses to read when the search runs.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using TELVINIA.Utils;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.src;

namespace FENDANIA.Portal.Controls
{
  /// <summary>
  /// Společný základní prvek pro jednotlivé search controly 
  /// </summary>
  public abstract class SearchBase : UserControl, ITokenAware
  {
    /// <summary>
    /// Set by createAttrSelection for an entity-restricted search; null when no selection is built.
    /// </summary>
    protected CheckBoxList attrItems;
    /// <summary>
    /// These group lists serve the unrestricted search; each stays null when its group is not
    /// shown, either because its module is off or because it has no attributes.
    /// </summary>
    protected CheckBoxList goodsAttrItems;
    protected CheckBoxList ticketAttrItems;
    protected CheckBoxList postAttrItems;
    protected CheckBoxList functionsAttrItems;

    /// <summary>
    /// Supplied through SetToken; while null, the default button is used and no attribute selection
    /// is built.
    /// </summary>
    protected TokenInfo tokenInfo;
    protected TextBox edt_keywords;
    protected Button doSearch;
    protected Panel attrSelection;
    protected ImageButton imgBtn;
    /// <summary>
    /// The control that submits the search for the chosen button style; null when there is no token
    /// or ButtonType is unrecognised, and then no Enter-key handler is attached.
    /// </summary>
    protected IButtonControl sumbitControl;

    /// <summary>
    /// The site default, possibly replaced by the user's stored choice; the mode checkbox treats 1
    /// as the combined-list mode.
    /// </summary>
    protected int searchMode;

    protected bool allowShop;
    protected bool allowHelpDesk;
    protected bool allowPublish;
    protected bool allowChangeSearchMode;

    /// <summary>
    /// While still false at PreRender, the FullText query value is copied into the keyword box.
    /// </summary>
    protected bool isSubmited = false;

    public SearchBase()
    {
      // Permissions and configuration are read per instance before any page event, so they stay
      // fixed for the whole request.
      allowShop = PortalController.Security.CheckAllowedFunction("Shop.Core");
      allowHelpDesk = PortalController.Security.CheckAllowedFunction("HelpDesk.Core");
      allowPublish = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("AllowPublishPosts"));
      allowChangeSearchMode = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("AllowChangeSearchMode"));
      // The fallback "0" applies when the SearchMode key is absent.
      searchMode = int.Parse(PortalController.Configuration.GetConfigurationValue(null, "SearchMode", "0"));
      // Custom setting by user
      if (allowChangeSearchMode) {
        FENDANIA.Portal.IPortalPersistence service = PortalController.GetService<FENDANIA.Portal.IPortalPersistence>();
        // Without a persistence service uSearchMode is null and the site default stays; only a
        // non-empty stored value replaces it.
        string uSearchMode = service?.Get("UserSearchMode", null, PortalController.User.CurrentUserId);
        if (!string.IsNullOrEmpty(uSearchMode))
          searchMode = int.Parse(uSearchMode);
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      doSearch.Text = PortalController.Globalization.GetText("Text.Search", doSearch.Text);
      // With UseSubmitBehavior off, the button posts back through script instead of acting as a
      // form submit button.
      doSearch.UseSubmitBehavior = false;
      // The image, link and glyph buttons created later attach their own handlers to the same
      // abstract doSearch_Click.
      doSearch.Click += new EventHandler(doSearch_Click);

      // Order matters: checkButtonType must set sumbitControl before the Enter-key handler below
      // reads it.
      createAttrSelection();
      checkButtonType();
      checkOtherTokenParams();

      this.Autocomplete(edt_keywords);

      base.OnLoad(e);

      // For ButtonType "none" the hidden doSearch still receives Enter-key submissions.
      if (sumbitControl != null)
        setEnterKeyHandler(edt_keywords, sumbitControl as Control);
    }

    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);

      // Neposláno vyhledávání, ale v querystringu FullText je text pro vyhledávání
      // předáme ho do editačního pole - tak budou moci návštěvník modifikovat parametry
      if (!this.isSubmited)
      {
        string fullText = Request["FullText"];
        // Example: a request with FullText=abc shows "abc" in the box so the visitor can refine
        // it; empty or whitespace-only values are ignored.
        if (fullText != null && !"".Equals(fullText.Trim()))
        {
          if (edt_keywords.Text != fullText)
            edt_keywords.Text = fullText;
        }
      }
    }

    protected abstract void doSearch_Click(object sender, EventArgs e);

    /// <summary>
    /// Jmenný prostor atributů I/CII z globalizačních textů (tzn. bez koncové tečky),
    /// <c>null</c> pro rozsáhlé hledání (při explicitním omezení hledání na entity FAQ, Forum, ...)
    /// </summary>
    protected virtual string EntityPrefix
    {
      get
      {
        // Null means an unrestricted search across all attribute groups.
        return null;
      }
    }

    private void checkButtonType()
    {
      if (tokenInfo == null)
        return;

      string type = tokenInfo.GetPropertyValue("ButtonType");
      // A missing ButtonType counts as "button"; values are lower-cased, so "Image" matches
      // "image", and an unrecognised type leaves doSearch unchanged with no submit control.
      if (string.IsNullOrEmpty(type)) 
        type = "button";
      else
        type = type.ToLowerInvariant();

      Control btn = null;

      switch (type)
      {
        case "none": // nic - použije se výchozí button, ale nebude viditelný
          // The text is appended to any existing inline style, so the button stays in the page but
          // is not displayed.
          doSearch.Attributes["style"] += ";display:none;";
          sumbitControl = doSearch;
          break;

        case "button":
          if (tokenInfo.HasProperty("ButtonText"))
            doSearch.Text = tokenInfo.GetPropertyValue("ButtonText", true);
          btn = doSearch;
          sumbitControl = doSearch;
          break;

        case "image":
          doSearch.Visible = false;
          imgBtn = new ImageButton();
          imgBtn.ID = "doSearchImg";
          imgBtn.CausesValidation = doSearch.CausesValidation;
          // The image button raises the same doSearch_Click and copies CausesValidation, so
          // validation behaves as it did for the original button.
          imgBtn.Click += new ImageClickEventHandler(doSearch_Click);

          string imgUrl = tokenInfo.GetPropertyValue("ButtonImage");
          imgBtn.ImageUrl = PortalUtils.GetImageUrl(imgUrl);

          // Inserted at doSearch's index in its parent, so the new button takes the hidden one's
          // place in the layout; doSearch must have a parent here.
          int at = doSearch.Parent.Controls.IndexOf(doSearch);
          doSearch.Parent.Controls.AddAt(at, imgBtn);

          btn = imgBtn;
          sumbitControl = imgBtn;
          break;

        case "link":
          doSearch.Visible = false;
          LinkButton linkBtn = new LinkButton();
          linkBtn.ID = "doSearchLink";
          linkBtn.CausesValidation = doSearch.CausesValidation;
          linkBtn.Click += new EventHandler(doSearch_Click);

          if (tokenInfo.HasProperty("ButtonText"))
            linkBtn.Text = tokenInfo.GetPropertyValue("ButtonText", true);
          else
            linkBtn.Text = doSearch.Text;
          linkBtn.Attributes.Add("data-searchid", "doSearchLink");

          int linkAt = doSearch.Parent.Controls.IndexOf(doSearch);
          doSearch.Parent.Controls.AddAt(linkAt, linkBtn);

          btn = linkBtn;
          sumbitControl = linkBtn;
          break;

        case "glyph":
          doSearch.Visible = false;
          LinkButton linkBtn2 = new LinkButton();
          string classPostfix = GlyphHelper.CreateGlyphClassString(tokenInfo);
          if (classPostfix != null)
          {
            // Without a glyph class string the link keeps only its default CssClass.
            linkBtn2.CssClass += " " + classPostfix;
          }
          linkBtn2.ID = "doSearchLink";
          linkBtn2.CausesValidation = doSearch.CausesValidation;
          linkBtn2.Click += new EventHandler(doSearch_Click);

          // Unless ButtonText is given, the glyph link has empty text.
          if (tokenInfo.HasProperty("ButtonText"))
            linkBtn2.Text = tokenInfo.GetPropertyValue("ButtonText", true);
          else
            linkBtn2.Text = "";

          int linkAt2 = doSearch.Parent.Controls.IndexOf(doSearch);
          doSearch.Parent.Controls.AddAt(linkAt2, linkBtn2);

          btn = linkBtn2;
          sumbitControl = linkBtn2;
          break;
      }

      // For "none" btn stays null, so Title, Hint and Style from the token are not applied to the
      // hidden button.
      if (btn != null)
      {
        CommonTemplateTokenHandlers.SetControlAttribute(btn, tokenInfo, "Title");
        CommonTemplateTokenHandlers.SetControlAttribute(btn, tokenInfo, "Hint");
        CommonTemplateTokenHandlers.SetControlAttribute(btn, tokenInfo, "Style");
      }
    }

    private void checkOtherTokenParams()
    {
      if (tokenInfo == null)
        return;

      if (edt_keywords != null && tokenInfo.HasProperty("EmptyValueText"))
      {
        // The token text becomes the HTML placeholder attribute of the keyword box.
        edt_keywords.Attributes["placeholder"] = tokenInfo.GetPropertyValue("EmptyValueText", true);
      }
    }

    // zajistí odeslání hledání klávesou Enter
    private void setEnterKeyHandler(TextBox tb, Control buttonToClick)
    {
      // The script uses the button's ClientID and calls the client function only if it exists, so
      // nothing happens when that portal script is absent.
      tb.Attributes.Add("onkeypress", string.Format("if (QIPortalAPI.onEnterKey) return QIPortalAPI.onEnterKey(event, '{0}');", buttonToClick.ClientID));
    }
    // nastaví událost pro textbox
    private void Autocomplete(TextBox tb)
    {
      // As with the Enter handler, the autocomplete timer runs only if the client object provides
      // it.
      tb.Attributes.Add("oninput", "if (QIPortalAPI.autocomplete) return QIPortalAPI.autocomplete.setTimer(this);");
    }

		public virtual void SetToken(TokenInfo tokenInfo)
		{
			this.tokenInfo = tokenInfo;
		}

    protected virtual IList<string> getFullTextAttributes(bool includePrefix = false)
    {
      // This overload uses EntityPrefix, so a subclass that overrides the prefix gets its own
      // attribute list.
      return getFullTextAttributes(EntityPrefix, includePrefix);
    }

    protected virtual IList<string> getFullTextAttributes(string entityPrefix, bool includePrefix = false)
    {
      return PortalController.Search.GetFullTextAttributes(entityPrefix, includePrefix);
    }

    protected virtual string getAttributeText(string attributeName)
    {
      // Names containing a dot are used as full text keys; bare names are qualified, e.g. "Name"
      // with prefix "FAQ" becomes "FAQ.Name", and a null prefix gives ".Name"; the name itself is
      // always the fallback text.
      if (attributeName.IndexOf('.') > -1)
        return PortalController.Globalization.GetText(attributeName, attributeName);
      else
        return PortalController.Globalization.GetText(string.Format("{0}.{1}", EntityPrefix, attributeName), attributeName);
    }

    protected virtual void createAttrSelection()
    {
      // A selection is built only when there is a panel and the token's attrSelection property
      // converts to true.
      if (attrSelection == null || tokenInfo == null || !tokenInfo.HasProperty("attrSelection") || !Tools.StringToBool(tokenInfo.GetPropertyValue("attrSelection")))
        return;

      // Custom pro uživatele
      string value = Request["FullTextAttrs"];

      // Custom atributy uložené v session
      if (string.IsNullOrEmpty(value))
        value = PortalController.GetTicket().Items["System.FullTextAttrs"] as string;

      // Custom nastavení uživatele
      if (string.IsNullOrEmpty(value))
      {
        FENDANIA.Portal.IPortalPersistence service = PortalController.GetService<FENDANIA.Portal.IPortalPersistence>();
        // Last fallback, after the request's FullTextAttrs and the ticket's System.FullTextAttrs,
        // is the user's stored preference; without a persistence service value stays empty.
        value = service?.Get("SearchFullTextAttrs", null, PortalController.User.CurrentUserId);
      }

      if (string.IsNullOrEmpty(EntityPrefix))
      {
        // Unrestricted search: attributes are split into groups by name prefix, and the selected
        // set is computed once from value and shared by all groups.
        IList<string> attrs = getFullTextAttributes(true);
        IList<string> selectedAttrs = PortalController.Search.GetFullTextAttributesByFlags(attrs, value);

        // Where is lazy, so Any() and createAttrSelection each walk attrs again.
        IEnumerable<string> goodsAttrs = attrs.Where(x => x.StartsWith("Goods.") || x.StartsWith("GoodsAttachment.") || x.StartsWith("GoodsGroup."));
        if (allowShop && goodsAttrs.Any())
        {
          attrSelection.Controls.Add(new LiteralControl("<div class=\"GoodsFullTextAttributeSelection\">"));
          // The heading comes from the token's GoodsText if it returns non-null, else from the
          // global text.
          attrSelection.Controls.Add(new LiteralControl(string.Format("<div class=\"GoodsFullTextName\">{0}</div>", tokenInfo?.GetPropertyValue("GoodsText", true) ?? PortalController.Globalization.GetText("Text.Goods"))));
          attrSelection.Controls.Add(new LiteralControl("<div class=\"GoodsFullTextAttributes\">"));
          goodsAttrItems = createAttrSelection(null, goodsAttrs, selectedAttrs);
          attrSelection.Controls.Add(new LiteralControl("</div></div>"));
        }

        IEnumerable<string> ticketAttrs = attrs.Where(x => x.StartsWith("Ticket.") || x.StartsWith("TicketDesc.") || x.StartsWith("TicketAttachment."));
        if (allowHelpDesk && ticketAttrs.Any())
        {
          attrSelection.Controls.Add(new LiteralControl("<div class=\"TicketFullTextAttributeSelection\">"));
          attrSelection.Controls.Add(new LiteralControl(string.Format("<div class=\"TicketFullTextName\">{0}</div>", tokenInfo?.GetPropertyValue("TicketText", true) ?? PortalController.Globalization.GetText("Text.Tickets"))));
          attrSelection.Controls.Add(new LiteralControl("<div class=\"TicketFullTextAttributes\">"));
          ticketAttrItems = createAttrSelection(null, ticketAttrs, selectedAttrs);
          attrSelection.Controls.Add(new LiteralControl("</div></div>"));
        }

        IEnumerable<string> postAttrs = attrs.Where(x => x.StartsWith("Post.") || x.StartsWith("PostAttachment.") || x.StartsWith("PostGroup."));
        if (allowPublish && postAttrs.Any())
        {
          attrSelection.Controls.Add(new LiteralControl("<div class=\"PostFullTextAttributeSelection\">"));
          attrSelection.Controls.Add(new LiteralControl(string.Format("<div class=\"PostFullTextName\">{0}</div>", tokenInfo?.GetPropertyValue("PostText", true) ?? PortalController.Globalization.GetText("Text.Posts"))));
          attrSelection.Controls.Add(new LiteralControl("<div class=\"PostFullTextAttributes\">"));
          postAttrItems = createAttrSelection(null, postAttrs, selectedAttrs);
          attrSelection.Controls.Add(new LiteralControl("</div></div>"));
        }

        IEnumerable<string> functionsAttr = attrs.Where(x => x.StartsWith("Function."));
        // The pages group has no permission flag; it appears only if at least one function has
        // FunctionType 3 and ProgramType 2, and all functions are loaded each time the selection
        // is built.
        QIFunctionSQLFactory functionsFactory = new QIFunctionSQLFactory(PortalController.Settings.ConnectionString).GetInstance() as QIFunctionSQLFactory;
        var pagesCount = functionsFactory.GetAllEntities().Where(f => f.FunctionType == 3 && f.ProgramType == 2).Count();
        if (functionsAttr.Any() && pagesCount > 0)
        {
          attrSelection.Controls.Add(new LiteralControl("<div class=\"FunctionFullTextAttributeSelection\">"));
          attrSelection.Controls.Add(new LiteralControl(string.Format("<div class=\"FunctionFullTextName\">{0}</div>", tokenInfo?.GetPropertyValue("FunctionText", true) ?? PortalController.Globalization.GetText("Text.Others"))));
          attrSelection.Controls.Add(new LiteralControl("<div class=\"FunctionFullTextAttributes\">"));
          functionsAttrItems = createAttrSelection(null, functionsAttr, selectedAttrs);
          attrSelection.Controls.Add(new LiteralControl("</div></div>"));
        }
      }
      else
      {
        // Restricted search: one list limited to the EntityPrefix attributes.
        IList<string> attrs = getFullTextAttributes(EntityPrefix, true);
        IList<string> selectedAttrs = PortalController.Search.GetFullTextAttributesByFlags(attrs, value);

        // Example: "Goods" gives "Text.Goods", while "FAQ" is pluralised to "Text.FAQs"; the
        // heading falls back from the token's Text to this global text, then to a fixed default.
        string textNamespace = "Text." + ("Goods".Equals(EntityPrefix) ? "Goods" : EntityPrefix + "s");

        attrSelection.Controls.Add(new LiteralControl("<div class=\"FullTextAttributeSelection\">"));
        attrSelection.Controls.Add(new LiteralControl(string.Format("<div class=\"FullTextName\">{0}</div>", tokenInfo?.GetPropertyValue("Text", true) ?? PortalController.Globalization.GetText(textNamespace) ?? "Atributy")));
        attrSelection.Controls.Add(new LiteralControl("<div class=\"FullTextAttributes\">"));
        attrItems = createAttrSelection(null, attrs, selectedAttrs);
        attrSelection.Controls.Add(new LiteralControl("</div></div>"));
      }

      // The mode checkbox is added for both restricted and unrestricted searches, after the
      // attribute lists.
      if (allowChangeSearchMode)
      {
        CheckBox chb = new CheckBox();
        chb.Text = PortalController.Globalization.GetText("Text.SearchAllModules", "Zobrazit výsledky hledání v kombinovaném seznamu");
        chb.AutoPostBack = true;
        chb.Checked = searchMode == 1;
        // A change saves "1" or "0" as UserSearchMode for the current user and redirects, so the
        // constructor reads the new mode on the next request.
        chb.CheckedChanged += (a, b) =>
        {
          FENDANIA.Portal.IPortalPersistence service = PortalController.GetService<FENDANIA.Portal.IPortalPersistence>();
          service?.Set("UserSearchMode", null, PortalController.User.CurrentUserId, chb.Checked ? "1" : "0");
          PortalController.Navigation.RedirectRaw();
        };

        attrSelection.Controls.Add(new LiteralControl("<div class=\"SearchModeSelection\">"));
        attrSelection.Controls.Add(new LiteralControl(string.Format("<div class=\"SearchModeSelectionLabel\">{0}</div>", PortalController.Globalization.GetText("Text.Settings", "Nastavení"))));
        attrSelection.Controls.Add(chb);
        attrSelection.Controls.Add(new LiteralControl("</div>"));
      }
    }

    protected virtual CheckBoxList createAttrSelection(string entityPrefix, IEnumerable<string> attrs, IList<string> selectedAttrs)
    {
      // Repeats the caller's guard, so subclasses can call this overload directly and get null
      // when the selection is off.
      if (attrSelection == null || tokenInfo == null || !tokenInfo.HasProperty("attrSelection") || !Tools.StringToBool(tokenInfo.GetPropertyValue("attrSelection")))
        return null;

      // With attrs null, the list is fetched for the given prefix.
      if (attrs == null)
        attrs = getFullTextAttributes(entityPrefix, true);

      CheckBoxList chblAttrs = new CheckBoxList();

      string direction = tokenInfo.GetPropertyValue("Direction");
      // "horizontal" in any letter case lays the items in a row; any other value, including none,
      // stacks them vertically.
      bool horizontal = "horizontal".Equals(direction, StringComparison.InvariantCultureIgnoreCase);
      chblAttrs.RepeatDirection = horizontal ? RepeatDirection.Horizontal : RepeatDirection.Vertical;

      bool functions = false;
      foreach(string attrName in attrs)
      {
        // One name containing "Function" anywhere turns the whole list into a single Pages item
        // instead of one item per attribute.
        if(attrName.Contains("Function"))
        {
          functions = true;
          break;
        }
      }

      if(functions)
      {
        string pages = PortalController.Globalization.GetText("Text.Pages") ?? "Stránky";
        var pagesItem = new ListItem(pages);
        var pagesItemSelected = false;
        if (selectedAttrs != null)
        {
          foreach (string attrName in selectedAttrs)
          {
            if (attrName.Contains("Function"))
            {
              pagesItemSelected = true;
              break;
            }
          }
        }
        // A null selection checks everything; otherwise Pages is checked if any selected name
        // contains "Function".
        pagesItem.Selected = selectedAttrs == null || pagesItemSelected;
        chblAttrs.Items.Add(pagesItem);

      }
      else
      {
        foreach (string attrName in attrs)
        {
          string attrText = getAttributeText(attrName);

          ListItem li = new ListItem(attrText);
          // Items built from text alone carry that text as their value, so the attribute name
          // itself is not stored in the item; matching against selectedAttrs is exact.
          li.Selected = selectedAttrs == null || selectedAttrs.IndexOf(attrName) > -1;

          chblAttrs.Items.Add(li);
        }
      }

      // The list is appended after the wrapper markup the caller already added, which is why
      // callers write their closing divs after this call.
      attrSelection.Controls.Add(chblAttrs);
      attrSelection.Visible = true;

      return chblAttrs;
    }
  }
}
