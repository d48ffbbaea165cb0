using Caltavex.Common.Policy;

namespace Caltavex
{
    /// <summary>The discovery controller's feature and the id of the policy errors it reports.</summary>
    public static class SecurityFeatureIds
    {
        public const string Discovery = SecurityFeatures.DISCOVERY;
        public const string POLICY_FORMAT_ERROR_ID = PolicyErrorIDs.POLICY_FORMAT_ERROR_ID;
    }
}
