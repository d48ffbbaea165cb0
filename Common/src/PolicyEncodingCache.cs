/*
 * Caches encoded policies, together with the combined hash and features of ordered policy lists,
 * so repeated requests reuse earlier encoding. The store is split per request type: agent version,
 * plus a user or machine flag for older versions. Each part has a map from policy key to encoded
 * entry and a trie keyed by the sequence of policy keys, whose nodes hold the hash and features of
 * that prefix. GetPolicyData walks the trie, re-encodes stale entries and recomputes a prefix when
 * its entry's generation has moved. Invalidate marks entries stale by source policy or drops
 * everything.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils.Collections;
using Caltavex.Common;
using Caltavex.Utils.Crypto;
using Caltavex.Common.Domain;
using Caltavex.Utils.Config;
using Caltavex.Common.Policy;
using Caltavex.Utils.Trace;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    public class PolicyEncodingCache
    {
        public interface IPolicyEncoder
        {
            IDictionary<uint, int> PoliciesToEncode { get; }

            string GetPolicyEncodingCacheKey(uint policyId);

            void EncodePolicy(uint policyId,
                              out PublishedPolicy policy,
                              out byte[] payload,
                              out byte[] signature,
                              out byte[] hash,
                              out ICollection<uint> sourcePolicies,
                              out ApplicationFeatures features);

            AgentTypes AgentType { get; }
            AgentVersion AgentVersion { get; }
            bool ForMachine { get; }
        }

        /// <summary>
        /// Maps a request-type key built by _GetPerRequestTypeCache to its part. Every access locks
        /// this dictionary itself.
        /// </summary>
        private IDictionary<string, _PerRequestTypeCache> _cache = new Dictionary<string, _PerRequestTypeCache>();

        /// <summary>
        /// The tracer argument is not stored.
        /// </summary>
        public PolicyEncodingCache(Tracer tracer)
        {
        }

        public void GetPolicyData(IPolicyEncoder policyEncoder,
                                  IList<PublishedPolicy> policies,
                                  IList<byte[]> payloads,
                                  IList<byte[]> signatures,
                                  out byte[] hash,
                                  out ApplicationFeatures features)
        {
            _PerRequestTypeCache perRequestTypeCache = _GetPerRequestTypeCache(policyEncoder.AgentVersion, policyEncoder.ForMachine);
            // The root is seeded with an empty hash and no features, so the first prefix combines
            // the empty hash with the first policy's hash.
            Trie<string,_PrefixCache>.Node<string,_PrefixCache> node = perRequestTypeCache.IdListToPolicyListCache.Root;
            Trie<string,_PrefixCache>.Node<string,_PrefixCache> prevNode = node;
            foreach (uint policyId in policyEncoder.PoliciesToEncode.Keys)
            {
                string policyKey = policyEncoder.GetPolicyEncodingCacheKey(policyId);
                node.GetNextNode(policyKey, true, out node);
                // Lock order is node, then the key map inside _GetPolicyCache, then the policy
                // entry. Invalidate takes _cache, then the key map, then the entry, so the two
                // never wait on each other in opposite orders.
                lock (node)
                {
                    if (node.Value == null)
                    {
                        node.Value = new _PrefixCache();
                        // A new prefix node binds to the shared per-key entry, so every prefix
                        // ending in the same policy key reuses one encoding.
                        node.Value.LastPolicyCache = _GetPolicyCache(perRequestTypeCache.PolicyKeyToPolicyCache, policyKey);
                    }
                    _PrefixCache prefixCache = node.Value;
                    _PolicyCache policyCache = prefixCache.LastPolicyCache;
                    lock (policyCache)
                    {
                        // Re-encodes only when the entry is invalid, and each re-encode bumps its
                        // generation.
                        _UpdatePolicyCache(policyId, policyCache, policyEncoder);

                        // A new prefix has LastPolicyCacheGeneration 0 and the first encode raises
                        // the entry to 1, so the prefix is computed. A later Invalidate plus
                        // re-encode moves it to 2, forcing a recompute. Child nodes are dropped
                        // because their hashes were built on this prefix's old hash.
                        if (prefixCache.LastPolicyCacheGeneration != policyCache.Generation)
                        {
                            // Hashes chain along the list: [A,B] yields Combine(Combine(empty,
                            // hashA), hashB).
                            prefixCache.Hash = _ComputeCombinedHashes(prevNode.Value.Hash, policyCache.Hash);
                            prefixCache.Features = prevNode.Value.Features | policyCache.Features;
                            prefixCache.LastPolicyCacheGeneration = policyCache.Generation;
                            node.RemoveChildNodes();
                        }
                    }

                    // Output lists get one entry per policy in request order; a null list is
                    // skipped.
                    if (policies != null)
                    {
                        policies.Add(policyCache.Policy);
                    }
                    if (payloads != null)
                    {
                        payloads.Add(policyCache.Payload);
                    }
                    if (signatures != null)
                    {
                        signatures.Add(policyCache.Signature);
                    }
                }
                prevNode = node;
            }

            // With an empty policy list the walk stays at the root, giving an empty hash and
            // ApplicationFeatures.None.
            hash = node.Value.Hash;
            features = node.Value.Features;
        }

        /// <summary>
        /// Marks stale each entry, in every part, whose source policies include any given id. Such
        /// entries are re-encoded on next use, and the generation bump makes the prefixes that use
        /// them recompute. The _cache lock keeps the set of parts fixed during the scan.
        /// </summary>
        public void Invalidate(IEnumerable<uint> policies)
        {
            lock (_cache)
            {
                foreach (uint policyId in policies)
                {
                    foreach (_PerRequestTypeCache perRequestTypeCache in _cache.Values)
                    {
                        lock (perRequestTypeCache.PolicyKeyToPolicyCache)
                        {
                            foreach (_PolicyCache policyCache in perRequestTypeCache.PolicyKeyToPolicyCache.Values)
                            {
                                if (policyCache.SourcePolicies != null && policyCache.SourcePolicies.Contains(policyId))
                                {
                                    lock (policyCache)
                                    {
                                        policyCache.IsValid = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops every part. A GetPolicyData call already holding an old part finishes on it, while
        /// later calls start from empty parts.
        /// </summary>
        public void Invalidate()
        {
            lock (_cache)
            {
                _cache.Clear();
            }
        }

        private _PerRequestTypeCache _GetPerRequestTypeCache(AgentVersion agentVersion, bool forMachine)
        {
            // Below Ver3_4_9SP2_HF5 the key gets "M" or "U" appended, so machine and user requests
            // are cached apart. From that version on, both share one part keyed by the version
            // alone.
            string perRequestTypeCacheKey = string.Format("{0}{1}", agentVersion.ToString(), agentVersion < AgentVersion.Ver3_4_9SP2_HF5 ? (forMachine ? "M" : "U") : string.Empty);
            _PerRequestTypeCache perRequestTypeCache = null;
            lock (_cache)
            {
                if (!_cache.TryGetValue(perRequestTypeCacheKey, out perRequestTypeCache))
                {
                    perRequestTypeCache = new _PerRequestTypeCache();
                    _PrefixCache prefixCache = new _PrefixCache();
                    // Seeds the root prefix that the first step of every walk combines with.
                    prefixCache.Hash = new byte[0];
                    prefixCache.Features = ApplicationFeatures.None;
                    perRequestTypeCache.IdListToPolicyListCache.Root.Value = prefixCache;
                    _cache[perRequestTypeCacheKey] = perRequestTypeCache;
                }
            }

            return perRequestTypeCache;
        }

        private _PolicyCache _GetPolicyCache(IDictionary<string, _PolicyCache> policyKeyToPolicyCache, string policyKey)
        {
            _PolicyCache policyCache = null;
            // Get-or-create under the map's lock, so concurrent walks for the same key share one
            // entry.
            lock (policyKeyToPolicyCache)
            {
                if (!policyKeyToPolicyCache.TryGetValue(policyKey, out policyCache))
                {
                    policyCache = new _PolicyCache();
                    policyKeyToPolicyCache[policyKey] = policyCache;
                }
            }

            return policyCache;
        }

        private void _UpdatePolicyCache(uint policyId, _PolicyCache policyCache, IPolicyEncoder policyEncoder)
        {
            if (policyCache.IsValid)
            {
                return ;
            }
            policyEncoder.EncodePolicy(policyId,
                                       out policyCache.Policy,
                                       out policyCache.Payload,
                                       out policyCache.Signature,
                                       out policyCache.Hash,
                                       out policyCache.SourcePolicies,
                                       out policyCache.Features);
            // Only Ver3_4_9SP2_HF5 keeps the PublishedPolicy object. For other versions
            // GetPolicyData adds null to its policies list, and only the payload, signature and
            // hash remain.
            if (policyEncoder.AgentVersion != AgentVersion.Ver3_4_9SP2_HF5)
            {
                policyCache.Policy = null;
            }
            ++policyCache.Generation;
            policyCache.IsValid = true;
        }

        private byte[] _ComputeCombinedHashes(byte[] prevHash, byte[] currentHash)
        {
            // A null on either side yields null, and that null then carries through every longer
            // prefix, since the next combine sees a null prevHash.
            if ((prevHash == null) || (currentHash == null))
            {
                return null;
            }
            return BasicCryptoUtils.ComputeCombinedHash(new byte[][] {prevHash, currentHash});
        }

        /// <summary>
        /// Starts invalid with generation 0 (matching InitialGeneration) and is filled in place by
        /// EncodePolicy's out arguments.
        /// </summary>
        private class _PolicyCache
        {
            public const int InitialGeneration = 0;

            public ICollection<uint> SourcePolicies;
            public bool IsValid;
            public int Generation;
            public PublishedPolicy Policy;
            public byte[] Payload;
            public byte[] Signature;
            public byte[] Hash;
            public ApplicationFeatures Features;
        }

        private class _PrefixCache
        {
            public byte[] Hash;
            public ApplicationFeatures Features;
            public _PolicyCache LastPolicyCache;
            /// <summary>
            /// Records which generation of LastPolicyCache the Hash and Features of this prefix
            /// were built from.
            /// </summary>
            public int LastPolicyCacheGeneration;
        }

        private class _PerRequestTypeCache
        {
            private const int InitialPolicyCacheSize = 111;

            public IDictionary<string, _PolicyCache> PolicyKeyToPolicyCache = new Dictionary<string, _PolicyCache>(InitialPolicyCacheSize);
            /// <summary>
            /// A trie path is the request's policy keys in order, so [A,B] and [B,A] are separate
            /// prefixes with separate hashes.
            /// </summary>
            public Trie<string, _PrefixCache> IdListToPolicyListCache = new Trie<string,_PrefixCache>();
        }
    }
}
