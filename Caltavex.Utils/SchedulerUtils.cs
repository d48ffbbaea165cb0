using System;
using System.Threading;

namespace Caltavex.Utils
{
    /// <summary>Applies a scheduler priority to the thread that runs a work item.</summary>
    public static class SchedulerUtils
    {
        /// <summary>
        /// Sets the current thread's priority from the scheduler priority. An I/O priority below Normal
        /// lowers the thread one step further (the background mode a thread asks for on Windows;
        /// Mono has no per-thread I/O priority of its own).
        /// </summary>
        public static void SetCurrentThreadPriority(SchedulerPriority priority, SchedulerIOPriority ioPriority)
        {
            ThreadPriority threadPriority = ToThreadPriority(priority);
            if (ioPriority != SchedulerIOPriority.Normal && threadPriority > ThreadPriority.Lowest)
            {
                threadPriority = threadPriority - 1;
            }
            try
            {
                Thread.CurrentThread.Priority = threadPriority;
            }
            catch (ThreadStateException)
            {
                // The thread is ending; its priority no longer matters.
            }
        }

        /// <summary>The thread priority a scheduler priority runs at.</summary>
        public static ThreadPriority ToThreadPriority(SchedulerPriority priority)
        {
            switch (priority)
            {
                case SchedulerPriority.Idle:
                case SchedulerPriority.Lowest:
                    return ThreadPriority.Lowest;
                case SchedulerPriority.BelowNormal:
                    return ThreadPriority.BelowNormal;
                case SchedulerPriority.AboveNormal:
                    return ThreadPriority.AboveNormal;
                case SchedulerPriority.Highest:
                    return ThreadPriority.Highest;
                default:
                    return ThreadPriority.Normal;
            }
        }
    }
}
