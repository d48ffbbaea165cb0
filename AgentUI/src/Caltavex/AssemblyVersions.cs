/*
 * Holds fixed version strings for several components and splits a dotted four-part version string
 * into its separate parts.
 */
using System;
namespace Caltavex {
    internal static class AssemblyVersions {
        public const string Description = "3.4.10111.0";
        public const string SDK = "3.4.10111.0";
        public const string Personal = "1.0.12839.0";



        public const string StressLab = "3.4.10111.0";
        public const string ProtesterServer = "3.4.10111.0";
        public const string ProtesterClient = "3.4.20000.0";
        public const string Reporting = "1.0.195.0";
        /// <summary>
        /// The only separator recognised when splitting, so a version like "2-5-7-1" yields one
        /// part and is rejected.
        /// </summary>
        private const char _VersionPartsSeparator = '.';
        public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision) {
            if (version == null) {
                throw new ArgumentNullException("version");
            }
            string[] versionParts = version.Split(_VersionPartsSeparator);
            if (versionParts.Length != 4) {
                throw new ArgumentException(string.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");
            }
            major = versionParts[0];
            minor = versionParts[1];
            build = versionParts[2];
            revision = versionParts[3];
        }
        public static void ParseVersion(string version, out string majorMinor, out string build) {
            string major, minor, revision;
            ParseVersion(version, out major, out minor, out build, out revision);
            majorMinor = major + _VersionPartsSeparator + minor;
        }
    }
}
