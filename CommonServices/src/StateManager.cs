/*
 * Holds one AgentState object for the GUI and forwards suspend, resume, state and cluster queries
 * to every registered IStateClient. Clients join through Register and are read at each call, so
 * one registered late misses earlier suspends. Suspension arms a one-shot timer whose callback
 * runs ResumeAgent, and a manual resume cancels that timer. GetConfiguration(true) rebuilds the
 * same AgentState in place from client states, stored timestamps in the data repository and
 * configuration values, then returns it; with false it returns whatever the last rebuild left.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Caltavex.Common.Cluster;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// The state manager is used by the GUI to manage and get the current state
    /// of the agent.
    /// </summary>
    public class StateManager : IStateManager
    {
        /// <summary>
        /// Creates a new instance of the <see cref="StateManager"/> object.
        /// </summary>
        /// <param name="serviceConfig">The service configuration.</param>
        public StateManager(IConfiguration serviceConfig)
        {
            serviceConfig_ = serviceConfig;
            dataRepository_ = DIUtils.GetComponent<IDataRepository>();
            tracer_ = TracerFactory.GetTracer(typeof(StateManager));
            state_ = new AgentState();
            // A plain list: registering the same client twice makes it receive every call twice.
            clients_ = new List<IStateClient>();
        }

        /// <summary>
        /// Suspends the agent for a certain amount of time.
        /// </summary>
        /// <param name="duration">The suspension duration in milliseconds.</param>
        public void SuspendAgent(long duration)
        {
            // Clients are suspended before the timer is armed, so the resume deadline counts from
            // after all clients have been told.
            foreach (IStateClient client in clients_)
            {
                client.Suspend();
            }

            RefreshTimer_(duration);
            // Kept after resume; ResumeAgent does not reset it.
            state_.SuspensionDuration = duration;
            EumHander_.DisplayAdminMessage(AdminMessageTypes.SuspendProtection, duration);
        }

        /// <summary>
        /// Resumes the suspended agent.
        /// </summary>
        public void ResumeAgent()
        {
            foreach (IStateClient client in clients_)
            {
                client.Resume();
            }

            // Cancels a pending auto-resume so a manual resume is not followed by a second one
            // when the timer would have fired.
            if (suspensionTimer_ != null)
            {
                suspensionTimer_.Dispose();
                suspensionTimer_ = null;
            }
            EumHander_.DisplayAdminMessage(AdminMessageTypes.ResumeProtection);
        }

        /// <summary>
        /// Gets the state of the current agent.
        /// </summary>
        /// <param name="refresh">Should the state be refreshed for the clients.</param>
        public AgentState GetConfiguration(bool refresh)
        {            
            // Without refresh the caller gets the last built state; before any refresh that is a
            // freshly constructed AgentState.
            if (refresh)
            {
                UpdateAgentState_(); 
            }
            return state_;
        }

        /// <summary>
        /// Registers a <see cref="IStateClient"/> to provide state for a given feature.
        /// </summary>
        /// <param name="client">The client to register.</param>
        public void Register(IStateClient client)
        {
            clients_.Add(client);
        }

        /// <summary>
        /// Gets the cluster node information for the device.
        /// </summary>        
        public ClusterNode GetClusterNodeInfo()
        {
            // The node starts with host and IP from CreateClusterNode_, then each client may amend
            // it in registration order.
            ClusterNode node = CreateClusterNode_();
            foreach (IStateClient client in clients_)
            {
                client.UpdateClusterNodeInfo(node);
            }
            return node;
        }

        #region Private members

        private IConfiguration serviceConfig_;
        private Timer suspensionTimer_;
        private IDataRepository dataRepository_;        
        private Tracer tracer_;
        private IEndUserMessageHandler eumHander_;

        /// <summary>
        /// Resolved on first use, so the handler need only be registered with DI before the first
        /// suspend or resume.
        /// </summary>
        private IEndUserMessageHandler EumHander_
        {
            get
            {
                if (eumHander_ == null)  // Lazy
                {
                    eumHander_ = DIUtils.GetComponent<IEndUserMessageHandler>();
                }
                return eumHander_;
            }
        }

        private AgentState state_;
        private ICollection<IStateClient> clients_;

        private void UpdateAgentState_()
        {
            // Starts at NotActive and is overwritten by every client reporting anything else, so
            // the last such client in registration order decides the overall status.
            state_.ProtectionStatus = ProtectionStatus.NotActive;

            foreach (IStateClient client in clients_)
            {
                IClientState clientState = client.GetState();
                // Keyed by client type; two clients of the same type leave only the later one's
                // state.
                state_.ClientStates[clientState.ClientType] = clientState;
                if (clientState.ClientState != ProtectionStatus.NotActive)
                {
                    state_.ProtectionStatus = clientState.ClientState;
                }
            }
            DateTime? lastPolicyUpdate = LastPolicyUpdate_;
            DateTime? lastEventDispatched = LastEventDispatched_;            
            // The later of the two timestamps, or whichever exists. Example: policy update 10:00
            // and event dispatch 10:05 give 10:05; only a policy update at 10:00 gives 10:00;
            // neither gives null.
            state_.LastHandshakeWithServer = lastPolicyUpdate == null && lastEventDispatched != null ? lastEventDispatched : (lastPolicyUpdate != null && lastEventDispatched == null ? lastPolicyUpdate : (lastPolicyUpdate != null && lastEventDispatched != null ? (lastPolicyUpdate > lastEventDispatched ? lastPolicyUpdate : lastEventDispatched) : null));
            state_.LastPolicyUpdate = lastPolicyUpdate;
            // Direct casts: a missing key or a value of another type throws and aborts the rest of
            // the refresh.
            string hostName = (string)serviceConfig_[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()];
            state_.ServerHostNames = hostName;
            state_.Visibility = (SettingsPolicyProperties.TrayIconVisibility)serviceConfig_[SettingsPolicyProperties.TrayIcon.TrayIconVisibility.ToString()];
            // When the key is absent the previous value stays in state_.
            if (serviceConfig_.HasItem("PolicyDistributionProvider"))
            {
                state_.PolicyDistributionProvider = (string)serviceConfig_["PolicyDistributionProvider"];
            }

            // Also calls UpdateClusterNodeInfo on every client again as part of each refresh.
            state_.ClusterNodeInfo = GetClusterNodeInfo();

            state_.ComputerName = (string)serviceConfig_["ComputerName"];
            // Enum.Parse is case-sensitive here and throws ArgumentException if the stored text is
            // not a DirectoryProviders name.
            state_.DirectoryProvider =
                    (DirectoryProviders) Enum.Parse(typeof (DirectoryProviders),
                                                    (string) serviceConfig_[AgentConfigurationKeys.DirectoryProvider]);            
        }

        private DateTime? LastEventDispatched_
        {
            get
            {
                // A stored value that fails to parse is logged and treated as absent, matching the
                // missing case.
                string lastEventDispatched = dataRepository_.GetData("LastLogsDispatchStoreKey", false);
                if (lastEventDispatched != null)
                {
                    try
                    {
                        return DateTime.Parse(lastEventDispatched);
                    }
                    catch (Exception ex)
                    {
                        tracer_.Error(ex);
                    }
                }
                return null;
            }
        }

        private DateTime? LastPolicyUpdate_
        {
            get
            {
                string lastPolicyUpdate = dataRepository_.GetData(PolicyUpdater.LastPolicyUpdateStoreKey, false);
                // Null and empty both mean no update has been recorded; the result is null either
                // way.
                if (string.IsNullOrEmpty(lastPolicyUpdate))
                {
                    tracer_.Info("Last policy update time could not be found.");
                }
                else
                {
                    DateTime result;
                    if (!DateTime.TryParse(lastPolicyUpdate, out result))
                    {
                        tracer_.Error("Error parsing last policy update time='{0}'", lastPolicyUpdate);
                    }
                    else
                    {
                        return result;
                    }
                }
                return null;
            }
        }

        private ClusterNode CreateClusterNode_()
        {
            // Note - its MobileClusterNode to better identifed the cluster node type.
            string hostName = Convert.ToString(serviceConfig_["ComputerName"]);
            // Stays empty if the lookup throws or returns an address that is neither IPv4 nor
            // IPv6.
            string ip = string.Empty;
            try
            {
                IPAddress a;
                // On Windows the configured computer name is resolved; elsewhere null is passed
                // instead of a name.
                if (EnvironmentUtils.IsWindows())
                {
                    a = PortUtils.GetIPAddress(hostName);
                }
                else
                {
                    a = PortUtils.GetIPAddress(null);                    
                }
                if (a.AddressFamily == AddressFamily.InterNetwork)
                {
                    ip = a.ToString();
                }
                else if (a.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // IPv6 addresses are bracketed, e.g. fe80::1 becomes [fe80::1].
                    ip = string.Format("[{0}]", a.ToString());
                }
            }
            catch
            {
             // do nothing                          
            }
            return new MobileClusterNode(hostName, ip, string.Empty, 0);             
        }

        private void RefreshTimer_(long duration)
        {
            // Disposing the previous timer means a second suspend restarts the countdown with the
            // new duration instead of keeping two deadlines.
            if (suspensionTimer_ != null)
            {
                suspensionTimer_.Dispose();
            }
            // Fires once after duration ms; Timeout.Infinite as the period stops repeats.
            // System.Threading.Timer rejects values below -1, and -1 never fires.
            suspensionTimer_ = new Timer(ResumeAgent_, null, duration, Timeout.Infinite);
        }

        /// <summary>
        /// Adapts ResumeAgent to the TimerCallback signature; it runs on a thread-pool thread.
        /// </summary>
        private void ResumeAgent_(object o)
        {
            ResumeAgent();
        }

        #endregion
    }
}
