/*
 * Names the keys under which agent settings are stored and read, such as UserName, which the
 * policy exporter uses to index its configuration. A lookup finds a value only if its text matches
 * these strings exactly, so changing a value here separates code from settings already saved under
 * the old key.
 */
using Caltavex.Common.Policy;
using Caltavex.Common.Agent;

namespace Caltavex {
    public static class AgentConfigurationKeys {
        public const string AgentWorkMode = "AgentWorkMode";
        public const string AgentType = "AgentType";
        public const string AgentVersion = "AgentVersion";
        public const string AgentVersionMajorMinor = "AgentVersionMajorMinor";
        public const string AgentVersionBuild = "AgentVersionBuild";
        public const string AgentId = "AgentId";
        public const string ComputerName = "ComputerName";
        public const string OSName = "OSName";
        public const string OSServicePack = "OSServicePack";
        public const string MachineToken = "MachineToken";
        public const string UserName = "UserName";
        public const string UserToken = "UserToken";
        public const string UserId = "UserId";
        public const string DlpPolicyDecryptKey = "DlpPolicyDecryptKey";
        public const string DlpPolicyAuthKey = "DlpPolicyAuthKey";
        public const string PolicyUpdaterTimeOut = "PolicyUpdaterTimeOut";
        /// <summary>
        /// This is static readonly rather than const because its text comes from an enum member's
        /// ToString at runtime.
        /// </summary>
        public static readonly string DirectoryProvider = SettingsPolicyProperties.DirectoryProvider.DirectoryProvider.ToString();
        public const string EncryptorPolicyRevisions = "EncryptorPolicyRevisions";
        public const string PublishedServerConfiguration = "PublishedServerConfiguration";
        public const string PolicyDistributionProvider = "PolicyDistributionProvider";
        /// <summary>
        /// The stored key text differs from the field name, so searches must use the value, not the
        /// identifier.
        /// </summary>
        public const string InstallEventVersion = "InstallationEventClientVersion";
        /// <summary>
        /// These two values are camel case, unlike the rest, and must be matched exactly as
        /// written.
        /// </summary>
        public const string PREVIOUS_ENCRYPTION_STATUS = "prevEncryptionStatus";
        public const string PREVIOUS_ENCRYPTION_PROGRESS = "prevEncryptionProgress";
        
    }
}
