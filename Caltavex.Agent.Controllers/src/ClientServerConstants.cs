using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Publishing;

namespace Caltavex
{
    /// <summary>
    /// The names the controllers share with the agent service and the policy publishing chain: the
    /// service configuration items, the security features and the publish configuration items.
    /// </summary>
    public static class ClientServerConstants
    {
        // Service configuration items
        public const string COMPUTER_NAME = AgentConfigurationKeys.ComputerName;
        public const string USER_ID = AgentConfigurationKeys.UserId;
        public const string USER_NAME = AgentConfigurationKeys.UserName;
        public const string ENCRYPTOR_POLICY_REVISIONS = AgentConfigurationKeys.EncryptorPolicyRevisions;
        public const string PUBLISHED_SERVER_CONFIGURATION = AgentConfigurationKeys.PublishedServerConfiguration;

        // Security features
        public const string FEATURE_PROTECTOR = SecurityFeatures.PROTECTOR;
        public const string FEATURE_ENCRYPTOR = SecurityFeatures.ENCRYPTOR;
        public const string FEATURE_PROTECTOR_AGENT = SecurityFeatures.PROTECTOR_AGENT;
        public const string FEATURE_INSPECTOR = SecurityFeatures.INSPECTOR;

        // Publish configuration items
        public const string FORCE_ENCRYPTOR_CRAWLER = PolicyPublisher.ConfigItems.ForceEncryptorCrawler;
        public const string HD_ENCRYPTION_ENABLED = PolicyPublisher.ConfigItems.HardDiskEncryptionEnabledBoolean;
        public const string PUBLISH_POLICY_REGMACHINEKEYNAME = RegistryPublishSink.ConfigItems.PublishPolicyRegMachineKeyNameString;
        public const string PUBLISH_POLICY_REGUSERKEYNAME = RegistryPublishSink.ConfigItems.PublishPolicyRegUserKeyNameString;
    }
}
