/*
 * Persists policy definitions, their items, machine policies and key/value data through the Utils
 * DB layer, building every statement with the query builder of a DBManager taken from the injected
 * factory. The constructor opens a connection once to build the column-name lists that every later
 * insert depends on, so the factory must be able to connect at construction time. Each public
 * method acquires its own DBManager and releases it in a finally block. Database failures are
 * traced and rethrown as SOperationAbortedException with Errors.DB. Dispose disposes the factory,
 * so the repository owns it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;
using Caltavex.Common.Agent;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex.Common.Policy
{
    /// <summary>
    /// This is the implementation of IDefRepository interface.
    /// It uses the Caltavex.Utils.DB library to work with DB.
    /// </summary>
    public class DBDefRepository : IDefRepository, IDisposable
    {
        /// <summary>
        /// Each name is its prefix with "machine" appended; for example, PoliciesTableName is
        /// "policies_machine".
        /// </summary>
        public static readonly string PolicyDefinitionsTableName = string.Format("policydefinitions_{0}", "machine");
        public static readonly string DefinitionItemsTableName = string.Format("definitionitems_{0}", "machine");
        public static readonly string PoliciesTableName = string.Format("policies_{0}", "machine");

        #region Constructor

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="tracer"></param>
        /// <param name="factory"></param>
        public DBDefRepository(Tracer tracer, IDBManagerFactory factory)
        {
            // Both arguments are checked before InitQueryComponents_ runs, because that call uses
            // the factory to open a connection, and the tracer is needed by every error path.
            if (tracer == null)
                throw new ArgumentNullException("tracer");
            if (factory == null)
                throw new ArgumentNullException("factory");
            this.tracer_ = tracer;
            this.dbMgrFactory_ = factory;
            InitQueryComponents_();
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Inserts the specified machine policy into the policies table.
        /// </summary>
        /// <param name="addedPolicy"></param>
        public void CommitMachinePolicy(DlpPolicy addedPolicy)
        {
            DBManager dbManager = null;
            try
            {
                // A fresh connected manager is taken for each call. The finally block hands it
                // back even when the insert fails, and ReleaseDBManager_ skips it if acquisition
                // failed and it is still null.
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qBuilder = dbManager.QueryBuilder;
                
                //inventory
                string strFeaturesInventory = addedPolicy.GetFeaturesString();

                //store the input so that we can give them back right away
                string bodyStrings = addedPolicy.BodiesString;
                //clear the string, insert does not need all the bodies
                addedPolicy.BodiesString = string.Empty;
                // The four values must stay in the order of allPoliciesColumns_: Id, Metadata,
                // Body, Feature. The Body column receives the saved bodies string, while
                // ToString(true) is evaluated with BodiesString emptied.
                IInsert policyInsertCommand = qBuilder.InsertFromValues(PoliciesTableName, allPoliciesColumns_,
                    new IValue[] {
                    qBuilder.Value(addedPolicy.Id),
                    qBuilder.Value(addedPolicy.ToString(true)),
                    qBuilder.Value(bodyStrings),
                    qBuilder.Value(strFeaturesInventory) });
                
                //give the bodies back to the policy
                addedPolicy.BodiesString = bodyStrings;

                dbManager.Insert(policyInsertCommand);
            }
            catch (Exception exc)
            {
                tracer_.Error(exc, "CommitMachinePolicy failed");
                // Any failure, including one from acquiring the connection, is logged and rethrown
                // wrapped with Errors.DB.
                throw SOperationAbortedException.FromException(exc, Errors.DB);
            }
            finally
            {
                this.ReleaseDBManager_(dbManager);
            }
        }

        /// <summary>
        /// Persists the specified definition.
        /// </summary>
        /// <param name="def"></param>
        public void SaveDef(PolicyDefinition def)
        {
            tracer_.Info("SaveDef called for Definition {0}", def.Name);
            DBManager dbManager = null;
            
            try
            {
                if (def == null)
                    throw new ArgumentNullException("def");

                // The id is converted before a connection is taken. An id that cannot be converted
                // fails with Errors.InvalidValue, passes unchanged through the
                // SOperationAbortedException catch below, and leaves no manager to release.
                ulong defId = this.ValidateId_(def.Id);
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                // Serializable isolation keeps the delete of the old row, its reinsert and the
                // item changes in one transaction; a failure anywhere inside rolls all of it back.
                dbManager.StartTransaction(System.Data.IsolationLevel.Serializable);
                try
                {
                    IQueryBuilder qb = dbManager.QueryBuilder;

                    //delete the definition
                    //no need for the items becasue of 'On delete cascade'
                    IDelete delReq = qb.DeleteWhere(PolicyDefinitionsTableName, this.GetIdPredicate_(qb, defId));
                    // The old definition row is removed first so the insert below, which uses the
                    // same Id, does not collide with it.
                    dbManager.Delete(delReq);

                    //insert the definition
                    // default feature set is empty.
                    //The def items is inserted later
                    DefModifications mod = def.ModificationsDescriptor;
                    // The descriptor is detached before ToString(true) so that pending
                    // modifications are not serialized into the metadata column. It is reattached
                    // once the insert is built and cleared only after a successful commit, so a
                    // failed save keeps its pending modifications.
                    def.ModificationsDescriptor = null;
                    // Values follow the allDefinitionsColumns_ order: Id, Revision, Metadata,
                    // Name, Feature. The Feature column is written as an empty string.
                    IInsert defInsert = qb.InsertFromValues(PolicyDefinitionsTableName, allDefinitionsColumns_,
                        new IValue[] {
                        qb.Value(defId),
                        qb.Value(def.Revision),
                        qb.Value(def.ToString(true)),
                        qb.Value(def.Name),
                        qb.Value("") });
                    def.ModificationsDescriptor = mod;
                    dbManager.Insert(defInsert);

                    //Delete/Insert the definition items.
                    //some of them were added or removed
                    if(mod != null)
                    {
                        //this is to speed up the def save
                        ArrayList inserts = new ArrayList(mod.AddedItems.Count+mod.EditedItems.Count);
                        // Every added, edited or removed item gets a delete keyed on DefId and
                        // item Id, and added or edited items also get an insert. For example, 2
                        // added, 1 edited and 3 removed items give 6 deletes and 3 inserts, which
                        // matches these capacities.
                        ArrayList deletes = new ArrayList(mod.AddedItems.Count+mod.EditedItems.Count+mod.RemovedItems.Count);

                        foreach (DefItem item in mod.AddedItems)
                        {
                            deletes.Add(this.GetDefItemDelete_(qb, item, defId));
                            inserts.Add(this.GetDefItemInsert_(qb, item, defId));
                        }
                        foreach (DefItem item in mod.EditedItems)
                        {
                            deletes.Add(this.GetDefItemDelete_(qb, item, defId));
                            //make sure to recreate the "added/edited" item .. only the other are in this struct
                            inserts.Add(this.GetDefItemInsert_(qb, item, defId));
                        }
                        foreach (DefItem item in mod.RemovedItems)
                        {
                            deletes.Add(this.GetDefItemDelete_(qb, item, defId));
                        }

                        //remove all the unnecessary ones
                        if (deletes.Count > 0)
                        {
                            // Deletes run before inserts, so the old row of a re-added or edited
                            // item is gone before its new row with the same Id is written.
                            IBulkDelete bulkDel = qb.BulkDelete(deletes);
                            dbManager.Delete(bulkDel);
                        }

                        //insert all the unsaved ones
                        if (inserts.Count > 0)
                        {
                            IBulkInsert bulkIns = qb.BulkInsert(inserts);
                            dbManager.Insert(bulkIns);
                        }
                    }

                    dbManager.Commit();
                    def.ModificationsDescriptor = null;
                    return;
                }
                catch(Exception)
                {
                    // The rollback runs before the exception leaves, so a failed save changes
                    // neither the definition row nor its items. The exception then reaches the
                    // outer handlers.
                    dbManager.Rollback();
                    throw;
                }
            }
            catch (SOperationAbortedException)
            {
                // Errors that are already wrapped, such as an invalid id from ValidateId_, are
                // rethrown as they are rather than wrapped again with Errors.DB.
                throw;
            }
            catch (Exception exc)
            {
                this.tracer_.Error(exc, "SaveDef failed");
                // Any other failure inside the try is logged and wrapped with Errors.DB.
                throw SOperationAbortedException.FromException(exc, Errors.DB);
            }
            finally
            {
                this.ReleaseDBManager_(dbManager);
            }
        }

        /// <summary>
        /// Stores the data under the specified key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        public void StoreData(string key, string data)
        {
            // Both the key and the data are written to the debug trace.
            tracer_.Debug("StoreData called for key: {0} and data: {1}", key, data);
            DBManager dbManager = null;
            try
            {
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qb = dbManager.QueryBuilder;

                // This is a plain insert into the datastorage table, with the Key and Data columns
                // in that order; no existing row for the key is removed first.
                IInsert insertReq = qb.InsertFromValues("datastorage", dataStorageColumns_, new IValue[] { qb.Value(key), qb.Value(data) });

                dbManager.Insert(insertReq);
                tracer_.Debug("Added the key {0} with data {1}", key, data);
            }
            catch (SOperationAbortedException exc)
            {
                // Errors that are already wrapped are logged and rethrown without a second wrap;
                // anything else is wrapped with Errors.DB below.
                this.tracer_.Error(exc, "StoreData failed to store key {0} value {1}", key, data);
                throw exc;
            }
            catch (Exception exc)
            {
                this.tracer_.Error(exc, "StoreData failed to store key {0} value {1}", key, data);
                throw SOperationAbortedException.FromException(exc, Errors.DB);
            }
            finally
            {
                this.ReleaseDBManager_(dbManager);
            }
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Builds a delete limited to one item of one definition. For example, item 3 of definition
        /// 7 gives DefId = 7 AND Id IN (3).
        /// </summary>
        private IDelete GetDefItemDelete_(IQueryBuilder builder, DefItem item, object defId)
        {
            return builder.DeleteWhere(DefinitionItemsTableName, this.GetDefinitionIdsPred_(builder, defId, new object[] { item.Id }));
        }

        /// <summary>
        /// Builds the item insert in allDefItemsColumns_ order: Id, DefId, Value, Info, Children.
        /// The children text is read first and written to the Children column, with null becoming
        /// empty. ChildrenString is emptied while item.ToString() fills Info and is not put back on
        /// the item.
        /// </summary>
        private IInsert GetDefItemInsert_(IQueryBuilder builder, DefItem item, object defId)
        {
            //clear the string, insert does not need all the children
            string childrenStr = item.ChildrenString;
            if (childrenStr == null)
                childrenStr = string.Empty;
            item.ChildrenString = string.Empty;

            return builder.InsertFromValues(DefinitionItemsTableName, allDefItemsColumns_,
                                new IValue[] {
                                builder.Value(item.Id),
                                builder.Value(defId),
                                builder.Value(item.Value),
                                builder.Value(item.ToString()),
                                //insert the children string back in the DefItemsTable
                                builder.Value(childrenStr) });
        }
        
        /// <summary>
        /// Cache the queries
        /// </summary>
        private void InitQueryComponents_()
        {
            DBManager dbManager = null;
            try
            {
                // The column lists are built once here and reused by every insert. Their order
                // fixes the order of the values arrays in CommitMachinePolicy, SaveDef,
                // GetDefItemInsert_ and StoreData.
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qBuilder = dbManager.QueryBuilder;

                allDefinitionsColumns_ = new IColumnName[] {
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Id.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Revision.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Metadata.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Name.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Feature.ToString()) };

                allPoliciesColumns_ = new IColumnName[] {
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Id.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Metadata.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Body.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Feature.ToString()) };

                allDefItemsColumns_ = new IColumnName[] {
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Id.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.DefId.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Value.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Info.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Children.ToString()) };

                dataStorageColumns_ = new IColumnName[] {
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.DataTableColumns.Key.ToString()),
                    qBuilder.ColumnName(Agent.DataRepositoryConsts.DataTableColumns.Data.ToString()) };
            }
            finally
            {
                // The manager is released directly on the factory, so a release failure here
                // propagates out of the constructor, unlike ReleaseDBManager_, which only logs it.
                this.dbMgrFactory_.ReleaseDBManager(dbManager);
            }
        }

        /// <summary>
        /// Converts the id through NormalizeId_ and turns any conversion failure into
        /// SOperationAbortedException with Errors.InvalidValue, logging the rejected value.
        /// </summary>
        private ulong ValidateId_(object id)
        {
            try
            {
                return NormalizeId_(id);
            }
            catch (Exception exc)
            {
                this.tracer_.Error(exc, "Invalid ID detected ({0})", id);
                throw new SOperationAbortedException(exc, Errors.InvalidValue, id);
            }
        }

        /// <summary>
        /// Always filters on DefId. With a non-null itemIds list it adds an AND with Id IN over
        /// those ids, so items are matched only within the given definition.
        /// </summary>
        private IPredicate GetDefinitionIdsPred_(IQueryBuilder builder, object defId, IList<object> itemIds)
        {
            if (defId == null)
                throw new ArgumentNullException("defId");
            
            IPredicate defIdPred = PredicateUtils.CreateEqualsPredicate(builder, 
                Agent.DataRepositoryConsts.AllTablesColumns.DefId.ToString(), defId);
            if(itemIds != null)
            {
                ArrayList ids = new ArrayList(itemIds.Count);
                foreach (object id in itemIds)
                {
                    ids.Add(builder.Value(id));
                }
                //if we specify an array of IDs, we still need to look only in the specified definition
                IPredicate idsPred = builder.BinaryPred(BinOperators.In, builder.ColumnName(Agent.DataRepositoryConsts.AllTablesColumns.Id.ToString()), builder.Set(ids));
                defIdPred = builder.BinaryPred(BinOperators.And, defIdPred, idsPred);                
            }
            return defIdPred;
        }

        /// <summary>
        /// Queries the ID predicate.
        /// </summary>
        private IPredicate GetIdPredicate_(IQueryBuilder builder, object id)
        {
            // Builds the predicate Id = id, which targets a single definition row.
            return PredicateUtils.CreateEqualsPredicate(builder, Agent.DataRepositoryConsts.AllTablesColumns.Id.ToString(), id);
        }

        /// <summary>
        /// Releases the specified DB manager.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <returns>false if the release failed</returns>
        private bool ReleaseDBManager_(DBManager dbManager)
        {
            // Returns true for a null manager or a successful release. A release exception is
            // logged and reported as false instead of thrown, so it does not replace an exception
            // already leaving the caller's finally block.
            bool res = true;
            if (dbManager == null)
                return res;
            try
            {
                dbMgrFactory_.ReleaseDBManager(dbManager);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to release the specified DB manager.");
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Convert.ToUInt64 gives 0 for null and parses a numeric string such as "42" to 42. It
        /// throws for negative values, non-numeric text or types that cannot be converted.
        /// </summary>
        private ulong NormalizeId_(object id)
        {
            return Convert.ToUInt64(id);
        }

        private ulong NormalizeId_(ulong id)
        {
            return id;
        }

        #endregion

        #region ReleaseResources

        /// <summary>
        /// Disposes the factory given to the constructor, so the repository cannot open connections
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            this.dbMgrFactory_.Dispose();
        }
        #endregion

        #region Fields

        private IDBManagerFactory dbMgrFactory_ = null;
        private Tracer tracer_ = null;

        /// <summary>
        /// These column-name lists are filled by InitQueryComponents_. If that call fails, the
        /// constructor throws, so no instance exists with them still null.
        /// </summary>
        private IList allDefinitionsColumns_ = null;
        private IList allPoliciesColumns_ = null;
        private IList allDefItemsColumns_ = null;
        private IList dataStorageColumns_ = null;


        #endregion
    }
}
