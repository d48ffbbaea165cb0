
/*
 * Suspends the agent for a duration, resumes it, returns its state, registers IStateClient
 * instances and reports cluster node info.
 */
using Caltavex.Common.Cluster;
using Caltavex.Common.InspectorEntities;


namespace Caltavex {
    public interface IStateManager {
        void SuspendAgent(long duration);
        void ResumeAgent();
        AgentState GetConfiguration(bool refresh);
        void Register(IStateClient client);
        ClusterNode GetClusterNodeInfo();
    }
}
