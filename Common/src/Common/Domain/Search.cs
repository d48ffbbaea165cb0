/*
 * Shared names for domain search. There are string column keys for translation and integration
 * data, an enum of table names, and two flag enums. One flag enum picks the extra data to load,
 * the other picks how a search is keyed.
 */
using System;

namespace Caltavex.Common.Domain
{
    /// <summary>
    /// Each constant is the column name string itself, so renaming a field does not change the
    /// column it refers to.
    /// </summary>
    public static class TranslationColumns
    {
        public const string TRANSLATE_FROM = "TranslateFrom";
        public const string TRANSLATE_TO = "TranslateTo";
        public const string TYPE = "Type";
    }

    public enum Tables
    {
        Containers,
        Groups,
        Computers,
        Users,
        Mobiledevices,
        TranslationCache
    }

    /// <summary>
    /// Specify what kind of information to retrieve in addition to the basic domain objects information.
    /// </summary>
    [Flags]
    [Serializable]
    public enum SearchOptions
    {
        /// <summary>
        /// AllData is 0, so it carries no bits; Enum.HasFlag(AllData) returns true for every value.
        /// </summary>
        AllData = 0,
        AuthenticationStatus = 1,
        EncryptionStatus = 2,
        /// <summary>
        /// Under [Flags], 3 is the same bit pattern as AuthenticationStatus | EncryptionStatus (1 |
        /// 2), so a value of 3 satisfies HasFlag for both of those members.
        /// </summary>
        EndpointStatus = 3
    }

    [Flags]
    [Serializable]
    public enum SearchByType
    {
        /// <summary>
        /// ByContainer is 0, so HasFlag(ByContainer) is true for any value; test it with equality
        /// instead.
        /// </summary>
        ByContainer = 0,
        ByName = 1,
        ByOwnerUsername = 2,
    }

    public static class ERASIntegrationColumns
    {
        public const string TPM = "TPM";
        public const string TrustedDrivesData = "TrustedDrivesData";
        public const string BitLocker = "BitLocker";
        public const string BIOS = "BIOS";
    }
}
