namespace Caltavex.Common.Agent
{
    /// <summary>
    /// Zero is DLP, so a default-initialised value means DLP mode.
    /// </summary>
    public enum AgentWorkMode
    {
        DLP     = 0,
        Gateway = 1,
        // The agent service's names: the endpoint agent with its own policy DB, the gateway on
        // the server's DB, and the modes that only the data repository and dispatcher tell apart.
        Embedded = DLP,
        External = Gateway,
        Client = 2,
        Server = 3,
        Service = 4,
    }
}
