using System;
using System.IO;
using System.Xml;
using Caltavex.Utils.DB;
using Caltavex.Utils.Trace;

namespace Caltavex.Tests
{
    /// <summary>The server database that bin/dbinfo.xml names (tests/db/start-postgres.sh starts it).</summary>
    internal static class ServerDb
    {
        public static readonly Tracer Tracer = TracerFactory.GetTracer(typeof(ServerDb));

        public static readonly IDBManagerFactory Factory = Create_();

        /// <summary>A name no earlier run has used.</summary>
        public static string Unique(string name)
        {
            return name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static IDBManagerFactory Create_()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Path.GetDirectoryName(typeof(ServerDb).Assembly.Location), "dbinfo.xml"));
            DBInfo info = new DBInfo(doc.DocumentElement);
            return PooledDBManagerFactory.Instance(Tracer, DBProviderFactory.GetDBProvider(Tracer, info));
        }
    }
}
