using System;
using System.Data;

namespace Caltavex.Utils.DB
{
    /// <summary>One database engine: its connections, its SQL dialect, its errors and its named locks.</summary>
    public interface IDBProvider
    {
        DBInfo DBInfo { get; }

        SqlDialect Dialect { get; }

        /// <summary>A new open connection to the database.</summary>
        IDbConnection CreateConnection();

        /// <summary>The DBException (DBExceptionDuplicateKey for a duplicate key) an engine error stands for.</summary>
        Exception TranslateException(Exception e);

        /// <summary>Takes the named lock for the connection, waiting up to timeoutSeconds; false if it stayed taken.</summary>
        bool GetLock(IDbConnection connection, string name, int timeoutSeconds);

        void ReleaseLock(IDbConnection connection, string name);
    }
}
