using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.DB;
using Caltavex.Utils.Trace;
using Caltavex.Common.Agent;

namespace Caltavex {
    #region D-DRepository
    /// <summary>
    /// Implementation of IDataRepository based on sql database
    /// </summary>
    public class DBDataRepository : IDataRepository, IDisposable {

        #region Private members

        private IDBManagerFactory dbMgrFactory_;
        private Tracer tracer_;

        private IFromClause[] fromDataStorage_;

        private IList dataStorageColumns_;

        #endregion

        #region Cstors
        /// <summary>
        /// Copy constructor: the table is created first through the chained constructor, then
        /// copyObj's rows are imported only if this store is still empty.
        /// </summary>
        public DBDataRepository(IDBManagerFactory dbMgrFactory, Tracer tracer, DBDataRepository copyObj)
            : this(dbMgrFactory, tracer) {
            // The source table is read through copyObj's own factory and disposed once its rows
            // have been inserted here.
            using (DataTable dt = copyObj.GetAllData_()) {
                Import_(dt);
            }
        }

        /// <summary>
        /// .cstor
        /// </summary>
        /// <param name="dbMgrFactory">A manager that will provide a connected dbManager when needed</param>
        /// <param name="tracer"></param>
        public DBDataRepository(IDBManagerFactory dbMgrFactory, Tracer tracer) {
            Init_(dbMgrFactory, tracer);
        }

        #endregion

        #region Implementation of IDataRepository

        /// <summary>
        /// One lock per instance serializes the public operations, so a check and its write in
        /// StoreData cannot interleave with another call on this object.
        /// </summary>
        private readonly object dbAccessLock_ = new object();

        /// <summary>
        /// Deletes all data
        /// </summary>
        public void DeleteAllData() {
            tracer_.Debug("DeleteAllData called");

            // A null predicate deletes every row in datastorage.
            lock (dbAccessLock_) {
                DBManager dbManager = null;
                try {
                    // Acquire and connect a DBManager
                    dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                    IQueryBuilder qb = dbManager.QueryBuilder;

                    // Create a delete query
                    dbManager.Delete(qb.DeleteWhere("datastorage", null));
                }
                catch (SOperationAbortedException) {
                    // Errors already in the domain type pass through unchanged; anything else is
                    // wrapped as DB_ERROR below.
                    throw;
                }
                catch (Exception e) {
                    tracer_.Error(e, "DeleteAllData failed");
                    throw SOperationAbortedException.FromException(e, Errors.DB_ERROR);
                }
                finally {
                    ReleaseDBManager_(dbManager);
                }
            }
        }

        /// <summary>
        /// Disposes underlying db factory
        /// </summary>
        public void Dispose() {
            // Disposing the factory here means no repository call is valid after Dispose.
            if (dbMgrFactory_ != null)
                dbMgrFactory_.Dispose();
        }

