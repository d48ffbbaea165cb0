/*
 * Stores and queries links between policies and directory entities (users, computers, domains,
 * organizations, OUs and groups) in a database. Each public operation acquires a connected
 * DBManager from the factory, builds statements through SqlStatements and the manager's
 * QueryBuilder, runs them through the private _Execute helpers, and releases the manager in a
 * finally block. The helpers pass SOperationAbortedException through unchanged and turn any other
 * failure into a logged SOperationAbortedException carrying Errors.DBCommandFailed. Callers
 * therefore see one exception type for database errors.
 */
using System;
using System.Collections;
using System.Data;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;
using Caltavex.Common.Authentication;
using Caltavex.Common.Policy;

namespace Caltavex {
    public class DBPolicyServerDataSource: IPolicyServerDataSource, IAssociationsDataSource, IInternalIdUpdatable {
        #region Construction

        /// <summary>
        /// The factory supplies and takes back the DBManager instances used by every call; nothing
        /// is opened here.
        /// </summary>
        public DBPolicyServerDataSource(Tracer tracer, IDBManagerFactory mgrFactory) {
            _mgrFactory = mgrFactory;
            _tracer = tracer;
        }

        #endregion Construction

        #region IPolicyServerDataSource Members

        /// <summary>
        /// Runs one select over all associations. The table is returned as produced, or the wrapped
        /// exception propagates.
        /// </summary>
        public DataTable GetAllAssociations() {
            DataTable allAssociations = null;
            DBManager dbMgr = null;
            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                allAssociations = _ExecuteSelect(dbMgr, SqlStatements.SelectAllAssociationsStmt(dbMgr.QueryBuilder));
            } finally {
                _ReleaseMgr(dbMgr);
            }

            return allAssociations;
        }

        /// <summary>
        /// Runs one select per entity type in the fixed order user, computer, domain, organization,
        /// OU, group, so the list is grouped by type in that order. Each row becomes an
        /// EntityDescriptor whose last argument is false.
        /// </summary>
        public IList GetAssociationsOfPolicy(object policyId) {
            DBManager dbMgr = null;
            ArrayList assocList = new ArrayList();
            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                _FillEntityAssociations( dbMgr, policyId, DirectoryObjectTypeValues.User, assocList );
                _FillEntityAssociations( dbMgr, policyId, DirectoryObjectTypeValues.Computer, assocList );
                _FillEntityAssociations( dbMgr, policyId, DirectoryObjectTypeValues.Domain, assocList );
                _FillEntityAssociations( dbMgr, policyId, DirectoryObjectTypeValues.Oraganization, assocList );
                _FillEntityAssociations( dbMgr, policyId, DirectoryObjectTypeValues.OU, assocList );
                _FillEntityAssociations( dbMgr, policyId, DirectoryObjectTypeValues.Group, assocList );
            } finally {
                _ReleaseMgr(dbMgr);
            }

