/*
 * Wraps one XML element that holds an event as a flat set of string attributes, and gives typed
 * access to the well-known ones. Every property and the string indexer read or write attributes of
 * that one element through XmlUtils, so the element is the only instance state and nothing is
 * cached; ToXml and ToString expose it as it stands. The nested enums name event ids, scopes,
 * types and sub-codes, which are stored as decimal numbers, while the nested Attributes class
 * holds the attribute keys and the standard key sets for raw client events. Timestamps are written
 * and parsed with one shared DateTimeFormatInfo built in the static constructor, so writer and
 * reader agree on the text form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Events
{
	/// <summary>
	/// EventElement wrapper class, adds comfort methods for handling EventElement entries. 
	/// </summary>
	public class Event
	{
		/// <summary>
		/// Copied into ShortDatePattern of the shared format object by the static constructor, so
		/// it sets how the date part of timestamp attributes is written and parsed.
		/// </summary>
		public const string DateFormat = "yyyy/MM/dd";
		/// <summary>
		/// Copied into ShortTimePattern of the shared format object by the static constructor.
		/// </summary>
		public const string TimeFormat = "HH:mm:ss";
		/// <summary>
		/// Element name used by every constructor that builds a fresh element; it is assigned from
		/// ClientEventConstants in the static constructor, so it is a runtime value and not a
		/// compile-time constant.
		/// </summary>
		public static readonly string EventXmlTag;
		/// <summary>
		/// Like the other static readonly strings and numbers of this class, assigned once in the
		/// static constructor rather than by an initializer.
		/// </summary>
		public static readonly string MultivalueDelimiter;

		public static readonly string NoUser;

		/// <summary>
		/// Sequence number bounds, copied from ClientEventConstants by the static constructor.
		/// </summary>
		public static readonly uint MaxSequenceNumber;
		public static readonly uint MinSequenceNumber;

		public static readonly string ContentInspectionCookiePrefix;
		public static readonly string ContentInspectionUrlPrefix;

		/// <summary>
		/// Enum of the event types.
		/// </summary>
		public enum Ids : ulong
		{
			/// <summary>
			/// Stored in the Id attribute as a decimal ulong. Values are not a bit mask: early
			/// members are single bits, but others such as 0x70000003 set several bits, and the
			/// server range starts above 32 bits. Each member carries a DispatchedEventID, a ushort
			/// kept apart from the enum value; many also carry a Licensing attribute naming an
			/// ApplicationFeatures value.
			/// </summary>
			[DispatchedEventID(1001)]
			ClientAllowed = 0x1,
			[DispatchedEventID(1002)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientAllowedEncrypted = 0x2000000,
			[DispatchedEventID(1003)]
			ClientReadOnly = 0x2,
			[DispatchedEventID(1004)]
			ClientRestricted = 0x4,
			[DispatchedEventID(1005)]
			ClientBlocked = 0x8,
			[DispatchedEventID(1006)]
			ClientRemoved = 0x10,
			[DispatchedEventID(1007)]
			ClientStartedLogging = 0x20,
			[DispatchedEventID(1008)]
			ClientSentEvents = 0x40,
			[DispatchedEventID(1009)]
			ClientFailedToSendEvents = 0x80,
			[DispatchedEventID(1010)]
			ClientPolicyUpdated = 0x100,
			[DispatchedEventID(1011)]
			ClientPolicyUpdateFailed = 0x200,
			[DispatchedEventID(1012)]
			ClientInternalError = 0x400,
			[DispatchedEventID(1013)]
			ClientAdminSuspended = 0x200000,
			[DispatchedEventID(1014)]
			ClientSuspensionFailure = 0x4000,
			[DispatchedEventID(1015)]
			ClientSuspended = 0x2000,
			[DispatchedEventID(1016)]
			ClientResumed = 0x8000,
			[DispatchedEventID(1017)]
			ClientInstalled = 0x10000,
			[DispatchedEventID(1018)]
			ClientUninstalled = 0x20000,
			[DispatchedEventID(1019)]
			ClientUninstallFailure = 0x40000,
			[DispatchedEventID(1020)]
			ClientStatus = 0x100000,
			[DispatchedEventID(1021)]
			ClientBadAdminPwd = 0x400000,
			[DispatchedEventID(1022)]
			ClientTampering = 0x80000,
			[Licensing(ApplicationFeatures.Protector)]
			[DispatchedEventID(1023)]
			ClientContentInspectionWarning = 0x70000003,
			[DispatchedEventID(1024)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientSetEncryptionPassword = 0x4000000,
			[Licensing(ApplicationFeatures.Protector)]
			[DispatchedEventID(1025)]
			ClientFileLimitExceeded = 0x800,
			[Licensing(ApplicationFeatures.Protector)]
			[DispatchedEventID(1026)]
			ClientDiskSizeExceeded = 0x1000,
			[DispatchedEventID(1027)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientEncryptionInitialized = 0x8000000,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(1028)]
			ClientEncryptionTerminated = 0x10000000,
			[DispatchedEventID(1029)]
			[Licensing(ApplicationFeatures.Protector)]
			ClientFileCacheSizeExceeded = 0x70000001,
			[Licensing(ApplicationFeatures.Protector)]
			[DispatchedEventID(1030)]
			ClientFileCacheResumed = 0x70000002,
			[DispatchedEventID(1031)]
			ClientHostNameChanged = 0x40001,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(2001)]
			ClientIHDEEncryptionStarted = 0x70000005,
			[DispatchedEventID(2002)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientIHDEEncryptionFinished = 0x70000007,
			[DispatchedEventID(2003)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientIHDEDecryptionStarted = 0x70000008,
			[DispatchedEventID(2004)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientIHDEDecryptionFinished = 0x7000000A,
			[DispatchedEventID(2005)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientIHDEAccessPwdChanged = 0x7000000B,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(2006)]
			ClientIHDEBadAccessPwd = 0x7000000C,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(2007)]
			ClientIHDENotAuthenticatedAccess = 0x7000000D,
			[DispatchedEventID(2008)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientIHDEAccessPwdReset = 0x7000000E,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(2009)]
			ClientIHDEAccessOtpUsed = 0x7000000F,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(2010)]
			ClientIHDEPartiallyEncrypted = 0x70000010,
			[DispatchedEventID(2011)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientIHDENotEncrypted = 0x70000011,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(2012)]
			ClientIHDEOSNotSupported = 0x70000020,
			[DispatchedEventID(2013)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientIHDEUserEnrolled = 0x70000012,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(2014)]
			ClientIHDETechnicianUserAccess = 0x70000013,
			[DispatchedEventID(2015)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ClientIHDEUserAuthenticationFailed = 0x70000014,
			/// <summary>
			/// Values in this group rise by one per member from 0xAB9ADDEA; the group continues
			/// further down at 0xAB9ADDF9 with dispatched number 3016.
			/// </summary>
			[DispatchedEventID(3001)]
			[Licensing(ApplicationFeatures.InspectorEndpoint)]
			ClientDataShadowError = 0xAB9ADDEA,
			[DispatchedEventID(3002)]
			ClientCertificateStoreTampered = 0xAB9ADDEB,
			[Licensing(ApplicationFeatures.InspectorEndpoint)]
			[DispatchedEventID(3003)]
			ClientAskUserProceed = 0xAB9ADDEC,
			[Licensing(ApplicationFeatures.InspectorEndpoint)]
			[DispatchedEventID(3004)]
			ClientAskUserAbort = 0xAB9ADDED,
			[Licensing(ApplicationFeatures.Discoverer)]
			[DispatchedEventID(3005)]
			ClientDiscoveryScanStart = 0xAB9ADDEE,
			[DispatchedEventID(3006)]
			[Licensing(ApplicationFeatures.Discoverer)]
			ClientDiscoveryScanEnd = 0xAB9ADDEF,
			[Licensing(ApplicationFeatures.Discoverer)]
			[DispatchedEventID(3007)]
			ClientDiscoveryScanStopped = 0xAB9ADDF0,
			[Licensing(ApplicationFeatures.Discoverer)]
			[DispatchedEventID(3008)]
			ClientDiscoveryScanData = 0xAB9ADDF1,
			[Licensing(ApplicationFeatures.InspectorEndpoint)]
			[DispatchedEventID(3009)]
			ClientScannedApplication = 0xAB9ADDF2,
			[Licensing(ApplicationFeatures.InspectorEndpoint)]
			[DispatchedEventID(3010)]
			ClientApplicationHits = 0xAB9ADDF3,
			[Licensing(ApplicationFeatures.InspectorEndpoint)]
			[DispatchedEventID(3011)]
			ClientProtectedApplicationPluginTampered = 0xAB9ADDF4,
			[DispatchedEventID(3012)]
			[Licensing(ApplicationFeatures.InspectorEndpoint)]
			ClientClassifyProceed = 0xAB9ADDF5,
			[Licensing(ApplicationFeatures.InspectorEndpoint)]
			[DispatchedEventID(3013)]
			ClientClassifyAbort = 0xAB9ADDF6,
			[DispatchedEventID(3014)]
			[Licensing(ApplicationFeatures.InspectorEndpoint)]
			ClientEncryptFileProceed = 0xAB9ADDF7,
			[Licensing(ApplicationFeatures.InspectorEndpoint)]
			[DispatchedEventID(3015)]
			ClientEncryptFileAbort = 0xAB9ADDF8,
			[DispatchedEventID(4001)]
			DeviceStatusChanged = 0x70002000,
			[DispatchedEventID(4002)]
			DevicePasswordResetGranted = 0x70002002,
			[DispatchedEventID(4003)]
			DevicePasswordConnected = 0x70002003,
			/// <summary>
			/// Mobile ids count up by one from 0x80000000; more of this group follows at 0x80000007
			/// with dispatched numbers from 5008.
			/// </summary>
			[DispatchedEventID(5001)]
			MobileDeviceAuthenticated = 0x80000000,
			[DispatchedEventID(5002)]
			MobileDeviceAuthenticationFailed = 0x80000001,
			[DispatchedEventID(5003)]
			MobileDeviceNotAuthentication = 0x80000002,
			[DispatchedEventID(5004)]
			MobileDeviceLocked = 0x80000003,
			[DispatchedEventID(5005)]
			MobileDevicePending = 0x80000004,
			[DispatchedEventID(5006)]
			MobileDeviceApproved = 0x80000005,
			[DispatchedEventID(5007)]
			MobileDeviceDeleted = 0x80000006,
			/// <summary>
			/// Server ids sit above 32 bits, so they keep their identity only because the setter
			/// writes the full ulong; cast to uint, 0x100000000 becomes 0 and 0x100000001 becomes
			/// 1, the value of ClientAllowed.
			/// </summary>
			[DispatchedEventID(32001)]
			ServerMissingEvents = 0x100000000L,
			[DispatchedEventID(32002)]
			ServerCorruptedEventBuffer = 0x200000000L,
			[DispatchedEventID(32003)]
			ServerAdminLogin = 0x400000000L,
			[DispatchedEventID(32004)]
			ServerAdminLogout = 0x800000000L,
			[DispatchedEventID(32005)]
			ServerPolicySaved = 0x1000000000L,
			[DispatchedEventID(32006)]
			ServerPolicyPublished = 0x2000000000L,
			[DispatchedEventID(32007)]
			ServerPolicyDeleted = 0x2000000001L,
			[DispatchedEventID(32008)]
			ServerConfigChanged = 0x4000000000L,
			[DispatchedEventID(32009)]
			ServerPolicyConfigChanged = 0x8000000000L,
			[DispatchedEventID(32010)]
			ServerLicensing = 0x10000000000L,
			[DispatchedEventID(32011)]
			ServerGeneratedSuspendPwd = 0x20000000000L,
			[DispatchedEventID(32012)]
			ServerManualLogsBackupPerformed = 0x20000000001L,
			[DispatchedEventID(32013)]
			ServerManualLogsBackupFailed = 0x20000000002L,
			[DispatchedEventID(32014)]
			ServerManualConfigBackupPerformed = 0x20000000003L,
			[DispatchedEventID(32015)]
			ServerManualConfigBackupFailed = 0x20000000004L,
			[DispatchedEventID(32016)]
			ServerScheduledLogsBackupPerformed = 0x20000000005L,
			[DispatchedEventID(32017)]
			ServerScheduledLogsBackupFailed = 0x20000000006L,
			[DispatchedEventID(32018)]
			ServerScheduledConfigBackupPerformed = 0x20000000007L,
			[DispatchedEventID(32019)]
			ServerScheduledConfigBackupFailed = 0x20000000008L,
			[DispatchedEventID(32020)]
			ServerEmergencyPurgingPerformed = 0x20000000009L,
			[DispatchedEventID(32021)]
			ServerFileShadowsDownloaded = 0x2000000000AL,
			[DispatchedEventID(32022)]
			ServerRepositoryPurgingPerformed = 0x2000000000BL,
			[DispatchedEventID(32023)]
			ServerScheduledReportFailed = 0x2000000000FL,
			/// <summary>
			/// Despite the Client prefix, these ids are single bits above 32 bits, in the same
			/// range as the server ids.
			/// </summary>
			[DispatchedEventID(32024)]
			ClientProcessKilled = 0x40000000000L,
			[DispatchedEventID(32025)]
			ClientFileNotVerified = 0x80000000000L,
			[DispatchedEventID(32026)]
			ClientInvalidPolicy = 0x100000000000L,
			[Licensing(ApplicationFeatures.Protector)]
			[DispatchedEventID(32027)]
			ClientContentInspectionMissingFiles = 0x200000000000L,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(32028)]
			ServerAuthenticationStatusReset = 0x20000000010L,
			/// <summary>
			/// 0x100000001 is ServerMissingEvents plus one, so it shares that member's high bit, as
			/// its neighbours up to 0x100000004 do; within this range only the exact value tells
			/// ids apart.
			/// </summary>
			[DispatchedEventID(32029)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ServerAuthenticationUserFailure = 0x100000001L,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(32030)]
			ServerAuthenticationMachineFailure = 0x100000002L,
			[DispatchedEventID(32031)]
			ServerDeleteNotInDomainClientsPerformed = 0x100000003L,
			[DispatchedEventID(32032)]
			DomainSyncDone = 0x100000004L,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(33001)]
			ServerIHDEAccessPwdResetKeyGranted = 0x2000000000CL,
			[DispatchedEventID(33002)]
			[Licensing(ApplicationFeatures.Encryptor)]
			ServerIHDEAccessOtpGranted = 0x2000000000DL,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(33003)]
			ServerIHDEDataRecoveryKeyGranted = 0x2000000000EL,
			[Licensing(ApplicationFeatures.Protector)]
			[DispatchedEventID(33004)]
			ServerDeviceAccessKeyGranted = 0x20000000011L,
			[Licensing(ApplicationFeatures.Discoverer)]
			[DispatchedEventID(3016)]
			ClientDiscoveryIncident = 0xAB9ADDF9,
			[Licensing(ApplicationFeatures.Discoverer)]
			[DispatchedEventID(3017)]
			ClientDiscoveryWriteToEFI = 0xAB9ADDFA,
			[Licensing(ApplicationFeatures.Discoverer)]
			[DispatchedEventID(3018)]
			ClientDiscoveryWriteToEFIError = 0xAB9ADDFB,
			[Licensing(ApplicationFeatures.Discoverer)]
			[DispatchedEventID(3019)]
			ClientFileCopiedToEFI = 0xAB9ADDFC,
			[Licensing(ApplicationFeatures.Discoverer)]
			[DispatchedEventID(3020)]
			ClientFileCopiedToEFIError = 0xAB9ADDFD,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6001)]
			ClientFileEncrypted = 0x70004001,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6002)]
			ClientFileDecrypted = 0x70004002,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6003)]
			ClientFileTranscoded = 0x70004003,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6004)]
			ClientProcessTerminatedByFileEncryptionRequest = 0x70004004,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6005)]
			ClientMailMessageEncrypted = 0x70004005,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6006)]
			ClientMailMessageDecrypted = 0x70004006,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6007)]
			ClientUserChoseEncryptionForALLEFI = 0x70004007,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6008)]
			ClientUserChoseEncryptionForPDFPrintout = 0x70004008,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6009)]
			ClientUserChoseEncryptionForXPSPrintout = 0x70004009,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6010)]
			ClientUserChoseEncryptionForPDFXPSandEFI = 0x7000400A,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6011)]
			ClientUserChoseEncryptionForEFIonly = 0x7000400B,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6012)]
			ClientUserChoseEncryptionForUserTagging = 0x7000400C,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6013)]
			ClientUserChoseFileEncryption = 0x7000400D,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6014)]
			ClientDownloadedUnencryptedFile = 0x7000400E,
			[Licensing(ApplicationFeatures.Encryptor)]
			[DispatchedEventID(6015)]
			ClientEncryptionError = 0x7000400F,
			[DispatchedEventID(5008)]
			MobileAppDetected = 0x80000007,
			[DispatchedEventID(5009)]
			MobileAppProtected = 0x80000008,
			[DispatchedEventID(5010)]
			MobileAppUserNotified = 0x80000009,
			[DispatchedEventID(32033)]
			ServerDecryptionRequested = 0x20000000012L,
			[DispatchedEventID(32034)]
			ServerProtectedIntegrityRequested = 0x20000000013L,
			// The agent service's names of the events above.
			[DispatchedEventID(1010)]
			PolicyUpdated = ClientPolicyUpdated,
			/// <summary>
			/// Aliases share their target's value, so a stored id cannot say which name was used,
			/// and ToString on such a value may return any of the names. Each alias repeats its
			/// target's dispatched number; both this name and LogError give 1012.
			/// </summary>
			[DispatchedEventID(1012)]
			EventDispatcherError = ClientInternalError,
			[DispatchedEventID(1012)]
			LogError = ClientInternalError,
			[DispatchedEventID(1009)]
			EventsTransmissionError = ClientFailedToSendEvents,
			[DispatchedEventID(1022)]
			CaltavexDataProtectionErrors = ClientTampering,
			[DispatchedEventID(1022)]
			CertificateStoreTampering = ClientTampering,
			[DispatchedEventID(1022)]
			CertificateStoreTamperingDetected = ClientTampering,
			[DispatchedEventID(1020)]
			DPStatus = ClientStatus,
			[DispatchedEventID(1017)]
			InstallationNewUpgrade = ClientInstalled,
			[DispatchedEventID(1031)]
			MachineChangedComputerName = ClientHostNameChanged,
		};

		/// <summary>
		/// Marks an Ids member with its dispatched number. AttributeUsage limits it to fields,
		/// which is how enum members appear to reflection, and because AllowMultiple keeps its
		/// default, each member can carry only one. The ushort parameter caps the number at 65535;
		/// the largest used above, 33004, fits.
		/// </summary>
		[AttributeUsage(AttributeTargets.Field)]
		public class DispatchedEventIDAttribute : Attribute
		{
			public DispatchedEventIDAttribute(ushort id)
			{
				Id = id;
			}
			/// <summary>
			/// Set only through the constructor; the private setter keeps it fixed once the
			/// attribute exists.
			/// </summary>
			public ushort Id { get; private set; }
		}

		/// <summary>
		/// Holds only static attribute keys: abstract plus a protected constructor keep it from
		/// being instantiated while still allowing subclasses. Static readonly fields are
		/// initialized in textual order, so every field built from others, such as the Processing
		/// keys and the Raw key sets, must stay below the fields it uses; moved above them, it
		/// would read null.
		/// </summary>
		public abstract class Attributes
		{
			protected Attributes() { }

			/// <summary>
			/// Keys read from ClientEventConstants.EventAttributes at type initialization are
			/// static readonly, not const, so they cannot serve as switch case labels or attribute
			/// arguments.
			/// </summary>
			public static readonly string HeaderClientId = ClientEventConstants.EventAttributes.HeaderClientId;
			public static readonly string HeaderClientVersion = ClientEventConstants.EventAttributes.HeaderClientVersion;
			public static readonly string HeaderClientBuildNumber = ClientEventConstants.EventAttributes.HeaderClientBuildNumber;
			public static readonly string HeaderClientHost = ClientEventConstants.EventAttributes.HeaderClientHost;
			public static readonly string HeaderAgentType = ClientEventConstants.EventAttributes.HeaderAgentType;
			public static readonly string HeaderOSName = ClientEventConstants.EventAttributes.HeaderOSName;
			public static readonly string HeaderOSServicePack = ClientEventConstants.EventAttributes.HeaderOSSerivcePack;
			/// <summary>
			/// Literal keys like this one sit beside keys taken from ClientEventConstants; both
			/// kinds end up as attribute names on the event element, so each must be a valid XML
			/// attribute name.
			/// </summary>
			public static readonly string HeaderHardwareType = "HWTP";

			public static readonly string Id = ClientEventConstants.EventAttributes.Id;
			public static readonly string Type = ClientEventConstants.EventAttributes.Type;
			public static readonly string Scope = ClientEventConstants.EventAttributes.Scope;
			public static readonly string Sequence = ClientEventConstants.EventAttributes.Sequence;
			public static readonly string User = ClientEventConstants.EventAttributes.User;
			public static readonly string EventTimeGMT = ClientEventConstants.EventAttributes.EventTimeGMT;
			public static readonly string EventTimeLocal = ClientEventConstants.EventAttributes.EventTimeLocal;
			public static readonly string EventContentInspectionStatus = ClientEventConstants.EventAttributes.EventContentInspectionStatus;
			public static readonly string PolicyBodies = "GPB";
			public static readonly string EffectivePolicies = "GEP";
			public static readonly string MachinePolicies = "GMP";
			public static readonly string CustomGroup = ClientEventConstants.EventAttributes.CustomGroup;
			public static readonly string PolicyId = ClientEventConstants.EventAttributes.PolicyId;
			public static readonly string PolicyRevision = ClientEventConstants.EventAttributes.PolicyRevision;
			public static readonly string PolicyName = ClientEventConstants.EventAttributes.PolicyName;
			public static readonly string PolicyType = ClientEventConstants.EventAttributes.PolicyType;
			public static readonly string DeviceDescription = ClientEventConstants.EventAttributes.DeviceDescription;
			public static readonly string DeviceInfo = ClientEventConstants.EventAttributes.DeviceInfo;
			public static readonly string Port = ClientEventConstants.EventAttributes.Port;
			public static readonly string BuiltinGroup = ClientEventConstants.EventAttributes.BuiltinGroup;
			public static readonly string HostClass = ClientEventConstants.EventAttributes.HostClass;
			public static readonly string DeviceHardwareId = ClientEventConstants.EventAttributes.DeviceHardwareId;
			public static readonly string DeviceInstanceId = ClientEventConstants.EventAttributes.DeviceInstanceId;
			public static readonly string IP4Address = ClientEventConstants.EventAttributes.IPV4Address;
			public static readonly string DiskSize = ClientEventConstants.EventAttributes.DiskSize;
			public static readonly string DriveLetter = ClientEventConstants.EventAttributes.DriveLetter;
			public static readonly string FileName = ClientEventConstants.EventAttributes.FileName;
			public static readonly string FileExtension = ClientEventConstants.EventAttributes.FileExtension;
			public static readonly string FileSize = ClientEventConstants.EventAttributes.FileSize;
			public static readonly string FileCreationGMT = ClientEventConstants.EventAttributes.FileCreationGMT;
			public static readonly string FileModificationGMT = ClientEventConstants.EventAttributes.FileModificationGMT;
			public static readonly string FileOperation = ClientEventConstants.EventAttributes.FileOperation;
			public static readonly string FileTypeName = ClientEventConstants.EventAttributes.FileTypeGroupName;
			public static readonly string ContentInspectionResult = ClientEventConstants.EventAttributes.ContentInspectionResult;
			public static readonly string ContentInspectionDetails = ClientEventConstants.EventAttributes.ContentInspectionDetails;
			public static readonly string ContentInspectionUrlCookie = ClientEventConstants.EventAttributes.ContentInspectionUrlCookie;
			public static readonly string FileAccessGMT = ClientEventConstants.EventAttributes.FileAccessGMT;
			public static readonly string FileAccessLocal = ClientEventConstants.EventAttributes.FileAccessLocal;
			public static readonly string FileRemoteAccessGMT = ClientEventConstants.EventAttributes.FileRemoteAccessGMT;
			public static readonly string FileRemoteAccessLocal = ClientEventConstants.EventAttributes.FileRemoteAccessLocal;
			public static readonly string RemoteComputer = ClientEventConstants.EventAttributes.RemoteComputer;
			public static readonly string RemoteUser = ClientEventConstants.EventAttributes.RemoteUser;
			public static readonly string SSID = ClientEventConstants.EventAttributes.SSID;
			public static readonly string MAC = ClientEventConstants.EventAttributes.MAC;
			public static readonly string NetworkEncrypt = ClientEventConstants.EventAttributes.NetworkEncrypt;
			public static readonly string NetworkAuth = ClientEventConstants.EventAttributes.NetworkAuth;
			public static readonly string VolumeLabel = ClientEventConstants.EventAttributes.VolumeLabel;
			public static readonly string ShortMediaFingerprint = ClientEventConstants.EventAttributes.ShortMediaFingerprint;
			public static readonly string LongMediaFingerprint = ClientEventConstants.EventAttributes.LongMediaFingerprint;
			public static readonly string SubmitTypeFailed = ClientEventConstants.EventAttributes.SubmitTypeFailed;
			public static readonly string SuspensionDuration = ClientEventConstants.EventAttributes.SuspensionDuration;
			public static readonly string MissedEventsFirstGMT = ClientEventConstants.EventAttributes.MissedEventsFirstGMT;
			public static readonly string MissedEventsFirstSequence = ClientEventConstants.EventAttributes.MissedEventsFirstSequence;
			public static readonly string TamperingCode = ClientEventConstants.EventAttributes.TamperingCode;
			public static readonly string Details = ClientEventConstants.EventAttributes.Details;
			public static readonly string FileShadowingFingerprint = ClientEventConstants.EventAttributes.FileShadowingFingerprint;
			public static readonly string FileShadowingEncryptionKey = ClientEventConstants.EventAttributes.FileShadowingEncryptionKey;
			public static readonly string FileShadowingInitializationVector = ClientEventConstants.EventAttributes.FileShadowingInitializationVector;
			public static readonly string FileShadowingFlags = ClientEventConstants.EventAttributes.FileShadowingFlags;
			public static readonly string IHDEMachineKey = ClientEventConstants.EventAttributes.IHDEMachineKey;
			public static readonly string IHDESecret1 = ClientEventConstants.EventAttributes.IHDESecret1;
			public static readonly string IHDESecret2 = ClientEventConstants.EventAttributes.IHDESecret2;
			public static readonly string IHDEProgress = ClientEventConstants.EventAttributes.IHDEProgress;
			public static readonly string IHDEStatus = ClientEventConstants.EventAttributes.IHDEStatus;
			public static readonly string IHDEEncryptionStartTime = ClientEventConstants.EventAttributes.IHDEEncryptionStartTime;
			public static readonly string IHDEEncryptionCompletionTime = ClientEventConstants.EventAttributes.IHDEEncryptionCompletionTime;
			public static readonly string AVScanResult = ClientEventConstants.EventAttributes.AVScanResult;

			public static readonly string ApplicationControlAction = "ACA";

			public static readonly string DataControlIncidentData = "DCD";
			public static readonly string SecurityIncidentIdentifier = "SII";
			public static readonly string SecurityIncidentOverrideInformation = "SIO";

			public static readonly string ApplicationControlModifier = "ACM";
			public static readonly string ApplicationControlPermission = "ACP";
			public static readonly string ApplicationControlRuleId = "ACI";
			public static readonly string ApplicationControlRuleRevision = "ACR";
			public static readonly string ApplicationControlAppDescription = "ACD";
			public static readonly string ApplicationControlDataShadowUid = "ACU";
			public static readonly string ApplicationControlAppSignature = "ACS";

			public static readonly string CertificateStoreTamperingCertificateAdded = "CSTA";

			public static readonly string ProtectedApplicationTamperedProcessName = "PAPN";

			public static readonly string DataControlClassificationRuleTypes = "DCR";
			public static readonly string DataControlChannel = "DCC";
			public static readonly string DataControlApplicationChannel = "DCA";
			public static readonly string DataControlMonitoringLevel = "DCM";
			public static readonly string DataControlChannelName = "DCN";
			public static readonly string DataControlRules = "DRT";
			public static readonly string DataControlUserJustificationText = "DCUJ";
			public static readonly string DataControlUserSetUrgency = "DCUE";
			public static readonly string DataControlUserInsertedFreeText = "DCUT";
			public static readonly string DataControlClassificationNames = "DCT";
			public static readonly string DataControlSecondaryClassificationNames = "DCSC";
			public static readonly string DataControlUserAction = "DCUA";
			public static readonly string DataControlMailTo = "DCMT";
			public static readonly string DataControlMailFrom = "DCMF";
			public static readonly string DataControlMailCc = "DCMC";
			public static readonly string DataControlMailBcc = "DCMB";
			public static readonly string DataControlMailSubject = "DCMS";
			public static readonly string DataControlMailAttachmentsNumber = "DCMAN";
			public static readonly string DataControlMailAttachmentsNames = "DCMA";
			public static readonly string DataControlWebmailServiceName = "DCWN";
			public static readonly string DataControlMailPriority = "DCMP";
			public static readonly string DataControlWebDestinationURL = "DCWU";
			public static readonly string DataControlWebReferrerURL = "DCWRU";
			public static readonly string DataControlNetworkShareDestination = "DCND";
			public static readonly string DataControlDestinationDisplayName = "DCDN";
			public static readonly string DataControlPrinterName = "DCPN";
			public static readonly string DataControlApplicationName = "DCAN";
			public static readonly string DataControlApplicationGroupName = "DCAG";
			public static readonly string DataControlKeywords = "DCKW";
			public static readonly string PolicyRevisions = "PLRS";
			public static readonly string PolicyIds = "PIDS";
			public static readonly string DataControlPrimaryClassificationId = "DCPI";
			public static readonly string UserClassificationRules = "UCR";
			public static readonly string DataControlSecurityRuleName = "DCSRN";
			public static readonly string DataControlClassifySuccesses = "DCCS";
			public static readonly string DataControlClassifyAdded = "DCCA";
			public static readonly string DataControlClassifyRemoved = "DCCR";
			public static readonly string DataControlSensitivityLevel = "DCSL";
			public static readonly string UserClassificationId = "UCI";
			public static readonly string UserClassificationName = "UCN";
			public static readonly string UserClassificationEvaluated = "UCE";
			public static readonly string UserClassificationAutomaticResult = "UCAR";
			public static readonly string UserClassificationUserDecision = "UCUD";
			
			/// <summary>
			/// Keys for resolved application data; no typed property covers them, so their values
			/// are read and written only as raw text through the indexer.
			/// </summary>
			public static readonly string ApplicationResolverFieldExeName = "ARENA";
			public static readonly string ApplicationResolverFieldExeSize = "ARES";
			public static readonly string ApplicationResolverFieldExeCompanyName = "ARECN";
			public static readonly string ApplicationResolverFieldExeVersion = "AREV";
			public static readonly string ApplicationResolverFieldExeDescription = "AREDSC";
			public static readonly string ApplicationResolverFieldExeInternalName = "AREIN";
			public static readonly string ApplicationResolverFieldExeOriginalName = "AREON";
			public static readonly string ApplicationResolverFieldExeHash = "AREH";
			public static readonly string ApplicationResolverFieldCertPublisher = "ARCPUB";
			public static readonly string ApplicationResolverFieldCertIssuedTo = "ARCIT";
			public static readonly string ApplicationResolverFieldAppName = "ARANA";
			public static readonly string ApplicationResolverFieldAppProductName = "ARAPN";
			public static readonly string ApplicationResolverFieldAppProductCode = "ARAPC";
			public static readonly string ApplicationResolverFieldAppVersion = "ARAV";
			public static readonly string ApplicationResolverFieldAppManufacturer = "ARAMA";
			public static readonly string ApplicationResolverFieldAppContact = "ARACO";
			public static readonly string ApplicationResolverFieldAppWebSite = "ARAWS";
			public static readonly string ApplicationResolverFieldInstallPath = "ARIP";
			public static readonly string ApplicationResolverFieldInstallType = "ARIT";
			public static readonly string ApplicationResolverFieldAppGUID = "ARGU";
			public static readonly string ApplicationResolverFieldPublisherInfo = "ARPI";
			public static readonly string ApplicationResolverFieldIsMsiSigned = "ARMSG";
			public static readonly string ApplicationResolverFieldFileHash = "ARFH";
			public static readonly string ApplicationResolverFieldMsiSize = "ARMSI";
			public static readonly string ApplicationResolverFieldMsiVersion = "ARMV";
			public static readonly string ApplicationResolverFieldDataAutorization = "ARADA";
			public static readonly string ApplicationResolverFieldExePublisher = "AREPUB";
			public static readonly string ApplicationResolverFieldFilePath = "ARFP";
			public static readonly string ApplicationResolverFieldIsExeSigned = "ARES";
			public static readonly string ApplicationResolverFieldExeDataAutorization = "AREDA";
			public static readonly string ApplicationResolverFieldParentApplicationHash = "ARPA";

			public static readonly string DiscoveryFilePath = "DSCFP";

			public static readonly string SecureDeviceStatus = "DSTA";

			public static readonly string EventEncodingOffset = "EEO";
			public static readonly string EventEncodingLength = "EEL";

			public static readonly string ProcessingTime = "PPT";
			public static readonly string ProcessingTextSearch = "PSR";

			/// <summary>
			/// Prefix for keys derived from header keys; ProcessingHardwareType below is "P" +
			/// "HWTP", giving "PHWTP".
			/// </summary>
			public static readonly string ProcessingPrefix = "P";
			/// <summary>
			/// Concatenated at type initialization, after ProcessingPrefix and the header key above
			/// have been assigned; this is why the prefix must stay declared before these fields.
			/// </summary>
			public static readonly string ProcessingClientId = ProcessingPrefix + HeaderClientId;
			public static readonly string ProcessingClientHost = ProcessingPrefix + HeaderClientHost;
			public static readonly string ProcessingClientVersion = ProcessingPrefix + HeaderClientVersion;
			public static readonly string ProcessingClientBuildNumber = ProcessingPrefix + HeaderClientBuildNumber;
			public static readonly string ProcessingClientOSName = ProcessingPrefix + HeaderOSName;
			public static readonly string ProcessingHardwareType = ProcessingPrefix + HeaderHardwareType;

			public static readonly string ProcessingDeviceVendor = "PDV";
			public static readonly string ProcessingDeviceModel = "PDM";
			public static readonly string ProcessingDeviceDistinctId = "PDD";
			public static readonly string ProcessingDevicePort = "PDP";

            public static readonly string ProcessingMissedEventsCount = "PMC";

			public static readonly string ProcessingDiscoveryRescanRevision = "PDRR";

			public static readonly string ContentInspectionTimeGMT = "CIG";
			public static readonly string ContentInspectionTimeLocal = "CIL";

			public static readonly string ProcessingConsoleHost = "PCH";
			public static readonly string FileShadowingPath = "FSP";
			public static readonly string FileShadowingFileName = "FSN";
			public static readonly string FileShadowingRepositoryId = "FRI";
			public static readonly string FileShadowingSizeOnRepository = "SOR";

			// Mobile device event keys 
			public static readonly string MobileDeviceType = "MDT";
			public static readonly string MobileDeviceId = "MDI";
			public static readonly string MobileDeviceAuthenticationMethod = "MDA";
			public static readonly string MobileDeviceUserAgent = "MUA";

			/// <summary>
			/// Keys every raw client event carries: id, type, scope, sequence, user and the two
			/// timestamps. The later Raw sets extend this array step by step.
			/// </summary>
			public static readonly string[] RawClientGeneralAttributes = new string[] { Id, Type, Scope, Sequence, User, EventTimeGMT, EventTimeLocal };

			/// <summary>
			/// Adds the policy keys to the general set. The result is cast to string[], so
			/// ListUtils.Merge must return a string array here, or type initialization fails with
			/// an InvalidCastException.
			/// </summary>
			private static readonly string[] _RawCommonClientDeviceActivityAttributes =
				(string[])ListUtils.Merge(RawClientGeneralAttributes, new string[] { CustomGroup, PolicyId, PolicyRevision, PolicyName, PolicyType });

			/// <summary>
			/// Adds device and port keys on top of the device-activity set; the device, storage and
			/// file sets all build on this one.
			/// </summary>
			private static readonly string[] _RawCommonClientDeviceFileStoragePortAttributes =
				(string[])ListUtils.Merge(_RawCommonClientDeviceActivityAttributes, new string[] { DeviceDescription, Port, BuiltinGroup, HostClass, DeviceInfo, DeviceHardwareId, DeviceInstanceId });

			/// <summary>
			/// The same array instance as the private field, not a copy, so a change to an element
			/// through either name is seen through both; RawClientStorageAttributes below works the
			/// same way.
			/// </summary>
			public static readonly string[] RawClientDeviceAttributes = _RawCommonClientDeviceFileStoragePortAttributes;

			/// <summary>
			/// The storage keys are the device keys plus DiskSize.
			/// </summary>
			private static readonly string[] _RawCommonClientFileStorageAttributes =
				(string[])ListUtils.Merge(_RawCommonClientDeviceFileStoragePortAttributes, new string[] { DiskSize });

			public static readonly string[] RawClientStorageAttributes = _RawCommonClientFileStorageAttributes;

			/// <summary>
			/// Extends the storage set with file name, extension, size and operation. The WiFi set
			/// below branches from the device-activity set instead, so it carries no device, port
			/// or storage keys.
			/// </summary>
			public static readonly string[] RawClientFileAttributes =
				(string[])ListUtils.Merge(_RawCommonClientFileStorageAttributes, new string[] { FileName, FileExtension, FileSize, FileOperation });

			public static readonly string[] RawClientWiFiAttributes =
				(string[])ListUtils.Merge(_RawCommonClientDeviceActivityAttributes, new string[] {SSID, MAC, NetworkEncrypt, NetworkAuth });
		}
		
		/// <summary>
		/// The only instance state. The XmlElement constructor wraps the caller's element rather
		/// than copying it. The other constructors create the element in a fresh XmlDocument and
		/// never append it, so it has an owner document but no parent; inserting it into another
		/// document requires ImportNode first.
		/// </summary>
		private XmlElement _xmlEvent;
		/// <summary>
		/// Shared by all instances and built once by the static constructor. DateTimeFormat hands
		/// out this same object, and a DateTimeFormatInfo created with new is writable, so changing
		/// it alters how every event writes and parses times.
		/// </summary>
		private static DateTimeFormatInfo _dateTimeFieldsFormat;

		/// <summary>
		/// Stored in the Scope attribute as a decimal number; Storage | File = 0x28 is written as
		/// 40. Not every member is a single bit: KeyLogger is 0x102, which includes Device's 0x2,
		/// so HasFlag(Device) is true for it.
		/// </summary>
		[Flags]
		public enum Scopes : int 
		{
			WiFi = 0x1,
			Device = 0x2,
			UATP = 0x200000,
			Port = 0x4,
			Storage = 0x8,
			Tampering = 0x10,
			File = 0x20,
			Admin = 0x40,
			Licensing = 0x80,
			KeyLogger = 0x102,
			RemoteFile = 0x200,
			Media = 0x400,
			MediaFile = 0x800,
			FileShadowing = 0x1000,
			InternalHDEncryption = 0x2000,
			Internal = 0x4000,
			InternalUI = 0x8000,
			AntiVirus = 0x10000,
			Mobile = 0x20000,
			Data = 0x40000,
			Application = 0x80000,
			UserClassification = 0x100000,
			// The agent service's names of the scopes above.
			EventDispatcher = Internal,
			/// <summary>
			/// These aliases share Internal's value, and GUI shares InternalUI's, so a stored scope
			/// cannot say which name was used; printing such a value may give any one of the shared
			/// names.
			/// </summary>
			SDPD = Internal,
			Service = Internal,
			AccessPoint = Internal,
			LocalAccessPoint = Internal,
			SingleClientMachine = Internal,
			PERSISTENT = Internal,
			SERVER = Internal,
			GUI = InternalUI
		};

		//Types
		[Flags]
		public enum Types : int 
		{
			/// <summary>
			/// Written as a decimal number, so Log | Alert is stored as 6. No member uses 0x1, and
			/// EventLog is a second name for Log.
			/// </summary>
			Log = 0x2,
			Alert = 0x4,
			EventLog = Log
		};

		public enum AvLogResult : int
		{
			/// <summary>
			/// Sequential codes rather than bits, so a value is compared whole.
			/// </summary>
			ScanFailed = 0x0,
			ScanSucceeded = 0x1,
			NotInstalled = 0x2,
			NotReintroduced = 0x3
		}

		public enum ContentInspectionResults : int
		{
			/// <summary>
			/// NotInspected is zero, so it is also the value of default(ContentInspectionResults).
			/// </summary>
			NotInspected = 0x0,
			SensitiveData = 0x1,
			NonSensitiveData = 0x2,
			ParsingFailed = 0x3
		}

		/// <summary>
		/// Not marked Flags. Read is zero, so a bit test cannot detect it, while the other members
		/// are single bits from 0x1 to 0x40.
		/// </summary>
		public enum FileOperations : int
		{
			Read = 0x0,
			Write = 0x1,
			ReadEncrypted = 0x2,
			WriteEncrypted = 0x4,
			ReadEncryptedRemote = 0x8,
			WriteEncryptedRemote = 0x10,
			Burning = 0x20,
			BurningUnencrypted = 0x40
		}

		[Flags]
		public enum FileShadowDataFlags : int
		{
			/// <summary>
			/// Combinable bits: a shadow that is both compressed and encrypted has the value 3.
			/// </summary>
			Compressed = 0x1,
			Encrypted = 0x2
		}

		[Flags]
		public enum SubIds : ulong
		{
			/// <summary>
			/// Sub-codes combine as bits; ProcessKilled | InvalidPolicy gives 0x9.
			/// RemovedDependencies is a second name for ContentInspectionMissingFiles and sets the
			/// same bit.
			/// </summary>
			ProcessKilled = 0x1,
			FileNotVerified = 0x2,
			MissingLogs = 0x4,
			InvalidPolicy = 0x8,
			ContentInspectionMissingFiles = 0x10,
			ProtectedApplicationPluginTampered = 0x20,
			DiscoveryFailedToStart = 0x40,
			RemovedDependencies = ContentInspectionMissingFiles
		}

		/// <summary>
		/// The parts of the agent's policy an update changed (attribute PolicyBodies of a
		/// policy update event).
		/// </summary>
		[Flags]
		public enum PolicyBodies
		{
			/// <summary>
			/// Single bits that combine; an update touching the encryption and discovery parts
			/// gives 0x2 | 0x8 = 0xA.
			/// </summary>
			FileProtectionPart = 0x1,
			EncryptionPart = 0x2,
			InspectionPart = 0x4,
			DiscoveryPart = 0x8
		}
	
	
		/// <summary>
		/// Initialize EventElement class, sets the xmlEvent element.
		/// </summary>
		/// <param name="xmlEvent">event XmlElement</param>
		public Event(XmlElement xmlEvent)
		{
			// Rejects null at once, so later property access can assume the element exists.
			if (xmlEvent == null)
			{
				throw new ArgumentNullException("xmlEvent");
			}

			// Keeps the caller's element itself; the caller still holds it, and edits on either
			// side are seen by both. The element's name and attributes are not checked, so typed
			// getters such as Id depend on the matching attributes being present.
			_xmlEvent = xmlEvent;
		}
		
		/// <summary>
		/// Initialize EventElement class, with required fields.
		/// Constructor time is local, GMT time is updated accordingly.
		/// </summary>
		/// <param name="id">Event Id</param>
		/// <param name="type">Event type</param>
		/// <param name="scope">Event scope</param>
		/// <param name="user">Event user</param>
		public Event(Ids id, Types type, Scopes scope, string user)
		{
			// Each new event gets its own XmlDocument, used only as the owner of the element.
			XmlDocument doc = new XmlDocument();
			_xmlEvent = doc.CreateElement(EventXmlTag);

			// Each property setter writes its attribute onto the new element through XmlUtils.
			this.Id = id;
			this.Type = type;
			this.Scope = scope;
			this.User = user;
			this.LocalTime = DateTime.Now;
			// Reads LocalTime back from the stored text rather than reusing DateTime.Now, so GMT
			// is derived from the same whole-second value and both timestamps describe one
			// instant. The parsed text comes back with an unspecified Kind, which ToUniversalTime
			// treats as local time.
			this.GMTTime = this.LocalTime.ToUniversalTime();
		}
		
		/// <summary>
		/// Initialize empty EventElement class.
		/// Constructor time is local, GMT time is updated accordingly.
		/// </summary>
		public Event()
		{
			// Leaves Id, Type, Scope and User unset, so those attributes must be written before
			// their getters are read.
			XmlDocument doc = new XmlDocument();
			_xmlEvent = doc.CreateElement(EventXmlTag);
			this.LocalTime = DateTime.Now;
			this.GMTTime = this.LocalTime.ToUniversalTime();
		}
		
		/// <summary>
		/// Initialize EventElement class, with required fields.
		/// Constructor time is local, GMT time is updated accordingly.
		/// </summary>
		/// <param name="id">Event Id</param>
		/// <param name="scope">Event scope</param>
		/// <param name="user">Event user</param>
		public Event(Ids id, Scopes scope, string user)
		{
			// Unlike the four-argument constructor, this one leaves Type unset, so Type must be
			// written before its getter is used.
			XmlDocument doc = new XmlDocument();
			_xmlEvent = doc.CreateElement(EventXmlTag);

			this.Id = id;
			this.Scope = scope;
			this.User = user;
			this.LocalTime = DateTime.Now;
			this.GMTTime = this.LocalTime.ToUniversalTime();
		}
		
		/// <summary>
		/// Initialize EventElement class, with required fields.
		/// Constructor time is local, GMT time is updated accordingly.
		/// </summary>
		/// <param name="id">Event Id</param>
		/// <param name="scope">Event scope</param>
		public Event(Ids id, Scopes scope)
		{
			XmlDocument doc = new XmlDocument();
			_xmlEvent = doc.CreateElement(EventXmlTag);
			// Neither Type nor User is set by this constructor.
			this.Scope = scope;
			this.Id = id;
			this.LocalTime = DateTime.Now;
			this.GMTTime = this.LocalTime.ToUniversalTime();
		}
		
		/// <summary>
		/// Initialize EventElement class, with required fields.
		/// Constructor time is local, GMT time is updated accordingly.
		/// </summary>
		/// <param name="id">Event Id</param>
		public Event(Ids id)
		{
			// Only Id and the two timestamps are set here.
			XmlDocument doc = new XmlDocument();
			_xmlEvent = doc.CreateElement(EventXmlTag);

			this.Id = id;
			this.LocalTime = DateTime.Now;
			this.GMTTime = this.LocalTime.ToUniversalTime();
		}
		
		/// <summary>
		/// Returns a new event as a clone of the original event
		/// </summary>
		/// <returns></returns>
		public Event Clone()
		{
			// XmlNode.Clone makes a deep copy, so attributes are duplicated and edits to the clone
			// leave this event untouched. The copy has the same owner document but no parent, and
			// the XmlElement constructor wraps it.
			return new Event((XmlElement)_xmlEvent.Clone());
		}

		/// <summary>
		/// Yields attribute names lazily from the live element, so the names reflect the element
		/// when the sequence is enumerated, not when the method is called.
		/// </summary>
		public IEnumerable<string> GetEventAttributes()
		{
			foreach (XmlAttribute xmlAttr in _xmlEvent.Attributes)
			{
				yield return xmlAttr.Name;
			}
		}

		public override string ToString()
		{
			// Serializes the element itself, with its tag and all its attributes, as outer XML.
			return ToXml().OuterXml;
		}


		/// <summary>
		/// Runs once, before the class is first used, and fills the static readonly members.
		/// DateFormat and TimeFormat are constants, so their values are already available when this
		/// body runs.
		/// </summary>
		static Event()
		{
			EventXmlTag = ClientEventConstants.EventXmlTag;
			MultivalueDelimiter = ClientEventConstants.MultivalueDelimiter;

			NoUser = "";

			MaxSequenceNumber = ClientEventConstants.MaxSequenceNumber;
			MinSequenceNumber = ClientEventConstants.MinSequenceNumber;

			ContentInspectionCookiePrefix = ClientEventConstants.ContentInspectionCookiePrefix;
			ContentInspectionUrlPrefix = ClientEventConstants.ContentInspectionUrlPrefix;

			// A DateTimeFormatInfo created with new is culture-independent, so the text does not
			// vary with the machine's culture. DateTime.ToString with this provider uses the
			// general "G" pattern, which is the short date pattern followed by the long time
			// pattern, and parsing accepts the same shape.
			_dateTimeFieldsFormat = new DateTimeFormatInfo();
            _dateTimeFieldsFormat.ShortDatePattern = DateFormat;
			_dateTimeFieldsFormat.ShortTimePattern = TimeFormat;
		}

		/// <summary>
		/// Returns reference to the DateTime format used by the EventElement class, i.e. for saving logs.
		/// This should be used when the format of a DateTime EventElement values should be normalized.
		/// </summary>
		public static DateTimeFormatInfo DateTimeFormat
		{
			// Returns the shared, writable instance itself, not a copy.
			get { return _dateTimeFieldsFormat; }
		}

		/// <summary>
		/// Event Id
		/// </summary>
		public Ids Id
		{
			// Enum.Parse accepts the decimal text and returns that value even when no member is
			// defined for it; for an alias value, the result equals every name that shares it.
			get
			{
				// Convert the stored numeric string to an enum.
				return (Ids)Enum.Parse(typeof(Ids), XmlUtils.GetAttributeValue(_xmlEvent, Attributes.Id, true));
			}
			set
			{
				// Written as an unsigned decimal of all 64 bits; ServerMissingEvents is stored as
				// 4294967296.
				XmlUtils.SetAttributeValue(_xmlEvent, Attributes.Id, ((ulong)value).ToString(), false);
			}
		}
		
		/// <summary>
		/// Event type (bit flag)
		/// </summary>
		public Types Type
		{
			get
			{
				// Parsed as Int32 from the decimal text the setter writes.
				return (Types)Int32.Parse(XmlUtils.GetAttributeValue(_xmlEvent, Attributes.Type, true));
			}
			// Writes the value through a uint cast as an unsigned decimal; for the members defined
			// here, that text matches what Int32.Parse reads back.
			set
			{
				XmlUtils.SetAttributeValue(_xmlEvent, Attributes.Type, ((uint)value).ToString(), false);
			}
		}

		/// <summary>
		/// Event scope (bit flag)
		/// </summary>
		public Scopes Scope
		{
			get
			{
				// Reads the decimal text back as Int32; combined flags come back as one value, so
				// 40 gives Storage | File.
				return (Scopes)Int32.Parse(XmlUtils.GetAttributeValue(_xmlEvent, Attributes.Scope, true));
			}
			set
			{
				XmlUtils.SetAttributeValue(_xmlEvent, Attributes.Scope, ((uint)value).ToString(), false);
			}
		}

		/// <summary>
		/// Event User name
		/// </summary>
		public string User
		{
			get
			{
				return XmlUtils.GetAttributeValue(_xmlEvent, Attributes.User, true);
			}
			set
			{
				XmlUtils.SetAttributeValue(_xmlEvent, Attributes.User, value, false);
			}
		}

		/// <summary>
		/// Event creation time, in Greenwich Mean Time
		/// </summary>
		public DateTime GMTTime
		{
			// Parsed with the shared format, so the stored text must have the shape that ToValue
			// writes.
			get
			{
				return GetDateTimeValue(Attributes.EventTimeGMT);
			}
			set
			{
				// Stored as text through ToValue, so any fractional seconds are dropped and the
				// Kind of the value is not kept.
				XmlUtils.SetAttributeValue(_xmlEvent, Attributes.EventTimeGMT, ToValue(value), false);
			}
		}

		/// <summary>
		/// Event creation time, in local machine time
		/// </summary>
		public DateTime LocalTime
		{
			get
			{
				return GetDateTimeValue(Attributes.EventTimeLocal);
			}
			set
			{
				XmlUtils.SetAttributeValue(_xmlEvent, Attributes.EventTimeLocal, ToValue(value), false);
			}
		}

		/// <summary>
		/// Optional attribute: the getter returns -1 when it is absent, so a stored -1 cannot be
		/// told apart from no attribute at all.
		/// </summary>
		public long EventEncodingOffset
		{
			get
			{
				string valueStr = XmlUtils.GetAttributeValue(_xmlEvent, Attributes.EventEncodingOffset, false);

				if (valueStr != null)
				{
					// Convert.ToInt64 parses the decimal text and throws FormatException on text
					// that is not a whole number.
					return Convert.ToInt64(valueStr);
				}
				else
				{
					return -1;
				}
			}
			set
			{
				XmlUtils.SetAttributeValue(_xmlEvent, Attributes.EventEncodingOffset, value.ToString(), false);
			}
		}

		/// <summary>
		/// Follows the same rules as EventEncodingOffset: -1 stands for an absent attribute.
		/// </summary>
		public long EventEncodingLength
		{
			get
			{
				string valueStr = XmlUtils.GetAttributeValue(_xmlEvent, Attributes.EventEncodingLength, false);

				if (valueStr != null)
				{
					return Convert.ToInt64(valueStr);
				}
				else
				{
					return -1;
				}
			}
			set
			{
				XmlUtils.SetAttributeValue(_xmlEvent, Attributes.EventEncodingLength, value.ToString(), false);
			}
		}

		/// <summary>
		/// Reads a required attribute and parses it with the shared format through ToDateTime;
		/// GMTTime and LocalTime both go through here.
		/// </summary>
		public DateTime GetDateTimeValue(string attribute)
		{
			return ToDateTime(XmlUtils.GetAttributeValue(_xmlEvent, attribute, true));
		}

		/// <summary>
		/// Parses a required attribute as a signed 64-bit integer; Convert.ToInt64 returns 0 for a
		/// null string instead of throwing, and throws on text that is not a whole number.
		/// </summary>
		public Int64 GetLongValue(string attribute)
		{
			return Convert.ToInt64(XmlUtils.GetAttributeValue(_xmlEvent, attribute, true));
		}

		/// <summary>
		/// Untyped access to any attribute by key, usually one of the Attributes names. The getter
		/// passes false, as the encoding getters do, and they check the result for null, so a
		/// missing attribute can come back as null. Values are raw text, so dates should go through
		/// ToValue and ToDateTime to match the typed properties.
		/// </summary>
		public string this[string attribute]
		{
			get
			{
				return XmlUtils.GetAttributeValue(_xmlEvent, attribute, false);
			}
			set
			{
				XmlUtils.SetAttributeValue(_xmlEvent, attribute, value, false);
			}
		}

		/// <summary>
		/// Parses text with the shared format; Convert.ToDateTime returns DateTime.MinValue for
		/// null and throws FormatException on text it cannot parse.
		/// </summary>
		public DateTime ToDateTime(string dateTimeValue)
		{
			return Convert.ToDateTime(dateTimeValue, _dateTimeFieldsFormat);
		}

		/// <summary>
		/// Formats with the shared format, the inverse of ToDateTime; the text carries neither
		/// fractional seconds nor the Kind.
		/// </summary>
		public string ToValue(DateTime dateTimeValue)
		{
			return dateTimeValue.ToString(_dateTimeFieldsFormat);
		}

		/// <summary>
		/// Returns the internal XmlElement
		/// </summary>
		/// <returns>Returns the internal XmlElement</returns>
		public XmlElement ToXml()
		{
			// Returns the live element, not a copy, so changes made to it show through every
			// property of this event.
			return _xmlEvent;
		}

		public bool Contains(string eventAttribute)
		{
			// Tests presence only, so an attribute with an empty value still counts; the name must
			// match exactly, including case.
			if (_xmlEvent.Attributes[eventAttribute] == null)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}
}
