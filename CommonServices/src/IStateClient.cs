
/*
 * Client contract: receive cluster node info, report its state, suspend and resume.
 */
using Caltavex.Common.Cluster;

namespace Caltavex {
    public interface IStateClient {
        void UpdateClusterNodeInfo(ClusterNode node);
        IClientState GetState();
        void Suspend();
        void Resume();
    }
}
