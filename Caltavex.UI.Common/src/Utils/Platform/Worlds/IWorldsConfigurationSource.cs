using System.Collections.Generic;

namespace Caltavex.UI.Common.Utils.Platform.Worlds
{
    /// <summary>
    /// Interface for a configuration source. can be from XML file or prepared code
    /// </summary>
    public interface IWorldsConfigurationSource
    {
        /// <summary>
        /// Source of the world configurations, either an XML file or prepared code.
        /// </summary>
        IList<WorldConfig> GetWorldsConfig();
    }
}
