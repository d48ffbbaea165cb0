/*
 * Produces the encoded DLP form of each requested policy for one agent version and request kind,
 * in the shape PolicyEncodingCache consumes. GetEncoder chooses this class or a legacy 3.3 encoder
 * by comparing the agent version with Ver3_4_9SP2_HF5. The constructor pairs each policy id with
 * its distance. The cache then walks PoliciesToEncode, asks for a key per id, and calls
 * EncodePolicy for stale entries, which publishes through the publish chain. LegacyPolicyEncoder
 * builds its published policy list by running a current-version encoder through the same cache.
 */
using System.Collections.Generic;
using Caltavex.Common.Policy;
using System.Security.Cryptography;
using Caltavex.Common;
using Caltavex.Common.Domain;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Config;

namespace Caltavex
{
	public class PolicyEncoder : PolicyEncodingCache.IPolicyEncoder
	{
		protected PolicyEncodingCache encodingCache_;
        protected IPolicyServerPublishChain publishChain_;
        protected IConfiguration publishConfig_;
        protected AgentTypes agentType_;
        protected AgentVersion agentVersion_;
        protected bool forMachine_;
        /// <summary>
        /// The cache walks these keys in enumeration order, so that order decides the trie path and
        /// the combined hash it gets.
        /// </summary>
        protected IDictionary<uint, int> policyIdToDistance_;

        protected PolicyEncoder(PolicyEncodingCache cache,
                                IPolicyServerPublishChain publishChain,
                                IConfiguration publishConfig,
                                AgentTypes agentType,
                                AgentVersion agentVersion,
                                bool forMachine,
                                uint[] policyIds,
                                int[] policyDistances)
        {
            encodingCache_ = cache;
            publishChain_ = publishChain;
            publishConfig_ = publishConfig;
            agentType_ = agentType;
            agentVersion_ = agentVersion;
            forMachine_ = forMachine;
			policyIdToDistance_ = _MapIdToDistance(policyIds, policyDistances);
        }

        public AgentTypes AgentType
        {
            get { return agentType_; }
        }

        public AgentVersion AgentVersion
        {
            get { return agentVersion_; }
        }

        public bool ForMachine
        {
            get { return forMachine_; }
        }

        public virtual IDictionary<uint, int> PoliciesToEncode
		{
			get { return policyIdToDistance_; }
		}

		/// <summary>
		/// The plain decimal id, for example 42 becomes "42". Two encoders that use this key in the
		/// same cache partition therefore share one encoded entry per id.
		/// </summary>
		public virtual string GetPolicyEncodingCacheKey(uint policyId)
		{
			return policyId.ToString();
		}

		/// <summary>
		/// Publishes as DLP for this encoder's version and machine flag. The only source policy is
		/// the id itself, which is what Invalidate(ids) matches when marking entries stale.
		/// </summary>
		public virtual void EncodePolicy(uint policyId,
								 out PublishedPolicy policy,
                                 out byte[] payload,
								 out byte[] signature,
								 out byte[] hash,
                                 out ICollection<uint> sourcePolicies,
                                 out ApplicationFeatures features)
		{
            policy = publishChain_.Publish(agentVersion_, policyId, PolicyPublishTypes.DLP, forMachine_, publishConfig_);
			payload = policy.Payload;
			signature = policy.Signature;
			hash = policy.EncodindHash;
			sourcePolicies = new List<uint>(new uint[] { policyId });
            features = DlpPolicyUtils.GetFeaturesImpliedByPublishedPolicy(policy.Policy);
		}

        /// <summary>
        /// Versions at or above Ver3_4_9SP2_HF5 get this class; older versions get
        /// LegacyPolicyEncoder_3_3 with the same arguments.
        /// </summary>
        public static PolicyEncodingCache.IPolicyEncoder GetEncoder(PolicyEncodingCache cache,
                                                                    IPolicyServerPublishChain publishChain,
                                                                    IConfiguration publishConfig,
                                                                    AgentTypes agentType,
                                                                    AgentVersion agentVersion,    
                                                                    bool forMachine,  
                                                                    uint[] policyIds,
                                                                    int[] policyDistances)
        {
			if (agentVersion >= Caltavex.Common.Policy.AgentVersion.Ver3_4_9SP2_HF5)
			{
                return new PolicyEncoder(cache, publishChain, publishConfig, agentType, agentVersion, forMachine, policyIds, policyDistances);
			}
			else
			{
                return new LegacyPolicyEncoder_3_3(cache, publishChain, publishConfig, agentType, agentVersion, forMachine, policyIds, policyDistances);
			}
        }

		/// <summary>
		/// Pairs arrays by index. policyDistances shorter than policyIds throws
		/// IndexOutOfRangeException, and extra distances are ignored. A repeated id makes
		/// Dictionary.Add throw, and null arrays throw.
		/// </summary>
		private IDictionary<uint, int> _MapIdToDistance(uint[] policyIds, int[] policyDistances)
		{
			Dictionary<uint, int> idToDistance = new Dictionary<uint, int>(policyIds.Length);
			for (int index = 0; index < policyIds.Length; ++index)
			{
				idToDistance.Add(policyIds[index], policyDistances[index]);
			}
			return idToDistance;
		}
	}

	internal abstract class LegacyPolicyEncoder : PolicyEncoder
	{
        public LegacyPolicyEncoder(PolicyEncodingCache cache,
                                   IPolicyServerPublishChain publishChain,
                                   IConfiguration publishConfig,
                                   AgentTypes agentType,
                                   AgentVersion agentVersion,    
                                   bool forMachine,  
                                   uint[] policyIds,
                                   int[] policyDistances)
            : base(cache, publishChain, publishConfig, agentType, agentVersion, forMachine, policyIds, policyDistances)
        {
        }

		/// <summary>
		/// Ignores this encoder's own version and asks for a Ver3_4_9SP2_HF5 encoder, whose cache
		/// entries keep the PublishedPolicy object. Null payload and signature lists mean only
		/// policies are collected, and the combined hash is discarded.
		/// </summary>
		public virtual IList<PublishedPolicy> GetPublishedPolicies_(
			PolicyEncodingCache cache,
			IPolicyServerPublishChain publishChain,
			out ApplicationFeatures features,
            IConfiguration publishConfig,
            AgentTypes agentType,
            bool forMachine,
			uint[] policyIds,
			int[] policyDistances)
		{
            PolicyEncodingCache.IPolicyEncoder policyEncoder = PolicyEncoder.GetEncoder(cache, publishChain, publishConfig, agentType, AgentVersion.Ver3_4_9SP2_HF5, forMachine, policyIds, policyDistances);
			IList<PublishedPolicy> publishedPolicies = new List<PublishedPolicy>(policyIds.Length);
			byte[] hash;
			// Runs through encodingCache_, the cache this encoder was built with, so the entries
			// are shared with ordinary current-version requests.
			encodingCache_.GetPolicyData(policyEncoder, publishedPolicies, null, null, out hash, out features);
            return publishedPolicies;
		}
	}
}