        /// <summary>
        /// Stores a string associated with the key. 
        /// If the key already exists an error is thrown.
        /// </summary>
        /// <param name="key">The key for the data</param>
        /// <param name="data">The data associated with key</param>
        /// <param name="force">When specified as true - the key would be overridden if it already existed</param>
        public void StoreData(string key, string data, bool force) {
            tracer_.Debug("StoreData called for key: {0}", key);

            lock (dbAccessLock_) {
                DBManager dbManager = null;
                try {
                    // Acquire and connect a DBManager
                    dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                    // Serializable isolation keeps the count and the following insert or update
                    // atomic, so two writers cannot both see zero matches and insert the same key.
                    dbManager.StartTransaction(IsolationLevel.Serializable);

                    try {
                        IQueryBuilder qb = dbManager.QueryBuilder;

                        // Define the where predicate to check that the key doesn't already exist
                        // "WHERE key = :key";
                        IPredicate wherePredicate =
                            PredicateUtils.CreateEqualsPredicate(qb, DataRepositoryConsts.DataTableColumns.Key.ToString(), key);

                        // Create a count query: spQuery =
                        // SELECT COUNT(key) FROM datastorage WHERE key = :key
                        ISelect spQuery = qb.Select(
                                new IExpression[] { qb.FuncCount(qb.ColumnName(DataRepositoryConsts.DataTableColumns.Key.ToString())) },
                                fromDataStorage_, wherePredicate, null, null);

                        // COUNT may come back as int or long depending on the provider;
                        // Convert.ToInt64 accepts either.
                        long keyMatchCount = Convert.ToInt64(dbManager.ExecuteScalar(spQuery));
                        tracer_.Debug("{0} matches found for key {1}", keyMatchCount, key);

                        // Check matching results
                        if (keyMatchCount == 0) {
                            // Key not used - store key & data

                            // sqlQuery = 
                            // INSERT INTO datastorage VALUES ('PolicyChecksum', 'data');
                            IInsert sqlQuery = qb.InsertFromValues("datastorage", dataStorageColumns_, new IValue[] {
                                qb.Value(key), 
                                qb.Value(data)
                            });

                            // The values are bound positionally to dataStorageColumns_, so key
                            // must stay first and value second.
                            dbManager.Insert(sqlQuery);
                            tracer_.Debug("Adding the key {0}", key);
                        }
                        else if (keyMatchCount == 1) {
                            // Without force, an existing key is an error and the stored value is
                            // kept.
                            if (force) {
                                // sqlQuery = 
                                // Update datastorage SET value = :data -- know input is valid at this point
                                // WHERE key = :key
                                IUpdateFromValues sqlQuery = qb.UpdateFromValues(
                                                        "datastorage",
                                                        new IColumnAssignment[] { qb.ColumnAssignment(DataRepositoryConsts.DataTableColumns.Data.ToString(), qb.Value(data)) },
                                                        wherePredicate);

                                dbManager.Update(sqlQuery);
                                tracer_.Debug("Overriding the key {0}", key);
                            }
                            else {
                                // Key already used - proceed with error
                                string msg = String.Format("The selected key ({0}) is already used", key);
                                tracer_.Error(msg);
                                throw new SOperationAbortedException(Errors.DATA_KEY_ALREADY_EXISTS, msg);
                            }
                        }
                        else {
                            // Something's wrong within the data source
                            string msg = string.Format("{0} matches found for key {1} - data source error", keyMatchCount, key);
                            tracer_.Error(msg);
                            throw new SOperationAbortedException(Errors.DB_ERROR, msg);
                        }

                        // Commit 
                        dbManager.Commit();
                    }
                    catch (Exception) {
                        // Any failure inside the transaction, including the domain errors thrown
                        // above, rolls back before rethrowing, so no partial write survives.
                        dbManager.Rollback();
                        throw;
                    }
                }
                catch (SOperationAbortedException) {
                    throw;
                }
                catch (Exception e) {
                    tracer_.Error(e, "Failed to store key {0}", key);
                    throw SOperationAbortedException.FromException(e, Errors.DB_ERROR);
                }
                finally {
                    // The manager is released whether the call succeeded or not; a failed release
                    // is only logged.
                    ReleaseDBManager_(dbManager);
                }
            }
        }

        /// <summary>
        /// Gets the data associated with the specified key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="validate">Whether or not the key has to exist in advance</param>
        /// <returns></returns>
        public string GetData(string key, bool validate) {
            tracer_.Debug("GetData called for key: {0}", key);

            lock (dbAccessLock_) {
                DBManager dbManager = null;
                try {
                    dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                    IQueryBuilder qb = dbManager.QueryBuilder;

                    IPredicate wherePredicate =
                            PredicateUtils.CreateEqualsPredicate(qb, DataRepositoryConsts.DataTableColumns.Key.ToString(), key);

                    // Create a get query: 
                    // SELECT * 
                    // FROM datastorage
                    // WHERE key = :key
                    ISelect spQuery = qb.Select(
                        dataStorageColumns_,
                        fromDataStorage_, wherePredicate, null, null); ;

                    // Selecting all columns by key returns at most one row while the key stays
                    // unique.
                    using (DataTable dt = dbManager.Select(spQuery)) {

                        string retVal = null;

                        tracer_.Debug("{0} matches found for the given key", dt.Rows.Count);

                        // A missing key returns null unless validate is true, in which case
                        // INVALID_DATA_KEY is thrown.
                        if (dt.Rows.Count == 0) {
                            // Key does not exist
                            if (validate) {
                                throw new SOperationAbortedException(Errors.INVALID_DATA_KEY);
                            }
                        }
                        else {
                            // Several rows for one key mean corrupted data and raise DB_ERROR
                            // instead of picking one row.
                            if (dt.Rows.Count == 1) {
                                // One matching row - key exists
                                retVal = Convert.ToString(dt.Rows[0][DataRepositoryConsts.DataTableColumns.Data.ToString()]);
                            }
                            else {
                                // Something's wrong within the data source
                                tracer_.Error("{0} matches found for the key {1}", dt.Rows.Count, key);
                                throw new SOperationAbortedException(Errors.DB_ERROR);
                            }
                        }
                        return retVal;
                    }

                }
                catch (SOperationAbortedException) {
                    throw;
                }
                catch (Exception e) {
                    tracer_.Error(e, "Failed to get data for key {0}", key);
                    throw SOperationAbortedException.FromException(e, Errors.DB_ERROR);
                }
                finally {
                    ReleaseDBManager_(dbManager);
                }
            }
        }

