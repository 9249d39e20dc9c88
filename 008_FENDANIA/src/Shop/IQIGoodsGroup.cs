/*
 * Goods group with IC/U keys for itself, its parent and its parameter group. It adds keywords as a
 * string and as an array, short texts and a short path, a picture, display settings and a root
 * flag.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsGroup : IGoodsGroup, IQIEntity
    {
        long ParentIC { get; }
        int ParentU { get; }
        long GoodsGroupIC { get; }
        int GoodsGroupU { get; }
        string GroupKeywords { get; }
        string[] GroupKeywordsList { get; }
        string GroupShortDescription { get; }
        string GroupShortName { get; }
        string GroupShortPath { get; }
        bool Primary { get; }
        long ParamGroupIC { get; }
        int ParamGroupU { get; }
        /// <summary>
        /// Flag named for ignoring the parent groups' parameter groups.
        /// </summary>
        bool IgnoreParentParamGroups { get; }
        byte[] GroupPicture { get; }
        bool DisplaySubgroups { get; }
        int DisplayGoods { get; }
        bool IsRoot { get; }

        /// <summary>
        /// Typed equality check against another group.
        /// </summary>
        bool Equals(IQIGoodsGroup goodsGroup);
    }
}
