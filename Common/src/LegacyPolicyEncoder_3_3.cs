/*
 * Encodes policies for the 3.3 legacy format. The constructor loads the published policies and
 * splits them into specific ones (settings and encryptor) and protector ones. It sorts the
 * specific policies from general to specific and derives a cache key prefix from the hashes of
 * both groups. Only protector policies are encoded, and EncodePolicy merges the specific policies
 * into each one's configuration before publishing it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;

using Caltavex.Utils.Crypto;
using Caltavex.Utils.Config;

using Caltavex.Common.Policy;
using Caltavex.Common;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Domain;

namespace Caltavex
{
	class LegacyPolicyEncoder_3_3 : LegacyPolicyEncoder
	{
		private ApplicationFeatures features_;
		private string policyKeyPrefix_;

		// for iterating from specific to general
		private List<DlpPolicy> specificPolicies_;
		private List<DlpPolicy> protectorPolicies_;

		public LegacyPolicyEncoder_3_3(PolicyEncodingCache cache, IPolicyServerPublishChain publishChain, IConfiguration publishConfig, AgentTypes agentType, AgentVersion agentVersion, bool forMachine, uint[] policyIds, int[] policyDistances)
			: base(cache, publishChain, publishConfig, agentType, agentVersion, forMachine, policyIds, policyDistances)
		{
			// features_ is filled through the out parameter here, and every EncodePolicy call
			// returns it unchanged.
			IList<Common.Policy.Publishing.PublishedPolicy> publishedPolicies = GetPublishedPolicies_(cache, publishChain, out features_, publishConfig, agentType, forMachine, policyIds, policyDistances);

			specificPolicies_ = new List<DlpPolicy>(policyIds.Length);
			protectorPolicies_ = new List<Common.Policy.DlpPolicy>(policyIds.Length);

			// cache the published policies in memory for encoding
			for (int ii = 0; ii < publishedPolicies.Count; ii++)
			{
				Common.Policy.Publishing.PublishedPolicy pp = publishedPolicies[ii];
				Common.Policy.DlpPolicy p = pp.Policy;

				// Expects the published list to line up with policyDistances by index; the
				// encoding hash is kept on the policy as a Base64 custom attribute for the key
				// prefix below.
				p.Distance = policyDistances[ii];
				p.SetCustomAttribute("___policyHash___", Convert.ToBase64String(pp.EncodindHash));

				// The checks run in order, so a policy with a settings body never joins the
				// protector list even if it also has a protector body. The global settings policy
				// is left out here; EncodePolicy takes the global body from publishConfig_.
				if (p.HasBody(SecurityFeatures.SETTINGS))
				{
					// sort out explicit settings policies
					if (!DlpPolicyUtils.CompareIds(p.Id, ReservedPolicyIds.ReservedIds.GlobalSettingsPolicy))
					{
						specificPolicies_.Add(p);
					}
				}
				else if (p.HasBody(SecurityFeatures.ENCRYPTOR))
				{
					specificPolicies_.Add(p);
				}
				else if (p.HasBody(SecurityFeatures.PROTECTOR))
				{
					protectorPolicies_.Add(p);
				}
			}

			SortDlpPoliciesByDistanceFromGeneralToSpecific_();

			StringBuilder sb = new StringBuilder();
			foreach (DlpPolicy p in specificPolicies_)
			{
				sb.Append(p.GetCustomAttribute("___policyHash___"));
			}
			foreach (DlpPolicy p in protectorPolicies_)
			{
				sb.Append(p.GetCustomAttribute("___policyHash___"));
			}
			// Hashes the specific hashes in sorted order and then the protector hashes, so any
			// change to a policy's hash, to group membership or to the specific order changes the
			// prefix and every cache key. The default protector added below is not part of it.
			policyKeyPrefix_ = BasicCryptoUtils.ComputeMD5Hash(sb.ToString());

			// stealth: add machine caltavex policy in case there's no protector policy
			if (protectorPolicies_.Count == 0 && forMachine)
			{
				uint id = (uint)Common.Policy.ReservedPolicyIds.ReservedIds.DefaultProtectorPolicy;
				DlpPolicy p = publishChain_.GetPolicyToPublish(id);

				protectorPolicies_.Add(p);
				policyIdToDistance_.Add(id, p.Distance);
			}
		}

		public override IDictionary<uint, int> PoliciesToEncode
		{
			get
			{
				// Rebuilt on every read, mapping each protector policy id to its recorded
				// distance; an id missing from policyIdToDistance_ throws KeyNotFoundException.
				Dictionary<uint, int> policiesToEncode = new Dictionary<uint, int>();
				foreach (DlpPolicy p in protectorPolicies_)
				{
					uint id = Convert.ToUInt32(p.Id);
					policiesToEncode.Add(id, policyIdToDistance_[id]);
				}

				return policiesToEncode;
			}
		}

		public override string GetPolicyEncodingCacheKey(uint policyId)
		{
			// Policy 42 yields the prefix followed by "42".
			return policyKeyPrefix_ + policyId.ToString();
		}

		public override void EncodePolicy(uint policyId, out Common.Policy.Publishing.PublishedPolicy policy, out byte[] payload, out byte[] signature, out byte[] hash, out ICollection<uint> sourcePolicies, out ApplicationFeatures features)
		{
			DlpPolicy p = publishChain_.GetPolicyToPublish(policyId);

			// merge settings bodies
			SettingsPolicyBody globalSettings = new SettingsPolicyBody((string)publishConfig_["globalPolicyBody"]);
			SettingsPolicyBody mergedSettings = DlpPolicyUtils.MergeSettingsPolicies(globalSettings, specificPolicies_);

			// merge hde security actions
			SecurityActions hdeAction = DlpPolicyUtils.GetHdeSecurityAction(specificPolicies_);
			// Changes the fetched protector policy by setting the HDE action derived from the
			// specific policies.
			DlpPolicyUtils.SetProtectorHdeSecurityAction(hdeAction, p);

			IConfiguration baseConfig = new ReadWriteMemoryConfiguration();
			baseConfig.AcquireModificationLock();
			baseConfig["globalPolicyBody"] = mergedSettings.ToString();
			baseConfig["GenericFilePortsHandler"] = DlpPolicyUtils.GetFilePortsData(protectorPolicies_);
			baseConfig.ReleaseModificationLock();

			// The merged settings and the file ports data reach the publish chain layered together
			// with publishConfig_.
			IConfiguration filterConfig = new ReadOnlyLayeredConfiguration(new IConfiguration[] { baseConfig, publishConfig_ });


			// publish protector policy
			policy = publishChain_.Publish(agentVersion_, p, PolicyPublishTypes.Legacy, forMachine_, filterConfig);
			payload = policy.Payload;
			signature = policy.Signature;
			hash = policy.EncodindHash;

			features = features_;

			// Lists the protector policy, two reserved ids and then each specific policy; the
			// extra capacity of three covers the fixed entries.
			sourcePolicies = new List<uint>(specificPolicies_.Count + 3);
			sourcePolicies.Add(Convert.ToUInt32(p.Id));
			sourcePolicies.Add((uint)ReservedPolicyIds.ReservedIds.GlobalSettingsPolicy);
			sourcePolicies.Add((uint)ReservedPolicyIds.ReservedIds.SystemInstalledApplications);
			foreach (DlpPolicy sourcePolicy in specificPolicies_)
			{
				sourcePolicies.Add(Convert.ToUInt32(sourcePolicy.Id));
			}
		}

		private void SortDlpPoliciesByDistanceFromGeneralToSpecific_()
		{
			specificPolicies_.Sort(
				delegate(Common.Policy.DlpPolicy x, Common.Policy.DlpPolicy y)
				{
					if (x.Distance != y.Distance)
					{
						// A larger distance sorts first and ties go by name, so distances 2, 0 and
						// 1 come out as 2, 1, 0.
						return y.Distance.CompareTo(x.Distance);
					}
					else
					{
						return x.Name.CompareTo(y.Name);
					}
				});
		}
	}
}
