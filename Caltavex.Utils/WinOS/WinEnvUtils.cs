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

        /// <summary>The error code of the last failed system call of this thread (Marshal's, with SetLastError).</summary>
        public static int GetLastError()
        {
            return System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }

        /// <summary>The Windows session the process runs in (Mono, which has no sessions, gives 0).</summary>
        public static uint GetCurrentWindowsSessionId()
        {
            return (uint)System.Diagnostics.Process.GetCurrentProcess().SessionId;
        }

        /// <summary>
        /// Asks the system to take the process's pages out of memory until they are used again
        /// (psapi's EmptyWorkingSet); false when that fails (GetLastError tells why). Linux pages a
        /// process out by itself and takes no such request, so there nothing is asked and the answer
        /// is true.
        /// </summary>
        public static bool EmptyWorkingSet(System.Diagnostics.Process process)
        {
            return !EnvironmentUtils.IsWindows() || Interop.EmptyWorkingSet(process.Handle);
        }

        /// <summary>Calls into the system.</summary>
        public static class Interop
        {
            /// <summary>The system's id of the calling thread (the id Windows' GetCurrentThreadId gives).</summary>
            public static uint GetCurrentThreadId()
            {
                return (uint)AppDomain.GetCurrentThreadId();
            }

            [System.Runtime.InteropServices.DllImport("psapi.dll", SetLastError = true)]
            internal static extern bool EmptyWorkingSet(IntPtr process);
        }
    }
}
