/*
 * Property lists for the client, server, file and inspector event kinds, plus shared column names,
 * a sequence sentinel and transmitted data kinds. Most members take implicit, consecutive values,
 * so a member's number depends on its position. The same name can hold a different number in
 * different enums. For example, EventId is 2 in ClientEventsProperties and FileEventsProperties
 * but 1 in ServerEventsProperties and InspectorEventsProperties, so values must not be cast from
 * one enum to another.
 */
namespace Caltavex.Common.Events
{
    /// <summary>
    /// Properties defined for a client event.
    /// </summary>
    public enum ClientEventsProperties
    {
        /// <summary>
        /// Values run on from 0 in order: Sequence is 1 and OSName is 35. Inserting a member shifts
        /// every later value.
        /// </summary>
        Id = 0,
        Sequence,
        EventId,
        EventType,
        EventScope,
        /// <summary>
        /// User is 5 here because EventScope (4) comes before it; in FileEventsProperties, User is
        /// 4.
        /// </summary>
        User,
        ClientId,
        ClientHost,
        ClientVersion,
        ClientBuildNumber,
        EventTimeGMT,
        EventTimeLocal,
        ServerTimeGMT,
        CustomGroup,
        PolicyId,
        PolicyRevision,
        PolicyName,
        PolicyType,
        DeviceDescription,
        DeviceInfo,
        Port,
        BuiltinGroup,
        HostClass,
        DeviceVendor,
        DeviceModel,
        DeviceDistinctId,
        DevicePort,
        LongMediaFingerprint,
        DiskSize,

        /// <summary>
        /// NetworkEncryption (29) and NetworkAuthentication (30) exist only in this enum, so
        /// Details here is 31.
        /// </summary>
        NetworkEncryption,
        NetworkAuthentication,

        Details,
        MissedEventsFirstGMT,
        MissedEventsCount,

        /// <summary>
        /// SearchBuffer is 34 here, 35 in FileEventsProperties and 8 in ServerEventsProperties.
        /// </summary>
        SearchBuffer,
        OSName
    }

    /// <summary>
    /// These are plain column-name strings, not enum positions, so they are unaffected by
    /// reordering the enums.
    /// </summary>
    public static class CommonEventColumns
    {
        public const string ID = "Id";

        public const string DATA_SOURCE_TYPE = "dataSourceType";
    }

   
    /// <summary>
    /// Properties defined for a server event.
    /// </summary>
    public enum ServerEventsProperties
    {
        /// <summary>
        /// The shortest list runs from Id 0 to SearchBuffer 8, with Host in place of the client
        /// fields.
        /// </summary>
        Id,
        EventId,
        EventType,
        EventScope,
        EventTimeGMT,
        User,
        Host,
        Details,
        SearchBuffer
    }

    /// <summary>
    /// Properties defined for an event.
    /// </summary>
    public enum FileEventsProperties
    {
        /// <summary>
        /// This enum has no EventScope, so every member from User onward sits one below its
        /// ClientEventsProperties counterpart up to DiskSize (27 here, 28 there).
        /// </summary>
        Id = 0,
        Sequence,
        EventId,
        EventType,
        User,
        ClientId,
        ClientHost,
        ClientVersion,
        ClientBuildNumber,
        EventTimeGMT,
        EventTimeLocal,
        ServerTimeGMT,
        CustomGroup,
        PolicyId,
        PolicyRevision,
        PolicyName,
        PolicyType,

        DeviceDescription,
        DeviceInfo,
        Port,
        BuiltinGroup,
        HostClass,
        DeviceVendor,
        DeviceModel,
        DeviceDistinctId,
        DevicePort,
        LongMediaFingerprint,
        DiskSize,

        /// <summary>
        /// The file fields start at FileName, which is 28.
        /// </summary>
        FileName,
        FileExtension,
        FileSize,

        FileCreationTimeGMT,
        FileModifyTimeGMT,

        FileOperation,

        Details,

        SearchBuffer,
        FileType,

        /// <summary>
        /// ContentInspectionResult is 37; the list then runs through the shadowing fields to
        /// FileShadowingSizeOnRepository at 49.
        /// </summary>
        ContentInspectionResult,
        ContentInspectionDetails,
        ContentInspectionTimeGMT,
        ContentInspectionTimeLocal,
        ContentInspectionUrlCookie,
        FileShadowingFingerprint,
        FileShadowingEncryptionKey,
        FileShadowingInitializationVector,
        FileShadowingFlags,
        FileShadowingPath,
        FileShadowingFileName,
        FileShadowingRepositoryId,
        FileShadowingSizeOnRepository
    }


    /// <summary>
    /// Properties defined for an inspector event.
    /// Note that "Begin actions" and "End actions" does not have
    /// event IDs, so we don't map them to EventIdType.
    /// </summary>
    public enum InspectorEventsProperties
    {
        /// <summary>
        /// Here EventId is 1 and Channel (4) sits before User, so User is 5.
        /// </summary>
        Id = 0,
        EventId,
        EventType,
        EventScope,
        Channel,
        User,
        ClientId,
        ClientHost,
        ClientVersion,
        ClientBuildNumber,
        EventTimeGMT,
        EventTimeLocal,
        ServerTimeGMT,
        PolicySignature,
        /// <summary>
        /// PolicyRevision (14) comes before PolicyId (15) here, the reverse of the client and file
        /// enums.
        /// </summary>
        PolicyRevision,
        PolicyId,
        PolicyName,
        PolicyType,

        IncidentData,
        Details,
        SecurityAction,
        MonitoringLevel,
        ClassificationNames,
        PrimaryClassificationId,
        SecondaryClassificationNames,
        ClassificationRuleTypes,
        ApplicationChannel,
        ChannelName,
        Rules,
        FileExtension,

        /// <summary>
        /// The fields from UserDismissal onward hold the user's response and channel details; their
        /// values continue from Details at 19.
        /// </summary>
        UserDismissal,
        UserJustificationText,
        UserSetUrgency,
        UserInsertedFreeText,
        UserAction,
        MailTo,
        MailFrom,
        MailCc,
        MailBcc,
        MailSubject,
        MailAttachmentsNumber,
        MailAttachmentsNames,
        WebmailServiceName,
        MailPriority,
        WebDestinationURL,
        NetworkShareDestination,
        PrinterName,
        ApplicationName,
        ApplicationGroupName,
        Keywords,
        TotalFileSize,
        WebReferrerURL
    };

    public static class SequenceValues
    {
        /// <summary>
        /// The sentinel is a string, "-1", so a comparison must be done against text, not a number.
        /// </summary>
        public const string OutOfSequenceValue = "-1";
    }

    /// <summary>
    /// Events is 0 and Shadows is 1.
    /// </summary>
    public enum TransimittedDataTypes
    {
        Events,
        Shadows
    }

}
