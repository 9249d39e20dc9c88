/*
 * Entry in a distinguishing attribute group, with every reference as an IC/U pair: group,
 * attribute, parent and default value. It also holds a name, an input value type, a hidden flag
 * and a flag for whether it affects the set picture.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsDistingAttrGroups : IQIEntity
    {
        long DistingAttrGroupIC { get; set; }
        int DistingAttrGroupU { get; set; }
        long AttributeIC { get; set; }
        int AttributeU { get; set; }
        string Name { get; set; }
        int InputValueType { get; set; }
        long ParentIC { get; set; }
        int ParentU { get; set; }
        long DefaultValueIC { get; set; }
        int DefaultValueU { get; set; }
        bool Hidden { get; set; }
        bool AffectsSetPicture { get; set; }
    }
}
