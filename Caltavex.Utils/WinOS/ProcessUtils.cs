using System;

namespace Caltavex.Utils.WinOS
{
    /// <summary>Facts about the running process.</summary>
    public static class ProcessUtils
    {
        public static bool Is64BitProcess()
        {
            return Environment.Is64BitProcess;
        }
    }
}
