/*
 * Declares enums for device ports and built-in device and file-type groups, tray icon sources and
 * triggers, security actions, Wi-Fi encryption and authentication, and policy kinds and options.
 * It also declares two delegates for repository write completion and errors. The second namespace
 * block adds Inspector enums for condition operators, compare modes and policy categories. Several
 * enums are [Flags] sets meant to be OR-ed together. SecurityActions attaches a weight to each
 * member through an attribute. Ports takes each value from RawPorts, so the two convert member for
 * member by cast.
 */
using System;
using System.Xml.Serialization;

namespace Caltavex.Common.Policy
{
	#region Filter Values

    /// <summary>
    /// RawPorts is not marked [Flags], and its values below 8 count up one by one. Compare members
    /// with == rather than bit masks, since WiredInternal (3) shares bits with USB (1) and FireWire
    /// (2).
    /// </summary>
    public enum RawPorts {
		None = 0,
		USB = 1,
			FireWire = 2, 
			WiredInternal = 3,
			PCMCIA = 4,
			eSATA = 5,
			CloudStorageExecutables = 6,

			CloudStorageRepositories = 7,		
			Serial = 8,
			 Parallel = 16,
			WiFi = 32,
			IrDA = 64,
			Bluetooth = 128,
			SD = 256,
			Modem = 512,
			Internal = 513,
			UATP = 514,

			EXTERNAL_HARD_DRIVES = 1024,			
			FLOPPY_PORT = 2048,
			DVD_CDROM_DRIVES_PORT = 4096,			
			TAPE_DRIVES_PORT = 8192,
			SMART_DISKS_PORT = 16384,
			Unknown = 32768,
			DISK_ON_KEYS =  65536,
			INTERNAL_STORAGE = 131072,
			HARD_DISK_ENCRYPTION = 262144,
			
			APPLICATION_CONTROL_FILE_TYPE_WHITELIST = 524288,
			APPLICATION_CONTROL_PROCESS_WHITELIST = 1048576,
			/// <summary>
			/// 0x200000 is 2097152, the next power of two after
			/// APPLICATION_CONTROL_PROCESS_WHITELIST (1048576).
			/// </summary>
			REDIRECTED_STORAGE = 0x200000,
		}	

	/// <summary>
	/// Not [Flags], and several members sit one above a power of two. For example, InternalStorage
	/// is ExternalStorage + 1, IPhones and Android are MobilePhones + 1 and + 2, and CdDvdWriters
	/// is CdDvdMedia + 1. Test these members by equality.
	/// </summary>
	public enum RawBuiltinDeviceGroups {
			
		None = 0,
		CompositeDevices = 1,
		UsbHubs = 2,
        CloudStorageRepositories = 3,

		RemovableStorage = 4,
		RedirectedStorage = 5,
        CloudStorageExecutables = 6,
        WhitelistedExecutables = 7,

		StoragePorts = 8, 
		StorageVolumes = 16,
		Printers = 32, 
		Hid = 64, 
		
		Imaging = 128, 
        NetworkAdapters = 256, 
		IrdaBridges = 512, 
		AudioVideo = 1024,
		
		SmartCards = 2048, 
		SBP2Firewire = 4096, 
		ContentSecurity = 8192, 
		ExternalStorage = 16384,

		InternalStorage = 16385,
		Floppy = 32768,
		CdDvdDrives = 65536,
		TapeDrives = 131072,
		Unknown = 262144,

		WiFiPeerToPeer = 524288, 
		WiFiAccessPoints = 1048576, 
		FileReadOperation = 2097152, 
		FileWriteOperation = 4194304, 
		SmartDisks = 8388608, 

		WinCEDevices = 16777216, 
		BlackberryDevices = 33554432, 
		PalmOSDevices = 67108864, 
		SymbianDevices = 134217728, 
		MobilePhones = 268435456,
		IPhones = 268435457,
		Android = 268435458,
		
		KeyLoggers = 536870912, //0x20000000
		CdDvdMedia = 1073741824, //0x40000000
		CdDvdWriters = 1073741825, //0x40000001
		}

	/// <summary>
	/// Each member is one bit, and the trailing comments give its bit position; for example,
	/// PgpEncrypted 0x1000 is bit 12. MicrosoftOffice | Images gives 0x12. AllOthers uses bit 0
	/// rather than zero, so no member means "none".
	/// </summary>
	[Flags] 
	public enum RawBuiltinFileTypeGroups {
		AllOthers = 0x1,
			MicrosoftOffice = 0x00000002, //1	
			PublishedDocuments = 0x4, //2
			WebPages = 0x8, //3
			Images = 0x10, //4
			Multimedia = 0x20, //5
			TextProgramCode = 0x40, //6
			Executables = 0x80, //7
			Compressed = 0x100, //8
			CdDvdImageFiles = 0x200, //9 
			Databases = 0x400,
			MicrosoftOutlook = 0x800,
			PgpEncrypted = 0x1000, //12
			CAD = 0x2000, //13
			FrameMaker = 0x4000, //14
			Unspecified = 0x8000 //15
		}
	
