using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

using Caltavex.Common;
using Caltavex.Common.Domain;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Policy.Publishing;

using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;


namespace Caltavex
{
	/// <summary>
	/// Resolves which policies apply to a principal and serves their encoded data; caches are
	/// swapped as whole objects by background threads so readers never see a half-built cache.
	/// </summary>
	public static class PolicyRequestHandler
	{
		public class PolicyUpdatedEventArgs : EventArgs
		{
			public PolicyUpdatedEventArgs(params uint[] policyIds)
			{
				PolicyIds = policyIds;
			}

			public uint[] PolicyIds { get; private set; }
		}


		public static event EventHandler<PolicyUpdatedEventArgs> PolicyUpdated;

		#region config constants

		public static class ConfigItems
		{
			public const string PolicyDataSource = "policyDataSource";
			public const string PolicyAssocDataSource = "policyAssocDataSource";
			public const string DomainObjectResolver = "domainObjectResolver";
			public const string PolicyPublishChainProvider = "policyPublishChainProvider";
			public const string CacheInvalidator = "cacheInvalidator";
		}

		#endregion

		#region constants -- used only in Protector server

		/// <summary>
		/// Smaller distance means a closer association and wins when the same policy arrives from
		/// several sources.
		/// </summary>
		private const int POLICY_DISTANCE_FROM_SELF = 0;
		private const int POLICY_DISTANCE_FROM_GROUP = 1;
		private const int POLICY_DISTANCE_FROM_CONTAINER = 2;
		private const int POLICY_DISTANCE_MAX = int.MaxValue;

		private const int POLICY_METADATA_CACHE_INVALIDATE_DELAY = 3000;
		private const int POLICY_METADATA_CACHE_MAX_INVALIDATE_ERRORS = 10;

		#endregion

		#region members

		//lock object
		static readonly object lock_ = new object();

		static IConfiguration config_;
		static Tracer tracer_;

		//shared members

		static IDomainObjectResolver domainObjectResolver_;

		// shared with the cache invalidator thread
		static IPolicyServerDataSource associationDataSource_;

		static IPolicyDataSource policyDataSource_;
		static IDictionary<uint, DlpPolicy> policyMetadataCache_;
		static IdToPoliciesCache idsToPoliciesCache_;

		static AutoResetEvent idsToPoliciesCacheInvalidatorThreadEvent_;
		static Thread idsToPoliciesCacheInvalidatorThread_;

		static AutoResetEvent policyMetadataCacheInvalidatorThreadEvent_;
		static Thread policyMetadataCacheInvalidatorThread_;

		//server lifetime members;
		static PolicyEncodingCache policyEncodingCache_;
		static ICacheInvalidator cacheInvalidator_;
		static PolicyServerPublishChain publishChain_;
		#endregion

		/// <summary>
		/// Runs under the lock so reconfiguration is serialized; members are read from config
		/// before the caches that depend on them are built.
		/// </summary>
		public static void UpdateConfiguration(IConfiguration config, Tracer tracer)
		{
			lock (lock_)
			{
				try
				{
					config_ = config;
					tracer_ = tracer;
					InitMembersFromConfig_();
					InitCaches_();

					tracer_.Info("Successfully configured PolicyRequestHandler");
				}

				catch (Exception e)
				{
					if (tracer_ != null)
						tracer_.Fatal(e, "Failed to configure PolicyRequestHandler");
					throw;
				}
			}
		}

		#region Public methods

