namespace Caltavex
{
    /// <summary>A product listed under the registry's uninstall keys.</summary>
    public class RegProduct : Product
    {
        /// <summary>The command that uninstalls the product (its UninstallString).</summary>
        public string UninstallLocation { get; set; }
    }
}
