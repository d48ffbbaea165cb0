using System;

namespace Caltavex
{
    /// <summary>
    /// Every value must have four dot-separated parts to pass ParseVersion.
    /// </summary>
    static class AssemblyVersions
    {
        public const string Description     = "3.4.10111.0";
        public const string SDK             = "3.4.10111.0";
        public const string Personal        = "1.0.12839.0";
        public const string StressLab       = "3.4.10111.0";
        public const string ProtesterServer = "3.4.10111.0";
        public const string ProtesterClient = "3.4.20000.0";
        public const string Reporting       = "1.0.195.0";

        private const char _VersionPartsSeparator = '.';

        /// <summary>
        /// Splits a version string to its components: major, minor, build and revision
        /// </summary>
        /// <param name="version">Version string</param>
        /// <param name="major">Will be set to the major number</param>
        /// <param name="minor">Will be set to the minor number</param>
        /// <param name="build">Will be set to the build number</param>
        /// <param name="revision">Will be set to the revision number</param>
        public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Split keeps empty parts, so "3.4..0" is accepted with an empty build, while "3.4.1"
            // throws. Parts are not checked to be numeric.
            var parts = version.Split(_VersionPartsSeparator);

            if (parts.Length != 4)
            {
                throw new ArgumentException(String.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");
            }

            major = parts[0];
            minor = parts[1];
            build = parts[2];
            revision = parts[3];
        }

        /// <summary>
        /// Splits a version string to its components: major & minor together in the form "x.x", build alone
        /// </summary>
        /// <param name="version">Version string</param>
        /// <param name="majorMinor">Will be set to the "x.x" prefix</param>
        /// <param name="build">Will be set to the build number</param>
        public static void ParseVersion(string version, out string majorMinor, out string build)
        {
            string major, minor, revision;

            // The revision is parsed but discarded.
            ParseVersion(version, out major, out minor, out build, out revision);

            // For "3.4.10111.0", majorMinor is "3.4" and build is "10111".
            majorMinor = major + _VersionPartsSeparator + minor;
        }
    }
}
