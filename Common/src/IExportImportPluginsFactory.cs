/*
 * Factory that hands out every export/import plugin as one collection.
 */
using System.Collections.Generic;

namespace Caltavex
{
    public interface IExportImportPluginsFactory
    {
        ICollection<IExportImportPlugin> GetAllPlugIns();
    }
}
