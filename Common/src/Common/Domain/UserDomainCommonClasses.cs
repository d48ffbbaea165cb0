/*
 * Named string constants for the column keys of client records, grouped by record kind. Shared
 * fields sit in one abstract base, and the computer, user, mobile, container and group column sets
 * derive from it, so each exposes the shared keys alongside its own. A separate set of computer
 * keys stands apart without that base. Each value is its constant's own name spelled out, so the
 * string a caller receives matches the identifier it types. Every class holds only constants and
 * is abstract, so none can be instantiated; they serve only as scopes for the names.
 */
using System;
using System.DirectoryServices;
using Caltavex.Utils.Xml;
using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using System.Security.Principal;

namespace Caltavex.Common.Domain
{
    /// <summary>
    /// Generic class for common client columns
    /// </summary>
    public abstract class CommonClientColumns
    {
        /// <summary>
        /// Derived sets inherit these keys, so a lookup such as UsersColumns.PK resolves to this
        /// same "PK" value. None of the derived classes redeclares a name from this base, so no
        /// inherited key is hidden.
        /// </summary>
        public const string PK = "PK";
        public const string GUID = "GUID";
        public const string Name = "Name";
        public const string DN = "DN";
        public const string FullDN = "FullDN";
        public const string Groups = "Groups";
        public const string GroupsValid = "GroupsValid";
        public const string ClientId = "ClientId";
        public const string Synched = "Synched";
        public const string ClientComponents = "ClientComponents";
        public const string UserName = "UserName";
        public const string LastLogSequenceId = "LastLogSequenceId";
        public const string LastActivityTime = "LastActivityTime";
        public const string SoftwareVersion = "SoftwareVersion";
        public const string SoftwareBuildNumber = "SoftwareBuildNumber";
        public const string LastLogSubmissionTime = "LastLogSubmissionTime";
        public const string LastTamperingDate = "LastTamperingDate";
        public const string ContentInspectionStatus = "ContentInspectionStatus";
        public const string OSName = "OSName";
        public const string OSServicePack = "OSServicePack";
        public const string IPAddresses = "IPAddresses";
        public const string HostType = "HostType";
        /// <summary>
        /// The three suspension keys are independent strings that nothing here ties together; the
        /// minutes unit of the duration is stated only by the key's name.
        /// </summary>
        public const string SuspensionDurationInMinutes = "SuspensionDurationInMinutes";
        public const string SuspensionStart = "SuspensionStart";
        public const string SuspensionResumed = "SuspensionResumed";
        public const string UnlicensedFeatures = "UnlicensedFeatures";
        public const string EndpointStatus = "EndpointStatus";
        public const string StatusChangedBy = "StatusChangedBy";
        public const string StatusChangedDate = "StatusChangedDate";
    }

    /// <summary>
    /// Generic class for SCE Computers columns
    /// </summary>
    public abstract class ComputersColumns : CommonClientColumns
    {
        /// <summary>
        /// AuthenticationStatus is declared again in UsersColumns and MobileColumns, and the token
        /// and symmetric key names again in UsersColumns, with identical text. Each class holds its
        /// own copy, so changing a value here leaves the others as they are.
        /// </summary>
        public const string AuthenticationToken = "AuthenticationToken";
        public const string AuthenticationSymmetricKey = "AuthenticationSymmetricKey";
        public const string AuthenticationStatus = "AuthenticationStatus";
        public const string AccessibleName = "AccessibleName";
        
        // policies

        public const string EffectivePolicyID = "EffectivePolicyID";
        /// <summary>
        /// The effective policy group has five keys, including Type. The UpdatedMachine and
        /// UpdatedUser groups below repeat the ID, Version, Name and LastUpdate suffixes but have
        /// no Type key.
        /// </summary>
        public const string EffectivePolicyVersion = "EffectivePolicyVersion";
        public const string EffectivePolicyName = "EffectivePolicyName";
        public const string EffectivePolicyLastUpdate = "EffectivePolicyLastUpdate";
        public const string EffectivePolicyType = "EffectivePolicyType";

        public const string UpdatedMachinePolicyID = "UpdatedMachinePolicyID";
        public const string UpdatedMachinePolicyVersion = "UpdatedMachinePolicyVersion";
        public const string UpdatedMachinePolicyName = "UpdatedMachinePolicyName";
        public const string UpdatedMachinePolicyLastUpdate = "UpdatedMachinePolicyLastUpdate";
        public const string UpdatedUserPolicyID = "UpdatedUserPolicyID";
        public const string UpdatedUserPolicyVersion = "UpdatedUserPolicyVersion";
        public const string UpdatedUserPolicyName = "UpdatedUserPolicyName";
        public const string UpdatedUserPolicyLastUpdate = "UpdatedUserPolicyLastUpdate";
        
        // one time password
        
        public const string Period1Seed = "Period1Seed";
        /// <summary>
        /// Five Seed and Length pairs, Period1 through Period5, are written out one by one rather
        /// than built from an index, so adding another period means adding both of its constants.
        /// </summary>
        public const string Period1Length = "Period1Length";
        public const string Period2Seed = "Period2Seed";
        public const string Period2Length = "Period2Length";
        public const string Period3Seed = "Period3Seed";
        public const string Period3Length = "Period3Length";
        public const string Period4Seed = "Period4Seed";
        public const string Period4Length = "Period4Length";
        public const string Period5Seed = "Period5Seed";
        public const string Period5Length = "Period5Length";
        /// <summary>
        /// OtpNote and InitOTPDate belong to the same group but are not numbered per period.
        /// </summary>
        public const string OtpNote = "OtpNote";
        public const string InitOTPDate = "InitOTPDate";


