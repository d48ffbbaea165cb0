/*
 * Implements ICacheInvalidator by raising its five invalidation events only when the matching Fire
 * method is called explicitly. The policy id or feature names are passed through to handlers
 * unchanged. Each Fire method does nothing when its event has no subscribers, because invoking a
 * null delegate would throw NullReferenceException.
 */
using System;

namespace Caltavex
{
    public class ExplicitCacheInvalidator : ICacheInvalidator
    {
        public event InvalidatePolicyHandler InvalidatePolicy;
        public event InvalidateAllPoliciesHandler InvalidateAllPolicies;
        public event InvalidateAllPolicyAssociationsHandler InvalidateAllPolicyAssociations;
        public event InvalidatePolicyMetadataHandler InvalidatePolicyMetadata;
        public event InvalidateAllPoliciesByFeatureHandler InvalidateAllPoliciesByFeature;


        public void FireInvalidatePolicy(UInt32 policyId)
        {
            if (this.InvalidatePolicy != null)
            {
                this.InvalidatePolicy(policyId);
            }
        }

        public void FireInvalidateAllPolicies()
        {
            if (this.InvalidateAllPolicies != null)
            {
                this.InvalidateAllPolicies();
            }
        }

        /// <summary>
        /// The features array is forwarded as given, including null or empty arrays.
        /// </summary>
        public void FireInvalidateAllPoliciesByFeature(string[] features)
        {
            if (this.InvalidateAllPoliciesByFeature != null)
            {
                this.InvalidateAllPoliciesByFeature(features);
            }
        }

        public void FireInvalidateAllPolicyAssociations()
        {
            if (this.InvalidateAllPolicyAssociations != null)
            {
                this.InvalidateAllPolicyAssociations();
            }
        }

        public void FireInvalidatePolicyMetadata()
        {
            if (this.InvalidatePolicyMetadata != null)
            {
                this.InvalidatePolicyMetadata();
            }
        }

        
    }
}
