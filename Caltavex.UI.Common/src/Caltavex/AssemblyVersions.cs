using System;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Reflection;

namespace Caltavex
{
    /// <summary>
    /// Internal versions
    /// !!!!!!!!! must be updated on new release
    /// </summary>
    internal static class AssemblyVersions
    {
        /// <summary>
        /// Assembly descriptive flags version
        /// </summary>
        public const string Description = "3.4.10111.0";

        /// <summary>
        /// Assembly SDK version
        /// </summary>
        public const string SDK = "3.4.10111.0";

        /// <summary>
        /// Assembly Personal edition version
        /// </summary>
        public const string Personal = "1.0.12839.0";

        /// <summary>
        /// StressLab Agent version
        /// </summary>
        public const string StressLab = "3.4.10111.0";
        
        /// <summary>
        /// Protester Agent version
        /// </summary>
        public const string ProtesterServer = "3.4.10111.0";

        /// <summary>
        /// Protester Agent version
        /// </summary>
        public const string ProtesterClient = "3.4.20000.0";

        /// <summary>
        /// Reporting version
        /// </summary>
        public const string Reporting = "1.0.195.0";

        /// <summary>
        /// Seperator char for the public version
        /// </summary>
        private const Char _VersionPartsSeparator = '.';

        /// <summary>
        /// Parse the 4 parts of the version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="build"></param>
        /// <param name="revision"></param>
        public static void ParseVersion(
            String version,
            out String major,
            out String minor,
            out String build,
            out String revision)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Split gives one item per separator plus one, so an empty version gives a single
            // empty item and fails the four-part check below.
            String[] versionItems = version.Split(_VersionPartsSeparator);

            // Exactly three separators are needed; "3.4.10111" or "3.4.10111.0.1" are rejected.
            // Parts are neither trimmed nor checked to be numeric, and empty parts are accepted.
            if (versionItems.Length != 4)
            {
                throw new ArgumentException(String.Format(
                    "input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");
            }

            major = versionItems[0];
            minor = versionItems[1];
            build = versionItems[2];
            revision = versionItems[3];
        }

        /// <summary>
        /// Gets an SDK version and returns major.minor and build
        /// </summary>
        /// <param name="version"></param>
        /// <param name="majorMinor"></param>
        /// <param name="build"></param>
        public static void ParseVersion(
            String version,
            out String majorMinor,
            out String build)
        {
            String major;
            String minor;
            String revision;

            // Throws the same exceptions as the four-part overload; the revision is dropped.
            ParseVersion(version, out major, out minor, out build, out revision);

            // Example: "3.4.10111.0" gives majorMinor "3.4" and build "10111".
            majorMinor = major + _VersionPartsSeparator + minor;
        }
    }
}
