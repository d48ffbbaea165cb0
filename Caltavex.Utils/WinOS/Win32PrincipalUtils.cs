using System;
using System.Security.Principal;

namespace Caltavex.Utils.WinOS
{
    /// <summary>
    /// Windows accounts and their SIDs. Mono on Unix has no account database behind the SIDs, so
    /// there a SID that cannot be translated stands for its own account name.
    /// </summary>
    public static class Win32PrincipalUtils
    {
        /// <summary>
        /// The SID of the user the process runs as. Mono on Unix has no Windows SIDs: there the
        /// user's uid is given in the SID form Unix users take among Windows machines, S-1-22-1-uid.
        /// </summary>
        public static string GetCurrentUserSid()
        {
            if (EnvironmentUtils.IsWindows())
            {
                return WindowsIdentity.GetCurrent().User.Value;
            }
            return "S-1-22-1-" + getuid();
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern uint getuid();

        /// <summary>"DOMAIN\name" of the user or group with that SID.</summary>
        public static string GetUserOrGroupNameFromSid(string sid)
        {
            try
            {
                return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
                if (EnvironmentUtils.IsWindows())
                {
                    throw;
                }
                return sid;
            }
        }

        /// <summary>The SID of the account; null when it is not known.</summary>
        public static string GetSidForUser(string user, string domain)
        {
            try
            {
                NTAccount account = string.IsNullOrEmpty(domain) ? new NTAccount(user) : new NTAccount(domain, user);
                return account.Translate(typeof(SecurityIdentifier)).Value;
            }
            catch (IdentityNotMappedException)
            {
                return null;
            }
        }

        /// <summary>The name of a well-known group (e.g. "Everyone" for the world SID).</summary>
        public static string GetWellKnownGroupName(WellKnownSidType type)
        {
            SecurityIdentifier sid = new SecurityIdentifier(type, null);
            try
            {
                return sid.Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
                if (EnvironmentUtils.IsWindows())
                {
                    throw;
                }
                return type == WellKnownSidType.WorldSid ? "Everyone" : sid.Value;
            }
        }
    }
}
