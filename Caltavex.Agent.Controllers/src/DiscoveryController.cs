/*
 * Runs a file-discovery scan on a background thread, driven by the single effective discovery
 * policy and by a settings-update command. Policy updates, commands and Stop are serialized by
 * policyProcessingLock_. Under that lock they read the persisted ScanState, policy id and rescan
 * revision from dataStorage_, then start a new scan, resume an unfinished one, or stop and clear
 * the stored details. The scan thread runs FileDiscoveryManager.Scan, then takes the same lock to
 * log the end and store Complete. Because state is persisted, a scan left as Scanning is resumed
 * by the next policy update if the policy is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Caltavex.Common.Cluster;
using Caltavex.Common.Events;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;
using static ClientConstants;

using IRawBytesRepository = Caltavex.Utils.IRawBytesRepository;

namespace Caltavex
{
	public class DiscoveryController : IAgentController, IStateClient
	{
		/// <summary>
		/// Persisted by name under DiscoveryScanState; a missing stored value is read as NoPolicy.
		/// </summary>
		private enum ScanState
		{
			NoPolicy,
			Scanning,
			Complete
		}

		IDataRepository dataStorage_;
		/// <summary>
		/// Taken by policy processing, command handling, Stop and the scan thread's completion
		/// step, so only one of them changes the stored scan state at a time.
		/// </summary>
		readonly object policyProcessingLock_ = new object();
		Tracer tracer_;
		IDataInspector dataInspector_;
		IConfiguration config_;
		IReadOnlyPolicyRepository policyRepository_;
		IEventsDispatcher eventDispatcher_;
		ICustomCommands commandsHandler_;
		DefaultContollerState state_;
		IRawBytesRepository rawBytesRepository_;

		#region scan details

		Thread runThread_;
		/// <summary>
		/// Set after a thread starts; cleared either by StopScanThread_ or by the thread's own
		/// finally block.
		/// </summary>
		bool isRunning_;

		#endregion

		#region Constructors and public methods

		/// <summary>
		/// Resolves dependencies and subscribes to command and policy events; no scan starts until
		/// one of those events arrives.
		/// </summary>
		public DiscoveryController()
		{
			InspectionEngineRegistrer.RegisterServices();
			tracer_ = TracerFactory.GetTracer(typeof (DiscoveryController));

			dataStorage_ = DIUtils.GetComponent<IDataRepository>();
			eventDispatcher_ = DIUtils.GetComponent<IEventsDispatcher>();
			dataInspector_ = DIUtils.GetComponent<IDataInspector>();
			commandsHandler_ = DIUtils.GetComponent<ICustomCommands>();
			commandsHandler_.CustomCommandArrived += ProcessCommand_;
			rawBytesRepository_ = AgentUtils.CreateRawBytesRepository();

			policyRepository_ = DIUtils.GetComponent<IReadOnlyPolicyRepository>();
			policyRepository_.PolicyUpdated += PolicyUpdated_;
            state_ = new DefaultContollerState(SecurityFeature, ProtectionStatus.Protected);
        }

		#region IAgentController implementation

		/// <summary>
		/// Only the service configuration is kept; it is later passed to each FileDiscoveryManager.
		/// </summary>
		public void Init(IConfiguration serviceConfig, IConfiguration controllerConfig)
		{
			config_ = serviceConfig;
		}

        
        public string Name
		{
			get { return GetType().Name; }
		}

		public string SecurityFeature
		{
			get { return SecurityFeatureIds.Discovery; }
		}

		

		/// <summary>
		/// Triggered on change of cluster info (host became master, slave, active or unknown)
		/// </summary>
		public void UpdateClusterNodeInfo(ClusterNode node)
		{
			// do nothing
		}

		public IClientState GetState()
		{
			return state_;
		}

		public void Suspend()
		{
			dataInspector_.ToggleSuspension(true);
		}

		public void Resume()
		{
			dataInspector_.ToggleSuspension(false);
		}

		/// <summary>
		/// Inspector termination runs first, and a failure there is only logged, so the thread
		/// still gets stopped. The stored state is not changed, so a Scanning state resumes on the
		/// next policy update.
		/// </summary>
		public void Stop()
		{
			try
			{
				dataInspector_.TerminateAllInspections();
			}
			catch (Exception exception)
			{
				tracer_.Error(exception, "Failed to stop data inspector");
			}

			lock (policyProcessingLock_)
			{
				StopScanThread_();
			}
		}

		/// <summary>
		/// Only DiscoverySettingsUpdate is handled. It restarts the scan with a null policy, so the
		/// stored policy details stay as they are while progress is reset. With no policy stored,
		/// it does nothing.
		/// </summary>
		void ProcessCommand_(ServerControlCommands command)
		{
			switch (command)
			{
				case ServerControlCommands.DiscoverySettingsUpdate:
					lock (policyProcessingLock_)
					{
						ScanState scanState = GetScanState_();
						if (scanState != ScanState.NoPolicy)
						{
							StartScan_(scanState, null);
						}
					}
					break;
			}
		}

		#endregion

		#region Policy handling

		DlpPolicy GetPolicy_()
		{
			try
			{
				// EffectivePolicies is updated before the count checks, so the reported state
				// matches even an empty list. More than one policy throws, and the catch below
				// turns that into null, which ProcessPolicies_ treats as having no policy.
				IList<DlpPolicy> effectivePolicies = policyRepository_.GetPolicies(StorageType.User, null, SecurityFeatureIds.Discovery);
				state_.EffectivePolicies = AgentUtils.GetEffectivePolicyList(effectivePolicies, SecurityFeatureIds.Discovery, PolicyTypes.User);
				
				if (effectivePolicies.Count == 0)
				{
					return null;
				}
				if(effectivePolicies.Count > 1)
				{
					throw new Exception("More than one Discovery policy applied");
				}

				return effectivePolicies[0];
			}
			catch (Exception e)
			{
				// Any failure, including from GetPolicies, is reported and mapped to null rather
				// than propagated.
				DIUtils.GetComponent<IErrorReportingService<string>>().ReportError(
					new ErrorReportingArgs<string>(
						SecurityFeatureIds.POLICY_FORMAT_ERROR_ID, e, "Discovery Controller cannot get the effective policy"));
				return null;
			}
		}
      
		void PolicyUpdated_(object sender, PolicyRequestHandler.PolicyUpdatedEventArgs e)
		{
			lock (policyProcessingLock_)
				ProcessPolicies_();
		}

		/// <summary> Main flow to handle discovery policy update.
		/// 1. Check current policy.
		/// 2. Manage current action - if any - according to policy.
		/// </summary>
		void ProcessPolicies_()
		{
			tracer_.Info("ProcessPolicies started");

			DlpPolicy policy = GetPolicy_();

			ScanState scanState = GetScanState_();
			if (policy == null)
			{
				tracer_.Info("no discovery policy");
				// StopScan_ acts only when the stored state is Scanning.
				StopScan_(scanState);
				// Both Scanning and Complete have stored details to clear; NoPolicy has none.
				if (scanState != ScanState.NoPolicy)
				{
					DeleteScanDetails_();
					StoreScanState_(ScanState.NoPolicy);
				}
			}
			else
			{
				// GetSettings_ rethrows after reporting, and nothing here catches it, so a
				// malformed policy propagates to the PolicyUpdated_ caller.
				DiscoveryPolicySettings policySettings = GetSettings_(policy);
				string scannedPolicyId = dataStorage_.GetData(DataRepositoryKeys.DiscoveryPolicyId.ToString(), false);
				string storedPolicyRescanRevision =
				    dataStorage_.GetData(DataRepositoryKeys.DiscoveryRescanRevision.ToString(), false);
				
                // Restarts when the stored id is missing or different, or the stored rescan
                // revision is missing or different. Example: same id, stored "3", settings 4 gives
                // a restart; settings 3 gives none. Short-circuiting means UInt32.Parse runs only
                // on a non-null stored value, and it throws on non-numeric text.
                bool isRestartScan =
                    (scannedPolicyId == null || !policy.Id.ToString().Equals(scannedPolicyId) ||  //policy has changed
                     storedPolicyRescanRevision == null || !(policySettings.RescanRevision == UInt32.Parse(storedPolicyRescanRevision))); //Rescan needed

                if (isRestartScan)
				{
				    //another policy override
					StartScan_(scanState, policy);
				}
                else if (!isRunning_ && scanState == ScanState.Scanning)
				{
					tracer_.Info("resuming scan");
				    // Resumes without resetting progress or logging a start event. A stored
				    // Complete state with an unchanged policy starts nothing.
				    StartScanThread_();
				}
			}

			tracer_.Info("ProcessPolicies complete");
		}

		#endregion

		#region Scan methods

		/// <summary>
		/// Stop current operation, start a new scan.
		/// </summary>
		void StartScan_(ScanState scanState, DlpPolicy policy)
		{
			// Uses the state that the caller read under the lock.
			StopScan_(scanState);
			
			tracer_.Info("starting new scan");

			// Stored before SendLog_, so the start event carries the new policy's name, id and
			// revisions. A null policy keeps the previously stored values.
			if (policy != null)
				StoreScanDetails_(policy);

			SendLog_(Event.Ids.ClientDiscoveryScanStart);

			ResetScanProgress_();

			//We want to start the scan even if discovery is stopped, SEC-7140
			StartScanThread_();
		}

		void StopScan_(ScanState scanState)
		{
			if (scanState == ScanState.Scanning)
			{
				StopScanThread_();
				SendLog_(Event.Ids.ClientDiscoveryScanStopped);
			}
		}

		#endregion

		#region Scan thread functions

		void StartScanThread_()
		{
			// Callers either stop the thread first or check isRunning_, so this throw guards
			// against a second live thread.
			if (isRunning_)
				throw new Exception("Attempt to run scan while a previous scan is still running");

			runThread_ = new Thread(ScanThreadFunc_);
			runThread_.Name = "DiscoveryCrawlerRunThread";
			runThread_.IsBackground = true;
			runThread_.Priority = ThreadPriority.Lowest;
			runThread_.Start();

			// Every caller holds policyProcessingLock_, so the thread's Complete write, which
			// needs the same lock, cannot happen before this Scanning write and be overwritten by
			// it.
			StoreScanState_(ScanState.Scanning);
			isRunning_ = true;
		}

		void StopScanThread_()
		{
			if (!isRunning_)
				return;

			tracer_.Info("Stopping current scan");
			// Raises ThreadAbortException in the scan thread, where it is caught below. Join then
			// waits until the thread's finally block has run.
			runThread_.Abort();
			runThread_.Join();
			runThread_ = null;
			isRunning_ = false;
		}

		void ScanThreadFunc_()
		{
			try
			{
				// Failing to lower scheduling priority only logs a warning; the scan still runs.
				SchedulerUtils.SetCurrentThreadPriority(SchedulerPriority.Lowest, SchedulerIOPriority.Low);
			}
			catch (Exception exc)
			{
				tracer_.Warning(exc, "Could not set discoverer thread to low priority. Scan will continue with default priority.");
			}

			try
			{
				// A new manager is built for each run, sharing this controller's inspector,
				// configuration, dispatcher, repository and tracer.
				FileDiscoveryManager fileDiscovery = new FileDiscoveryManager(dataInspector_, config_, eventDispatcher_, rawBytesRepository_, tracer_);
				fileDiscovery.Scan();

				// Keeps the end event and the Complete state together, relative to policy
				// processing.
				lock (policyProcessingLock_)
				{
					SendLog_(Event.Ids.ClientDiscoveryScanEnd);
					StoreScanState_(ScanState.Complete);
				}
			}
			catch (ThreadAbortException)
			{
				tracer_.Info("Scan stopped, exiting scan thread");
			}
			catch (Exception e)
			{
				tracer_.Error(e);
			}
			finally
			{
				// Cleared on every exit, so the resume check in ProcessPolicies_ sees no live
				// thread.
				isRunning_ = false;
			}
		}

		#endregion

		#region Scan details management - writing to persistent storage and retrieving from such storage

		/// <summary>
		/// The file limit is stored as LogLimit when IsToLimitLogs is set, otherwise as "-1".
		/// </summary>
		void StoreScanDetails_(DlpPolicy policy)
		{
			DiscoveryPolicySettings settings = GetSettings_(policy);

			dataStorage_.StoreData(DataRepositoryKeys.DiscoveryPolicyName.ToString(), policy.Name, true);
			dataStorage_.StoreData(DataRepositoryKeys.DiscoveryPolicyId.ToString(), policy.Id.ToString(), true);
			dataStorage_.StoreData(DataRepositoryKeys.DiscoveryPolicyRevision.ToString(), policy.Revision.ToString(), true);
			dataStorage_.StoreData(DataRepositoryKeys.DiscoveryRescanRevision.ToString(), settings.RescanRevision.ToString(), true);
			dataStorage_.StoreData(DataRepositoryKeys.DiscoveryMaxNumberOfFilesToScan.ToString(), settings.IsToLimitLogs ? settings.LogLimit.ToString() : "-1", true);
		}

        /// <summary>
        /// Also removes the scanned-files count, which is written by ResetScanProgress_ rather than
        /// StoreScanDetails_.
        /// </summary>
        void DeleteScanDetails_()
        {
            dataStorage_.DeleteData(DataRepositoryKeys.DiscoveryPolicyName.ToString());
            dataStorage_.DeleteData(DataRepositoryKeys.DiscoveryPolicyId.ToString());
            dataStorage_.DeleteData(DataRepositoryKeys.DiscoveryPolicyRevision.ToString());
            dataStorage_.DeleteData(DataRepositoryKeys.DiscoveryRescanRevision.ToString());
            dataStorage_.DeleteData(DataRepositoryKeys.DiscoveryMaxNumberOfFilesToScan.ToString());
            dataStorage_.DeleteData(DataRepositoryKeys.DiscoveryScannedFiles.ToString());
        }

		ScanState GetScanState_()
		{
			string scanStateStr = dataStorage_.GetData(DataRepositoryKeys.DiscoveryScanState.ToString(), false);
			// A stored value that is not a ScanState name makes Enum.Parse throw
			// ArgumentException.
			ScanState scanState = scanStateStr == null? ScanState.NoPolicy: (ScanState)Enum.Parse(typeof(ScanState), scanStateStr);
			tracer_.Info("got scanState: " + scanState);
			return scanState;
		}

		void StoreScanState_(ScanState scanState)
		{
			dataStorage_.StoreData(DataRepositoryKeys.DiscoveryScanState.ToString(), scanState.ToString(), true);
		}

		void ResetScanProgress_()
		{
			// Clears the current file and stores a scanned count of "0".
			AgentUtils.SetCurrentDiscoveryFileScanned(string.Empty);
			dataStorage_.StoreData(DataRepositoryKeys.DiscoveryScannedFiles.ToString(), 0.ToString(), true);
		}

		#endregion

		#region Utility functions

		/// <summary>
		/// Returns null for a null policy. A policy without a discovery body, or a body of another
		/// type, is reported and the exception is rethrown.
		/// </summary>
		static DiscoveryPolicySettings GetSettings_(DlpPolicy policy)
		{
			try
			{
				if (policy == null)
				{
					return null;
				}

				if (!policy.HasBody(SecurityFeatureIds.Discovery))
				{
					throw new ArgumentException("policy is not a discovery Policy");
				}

				return ((DiscoveryPolicyBody)policy.GetBody(SecurityFeatureIds.Discovery)).Settings;
			}
			catch (Exception e)
			{
				DIUtils.GetComponent<IErrorReportingService<string>>().ReportError(
					new ErrorReportingArgs<string>(
						SecurityFeatureIds.POLICY_FORMAT_ERROR_ID, e, "Discovery Controller cannot parse the effective policy"));
				throw;
			}
		}

		/// <summary>
		/// Every attribute is read from storage, so events reflect the last stored details; the
		/// rescan revision goes into Details.
		/// </summary>
		void SendLog_(Event.Ids id)
		{
			Event evt = new Event(id, Event.Scopes.Data);
			
			evt[Event.Attributes.PolicyName] = dataStorage_.GetData(DataRepositoryKeys.DiscoveryPolicyName.ToString(), false);
			evt[Event.Attributes.PolicyId] = dataStorage_.GetData(DataRepositoryKeys.DiscoveryPolicyId.ToString(), false);
			evt[Event.Attributes.PolicyRevision] = dataStorage_.GetData(DataRepositoryKeys.DiscoveryPolicyRevision.ToString(), false);
			evt[Event.Attributes.Details] = dataStorage_.GetData(DataRepositoryKeys.DiscoveryRescanRevision.ToString(), false);

			eventDispatcher_.Dispatch(evt);
		}

	    

		#endregion

		#endregion
	}
}
