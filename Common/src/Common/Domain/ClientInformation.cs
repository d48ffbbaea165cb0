/*
 * Describes one managed client: a fixed identifier and agent type set at construction, a mutable
 * uninstalled flag, and an open-ended bag of named values. Callers read and write the bag through
 * the string indexer, using the constant names in the nested key classes so that producers and
 * consumers agree on spelling. CommonKeys holds names shared by every kind of client, and
 * ClientKeys and MobileKeys inherit it, so a name such as HostName can be reached through either
 * subclass. Because the type is marked serializable, every value stored in the bag must itself be
 * serializable for a serialized copy to succeed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Caltavex.Common.Domain
{
    [Serializable()]
    public class ClientInformation
    {
        /// <summary>
        /// Holds the named values. Keys use the default ordinal string comparer, so "HostName" and
        /// "hostname" are separate entries.
        /// </summary>
        private readonly IDictionary<string, object> values_;

        /// <summary>
        /// The bag starts empty, so Count is 0 and ContainsKey is false for every key until the
        /// indexer setter is used.
        /// </summary>
        public ClientInformation(string clientId, AgentTypes type)
        {
            ClientId = clientId;
            AgentType = type;
            values_ = new Dictionary<string, object>();
        }

        public string ClientId { get; private set; }
        public AgentTypes AgentType { get; private set; }
        public bool Uninstalled { get; set; }

        /// <summary>
        /// Reading a key that was never set throws KeyNotFoundException rather than returning null,
        /// so test with ContainsKey first. Writing adds a new entry or replaces the old value, and
        /// a null value is stored as given.
        /// </summary>
        public object this[string key]
        {
            get
            {
                return values_[key];
            }
            set
            {
                values_[key] = value;
            }
        }

        public bool ContainsKey(string key)
        {
            return values_.ContainsKey(key);
        }
       
        /// <summary>
        /// Gives the number of distinct keys set so far; writing the same key twice still counts
        /// once.
        /// </summary>
        public int Count
        {
            get
            {
                return values_.Count;
            }
        }

        /// <summary>
        /// These classes are abstract and hold only constants, so they serve purely as name
        /// catalogues for the indexer. Matching is on the string value on the right, not on the
        /// constant's identifier.
        /// </summary>
        public abstract class CommonKeys
        {
            public const string HostName = "HostName";
            public const string PrevousHostName = "PreviousHostName";
            public const string ClientComponents = "ClientComponents";
            public const string Submmision = "Submmision";
            public const string AgentType = "AgentType";
            public const string SoftwareVersion = "SoftwareVersion";
            public const string BuildNumber = "BuildNumber";
            public const string LastTamperingDate = "LastTamperingDate";
            public const string UserName = "UserName";
            public const string SuspensionStarted = "SuspensionStarted";
            public const string SuspensionResumed = "SuspensionResumed";
            public const string SuspensionDuration = "SuspensionDuration";
            public const string ContentInspectionStatus = "ContentInspectionStatus";
            public const string LastActivityTime = "LastActivityTime";
            public const string OSName = "OSName";
            public const string OSServicePack = "OSServicePack";
            public const string IPAddresses = "IPAddresses";
            public const string All = "All";           
            public const string AuthenticationStatus = "AuthenticationStatus";
            public const string UnlicensedFeatures = "UnlicensedFeatures";
            public const string EndpointStatus = "EndpointStatus";
        }

        /// <summary>
        /// Adds keys for desktop-style agents on top of CommonKeys. Because constants are
        /// inherited, ClientKeys.UserName and CommonKeys.UserName are the same string.
        /// </summary>
        public abstract class ClientKeys : CommonKeys
        {
            public const string UserPolicyName = "UserPolicyName";
            public const string UserPolicyLastUpdate = "UserPolicyLastUpdate";
            public const string MachinePolicyName = "MachinePolicyName";
            public const string MachinePolicyLastUpdate = "MachinePolicyLastUpdate";
            public const string EffectivePolicyName = "EffectivePolicyName";
            public const string EffectivePolicyLastUpdate = "EffectivePolicyLastUpdate";
            public const string EncryptionStatus = "EncryptionStatus";
            public const string EncryptionProgress = "EncryptionProgress";
            public const string EncryptionStartedOn = "EncryptionStartedOn";
            public const string EncryptionCompletedOn = "EncryptionCompletedOn";
            public const string EncryptorPolicyName = "EncryptorPolicyName";
            public const string EncryptorPolicyType = "EncryptorPolicyType";
            public const string EncryptionMachineKey = "EncryptionMachineKey";
            public const string EncryptionSecret1 = "EncryptionSecret1";
            public const string EncryptionSecret2 = "EncryptionSecret2";

            public const string InspectorMachinePolicyName = "InspectorMachinePolicyName";
            public const string InspectorUserPolicyName = "InspectorUserPolicyName";
            public const string InspectorEffectivePolicyName = "InspectorEffectivePolicyName";
            public const string InspectorEffectivePolicyType = "InspectorEffectivePolicyType";
            public const string InspectorSubmmision = "InspectorSubmmision";

            public const string DiscoveryPolicyName = "DiscoveryPolicyName";
            public const string DiscoveryStatus = "DiscoveryStatus";
            public const string DiscoveryDateOfLastScan = "DiscoveryDateOfLastScan";
            public const string DiscoveryScanRevision = "DiscoveryScanRevision";

            public const string SettingsEffectivePolicyName = "SettingsEffectivePolicyName";
            public const string SettingsMachinePolicyName = "SettingsMachinePolicyName";
        }

        /// <summary>
        /// Adds keys for mobile agents. Both kinds of client can still be read with the inherited
        /// common keys.
        /// </summary>
        public abstract class MobileKeys : CommonKeys
        {
            public const string Name = "Name";
            public const string DeviceType = "DeviceType";
            public const string AuthenticationMethod = "AuthenticationMethod";

            public const string MobilePolicyName = "MobilePolicyName";
            public const string StatusChangedBy = "StatusChangedBy";
            public const string StatusChangedDate = "StatusChangedDate";
        }


    }
}
