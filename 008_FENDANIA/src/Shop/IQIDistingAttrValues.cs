/*
 * Stored attribute value: the owning attribute's IC/U, the raw value and its display text.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIDistingAttrValues : IQIEntity
    {
        long AttributeIC { get; set; }
        int AttributeU { get; set; }
        string Value { get; set; }
        string DisplayValue { get; set; }
    }
}
