/*
 * Holds fixed four-part version strings for several products and splits such strings into their
 * parts, either as all four parts or as a major.minor prefix plus the build.
 */
using System;

namespace Caltavex
{
    static class AssemblyVersions
    {
        public const string Description = "3.4.10111.0";

        public const string SDK = "3.4.10111.0";

        public const string Personal = "1.0.12839.0";

        public const string StressLab = "3.4.10111.0";

        public const string ProtesterServer = "3.4.10111.0";
        public const string ProtesterClient = "3.4.20000.0";

        public const string Reporting = "1.0.195.0";



        private const Char _VersionPartsSeparator = '.';

        /// <summary>
        /// Splits on '.' into exactly four string parts with no numeric check, so "3.4.10111.0"
        /// yields 3, 4, 10111 and 0, while "1.2.3" or a five-part string throws ArgumentException.
        /// </summary>
        public static void ParseVersion(String version, out String major, out String minor, out String build, out String revision)
        {
            if (version == null) { throw new ArgumentNullException("version"); }

            String[] versionParts = version.Split(_VersionPartsSeparator);

            if (versionParts.Length != 4)
            {
                throw new ArgumentException(String.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");
            }

            major = versionParts[0];
            minor = versionParts[1];
            build = versionParts[2];
            revision = versionParts[3];
        }

        public static void ParseVersion(String version, out String majorMinor, out String build)
        {
            String major;
            String minor;
            String revision;

            ParseVersion(version, out major, out minor, out build, out revision);

            // Rejoins the first two parts, so "3.4.10111.0" gives "3.4" with build "10111"; the
            // revision is dropped.
            majorMinor = major + _VersionPartsSeparator + minor;
        }
    }
}
