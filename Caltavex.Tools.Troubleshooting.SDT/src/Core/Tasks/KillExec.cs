#region Using

using System;
using System.Diagnostics;
using System.Xml;
using Caltavex.Tools.Troubleshooting.SDT.Core;
using Caltavex.Utils;

#endregion

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    /// <summary>
    /// Kills every running process with the given name and waits for each one to end. Application
    /// is a process name without the ".exe" extension, as GetProcessesByName expects.
    /// </summary>
    public class KillExec : BaseExecTask
    {
        #region Parameter Keys
        
        private const string KEY_APPLICATION = "Application";
        
        #endregion

        #region C'tors

        public KillExec(XmlElement taskElement, TaskContext context)
                : base(taskElement, context)
        {
        }

        #endregion

        protected override bool Execute_()
        {
            tracer_.Info("Kill Exec: {0}", Application);

            try
            {
                bool retVal = true;
                Process[] processList = Process.GetProcessesByName(Application);
                
                foreach(Process item in processList)
                {
                    // A per-process failure (access denied, already exited) is traced and the
                    // remaining processes are still killed, but the task reports false.
                    try
                    {
                        item.Kill();
                        item.WaitForExit();
                    }
                    catch (Exception e)
                    {
                        tracer_.Error(e,"Failed kill process - continue running");
                        retVal = false;
                    }
                }

                return retVal;
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
                throw;
            }

        }

        #region Accessors

        public string Application
        {
            get { return GetParam(KEY_APPLICATION); }
            set { SetParam(KEY_APPLICATION, value); }
        }

        #endregion
    }
}
