/*
 * Stores and reads published policies and policy definitions in a database, building SELECT,
 * INSERT, UPDATE and DELETE statements with a DBManager's IQueryBuilder. Most public operations
 * come in two forms. One receives the caller's DBManager as an opaque transaction context and
 * works inside that caller's transaction. The other acquires a connected DBManager from
 * dbMgrFactory_, often opens a Serializable transaction, commits or rolls back, and releases the
 * manager in a finally block. Both forms call the same underscore-suffixed helpers, so they return
 * the same data. An SOperationAbortedException usually passes through untouched so its specific
 * error code survives, while other failures are wrapped with Errors.General or traced and
 * rethrown.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Services;
using Caltavex.Utils.Trace;

#endregion

namespace Caltavex
{
    public partial class DBPolicyDataSource :
        IPolicyDataSource,
        IDefinitionDataSource,
        IApplicationInfoDataSource,
        IDisposable,
        IDefinitionToRevisionDS
    {
        #region Implementation of IPolicyDataSource

        /// <summary>Adds a published policy.</summary>
        /// <remarks>
        /// The function asssumes that the given policy is valid and all
        /// checkouts and publish locks are up to date.
        /// In case a published policy of this id and revision already exists,
        /// it is overwritten with the given data.
        /// </remarks>
        /// <param name="context">The publish transaction context object.</param>
        /// <param name="policy">The policy to be added.</param>
        /// <exception cref="ArgumentException">Thrown when the given context
        /// object type wasn't expected.</exception>
        /// <exception cref="ArgumentNullException">Thrown when one of
        /// the parameters is null.</exception>
        /// <returns>A copy of the given policy, whose metadata does not
        /// contain the bodies, (this object's bodies are copied from
        /// the given policy).</returns>
        public DlpPolicy AddPublishedPolicy(object context, DlpPolicy policy)
        {
            // The context must be the DBManager that owns the caller's publish transaction. The
            // as-cast yields null for any other type, which is reported below as
            // ArgumentException, but only after the null-policy check.
            DBManager dbMgr = context as DBManager;
            if (policy == null)
            {
                throw new ArgumentNullException("policy");
            }
            if (dbMgr == null)
            {
                throw new ArgumentException("context");
            }
            // A published row may only be written while this instance holds the publish lock, as
            // recorded in isPublishLockAcquired_. Without the lock the call aborts with
            // InvalidOperation before any query is built.
            if (!isPublishLockAcquired_)
            {
                throw new SOperationAbortedException(Errors.InvalidOperation);
            }
            try
            {
                // ValidateId_ turns the policy's object id into the ulong used by the id/revision
                // predicates below. A rejected id throws here. If it is not already an
                // SOperationAbortedException, the outer catch wraps it as General.
                ulong id = ValidateId_(policy.Id);
                // Clearing BodiesString before ToString(true) keeps the bodies out of the metadata
                // text written below. The bodies go into their own Body column, taken from the
                // original policy object, which is left untouched.
                DlpPolicy returned = DlpPolicy.CreatePublishedPolicy(policy, policy.Revision);           
                returned.LastSaved = GetUniversalTime_();
                returned.BodiesString = string.Empty;

                // The same builder produces the existence check and the write, so both use the
                // same id and revision predicate.
                IQueryBuilder qb = dbMgr.QueryBuilder;

                //
                // query the DB for an existing policy of this id and revision
                // if not found - insert it
                // otherwise, update it
                ISelect selectExistingPolicy = qb.Select(
                    idRevMetadataBuiltinAndBodyColumns_,
                    fromPublishedPolicies_,
                    GetIdAndRevisionPredicate_(qb, id, policy.Revision),
                    null, null);

                DataTable dtPolicy = dbMgr.Select(selectExistingPolicy);
                // An empty result means no row has this id and revision, so one INSERT is issued.
                // Otherwise the existing row is overwritten in place, so a second row for the same
                // pair is never added. Both paths write five values in the column order of
                // idRevMetadataBuiltinAndBodyColumns_: id, revision, metadata, built-in flag,
                // body.
                if (dtPolicy.Rows.Count == 0)
                {
                    // No such policy - add it
                    IInsert insertPublishedPolicy = qb.InsertFromValues(PUBLISHED_POLICIES_TABLE,
                                                                        idRevMetadataBuiltinAndBodyColumns_,
                                                                        new IValue[]{ qb.Value(returned.Id), 
                                                                                      qb.Value(returned.Revision),                                                                                     
                                                                                      qb.Value(returned.ToString(true)),
                                                                                      qb.Value(returned.BuiltIn),
                                                                                      qb.Value(policy.BodiesString) });
                    dbMgr.Insert(insertPublishedPolicy);
                }
                else
                {
                    // policy of this id and revision found - update it
                    IList columns = new ArrayList(9);
                    // Id and revision are reassigned the same values the WHERE predicate matches,
                    // so in effect only metadata, the built-in flag and the body change.
                    columns.Add(GetColumnAssignment_(PoliciesTablesColumns.Id,
                        returned.Id));
                    columns.Add(GetColumnAssignment_(PoliciesTablesColumns.Revision,
                        returned.Revision));
                    columns.Add(GetColumnAssignment_(PoliciesTablesColumns.Metadata,
                        returned.ToString(true)));
                    columns.Add(GetColumnAssignment_(PoliciesTablesColumns.BuiltIn,
                        returned.BuiltIn));
                    columns.Add(GetColumnAssignment_(PoliciesTablesColumns.Body,
                                                     policy.BodiesString));

                    IUpdateFromValues update = qb.UpdateFromValues(PUBLISHED_POLICIES_TABLE,
                                                                   columns,
                                                                   GetIdAndRevisionPredicate_(qb,
                                                                                              id,
                                                                                              policy.Revision));
                    // The update runs on the caller's DBManager. Commit or rollback of the publish
                    // transaction is left to whoever owns that context.
                    dbMgr.Update(update);
                }

                // The bodies are restored only on the returned copy, after the write. Callers get
                // a complete policy while the stored metadata stays without bodies.
                returned.BodiesString = policy.BodiesString;
                return returned;
            }
            catch (SOperationAbortedException)
            {
                // Lock, validation and database aborts keep their own error codes. Anything else
                // is traced and wrapped as General below.
                throw;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "AddPublishedPolicy failed");
                throw SOperationAbortedException.FromException(e, Errors.General);
            }
        }

        /// <summary>Gets the named policy.</summary>
        /// <param name="context">The transaction context.</param>
        /// <param name="id">The policy id.</param>
        /// <param name="revision">The policy revision.</param>
        /// <exception cref="SOperationAbortedException">Thrown when the policy
        /// is not found, or another general error occured.</exception>
        public DlpPolicy GetPublishedPolicy(object context, object id, uint revision)
        {
            // The context is validated outside the try, so a wrong context type reaches the caller
            // as a plain ArgumentException without tracing.
            DBManager dbMgr = context as DBManager;
            if (dbMgr == null)
            {
                throw new ArgumentException("context");
            }
            try
            {
                // The converted id is discarded. The call serves only to reject an unusable id
                // before any query runs, and the predicate below uses the original object id.
                ValidateId_(id);

                IQueryBuilder qb = dbMgr.QueryBuilder;

                ISelect selectPolicy = qb.Select(idRevMetadataBuiltinAndBodyColumns_,
                                                 fromPublishedPolicies_,
                                                 GetIdAndRevisionPredicate_(qb, id, revision),
                                                 null, null);

                DataTable policyTable = dbMgr.Select(selectPolicy);
                // A missing row is logged as a warning and raised as PolicyNotFound with the id
                // and revision. The outer catch rethrows it unchanged.
                if (policyTable.Rows.Count == 0)
                {
                    tracer_.Warning("GetPublishedPolicy failed to find policy {0}, revision {1}",
                                    id, revision);
                    throw new SOperationAbortedException(Errors.PolicyNotFound, id, revision);
                }
                // Only the first row is read. AddPublishedPolicy updates rather than duplicates a
                // row with the same id and revision.
                DataRow policyRow = policyTable.Rows[0];
                DlpPolicy policy;
                // A row that cannot be turned into a policy does not fail the call. The error is
                // traced and a policy not built from text, carrying the requested id and revision,
                // is returned instead, so callers must cope with such a policy.
                try
                {
                    object policyId = policyRow[PoliciesTablesColumns.Id.ToString()];
                    // The policy is rebuilt from the stored metadata and body text, the row's own
                    // id value, its built-in flag, and the associations fetched for that id
                    // through the same DBManager.
                    policy = InstantiateDlpPolicy_(Convert.ToString(policyRow[PoliciesTablesColumns.Metadata.ToString()]),
                                                    Convert.ToString(policyRow[PoliciesTablesColumns.Body.ToString()]),
                                                    policyId,
                                                    Convert.ToBoolean(policyRow[PoliciesTablesColumns.BuiltIn.ToString()]),
                                                    GetAssociationsForPolicy_(dbMgr, policyId),
                                                    dbMgr);
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "GetPublishedPolicy failed to create the policy {0}, revision {1}",
                                id, revision);
                    // Create a policy which was not created from text
                    policy = DlpPolicy.CreatePolicy(false, id, revision, false);
                }

                return policy;
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "GetPublishedPolicy failed");
                throw SOperationAbortedException.FromException(e, Errors.General);
            }
        }

        #endregion

        #region IDefinitionToRevisionDS Members

        /// <summary>
        /// Maps definition IDs to the highest revision of that definition.
        /// Only definitions which have not been deleted are included in the Dictionary returned.
        /// </summary>
        /// <remarks>
        /// If there are no definitions a valid Dictionary is returned with no items in it.
        /// </remarks>
        /// <exception cref="SOperationAbortedException">Thrown if an error has occurred in the database, or unable to connect.</exception> 
        public IDictionary<ulong, uint> MapDefinitionsToRevisions()
        {
            // Uses its own connection with no explicit transaction. The finally block hands it
            // back to ReleaseDBManager_ whether the query succeeds or fails.
            DBManager dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
            try
            {
                ISelect selectNonArchivedDefs = GetSelectNonArchivedDefinitions_(dbMgr);

                // The whole set of non-archived definitions is loaded into one DataTable before
                // conversion.
                DataTable dataTable = dbMgr.Select(selectNonArchivedDefs);

                // The helper turns the rows into the id-to-highest-revision map.
                return ConvertNonArchivedDefinitionsToDictionary_(dataTable);
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Non-abort errors are wrapped as General with the method name as the message.
                // Nothing is traced here.
                throw SOperationAbortedException.FromException(e, Errors.General,
                                                    "MapDefinitionsToRevisions failed");
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        #endregion

        /// <summary>
        /// Context form: runs GetAllDefItems_ on the DBManager returned by
        /// ValidateTransactionState_, inside the caller's transaction, so nothing is committed or
        /// released here. ValidateTransactionState_ is called outside the try, so a bad context is
        /// not traced.
        /// </summary>
        public IList<DefItem> GetAllDefItems(object transactionContext, object definitionId,
                                                           ulong chunkSize,
                                                           uint chunkNumber,
                                                           uint? requiredRevision,
                                                           bool checkout,
                                                           bool force,
                                                           bool storeChildren,
                                                           bool? builtIn,
                                                           out bool moreItems,
                                                           out uint usedRevision)
        {
            DBManager dbMgr = ValidateTransactionState_(transactionContext);
            try
            {
                IList<object> corruptedItems;
                IList<DefItem> defs = GetAllDefItems_(dbMgr, definitionId, chunkSize, chunkNumber, requiredRevision, 
                    storeChildren, builtIn, out moreItems, out usedRevision, out corruptedItems);
                // Any corrupted item fails the whole chunk with General and the count in the
                // message. That abort, like every other exception, is traced and rethrown
                // unchanged, and rollback is left to the owner of the transaction.
                if (corruptedItems.Count > 0)
                    throw new SOperationAbortedException(Errors.General, "{0} Corrupted items detected", 
                        corruptedItems.Count);
                return defs;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Unable to run GetAllDefItems for the spcified definition {0}",
                              definitionId);
                throw;
            }
        }


        /// <summary>
        /// Retrieves Definition.<paramref name="chunkSize"/> items starting from <paramref name="chunkNumber"/>*<paramref name="chunkSize"/>
        /// of the definition with id <paramref name="definitionId"/>.
        /// </summary>
        /// <exception cref="SOperationAbortedException">thrown if occurs while sending data, other exceptions were logged</exception>
        /// <param name="chunkSize">how many items to retrieve, use MaxValue to retrieve all</param>
        /// <param name="chunkNumber">which chunk to retrieve, first number is 0, hint: MaxValue will get you the last chunk</param>
        /// <param name="requiredRevision">indicates which revisison of the definition to retrieve, current by default</param>
        /// <param name="checkout">if true a checkout for the specified revision is performed</param>
        /// <param name="builtIn">if null both build-in and user items are returnd, if false only user items if true only built-in items.</param>
        /// <param name="moreItems">indicates whether more items follow (in the next chunk), it will be false only if the items retrieved are the last items</param>
        /// <param name="usedRevision">the revision that was actully retreived</param>
        public IList<DefItem> GetAllDefItems(object definitionId, ulong chunkSize, uint chunkNumber,
                                                           uint? requiredRevision, 
                                                           bool checkout, bool force, bool storeChildren, 
                                                           bool? builtIn,
                                                           out bool moreItems, out uint usedRevision)
        {
            // Delegates to the self-managed overload that reports corrupted items, then turns any
            // non-empty corrupted list into a General abort. A caller that wants the readable
            // items despite corruption must call that overload directly.
            IList<object> corruptedItems;
            IList<DefItem> defs = GetAllDefItems(definitionId, chunkSize, chunkNumber, requiredRevision,
                checkout, force, storeChildren, builtIn, out moreItems, out usedRevision, out corruptedItems);
            if (corruptedItems.Count > 0)
                throw new SOperationAbortedException(Errors.General, "{0} Corrupted items detected", corruptedItems.Count);
            return defs;
        }


        /// <summary>
        /// Self-managed form. A null definitionId aborts with ObjectInvalid before any connection
        /// is taken. Corrupted items are handed back through corruptedItems instead of being
        /// thrown, so the caller decides what to do with a partly damaged chunk.
        /// </summary>
        public IList<DefItem> GetAllDefItems(object definitionId, ulong chunkSize, uint chunkNumber, 
                                                           uint? requiredRevision, 
                                                           bool checkout, bool force, bool storeChildren, bool? builtIn,
                                                           out bool moreItems, out uint usedRevision, out IList<object> corruptedItems)
        {
            if (definitionId == null)
                throw new SOperationAbortedException(Errors.ObjectInvalid, "Definition id is null", new object[0]);

            // Starts as null because the finally block passes it to ReleaseDBManager_ even when
            // AcquireConnectedDBManager throws, so the value may still be null there.
            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                // Serializable isolation makes the chunk, moreItems and usedRevision come from one
                // consistent view of the definition, even if others write to it meanwhile.
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    IList<DefItem> defs = GetAllDefItems_(dbMgr, definitionId, chunkSize, chunkNumber, requiredRevision,
                        storeChildren, builtIn, out moreItems, out usedRevision, out corruptedItems);

                    dbMgr.Commit();
                    return defs;
                }
                catch
                {
                    // This inner handler only rolls back. The exception then reaches the outer
                    // handlers, which pass aborts through and wrap everything else as General.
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
                throw SOperationAbortedException.FromException(e, Errors.General, "GetAllDefItems failed");
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Returns true when the name lookup yields at least one match. It runs on its own
        /// connection without a transaction, so the answer holds only for the moment of the query.
        /// </summary>
        public bool IsItemNameUsed(object definitionId, string name, bool includeRemovedItems)
        {
            if (definitionId == null)
                throw new SOperationAbortedException(Errors.ObjectInvalid, "Definition has null id", new object[0]);

            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                // Uses the helper overload that takes no compare mode, unlike the context form
                // below.
                return CheckNameExistsInDef_(definitionId, name, dbMgr).Count > 0;                
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.General, "IsItemNameUsed failed");
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Context form of the name lookup. It passes the caller's compare mode to the helper
        /// inside the caller's transaction and returns the helper's list of matches. Errors are
        /// traced and rethrown unchanged.
        /// </summary>
        public IList<object> CheckNameExistsInDef(object transactionContext, object definitionId,
                                                                string name, CompareModes compareMod)
        {
            DBManager dbMgr = ValidateTransactionState_(transactionContext);
            try
            {
                return CheckNameExistsInDef_(definitionId, compareMod, name, dbMgr);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Unable to run GetDefItems for the spcified definition {0}",
                              definitionId);
                throw;
            }
        }

        public IList<object> CheckValueExistsInDef(object definitionId, uint revision, string value, CompareModes compareMod)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The single tree is wrapped in a one-element array, and the result is element 0 of the
        /// list CommitItemTrees returns for it.
        /// </summary>
        public DefItem CommitItemTree(DefItem tree, bool force, bool release)
        {
            return CommitItemTrees(new DefItem[] { tree }, force, release)[0];
        }

        /// <summary>
        /// ArgumentGuard checks run outside the try, so null arguments reach the caller unwrapped
        /// and no connection is taken.
        /// </summary>
        public IList<DefItem> GetDefItems(object definitionId, IList<object> itemIds,
                                                        uint? revision,
                                                        bool checkout, bool force, bool storeChildren)
        {
            ArgumentGuard.NotNull(definitionId, "definitionId");
            ArgumentGuard.NotNull(itemIds, "itemIds");

            // An empty id list returns a new empty list at once, with no database access.
            if (itemIds.Count == 0)
                return new List<DefItem>();

            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    // Items are read inside a Serializable transaction, so all requested ids are
                    // fetched against one consistent state.
                    IList<DefItem> defItems = GetDefItems_(dbMgr, definitionId, itemIds, revision, storeChildren);

                    dbMgr.Commit();
                    return defItems;
                }
                catch (Exception)
                {
                    dbMgr.Rollback();
                    throw;
                }
            }
            catch (Exception e)
            {
                // There is no pass-through catch here, so every failure,
                // SOperationAbortedException included, is rewrapped as General.
                throw SOperationAbortedException.FromException(e, Errors.General, "GetDefItems failed");
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Context form: calls GetDefItems_ in the caller's transaction. It has no empty-list
        /// shortcut, so an empty itemIds list reaches the helper.
        /// </summary>
        public IList<DefItem> GetDefItems(object transactionContext, object definitionId,
                                                        IList<object> itemIds,
                                                        uint? revision,
                                                        bool checkout, bool force, bool storeChildren)
        {
            DBManager dbMgr = ValidateTransactionState_(transactionContext);
            try
            {
                return GetDefItems_(dbMgr, definitionId, itemIds, revision, storeChildren);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Unable to run GetDefItems for the spcified definition {0}",
                              definitionId);
                throw;
            }
        }

        /// <summary>
        /// Both ids are null-checked up front with ObjectInvalid.
        /// </summary>
        public DefItem GetDefItem(object definitionId, object itemId,
                                                uint revision)
        {
            if (definitionId == null)
                throw new SOperationAbortedException(Errors.ObjectInvalid, "Definition id is null", new object[0]);
            if (itemId == null)
                throw new SOperationAbortedException(Errors.ObjectInvalid, "itemId is null", new object[0]);

            DBManager dbMgr = null;
            try
            {
                // The definition id is converted before a connection is acquired, so a rejected id
                // costs no connection.
                ulong definitionIdL = ValidateId_(definitionId);
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    // The item is fetched for the exact revision given, inside a Serializable
                    // transaction that is committed or rolled back here.
                    DefItem defItem = FetchDefItem_(dbMgr, definitionIdL, itemId, revision, false, true);
                    dbMgr.Commit();
                    return defItem;
                }
                catch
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
                throw SOperationAbortedException.FromException(e, Errors.General, "GetDefItem failed");
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Counts a definition's items by selecting only the id column and taking the row count, so
        /// the counting happens on the returned rows rather than in the query.
        /// </summary>
        public int GetDefValuesCount(object definitionId, uint? revision)
        {
            if (definitionId == null)
                throw new SOperationAbortedException(Errors.ObjectInvalid, "Definition has null id", new object[0]);

            DBManager dbMgr = null;
            try
            {
                ulong definitionIdL = ValidateId_(definitionId);
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qb = dbMgr.QueryBuilder;

                // Only the current revision is supported. Any revision value throws a plain
                // Exception, which the outer catch converts to General, and finally still releases
                // the connection.
                if (revision.HasValue)
                    throw new Exception("Not implemented - handle the case of counting by older revision");

                // The definition-id predicate is ANDed with the not-removed predicate. Items
                // excluded by the second are not counted.
                IPredicate idAndRevisionPredicate = PredicateUtils.CombinePredicates(qb,
                                                                                     GetDefinitionIdsPred_(qb,
                                                                                                           definitionIdL,
                                                                                                           null, true),
                                                                                     GetDefItemNotRemovedPred_(qb),
                                                                                     BinOperators.AndLogical);

                ISelect selectDefItem = qb.Select(idColumn_,
                                                  fromDefItems_,
                                                  idAndRevisionPredicate,
                                                  null, null);

                DataTable resultTbl = dbMgr.Select(selectDefItem);

                // For example, if the query returns 4 id rows, the method returns 4. An empty
                // result gives 0 rather than an error.
                return resultTbl.Rows.Count;
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.General,
                                                    "GetDefValuesCount failed");
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// No transaction: the match list and the revision returned through the out parameter both
        /// come from CheckValueExistsInDef_ on a fresh connection.
        /// </summary>
        public IList<object> CheckValueExistsInDef(object definitionId, string value,
                                                                  CompareModes compareMod, out uint revision)
        {
            if (definitionId == null)
                throw new SOperationAbortedException(Errors.ObjectInvalid, "Definition has null id", new object[0]);

            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                return CheckValueExistsInDef_(definitionId, value, compareMod, dbMgr, out revision);
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.General,
                                                    "CheckValueExistsInDef failed");
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Context form. ValidateTransactionState_ runs before the null check, so a bad context is
        /// reported before a null id. Exceptions propagate untraced and unwrapped.
        /// </summary>
        public IList<object> CheckValueExistsInDef(object transactionContext,
                                                                 object definitionId,
                                                                 string value,
                                                                 CompareModes compareMod, out uint revision)
        {
            DBManager dbMgr = ValidateTransactionState_(transactionContext);
            if (definitionId == null)
                throw new SOperationAbortedException(Errors.ObjectInvalid, "Definition has null id", new object[0]);

            return CheckValueExistsInDef_(definitionId, value, compareMod, dbMgr, out revision);
        }

        #region Definitions

        /// <summary>
        /// Always filters to non-archived definitions. When ids are given, each is converted by
        /// ValidateId_ and placed in an IN list that is ANDed with that filter. For example, defIds
        /// {3, 7} gives the archived predicate AND Id IN (3, 7). Null or empty defIds returns every
        /// non-archived definition.
        /// </summary>
        public IList<PolicyDefinition> GetDefsMetadata(params object[] defIds)
        {
            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qb = dbMgr.QueryBuilder;
                IPredicate archivedPredicate = GetArchivedPredicate_(qb, false);
                if (defIds != null && defIds.Length > 0)
                {
                    ArrayList defIdsArr = new ArrayList(defIds.Length);
                    foreach (object defId in defIds)
                    {
                        // ValidateId_ runs per id while the list is built, so one rejected id
                        // aborts the whole call before any query executes.
                        defIdsArr.Add(qb.Value(ValidateId_(defId)));
                    }

                    IPredicate idsPred = qb.BinaryPred(BinOperators.InList,
                                                       qb.ColumnName(PoliciesTablesColumns.Id.ToString()),
                                                       qb.Set(defIdsArr));

                    archivedPredicate = qb.BinaryPred(BinOperators.AndLogical,
                                                      archivedPredicate, idsPred);
                }
                return GetAllDefs_(archivedPredicate, dbMgr);
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.General,
                                                    "GetDefsMetadata failed");
            } 
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Uses the same filter as the id overload but matches the Name column. Names go into the
        /// IN set as plain values, without validation.
        /// </summary>
        public IList<PolicyDefinition> GetDefsMetadata(params string[] defNames)
        {
            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qb = dbMgr.QueryBuilder;
                IPredicate archivedPredicate = GetArchivedPredicate_(qb, false);
                if (defNames != null && defNames.Length > 0)
                {
                    ArrayList defNamesArr = new ArrayList(defNames.Length);
                    foreach (string defName in defNames)
                    {
                        defNamesArr.Add(qb.Value(defName));
                    }

                    IPredicate idsPred = qb.BinaryPred(BinOperators.InList,
                                                       qb.ColumnName(PoliciesTablesColumns.Name.ToString()),
                                                       qb.Set(defNamesArr));

                    archivedPredicate = qb.BinaryPred(BinOperators.AndLogical,
                                                      archivedPredicate, idsPred);
                }
                return GetAllDefs_(archivedPredicate, dbMgr);
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.General,
                                                    "GetDefsMetadata failed");
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <exception cref="SOperationAbortedException">Thrown when the definition is not found and in 
        /// case another general error occurs in the database.</exception>
        public PolicyDefinition GetDefMetadata(DBManager dbManager, object definitionId, 
                uint? revision, bool checkOut, bool force)
        {
            if (definitionId == null)
                throw new SOperationAbortedException(Errors.ObjectInvalid, "Definition has null id",new object[0]);

            // The caller may pass a DBManager or null. The acquired flag records whether this
            // method opened the connection, so finally releases only what was acquired here and
            // never a manager the caller still owns.
            bool acquired = false;
            try
            {
                // The id is validated before any connection is acquired.
                ulong definitionIdL = ValidateId_(definitionId);
                if (dbManager == null)
                {
                    dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                    acquired = true;
                }
                // The nullable revision is handed to FetchPolicyDefinition_ unchanged.
                return FetchPolicyDefinition_(dbManager, definitionIdL, revision);
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.General,
                                                    "GetDefMetadata failed");
            }
            finally
            {
                if (acquired)
                {
                    ReleaseDBManager_(dbManager);
                }
            }
        }

        public PolicyDefinition GetDefMetadata(DBManager dbManager, string defName, uint? revision, bool checkOut, bool force)
        {
            // Same borrow-or-acquire handling of dbManager as the id overload, tracked by the
            // acquired flag.
            bool acquired = false;
            try
            {
                if (dbManager == null)
                {
                    dbManager = dbMgrFactory_.AcquireConnectedDBManager();
                    acquired = true;
                }
                IQueryBuilder qb = dbManager.QueryBuilder;
                // revision.Value throws InvalidOperationException when revision is null. That is
                // not an SOperationAbortedException, so it ends up wrapped as General.
                IPredicate idRevisionPredicate = GetNameAndRevisionPredicate_(qb, defName, revision.Value);
                IList<PolicyDefinition> definitions = GetAllDefs_(idRevisionPredicate, dbManager);
                // Zero matches abort with DefinitionNotFound. One match is logged at info level.
                // More than one is logged as an error, but the call still returns the first
                // definition in the order GetAllDefs_ yields them.
                if (definitions.Count == 0)
                {
                    string message = string.Format("GetDefMetadata failed to find a definition with name {0} and revision {1}", defName, revision);
                    tracer_.Warning(message);
                    throw new SOperationAbortedException(Errors.DefinitionNotFound, message);
                }
                if (definitions.Count == 1)
                {
                    tracer_.Info("GetDefMetadata GOOD::found {0} definitions with name {1} and revision {2}", 
                        definitions.Count, defName, revision);
                }
                if (definitions.Count > 1)
                {
                    tracer_.Error("GetDefMetadata BAD found {0} definitions with name {1} and revision {2}", 
                        definitions.Count, defName, revision);
                }
                return definitions[0];
            }
            catch (SOperationAbortedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.General,
                                                    "GetDefMetadata failed");
            }
            finally
            {
                if (acquired)
                {
                    ReleaseDBManager_(dbManager);
                }
            }
        }

        /// <summary>
        /// Returns non-archived definitions that match the feature predicate, combined by logical
        /// AND, on a fresh connection with no transaction.
        /// </summary>
        public IList<PolicyDefinition> GetDefsByFeature(string securityFeature)
        {
            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                IQueryBuilder qb = dbMgr.QueryBuilder;
                IPredicate featurePredicate = PredicateUtils.CombinePredicates(qb,
                                                                               GetArchivedPredicate_(qb, false),
                                                                               GetFeaturePredicate_(qb,
                                                                                                    securityFeature),
                                                                               BinOperators.AndLogical);
                return GetAllDefs_(featurePredicate, dbMgr);
            }
            catch(SOperationAbortedException)
            {
                throw;
            }
            catch(Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.General,
                                                    "GetDefsByFeature failed");
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Context form: creates the definition inside the caller's transaction. It passes
        /// ulong.MaxValue and false to CreateDef_, the same arguments as the self-managed overload.
        /// Errors are traced with the template's name and rethrown unchanged.
        /// </summary>
        public PolicyDefinition CreateDef(object transactionContext, PolicyDefinition templateDef, bool checkOut)
        {
            DBManager dbMgr = ValidateTransactionState_(transactionContext);
            try
            {
                return CreateDef_(dbMgr, templateDef, checkOut, ulong.MaxValue, false);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Unable to create the spcified definition {0}", templateDef.Name);
                throw;
            }
        }

        public PolicyDefinition CreateDef(PolicyDefinition templateDef, bool checkOut)
        {
            DBManager dbMgr = null;
            try
            {
                // The null check sits inside the try, so the ArgumentNullException is traced and
                // wrapped as General by the outer catch rather than reaching the caller as it is.
                if (templateDef == null)
                    throw new ArgumentNullException("templateDef");
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    // The definition returned by CreateDef_ replaces templateDef. It is returned
                    // only once the commit succeeds, and on failure the whole creation is rolled
                    // back.
                    templateDef = CreateDef_(dbMgr, templateDef, checkOut, ulong.MaxValue, false);
                    dbMgr.Commit();
                    return templateDef;
                }
                catch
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
                tracer_.Error(e, "CreateDef failed");
                throw SOperationAbortedException.FromException(e, Errors.General);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Every failure, including an SOperationAbortedException from the helper, is traced and
        /// rewrapped as General.
        /// </summary>
        public bool IsDefNameUsed(string defName)
        {
            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                return IsDefNameUsed_(defName, dbMgr);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "IsDefNameUsed failed");
                throw SOperationAbortedException.FromException(e, Errors.General);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Context form: checks the name inside the caller's transaction. Errors are traced and
        /// rethrown unchanged.
        /// </summary>
        public bool IsDefNameUsed(object transactionContext, string defName)
        {
            DBManager dbMgr = ValidateTransactionState_(transactionContext);
            try
            {
                return IsDefNameUsed_(defName, dbMgr);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "IsDefNameUsed failed");
                throw;
            }
        }

        /// <exception cref="ArgumentNullException">Thrown when the def parameter is null.</exception>
        public void DeleteDef(PolicyDefinition def)
        {
            if (def == null)
                throw new ArgumentNullException("def");

            // Built-in definitions are refused before any validation or database work.
            if (def.BuiltIn)
                throw new SOperationAbortedException(Errors.GeneralCantEditBuiltIn, "Cannot delete a built-in defintion");

            DBManager dbMgr = null;
            try
            {
                // The id is validated first, so a rejected id fails before a connection is taken.
                ValidateId_(def.Id);
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    ArrayList listOfDefToUpdate = new ArrayList();
                    ArrayList listOfDefToAdd = new ArrayList();
                    Dictionary<ulong, IDeleteWhere> listOfDefToDelete = new Dictionary<ulong, IDeleteWhere>();
                    Dictionary<ulong, uint> def_id_to_rev = new Dictionary<ulong, uint>();
                    // This flag is set on the caller's object before DeleteDef_ runs. The change
                    // stays on def even if the deletion is rolled back.
                    def.AllowOnlyDirectDeletion = false;

                    // DeleteDef_ fills the collections passed to it with pending updates, inserts
                    // and deletes. The delete map is keyed by a ulong, so each key holds at most
                    // one delete statement. Only after DeleteDef_ returns are the collected
                    // statements issued below.
                    bool deleted_successfully = DeleteDef_(def, listOfDefToUpdate,
                        listOfDefToAdd, listOfDefToDelete, true, def_id_to_rev, dbMgr);

                    // A false result rolls back and returns without an exception, so the caller
                    // cannot tell this case from success.
                    if (!deleted_successfully)
                    {
                        dbMgr.Rollback();
                        return;
                    }

                    // The bulk statements run in the order update, insert, delete, within the same
                    // Serializable transaction. Each one is issued only when its collection is
                    // non-empty.
                    if (listOfDefToUpdate.Count > 0)
                        dbMgr.Update(dbMgr.QueryBuilder.BulkUpdate(listOfDefToUpdate));

                    if (listOfDefToAdd.Count > 0)
                        dbMgr.Insert(dbMgr.QueryBuilder.BulkInsert(listOfDefToAdd));

                    if (listOfDefToDelete.Keys.Count > 0)
                    {
                        // The dictionary values are copied into an array because BulkDelete takes
                        // an array of IDeleteWhere.
                        IDeleteWhere[] allDefByRevForDef = new IDeleteWhere[listOfDefToDelete.Keys.Count];
                        listOfDefToDelete.Values.CopyTo(allDefByRevForDef, 0);                    
                        dbMgr.Delete(dbMgr.QueryBuilder.BulkDelete(allDefByRevForDef));                    
                    }

                    // The commit makes all three bulk statements take effect together. Any failure
                    // before it rolls all of them back.
                    dbMgr.Commit();
                }
                catch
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
                tracer_.Error(e, "DeleteDef failed");
                throw SOperationAbortedException.FromException(e, Errors.General);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="def"/> parameter is null</exception>
        public bool IsCheckedOut(PolicyDefinition def)
        {
            // No connection is acquired here. The check goes to IsCheckedOut_ with the definition
            // id and the definitions table source.
            if (def == null)
                throw new ArgumentNullException("def");
            return IsCheckedOut_(def.Id, fromDefinitions_);
        }

        /// <summary>
        /// Clears the checkout with a single UPDATE, outside any explicit transaction.
        /// </summary>
        public void ReleaseDef(PolicyDefinition def)
        {
            DBManager dbMgr = null;
            try
            {
                if (def == null)
                    throw new ArgumentNullException("def");
                ValidateId_(def.Id);
                // The statement is built before a connection is acquired, so a null def or a
                // rejected id fails without one. Every error, SOperationAbortedException included,
                // is wrapped as General.
                IUpdateFromValues updateStmt = GetCheckoutUpdateStmt_(def.Id, false, POLICY_DEFS_TABLE_NAME);
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.Update(updateStmt);
            }
            catch(Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.General);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        public PolicyDefinition CommitDef(PolicyDefinition def, 
            bool force, bool release)
        {
            // Argument and id checks run before the try, so their exceptions reach the caller
            // unwrapped and no connection is taken.
            ArgumentGuard.NotNull(def, "def");
            ValidateId_(def.Id);

            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                // The DBManager-taking CommitDef overload does the work inside this Serializable
                // transaction. There is no outer catch, so after rollback the original exception
                // propagates unwrapped.
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    // def is replaced with the definition the overload returns. It is handed back
                    // only if the commit succeeds.
                    def = CommitDef(dbMgr, def, force, release);
                    dbMgr.Commit();
                    return def;
                }
                catch (Exception)
                {
                    dbMgr.Rollback();
                    throw;
                }
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        #endregion
    }
}
