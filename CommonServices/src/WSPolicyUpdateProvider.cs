/*
 * Fetches DLP policies from a policy web service and definition files over data tunnel sessions,
 * as a policy updater provider built on a base class. GetPolicies_ walks a cluster of service
 * addresses and asks each one for user policies and then machine policies, keeping the raw buffers
 * and publish configuration XML in fields. ProcessPolicies_ reads those fields, so it needs
 * GetPolicies_ to have run first. It parses the publish configuration, attaches distances, drops
 * policies the license does not cover, detects a cluster change and refreshes the data tunnel
 * URLs. GetDefinitions_ fetches each requested definition one at a time, reusing sessions still
 * open in the client manager, and PostProcess closes the sessions and stores the new cluster
 * identifier. A nested mapper groups definition sessions by definition id and rebuilds its map
 * from the client manager after every close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Caltavex.Common;
using com.almezo.wp.veltabex;
using Caltavex.Common.Policy;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Cluster;
using Caltavex.Utils.DataTunnel;
using Caltavex.Utils.Trace;
using System.Xml;
using System.Threading;

namespace Caltavex
{
	public class WSPolicyUpdateProvider : BasePolicyUpdaterProvider
	{
		#region Constants

		/// <summary>
		/// Data repository key for the last stored cluster identifier; {0} is either "machine" or
		/// the user's table name from DLPPolicyDataSourceDB.GetUserTableName.
		/// </summary>
		private const string CLUSTER_IDENTIFIER_DATA_STORE_KEY_FORMAT = "ClusterIdentifier{0}";
		/// <summary>
		/// Item in the machine publish configuration that carries the cluster identifier compared
		/// by CheckClusterChanged_ and stored by SetClusterId_.
		/// </summary>
		private const string CLUSTER_IDENTIFIER_KEY = "clusterIdentifier";

		#endregion

		#region Members

		private readonly PolicyWebServiceClient wsClient_;
		private readonly DataTunnelSessionMapper sessionMapper_;
		/// <summary>
		/// Called with the machine policies and the tracer; a null result keeps the current data
		/// tunnel URLs.
		/// </summary>
		private readonly HandleDefinitionsDispatcherUrls defintionHandlerDelegate_;
		private readonly string[] features_;
		/// <summary>
		/// Server list passed to every definition session; it starts from configuration and is
		/// replaced by ParseDataTunnelURLs_ when the delegate returns a value.
		/// </summary>
		private string dataTunnelUrls_;
		/// <summary>
		/// Filled through out parameters of GetDLPPolicies and consumed later by
		/// ProcessReturningValues_.
		/// </summary>
		private byte[] userPolicies_;
		private byte[] machinePolicies_;
		private string userPublishConfig_;
		private string machinePublishConfig_;
		/// <summary>
		/// Set only by CheckClusterChanged_ and read by the Changed properties and by
		/// SetClusterId_.
		/// </summary>
		private bool userClusterChanged_;
		private bool machineClusterChanged_;
		#endregion

		#region C'tors

		public WSPolicyUpdateProvider(Tracer tracer, IConfiguration config, PolicyWebServiceClient wsClient,
			PolicyUpdaterSessionContext sessionContext, IDataRepository dataRepository,
			DataTunnelClientManager clientManager, IReadWritePolicyRepository policyDataSource,
			HandleDefinitionsDispatcherUrls defintionHandlerDelegate,
			int policyEncryptionKeyHandle, string[] features)
			: base(tracer.Clone(typeof(WSPolicyUpdateProvider).Name), config, dataRepository, sessionContext, policyDataSource, policyEncryptionKeyHandle)
		{
			wsClient_ = wsClient;
			features_ = features;
			sessionMapper_ = new DataTunnelSessionMapper(clientManager);
			defintionHandlerDelegate_ = defintionHandlerDelegate;
			dataTunnelUrls_ = Convert.ToString(config_[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()]);
			// Convert.ToInt32 throws if the PolicyUpdaterTimeOut setting is not numeric, so
			// construction fails on a bad value.
			wsClient_.Timeout = Convert.ToInt32(config_["PolicyUpdaterTimeOut"]);
		}

		#endregion

		#region PolicyUpdateProviderBase implementation

		protected override ProviderReturnValues GetPolicies_()
		{
			// The address manager starts at the first configured web service address; MoveNext
			// advances it and returns false once the addresses are used up.
			IServerAddressManager servers = new ClusteredServerAddressManager(config_[SettingsPolicyProperties.Policy.PolicyWebServiceURL.ToString()] as string);
			ProviderReturnValues providerRetVal;

			// In a do-while loop, continue jumps to the MoveNext condition, so Fail or RetryLater
			// moves to the next server and asks for user policies again there. DenialAtSource
			// returns at once without trying other servers. Success on both requests breaks out,
			// and running out of servers leaves the last failing value.
			do
			{
				wsClient_.Url = servers.CurrentAddress;

				providerRetVal = GetUserPolicies_();
				if (providerRetVal == ProviderReturnValues.Fail || providerRetVal == ProviderReturnValues.RetryLater)
				{
					continue;
				}
				if (providerRetVal == ProviderReturnValues.DenialAtSource)
				{
					return providerRetVal;
				}

				providerRetVal = GetMachinePolicies_();
				if (providerRetVal == ProviderReturnValues.Fail || providerRetVal == ProviderReturnValues.RetryLater)
				{
					continue;
				}
				if (providerRetVal == ProviderReturnValues.DenialAtSource)
				{
					return providerRetVal;
				}

				break;
			} while (servers.MoveNext());


			// Only Fail or RetryLater can reach this point unsuccessfully, because DenialAtSource
			// has already returned.
			if (providerRetVal != ProviderReturnValues.Success)
			{
				tracer_.Error("Failed updating policy");
			}

			return providerRetVal;
		}

		protected override ProviderReturnValues GetDefinitions_(IList<ulong> requestedDefs, IDictionary<ulong, uint> existingDefs)
		{
			// Sessions for definitions not in the list are closed before the empty check, so an
			// empty request closes every definition session.
			sessionMapper_.CloseAllOtherSessions(requestedDefs);
			if (requestedDefs.Count == 0)
			{
				return ProviderReturnValues.Success;
			}

			foreach (ulong def in requestedDefs)
			{
				// Revision 0 is sent when no revision of this definition is known.
				uint rev = 0;
				if (existingDefs.ContainsKey(def))
				{
					rev = existingDefs[def];
				}

				ProviderReturnValues providerRetVal = GetDefinition_(dataTunnelUrls_, def, rev);
				if (providerRetVal != ProviderReturnValues.Success)
				{
					return providerRetVal;
				}
				// Checked between definitions, so an abort stops the loop and leaves the remaining
				// definitions unfetched.
				if (sessionPool_.ShouldAbort(sessionContext_.SessionId))
				{
					tracer_.Info("Policy update session was aborted between fetching of definitions.");
					return ProviderReturnValues.Fail;
				}
			}
			return ProviderReturnValues.Success;
		}

		protected override ProviderReturnValues ProcessPolicies_()
		{
			// The returned value is the machine publish configuration, and CheckClusterChanged_
			// reads it. ParseDataTunnelURLs_ reads machineDlpPolicies_, which
			// ProcessReturningValues_ sets. The order of these three calls matters.
			publishConfig_ = ProcessReturningValues_();

			CheckClusterChanged_();
			ParseDataTunnelURLs_();

			return ProviderReturnValues.Success;
		}

		public override ProviderReturnValues PostProcess()
		{
			// Returns Success whatever the base call returns.
			base.PostProcess();
			sessionMapper_.CloseAllSessions();
			// Persists the cluster identifiers flagged as changed during ProcessPolicies_.
			SetClusterId_();

			return ProviderReturnValues.Success;
		}
		#endregion IPolicyUpdateProvider implementation

		#region IProvider implementation

		public override bool MachinePoliciesProviderChanged
		{
			get { return machineClusterChanged_; }
		}

		public override bool UserPoliciesProviderChanged
		{
			get { return userClusterChanged_; }
		}
		#endregion IProvider implementation

		#region Implementation

		private ProviderReturnValues GetUserPolicies_()
		{
			try
			{
				#region Check conditions and terminate if needed

				// Without a user SID no user request is made and userPoliciesRecieved_ is left as
				// it was; GetPolicies_ then goes on to the machine request.
				if (String.IsNullOrEmpty(sessionContext_.UserSID))
					return ProviderReturnValues.Success;

				#endregion

				// With PurgeStoredData set, a null signature and snapshot 0 are sent instead of
				// the stored values for this computer and user.
				byte[] serverSignatureForUserRequest = sessionContext_.PurgeStoredData ? null : sessionPool_.GetSignature(computerName_, sessionContext_.UserSID, sessionContext_.UserName);
				int serverSnapshotForUserRequest = sessionContext_.PurgeStoredData ? 0 : sessionPool_.GetSnapshot(computerName_, sessionContext_.UserSID, sessionContext_.UserName);

				tracer_.Info("Calling the server for user policies for user {0}. Server URL: {1}", sessionContext_.UserName, wsClient_.Url);
				byte[] serverPolicies8Other;
				// The new snapshot and signature go into the base fields through out parameters,
				// along with the user buffer and publish configuration; serverPolicies8Other is
				// not used afterwards.
				ClientConstants.WebServiceStatus ret = (ClientConstants.WebServiceStatus)wsClient_.GetDLPPolicies(
					(int)ClientConstants.RequestType.User, (int)agentType_, ((int)agentVersion_).ToString(), clientId_,
					computerName_, sessionContext_.UserSID, sessionContext_.UserName, features_,
					serverSnapshotForUserRequest, serverSignatureForUserRequest,
					out serverSnapshotForUserRequest_, out serverSignatureForUserRequest_, out userPolicies_,
					out serverPolicies8Other, out userPublishConfig_);
				// This flag decides whether ProcessReturningValues_ and CheckClusterChanged_
				// handle the user side at all.
				userPoliciesRecieved_ = (ret == ClientConstants.WebServiceStatus.Success);
				if (ret != ClientConstants.WebServiceStatus.Success)
				{
					tracer_.Warning("GetDLPUserPolicy returned a result: {0}. Attempting to fetch machine policies.", ret.ToString());
					// CompanyLicenseUnavailable maps to DenialAtSource,
					// SystemUnavailableRetryLater or Pending map to RetryLater, and any other
					// status maps to Fail.
					return (ret == ClientConstants.WebServiceStatus.CompanyLicenseUnavailable ? ProviderReturnValues.DenialAtSource :
						(ret == ClientConstants.WebServiceStatus.SystemUnavailableRetryLater || ret == ClientConstants.WebServiceStatus.Pending) ? ProviderReturnValues.RetryLater : ProviderReturnValues.Fail);
				}

				tracer_.Info("Successfully received policies for user {0}", sessionContext_.UserName);
				if (sessionPool_.ShouldAbort(sessionContext_.SessionId))
				{
					tracer_.Info("Policy update session for user {0} was aborted after user policies were fetched.", sessionContext_.UserName);
					return ProviderReturnValues.Fail;
				}
				return ProviderReturnValues.Success;
			}
			catch (Exception ex)
			{
				tracer_.Error(ex, "Failed getting user policies");
				return ProviderReturnValues.Fail;
			}
		}

		private ProviderReturnValues GetMachinePolicies_()
		{
			try
			{
				// The session pool is looked up with null SID and name for the machine entry,
				// while the request below still sends the user's SID and name.
				byte[] serverSignatureForMachineRequest = sessionContext_.PurgeStoredData ? null : sessionPool_.GetSignature(computerName_, null, null);
				int serverSnapshotForMachineRequest = sessionContext_.PurgeStoredData ? 0 : sessionPool_.GetSnapshot(computerName_, null, null);

				tracer_.Info("Calling the server for machine policies. Server URL: {0}", wsClient_.Url);
				byte[] otherPolicyData;
				ClientConstants.WebServiceStatus ret = (ClientConstants.WebServiceStatus)wsClient_.GetDLPPolicies(
					(int)ClientConstants.RequestType.Machine, (int)agentType_, ((int)agentVersion_).ToString(),
					clientId_, computerName_, sessionContext_.UserSID, sessionContext_.UserName, features_,
					serverSnapshotForMachineRequest, serverSignatureForMachineRequest,
					out serverSnapshotForMachineRequest_, out serverSignatureForMachineRequest_, out machinePolicies_,
					out otherPolicyData, out machinePublishConfig_);
				if (ret != ClientConstants.WebServiceStatus.Success)
				{
					tracer_.Error("GetDLPMachinePolicy returned a result: {0}. Aborting.", ret.ToString());
					// Here Pending and retry statuses map to Fail, not RetryLater; GetPolicies_
					// handles both by moving to the next server.
					return (ret == ClientConstants.WebServiceStatus.CompanyLicenseUnavailable ? ProviderReturnValues.DenialAtSource : ProviderReturnValues.Fail);
				}

				tracer_.Info("Successfully received policies for machine");
				if (sessionPool_.ShouldAbort(sessionContext_.SessionId))
				{
					tracer_.Info("Policy update session for machine was aborted after machine policies were fetched.");
					return ProviderReturnValues.Fail;
				}
				return ProviderReturnValues.Success;
			}
			catch (Exception ex)
			{
				tracer_.Error(ex, "Failed getting machine policies");
				return ProviderReturnValues.Fail;
			}
		}

		private IConfiguration ProcessReturningValues_()
		{
			uint[] policyIds;
			int[] distances;
			ApplicationFeatures licensedFeatures;

			// User policies are rebuilt only when the user request succeeded, and the user publish
			// configuration object itself is discarded. Machine policies are always processed, and
			// their configuration is the one returned.
			if (userPoliciesRecieved_)
			{
				ParsePublishConfig_(userPublishConfig_, out policyIds, out distances, out licensedFeatures);
				userDlpPolicies_ = PrepareUpdatedPolicies_(userPolicies_, policyIds, distances, licensedFeatures);
			}
			IConfiguration publishConfig = ParsePublishConfig_(machinePublishConfig_, out policyIds, out distances, out licensedFeatures);
			machineDlpPolicies_ = PrepareUpdatedPolicies_(machinePolicies_, policyIds, distances, licensedFeatures);
			AnalyzeUpdateResults_();

			return publishConfig;
		}

		/// <summary>
		/// Returns null, empty arrays and ApplicationFeatures.None when the XML is empty or yields
		/// no items. LoadXml throws on malformed XML.
		/// </summary>
		private static IConfiguration ParsePublishConfig_(string publishConf, out uint[] policyIds, out int[] distances, out ApplicationFeatures licensedFeatures)
		{
			policyIds = new uint[0];
			distances = new int[0];
			licensedFeatures = ApplicationFeatures.None;
			if (String.IsNullOrEmpty(publishConf))
			{
				return null;
			}
			else
			{
				Hashtable publishConfigHash = new Hashtable();
				XmlDocument xdoc = new XmlDocument();
				xdoc.LoadXml(publishConf);
				ConfigurationUtils.FillItemsFromXml(publishConfigHash, xdoc.DocumentElement);
				if (publishConfigHash.Count > 0)
				{
					IConfiguration publishConfig = new ReadWriteMemoryConfiguration(publishConfigHash);
					string policiesDistances = Convert.ToString(publishConfig["policiesDistances"]);
					// Row 0 is read as policy ids and row 1 as distances at the same index, so row
					// 1 must be at least as long as row 0. For example, rows ["7","9"] and
					// ["2","5"] give policy 7 distance 2 and policy 9 distance 5.
					IList<string[]> distPairs = TextUtils.SplitString(policiesDistances, ",", ";");
					if (distPairs.Count > 0)
					{
						policyIds = new uint[distPairs[0].Length];
						distances = new int[distPairs[0].Length];
						for (int i = 0; i < distPairs[0].Length; i++)
						{
							policyIds[i] = Convert.ToUInt32(distPairs[0][i]);
							distances[i] = Convert.ToInt32(distPairs[1][i]);
						}
					}
					string features = Convert.ToString(publishConfig["licensedApplicationFeatures"]);
					if (!String.IsNullOrEmpty(features))
					{
						// Enum.Parse accepts a member name or comma-separated flag names and
						// throws on an unknown name.
						licensedFeatures = (ApplicationFeatures)Enum.Parse(typeof(ApplicationFeatures), features);
					}
					return publishConfig;
				}
				return null;
			}
		}

		/// <summary>
		/// A null buffer returns null, which leaves that side's policy list null. Headers and
		/// payloads are paired by index, payloads that parse to null are skipped, and
		/// Dictionary.Add throws if two payloads carry the same id.
		/// </summary>
		private IList<DlpPolicy> PrepareUpdatedPolicies_(byte[] policyBuffer, uint[] policies, int[] distances, ApplicationFeatures licensedFeatures)
		{
			if (policyBuffer == null)
			{
				return null;
			}
			IList headers;
			IList payloads;
			PolicyUtils.ParsePoliciesPublishBuffer(policyBuffer, out headers, out payloads);
			Dictionary<uint, DlpPolicy> policiesDic = new Dictionary<uint, DlpPolicy>(payloads.Count);

			tracer_.Info("Parsing {0} received policies", payloads.Count);

			for (int i = 0; i < payloads.Count; i++)
			{
				byte[] key;
				DlpPolicy policy = ParsePolicyPayload_((byte[])payloads[i], (byte[])headers[i], out key);
				if (policy != null)
				{
					policiesDic.Add(Convert.ToUInt32(policy.Id), policy);
				}
			}
			tracer_.Info("Adding distance information to policies");
			//assigning distances to matching polices
			for (int i = 0; i < policies.Length; ++i)
			{
				if (policiesDic.ContainsKey(policies[i]))
				{
					policiesDic[policies[i]].Distance = distances[i];
				}
			}
			// The keys are copied first so that Remove inside the loop does not change the
			// collection being enumerated.
			List<uint> keys = new List<uint>(policiesDic.Keys);
			foreach (uint key in keys)
			{
				ApplicationFeatures requiredFeatures = DlpPolicyUtils.GetFeaturesImpliedByPublishedPolicy(policiesDic[key]);
				requiredFeatures = DlpPolicyUtils.AdjustPolicyFeaturesByAgentInfo(agentType_, agentVersion_, requiredFeatures);
				// A policy is kept only if every required feature bit is licensed. For example,
				// required A|B with licensed A gives A, which is not A|B, so the policy is
				// removed. A policy that requires None is always kept.
				if ((licensedFeatures & requiredFeatures) != requiredFeatures)
				{
					tracer_.Info("Policy {0} is ignored because this client doesn't have the required license", key.ToString());
					policiesDic.Remove(key);
				}
			}
			return new List<DlpPolicy>(policiesDic.Values);
		}

		private void CheckClusterChanged_()
		{
			// Both flags start false and stay false when the publish configuration is missing or
			// has no cluster identifier.
			machineClusterChanged_ = userClusterChanged_ = false;
			if (publishConfig_ == null || !publishConfig_.HasItem(CLUSTER_IDENTIFIER_KEY))
			{
				return;
			}
			var newClusterId = publishConfig_[CLUSTER_IDENTIFIER_KEY] as string;
			var oldClusterId = dataRepository_.GetData(String.Format(CLUSTER_IDENTIFIER_DATA_STORE_KEY_FORMAT, "machine"), false);
			// String.Compare treats null as less than any string, so if nothing is stored yet, a
			// non-null new id counts as a change.
			machineClusterChanged_ = (String.Compare(oldClusterId, newClusterId) != 0);
			if (userPoliciesRecieved_)
			{
				// The user-side identifier is stored under the user's table name and is compared
				// only when user policies arrived in this run.
				var userClusterId = dataRepository_.GetData(String.Format(CLUSTER_IDENTIFIER_DATA_STORE_KEY_FORMAT, DLPPolicyDataSourceDB.GetUserTableName(sessionContext_.UserSID, sessionContext_.UserName)), false);
				userClusterChanged_ = (String.Compare(userClusterId, newClusterId) != 0);
			}
		}

		private void ParseDataTunnelURLs_()
		{
			string newUrls = defintionHandlerDelegate_(machineDlpPolicies_, tracer_);
			if (newUrls != null)
				dataTunnelUrls_ = newUrls;
		}

		/// <summary>
		/// Fetches a definitoin file from the server using data tunnel.
		/// Note: only one definition at a time.
		/// </summary>
		/// <param name="URLs">The server(s) to connect to in order to download the definition.</param>
		/// <param name="defId">The definition ID.</param>
		/// <param name="existingRev">The existing revision of the definition.</param>
		/// <returns>Success or failure indicator.</returns>
		private ProviderReturnValues GetDefinition_(string URLs, ulong defId, uint existingRev)
		{
			IDictionary<string, object> requestData = new Dictionary<string, object>();

			try
			{
				tracer_.Info("Preparing to fetch definition {0} from the following servers: {1}", defId, URLs);
				// Sessions can remain in the client manager from earlier runs, and the mapper sees
				// them because it is rebuilt from the manager.
				int existingSessionsCount = sessionMapper_.GetSessionsForDefinition(defId).Count;

				if (existingSessionsCount > 0)
				{
					tracer_.Info("There are {0} existing sessions for definition {1}", existingSessionsCount, defId);
					// This may raise existingRev to the last revision an open session already
					// delivered, and the request below then uses the raised value.
					ProviderReturnValues retCode = HandleOpenSessions_(defId, ref existingRev);
					if (retCode != ProviderReturnValues.Success)
					{
						tracer_.Error("There's an open session for definition {0} that didn't complete in the time limitation. Aborting", defId);
						return retCode;
					}
					if (sessionPool_.ShouldAbort(sessionContext_.SessionId))
					{
						tracer_.Info("Policy update session was aborted between fetching definitions.");
						return ProviderReturnValues.Fail;
					}
				}
				tracer_.Info("Definition Request: Calling Data Tunnel for Definition {0}", defId);
				FillRequestDictionary_(requestData, defId, existingRev);
				// The new session is appended to this definition's list with the next free index.
				IDataTunnelClientSession session = sessionMapper_.CreateNewSession(defId, requestData, URLs);
				ProviderReturnValues ret = WaitForRunningSession_(session, defId);
				if (ret != ProviderReturnValues.Success)
				{
					return ret;
				}
			}
			catch (Exception ex)
			{
				tracer_.Error(ex, "Failed to fetch definition {0}", defId);
				// After an exception, every session for this definition is closed so that a later
				// run starts fresh.
				sessionMapper_.CloseSessionsForDefinition(defId);
				return ProviderReturnValues.Fail;
			}

			// This runs outside the try block, so an exception thrown here reaches the caller.
			if (!ProcessDefSessions_(defId))
				return ProviderReturnValues.Fail;

			return ProviderReturnValues.Success;
		}

		private void FillRequestDictionary_(IDictionary<string, object> requestDict, ulong requestedDefinition, uint existingRev)
		{
			requestDict.Clear();
			requestDict.Add("[clientVersion]", ((int)agentVersion_).ToString());
			requestDict.Add("[clientId]", clientId_);
			requestDict.Add("[userName]", sessionContext_.UserName);
			// With definition 42 and revision 7, the value is "42,7".
			requestDict.Add("[existingDefinitions]", String.Format("{0}{1}{2}", requestedDefinition, ',', existingRev));
			requestDict.Add("[requiredDefinitions]", requestedDefinition.ToString());
		}

		private ProviderReturnValues WaitForRunningSession_(IDataTunnelClientSession session, ulong defId)
		{
			// Waits up to two minutes. Error fails with the session error, and any other state
			// except Completed, such as still running, fails as a timeout.
			ClientSessionState waitTimeoutState = session.WaitForCompletion(new TimeSpan(0, 2, 0));
			if (waitTimeoutState == ClientSessionState.Error)
			{
				tracer_.Error("Failed to fetch definition {0} due to an immediate error: {1}.", defId.ToString(), session.SessionError.ToString());
				return ProviderReturnValues.Fail;
			}
			else if (waitTimeoutState != ClientSessionState.Completed)
			{
				tracer_.Error("Failed to fetch definition {0} in the defined timout configuration.", defId.ToString());
				return ProviderReturnValues.Fail;
			}
			if (session.ResponseData == null)
			{
				tracer_.Error("Null dictionary returned from request for definition {0}", defId.ToString());
				return ProviderReturnValues.Fail;
			}
			return ProviderReturnValues.Success;
		}

		private bool ProcessDefSessions_(ulong defId)
		{
			// Set if any session for this definition reports a non-empty definitionsToFlush, which
			// adds the definition once to definitionsToFlush_.
			bool flush = false;
			IList<IDataTunnelClientSession> sessions;
			// Sessions are walked in index order and each session's deltas are appended in
			// [orderedDelta#n] order, so definitionDeltas_ keeps the order of arrival. A failed
			// session closes all sessions for the definition.
			lock (sessionMapper_.SyncObj)
			{
				sessions = sessionMapper_.GetSessionsForDefinition(defId);
				foreach (IDataTunnelClientSession session in sessions)
				{
					IDictionary<string, object> responseDict = session.ResponseData;
					ClientConstants.WebServiceStatus retCode = (ClientConstants.WebServiceStatus)responseDict["[transmissionResult]"];
					if (retCode != ClientConstants.WebServiceStatus.Success)
					{
						tracer_.Error("Failed to fetch definition {0}. Session returned result {1}", defId, retCode.ToString());
						sessionMapper_.CloseSessionsForDefinition(defId);
						return false;
					}
					string defsToFlush = Convert.ToString(responseDict["[definitionsToFlush]"]);
					flush = flush || (defsToFlush.Length > 0);

					// This is an unboxing cast, so the stored value must be a boxed int.
					int defsCount = (int)responseDict["[totalDeltasCount]"];
					for (int i = 0; i < defsCount; ++i)
					{
						definitionDeltas_.Add((RawBytes)responseDict[String.Format("[orderedDelta#{0}]", i)]);
					}
				}
			}
			if (flush)
			{
				definitionsToFlush_.Add(defId);
			}
			return true;
		}

		/// <summary>
		/// Checks the newest session: one in Error state is closed and the check repeats on the
		/// rebuilt list, and one still running is waited on. A completed, successful session lets
		/// the revision be taken from the deltas.
		/// </summary>
		private ProviderReturnValues HandleOpenSessions_(ulong defId, ref uint existingRevision)
		{
			IDataTunnelClientSession session;
			IList<IDataTunnelClientSession> sessions;
			lock (sessionMapper_.SyncObj)
			{
				sessions = sessionMapper_.GetSessionsForDefinition(defId);
				if (sessions.Count == 0)
				{
					return ProviderReturnValues.Success;
				}
				session = sessions[sessions.Count - 1];
			}

			//in case the last session is already in error state.
			if (session.SessionState == ClientSessionState.Error)
			{
				tracer_.Error("Existing session is in error state {0} and will be closed and ignored", session.SessionError.ToString());
				sessionMapper_.CloseSession(session);
				return HandleOpenSessions_(defId, ref existingRevision);
			}

			if (session.SessionState != ClientSessionState.Completed)
			{
				tracer_.Info("There is a running session for definition {0} - waiting for it to complete.", defId);
				ProviderReturnValues retCode = WaitForRunningSession_(session, defId);
				if (retCode != ProviderReturnValues.Success)
				{
					return retCode;
				}
			}
			IDictionary<string, object> responseDict = session.ResponseData;
			// A missing or failed response closes every session for the definition.
			if (responseDict == null || (ClientConstants.WebServiceStatus)responseDict["[transmissionResult]"] != ClientConstants.WebServiceStatus.Success)
			{
				sessionMapper_.CloseSessionsForDefinition(defId);
				return ProviderReturnValues.Fail;
			}
			lock (sessionMapper_.SyncObj)
			{
				sessions = sessionMapper_.GetSessionsForDefinition(defId);
				//parse session responses in reverse order to get the highest revision
				for (int i = sessions.Count - 1; i >= 0; --i)
				{
					responseDict = sessions[i].ResponseData;
					int totalDeltasCount = Convert.ToInt32(responseDict["[totalDeltasCount]"]);
					if (totalDeltasCount > 0)
					{
						string revs = Convert.ToString(responseDict["[endRevisions]"]);
						string[] revsSplit = revs.Split(new char[] { ',', ';' });
						existingRevision = Convert.ToUInt32(revsSplit[1]);
						return ProviderReturnValues.Success;
					}
				}
			}
			return ProviderReturnValues.Success;
		}

		/// <summary>
		/// Writes only the identifiers flagged as changed, under the same keys that
		/// CheckClusterChanged_ read.
		/// </summary>
		private void SetClusterId_()
		{
			if (publishConfig_ == null || !publishConfig_.HasItem(CLUSTER_IDENTIFIER_KEY))
			{
				return;
			}
			var newClusterId = publishConfig_[CLUSTER_IDENTIFIER_KEY] as string;
			if (machineClusterChanged_)
			{
				dataRepository_.StoreData(String.Format(CLUSTER_IDENTIFIER_DATA_STORE_KEY_FORMAT, "machine"), newClusterId, true);
			}
			if (userClusterChanged_)
			{
				dataRepository_.StoreData(String.Format(CLUSTER_IDENTIFIER_DATA_STORE_KEY_FORMAT,
					DLPPolicyDataSourceDB.GetUserTableName(sessionContext_.UserSID, sessionContext_.UserName)), newClusterId, true);
			}
		}

		#endregion

		#region DataTunnelSessionMapper

		/// <summary>
		/// Mirrors the client manager's sessions whose UID starts with the definition prefix,
		/// grouped by definition id and ordered by index. Every public change holds SyncObj, and
		/// every close rebuilds the whole map from the manager.
		/// </summary>
		private class DataTunnelSessionMapper
		{
			#region Constants

			private const string SESSION_ID_PREFIX = "dEf1n1t1on@@@";
			private const string DEFINITION_ID_PREFIX = "DEFID@";
			private const string INDEX_PREFIX = "INDEX@";
			#endregion

			#region Members

			private readonly Dictionary<ulong, List<IDataTunnelClientSession>> sessionsMap_ = new Dictionary<ulong, List<IDataTunnelClientSession>>();
			private readonly DataTunnelClientManager dataTunnelClientManager_;
			#endregion

			#region C'tors

			public DataTunnelSessionMapper(DataTunnelClientManager dataTunnelClientManager)
			{
				dataTunnelClientManager_ = dataTunnelClientManager;
				SyncObj = new object();
				// The first fill picks up definition sessions already present in the client
				// manager.
				FillSessions_();
			}
			#endregion

			#region Servicing functions

			public IList<IDataTunnelClientSession> GetSessionsForDefinition(ulong defId)
			{
				lock (SyncObj)
				{
					// Returns the mapper's own list when one exists, so callers should hold
					// SyncObj while they enumerate it. Otherwise it returns a new empty list that
					// is not stored.
					return sessionsMap_.ContainsKey(defId) ? sessionsMap_[defId] : new List<IDataTunnelClientSession>();
				}
			}

			public IDataTunnelClientSession CreateNewSession(ulong defId, IDictionary<string, object> requestDict, string URLs)
			{
				lock (SyncObj)
				{
					if (!sessionsMap_.ContainsKey(defId))
					{
						sessionsMap_.Add(defId, new List<IDataTunnelClientSession>());
					}
					IDataTunnelClientSession session = dataTunnelClientManager_.TransferData(requestDict, CalculateNewSessionId_(defId), URLs,
						ClientSessionPriority.Normal, TimeSpan.Zero);
					sessionsMap_[defId].Add(session);
					return session;
				}
			}

			public void CloseAllSessions()
			{
				lock (SyncObj)
				{
					foreach (IDataTunnelClientSession session in dataTunnelClientManager_.GetSessions())
					{
						// The one-argument overload checks only the prefix, so every definition
						// session is closed.
						if (CheckDefinitionRelated_(session.SessionUID))
						{
							session.Close();
						}
					}
					sessionsMap_.Clear();
					FillSessions_();
				}
			}

			public void CloseSession(IDataTunnelClientSession session)
			{
				lock (SyncObj)
				{
					session.Close();
					// Closing one session still clears and refills the whole map from the manager.
					sessionsMap_.Clear();
					FillSessions_();
				}
			}

			public void CloseAllOtherSessions(ICollection<ulong> definitionIds)
			{
				lock (SyncObj)
				{
					foreach (IDataTunnelClientSession session in dataTunnelClientManager_.GetSessions())
					{
						ulong defId;
						int index;
						if (CheckDefinitionRelated_(session.SessionUID, out defId, out index) && !definitionIds.Contains(defId))
						{
							session.Close();
						}
					}
					sessionsMap_.Clear();
					FillSessions_();
				}
			}

			public void CloseSessionsForDefinition(ulong definitionId)
			{
				lock (SyncObj)
				{
					foreach (IDataTunnelClientSession session in dataTunnelClientManager_.GetSessions())
					{
						ulong defId;
						int index;
						if (CheckDefinitionRelated_(session.SessionUID, out defId, out index) && definitionId == defId)
						{
							session.Close();
						}
					}
					sessionsMap_.Clear();
					FillSessions_();
				}
			}

			public object SyncObj { get; private set; }
			#endregion

			#region Implementation

			/// <summary>
			/// The next index is the newest session's index plus one, or 0 when there is none. For
			/// example, a last index of 3 gives the prefix followed by "DEFID@42INDEX@4" for
			/// definition 42.
			/// </summary>
			private string CalculateNewSessionId_(ulong defId)
			{
				int index = -1;
				if (sessionsMap_.ContainsKey(defId) && sessionsMap_[defId].Count > 0)
				{
					string sessionId = sessionsMap_[defId][sessionsMap_[defId].Count - 1].SessionUID;
					ulong tmpDefid;
					CheckDefinitionRelated_(sessionId, out tmpDefid, out index);
				}
				index = index + 1;
				return string.Format(SESSION_ID_FORMAT, defId, index);
			}

			private void FillSessions_()
			{
				// SortedDictionary orders each definition's sessions by index, and a repeated
				// index overwrites the earlier session.
				var sessionMap = new Dictionary<ulong, SortedDictionary<int, IDataTunnelClientSession>>();
				foreach (IDataTunnelClientSession session in dataTunnelClientManager_.GetSessions())
				{
					ulong defId;
					int index;
					if (CheckDefinitionRelated_(session.SessionUID, out defId, out index))
					{
						if (!sessionMap.ContainsKey(defId))
						{
							sessionMap.Add(defId, new SortedDictionary<int, IDataTunnelClientSession>());
						}
						sessionMap[defId][index] = session;
					}
				}
				foreach (ulong key in sessionMap.Keys)
				{
					sessionsMap_.Add(key, new List<IDataTunnelClientSession>(sessionMap[key].Values));
				}
			}

			private const string SESSION_ID_FORMAT = SESSION_ID_PREFIX + DEFINITION_ID_PREFIX + "{0}" + INDEX_PREFIX + "{1}";
			private static bool CheckDefinitionRelated_(string sessionId, out ulong defId, out int index)
			{
				defId = 0;
				index = 0;
				if (!CheckDefinitionRelated_(sessionId))
				{
					return false;
				}
				// After the prefix and "DEFID@" are removed, "42INDEX@4" splits on "INDEX@" into
				// ["42","4"]. ulong.Parse and int.Parse throw on a malformed UID.
				string strippedSessionId = sessionId.Remove(0, SESSION_ID_PREFIX.Length + DEFINITION_ID_PREFIX.Length);
				string[] split = strippedSessionId.Split(new string[] { INDEX_PREFIX }, StringSplitOptions.None);
				defId = ulong.Parse(split[0]);
				index = int.Parse(split[1]);
				return true;
			}

			private static bool CheckDefinitionRelated_(string sessionId)
			{
				return sessionId.StartsWith(SESSION_ID_PREFIX);
			}
			#endregion
		}
		#endregion
	}
}
