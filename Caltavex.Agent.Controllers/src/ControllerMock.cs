/*
 * Stands in for the port-and-device controller and the legacy helper without doing any work. Every
 * operation returns success or true, and out values are fixed: a zero error code, a null
 * configuration and a duration of 86400. The only state kept is a flag that StartSimon sets and
 * StopSimon clears, exposed through Started.
 */
using Caltavex.Utils.Collections;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.DataInspector;
using Caltavex.Common.InspectionEngine.InspectionJobs;
using Caltavex.Utils;
using Caltavex.Utils.Config;

namespace Caltavex
{
    public class ControllerMock : IPortAndDeviceController, ILegacyHelper
    {
        private bool controllerStarted_;

        #region Methods
        /// <summary>
        /// Both events start with an empty delegate, so raising them needs no null check; nothing
        /// in this class raises them.
        /// </summary>
        public event SimonRunErrorEventHandler SimonRunError = delegate { };
        public event SimonExitedUnexpectedlyEventHandler SimonExitedUnexpectedly = delegate { };

        public void StartSimon()
        {
            controllerStarted_ = true;
        }

        public void StopSimon()
        {
            controllerStarted_ = false;
        }

        public bool SendCommand(int commandCode)
        {
            return true;
        }

        public SimonErrors SuspendProtection(string password, bool admin, out long duration)
        {
            // 60 * 60 * 24 = 86400, computed as long; the password and admin flag are not
            // consulted.
            duration = 60L * 60 * 24;
            return SimonErrors.Success;
        }

        public SimonErrors ResumeProtection()
        {
            return SimonErrors.Success;
        }

        public SimonErrors VerifyAdminPassword(string password)
        {
            return SimonErrors.Success;
        }

        public SimonErrors ResetKeyboards(string adminPassword)
        {
            return SimonErrors.Success;
        }
        #endregion

        #region Methods - PortAndDeviceController
        public SimonErrors SendLogs()
        {
            return SimonErrors.Success;
        }

        public SimonErrors RefreshPolicy()
        {
            return SimonErrors.Success;
        }

        public SimonErrors ReadPolicy()
        {
            return SimonErrors.Success;
        }

        public SimonErrors InitOtp()
        {
            return SimonErrors.Success;
        }

        public SimonErrors GetCIStatus()
        {
            return SimonErrors.Success;
        }

        public SimonErrors PerformOTA(string challenge, string response)
        {
            return SimonErrors.Success;
        }

        public SimonErrors GetInfo(out IConfiguration info)
        {
            // Callers get success together with a null configuration, so they must handle info
            // being null.
            info = null;
            return SimonErrors.Success;
        }
        #endregion

        #region Methods - LegacyHelper
        public bool OpenEncryptedVolume(string volumePath, string password, uint sessionId,
                                        uint threadId, out long errorCode)
        {
            errorCode = 0L;
            return true;
        }
        #endregion
        /// <summary>
        /// Reflects whichever of StartSimon or StopSimon was called last, and is false until
        /// StartSimon is first called.
        /// </summary>
        public bool Started
        {
            get { return controllerStarted_; }
        }
    }
}
