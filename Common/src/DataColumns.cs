using Caltavex.Common.Domain;

namespace Caltavex
{
    /// <summary>
    /// The column names DBComputersDataSource reads and writes: the columns of the computers and
    /// users tables, the containers' columns it joins, and the columns it derives for display.
    /// </summary>
    internal static class DataColumns
    {
        public const string PK = CommonClientColumns.PK;
        public const string NAME = CommonClientColumns.Name;
        public const string Name = CommonClientColumns.Name;
        public const string DN = CommonClientColumns.DN;
        public const string CLIENT_ID = CommonClientColumns.ClientId;
        public const string ClientId = CommonClientColumns.ClientId;
        public const string SYNCHED = CommonClientColumns.Synched;
        public const string CLIENT_COMPONENTS = CommonClientColumns.ClientComponents;
        public const string USER_NAME = CommonClientColumns.UserName;
        public const string LastLogSequenceId = CommonClientColumns.LastLogSequenceId;
        public const string LAST_ACTIVITY_TIME = CommonClientColumns.LastActivityTime;
        public const string SOFTWARE_VERSION = CommonClientColumns.SoftwareVersion;
        public const string SOFTWARE_BUILD_NUMBER = CommonClientColumns.SoftwareBuildNumber;
        public const string LAST_LOG_SUBMISSION_TIME = CommonClientColumns.LastLogSubmissionTime;
        public const string LAST_TAMPERING_DATE = CommonClientColumns.LastTamperingDate;
        public const string CONTENT_INSPECTION_STATUS = CommonClientColumns.ContentInspectionStatus;
        public const string OS_NAME = CommonClientColumns.OSName;
        public const string OS_SERVICE_PACK = CommonClientColumns.OSServicePack;
        public const string IP_ADDRESSES = CommonClientColumns.IPAddresses;
        public const string HOST_TYPE = CommonClientColumns.HostType;
        public const string SUSPENSION_DURATION = CommonClientColumns.SuspensionDurationInMinutes;
        public const string SUSPENSION_START = CommonClientColumns.SuspensionStart;
        public const string SUSPENSION_RESUMED = CommonClientColumns.SuspensionResumed;
        public const string UNLICENSED_FEATURES = CommonClientColumns.UnlicensedFeatures;
        public const string ENDPOINT_STATUS = CommonClientColumns.EndpointStatus;
        public const string EndpointStatus = CommonClientColumns.EndpointStatus;
        public const string STATUS_CHANGED_BY = CommonClientColumns.StatusChangedBy;
        public const string STATUS_CHANGED_DATE = CommonClientColumns.StatusChangedDate;

        public const string AuthenticationToken = ComputersColumns.AuthenticationToken;
        public const string AUTHENTICATION_STATUS = ComputersColumns.AuthenticationStatus;
        public const string AuthenticationStatus = ComputersColumns.AuthenticationStatus;
        public const string EFECTIVE_POLICY_NAME = ComputersColumns.EffectivePolicyName;
        public const string EFECTIVE_POLICY_LAST_UPDATE = ComputersColumns.EffectivePolicyLastUpdate;
        public const string EFECTIVE_POLICY_TYPE = ComputersColumns.EffectivePolicyType;
        public const string UPDATED_MACHINE_POLICY_NAME = ComputersColumns.UpdatedMachinePolicyName;
        public const string UPDATED_MACHINE_POLICY_LAST_UPDATE = ComputersColumns.UpdatedMachinePolicyLastUpdate;
        public const string UPDATED_USER_POLICY_NAME = ComputersColumns.UpdatedUserPolicyName;
        public const string UPDATED_USER_POLICY_LAST_UPDATE = ComputersColumns.UpdatedUserPolicyLastUpdate;
        public const string ENCRYPTION_STATUS = ComputersColumns.EncryptionStatus;
        public const string EncryptionStatus = ComputersColumns.EncryptionStatus;
        public const string ENCRYPTOR_MACHINE_KEY = ComputersColumns.EncryptionMachineKey;
        public const string ENCRYPTION_SECRET1 = ComputersColumns.EncryptionSecret1;
        public const string ENCRYPTION_SECRET2 = ComputersColumns.EncryptionSecret2;
        public const string ENCRYPTION_PROGRESS = ComputersColumns.EncryptionProgress;
        public const string ENCRYPTION_COMPLETED_ON = ComputersColumns.EncryptionCompletedOn;
        public const string ENCRYPTION_STARTED_ON = ComputersColumns.EncryptionStartedOn;
        public const string ENCRYPTOR_MACHINE_POLICY_NAME = ComputersColumns.EncryptorMachinePolicyName;
        public const string INSPECTOR_EFFECTIVE_POLICY_NAME = ComputersColumns.InspectorEffectivePolicyName;
        public const string INSPECTOR_EFFECTIVE_POLICY_TYPE = ComputersColumns.InspectorEffectivePolicyType;
        public const string INSPECTOR_MACHINE_POLICY_NAME = ComputersColumns.InspectorMachinePolicyName;
        public const string INSPECTOR_LAST_LOG_SUBMISSIN_TIME = ComputersColumns.InspectorLastLogSubmissionTime;
        public const string DISCOVERY_POLICY_NAME = ComputersColumns.DiscoveryPolicyName;
        public const string DISCOVERY_STATUS = ComputersColumns.DiscoveryStatus;
        public const string DISCOVERY_DATE_OF_LAST_SCAN = ComputersColumns.DiscoveryDateOfLastScan;
        public const string DISCOVERY_SCAN_REVISION = ComputersColumns.DiscoveryScanRevision;
        public const string SETTINGS_EFFECTIVE_POLICY_NAME = ComputersColumns.SettingsEffectivePolicyName;
        public const string SETTINGS_MACHINE_POLICY_NAME = ComputersColumns.SettingsMachinePolicyName;

        public const string LAST_USER_POLICY_NAME = UsersColumns.LastUserPolicyName;
        public const string LAST_USER_INSPECTOR_POLICY_NAME = "LastUserInspectorPolicyName";
        public const string LAST_LOGGED_ON_MACHINE = UsersColumns.LastLoggedOnMachine;

        public const string MOBILE_POLICY_NAME = MobileColumns.MobilePolicyName;

        public const string LEVEL_TYPE = ContainerColumns.LevelType;
        public const string IS_VIRTUAL = ContainerColumns.IsVirtual;

        public const string STATUS = ComputersVirtualColumns.Status;
        public const string ENCRYPTION = ComputersVirtualColumns.Encryption;
        public const string SUSPENSION_STATUS = ComputersVirtualColumns.SuspensionStatus;
    }
}
