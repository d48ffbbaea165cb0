/*
 * Wraps an ISecurityAgentFactory and passes both pipe calls straight through to it. Deriving from
 * MarshalByRefObject lets remoting callers in another application domain reach this object by
 * reference instead of receiving a copy.
 */
using System;

using System.Runtime.Remoting;

namespace Caltavex {
    /// <summary>
    /// A MarshalByRefObject proxy for ISecurityAgentFactory.
    /// </summary>
    public class SecurityAgentFactoryProxy : MarshalByRefObject, ISecurityAgentFactory {
        private ISecurityAgentFactory factory_;

        public SecurityAgentFactoryProxy(ISecurityAgentFactory factory) {
            factory_ = factory;
        }

        #region ISecurityAgentFactory Members

        public string GetSecurityAgentPipe(uint sessionId, string proxyId) {
            return factory_.GetSecurityAgentPipe(sessionId, proxyId);
        }

        public void RemoveSecurityAgentPipe(uint sessionId, string proxyId) {
            factory_.RemoveSecurityAgentPipe(sessionId, proxyId);
        }

        #endregion
    }
}