	#endregion

	#region Tray Icon
	/// <summary>
	/// Every value is explicit, so UATP (0x200000) can sit out of numeric order without shifting
	/// the members after it.
	/// </summary>
	public enum TrayIconSources
	{
		Unknown = 0,
		Wifi = 1,
		Device = 2,
        UATP = 0x200000,
		Port = 4,
		Storage = 8,
		AntiTampering = 16,
		File = 32,
		Admin = 64,
		Licensing = 128,
		KeyLogger = 0x102,
		RemoteFile = 512,
		Media = 1024,
		MediaFile = 2048,
		FileLogAndShadowing = 4096,
		HDEncryption = 8192,
		Internal = 16384,
		InternalUI = 32768,
        AntiVirus = 65536
	}

	public enum TrayIconTriggers
	{
		Block = 1,
		ReadOnly = 4,
		PolicyUpdate = 4096,
		Suspend = 8192,
		Resume = 16384,
		Encrypt = 0x210400,
		ContentInspectionWarning = 134217728,
		BurningBlocked = 268435456,
		UnencryptedBurningBlocked = 1073741824
	}
	#endregion

	/// <summary>
	/// Each flag is the matching RawPorts value, so (Ports)RawPorts.USB == Ports.USB. Internal
	/// (513) equals USB | Modem, so combining those two flags produces a value equal to Internal.
	/// </summary>
	[Flags]
	public enum Ports 
	{
		USB		= RawPorts.USB,
		FireWire   = RawPorts.FireWire,
		PCMCIA		= RawPorts.PCMCIA,
		Serial	    = RawPorts.Serial,
		Parallel	= RawPorts.Parallel,
		WiFi		= RawPorts.WiFi,
		IrDA		= RawPorts.IrDA,
		Bluetooth	= RawPorts.Bluetooth,
		SD			= RawPorts.SD,
		Modem		= RawPorts.Modem,
		Internal	= RawPorts.Internal
	}

	#region Global Msg list Policy Objects
	public enum SimonUserActions
	{
		OpenExplorer
	}
	#endregion

    #region Port Security Policy Props
	/// <summary>
	/// NotConfigured (0) is the empty set. AllowAndShadow (0xA) equals Allow (0x8) | Restrict
	/// (0x2). CdDvdAllowEncrypted uses int.MinValue, which is the sign bit 0x80000000.
	/// </summary>
	[Flags]
	public enum ProtectorSecurityActions
	{
		NotConfigured = 0x0,
        Allow = 0x8,
		Block = 0x1,
		Restrict = 0x2,
		ReadOnly = 0x4,
		AllowSmart = 0x80000,
		Interactive = 0x10000,
		AllowEncrypted = 0x00200000,
		CdDvdAllowEncrypted = int.MinValue,
		Inspect = 0x20,
		AllowAndShadow = 0xA,
	}
	#endregion

	#region SecurityActions
	/// <summary>
	/// Weight comes from the SecurityActionAttributes on each member, not from its numeric value.
	/// For example, Encrypt is 0x2 but has weight 3, above AskUser at 0x4 with weight 2. Classify
	/// has the highest weight, 6.
	/// </summary>
	public enum SecurityActions
	{
		[SecurityActionAttributes(Weight=0)] NotDefined = 0x0,
		[SecurityActionAttributes(Weight=1)] Allow = 0x1,
		[SecurityActionAttributes(Weight=3)] Encrypt = 0x2,
		
		[SecurityActionAttributes(Weight=5)] Block = 0x3,
		
		[SecurityActionAttributes(Weight=2)] AskUser = 0x4,
		[SecurityActionAttributes(Weight=0)] AskUserProceed = 0x5,
		[SecurityActionAttributes(Weight=0)] AskUserAbort = 0x6,
		[SecurityActionAttributes(Weight=0)]	ReadOnly = 0x7,
		
		[SecurityActionAttributes(Weight=5)] Restrict = 0x9,
		
		[SecurityActionAttributes(Weight=1)] AllowAndShadow = 0xA,

		[SecurityActionAttributes(Weight=6)] Classify = 0xB,
		[SecurityActionAttributes(Weight=0)] ClassifyProceed = 0xC,
		[SecurityActionAttributes(Weight=0)] ClassifyAbort = 0xD,

		[SecurityActionAttributes(Weight=4)] EncryptFile=0x0E, //14
		[SecurityActionAttributes(Weight=0)] EncryptFileProceed = 0x0F,
		/// <summary>
		/// 0x10 is left unused between EncryptFileProceed (0x0F) and EncryptFileAbort (0x11).
		/// </summary>
		[SecurityActionAttributes(Weight=0)] EncryptFileAbort = 0x11,

