/*
 * Agent controller for the "$$$inspector" security feature. The constructor registers the
 * inspection engine services, resolves the data inspector and application manager, and starts the
 * state as NotActive. Init stores the service configuration and subscribes to policy updates. It
 * then starts the data-control and application-control plugins and cloud storage monitoring, plus
 * the plugin installer outside dev mode. Init therefore has to run before Stop or any policy
 * update. Each policy update recomputes the effective policies into state_, which GetState
 * returns. Suspend and Resume only toggle the data inspector's suspension.
 */
using System;
using Caltavex.Common;
using Caltavex.Common.Policy;
using Caltavex.Common.Agent;
using Caltavex.Common.Events;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.InspectorEntities;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;
using Caltavex.Utils.DependencyInjection;

namespace Caltavex
{
    public class InspectorController : IAgentController, IStateClient
    {
        /// <summary>
        /// The tracer object
        /// </summary>
        private readonly Utils.Trace.Tracer tracer_;

        /// <summary>
        /// implementation of IDataInspector.
        /// responsible of returning to the client DataControl calls whether a connected device should be allowed or blocked
        /// </summary>
        private readonly IDataInspector dataInspector_;

        /// <summary>
        /// plugin manager (mail, etc.)
        /// </summary>
        private readonly PluginManager pluginManager_;

        private readonly IApplicationManager appMgr_;

        /// <summary>
        /// Created only in Init and only outside dev mode.
        /// </summary>
        private PluginInstallManager pluginInstallMgr_;
        
        /// <summary>
        /// Monitors the cloud storage applications
        /// </summary>
        private CloudStorageManager cloudStorageManager_;

        private IReadOnlyPolicyRepository policyRepository_;
        private IConfiguration serviceConfig_;

        /// <summary>
        /// EffectivePolicies stays unset until the first policy update.
        /// </summary>
        private readonly DefaultContollerState state_;

        public InspectorController()
        {
            InspectionEngineRegistrer.RegisterServices();
                
            tracer_ = TracerFactory.GetTracer(typeof(InspectorController));
            dataInspector_ = DIUtils.GetComponent<IDataInspector>();
            pluginManager_ = new PluginManager(tracer_);
            appMgr_ = DIUtils.GetComponent<IApplicationManager>();
            state_ = new DefaultContollerState(SecurityFeature, ProtectionStatus.NotActive); // initial status of NoConfig.
        }

        #region IAgentController implementation

        public void Init(IConfiguration serviceConfig, IConfiguration controllerConfig)
        {
            serviceConfig_ = serviceConfig;
            policyRepository_ = DIUtils.GetComponent<IReadOnlyPolicyRepository>();
            // Effective policies are recomputed only from this handler; Init itself does not call
            // UpdateEffectivePolicies_.
            policyRepository_.PolicyUpdated += PolicyUpdated_;

            var eventsDispatcher = DIUtils.GetComponent<IEventsDispatcher>();
            var endUserMessageHandler = DIUtils.GetComponent<IEndUserMessageHandler>();
            var dataControler = new DataControlPlugin(dataInspector_, tracer_, serviceConfig, eventsDispatcher, endUserMessageHandler);
            var applicationController = new ApplicationControlPlugin(tracer_, appMgr_);

            pluginManager_.AddPlugin(dataControler);
            pluginManager_.AddPlugin(applicationController);

            // Both plugins are added before Start so the plugin manager starts with them
            // registered.
            pluginManager_.Start();
            cloudStorageManager_ = new CloudStorageManager(serviceConfig);
            cloudStorageManager_.StartMonitoring();

            // Tech Preview uses dynamic plugins, no need to do smething like this
            if (!AgentEnvironmentUtils.DevMode)
            {
                pluginInstallMgr_ = new PluginInstallManager(tracer_, serviceConfig);
                pluginInstallMgr_.Start();
            }
        }

        public string Name
        {
            get { return GetType().Name; }
        }

        public string SecurityFeature
        {
            // The same identifier keys the controller's state and both policy lookups.
            get { return "$$$inspector"; }
        }

        /// <summary>
        /// No-op: cluster node information is ignored.
        /// </summary>
        public void UpdateClusterNodeInfo(Common.Cluster.ClusterNode node)
        {
        }

        public IClientState GetState()
        {
            return state_;
        }

        public void Suspend()
        {
            // in case someone calls suspend without stop, no need to close the session
            dataInspector_.ToggleSuspension(true);
        }

        public void Resume()
        {
            dataInspector_.ToggleSuspension(false);
        }

        public void Stop()
        {
            // Each part is stopped in its own try block, so a failure is logged and the remaining
            // parts are still stopped.
            try
            {
                dataInspector_.TerminateAllInspections();
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to stop data inspector");
            }

            try
            {
                pluginManager_.Stop();
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to stop plugin manager");
            }

            try
            {
                pluginInstallMgr_.Stop();
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to stop mail plugin installation manager");
            }

            try
            {
                cloudStorageManager_.StopMonitoring();
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to stop cloud storage manager");
            }
        }

        private void PolicyUpdated_(object sender, PolicyRequestHandler.PolicyUpdatedEventArgs e)
        {
            // Tech Preview uses dynamic plugins, no need to do smething like this
            if (!AgentEnvironmentUtils.DevMode)
            {
                // Outside dev mode each policy update calls Start on the plugin installer again.
                pluginInstallMgr_.Start();
            }

            UpdateEffectivePolicies_();
        }
        
        #endregion

        private void UpdateEffectivePolicies_()
        {
            var effectivePolicyType = PolicyTypes.User;
            // Convert.ToString returns an empty string for a null UserName value.
            var policies = policyRepository_.GetPolicies(StorageType.User, Convert.ToString(serviceConfig_["UserName"]), SecurityFeature);

            // Fall back to the machine policy
            if (policies == null || policies.Count == 0)
            {
                policies = policyRepository_.GetPolicies(StorageType.Machine, null, SecurityFeature);
                effectivePolicyType = PolicyTypes.Machine;
            }

            // GetState returns this state object, so callers see the updated list.
            state_.EffectivePolicies = AgentUtils.GetEffectivePolicyList(policies, SecurityFeature, effectivePolicyType);
        }
    }
}
