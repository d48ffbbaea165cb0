/*
 * Returns a DB manager factory either for an explicit DBInfo or for an AgentDataSources value.
 */
using Caltavex.Utils.DB;

namespace Caltavex {
    public interface IConnectionPoolFactory {
        IDBManagerFactory GetDBManagerFactory(DBInfo dbInfo);
        IDBManagerFactory GetDBManagerFactory(AgentDataSources dbType);
    }

    public static class IConnectionPoolFactoryConfigKeys {
        public const string KeyfileDirectory = "KeyfileDirectory";
    }
}
