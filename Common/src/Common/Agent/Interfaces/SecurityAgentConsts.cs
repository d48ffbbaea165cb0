/*
 * Holds the names and timeout used for inter-process remoting with the security agent and its
 * message center, and builds the IPC port names once in the static constructor. A suffix is added
 * when the agent environment reports dev mode. The full service path is built after that suffix,
 * so it names the same port as IPCRemotingServicePort.
 */
using System;

namespace Caltavex.Common.Agent.Interfaces
{
    public static class SecurityAgentConsts
    {
        public const string IPCRemotingServiceURI			= "SecurityAgent";			
        public const string SDPAgentRemotingChannelName		= "SDPAgentChannel";
        public const int    ConnectionTimeout	            = 2000;
        public const string MessageCenterRemotingChannelName = "MessageCenterChannel";

        public static readonly string IPCRemotingServicePort;
        public static readonly string IPCFullServicePath; 

        public static readonly string IPCRemotingMCPort;
        public const uint WMIUserId = 0xffffffff;

        private const string DevPortSuffix = "DEV";

        public enum SecurityAgentConfigKeys
        {
            LastHandshake = 0,
            LastPolicyUpdate,
            PolicyList,
            HardDiskEncrypted,
            ThirdPartyProducts,
            ResourceManager,
            Version,
            Phone,
            Email,
            Website
        }

        static  SecurityAgentConsts()
        {
            IPCRemotingServicePort = "SDPAgentService";
            IPCRemotingMCPort = "SDPAgentApp";

            // Dev mode gives both endpoints separate port names, for example SDPAgentServiceDEV
            // and SDPAgentAppDEV.
            if (AgentEnvironmentUtils.DevMode)
            {
                IPCRemotingServicePort += DevPortSuffix;
                IPCRemotingMCPort += DevPortSuffix;
            }

            IPCFullServicePath = "ipc://" + IPCRemotingServicePort + "/SecurityAgent";
        }

        public static string GetSpecificSessionName(String name, uint sessionId, string proxyId)
        {
           // There is no separator between the session id and the proxy id: ("X", 3, "p1") gives
           // "X_3p1". String.Format renders a null proxyId as empty, giving "X_3".
           return String.Format("{0}_{1}{2}", name, sessionId, proxyId);
        }
    }
}
