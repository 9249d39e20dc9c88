/*
 * Holds a stock quantity for one goods item together with the validity time of that figure, all
 * set once in the constructor and exposed read-only.
 */
using System;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
  public class GoodsStockInfo : IGoodsStockInfo
  {
    private IGoods _goods;
    private decimal _quantity;
    private DateTime _validity;

    public GoodsStockInfo(IGoods goods, decimal quantity, DateTime validity)
    {
      _goods = goods;
      _quantity = quantity;
      _validity = validity;
    }

    #region IGoodsStockInfo Members

    public IGoods Goods { get { return _goods; } }
    public decimal Quantity { get { return _quantity; } }
    public DateTime Validity { get { return _validity; } }

    #endregion

    /// <summary>
    /// Matches only the same goods object by reference, not goods with an equal ID; this overload
    /// does not override object.Equals.
    /// </summary>
    public bool Equals(IGoods goods)
    {
      return ReferenceEquals(goods, _goods);
    }
  }
}
