/*
 * Holds version strings as constants and splits a dotted four-part version string into its parts,
 * with the two-part overload built on the four-part one.
 */
using System;

using Caltavex;

namespace Caltavex
{
	internal static class  AssemblyVersions
	{
		/// <summary>
		/// Description reuses the SDK value, so it changes whenever SDK does.
		/// </summary>
		public const string Description = SDK;
		public const string SDK = "3.4.10111.0";
        public const string Personal = "1.0.12839.0";
        public const string StressLab = "3.4.10111.0";
        public const string ProtesterServer = "3.4.10111.0";
        public const string ProtesterClient = "3.4.20000.0";
        public const string Reporting = "1.0.195.0";

        private const char _VersionPartsSeparator = '.';

		public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision)
		{
			if (version == null)
			{
				throw new ArgumentNullException("version");
			}

            var versionParts = version.Split(_VersionPartsSeparator);

            // Only the part count is checked, not that the parts are numeric: "1..2.3" gives an
            // empty minor, while "1.2.3" throws.
            if (versionParts.Length != 4)
            {
                throw new ArgumentException(
                    string.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");
			}

            major = versionParts[0];
            minor = versionParts[1];
            build = versionParts[2];
            revision = versionParts[3];
		}

		public static void ParseVersion(string version, out string majorMinor, out string build)
		{
			string major, minor, revision;
			ParseVersion(version, out major, out minor, out build, out revision);
			// For "3.4.10111.0" this gives majorMinor "3.4" and build "10111"; the revision is
			// dropped.
			majorMinor = major + _VersionPartsSeparator + minor;
		}

    }
}
