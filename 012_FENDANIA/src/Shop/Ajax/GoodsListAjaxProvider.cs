/*
 * Renders shop fragments for AJAX calls and applies basket changes. Each provider's GetData builds
 * a control against the caller's Page, prepares it for AJAX rendering and writes its HTML into the
 * results dictionary. The main fragment goes under the empty-string key, and the goods-list
 * provider also adds the pager under "NavPageSelection". Because Dictionary.Add is used, a results
 * dictionary that already holds one of these keys makes the call throw.
 */
using System.Collections.Generic;
using System.Web.UI;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Shop.Controls;
using FENDANIA.Portal.Controls;
namespace FENDANIA.Shop.Ajax
{
    public class GoodsListItemsAjaxProvider : IAjaxDataProvider
    {
        #region IAjaxDataProvider Members
        public void GetData(Page page, Dictionary<string, string> results)
        {
            // The function module is switched to Page before the GoodsList is created, so the list
            // is built under that module.
            PortalController.Functions.SetCurrentFunctionModule(FunctionModule.Page);
            var goodsList = new GoodsList();
            goodsList.IgnoreHeaderFooter = true;
            goodsList.Page = page;

            // The list is prepared before the pager is created because the pager copies
            // CurrentPage and PageCount from it. Those values are only set once this call has run.
            goodsList.PrepareForAjaxRender();
            var pageSelection = PortalUtils.GetControl(FunctionModule.Global, "NavigationPageSelection.ascx") as NavigationPageSelection;
            pageSelection.Page = page;

            pageSelection.CurrentPage = goodsList.CurrentPage;
            pageSelection.PageCount = goodsList.PageCount;

            pageSelection.PrepareForAjaxRender();
            results.Add("", CommonTemplateTokenHandlers.GetControlHtml(goodsList));
            results.Add("NavPageSelection", CommonTemplateTokenHandlers.GetControlHtml(pageSelection));
        }
        #endregion
    }


    public class GoodsListNextPageAjaxProvider : IAjaxDataProvider
    {
        #region IAjaxDataProvider Members
        public void GetData(Page page, Dictionary<string, string> results)
        {
            PortalController.Functions.SetCurrentFunctionModule(FunctionModule.Page);
            var goodsList = new GoodsList();
            goodsList.IgnoreHeaderFooter = true;
            goodsList.Page = page;

            goodsList.PrepareForAjaxRender();

            results.Add("", CommonTemplateTokenHandlers.GetControlHtml(goodsList));
        }
        #endregion
    }

    public class LoginInfoAjaxProvider : IAjaxDataProvider
    {
        #region IAjaxDataProvider Members
        public void GetData(Page page, Dictionary<string, string> results)
        {
            var loginInfo = PortalController.Functions.GetFunctionContent(page, "LoginInfo") as LoginInfo;
            // When the page has no LoginInfo content, nothing is added to results.
            if (loginInfo == null) return;
            loginInfo.Page = page;
            loginInfo.PrepareForAjaxRender();
            results.Add("", CommonTemplateTokenHandlers.GetControlHtml(loginInfo));
        }
        #endregion
    }


    public class BasketInfoAjaxProvider : IAjaxDataProvider
    {
        #region IAjaxDataProvider Members
        public void GetData(Page page, Dictionary<string, string> results)
        {
            var ctrl = PortalController.Functions.GetFunctionContent(page, "BasketInfo");
            ctrl.Page = page;
            results.Add("", CommonTemplateTokenHandlers.GetControlHtml(ctrl));
        }
        #endregion
    }

    public class PutToBasketAjaxProvider : IAjaxDataProvider
    {
        #region IAjaxDataProvider Members
        public void GetData(Page page, Dictionary<string, string> results)
        {
            long goodsIC;
            int goodsU;
            // The "Goods" request value is split into its IC and U parts, which identify the goods
            // entity.
            PortalUtils.SplitICU(page.Request["Goods"], out goodsIC, out goodsU);
            var goods = PortalController.Entity.GetEntityByICU<IGoods>(goodsIC, goodsU);
            // decimal.Parse throws when "Quantity" is missing or not a number in the current
            // culture. This provider writes nothing to results.
            ShopController.Basket.AddOrUpdateBasketItem(goods, decimal.Parse(page.Request["Quantity"]));
        }
        #endregion
    }
}
