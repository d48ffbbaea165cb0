/*
 * Maps security feature names, each a "$$$"-prefixed string constant, to policy body types and
 * from ApplicationFeatures values. The three list methods return fixed subsets of these names.
 * InstantiateBody turns a feature name plus its body string into the matching BasePolicyBody
 * subclass. CleanFeaturePrefix strips the shared prefix from a name.
 */
using System;

namespace Caltavex.Common.Policy
{
    /// <summary>
    /// Holds all the security features that are available in the system
    /// Each security feature has hosting service application that can access the entirety of its own
    /// policy body.
    /// </summary>
    public static class SecurityFeatures
    {
        /// <summary>
        /// Every feature constant below starts with this prefix, and CleanFeaturePrefix removes
        /// only this leading text.
        /// </summary>
        private const string FEATURE_PREFIX = "$$$";

        public const string INSPECTOR = "$$$inspector";
        public const string ENCRYPTOR = "$$$encryptor";
        public const string PROTECTOR = "$$$protector";
        public const string DISCOVERY = "$$$discovery";
        public const string SETTINGS = "$$$settings";
        public const string PROTECTOR_AGENT = "$$$agentprotector";
        public const string MOBILE = "$$$mobile";

        /// <summary>
        /// Each call builds a new array, so a caller may change the returned array without
        /// affecting later calls.
        /// </summary>
        public static string[] GetAllNames()
        {
            return new string[]
                   {
                           INSPECTOR, 
                           ENCRYPTOR, 
                           PROTECTOR, 
                           DISCOVERY,
                           SETTINGS,
                           PROTECTOR_AGENT, 
                           MOBILE,
                   };
        }

        /// <summary>
        /// Holds the same names as GetAllNames except PROTECTOR_AGENT.
        /// </summary>
        public static string[] GetAllNamesToDisplay()
        {
            return new string[]
                   {
                           INSPECTOR,
                           ENCRYPTOR,
                           PROTECTOR,
                           DISCOVERY,
                           SETTINGS,
						   MOBILE
                   };
        }

        /// <summary>
        /// Leaves out ENCRYPTOR and PROTECTOR_AGENT, and lists the rest in a different order than
        /// GetAllNames.
        /// </summary>
        public static string[] GetAllDefinitionRelatedFeatures()
        {
            return new string[]
                   {
                           INSPECTOR, 
                           DISCOVERY,
                           PROTECTOR,
                           SETTINGS,
						   MOBILE
                   };
        }

        public static BasePolicyBody InstantiateBody(string featureName, string bodyString)
        {
            // The string switch compares exactly and case-sensitively, so "$$$Inspector" or a name
            // without the prefix falls through to default and throws; a null name also reaches
            // default.
            switch (featureName)
            {
                case INSPECTOR:
                    return new Inspector.InspectorPolicyBody(bodyString);
                case PROTECTOR:
                    return new Inspector.ProtectorPolicyBody(bodyString);
                case ENCRYPTOR:
                    return new Inspector.EncryptorPolicyBody(bodyString);
                case DISCOVERY:
                    return new Inspector.DiscoveryPolicyBody(bodyString);
                case SETTINGS:
                    return new Inspector.SettingsPolicyBody(bodyString);
                case PROTECTOR_AGENT:
                    return new Inspector.ProtectorAgentPolicyBody(bodyString);
                case MOBILE:
                    return new Inspector.MobilePolicyBody(bodyString);

                default:
                    throw new ArgumentException(@"The provided feature name is not recognized: " + featureName, "featureName");
            }
        }

        /// <summary>
        /// For example, "$$$mobile" becomes "mobile", while "mobile" comes back unchanged, so
        /// calling it twice is harmless.
        /// </summary>
        public static string CleanFeaturePrefix(string feature)
        {
            if (feature == null) throw new ArgumentNullException("feature");
            if (!feature.StartsWith(FEATURE_PREFIX))
                return feature;

            return feature.Substring(FEATURE_PREFIX.Length);
        }

        /// <summary>
        /// Any unlisted ApplicationFeatures value yields string.Empty instead of throwing, so
        /// SETTINGS and PROTECTOR_AGENT are never returned here.
        /// </summary>
        public static string GetSecurityFeature(ApplicationFeatures feature)
        {
            switch (feature)
            {
                case ApplicationFeatures.Protector:
                    return PROTECTOR;
                case ApplicationFeatures.Encryptor:
                    return ENCRYPTOR;
                case ApplicationFeatures.InspectorEndpoint:
                    return INSPECTOR;
                case ApplicationFeatures.Discoverer:
                    return DISCOVERY;
				case ApplicationFeatures.MobileAuthorization:
					return MOBILE;
                default:
                    return string.Empty;
            }
        }
    }
}
