using System;

namespace Caltavex
{
    internal static class AssemblyVersions
    {
        // WARNING!!!
        // if you change any of these make sure you update
        // the 'GetAssemblyVersions' command
        public const string Description = "3.4.10111.0";    // for your high-level use
        /// <summary>
        /// Every constant is four dot-separated parts, so each can be passed to ParseVersion below.
        /// </summary>
        public const string SDK = "3.4.10111.0";                // for your low-level use
        public const string Personal =  "1.0.12839.0";
        public const string StressLab = "3.4.10111.0";
        public const string ProtesterServer = "3.4.10111.0";
        public const string ProtesterClient = "3.4.20000.0";    	
	public const string Reporting = "1.0.195.0";

        // we if at any point the building/promoting process stars not automatically
        // defining an official version (like ...x) we will not be able to overcome it
        private const char _VersionPartsSeparator = '.';        

        /// <summary>
        /// parse a four-part version
        /// </summary>
        public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision)
        {
            if (version == null)
                throw new ArgumentNullException("version");
            // Parts are not checked for being numeric, only counted: "3.4.10111.0" gives 3, 4,
            // 10111, 0, while "3.4.10111" throws.
            string[] versionParts = version.Split(_VersionPartsSeparator);
            if (versionParts.Length != 4)
                throw new ArgumentException(string.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");

            major = versionParts[0];
            minor = versionParts[1];
            build = versionParts[2];
            revision = versionParts[3];
        }

        /// <summary>
        /// parses out the majorMinorBuiled portion of the input version
        /// 
        /// a invalid version will throw the same exceptions as the four-part overload
        /// </summary>        
        public static void ParseVersion(string version, out string majorMinor, out string build)
        {
            // Revision is parsed and then dropped.
            string major, minor, revision;			

            ParseVersion(version, out major, out minor, out build, out revision);	
	    // For "3.4.10111.0" majorMinor becomes "3.4" and build becomes "10111".
	    majorMinor = string.Concat(major, _VersionPartsSeparator, minor);		
        }			
    }
}
