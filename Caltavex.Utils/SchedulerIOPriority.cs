namespace Caltavex.Utils
{
    /// <summary>The disk and network priority a thread asks for while it runs a scheduled work item.</summary>
    public enum SchedulerIOPriority
    {
        Idle,
        Low,
        Normal
    }
}
