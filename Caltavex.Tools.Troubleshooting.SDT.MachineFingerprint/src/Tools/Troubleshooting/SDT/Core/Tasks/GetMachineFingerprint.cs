/*
 * Fills a buffer through the native GetToken function and stores the text in the task's
 * MachineFingerprint parameter. It then writes that text to the file named by the OutputFile
 * parameter. Both properties read and write the base task's parameters.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    public class GetMachineFingerprint : Task
    {
        private const string KeyMachineFingerprint = "MachineFingerprint";
        private const string KeyOutputFile = "OutputFile";

        public GetMachineFingerprint(XmlElement taskElement, TaskContext context)
            : base(taskElement, context)
        { }

        public string MachineFingerprint
        {
            get { return GetParam(KeyMachineFingerprint); }
            private set { SetParam(KeyMachineFingerprint, value); }
        }

        public string OutputFile
        {
            get { return GetParam(KeyOutputFile); }
            private set { SetParam(KeyOutputFile, value); }
        }

        protected override bool Execute_()
        {
            // The same value sets the buffer capacity and the length passed to the native call, so
            // the two agree.
            int size = 100;
            var sb = new StringBuilder(size);

            if (!GetToken(sb, size))
            {
                // On failure nothing is stored or written.
                return false;
            }
            MachineFingerprint = sb.ToString();
            // Overwrites any existing file.
            File.WriteAllText(OutputFile, MachineFingerprint);
            return true;
        }

        /// <summary>
        /// SetLastError lets a caller read Marshal.GetLastWin32Error after a false return.
        /// </summary>
        [DllImport(@"ArmProvider.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetToken(StringBuilder token, int length);
    }
}
