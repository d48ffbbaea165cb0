namespace Caltavex.Common
{
	/// <summary>
	/// The names an event is written under: the element's tag and its attributes' short names, as
	/// the agent sends them and the server stores them.
	/// </summary>
	public static class ClientEventConstants
	{
		public const string EventXmlTag = "Event";
		public const string MultivalueDelimiter = ClientConstants.MultivalueDelimiter;

		/// <summary>
		/// Bounds of an agent's event sequence numbers; the sequence starts again at the minimum
		/// after the maximum.
		/// </summary>
		public const uint MinSequenceNumber = 1;
		public const uint MaxSequenceNumber = uint.MaxValue;

		/// <summary>
		/// Prefixes of the content-inspection values recorded for a web cookie and a web address.
		/// </summary>
		public const string ContentInspectionCookiePrefix = "Cookie:";
		public const string ContentInspectionUrlPrefix = "Url:";

		/// <summary>
		/// What the agent does with a client event, in the agent policy. The numbers are those of
		/// Caltavex.Common.Policy.EventActions, which TranslationSink casts to these.
		/// </summary>
		public enum EventActions
		{
			Ignore = 1,
			Log = 2
		}

		public static class EventAttributes
		{
			public const string HeaderClientId = "HCI";
			public const string HeaderClientVersion = "HCV";
			public const string HeaderClientBuildNumber = "HCB";
			public const string HeaderClientHost = "HCH";
			public const string HeaderAgentType = "HAT";
			public const string HeaderOSName = "HOS";
			public const string HeaderOSSerivcePack = "HOSP";

			public const string Id = "I";
			public const string Type = "T";
			public const string Scope = "S";
			public const string Sequence = "SQ";
			public const string User = "U";
			public const string EventTimeGMT = "EG";
			public const string EventTimeLocal = "EL";
			public const string EventContentInspectionStatus = "ECIS";

			public const string CustomGroup = "CG";
			public const string PolicyId = "PI";
			public const string PolicyRevision = "PR";
			public const string PolicyName = "PN";
			public const string PolicyType = "PT";

			public const string DeviceDescription = "DD";
			public const string DeviceInfo = "DI";
			public const string Port = "PO";
			public const string BuiltinGroup = "BG";
			public const string HostClass = "HC";
			public const string DeviceHardwareId = "DHI";
			public const string DeviceInstanceId = "DII";
			public const string IPV4Address = "IP4";
			public const string DiskSize = "DS";
			public const string DriveLetter = "DL";

			public const string FileName = "FN";
			public const string FileExtension = "FE";
			public const string FileSize = "FS";
			public const string FileCreationGMT = "FCG";
			public const string FileModificationGMT = "FMG";
			public const string FileOperation = "FO";
			public const string FileTypeGroupName = "FTG";
			public const string FileAccessGMT = "FAG";
			public const string FileAccessLocal = "FAL";
			public const string FileRemoteAccessGMT = "FRG";
			public const string FileRemoteAccessLocal = "FRL";
			public const string RemoteComputer = "RC";
			public const string RemoteUser = "RU";

			public const string ContentInspectionResult = "CIR";
			public const string ContentInspectionDetails = "CID";
			public const string ContentInspectionUrlCookie = "CIU";

			public const string SSID = "SSID";
			public const string MAC = "MAC";
			public const string NetworkEncrypt = "NE";
			public const string NetworkAuth = "NA";

			public const string VolumeLabel = "VL";
			public const string ShortMediaFingerprint = "SMF";
			public const string LongMediaFingerprint = "LMF";

			public const string SubmitTypeFailed = "STF";
			public const string SuspensionDuration = "SD";
			public const string MissedEventsFirstGMT = "MEG";
			public const string MissedEventsFirstSequence = "MES";
			public const string TamperingCode = "TC";
			public const string Details = "DT";

			public const string FileShadowingFingerprint = "FSF";
			public const string FileShadowingEncryptionKey = "FSK";
			public const string FileShadowingInitializationVector = "FSV";
			public const string FileShadowingFlags = "FSFL";

			public const string IHDEMachineKey = "HMK";
			public const string IHDESecret1 = "HS1";
			public const string IHDESecret2 = "HS2";
			public const string IHDEProgress = "HPG";
			public const string IHDEStatus = "HST";
			public const string IHDEEncryptionStartTime = "HSTT";
			public const string IHDEEncryptionCompletionTime = "HCT";

			public const string AVScanResult = "AVR";
		}
	}
}
