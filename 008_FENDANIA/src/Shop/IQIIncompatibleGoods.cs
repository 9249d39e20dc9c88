/*
 * Pairs a goods item with an incompatible one, each given by its IC and U.
 */
namespace FENDANIA.Shop {
public interface IQIIncompatibleGoods {
long GoodsIC {
get;
set;
}
int GoodsU {
get;
set;
}
long IncompatibleGoodsIC {
get;
set;
}
int IncompatibleGoodsU {
get;
set;
}
}
}
