/*
 * Declares a sealed attribute with no behavior of its own, allowed on classes, members, delegates,
 * enums, interfaces and structs, and excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Common.Xamarin.RefitInternalGenerated
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Struct), ExcludeFromCodeCoverage]
    sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// These are public fields, so they can be given as named arguments, e.g.
        /// [Preserve(AllMembers = true)].
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
