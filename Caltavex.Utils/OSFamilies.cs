namespace Caltavex.Utils
{
    /// <summary>The kind of operating system the process runs on.</summary>
    public enum OSFamilies
    {
        Windows,
        Mac,
        Unix
    }
}
