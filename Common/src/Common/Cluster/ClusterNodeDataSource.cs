/*
 * Reads and writes rows of the cluster nodes table through an IDBManagerFactory, building each
 * statement with the IQueryBuilder that the factory passes to ExecuteDBMethod. The constructor
 * runs one such call to build the FROM clause and the insert column list, which later calls reuse,
 * so both are set before any public method runs. A node is keyed by server name plus role.
 * Liveness is judged by its Timestamp column against now minus a window in minutes. InsertNode,
 * UpdateTimeStamp and UpdateNodeInfo move that timestamp forward, and DeleteInactiveNodes prunes
 * rows that fall behind it. Query results become ClusterNode objects through one shared row
 * converter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Caltavex.Utils.DB;
using Caltavex.Utils.Trace;

namespace Caltavex.Common.Cluster
{
    /// <summary>
    /// Implements operations on the ClusterNodes table.
    /// This data source assumes the table exists
    /// </summary>
    public class ClusterNodeDataSource : IClusterNodeDataSource, IDisposable
    {
        /// <summary>
        /// Used directly as the target of insert, update and delete statements; selects go through
        /// the FROM clause built from it in InitQueryComponents_.
        /// </summary>
        public const string TABLE_NAME = "clusternodes";

        /// <summary>
        /// Member names double as column names through ToString(), so renaming a member changes the
        /// column that every query reads or writes.
        /// </summary>
        private enum NodesTablesColumns
        {
            ServerName,
            NodeRole,
            ServerID,
            Timestamp,
            BroadcastSequence,
            Info,
        }

        #region members

        /// <summary>
        /// Owned by this instance: Dispose disposes it, and every public method goes through it, so
        /// none of them can be used after Dispose.
        /// </summary>
        readonly IDBManagerFactory dbMgrFactory_;
        readonly Tracer tracer_;
        /// <summary>
        /// Built once in the constructor and shared by every select rather than rebuilt per call.
        /// </summary>
        IFromClause[] fromNodes_;

        /// <summary>
        /// Width, in minutes, of the liveness window used by both the active and the inactive
        /// predicates.
        /// </summary>
        readonly uint activeMinutes_;

        /// <summary>
        /// Insert column order is ServerName, NodeRole, Timestamp, BroadcastSequence, Info, and
        /// InsertNode supplies its values in exactly this order; ServerID is not listed, so the
        /// insert never sets it.
        /// </summary>
        IList allInsertColumns_;
        ///////////////////////////////////////////////////////////////////////
        /// Query components definition
        #region Query predicates

        private static IPredicate GetServerNamePredicate_(
            string serverName,
            ClusterNodeRole nodeRole,
            IQueryBuilder builder)
        {
            // Builds ServerName = name AND NodeRole = role. Every single-node lookup, update and
            // delete goes through this pair, so one server name under two roles is two separate
            // rows here.
            var namePred = builder.
                BinaryPred(BinOperators.equal,
                           builder.ColumnName(NodesTablesColumns.ServerName.ToString()),
                           builder.Value(serverName));

            var rolePred = builder.
                BinaryPred(BinOperators.equal,
                           builder.ColumnName(NodesTablesColumns.NodeRole.ToString()),
                           builder.Value((int)nodeRole));

            return builder.BinaryPred(BinOperators.and, rolePred, namePred);
        }

        /// <summary>
        /// Exact complement of the active test: Timestamp &lt;= now minus activeMinutes_. With a
        /// 5-minute window at 12:00, a row stamped 11:55 counts as inactive and one stamped
        /// 11:55:01 as active.
        /// </summary>
        IPredicate GetInactivePredicate_(IQueryBuilder builder)
        {
            return builder.
                BinaryPred(BinOperators.lesserOrEqual,
                           builder.ColumnName(NodesTablesColumns.Timestamp.ToString()),
                           builder.FuncSubDate(builder.FuncNow(), activeMinutes_, DateTimeUnits.minutes));
        }

        /// <summary>
        /// Same comparison as the instance overload, but with a window given by the caller; the int
        /// is cast to uint before it reaches FuncSubDate.
        /// </summary>
        static IPredicate GetActivePredicate_(int inactiveMinutes, IQueryBuilder builder)
        {
            return builder.
                BinaryPred(BinOperators.greater,
                           builder.ColumnName(NodesTablesColumns.Timestamp.ToString()),
                           builder.FuncSubDate(builder.FuncNow(), (uint)inactiveMinutes, DateTimeUnits.minutes));
        }

        /// <summary>
        /// Active means Timestamp &gt; now minus activeMinutes_, where now comes from FuncNow
        /// inside the query rather than from a DateTime taken here.
        /// </summary>
        private IPredicate GetActivePredicate_(IQueryBuilder builder)
        {
            return builder.BinaryPred(BinOperators.greater,
                                      builder.ColumnName(NodesTablesColumns.Timestamp.ToString()),
                                      builder.FuncSubDate(builder.FuncNow(), activeMinutes_, DateTimeUnits.minutes));
        }

        /// <summary>
        /// Narrows the active test to one role; GetActiveNodes(ClusterNodeRole) uses it.
        /// </summary>
        private IPredicate GetActivePredicate_(IQueryBuilder builder, ClusterNodeRole role)
        {
            return builder.
                BinaryPred(BinOperators.and,
                           GetActivePredicate_(builder),
                           builder.
                               BinaryPred(BinOperators.equal,
                                          builder.Value((int)role),
                                          builder.ColumnName(NodesTablesColumns.NodeRole.ToString())));
        }

        #endregion //Query predicates


        #region query components building

        /// <summary>
        /// A single MIN(BroadcastSequence) expression, wrapped in an array because Select takes a
        /// list of expressions.
        /// </summary>
        static IExpression[] GetMinBroadcastExpression_(IQueryBuilder builder)
        {
            return new[]
                {
                    builder.FuncMin(builder.ColumnName(NodesTablesColumns.BroadcastSequence.ToString()))
                };
        }

        #endregion //query components building

        #endregion //members

        #region Ctor/Dtor
        ///////////////////////////////////////////////////////////////////////
        //  Ctor/Dtor
        public ClusterNodeDataSource(
            Tracer tracer,
            IDBManagerFactory factory,
            uint activeMinutes
            )
        {
            // Both dependencies are checked before InitQueryComponents_ runs, because that call
            // uses the factory at once.
            if (tracer == null)
            {
                throw new ArgumentNullException("tracer");
            }
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            tracer_ = tracer;
            dbMgrFactory_ = factory;
            activeMinutes_ = activeMinutes;

            // Must come last in the constructor: it needs dbMgrFactory_ already set, and every
            // query method reads the fields it fills.
            InitQueryComponents_();
        }



        #region IDisposable Members

        public void Dispose()
        {
            // Only the factory is disposed; the tracer is not disposed here.
            dbMgrFactory_.Dispose();
        }
        #endregion

        #endregion //Ctor/Dtor
        ///////////////////////////////////////////////////////////////////////

        public bool IsNodeActive(
            string serverName,
            ClusterNodeRole nodeRole)
        {
            // Returns true when any active row matches the name and role.
            return dbMgrFactory_.ExecuteDBMethod(
                (dbManager, builder) =>
                    {
                        // The active test is ANDed with the name and role test, so a known node
                        // whose Timestamp has fallen outside the window reports false.
                        ISelect sel = builder.Select(builder.AllColumns,
                                                     fromNodes_,
                                                     builder.BinaryPred(BinOperators.and,
                                                                        GetServerNamePredicate_(serverName, nodeRole, builder),
                                                                        GetActivePredicate_(builder)));
                        // The DataTable is disposed as soon as its row count has been read.
                        using (DataTable activeNodes = dbManager.Select(sel))
                        {
                            return activeNodes.Rows.Count != 0;
                        }
                    });
        }

        public ClusterNode GetNodeData(
            string serverName,
            ClusterNodeRole nodeRole)
        {
            return dbMgrFactory_.ExecuteDBMethod(
                (dbManager, builder) =>
                    {
                        ISelect sel = builder.Select(builder.AllColumns,
                                                     fromNodes_,
                                                     GetServerNamePredicate_(serverName, nodeRole, builder));
                        using (DataTable res = dbManager.Select(sel))
                        {
                            // No matching row raises NodeNotFoundException instead of returning
                            // null; if more than one row matches, only the first is read.
                            if (res.Rows.Count == 0)
                            {
                                throw new NodeNotFoundException(serverName, nodeRole,
                                                                "The wanted node could not be found in the ClusterNodes table");
                            }
                            // Convert.ToInt32, ToInt64 and ToDateTime throw on a DBNull column,
                            // while Convert.ToString turns a DBNull Info into an empty string.
                            int serverID = Convert.ToInt32(res.Rows[0][NodesTablesColumns.ServerID.ToString()]);
                            Int64 broadcastSequence = Convert.ToInt64(res.Rows[0][NodesTablesColumns.BroadcastSequence.ToString()]);
                            string nodeInfo = Convert.ToString(res.Rows[0][NodesTablesColumns.Info.ToString()]);
                            DateTime timestamp = Convert.ToDateTime(res.Rows[0][NodesTablesColumns.Timestamp.ToString()]);
                            return ClusterNode.Create(serverName, nodeRole, serverID, broadcastSequence, timestamp, nodeInfo);
                        }
                    });
        }

        /// <summary>
        /// Gets the node id for the specified node.
        /// </summary>
        /// <param name="serverName">The server name.</param>
        /// <param name="nodeRole">The node role.</param>
        /// <returns>The specific node id.</returns>
        /// <exception cref="NodeNotFoundException"/>
        /// <exception cref="ArgumentNullException"/>
        public int GetNodeID(
            string serverName,
            ClusterNodeRole nodeRole)
        {
            // Same lookup and not-found rule as GetNodeData, but only ServerID is read from the
            // first matching row.
            return dbMgrFactory_.ExecuteDBMethod(
                (dbManager, builder) =>
                {
                    ISelect sel = builder.Select(builder.AllColumns,
                                                 fromNodes_,
                                                 GetServerNamePredicate_(serverName, nodeRole, builder));
                    using (DataTable res = dbManager.Select(sel))
                    {
                        if (res.Rows.Count == 0)
                        {
                            throw new NodeNotFoundException(serverName, nodeRole,
                                                            "The wanted node could not be found in the ClusterNodes table");
                        }
                        return Convert.ToInt32(res.Rows[0][NodesTablesColumns.ServerID.ToString()]);
                    }
                });
        }


        /// <summary>
        /// Gets all existing nodes info (from the whole table).
        /// </summary>
        /// <returns>The list of ClusterNode</returns>
        public ClusterNode[] GetAllNodes()
        {
            // No filter is applied, so inactive rows are converted as well.
            return dbMgrFactory_.ExecuteDBMethod(
                delegate(DBManager dbManager,
                         IQueryBuilder builder)
                {
                    using (DataTable queryResult =
                        dbManager.Select(
                            builder.Select(builder.AllColumns, fromNodes_)))
                    {
                        return GetClusterNodesFromDataTable_(queryResult);
                    }
                });
        }


        /// <summary>
        /// Gets all active nodes info.
        /// A node is active if its timestamp is later than 
        /// "current_time" - "config_active_period".
        /// </summary>
        /// <returns>The list of ClusterNode</returns>
        public ClusterNode[] GetActiveNodes()
        {
            // Uses the configured activeMinutes_ window.
            return dbMgrFactory_.ExecuteDBMethod(
                delegate(DBManager dbManager,
                         IQueryBuilder builder)
                {
                    using (DataTable queryResult =
                        dbManager.Select(
                            builder.Select(builder.AllColumns,
                                           fromNodes_,
                                           GetActivePredicate_(builder))))
                    {
                        return GetClusterNodesFromDataTable_(queryResult);
                    }
                });
        }

        public ClusterNode[] GetActiveNodes(ClusterNodeRole role)
        {
            // A row must be both active under activeMinutes_ and of the given role.
            return dbMgrFactory_.ExecuteDBMethod(
                delegate(DBManager dbManager,
                         IQueryBuilder builder)
                {
                    using (DataTable queryResult =
                        dbManager.Select(
                            builder.Select(builder.AllColumns,
                                           fromNodes_,
                                           GetActivePredicate_(builder, role))))
                    {
                        return GetClusterNodesFromDataTable_(queryResult);
                    }
                });
        }

        /// <summary>
        /// Gets all active nodes info given the config restriction
        /// A node is active if its timestamp is later than 
        /// "current_time" - "inactive_config_active_period".
        /// </summary>
        /// <returns>The list of <see cref="ClusterNode" /></returns>
        public ClusterNode[] GetActiveNodes(int inactiveMinutes)
        {
            // The window comes from the argument instead of activeMinutes_; for example, 10 keeps
            // only rows stamped within the last ten minutes.
            return dbMgrFactory_.ExecuteDBMethod(
                delegate(DBManager dbManager,
                         IQueryBuilder builder)
                {
                    using (DataTable queryResult =
                        dbManager.Select(
                            builder.Select(builder.AllColumns,
                                           fromNodes_,
                                           GetActivePredicate_(inactiveMinutes, builder))))
                    {
                        return GetClusterNodesFromDataTable_(queryResult);
                    }
                });
        }


        /// <summary>
        /// Gets the mimimum broadcast id from the all the entries in ClusterNodeDataSource.
        /// </summary>
        /// <returns></returns>
        public UInt64 GetMinimumBroadcastID()
        {
            return dbMgrFactory_.ExecuteDBMethod(
                    (dbManager, builder) =>
                        {
                            ISelect select =
                                builder.Select(GetMinBroadcastExpression_(builder),
                                               fromNodes_);
                            object result = dbManager.ExecuteScalar(select);
                            // MIN over an empty table yields SQL NULL, which arrives as
                            // DBNull.Value; null is also accepted, and both map to 0.
                            if ((result == DBNull.Value) ||
                                (result == null))
                            {
                                return 0UL;
                            }
                            // Convert.ToUInt64 throws OverflowException if the stored minimum is
                            // negative.
                            return Convert.ToUInt64(result);
                        });
        }


        /// <summary>
        /// Updates node info field in database with the node info in the given node
        /// </summary>
        /// <param name="node">The node to be taken from.</param>
        /// <exception cref="NodeNotFoundException"/>
        public void UpdateNodeInfo(ClusterNode node)
        {
            // Writes Info and refreshes Timestamp in one update, so publishing new info also keeps
            // the node active; the Update result passes back through ExecuteDBMethod and is then
            // discarded.
            dbMgrFactory_.ExecuteDBMethod(
                    (dbManager, builder) =>
                    {
                        IColumnAssignment updateTimestamp =
                            builder.ColumnAssignment(NodesTablesColumns.Timestamp.ToString(),
                                                      builder.FuncNow());
                        IColumnAssignment updateNodeInfo =
                            builder.ColumnAssignment(NodesTablesColumns.Info.ToString(),
                                                        builder.Value(node.GetInfo()));

                        return dbManager.Update(builder.UpdateFromValues(TABLE_NAME,
                                                                         new[] { updateTimestamp, updateNodeInfo },
                                                                         GetServerNamePredicate_(node.Name, node.Role, builder)));
                    });
        }

        /// <summary>
        /// Updates this node's timestamp field in database
        /// </summary>
        /// <exception cref="NodeNotFoundException"/>
        public void UpdateTimeStamp(
            string serverName,
            ClusterNodeRole nodeRole
            )
        {
            // Only Timestamp changes, which moves this node's liveness window forward to now.
            dbMgrFactory_.ExecuteDBMethod(
                    (dbManager, builder) =>
                    {
                        //Update the timestamp column.
                        IColumnAssignment updateStatus =
                            builder.ColumnAssignment(NodesTablesColumns.Timestamp.ToString(),
                                                      builder.FuncNow());

                        return dbManager.Update(builder.UpdateFromValues(TABLE_NAME,
                                                                         new[] { updateStatus },
                                                                         GetServerNamePredicate_(serverName, nodeRole, builder)));
                    });
        }

        /// <summary>
        /// Updates the last checked broadcast ID field in database.
        /// </summary>
        /// <param name="serverName">Node's name.</param>
        /// <param name="nodeRole">Node's role</param>
        /// <param name="broadcastID">The new broadcast ID.</param>
        /// <exception cref="NodeNotFoundException"/>
        public void UpdateLastBroadcastID(
            string serverName,
            ClusterNodeRole nodeRole,
            UInt64 broadcastID)
        {
            // Stores the sequence for this one node only; GetMinimumBroadcastID later takes the
            // minimum across all rows.
            dbMgrFactory_.ExecuteDBMethod(
                (dbManager, builder) =>
                {
                    IColumnAssignment updateBroadcastSequence =
                        builder.ColumnAssignment(NodesTablesColumns.BroadcastSequence.ToString(),
                                                  builder.Value(broadcastID));
                    IUpdate updateCommand = builder.UpdateFromValues(TABLE_NAME,
                                                                     new[] { updateBroadcastSequence },
                                                                     GetServerNamePredicate_(serverName, nodeRole, builder));

                    return dbManager.Update(updateCommand);
                });
        }


        /// <summary>
        /// Inserts this node into the database
        /// </summary>
        public void InsertNode(string serverName, ClusterNodeRole nodeRole, string nodeInfo)
        {
            // Values line up with the allInsertColumns_ order. A new node starts with
            // BroadcastSequence 0 and a Timestamp of now, so it counts as active at once. Nothing
            // here checks first for an existing row with the same name and role.
            dbMgrFactory_.ExecuteDBMethod(
                    (dbManager, builder) =>
                        dbManager.Insert(builder.
                                          InsertFromValues(TABLE_NAME,
                                                            allInsertColumns_,
                                                            new IExpression[]
                                                                {
                                                                    builder.Value(serverName),
                                                                    builder.Value((int) nodeRole),
                                                                    builder.FuncNow(),
                                                                    builder.Value(0),
                                                                    builder.Value(nodeInfo)
                                                                })));
        }



        /// <summary>
        /// Delete inactive nodes from the data source.
        /// </summary>
        /// <returns>The number of deleted nodes</returns>
        public int DeleteInactiveNodes()
        {
            // Targets rows whose Timestamp is at or before now minus activeMinutes_; the count
            // returned is the Delete result, passed through unchanged.
            return (dbMgrFactory_.ExecuteDBMethod(
                delegate(DBManager dbManager, IQueryBuilder builder)
                    {
                        return dbManager.Delete(builder.DeleteWhere(TABLE_NAME, GetInactivePredicate_(builder)));
                    }));
        }


        ///<summary>
        /// Delte all nodes from the data source.
        /// Used in reset from backup
        /// </summary>
        /// <returns>The number of deleted nodes</returns>
        public int DeleteAllNodes()
        {
            return dbMgrFactory_.ExecuteDBMethod(
                delegate(DBManager dbManager,
                         IQueryBuilder builder)
                {
                    // null is passed where the other deletes pass a predicate, so no row filter is
                    // built.
                    return dbManager.Delete(builder.DeleteWhere(TABLE_NAME, null));
                }
            );
        }

        /// <summary>
        /// Deletes the node.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="nodeRole">The node role.</param>
        /// <exception cref="NodeNotFoundException"/>
        public void DeleteNode(string serverName, ClusterNodeRole nodeRole)
        {
            // Targets only rows that match both the name and the role.
            dbMgrFactory_.ExecuteDBMethod(
                (dbManager, builder) =>
                    dbManager.Delete(builder.DeleteWhere(TABLE_NAME, GetServerNamePredicate_(serverName, nodeRole, builder))));
        }

        #region Private methods
        ///////////////////////////////////////////////////////////////////////
        //  Private methods

        /// <summary>
        /// Converts a .net's DataTable to an array of ClusterNodes.
        /// </summary>
        /// <param name="table">The DataTable to be converted.</param>
        /// <returns>The array of ClusterNodes represented by the given DataTable.</returns>
        private ClusterNode[] GetClusterNodesFromDataTable_(DataTable table)
        {
            // Checked once per table rather than once per row; when the column is absent, every
            // row gets the Management role and one warning is traced for the call.
            bool hasNodeRoleColumn = table.Columns.Contains(NodesTablesColumns.NodeRole.ToString());
            if (!hasNodeRoleColumn)
            {
                tracer_.Warning("NodeRole column not found in cluster nodes table. This indicatesa legacy DB that needs upgrading.");
            }

            // Capacity is preset to the row count; an empty table gives an empty array, not null.
            List<ClusterNode> nodesList = new List<ClusterNode>(table.Rows.Count);
            foreach (DataRow row in table.Rows)
            {
                string serverName = Convert.ToString(row[NodesTablesColumns.ServerName.ToString()]);
                ClusterNodeRole nodeRole = ClusterNodeRole.Management; // Default to management
                if (hasNodeRoleColumn)
                {
                    nodeRole = (ClusterNodeRole)Convert.ToInt32(row[NodesTablesColumns.NodeRole.ToString()]);
                }

                // Uses the same conversion rules as GetNodeData, so DBNull in a numeric or date
                // column throws.
                int serverID = Convert.ToInt32(row[NodesTablesColumns.ServerID.ToString()]);
                Int64 broadcastSequence = Convert.ToInt64(row[NodesTablesColumns.BroadcastSequence.ToString()]);
                DateTime timestamp = Convert.ToDateTime(row[NodesTablesColumns.Timestamp.ToString()]);
                string nodeInfo = Convert.ToString(row[NodesTablesColumns.Info.ToString()]);

                nodesList.Add(ClusterNode.Create(serverName, nodeRole, serverID, broadcastSequence, timestamp, nodeInfo));
            }
            return nodesList.ToArray();
        }


        #region DB Definition
        #region query components building
        void InitQueryComponents_()
        {

            // The builder is only reachable inside ExecuteDBMethod, so the reusable clause and
            // column objects are created within that one call and kept in fields; returning 0 only
            // gives the delegate a value to return.
            dbMgrFactory_.ExecuteDBMethod(
                delegate(DBManager dbManager, IQueryBuilder builder)
                {
                    fromNodes_ =
                        new[]
                            {
                                builder.FromClause(TABLE_NAME)
                            };

                    allInsertColumns_ =
                        new[]
                            {
                                builder.ColumnName(NodesTablesColumns.ServerName.ToString()),
                                builder.ColumnName(NodesTablesColumns.NodeRole.ToString()),
                                builder.ColumnName(NodesTablesColumns.Timestamp.ToString()),
                                builder.ColumnName(NodesTablesColumns.BroadcastSequence.ToString()),
                                builder.ColumnName(NodesTablesColumns.Info.ToString()),
                            };
                    return 0;
                });
        }
        #endregion

        #endregion //DB Definition

        #endregion //Private methods
    }
}
