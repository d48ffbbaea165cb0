/// <summary>
/// Constants, enums and XML names shared by the agent and the server. The callers name it
/// ClientConstants from any namespace (ClientConstants.POLICY_CHUNK_SIZE,
/// ClientConstants.SSLEncryptionAlgorithms.Aes), so it stands in the global namespace; files that
/// use its members by their bare names import it with "using static ClientConstants;".
/// </summary>
public static class ClientConstants
{
	/// <summary>
	/// Largest piece, in bytes, of a policy written to one registry value.
	/// </summary>
	public const int POLICY_CHUNK_SIZE = 2048;

	/// <summary>
	/// The agent's registry key below SOFTWARE\&lt;company&gt;.
	/// </summary>
	public const string DataProtectionAgentKey = "DataProtectionAgent";

	/// <summary>
	/// Separates the values of a multi-valued field (event attributes, custom group members).
	/// </summary>
	public const string MultivalueDelimiter = "|";

	/// <summary>
	/// Version of the agent's local data repository schema.
	/// </summary>
	public const int SccVersion = 1;

	/// <summary>
	/// Prefixes a user name that belongs to a machine's local users.
	/// </summary>
	public const string LocalUsersPrefix = "$local$\\";

	/// <summary>
	/// Prefixes a user name that authenticates with a certificate.
	/// </summary>
	public const string CertificateAuthenticationPrefix = "$pki$\\";

	/// <summary>
	/// Symmetric algorithm of a shadow file's payload, as stored in its header.
	/// </summary>
	public enum SSLEncryptionAlgorithms
	{
		TripleDES = 1,
		Aes = 2,
		// The security layer's names: a symmetric key (8-byte IV), an AES temporary key, and an
		// RSA key; the agent's other names open the same kinds.
		Invalid = -1,
		None = 0,
		SSL_ENCRYPTION_SYMMETRIC = TripleDES,
		SSL_ENCRYPTION_AES = Aes,
		SSL_ENCRYPTION_ASYMMETRIC = 3,
		AES128 = SSL_ENCRYPTION_SYMMETRIC,
		RIJNDAEL = SSL_ENCRYPTION_SYMMETRIC,
		AES_256_CBC = SSL_ENCRYPTION_AES,
		AESRandom = SSL_ENCRYPTION_ASYMMETRIC,
		RSA = SSL_ENCRYPTION_ASYMMETRIC,
		Rsa = SSL_ENCRYPTION_ASYMMETRIC
	}

	/// <summary>
	/// Kind of a key held by the agent's security layer.
	/// </summary>
	public enum SSLKeyTypes
	{
		SSL_KEY_TYPE_SYMMETRIC = 1,
		SSL_KEY_TYPE_AES = 2,
		SSL_KEY_TYPE_PUBLIC = 3,
		SSL_KEY_TYPE_PRIVATE = 4,
		X509Original = 5,
		LocalEncryptionKey = SSL_KEY_TYPE_SYMMETRIC,
		PublicKey = SSL_KEY_TYPE_PUBLIC,
		ArmadilloItemSymmetricKey = SSL_KEY_TYPE_SYMMETRIC,
		ArmadilloItemPublicKey = SSL_KEY_TYPE_PUBLIC,
		ArmadilloItemKeyPair = SSL_KEY_TYPE_PRIVATE
	}

	/// <summary>
	/// Result of a security layer call.
	/// </summary>
	public enum SSLErrorCodes
	{
		ERROR_CODE_SSL_SUCCESS = 0,
		ERROR_CODE_SSL_GENERAL_FAILURE = 1,
		ERROR_CODE_SSL_INVALID_HANDLE = 2,
		ERROR_CODE_SSL_KEY_NOT_FOUND = 3,
		KeyAlreadyExists = 4
	}

	/// <summary>
	/// Hash of a security layer signature.
	/// </summary>
	public enum SSLHashTypes
	{
		SSL_HASH_TYPE_SHA1 = 1,
		Sha1 = SSL_HASH_TYPE_SHA1
	}

	/// <summary>
	/// Names under which the security layer keeps the protector's policy keys.
	/// </summary>
	public const string ArmadilloItemPublicKey = "ArmadilloItemPublicKey";
	public const string ArmadilloItemSymmetricKey = "ArmadilloItemSymmetricKey";

