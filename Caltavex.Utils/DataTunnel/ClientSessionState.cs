namespace Caltavex.Utils.DataTunnel
{
    /// <summary>Where a DataTunnel transfer session stands.</summary>
    public enum ClientSessionState
    {
        Pending,
        Transferring,
        Completed,
        Error,
        FAILED = Error,
        Closed
    }
}
