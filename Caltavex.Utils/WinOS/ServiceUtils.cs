using System;
using System.Runtime.InteropServices;

namespace Caltavex.Utils.WinOS
{
    /// <summary>
    /// A service's own status reports to the Windows service control manager. Under Mono the
    /// service host (mono-service) keeps the status itself, so a report there has no one to go to
    /// and succeeds.
    /// </summary>
    public static class ServiceUtils
    {
        /// <summary>The status of a service in its own process, in that state, accepting no control.</summary>
        public static Interop.SERVICE_STATUS GetInitializedServiceStatus(Interop.ServiceState state)
        {
            Interop.SERVICE_STATUS status = new Interop.SERVICE_STATUS();
            status.dwServiceType = Interop.SERVICE_WIN32_OWN_PROCESS;
            status.dwCurrentState = (int)state;
            return status;
        }

        public static class Interop
        {
            public const int SERVICE_WIN32_OWN_PROCESS = 0x10;

            public enum ServiceState
            {
                SERVICE_STOPPED = 1,
                SERVICE_START_PENDING = 2,
                SERVICE_STOP_PENDING = 3,
                SERVICE_RUNNING = 4,
                SERVICE_CONTINUE_PENDING = 5,
                SERVICE_PAUSE_PENDING = 6,
                SERVICE_PAUSED = 7
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct SERVICE_STATUS
            {
                public int dwServiceType;
                public int dwCurrentState;
                public int dwControlsAccepted;
                public int dwWin32ExitCode;
                public int dwServiceSpecificExitCode;
                public int dwCheckPoint;
                public int dwWaitHint;
            }

            public static bool SetServiceStatus(IntPtr serviceHandle, ref SERVICE_STATUS status)
            {
                return !EnvironmentUtils.IsWindows() || NativeSetServiceStatus(serviceHandle, ref status);
            }

            [DllImport("advapi32.dll", EntryPoint = "SetServiceStatus", SetLastError = true)]
            private static extern bool NativeSetServiceStatus(IntPtr serviceHandle, ref SERVICE_STATUS status);
        }
    }
}