	/// <summary>
	/// Service configuration items the agent's parts share.
	/// </summary>
	public const string UserName = "UserName";
	public const string AgentWorkMode = "AgentWorkMode";

	/// <summary>
	/// Custom commands the service control manager hands the agent (codes 128-255).
	/// </summary>
	public enum ServerControlCommands
	{
		LogVisibleConfig = 200,
		SENDLOGS = 201,
		TOGGLEUSB_PMode = 202,
		TOGGLEUSB_Pnop = 203,
		TOGGLEUSB_NOTO = 204,
		TOGGLEUSB_FAKE = 205,
		// The discovery settings changed: the discovery scan starts again.
		DiscoverySettingsUpdate = 206
	}

	/// <summary>
	/// Result of a policy server call (GetDLPPolicies, a DataTunnel transfer and each file in it).
	/// </summary>
	public enum WebServiceStatus
	{
		Success = 0,
		OK = Success,
		CompanyLicenseUnavailable = 1,
		SystemUnavailableRetryLater = 2,
		Pending = 3,
		CONNECTION_FAILED = 4,
		CONTENT_DECOMPRESS_ERROR = 5
	}

	/// <summary>
	/// Whose policies a GetDLPPolicies call asks for.
	/// </summary>
	public enum RequestType
	{
		Machine = 0,
		User = 1
	}

	/// <summary>
	/// Compression of a shadow file's payload, as stored in its header.
	/// </summary>
	public enum SSLCompressionAlgorithms
	{
		None = 0,
		GzipLibrary = 1,
		GZip = GzipLibrary
	}

	/// <summary>
	/// Kind of a WiFi network link, as stored in a network identifier.
	/// </summary>
	public enum WiFiLinkTypes
	{
		Infrastructure = 1,
		Adhoc = 2
	}

	#region Agent policy (the protector engine's policy, written by TranslationSink)

	/// <summary>
	/// The engine's drivers; each has one security configuration in the agent policy
	/// (targetDriverId): devices, storage, and network links.
	/// </summary>
	public enum TargetDrivers
	{
		Diego = 5,
		Sidney = 6,
		Sofy = 8
	}

	/// <summary>A port's or a rule's action in the agent policy; the encryption kinds combine with Allow.</summary>
	[System.Flags]
	public enum SecurityActions
	{
		None = 0x0,
		Allow = 0x1,
		Block = 0x2,
		ReadOnly = 0x4,
		Restrict = 0x8,
		BlockWhitelist = 0x10,
		InspectAndNotify = 0x20,
		EncryptWildOut = 0x100,
		EncryptVirtualVolume = 0x200,
		StrongEncryptionKey = 0x400
	}

	/// <summary>Flags of a port definition in the agent policy.</summary>
	[System.Flags]
	public enum PortFlags
	{
		ForceHardwareEncryption = 0x1,
		AmbFilterEnableScan = 0x2,
		AmbAppsControl = 0x4,
		BlockWiredLan = 0x8,
		UATP = 0x10,
		AcctlProcessWhitelistEnabled = 0x20,
		StrongEncryptionKey = 0x40
	}

	/// <summary>
	/// The kind of a device id in a device category. DeviceId, ClassGuid and FullDeviceId take the
	/// numbers of Caltavex.Common.Device.IdTypes, which TranslationSink casts to these.
	/// </summary>
	public enum DeviceIdClasses
	{
		DeviceId = 0,
		ClassGuid = 1,
		FullDeviceId = 2,
		WiFiTargetMacAddressMix = 5,
		ParentDeviceId = 16,
		ParentClassGuid = 17,
		ParentFullDeviceId = 18,
		ExecutableFilePath = 37,
		DpkFingerprint = 64,
		DeviceIdWithInstances = 96
	}

	/// <summary>How a device id's value is compared; the first three are Caltavex.Common.Device.ComparisonOperator's.</summary>
	public enum Operators
	{
		EqualString = 1,
		EqualExceptLastField = 2,
		StartsWith = 4,
		EqualExe = EqualString,
		EqualCustomString = 16,
		EqualByte = 32
	}

	public static class Types
	{
		/// <summary>The type of a device id's value.</summary>
		public enum FileIdType
		{
			String = 5
		}

		/// <summary>The type of a security rule's parameter.</summary>
		public enum SecurityRuleParamType
		{
			String = 5
		}
	}

	/// <summary>Which devices of a category a rule applies to.</summary>
	public enum ApplyOperators
	{
		AnyDeviceInGroup = 0
	}

