namespace Caltavex
{
    #region Inspector Consts
    /// <summary>
    /// Contains all consts for an Inspector instance.
    /// </summary>
    public static class InspectionConsts
    {
        /// <summary>
        /// Each key is matched by string value, so renaming a constant is safe only if the stored
        /// settings use the same text.
        /// </summary>
        public const string InspectionPriority = "InspectionPriority";
        public const string Spooling = "Spooling";
        public const string QuarantineLocation = "QuarantineLocation";
        public const string FilePropertiesRequired = "FilePropertiesRequired";
    }

    /// <summary>
    /// Defines return values for inspection operations
    /// </summary>
    public enum InspectionReturnValues
    {
        /// <summary>
        /// Negative values are failures, zero means still running, and positive values are final
        /// verdicts, so callers can test for a sign.
        /// </summary>
        InspectionError = -2,
        InspectionUidDoesntExist = -1,
        InspectionInProgress = 0,
        Allow = 1,
        Block = 2,
        Encrypt = 3,
    }

    /// <summary>
    /// Defines the messages an InspectionMessageHandler can receive
    /// </summary>
    public enum InspectionMessageType
    {
        /// <summary>
        /// Begin and End bracket one inspection; an incident is reported between them.
        /// </summary>
        InspectionBegin,
        InspectionEnd,
        IncidentOccurred,
        NonSpooledPrinters
    }
    #endregion
}
