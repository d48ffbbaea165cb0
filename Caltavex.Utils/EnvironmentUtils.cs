using System;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace Caltavex.Utils
{
    /// <summary>Facts about the machine and the process environment.</summary>
    public static class EnvironmentUtils
    {
        /// <summary>Replaces each %NAME% with that environment variable; unknown names stay as written.</summary>
        public static string ExpandEnvironmentStrings(string text)
        {
            return Environment.ExpandEnvironmentVariables(text);
        }

        /// <summary>Turns the value of an environment variable into the text that replaces %NAME%.</summary>
        public delegate string EnvVariableAdjuster(string value);

        /// <summary>
        /// Replaces each %NAME% of a known environment variable with its value passed through the
        /// adjuster (for example Regex.Escape); unknown names stay as written.
        /// </summary>
        public static string ExpandEnvironmentStrings(string text, EnvVariableAdjuster adjuster)
        {
            return Regex.Replace(text, "%([^%]+)%", match =>
            {
                string value = Environment.GetEnvironmentVariable(match.Groups[1].Value);
                return value == null ? match.Value : adjuster(value);
            });
        }

        /// <summary>The host name with its DNS domain, when the machine has one.</summary>
        public static string GetFullComputerName()
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            string domain = properties.DomainName;
            return string.IsNullOrEmpty(domain) || domain == "(none)" ? properties.HostName : properties.HostName + "." + domain;
        }

        /// <summary>
        /// The computer's name as its directory knows it: the host name alone on a Novell (eDirectory)
        /// network, else the host name with its DNS domain.
        /// </summary>
        public static string GetFullComputerName(bool novell)
        {
            return novell ? IPGlobalProperties.GetIPGlobalProperties().HostName : GetFullComputerName();
        }

        /// <summary>Whether the process runs on a Unix system (Linux, macOS) rather than Windows.</summary>
        public static bool IsUnix()
        {
            return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;
        }

        public static bool IsWindows()
        {
            return !IsUnix();
        }

        /// <summary>Whether the process runs on Windows Vista (NT 6.0) or a later Windows.</summary>
        public static bool IsWindowsVistaOrLater()
        {
            return IsWindows() && Environment.OSVersion.Version.Major >= 6;
        }

        /// <summary>Whether the process runs on the Mono runtime.</summary>
        public static bool IsMonoRuntime()
        {
            return Type.GetType("Mono.Runtime") != null;
        }

        public static OSFamilies GetOSFamily()
        {
            OSFamilies family;
            OSNames name;
            int servicePack;
            GetOSInfo(out family, out name, out servicePack);
            return family;
        }

        public static void GetOSInfo(out OSFamilies family, out OSNames name, out int servicePack)
        {
            OperatingSystem os = Environment.OSVersion;
            name = OSNames.None;
            Match sp = Regex.Match(os.ServicePack ?? string.Empty, @"\d+");
            servicePack = sp.Success ? int.Parse(sp.Value) : 0;
            switch (os.Platform)
            {
                case PlatformID.Win32NT:
                    family = OSFamilies.Windows;
                    name = WindowsName_(os.Version);
                    break;
                case PlatformID.MacOSX:
                    family = OSFamilies.Mac;
                    break;
                default:
                    family = OSFamilies.Unix;
                    break;
            }
        }

        private static OSNames WindowsName_(Version version)
        {
            switch (version.Major * 10 + version.Minor)
            {
                case 50: return OSNames.Windows2000;
                case 51: return OSNames.WindowsXP;
                case 52: return OSNames.Windows2003;
                case 60: return OSNames.WindowsVista;
                case 61: return OSNames.Windows7;
                case 62: return OSNames.Windows8;
                case 63: return OSNames.Windows81;
                case 100: return OSNames.Windows10;
                default: return OSNames.None;
            }
        }
    }
}
