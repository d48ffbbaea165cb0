// This module support remoting interface from the User to the service proces

using System;

using Caltavex.Common.Agent;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils.Collections;

namespace Caltavex
{
    /// <summary>
    /// Forwards each ISecurityAgent call unchanged to the wrapped agent, passing its return values
    /// and out parameters back. It adds no checks or handling of its own, so exceptions from the
    /// wrapped agent reach the caller. Deriving from MarshalByRefObject means remoting callers work
    /// through a reference to this object in the hosting process rather than a serialized copy.
    /// </summary>
    public class SecurityAgentProxy : MarshalByRefObject, ISecurityAgent
    {
        /// <summary>
        /// The agent is stored without a null check, so a null agent fails only at the first
        /// forwarded call.
        /// </summary>
        public SecurityAgentProxy(ISecurityAgent securityAgent)
        {
            securityAgent_ = securityAgent;
        }

        #region ISecurityAgent Members

        #region Registration
        public void RegisterInServer(uint userSessionId, ISecurityAgentClient proxy, string proxyId, string userSid, string userName)
        {
            securityAgent_.RegisterInServer(userSessionId, proxy, proxyId, userSid, userName);
        }

        public bool SendKeepAlive(uint userSessionId, string proxyId)
        {
            return securityAgent_.SendKeepAlive(userSessionId, proxyId);
        }

        public void UnRegisterFromServer(uint userSessionId, string proxyId)
        {
            securityAgent_.UnRegisterFromServer(userSessionId, proxyId);
        }

        #endregion Registration

        #region Policy
        public AgentState GetConfiguration(uint userSessionId)
        {
            return securityAgent_.GetConfiguration(userSessionId);
        }

        public void UpdatePolicy(uint userSessionId)
        {
            securityAgent_.UpdatePolicy(userSessionId);
        }

        public void ForceUpdatePolicy()
        {
            securityAgent_.ForceUpdatePolicy();
        }
        #endregion Policy

        #region Protection

        /// <summary>
        /// duration is whatever the wrapped agent assigns to its own out parameter.
        /// </summary>
        public SecurityAgentErrors SuspendProtection(uint userSessionId, string password, bool administratorSuspend, out long duration)
        {
            return securityAgent_.SuspendProtection(userSessionId, password, administratorSuspend, out duration);
        }

        public SecurityAgentErrors ResumeProtection(uint userSessionId)
        {
            return securityAgent_.ResumeProtection(userSessionId);
        }

        #endregion Protection

        #region Logs

        public void SendLogs(uint userSessionId)
        {
            securityAgent_.SendLogs(userSessionId);
        }

        #endregion Logs

        #region Validate Admin
        public SecurityAgentErrors ValidateAdministrativeRights(uint userSessionId, string password)
        {
            return securityAgent_.ValidateAdministrativeRights(userSessionId, password);
        }
        #endregion

        #region HID Keys

        public SecurityAgentErrors ResetKeyboards(uint userSessionId, string password)
        {
            return securityAgent_.ResetKeyboards(userSessionId, password);
        }

        #endregion

        #region OTA

        public bool PerformOta(string challenge, string response)
        {
            return securityAgent_.PerformOta(challenge, response);
        }
        #endregion

        /// <summary>
        /// errorCode comes directly from the wrapped agent's out parameter, alongside the boolean
        /// result.
        /// </summary>
        public bool OpenEncryptedVolume(string volumePath, string password, uint sessionId, uint threadId, out long errorCode)
        {
            return securityAgent_.OpenEncryptedVolume(volumePath, password, sessionId, threadId, out errorCode);
        }

        public void UpdateUserName(uint userSessionId, string userName)
        {
            securityAgent_.UpdateUserName(userSessionId, userName);
        }
        #endregion

        #region Privates

        /// <summary>
        /// Assigned only in the constructor, so every call through this proxy goes to the same
        /// agent.
        /// </summary>
        private readonly ISecurityAgent securityAgent_;

        #endregion Privates
    }
}
