/*
 * Related-goods link that also exposes both goods as IC and U values.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIRelatedGoods: IRelatedGoods {
long GoodsIC { get; }
int GoodsU { get; }
long RelatedGoodsIC { get; }
int RelatedGoodsU { get; }
}
}
