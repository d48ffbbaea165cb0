#region Using

using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Caltavex.Tools.Troubleshooting.SDT.Core;
using Caltavex.Utils;

#endregion

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    public abstract class BaseExecTask : Task
    {
        protected BaseExecTask(XmlElement taskElement, TaskContext context)
            : base(taskElement, context)
        {
            
        }
    }

    /// <summary>
    /// Starts a program with the given arguments and sends its standard output either to OutputFile
    /// or to the debug trace. It optionally waits for the program and treats a non-zero exit code
    /// as failure.
    /// </summary>
    public class AppExec : BaseExecTask
    {
        #region Parameter Keys

        private const string KEY_APPLICATION = "Application";
        private const string KEY_ARGUMENTS = "Arguments";
        private const string KEY_OUTPUT_FILE = "OutputFile";
        private const string KEY_WAIT_FOR_EXIT = "WaitForExit";

        #endregion

        private const string FORMAT_TRACE_OUTPUT = "{0}.OUTPUT>>{1}\n";

        private StreamWriter output_;

        #region C'tors

        public AppExec(XmlElement taskElement, TaskContext context)
                : base(taskElement, context)
        {
        }

        #endregion

        protected override bool Execute_()
        {
            tracer_.Info("Exec: {0}", Application);

            try
            {
                ProcessStartInfo pi = new ProcessStartInfo();

                if (!string.IsNullOrEmpty(OutputFile))
                {
                    if (File.Exists(OutputFile))
                    {
                        tracer_.Warning("The destination file already exists, the file will be deleted!");
                    }

                    // FileMode.Create truncates an existing file, which is why the warning above
                    // says it will be replaced.
                    output_ = new StreamWriter(new FileStream(OutputFile, FileMode.Create));
                }

                using (Process process = new Process())
                {
                    // And prepare the information about it's execution:
                    pi.FileName = Application;
                    pi.Arguments = Arguments;

                    process.StartInfo = pi;

                    // Output can only be redirected when UseShellExecute is false. Both settings
                    // take effect because pi is the same object already assigned to StartInfo, and
                    // they are set before Start.
                    pi.RedirectStandardOutput = true;
                    pi.UseShellExecute = false;
                    process.OutputDataReceived += ProcessOutputDataReceived_;

                    process.Start();
                    // Reading asynchronously keeps the child from blocking on a full output pipe
                    // while this task waits.
                    process.BeginOutputReadLine();
                    
                    // In case one of the programs hangs, we prefer to hang too 
                    // instead of justly shutting it down
                    if (WaitForExit)
                    {
                        process.WaitForExit();
                        if (process.ExitCode != 0)
                        {
                            tracer_.Error("The execution was failed! exitCode={0}", process.ExitCode);
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
                throw;
            }
            finally
            {
                // When the task does not wait for exit, the file is closed while the process may
                // still be writing. Output that arrives later can hit a closed writer.
                if (output_ != null)
                {
                    output_.Flush();
                    output_.Close();
                }
            }
        }

        private void ProcessOutputDataReceived_(Object sender, DataReceivedEventArgs outLine)
        {
            // A null Data value marks the end of the stream, not an empty line.
            if (outLine.Data == null)
            {
                return;
            }

            if (output_ != null)
            {
                output_.WriteLine(outLine.Data);
            }
            else
            {
                tracer_.Debug(FORMAT_TRACE_OUTPUT, Name, outLine.Data);
            }
        }

        #region Accessors

        public string Application
        {
            get { return GetParam(KEY_APPLICATION); }
            set { SetParam(KEY_APPLICATION, value); }
        }

        public string Arguments
        {
            get { return GetParam(KEY_ARGUMENTS, true); }
            set { SetParam(KEY_ARGUMENTS, value); }
        }

        public string OutputFile
        {
            get { return GetParam(KEY_OUTPUT_FILE, true); }
            set { SetParam(KEY_OUTPUT_FILE, value); }
        }

        public bool WaitForExit
        {
            get 
            {
                try
                {
                    // A missing or unparsable value means wait.
                    return Boolean.Parse(GetParam(KEY_WAIT_FOR_EXIT, true));
                }
                catch
                {
                    return true;
                }
            }
        }

        #endregion
    }
}
