/*
 * Attaches a keyword to a goods group, both by IC/U, with a sort order.
 */
namespace FENDANIA.Shop
{
    public interface IQIGoodsGroupKeywords
    {
        long GoodsGroupIC { get; set; }
        int GoodsGroupU { get; set; }
        long KeywordIC { get; set; }
        int KeywordU { get; set; }
        int Order { get; set; }
    }
}
