/*
 * Stock quantity of one goods, with a validity time stamp.
 */
using FENDANIA.Portal;
using System;

namespace FENDANIA.Shop
{
    public interface IGoodsStockInfo
    {
        IGoods Goods { get; }
        decimal Quantity { get; }
        DateTime Validity { get; }

        bool Equals(IGoods goods);
    }
}
