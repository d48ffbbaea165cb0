namespace Caltavex.Utils.DataTunnel
{
    /// <summary>Why a DataTunnel transfer session failed.</summary>
    public enum SessionErrors
    {
        NONE,
        BAD_ARGUMENTS,
        CONNECTION_FAILED,
        SERVER_ERROR,
        CLOSED
    }
}
