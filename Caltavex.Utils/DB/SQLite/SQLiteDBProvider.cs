using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Caltavex.Utils.Exceptions.DB;
using Caltavex.Utils.Trace;
using Mono.Data.Sqlite;

namespace Caltavex.Utils.DB.SQLite
{
    /// <summary>
    /// A SQLite database file, through Mono.Data.Sqlite over the system's libsqlite3. SQLite has no
    /// named locks; they are held in this process, per database file.
    /// </summary>
    public class SQLiteDBProvider : IDBProvider
    {
        private const int BUSY_TIMEOUT_SECONDS = 30;

        private static readonly SQLiteDialect dialect_ = new SQLiteDialect();
        private static readonly Dictionary<string, SemaphoreSlim> locks_ = new Dictionary<string, SemaphoreSlim>();

        private readonly Tracer tracer_;

        public SQLiteDBProvider(Tracer tracer, DBInfo dbInfo)
        {
            if (dbInfo == null)
                throw new ArgumentNullException("dbInfo");
            tracer_ = tracer ?? TracerFactory.GetTracer(typeof(SQLiteDBProvider));
            DBInfo = dbInfo;
        }

        public DBInfo DBInfo { get; private set; }

        public SqlDialect Dialect
        {
            get { return dialect_; }
        }

        public IDbConnection CreateConnection()
        {
            SqliteConnection connection = new SqliteConnection(ConnectionString_(DBInfo.DBName, DBInfo.External ? null : DBInfo.Password, DBInfo.External));
            try
            {
                connection.Open();
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        public Exception TranslateException(Exception e)
        {
            if (e is DBException)
                return e;
            SqliteException sqlite = e as SqliteException;
            if (sqlite != null && sqlite.ErrorCode == SQLiteErrorCode.Constraint
                && (e.Message.IndexOf("UNIQUE", StringComparison.OrdinalIgnoreCase) >= 0 || e.Message.IndexOf("PRIMARY KEY", StringComparison.OrdinalIgnoreCase) >= 0))
                return new DBExceptionDuplicateKey(e.Message, e);
            if (e is SqliteException || e is DataException || e is System.Data.Common.DbException)
                return new DBException(e.Message, e);
            return e;
        }

        public bool GetLock(IDbConnection connection, string name, int timeoutSeconds)
        {
            return Lock_(name).Wait(TimeSpan.FromSeconds(Math.Max(0, timeoutSeconds)));
        }

        public void ReleaseLock(IDbConnection connection, string name)
        {
            SemaphoreSlim semaphore = Lock_(name);
            lock (semaphore)
            {
                if (semaphore.CurrentCount == 0)
                    semaphore.Release();
            }
        }

        /// <summary>Sets the database file's password (null or empty for none) from the one it has.</summary>
        public static void SetDBPassword(string dbPath, string oldPassword, string newPassword)
        {
            if (string.IsNullOrEmpty(oldPassword) && string.IsNullOrEmpty(newPassword))
                return;
            using (SqliteConnection connection = new SqliteConnection(ConnectionString_(dbPath, oldPassword, true)))
            {
                connection.Open();
                connection.ChangePassword(string.IsNullOrEmpty(newPassword) ? null : newPassword);
            }
        }

        private SemaphoreSlim Lock_(string name)
        {
            string key = System.IO.Path.GetFullPath(DBInfo.DBName) + "|" + name;
            lock (locks_)
            {
                SemaphoreSlim semaphore;
                if (!locks_.TryGetValue(key, out semaphore))
                {
                    semaphore = new SemaphoreSlim(1, 1);
                    locks_.Add(key, semaphore);
                }
                return semaphore;
            }
        }

        private static string ConnectionString_(string path, string password, bool failIfMissing)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = path;
            builder.Version = 3;
            builder.DefaultTimeout = BUSY_TIMEOUT_SECONDS;
            builder.FailIfMissing = failIfMissing;
            if (!string.IsNullOrEmpty(password))
                builder.Password = password;
            return builder.ToString();
        }
    }
}
