namespace Caltavex {
    /// <summary>
    /// The tags of an event session's (or a shadow's) repository file: the session a shadow
    /// belongs to, the raw item's id, and the DataTunnel session that carries the file (empty
    /// while it waits to be sent).
    /// </summary>
    public enum EventSessionStores2DLP : uint {
        SessionId = 0,
        RawBytesId = 1,
        DataTunnelSessionId = 2
    }
}