	/// <summary>Whether a category takes the logged-on user into account.</summary>
	public enum InherentUse
	{
		UserNotUsed = 0
	}

	/// <summary>The kinds of a port's security rules; a category rule names its category in its first parameter.</summary>
	public enum RuleTypes
	{
		Optout = 1
	}

	public enum PortRules
	{
		Category = RuleTypes.Optout
	}

	public static class SecurityRuleConsts
	{
		public const int CATEGORY_NAME_PARAM_INDEX = 0;
	}

	/// <summary>The direction of a built-in file type control port: 1 reads, 0 writes (the formatter's isRead).</summary>
	public enum AccessTypes
	{
		Write = 0,
		Read = 1
	}

	/// <summary>A port index that names no port.</summary>
	public const int DEFAULT_PORT_ID = -1;

	/// <summary>The content inspection vendor that stands for file shadowing.</summary>
	public const string FileShadowingVendorName = "FileShadowing";

	/// <summary>How the engine applies hard disk encryption to the internal disk.</summary>
	public enum StorageHDEncryptionModes
	{
		None = 0,
		Propagation = 1,
		NoPropogation = 2,
		Uninstall = 3
	}

	/// <summary>
	/// Who raised a tray icon notification, and on what: the numbers of
	/// Caltavex.Common.Policy.TrayIconSources and TrayIconTriggers, which TranslationSink casts to these.
	/// </summary>
	public enum TrayIconSources
	{
		File = 32,
		Media = 1024
	}

	public enum TrayIconTriggers
	{
		Block = 1
	}

	/// <summary>Property ids of the agent policy's securitySettings.</summary>
	public enum SecurityConfigurationProperties
	{
		OTP_WEB_SERVICE_URL = 0,
		OTP_WEB_SERVICE_INIT_OTP_URL = 1,
		OTP_WEB_SERVICE_CERT = 2
	}

	/// <summary>Property ids of the agent policy's policyServerSettings.</summary>
	public enum PolicyServerProperties
	{
		SIDNEY_POLICY_SERVER_WEB_SERVICE_URL = 0,
		SIDNEY_POLICY_SERVER_WEB_SERVICE_GET_MACHINE_POLICY_URL = 1,
		SIDNEY_POLICY_SERVER_WEB_SERVICE_GET_USER_POLICY_URL = 2,
		SIDNEY_POLICY_SERVER_WEB_SERVICE_CERT = 3
	}

	/// <summary>Property ids of the agent policy's logSettings.</summary>
	public enum LoggingConfigurationProperties
	{
		LoggingServiceURL = 0,
		LoggingSSLCert = 1,
		LogSubmitURL = 2,
		AlertSubmitURL = 3,
		LoggingInterval = 4,
		LoggingTarget = 5,
		FolderURL = 6,
		FolderUserName = 7,
		FolderUserPassword = 8,
		LogDisabledFrom = 9,
		LogDisabledTo = 10,
		MaxDelayForLogs = 11,
		AlertDisabledFrom = 12,
		AlertDisabledTo = 13,
		MaxDelayForAlerts = 14,
		AuthenticateProxy = 15,
		ProxyUserName = 16,
		ProxyUserPassword = 17
	}

	/// <summary>Where the engine sends its logs.</summary>
	[System.Flags]
	public enum LoggingTarget
	{
		None = 0,
		Folder = 1,
		WebService = 2
	}

	public enum LoggingInterval
	{
		Immediate = 0
	}

	/// <summary>Property ids of the agent policy's authenticationWSSettings.</summary>
	public const int AuthenticationWebServiceUrl = 0;
	public const int AuthenticationWebServiceCert = 1;
	public const int AuthenticationWebServiceRegisterMachineUrl = 2;
	public const int AuthenticationWebServiceRegisterUserUrl = 3;
	public const int AuthenticationWebServiceUpdateMachineIDUrl = 4;
	public const int AuthenticationWebServiceProxyUseCredentials = 5;
	public const int AuthenticationWebServiceProxyUserName = 6;
	public const int AuthenticationWebServiceProxyPassword = 7;

