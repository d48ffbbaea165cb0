using System;
using Caltavex.Utils.Resources;

namespace Caltavex
{
	/// <summary>
	/// Parameter names for the inspection context. DontLocalize marks members kept unlocalized.
	/// Members have implicit values from their order, so inserting or reordering shifts every later
	/// value.
	/// </summary>
	public enum ContextParameters_344
	{
		IncidentSource,
		IncidentDestination,
		DataLocation,

		//---------------------------------
		[DontLocalize]
		CodePage,
		[DontLocalize]
		FileExtension,
		FileSize,
        FileTitle,
        FileCompany,
        FileTemplate,
		FileSubject,
		FileCreationTime,
		FileModificationTime,
		FileAccessTime,

		//---------------------------------
		[DontLocalize]
		EmailAddressees,
		EmailFrom,
		EmailTo,
		EmailCc,
		EmailBcc,
		[DontLocalize]
		EmailSubject,

		//---------------------------------
		DataFormat,

		[DontLocalize]
		ItemType,
		[DontLocalize]
		DataEncoding,
		[DontLocalize]
		IsContainer,
		[DontLocalize]
		URL,

		AuthorUserName,
		Application,
        CreatingApplication,
		Channel,
		PrinterName,
		LoggedOnUser,
		ActiveUser,
		[DontLocalize]
		ProcessIdInt32,
		[DontLocalize]
		WindowHandleInt32,
		WebPageTitle,
		[DontLocalize]
		WindowsSessionIdInt32,
		DataSize,
		[DontLocalize]
		IndexInContainerInt32,

		[DontLocalize]
		EmailPriority,

		[DontLocalize]
		ApplicationGroupId,

		[DontLocalize]
		Document,
		[DontLocalize]
		Driver,
		[DontLocalize]
		Machine,
		[DontLocalize]
		Port,
		[DontLocalize]
		Processor,
		[DontLocalize]
		Server,
		[DontLocalize]
		Share,
		[DontLocalize]
		User,

		[DontLocalize]
		GroupName,

		[DontLocalize]
		FileName,

		[DontLocalize]
		DestinationStorageEncrypted,

		[DontLocalize]
		QuarantineLocation,

		[DontLocalize]
		InstallerName,

		[DontLocalize]
		ApplicationGroupName,

		[DontLocalize]
		InspectionPriority,

		[DontLocalize]
		FilePropertiesRequired,

		[DontLocalize]
		MultipartHeader,

		[DontLocalize]
		DeviceParentHwId,

		[DontLocalize]
		DeviceParentCompId,

		[DontLocalize]
		DeviceParentInstanceId,

		[DontLocalize]
		DevicePortName,

		[DontLocalize]
		DeviceDescription,

		[DontLocalize]
		DeviceInfo,

		[DontLocalize]
		DeviceType,

		[DontLocalize]
		FileAccessTimeLocal,

		[DontLocalize]
		DeviceFileType,

		[DontLocalize]
		Spooling,
		[DontLocalize]
		ActiveUserId,
		[DontLocalize]
		ShowOneDataItemOnly, // Show the specified data item only when not in container.

		[DontLocalize]
		SSID,
		[DontLocalize]
		MACAddress,
		[DontLocalize]
		Authentication,
		[DontLocalize]
		Encryption,
		[DontLocalize]
		LinkType,
		[DontLocalize]
		EmailAddresseesNumber,
		[DontLocalize]
		EmailToNumber,
		[DontLocalize]
		EmailCcNumber,
		[DontLocalize]
		EmailBccNumber,
		[DontLocalize]
		HasEmailAttachment,

		[DontLocalize]
		CommandLineArguments,

		[DontLocalize]
		DestinationDisplayName,

		[DontLocalize]
		LastInspectionResult,

		[DontLocalize]
		TextualDataItem,
	}

	/// <summary>
	/// Action codes to indicates the action taken on the definition
	/// </summary>
	public enum DefItemActions
	{
		/// <summary>
		/// Denotes add action
		/// </summary>
		ADD,
		/// <summary>
		/// Denotes edit action
		/// </summary>
		EDIT,
		/// <summary>
		/// Denotes remove action
		/// </summary>
		REMOVE 
	}
	
	/// <summary>
	/// Denotes also the possible relation types
	/// Parent is stored in relations as unsigned integer (must be echo to UInt32)
	/// </summary>
	public enum DefinitionRelationTypes
	{
		/// <summary>
		/// Numeric values are stored in relation rows and must not change.
		/// </summary>
		DefItem = 0, 
		PolicyDefinition = 1, 
		DlpPolicy = 2
	}
	/// <summary>
	/// Holds the column indices of the relation table columns
	/// </summary>
	public enum DefinitionRelationsColumns
	{
		Id = 0,

		ParentType = 1,
		ParentId = 2,
		ParentContainerId = 3,
		ParentOnlyDirectDelete = 4,


		ChildType = 5,
		ChildId = 6,
		ChildContainerId = 7,
		ChildOnlyDirectDelete = 8,

		Name = 9,
	}

	/// <summary>
	/// Flags combine by bitwise OR, e.g. UniqueItemNames | PreDefinedIds is 0x05.
	/// </summary>
	[Flags]
	public enum DefinitionAttributes
	{
		None = 0,
		/// <summary>
		/// Indicate that the definition child items must have unique names
		/// </summary>
		UniqueItemNames = 0x01, 
		/// <summary>
		/// Indicate that the definition child items must have unique values
		/// </summary>
		UniqueItemValues = 0x02,   
		/// <summary>
		/// Indicate that the definition has a predefined DB item ID's
		/// </summary>
		PreDefinedIds = 0x04 
	}

	/// <summary>
	/// Explicit values, so codes stay stable; 0 is the only success code.
	/// </summary>
	public enum FileEncryptorErrorCodes
	{
		Success = 0,
		UserAborted = 1,
		PathNotFound = 2,
		AccessDenied = 3,
		ConfigurationError = 4,
		MissingDependency = 5,
		ExternalToolError = 6,
		InternalError = 7,
		SizeLimitExceeded = 8,
		Failure = InternalError
	}
}
