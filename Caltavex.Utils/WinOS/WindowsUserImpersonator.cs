using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Caltavex.Utils.WinOS
{
    /// <summary>
    /// Runs the calling thread as a given Windows account between Impersonate and Dispose; the
    /// object may impersonate again after Dispose. Without a user name it runs as the process.
    /// Mono form: a Unix process has no Windows accounts to log on, so it keeps its own identity.
    /// </summary>
    public class WindowsUserImpersonator : IDisposable
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        private readonly string user_;
        private readonly string domain_;
        private readonly string password_;
        private WindowsImpersonationContext context_;

        public WindowsUserImpersonator(string user, string domain, string password)
        {
            user_ = user;
            domain_ = domain;
            password_ = password;
        }

        public void Impersonate()
        {
            if (string.IsNullOrEmpty(user_) || context_ != null || Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            IntPtr token;
            if (!LogonUser(user_, domain_, password_, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                using (WindowsIdentity identity = new WindowsIdentity(token))
                    context_ = identity.Impersonate();
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>Ends the impersonation.</summary>
        public void Dispose()
        {
            if (context_ == null)
                return;
            context_.Undo();
            context_.Dispose();
            context_ = null;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
