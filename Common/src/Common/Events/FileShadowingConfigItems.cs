/*
 * Names the XML tags and attributes of the file-shadowing configuration, with the configured keys
 * first and the internal ones grouped after them. The fields carry only key strings; suffixes such
 * as Int32, Bool or String in the field names are not checked anywhere in this class.
 */
namespace Caltavex.Common.Events
{
	public static class FileShadowingConfigItems
	{
		// inner config xml tags
		public static readonly string FileShadowing						= "fileShadowing";
		/// <summary>
		/// As static readonly fields rather than consts, these strings are read at run time by
		/// referencing assemblies instead of being copied into them at compile time.
		/// </summary>
		public static readonly string Repositories						= "repositories";
		public static readonly string Repository							= "repository";

        public static readonly string VersionInt32						= "version";

        public static readonly string DepthInt32                        = "depth";
        public static readonly string DistributionMethodTypeString		= "distributionMethodType";
        public static readonly string EncryptionBool					= "encryption";
        public static readonly string UseEndpointSettingsBool			= "useEndpoint";

		public static readonly string IdGuid							= "id";
		public static readonly string TypeString						= "type";
		public static readonly string LocationString					= "location";
		public static readonly string UsernameString					= "username";
		public static readonly string PasswordString					= "password";
		public static readonly string CompressionBool					= "compression";
		public static readonly string EnabledBool						= "enabled";

		// internal
		public static readonly string GlobalProcessIdString				= "globalProcessId";
        public static readonly string DepthResolutionTimeUnits          = "depthResolution";
        public static readonly string LowFreeSpaceUnitRemovalCountInt32 = "lowFreeSpaceUnitRemovalCount";
        public static readonly string MaxPathLengthInt32                = "maxPathLength";
        public static readonly string MaxReadBufferInBytesInt32         = "maxReadBufferInBytes";
		public static readonly string Tracer							= "tracer";
	}
}