		[SecurityActionAttributes(Weight=1)] Inspect = 0x20
	}
	#endregion

    #region Wifi
	[Flags]
	public enum WifiEncryptTypes
	{
		Unknown = 0,
		Off = 1,
		Wep = 2,
		TKIP = 4,
		AES = 8,
		Wep104 = 32
	}
	
	/// <summary>
	/// Members are not listed in numeric order; for example, WpaRadius is 8 but precedes WpaPsk at
	/// 16. Combine flags by value, as in Wpa2Psk | WpaPsk = 80.
	/// </summary>
	[Flags]
	public enum WifiAuthTypes
	{
		Unknown = 0,
		Open = 1, 
		SharedKey =2, //WEP
		WpaPsk = 16,
		WpaRadius = 8,
		Wpa2Psk = 64,
		Wpa2Radius = 32,
		Radius802_1x = 4
	}
    #endregion

	#region  Repositories
	public enum RepositoryStatus
	{
		Active,
		Full,
		Err
	}

	public delegate void RepositoryWriteCompletionDelegate(int sessionId); 
	public delegate void RepositoryWriteErrorDelegate(int sessionID, Exception error); 
    #endregion

	#region Policies

	/// <summary>
	/// Several names are aliases sharing one value: Client and MachineSharedPolicy equal Machine,
	/// UserSpecificPolicy equals User, Shared equals Base, and V3_4_9 and V3_4_9_SP2HF5 equal
	/// V3_4_8. Aliases cannot be told apart at run time, and ToString may return any of the names
	/// that share a value.
	/// </summary>
	[Flags]
	public enum PolicyTypes
	{
		User = 0x01,
		Machine = 0x02,
		Base = 0x04,
		Default = 0x08,
		Initial = 0x10,
		Suspend = 0x40,
		Upgrade = 0x80,
		Unknown = 0x200,
		V3_2 = 0x400,
		V3_3 = 0x800,
		V3_3_H = 0x1000,
		V3_3_5 = 0x2000,
		V3_4_1 = 0x4000,
		V3_4_2 = 0x8000,
		V3_4_3 = 0x10000,
		V3_4_4 = 0x20000,
		V3_4_5 = 0x40000,
		V3_4_5_GA = 0x80000,
		V3_4_6_RC = 0x100000,
		V3_4_7 = 0x200000,
		V3_4_8 = 0x400000,
		V3_4_9 = V3_4_8,
		V3_4_9_SP2HF5 = V3_4_8,
		// The agent service's names of the kinds above.
		Client = Machine,
		MachineSharedPolicy = Machine,
		UserSpecificPolicy = User,
		Shared = Base
	}

	public enum MonitoringLevels : ulong 
	{
		NotDefined = 0x00,
		IncidentOnly = 0x01,
		TextOnly = 0x02,
		Shadow = 0x08
	}

	/// <summary>
	/// ApplyToMachineAndUser is 3. Test a single side with (options &amp;
	/// PolicyOptions.ApplyToUser) != 0, which is true for both 2 and 3.
	/// </summary>
	[Flags]
	public enum PolicyOptions 
	{
		None = 0x00,
		ApplyToMachine = 0x01,
		ApplyToUser = 0x02,
		ApplyToMachineAndUser = ApplyToMachine|ApplyToUser
	}

    #endregion

    public enum PropertyValueTypes
    {
        EnumPropertyValue,
        StringPropertyValue,
        TimeSpanPropertyValue,
		BooleanPropertyValue
    }
}

namespace Caltavex.Common.Policy.Inspector
{
	#region DB Conditions Policy Checking
	public enum ConditionalOperators 
	{ 
		All,
		AnyOf, 
		NoneOf,
		Exist
	}
	
	/// <summary>
	/// All fifteen members are implicit, from StartsWith at 0 to NotEmpty at 14, so their order
	/// fixes their values.
	/// </summary>
	public enum CompareModes{
		StartsWith, 
		EndsWith,
		Contains, 
		Equals, 
		LargerThan, 
		SmallerThan, 
		Between, 
		Regex,
		IpRange,
		Ip_N_Port,
		Ip_Range_N_Port,
		Wildcard,
		Custom,
		Printers,
		NotEmpty
	}	
	#endregion

	public enum ProgramType
	{
		Executable,
		Application
	}

	/// <summary>
	/// Numbering starts at 0x01, so default(PolicyCategory) names no member.
	/// </summary>
	public enum PolicyCategory : ulong 
	{
		Protector = 0x01,
		Encryptor = 0x02,
		DataControl = 0x03,
		Classification = 0x04,
		ApplicationControl = 0x05,
		Discovery = 0x06,
		Settings = 0x07,
		Mobile = 0x08
	}

	public enum MobileAuthorizationMethod
	{
		Manual, Automatic,
	}
}
