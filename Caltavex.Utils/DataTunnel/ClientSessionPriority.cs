namespace Caltavex.Utils.DataTunnel
{
    /// <summary>Which transfers the tunnel serves first.</summary>
    public enum ClientSessionPriority
    {
        Normal,
        NORMAL = Normal,
        High,
        HIGH = High
    }
}
