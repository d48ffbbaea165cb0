namespace Caltavex.Utils
{
    /// <summary>The Windows release the process runs on; None elsewhere or when unknown.</summary>
    public enum OSNames
    {
        None,
        Windows2000,
        WindowsXP,
        Windows2003,
        WindowsVista,
        Windows7,
        Windows8,
        Windows81,
        Windows10
    }
}
