/*
 * Names the file categories as one enum.
 */
namespace Caltavex.Common.InspectorEntities
{
    /// <summary>
    /// Unknown is zero, so an unset field reads Unknown, distinct from Unspecified.
    /// </summary>
    public enum FileCategories {Unknown, Other, Text, MsOffice, Image, VectorGraphic, PublishedDocuments, CommunicationFormat,
        WebPages, Multimedia, TextProgramCode, Executables, Compressed, CdDvdImageFiles, Databases, MicrosoftOutlook,
        PgpEncrypted, CAD, FrameMaker, Lotus, SpreadSheet, Presentation, Encapsulation, DesktopPublishing, Unspecified, EncryptedFiles}
}