		/// <summary>
		/// Policy IDs are sorted so the encoder receives IDs and distances in a stable,
		/// index-aligned order regardless of dictionary ordering.
		/// </summary>
		public static void GetPolicyData(string principal, bool getMachinePolicy,
			AgentTypes agentType, AgentVersion agentVersion, string[] requestedFeatures, out byte[] hash,
			out ApplicationFeatures configuredFeatures,
			out IList<byte[]> payloads, out IList<byte[]> signatures, out IList<PublishedPolicy> policies,
			out IDictionary<uint, int> policyDistances)
		{
			// 1. retrieve the distances
			IDictionary<uint, int> policyIdToDistance = GetAssociatedPoliciesIdsAndDistances_(principal, getMachinePolicy,
				requestedFeatures);

			// 2. create policy IDs and distances lists -- sorted by id 

			List<uint> policyIds = new List<uint>(policyIdToDistance.Keys);
			policyIds.Sort();

			List<int> distList = policyIds.ConvertAll(delegate(uint id) { return policyIdToDistance[id]; });


			// 3. create an encoder for the specific agent/version and policy IDs

			PolicyEncodingCache.IPolicyEncoder encoder = PolicyEncoder.GetEncoder(policyEncodingCache_, publishChain_, config_,
				agentType, agentVersion, getMachinePolicy, policyIds.ToArray(), distList.ToArray());


			// 4. perform the actual data retrieval (via the cache)

			payloads = new List<byte[]>(policyIds.Count);
			signatures = new List<byte[]>(policyIds.Count);
			policies = new List<PublishedPolicy>(policyIds.Count);
			policyEncodingCache_.GetPolicyData(encoder, policies, payloads, signatures, out hash, out configuredFeatures);


			// 5. extract the (possibly updated) distances from the encoder (NOTE: the encoder's distances
			//    will be updated ONLY if the cache update actually took place, here, so this may or may not reflect
			//    the actual state of the cache.)
			policyDistances = encoder.PoliciesToEncode;
		}

		#endregion


		#region Private methods

		/// <summary>
		/// For each applicable policy keeps the smallest distance found: self 0, direct group 1,
		/// containers 2 and up, and the fixed IDs below at int.MaxValue.
		/// </summary>
		private static IDictionary<uint, int> GetAssociatedPoliciesIdsAndDistances_(string principal, bool getMachinePolicy, string[] requestedFeatures)
		{
			// policyIdToDistance collects all the polices applied to the user/machine.
			// for each policy it remembers the closest assciation.
			// i.e. if the user/machine is a memeber of a group that is associated with some policy,
			// and is also a member in a domain that is associated with that policy,
			// then the distance will be the one of the assicoation w.r.t the group

			uint objectId;
			uint[] parentIds, parentTypes, groupIds;
			if (getMachinePolicy)
			{
				objectId = domainObjectResolver_.GetDomainInfoForComputer(principal, out parentIds, out parentTypes, out groupIds);
			}
			else
			{
				objectId = domainObjectResolver_.GetDomainInfoForUser(principal, out parentIds, out parentTypes, out groupIds);
			}


			IDictionary<uint, int> policyIdToDistance = new Dictionary<uint, int>();

			PolicyOptions applyTo = (getMachinePolicy ? PolicyOptions.ApplyToMachine : PolicyOptions.ApplyToUser);



			//this code section needs the policyMetadataCache to not change while working - 
			//to ensure this, we acquire a local reference to the polciy cache and use it to satisfy all the requests
			IdToPoliciesCache idsToPolicyCache;
			IDictionary<uint, DlpPolicy> policyMetadataCache;
			// ReSharper disable MergeIdenticalSwitchSections
			switch (GetLocalCacheReferences_(out idsToPolicyCache, out policyMetadataCache))
			{
				case false:
					tracer_.Error("Failed to retrieve local references to the caches");
					throw new SOperationAbortedException(Errors.E_NULL_REFERENCE, "Failed to retrieve local references to the caches");
				default:
					break;
			}
			// ReSharper restore MergeIdenticalSwitchSections


			// process the disk policies first using their special id range

			AddAppliedPolicies_(policyIdToDistance, requestedFeatures,
				POLICY_DISTANCE_MAX, new uint[] { 2147482647u, 2147482648u },
				applyTo, policyMetadataCache);



			// 1. find the policies associated with the user/computer itself
			DirectoryObject.ObjectType objType = (getMachinePolicy ? DirectoryObject.ObjectType.Computer : DirectoryObject.ObjectType.User);
			IdToPoliciesCacheValue dirEntryToPolicies = idsToPolicyCache[objectId, (uint)objType];	//key -- to retrieve this policy (user/computer name or token)

			if (dirEntryToPolicies != null)
			{
				AddAppliedPolicies_(policyIdToDistance, requestedFeatures, POLICY_DISTANCE_FROM_SELF,
									dirEntryToPolicies.GetPolicies(), applyTo, policyMetadataCache);
			}


			// 2. find the policies associated with user/computer's direct groups
			tracer_.Debug("The user/computer is a member of the following groups: [{0}]", TextUtils.ConcatStrings(",", groupIds));
			foreach (uint groupId in groupIds)
			{
				// If it has direct associations they will be the second part of the key
				IdToPoliciesCacheValue groupEntryToPolicies = idsToPolicyCache[groupId, (uint)DirectoryObject.ObjectType.Group];	//key -- to retrieve this policy (group name or token)

				if (groupEntryToPolicies != null)
				{
					AddAppliedPolicies_(policyIdToDistance, requestedFeatures, POLICY_DISTANCE_FROM_GROUP,
										groupEntryToPolicies.GetPolicies(), applyTo, policyMetadataCache);
				}
			}


			// 3. find the policies associated with user/copmuter's containers and domains hierarchy
			tracer_.Debug("The user/computer is a member of the following path (ids, types): [{0}], [{1}]", TextUtils.ConcatStrings(",", parentIds), TextUtils.ConcatStrings(",", parentTypes));
			for (int i = 0; i < parentIds.Length; i++)
			{
				//If it has direct asociations (a directory object with no hierarchy), they will be the second part of the key
				IdToPoliciesCacheValue containerEntryToPolicies = idsToPolicyCache[parentIds[i], parentTypes[i]];	//key -- to retrieve this policy (group name or token)

				if (containerEntryToPolicies != null)
				{
					// Containers are taken in the order returned by the resolver; the i-th parent
					// gets distance 2 + i, e.g. the third parent gets 4.
					int distance = POLICY_DISTANCE_FROM_CONTAINER + i;
					AddAppliedPolicies_(policyIdToDistance, requestedFeatures, distance,
										containerEntryToPolicies.GetPolicies(), applyTo, policyMetadataCache);
				}
			}

			return policyIdToDistance;
		}

