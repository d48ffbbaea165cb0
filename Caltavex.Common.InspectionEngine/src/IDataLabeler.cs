using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    /// <summary>
    /// Interface for all data labelers
    /// </summary>
    public interface IDataLabeler
    {
        /// <summary>
        /// Labels a file.
        /// </summary>
        /// <param name="labelingConfig">labeling config</param>
        /// <param name="template">labeling template</param>
        /// <param name="incidentInfo">incident info</param>
        /// <returns>modification requests</returns>
        ICollection<IDataModificationRequest> Label(SensitivityLevelsConfig labelingConfig, DataLabelTemplate template, AgentIncidentInfo incidentInfo);

        /// <summary>
        /// Cleans up internal state
        /// </summary>
        void Clean(AgentIncidentInfo incidentInfo);
    }
}
