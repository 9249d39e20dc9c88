/*
 * Renders a template for the goods most recently added to the basket. It finds the goods through
 * the ICU string stored under "System.LastBasketItem" in the portal ticket, exposes it as Goods
 * and, when the basket holds it, exposes that line as BasketItem.
 */
using System;
using System.Web.UI;
using FENDANIA.Portal;

namespace FENDANIA.Shop.Controls
{
  /// <summary>
  /// Acts as a template handler: ProcessTemplate builds the output, and unknownToken resolves
  /// tokens the template helper does not handle itself.
  /// </summary>
  public class GoodsAddedToBasket : FENDANIA.Portal.Controls.QIUserControl, ITemplateHandler
  {
    #region private members
    /// <summary>
    /// Handler unknown tokens
    /// </summary>
    Control unknownToken(TokenInfo tokenInfo)
    {
      // Tokens inside a section the helper reports as not currently visible produce no control.
      TemplateHelper th = TemplateHelper.GetInstanceFromToken(tokenInfo);
      if (th != null && !th.IsCurrentVisible) return null;

      Control c = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);

      if (!tokenInfo.Handled)
        c = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);

      string name = tokenInfo.TokenName.ToLowerInvariant();

      // The accessories token loads Accessories.ascx and hands it the token when the control
      // implements ITokenAware.
      if (name.Equals("accessories"))
      {
        tokenInfo.Handled = true;
        c = getControl("Accessories.ascx");
        ITokenAware ta = c as ITokenAware;
        if (ta != null)
          ta.SetToken(tokenInfo);
      }

      if (tokenInfo.Handled)
        return c;

      return null;
    }

    #endregion private members

    #region ITemplateHandler Members

    public Control ProcessTemplate(string path, string templateName)
    {
      if (QIPortalController.Instance.IsShuttingDown) return null;

      string lastBasketItemICU = PortalController.GetTicket().Items["System.LastBasketItem"] as string;

      if (string.IsNullOrEmpty(lastBasketItemICU)) return null;

      long ic;
      int u;

      // The ICU string splits into the long ic and int u identifiers, which are used for both the
      // entity lookup and the basket lookup.
      PortalUtils.SplitICU(lastBasketItemICU, out ic, out u);

      IGoods g = PortalController.Entity.GetEntityByICU<IGoods>(ic, u);
      if (g == null) return null;

      TemplateHelper th = new TemplateHelper(this, path, templateName, unknownToken);
      th.AddEntity("Goods", g);

      IQIBasket b = ShopController.Basket.GetBasket() as IQIBasket;
      if (b != null)
      {
        IBasketItem bi = b.GetItemByGoodsICU(ic, u);
        if (bi != null)
        {
          th.AddEntity("BasketItem", bi);
        }

        // Output is added only when a basket exists, yet the control returns itself once the goods
        // was found.
        Controls.Add(th.Process());
      }
      return this;
    }
    #endregion ITemplateHandler Members
  }
}
