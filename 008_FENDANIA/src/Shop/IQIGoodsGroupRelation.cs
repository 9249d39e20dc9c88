/*
 * Places goods in a group by IC/U; Primary flags the relation.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsGroupRelation : IQIGoodsReference, IQIObject
    {
        long GoodsGroupIC { get; set; }
        int GoodsGroupU { get; set; }
        bool Primary { get; set; }
    }
}
