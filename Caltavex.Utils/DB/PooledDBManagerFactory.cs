using System;
using System.Collections.Generic;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.DB
{
    /// <summary>
    /// Keeps the connected managers of one database for reuse. There is one factory per database
    /// (engine and name); Instance returns it.
    /// </summary>
    public sealed class PooledDBManagerFactory : IDBManagerFactory
    {
        private static readonly Dictionary<string, PooledDBManagerFactory> instances_ = new Dictionary<string, PooledDBManagerFactory>();

        private readonly IDBProvider provider_;
        private readonly Stack<DBManager> idle_ = new Stack<DBManager>();

        private PooledDBManagerFactory(Tracer tracer, IDBProvider provider)
        {
            Tracer = tracer;
            provider_ = provider;
        }

        public static IDBManagerFactory Instance(IDBProvider provider)
        {
            return Instance(TracerFactory.GetTracer(typeof(PooledDBManagerFactory)), provider);
        }

        public static IDBManagerFactory Instance(Tracer tracer, IDBProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            string key = provider.DBInfo.DBProvider + "|" + provider.DBInfo.Host + ":" + provider.DBInfo.Port + "|" + provider.DBInfo.DBName;
            lock (instances_)
            {
                PooledDBManagerFactory factory;
                if (!instances_.TryGetValue(key, out factory))
                {
                    factory = new PooledDBManagerFactory(tracer, provider);
                    instances_.Add(key, factory);
                }
                return factory;
            }
        }

        public Tracer Tracer { get; set; }

        public DBManager AcquireConnectedDBManager()
        {
            DBManager dbManager = null;
            lock (idle_)
            {
                if (idle_.Count != 0)
                    dbManager = idle_.Pop();
            }
            if (dbManager == null)
                dbManager = new DBManager(provider_, Tracer);
            dbManager.Connect();
            return dbManager;
        }

        public void ReleaseDBManager(DBManager dbManager)
        {
            if (dbManager == null)
                return;
            if (dbManager.IsTransactionStarted())
            {
                Tracer.Warning("A DB manager was released in a transaction; it is rolled back");
                dbManager.Rollback();
            }
            lock (idle_)
            {
                idle_.Push(dbManager);
            }
        }

        /// <summary>Closes the idle connections; the factory stays usable.</summary>
        public void Dispose()
        {
            lock (idle_)
            {
                while (idle_.Count != 0)
                    idle_.Pop().Dispose();
            }
        }
    }
}
