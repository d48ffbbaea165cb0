/*********************************************************************
 *  AssemblyVersions.cs - a single point to define version of all
 *  built assemblies in the system.
 *********************************************************************/

using System;

namespace Caltavex
{
	/// <summary>
	/// A single point to define version of all built assemblies in the system.
	/// </summary>
	/// <remarks>
	/// Versions of all assemblies should be in the format:
	///		major '.' minor '.' build '.' revision
	/// while all fields must be numeric.
	/// </remarks>
	internal static class AssemblyVersions
	{
		#region Public

		/// <summary>
		/// All versions must have four numeric dot-separated parts for ParseVersion.
		/// </summary>
		public const string Description = "3.4.10111.0";
		public const string SDK = "3.4.10111.0";
        public const string Personal = "1.0.12839.0";
        public const string StressLab = "3.4.10111.0";
        public const string ProtesterServer = "3.4.10111.0";
        public const string ProtesterClient = "3.4.20000.0";
        public const string Reporting = "1.0.195.0";

		public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision)
		{
			if (version == null) { throw new ArgumentNullException("version"); }

			string[] parts = version.Split(_VersionPartsSeparator);

			// Exactly four parts; "3.4.10111" or "3.4.10111.0.1" throw ArgumentException.
			if (parts.Length != 4)
			{
				throw new ArgumentException(string.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");
			}

			major = parts[0];
			minor = parts[1];
			build = parts[2];
			revision = parts[3];
		}

		/// <summary>
		/// Example: "3.4.10111.0" gives majorMinor "3.4" and build "10111".
		/// </summary>
		public static void ParseVersion(string version, out string majorMinor, out string build)
		{
			string major, minor, revision;

			ParseVersion(version, out major, out minor, out build, out revision);
			majorMinor = major + '.' + minor;
		}

		#endregion
		#region Private

		private const char _VersionPartsSeparator = '.';

		#endregion
	}  // class AssemblyVersions
}  // namespace Caltavex