		#region Cache handling

		/// <summary>
		/// Invalidator threads and their events are created only on the first call; later
		/// reconfigurations rebuild the caches but reuse the running threads.
		/// </summary>
		private static void InitCaches_()
		{
			// 1. create the id-to-policies cache:
			//    a. create the cache by reading from the data source
			PopulateIdsToPoliciesCache_();

			//    b. if we've already created it, rely on its invalidator thread - otherwise, create a new one:
			if (idsToPoliciesCacheInvalidatorThread_ == null)
			{
				if (idsToPoliciesCacheInvalidatorThreadEvent_ == null)
				{
					//create an event initialized to non-signalled:
					idsToPoliciesCacheInvalidatorThreadEvent_ = new AutoResetEvent(false);
				}

				//create a new thread:
				idsToPoliciesCacheInvalidatorThread_ = new Thread(new ThreadStart(InvalidateIdsToPoliciesCache_));
				idsToPoliciesCacheInvalidatorThread_.IsBackground = true;	//these threads must not prevent the service from shutting down properly
				idsToPoliciesCacheInvalidatorThread_.Name = "IdToPoliciesCache Invalidator Thread";
				idsToPoliciesCacheInvalidatorThread_.Start();
			}


			// 2. create the policy metadata cache (uses the id-to-policies cache):
			//    a. create the cache by reading from the data source
			//    NOTE: it is possible that _idsToPoliciesCache was changed during this method, but this is OK -
			//          it is guaranteed to stay consistent w.r.t. _idsToPoliciesCache
			BuildPolicyMetadataCache_();

			//    b. if we've already created it, rely on its invalidator thread - otherwise, create a new one:
			if (policyMetadataCacheInvalidatorThread_ == null)
			{
				if (policyMetadataCacheInvalidatorThreadEvent_ == null)
				{
					//create an event initialized to non-signalled:
					policyMetadataCacheInvalidatorThreadEvent_ = new AutoResetEvent(false);
				}

				//create a new thread:
				policyMetadataCacheInvalidatorThread_ = new Thread(new ThreadStart(InvalidatePolicyMetadataCache_));
				policyMetadataCacheInvalidatorThread_.IsBackground = true;	//these threads must not prevent the service from shutting down properly
				policyMetadataCacheInvalidatorThread_.Name = "PolicyMetadataCache Invalidator Thread";
				policyMetadataCacheInvalidatorThread_.Start();
			}


			// 3. create the policy encoding cache:
			policyEncodingCache_ = new PolicyEncodingCache(tracer_.Clone(typeof(PolicyEncodingCache).Name));


			// 5. start listening to the cache invalidator events

			cacheInvalidator_.InvalidateAllPolicyAssociations += InvalidateAllCachedAssociations_;
			cacheInvalidator_.InvalidatePolicyMetadata += InvalidatePolicyMetadata_;
			cacheInvalidator_.InvalidatePolicy += InvalidateCachedPolicy_;
			cacheInvalidator_.InvalidateAllPolicies += InvalidateAllCachedPolicies_;
			cacheInvalidator_.InvalidateAllPoliciesByFeature += InvalidateAllPoliciesByFeature_;
		}

