namespace Caltavex.Utils
{
    /// <summary>
    /// The priority a scheduled work item or task runs at, lowest first: a greater value runs sooner.
    /// AgentStandard is the agent's own standard work (Normal).
    /// </summary>
    public enum SchedulerPriority
    {
        Idle,
        Lowest,
        BelowNormal,
        Normal,
        AboveNormal,
        Highest,
        AgentStandard = Normal
    }
}
