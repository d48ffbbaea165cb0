/*
 * Enumerations and string constants shared by inspection code. They cover destination and share
 * kinds for files, mail, printers and web, item types, protection and protector states, search
 * provider ids, agent config keys, and two sets of agent error codes. Members without explicit
 * values are numbered by position from zero.
 */
using System;

namespace Caltavex.Common.InspectorEntities
{
	public enum FileShareTypes
	{
		PathStartsWith,
		Regex,
		UNCPath,
		Unknown,
	}
	
	/// <summary>
	/// Each value is a const, so C# copies it into every compiled caller, and changing one needs
	/// those callers rebuilt before they see it.
	/// </summary>
	public static	class InspectorConstants
	{
		public const char ArgumentSeparator = ';';
		public const char ArgumentValueSeparator = '=';

		public const string ArgumentAppliesIndication = "Y";
		public const string WeightCalculationCountRepeatArgument = "CountRepeats";
		public const string CaseSenstiveSearchArgumentName = "CaseSensetive";
		public const string DistanceSearchArgumentName = "Distance";
	}

	/// <summary>
	/// Values come from position, starting at None = 0, so inserting or reordering members
	/// renumbers every later one.
	/// </summary>
	public enum ItemTypes
	{
		None,
		EmailSubject,
		EmailBody,
		WebmailSubject,
		WebmailBody,
		WebmailAttachment,
		WebPostUpload,
		WebPost,
		PrintedData,
		PastedData,
		Location,
		Attachement,
		ThreadTopic,
		RunningApplication,
	}

	public enum MailDestinationTypes
	{
		Domain,
		Address,
		Regex,
		Unknown,
		SMTPAdress,
		DomainOrNonSMTPAddress,
	}

	public enum PrinterTypes
	{
		PrinterName,
		IpAddress,
		IpAddressRange,
		UNCPath,
		Regex,
		Unknown,
	}

	/// <summary>
	/// Shares Error, Suspended and Protected (0, 1, 2) with ProtectorState, so a cast between the
	/// two keeps those three meanings.
	/// </summary>
	public enum ProtectionStatus
	{
		Error           = 0,
		Suspended       = 1,
		Protected       = 2,
		/// <summary>A state client that takes no part in the agent's protection status.</summary>
		NotActive       = 3
	}

	public enum ProtectorState
	{
		Error                     = 0,
		Suspended                 = 1,
		Protected                 = 2,
		Partial                   = 3,
		UserCorrupted             = 4,
		UserCorruptedPartial      = 5,
		MachineCorrupted          = 6,
		MachineMissing            = 7,
		MachineCorruptedPartial   = 8
	};

    public enum SearchProvidersIds
    {
        //---- ID 0 is reserved!!!
        //---- ID 100-199 is reserved for userdefined

        SP_KEYWORD = 1,
        SP_PATTERN = 2,
        SP_FINGERPRINTS = 3,
        SP_ADJ_KEYWORDS = 4,
        SP_NUMERIC_PATTERN=5
    }

	public enum SecurityAgentConfigKeys
	{
		LastHandshake,
		LastPolicyUpdate,
		PolicyList,
		ProtectionStatus,
		SuspensionLeft,
		ThirdPartyProducts,
		ResourceManager,
		Version,
		Phone,
		Email,
		Website,
		ServerHosts,
		EncryptionStatus,
		EncryptionProgress,
		AuthenticationStatus,
		TrayIconVisibility,
		PolicyDistributionProvider,
		ComputerName,
		DirectoryProvider
	}

	public enum SecurityAgentErrors
	{
		Success                 = 0,
		Error                   = 1,
		NotSupported		    = 2,
		InvalidParameter        = 3,
		WrongPassword           = 4,
		SuspendNoPassword       = 5,
		PasswordExpired         = 6,
		LicenseExpired          = 7,
		MaxPasswordAttempts     = 8,
		/// <summary>
		/// These aliases have the same values as Success and Error, so Enum.ToString on 0 or 1 may
		/// return either name; compare values, not names.
		/// </summary>
		SYSTEM_OK               = Success,
		ERROR_GENERIC           = Error
	}

	/// <summary>
	/// Uses the same numbers 0 through 8 as SecurityAgentErrors, but without its two aliases.
	/// </summary>
	public enum SimonErrors
	{
		Success                 = 0,
		Error                   = 1,
		NotSupported		    = 2,
		InvalidParameter        = 3,
		WrongPassword           = 4,
		SuspendNoPassword       = 5,
		PasswordExpired         = 6,
		LicenseExpired          = 7,
		MaxPasswordAttempts     = 8
	}

	public enum WebDestinationTypes
	{
		UrlStartsWith,
		IpAddress,
		IpRange,
		IpAddress_N_Port,
		IpRange_N_Port,
		Regex,
		Domain,
		Unknown,
		WebDestination,
	}
}
