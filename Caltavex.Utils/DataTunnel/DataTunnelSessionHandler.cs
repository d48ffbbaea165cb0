namespace Caltavex.Utils.DataTunnel
{
    /// <summary>Told that a session ended (transferred or failed).</summary>
    public delegate void DataTunnelSessionHandler(DataTunnelClientSession session);
}
