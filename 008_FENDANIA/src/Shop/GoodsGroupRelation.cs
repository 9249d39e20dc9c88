/*
 * Holds one goods-group link as two numeric keys and a primary flag, all set once by the
 * constructor and only readable afterwards.
 */
using System;

namespace FENDANIA.Shop
{
  public class GoodsGroupRelation
  {
    private Int64 _goodsGroupIC;
    public Int64 GoodsGroupIC
    {
      get
      {
        return _goodsGroupIC;
      }
    }

    private Int32 _goodsGroupU;
    public Int32 GoodsGroupU
    {
      get
      {
        return _goodsGroupU;
      }
    }

    private Boolean _primary = false;
    public Boolean Primary
    {
      get
      {
        return _primary;
      }
    }

    /// <summary>
    /// Stores the arguments unchanged; nothing is validated here.
    /// </summary>
    public GoodsGroupRelation(Int64 goodsGroupIC, Int32 goodsGroupU, Boolean primary)
    {
      _goodsGroupIC = goodsGroupIC;
      _goodsGroupU = goodsGroupU;
      _primary = primary;
    }

  }
}
