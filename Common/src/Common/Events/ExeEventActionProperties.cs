namespace Caltavex.Common.Events
{
    /// <summary>
    /// Exe Event Actions property names
    /// </summary>
    public static class ExeEventActionProperties
    {
        /// <summary>
        /// Property key string matched exactly.
        /// </summary>
        public const string ExePath = "exePath";
    }
}
