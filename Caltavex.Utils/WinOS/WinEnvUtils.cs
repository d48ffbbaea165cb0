using System;

namespace Caltavex.Utils.WinOS
{
    /// <summary>Facts about the Windows installation.</summary>
    public static class WinEnvUtils
    {
        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>A Windows account name qualified by its domain, "CORP\jo"; the bare name when there is no domain.</summary>
        public static string GetFullUserName(string userName, string domain)
        {
            return string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName;
        }
    }
}