		private static void InitMembersFromConfig_()
		{
			domainObjectResolver_ = (IDomainObjectResolver)config_[ConfigItems.DomainObjectResolver];
			associationDataSource_ = (IPolicyServerDataSource)config_[ConfigItems.PolicyAssocDataSource];
			policyDataSource_ = (IPolicyDataSource)config_[ConfigItems.PolicyDataSource];

			var publishChainProvider = (IPublishChainProvider)config_[ConfigItems.PolicyPublishChainProvider];
			publishChain_ = new PolicyServerPublishChain(tracer_.Clone(typeof(PolicyServerPublishChain).Name),
				publishChainProvider,
				policyDataSource_);

			cacheInvalidator_ = (ICacheInvalidator)config_[ConfigItems.CacheInvalidator];
		}

		private static IDictionary<uint, DlpPolicy> GetPolicyMetadataCache_()
		{
			IDictionary<uint, DlpPolicy> policyMetadataCache = null;
			Interlocked.Exchange(ref policyMetadataCache, policyMetadataCache_);
			return policyMetadataCache;
		}

		/// <summary>
		/// A policy is skipped if absent from the metadata snapshot, lacking a requested body, or
		/// targeted only at the other principal kind; otherwise its distance is lowered if this one
		/// is closer.
		/// </summary>
		private static void AddAppliedPolicies_(
			IDictionary<uint, int> policyIdToDistance,
			string[] requestedFeatures,
			int policyDistance,
			IEnumerable<uint> policyIds,
			PolicyOptions requiredPolicyOptions,
			IDictionary<uint, DlpPolicy> policyMetadataCache)
		{
			foreach (uint policyId in policyIds)
			{
				DlpPolicy policy;
				//the policy may not be in the policy cache because the policies are updated in a multi-threaded environment
				if (!policyMetadataCache.TryGetValue(policyId, out policy))
				{
					tracer_.Info("PolicyId: {0} is not stored in the cache and was not added to the vector.", policyId);
					continue;
				}

				if (!policy.HasBody(requestedFeatures))
				{
					tracer_.Info("PolicyId: {0} has policy body of type that was not requested and was not added to the vector.", policyId);
					continue;
				}

				//the policy must match both requirements: ApplyToMachineAndUser and its specific options
				if (policy.Options == PolicyOptions.ApplyToMachineAndUser || policy.Options == requiredPolicyOptions)
				{
					if (!policyIdToDistance.ContainsKey(policyId) || policyIdToDistance[policyId] > policyDistance)
					{
						policyIdToDistance[policyId] = policyDistance;
					}
				}
				else
				{
					tracer_.Info("PolicyId: {0} whose policy options are {1} did not conform to the specified policy options {2} and was not added to the vector.",
						policyId, policy.Options, requiredPolicyOptions);
				}
			}
		}

		/// <summary>
		/// The symbol name is case sensitive, so calls compile in only when "Debug" is defined.
		/// </summary>
		[Conditional("Debug")]
		private static void DebugPrintIds_(ICollection<uint> policyIds, string principal)
		{
			if (policyIds.Count == 0)
			{
				tracer_.Debug("0 policies are associated with: {0}", principal);
				return;
			}

			IEnumerator<uint> enumerator = policyIds.GetEnumerator();
			enumerator.MoveNext();
			StringBuilder sb = new StringBuilder(enumerator.Current.ToString());
			while (enumerator.MoveNext())
				sb.AppendFormat(", {0}", enumerator.Current);

			tracer_.Debug("The following policies are associated with {0}: {1}",
				principal, sb.ToString());
		}

		#endregion

		#region thread routines

		static void InvalidateAllCachedAssociations_()
		{
			tracer_.Info("Signalling {0}", idsToPoliciesCacheInvalidatorThread_.Name);
			if (!idsToPoliciesCacheInvalidatorThreadEvent_.Set())
			{
				tracer_.Warning("Signalling {0} failed", idsToPoliciesCacheInvalidatorThread_.Name);
			}
		}

		static void InvalidatePolicyMetadata_()
		{
			tracer_.Info("Signalling {0}", policyMetadataCacheInvalidatorThread_.Name);
			if (!policyMetadataCacheInvalidatorThreadEvent_.Set())
			{
				tracer_.Warning("Signalling {0} failed", policyMetadataCacheInvalidatorThread_.Name);
			}
		}

