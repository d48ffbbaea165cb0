/*
 * Holds the state of one inspection job, shared between the thread that reports progress and
 * threads that wait on it. Every status change stores the new JobStatus under a lock and then
 * signals an auto-reset event, which wakes a thread blocked in WaitForNewStatus. The waiter then
 * reads whatever status is current. Terminating the job, reporting ExceptionOccured, or calling
 * OnInspectCompletionEvent raises InspectCompletion with this instance, and a SecurityActionReady
 * status also stores the decision that goes with it.
 */
using System;
using System.Threading;
using Caltavex.Common.DataInspector;
using Caltavex.Common.Policy;

namespace Caltavex
{
    public class InspectionStatus : IInspectionStatus
    {
        #region Fields
        private Exception exception_;
        private JobStatus jobStatus_;
        /// <summary>
        /// Auto-reset, so each Set releases one waiting thread and then resets. Several Sets with
        /// no waiter in between collapse into a single signal.
        /// </summary>
        private readonly AutoResetEvent jobStatusEvent_;
        private int inspectionTaskId_;
        private SecurityDecision securityDecision_;
        private bool isSecurityActionReady_;
        private readonly object lock_;
        private readonly string jobId_;
        #endregion

        #region Events
        /// <summary>
        /// Inspection completion event callback
        /// </summary>
        public event OnInspectCompletionCallback InspectCompletion;
        #endregion

        #region Properties
        public int InspectionTaskId
        {
            get { return inspectionTaskId_; }
            set { inspectionTaskId_ = value; }
        }

        public Exception GetException
        {
            get { return exception_; }
        }

        public JobStatus Status
        {
            get
            {
                JobStatus status;
                lock (lock_)
                {
                    // Read under the same lock used by the setters, so a caller never sees a
                    // status written halfway.
                    status = jobStatus_;
                }
                return status;
            }
        }

        public string JobId
        {
            get { return jobId_; }
        }

        public SecurityDecision Decision
        {
            get { return securityDecision_; }
        }

        public bool IsSecurityActionReady
        {
            get { return isSecurityActionReady_; }
        }

        #endregion

        #region Methods

        #region CTOR
        /// <summary>
        /// Constructor
        /// </summary>
        public InspectionStatus()
        {
            exception_ = null;
            lock_ = new object();
            jobStatus_ = JobStatus.Idle;
            jobStatusEvent_ = new AutoResetEvent(false);
            securityDecision_ = new SecurityDecision();
            isSecurityActionReady_ = false;

            // A new GUID string per instance gives each job its own id, with no coordination
            // between instances.
            jobId_ = Guid.NewGuid().ToString();
        }
        #endregion

        #region WaitForNewStatus

        /// <summary>
        /// A blocking method,
        /// The caller thread will be blocked until a new status will be available
        /// </summary>
        /// <returns>JobStatus</returns>
        public JobStatus WaitForNewStatus()
        {
            // Blocks until any setter signals. Because the event collapses signals, the status
            // returned is the latest one: after SetJobStatus(A) then SetJobStatus(B) with no
            // waiter, one wait returns B.
            jobStatusEvent_.WaitOne();
            JobStatus status;
            lock (lock_)
            {
                status = jobStatus_;
            }
            return status;
        }

        #endregion

        #region SetJobStatus
        /// <summary>
        /// Set the inspected item's job status to 'terminated and to raise the inspection completion event'
        /// </summary>
        public void TerminateInspection(bool bRemoveRecoveryFile)
        {
            lock (lock_)
            {
                jobStatus_ = JobStatus.InspectionTerminated;
            }

            // Waiters are released before the completion handlers run, so both may proceed at the
            // same time.
            jobStatusEvent_.Set();

            if (InspectCompletion != null)
            {
                InspectCompletion(this);
            }
        }

        #endregion    
    
        #endregion

        #region SetJobStatus - when there is no other place where the caller can get the SecurityDecision from
        public void SetJobStatus(JobStatus newJobStatus, Exception e)
        {
            lock (lock_)
            {
                jobStatus_ = newJobStatus;
            }

            // The exception is stored and completion is raised only for ExceptionOccured. Other statuses only
            // update the value and signal.
            if (newJobStatus == JobStatus.ExceptionOccured)
            {
                // The exception is kept only for this status. Completion handlers run before Set
                // below, so they can read GetException before any waiter is released.
                exception_ = e;

                if (InspectCompletion != null)
                {
                    InspectCompletion(this);
                }
            }

            jobStatusEvent_.Set();
        }

        public void SetJobStatus(JobStatus newJobStatus, SecurityActions action)
        {
            // The action is wrapped in a fresh decision. If newJobStatus is not
            // SecurityActionReady, the overload below drops it and only the status changes.
            SecurityDecision specialDecision = new SecurityDecision();
            specialDecision.Action = action;

            SetJobStatus(newJobStatus, specialDecision);
        }

        public void SetJobStatus(JobStatus newJobStatus, SecurityDecision decision)
        {
            lock (lock_)
            {
                jobStatus_ = newJobStatus;
            }

            // The decision is kept only for SecurityActionReady. Once set, IsSecurityActionReady
            // stays true through later status changes.
            if (newJobStatus == JobStatus.SecurityActionReady)
            {
                securityDecision_ = decision;
                isSecurityActionReady_ = true;
            }
            
            jobStatusEvent_.Set();
        }
        #endregion

        #region OnInspectCompletionEvent
        public void OnInspectCompletionEvent()
        {
            // Raises completion without changing the status or signalling waiters, so
            // WaitForNewStatus stays blocked until a setter runs.
            if (InspectCompletion != null)
            {
                InspectCompletion(this);
            }
        }
        #endregion
    }
}
