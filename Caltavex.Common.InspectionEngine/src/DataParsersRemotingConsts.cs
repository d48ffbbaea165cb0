/*
 * Holds the channel names, IPC port names, service path and connection timeout used for remoting
 * with the extractor process. The static constructor appends a DEV suffix to both port names in
 * dev mode and then builds the parser manager service path from the interface port.
 */
using Caltavex.Common.Agent;

namespace Caltavex
{
    public static class DataParsersRemotingConsts
    {
        public const string SDPExtractorRemotingChannelName = "SDPExtractorChannel";
        public const string IPCRemotingParserManagerURI = "ParserManager";
       
        public const string SDPAgentExtractorIntrfaceRemotingChannelName = "SDPAgentExctractorChannel";
       
        public static readonly string IPCRemotingExtractorPort;
        public static readonly string IPCRemotingExtractorIntrfacePort;

        public static readonly string IPCParserManagerServicePath;

        public const string SDPExtractorName = "SDPExtractor.exe";
        private const string DEV_PORT_SUFFIX = "DEV";
        
        public const int ConnectionTimeout = 3000;
        
        static DataParsersRemotingConsts()
        {
            IPCRemotingExtractorPort = "SDPExtractor" ;
            IPCRemotingExtractorIntrfacePort = "SDPExtractorInterface";

            if (AgentEnvironmentUtils.DevMode)
            {
                IPCRemotingExtractorPort += DEV_PORT_SUFFIX;
                IPCRemotingExtractorIntrfacePort += DEV_PORT_SUFFIX;
            }

            IPCParserManagerServicePath = string.Format("ipc://{0}/{1}", IPCRemotingExtractorIntrfacePort, IPCRemotingParserManagerURI);
        }
    }
}
