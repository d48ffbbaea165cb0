/*
 * Holds fixed version strings for several products and splits dotted four-part version strings
 * into parts. The four-output overload checks the input and splits it. The two-output overload
 * calls it and joins major and minor back together with the same separator.
 */
using System;

namespace Caltavex
{
    /// <summary>
    /// Centralized versioning of sub-products by product.
    /// </summary>
    internal static class AssemblyVersions
    {
        // ReSharper disable InconsistentNaming
        public const string Description = "3.4.10111.0";
        public const string SDK = "3.4.10111.0"; // this is the version in which the published nugets were "hard" versioned.
        public const string Personal = "1.0.12839.0";
        public const string StressLab = "3.4.10111.0";
        public const string ProtesterServer = "3.4.10111.0";
        public const string ProtesterClient = "3.4.20000.0";
        public const string Reporting = "1.0.195.0";
        // ReSharper restore InconsistentNaming

        private const char _VersionPartsSeparator = '.';

        /// <summary>
        /// Splits on '.' and requires exactly four parts, so "3.4.10111.0" gives "3", "4", "10111",
        /// "0", while "1.2.3" throws. Parts are not checked to be numeric, and empty parts such as
        /// "1..2.3" pass.
        /// </summary>
        public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            var parts = version.Split(_VersionPartsSeparator);
            if (parts.Length != 4)
                throw new ArgumentException(string.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");

            major = parts[0];
            minor = parts[1];
            build = parts[2];
            revision = parts[3];
        }

        /// <summary>
        /// For "3.4.10111.0" this gives majorMinor "3.4" and build "10111". The revision is parsed
        /// but dropped.
        /// </summary>
        public static void ParseVersion(string version, out string majorMinor, out string build)
        {
            string major;
            string minor;
            string revision;

            ParseVersion(version, out major, out minor, out build, out revision);

            majorMinor = major + _VersionPartsSeparator + minor;
        }
    }
}
