/*
 * Serves security agent connections over IPC remoting. The constructor publishes a factory proxy
 * on one shared channel. Each GetSecurityAgentPipe call registers a per-session channel and object
 * that wrap the same injected agent, then returns their ipc URL. RemoveSecurityAgentPipe
 * unregisters the session from the agent and drops the tracked proxy. The proxies_ dictionary ties
 * these calls together, keyed by GetKey_.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Remoting;
using Caltavex.Utils.Trace;
using Caltavex.Utils.WinOS;

namespace Caltavex
{
    public class SecurityAgentFactory : ISecurityAgentFactory
    {
        private ISecurityAgent securityAgent_;
        private Tracer tracer_;
        /// <summary>
        /// Tracks the proxy registered for each session and proxy id pair, so
        /// RemoveSecurityAgentPipe can drop it later.
        /// </summary>
        private IDictionary<string, ISecurityAgent> proxies_;

        public SecurityAgentFactory()
        {
            this.securityAgent_ = DIUtils.GetComponent<ISecurityAgent>();
            this.tracer_ = TracerFactory.GetTracer(typeof (SecurityAgentFactory));
            this.proxies_ = new Dictionary<string, ISecurityAgent>();
            // Runs last, because the factory proxy wraps this instance and needs securityAgent_
            // and tracer_ already set.
            this.RegisterRemoteFactoryProxy_();
        }

        public string GetSecurityAgentPipe(uint sessionId, string proxyId)
        {
            // Registration comes first so that the channel and object named in the returned URL
            // exist when the URL is handed out.
            this.RegisterRemoteSecurityAgent_(sessionId, proxyId);
            return GetSpecificIPCPath_(sessionId, proxyId);
        }

        public void RemoveSecurityAgentPipe(uint sessionId, string proxyId)
        {
            this.securityAgent_.UnRegisterFromServer(sessionId, proxyId);
            string key = this.GetKey_(sessionId, proxyId);
            // A key that was never added, or was already removed, is skipped without error.
            if (this.proxies_.ContainsKey(key))
            {
                this.proxies_.Remove(key);
            }
        }

        private void RegisterRemoteFactoryProxy_()
        {
            try
            {
                SecurityAgentFactoryProxy proxy = new SecurityAgentFactoryProxy(this);
                // Note - This channel should be Immortal
                RemotingUtils.RegisterIpcServerChannel(tracer_, SecurityAgentConsts.IPCRemotingServicePort, "SDPAgentChannel", 2000, null,
                                                       Win32PrincipalUtils.GetWellKnownGroupName(
                                                           System.Security.Principal.WellKnownSidType.WorldSid), true);
                // The object is published as "SecurityAgent" on the shared channel, giving callers
                // one entry point before any session-specific pipe exists.
                RemotingUtils.RegisterImmortalRemotingInstance(tracer_, proxy, "SecurityAgent");
                tracer_.Info("IPC Channel was registered");
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so construction still completes.
                tracer_.Error(e, "Failed to initialize remoting channel on security agent");
            }

        }

        private void RegisterRemoteSecurityAgent_(uint sessionId, string proxyId)
        {
            try
            {
                ISecurityAgent securityAgentProxy = new SecurityAgentProxy(securityAgent_);
                // Check if the channel already exist
                string channelName = SecurityAgentConsts.GetSpecificSessionName("SDPAgentChannel", sessionId, proxyId);
                // Any earlier channel under the same session-specific name is unregistered first,
                // so registering again for the same session and proxy id replaces it.
                if (RemotingUtils.IsChannelExist(channelName))
                {
                    RemotingUtils.UnregisterChannel(channelName);
                }
                RemotingUtils.RegisterIpcServerChannel(
                        tracer_,
                        SecurityAgentConsts.GetSpecificSessionName(SecurityAgentConsts.IPCRemotingServicePort,
                                                                    sessionId, proxyId),
                        channelName,
                        2000,
                        null,
                        Win32PrincipalUtils.GetWellKnownGroupName(
                                    System.Security.Principal.WellKnownSidType.WorldSid),
                        true);
                RemotingUtils.RegisterImmortalRemotingInstance(tracer_,
                                                               securityAgentProxy as MarshalByRefObject,
                                                               SecurityAgentConsts.GetSpecificSessionName("SecurityAgent", sessionId, proxyId));
                tracer_.Info("IPC Channel was registered");

                // Dictionary.Add throws on a key that is already present, and the catch below logs
                // that exception.
                proxies_.Add(GetKey_(sessionId, proxyId), securityAgentProxy);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to initialize remoting channel on security agent");
            }
        }

        private static string GetSpecificIPCPath_(uint sessionId, string proxyId)
        {
            // Both parts are built from the same session-specific names used in
            // RegisterRemoteSecurityAgent_, so the URL points at that channel and object.
            return string.Format("ipc://{0}/{1}",
                                 SecurityAgentConsts.GetSpecificSessionName(
                                     SecurityAgentConsts.IPCRemotingServicePort, sessionId, proxyId),
                                 SecurityAgentConsts.GetSpecificSessionName(@"SecurityAgent", sessionId, proxyId));
        }

        private string GetKey_(uint sessionId, string proxyId)
        {
            // The decimal session id is joined directly to the proxy id, for example session 3
            // with "ab" gives "3ab".
            return sessionId + proxyId;
        }
    }
}
