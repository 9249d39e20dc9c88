/*
 * Base for objects that point to goods by an IC/U pair.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsReference : IQIObject
    {
        long GoodsIC { get; }
        int GoodsU { get; }
    }
}
