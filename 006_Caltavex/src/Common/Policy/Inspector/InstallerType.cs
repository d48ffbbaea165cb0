namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>How an application was installed: not by an installer, by msiexec, or by an installer
    /// whose name is known in advance.</summary>
    public enum InstallerType
    {
        None,
        Msiexec,
        HardCoded
    }
}
