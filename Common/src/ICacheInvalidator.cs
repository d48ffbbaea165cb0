/*
 * Declares the events a source raises to tell caches to drop one policy, all policies, all policy
 * associations, policy metadata, or all policies of a feature.
 */
namespace Caltavex
{
	public interface ICacheInvalidator
	{
		#region Events

		event InvalidatePolicyHandler InvalidatePolicy;
		event InvalidateAllPoliciesHandler InvalidateAllPolicies;
		event InvalidateAllPolicyAssociationsHandler InvalidateAllPolicyAssociations;
		event InvalidatePolicyMetadataHandler InvalidatePolicyMetadata;
		event InvalidateAllPoliciesByFeatureHandler InvalidateAllPoliciesByFeature;

		#endregion
	}  // interface ICacheInvalidator
}
