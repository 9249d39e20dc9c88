/*
 * Builds shop links and attachments: detail links for goods, links for groups, and checks and web
 * controls for goods and group attachments.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IShopController {
/// <summary>
/// The representative parameter defaults to null; the second overload takes the path, name, IC and
/// U as strings.
/// </summary>
string CreateDetailLink(IQIGoods goods, IQIGoods representative = null);
string CreateDetailLink(string goodsGroupsPath, string goodsName, string goodsIC, string goodsU);
string CreateGroupLink(IGoodsGroup group, bool displayRoot = false);
bool HasGoodsAttachment(IGoods goods, string attachmentId);
System.Web.UI.Control GetGoodsAttachment(IGoods goods, string attachmentId, TokenInfo tokenInfo);
System.Web.UI.Control CreateGoodsGroupAttachment(TokenInfo tokenInfo);
}
}
