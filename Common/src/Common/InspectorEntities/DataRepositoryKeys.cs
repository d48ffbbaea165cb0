/*
 * Keys for stored inspector values, grouped into discovery scan data, suspension data and file
 * counts. Each value is explicit, so reordering the members does not change their numbers.
 */
namespace Caltavex.Common.InspectorEntities
{
    public enum DataRepositoryKeys
    {
        /// <summary>
        /// The discovery keys run 0 to 6, the suspension keys 7 and 8, and the counts 9 and 10.
        /// </summary>
        DiscoveryMaxNumberOfFilesToScan = 0,
        DiscoveryScannedFiles = 1,
        DiscoveryPolicyName = 2,
        DiscoveryPolicyId = 3,
        DiscoveryPolicyRevision = 4,
        DiscoveryRescanRevision = 5,
        DiscoveryScanState = 6,

        DataInspectorSuspended = 7,
        DataInspectorSuspensionDuration = 8,

        NumberOfScannedFiles = 9,
        TopCContinuesMaxNumberOfFiles = 10,
    }
}
