using System;
using System.Security.Permissions;

namespace Caltavex
{
    /// <summary>
    /// Can't use Product.Description due to WiX limitations - so we keep here
    /// a simple class for defining assemblies versions in the solution.
    /// </summary>
    internal static class AssemblyVersions
    {
        /// <summary>
        /// Every version here must keep exactly four dot-separated parts for ParseVersion to accept
        /// it.
        /// </summary>
        public const string Description         = "3.4.10111.0";

        public const string SDK                 = "3.4.10111.0";
        public const string Personal            = "1.0.12839.0";
        public const string StressLab           = "3.4.10111.0";

        public const string ProtesterServer     = "3.4.10111.0";
        public const string ProtesterClient     = "3.4.20000.0";

        public const string Reporting           = "1.0.195.0";

        private const char _VersionPartsSeparator = '.';

        /// <summary>
        /// Parses version in the form of 'major.minor.build.revision' into
        /// the parts the version consists of (each of them is a string)
        /// </summary>
        /// <param name="version">Version to parse</param>
        public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Parts are not checked to be numeric; "1..2.3" gives an empty minor part.
            string[] versionParts = version.Split(_VersionPartsSeparator);
            // Both fewer and more than four parts are rejected, so "1.2.3" and "1.2.3.4.5" throw.
            if (versionParts.Length != 4)
            {
                throw new ArgumentException(
                    string.Format(
                    "input version ({0}) is not of the format 'major.minor.build.revision'",
                    version),
                    "version");
            }

            major = versionParts[0];
            minor = versionParts[1];
            build = versionParts[2];
            revision = versionParts[3];
        }

        /// <summary>
        /// Joins together the Major,Minor parts, that's neeeded to fit to the MSI norm
        /// that uses three numeric fields to represent the version
        /// </summary>
        /// <param name="majorMinor"></param>
        /// <param name="build"></param>
        public static void ParseVersion(string version, out string majorMinor, out string build)
        {
            // The revision is parsed but dropped.
            string major, minor, revision;

            ParseVersion(version, out major, out minor, out build, out revision);
            // Major and minor are joined back with a dot, so "3.4.10111.0" gives majorMinor "3.4"
            // and build "10111".
            majorMinor = string.Concat(major, _VersionPartsSeparator, minor);
        }
    }
}
