/*
 * Serves DLP policies, their bodies, checkout state and publish configuration from a relational
 * database, working through DBManager objects taken from the injected factory. Most calls without
 * a context acquire a connected manager, open a transaction (ReadCommitted for listings,
 * Serializable for fetches, creation, commits and deletes), hand the work to a private helper,
 * then commit, or roll back and rethrow, and release the manager in a finally block. Overloads
 * that take a transaction context expect the DBManager returned as an object by
 * StartPolicyTransaction or AcquirePublishLock. They neither commit nor release it, so the caller
 * must end it through EndPolicyTransaction or ReleasePublishLock. Publishing is serialised by a
 * named database lock plus an in-process flag guarded by lock_. Failures mostly surface as
 * SOperationAbortedException, with DBExceptionDuplicateKey mapped to DuplicatePolicyName and other
 * errors to DataSourceError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using Caltavex.Utils;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Services;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Exceptions.DB;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Policy;
using Caltavex.Utils.Config;

namespace Caltavex
{
    /// <summary>
    /// the PolicyDataSource that gets its data from the DB
    /// It creates a restricted BasePolicyDataSource - a BasePolicyDataSource that 
    /// doesn't have anything to do with Versions/checkout/xml,
    /// and uses INSTEAD of it - while switching back and forth to BasePolicyDataSource to bring objects
    /// that are newly built and not in DB yet to implementation
    /// </summary>
    [Service("PolicyDataSource")]
    public partial class DBPolicyDataSource : IPolicyDataSource, IDefinitionDataSource, IApplicationInfoDataSource, IDisposable, Caltavex.Common.Policy.IDefinitionToRevisionDS
    {
        #region Private Consts

        private const string COUNT_COLUMN = "count";
        /// <summary>
        /// Value of the Archived column for a live policy. GetPolicy(object, uint) compares each
        /// fetched row against it and rejects the row when they match.
        /// </summary>
        private const int NON_ARCHIVED_VALUE = 0;

        // name of a lock in DB that is used to perfrom publishing operations
        private const string DB_LOCK_NAME = "$$lock#7p$3$~s$$";
        // The policies table name required for the
        // checkout insert statement.
        private const string POLICIES_TABLE = "policies";
        private const string PUBLISHED_POLICIES_TABLE = "publishedpolicies";

        // The policy definitions table name required for the
        // checkout insert statement.
        private const string POLICY_DEFS_TABLE_NAME = "policydefinitions";

        // The definition items table name
        private const string DEF_ITEMS_TABLE = "definitionitems";

        // The definition items table's value column name
        private const string DEF_ITEMS_TABLE_VALUE_COLUMN = "Value";
        private const string DEF_ITEMS_TABLE_DEFID_COLUMN = "DefId";

        // Database name of the definition relations table
        private const string DEF_RELATIONS_TABLE = "definitionrelations";

        // Database name of the application info table
        private const string APP_INFO_TABLE = "applicationinfo";

        // Database name of the executable info table
        private const string EXE_INFO_TABLE = "executableinfo";

        // Database name of the executables association table
        private const string EXE_FOR_APP_TABLE = "executableforapplication";

        // Sql statement for incrementing all column values of a specified table
        private const string INCREMENT_ALL_HITS_SQL_STATEMENT = "update {0} set {1} = {1}+1";
        private const string APP_GROUPS_TABLE = "applicationgroups";

        #endregion Private Consts

        private const string APP_GROUPS_GROUP_COLUMN = "GroupId";
        private const string SPECIFIC_DEFITEMS_EXPORT_ROOT_TAG = "definitions";
        private const int POLICIES_TABLE_COLUMNS_COUNT = 9;
        private const int DEF_ITEMS_TABLE_COLUMNS_COUNT = 8;
        private const ulong UNCATEGORIZED_APPS_GROUP_ID = 1073741848UL; /* fixed GroupID for "Uncategorized" ApplicationsGroup */

        /// <summary>
        /// Guards isPublishLockAcquired_ so that within this instance only one caller at a time can
        /// pass the flag check and hold the publish lock. AcquirePublishLock and ReleasePublishLock
        /// both take it.
        /// </summary>
        private readonly Object lock_;

        /// <summary>
        /// Source of every DBManager used here. Calls that own their manager return it through
        /// ReleaseDBManager_ in a finally block, and Dispose disposes this factory.
        /// </summary>
        private readonly IDBManagerFactory dbMgrFactory_;
        /// <summary>
        /// Receives the errors and warnings logged before exceptions are rethrown, wrapped, or
        /// turned into a placeholder policy.
        /// </summary>
        private readonly Tracer tracer_;
        /// <summary>
        /// Fixed at construction. The three-argument constructor passes false.
        /// </summary>
        private readonly bool skipDefRevisionValidation_;

        // hold states of the publish lock
        private bool isPublishLockAcquired_;

        // manages all the export/import plugins for policies
        private readonly IExportImportPluginsFactory plugInsFactory_;
        /// <summary>
        /// A from clause representing the table and columns to view in policies selections.
        /// </summary>
        private IFromClause[] fromPolicies_;

        private IFromClause[] fromPublishedPolicies_;

        /// <summary>
        /// A from clause representing the table definitions.
        /// </summary>
        private IFromClause[] fromDefinitions_;

        /// <summary>
        /// A from clause representing the table policy definition items.
        /// </summary>
        private IFromClause[] fromDefItems_;
        private IFromClause[] fromDefinitionRelations_;

        /// <summary>
        /// A from clause representing the application info table with the executable info / association with it
        /// </summary>
        private IFromClause[] fromApplicationInfo_;

        /// <summary>
        /// A from clause representing the executable info table with the application info / association with it
        /// </summary>
        private IFromClause[] fromExecutableInfo_;

        /// <summary>
        /// A from clause representing the Application Groups table 
        /// </summary>
        private IFromClause[] fromApplicationGroups_;

        private IFromClause[] fromAppGroupsAppInfo_;
        /// <summary>
        /// A column identifying the row's ids.
        /// </summary>
        private IList idColumn_;

        /// <summary>
        /// List of columns identifying the row's revision and name.
        /// </summary>
        private IList revNameColumns_;

        /// <summary>
        /// A list of columns holding meta data, builtin and body.
        /// </summary>
        private IList idRevMetadataBuiltinAndBodyColumns_;

        /// <summary>
        /// Column list selected by GetPolicy(object, uint). The row it returns must carry the Id,
        /// Name, Revision, Metadata, Body, BuiltIn and Archived columns read there.
        /// </summary>
        private IList allPoliciesColumns_;

        /// <summary>
        /// A column holding the policy's body.
        /// </summary>
        private IList bodyColumn_;

        private IList publishConfigColumn_;

        /// <summary>
        /// A column indicating whether or not the policy is checked out.
        /// </summary>
        private IList IsCheckedOutColumn_;

        private IList idInfoBuiltinChildrenColumns_;
        private IList allDefinitionsColumns_;
        private IList allDefItemsColumns_;
        private IList allDefinitionRelationsColumns_;
        private IList allExceptIdDefinitionRelationsColumns_;

        private IList countColumn_;

        private IDictionary<ulong, DefinitionAttributes> defAttributes_;

        #region c'tors

        /// <summary>
        /// The default constructor.
        /// </summary>
        public DBPolicyDataSource(Tracer tracer, IDBManagerFactory factory, string plugInsFactoryManifest)
            : this(tracer, factory, plugInsFactoryManifest, false)
        {
        }

		/// <summary>
		/// DBPolicyDataSource c'tor
		/// </summary>
		/// <param name="tracer"></param>
		/// <param name="factory"></param>
		/// <param name="plugInsFactoryManifest"></param>
        /// <param name="skipDefRevisionValidation"></param>
        public DBPolicyDataSource(Tracer tracer, IDBManagerFactory factory, string plugInsFactoryManifest, bool skipDefRevisionValidation)
        {
            // All three arguments are checked before any field is set. The manifest string goes
            // straight to ManifestExportImportPluginsFactory.
            if (tracer == null) {
                throw new ArgumentNullException("tracer");
            }
            if (factory == null) {
                throw new ArgumentNullException("factory");
            }
            if (plugInsFactoryManifest == null) {
                throw new ArgumentNullException("plugInsFactoryManifest");
            }

			lock_ = new Object();
			tracer_ = tracer;
            skipDefRevisionValidation_ = skipDefRevisionValidation;
			dbMgrFactory_ = factory;
            plugInsFactory_ = new ManifestExportImportPluginsFactory(plugInsFactoryManifest);
			
            // The publish lock starts released. Only AcquirePublishLock sets this flag, and
            // ReleasePublishLock clears it.
            isPublishLockAcquired_ = false;
			InitQueryComponents_();
            InitDefAttributes_();  
		}

        #endregion

        #region Public interface

        #region IDisposable

        /// <summary>
        /// Perform application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose() 
		{
            // Dispose() of the encapsulated DBManager Factory
            dbMgrFactory_.Dispose();
        }

        #endregion IDisposable

        #region IPolicyDataSource

        /// <summary>
        /// A boxed ulong 0. Any comparison with it through object equality must use a ulong,
        /// because a boxed int 0 is not Equal to a boxed ulong 0.
        /// </summary>
        public object ReservedId
        {
            get {
                return (ulong)0;
            }
        }

        /// <summary>
        /// Thin public wrapper over NormalizeId_.
        /// </summary>
        public object NormalizeId(object id)
        {
            return NormalizeId_(id);
        }

        ///<summary><see cref="IPolicyDataSource.GetAllPolicies(string,bool,object[])"/></summary>
        public DlpPolicy[] GetAllPolicies(string feature, bool loadBody, params object[] excluded)
        {
            // Declared outside the try so the finally can release it. If acquisition throws,
            // ReleaseDBManager_ is called with null.
            DBManager dbManager = null;
            try {
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                // ReadCommitted is enough for this read-only listing. The single-policy fetches
                // below use Serializable.
                dbManager.StartTransaction(System.Data.IsolationLevel.ReadCommitted);
                try
                {
					// The archived predicate is built with false, so only live policies are
					// listed. The excluded values are passed through to the helper.
					DlpPolicy[] all = GetAllPolicies_(feature, loadBody, GetArchivedPredicate_(dbManager.QueryBuilder, false), dbManager, excluded);
                    dbManager.Commit();
                    return all;
                }
                catch (Exception)
                {
                    // Rolling back before rethrowing ends the transaction before the finally
                    // releases the manager. The original exception propagates unwrapped because
                    // this method has no outer catch.
                    dbManager.Rollback();
                    throw;
                }
            }
            finally {
                ReleaseDBManager_(dbManager);
            }
        }

        ///<summary><see cref="IPolicyDataSource.GetAllPolicies(IList,bool,object[])"/></summary>
        public DlpPolicy[] GetAllPolicies(System.Collections.IList policyNames, bool loadBody, params object[] excluded)
        {
            DBManager dbManager = null;
            try
            {
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                dbManager.StartTransaction(System.Data.IsolationLevel.ReadCommitted);
                try
                {
                    // Names are looked up in the live policies table fromPolicies_, again with the
                    // archived predicate built with false.
                    DlpPolicy[] all = GetPolicies_(policyNames, loadBody, fromPolicies_, dbManager, GetArchivedPredicate_(dbManager.QueryBuilder, false), excluded);
                    dbManager.Commit();
                    return all;
                }
                catch (Exception)
                {
                    dbManager.Rollback();
                    throw;
                }
            }
            finally
            {
                ReleaseDBManager_(dbManager);
            }
        }

        ///<summary><see cref="IPolicyDataSource.GetPolicy(string,bool,bool)"/></summary>
        public DlpPolicy GetPolicy(string policyName, bool checkout, bool force)
        {
            // Rejected before any connection is acquired.
            ArgumentGuard.NotNullOrEmpty(policyName, "policyName");

            DBManager dbManager = null;
            try
            {
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                // Serializable because the checkout and force flags travel with the fetch into
                // GetPolicy_ inside this same transaction.
                dbManager.StartTransaction(System.Data.IsolationLevel.Serializable);
                try
                {
                    DlpPolicy policy = GetPolicy_(dbManager, policyName, checkout, force);
                    dbManager.Commit();
                    return policy;
                }
                catch (Exception)
                {
                    dbManager.Rollback();
                    throw;
                }
            }
            catch (SOperationAbortedException)
            {
                // Already the domain exception, so it passes on unchanged and its error code is
                // not replaced by DataSourceError.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, including a failed connection acquisition, is logged and
                // wrapped as DataSourceError.
                tracer_.Error(e, "GetPolicy(name) failed");
                throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
            }
            finally
            {
                ReleaseDBManager_(dbManager);
            }
        }

        ///<summary><see cref="IPolicyDataSource.GetPolicy(object,bool,bool)"/></summary>
        public DlpPolicy GetPolicy(object requestedPolicyId, bool checkout, bool force)
        {
            DBManager dbManager = null;
            try
            {
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
				// The connection is acquired before the id is validated. An invalid id still takes
				// a manager, which the finally releases, and the validation failure is wrapped as
				// DataSourceError unless it is already an SOperationAbortedException.
				ulong policyId = ValidateId_(requestedPolicyId);

                dbManager.StartTransaction(System.Data.IsolationLevel.Serializable);
                try
                {
                    // Argument order differs from the name overload: id first, manager last.
                    DlpPolicy policy = GetPolicy_(policyId, checkout, force, dbManager);
                    dbManager.Commit();
                    return policy;
                }
                catch (Exception)
                {
                    dbManager.Rollback();
                    throw;
                }
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "GetPolicy(id) failed");
                throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
            }
            finally
            {
                ReleaseDBManager_(dbManager);
            }
        }

        ///<summary><see cref="IPolicyDataSource.GetPolicy(object,uint)"/></summary>
        public DlpPolicy GetPolicy(object requestedPolicyId, uint revision)
        {
            DBManager dbManager = null;
            try
            {
                dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                ulong policyId = ValidateId_(requestedPolicyId);

                dbManager.StartTransaction(System.Data.IsolationLevel.Serializable);
                try
                {
                    IQueryBuilder qb = dbManager.QueryBuilder;

                    // Selects by id and exact revision, so the row for an earlier revision of the
                    // policy can be returned.
                    ISelect sel = qb.Select(
                        allPoliciesColumns_, fromPolicies_,
                        GetIdAndRevisionPredicate_(qb, policyId, revision), null, null);
                    DataTable t = dbManager.Select(sel);
                    // No row for this id and revision aborts with PolicyFetch.
                    if (t.Rows.Count == 0)
                    {
                        tracer_.Warning("GetPolicy failed - no policy of id {0} and revision {1}", policyId, revision);
                        throw new SOperationAbortedException(Errors.PolicyFetch, policyId);
                    }
                    // More than one matching row is only logged, and the first row is used.
                    if (t.Rows.Count > 1) {
                        tracer_.Error("GetPolicy found {0} policies with ID {1}", t.Rows.Count, policyId);
                    }
                    DataRow dr = t.Rows[0];
                    // This overload returns only archived revisions. A row whose Archived value
                    // equals NON_ARCHIVED_VALUE (0) aborts with DuplicatePolicyName.
                    if (Convert.ToSByte(dr[PoliciesTablesColumns.Archived.ToString()]) == NON_ARCHIVED_VALUE)
                    {
                        
                        tracer_.Warning("GetPolicy failed since policy {0} is not archived", policyId);
                        throw new SOperationAbortedException(Errors.DuplicatePolicyName, policyId);
                    }

                    DlpPolicy policy;
                    try {
						// The raw database value of the Id column is passed on as it is, not the
						// validated ulong.
						object dbPolicyId = dr[PoliciesTablesColumns.Id.ToString()];
						policy = InstantiateDlpPolicy_
							(Convert.ToString(dr[PoliciesTablesColumns.Metadata.ToString()]),
							 Convert.ToString(dr[PoliciesTablesColumns.Body.ToString()]),
							 dbPolicyId,
							 Convert.ToBoolean(dr[PoliciesTablesColumns.BuiltIn.ToString()]),
							 GetAssociationsForPolicy_(dbManager, dbPolicyId),
							 dbManager);

                        // Each body's definition entries are replaced by full definitions fetched
                        // from the database, stored under the same key.
                        foreach (BasePolicyBody body in policy) {
                            // fetch all of the body's definitions
                            if (body.Definitions.Count != 0)
							{
                                // Keys are copied into a list first, so the loop can assign into
                                // body.Definitions without enumerating the collection it changes.
                                ICollection<string> keys = new List<string>(body.Definitions.Keys);
                                foreach (string id in keys)
								{
									try {
										PolicyDefinition def = body.Definitions[id];
										// Fetched by the definition's own Id with null as the
										// third argument. The fetched object replaces the entry.
										def = FetchPolicyDefinition_(dbManager, def.Id, null);
										body.Definitions[id] = def;
									} catch (Exception) {
										// handle when a specific defintion cannot be fetched, and terminate current policy
										tracer_.Error("Failed to Fetch Policy Definition with name {0}", id);
										// One definition that cannot be fetched fails the whole
										// policy. The handler below turns that into a placeholder
										// instead of an exception.
										throw;
									}
								}
                            }
                        }
                    } catch (Exception e) {
                        
                        // Any failure while building the policy or its definitions ends here. The
                        // Name column is read only for this log line.
                        tracer_.Error(e, "GetPolicy failed to create the policy {0} ({1})", policyId, dr[PoliciesTablesColumns.Name.ToString()]);
                        // The placeholder takes its id, revision and built-in flag straight from
                        // the row, with false as the first argument.
                        policy = DlpPolicy.CreatePolicy(false, dr[PoliciesTablesColumns.Id.ToString()],
                            Convert.ToUInt32(dr[PoliciesTablesColumns.Revision.ToString()]),
                            Convert.ToBoolean(dr[PoliciesTablesColumns.BuiltIn.ToString()]));
                        // breaking out of the 'try' will cause the transaction to be committed, we need to
                        // return the 'broken' policy as invalid
                        dbManager.Rollback();

                        // Returned after the rollback, so nothing done while building the policy
                        // is committed, and the outer catch is not reached on this path.
                        return policy;
                    }
                    
                    // Reached only when every body and definition was built without error.
                    dbManager.Commit();
                    return policy;
                }                
                catch (Exception)
                {
                    dbManager.Rollback();
                    throw;
                }
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "GetPolicy(id) failed");
                throw SOperationAbortedException.FromException(ex, Errors.DataSourceError);
            }
            finally
            {
                ReleaseDBManager_(dbManager);
            }
        }

        ///<summary><see cref="IPolicyDataSource.IsCheckedOut(DlpPolicy)"/></summary>
        public bool IsCheckedOut(DlpPolicy policy)
        {
            // Throws directly, unwrapped, unlike the null check in GetPolicyBody.
            if (policy == null)
            {
                throw new ArgumentNullException("policy");
            }

            // Checked against the live policies table. No DBManager is passed, so this runs
            // outside any transaction opened by this class.
            return IsCheckedOut_(policy.Id, fromPolicies_);
        }

        ///<summary><see cref="IPolicyDataSource.GetPolicyBody(DlpPolicy)"/></summary>
        public string GetPolicyBody(DlpPolicy policy)
        {
            DBManager dbMgr = null;
            try 
            {
                // The null check sits inside the try, so its ArgumentNullException is caught by
                // the generic handler and reaches the caller wrapped as DataSourceError.
                if (policy == null)
                {
                    throw new ArgumentNullException("policy");
                }
				
				// Validated before any connection is acquired.
				ulong id = ValidateId_(policy.Id);

                // No transaction is started. A single select is run on the live table.
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qb = dbMgr.QueryBuilder;

                // Only the body column of the non-archived row with this id is read.
                ISelect sel = qb.Select(bodyColumn_, fromPolicies_, GetIdNonArchivedPredicate_(qb, id), null, null);
                DataTable t = dbMgr.Select(sel);
                if (t.Rows.Count == 0)
                {
                    tracer_.Warning("Could not find policy {0} ({1})", id, policy.Name);
                    // An empty result is split in two. An archived id gives DuplicatePolicyName
                    // with a message, and an id with no row at all gives PolicyFetch.
                    if (IsPolicyIdArchived_(id, dbMgr)) {
                        throw new SOperationAbortedException(Errors.DuplicatePolicyName, 
                                                             String.Format("Policy id {0} has been archived", id));
                    } else {
                        throw new SOperationAbortedException(Errors.PolicyFetch, id);
                    }
                }
               
                // The body is the first column of the first row. Convert.ToString turns a DBNull
                // body into String.Empty rather than null.
                return Convert.ToString(t.Rows[0][0]);
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "GetPolicyBody failed");
                throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Finds out whether or not a policy name is already in use.
        /// </summary>
        /// <param name="policyName">The policy name to check.</param>
        /// <returns>True If the name is already in use. False otherwise.</returns>
        /// <remarks>
        /// If the specified policy name exists in more than one policy the return value
        /// is undefined.
        /// </remarks>
        /// 
        public bool IsPolicyNameUsed(string policyName)
        {
            ArgumentGuard.NotNullOrEmpty(policyName, "policyName");
            
            // Acquired outside the try, so a failed acquisition propagates unlogged and unwrapped,
            // unlike failures of the check itself.
            DBManager dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
            try {
                return IsPolicyNameUsed_(policyName, dbMgr);
            }
            catch(Exception e) {
                tracer_.Error(e, "IsPolicyNameUsed failed");
                // Domain exceptions are rethrown as they are after logging. Others are wrapped as
                // DataSourceError.
                if (e is SOperationAbortedException)
                    throw;
                throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
            }
            finally {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Runs the same check inside a caller's transaction. The manager is not released here
        /// because the context stays owned by the caller until EndPolicyTransaction.
        /// </summary>
        public bool IsPolicyNameUsed(object transactionContext, string policyName)
        {
            ArgumentGuard.NotNullOrEmpty(policyName, "policyName");

            // Recovers the DBManager from the opaque context object returned by
            // StartPolicyTransaction or AcquirePublishLock.
            DBManager dbMgr = ValidateTransactionState_(transactionContext);

            try {
                return IsPolicyNameUsed_(policyName, dbMgr);
            }
            catch(Exception e) {
                tracer_.Error(e, "IsPolicyNameUsed failed");
                if (e is SOperationAbortedException)
                    throw;
                throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
            }
        }

        /// <summary>
        /// Returns the connected DBManager itself, typed as object, with a Serializable transaction
        /// already open. The caller owns it and must pass it to EndPolicyTransaction.
        /// </summary>
        public object StartPolicyTransaction() {
            try {
                DBManager dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                dbManager.StartTransaction(System.Data.IsolationLevel.Serializable);
                return dbManager;
            }
            catch (Exception e) {
                tracer_.Error(e, "StartPolicyTransaction failed");
                throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
            }
        }

        /// <summary>
        /// The transaction is ended and the manager is then released.
        /// </summary>
        public void EndPolicyTransaction(object transactionContext, bool commit) {
            DBManager dbManager = null;
            try {
                dbManager = ValidateTransactionState_(transactionContext);
                // The commit flag alone decides the outcome. Either way the manager is released
                // below.
                if (commit) {
                    dbManager.Commit();
                } else {
                    dbManager.Rollback();
                }
            }
            catch (Exception e) {
                tracer_.Error(e, "EndPolicyTransaction failed");
                throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
            }
            finally {
                // Runs even when commit or rollback throws, so the context must not be used again
                // after this call.
                ReleaseDBManager_(dbManager);
            }
        }

        /// <summary>
        /// Same as the four-argument context overload with no reserved id.
        /// </summary>
        public DlpPolicy CreatePolicy(object transactionContext, DlpPolicy templatePolicy, bool checkout)
        {
            return CreatePolicy(transactionContext, templatePolicy, checkout, null);   
        }

        /// <summary>
        /// Creates a new policy.
        /// </summary>
        /// <param name="templatePolicy">The policy to be used as a template</param>
        /// <param name="checkout">True to check the policy out, false not to.</param>
        /// <returns>A policy with an existing id and revision id.</returns>
        public DlpPolicy CreatePolicy(DlpPolicy templatePolicy, bool checkout)
        {
            // Opens its own transaction through the three-argument overload, with no reserved id.
            return CreatePolicy(templatePolicy, checkout, null);
        }

        public DlpPolicy CreatePolicy(DlpPolicy templatePolicy, bool checkout, object reservedId)
        {
            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(System.Data.IsolationLevel.Serializable);
                try {
                    // dbMgr binds to the overload taking object transactionContext, so the
                    // priority default and the error mapping there apply here too.
                    DlpPolicy dlpPolicy = CreatePolicy(dbMgr, templatePolicy, checkout, reservedId);
                    
                    dbMgr.Commit();

                    return dlpPolicy;
                }
                catch (Exception) {
                    // Errors from that overload are already SOperationAbortedException and pass
                    // through unchanged after the rollback.
                    dbMgr.Rollback();
                    throw;
                }
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        public DlpPolicy CreatePolicy(object transactionContext, DlpPolicy templatePolicy, bool checkout, object reservedId)
        {
            DBManager dbMgr = ValidateTransactionState_(transactionContext);

            try
            {
                // A zero priority is replaced with DateTime.Now.Ticks on the template object
                // itself. For example, Priority 0 created at tick 638000000000000000 is stored as
                // exactly that value, and a later creation gets a larger one.
                if (templatePolicy.Priority == 0) {
                    templatePolicy.Priority = DateTime.Now.Ticks;
                }
                return CreatePolicy_(templatePolicy, checkout, reservedId, dbMgr);
            }
            catch (Exception e) {

                tracer_.Error(e, "Unable to create the spcified policy {0}", templatePolicy.Name);

                if (e is SOperationAbortedException)
                    throw;
                // A duplicate-key error from the database maps to DuplicatePolicyName. Every other
                // non-domain failure maps to DataSourceError.
                Errors errorType = (e is DBExceptionDuplicateKey) ? Errors.DuplicatePolicyName : Errors.DataSourceError;
                throw SOperationAbortedException.FromException(e, errorType);
            }
        }

        /// <summary>
        /// Releases a policy.
        /// </summary>
        /// <param name="policy">The policy to be released.</param>
        public void ReleasePolicy(DlpPolicy policy)
        {
            DBManager dbMgr = null;
            try
            {
                if (policy == null)
                {
                    throw new ArgumentNullException("policy");
                }
                // Validated before any connection is acquired.
                ulong id = ValidateId_(policy.Id);

                // The update is built with false for this id on the live policies table, clearing
                // the checkout state rather than setting it.
                IUpdateFromValues updatePolicy = GetCheckoutUpdateStmt_(id, false, POLICIES_TABLE);

                // Runs as a single update with no explicit transaction.
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.Update(updatePolicy);
            }
            catch (Exception e) {
                // Every failure, including a null policy or an id rejected by ValidateId_, is
                // wrapped as DataSourceError without logging.
                throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
            }
            finally {
                ReleaseDBManager_(dbMgr);   
            }

        }

        public DlpPolicy CommitPolicyWithDefinitions(DlpPolicy policy, IList<DefItem> trees, bool force, bool release)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public DlpPolicy CommitPolicy(DlpPolicy policy, bool release, bool force)
        {
            DBManager dbMgrSer = null;
            try {
                dbMgrSer = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgrSer.StartTransaction(System.Data.IsolationLevel.Serializable);
                try {
                    // dbMgrSer binds to the context overload, which logs and maps errors before
                    // they reach the rollback here.
                    DlpPolicy dlpPolicy = CommitPolicy(dbMgrSer, policy, release, force);
                    dbMgrSer.Commit();
                    return dlpPolicy;
                }
                catch (Exception) {
                    dbMgrSer.Rollback();
                    throw;
                }
            }
            finally {
                ReleaseDBManager_(dbMgrSer);
            }
        }

        public DlpPolicy CommitPolicy(object transactionContext, DlpPolicy policy, bool release, bool force)
        {
            DBManager dbMgr = ValidateTransactionState_(transactionContext);
            
            try
            {
                IDictionary<string, string> definitionNewId;
                // Commits with false and a null map. The definition id mapping returned through
                // the out parameter is discarded.
                return CommitPolicy_(policy, release, force, dbMgr, false, null, out definitionNewId);
            }
            catch (Exception e) {

                tracer_.Error(e, "Unable to commit the spcified policy {0}", policy.Name);

                if (e is SOperationAbortedException)
                    throw;
                Errors errorType = (e is DBExceptionDuplicateKey) ? Errors.DuplicatePolicyName : Errors.DataSourceError;
                throw SOperationAbortedException.FromException(e, errorType);
            }
        }

        public IList<DlpPolicy> CommitPolicies(IList<DlpPolicy> policies, bool release, bool force)
        {
            DBManager dbMgrSer = null;
            try {
                dbMgrSer = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgrSer.StartTransaction(System.Data.IsolationLevel.Serializable);
                try {
                    IList<DlpPolicy> list = new List<DlpPolicy>(policies.Count);

                    // Policies with zero priority get consecutive tick values in list order. At
                    // tick T, three such policies get T, T+1 and T+2, while a policy with priority
                    // 7 keeps 7 and uses up no value.
                    long nextPriority = DateTime.Now.Ticks;
                    IDictionary<string, string> definitionNewId;
                    foreach (DlpPolicy current in policies) {
                        if (current.Priority == 0) {
                            current.Priority = nextPriority++;
                        }
                        // All commits share one Serializable transaction, so a single failure
                        // rolls back every policy in the batch. The priorities assigned above stay
                        // set on the caller's objects even then.
                        list.Add(CommitPolicy_(current, release, force, dbMgrSer, false, null, out definitionNewId));
                    } /* foreach */

                    dbMgrSer.Commit();

                    return list;
                }
                catch (Exception) {
                    dbMgrSer.Rollback();
                    throw;
                }
            }
            catch (Exception e) {

                // Sees exceptions only after the inner rollback. It logs them and maps them the
                // same way as the single-policy context overload.
                tracer_.Error(e, "CommitPolicies failed");

                if (e is SOperationAbortedException)
                    throw;
                Errors errorType = (e is DBExceptionDuplicateKey) ? Errors.DuplicatePolicyName : Errors.DataSourceError;
                throw SOperationAbortedException.FromException(e, errorType);
            }
            finally {
                ReleaseDBManager_(dbMgrSer);
            }
        }

        /// <summary>
        /// Delete a policy including all of it's associations and revisions. Does not discriminate policy states.
        /// </summary>
        /// <param name="policy">The policy to delete permanently.</param>
        public void DeletePolicy(DlpPolicy policy)
        {
            // Built-in policies are refused by this overload.
            DeletePolicy(policy, false);
        }

        public void DeletePolicy(DlpPolicy policy, bool forceBuiltIn)
        {
            // The built-in check comes first and is not wrapped, so it reaches the caller with the
            // DeleteBuiltInPolicy code.
            if (!forceBuiltIn && policy.BuiltIn) {
                throw new SOperationAbortedException(Errors.DeleteBuiltInPolicy, "Cannot delete a built-in policy");
            }

            DBManager dbMgr = null;
            try
            {
                if (policy == null)
                {
                    throw new ArgumentNullException("policy");
                }
                // Called only for its exception. The result is unused because DeletePolicy_ takes
                // the whole policy object.
                ValidateId_(policy.Id);
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(System.Data.IsolationLevel.Serializable);
                try
                {
                    // Runs inside the Serializable transaction, so a delete that fails partway is
                    // rolled back in full.
                    DeletePolicy_(policy, dbMgr);
                    dbMgr.Commit();
                }
                catch (Exception)
                {
                    dbMgr.Rollback();
                    throw;
                }
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "DeletePolicy failed");
                throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Returns the locked DBManager as a context, or null when the lock is busy in this
        /// instance or in the database, or when a later step fails. Only a failure to obtain a
        /// manager throws.
        /// </summary>
        public object AcquirePublishLock()
        {
            // The flag check and the database lock are taken under lock_, so two threads of this
            // instance cannot both pass the check.
            lock (lock_) {
                // Already held by this instance, so the call returns null at once instead of
                // waiting.
                if (isPublishLockAcquired_) {
                    return null;
                }

                DBManager dbMgr;
                try { 
                    dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                } catch (Exception e) {
                    tracer_.Error(e, "Failed to acquire a DB manager.");
                    throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
                }

                bool lockAcquired;
                try {
                    // Named database lock requested with argument 1. When it throws or returns
                    // false, the manager is handed back and null is returned.
                    lockAcquired = dbMgr.GetLock(DB_LOCK_NAME, 1);
                } catch (Exception e) {
                    tracer_.Error(e, "Failed to get the publish lock.");
                    ReleaseDBManager_(dbMgr);
                    return null;
                }
                if (!lockAcquired) {
                    ReleaseDBManager_(dbMgr);
                    return null;
                }

                // start a transaction tied to the dbMgrs
                try {
                    // The transaction is opened on the same manager that holds the database lock,
                    // so all work done through the returned context happens while the lock is
                    // held.
                    dbMgr.StartTransaction(System.Data.IsolationLevel.Serializable);
                    // Set only once both the lock and the transaction exist.
                    isPublishLockAcquired_ = true;
                } catch (Exception e) {
                    tracer_.Error(e, "Failed to get start the transaction.");
                    // Undoes the earlier steps in reverse order: the database lock first, then the
                    // manager.
                    ReleaseDbLock_(dbMgr,DB_LOCK_NAME);
                    ReleaseDBManager_(dbMgr);
                    return null;
                }
            
                // The caller must hand this object back to ReleasePublishLock, which ends the
                // transaction and frees the lock.
                return dbMgr;
            }
        }

        public void ReleasePublishLock(object context, bool commit)
        {
            // The context is resolved outside lock_, before the flag is checked.
            DBManager dbMgr = ValidateTransactionState_(context);

            lock (lock_) {
                // Returns quietly when no lock is recorded or the context gives no manager,
                // leaving nothing to release.
                if (!isPublishLockAcquired_ || dbMgr == null) {
                    return;
                }
                try {
                    if (commit) {
                        dbMgr.Commit();
                    } else {
                        dbMgr.Rollback();   
                    }
                } catch (Exception e) {
                    tracer_.Error(e, "Failed to stop the transaction.");
                    throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
                } finally {
                    // Runs even when commit or rollback throws: database lock, then manager, then
                    // flag, so the next AcquirePublishLock can succeed.
                    ReleaseDbLock_(dbMgr, DB_LOCK_NAME);
                    ReleaseDBManager_(dbMgr);
                    isPublishLockAcquired_ = false;
                }
            }
        }
        

        public Utils.Config.IConfiguration GetPublishConfig(object context, object policyId)
        {
            // The context is cast with as, so a context that is not a DBManager reaches
            // GetPublishConfig_ as null.
            return GetPublishConfig_(context as DBManager, policyId);
        }

        public Utils.Config.IConfiguration GetPublishConfig(object policyId)
        {
            DBManager dbMgr = null;
            Utils.Config.IConfiguration config = null;
            try {
                // No transaction is opened. The config is read on a fresh manager that is released
                // before returning.
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                config = GetPublishConfig_(dbMgr, policyId);
            } finally {    
                ReleaseDBManager_(dbMgr);
            }
            return config;
        }

        public void SetPublishConfig(object context, object requestedPolicyId, Utils.Config.IConfiguration config)
        {
            // A context that is not a DBManager leaves dbMgr null and fails the ArgumentException
            // check below.
            DBManager dbMgr = context as DBManager;
            try {
                // The argument checks sit inside the try, so they reach the caller wrapped as
                // DataSourceError.
                if (requestedPolicyId == null) {
                    throw new ArgumentNullException("policyId");
                }
                if (config == null) {
                    throw new ArgumentNullException("config");
                }
                if (dbMgr == null) {
                    throw new ArgumentException("context");
                }
                ulong policyId = ValidateId_(requestedPolicyId);


                // The configuration is stored as the XML text of its document element, produced by
                // ConfigurationUtils.ToXml.
                string configString = XmlUtils.ToString(ConfigurationUtils.ToXml(config).DocumentElement, true);

                IList columnAssignment = new ArrayList(1);
                columnAssignment.Add(GetColumnAssignment_(PoliciesTablesColumns.PublishConfig, configString));

                // Updates only the PublishConfig column of the row with this id, with no archived
                // filter.
                IUpdateFromValues upd = dbMgr.QueryBuilder.UpdateFromValues(POLICIES_TABLE, columnAssignment,
                    GetIdPredicate_(dbMgr.QueryBuilder, policyId));

                // Runs inside whatever transaction the context already has open. Nothing is
                // committed or released here.
                dbMgr.Update(upd);
            } catch (Exception e) {
                tracer_.Error(e, "SetPublishConfig failed");
                throw SOperationAbortedException.FromException(e, Errors.DataSourceError);
            }
        }

        #endregion IPolicyDataSource

        #endregion Public interface
        
    
    }
}
