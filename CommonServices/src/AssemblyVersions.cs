namespace Caltavex {

    /// <summary>
    /// Holds all Caltavex used versions for assemblies of components that version independently.
    /// </summary>
    internal static class AssemblyVersions {

        /// <summary>
        /// Described XML for releases. (SDK version is a third party release version)
        /// </summary>
        public const string Description = "3.4.10111.0";

        /// <summary>
        /// SDK For legacy and P$.
        /// </summary>
        public const string SDK = "3.4.10111.0";

        /// <summary>
        /// Personal version for the P$ UI.
        /// </summary>
        public const string Personal = "1.0.12839.0";

        /// <summary>
        /// StressLab.
        /// </summary>
        public const string StressLab = "3.4.10111.0";

        /// <summary>
        /// ProtesterServer.
        /// </summary>
        public const string ProtesterServer = "3.4.10111.0";

        /// <summary>
        /// ProtesterClient.
        /// </summary>
        public const string ProtesterClient = "3.4.20000.0";

        /// <summary>
        /// Reporting.
        /// </summary>
        public const string Reporting = "1.0.195.0";

        /// <summary>
        /// The agent's version (the version its install event reports).
        /// </summary>
        public const string APPLICATION_VERSION = "3.4.10111.0";

        /// <summary>
        /// Shared by both overloads so splitting and rejoining always use the same separator.
        /// </summary>
        private const char _VersionPartsSeparator = '.';

        /// <summary>
        /// Parse a version in the form of Major.Minor.Build.Revision to its components.
        /// </summary>
        /// <param name="version">An "Major.Minor.Build.Revision" version.</param>
        /// <param name="major">Out argument, Major (format [any alphanumeric characters]).</param>
        /// <param name="minor">Out argument, Minor (format [any alphanumeric characters]).</param>
        /// <param name="build">Out argument, Build.</param>
        /// <param name="revision">Out argument, Revision (format [any alphanumeric characters]).</param>
        public static void ParseVersion(string version,
                                        out string major, out string minor,
                                        out string build, out string revision) {
            // A null version is rejected here, before Split would raise a less specific exception.
            if (version == null) {
                throw new System.ArgumentNullException("version");
            }
            // Split keeps empty parts, so "1..2.3" still yields four parts with an empty minor;
            // only the count of parts is checked, not their content.
            string[] versionParts = version.Split(AssemblyVersions._VersionPartsSeparator);
            // Exactly four parts are required: "3.4.10111" (three) and "3.4.10111.0.1" (five) are
            // both rejected.
            if (versionParts.Length != 4) {
                throw new System.ArgumentException(string.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");
            }

            // Parts are returned as strings, unparsed, so non-numeric parts pass through
            // unchanged.
            major = versionParts[0];
            minor = versionParts[1];
            build = versionParts[2];
            revision = versionParts[3];
        }

        /// <summary>
        /// Parse a version in the form of Major.Minor.Build.Revision to the Major.Minor part and Build part.
        /// </summary>
        /// <param name="version">An "Major.Minor.Build.Revision" version.</param>
        /// <param name="majorMinor">Out argument, Major.Minor (format [any alphanumeric characters].[any alphanumeric characters]).</param>
        /// <param name="build">Out argument, Build.</param>
        public static void ParseVersion(string version, out string majorMinor, out string build) {
            // Revision is parsed but discarded; all validation and exceptions come from the
            // four-part overload.
            string major, minor, revision;
            AssemblyVersions.ParseVersion(version, out major, out minor, out build, out revision);
            // Rejoins major and minor with the same separator, e.g. "3.4.10111.0" gives majorMinor
            // "3.4" and build "10111".
            majorMinor = string.Concat(major, AssemblyVersions._VersionPartsSeparator, minor);
        }
    }
}
