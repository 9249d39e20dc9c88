/*
 * Relation between two goods items, typed by RelatedGoodsType.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IRelatedGoods {
IGoods Goods { get; }
IGoods RelatedGoods { get; }
RelatedGoodsType RelationType { get; }
}
}
