namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>How an application was installed: not by an installer, by msiexec, or by an installer
    /// whose name is known in advance.</summary>
    public enum InstallerType
    {
        None,
        Msiexec,
        HardCoded,
        // The application resolver's kinds: a Windows Installer package, an Add/Remove Programs
        // entry, and a private (stand-alone) application.
        Msi = Msiexec,
        MSI = Msiexec,
        ARP,
        Private
    }
}
