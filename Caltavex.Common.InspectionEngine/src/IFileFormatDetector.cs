using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;

namespace Caltavex
{
    /// <summary>
    /// Interface for file format detection.
    /// </summary>
    internal interface IFileFormatDetector
    {
        /// <summary>
        /// Detects the format of the data.
        /// </summary>
        /// <param name="data">the data.</param>
        /// <param name="context">The context for the data.</param>
        /// <returns>The detected format.</returns>
        FileFormats Detect(RawBytes data, Context context);
    }
}
