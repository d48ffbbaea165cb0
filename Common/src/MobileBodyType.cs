namespace Caltavex
{
    /// <summary>
    /// Represents the body type A SyncItem Message on a mobile device.
    /// </summary>
    public enum MobileBodyType : int
    {
        /// <summary>
        /// Numbering starts at 1, so a zero value is not a valid body type.
        /// </summary>
        PlainText = 0x01,
        Html = 0x02,
        Rtf = 0x03,
        Mime = 0x04
    }
}