            return assocList;
        }

        /// <summary>
        /// Returns true whenever the delete runs without error, whether or not any rows matched.
        /// </summary>
        public bool RemoveAllPolicyAssociations(object policyId) {
            DBManager dbMgr = null;
            bool result = false;
            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                IDelete removePolicyAssocStmt = SqlStatements.RemovePolicyAssociationsStmt(dbMgr.QueryBuilder, policyId);
                result = _ExecuteDelete(dbMgr, removePolicyAssocStmt);
            } finally {
                _ReleaseMgr(dbMgr);
            }
            return result;
        }

        /// <summary>
        /// entityTypes and entityNames are read at the same index as entityIds, so they need at
        /// least as many items. All inserts share one DBManager, which is released even if an
        /// insert throws.
        /// </summary>
        public bool AddPolicyAssociations(Object policyId, uint[] entityIds, uint[] entityTypes, string[] entityNames) {
            IInsert insertAssocStmt = null;
            DBManager dbMgr = null;
            bool result = true;

            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                for (int i = 0; i < entityIds.Length; ++i) {
                    insertAssocStmt = SqlStatements.AssociatePolicyToEntityStmt(dbMgr.QueryBuilder, policyId, entityIds[i], entityTypes[i], entityNames[i]);
                    result = result && _ExecuteInsert(dbMgr, insertAssocStmt, entityIds[i], entityTypes[i], policyId);
                }
            } finally {
                _ReleaseMgr(dbMgr);
            }

            return result;
        }
        
        /// <summary>
        /// Returns the PolicyId value of each matching row, or an empty array when none match.
        /// </summary>
        public object[] GetAssociationsOfEntity(uint entityId, uint entityType) {
            DBManager dbMgr = null;
            object[] entityAssociations = null;
            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                ISelect findAssociations = SqlStatements.GetEntityAssociationsStmt(dbMgr.QueryBuilder, entityId, entityType);
                entityAssociations = _GetSelectResults(dbMgr, findAssociations, "PolicyId");
            } finally {
                _ReleaseMgr(dbMgr);
            }

            return entityAssociations;
        }
        
        /// <summary>
        /// Inserts only after checking that the association is absent; an existing association
        /// gives false and no insert.
        /// </summary>
        public bool AssociatePolicyToEntity(uint entityId, uint entityType, string entityName, object policyId) {
            DBManager dbMgr = null;
            bool result = false;
            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                result = _ExecuteInsert(dbMgr, SqlStatements.AssociatePolicyToEntityStmt(dbMgr.QueryBuilder, policyId, entityId, entityType, entityName), entityId, entityType, policyId);
            } finally {
                _ReleaseMgr(dbMgr);
            }
            return result;
        }

        /// <summary>
        /// The counterpart of AssociatePolicyToEntity: returns false when there is nothing to
        /// remove; otherwise the delete runs and true is returned.
        /// </summary>
        public bool RemoveEntityPolicyAssociation(uint entityId, uint entityType, object policyId) {
            DBManager dbMgr = null;
            bool result = false;
            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                result = _ExecuteDelete( dbMgr, SqlStatements.RemoveEntityAssociationStmt(dbMgr.QueryBuilder, entityId, entityType, policyId), entityId, entityType, policyId);
            } finally {
                _ReleaseMgr(dbMgr);
            }
            return result;
       }

        /// <summary>
        /// As with RemoveAllPolicyAssociations, true means the delete succeeded, not that any rows
        /// were removed.
        /// </summary>
        public bool RemoveAllEntityAssociations(uint entityId, uint entityType) {
            DBManager dbMgr = null;
            bool result = false;
            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                result = _ExecuteDelete(dbMgr, SqlStatements.RemoveAllEntityAssociationsStmt(dbMgr.QueryBuilder, entityId, entityType));
            } finally {
                _ReleaseMgr(dbMgr);
            }
            return result;
        }

        /// <summary>
        /// True when the existence query returns at least one row.
        /// </summary>
        public bool IsEntityAssociatedToPolicy(uint entityId, uint entityType, object policyId) {
            DBManager dbMgr = null;
            bool result = false;
            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                result = _IsEntityAssociatedToPolicy(dbMgr, entityId, entityType, policyId);
            } finally {
                _ReleaseMgr(dbMgr);
            }
            return result;
        }

        /// <summary>
        /// Only users and computers can be searched; any other entity type throws ArgumentException
        /// before a connection is acquired.
        /// </summary>
        public IDictionary FindEntityAssociations(uint entityId, uint entityType, uint[] groupIds, 
            uint[] pathIds, uint[] pathTypes, string feature) {
            if (entityType == DirectoryObjectTypeValues.User) {
                return _FindUserAssociations(entityId, groupIds, pathIds, pathTypes, feature);
            } else if (entityType == DirectoryObjectTypeValues.Computer) {
                return _FindComputerAssociations(entityId, groupIds, pathIds, pathTypes, feature);
            } else {
                throw new ArgumentException( "Unexpected entity type", "entityType" );
            }
        }
        #endregion IPolicyServerDataSource Members

        #region IAssociationsDataSource Members

        /// <summary>
        /// Moves computer associations from one internal id to another. Rows with EntityType
        /// computer and EntityId RemovableID get EntityId RemainingID; rows of other entity types
        /// are left alone.
        /// </summary>
        public bool UpdateInternalId(UpdateInternalIdContext context) {
            bool ret = false;
            DBManager dbMgr = null;
            IQueryBuilder qb = null;

            try {
                _tracer.Debug("Call UpdateInternalId for Policy Data Source");
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                qb = dbMgr.QueryBuilder;

                // we search the table entryType=computer and ent

                IPredicate pByEntryId = qb.BinaryPred(BinOperators.EQ, qb.ColumnName("EntityId"), qb.Value(context.RemovableID));
                IPredicate pByEntryType = qb.BinaryPred(BinOperators.EQ, qb.ColumnName("EntityType"), qb.Value(DirectoryObjectTypeValues.Computer));
                IPredicate p = qb.BinaryPred(BinOperators.AND, pByEntryId, pByEntryType);

                IUpdateFromValues uuvUpdate = qb.UpdateFromValues("policyassociations", new IColumnAssignment[] {qb.ColumnAssignment("EntityId", qb.Value(context.RemainingID))}, p);

                ret = _ExecuteUpdate(dbMgr, uuvUpdate);
            } finally {
                _ReleaseMgr(dbMgr);
            }

            // Logged only when the update completed, because a failure leaves the method through
            // the exception.
            _tracer.Info("Finish update internal ID at policies world");
            return ret;
        }

        #endregion IAssociationsDataSource Members


        #region Methods
        /// <summary>
        /// Asks SqlStatements for a list of selects built from the user id, group ids, path ids and
        /// types, and feature. The rows of those selects are merged by policy id in
        /// _GetAssociations.
        /// </summary>
        public IDictionary _FindUserAssociations(uint userId, uint[] groupIds, uint[] pathIds, uint[] pathTypes, string feature) {
            DBManager dbMgr = null;
            IDictionary entityAssociations = null;
            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                IList findAssociationsStmts = SqlStatements.FindUserAssociationsStmts(dbMgr.QueryBuilder, userId, groupIds, pathIds, pathTypes, feature);
                entityAssociations = _GetAssociations(dbMgr, findAssociationsStmts);
            } finally {
                _ReleaseMgr(dbMgr);
            }

            return entityAssociations;
        }
        
        /// <summary>
        /// Same flow as _FindUserAssociations, with the select list built for a computer.
        /// </summary>
        public IDictionary _FindComputerAssociations(uint computerId, uint[] groupIds, uint[] pathIds, uint[] pathTypes, string feature) {
            DBManager dbMgr = null;
            IDictionary entityAssociations = null;
            try {
                dbMgr = _mgrFactory.AcquireConnectedDBManager();
                IList findAssociationsStmts = SqlStatements.FindComputerAssociationsStmts(dbMgr.QueryBuilder, computerId, groupIds, pathIds, pathTypes, feature);
                entityAssociations = _GetAssociations(dbMgr, findAssociationsStmts);
            } finally {
                _ReleaseMgr(dbMgr);
            }

            return entityAssociations;
        }

        /// <summary>
        /// Used by every read. It logs the statement text before handing the exception to
        /// _ThrowDataSourceError.
        /// </summary>
        private DataTable _ExecuteSelect(DBManager dbMgr, ISelect selectStmt) {
            DataTable queryResult = null;
            try {
                queryResult = dbMgr.Select(selectStmt);
            } catch (SOperationAbortedException) {
                throw;
            } catch (Exception ex) {
                _tracer.Error(ex, string.Format("Select {0} execuation failed.", selectStmt.ToString()));
                // _ThrowDataSourceError always throws, so the return below is reached only after a
                // successful select.
                _ThrowDataSourceError(ex, selectStmt);
            }
            return queryResult;
        }
        
        private object[] _GetSelectResults(DBManager dbMgr, ISelect selectStmt, string columnName) {
            int i = 0;
            DataTable selectResult = _ExecuteSelect(dbMgr, selectStmt);
            // The array is sized from the row count, so it holds one value per row, in row order.
            object[] selectRes = new object[selectResult.Rows.Count];
            foreach (DataRow row in selectResult.Rows) {
                selectRes[i++] = row[columnName];
            }
            return selectRes;
        }
        
        private bool _ExecuteDelete(DBManager dbMgr, IDelete deleteStmt) {
            try {
                dbMgr.Delete(deleteStmt);
            } catch (SOperationAbortedException) {
                throw;
            } catch (Exception ex) {
                _ThrowDataSourceError(ex, deleteStmt);
            }
            // Reached only on success, so the single-statement helpers never return false; false
            // comes only from the guarded overloads.
            return true;
        }
        
        /// <summary>
        /// Deletes only when the association exists and returns false otherwise. The existence
        /// check and the delete run as separate statements on the same manager.
        /// </summary>
        private bool _ExecuteDelete(DBManager dbMgr, IDelete deleteStmt, uint entityId, uint entityType, Object policyId) {
            if (!_IsEntityAssociatedToPolicy(dbMgr, entityId, entityType, policyId)) {
                return false;
            }
            return _ExecuteDelete(dbMgr, deleteStmt);
        }

        private bool _ExecuteInsert(DBManager dbMgr, IInsert insertStmt) {
            try {
                dbMgr.Insert(insertStmt);
            } catch (SOperationAbortedException) {
                throw;
            } catch (Exception ex) {
                _ThrowDataSourceError(ex, insertStmt);
            }
            return true;
        }

        private bool _ExecuteUpdate(DBManager dbMgr, IUpdate updateStmt) {
            try {
                dbMgr.Update(updateStmt);
            } catch (SOperationAbortedException) {
                throw;
            } catch (Exception ex) {
                _ThrowDataSourceError(ex, updateStmt);
            }
            return true;
        }

        /// <summary>
        /// Inserts only when the association does not exist yet, returning false for a duplicate.
        /// </summary>
        private bool _ExecuteInsert(DBManager dbMgr, IInsert insertStmt, uint entityId, uint entityType, Object policyId) {
            if (_IsEntityAssociatedToPolicy(dbMgr, entityId, entityType, policyId)) {
                return false;
            }
            return _ExecuteInsert(dbMgr, insertStmt);
        }
        
        /// <summary>
        /// Logs a message naming the statement kind for selects, deletes, inserts and updates, then
        /// always throws the wrapped exception.
        /// </summary>
        private void _ThrowDataSourceError(Exception ex, object stmt )
        {
            if ( stmt is ISelect) { _tracer.Error(ex, string.Format("Select {0} execuation failed.", stmt)); }
            else if (stmt is IDelete) { _tracer.Error(ex, string.Format("Delete {0} execuation failed.", stmt)); }
            else if (stmt is IInsert) { _tracer.Error(ex, string.Format("Insert {0} execuation failed.", stmt)); }
            else if (stmt is IUpdate) { _tracer.Error(ex, string.Format("Update {0} execuation failed.", stmt)); }

            throw SOperationAbortedException.FromException(ex, Errors.DBCommandFailed);
        }
        /// <summary>
        /// Adds one EntityDescriptor per row of the select for this policy and entity type,
        /// converting EntityId and EntityType with Convert.ToUInt32.
        /// </summary>
        private void _FillEntityAssociations( DBManager dbMgr, object policyId, uint entityType, ArrayList assocList ) {
            ISelect chosenAssocStmt = SqlStatements.FillEntityAssociationsStmt( dbMgr.QueryBuilder, policyId, entityType );       
            DataTable result = _ExecuteSelect(dbMgr, chosenAssocStmt);
            foreach(DataRow row in result.Rows) {
                assocList.Add( new EntityDescriptor( Convert.ToUInt32( row["EntityId"] ), 
                    Convert.ToUInt32( row["EntityType"] ), Convert.ToString( row["EntityName"] ),
                    false ) );
            }
        }
        
        /// <summary>
        /// Rows from all statements are merged into one Hashtable keyed by PolicyId. The first row
        /// for a policy creates its Association from that row, and every row, that first one
        /// included, is then passed to AddHit. Example: rows (P1, user 5) and (P1, group 9) give
        /// one entry for P1 with two AddHit calls.
        /// </summary>
        private IDictionary _GetAssociations(DBManager dbMgr, IList selectStmts) {
            DataTable queryResult = null;
            Association assoc = null;
            
            IDictionary assocDic = new Hashtable();
            foreach(ISelect selectStmt in selectStmts) {
                queryResult = _ExecuteSelect(dbMgr, selectStmt);
                foreach(DataRow row in queryResult.Rows) {
                    object policyId = row["PolicyId"];
                    uint entityId = Convert.ToUInt32( row["EntityId"] );
                    uint entityType = Convert.ToUInt32( row["EntityType"] );
                    string entityName = Convert.ToString( row["EntityName"] );
                    
                    assoc = assocDic[ policyId ] as Association;
                    if (assoc == null)
                    {
                        assoc = new Association( policyId, entityId, entityType, entityName, 
                            false ); // entities found during entity associations cannot be dimmed
                        assocDic.Add( policyId, assoc );
                    }
                    assoc.AddHit( entityId, entityType, entityName, false );
                }
            }
            return assocDic;
        }
        
        /// <summary>
        /// Skips the release when acquisition failed and dbMgr is still null.
        /// </summary>
        private void _ReleaseMgr(DBManager dbMgr) {
            if (dbMgr != null) {
                _mgrFactory.ReleaseDBManager(dbMgr);
            }
        }

        /// <summary>
        /// Shared by the guarded insert and delete helpers and by IsEntityAssociatedToPolicy,
        /// always on the caller's manager.
        /// </summary>
        private bool _IsEntityAssociatedToPolicy(DBManager dbMgr, uint entityId, uint entityType, Object policyId) {
            ISelect isAssociationExist = SqlStatements.IsAssociationExistStmt(dbMgr.QueryBuilder, entityId, entityType, policyId);         
            return (_ExecuteSelect(dbMgr, isAssociationExist).Rows.Count > 0);
        }

        #endregion Methods


        #region Fields
        private Tracer _tracer;
        /// <summary>
        /// Every public method acquires a manager from this factory and returns it through
        /// _ReleaseMgr.
        /// </summary>
        private IDBManagerFactory _mgrFactory;
        #endregion Fields
    } // End of class
} // End of namespace
