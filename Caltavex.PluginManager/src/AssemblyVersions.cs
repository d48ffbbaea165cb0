using System;


namespace Caltavex
{
    /// <summary>
    /// Defines the versions of all the assemblies used by protester clients/server.
    /// 
    /// The VersionInfo attribute used in each assembly should reference the AssemblyVersion strings defined here.
    /// </summary>
    internal static class AssemblyVersions
    {
        /// <summary>
        /// Several components share "3.4.10111.0"; ParseVersion splits such strings into their four
        /// parts.
        /// </summary>
        public const String Description = "3.4.10111.0";   // the version of DeviceControl.exe (Development, Premium, Enterprise and Reporter)
        public const String SDK = "3.4.10111.0";           // the version of the CaltavexDevelopmentCenter.dll (DevCaltavex src\SDK)
        public const String Personal = "1.0.12839.0";      // the version of the "casting" between the client and DeviceControl.exe (DevCaltavex src\Personal)
        public const String StressLab = "3.4.10111.0"; // the version of the StresssLabModule DM Plugin (StressLabMod src\TerminalModules\StressLabModule)
        public const String ProtesterServer = "3.4.10111.0"; // the version of the protester server (StressLabMod src\Server)
        public const String ProtesterClient = "3.4.20000.0"; // the version of the protester client (StressLabMod src\Server\CaltavexClients)
        public const String Reporting = "1.0.195.0"; // the version of reporting (Reporting)

        /// <summary>
        /// Parses version (the following format: major.minor.build.revision) into major, minor, build and revision strings.
        /// </summary>
        public static void ParseVersion(String version, out String major, out String minor, out String build, out String revision)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Exactly four dot-separated parts are required; empty parts pass, so "3..1.0" gives
            // minor "".
            String[] parts = (version).Split(_VersionPartsSeparator);
            if (parts.Length != 4)
                throw new ArgumentException(String.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");

            major = parts[0];
            minor = parts[1];
            build = parts[2];
            revision = parts[3];
        }

        /// <summary>
        /// Parses version (the following format: major.minor.build.revision) into majorMinor and build strings.
        /// </summary>
        public static void ParseVersion(String version, out String majorMinor, out String build)
        {
            String major, minor, revision;
            ParseVersion(version, out major, out minor, out build, out revision);
            // Keeps the first two parts joined by a dot: "3.4.10111.0" gives majorMinor "3.4" and
            // build "10111".
            majorMinor = major + _VersionPartsSeparator + minor;
        }

        private const Char _VersionPartsSeparator = '.';
    }
}
