namespace Caltavex {
    /// <summary>
    /// Version strings for each product, with helpers to split a four-part version.
    /// </summary>
    internal static class AssemblyVersions {
        public const string Description = "3.4.10111.0";
        public const string SDK = "3.4.10111.0";
        public const string Personal = "1.0.12839.0";
        public const string StressLab = "3.4.10111.0";
        public const string ProtesterServer = "3.4.10111.0";
        public const string ProtesterClient = "3.4.20000.0";
        public const string Reporting = "1.0.195.0";

        private const char _VersionPartsSeparator = '.';
        /// <summary>
        /// Parses the given version string into its major, minor, build and revision parts,
        /// which are returned via the given out parameters.
        /// </summary>
        /// <param name="version">
        /// The version to parse; must be in the format 'major.minor.build.revision', ex: 4.0.1.5
        /// </param>
        public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision) {
            if (null == version) {
                throw new System.ArgumentNullException("version");
            }
            // An empty part is kept as an empty string, so "4..1.5" passes with an empty minor.
            string[] versionParts = version.Split(_VersionPartsSeparator);
            // Exactly four parts are needed; "4.0.1" or "4.0.1.5.6" throws.
            if (versionParts.Length != 4) {
                throw new System.ArgumentException(
                    string.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version),
                    "version");
            }

            major = versionParts[0];
            minor = versionParts[1];
            build = versionParts[2];
            revision = versionParts[3];
        }

        /// <summary>
        /// Parses the given version string into its major, minor, build and revision parts,
        /// which are returned via the given out parameters.
        /// </summary>
        /// <param name="version">
        /// The version to parse; must be in the format 'major.minor.build.revision', ex: 4.0.1.5
        /// </param>
        public static void ParseVersion(string version, out string majorMinor, out string build) {
            string major, minor, revision;
            ParseVersion(version, out major, out minor, out build, out revision);
            majorMinor = major + _VersionPartsSeparator + minor;
        }
    }
}
