using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Caltavex.Utils.Broadcast;
using Caltavex.Utils.DB;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.Config
{
    /// <summary>
    /// Configuration items kept in a database table (columns name, value, type: the value's text and
    /// type name as ConfigurationUtils writes them). The items are read when it is made; a write goes
    /// to the table at once. Items are written only by the thread that holds the modification lock;
    /// when it releases the lock after a change, the listeners hear of it and, with a broadcaster,
    /// so do the other holders of the table, which then read it again.
    /// </summary>
    public class ReadWriteDBConfiguration : IConfiguration
    {
        public const string COLUMN_NAME = "name";
        public const string COLUMN_VALUE = "value";
        public const string COLUMN_TYPE = "type";

        private readonly Tracer tracer_;
        private readonly DBManager dbManager_;
        private readonly string table_;
        private readonly MessageBroadcasterClient broadcaster_;
        private readonly string message_;
        private readonly Dictionary<string, object> items_ = new Dictionary<string, object>();
        private int lockDepth_;
        private bool changed_;

        public ReadWriteDBConfiguration(Tracer tracer, DBManager dbManager, string table)
            : this(tracer, dbManager, table, null, null)
        {
        }

        /// <summary>A change is broadcast as the message (with the table's name); the same message from another holder reloads the items.</summary>
        public ReadWriteDBConfiguration(Tracer tracer, DBManager dbManager, string table, MessageBroadcasterClient broadcaster, string message)
        {
            ArgumentGuard.NotNull(dbManager, "dbManager");
            ArgumentGuard.NotNullOrEmpty(table, "table");
            tracer_ = tracer ?? TracerFactory.GetTracer(typeof(ReadWriteDBConfiguration));
            dbManager_ = dbManager;
            table_ = table;
            broadcaster_ = broadcaster;
            message_ = message;
            Load_();
            if (broadcaster_ != null)
            {
                broadcaster_.AddMessageBroadcastHandler(OnMessage_, true);
            }
        }

        public object this[string key]
        {
            get
            {
                lock (items_)
                {
                    object value;
                    if (!items_.TryGetValue(key, out value))
                    {
                        throw new KeyNotFoundException(string.Format("No configuration item '{0}' in table {1}", key, table_));
                    }
                    return value;
                }
            }
            set
            {
                if (!Monitor.IsEntered(items_))
                {
                    throw new InvalidOperationException("The configuration is written without holding its modification lock");
                }
                Store_(key, value);
                items_[key] = value;
                changed_ = true;
            }
        }

        public bool HasItem(string key)
        {
            lock (items_)
            {
                return items_.ContainsKey(key);
            }
        }

        public int ItemCount
        {
            get
            {
                lock (items_)
                {
                    return items_.Count;
                }
            }
        }

        public ICollection<string> ItemNames
        {
            get
            {
                lock (items_)
                {
                    return new List<string>(items_.Keys);
                }
            }
        }

        public void AcquireModificationLock()
        {
            Monitor.Enter(items_);
            lockDepth_++;
        }

        public void ReleaseModificationLock()
        {
            bool notify = --lockDepth_ == 0 && changed_;
            if (notify)
            {
                changed_ = false;
            }
            Monitor.Exit(items_);
            if (notify)
            {
                if (broadcaster_ != null)
                {
                    broadcaster_.BroadcastMessage(message_, table_);
                }
                RaiseChange_();
            }
        }

        public event ActionHandler OnConfigurationChange;

        private void Load_()
        {
            IQueryBuilder qb = dbManager_.QueryBuilder;
            ISelect select = qb.Select(
                new IExpression[] { qb.ColumnName(COLUMN_NAME), qb.ColumnName(COLUMN_VALUE), qb.ColumnName(COLUMN_TYPE) },
                new IFromClause[] { qb.FromClause(table_) });
            lock (items_)
            {
                using (DataTable rows = dbManager_.Select(select))
                {
                    items_.Clear();
                    foreach (DataRow row in rows.Rows)
                    {
                        string text = row[COLUMN_VALUE] == DBNull.Value ? null : Convert.ToString(row[COLUMN_VALUE]);
                        string type = row[COLUMN_TYPE] == DBNull.Value ? null : Convert.ToString(row[COLUMN_TYPE]);
                        items_[Convert.ToString(row[COLUMN_NAME])] = ConfigurationUtils.ValueFromText(text, type);
                    }
                }
            }
            tracer_.Debug("Read {0} configuration items from {1}", items_.Count, table_);
        }

        private void Store_(string key, object value)
        {
            string type;
            string text = ConfigurationUtils.ValueToText(value, out type);
            IQueryBuilder qb = dbManager_.QueryBuilder;
            IUpdateFromValues update = qb.UpdateFromValues(
                table_,
                new IColumnAssignment[] { qb.ColumnAssignment(COLUMN_VALUE, qb.Value(text)), qb.ColumnAssignment(COLUMN_TYPE, qb.Value(type)) },
                PredicateUtils.CreateEqualsPredicate(qb, COLUMN_NAME, key));
            if (dbManager_.Update(update) == 0)
            {
                dbManager_.Insert(qb.InsertFromValues(
                    table_,
                    new IColumnName[] { qb.ColumnName(COLUMN_NAME), qb.ColumnName(COLUMN_VALUE), qb.ColumnName(COLUMN_TYPE) },
                    new IValue[] { qb.Value(key), qb.Value(text), qb.Value(type) }));
            }
        }

        private void OnMessage_(IMessageBroadcaster broadcaster, string sourceName, string message, object arg)
        {
            if (message != message_)
            {
                return;
            }
            try
            {
                Load_();
                RaiseChange_();
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to read {0} again after {1} from {2}", table_, message, sourceName);
            }
        }

        private void RaiseChange_()
        {
            ActionHandler handler = OnConfigurationChange;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
