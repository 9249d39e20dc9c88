/*
 * Importable stock record that names its goods by IC and U and holds a settable list of
 * distinguishing attribute values.
 */
using System.Collections.Generic;

using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIGoodsStockInfoImport: IQIGoodsStockInfo, IEntity {
long GoodsIC {get;}
int GoodsU {get;}
IList<IQIGoodsDistingAttrValue> DistingAttrValues {get; set;}
}
}
