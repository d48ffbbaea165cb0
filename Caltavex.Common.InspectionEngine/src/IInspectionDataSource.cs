using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    /// <summary>
    /// Interface for the data to be inspected by the inspection engine.
    /// Engine will try to get all the available data for the could contain something.
    /// </summary>
    public interface IInspectionDataSource
    {
        /// <summary>
        /// Get the container's data and contexts (if any).
        /// </summary>
        /// <param name="fromStorage">is the storage medium</param>
        /// <param name="principal">is the MSI principle</param>
        /// <param name="securityFeature">is the security feature</param>
        /// <returns>An array of objects with data (and optional context) or an empty array.</returns>
        ProcessedInspectionData GetInspectionData(StorageType fromStorage, string principal, string securityFeature);

        /// <summary>
        /// Get the container's data and contexts (if any).
        /// </summary>
        /// <param name="principal">is the MSI principle</param>
        /// <param name="securityFeature">is the security feature</param>
        /// <returns>An array of objects with data (and optional context) or an empty array.</returns>
        ProcessedInspectionData GetInspectionData(string principal, string securityFeature);
    }
}
