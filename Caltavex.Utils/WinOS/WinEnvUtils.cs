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

        /// <summary>The account the process runs as, "DOMAIN\user"; null when it cannot be told.</summary>
        public static string GetCurrentUserFullName()
        {
            try
            {
                return GetFullUserName(Environment.UserName, Environment.UserDomainName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The Windows session the process runs in (Mono, which has no sessions, gives 0).</summary>
        public static uint GetCurrentWindowsSessionId()
        {
            return (uint)System.Diagnostics.Process.GetCurrentProcess().SessionId;
        }
    }
}
