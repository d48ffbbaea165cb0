/*
 * Groups property enums for a settings policy as nested enums inside a static class, alongside a
 * top-level storage encryption type enum. Most nested enums number their entries from zero, so the
 * same number recurs across groups. For example, Policy.PolicyRefreshInterval and
 * Logging.PublicRsaConfig both equal 0, and only the enum type tells them apart.
 * TrayIconVisibility, ApiTrayIconVisibility and SizeUnit instead carry fixed non-sequential
 * constants. FileShadowingFileEncoding is a bit-flag set.
 */
using System;
using System.Xml.Serialization;
using System.Security.Cryptography;

using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Tasks;


namespace Caltavex.Common.Policy
{
	using Caltavex.Common.Policy.Inspector;
	using publishing = Caltavex.Common.Policy.Publishing;

	#region DumpEncTypes
	
	/// <summary>
	/// Encryption128 is 0, so it is the default value of this type.
	/// </summary>
	public enum StorageEncryptionTypes 
	{
		Encryption128,
		Encryption256
	}
	#endregion

	public static class SettingsPolicyProperties 
	{
        #region Authentication
        public enum Authentication : int
        {
            AuthenticationWebServiceURL = 0, 
            AuthenticationWebServiceRegisterMachineURL = 1,
            AuthenticationWebServiceRegisterUserURL = 2,
            AuthenticationWebServiceUpdateMachineIDURL = 3,
            AuthenticationWebServiceCert = 4
		}
        #endregion

		#region Policy
		public enum Policy : int 
		{ 
			PolicyRefreshInterval = 0,
			PolicyRefreshRetryInterval = 1,
			PolicyWebServiceURL = 2,
			PolicyWebServiceGetUserPolicyURL = 3,
			PolicyWebServiceGetMachinePolicyURL = 4,
			PolicyWebServiceGetMachinePolicyAuthenticatedURL = 5,
			PolicyWebServiceGetUserPolicyAuthenticatedURL = 6,
			PolicyWebServiceCert = 7
		}
		#endregion
		
		#region Connection
		
		public enum Connection  : int 
		{ 
			ClientProxyConfiguration = 0
		}
        #endregion

        #region Logging
        /// <summary>
        /// Nineteen entries run from 0 to 18. Appending a new entry as 19 keeps existing values,
        /// while inserting one would renumber everything after it.
        /// </summary>
        public enum Logging : int{
			PublicRsaConfig = 0,
			LogInterval = 1,
			SendLogsImmediately = 2,
			LogDisconnectEvents = 3,
			SubmitEventsToSharedFolder = 4,
			SharedFolderPath = 5,
			SharedFolderUserName = 6,
			SharedFolderUserDomain = 7,
			SharedFolderUserPw = 8,
			SubmitEventsToWebService = 9,
			WebServiceURL = 10,
			WebServiceSubmitLogsURL = 11,
			WebServiceSubmitAlertsURL = 12,
			WebServiceSubmitLogsAuthenticatedURL = 13,
			WebServiceSubmitAlertsAuthenticatedURL = 14,
			WebServiceCert = 15, 
			TransmittedDictionarySize = 16, 
			RetransmissionIntervalMinutes = 17,
			LoggingRestrictions = 18
		}
        #endregion
		
		#region Password
		public enum Password : int 
		{ 
			UseOnlyAdminPassword = 0,
			UninstallPassword = 1,
			AdminPassword = 2,
			RequireUninstallPassword = 3,
			PasswordRestrictions = 4,
			OTPWebServiceURL = 5,
			OTPWebServiceInitOTPURL = 6,
			OTPWebServiceInitOTPAuthenticatedURL = 7,
			OTPWebServiceCert = 8
		}
        #endregion
		
		#region ContentInspection
		/// <summary>
		/// The trailing comma after CloudStorageWhitelistRegex is legal C#. A new member appended
		/// without a value would get 17.
		/// </summary>
		public enum ContentInspection : int
		{
			ContentInspectionEnabled = 0,
			VendorName = 1,
			VendorConfiguration = 2,
			MaxSizeForContentInspectionInKB = 3,
			MaxTextSizeToInspectInKB = 4,
			MinSizeForInspectionNotificationInKB = 5,
			BlockEnabled = 6,
			BlockWhenOffline = 7,
			MaxFileCacheSizeInMB = 8,
			FileCacheFallbackAction = 9,
			SendAlertForSensitiveFiles = 10,
			FileCacheLocation = 11,
			SpecifyMaxSizeForContentInspection = 12,
			UserVisibleClassificationRulesMetadata = 13,
			SensitivityLevelsConfig = 14,
			IgnoredURLFields = 15,
			CloudStorageWhitelistRegex = 16,
		}
        #endregion

		#region FileShadowing
		public enum FileShadowing : int
		{
			FileShadowingFileCacheFallbackAction = 0,
			FileShadowingMaxFileSize = 1,
			FileShadowingMaxFileSizeUnits = 2,
			FileShadowingFileEncoding = 3,
			FileShadowingGatewayEncoding = 4
		}

		#endregion
		
		#region CachbeSizes
		public enum CacheSizes : int { 
			AuthenticationMaxCacheSize = 0,
			AuthenticationOptimalCacheSize = 1,
			UserNameTranslatorMaxCacheSize = 2,
			UserNameTranslatorOptimalCacheSize = 3,
		}
		#endregion

