/*
 * Stores, diffs, exports and imports policy definitions and their item trees through the database.
 * Most public methods get a connected DBManager from dbMgrFactory_ and run their helpers inside
 * one Serializable transaction. They commit on success, or roll back and rethrow on any exception,
 * and release the manager in finally. Errors that are already SOperationAbortedException pass
 * through unchanged, and all others are wrapped with an Errors code. Exports write XML files plus
 * a descriptor file into a directory, and imports read that descriptor to rebuild definitions and
 * items. Every plugin from plugInsFactory_ is given Init(this, dir, localizer) before it is
 * notified inside the same transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using System.IO;
using Caltavex.Utils;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Caltavex.Common;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Exceptions.DB;
using Caltavex.Utils.Services;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;
using Caltavex.Common.Policy;
using Caltavex.Utils.Resources;

namespace Caltavex
{
    /// <summary>
    /// This class provides access to policy data home. It exposes an interface IPolicyDataSource
    /// that provides registry for the IPolicyDataSource service in Factory.  
    /// </summary>
    public partial class DBPolicyDataSource : IPolicyDataSource, IDefinitionDataSource,
        IApplicationInfoDataSource, IDisposable, IDefinitionToRevisionDS
        
    {
        #region IDefinitionDataSource Members

        /// <summary>
        /// Runs inside the caller's transaction, which ValidateTransactionState_ resolves from
        /// transactionContext. It never commits or rolls back itself, so a failure here leaves the
        /// caller to roll back.
        /// </summary>
        public PolicyDefinition CommitDef(object transactionContext, PolicyDefinition def, bool force, bool release)
        {
            ArgumentGuard.NotNull(def, "def");
            ValidateId_(def.Id);
            DBManager dbMgr = ValidateTransactionState_(transactionContext);
            Errors error;
            try
            {
                // CommitDef_ takes release before force, the reverse of this method's parameter
                // order, and is passed false as its last argument.
                def = CommitDef_(def, release, force, dbMgr, false);
                // Once the commit succeeds, the returned definition carries no pending
                // modifications, so committing it again sends no change set.
                def.ModificationsDescriptor.Clear();
                return def;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "CommitDef failed");

                // An already-wrapped abort keeps its original error code instead of being
                // rewrapped as a DB error.
                if (e is SOperationAbortedException) //Exception from a recursive call
                    throw;

                // A duplicate-key failure is reported as DUPLICATE_NAME, for example when a
                // committed name already exists. Every other failure becomes DB_GENERAL.
                error = (e is DBExceptionDuplicateKey) ? Errors.DUPLICATE_NAME : Errors.DB_GENERAL;
                throw SOperationAbortedException.FromException(e, error);
            }
        }
        /// <summary>
        /// Commits all trees in one Serializable transaction on its own connection, so either every
        /// tree is stored or none is. Error mapping matches CommitDef.
        /// </summary>
        public IList<DefItem> CommitItemTrees(IList<DefItem> trees, bool force, bool release)
        {
            // Rejected before any connection is taken.
            if (trees == null)
            {
                throw new ArgumentNullException("trees");
            }
            // Starts as null so the finally block always has a value to pass, even when acquiring
            // the connection throws.
            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    IList<DefItem> res = CommitItemTrees_(trees, release, force, dbMgr);

                    dbMgr.Commit();
                    return res;
                }
                catch
                {
                    // The rollback happens before the rethrow, so the outer catch only logs and
                    // maps the error.
                    dbMgr.Rollback();
                    throw;
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e, "CommitItemTrees failed");
                if (e is SOperationAbortedException)
                    throw;

                Errors error = (e is DBExceptionDuplicateKey) ? Errors.DUPLICATE_NAME : Errors.DB_GENERAL;
                throw SOperationAbortedException.FromException(e, error);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Counts the definition-item rows that have this definition id and a revision of exactly
        /// startRevision + 1. For example, startRevision 4 counts only the rows written at revision
        /// 5, not later ones. It runs without a transaction and releases the manager through the
        /// factory directly.
        /// </summary>
        public long GetConsecutiveDefModificationsWeight(object defId, uint startRevision)
        {
            ArgumentGuard.NotNull(defId, "defId");
            // Uses NormalizeId_, whereas the other readers here use ValidateId_.
            UInt64 defIdNormalized = NormalizeId_(defId);
            uint revision = startRevision + 1;
            DBManager dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
            try
            {
                IQueryBuilder builder = dbMgr.QueryBuilder;
                IBinaryPred idPred = builder.BinaryPred(BinOperators.EQ, builder.ColumnName(PoliciesTablesColumns.DefId.ToString()), builder.Value(defIdNormalized));
                IBinaryPred revisionPred = builder.BinaryPred(BinOperators.EQ, builder.ColumnName(PoliciesTablesColumns.Revision.ToString()), builder.Value(revision));

                IBinaryPred pred = builder.BinaryPred(BinOperators.AND, idPred, revisionPred);

                // The select uses countColumn_ over fromDefItems_ with the AND of both equality
                // predicates, and no further clauses.
                ISelect select = builder.Select(countColumn_, fromDefItems_, pred, null, null);

                // ExecuteScalar returns an object, which is converted to long.
                return Convert.ToInt64(dbMgr.ExecuteScalar(select));
            }
            finally
            {
                dbMgrFactory_.ReleaseDBManager(dbMgr);
            }
        }

        /// <summary>
        /// Loads the definition and attaches only the changes recorded at revision startRevision +
        /// 1. Returns null when FetchPolicyDefinitionCore_ finds no definition, without querying
        /// for modifications.
        /// </summary>
        public PolicyDefinition GetConsecutiveDefModifications(object defId, uint startRevision)
        {
            ArgumentGuard.NotNull(defId, "defId");
            UInt64 defIdNormalized = ValidateId_(defId);
            uint revision = startRevision + 1;
            DBManager dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
            try
            {
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    PolicyDefinition ret = FetchPolicyDefinitionCore_(dbMgr, defIdNormalized, null);
                    if (ret == null)
                        return null;

                    // The select matches rows whose definition id and revision equal the values
                    // computed above.
                    ISelect select = CreateSelectByDefIdAndRevision_(dbMgr, defIdNormalized, revision);

                    DataTable res = dbMgr.Select(select);

                    // PopulateDefModifications_ fills a DefModifications tagged with the single
                    // target revision, and the result replaces any descriptor the fetched
                    // definition had.
                    ret.ModificationsDescriptor = PopulateDefModifications_(res, ret,
                        new DefModifications(revision), dbMgr);
                    dbMgr.Commit();
                    return ret;
                }
                catch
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
        
        /// <summary>
        /// Returns the definition with a descriptor of its item changes since fromRevision. With
        /// fromRevision 0 it returns every item that is not removed. Otherwise it returns only the
        /// rows whose revision is greater than fromRevision, each classified as added, edited or
        /// removed by its stored action.
        /// </summary>
        public PolicyDefinition GetDefModifications(object definitionId, uint fromRevision,
            uint? toRevision, bool storeChildren)
        {
            // Thrown before the try, so it reaches the caller directly with INVALID_ARG.
            if (definitionId == null)
                throw new SOperationAbortedException(Errors.INVALID_ARG, "Definition id is null");
            // Any non-null toRevision is rejected outside the try, so the NotImplementedException
            // is not wrapped.
            if (toRevision.HasValue)
                throw new NotImplementedException("GetDefModifications doesn't support fetching between revisions yet");
          

            DBManager dbMgr = null;
            try
            {
                UInt64 definitionIdNormalized = ValidateId_(definitionId);

                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    IQueryBuilder builder = dbMgr.QueryBuilder;
                    PolicyDefinition def = FetchPolicyDefinition_(dbMgr, definitionIdNormalized, null);
                    // A fromRevision above the current revision fails with REVISION_NOT_FOUND. An
                    // equal value passes and selects only rows with a higher revision. For
                    // example, with current 7 and fromRevision 7, only rows above revision 7
                    // qualify.
                    if (def.Revision < fromRevision)
                    {
                        throw new SOperationAbortedException(Errors.REVISION_NOT_FOUND,
                            "The requested revision is newer than current");
                    }
                    IPredicate defItemPred;
                    // Zero is special-cased: instead of Revision > 0, it uses the not-removed
                    // predicate to produce a full current snapshot.
                    if (fromRevision == 0)
                        defItemPred = GetDefItemNotRemovedPred_(builder);
                    else
                    
                        defItemPred = builder.BinaryPred(BinOperators.GT,
                        builder.ColumnName(PoliciesTablesColumns.Revision.ToString()),
                        builder.Value(fromRevision));

                    // The item predicate is ANDed with the definition-id predicate, so rows from
                    // other definitions are excluded.
                    IPredicate pred = PredicateUtils.CombinePredicates(builder, GetDefinitionIdsPred_(builder,
                        definitionIdNormalized, null, true), defItemPred, BinOperators.AND);

                    ISelect select = builder.Select(allDefItemsColumns_, fromDefItems_, pred, null, null);

                    DataTable res = dbMgr.Select(select);
                    // The descriptor is tagged with the definition's current revision, not with
                    // fromRevision.
                    DefModifications modifications = new DefModifications(def.Revision);

                    foreach (DataRow row in res.Rows)
                    {
                        // The Action column holds an integer that is cast straight to
                        // DefItemActions.
                        DefItemActions action = (DefItemActions)Convert.ToInt32(row[PoliciesTablesColumns.Action.ToString()]);
                        DefItem item = InitDefItem_(row[PoliciesTablesColumns.Id.ToString()],
                            Convert.ToString(row[PoliciesTablesColumns.Info.ToString()]), def,
                            Convert.ToBoolean(row[PoliciesTablesColumns.BuiltIn.ToString()]),
                            dbMgr);
                        // Items are freshly read from the database, so they start clean.
                        item.IsDirty = false;
                        string children = Convert.ToString(row[PoliciesTablesColumns.Children.ToString()]);
                        AttachItemChildren_(item, children, false, storeChildren, dbMgr); //all children are already attached - nothing gets fetched
                        if (storeChildren)
                            item.ChildrenString = children; //re-add children string that was overwritten
                        // Each row goes to exactly one bucket of the descriptor, according to its
                        // stored action.
                        switch (action)
                        {
                            case DefItemActions.ADD:
                                modifications.AddItem(item);
                                break;
                            case DefItemActions.EDIT:
                                modifications.EditItem(item);
                                break;
                            case DefItemActions.REMOVE:
                                modifications.RemoveItem(item);
                                break;
                            default:
                                // An unknown action aborts the whole read, and the inner catch
                                // rolls back.
                                throw new SOperationAbortedException(Errors.DB_GENERAL, "Invalid def item action"); //this shouldn't happen
                        }
                    }
                    def.ModificationsDescriptor = modifications;
                    dbMgr.Commit();

                    return def;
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
                throw SOperationAbortedException.FromException(e, Errors.DB_GENERAL, "GetDefModifications failed");
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }
        
        /// <summary>
        /// Exports one item and its subtree into dirPath. Child definitions are exported as whole
        /// definition files, and child items as partial definitions in one items file. The
        /// relations table and a descriptor naming the root entry are written as well. Plugins are
        /// then notified and the transaction commits.
        /// </summary>
        public void ExportDefItem(object itemId, object definitionId, string dirPath)
        {
            DBManager dbMgr = null;
            // The braced GUID ("B" format) makes file names unique, so repeated exports into the
            // same directory do not overwrite each other.
            string exportedItemsFile = "PartialDefinitions" + Guid.NewGuid().ToString("B") + ".xml";
            string relationsFileName = "RelationsTable" + Guid.NewGuid().ToString("B") + ".xml";
            List<string> exportedDefinitionsFilesNames = new List<string>();
            try
            {
                UInt64 definitionIdNormalized = ValidateId_(definitionId);

                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(IsolationLevel.Serializable);

                try
                {
                    // The item must belong to the given definition, and its children are fetched
                    // along with it.
                    DefItem item = FetchDefItem_(dbMgr, definitionIdNormalized, itemId, null, false, true);
                    DataTable relations = GetRelationsForParent_(dbMgr, item.Id, item.Definition.Id);
                    // The table name is serialized with the schema, and ImportDefItem reads the
                    // table back from this file.
                    relations.TableName = "relations";
                    // Maps each normalized definition id to the items exported as part of it. The
                    // root item is seeded under its own definition, and a definition exported
                    // whole gets an empty list.
                    Dictionary<UInt64, List<DefItem>> itemsInDefinition = new Dictionary<UInt64, List<DefItem>>();
                    List<DefItem> filterItem = new List<DefItem>();
                    filterItem.Add(item);
                    itemsInDefinition.Add(definitionIdNormalized, filterItem);

                    // Only direct children are handled here. ExportDefItem_ recurses into child
                    // items, adding to itemsInDefinition and to the list of definition file names.
                    foreach (IDefItemNode node in item.Children.Values)
                    {
                        if (node.ObjType == DefObjType.PolicyDefinition)
                        {
                            var childDefinition = node as PolicyDefinition;
                            exportedDefinitionsFilesNames.Add(ExportDefinition_(childDefinition.Id, dirPath, dbMgr));
                            itemsInDefinition.Add(Convert.ToUInt64(childDefinition.Id), new List<DefItem>());
                        }
                        else
                        {
                            ExportDefItem_(node as DefItem, relations, itemsInDefinition, dbMgr, dirPath, exportedDefinitionsFilesNames);
                        }
                    }

                    XmlDocument doc = new XmlDocument();
                    XmlElement policiesElement = doc.CreateElement(SPECIFIC_DEFITEMS_EXPORT_ROOT_TAG);
                    doc.AppendChild(policiesElement);
                    var defsString = new StringBuilder();
                    // Definitions with an empty list were already written as whole files and are
                    // skipped. For the rest, the items are queued as modifications on the first
                    // item's definition object, and that definition's export XML is appended.
                    foreach (UInt64 key in itemsInDefinition.Keys)
                    {
                        List<DefItem> defItemsList = itemsInDefinition[key];
                        if (defItemsList != null && defItemsList.Count > 0)
                        {
                            var tmpDef = defItemsList[0].Definition;
                            foreach (DefItem defItem in defItemsList)
                            {
                                tmpDef.ModificationsDescriptor.AddItem(defItem);
                            }

                            defsString.Append(XmlUtils.ToString(tmpDef.ExportDefinition().DocumentElement, true));
                        }
                    }

                    // Setting InnerXml parses the concatenated exports as child elements of the
                    // single root element.
                    policiesElement.InnerXml = defsString.ToString();

                    doc.Save(Path.Combine(dirPath, exportedItemsFile));
                    relations.WriteXml(Path.Combine(dirPath, relationsFileName), XmlWriteMode.WriteSchema);
                    // The root entry uses 0 as its third part, the same form the import side uses
                    // to build lookup keys. Import uses the first root entry to find the tree
                    // root.
                    var rootEntry = new DefinitionEntry(item.Entry.DefId, item.Entry.ItemId, 0);
                    // No policy file name or BuiltIn flag is written, because an item export
                    // carries no policy.
                    SaveExportDescriptorFile_(dirPath, null, null, exportedDefinitionsFilesNames, exportedItemsFile,
                        relationsFileName, new[] { rootEntry.ToString() });

                    // Plugins run after the files are written but before the commit. A plugin
                    // exception rolls back the transaction, but the files already in dirPath
                    // remain.
                    foreach (IExportImportPlugin plugin in plugInsFactory_.GetAllPlugIns())
                    {
                        plugin.Init(this, dirPath, null);
                        plugin.ExportedDefItem(itemId, definitionIdNormalized);
                    }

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
                tracer_.Error("ExportDefItem failed to export item {0} to path {1}", definitionId, dirPath);
                throw SOperationAbortedException.FromException(e, Errors.DB_GENERAL);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Writes a single definition file and a descriptor that lists only that file, then
        /// notifies plugins with the normalized id before committing.
        /// </summary>
        public void ExportDefinition(object definitionId, string dirPath)
        {
            DBManager dbMgr = null;

            try
            {
                UInt64 definitionIdNormalized = ValidateId_(definitionId);

                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(IsolationLevel.Serializable);

                try
                {
                    string exportedDefFileName = ExportDefinition_(definitionIdNormalized, dirPath, dbMgr);
                    SaveExportDescriptorFile_(dirPath, null, null, new[] { exportedDefFileName }, null, null, null);

                    foreach (IExportImportPlugin plugin in plugInsFactory_.GetAllPlugIns())
                    {
                        plugin.Init(this, dirPath, null);
                        plugin.ExportedDefinition(definitionIdNormalized);
                    }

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
                tracer_.Error("ExportDefinition failed to export Definition {0} to path {1}", definitionId, dirPath);
                throw SOperationAbortedException.FromException(e, Errors.DB_GENERAL);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Exports a non-archived policy: its XML, every item of all its definitions as partial
        /// definitions, the relations table, and a descriptor holding the policy file name, its
        /// BuiltIn flag and one root entry per collected root item.
        /// </summary>
        public void ExportPolicy(object policyId, string dirpath)
        {
            DBManager dbMgr = null;
            string exportedItemsFile = "PartialDefinitions" + Guid.NewGuid().ToString("B") + ".xml";
            string relationsFileName = "RelationsTable" + Guid.NewGuid().ToString("B") + ".xml";
            List<string> exportedDefinitionsFilesNames = new List<string>();
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    IQueryBuilder builder = dbMgr.QueryBuilder;
                    // Takes the first matching policy. When none matches, indexing the empty
                    // result throws, and the error surfaces as DB_GENERAL.
                    DlpPolicy policy = GetAllPolicies_(true, fromPolicies_, GetIdNonArchivedPredicate_(builder, policyId),  dbMgr)[0];
                    
                    // Relations are selected by policy id alone, unlike the item export, which
                    // also passes the definition id.
                    DataTable relations = GetRelationsForParent_(dbMgr, policy.Id);
                    relations.TableName = "relations";
                    
                    Dictionary<UInt64, List<DefItem>> itemsInDefinition = new Dictionary<UInt64, List<DefItem>>();

                    List<DefItem> rootNodes = new List<DefItem>();
                    foreach (BasePolicyBody policyBody in policy)
                    {
                        // fetch all definitions
                        foreach (PolicyDefinition policyDefinition in policyBody)
                        {
                            bool isIdle;
                            // Root items of each definition are collected, and each definition is
                            // registered with an empty list that ExportDefItem_ fills.
                            rootNodes.AddRange(FetchAllLastItems_(dbMgr, policyDefinition, 0, 10000, false, null, out isIdle));
                            itemsInDefinition.Add(Convert.ToUInt64(policyDefinition.Id), new List<DefItem>());
                        }
                    }
                    // The root entry strings follow the same order as rootNodes, and they are
                    // written to the descriptor in that order.
                    List<string> rootEntriesString = new List<string>();

                    // used to determine export order
                    foreach (DefItem node in rootNodes)
                    {
                        //each item is from a different definition
                        var nodeEntry = new DefinitionEntry(node.Entry.DefId, node.Entry.ItemId, 0);
                        rootEntriesString.Add(nodeEntry.ToString());
                        // fetch items in all definitions
                        ExportDefItem_(node, relations, itemsInDefinition, dbMgr, dirpath, exportedDefinitionsFilesNames);
                    }

                    // save all definitions and items in an xml 
                    XmlDocument itemsExport = new XmlDocument();
                    XmlElement policiesElement = itemsExport.CreateElement(SPECIFIC_DEFITEMS_EXPORT_ROOT_TAG);
                    itemsExport.AppendChild(policiesElement);
                    // Same packing as in ExportDefItem: each definition with at least one item is
                    // exported once, carrying its items as modifications.
                    var defsString = new StringBuilder();
                    foreach (UInt64 key in itemsInDefinition.Keys)
                    {
                        List<DefItem> defItemsList = itemsInDefinition[key];
                        if (defItemsList != null && defItemsList.Count > 0)
                        {
                            var tmpDef = defItemsList[0].Definition;
                            foreach (DefItem defItem in defItemsList)
                            {
                                tmpDef.ModificationsDescriptor.AddItem(defItem);
                            }
                            defsString.Append(XmlUtils.ToString(tmpDef.ExportDefinition().DocumentElement, true));
                        }
                    }
                    policiesElement.InnerXml = defsString.ToString();

                    //save policy xml                    
                    string exportedPolicyFileName = policy.Name + Guid.NewGuid().ToString("B") + ".xml";
                    policy.ToXml(false).Save(Path.Combine(dirpath, exportedPolicyFileName));
                    // save all definitions and items in an xml 
                    itemsExport.Save(Path.Combine(dirpath, exportedItemsFile));
                    // save relations to file 
                    relations.WriteXml(Path.Combine(dirpath, relationsFileName), XmlWriteMode.WriteSchema);
                    // save the export descriptor
                    SaveExportDescriptorFile_(dirpath, exportedPolicyFileName, policy.BuiltIn,
                        exportedDefinitionsFilesNames, exportedItemsFile, relationsFileName, rootEntriesString);

                    foreach (IExportImportPlugin plugin in plugInsFactory_.GetAllPlugIns())
                    {
                        plugin.Init(this, dirpath, null);
                        // The plugin receives dbMgr, so its work joins this transaction and is
                        // rolled back with it.
                        plugin.ExportedPolicy(policyId, dbMgr);
                    }
                    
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
                tracer_.Error("ExportPolicy failed to export policy {0} to path {1}", policyId, dirpath);
                throw SOperationAbortedException.FromException(e, Errors.DB_GENERAL);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        /// <summary>
        /// Builds a new result list by checking policy names, then definition names, then item
        /// names, and finally lets every plugin add its own findings. All checks see one consistent
        /// snapshot in a Serializable transaction, which is committed even though it only reads.
        /// </summary>
        public CollisionsCheckList CheckCollisions(CollisionsCheckList check)
        {
            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    var res = new CollisionsCheckList();

                    CheckCollisionsInPolicyNames_(check, dbMgr, res);
                    CheckCollisionsInDefNames_(check, dbMgr, res);
                    CheckCollisionsInDefItemNames_(check, dbMgr, res);

                    foreach (IExportImportPlugin plugin in plugInsFactory_.GetAllPlugIns())
                        plugin.RunCollisionsCheck(check, res);

                    dbMgr.Commit();
                    return res;
                }
                catch
                {
                    dbMgr.Rollback();
                    throw;
                }
            }
            catch (SOperationAbortedException)
            {
                // The abort is logged without the exception object and rethrown unchanged.
                tracer_.Error("CheckCollisions Failed");
                throw;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "CheckCollisions Failed");
                throw SOperationAbortedException.FromException(e, Errors.DB_GENERAL);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }


        /// <summary>
        /// Same as the three-argument overload, with a null localizer.
        /// </summary>
        public void ImportDefItem(string dirPath, ImportSettingsMap importSettingsMap)
        {
            ImportDefItem(dirPath, importSettingsMap, null);
        }

        /// <summary>
        /// Rebuilds an exported item tree in memory and stores it under new ids. Definitions are
        /// imported first, and the items file is loaded into the same entry-keyed map. The
        /// relations rows then reattach each child to its parent, and ImportItemTrees_ stores the
        /// tree from its root. Plugins see the map before storage and the old-to-new id map
        /// afterwards.
        /// </summary>
        public void ImportDefItem(string dirPath, ImportSettingsMap importSettingsMap, ILocalizer localizer)
        {
            DBManager dbMgr = null;
            try
            {
                // Keys are entry strings from the exported files, so parents and children named in
                // the relations table can be resolved to the in-memory nodes.
                var importedEntryToNodeMap = new Dictionary<string, IDefItemNode>();

                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                // The descriptor is read before the transaction starts. The "as" casts yield null
                // for a missing string or list value, while the explicit cast on the definitions
                // list throws if the value has another type.
                IDictionary<string, object> exportDescriptorFile = PolicyExportImportUtils.LoadExportDescriptorFile(dirPath);

                string exportedItemsFile = exportDescriptorFile["ExportedItemsFileName"] as string;
                string relationsFileName = exportDescriptorFile["ExportedRelationsTableFileName"] as string;
                IList<string> exportedDefinitionsFilesNames = (IList<string>)exportDescriptorFile["ExportedDefinitionsFileNames"];
                IList<string> rootNodesEntries = exportDescriptorFile["RootEntries"] as IList<string>;

                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    DefinitionEntry def;
                    foreach (string defFileName in exportedDefinitionsFilesNames)
                    {
                        PolicyDefinition importedDefinition = ImportDefinition_(dirPath, defFileName, dbMgr, localizer, out def);
                        // The key is the entry taken from the file, and the value is the
                        // definition as imported, so relation rows naming the old definition
                        // resolve to the new one.
                        importedEntryToNodeMap[def.ToString()] = importedDefinition;
                    }

                    // LoadDefItemsToMemory_ adds the items from the partial-definitions file to
                    // the same map.
                    LoadDefItemsToMemory_(importedEntryToNodeMap, dirPath, exportedItemsFile, localizer);
                    ICollection<IExportImportPlugin> allPlugIns = plugInsFactory_.GetAllPlugIns();
                    foreach (IExportImportPlugin plugin in allPlugIns)
                    {
                        plugin.Init(this, dirPath, localizer);
                        plugin.ImportingDefItem(importedEntryToNodeMap, importSettingsMap, dbMgr);
                    }

                    DataTable items = new DataTable();
                    // The export wrote the schema together with the rows, so the relation columns
                    // are restored with it.
                    items.ReadXml(Path.Combine(dirPath, relationsFileName));

                    //RelationEntries of type DefItem
                    DefItem rootItem = (DefItem)importedEntryToNodeMap[rootNodesEntries[0]];
                    // Only the first root entry is used. Its original entry string is stored in
                    // PrivateInfo through EmbedEntryToPrivateField_.
                    rootItem.PrivateInfo = EmbedEntryToPrivateField_(rootItem.PrivateInfo, rootNodesEntries[0]); 

                    for (int i = 0; i < items.Rows.Count; i++)
                    {
                        // The parent key is built as container id, item id and 0, which matches
                        // the form used at export, so ToString produces the same map key.
                        var parentEntry = new DefinitionEntry(items.Rows[i][DefinitionRelationsColumns.ParentContainerId.ToString()],
                            items.Rows[i][DefinitionRelationsColumns.ParentId.ToString()],
                            0);
                        // The "as" cast yields null when the parent maps to a node that is not a
                        // DefItem, and a key that is not in the map throws KeyNotFoundException.
                        var parentDefItem = importedEntryToNodeMap[parentEntry.ToString()] as DefItem;

                        DefinitionEntry childEntry;
                        // A ChildType of 0 marks an item child, which is keyed by container and
                        // item id and also gets its old entry embedded. Any other value marks a
                        // policy or definition child, keyed by ChildId alone with a null item
                        // part.
                        if (Convert.ToInt32(items.Rows[i][DefinitionRelationsColumns.ChildType.ToString()]) == 0)//DefItem
                        {
                            childEntry = new DefinitionEntry(items.Rows[i][DefinitionRelationsColumns.ChildContainerId.ToString()],
                                items.Rows[i][DefinitionRelationsColumns.ChildId.ToString()], 0);
                            var childDefItem = (DefItem)importedEntryToNodeMap[childEntry.ToString()];
                            childDefItem.PrivateInfo = EmbedEntryToPrivateField_(childDefItem.PrivateInfo, childEntry.ToString()); 
                        }
                        else //Policy or definition
                        {
                            childEntry = new DefinitionEntry(items.Rows[i][DefinitionRelationsColumns.ChildId.ToString()],
                                null, 0);
                        }
                        string nameOfChild = Convert.ToString(items.Rows[i][DefinitionRelationsColumns.Name.ToString()]);

                        // Assigning by name replaces any child already stored under the same name,
                        // so a repeated row leaves the last node.
                        parentDefItem.Children[nameOfChild] = importedEntryToNodeMap[childEntry.ToString()];
                    }

                    IDictionary<string, string> oldItemIdToNewItemIdMap = null;
                    // Only the root is passed, so the whole tree is stored through the child links
                    // set above. The out map records each old item id against its new id for the
                    // plugins.
                    ImportItemTrees_(new DefItem[] { rootItem }, dbMgr, importSettingsMap, out oldItemIdToNewItemIdMap);
                    
                    foreach (IExportImportPlugin plugin in allPlugIns)
                    {
                        plugin.ImportedDefItem( oldItemIdToNewItemIdMap, dbMgr);
                    }

                    dbMgr.Commit();
                }
                catch (Exception e)
                {
                    tracer_.Error(e);
                    dbMgr.Rollback();
                    throw;
                }
            }
            catch (SOperationAbortedException)
            {
                tracer_.Error("ImportDefItem failed for path {0}", dirPath);
                throw;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "ImportDefItem failed for path {0}", dirPath);
                throw SOperationAbortedException.FromException(e, Errors.DB_GENERAL);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }

        public void ImportDefinition(string dirPath, ImportSettingsMap importSettingsMap)
        {
            ImportDefinition(dirPath, importSettingsMap, null);
        }

        /// <summary>
        /// Imports every definition file listed in the descriptor in one transaction. Plugins are
        /// told once before the first import and again after each definition is stored.
        /// </summary>
        public void ImportDefinition(string dirPath, ImportSettingsMap importSettingsMap, ILocalizer localizer)
        {
            DBManager dbMgr = null;
            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
                IDictionary<string, object> exportDescriptorFile = PolicyExportImportUtils.LoadExportDescriptorFile(dirPath);
                // The value is read from ExportedDefinitionsFileNames, so a descriptor written by
                // any of the three exports can be used here.
                IList<string> exportedItemsFileNames = (IList<string>)exportDescriptorFile["ExportedDefinitionsFileNames"];

                dbMgr.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    ICollection<IExportImportPlugin> allPlugIns = plugInsFactory_.GetAllPlugIns();

                    foreach (IExportImportPlugin plugin in allPlugIns)
                    {
                        plugin.Init(this, dirPath, localizer);
                        plugin.ImportingDefinition(importSettingsMap, dbMgr);
                    }
                    DefinitionEntry importedDefEntry;
                    foreach (string fileName in exportedItemsFileNames)
                    {
                        PolicyDefinition importedDefinition = ImportDefinition_(dirPath, fileName, dbMgr, localizer, out importedDefEntry);

                        foreach (IExportImportPlugin plugin in allPlugIns)
                        {
                            // Each plugin receives the entry read from the file and the entry of
                            // the definition returned by ImportDefinition_, so it can relate its
                            // own exported data to the stored definition.
                            plugin.ImportedDefinition(importedDefEntry.ToString(), importedDefinition.Entry.ToString(), dbMgr);
                        }
                    }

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
                tracer_.Error("ImportDefinition failed for path {0}", dirPath);
                throw;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "ImportDefinition failed for path {0}", dirPath);
                throw SOperationAbortedException.FromException(e, Errors.DB_GENERAL);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        }
        #endregion

    }
}
