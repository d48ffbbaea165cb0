/*
 * String constants for install key names, each value equal to its own name.
 */
namespace Caltavex
{
	public static class IInspectionEngineInstallKeys
    {
        public const string AppWhitelistRunNumber			 = "AppWhitelistRunNumber";
		public const string TextExtractionTempDirPath		 = "TextExtractionTempDirPath";
    }
}
