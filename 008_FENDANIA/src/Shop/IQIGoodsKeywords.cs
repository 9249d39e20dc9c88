/*
 * Attaches a keyword, given by IC/U, to goods, with a sort order.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsKeywords : IQIGoodsReference, IQIObject
    {
        long KeywordIC { get; set; }
        int KeywordU { get; set; }
        int Order { get; set; }
    }
}
