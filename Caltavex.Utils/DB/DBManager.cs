using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Caltavex.Utils.Exceptions.DB;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.DB
{
    /// <summary>
    /// One connection to a database: runs the query builder's statements, spelled in the
    /// provider's dialect with every value as a parameter, inside a transaction when one is
    /// started. An engine error surfaces as DBException (DBExceptionDuplicateKey for a duplicate key).
    /// </summary>
    public class DBManager : IDisposable
    {
        private readonly IDBProvider provider_;
        private IDbConnection connection_;
        private IDbTransaction transaction_;

        public DBManager(IDBProvider provider, Tracer tracer)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");
            provider_ = provider;
            Tracer = tracer ?? TracerFactory.GetTracer(typeof(DBManager));
        }

        public Tracer Tracer { get; private set; }

        public IQueryBuilder QueryBuilder
        {
            get { return DB.QueryBuilder.Instance; }
        }

        /// <summary>Opens the connection unless it is open.</summary>
        internal void Connect()
        {
            if (connection_ != null && connection_.State == ConnectionState.Open)
                return;
            if (connection_ != null)
                connection_.Dispose();
            connection_ = null;
            try
            {
                connection_ = provider_.CreateConnection();
            }
            catch (Exception e)
            {
                throw provider_.TranslateException(e);
            }
        }

        /// <summary>Starts a read-committed transaction.</summary>
        public void StartTransaction()
        {
            StartTransaction(IsolationLevel.ReadCommitted);
        }

        public void StartTransaction(IsolationLevel isolationLevel)
        {
            if (transaction_ != null)
                throw new InvalidOperationException("A transaction is already started");
            Connect();
            try
            {
                transaction_ = connection_.BeginTransaction(provider_.Dialect.Isolation(isolationLevel));
            }
            catch (Exception e)
            {
                throw provider_.TranslateException(e);
            }
        }

        public bool IsTransactionStarted()
        {
            return transaction_ != null;
        }

        /// <summary>Commits the transaction; without one, nothing happens.</summary>
        public void Commit()
        {
            if (transaction_ == null)
                return;
            IDbTransaction transaction = transaction_;
            transaction_ = null;
            try
            {
                transaction.Commit();
            }
            catch (Exception e)
            {
                throw provider_.TranslateException(e);
            }
            finally
            {
                transaction.Dispose();
            }
        }

        /// <summary>Rolls the transaction back; without one, nothing happens.</summary>
        public void Rollback()
        {
            if (transaction_ == null)
                return;
            IDbTransaction transaction = transaction_;
            transaction_ = null;
            try
            {
                transaction.Rollback();
            }
            catch (Exception e)
            {
                throw provider_.TranslateException(e);
            }
            finally
            {
                transaction.Dispose();
            }
        }

        /// <summary>The rows the select returns; its columns are named as the select names them.</summary>
        public DataTable Select(ISelect select)
        {
            return Run_((SqlNode)select, command =>
            {
                using (IDataReader reader = command.ExecuteReader())
                {
                    return Fill_(reader);
                }
            });
        }

        /// <summary>The first column of the first row; null when there is no row.</summary>
        public object ExecuteScalar(ISelect select)
        {
            return Run_((SqlNode)select, command => command.ExecuteScalar());
        }

        /// <summary>The number of rows inserted.</summary>
        public int Insert(IInsert insert)
        {
            return Execute_(insert);
        }

        /// <summary>The number of rows updated.</summary>
        public int Update(IUpdate update)
        {
            return Execute_(update);
        }

        /// <summary>The number of rows deleted.</summary>
        public int Delete(IDelete delete)
        {
            return Execute_(delete);
        }

        public int TruncateTable(ITruncateTable truncate)
        {
            return Execute_(truncate);
        }

        /// <summary>Runs a statement given as SQL text, with no parameters.</summary>
        public int ExecuteNonQuery(string sql)
        {
            Connect();
            try
            {
                using (IDbCommand command = CreateCommand_(sql))
                {
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw provider_.TranslateException(e);
            }
        }

        public bool IsExistingTable(string tableName)
        {
            return Convert.ToInt64(Run_(new FunctionNode(w => w.Dialect.CountTables(w.Parameter(tableName))),
                                        command => command.ExecuteScalar())) > 0;
        }

        /// <summary>Takes the named lock for this connection, waiting up to timeout seconds; false if it stayed taken.</summary>
        public bool GetLock(string name, int timeout)
        {
            Connect();
            return provider_.GetLock(connection_, name, timeout);
        }

        public void ReleaseLock(string name)
        {
            provider_.ReleaseLock(connection_, name);
        }

        public void Dispose()
        {
            try
            {
                Rollback();
            }
            finally
            {
                if (connection_ != null)
                    connection_.Dispose();
                connection_ = null;
            }
        }

        private int Execute_(object statement)
        {
            BulkNode bulk = statement as BulkNode;
            if (bulk == null)
                return Run_((SqlNode)statement, command => command.ExecuteNonQuery());

            int count = 0;
            foreach (object single in bulk.Statements)
                count += Execute_(single);
            return count;
        }

        private T Run_<T>(SqlNode statement, Func<IDbCommand, T> execute)
        {
            Connect();
            SqlWriter writer = new SqlWriter(provider_.Dialect);
            string sql = statement.ToSql(writer);
            if (Tracer.IsDebugEnabled)
                Tracer.Debug("SQL: {0}", sql);
            try
            {
                using (IDbCommand command = CreateCommand_(sql))
                {
                    foreach (KeyValuePair<string, object> parameter in writer.Parameters)
                    {
                        IDbDataParameter p = command.CreateParameter();
                        p.ParameterName = parameter.Key;
                        provider_.Dialect.SetParameter(p, parameter.Value);
                        command.Parameters.Add(p);
                    }
                    return execute(command);
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e, "Statement failed: {0}", sql);
                throw provider_.TranslateException(e);
            }
        }

        private IDbCommand CreateCommand_(string sql)
        {
            IDbCommand command = connection_.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction_;
            return command;
        }

        /// <summary>
        /// Reads all rows, then types each column by its values: the one type they share, or
        /// object when they differ (an engine may store values of several types in one column).
        /// A repeated column name gets a number, as in "PK1".
        /// </summary>
        private static DataTable Fill_(IDataReader reader)
        {
            int count = reader.FieldCount;
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                reader.GetValues(row);
                rows.Add(row);
            }

            DataTable table = new DataTable();
            for (int i = 0; i < count; ++i)
            {
                Type type = null;
                foreach (object[] row in rows)
                {
                    if (row[i] == null || row[i] is DBNull)
                        continue;
                    if (type == null)
                        type = row[i].GetType();
                    else if (type != row[i].GetType())
                    {
                        type = typeof(object);
                        break;
                    }
                }
                if (type == null)
                    type = reader.GetFieldType(i) ?? typeof(object);

                string name = reader.GetName(i);
                if (string.IsNullOrEmpty(name))
                    name = "Column" + (i + 1);
                string unique = name;
                for (int n = 1; table.Columns.Contains(unique); ++n)
                    unique = name + n;
                table.Columns.Add(unique, type);
            }

            table.BeginLoadData();
            foreach (object[] row in rows)
                table.Rows.Add(row);
            table.EndLoadData();
            table.AcceptChanges();
            return table;
        }
    }
}
