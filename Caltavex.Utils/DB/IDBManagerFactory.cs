using System;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.DB
{
    /// <summary>Hands out connected DBManagers of one database and takes them back.</summary>
    public interface IDBManagerFactory : IDisposable
    {
        Tracer Tracer { get; set; }

        DBManager AcquireConnectedDBManager();

        /// <summary>Takes a manager back; a transaction it left open is rolled back.</summary>
        void ReleaseDBManager(DBManager dbManager);
    }
}
