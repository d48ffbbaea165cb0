/*
 * Supplies default extraction settings, turning extraction on for seven FileFormats values, among
 * them PKZIP_Fmt, RAR_Fmt, TAR_Fmt and MS_OutlookPST_Fmt.
 */
using System.Collections.Generic;

namespace Caltavex.Common.InspectorEntities
{
    public class FileFormatsExtraction
    {
        public static IDictionary<FileFormats, bool> GetExtractionConfiguration()
        {
            // A new dictionary is built on each call, so a caller changing its copy leaves later
            // results unaffected.
            return new Dictionary<FileFormats, bool>
                                    {
                                        {FileFormats.Compress_Fmt, true},
                                        {FileFormats.MIME_Fmt, true},
                                        {FileFormats.MS_OutlookPST_Fmt, true},
                                        {FileFormats.OLE_Fmt, true},
                                        {FileFormats.PKZIP_Fmt, true},
                                        {FileFormats.RAR_Fmt, true},
                                        {FileFormats.TAR_Fmt, true}
                                    };
        }
    }
}
