using System;

using Caltavex.Utils;
using Caltavex.Common;
using Caltavex.Common.Events;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy;

namespace Caltavex.Common.DataInspector
{
    /// <summary>
    /// Values are explicit, so stored or transmitted statuses keep their meaning if members are
    /// reordered.
    /// </summary>
    public enum JobStatus
    {
        Idle = 0,
        SecurityActionReady = 1, //The Security\DecisionName action is now available
        InspectionCompleted = 2,    //The Inspection job terminated successfully
        InspectionFailed = 3,
        ExceptionOccured = 4,     //The inspection job terminated with an exception
        InspectionTerminated = 5
    }

    /// <summary>
    /// This delegate is used to notify whenever there is a change in the job's status.
    /// </summary>
    public delegate void OnInspectCompletionCallback(IInspectionStatus sender);


    /// <summary>
    /// Tracks one inspection job; WaitForNewStatus blocks until SetJobStatus records a change.
    /// </summary>
    public interface IInspectionStatus
    {
        JobStatus WaitForNewStatus();
        /// <summary>
        /// The overloads attach an action, a decision or an exception to the new status.
        /// </summary>
        void SetJobStatus(JobStatus newJobStatus, SecurityActions action);
        void SetJobStatus(JobStatus newJobStatus, SecurityDecision decision);
        void SetJobStatus(JobStatus newJobStatus, Exception ex);
        void TerminateInspection(bool bRemoveRecoveryFile);

        SecurityDecision Decision { get; }
        bool IsSecurityActionReady { get; }
        Exception GetException { get; }
        JobStatus Status { get; }
        string JobId { get; }
        int InspectionTaskId { get; }

        event OnInspectCompletionCallback InspectCompletion;
    }
}
