using System;
using Caltavex.Utils.DB.PostgreSQL;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.DB
{
    /// <summary>The provider for the engine a DBInfo names.</summary>
    public static class DBProviderFactory
    {
        public static IDBProvider GetDBProvider(Tracer tracer, DBInfo dbInfo)
        {
            if (dbInfo == null)
                throw new ArgumentNullException("dbInfo");

            switch (dbInfo.DBProvider)
            {
                case DBProviders.SQLLite:
                    return new SQLiteDBProvider(tracer, dbInfo);
                case DBProviders.PostgreSQL:
                    return new PostgreSQLDBProvider(tracer, dbInfo);
                default:
                    throw new NotSupportedException("No database provider for " + dbInfo.DBProvider);
            }
        }
    }
}
