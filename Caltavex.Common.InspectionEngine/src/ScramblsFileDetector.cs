/*
 * Reports the Scrambls format when ScramblsUtils.IsScrambls accepts a stream over the data, and
 * Unknown_Fmt otherwise.
 */
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;

namespace Caltavex
{
    class ScramblsFileDetector : IFileFormatDetector
    {
        public FileFormats Detect(RawBytes data, Context context)
        {
            if (!ScramblsUtils.IsScrambls(data.ToStream()))
                return FileFormats.Unknown_Fmt;

            return FileFormats.Scrambls_Fmt;
        }
    }
}
