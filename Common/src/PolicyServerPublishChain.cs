using System;
using System.Collections.Generic;
using System.Globalization;

using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils.Config;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// The policy server's side of publishing: a policy is loaded from the data source and run
    /// through the chain that the provider holds for its bodies and the publish type, for one
    /// principal kind (machine or user) and the version of the agent that asked for it.
    /// </summary>
    public class PolicyServerPublishChain : IPolicyServerPublishChain
    {
        private readonly Tracer tracer_;
        private readonly IPublishChainProvider chainProvider_;
        private readonly IPolicyDataSource policyDataSource_;

        public PolicyServerPublishChain(Tracer tracer, IPublishChainProvider chainProvider, IPolicyDataSource policyDataSource)
        {
            if (tracer == null)
                throw new ArgumentNullException("tracer");
            if (chainProvider == null)
                throw new ArgumentNullException("chainProvider");
            if (policyDataSource == null)
                throw new ArgumentNullException("policyDataSource");

            tracer_ = tracer;
            chainProvider_ = chainProvider;
            policyDataSource_ = policyDataSource;
        }

        public PublishedPolicy Publish(AgentVersion clientVersion, object policyId, PolicyPublishTypes type, bool machine, IConfiguration config)
        {
            return Publish(clientVersion, GetPolicyToPublish(policyId), type, machine, config);
        }

        /// <summary>
        /// The sinks run in chain order on one published policy, keyed by the principal kind and
        /// the agent's version, so that the translation downgrades it for older agents. A failing
        /// optional sink is logged and skipped; a failing mandatory sink fails the publish.
        /// </summary>
        public PublishedPolicy Publish(AgentVersion clientVersion, DlpPolicy policy, PolicyPublishTypes type, bool machine, IConfiguration config)
        {
            IList<IPublishSink> chain = chainProvider_.GetPublishChain(policy, type);
            if (chain == null)
                throw new SOperationAbortedException(Errors.PolicyPublishFailure, "Policy {0} has no body with a {1} publish chain", policy.Id, type);

            PolicyTypes policyType = (machine ? PolicyTypes.Machine : PolicyTypes.User) | GetVersionType_(clientVersion);
            PublishedPolicy published = new PublishedPolicy(policy);
            Dictionary<PolicyTypes, PublishedPolicy> policies = new Dictionary<PolicyTypes, PublishedPolicy>();
            policies[policyType] = published;
            IConfiguration persist = new ReadWriteMemoryConfiguration();

            foreach (IPublishSink sink in chain)
            {
                try
                {
                    sink.Publish(config, policy, policies, CultureInfo.CurrentCulture, persist);
                }
                catch (Exception e)
                {
                    tracer_.Warning(e, "Publish sink {0} failed for policy {1} ({2})", sink.Name, policy.Id, policyType);
                    if (sink.IsMandatory)
                        throw SOperationAbortedException.FromException(e, Errors.PolicyPublishFailure);
                }
            }

            return published;
        }

        public DlpPolicy GetPolicyToPublish(object policyId)
        {
            return policyDataSource_.GetPolicy(policyId, false, false);
        }

        /// <summary>
        /// The policy type of the agent's version; agents from 3.4.9 SP2 HF5 on all take the
        /// newest form.
        /// </summary>
        private static PolicyTypes GetVersionType_(AgentVersion version)
        {
            if (version >= AgentVersion.Ver3_4_9SP2_HF5)
                return PolicyTypes.V3_4_9_SP2HF5;

            switch (version)
            {
                case AgentVersion.Ver3_2: return PolicyTypes.V3_2;
                case AgentVersion.Ver3_3: return PolicyTypes.V3_3;
                case AgentVersion.Ver3_3_5: return PolicyTypes.V3_3_5;
                case AgentVersion.Ver3_3H: return PolicyTypes.V3_3_H;
                case AgentVersion.Ver3_4_1: return PolicyTypes.V3_4_1;
                case AgentVersion.Ver3_4_2: return PolicyTypes.V3_4_2;
                case AgentVersion.Ver3_4_3: return PolicyTypes.V3_4_3;
                case AgentVersion.Ver3_4_4: return PolicyTypes.V3_4_4;
                case AgentVersion.Ver3_4_5: return PolicyTypes.V3_4_5;
                case AgentVersion.Ver3_4_5_GA: return PolicyTypes.V3_4_5_GA;
                case AgentVersion.Ver3_4_6_RC: return PolicyTypes.V3_4_6_RC;
                case AgentVersion.Ver3_4_7: return PolicyTypes.V3_4_7;
                case AgentVersion.Ver3_4_8: return PolicyTypes.V3_4_8;
                default: return PolicyTypes.Unknown;
            }
        }
    }
}
