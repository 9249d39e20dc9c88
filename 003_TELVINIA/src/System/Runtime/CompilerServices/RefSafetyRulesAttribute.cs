/*
 * Defines a module-level attribute, allowed once per module and not inherited, whose constructor
 * stores a single integer in the public read-only Version field.
 */
namespace System.Runtime.CompilerServices
{
    using System;

    #pragma warning disable CS1591 // Disable warning CS1591: Missing XML comment for publicly visible type or member.
    [AttributeUsage(System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : System.Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
            => Version = version;
    }
}