	/// <summary>Property ids of the agent policy's secretWSSettings.</summary>
	public const int SecretWebServiceUrl = 0;
	public const int SecretWebServiceCert = 1;
	public const int SecretWebServiceGetMachineSecretsUrl = 2;
	public const int SecretWebServiceGetUserSecretsUrl = 3;
	public const int SecretWebServiceInsertMachineSecretsUrl = 4;
	public const int SecretWebServiceInsertUserSecretsUrl = 5;
	public const int SecretWebServiceRemoveAllMachineSecretsUrl = 6;
	public const int SecretWebServiceRemoveAllUserSecretsUrl = 7;
	public const int SecretWebServiceRemoveMachineSecretsUrl = 8;
	public const int SecretWebServiceRemoveUserSecretsUrl = 9;
	public const int SecretWebServiceProxyUseCredentials = 10;
	public const int SecretWebServiceProxyUserName = 11;
	public const int SecretWebServiceProxyPassword = 12;

	#endregion

	#region Simon engine messages (SimonMessage and the message classes of 004)

	/// <summary>The root of a message the engine and the agent exchange: &lt;SimonMessage messageType=".."&gt;payload&lt;/SimonMessage&gt;.</summary>
	public static class SimonMessageXml
	{
		public const string ROOT_TAG = "SimonMessage";
		public const string MESSAGE_TYPE_ATTR = "messageType";
		public const string ERROR_MESSAGE_TAG = "error";
		public const string ERROR_TYPE_ATTR = "type";
	}

	/// <summary>The messageType of each engine message.</summary>
	public static class SimonMessageTypes
	{
		public const string Notification = "NotificationIndication";
		public const string DeviceEncryptOptions = "DeviceEncryptOptionsIndication";
		public const string Scad = "ScadIndication";
		public const string Encryption = "EncryptionIndication";
		public const string AntiVirus = "AntiVirusIndication";
		public const string UserNameChanged = "UserNameChangedIndication";
	}
	/// <summary>Payload names of the message: A notification (tray bubble, device arrival) the engine sends.</summary>
	public static class NotificationMessageXml
	{
		public const string BubbleIcon = "bubbleIcon";
		public const string BubbleText = "bubbleText";
		public const string BubbleTitle = "bubbleTitle";
		public const string DeviceDescription = "deviceDescription";
		public const string DeviceFriendlyName = "deviceFriendlyName";
		public const string DeviceInterface = "deviceInterface";
		public const string DeviceType = "deviceType";
		public const string DiscSize = "discSize";
		public const string DiskNumber = "diskNumber";
		public const string DriveLetter = "driveLetter";
		public const string ElementState = "elementState";
		public const string EncryptionMethod = "encryptionMethod";
		public const string HardwareID = "hardwareID";
		public const string IconType = "iconType";
		public const string InstanceID = "instanceID";
		public const string InternalDeviceType = "internalDeviceType";
		public const string LogType = "logType";
		public const string PortName = "portName";
		public const string SessionId = "sessionId";
		public const string SymbolicLink = "symbolicLink";
		public const string Tag = "notification";
		public const string Tip = "tip";
		public const string VolumePath = "volumePath";
	}

	/// <summary>Payload names of the message: The options of the encrypt-device dialog, and the user's answer.</summary>
	public static class DeviceEncryptOptionsMessageXml
	{
		public const string AccessUtilitySize = "accessUtilitySize";
		public const string AllowSelectBurning = "allowSelectBurning";
		public const string AllowSelectVolumeSize = "allowSelectVolumeSize";
		public const string Backup = "backup";
		public const string Caption = "caption";
		public const string CreateCdVv = "createCdVv";
		public const string DiskNumber = "diskNumber";
		public const string DiskSize = "diskSize";
		public const string DriveLetter = "driveLetter";
		public const string EncryptTag = "encryptTag";
		public const string Encrypted = "encrypted";
		public const string EncryptionPassword = "encryptionPassword";
		public const string EncryptionType = "encryptionType";
		public const string EnterPasswordTag = "enterPasswordTag";
		public const string FileSystem = "fileSystem";
		public const string ForcePassword = "forcePassword";
		public const string GeneralTag = "generalTag";
		public const string HideEncryption = "hideEncryption";
		public const string ReadOnly = "readOnly";
		public const string RemoveEncryptTag = "removeEncryptTag";
		public const string SessionId = "sessionId";
		public const string SetPasswordMessage = "setPasswordMessage";
		public const string SetPasswordTag = "setPasswordTag";
		public const string SetPasswordTitle = "setPasswordTitle";
		public const string State = "state";
		public const string Tip = "tip";
	}

