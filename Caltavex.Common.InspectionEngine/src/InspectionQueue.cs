/*
 * Runs inspection work on a priority thread pool that is created in the constructor and stopped in
 * Dispose. Jobs enter through BeginInspect, which runs the callback fixed at construction with the
 * job itself as state and at the job's own priority, or through AddToQueue, which takes any
 * callback, priority and state. The pool gets a per-priority table of numbers from
 * GetPriorityPoolConfig_, and its SetId event is routed to a handler that copies the given id into
 * the job's InspectionStatus.
 */
using System;
using System.Threading;
using Caltavex.Utils;
using Caltavex.Utils.ThreadPool.PriorityThreadPool;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public class InspectionQueue : IDisposable
    {
        #region Fields
        private readonly PriorityThreadPool threadPool_;
        private readonly Tracer tracer_;
        
        /// <summary>
        /// Fixed callback used by BeginInspect for every job; AddToQueue does not use it.
        /// </summary>
        private readonly WaitCallback callback_;
        #endregion

        #region Constants
        /// <summary>
        /// Highest - no timeout
        /// </summary>
        private const int HIGHEST_PRIORITY_TIMEOUT = 0;

        /// <summary>
        /// Above normal - no timeout
        /// </summary>
        private const int ABOVE_NORMAL_PRIORITY_TIMEOUT = 0;

        /// <summary>
        /// Normal priority thread timeout
        /// </summary>
        private const int NORMAL_PRIORITY_TIMEOUT = 500;

        /// <summary>
        /// Below normal
        /// </summary>
        private const int BELOW_NORMAL_PRIORITY_TIMEOUT = 10*1000;

        /// <summary>
        /// Lowest
        /// </summary>
        private const int LOWEST_PRIORITY_TIMEOUT = 30*60*1000;

        /// <summary>
        /// Idle
        /// </summary>
        private const int IDLE_PRIORITY_TIMEOUT = -1;
       
        #endregion

        #region CTOR
        public InspectionQueue(Tracer tracer, WaitCallback inspectionCallback, string name)
        {
            tracer_ = tracer;
            callback_ = inspectionCallback;

            // The pool gets its own tracer, cloned under the queue name plus "ThreadPool", so a
            // queue named "Mail" traces as "MailThreadPool".
            threadPool_ = new PriorityThreadPool(tracer_.Clone(name + "ThreadPool"),
                                                 1, 20, 300000, name, 
                                                 GetPriorityPoolConfig_());

            // Subscribed once here, so the handler stays attached for the pool's lifetime.
            threadPool_.SetId += SetInspectionTaskId_;
        }

        #endregion

        #region BeginInspection
        public void BeginInspect(IInspectionJob iij)
        {
            // Passing the job as the state object is what lets SetInspectionTaskId_ cast the state
            // back to an IInspectionJob.
            threadPool_.QueueUserWorkItem(callback_, iij.Priority, 
                                          iij, true);
        }
        #endregion

        #region AddToQueue
        public void AddToQueue(WaitCallback callback, SchedulerPriority prio, object state)
        {
            threadPool_.QueueUserWorkItem(callback, prio, state,true);
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            //sure the inspection threadpool is not null
            //though the method is called only from a place where
            //the inspection threadpool is surly initialized
            if (threadPool_ != null)
            {
                // Stops the pool built in the constructor; jobs queued after this are not covered
                // by anything in this class.
                threadPool_.Stop();
            }           
        }
        #endregion

        #region SetInspectionTaskId_
        private static void SetInspectionTaskId_(object state, int id)
        {
            // The cast requires that the state is an IInspectionJob whose Status is an
            // InspectionStatus; any other state throws InvalidCastException inside the handler.
            IInspectionJob iij = (IInspectionJob) state;
            InspectionStatus inspectionStatus = (InspectionStatus) iij.Status;
                                                                 
            inspectionStatus.InspectionTaskId = id;
        }   
        #endregion

        #region GetPriorityPoolConfig_
        private static System.Collections.Generic.IDictionary<SchedulerPriority, int> GetPriorityPoolConfig_()
        {
            // Each priority gets the matching constant: Highest and AboveNormal share 0, Normal
            // gets 500, BelowNormal 10*1000 = 10,000, Lowest 30*60*1000 = 1,800,000, and Idle -1.
            return new System.Collections.Generic.Dictionary<SchedulerPriority, int> 
            {            
                {SchedulerPriority.Highest , HIGHEST_PRIORITY_TIMEOUT}
                , {SchedulerPriority.AboveNormal, ABOVE_NORMAL_PRIORITY_TIMEOUT}
                , {SchedulerPriority.Normal , NORMAL_PRIORITY_TIMEOUT}
                , {SchedulerPriority.BelowNormal , BELOW_NORMAL_PRIORITY_TIMEOUT}
                , {SchedulerPriority.Lowest , LOWEST_PRIORITY_TIMEOUT}
                , {SchedulerPriority.Idle , IDLE_PRIORITY_TIMEOUT}
            };
        }
        #endregion
    }
}
