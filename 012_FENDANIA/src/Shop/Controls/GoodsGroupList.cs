/*
 * Renders a header, one item per child group and a footer for a goods group. The group comes from
 * the token's GroupIC and GroupU properties when given, otherwise from the selected group.
 * Children show only when DisplaySubgroups, inherited from the nearest ancestor that sets it, is
 * true.
 */
using System;
using System.Web.UI;

using FENDANIA.Portal.Controls;
using FENDANIA.Portal;

namespace FENDANIA.Shop.Controls
{
  /// <summary>
  /// Displays the child goods groups of the selected (or token given) goods group.
  /// </summary>
  public class GoodsGroupList : QIUserControl, ITokenAware
  {
    public GoodsGroupList()
    { }

    #region event handlers
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      string fpath = getModulePath();
      TemplateHelper hth = null, bth = null, fth = null;

      hth = new TemplateHelper(Page, fpath, "GoodsGroupListHeader.htm", unknownToken);
      bth = new TemplateHelper(Page, fpath, "GoodsGroupListItem.htm", unknownToken);
      fth = new TemplateHelper(Page, fpath, "GoodsGroupListFooter.htm", unknownToken);

      IQIGoodsGroup pg = null;

      if (_tokenInfo != null)
      {
        // GroupU is parsed only when GroupIC is non-empty, so a token giving GroupIC must also
        // give a numeric GroupU.
        string s1 = _tokenInfo.GetPropertyValue("GroupIC", true);
        string s2 = _tokenInfo.GetPropertyValue("GroupU", true);
        if (!string.IsNullOrEmpty(s1))
        {
          pg = ShopController.GoodsGroups.Controller.GetGroup(long.Parse(s1), int.Parse(s2));
        }
      }

      // Without a group from the token, the currently selected goods group is used; with neither,
      // nothing renders.
      if (pg == null)
        pg = ShopController.GoodsGroups.GetGroup(ShopController.GoodsGroups.GetSelectedGoodsGroup());
      if (pg == null) return;

      bool displaySubgroups = pg.DisplaySubgroups;

      // Deduce DisplaySubgroups entity property (based on ParentGoodsGroup if is empty)
      if (pg.IsPropertyEmpty("DisplaySubgroups"))
      {
        IQIGoodsGroup cgr = pg;
        bool b = false;
        // Walks up the parent chain to the first group that sets DisplaySubgroups. For example, an
        // empty child with a parent set to true gives true, and reaching the root with every level
        // empty gives false.
        while (true)
        {
          b = cgr.DisplaySubgroups;
          if (!cgr.IsPropertyEmpty("DisplaySubgroups"))
            break;
          cgr = ShopController.GoodsGroups.Controller.GetParentGroup(cgr);
          if (cgr == null)
          {
            b = false;
            break;
          }
        }
        displaySubgroups = b;
      }
      if (!displaySubgroups) return;

      IQIGoodsGroup[] items = ShopController.GoodsGroups.Controller.GetChildGroups(pg, false, -1);
      if (items == null || items.Length == 0) return;

      // All three templates see the parent as ParentGoodsGroup; the item template also gets each
      // child as GoodsGroup.
      hth.AddEntity("ParentGoodsGroup", pg);
      bth.AddEntity("ParentGoodsGroup", pg);
      fth.AddEntity("ParentGoodsGroup", pg);

      // Items collect in one container, so the header, items and footer are added in page order
      // even though the header and footer are processed after the loop.
      Control div = new Control();

      foreach (IQIGoodsGroup igg in items)
      {
        bth.AddEntity("GoodsGroup", igg);
        Control bc = bth.Process();
        if (bc != null) div.Controls.Add(bc);
      }

      Control hc = hth.Process();
      Control fc = fth.Process();

      if (hc != null) Controls.Add(hc);
      if (div.Controls.Count > 0) Controls.Add(div);
      if (fc != null) Controls.Add(fc);
    }
    #endregion event handlers

    #region private members
    Control unknownToken(TokenInfo tokenInfo)
    {
      Control ret = null;
      string name = tokenInfo.TokenName.ToLowerInvariant();
      // Attachment tokens ignore their properties and render the group attachment; other tokens
      // stay unhandled.
      if ("attachment".Equals(name))
      {
        tokenInfo.Handled = true;
        tokenInfo.IgnoreProperties = true;
        ret = ShopUtils.CreateGoodsGroupAttachment(tokenInfo);
      }
      return ret;
    }
    #endregion private members

    #region ITokenAware Members

    private TokenInfo _tokenInfo;

    /// <summary>
    /// Must be called before OnLoad for the token's group to be used.
    /// </summary>
    public void SetToken(TokenInfo tokenInfo)
    {
      _tokenInfo = tokenInfo;
    }

    #endregion
  }
}
