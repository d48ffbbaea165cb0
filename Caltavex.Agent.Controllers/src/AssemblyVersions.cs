/*
 * Keeps fixed four-part version strings for the product's components and splits such strings into
 * their parts; the three-out overload reuses the five-out overload and joins major and minor back
 * together with the separator.
 */
using System;

namespace Caltavex
{
	internal static class AssemblyVersions
	{
		public const string Description = "3.4.10111.0";

		public const string SDK = "3.4.10111.0";

		public const string Personal = "1.0.12839.0";

		public const string StressLab = "3.4.10111.0";

		public const string ProtesterServer = "3.4.10111.0";
		public const string ProtesterClient = "3.4.20000.0";

		public const string Reporting = "1.0.195.0";

		private const char _VersionPartsSeparator = '.';

		public static void ParseVersion(string version, out string major, out string minor, out string build,
			out string revision)
		{
			if (version == null) throw new ArgumentNullException("version");
			// Split keeps empty parts, so "3.4..0" still gives four parts with an empty build,
			// while "3.4.10111" gives three and throws below.
			string[] parts = version.Split(new char[] { _VersionPartsSeparator });
			if (parts.Length != 4)
			{
				throw new ArgumentException(
					string.Format("input version ({0}) is not of the format 'major.minor.build.revision'",
						version),
					"version");
			}
			major = parts[0];
			minor = parts[1];
			build = parts[2];
			revision = parts[3];
		}

		/// <summary>
		/// Parses AssemblyVersions.Description and splits it into major/minor and build
		/// </summary>
		/// <param name="version">Version in the form of 1.2.3.4</param>
		/// <param name="majorMinor">1.2</param>
		/// <param name="build">3</param>
		public static void ParseVersion(string version, out string majorMinor,
			out string build)
		{
			string major, minor, revision;
			ParseVersion(version, out major, out minor, out build, out revision);
			// For "3.4.10111.0" this yields majorMinor "3.4" and build "10111"; the revision is
			// dropped.
			majorMinor = major + _VersionPartsSeparator + minor;
		}
	}
}
