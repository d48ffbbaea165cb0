namespace Caltavex
{
    /// <summary>
    /// Names under which message servers register; native clients connect by the same names
    /// (native/MessageProtocol.h).
    /// </summary>
    public static class ProtocolConstants
    {
        public const string SDP_PLUGIN_SERVICE = "SDPPluginService";
        public const string TEST_PLUGIN_SERVICE = "SDPTestPluginService";
    }
}
