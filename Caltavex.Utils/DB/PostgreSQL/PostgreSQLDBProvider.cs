using System;
using System.Data;
using System.Threading;
using Caltavex.Utils.Exceptions.DB;
using Caltavex.Utils.Trace;
using Npgsql;

namespace Caltavex.Utils.DB.PostgreSQL
{
    /// <summary>
    /// A PostgreSQL database on a server, through Npgsql. The DBInfo names the host, port, user,
    /// password and database. Named locks are the server's session advisory locks, so they hold
    /// across the processes that share the database.
    /// </summary>
    public class PostgreSQLDBProvider : IDBProvider
    {
        private const string DUPLICATE_KEY_STATE = "23505";
        private const int LOCK_POLL_MILLISECONDS = 100;

        private static readonly PostgreSQLDialect dialect_ = new PostgreSQLDialect();

        private readonly Tracer tracer_;
        private readonly string connectionString_;

        public PostgreSQLDBProvider(Tracer tracer, DBInfo dbInfo)
        {
            if (dbInfo == null)
                throw new ArgumentNullException("dbInfo");
            tracer_ = tracer ?? TracerFactory.GetTracer(typeof(PostgreSQLDBProvider));
            DBInfo = dbInfo;

            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = dbInfo.Host;
            if (dbInfo.Port != 0)
                builder.Port = dbInfo.Port;
            builder.Database = dbInfo.DBName;
            builder.Username = dbInfo.User;
            if (!string.IsNullOrEmpty(dbInfo.Password))
                builder.Password = dbInfo.Password;
            connectionString_ = builder.ToString();
        }

        public DBInfo DBInfo { get; private set; }

        public SqlDialect Dialect
        {
            get { return dialect_; }
        }

        public IDbConnection CreateConnection()
        {
            NpgsqlConnection connection = new NpgsqlConnection(connectionString_);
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
            PostgresException postgres = e as PostgresException;
            if (postgres != null && postgres.SqlState == DUPLICATE_KEY_STATE)
                return new DBExceptionDuplicateKey(e.Message, e);
            if (e is NpgsqlException || e is DataException || e is System.Data.Common.DbException)
                return new DBException(e.Message, e);
            return e;
        }

        public bool GetLock(IDbConnection connection, string name, int timeoutSeconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(Math.Max(0, timeoutSeconds));
            while (true)
            {
                if (Convert.ToBoolean(Lock_(connection, "pg_try_advisory_lock", name)))
                    return true;
                if (DateTime.UtcNow >= end)
                    return false;
                Thread.Sleep(LOCK_POLL_MILLISECONDS);
            }
        }

        public void ReleaseLock(IDbConnection connection, string name)
        {
            if (connection == null || connection.State != ConnectionState.Open)
                return;
            if (!Convert.ToBoolean(Lock_(connection, "pg_advisory_unlock", name)))
                tracer_.Warning("The lock {0} was not held", name);
        }

        private object Lock_(IDbConnection connection, string function, string name)
        {
            try
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT " + function + "(hashtextextended(@name, 0))";
                    IDbDataParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@name";
                    parameter.Value = name;
                    command.Parameters.Add(parameter);
                    return command.ExecuteScalar();
                }
            }
            catch (Exception e)
            {
                throw TranslateException(e);
            }
        }
    }
}
