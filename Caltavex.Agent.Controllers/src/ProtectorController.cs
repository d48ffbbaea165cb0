/*
 * Keeps the port-and-device engine ("Simon") supplied with policies. It reads policies from the
 * policy repository, builds a publish configuration, and passes each policy through a publish
 * chain that ends in a registry sink writing under HKLM; then it tells the engine to read or
 * refresh them. Repository PolicyUpdated events, Init, Suspend, Resume and ForceUpdate all start
 * processing through PolicyUpdated_, which runs it on a worker thread under a lock with a timeout.
 * A hash of the repository snapshot and signature is stored in the machine policy key, so an
 * unchanged collection is not republished unless a flag forces it. GetState fills one shared state
 * object from engine info and from the effective policies computed during processing.
 * serviceConfig_ and simonController_ are only set in Init, and the processing and state paths
 * read both.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Common.Cluster;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Agent;

using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;
using Caltavex.Utils;
using Caltavex.Utils.Files;
using Caltavex.Utils.Crypto;

using Caltavex.SimonMessageProtocol;

using Microsoft.Win32;

namespace Caltavex
{
    /// <summary>
    /// Wrapping controller for simon and its updates/events
    /// </summary>
    public class ProtectorController : IAgentController, IStateClient, IUnmanagedPolicyUpdater
    {
        /// <summary>
        /// Lowest accepted body version per feature, used by GetPoliciesForFeature_. The static
        /// constructor fills it for the protector, encryptor and protector-agent features, which
        /// are the only features looked up in this class; the indexer throws KeyNotFoundException
        /// for any other key.
        /// </summary>
        private static readonly Dictionary<String, Int32> SUPPORTED_POLICY_VERSIONS
            = new Dictionary<String, Int32>();
        /// <summary>
        /// Subkey name that CleanRegistrySubKeys_ leaves in place when it clears a policy key.
        /// </summary>
        private const String NO_MERGE_KEY = "__NOMERGE__";
        /// <summary>
        /// Relative paths are opened under Registry.LocalMachine. The full-path variants carry the
        /// hive name and are handed to the publish config. Both user variants are format strings
        /// that take the user SID as {0}.
        /// </summary>
        private static readonly String MACHINE_POLICY_KEY_RELATIVE_PATH;
        private static readonly String USER_POLICY_KEY_RELATIVE_PATH_FORMAT;
        private static readonly String MACHINE_POLICY_KEY_FULL_PATH;
        private static readonly String USER_POLICY_KEY_FULL_PATH_FORMAT;
        /// <summary>
        /// The "Global\" prefix puts the mutex in the machine-wide namespace, so it is shared by
        /// every session and process that opens the same name. It serialises the clean-and-rewrite
        /// of the policy keys in PublishPoliciesToRegistry_.
        /// </summary>
        private const String SIMON_POLICY_UPDATE_MUTEX_NAME = "Global\\SimonPolicyUpdate";
        /// <summary>
        /// 90000 ms is 90 seconds. PolicyUpdated_ aborts the worker thread if processing has not
        /// finished by then.
        /// </summary>
        private const int POLICY_PROCESSING_TIMEOUT_MILLISECONDS = 90000;

        /// <summary>
        /// Built in the constructor from the chain returned by CreatePublishChainProvider_;
        /// ProcessPolicy_ sends every policy through it.
        /// </summary>
        private readonly PolicyPublisher publisher_;

        // Injected dependencies
        private readonly Tracer tracer_;
        /// <summary>
        /// Supplies the policy lists and dictionary items; its PolicyUpdated event is one of the
        /// triggers for processing.
        /// </summary>
        private readonly IReadOnlyPolicyRepository policyRepository_;
        /// <summary>
        /// Holds the default policy bodies and the previous disk-encryption status and progress,
        /// which persist between GetState calls.
        /// </summary>
        private readonly IDataRepository dataStorage_;
        private readonly IInspectionDataSource inspectionDataSource_;
        private readonly IEndUserMessageHandler eumHandler_;
        private readonly IEventsDispatcher eventDispatcher_;
        
        // Local dependencies
        private IPortAndDeviceController simonController_;
        /// <summary>
        /// Set in Init; supplies the user name, user id, stored encryptor revisions and the
        /// published server configuration.
        /// </summary>
        private IConfiguration serviceConfig_;
        /// <summary>
        /// Read from the service config in Init; it is one of the keys used to look up the snapshot
        /// and signature in GeneratePolicyCollectionHash_.
        /// </summary>
        private String computerName_;

        /// <summary>
        /// Written only by Suspend and Resume and read only by GeneratePublishConfig_, where
        /// Suspended turns on the publisher's suspended flag.
        /// </summary>
        private ProtectionStatus protectionStatus_;
        /// <summary>
        /// One instance is returned from every GetState call. The worker thread rewrites its
        /// effective policies, and GetState rewrites its status and encryption fields.
        /// </summary>
        private readonly ProtectorControllerState state_;
        /// <summary>
        /// Makes PolicyUpdated_ calls take turns, so only one processing thread runs at a time.
        /// </summary>
        private readonly object processPoliciesLock_ = new object();

        /// <summary>
        /// error handler for Simon wrapper error events
        /// </summary>
        /// <param name="errorData">error string</param>
        public delegate void ErrorEventHandler(String errorData);

        /// <summary>
        /// does the forced update of the device configs
        /// </summary>
        private bool forceNextUpdate_ = false;
        
        /// <summary>
        /// does the forced crawler of all the files
        /// </summary>
        private bool forcedCrawler_ = false;
		
        /// <summary>
        /// Builds the path format as the port-and-device policies key, then the latest-version key
        /// name, then "\{0}", concatenated. The machine path fills {0} with the machine subkey
        /// name; the user format keeps {0} for a SID.
        /// </summary>
        static ProtectorController()
        {
            SUPPORTED_POLICY_VERSIONS.Add(ClientServerConstants.FEATURE_PROTECTOR, ProtectorPolicyBody.Version);
            SUPPORTED_POLICY_VERSIONS.Add(ClientServerConstants.FEATURE_ENCRYPTOR, EncryptorPolicyBody.Version);
            SUPPORTED_POLICY_VERSIONS.Add(ClientServerConstants.FEATURE_PROTECTOR_AGENT, ProtectorAgentPolicyBody.Version);
            StringBuilder keyBuilder = new StringBuilder();
            keyBuilder.Append(AgentUtils.GetPortAndDevicePoliciesRegKey());
            keyBuilder.Append(PublishConstants.RegistryKeys.VerLatest);
            keyBuilder.Append(@"\{0}");
            String format = keyBuilder.ToString();

            MACHINE_POLICY_KEY_RELATIVE_PATH = String.Format(format, PublishConstants.RegistryKeys.MachinePoliciesSubKeyName);
            USER_POLICY_KEY_RELATIVE_PATH_FORMAT = format;

            // Two inserts at index 0 give "HKEY_LOCAL_MACHINE\" followed by the relative format,
            // so each full path is its relative path prefixed by the hive name.
            keyBuilder.Insert(0, @"\");
            keyBuilder.Insert(0, Registry.LocalMachine.Name);
            format = keyBuilder.ToString();
            MACHINE_POLICY_KEY_FULL_PATH = String.Format(format, PublishConstants.RegistryKeys.MachinePoliciesSubKeyName);
            USER_POLICY_KEY_FULL_PATH_FORMAT = format;
        }

        /// <summary>
        /// Resolves every injected dependency and subscribes to repository updates. The engine
        /// controller and service config are created later, in Init.
        /// </summary>
        public ProtectorController()
        {
            InspectionEngineRegistrer.RegisterServices();

            tracer_ = TracerFactory.GetTracer(typeof(ProtectorController));
            // tracer_ has to be assigned first, because CreatePublishChainProvider_ passes it to
            // the crypto service and to the registry sink.
            publisher_ = new PolicyPublisher(tracer_, CreatePublishChainProvider_());
            policyRepository_ = DIUtils.GetComponent<IReadOnlyPolicyRepository>();
            policyRepository_.PolicyUpdated += this.PolicyUpdated_;
            dataStorage_ = DIUtils.GetComponent<IDataRepository>();
            inspectionDataSource_ = DIUtils.GetComponent<IInspectionDataSource>();
            eumHandler_ = DIUtils.GetComponent<IEndUserMessageHandler>();
            eventDispatcher_ = DIUtils.GetComponent<IEventsDispatcher>();
            ICustomCommands customCommands = DIUtils.GetComponent<ICustomCommands>();
            // Forwards each server control command to the engine as its integer value. The handler
            // reads simonController_ only when a command arrives, so it relies on Init having
            // created the controller by then.
            customCommands.CustomCommandArrived +=
                delegate(ClientConstants.ServerControlCommands command) { simonController_.SendCommand((int)command); };
            // The state starts as Protected for the protector feature, until GetState reads live
            // values.
            state_ = new ProtectorControllerState(SecurityFeature, ProtectionStatus.Protected);
        }

        #region IAgentController interface implementation
        /// <summary>
        /// The order of steps matters. The config and computer name must be set before the hash is
        /// generated. CreateSimon_ must run before processing, because processing checks
        /// simonController_.Started. Policies are written to the registry before StartSimon, and
        /// that first run skips the read message if the engine is not started yet.
        /// </summary>
        public void Init(IConfiguration serviceConfig, Caltavex.Utils.Config.IConfiguration controllerConfig)
        {
            this.serviceConfig_ = serviceConfig;
            this.computerName_ = Convert.ToString(this.serviceConfig_[ClientServerConstants.COMPUTER_NAME]);

            this.CreateSimon_(serviceConfig);
            // PolicyUpdated_ does not read its arguments, so an empty id array is enough to start
            // one full processing pass. The call blocks until the pass ends or times out.
            this.PolicyUpdated_(null, new PolicyRequestHandler.PolicyUpdatedEventArgs(new uint[0]));
            this.simonController_.StartSimon();

            ILegacyAgentInitializer legacyInitializer = DIUtils.GetComponent<ILegacyAgentInitializer>();
            // HACK: 20090216: protector is being initialized before Device controller. Normally would be
            // done in Init(), but this won't work here, so in the meantime, it's done here.
            legacyInitializer.Init(simonController_);
            // Registers this instance under the IUnmanagedPolicyUpdater name, so other components
            // can reach ForceUpdate through dependency lookup.
            DIUtils.AddDependencyInstance<ProtectorController>(typeof(IUnmanagedPolicyUpdater).Name, this);
        }

        /// <summary>
        /// controller name
        /// </summary>
        public String Name { get { return this.GetType().Name; } }

        /// <summary>
        /// feature name (e.g. $$$Protector)
        /// </summary>
        public String SecurityFeature { get { return ClientServerConstants.FEATURE_PROTECTOR; } }

        public void UpdateClusterNodeInfo(ClusterNode node)
        {
            // device controller relies on Interop where this is not supported yet
        }

        /// <summary>
        /// Prefers live engine info. If the engine is not started or GetInfo fails, it falls back
        /// to a ProtectionStatus stored in the service config. If neither is available, state_
        /// keeps whatever values it already had.
        /// </summary>
        public IClientState GetState()
        {
            IConfiguration simonConfig = this.GetSimonInfo_();
            if (null != simonConfig)
            {
                // A missing key yields default(ProtectionStatus), the enum value whose number is
                // zero.
                state_.ClientState = (ProtectionStatus)GetConfigItem_(
                    simonConfig, SimonController.SimonInfoConfigKeys.ProtectionStatus, default(ProtectionStatus));
                // This is an unbox, so the stored value has to be a boxed long.
                state_.SuspensionLeft = (long)GetConfigItem_(
                    simonConfig, SimonController.SimonInfoConfigKeys.SuspensionLeft, null);

                FillHardDiskEncryptionItems_(simonConfig);
            }
            else if (this.serviceConfig_.HasItem(SecurityAgentConfigKeys.ProtectionStatus.ToString()))
            {
                // The stored value is cast straight to ProtectionStatus, so it must be a boxed
                // value of that enum.
                state_.ClientState = (ProtectionStatus)serviceConfig_[SecurityAgentConfigKeys.ProtectionStatus.ToString()];
            }

            return state_;
        }

        /// <summary>
        /// new centrinio message: suspend client
        /// </summary>
        public void Suspend()
        {
            // Only the field changes here. ForceUpdate then republishes with the hash check
            // bypassed, so the suspended flag reaches the registry even though no policy changed.
            protectionStatus_ = ProtectionStatus.Suspended;

            ForceUpdate();
        }

        /// <summary>
        /// new centrino message: resume client
        /// </summary>
        public void Resume()
        {
            protectionStatus_ = ProtectionStatus.Protected;
            ForceUpdate();
        }

        /// <summary>
        /// Stop failures are logged and not rethrown, so a failed engine stop does not propagate
        /// out of Stop.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.simonController_.StopSimon();
            }
            catch (Exception ex)
            {
                this.tracer_.Error(ex, "Failed to stop simon");
            }
        }
        #endregion

        #region IUnmanagedPolicyUpdater

        /// <summary>
        /// Force publishing updated policies to Simon
        /// </summary>
        public void ForceUpdate()
        {
            // Sets the force flag, then runs one processing pass synchronously. ProcessPolicies_
            // clears the flag once it has passed the unchanged-hash check.
            tracer_.Info("Forcing policy publishing to Simon.");
            forceNextUpdate_ = true;
            PolicyUpdated_(null, new PolicyRequestHandler.PolicyUpdatedEventArgs(new uint[0]));
        }
        #endregion

        #region Private methods

        /// <summary>
        /// process the policies on a worker thread, bounded by a timeout
        /// </summary>
        private void PolicyUpdated_(Object sender, PolicyRequestHandler.PolicyUpdatedEventArgs e)
        {
            // Each trigger creates a fresh thread and waits for it while holding the lock, so
            // callers block, and a trigger that arrives meanwhile waits its turn.
            lock (processPoliciesLock_)
            {
                Thread processPoliciesThread = new Thread(ProcessPoliciesNoThrow_);
                processPoliciesThread.Name = "ProtectorProcessPolicies";
                processPoliciesThread.Start();
                // Join returns false after POLICY_PROCESSING_TIMEOUT_MILLISECONDS. The abort
                // raises ThreadAbortException in the worker, which ProcessPoliciesNoThrow_ logs.
                // Finally blocks such as the mutex release still run, and the lock is freed for
                // the next trigger.
                if (!processPoliciesThread.Join(POLICY_PROCESSING_TIMEOUT_MILLISECONDS))
                {
                    processPoliciesThread.Abort();
                }
            }
        }

        /// <summary>
        /// Create a new controller for Simon - real implementation at release time, Mock (testing) for
        /// development time
        /// </summary>
        private void CreateSimon_(IConfiguration serviceConfig)
        {
            // DevMode selects the mock controller; otherwise the real controller gets the service
            // config, the duplicate-message lifetime, the end-user message handler and the tracer.
            if (AgentEnvironmentUtils.DevMode)
            {
                this.simonController_ = new ControllerMock();
            }
            else
            {
                this.simonController_ = new SimonController(serviceConfig,
                    AgentUtils.GetDuplicateMessageLifeDuration(),
                    eumHandler_, tracer_);
            }
            // Both controller types report through the same two events, which become dispatched
            // agent events.
            this.simonController_.SimonRunError += simonController_SimonRunError_;
            this.simonController_.SimonExitedUnexpectedly += simonController_SimonExitedUnexpectedly_;
        }

        /// <summary>
        /// eventHandler for the controller events
        /// </summary>
        /// <param name="sender">Message object</param>
        /// <param name="args">Event Arguments</param>
        private void simonController_SimonRunError_(Object sender, SimonRunErrorEventArgs args)
        {
            // Run errors are reported as internal errors whose details hold the engine's error
            // text.
            Event evt = new Event(Event.Ids.ClientInternalError, Event.Scopes.Internal);
            evt[Event.Attributes.Details] = args.Error;
            eventDispatcher_.Dispatch(evt);
        }

        /// <summary>
        /// eventHandler for the controller events when simon crashed
        /// </summary>
        /// <param name="sender">Message object</param>
        /// <param name="args">Event Arguments</param>
        private void simonController_SimonExitedUnexpectedly_(Object sender, SimonExitedUnexpectedlyEventArgs args)
        {
            Event evt = new Event(Event.Ids.ClientTampering, Event.Scopes.Tampering);
            // An unexpected engine exit is reported as tampering (the engine's process was killed),
            // not as a run error.
            evt[Event.Attributes.TamperingCode] = Event.SubIds.ProcessKilled.ToString();

            // The crash details from the controller travel with the tampering event.
            evt[Event.Attributes.Details] = args.Details;
            this.eventDispatcher_.Dispatch(evt);
        }

        /// <summary>
        /// Returns the raw boxed value, or defaultValue when the key is absent; the caller does the
        /// cast.
        /// </summary>
        private static object GetConfigItem_(IConfiguration config, String item, object defaultValue)
        {
            return config.HasItem(item) ? config[item] : defaultValue;
        }

        /// <summary>
        /// Defaults are Authenticated, progress 0 and the Min status, and they are kept when the
        /// engine reports no status. Live status and progress are used only when the agent is
        /// NotAuthenticated. Otherwise the last persisted pair is reused. Whatever is chosen is
        /// persisted again, so the pair stays fixed while authentication is Pending or
        /// Authenticated.
        /// </summary>
        private void FillHardDiskEncryptionItems_(IConfiguration protectorConfig)
        {
            AuthenticationStatus authenticationStatus = AuthenticationStatus.Authenticated;
            int encryptionProgress = 0;
            ClientConstants.HardDiskEncryptionStatus hardDiskEncryptionStatus =
                ClientConstants.HardDiskEncryptionStatus.eHardDiskEncryptionStatusMin;

            // The status arrives as a numeric string; a missing key gives null and keeps the
            // defaults.
            string hdeStatusStr = GetConfigItem_(protectorConfig, SimonController.SimonInfoConfigKeys.HDEncryptionStatus, null) as string;
            if (hdeStatusStr != null)
            {
                // Convert.ToInt32 throws on text that is not a number, and any integer converts to
                // the enum even if it has no named member.
                ClientConstants.HardDiskEncryptionStatus currentStatus =
                    (ClientConstants.HardDiskEncryptionStatus)(Convert.ToInt32(hdeStatusStr));

                // Example: the engine reports OffAuthenticationRequired. That maps to Pending, so
                // the else branch shows the status and progress persisted on an earlier call
                // instead of the live ones.
                authenticationStatus = GetAgentAuthenticationStatus_(currentStatus);

                if (AuthenticationStatus.NotAuthenticated == authenticationStatus)
                {
                    hardDiskEncryptionStatus = currentStatus;
                    encryptionProgress = Convert.ToInt32(protectorConfig[SimonController.SimonInfoConfigKeys.CrawlerProgress]);
                }
                else
                {
                    // Both values were written by earlier calls of this method; when they are
                    // empty, the defaults of Min and 0 stay.
                    string prevHED = dataStorage_.GetData("prevEncryptionStatus", false);
                    string prevProgress = dataStorage_.GetData("prevEncryptionProgress", false);

                    if (!String.IsNullOrEmpty(prevHED))
                    {
                        // Enum.Parse reads back the ToString() form stored below, which is the
                        // member name, or the number for an unnamed value.
                        hardDiskEncryptionStatus =
                            (ClientConstants.HardDiskEncryptionStatus)Enum.Parse(
                            typeof(ClientConstants.HardDiskEncryptionStatus), prevHED);
                    }

                    if (!String.IsNullOrEmpty(prevProgress))
                    {
                        encryptionProgress = Convert.ToInt32(prevProgress);
                    }
                }
            }
            state_.AuthenticationStatus = authenticationStatus;
            // Converts between two enum types by underlying number, so the two numberings have to
            // match.
            state_.EncryptionStatus = (Common.Encryptor.HardDiskEncryptionStatus)hardDiskEncryptionStatus;
            state_.EncryptionProgress = encryptionProgress;

            // True only when the value's string form is exactly "1"; a missing key gives an empty
            // string, which is false.
            state_.IsTechnicianUser = "1" == Convert.ToString(GetConfigItem_(
                protectorConfig, SimonController.SimonInfoConfigKeys.IsTechnicianUser, null));
            
            // Store the curent E2DE status for comparison, in case the status retrieval fails.
            dataStorage_.StoreData("prevEncryptionStatus", hardDiskEncryptionStatus.ToString(), true);
            // Both keys are rewritten on every call, including with the defaults when the engine
            // reported no status.
            dataStorage_.StoreData("prevEncryptionProgress", encryptionProgress.ToString(), true);
        }

        /// <summary>
        /// Max maps to Authenticated and OffAuthenticationRequired maps to Pending. Every other
        /// status, including Min, maps to NotAuthenticated, which makes the caller take the live
        /// status and progress.
        /// </summary>
        private static AuthenticationStatus GetAgentAuthenticationStatus_(ClientConstants.HardDiskEncryptionStatus hdeStatus)
        {
            if (ClientConstants.HardDiskEncryptionStatus.eHardDiskEncryptionStatusMax == hdeStatus)
            {
                return AuthenticationStatus.Authenticated;
            }
            else if (ClientConstants.HardDiskEncryptionStatus.eHardDiskEncryptionStatusOffAuthenticationRequired == hdeStatus)
            {
                return AuthenticationStatus.Pending;
            }

            return AuthenticationStatus.NotAuthenticated;
        }

        /// <summary>
        /// In DevMode the sink list stays empty, so the protector agent chain is registered with no
        /// sinks. Otherwise the sinks are added in this order, ending with the registry sink.
        /// </summary>
        private IPublishChainProvider CreatePublishChainProvider_()
        {
            IList<IPublishSink> publishSinks = new List<IPublishSink>();
            if (!AgentEnvironmentUtils.DevMode)
            {
                publishSinks.Add(new AgentProtectorConfigSink());
                // Protector doesn't need SID translation.
                publishSinks.Add(new TranslationSink(true));
                publishSinks.Add(new EncodingSink());
                // The second EncryptionSink argument is passed as null.
                publishSinks.Add(new EncryptionSink(new SecuredPolicyCryptoService(this.tracer_), null));
                publishSinks.Add(new RegistryPublishSink(tracer_));
            }

            PublishChainProvider publishProvider = new PublishChainProvider();
            // Only the agent publish type of the protector feature gets a chain; ProcessPolicy_
            // publishes with that publish type.
            publishProvider.AddChain(PolicyPublishTypes.Agent, ClientServerConstants.FEATURE_PROTECTOR, publishSinks);
            return publishProvider;
        }

        /// <summary>
        /// Entry point of the worker thread. It catches and logs everything, because an unhandled
        /// exception on a plain thread would end the process.
        /// </summary>
        private void ProcessPoliciesNoThrow_()
        {
            try
            {
                ProcessPolicies_();
            }
            catch (Exception ex)
            {
                this.tracer_.Error(ex);
            }
        }

        private void ProcessPolicies_()
        {
            this.tracer_.Info("ProcessPolicies started");

            // over all policies hash
            String policiesPollingHash = this.GeneratePolicyCollectionHash_();
            // Stays true when any bypass applies. It then makes the engine call RefreshPolicy
            // instead of ReadPolicy.
            bool outputPolicies = true;

            tracer_.Debug("forceNextUpdate_={0}, forcedCrawler_={1}", forceNextUpdate_, forcedCrawler_);
            // forcedCrawler_ still holds the value left by the previous pass. So a pass that
            // forced the encryptor crawler makes the next pass republish as well.
            if (!forceNextUpdate_ && !forcedCrawler_ && !AgentUtils.IsOutputPolicies())
            {
                outputPolicies = false;
                // The hash in the registry only equals the new one after a fully completed
                // publish, because it is cleared first and written last.
                if (ReadPolicyCollectionHash_() == policiesPollingHash)
                {
                    tracer_.Info("Policy collection hasn't changed - aborting Simon policy update");
                    // The skip path still rebuilds the effective policy list from the repository,
                    // without touching the registry or the engine.
                    GetAndUpdateEffectivePolicyState_();
                    return;
                }
            }

            // Cleared before publishing, so a forced pass that later throws does not stay forced.
            forceNextUpdate_ = false;
            List<DlpPolicy> protectorMachinePolicies = GetPoliciesForFeature_(
                StorageType.eStorageTypeMachine, null, ClientServerConstants.FEATURE_PROTECTOR);
            // Both variables point to the same list. The default policy added below is therefore
            // also passed to UpdateEffectivePolicyState_.
            List<DlpPolicy> originalProtectorMachinePolicies = protectorMachinePolicies;
            if (protectorMachinePolicies.Count == 0)
            {
                this.tracer_.Info("No protector machine policy was found! Loading default.");
                String defaultMachinePolicyBody = dataStorage_.GetData("defaultProtectorPolicy", true);
                // The default body comes from data storage, so there is always at least one
                // machine policy to publish.
                protectorMachinePolicies.Add(DlpPolicy.CreateOfflinePolicy(defaultMachinePolicyBody, true));
            }

            // Built before any publishing, because every policy published in this pass reads its
            // settings from this one config.
            IConfiguration publishConfig = this.GeneratePublishConfig_(
                GetPoliciesForFeature_(StorageType.eStorageTypeMachine, null, ClientServerConstants.FEATURE_PROTECTOR_AGENT),
                GetProcessedInspectionData_());

            List<DlpPolicy> encryptorMachinePolicies = GetPoliciesForFeature_(
                StorageType.eStorageTypeMachine, null, ClientServerConstants.FEATURE_ENCRYPTOR);

            // Runs before the registry publish because it sets the encryption and crawler flags in
            // publishConfig and writes the disk-encryption action into the protector machine
            // policies that are published next.
            PublishEncryptorPolicies_(publishConfig, encryptorMachinePolicies, protectorMachinePolicies);
            List<DlpPolicy> userProtectorPolicies =
                PublishPoliciesToRegistry_(publishConfig, protectorMachinePolicies, policiesPollingHash);

            // If the engine is not running, the registry is still written, and no message is sent
            // to the engine.
            if (!simonController_.Started)
            {
                this.tracer_.Info("Simon isn't started yet, so don't send ReadPolicy message");
            }
            else
            {
                // A non-success result throws. The exception is logged by the wrapper, and
                // UpdateEffectivePolicyState_ is skipped, so state_ keeps the previous effective
                // policies.
                SimonErrors simonError = outputPolicies ? this.simonController_.RefreshPolicy() : this.simonController_.ReadPolicy();
                if (SimonErrors.Success != simonError)
                {
                    throw new Exception("Simon failed to read policies from the registry");
                }
            }

            // Uses the user policies that were read while the mutex was held, so the state matches
            // what was written.
            UpdateEffectivePolicyState_(originalProtectorMachinePolicies, encryptorMachinePolicies, userProtectorPolicies);
            this.tracer_.Info("ProcessPolicies complete");
        }

        /// <summary>
        /// Holds the mutex while clearing the stored hash, rewriting the machine and user keys and
        /// storing the new hash. If anything throws in between, the hash stays empty and the next
        /// pass republishes.
        /// </summary>
        private List<DlpPolicy> PublishPoliciesToRegistry_(
            IConfiguration publishConfig, 
            ICollection<DlpPolicy> protectorMachinePolicies,
            string currentPoliciesHash)
        {
            // from now on do not allow registry writing of incomplete policy set ...
            Mutex mutObj = new Mutex(false, SIMON_POLICY_UPDATE_MUTEX_NAME);
            tracer_.Info("Waiting for ownership of the policy update mutex");
            try
            {
                // An AbandonedMutexException still gives this thread ownership of the mutex, so
                // publishing goes ahead after the warning.
                mutObj.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                this.tracer_.Warning("The policy update mutex has been abandoned!!");
            }

            tracer_.Info("Got ownership of the policy update mutex");
            List<DlpPolicy> userProtectorPolicies;
            try
            {
                // Clearing the hash first means an interrupted write never leaves a matching hash
                // over a partial policy set.
                PublishPoliciesHash_(string.Empty);

                PublishMachinePolicies_(publishConfig, protectorMachinePolicies);
                // The user list is fetched inside the mutex, right before it is written, and
                // returned to the caller for the state update.
                userProtectorPolicies = GetPoliciesForFeature_(
                    StorageType.eStorageTypeUser,
                    Convert.ToString(this.serviceConfig_[ClientServerConstants.USER_NAME]),
                    ClientServerConstants.FEATURE_PROTECTOR);
                PublishUserPolicies_(publishConfig, userProtectorPolicies);

                // Written only when both publish calls return. ProcessPolicy_ swallows per-policy
                // failures, so a single failed policy still lets the hash be stored.
                PublishPoliciesHash_(currentPoliciesHash);
            }
            finally
            {
                // Runs on success, on exceptions and on a thread abort, so the named mutex is not
                // left owned.
                mutObj.ReleaseMutex();
                tracer_.Info("Released the policy update mutex");
            }

            return userProtectorPolicies;
        }

        /// <summary>
        /// Inspection data is looked up by the configured user name under the inspector feature; it
        /// drives the channel flags and the external storage groups.
        /// </summary>
        private ProcessedInspectionData GetProcessedInspectionData_()
        {
            string userName = Convert.ToString(this.serviceConfig_[ClientServerConstants.USER_NAME]);
            return this.inspectionDataSource_.GetInspectionData(userName,
                ClientServerConstants.FEATURE_INSPECTOR);
        }

        /// <summary>
        /// Used on the skip path. Unlike ProcessPolicies_, it adds no default machine policy when
        /// the repository has none.
        /// </summary>
        private void GetAndUpdateEffectivePolicyState_()
        {
            List<DlpPolicy> protectorMachinePolicies = this.GetPoliciesForFeature_(
                    StorageType.eStorageTypeMachine, null, ClientServerConstants.FEATURE_PROTECTOR);
            List<DlpPolicy> userProtectorPolicies = this.GetPoliciesForFeature_(
                    StorageType.eStorageTypeUser,
                    Convert.ToString(this.serviceConfig_[ClientServerConstants.USER_NAME]),
                    ClientServerConstants.FEATURE_PROTECTOR);
            List<DlpPolicy> encryptorMachinePolicies = this.GetPoliciesForFeature_(
                    StorageType.eStorageTypeMachine, null, ClientServerConstants.FEATURE_ENCRYPTOR);
            UpdateEffectivePolicyState_(protectorMachinePolicies, encryptorMachinePolicies, userProtectorPolicies);
        }

        /// <summary>
        /// The list is rebuilt from scratch: encryptor machine entries first, then the protector
        /// entries. Any user protector policy replaces all protector machine entries; it does not
        /// merge with them.
        /// </summary>
        private void UpdateEffectivePolicyState_(
            List<DlpPolicy> protectorMachinePolicies,
            List<DlpPolicy> encryptorMachinePolicies,
            List<DlpPolicy> userProtectorPolicies)
        {
            state_.EffectivePolicies.Clear();
            // Encryptor
            state_.EffectivePolicies.AddRange(AgentUtils.GetEffectivePolicyList(encryptorMachinePolicies, ClientServerConstants.FEATURE_ENCRYPTOR, PolicyTypes.Machine));

            // Protector
            // Effective user policy overrides effective machine policy
            if (userProtectorPolicies.Count > 0)
            {
                state_.EffectivePolicies.AddRange(AgentUtils.GetEffectivePolicyList(userProtectorPolicies,
                    ClientServerConstants.FEATURE_PROTECTOR, PolicyTypes.User));
            }
            else
            {
                state_.EffectivePolicies.AddRange(AgentUtils.GetEffectivePolicyList(protectorMachinePolicies,
                    ClientServerConstants.FEATURE_PROTECTOR, PolicyTypes.Machine));
            }
        }

        /// <summary>
        /// Returns a fresh list, so callers may add to it. A null repository result gives an empty
        /// list. Policies with no body for the feature are dropped, and so are bodies older than
        /// the supported version.
        /// </summary>
        private List<DlpPolicy> GetPoliciesForFeature_(
            StorageType storageType, String principal, String feature)
        {
            List<DlpPolicy> result = new List<DlpPolicy>();

            IList<DlpPolicy> dlpPolicies =
                this.policyRepository_.GetPolicies(storageType, principal, feature);

            if (dlpPolicies == null)
            {
                return result;
            }

            int bodyVersion;

            foreach (DlpPolicy policy in dlpPolicies)
            {
                if (policy.HasBody(feature))
                {
                    // Only the out version is used; the body itself is discarded here.
                    policy.GetBody(feature, out bodyVersion);
                    // There is no upper bound, so a newer body is kept. Example: with supported
                    // version 11, a body of 10 is kept by the exception below, while 9 is dropped
                    // with a warning.
                    if (bodyVersion < SUPPORTED_POLICY_VERSIONS[feature])
                    {
                        // HACK: temporarily allow to use an outdated server. Project: PG_ProtectorAndroid
                        if (!(bodyVersion == 10 && SUPPORTED_POLICY_VERSIONS[feature] == 11))
                        {
                            this.tracer_.Warning("Ignoring out of date policy id={0}, body version={1}, name={2}",
                                policy.Id, bodyVersion, policy.Name);
                            continue;
                        }
                    }

                    // Reached for current or newer bodies, and for the version 10 body when the
                    // supported version is 11.
                    result.Add(policy);
                }
            }

            return result;
        }

        /// <summary>
        /// Compares a revision string of the encryptor policies with the one stored in the service
        /// config. A missing or changed string forces the crawler and stores the new value. With no
        /// encryptor policies, the stored string is cleared, so when policies come back the crawler
        /// is forced.
        /// </summary>
        private void PublishEncryptorPolicies_(
            IConfiguration publishConfig,
            IList<DlpPolicy> encryptorMachinePolicies,
            IEnumerable<DlpPolicy> protectorMachinePolicies)
        {
            string currentRevisions = null;
            if (serviceConfig_.HasItem(ClientServerConstants.ENCRYPTOR_POLICY_REVISIONS))
            {
                currentRevisions = (string)serviceConfig_[ClientServerConstants.ENCRYPTOR_POLICY_REVISIONS];
            }

            // Reset every pass, so the flag reflects only this pass's comparison. ProcessPolicies_
            // reads it on the next pass.
            forcedCrawler_ = false;
            if (encryptorMachinePolicies.Count > 0)
            {
                publishConfig.AcquireModificationLock();
                // Overrides the false default that AddRegistryKeyPaths_ set when the key was
                // absent.
                publishConfig[ClientServerConstants.HD_ENCRYPTION_ENABLED] = true;
                publishConfig.ReleaseModificationLock();

                if (String.IsNullOrEmpty(currentRevisions))
                {
                    forcedCrawler_ = true;
                }

                string revisions = ComputeEncryptorPoliciesRevisions_(encryptorMachinePolicies);

                // Example: revisions 3 and 7 give "3, 7, ". If the stored string is "3, 7, ",
                // nothing is forced. If 7 becomes 8, "3, 8, " differs, so the crawler is forced
                // and the new string is stored.
                if (currentRevisions != revisions)
                {
                    forcedCrawler_ = true;
                    serviceConfig_.AcquireModificationLock();
                    serviceConfig_[ClientServerConstants.ENCRYPTOR_POLICY_REVISIONS] = revisions;
                    serviceConfig_.ReleaseModificationLock();
                }
            }
            else
            {
                // An empty stored value makes the next pass with encryptor policies force the
                // crawler through the IsNullOrEmpty check.
                serviceConfig_.AcquireModificationLock();
                serviceConfig_[ClientServerConstants.ENCRYPTOR_POLICY_REVISIONS] = String.Empty;
                serviceConfig_.ReleaseModificationLock();
            }
            publishConfig.AcquireModificationLock();
            // Always written, so the publish config says explicitly whether the crawler is forced
            // on this pass.
            publishConfig[ClientServerConstants.FORCE_ENCRYPTOR_CRAWLER] = forcedCrawler_;
            publishConfig.ReleaseModificationLock();

            SecurityActions effectiveHdeAction = DlpPolicyUtils.GetHdeSecurityAction(encryptorMachinePolicies);
            tracer_.Info("Setting Encryptor policy to {0}, force crawler is {1}", effectiveHdeAction, forcedCrawler_);
            // The action derived from the encryptor list is written into the protector machine
            // policies before they are published; it is applied even when the encryptor list is
            // empty.
            DlpPolicyUtils.SetProtectorHdeSecurityAction(effectiveHdeAction, protectorMachinePolicies);
        }

        /// <summary>
        /// Despite the list's name, only each policy's Revision is collected.
        /// </summary>
        private static string ComputeEncryptorPoliciesRevisions_(ICollection<DlpPolicy> encryptorMachinePolicies)
        {
            List<uint> versionsAndTimes = new List<uint>(encryptorMachinePolicies.Count);

            foreach (DlpPolicy policy in encryptorMachinePolicies)
            {
                versionsAndTimes.Add(policy.Revision);
            }
            // Sorting makes the string independent of the order the repository returns, so the
            // same set of revisions always yields the same string.
            versionsAndTimes.Sort();

            StringBuilder sb = new StringBuilder();
            foreach (uint version in versionsAndTimes)
            {
                // Every value is followed by ", ", so the string has a trailing separator, and an
                // empty collection yields an empty string.
                sb.AppendFormat("{0}, ", version);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Publish user protector policies to registry
        /// </summary>
        private void PublishUserPolicies_(IConfiguration publishConfig, ICollection<DlpPolicy> userPolicies)
        {
            // user SID
            //
            String userSid = this.GetCurrentUserSid_();
            // Without a SID, the user key is neither cleaned nor written, so whatever is already
            // there stays.
            if (String.IsNullOrEmpty(userSid))
            {
                return;
            }

            try
            {
                String regKeyName = String.Format(USER_POLICY_KEY_RELATIVE_PATH_FORMAT, userSid);
                // Cleaned even when there are no user policies, so removing all user policies also
                // removes their subkeys.
                this.CleanRegistrySubKeys_(regKeyName);

                if (null != userPolicies && userPolicies.Count > 0)
                {
                    this.tracer_.Info("Going to process {0} user policies", userPolicies.Count);

                    publishConfig.AcquireModificationLock();
                    // The publisher reads the policy type from the shared config, so it has to be
                    // set to User before the loop.
                    publishConfig[PolicyPublisher.ConfigItems.PolicyType] = PolicyTypes.User;
                    publishConfig.ReleaseModificationLock();

                    // for now, just add it to the registry so Simon can read it
                    foreach (DlpPolicy policy in userPolicies)
                    {
                        this.tracer_.Debug("Going to process policy {0}, revision {1}", policy.Name, policy.Revision);
                        this.ProcessPolicy_(policy, publishConfig);
                    }
                }
            }
            catch (Exception ex)
            {
                this.tracer_.Error(ex, "failed to publish user policies");
                // Rethrown so that PublishPoliciesToRegistry_ skips writing the new hash.
                throw;
            }
        }

        /// <summary>
        /// Publish machine protector policies to registry
        /// </summary>
        private void PublishMachinePolicies_(IConfiguration publishConfig, ICollection<DlpPolicy> protectorMachinePolicies)
        {
            try
            {
                // The machine key is cleaned before writing, so policies left over from earlier
                // passes do not survive.
                this.CleanRegistrySubKeys_(MACHINE_POLICY_KEY_RELATIVE_PATH);

                if (null != protectorMachinePolicies && protectorMachinePolicies.Count > 0)
                {
                    this.tracer_.Info("Going to process {0} machine policies", protectorMachinePolicies.Count);

                    publishConfig.AcquireModificationLock();
                    // Switches the shared config to Machine before the loop; the user publish
                    // later switches it to User.
                    publishConfig[PolicyPublisher.ConfigItems.PolicyType] = PolicyTypes.Machine;
                    publishConfig.ReleaseModificationLock();
                    
                    // for now, just add it to the registry so Simon can read it
                    foreach (DlpPolicy policy in protectorMachinePolicies)
                    {
                        this.tracer_.Debug("Going to process policy {0}, revision {1}", policy.Name, policy.Revision);
                        this.ProcessPolicy_(policy, publishConfig);
                    }
                }
            }
            catch (Exception ex)
            {
                this.tracer_.Error(ex, "failed to publish machine policies");
                throw;
            }
        }

        /// <summary>
        /// Starts from the published server configuration when the service config has one, or from
        /// an empty memory config otherwise. It copies the service config items in, sets the base
        /// agent body and the suspended flag, then adds the inspection flags, external storage
        /// groups and registry paths.
        /// </summary>
        private IConfiguration GeneratePublishConfig_(IList<DlpPolicy> basePolicies, ProcessedInspectionData inspectionData)
        {
            IConfiguration config;
            if (this.serviceConfig_.HasItem(ClientServerConstants.PUBLISHED_SERVER_CONFIGURATION))
            {
                config = ConfigurationUtils.CreateFromString((String)this.serviceConfig_[ClientServerConstants.PUBLISHED_SERVER_CONFIGURATION]);
            }
            else
            {
                // should not happen but just in case ...
                config = new ReadWriteMemoryConfiguration();
            }

            // Released in finally, so a failure while filling the config does not leave the lock
            // held.
            config.AcquireModificationLock();
            try
            {
                // base policy per feature
                config.AddAllItems(this.serviceConfig_);
                // Only the first base policy is used; with none, the default agent body from data
                // storage is used.
                if (null != basePolicies && basePolicies.Count > 0)
                {
                    // currently only 1 Protector base policy exists per client
                    config[TranslationSink.ConfigItems.BaseAgentPolicyBodyString] = basePolicies[0].GetBody(
                        ClientServerConstants.FEATURE_PROTECTOR_AGENT).ToString();
                }
                else
                {
                    config[TranslationSink.ConfigItems.BaseAgentPolicyBodyString] = dataStorage_.GetData("defaultProtectorAgentPolicy", true);
                }

                // True only after Suspend; Resume sets Protected, which turns it back off.
                config[PolicyPublisher.ConfigItems.SuspendedBoolean] = this.protectionStatus_ == ProtectionStatus.Suspended;
            }
            finally
            {
                config.ReleaseModificationLock();
            }

            UpdateContentInspectionConfig_(config, inspectionData);
            AddExternalStorageGroups_(config, inspectionData);

            AddRegistryKeyPaths_(config);
            return config;
        }

        /// <summary>
        /// The machine key path is always set. The user key path is set only when a SID exists. The
        /// encryption flag defaults to false unless the server config or copied service items
        /// already set it.
        /// </summary>
        private void AddRegistryKeyPaths_(IConfiguration config)
        {
            config.AcquireModificationLock();
            String userSid = GetCurrentUserSid_();
            // The full paths carry the hive name because they travel inside the config rather than
            // being opened through Registry.LocalMachine.
            config[ClientServerConstants.PUBLISH_POLICY_REGMACHINEKEYNAME] = MACHINE_POLICY_KEY_FULL_PATH;
            if (!String.IsNullOrEmpty(userSid))
            {
                config[ClientServerConstants.PUBLISH_POLICY_REGUSERKEYNAME] =
                    String.Format(USER_POLICY_KEY_FULL_PATH_FORMAT, userSid); ;
            }
            // Make sure that it was not published as part of agent policy or a bootstrap config.
            if (!config.HasItem(ClientServerConstants.HD_ENCRYPTION_ENABLED))
            {
                config[ClientServerConstants.HD_ENCRYPTION_ENABLED] = false;
            }
            config.ReleaseModificationLock();
        }

        /// <summary>
        /// Walks every external-storage data security rule and collects the "GroupName" context
        /// predicates. For each predicate it looks up the value definition and adds the first
        /// returned item's public info; duplicates are not removed.
        /// </summary>
        private void AddExternalStorageGroups_(IConfiguration config, ProcessedInspectionData inspectionData)
        {
            List<String> customGroups = new List<String>();
            IDictionary<ClassificationRule,IList<AgentDataSecurityRule>> dataSecurityRules =
                inspectionData.GetAllDataSecurityRulesForChannel(Channels.ExternalStorage, null);

            foreach (IList<AgentDataSecurityRule> rules in dataSecurityRules.Values)
            {
                foreach (AgentDataSecurityRule rule in rules)
                {
                    List<ContextPredicate> matchingPreds = new List<ContextPredicate>();
                    FindContextPredicate_(rule.Predicate, "GroupName", matchingPreds);
                    foreach (ContextPredicate pred in matchingPreds)
                    {
                        bool isListFullyLoaded;
                        IList<DefItem> items = policyRepository_.GetAllDictionaryItems(
                            pred.ParameterValuesDefinition.Id, 0, 1, out isListFullyLoaded);
                        // Only the first returned item, items[0], is used for each predicate.
                        customGroups.Add(items[0].PublicInfo);
                    }
                }
            }

            config.AcquireModificationLock();
            // Always written, so an empty list is published when there are no matching predicates.
            config[PolicyPublisher.ConfigItems.ExternalStorageCustomGroups] = customGroups;
            config.ReleaseModificationLock();
        }

        /// <summary>
        /// Depth-first: a predicate is checked before its children, and complex predicates are
        /// descended recursively. Matches are appended in tree order.
        /// </summary>
        private static void FindContextPredicate_(
            BasePredicate pred, string contextParam, ICollection<ContextPredicate> matchingPreds)
        {
            ContextPredicate contextPred = pred as ContextPredicate;
            if (contextPred != null && contextPred.ContextParameter == contextParam)
            {
                matchingPreds.Add(contextPred);
            }

            // Checked on its own rather than as an else, so a predicate of both kinds would be
            // tested for a match and also descended.
            ComplexPredicate complexPred = pred as ComplexPredicate;
            if (complexPred != null)
            {
                foreach (BasePredicate child in complexPred.Children)
                {
                    FindContextPredicate_(child, contextParam, matchingPreds);
                }
            }
        }

        /// <summary>
        /// Queries ten channels. The Sahara driver flag equals the external-storage flag, and
        /// process filtering is on when any of the other nine channels is monitored. Example: if
        /// only Web is monitored, Sahara is false, process filtering is true and cloud storage is
        /// false.
        /// </summary>
        private void UpdateContentInspectionConfig_(IConfiguration config, ProcessedInspectionData inspectionData)
        {
            bool externalStorageNeedsInspection = inspectionData.ChannelRequiresMonitoring(Channels.ExternalStorage);
            tracer_.Info("External storage inspection enabled: {0}", externalStorageNeedsInspection);

            bool networkPrintersNeedsInspection = inspectionData.ChannelRequiresMonitoring(Channels.NetworkPrinter);
            tracer_.Info("Network printer inspection enabled: {0}", networkPrintersNeedsInspection);

            bool localPrintersNeedsInspection = inspectionData.ChannelRequiresMonitoring(Channels.LocalPrinter);
            tracer_.Info("Local printer inspection enabled: {0}", localPrintersNeedsInspection);

            bool applicationGroupsNeedInspection = inspectionData.ChannelRequiresMonitoring(Channels.ApplicationGroup);
            tracer_.Info("Application groups inspection enabled: {0}", applicationGroupsNeedInspection);

            bool webNeedsInspection = inspectionData.ChannelRequiresMonitoring(Channels.Web);
            tracer_.Info("Web inspection enabled: {0}", webNeedsInspection);

            bool wpdNeedsInspection = inspectionData.ChannelRequiresMonitoring(Channels.WPD);
            tracer_.Info("WPD inspection enabled: {0}", wpdNeedsInspection);

            bool networkShareNeedsInspection = inspectionData.ChannelRequiresMonitoring(Channels.NetworkShare);
            tracer_.Info("Network Share inspection enabled: {0}", networkShareNeedsInspection);

            bool ftpNeedsInspection = inspectionData.ChannelRequiresMonitoring(Channels.FTP);
            tracer_.Info("FTP inspection enabled: {0}", ftpNeedsInspection);

            bool emailNeedsInspection = inspectionData.ChannelRequiresMonitoring(Channels.Email);
            tracer_.Info("E-Mail inspection enabled: {0}", emailNeedsInspection);

            bool cloudStorageNeedsInspection = inspectionData.ChannelRequiresMonitoring(Channels.CloudStorage);
            tracer_.Info("Cloud Storage inspection enabled: {0}", cloudStorageNeedsInspection);

            bool saharaNeedsDriver = externalStorageNeedsInspection;
            tracer_.Info("Sahara inspection enabled: {0}", saharaNeedsDriver);

            bool processFilteringNeedsInspection =
                applicationGroupsNeedInspection  ||
                networkPrintersNeedsInspection   ||
                localPrintersNeedsInspection     ||
                webNeedsInspection               ||
                wpdNeedsInspection               ||
                networkShareNeedsInspection      ||
                ftpNeedsInspection               ||
                emailNeedsInspection             ||
                cloudStorageNeedsInspection;
            tracer_.Info("Process filtering enabled: {0}", processFilteringNeedsInspection);

            config.AcquireModificationLock();

            try
            {
                config["SaharaInspectionEnabledBoolean"] = saharaNeedsDriver;
                config["ProcessFilteringEnabledBoolean"] = processFilteringNeedsInspection;
                // Cloud storage also counts toward process filtering above; this item is its own
                // separate flag.
                config["CloudStorageInspectionEnabled"] = cloudStorageNeedsInspection;

                // When external storage is allowed, content inspection is switched off in the
                // global policy body. This branch expects "globalPolicyBody" to exist in the
                // config as a string.
                if (inspectionData.IsChannelAllowed(Channels.ExternalStorage, null))
                {
                    SettingsPolicyBody baseAgentPolicy =
                        new SettingsPolicyBody((string)config["globalPolicyBody"]);
                    baseAgentPolicy[SettingsPolicyProperties.ContentInspection.ContentInspectionEnabled.ToString()] = false;
                    config["globalPolicyBody"] = baseAgentPolicy.ToString();
                }
            }
            finally
            {
                config.ReleaseModificationLock();
            }
        }

        /// <summary>
        /// process policy of user or machine, and push result to simon
        /// </summary>
        private void ProcessPolicy_(DlpPolicy policy, IConfiguration config)
        {
            try
            {
                IConfiguration resultConfig;
                // Publishing goes through the agent chain registered in
                // CreatePublishChainProvider_; the result config is not used.
                this.publisher_.PublishPolicy(config, PolicyPublishTypes.Agent, policy, out resultConfig);
            }
            catch (Exception ex)
            {
                // Failures are logged per policy and swallowed, so one bad policy does not stop
                // the rest of the loop.
                this.tracer_.Error(ex, "Failed to publish policy: {0}, revision: {1}", policy.Name, policy.Revision);
            }
        }

        /// <summary>
        /// Clean all regSubkeys
        /// </summary>
        private void CleanRegistrySubKeys_(string keyName)
        {
            // Opens the key for writing under HKLM. A missing key is treated as already clean.
            // Every direct subkey is deleted except the no-merge key and the policies subkey, and
            // the handle is closed in finally.
            tracer_.Info("deleting reg key {0}\\{1}", Registry.LocalMachine.Name, keyName);
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(keyName, true);
                if (null == regKey) //key not exists
                {
                    return;
                }

                foreach (String keyNameForDel in regKey.GetSubKeyNames())
                {
                    if (keyNameForDel != NO_MERGE_KEY && keyNameForDel != PublishConstants.RegistryKeys.DlpPoliciesSubKeyName)
                    {
                        // With throwOnMissingSubKey false, a subkey that has already gone is
                        // ignored.
                        regKey.DeleteSubKey(keyNameForDel, false);
                    }
                }
            }
            finally
            {
                if (null != regKey)
                {
                    regKey.Close();
                }
            }
        }

        /// <summary>
        /// Generate a hash representing the contents of the policies
        /// </summary>
        private string GeneratePolicyCollectionHash_()
        {
            // local user name/Id
            String userId = null;
            // USER_ID and USER_NAME are optional; a missing item passes null into the snapshot and
            // signature lookups.
            if (this.serviceConfig_.HasItem(ClientServerConstants.USER_ID))
            {
                userId = Convert.ToString(this.serviceConfig_[ClientServerConstants.USER_ID]);
            }

            String userName = null;
            if (this.serviceConfig_.HasItem(ClientServerConstants.USER_NAME))
            {
                userName = Convert.ToString(this.serviceConfig_[ClientServerConstants.USER_NAME]);
            }

            // The hash covers the pool's snapshot number and signature for this computer and user,
            // not the policy bodies themselves.
            int snapshot = PolicyUpdaterSessionPool.Instance.GetSnapshot(this.computerName_, userId, userName);
            byte[] signature = PolicyUpdaterSessionPool.Instance.GetSignature(this.computerName_, userId, userName);
            
            // Example: snapshot 42 with no signature gives "42:". With a signature, its Base64
            // text follows the colon.
            string toComputeHashOn = String.Format("{0}:{1}", 
                snapshot,
                signature == null ? String.Empty : Convert.ToBase64String(signature));

            return BasicCryptoUtils.ComputeHash64(toComputeHashOn);
        }

        private string ReadPolicyCollectionHash_()
        {
            try
            {
                // Opened read-only at the same relative machine path that PublishPoliciesHash_
                // writes to.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MACHINE_POLICY_KEY_RELATIVE_PATH))
                {
                    if (key == null)
                    {
                        return String.Empty;
                    }
                    // A missing value gives the empty-string default. A value that is not a string
                    // makes the cast throw, and the catch below also returns an empty string.
                    return (string)key.GetValue(PublishConstants.PoliciesHash, string.Empty);
                }
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Failed reading policies hash from registry");
                return String.Empty;
            }
        }

        /// <summary>
        /// publish to registry the hash code for all policies 
        /// </summary>
        /// <param name="policiesHash">hash code</param>
        private void PublishPoliciesHash_(string policiesHash)
        {
            try
            {
                // CreateSubKey opens the key for writing and creates it if it is missing, so the
                // first publish also creates the machine key.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MACHINE_POLICY_KEY_RELATIVE_PATH))
                {
                    if (key != null)
                    {
                        tracer_.Info("Writing policies hash to registry: {0}", policiesHash);
                        // Called with an empty string to invalidate the stored hash before
                        // writing, and with the new hash after writing.
                        key.SetValue(PublishConstants.PoliciesHash, policiesHash);
                    }
                }
            }
            catch (Exception ex)
            {
                // Not rethrown: a failed write leaves the old or empty hash, which at worst causes
                // one more full publish.
                tracer_.Error(ex, "Failed publishing policies hash to registry");
                // do not throw
            }
        }

        /// <summary>
        /// get current user SID
        /// </summary>
        /// <returns>user SID in string format</returns>
        private string GetCurrentUserSid_()
        {
            // The configured USER_ID serves as the SID; when it is absent, the empty string makes
            // callers skip the user key.
            if (!serviceConfig_.HasItem(ClientServerConstants.USER_ID))
            {
                return String.Empty;
            }
            return Convert.ToString(serviceConfig_[ClientServerConstants.USER_ID]);
        }

        /// <summary>
        /// get current information from Simon
        /// </summary>
        private IConfiguration GetSimonInfo_()
        {
            // Returns null when the engine is not started or GetInfo fails; GetState then falls
            // back to the service config.
            if (!simonController_.Started)
            {
                tracer_.Warning("Simon isn't started yet - GetInfo will fail.");
                return null;
            }
            IConfiguration simonConfig;
            if (SimonErrors.Success != simonController_.GetInfo(out simonConfig))
            {
                tracer_.Error("GetInfo failed");
                return null;
            }

            return simonConfig;
        }
        #endregion
    }
}
