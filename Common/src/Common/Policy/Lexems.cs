/*
 * Gathers element names, attribute names and type literals for policy XML in an internal class, so
 * only this assembly reads them. A private constructor blocks instances, leaving only the static
 * members. Every value is a compile-time constant except the multivalue delimiter, which is read
 * from ClientConstants when the class initializes. Several strings serve as both element and
 * attribute names, and since XML names are case-sensitive each value must match the document text
 * exactly.
 */
using System;

namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Defines contants for working with xml policy files.
	/// </summary>
	internal class Lexems
	{
		///////Tag names///////

		public const string TAG_SETTINGS_POLICY			= "settingsPolicy";

		/// <summary>
		/// The same "security" string is also ATTR_SECURITY; the constants are separate, so
		/// renaming one leaves the other unchanged.
		/// </summary>
		public const string TAG_SECURITY				= "security";

		public const string TAG_PORT_CONTROL			= "portControl";

		/// <summary>
		/// Approval section tags for devices, storage and wifi, next to the file type control
		/// section.
		/// </summary>
		public const string TAG_DEVICE_APPROVAL					= "deviceApproval";
		public const string TAG_STORAGE_APPROVAL				= "storageApproval";
		public const string TAG_WIFI_APPROVAL					= "wifiApproval";
		public const string TAG_FILE_TYPE_CONTROL				= "fileTypeControl";
		/// <summary>
		/// "port" is also the value of ATTR_PORT and LITERAL_PORT, so its meaning depends on
		/// whether it is used as an element, an attribute or a type literal.
		/// </summary>
		public const string TAG_PORT							= "port";
		public const string TAG_WIRED_LAN						= "wiredLan";
		public const string TAG_UATP							= "uatp";
		public const string TAG_RESTRICTED_PORTS				= "restrictedPorts";
		public const string TAG_DEVICE_TYPES					= "deviceTypes";
		public const string TAG_DEVICE_TYPE						= "deviceType";
		public const string TAG_CUSTOM_DEVICE_GROUPS			= "customDeviceGroups";
		public const string TAG_FILE_LOGGING					= "fileLogging";
		public const string TAG_FILE_LOGGER						= "fileLogger";

		//storage types
		public const string TAG_STORAGE_TYPES					= "storageTypes";
		/// <summary>
		/// "storageType" is also the value of ATTR_STORAGE_TYPE, so the same name appears as both
		/// an element and an attribute.
		/// </summary>
		public const string TAG_STORAGE_TYPE					= "storageType";
		public const string TAG_CUSTOM_STORAGE_GROUPS			= "customStorageGroups";
		public const string TAG_CAPACITY						= "capacity";
		public const string TAG_CAPACITY_ABOVE					= "capacityAbove";
		public const string TAG_CAPACITY_BELOW					= "capacityBelow";
		public const string TAG_AUTORUN							= "autorun";
		//file types
		public const string TAG_FILE_TYPE_READ					= "read";
		public const string TAG_FILE_TYPE_WRITE					= "write";
		public const string TAG_BUILTIN_FILE_TYPES				= "builtInFileTypes";
		public const string TAG_CUSTOM_FILE_TYPES				= "customFileTypes";
		public const string TAG_OTHER_FILE_TYPES				= "otherFileTypes";
		public const string TAG_FILE_TYPE						= "fileType";
		//file link types
		public const string TAG_LINK_TYPES						= "linkTypes";
		public const string TAG_LINK_TYPE						= "linkType";
		public const string TAG_CUSTOM_LINK_GROUPS				= "customLinkGroups";

		public const string TAG_LOGGING							= "logging";
		public const string TAG_EVENTS							= "events";
		public const string TAG_EVENT							= "event";

		public const string TAG_RESTRICT						= "restrict";
		public const string TAG_DATA_TUNNEL						= "dataTunnel";

		public const string TAG_TRAY_ICON						= "trayIcon";
		public const string TAG_NOTIFICATIONS					= "notifications";
		public const string TAG_NOTIFICATION					= "notification";

		
		public const string TAG_CONTENT_INSPECTION				= "contentInspection";

		public const string TAG_SHADOWING						= "shadowing";
		public const string TAG_OVERALL_POLICY					= "overallPolicy";
		public const string TAG_DETAILED_POLICY					= "detailedPolicy";

		/// <summary>
		/// These three values equal CustomGroupMembersXML.TagCustomGroups, TagMembers and
		/// TagMember; the two sets are defined separately, so changing one does not change the
		/// other.
		/// </summary>
		public const string TAG_CUSTOM_GROUPS					= "customGroups";
		public const string TAG_CUSTOM_GROUP					= "customGroup";
		public const string TAG_MEMBERS							= "members";
		public const string TAG_MEMBER							= "member";

		public const string TAG_PROPERTIES						= "properties";
		public const string TAG_PROPERTY						= "property";
		public const string TAG_UNKNOWN							= "unknown";

		public const string TAG_ANTI_VIRUS_SCAN					= "antiVirusScan";
		public const string TAG_AUTHORIZED_APP_ACCESS			= "authorizedAppAccess";
		public const string TAG_PASSWORD						= "password";
		public const string TAG_MEDIA_ENCRYPTION				= "mediaEncryption";
		public const string TAG_POLICY							= "policy";
		public const string TAG_STORAGE_ENCRYPTION				= "storageEncryption";

		public const string TAG_PORTS_AND_DEVICES				= "portsAndDevices";

		public const string TAG_DIRECTORY_PROVIDER				= "directoryProvider";
		public const string TAG_AUTHENTICATION					= "authentication";
		public const string TAG_SECRET_EXCHANGE					= "secretExchange";
		public const string TAG_HARD_DISK_ENCRYPTION = "hardDiskEncryption";
		/// <summary>
		/// Unlike the other tags this value begins with a capital letter, and since XML names are
		/// case-sensitive the casing must stay as written.
		/// </summary>
		public const string TAG_APPLICATION_CONTROL_CONFIGURATION = "ApplicationControlConfiguration";

 
		///////Attribute names///////
		public const string ATTR_NAME							= "name";
		/// <summary>
		/// "type" differs from CustomGroupMembersXML.AttrType, "Type", only by case, and XML treats
		/// the two as distinct names.
		/// </summary>
		public const string ATTR_TYPE							= "type";
		public const string ATTR_ENABLED						= "enabled";
		public const string ATTR_VERSION						= "version";
		public const string ATTR_SECURITY						= "security";
		public const string ATTR_SMART							= "smart";
		public const string ATTR_GRANULARITY					= "granularity";
		public const string ATTR_SIZE_LIMIT						= "sizeLimit";
		public const string ATTR_UNITS							= "units";
		public const string ATTR_ACTION							= "action";
		public const string ATTR_ACTIONS						= "actions";
		public const string ATTR_FILE_CONTROL					= "fileControl";
		public const string ATTR_TRIGGER						= "trigger";
		public const string ATTR_SOURCE							= "source";
		public const string ATTR_DEVICE_ID						= "deviceId";
		public const string ATTR_STORAGE_TYPE					= "storageType";
		public const string ATTR_OPERATION						= "operation";
		public const string ATTR_DEVICE_INSTANCE_ID				= "deviceInstanceId";
		public const string ATTR_DEVICE_COMPATIBLE_ID			= "deviceCompatibleId";
		public const string ATTR_STAMP_NAME						= "stampName";
		public const string ATTR_ESTABLISHMENT_LOGGING			= "establishmentLogging";
		public const string ATTR_ACTIVITY_LOGGING				= "activityLogging";

		//device detection attributes
		public const string ATTR_DESCRIPTION					= "description";
		public const string ATTR_DEVICE_INFO					= "deviceInfo";
		public const string ATTR_PORT							= "port";
		public const string ATTR_UI_HINTS						= "uiHints";
		public const string ATTR_VENDOR							= "vendor";
		public const string ATTR_MODEL							= "model";
		public const string ATTR_NOTES							= "notes";
		public const string ATTR_SERIAL_NUMBER					= "serialNumber";
		public const string ATTR_SSID							= "ssid";
		public const string ATTR_MAC							= "mac";
		public const string ATTR_ENCRYPT						= "encrypt";
		public const string ATTR_AUTH							= "auth";
		public const string ATTR_AUTH_ENC_ENABLED				= "authEncryptEnabled";

		public const string ATTR_VOLUME_NAME					= "volumeName";
		public const string ATTR_SHORT_FINGERPRINT				= "shortFingerprint";
		public const string ATTR_LONG_FINGERPRINT				= "longFingerprint";
		public const string ATTR_SIZE							= "size";

		public const string ATTR_CI_VENDOR_XPATH				= "vendorXPath";
		public const string ATTR_USE_GLOBAL						= "useGlobal";

		public const string ATTR_TIME							= "time";
		public const string ATTR_FROM							= "from";
		public const string ATTR_TO								= "to";

		public const string ATTR_MAX_DELAY						= "maxDelay";

		public const string ATTR_FILE_SHADOWING					= "fileShadowing";

		/// <summary>
		/// "IsStorage" starts with a capital, unlike the surrounding camelCase attributes, and must
		/// be matched with that casing.
		/// </summary>
		public const string ATTR_IS_STORAGE						= "IsStorage";
		public const string ATTR_REVISION						= "revision";
		public const string ATTR_SUBSYS							= "subsys";
        public const string ATTR_IS_FREE_TEXT					= "isFreeText";
		public const string ATTR_INSTANCES						= "instances";
		public const string ATTR_IS_KEYBOARD					= "isKeyboard";

		///////Types///////
		public const string LITERAL_BOOLEAN			= "Boolean";
		/// <summary>
		/// "Boolean", "TimeSpan" and "String" equal the short names of System.Boolean,
		/// System.TimeSpan and System.String, while LITERAL_PORT reuses "port".
		/// </summary>
		public const string LITERAL_TIMESPAN		= "TimeSpan";
		public const string LITERAL_STRING			= "String";
		public const string LITERAL_PORT			= "port";

		private Lexems()
		{
		}

		/// <summary>
		/// Read from ClientConstants.MultivalueDelimiter during type initialization, so changing
		/// the delimiter there changes it here too.
		/// </summary>
		public static readonly string LITERAL_MULTIVALUE_DELIMITER =
			ClientConstants.MultivalueDelimiter;
	}
}
