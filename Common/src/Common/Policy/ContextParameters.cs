/*
 * String keys for context parameters, split into three nested static classes: classification
 * parameters, display data and text extraction. Every value is exactly the text of its constant's
 * name. Each constant is compiled into the code that uses it, so changing a value needs those
 * callers rebuilt. Most constants carry the DontLocalize attribute from Caltavex.Utils.Resources,
 * and the unmarked ones are listed where each class opens.
 */
using Caltavex.Utils.Resources;

namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Context parameters
	/// </summary>
	public static class ContextParameters
	{
		/// <summary>
		/// Unmarked by DontLocalize here are Channel, Scope, IncidentSource, IncidentDestination,
		/// DataLocation, FileSize through EmailBcc, and PrinterName; every other key in this class
		/// carries the attribute.
		/// </summary>
		public static class ClassificationParams
		{
			public const string Channel			        = "Channel";
			public const string Scope			        = "Scope";
			public const string IncidentSource 	        = "IncidentSource";
			public const string IncidentDestination      = "IncidentDestination";
			public const string DataLocation            = "DataLocation";
            /// <summary>
            /// ItemType and FileName carry DontLocalize, while the file-property keys after them,
            /// from FileSize on, do not.
            /// </summary>
            [DontLocalize]
            public const string ItemType                = "ItemType";
            [DontLocalize]
            public const string FileName                = "FileName";
            public const string FileSize                = "FileSize";
			public const string FileTitle			    = "FileTitle";
			public const string FileCompany		        = "FileCompany";
			public const string FileTemplate		   	= "FileTemplate";
			public const string FileSubject		        = "FileSubject";
			public const string FileCreationTime        = "FileCreationTime";
			public const string FileModificationTime    = "FileModificationTime";
			public const string FileAccessTime	        = "FileAccessTime";
			public const string DataFormat		        = "DataFormat";
			public const string AuthorUserName	        = "AuthorUserName";
			public const string AllFileProperties	    = "AllFileProperties";
			public const string DataSize		        = "DataSize";
			/// <summary>
			/// EmailFrom, EmailTo, EmailCc and EmailBcc are separate keys from the matching count
			/// keys below, such as EmailToNumber.
			/// </summary>
			public const string EmailFrom		        = "EmailFrom";
			public const string EmailTo			        = "EmailTo";
			public const string EmailCc			        = "EmailCc";
			public const string EmailBcc		        = "EmailBcc";
			/// <summary>
			/// The email count and flag keys start here; EmailAddresseesNumber is its own key
			/// beside the three per-field counts.
			/// </summary>
			[DontLocalize]
			public const string EmailAddresseesNumber   = "EmailAddresseesNumber";
			[DontLocalize]
			public const string EmailToNumber	        = "EmailToNumber";
			[DontLocalize]
			public const string EmailCcNumber	        = "EmailCcNumber";
			[DontLocalize]
			public const string EmailBccNumber	        = "EmailBccNumber";
			[DontLocalize]
			public const string HasEmailAttachment      = "HasEmailAttachment";
			[DontLocalize]
			public const string ApplicationGroupId      = "ApplicationGroupId";
			public const string PrinterName             = "PrinterName";
			[DontLocalize]
			public const string URL                     = "URL";
			[DontLocalize]
			public const string Port                    = "Port";
			[DontLocalize]
			public const string SSID                    = "SSID";
			[DontLocalize]
			public const string MACAddress              = "MACAddress";
			[DontLocalize]
			public const string Authentication         = "Authentication";
			[DontLocalize]
			public const string Encryption              = "Encryption";
			[DontLocalize]
			public const string LinkType                = "LinkType";
			[DontLocalize]
			public const string DestinationDisplayName  = "DestinationDisplayName";
			/// <summary>
			/// User and Domain are the plain strings "User" and "Domain", so a key spelled the same
			/// elsewhere names the same entry in any shared lookup.
			/// </summary>
			[DontLocalize]
			public const string User                    = "User";
			[DontLocalize]
			public const string Domain                  = "Domain";
			[DontLocalize]
			public const string DeviceType              = "DeviceType";
			[DontLocalize]
			public const string DeviceId                = "DeviceId";
			[DontLocalize]
			public const string AuthenticationMethod    = "AuthenticationMethod";
			[DontLocalize]
			public const string UserAgent	            = "UserAgent";
		}

		/// <summary>
		/// Unmarked by DontLocalize here are ActiveUser, Application and WebPageTitle; all other
		/// display keys carry it.
		/// </summary>
		public static class DisplayData
		{
			[DontLocalize]
			public const string EmailBody               = "EmailBody";
			[DontLocalize]
			public const string EmailSubject            = "EmailSubject";
			[DontLocalize]
			public const string EmailNormalizedSubject  = "EmailNormalizedSubject";
			[DontLocalize]
			public const string EmailPriority           = "EmailPriority";
			public const string ActiveUser              = "ActiveUser";
			[DontLocalize]
			public const string ActiveUserId            = "ActiveUserId";
			public const string Application             = "Application";
			[DontLocalize]
			public const string InstallerName           = "InstallerName";
			[DontLocalize]
			public const string ApplicationGroupName     = "ApplicationGroupName";
			[DontLocalize]
			public const string GroupName               = "GroupName";
			[DontLocalize]
			public const string DeviceParentHwId        = "DeviceParentHwId";
			[DontLocalize]
			public const string DeviceParentInstanceId  = "DeviceParentInstanceId";
			[DontLocalize]
			public const string DevicePortName          = "DevicePortName";
			[DontLocalize]
			public const string DeviceDescription       = "DeviceDescription";
			[DontLocalize]
			public const string DeviceInfo              = "DeviceInfo";
			/// <summary>
			/// Has the same text "DeviceType" as ClassificationParams.DeviceType, so the two
			/// constants cannot be told apart by value.
			/// </summary>
			[DontLocalize]
			public const string DeviceType              = "DeviceType";
			[DontLocalize]
			public const string DeviceFileType          = "DeviceFileType";
			[DontLocalize]
			public const string FileExtension           = "FileExtension";
			public const string WebPageTitle            = "WebPageTitle";
			[DontLocalize]
			public const string ReferrerURL             = "ReferrerURL";
		}

		/// <summary>
		/// All four text extraction keys carry DontLocalize.
		/// </summary>
		public static class TextExtraction
		{
			[DontLocalize]
			public const string CodePage                = "CodePage";
			[DontLocalize]
			public const string DataEncoding            = "DataEncoding";
			[DontLocalize]
			public const string IsContainer             = "IsContainer";
			/// <summary>
			/// The key text includes the suffix Int32, so a lookup must use the full string
			/// IndexInContainerInt32.
			/// </summary>
			[DontLocalize]
			public const string IndexInContainerInt32   = "IndexInContainerInt32";
		}
	}
}
