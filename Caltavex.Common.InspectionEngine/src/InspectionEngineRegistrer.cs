/*
 * Sets two service configuration values and registers three singleton components, each under its
 * interface's type name. The registered_ flag makes repeated calls do nothing.
 */
using System.IO;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;

namespace Caltavex
{
    public static class InspectionEngineRegistrer
    {
        private static bool registered_ = false;

        public static void RegisterServices()
        {
            if (registered_) return;

            IConfiguration iconf = DIUtils.GetComponent<IConfiguration>("ServiceConfig");
            // Both configuration writes happen between acquiring and releasing the modification
            // lock, so other holders of the lock see both values or neither.
            iconf.AcquireModificationLock();
            iconf["AppWhitelistRunNumber"] = 2;
            iconf["TextExtractionTempDirPath"] = Path.Combine(AgentUtils.GetDataProtectionAgentFolder(), "extrtemp");
            iconf.ReleaseModificationLock();

            // Each component is keyed by the interface's short Name, such as "IDataInspector",
            // rather than by the class name.
            DIUtils.AddComponent<CachedInspectionDataSource>(typeof (IInspectionDataSource).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponent<ApplicationManager>(typeof(IApplicationManager).Name, ComponentLifestyle.Singleton);
            DIUtils.AddComponent<DataInspector>(typeof (IDataInspector).Name, ComponentLifestyle.Singleton);


            registered_ = true;
        }
    }
}
