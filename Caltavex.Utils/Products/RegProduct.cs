namespace Caltavex
{
    /// <summary>A product listed under the registry's uninstall keys.</summary>
    public class RegProduct : Product
    {
    }
}