        /// <summary>
        /// Deletes the data associated with the given key
        /// </summary>
        /// <param name="key"></param>
        public void DeleteData(string key) {
            tracer_.Debug("DeleteData called for key: {0}", key);

            lock (dbAccessLock_) {
                DBManager dbManager = null;
                try {
                    // Acquire and connect a DBManager
                    dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                    IQueryBuilder qb = dbManager.QueryBuilder;

                    // Define the where predicate matching the key
                    // "WHERE key = :key";
                    IPredicate wherePredicate =
                        PredicateUtils.CreateEqualsPredicate(qb, DataRepositoryConsts.DataTableColumns.Key.ToString(), key);

                    // Create a delete query
                    // DELETE FROM datastorage WHERE key = :key;
                    IDeleteWhere sqlQuery = qb.DeleteWhere("datastorage", wherePredicate);

                    // Deleting a key that does not exist affects no rows and raises no error.
                    dbManager.Delete(sqlQuery);
                }
                catch (SOperationAbortedException) {
                    throw;
                }
                catch (Exception e) {
                    tracer_.Error(e, "DeleteData failed");
                    throw SOperationAbortedException.FromException(e, Errors.DB_ERROR);
                }
                finally {
                    ReleaseDBManager_(dbManager);
                }
            }
        }

        // Dummy implementation - Name isn't really required for this object, just class name.
        public string Name {
            // Returns the EventDispatcher type name rather than this class's name.
            get { return typeof(EventDispatcher).Name; }
        }

        #endregion

        #region Private methods
        private void Init_(IDBManagerFactory dbMgrFactory, Tracer tracer) {
            dbMgrFactory_ = dbMgrFactory;
            tracer_ = tracer;

            // The table must exist before the query components are built and before the copy
            // constructor imports rows.
            CreateTables_();
            InitQueryComponents_();
        }

        /// <summary>
        /// Create the data storage table
        /// </summary>
        private void CreateTables_() {

            tracer_.Debug("Creating Data Storage Table");

            DBManager dbManager = null;
            try {
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();

                // Read the script to create the tables
                Assembly _assembly = Assembly.GetExecutingAssembly();

                // Find the script to create the DataStorageTable
                foreach (string name in _assembly.GetManifestResourceNames()) {
                    // Every embedded resource whose name contains this text is run as a script, in
                    // manifest order; if none matches, no table is created here.
                    if (name.Contains("CreateDataStorageTable")) {
                        using (Stream stream = _assembly.GetManifestResourceStream(name)) {
                            using (StreamReader reader = new StreamReader(stream)) {
                                string scriptToCreateEventTable = reader.ReadToEnd();
                                // Execute the script to create the table
                                dbManager.ExecuteNonQuery(scriptToCreateEventTable);
                                reader.Close();
                            }
                        }
                    }
                }

                // This log line is also reached when no matching script resource was found.
                tracer_.Debug("_CreateTables completed");
            }
            catch (SOperationAbortedException) {
                throw;
            }
            catch (Exception e) {
                tracer_.Error(e, "_CreateTables failed");
                throw SOperationAbortedException.FromException(e, Errors.DB_ERROR);
            }
            finally {
                ReleaseDBManager_(dbManager);
            }
        }

