/*
 * Maps a publish type and policy body name to an ordered list of sinks. AddChain registers the
 * lists, and GetPublishChain picks one for a policy by testing its bodies in a fixed priority
 * order.
 */
using System.Collections.Generic;

namespace Caltavex.Common.Policy.Publishing
{
    public class PublishChainProvider : IPublishChainProvider
    {
        #region IPublishChainProvider Members
        /// <summary>
        /// The outer key is the publish type and the inner key is the body name; each inner map is
        /// created on the first AddChain for its type.
        /// </summary>
        private IDictionary<PolicyPublishTypes, IDictionary<string, IList<IPublishSink>>> publishChains_ =
            new Dictionary<PolicyPublishTypes, IDictionary<string, IList<IPublishSink>>>();

        /// <summary>
        /// A later call with the same type and body name replaces the earlier chain.
        /// </summary>
        public void AddChain(PolicyPublishTypes type, string bodyName, IList<IPublishSink> chain)
        {
            if (!publishChains_.ContainsKey(type))
            {
                publishChains_[type] = new Dictionary<string, IList<IPublishSink>>();
            }
            publishChains_[type][bodyName] = chain;
        }

        /// <summary>
        /// The first matching body wins, so a policy holding both $$$encryptor and $$$settings gets
        /// the encryptor chain. It returns null when none match, and the indexer throws
        /// KeyNotFoundException if that type or body was never added.
        /// </summary>
        public IList<IPublishSink> GetPublishChain(DlpPolicy policy, PolicyPublishTypes type)
        {
            if (policy.HasBody("$$$protector"))
            {
                return publishChains_[type]["$$$protector"];
            }
            if (policy.HasBody("$$$encryptor"))
            {
                return publishChains_[type]["$$$encryptor"];
            }
            if (policy.HasBody("$$$inspector"))
            {
                return publishChains_[type]["$$$inspector"];
            }
            if (policy.HasBody("$$$settings"))
            {
                return publishChains_[type]["$$$settings"];
            }
            if (policy.HasBody("$$$discovery"))
            {
                return publishChains_[type]["$$$discovery"];
            }
            if (policy.HasBody("$$$agentprotector"))
            {
                return publishChains_[type]["$$$agentprotector"];
            }
            if (policy.HasBody("$$$mobile"))
            {
                return publishChains_[type]["$$$mobile"];
            }
            return null;
        }
        #endregion
    }
}
