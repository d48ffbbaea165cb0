
/*
 * Gets or removes a pipe name, keyed by session id and proxy id.
 */
using Caltavex.Utils.Trace;

namespace Caltavex {
    public interface ISecurityAgentFactory {
        string GetSecurityAgentPipe(uint sessionId, string proxyId);
        void RemoveSecurityAgentPipe(uint sessionId, string proxyId);
    }
}