        /// <summary>
        /// Releases the specified dbManager back to the dbMgrFactory_
        /// </summary>
        /// <param name="dbManager"></param>
        private void ReleaseDBManager_(DBManager dbManager) {
            // Accepts null so the finally blocks can call it even when acquiring the manager
            // failed.
            if (dbManager == null)
                return;

            try {
                dbMgrFactory_.ReleaseDBManager(dbManager);
            }
            catch (Exception e) {
                tracer_.Error(e, "Failed to release the specified DB manager.");
            }
        }

        /// <summary>
        /// Initializes the query components used to fetch common data
        /// </summary>
        private void InitQueryComponents_() {
            DBManager dbManager = null;
            try {
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qb = dbManager.QueryBuilder;

                // This column order is shared by every insert and select; key comes before value.
                dataStorageColumns_ = new IColumnName[]{
                        qb.ColumnName(DataRepositoryConsts.DataTableColumns.Key.ToString()), 
                        qb.ColumnName(DataRepositoryConsts.DataTableColumns.Data.ToString())
                };

                fromDataStorage_ = new IFromClause[] {qb.FromClause("datastorage")};
            }
            finally {
                // The factory is called directly here, without the null check or error handling of
                // ReleaseDBManager_.
                dbMgrFactory_.ReleaseDBManager(dbManager);
            }
        }

        /// <summary>
        /// Returns all the data from the data store
        /// This operation is handled from here and not via events
        /// to simplify synchronization between DataRepositories
        /// </summary>
        /// <returns></returns>
        private DataTable GetAllData_() {
            // Takes no lock; it runs only from the copy constructor and IsEmpty_, before the
            // object is shared.
            tracer_.Debug("GetAllData_ called");

            DBManager dbManager = null;
            try {
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qb = dbManager.QueryBuilder;

                ISelect spQuery = qb.Select(
                        dataStorageColumns_,
                        fromDataStorage_, null, null, null);

                // The caller owns the returned table and must dispose it.
                return dbManager.Select(spQuery);
            }
            catch (SOperationAbortedException e) {
                tracer_.Error(e, "GetAllData_ failed to fetch data");
                throw;
            }
            catch (Exception e) {
                tracer_.Error(e, "GetAllData_ failed");
                throw SOperationAbortedException.FromException(e, Errors.DB_ERROR);
            }
            finally {
                ReleaseDBManager_(dbManager);
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the data source is empty
        /// </summary>
        /// <returns></returns>
        private bool IsEmpty_() {
            using (DataTable dt = GetAllData_()) {
                return dt.Rows.Count == 0;
            }
        }

        /// <summary>
        /// Imports the data from the given source
        /// </summary>
        /// <param name="fromTable"></param>
        private void Import_(DataTable fromTable) {
            tracer_.Debug("Import_ called");

            // Import never merges into existing data; a non-empty store is left untouched.
            if (!IsEmpty_()) {
                tracer_.Warning("The current data store is already with contents - import will not take place");
                return;
            }

            DBManager dbManager = null;
            try {
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qb = dbManager.QueryBuilder;

                // Rows are inserted one by one without a transaction, so a failure part way leaves
                // the rows inserted so far in place.
                foreach (DataRow row in fromTable.Rows) {
                    IInsert sqlQuery = qb.InsertFromValues("datastorage", dataStorageColumns_, new IValue[] {
                        qb.Value(Convert.ToString(row[DataRepositoryConsts.DataTableColumns.Key.ToString()])), 
                        qb.Value(Convert.ToString(row[DataRepositoryConsts.DataTableColumns.Data.ToString()]))
                        }
                    );

                    dbManager.Insert(sqlQuery);
                }
            }
            catch (SOperationAbortedException e) {
                tracer_.Error(e, "Import_ failed");
                throw;
            }
            catch (Exception e) {
                tracer_.Error(e, "Import_ failed");
                throw SOperationAbortedException.FromException(e, Errors.DB_ERROR);
            }
            finally {
                ReleaseDBManager_(dbManager);
            }
        }
        #endregion
    }
    #endregion
}
