// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System;

#endregion

namespace Ocf
{
    /// <summary>
    /// Marks a public property or method that Ocf clients may reach through an InvocableReflector.
    /// Overrides inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, Inherited = true)]
    public sealed class InvocableAttribute : Attribute
    {
    }
}