        // encryption

        public const string EncryptionStatus = "EncryptionStatus";
        /// <summary>
        /// The encryptor policy keys (ID, Name, Type) are kept apart from the effective and
        /// inspector policy keys, so each feature names its policy reference under its own column.
        /// </summary>
        public const string EncryptionMachineKey = "EncryptionMachineKey";
        public const string EncryptionSecret1 = "EncryptionSecret1";
        public const string EncryptionSecret2 = "EncryptionSecret2";
        public const string EncryptionProgress = "EncryptionProgress";
        public const string EncryptionCompletedOn = "EncryptionCompletedOn";
        public const string EncryptionStartedOn = "EncryptionStartedOn";
        public const string EncryptorMachinePolicyID = "EncryptorMachinePolicyID";
        public const string EncryptorMachinePolicyName = "EncryptorMachinePolicyName";
        public const string EncryptorMachinePolicyType = "EncryptorMachinePolicyType";

        // inspector
        
        public const string InspectorEffectivePolicyID = "InspectorEffectivePolicyID";
        /// <summary>
        /// The inspector has its own effective and machine policy keys and its own log submission
        /// time, separate from LastLogSubmissionTime in the base.
        /// </summary>
        public const string InspectorEffectivePolicyName = "InspectorEffectivePolicyName";
        public const string InspectorEffectivePolicyType = "InspectorEffectivePolicyType";
        public const string InspectorMachinePolicyID = "InspectorMachinePolicyID";
        public const string InspectorMachinePolicyName = "InspectorMachinePolicyName";
        public const string InspectorLastLogSubmissionTime = "InspectorLastLogSubmissionTime";
        
        // Discovery

        public const string DiscoveryPolicyId = "DiscoveryPolicyId";
        /// <summary>
        /// DiscoveryPolicyId is spelled with "Id", while the other policy keys use "ID". The value
        /// matches the identifier, so callers must use it exactly as written.
        /// </summary>
        public const string DiscoveryPolicyName = "DiscoveryPolicyName";
        public const string DiscoveryStatus = "DiscoveryStatus";
        public const string DiscoveryDateOfLastScan = "DiscoveryDateOfLastScan";
        public const string DiscoveryScanRevision = "DiscoveryScanRevision";

        // settings

        public const string SettingsEffectivePolicyName = "SettingsEffectivePolicyName";
        /// <summary>
        /// Only policy names are defined for settings, with no ID or type keys, unlike the other
        /// policy groups in this class.
        /// </summary>
        public const string SettingsMachinePolicyName = "SettingsMachinePolicyName";
    }


    /// <summary>
    /// Computer keys that do not derive from CommonClientColumns, so shared keys such as PK or Name
    /// cannot be reached through this class.
    /// </summary>
    public abstract class ComputersVirtualColumns
    {
        public const string ShortName = "ShortName";
        public const string HostName = "HostName";
        public const string OSInfo = "OSInfo";
        public const string Status = "Status";
        public const string Domain = "Domain";
        public const string LdapPath = "LdapPath";
        public const string Encryption = "Encryption";
        public const string SuspensionStatus = "SuspensionStatus";
        public const string HostPKey = "HostPKey";
        public const string HardwareType = "HardwareType";
    }

    /// <summary>
    /// The SID here and the SID in GroupsColumns are separate constants with the same text.
    /// </summary>
    public abstract class UsersColumns : CommonClientColumns
    {
        public const string UserId = "UserId";
        public const string UserType = "UserType";
        public const string AuthenticationToken = "AuthenticationToken";
        public const string PkiToken = "PkiToken";
        public const string AuthenticationSymmetricKey = "AuthenticationSymmetricKey";
        public const string AuthenticationStatus = "AuthenticationStatus";
       
        public const string LastUserPolicyName = "LastUserPolicyName";
        public const string LastLoggedOnMachine = "LastLoggedOnMachine";
        public const string NetBiosName = "NetBiosName";
        public const string SID = "SID";
        public const string ActualNetBiosName = "ActualNetBiosName";
    }

    /// <summary>
    /// Of the mobile keys, only AuthenticationStatus overlaps with the computer and user sets, and
    /// it has the same text there.
    /// </summary>
    public abstract class MobileColumns : CommonClientColumns
    {
        public const string DeviceType = "DeviceType";
        public const string DeviceId = "DeviceId";
        public const string AuthenticationMethod = "AuthenticationMethod";
        public const string AuthenticationStatus = "AuthenticationStatus";
        public const string DeviceComponents = "DeviceComponents";
        public const string MobilePolicyName = "MobilePolicyName";
    }

    /// <summary>
    /// Type and Types differ only by a trailing s and name separate keys, so mixing them up still
    /// compiles but selects the other column.
    /// </summary>
    public abstract class ContainerColumns : CommonClientColumns
    {
        public const string PathPKs = "PathPKs";
        public const string Type = "Type";
        public const string Types = "Types";
        public const string LevelType = "LevelType";
        public const string IsVirtual = "IsVirtual";
    }

    /// <summary>
    /// Group keys add only SID and Description to the shared base set.
    /// </summary>
    public abstract class GroupsColumns : CommonClientColumns
    {
        public const string SID = "SID";
        public const string Description = "Description";
    }
}
