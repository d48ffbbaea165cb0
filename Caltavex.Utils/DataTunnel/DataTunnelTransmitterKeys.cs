namespace Caltavex.Utils.DataTunnel
{
    /// <summary>The request and response dictionary keys of an event or shadow upload.</summary>
    public static class DataTunnelTransmitterKeys
    {
        public const string TransmissionType = "TransmissionType";
        public const string TransmissionIDParam = "TransmissionID";
        public const string ClientIdParam = "ClientId";
        public const string ClientTokenParam = "ClientToken";
        public const string ClientDemoTokenParam = "ClientDemoToken";
        public const string AgentVersionParam = "AgentVersion";
        public const string TransmissionResult = "TransmissionResult";
    }
}
