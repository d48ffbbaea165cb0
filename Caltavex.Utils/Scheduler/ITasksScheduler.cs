namespace Caltavex.Utils.Scheduler
{
    /// <summary>Runs named tasks on their schedules once started.</summary>
    public interface ITasksScheduler
    {
        void Start();

        /// <summary>Stops the schedules; a running task ends its current execution.</summary>
        void Stop();

        void AddTask(IScheduledTask task);

        /// <summary>Schedules the task added under that name.</summary>
        void AddSchedule(string taskName, Schedule schedule);
    }
}
