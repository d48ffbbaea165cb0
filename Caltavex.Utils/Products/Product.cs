namespace Caltavex
{
    /// <summary>An installed product, as the uninstall list or the Windows Installer reports it.</summary>
    public abstract class Product
    {
        public string Name { get; set; }
        public string ProductPublisher { get; set; }
        public string InstallLocation { get; set; }
        public string InstallSource { get; set; }
        public bool Is64Bit { get; set; }
        /// <summary>Installed for one user only, not for the machine.</summary>
        public bool IsUserSpecific { get; set; }
    }
}
