using System;

namespace Caltavex
{
    /// <summary>
    /// This class is a centralized repository for all product/solution 
    /// noteworthy version parameters. 
    /// </summary>
    /// <remarks>
    /// Use it as a single point for all the version properties you need in your solution 
    /// You may set most of the properties to private
    /// And provide access to only whatever portion of information you need for external code
    /// For simplicity & br-compatibility, I kept them all public here
    /// </remarks>
    internal static class AssemblyVersions
    {
        /// <summary>
        /// Each constant must stay four-part dotted so ParseVersion accepts it.
        /// </summary>
        public const string Description = "3.4.10111.0";
        public const string SDK = "3.4.10111.0";
        public const string Personal = "1.0.12839.0";
        public const string StressLab = "3.4.10111.0";
        public const string ProtesterServer = "3.4.10111.0";
        public const string ProtesterClient = "3.4.20000.0";
        public const string Reporting = "1.0.195.0";
        private const char _VersionPartsSeparator = '.';
        
        /// <summary>
        /// Takes a dotted version (as in "3.2.1234.60") and returns its parts (major, minor, build, etc)
        /// </summary>
        /// <param name="version">Version to parse</param>
        /// <param name="major">return value: the major component</param>
        /// <param name="minor">return value: the minor component</param>
        /// <param name="build">return value: the build component</param>
        /// <param name="revision">return value: the revision component</param>
        public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Splits on every dot with no trimming, so empty parts are kept: "3..1.0" yields four
            // parts with an empty minor, and parts are never checked to be numeric.
            string[] versionParts = version.Split(_VersionPartsSeparator);
            // Exactly four parts are required; "3.4.10111" or "3.4.10111.0.1" are rejected rather
            // than padded or truncated.
            if (versionParts.Length != 4)
            {
                throw new ArgumentException(string.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");
            }

            // The out values are assigned only after validation, so a throw leaves the caller's
            // variables unassigned.
            major = versionParts[0];
            minor = versionParts[1];
            build = versionParts[2];
            revision = versionParts[3];
        }
        
        
        /// <summary>
        /// Used when only major, minor and build versions are needed
        /// </summary>
        /// <param name="version">Version to parse</param>
        /// <param name="majorMinor">return value: the major.minor representation</param>
        /// <param name="build">return value: the build component</param>
        public static void ParseVersion(string version, out string majorMinor, out string build)
        {
            string major;
            string minor;
            string revision;
            // Null or malformed input surfaces from the four-part overload, with "version" as the
            // parameter name.
            ParseVersion(version, out major, out minor, out build, out revision);
            // The char separator is concatenated as text, not added numerically: "3.4.10111.0"
            // gives majorMinor "3.4" and build "10111", and the revision is discarded.
            majorMinor = major + _VersionPartsSeparator + minor;
        }
    }
}
