/*
 * Read-only attribute value with its own IC/U and its attribute's IC/U, raw and display values.
 */
using System;

namespace FENDANIA.Shop
{
    public interface IQIGoodsDistingAttrValue : ICloneable
    {
        long IC { get; }
        int U { get; }
        long AttributeIC { get; }
        int AttributeU { get; }
        string Value { get; }
        string DisplayValue { get; }

        /// <summary>
        /// Emptiness check, declared next to the two equality overloads.
        /// </summary>
        bool IsEmpty();
        bool Equals(long ic, int u);
        bool Equals(IQIGoodsDistingAttrValue value);
        /// <summary>
        /// Hides ICloneable.Clone and returns the typed interface, so callers need no cast.
        /// </summary>
        new IQIGoodsDistingAttrValue Clone();
    }
}
