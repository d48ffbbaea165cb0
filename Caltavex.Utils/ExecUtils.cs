using System;
using System.Diagnostics;
using System.IO;

namespace Caltavex.Utils
{
    /// <summary>Helpers for starting processes.</summary>
    public static class ExecUtils
    {
        /// <summary>Starts the command through the shell with the arguments, without waiting for it.</summary>
        public static void ExecuteShellCommand(string command, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(command, arguments);
            startInfo.UseShellExecute = true;
            using (Process.Start(startInfo))
            {
            }
        }

        /// <summary>
        /// Prepares a start info whose FileName is a .NET assembly (.exe) to start it on this runtime:
        /// on Windows the assembly starts by itself; under Mono the Mono runtime that runs this process
        /// starts it, with the assembly path put before the arguments. The start info never uses the shell.
        /// </summary>
        public static void AdjustStartInfoForAssembly(ProcessStartInfo startInfo)
        {
            if (startInfo == null)
            {
                throw new ArgumentNullException("startInfo");
            }
            startInfo.UseShellExecute = false;
            if (!EnvironmentUtils.IsMonoRuntime() || EnvironmentUtils.IsWindows())
            {
                return;
            }
            string assembly = startInfo.FileName;
            startInfo.FileName = GetMonoExecutable_();
            startInfo.Arguments = string.IsNullOrEmpty(startInfo.Arguments)
                ? Quote_(assembly)
                : Quote_(assembly) + " " + startInfo.Arguments;
        }

        private static string GetMonoExecutable_()
        {
            // The running mono binary: <prefix>/lib/mono/4.5/mscorlib.dll -> <prefix>/bin/mono.
            string corlibDir = Path.GetDirectoryName(typeof(object).Assembly.Location);
            string mono = Path.GetFullPath(Path.Combine(corlibDir, "..", "..", "..", "bin", "mono"));
            return File.Exists(mono) ? mono : "mono";
        }

        private static string Quote_(string path)
        {
            return "\"" + path + "\"";
        }
    }
}
