/*
 * Constant string keys that name agent context values; each constant's value is the same text as
 * its own identifier, so a key can be found by its name.
 */
using Caltavex.Utils.Config;

using Caltavex.Common.InspectorEntities;

namespace Caltavex {
    public static class AgentContextParameters {
        public const string ShowOneDataItemOnly = "ShowOneDataItemOnly";
        public const string LastInspectionResult = "LastInspectionResult";
        public const string DestinationStorageEncrypted = "DestinationStorageEncrypted";
        public const string CommandLineArguments = "CommandLineArguments";
        /// <summary>
        /// The Int32 suffix is part of the key text itself, so a lookup must use the full string.
        /// </summary>
        public const string ProcessIdInt32 = "ProcessIdInt32";
        public const string WindowHandleInt32 = "WindowHandleInt32";
        public const string WindowsSessionIdInt32 = "WindowsSessionIdInt32";
        public const string TextualDataItem = "TextualDataItem";
    }
}
