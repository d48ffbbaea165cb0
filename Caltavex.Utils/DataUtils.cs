namespace Caltavex.Utils
{
    /// <summary>Values made fit to store and to look up by.</summary>
    public static class DataUtils
    {
        /// <summary>
        /// A name as it is stored and looked up: without surrounding white space, and empty
        /// rather than null, so a name reads back equal to its lookup key.
        /// </summary>
        public static string GetSafeName(string name)
        {
            return name == null ? string.Empty : name.Trim();
        }
    }
}
