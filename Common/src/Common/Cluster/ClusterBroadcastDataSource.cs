/*
 * Stores cluster-wide broadcast messages as rows of one database table and reads them back by
 * sequence ID. The constructor builds reusable query pieces (the from clause and column names)
 * once, and every later query reuses them. RegisterClusterBroadcast writes a row stamped with this
 * node's name and role, with the argument serialized by BinaryFormatter and stored as Base64 text.
 * GetUnsentBroadcasts returns rows above a last-seen ID with the argument decoded back to raw
 * bytes, GetMaxBroadcastID gives the current end of the sequence, and DeleteUsedMessages trims old
 * rows. Every database call runs inside a delegate passed to ExecuteDBMethod, which supplies the
 * DBManager and query builder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Trace;
using Caltavex.Utils.DB;

namespace Caltavex.Common.Cluster
{
    public class ClusterBroadcastDataSource : IClusterBroadcastDataSource, IDisposable
    {
        #region Consts...

        /// <summary>
        /// Inserts and deletes name the table directly; selects go through fromClusterBroadcast_
        /// instead.
        /// </summary>
        private const string TABLE_NAME = "clusterbroadcast";
        /// <summary>
        /// Member names double as the real column names through ToString(), both when building
        /// queries and when reading DataRow fields, so renaming a member changes the column the
        /// code expects.
        /// </summary>
        private enum ClusterBroadcastTableColumns 
        {   
            SequenceID = 0,
            ServerNode,
            NodeRole,
            Message,
            Argument,
        }

        #endregion

        #region Members...

        /// <summary>
        /// Owned by this instance: Dispose disposes it.
        /// </summary>
        private readonly IDBManagerFactory dbMgrFactory_ = null;
        /// <summary>
        /// Server node and role are written into every row this instance registers, whoever later
        /// reads it.
        /// </summary>
        private readonly string serverNode_;
        private readonly ClusterNodeRole nodeRole_;

        /// <summary>
        /// Used only for writing arguments; readers get the serialized bytes back, not a
        /// deserialized object.
        /// </summary>
        private readonly BinaryFormatter binaryFormatter_;

        /// <summary>
        /// Single-element from clause list, null until InitQueryComponents_ has run.
        /// </summary>
        private IList fromClusterBroadcast_;

        private IColumnName sequenceIDColumn_;
        private IColumnName serverNodeColumn_;
        private IColumnName nodeRoleColumn_;
        private IColumnName messageColumn_;
        private IColumnName argumentColumn_;
        private IList allGetColumns_;
        /// <summary>
        /// Leaves out SequenceID, so inserts never supply it; the four values in
        /// RegisterClusterBroadcast must follow this order.
        /// </summary>
        private IList allInsertColumns_;

        #endregion

        public ClusterBroadcastDataSource(Tracer tracer, IDBManagerFactory factory, string serverNode, ClusterNodeRole nodeRole)
        {
            // Tracer and factory must be non-null; serverNode is not checked and may be null.
            if (tracer == null)
            {
                throw new ArgumentNullException("tracer");
            }

            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            dbMgrFactory_ = factory;
            serverNode_ = serverNode;
            nodeRole_ = nodeRole;

            binaryFormatter_ = new BinaryFormatter();

            // Must come after dbMgrFactory_ is assigned, because it runs a database call to obtain
            // the query builder.
            InitQueryComponents_();
        }

        #region IClusterBroadcastDataSource

        /// <summary>
        /// MAX over an empty table comes back as DBNull or null and is mapped to 0. Example: rows
        /// with IDs 5 and 7 give 7, and an empty table gives 0, so GetUnsentBroadcasts(0) then
        /// returns every row.
        /// </summary>
        public UInt64 GetMaxBroadcastID()
        {
            return dbMgrFactory_.ExecuteDBMethod<UInt64>(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                object result = dbManager.ExecuteScalar(builder.Select(GetMaxBroadcastExpression_(builder), fromClusterBroadcast_,
                                                                       null, null, null));
                if((result == System.DBNull.Value) || (result == null))
                {
                    return 0;
                }

                return Convert.ToUInt64(result);
            });
        }

        // Receive all broadcasts with id > lastSequenceID.
        public ClusterBroadcast[] GetUnsentBroadcasts(UInt64 lastSequenceID)
        {
            // No ordering is passed to the select, so the largest SequenceID is not necessarily
            // the last array element.
            return dbMgrFactory_.ExecuteDBMethod<ClusterBroadcast[]>(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                List<ClusterBroadcast> retVal = new List<ClusterBroadcast>();

                using (DataTable result = dbManager.Select(builder.Select(allGetColumns_, fromClusterBroadcast_,
                                                                          GetNewMessagesPredicate_(lastSequenceID, builder), null, null)))
                {
                    foreach (DataRow row in result.Rows)
                    {
                        UInt64 sequenceID = Convert.ToUInt64(row[ClusterBroadcastTableColumns.SequenceID.ToString()]);
                        string serverNode = Convert.ToString(row[ClusterBroadcastTableColumns.ServerNode.ToString()]);
                        // NodeRole is stored as its int value and cast back to the enum here.
                        ClusterNodeRole role = (ClusterNodeRole)Convert.ToInt32(row[ClusterBroadcastTableColumns.NodeRole.ToString()]);
                        string message = Convert.ToString(row[ClusterBroadcastTableColumns.Message.ToString()]);
                        // An argument registered as null was stored as an empty string, which
                        // decodes to an empty byte array.
                        string encodedArgBytes = Convert.ToString(row[ClusterBroadcastTableColumns.Argument.ToString()]);

                        retVal.Add(new ClusterBroadcast(sequenceID, serverNode, role, message,
                                                        Convert.FromBase64String(encodedArgBytes)));
                    }
                }

                return retVal.ToArray();
            });
        }

        /// <summary>
        /// A null argumentObject is stored as an empty string rather than being serialized.
        /// </summary>
        public void RegisterClusterBroadcast(string message, object argumentObject)
        {
            dbMgrFactory_.ExecuteDBMethod<int>(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                string encodedArgBytes = String.Empty;

                if (argumentObject != null)
                {
                    // Serializes the object with BinaryFormatter, then Base64-encodes the bytes so
                    // the argument is inserted as a string value.
                    encodedArgBytes = Convert.ToBase64String(GetObjectFromByteArray_(argumentObject));
                }

                // Value order must match allInsertColumns_: server node, role as int, message,
                // argument. The Insert result passes through ExecuteDBMethod and is discarded.
                return dbManager.Insert(builder.InsertFromValues(TABLE_NAME, allInsertColumns_,
                                                                 new IExpression[]
                                                                 {
                                                                     builder.Value(serverNode_), 
                                                                     builder.Value((int)nodeRole_), 
                                                                     builder.Value(message), 
                                                                     builder.Value(encodedArgBytes)
                                                                 }));
            });
        }

        /// <summary>
        /// Removes every row with SequenceID less than or equal to minSequenceID, inclusive. For
        /// example, 10 deletes IDs up to and including 10 and keeps 11 onward; returns the count
        /// from Delete.
        /// </summary>
        public int DeleteUsedMessages(UInt64 minSequenceID)
        {
            return dbMgrFactory_.ExecuteDBMethod<int>(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                return dbManager.Delete(builder.DeleteWhere(TABLE_NAME, GetUsedBroadcastsPredicate_(minSequenceID, builder)));
            });
        }

        /// <summary>
        /// Disposes the factory supplied to the constructor, so it cannot be used through this
        /// instance afterwards.
        /// </summary>
        public void Dispose()
        {
            dbMgrFactory_.Dispose();
        }

        #endregion

        /// <summary>
        /// Runs a database method only to get a query builder; the returned 0 just satisfies the
        /// generic signature.
        /// </summary>
        private void InitQueryComponents_()
        {
            dbMgrFactory_.ExecuteDBMethod<int>(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                fromClusterBroadcast_  = new IFromClause[] { builder.FromClause(TABLE_NAME) };

                sequenceIDColumn_ = builder.ColumnName(ClusterBroadcastTableColumns.SequenceID.ToString());
                serverNodeColumn_ = builder.ColumnName(ClusterBroadcastTableColumns.ServerNode.ToString());
                nodeRoleColumn_ = builder.ColumnName(ClusterBroadcastTableColumns.NodeRole.ToString());
                messageColumn_ = builder.ColumnName(ClusterBroadcastTableColumns.Message.ToString());
                argumentColumn_ = builder.ColumnName(ClusterBroadcastTableColumns.Argument.ToString());

                allGetColumns_ = new IColumnName[] { sequenceIDColumn_, serverNodeColumn_, nodeRoleColumn_, messageColumn_, argumentColumn_ };
                allInsertColumns_ = new IColumnName[] { serverNodeColumn_, nodeRoleColumn_, messageColumn_, argumentColumn_ };

                return 0;
            });
        }

        #region SQL Query Creation Methods...

        /// <summary>
        /// Builds SequenceID &gt; lastSequenceID; it creates a fresh column name rather than
        /// reusing sequenceIDColumn_, which lets it stay static.
        /// </summary>
        private static IPredicate GetNewMessagesPredicate_(UInt64 lastSequenceID, IQueryBuilder builder)
        {
            return builder.BinaryPred(BinOperators.Greater,
                                      builder.ColumnName(ClusterBroadcastTableColumns.SequenceID.ToString()),
                                      builder.Value(lastSequenceID));
        }

        /// <summary>
        /// MAX(SequenceID) as the single select expression.
        /// </summary>
        private IExpression[] GetMaxBroadcastExpression_(IQueryBuilder builder)
        {
            return new IExpression[] { builder.FuncMax(sequenceIDColumn_) };
        }

        private static IPredicate GetUsedBroadcastsPredicate_(UInt64 minSequenceID, IQueryBuilder builder)
        {
            return builder.BinaryPred(BinOperators.LessEq,
                                      builder.ColumnName(ClusterBroadcastTableColumns.SequenceID.ToString()),
                                      builder.Value(minSequenceID));
        }

        #endregion

        #region Auxiliary Methods...

        /// <summary>
        /// Serializes into a new memory stream with the shared formatter and returns the stream's
        /// buffer from GetBuffer.
        /// </summary>
        private byte[] GetObjectFromByteArray_(object serObject)
        {
            MemoryStream memoryStream = new MemoryStream();

            binaryFormatter_.Serialize(memoryStream, serObject);

            return memoryStream.GetBuffer();
        }

        #endregion
    }
}
