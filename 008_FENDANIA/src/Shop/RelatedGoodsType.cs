/*
 * Kinds of goods relation: accessory, recommended or bought with, with the values 0 to 2.
 */
namespace FENDANIA.Shop {
public enum RelatedGoodsType {
Accessory = 0,
Recommended = 1,
BuysWith = 2
}
}
