/*
 * Assigns a value to a distinguishing attribute group value, both by IC/U.
 */
namespace FENDANIA.Shop
{
    public interface IQIGoodsDistingAttrValues
    {
        long DistingAttrGroupValueIC { get; set; }
        int DistingAttrGroupValueU { get; set; }
        long ValueIC { get; set; }
        int ValueU { get; set; }
    }
}
