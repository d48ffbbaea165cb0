namespace Caltavex.Utils.DependencyInjection
{
    /// <summary>How many instances the container makes of a component.</summary>
    public enum ComponentLifestyle
    {
        /// <summary>One instance, made when first asked for and kept until the container closes.</summary>
        Singleton,

        /// <summary>A new instance on every request.</summary>
        Transient
    }
}
