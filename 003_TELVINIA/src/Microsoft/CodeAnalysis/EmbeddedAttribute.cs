/*
 * Declares an empty internal sealed attribute with no members or usage restrictions.
 */
namespace Microsoft.CodeAnalysis
{
    using System;

    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
