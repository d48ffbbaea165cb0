using System;

namespace Caltavex.Utils.Resources
{
    /// <summary>Marks a constant whose value is shown as it is and never looked up in the resources.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class DontLocalizeAttribute : Attribute
    {
    }
}