		#region DataTunnel
		public enum DataTunnel  : int 
		{ 
			DefinitionsDispatcherWebServiceURL = 0,
			EventsSinkWebServiceURL = 1,
			ServerHostNames = 2
		}
        #endregion

		#region Tray Icon
		/// <summary>
		/// The single member TrayIconVisibility has the implicit value 0 and shares its name with
		/// the nested enum declared next. TrayIcon.TrayIconVisibility is this member, while
		/// SettingsPolicyProperties.TrayIconVisibility is the enum type.
		/// </summary>
		public enum TrayIcon: int{ 
			TrayIconVisibility 
		}
		
		/// <summary>
		/// These are fixed constants, not a sequence. A member added without a value would take the
		/// previous member plus one, here 0x0101.
		/// </summary>
		public enum TrayIconVisibility { Full = 0x5820F10D, Partial = 0x5820710D, Stealth = 0x0100	}

		/// <summary>
		/// Member names match TrayIconVisibility, but the values do not. Casting
		/// (ApiTrayIconVisibility)TrayIconVisibility.Partial yields 0x5820710D, which names no
		/// member here, so convert by name or with an explicit mapping.
		/// </summary>
		public enum ApiTrayIconVisibility { Full = 0x4820F00D, Partial = 0x01, Stealth = 0x00 }
		#endregion

		#region SecretExchange
		public enum SecretExchange : int 
		{ 
			SecretWebServiceURL = 0,
			SecretWebServiceGetMachineSecretsURL = 1,
			SecretWebServiceGetUserSecretsURL = 2,
			SecretWebServiceInsertMachineSecretURL = 3,
			SecretWebServiceInsertUserSecretURL = 4,
			SecretWebServiceRemoveAllMachineSecretsURL = 5,
			SecretWebServiceRemoveAllUserSecretsURL = 6,
			SecretWebServiceRemoveMachineSecretsURL = 7,
			SecretWebServiceRemoveUserSecretsURL = 8,
			SecretWebServiceCert = 9
		}
		#endregion

		#region Storage Encryption
		public enum StorageEncryption : int 
		{ 
			StorageEncryptionSymKey = 0,
			StorageEncryptionIV = 1,
			StorageEncryptionSymKey256 = 2,
			StorageEncryptionIV256 = 3,
			StorageEncryptionAlgorithm = 4
		}

		public enum MediaEncryption : int 
		{ 
			TrackHomeUsage = 0,
			AllowEncryptionPassword = 1,
			ReadonlyAccessOutsideOrganization = 2,
			RequireAccessPasswordForMedia = 3,
			AllowNonEncryptedReadOnly = 4,
			AllowDeviceEncryption = 5,
            AllowDeviceReintroduction = 6
		}	
		#endregion

		#region SizeUnit
		/// <summary>
		/// Each value is a size in Kb units. For example, 5 Mb is 5 × 1024 = 5120 Kb, and Tb is
		/// 1048576 × 1024 = 1073741824, which still fits in int. One more factor of 1024 would
		/// overflow int.
		/// </summary>
		public enum SizeUnit : int 
		{ 
			Kb = 1,
			Mb = 1024, 
			Gb = 1048576,
            Tb = Gb * 1024,
		}
		#endregion
		
		#region Directory Provider
		/// <summary>
		/// The enum and its only member share a name, so the member is
		/// SettingsPolicyProperties.DirectoryProvider.DirectoryProvider with value 0.
		/// </summary>
		public enum DirectoryProvider : int { DirectoryProvider }
		#endregion

		#region HD Encryption
		public enum HDEncryption  : int 
		{  
			BlockHibernation = 0,
			TechnicianGroup =1,
			EncryptWindowsPageFile = 2,
			EncryptWindowsPasswordStore = 3,
			SupportLocalUsersCheckIn = 4,
			EnablePKI = 5,
			AuthenticationMethod = 6,
			EnhancedAuthenticationProtection = 7
		}
		
		#endregion

		#region ScheduledTasks
		public enum ScheduledTasks : int { 
			ApplicationManagerCacheCleanUpTaskSchedule = 0,
			FoldersCleanUpTaskSchedule = 1,
			MobileDeviceHandshakeTaskSchedule = 2}
		#endregion
		
		#region Client Protection
		public enum PortsAndDevices : int 
		{
			AllowSurpriseRemoval = 0,
			IgnorePS2KeyLoggers = 1
		}

		/// <summary>
		/// Values run from 0 to 2. The same name is also a member of ContentInspection, with index
		/// 9.
		/// </summary>
		public enum FileCacheFallbackAction : int 
		{
			BlockFileTransfer = 0,
			AllowFileTransferWithoutContentRedirection = 1,
            RemoveLruFilesFromTheCache = 2
        }
		#endregion

		#region Network Printers
		public enum NetworkPrinters : int
		{
			NonSpoolingSecurityDecision
		}
        #endregion

        #region Exchange Controller
        public enum ExchangeController : int
        {
            MobileSubControllerConfig, 
			UnmanagedDeviceBehavior
        }
        #endregion

		#region File Shadowing
		/// <summary>
		/// Plain is 0, so it is the no-flags value, and HasFlag(Plain) returns true for every
		/// value. Compressed | Encrypted gives 3.
		/// </summary>
		[Flags]
		public enum FileShadowingFileEncoding : int
		{
			Plain = 0,
			Compressed = 1,
			Encrypted = 2
		}
		#endregion
	}
}
