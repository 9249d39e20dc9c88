/*
 * Links an attribute value to a parent attribute value, both by IC/U.
 */
namespace FENDANIA.Shop
{
    public interface IQIDistingAttrValueRelations
    {
        long ValueIC { get; set; }
        int ValueU { get; set; }
        long ParentValueIC { get; set; }
        int ParentValueU { get; set; }
    }
}