		private static bool GetLocalCacheReferences_(out IdToPoliciesCache idsToPoliciesCache, out IDictionary<uint, DlpPolicy> policyMetadataCache)
		{
			idsToPoliciesCache = null;
			policyMetadataCache = null;

			Interlocked.Exchange(ref idsToPoliciesCache, idsToPoliciesCache_);
			if (idsToPoliciesCache == null)
				return false;

			policyMetadataCache = GetPolicyMetadataCache_();
			if (policyMetadataCache == null)
				return false;

			return true;
		}

		/// <summary>
		/// Builds a fresh read-only cache and publishes it with one atomic swap; readers holding
		/// the old reference keep using it unchanged.
		/// </summary>
		private static void PopulateIdsToPoliciesCache_()
		{
			IdToPoliciesCache cache = new IdToPoliciesCache();

			DataTable table = associationDataSource_.GetAllAssociations();
			foreach (DataRow row in table.Rows)
			{
				cache.Add(
					Convert.ToUInt32(row["EntityId"]),
					Convert.ToUInt32(row["EntityType"]),
					Convert.ToUInt32(row["PolicyId"]));
			}
			cache.SetReadOnly();

			Interlocked.Exchange(ref idsToPoliciesCache_, cache);
		}

		/// <summary>
		/// Runs forever; each signal triggers one full reload, and errors are logged without retry
		/// until the next signal.
		/// </summary>
		private static void InvalidateIdsToPoliciesCache_()
		{
			string tn = Thread.CurrentThread.Name;
			tracer_.Info("{0} was started.", tn);

			while (true)
			{
				try
				{
					tracer_.Debug("{0} waits for a signal from the cache invalidator.", tn);
					idsToPoliciesCacheInvalidatorThreadEvent_.WaitOne();

					tracer_.Debug("{0} will update _idsToPoliciesCache.", tn);
					PopulateIdsToPoliciesCache_();
					tracer_.Debug("{0} has updated _idsToPoliciesCache.", tn);

					FirePolicyUpdated_();
				}
				catch (ThreadAbortException)
				{
					tracer_.Warning("{0} is being aborted - exiting thread", tn);
					break;
				}
				catch (Exception e)
				{
					tracer_.Error(e, "An error happened in {0}.", tn);
					//doing nothing and ignoring the exception for now!!!
				}
			}
		}

		/// <summary>
		/// After a failed reload the thread re-signals itself, retrying roughly every 3 seconds
		/// until 10 consecutive failures; a success resets the count.
		/// </summary>
		private static void InvalidatePolicyMetadataCache_()
		{
			string tn = Thread.CurrentThread.Name;
			tracer_.Info("{0} was started.", tn);

			int errorsCounter = 0;
			while (true)
			{
				try
				{
					tracer_.Debug("{0} waits for a signal from the cache invalidator.", tn);
					policyMetadataCacheInvalidatorThreadEvent_.WaitOne();

					tracer_.Debug("{0} will update _policyMetadataCache.", tn);
					BuildPolicyMetadataCache_();
					errorsCounter = 0;
					tracer_.Debug("{0} has updated _policyMetadataCache.", tn);
				}
				catch (ThreadAbortException)
				{
					tracer_.Warning("{0} is being aborted - exiting thread", tn);
					break;
				}
                catch (SOperationAbortedException e)
				{
					errorsCounter++;
                    if (e.Error == Errors.E_DATA_SOURCE_ERROR)
					    tracer_.Error(e, "{0} Failed to load policies metadata due to a data source error, try {1} of {2}.", tn, errorsCounter, POLICY_METADATA_CACHE_MAX_INVALIDATE_ERRORS);
                    else tracer_.Error(e, "{0} Failed to load policies metadata due to some internal error, try {2} of {3}: {1}", tn, e.Error, errorsCounter, POLICY_METADATA_CACHE_MAX_INVALIDATE_ERRORS);

					if (errorsCounter <= POLICY_METADATA_CACHE_MAX_INVALIDATE_ERRORS)
					{
						policyMetadataCacheInvalidatorThreadEvent_.Set();
					}
				}
				catch (Exception e)
				{
					errorsCounter++;
					tracer_.Error(e, "A generic exception was caught in {0} while trying to read policies metadata, try {1} of {2}.", tn, errorsCounter, POLICY_METADATA_CACHE_MAX_INVALIDATE_ERRORS);
					//IGNORE THIS ERROR! (NO POLICY CHANGE WILL BE DETECTED!!! UNLESS A SERVICE RESTART is performed!!!)

					if (errorsCounter <= POLICY_METADATA_CACHE_MAX_INVALIDATE_ERRORS)
					{
						policyMetadataCacheInvalidatorThreadEvent_.Set();
					}
				}

				// The sleep also runs after successful reloads, so bursts of signals are coalesced
				// into at most one reload per delay.
				Thread.Sleep(POLICY_METADATA_CACHE_INVALIDATE_DELAY);
			}
		}

