/*
 * Runs a policy update on a background thread and reports the outcome through events.
 * BeginUpdatePolicy creates a session context, clears the shared PolicyUpdaterSessionPool,
 * registers the new session and starts a thread on UpdatePolicies_. UpdatePolicies_ builds a
 * web-service provider and a registry provider, in that order, and hands them to UpdateRunner.
 * UpdateRunner records the pool's request signature and snapshot when it is constructed. It
 * commits a provider's policies only if no newer machine request was recorded and the session was
 * not aborted. UpdateCompleted or UpdateFailed is then raised on that worker thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Config;
using Caltavex.Utils.DataTunnel;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	public class PolicyUpdater : IPolicyUpdater, IDisposable
	{
		public static readonly string LastPolicyUpdateStoreKey = "LastPolicyUpdateStoreKey";

		/// <summary>
		/// Class that runs the policy update logic. To be run in a seperate thread
		/// </summary>
		class UpdateRunner
		{   
			readonly Tracer tracer_;
			readonly IConfiguration config_;
			readonly IList<IPolicyUpdateProvider> providers_;
			readonly PolicyUpdaterSessionPool sessionPool_;
			readonly PolicyUpdaterSessionContext sessionContext_;
			readonly IReadWritePolicyRepository policyDataSource_;
			readonly string computerName_;
			/// <summary>
			/// Request signatures and snapshots captured at construction, for the user request and
			/// for the machine request (null SID and name); CheckRequestMostRecent_ compares them
			/// with the pool's current values just before committing.
			/// </summary>
			readonly byte[] userRequestSignature_;
			readonly int userRequestSnapshot_;
			readonly byte[] machineRequestSignature_;
			readonly int machineRequestSnapshot_;

			/// <summary>
			/// Initializes a new instance of <see cref="PolicyUpdater.UpdateRunner"/> class.
			/// </summary>
			/// <param name="tracer">The tracer</param>
			/// <param name="config">The configuration</param>
			/// <param name="providers">A collection of policy providers</param>
			/// <param name="sessionContext">The policy update session context</param>
			/// <param name="policyDataSource">The policy data source</param>
			public UpdateRunner(Tracer tracer, IConfiguration config,
								IList<IPolicyUpdateProvider> providers,
								PolicyUpdaterSessionContext sessionContext,
								IReadWritePolicyRepository policyDataSource)
			{
				tracer_ = tracer;
				config_ = config;
				providers_ = providers;
				sessionContext_ = sessionContext;
				// The singleton pool is the same instance PolicyUpdater uses, so every runner
				// reads and locks the same request state.
				sessionPool_ = PolicyUpdaterSessionPool.Instance;
				policyDataSource_ = policyDataSource;
				computerName_ = Convert.ToString(config_["ComputerName"]);
				// Request state is recorded before any provider fetches, so later requests can be detected.
				userRequestSignature_ = sessionPool_.GetSignature(computerName_, sessionContext_.UserSID, sessionContext_.UserName);
				userRequestSnapshot_ = sessionPool_.GetSnapshot(computerName_, sessionContext_.UserSID, sessionContext_.UserName);
				machineRequestSignature_ = sessionPool_.GetSignature(computerName_, null, null);
				machineRequestSnapshot_ = sessionPool_.GetSnapshot(computerName_, null, null);
			}

			/// <summary>
			/// Runs the providers in order and commits the policies of the first one that delivers them
			/// </summary>
			/// <param name="updatedBodies">providers set this values</param>
			public ProviderReturnValues Run(out ICollection<string> updatedBodies)
			{
				// Stays null unless a provider's policies are committed, so callers see null on
				// every non-success path.
				updatedBodies = null;

				tracer_.Info("Policy Updater started a run");

				// Providers are tried in list order; UpdatePolicies_ puts the web-service provider
				// first and the registry provider second.
				foreach (IPolicyUpdateProvider provider in providers_)
				{
					try
					{
						ProviderReturnValues status = provider.GetPoliciesAndDefinitions();
						// Fail or RetryLater ends the whole run without trying the remaining
						// providers; only DenialAtSource falls through to the next one.
						if (status == ProviderReturnValues.Fail || status == ProviderReturnValues.RetryLater)
						{
							return status;
						}

						if (status == ProviderReturnValues.DenialAtSource)
						{
							continue;
						}

						// The staleness check, abort check, commit and post-processing all run
						// under the pool's SyncObject, so no other code holding that lock can
						// interleave with them.
						lock (sessionPool_.SyncObject)
						{
							// A newer machine request makes this run yield RetryLater instead of
							// committing possibly outdated results.
							if (CheckSessionWasPreceded_(provider))
							{
								return ProviderReturnValues.RetryLater;
							}
							
							if (sessionPool_.ShouldAbort(sessionContext_.SessionId))
							{
								tracer_.Info("Policy update session was aborted after definitions were fetched and before committing all.");
								return ProviderReturnValues.RetryLater;
							}

							// The commit returns the names of the updated bodies, which
							// UpdatePolicies_ passes to UpdateCompleted.
							updatedBodies = policyDataSource_.CommitPoliciesAndDefinitions(provider, sessionContext_.UserSID);

							PostProcess_(provider);
						}

						// Completed is set only on this success path; failures and aborts leave
						// the state as it was.
						sessionContext_.SessionState = PolicyUpdaterSessionContext.SessionStates.Completed;
						return ProviderReturnValues.Success;
					}
					catch (Exception e)
					{
						// Any exception, including one thrown by the commit or post-processing,
						// ends the run as RetryLater rather than moving on to the next provider.
						this.tracer_.Error(e);
						return ProviderReturnValues.RetryLater;
					}
				}

				// Reached when the list is empty or every provider returned DenialAtSource.
				return ProviderReturnValues.RetryLater;
			}

			#region Private Private functions

			/// <summary>
			/// Runs inside the SyncObject lock taken in Run, after the commit: the provider's own
			/// post-processing comes first, then the configuration update.
			/// </summary>
			private void PostProcess_(IPolicyUpdateProvider provider)
			{
				provider.PostProcess();

				// Update the server's configuration with the information we got from the server (could be null)
				UpdatePublishConfig_(provider);
			}

			/// <summary>
			/// Writes are made between AcquireModificationLock and ReleaseModificationLock.
			/// PublishedServerConfiguration is overwritten only when the provider has a
			/// PublishConfig, so a null keeps the previous value. PolicyDistributionProvider always
			/// receives the provider's class name.
			/// </summary>
			private void UpdatePublishConfig_(IPolicyUpdateProvider provider)
			{
				this.config_.AcquireModificationLock();
				if (provider.PublishConfig != null)
				{
					config_["PublishedServerConfiguration"] = ConfigurationUtils.WriteToString(provider.PublishConfig);
				}

				config_["PolicyDistributionProvider"] = provider.GetType().Name;
				this.config_.ReleaseModificationLock();
			}

			/// <summary>
			/// Returns true only when the machine request is no longer the latest. A stale user
			/// request is only logged as a warning and does not stop the commit.
			/// </summary>
			bool CheckSessionWasPreceded_(IPolicyUpdateProvider provider)
			{
				byte[] requestSignature = userRequestSignature_;
				int requestSnapshot = userRequestSnapshot_;

				if (provider.UserPoliciesRecieved && 
					CheckRequestMostRecent_(sessionContext_.UserSID, sessionContext_.UserName, requestSignature, requestSnapshot) == false)
				{
					this.tracer_.Warning("Another call for user {0} policy update preceded the current one. Ignoring update results and continuing with machine policies.",
										  sessionContext_.UserName);
				}

				requestSignature = machineRequestSignature_;
				requestSnapshot = machineRequestSnapshot_;
				if (CheckRequestMostRecent_(null, null, requestSignature, requestSnapshot) == false)
				{
					this.tracer_.Warning("Another call for machine policy update preceded the current one. Aborting.");
					return true;
				}

				return false;
			}

			/// <summary>
			/// Returns true only when both the snapshot number and the signature bytes still equal
			/// the values captured in the constructor; a change in either means a newer request was
			/// recorded.
			/// </summary>
			private bool CheckRequestMostRecent_(string userSID, string userName, byte[] currentSignature, int currentSnapshot)
			{
				bool countChanged = (currentSnapshot == sessionPool_.GetSnapshot(computerName_, userSID, userName));
				return countChanged &&
					   ListUtils.Equals(currentSignature, sessionPool_.GetSignature(computerName_, userSID, userName));
			}
			#endregion
		}

		#region IPolicyUpdater Implementation

		#region Private Fields

		readonly Tracer tracer_;
		readonly IConfiguration config_;
		/// <summary>
		/// Not readonly because BeginUpdatePolicy creates it on first use and Dispose clears it;
		/// the client is shared by every session started in between.
		/// </summary>
		com.almezo.wp.veltabex.PolicyWebServiceClient wsClient_;
		readonly IDataRepository dataRepository_;
		readonly DataTunnelClientManager clientManager_;
		readonly IReadWritePolicyRepository policyDataSource_;
		readonly PolicyUpdaterSessionPool sessionPool_;
		readonly HandleDefinitionsDispatcherUrls defintionHandlerDelegate_;
		/// <summary>
		/// Opened once here and passed to both providers of every session.
		/// </summary>
		readonly int policyEncryptionKeyHandle_;
		readonly string[] features_;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of <see cref=" PolicyUpdater"/> class.
		/// </summary>
		/// <param name="tracer">The tracer</param>
		/// <param name="config">The configuration</param>
		/// <param name="dataRepository">The data repository</param>
		/// <param name="clientManager">The data tunnle client manager</param>
		/// <param name="policyDataSource">The policy data source</param>
		public PolicyUpdater(Tracer tracer, IConfiguration config, IDataRepository dataRepository, 
							 DataTunnelClientManager clientManager, IReadWritePolicyRepository policyDataSource,
							 HandleDefinitionsDispatcherUrls definitionHandleDelegate, string[] features)
		{
			tracer_ = tracer;
			config_ = config;
			dataRepository_ = dataRepository;
			clientManager_ = clientManager;
			policyDataSource_ = policyDataSource;
			ISecurityLayer securityLayer = SecurityLayerFactory.GetInstance();
			policyEncryptionKeyHandle_ = securityLayer.OpenKey(EncryptionKeyIndexes.PolicyServerSymmetricKey, ClientConstants.SSLEncryptionAlgorithms.AES128);
			sessionPool_ = PolicyUpdaterSessionPool.Instance;
			defintionHandlerDelegate_ = definitionHandleDelegate;
			features_ = features;
		}

		#endregion

		/// <summary>
		/// A null userName is logged as "machine", the machine-level update. The method returns as
		/// soon as the thread starts; the result arrives only through UpdateCompleted or
		/// UpdateFailed.
		/// </summary>
		public PolicyUpdaterSessionContext BeginUpdatePolicy(string userName, string userSID, string userAuthToken, bool purgeStoredData)
		{
			tracer_.Info("BeginUpdatePolicy called for {0}", userName ?? "machine");
			
			if (wsClient_ == null)
			{
				 tracer_.Info("Initializing PolicyWebServiceClient");
				 wsClient_ = new com.almezo.wp.veltabex.PolicyWebServiceClient();
			}
			
			PolicyUpdaterSessionContext sessionContext = new PolicyUpdaterSessionContext(userName, userSID, userAuthToken, purgeStoredData);
			// The pool is cleared before the new session is added.
			sessionPool_.ClearSessions();
			sessionPool_.AddSession(sessionContext.SessionId, sessionContext);

			tracer_.Info("Initializing and running a new policy update thread");
			Thread updateThread = new Thread(new ParameterizedThreadStart(UpdatePolicies_));
			updateThread.Name = "UpdatePolicies";
			updateThread.Start(sessionContext);

			tracer_.Info("A new policy update thread was started - returning session context");
			return sessionContext;
		}

		/// <summary>
		/// Only marks the context as Aborted; the running thread is not stopped.
		/// </summary>
		public void Abort(PolicyUpdaterSessionContext sessionContext)
		{
			sessionContext.SessionState = PolicyUpdaterSessionContext.SessionStates.Aborted;
		}

		public event PolicyUpdaterCompletedOperationEventHandler UpdateCompleted;

		public event PolicyUpdaterFailedOperationEventHandler UpdateFailed;
		#endregion

		/// <summary>
		/// Disposes the shared client and clears the field, so a later BeginUpdatePolicy creates a
		/// new one.
		/// </summary>
		public void Dispose()
		{
			if (wsClient_ != null)
			{
				wsClient_.Dispose();
			}
			wsClient_ = null;
		}

		/// <summary>
		/// Worker-thread entry point; sessionObj is the context passed to Thread.Start in
		/// BeginUpdatePolicy.
		/// </summary>
		void UpdatePolicies_(object sessionObj)
		{
			PolicyUpdaterSessionContext sessionContext = sessionObj as PolicyUpdaterSessionContext;
			IList<IPolicyUpdateProvider> providers = new List<IPolicyUpdateProvider>();
			WSPolicyUpdateProvider wsProvider = new WSPolicyUpdateProvider(tracer_, config_, wsClient_, sessionContext, 
																			dataRepository_, clientManager_, policyDataSource_,
																		    defintionHandlerDelegate_, policyEncryptionKeyHandle_, features_);
			providers.Add(wsProvider);
			providers.Add(new RegistryPolicyUpdateProvider(tracer_, config_, dataRepository_, sessionContext, policyDataSource_, policyEncryptionKeyHandle_));

			// The runner's constructor reads the request state, so it must be created before any
			// provider fetches.
			UpdateRunner updater = new UpdateRunner(tracer_, config_, providers, sessionContext, policyDataSource_);
			ICollection<string> updatedBodies;
			ProviderReturnValues status = updater.Run(out updatedBodies);
			// The session leaves the pool whatever the status, and before either event is raised.
			sessionPool_.RemoveSession(sessionContext.SessionId);

			if (status == ProviderReturnValues.Success)
			{
				FireUpdateCompleted_(sessionContext, updatedBodies);
			}
			else
			{
				FireUpdateFailed_(status);
			}
		}

		void FireUpdateCompleted_(PolicyUpdaterSessionContext sessionContext, ICollection<string> updatedBodies)
		{
			tracer_.Info("Updater reported success");
			// The delegate is copied to a local so a concurrent unsubscribe between the null check
			// and the call cannot cause a null invocation.
			PolicyUpdaterCompletedOperationEventHandler handler = UpdateCompleted;
			if (handler != null)
			{
				tracer_.Info("Calling UpdateCompleted");
				handler(sessionContext, updatedBodies);
			}
		}

		void FireUpdateFailed_(ProviderReturnValues status)
		{
			tracer_.Warning("Updater reported failure");
			PolicyUpdaterFailedOperationEventHandler handler = UpdateFailed;
			if (handler != null)
			{
				tracer_.Warning("Calling updateFailedEvent status returned {0}", status);
				// Handlers receive true only for Fail; RetryLater and other non-success statuses
				// pass false.
				handler(status == ProviderReturnValues.Fail);
			}
		}

	}
}
