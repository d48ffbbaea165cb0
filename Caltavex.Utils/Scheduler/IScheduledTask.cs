namespace Caltavex.Utils.Scheduler
{
    /// <summary>A task that a scheduler runs; the state object is handed from one run to the next.</summary>
    public interface IScheduledTask
    {
        /// <summary>The unique name of the task.</summary>
        string Name { get; }

        /// <param name="scheduled">Whether the run comes from the task's schedule rather than a direct request.</param>
        void Execute(bool scheduled, object oldState, out object newState);
    }
}
