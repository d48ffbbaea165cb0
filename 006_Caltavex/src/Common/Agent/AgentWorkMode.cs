namespace Caltavex.Common.Agent
{
    /// <summary>
    /// Zero is DLP, so a default-initialised value means DLP mode.
    /// </summary>
    public enum AgentWorkMode
    {
        DLP     = 0,
        Gateway = 1,
    }
}