		private static void BuildPolicyMetadataCache_()
		{
			DlpPolicy[] policies = policyDataSource_.GetAllPolicies(string.Empty, true);

			// here we pack the policies in a format that suits this cache
			// 1. policy metadata dictionary

			IDictionary<uint, DlpPolicy> metadata = new Dictionary<uint, DlpPolicy>(policies.Length);
			foreach (DlpPolicy policy in policies)
			{
				// Each body is replaced by a parameterized body keyed by feature name and version,
				// so the cache holds metadata rather than full body contents.
				var tmpBodies = new Dictionary<BasePolicyBody, int>(policy.BodiesCount);
				foreach (BasePolicyBody body in policy)
				{
					tmpBodies.Add(new ParameterizedPolicyBody(body.FeatureName), body.BodyVersion);
				}

				foreach (var kvp in tmpBodies)
				{
					policy.SetBody(kvp.Key, kvp.Value);
				}

				metadata[Convert.ToUInt32(policy.Id)] = policy;
			}

			// 2. Assign to the cache
			Interlocked.Exchange(ref policyMetadataCache_, metadata);
		}
		#endregion

		#region Cache invalidation event handlers

		/// <summary>
		/// Invalidates encodings only for cached policies that have a body for any of the given
		/// features; with no metadata cache yet nothing happens.
		/// </summary>
		static void InvalidateAllPoliciesByFeature_(string[] features)
		{
			IDictionary<uint, DlpPolicy> policyStorage = GetPolicyMetadataCache_();
			if (policyStorage == null)
				return;

			// filter by feature names
			var policiesToInvalidate = new List<DlpPolicy>(policyStorage.Values);
			var filtered = policiesToInvalidate.FindAll(policy =>
			{
				foreach(string feature in features)
				{
					if (policy.HasBody(feature))
						return true;
				}
				return false;
			});

			// Get the ids
			var policyIdsToInvalidate = filtered.ConvertAll(from => Convert.ToUInt32(from.Id));

			// invalidate these policies in the encoding cache
			policyEncodingCache_.Invalidate(policyIdsToInvalidate);

			// finally - fire the event for those who're interested
			FirePolicyUpdated_(policyIdsToInvalidate.ToArray());
		}

		private static void InvalidateCachedPolicy_(uint policyId)
		{
			//invalidate the policy in the encoding cache
			policyEncodingCache_.Invalidate(new uint[] { policyId });

			// finally - fire the event for those who're interested
			FirePolicyUpdated_(policyId);
		}

		private static void InvalidateAllCachedPolicies_()
		{
			// invalidate all policies
			policyEncodingCache_.Invalidate();

			// finally - fire the event for those who're interested
			FirePolicyUpdated_();
		}

		/// <summary>
		/// Each listener is invoked asynchronously, so a slow or failing handler neither blocks the
		/// caller nor stops others; no policy IDs means all policies.
		/// </summary>
		private static void FirePolicyUpdated_(params uint[] policyIds)
		{
			if (PolicyUpdated == null)
				return;

			try
			{
				var invocationList = PolicyUpdated.GetInvocationList();

				if (invocationList.Length == 0)
					return;

				tracer_.Debug("Invoking PolicyUpdated for {0} listeners", invocationList.Length);

				PolicyUpdatedEventArgs policyUpdatedEventArgs = new PolicyUpdatedEventArgs(policyIds);

				foreach (var d in invocationList)
				{
					var ah = (EventHandler<PolicyUpdatedEventArgs>)d;
					ah.BeginInvoke(null, policyUpdatedEventArgs, null, ah);
				}
			}
			catch (Exception e)
			{
				tracer_.Warning(e, "Failed to invoke PolicyUpdated. This means a coder didn"
					+ "'thandle its method properly - system bug.");
			}
		}

		#endregion 

		#endregion
	}
}
