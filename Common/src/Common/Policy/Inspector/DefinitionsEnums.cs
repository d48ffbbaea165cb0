/*
 * Declares the Inspector namespace's enums and small contracts for definition items, fingerprint
 * scanning and reserved definition groups. The two namespace blocks merge into one namespace. Most
 * enums here are numbered implicitly from zero, so inserting a member in the middle shifts every
 * value after it. ReservedDefinitions instead starts at 0x40000000 and counts up by one per
 * member.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Collections.Generic;


namespace Caltavex.Common.Policy.Inspector
{
    #region UserDismisallActions
    public enum UserDismisallActions
    {
        No,
        Yes
    }
    #endregion

    #region HttpAuthenticationMethod

    public enum HttpAuthenticationMethod
    {
        DomainCredentials,
        CertificateBased
    }

    #endregion


    #region PredicateTagValues

    public enum PredicateTagValues
    {
        None,
        WhitelistCondition,
        RecipientsCondition,
        AttachmentCondition,
        MultiCondition
    }

    #endregion

    #region PredicateOps

    public enum PredicateOps
    {
        AND,
        NOT,
        OR,
        AtLeast
    }

    #endregion

    #region IDefItemNode

    public enum DefObjType
    {
        DefItem,
        PolicyDefinition
    }

    public interface ICloneableExtended
    {
        object Clone(bool keepIds);
    }

	/// <summary>
	/// Because the interface extends ISerializable, implementers must supply GetObjectData. They
	/// also get Clone(bool) from ICloneableExtended, which returns object, so callers cast the
	/// result back to the node type.
	/// </summary>
	public interface IDefItemNode : ISerializable, ICloneableExtended
	{

		DefObjType ObjType{get;}
		bool IsDirty { get; set; }


		DefinitionEntry Entry{get;}

        bool AllowOnlyDirectDeletion { get; set; }
	}

    public interface IDefItemStorable : ICloneableExtended
    {
        DefItem ToDefItem();
        DefItem ToDefItem(bool recursive);
    }

	#endregion

	#region IFingerPrintCrawler
	public delegate void ProgressHandler(uint completed, uint total);
	public delegate void ErrorHandler(Exception ex, uint failedNum);
    public delegate void FingerPrintEventHandler(object sender, byte[] signature);

    /// <summary>
    /// NotConfigured is 0, so default(InspectionDecision) and any unset field read as
    /// NotConfigured.
    /// </summary>
    public enum InspectionDecision { NotConfigured = 0x00, Inspect = 0x01, DontInspect = 0x02 }

    /// <summary>
    /// Implementations must be disposable. They report through two events: OnProgress, which
    /// carries completed and total counts, and OnError, which carries the exception and a failed
    /// count. FailedFilesList exposes a get-only list of strings.
    /// </summary>
    public interface IFingerPrintCrawler : IDisposable
	{
		IDictionary<string, IList<string>> Scan(string path);

		event ProgressHandler OnProgress;
		event ErrorHandler OnError;

		void AbortScan();
		IList<string> FailedFilesList { get;}

	}

    public enum FingerPrintUnit
    {
        Word, Sentence, Paragraph
    }
    #endregion

}

namespace Caltavex.Common.Policy.Inspector
{
	#region Definitions

	/// <summary>
	/// Saft default groups, that can no be deleted or edited.
	/// These values are a mirror from SetMetaData.cs
	/// </summary>
	public enum ReservedDefinitions:ulong
	{
		/// <summary>
		/// Each later member is the previous one plus one. For example, ApplicationGroupsRepository
		/// is 0x40000001 and FileTypes is 0x40000002, through to PatternRulesVerifiers at
		/// 0x4000001A. The summary says these values mirror SetMetaData.cs, so keep order and count
		/// in step with it.
		/// </summary>
		ProtectedApplications = 0x40000000,
		ApplicationGroupsRepository,
		FileTypes,
		FileExtensions,
		DataLocationsRepository,
		EmailDestinationsRepository,
		WebDestinationsRepository,
		UserNamesGroupsRepository,
		Channels,
		PrintDestinationsRepository,
		SearchProviders,
		Tags,
		TokenPredicates,
		TagPredicates,
		ContextPredicates,
		HistoryPredicates,
		ComplexPredicates,
		TokenizationRules,
		ClassificationRules,
		DataSecurityRules,
		AppSecurityRules,
		Settings,
		ExcludedIncidents,
		EndUserMessagesLayouts,
		KnownApplications,
		EndUserMessagesComponents,
		PatternRulesVerifiers,

        /// <summary>
        /// With the error flag set to true, any reference to DataStamps fails to compile. The
        /// member still occupies 0x4000001B, which keeps DownloadFileTypes at 0x4000001C.
        /// </summary>
        [Obsolete("Not used since 3.4.7", true)]
        DataStamps,
        DownloadFileTypes,
    }

    #endregion

    #region Rules Types
	public enum RuleTypes 
	{
		Tokenization,
		Classification,
		DataSecurity,
		AppSecurity
	}
	#endregion

	#region General Enums
	public enum ClassificationLevels
	{
		DataClassification = 0,
		IncidentClassification = 1
	}

	public enum ApplicationPermissions //Do not change the current values, names shuold be idenrical to the SetMetaData.cs fields
	{
		Execute = 0,
		Copy = 1,
		Paste = 2,
		Drag = 3,
		Drop = 4,
		AccessSensitiveData = 5,
		ScreenShot = 6
	}

	/// <summary>
	/// Numbering starts at 0x01, so default(Channels), which is 0, names no member.
	/// </summary>
	public enum Channels : ulong //Do not changet the current values, names shuold be idenrical to the SetMetaData.cs fields
	{
		Unrecognized = 0x01,
		Email = 0x02,
		Web = 0x03,
		Webmail = 0x04,
		ExternalStorage = 0x05,
		ApplicationGroup = 0x06,
		LocalPrinter = 0x07,
		NetworkShare = 0x08,
		NetworkPrinter = 0x09,
		CdDvd = 0x0A,
		Discovery = 0x0B,
		Wifi = 0XC,
		WPD = 0xD,
		FTP = 0xE,
		CloudStorage = 0xF,
	}

	/// <summary>
	/// Only the first three members are explicit. Http follows FileSystemRead as 3, and the rest
	/// count up to FTPPaste at 9.
	/// </summary>
	public enum ApplicationControlChannels
	{
		Print = 0x0,
		Paste = 0x1,
		FileSystemRead = 0x02,
		Http,
		WPDDragAndDrop,
		WPDPaste,
		NetworkShareDragAndDrop,
		NetworkSharePaste,
		FTPDragAndDrop,
		FTPPaste
	}

	#endregion

	#region Policy Definitions Fields

	public enum PredicateTypes
	{
		Tokens = 0x00,
		Tags,
		Context,
		Complex
	}
	#endregion
}
