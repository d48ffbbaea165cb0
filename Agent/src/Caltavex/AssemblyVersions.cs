using System;
namespace Caltavex
{
    /// <summary>
    /// This class is used to hold the versions of the various agent components
    /// </summary>
    internal static class AssemblyVersions
    {
        /// <summary>
        /// Each constant must keep the four-part major.minor.build.revision form, or ParseVersion
        /// throws.
        /// </summary>
        public const string Description = "3.4.10111.0";
        public const string SDK = "3.4.10111.0";
        public const string Personal = "1.0.12839.0";
        public const string StressLab = "3.4.10111.0";
        public const string ProtesterServer = "3.4.10111.0";
        public const string ProtesterClient = "3.4.20000.0";
        public const string Reporting = "1.0.195.0";

        private const char _VersionPartsSeparator = '.';

        #region Methods

        /// <summary>
        /// Receives a full product version string (major.minor.build.rev) and splits it into its four parts.
        /// </summary>
        /// <param name="version">The full product version string.</param>
        /// <param name="major">The version's major number.</param>
        /// <param name="minor">The version's minor number.</param>
        /// <param name="build">The version's build number.</param>
        /// <param name="revision">The version's revision number.</param>
        public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Empty parts are kept. "1..2.3" gives four parts with an empty minor.
            string[] versionParts = version.Split(_VersionPartsSeparator);

            // Any count other than four throws, for example "1.2.3" or "1.2.3.4.5".
            if (versionParts.Length != 4) // expecting 4 parts.
            {
                throw new ArgumentException(String.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");
            }

            // Parts are returned as strings with no numeric check, so "a.b.c.d" is accepted.
            major = versionParts[0];
            minor = versionParts[1];
            build = versionParts[2];
            revision = versionParts[3];
        }

        /// <summary>
        /// Receives a full product version string (major.minor.build.rev) and returns a string representing
        /// the major+minor part of the version.
        /// </summary>
        /// <param name="version">The full product version string</param>
        /// <param name="majorMinor">The version's major + minor components</param>
        /// <param name="build">The version's build component</param>
        public static void ParseVersion(string version, out string majorMinor, out string build)
        {
            string major, minor, rev;

            ParseVersion(version, out major, out minor, out build, out rev);

            // For example, "3.4.10111.0" gives majorMinor "3.4" and build "10111". The revision is
            // dropped.
            majorMinor = String.Format("{0}{1}{2}", major, _VersionPartsSeparator, minor);
        }
        #endregion
    }
}
