namespace Caltavex
{
    using System;

    /// <summary>
    /// Version strings in Major.Minor.Build.Revision form, plus helpers to split them.
    /// </summary>
    internal static class AssemblyVersions
    {
        /// <summary>The version for the managed assembly managed by the UM project</summary>
        public const string Description = "3.4.10111.0";

        /// <summary>The version for the managed assembly managed by the SDK project</summary>
        public const string SDK = "3.4.10111.0";

        /// <summary>The version for the managed assembly managed by the SFOPersonal project</summary>
        public const string Personal = "1.0.12839.0";

        /// <summary>The version for the managed assembly managed by the StressLab project</summary>
        public const string StressLab = "3.4.10111.0";

        /// <summary>The version for the managed assembly managed by the Protester Server project</summary>
        public const string ProtesterServer = "3.4.10111.0";

        /// <summary>The version for the managed assembly managed by the Protester Client project</summary>
        public const string ProtesterClient = "3.4.20000.0";

        /// <summary>The version for the managed assembly managed by the Reporting project</summary>
        public const string Reporting = "1.0.195.0";

        private const char _VersionPartsSeparator = '.';

        /// <summary>Parses a version into 4 components (Major, Minor, Build, Revision)</summary>
        public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // version format is: Major.Minor.Build.Revision

            string[] versionParts = version.Split(_VersionPartsSeparator);
            // Exactly four dot-separated parts are required; "3.4.10111" or a fifth part is
            // rejected, and empty parts are accepted.
            if (versionParts.Length != 4)
            {
                throw new ArgumentException(string.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");
            }

            major = versionParts[0];
            minor = versionParts[1];
            build = versionParts[2];
            revision = versionParts[3];
        }

        /// <summary>Parses a version into majorMinor,build</summary>
        public static void ParseVersion(string version, out string majorMinor, out string build)
        {
            string major;
            string minor;
            string revision;
            ParseVersion(version, out major, out minor, out build, out revision);

            // For "3.4.10111.0" this gives majorMinor "3.4" and build "10111"; the revision is
            // dropped.
            majorMinor = major + _VersionPartsSeparator + minor;
        }
    }
}
