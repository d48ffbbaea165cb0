/*
 * String constants for an agent configuration file name and the names of its sections, so every
 * caller spells each section key the same way.
 */
using Caltavex.Utils.Config;

namespace Caltavex {
    public static class AgentConfiguration {
        /// <summary>
        /// A bare file name with no directory part.
        /// </summary>
        public const string AGENT_CONFIG_FILE_Name = "AgentConfig.xml";

        public const string DATA_PROTECTION_AGENT_SECTION = "DataProtectionAgent";
        public const string SDPAGENT_SECTION = "SDPAgent";
        public const string SDPEXTRACTOR_SECTION = "SDPExtractor";
        public const string COMMON_SECTION = "Common";
        public const string DATA_PROTECTION_GATEWAY_SECTION = "DataProtectionGateway";
        public const string SGADMIN_SECTION = "SGAdmin";
        public const string SDPAGENTD_SECTION = "SDPAgentD";
    }
}
