namespace Caltavex
{
    /// <summary>A product that the Windows Installer installed.</summary>
    public class MsiProduct : Product
    {
        public string ProductVersion { get; set; }
        public string ProductCode { get; set; }
    }
}
