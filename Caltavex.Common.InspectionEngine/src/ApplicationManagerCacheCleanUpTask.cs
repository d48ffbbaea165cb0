using Caltavex.Utils.Scheduler;

namespace Caltavex
{
    /// <summary>
    /// cleanup task triggered by the scheduler to clean the app manager cache. 
    /// </summary>
    class ApplicationManagerCacheCleanUpTask : IScheduledTask
    {
        private IApplicationManager appManager_;

        public ApplicationManagerCacheCleanUpTask(IApplicationManager appManager)
        {
            this.appManager_ = appManager;
        }

        /// <summary>
        /// The scheduler state passes through unchanged; this task keeps none of its own.
        /// </summary>
        public void Execute(bool scheduled, object oldState, out object newState)
        {
            newState = oldState;
            this.appManager_.CleanUnusedProcessesInCache();
        }

        public string Name
        {
            // The type name serves as the task name, so renaming the class changes how the
            // scheduler identifies it.
            get { return this.GetType().Name; }
        }
    }
}