	/// <summary>Payload names of the message: Creating or opening an encrypted container (SCAD).</summary>
	public static class ScadMessageXml
	{
		public const string Drive = "drive";
		public const string FolderName = "folderName";
		public const string Handle = "handle";
		public const string ImageSize = "imageSize";
		public const string Password = "password";
		public const string ProgressError = "progressError";
		public const string ProgressStatus = "progressStatus";
		public const string SessionId = "sessionId";
		public const string Status = "status";
		public const string Tag = "scad";
		public const string ThreadId = "threadId";
		public const string Type = "type";
		public const string VolumeLabel = "volumeLabel";
	}

	/// <summary>Payload names of the message: A storage device to scan, and the user's answer.</summary>
	public static class AntivirusMessageXml
	{
		public const string DriveLetter = "driveLetter";
		public const string Tag = "antiVirus";
		public const string UserResponse = "userResponse";
	}

	/// <summary>Payload names of the message: The user name the engine runs for.</summary>
	public static class UserNameChangedXml
	{
		public const string Tag = "userNameChanged";
		public const string UserName = "userName";
	}

	/// <summary>Payload names of the message: Media encryption and formatting progress.</summary>
	public static class SimonEncryptionMessageXml
	{
		public const string DeviceType = "deviceType";
		public const string DiskNumber = "diskNumber";
		public const string DriveLetter = "driveLetter";
		public const string EncryptionMethod = "encryptionMethod";
		public const string EncryptionPath = "encryptionPath";
		public const string FormatProgressCommand = "formatProgressCommand";
		public const string FormatProgressPercent = "formatProgressPercent";
		public const string FormatStatus = "formatStatus";
		public const string InterfaceClassGuid = "interfaceClassGuid";
		public const string LogicalDriveLetter = "logicalDriveLetter";
		public const string OriginalRequest = "originalRequest";
		public const string PhysicalDriveLetter = "physicalDriveLetter";
		public const string SecretPid = "secretPid";
		public const string Tag = "encryption";
		public const string Type = "type";
	}

	/// <summary>
	/// Numbers the engine's messages carry; the message classes convert them with Enum.ToObject.
	/// </summary>
	public enum SimonErrorCodes { }
	public enum DokEncryptionMethods { }
	public enum InternalDeviceTypes { }
	public enum SimonDeviceEncryptOptionStates { }
	public enum EncryptionActionTypes { }
	public enum EncryptionMethods { }
	public enum ScadActionTypes { }
	public enum MediaEncryptionErrorCodes { }
	public enum VirtualVolumeEncryptionError { }
	public enum VirtualVolumeEncryptionStatuses { }

	#endregion

	/// <summary>
	/// The hard disk encryption status the protector engine reports (SimonController's HDEncryptionStatus
	/// info item): Min to 5 are the states of Caltavex.Common.Encryptor.HardDiskEncryptionStatus, Max
	/// means the disk has no encryption to authenticate to, and OffAuthenticationRequired that the
	/// user must set a new password.
	/// </summary>
	public enum HardDiskEncryptionStatus
	{
		eHardDiskEncryptionStatusMin = 0,
		eHardDiskEncryptionStatusOffAuthenticationRequired = 6,
		eHardDiskEncryptionStatusMax = 7
	}

	/// <summary>
	/// The event on which the tray application of a session waits to show its Options window.
	/// </summary>
	public const string DlpTrayIconAppShowDialogEventName = "DlpTrayIconAppShowDialogEvent";

	/// <summary>
	/// Lengths of time in milliseconds, as the agent reports durations.
	/// </summary>
	public const long OneMinuteInMilliseconds = 60 * 1000;
	public const long OneHourInMilliseconds = 60 * OneMinuteInMilliseconds;
	public const long OneDayInMilliseconds = 24 * OneHourInMilliseconds;

	/// <summary>
	/// The tray icon visibility (the settings policy's TrayIconVisibility) under which the tray icon
	/// always shows.
	/// </summary>
	public enum IconVisibilityLevels
	{
		ShowNotificationAlways = (int)Caltavex.Common.Policy.SettingsPolicyProperties.TrayIconVisibility.Full
	}

	/// <summary>
	/// The icon of a message's policy action (its SimonMessageIcon item).
	/// </summary>
	public enum SimbaIconTypes
	{
		ReadOnly,
		Allow,
		Block,
		BlockMtp
	}
}
