using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Collections;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Exceptions.DB;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Services;
using System.Collections;
using Caltavex.Utils.Xml;

namespace Caltavex
{
    /// <summary>
    /// Policy data source based on database connection.
    /// One instance per thread.
    /// </summary>
    public partial class DBPolicyDataSource : IPolicyDataSource, IDefinitionDataSource, IApplicationInfoDataSource, IDisposable, IDefinitionToRevisionDS
    {
        #region Import-related operations

        /// <summary>
        /// This function is very similar to ImportPolicy - 
        /// but it is called on legacy policies (policies that were exported in previous versions of BCS/Cipher).
        /// It was made close to AddNewPolicy.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="importSettingsMap"></param>
        public void ImportLegacyPolicy(string filePath, ImportSettingsMap importSettingsMap)
        {
            string policyType, policyDescription, policyName;
            // The legacy file supplies only type, description and name. No definitions, items or
            // associations are imported on this path.
            DlpPolicyUtils.ReadLegacyPolicyFields(filePath, out policyType, out policyDescription, out policyName);

            DBManager dbMgr = null;

            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();

                // Serializable isolation keeps the name check, the delete of a clashing policy and
                // the insert of the new row as one step, so two imports of the same name cannot
                // both see the name as free.
                dbMgr.StartTransaction(IsolationLevel.Serializable);

                try
                {
                    if (IsPolicyNameUsed_(policyName, dbMgr))
                    {
                        ImportUIResults nameCollisionAction =
                            importSettingsMap.GeneralSettings.GetPolicyNameCollisionAction(policyName);
                        if (nameCollisionAction == ImportUIResults.UseExisting)
                        {
                            tracer_.Warning("A policy with the name ({0}) already exists - we skip the import according to import settings", policyName);
                            // Rolls back before the early return. The finally block still releases
                            // the DB manager.
                            dbMgr.Rollback();
                            return;
                        }

                        // no need to load policy's bodies (hence the 'false' third parameter) 
                        DlpPolicy existingPolicy = GetPolicy_(dbMgr, policyName, false, true);

                        // Unlike ImportPolicy, a legacy import never replaces a built-in policy.
                        // Legacy files carry no built-in flag, and the new row is always inserted
                        // as not built-in.
                        if (existingPolicy.BuiltIn)
                        {
                            tracer_.Warning("A policy with the name ({0}) already exists. The policy is built-in and will not be replaced by a custom policy and so we skip", policyName);
                            dbMgr.Rollback();
                            return;
                        }                        

                        DeletePolicy_(existingPolicy, dbMgr);
                    }

                    var qb = dbMgr.QueryBuilder;

                    // The ID is generated inside the same serializable transaction as the insert,
                    // so a concurrent import cannot take the same ID.
                    ulong nextId = GenerateNextPolicyID_(null, dbMgr, qb);
                    // The values must line up one for one, in order, with allPoliciesColumns_.
                    // Adding or reordering a column there needs the same change here.
                    IInsert insertStmt = qb.InsertFromValues(POLICIES_TABLE, allPoliciesColumns_, new IValue[] { qb.Value(nextId), qb.Value(0), qb.Value(policyType), qb.Value(false), qb.Value(policyDescription), qb.Value(policyName), qb.Value(false), qb.Value(false), qb.Value("$$$protector") });
                    dbMgr.Insert(insertStmt);

                    // We need to reload the policy from db. After loading it will have their new Id, IsCheckedOut field, etc set
                    GetPolicy_(nextId, false, true, dbMgr);
                                        
                    dbMgr.Commit();
                }
                catch
                {
                    dbMgr.Rollback();
                    throw;
                }
                
            }
            catch (Exception e)
            {
                tracer_.Error(e, "ImportLegacyPolicy failed for path {0}", filePath);
                // An SOperationAbortedException already carries its own error code, so it is
                // rethrown unchanged instead of being wrapped a second time.
                if (e is SOperationAbortedException)
                    throw;
                else
                {
                    // A duplicate-key failure is reported as PolicyIsAlreadyCheckedOut rather than
                    // as a general DB failure; every other non-abort error becomes
                    // DBOperationFailed.
                    Errors error = (e is DBExceptionDuplicateKey) ? Errors.PolicyIsAlreadyCheckedOut : Errors.DBOperationFailed;
                    throw SOperationAbortedException.FromException(e, error);
                }
            }
            finally
            {
                // Runs on every path, including the early returns, and tolerates a null manager if
                // acquiring it failed.
                ReleaseDBManager_(dbMgr);
            }
        }




        /// <summary>
        /// import a policy from dir. 
        /// no plugins.
        /// </summary>
        /// <param name="dirPath"></param>
        /// <param name="importSettingsMap"></param>
        public void ImportPolicy(string dirPath, ImportSettingsMap importSettingsMap)
        {
            ImportPolicy(dirPath, importSettingsMap, null, null);
        }


        public void ImportPolicy(string dirPath, ImportSettingsMap importSettingsMap, object idToUse)
        {
            ImportPolicy(dirPath, importSettingsMap, idToUse, null);
        }

           
        public void ImportPolicy(string dirPath, ImportSettingsMap importSettingsMap, object idToUse, ILocalizer localizer)
        {
            DBManager dbMgr = null;

            // Key is the original DefinitionEntry.ToString() from the export. Definitions, items
            // and relation rows must all use the same string form, or the lookups below fail.
            Dictionary<string, IDefItemNode> copiedDefItemsMap = new Dictionary<string, IDefItemNode>();

            

            IDictionary<string, object> expDesc = PolicyExportImportUtils.LoadExportDescriptorFile(dirPath);

            // The 'as' cast yields null for a missing or non-string value, and Path.Combine below
            // then throws ArgumentNullException.
            var policyFileName = expDesc["ExportedPolicyFileName"] as string;

            // Unboxing throws if the descriptor has no IsBuiltInPolicy entry or holds another
            // type. That happens before any DB work, so nothing has to be rolled back.
            var isBuiltInPolicy = (bool)expDesc["IsBuiltInPolicy"];

            string itemsFileName = null;             
            string relationsFileName = null;

            IList<string> definitionFileNames = null;

            // Items and relations file names are read only when the items key is present.
            // Otherwise both stay null.
            if (expDesc.ContainsKey("ExportedItemsFileName"))
            {
                itemsFileName = expDesc["ExportedItemsFileName"] as string;
                relationsFileName = expDesc["ExportedRelationsTableFileName"] as string;
            }

            // Stays null when the descriptor lists no definitions. The definitions loop further
            // down expects it to be set whenever the policy has at least one definition.
            if (expDesc.ContainsKey("ExportedDefinitionsFileNames"))
            {
                definitionFileNames = expDesc["ExportedDefinitionsFileNames"] as IList<string>;
            }           

            string exportedPolicyFilePath = Path.Combine(dirPath, policyFileName);

            var policyDoc = LocalizationUtils.ReadLocalizedFile(exportedPolicyFilePath, localizer);

            // Builds the policy in memory only. It gets a DB identity when CreatePolicy_ runs
            // inside the transaction.
            DlpPolicy theOriginalPolicy = DlpPolicy.CreateOfflinePolicy(policyDoc, isBuiltInPolicy);

            try
            {
                dbMgr = dbMgrFactory_.AcquireConnectedDBManager();

                dbMgr.StartTransaction(IsolationLevel.Serializable);

                try
                {
                    if (IsPolicyNameUsed_(theOriginalPolicy.Name, dbMgr))
                    {
                        ImportUIResults nameCollisionAction =
                            importSettingsMap.GeneralSettings.GetPolicyNameCollisionAction(theOriginalPolicy.Name);
                        if (nameCollisionAction == ImportUIResults.UseExisting)
                        {
                            tracer_.Warning("A policy with the name ({0}) already exists - we skip the import according to import settings", theOriginalPolicy.Name);
                            dbMgr.Rollback();
                            return;
                        }

                        // no need to load policy's bodies (hence the 'false' third parameter) 
                        DlpPolicy existingPolicy = GetPolicy_(dbMgr, theOriginalPolicy.Name, false, true);

                        // A built-in policy may replace a built-in policy of the same name. Only a
                        // custom policy replacing a built-in one is skipped.
                        if (existingPolicy.BuiltIn && !theOriginalPolicy.BuiltIn)
                        {
                            tracer_.Warning("A policy with the name ({0}) already exists. The policy is built-in and will not be replaced by a custom policy and so we skip", theOriginalPolicy.Name);
                            dbMgr.Rollback();
                            return;                            
                        }
                        
                        // this is how we keep the previous associations for the policy.                        
                        existingPolicy.CopyAssociations(theOriginalPolicy);

                        // The associations were copied onto the imported policy just above. That
                        // copy has to happen before this delete, because DeletePolicy_ also
                        // removes the policy's association rows.
                        DeletePolicy_(existingPolicy, dbMgr);
                    }

                    // The passed policy is considerd as a policy to insert as new                         
                    theOriginalPolicy = CreatePolicy_(theOriginalPolicy, false, idToUse, dbMgr);


                    // The definitions are flattened across all bodies so that relation rows can
                    // match a definition by name, whatever body it sits in.
                    var definitionsList = new  List<PolicyDefinition>();

                    foreach (BasePolicyBody body in theOriginalPolicy)
                    {
                        foreach (PolicyDefinition definition in body)
                        {
                            definitionsList.Add(definition);  
                        }
                    }


                    // Without definitions there are no items, relations or plugin work, so the
                    // policy is committed, reloaded and the transaction committed right here.
                    if (definitionsList.Count == 0) // empty definition list => no need to handle plugins.
                    {
                        IDictionary<string, string> dummyDictionary;
                        // The original-ID map is not needed on this path because no plugins are
                        // called.
                        theOriginalPolicy = CommitPolicy_(theOriginalPolicy, true, true, dbMgr, false, null, out dummyDictionary);

                        GetPolicy_((ulong)theOriginalPolicy.Id, false, true, dbMgr);
                        dbMgr.Commit();
                        return;
                        
                    }
                    
                    // now import all definitions to DB.                     
                    foreach (var definitionFileName in definitionFileNames)
                    {                        
                        // Each imported definition is stored under the entry it had in the export,
                        // so relation rows that name the old container and ID can find its copy.
                        DefinitionEntry originalEntry;
                        PolicyDefinition def = ImportDefinition_(dirPath, definitionFileName, dbMgr, localizer, out originalEntry);
                        copiedDefItemsMap[originalEntry.ToString()] = def;

                    }           

                    // now load items (if any) to memory 
                    LoadDefItemsToMemory_(copiedDefItemsMap, dirPath, itemsFileName, localizer);


                    // plugins feedback
                    var plugInsToHandle = plugInsFactory_.GetAllPlugIns();
                    // Init must run before ImportingPolicy. The plugins see the map after items
                    // are loaded but before relations wire children to parents.
                    foreach (var plugIn in plugInsToHandle)
                    {
                        plugIn.Init(this, dirPath, localizer);
                        plugIn.ImportingPolicy(copiedDefItemsMap, importSettingsMap, dbMgr);
                    }

                    // relationsFileName is null when the descriptor had no items entry, and
                    // Path.Combine then throws. That is caught below and rolls back the
                    // transaction.
                    DataTable relationsTable = new DataTable();
                    relationsTable.ReadXml(Path.Combine(dirPath, relationsFileName));

                    
                    // for every relationship:
                    for (int i = 0; i < relationsTable.Rows.Count; i++)
                    {                        
                        DefinitionEntry childEntry;

                        // if the parent is a definition => attach the child item to that definition
                        if (Convert.ToInt32(relationsTable.Rows[i][DefinitionRelationsColumns.ParentType.ToString()]) ==
                            (int) DefinitionRelationTypes.PolicyDefinition)
                        {
                            // The parent is a definition. The child is identified by its exported
                            // container and ID pair.
                            childEntry = new DefinitionEntry(
                                relationsTable.Rows[i][DefinitionRelationsColumns.ChildContainerId.ToString()], relationsTable.Rows[i][DefinitionRelationsColumns.ChildId.ToString()], 0);

                            // The cast and the indexer throw if the item was not loaded or is not
                            // a DefItem. Any such failure aborts the whole import.
                            DefItem child = (DefItem) copiedDefItemsMap[childEntry.ToString()];

                            // EMBED ORIGINAL ENTRY INTO THE COPIED PRIVATE INFO
                            child.PrivateInfo =  EmbedEntryToPrivateField_(child.PrivateInfo, childEntry.ToString());

                            // wherever looks for real definition use startswith, dont use object.Equals
                            PolicyDefinition matchedDefinition = null;
                            foreach (PolicyDefinition definition in definitionsList)
                            {
                                // Matching falls back to prefix, not equality, because the copied
                                // definition's name may differ from the exported one past its
                                // start. A definition whose name equals the child's old definition
                                // name is preferred; otherwise the first one whose name starts
                                // with it is picked.
                                if (definition.Name == child.Definition.Name)
                                {
                                    matchedDefinition = definition;
                                    break;
                                }
                                if (matchedDefinition == null && definition.Name.StartsWith(child.Definition.Name))
                                    matchedDefinition = definition;
                            }
                            // The child is attached to at most one definition. If no name
                            // matches, it stays bound to its old definition object.
                            if (matchedDefinition != null)
                            {
                                child.Definition = matchedDefinition;
                                matchedDefinition.ModificationsDescriptor.AddItem(child);
                            }

                            // A definition-parent row is fully handled above, so the item-parent
                            // handling below is skipped.
                            continue;
                        }

                        // otherwise the parent is an item
                        DefinitionEntry parentEntry = new DefinitionEntry(relationsTable.Rows[i][DefinitionRelationsColumns.ParentContainerId.ToString()], relationsTable.Rows[i][DefinitionRelationsColumns.ParentId.ToString()], 0);
                        // 'as' gives null when the entry is missing or is not a DefItem. The
                        // Children assignment below then throws a NullReferenceException.
                        DefItem parent = copiedDefItemsMap[parentEntry.ToString()] as DefItem;
                        
                        if (Convert.ToInt32(relationsTable.Rows[i][DefinitionRelationsColumns.ChildType.ToString()]) ==
                            (int)DefinitionRelationTypes.DefItem)
                        {
                            // Only item children get the original entry embedded in their private
                            // info, as definition children do above.
                            childEntry = new DefinitionEntry(
                                relationsTable.Rows[i][DefinitionRelationsColumns.ChildContainerId.ToString()],
                                relationsTable.Rows[i][DefinitionRelationsColumns.ChildId.ToString()], 0);

                            DefItem child = (DefItem)copiedDefItemsMap[childEntry.ToString()];
                            // EMBED ORIGINAL ENTRY INTO THE COPIED PRIVATE INFO
                            child.PrivateInfo = EmbedEntryToPrivateField_(child.PrivateInfo, childEntry.ToString());
                        }
                        else
                        {
                            // A non-item child is looked up by its child ID alone, with a null
                            // container. It must have been stored in the map under that same key
                            // form.
                            childEntry =
                                new DefinitionEntry(
                                    relationsTable.Rows[i][DefinitionRelationsColumns.ChildId.ToString()], null, 0);
                        }

                        // Used as the key in the parent's Children. A second row with the same
                        // parent and name replaces the earlier child.
                        string name = Convert.ToString(relationsTable.Rows[i][DefinitionRelationsColumns.Name.ToString()]);

                        // now we will insert the child to the parent
                        parent.Children[name] = copiedDefItemsMap[childEntry.ToString()];
                    }



                    

                    IDictionary<string, string> id2OriginalId;
                    // This commit applies the name-clash settings and returns a map from new IDs
                    // to original IDs for the plugins.
                    theOriginalPolicy = CommitPolicy_(theOriginalPolicy, true, true, dbMgr, true, importSettingsMap,
                                                      out id2OriginalId);

                    // ImportedPolicy runs after CommitPolicy_ but before the transaction commits,
                    // so plugin writes through dbMgr succeed or roll back together with the
                    // policy.
                    foreach (var plugIn in plugInsToHandle)
                    {
                        plugIn.ImportedPolicy(id2OriginalId, dbMgr);
                    }
                    
                    // The reload runs inside the transaction, so a failure here still rolls
                    // everything back.
                    GetPolicy_((ulong)theOriginalPolicy.Id, false, true, dbMgr);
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
                // The abort exception is rethrown as is, keeping the error code set deeper in the
                // call chain.
                tracer_.Error("ImportPolicy failed for path {0}", dirPath);
                throw;
            }
            catch (Exception e)
            {                               
                tracer_.Error(e, "ImportPolicy failed for path {0}", dirPath);
                // Any other failure, including file and XML errors, is reported as
                // DBOperationFailed.
                throw SOperationAbortedException.FromException(e, Errors.DBOperationFailed);
            }
            finally
            {
                ReleaseDBManager_(dbMgr);
            }
        } 
        #endregion

        #region Helper functions

        /// <summary>
        /// Validates the specified transaction context and initiates a transaction with the database according to it.
        /// </summary>
        /// 
        /// <param name="transactionContext">The context within which to start a transaction. Must be a valid <see cref="DBManager"/> instance.</param>
        /// 
        /// <exception cref="ArgumentNullException">The specified context is null.</exception>
        /// <exception cref="SOperationAbortedException">The specified context is invalid because its DB manager instance is not in transaction mode.</exception>
        private static DBManager ValidateTransactionState_(object transactionContext)
        {
            // A context that is not a DBManager throws InvalidCastException here, before the null
            // guard runs. A null context passes the cast and is caught by the guard.
            var dbMgr = (DBManager)transactionContext;
            ArgumentGuard.NotNull(dbMgr, "transactionContext");

            // Callers that pass a context expect their work to join an open transaction, so a
            // manager outside a transaction is rejected.
            if (!dbMgr.IsTransactionStarted())
                throw new SOperationAbortedException(Errors.InvalidParameter,
                                                     "Transaction is not started in parameter transactionContext"); 

            return dbMgr;
        }


        /// <summary>
        /// Release the specified DB manager (synchornized).
        /// Errors are not consrned.
        /// </summary>
        /// 
        /// <param name="dbManager">The DB manager to release (nullable).</param>
        private void ReleaseDBManager_(DBManager dbManager)
        {
            if (dbManager == null)
                return;

            try
            {
                dbMgrFactory_.ReleaseDBManager(dbManager);
            }
            catch (Exception e)
            {
                // The error is only logged, so a failing release in a finally block cannot hide
                // the exception that is already propagating.
                tracer_.Error(e, "Failed to release the specified DB manager.");
            }
        }


        /// <summary>
        /// Release the specified DB lock (synchornized).
        /// Errors are not consrned.
        /// </summary>
        /// 
        /// <param name="dbManager">The DB manager with which the lock is acquired.</param>
        /// <param name="lockName">The lock name to release.</param>
        private void ReleaseDbLock_(DBManager dbManager, string lockName)
        {
            // Release the lock.
            try { dbManager.ReleaseLock(lockName); }
            catch (Exception e) { tracer_.Error(e, "Failed to release the publish lock."); }	
        }



        /// <summary>
        /// Get the current UTC time.
        /// Local machine time is currently used.
        /// </summary>
        private static DateTime GetUniversalTime_()
        {
            // The UTC value is derived from the local clock, so it depends on the machine's clock
            // and time zone settings.
            return DateTime.Now.ToUniversalTime();
        }


        /// <summary>
        /// Convert the specified ID to ulong value.
        /// If the ID cannot be converted to ulong an SOperationAbortedException is thrown.
        /// </summary>
        private ulong ValidateId_(object id)
        {
            try
            {
                // Format, cast and overflow errors from the conversion all become InvalidId. A
                // negative number fails, because it does not fit in ulong.
                return NormalizeId_(id);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Invalid ID detected ({0})", id);
                throw new SOperationAbortedException(e, Errors.InvalidId, id);
            }
        }


        private static ulong NormalizeId_(object id)
        {
            // Convert.ToUInt64 returns 0 for a null id rather than throwing.
            return Convert.ToUInt64(id);
        }

        private ulong NormalizeId_(ulong id)
        {
            return id;
        }




        /// <summary>
        /// Add associations between the specified policy and entities (users, computers etc.) to the database.
        /// Note that a call to this method should be wrapped in a transaction.
        /// </summary>
        /// 
        /// <param name="dbManager">The DB manager to use for executing the transaction.</param>
        /// <param name="policy">The policy whose associations will be added.</param>
        /// <returns>True if all associations were successfully added to the database.</returns>
        private bool AddAssociationsToDb_(DBManager dbManager, DlpPolicy policy)
        {
            // A policy with no associations succeeds without touching the DB.
            if (policy.AssociationsCount == 0)
                return true;

            int addCount = 0;
            IQueryBuilder qb = dbManager.QueryBuilder;
            object policyId = NormalizeId_(policy.Id);

            // For each association execute an insert statement to DB
            var e = policy.GetAssociationsEnumerator();
            while (e.MoveNext())
            {
                var entity = (EntityDescriptor) e.Current;
                IInsert insert = SqlStatements.AssociatePolicyToEntityStmt(qb, 
                                                                           policyId, 
                                                                           entity.EntityId, 
                                                                           entity.EntityType, 
                                                                           entity.EntityName);
                // Adds up the rows reported by each insert, so a statement that affects no row
                // makes the result false.
                addCount += dbManager.Insert(insert);
            }

            // False means at least one association was not stored. This method does not roll back;
            // that is left to the caller's transaction.
            return (addCount == policy.AssociationsCount);
        }


        /// <summary>
        /// Get the associations for given policy.
        /// </summary>        
        /// <param name="dbManager"></param>
        /// <param name="policyId"></param>
        /// <returns></returns>
        private ICollection<EntityDescriptor> GetAssociationsForPolicy_(DBManager dbManager, object policyId)
        {
            var policyAssociations = new List<EntityDescriptor>();

            // The entity types are queried in this fixed order, which sets the order of the
            // returned list.
            AddAssociationOfType_(DirectoryObjectTypeValues.User, policyId, policyAssociations, dbManager);

            AddAssociationOfType_(DirectoryObjectTypeValues.Computer, policyId, policyAssociations, dbManager);

            AddAssociationOfType_(DirectoryObjectTypeValues.Domain, policyId, policyAssociations, dbManager);

            AddAssociationOfType_(DirectoryObjectTypeValues.Oraganization, policyId, policyAssociations, dbManager);

            AddAssociationOfType_(DirectoryObjectTypeValues.OU, policyId, policyAssociations, dbManager);

            AddAssociationOfType_(DirectoryObjectTypeValues.Group, policyId, policyAssociations, dbManager);

            return policyAssociations;
        }

        /// <summary>
        /// Helper method to reduce redundancy in GetAssociationsForPolicy_ method
        /// </summary>
        /// <param name="entityType"></param>
        /// <param name="policyId"></param>
        /// <param name="policyAssociations"></param>
        /// <param name="dbMgr"></param>
        private static void AddAssociationOfType_(uint entityType, object policyId, ICollection<EntityDescriptor> policyAssociations, DBManager dbMgr)
        {
            ISelect select = SqlStatements.FillEntityAssociationsStmt(dbMgr.QueryBuilder, policyId, entityType);
            DataTable associations = dbMgr.Select(select);
            // EntityId and EntityType must fit in uint, or the conversion throws and the whole
            // read fails.
            foreach (DataRow row in associations.Rows)
                policyAssociations.Add(new EntityDescriptor(Convert.ToUInt32(row["EntityId"]),
                                                                Convert.ToUInt32(row["EntityType"]),
                                                                Convert.ToString(row["EntityName"]),
                                                                false));
        }

        /// <summary>
        /// Removes associations of the specified policy from the database.
        /// </summary>
        /// 
        /// <param name="dbManager">The DB manager to use for executing the operation.</param>
        /// <param name="policy">The policy whose associations should be removed.</param>
        private void RemoveAssociations_(DBManager dbManager, DlpPolicy policy)
        {
            IQueryBuilder qb = dbManager.QueryBuilder;
            object policyId = NormalizeId_(policy.Id);
            IDelete delete = SqlStatements.RemovePolicyAssociationsStmt(qb, policyId);

            dbManager.Delete(delete);
        }


        /// <summary>
        /// Creates a 6.0 policy from the specified strings containing its metadata 
        /// and XML description, and its unique id.
        /// The implementation is based on the new utility method introduced in 6.0.
        /// </summary>
        /// 
        /// <param name="metadata">The policy metadata to instantiate the policy with.</param>
        /// <param name="bodies">The policy bodies in XML format to instantiate the policy with.</param>
        /// <param name="id">The unique policy identifier of the policy to be instantiated.</param>
        /// <param name="builtIn">True if the policy is built-in (i.e. it cannot be deleted).</param>
        /// <param name="policyAssociations">Associations of this policy (users, computers, groups, etc.) </param>
        /// <param name="dbManager">The database connection to acquire associated items by, if any.</param>
        /// <returns>The instantiated policy.</returns>
        private DlpPolicy InstantiateDlpPolicy_(string metadata, string bodies, object id, bool builtIn, ICollection<EntityDescriptor> policyAssociations, DBManager dbManager)
        {
            return PolicyUpgradeUtils.UpgradePolicy(id, metadata, bodies, builtIn, policyAssociations, dbManager, this);
        }



        /// <summary>
        /// Checks if a policy with the specified name is already used (not archived).
        /// </summary>
        /// 
        /// <param name="policyName">The policy name to check.</param>
        /// <param name="policiesDbManager">The DB manager to use for executing the operation.</param>
        /// 
        /// <returns>True if the specified policy name is used by a non-archived policy. False otherwise.</returns>
        /// <exception cref="ArgumentNullException">If the specified policy name is null.</exception>
        /// <exception cref="DBOperationFailedException">If failed to check if the policy name is used due to a database failure.</exception>
        private bool IsPolicyNameUsed_(string policyName, DBManager policiesDbManager)
        {
            if (policyName == null)
                throw new ArgumentNullException("policyName");

            IQueryBuilder qb = policiesDbManager.QueryBuilder;

            // Counts only non-archived rows with this name, so archived policies, which were
            // renamed on delete anyway, never block a name.
            ISelect select = qb.Select(
                            new IFuncCount[] { qb.FuncCount(qb.ColumnName(PoliciesTablesColumns.Id.ToString())) },
                            fromPolicies_, 
                            GetNameNonArchivedPredicate_(qb, policyName), 
                            null,
                            null);

            // Converted through Int64 because the scalar's runtime type depends on the DB
            // provider.
            return (Convert.ToInt64(policiesDbManager.ExecuteScalar(select)) > 0);
        }


        /// <summary>
        /// Delete the specified policy.
        /// This implementation guarantees that all the data related to the policy (polcies table only) will be removed. 
        /// </summary>
        /// 
        /// <param name="policy">The policy to delete.</param>
        /// <param name="policiesDbManager">The DB manager to use for executing the operation.</param> 
        private void DeletePolicy_(DlpPolicy policy, DBManager policiesDbManager)
        {
            if (policy == null)
                throw new ArgumentNullException("policy");

            // An invalid ID throws InvalidId before any DB work.
            ValidateId_(policy.Id);

            IQueryBuilder qb = policiesDbManager.QueryBuilder;

            // We check then delete again because we must not delete when the current revision is higher than policy.Revision and we must do a delete before all defintions items which are unreferenced are removed from DB

            ISelect checkSelect = qb.Select(revNameColumns_,
                                    fromPolicies_, 
                                    GetIdNonArchivedPredicate_(qb, policy.Id), 
                                    null, 
                                    null);

            DataTable checkTable = policiesDbManager.Select(checkSelect);

            // A policy that is missing or already archived is not an error. The method returns
            // without touching definitions or associations.
            if (checkTable.Rows.Count == 0)
            {
                tracer_.Warning("DeletePolicy_ failed to find policy id {0}", policy.Id);
                return;
            }

            // The first selected column is read as the current revision, so revNameColumns_ must
            // list the revision first.
            uint currentRevision = Convert.ToUInt32(checkTable.Rows[0][0]);

            // Rejects deleting from an older copy of the policy. An equal revision, or a newer
            // one, proceeds.
            if (policy.Revision < currentRevision)
            {                
                tracer_.Error("Failed to delete policy {0} with revision {1} because current revision is {2}", policy.Id, policy.Revision, currentRevision);
                throw new SOperationAbortedException(Errors.PolicyIsAlreadyCheckedOut, currentRevision);
            }
            



            // Get all associated items of the current policy
            
            ClearRelations_(policy.Id, policiesDbManager);

            // delete definitions as well
            // direct delete does not fire event tracing so we would need to stack these to update later (we must update to not delete items which are referenced elsewhere)

            // these don't need to be synchronized since the update and delete should be done in the same thred sequentially
            ArrayList defNamesToUpdate = new ArrayList();
            ArrayList defItemEntriesToUpdate = new ArrayList();
            Dictionary<ulong, IDeleteWhere> itemsToDelete = new Dictionary<ulong, IDeleteWhere>();

            Dictionary<ulong, uint> def2NewInstanceCount = new Dictionary<ulong, uint>();

            // delete all definitions that are not referenced by other policies..
            foreach (BasePolicyBody body in policy)
            {
                foreach (PolicyDefinition definition in body)
                {

                    try
                    {
                        // Routes each deletion through DeleteDef_ into the collections above, so
                        // the statements can run in bulk afterwards.
                        definition.AllowOnlyDirectDeletion = false; // enable all deletion to be logged in the collections above!

                        DeleteDef_(definition, defNamesToUpdate, defItemEntriesToUpdate, itemsToDelete, true, def2NewInstanceCount, policiesDbManager);
                    }
                    catch (Exception)
                    {
                        tracer_.Error("Failed to delete Policy Definition with name {0}", definition.Name);
                        throw;
                    }
                    
                }
            }            

            // Order matters: the updates run first, then the inserts, then the deletes, all in the
            // caller's transaction.
            if (defNamesToUpdate.Count > 0)
            {                                
                policiesDbManager.Update(policiesDbManager.QueryBuilder.BulkUpdate(defNamesToUpdate));
            }

            if (defItemEntriesToUpdate.Count > 0)
            {
                policiesDbManager.Insert(policiesDbManager.QueryBuilder.BulkInsert(defItemEntriesToUpdate));
            }
            
            // Keyed by item ID, so an item reached from several definitions is deleted only once.
            if (itemsToDelete.Keys.Count > 0)
            {
                var deleteWheres = new IDeleteWhere[itemsToDelete.Keys.Count];
                itemsToDelete.Values.CopyTo(deleteWheres, 0);
                policiesDbManager.Delete(policiesDbManager.QueryBuilder.BulkDelete(deleteWheres));
            }

            // Assume all associated items are removed, update the rest

            // Note that if a specified policy is undergoing publish at this moment the note in the 
            // database that confirms the policy is published will be set to FALSE, as part of the
            // archiving operation. This means the policy will stay in the database locked (undeletable) 
            // and unpublished until the next health check, when it will be removed if it's marked for 
            // deletion (a situation that, no matter what, indicates potential data inconsistency - the 
            // policy should be cleaned manually).

            IList assignments = new ArrayList();

            // Change the name so a new policy can be created with the original name - while maintaining backwards compatability for exported policies!
            assignments.Add(GetColumnAssignment_(PoliciesTablesColumns.Name, policy.Name + "-Archived-" + DateTime.UtcNow.Ticks));

            assignments.Add(GetColumnAssignment_(PoliciesTablesColumns.IsCheckedOut, false));
            
            assignments.Add(GetColumnAssignment_(PoliciesTablesColumns.Archived, true));
            
            // Restricted to non-archived rows, so an already archived row with the same ID is left
            // untouched.
            IUpdateFromValues update = qb.UpdateFromValues(POLICIES_TABLE,                                                                                 
                                                           assignments,
                                                           GetIdNonArchivedPredicate_(qb, policy.Id) 
                                                           );            

            policiesDbManager.Update(update);
            
            
                          
            // All associations for the policy are removed as well.
            RemoveAssociations_(policiesDbManager, policy);


        }
        


        /// <summary>
        /// Retrieves and check out of the specified policy.
        /// Synchronized with the specified policies DB manager.
        /// </summary>
        /// <param name="policiesDbManager">The DB manager to use for executing the operation.</param>
        /// <param name="policyName">The name of the policy. Caller shouldn't be sure this ispolicy name is valid and not null.</param>             
        /// <param name="checkout">The new check-out state - true to check-out (lock) the policy, false to check-in (unlock) it.</param>
        /// <param name="force">Flag indicating if the operation should be forced.</param>
        ///
        /// <exception cref="ArgumentNullException">If the specified policy name is null.</exception>
        /// <exception cref="SOperationAbortedException">If the operation fails due to a policy-related error (not found, already checked out, etc.).
        /// In this case the internal Exception property of the exception contains additional information.
        /// </exception>
        /// 
        /// <exception cref="DBExceptionDuplicateKey">If the policy check in fails because the policy already exists.</exception>
        /// <exception cref="DBOperationFailedException">If policy retrieval from the database failed, or the policy exists but cannot be created.</exception>
        /// 
        /// <returns>The fetched policy.</returns> 
        private DlpPolicy GetPolicy_(DBManager policiesDbManager, string policyName, bool checkout, bool force)
        {

            IQueryBuilder qb = policiesDbManager.QueryBuilder;

            ISelect findById = qb.Select(allPoliciesColumns_,
                                         fromPolicies_, 
                                         GetNameNonArchivedPredicate_(qb, policyName), 
                                         null,
                                         null);
            DataTable rows = policiesDbManager.Select(findById);
            // A missing name is reported as PolicyDoesNotExist. Archived rows are not searched.
            if (rows.Rows.Count == 0)
            {
                tracer_.Warning("GetPolicy failed to find a policy named '{0}'", policyName);
                throw new SOperationAbortedException(Errors.PolicyDoesNotExist, policyName);
            }

            // Duplicates are only logged, and the first row returned is used.
            if (rows.Rows.Count > 1)
                tracer_.Error("GetPolicy found {0} policies named '{1}'", rows.Rows.Count, policyName);

            DataRow row = rows.Rows[0];
            // force skips the checked-out check. The flag is read as a signed byte, and any
            // nonzero value counts as checked out.
            if (!force && Convert.ToSByte(row[PoliciesTablesColumns.IsCheckedOut.ToString()]) != 0)
            {
                tracer_.Warning("GetPolicy failed since policy '{0}' is already checked out", policyName);
                throw new SOperationAbortedException(Errors.PolicyIsAlreadyCheckedOut, policyName);
            }

            return ReadPolicy_(policiesDbManager, checkout, row);
        }

        private DlpPolicy ReadPolicy_(DBManager policiesDbManager, bool checkout, DataRow row)
        {
            // Create the DLP policy from the retrieved data
            DlpPolicy policy;
            object policyId;
            try
            {
                policyId = row[PoliciesTablesColumns.Id.ToString()];
                policy = InstantiateDlpPolicy_(Convert.ToString(row[PoliciesTablesColumns.Metadata.ToString()]),
                                               Convert.ToString(row[PoliciesTablesColumns.Body.ToString()]), 
                                                                policyId,
                                                                Convert.ToBoolean(row[PoliciesTablesColumns.BuiltIn.ToString()]),
                                                                GetAssociationsForPolicy_(policiesDbManager, policyId),
                                                                policiesDbManager);


                // update for all definitions the private members

                foreach (BasePolicyBody body in policy)
                {
                    if (body.Definitions.Count == 0)
                        continue;

                    // The keys are copied first because the loop assigns back into Definitions,
                    // and changing a dictionary while enumerating it throws.
                    var names = new List<string>(body.Definitions.Keys);

                    foreach (var name in names)
                    {

                        try
                        {
                            PolicyDefinition def = body.Definitions[name];
                            // Replaces each definition parsed from the body with the full version
                            // fetched from the DB by its ID.
                            def = FetchPolicyDefinition_(policiesDbManager, def.Id, null);
                            body.Definitions[name] = def;                            
                        }
                        catch (Exception)
                        {
                            tracer_.Error("Failed to Fetch Policy Definition with name {0}", name);
                            throw;
                        }
                       
                    }
                }

            }
            catch (Exception e)
            {
                tracer_.Error(e, "GetPolicy found but failed to create the policy {0} ({1})", row[PoliciesTablesColumns.Id.ToString()], row[PoliciesTablesColumns.Name.ToString()]);
                // must return a DlpPolicy with nonnull metadata+bodies for health check to function OK.
                policy = DlpPolicy.CreatePolicy(false, row[PoliciesTablesColumns.Id.ToString()],
                        Convert.ToUInt32(row[PoliciesTablesColumns.Revision.ToString()]),
                        Convert.ToBoolean(row[PoliciesTablesColumns.BuiltIn.ToString()]));
                return policy;
            }

            // The policy is marked checked out only after it was read successfully.
            if (checkout)
            {
                // Mark the policy as checked-out
                IUpdateFromValues update = GetCheckoutUpdateStmt_(policy.Id, true, POLICIES_TABLE);
                policiesDbManager.Update(update);
            }

            return policy;
        }


        /// <summary>
        /// Retrieves and check out of the specified policy revision.
        /// This is done in a synchronized fasion, match the synchronization policy of the policies DB manager.
        /// </summary>
        /// 
        /// <param name="policyId"></param>
        /// <param name="checkout">The new check-out state - true to check-out (lock) the policy, false to check-in (unlock) it.</param>
        /// <param name="force">Flag indicating if the operation should be forced.</param>
        /// <param name="policiesDbManager">The DB manager to use for executing the operation.</param>
        /// 
        /// <exception cref="SOperationAbortedException">If the operation fails due to a policy-related error (not found, already checked out, etc.).
        /// In this case the internal Exception property of the exception contains additional information.
        /// </exception>
        /// 
        /// <exception cref="DBExceptionDuplicateKey">If the policy check in fails because the policy already exists.</exception>
        /// <exception cref="DBOperationFailedException">If policy retrieval from the database failed, or the policy exists but cannot be created.</exception>
        /// 
        /// <returns>The fetched policy.</returns>        
        private DlpPolicy GetPolicy_(ulong policyId, bool checkout, bool force, DBManager policiesDbManager)
        {
            IQueryBuilder qb = policiesDbManager.QueryBuilder;

            ISelect findById = qb.Select(allPoliciesColumns_, 
                                         fromPolicies_, 
                                         GetIdNonArchivedPredicate_(qb, policyId),
                                         null,
                                         null);
            DataTable rows = policiesDbManager.Select(findById);
            if (rows.Rows.Count == 0)
            {
                tracer_.Warning("GetPolicy failed to find a policy of id {0}", policyId);
                // Tells an archived ID apart from an unknown one, so callers holding a deleted
                // policy get PolicyIsAlreadyCheckedOut instead of InvalidId.
                if (IsPolicyIdArchived_(policyId, policiesDbManager))
                {
                    throw new SOperationAbortedException(Errors.PolicyIsAlreadyCheckedOut, "Policy id " + policyId + " has been archived");
                }
                else
                {
                    throw new SOperationAbortedException(Errors.InvalidId, policyId);
                }
            }

            if (rows.Rows.Count > 1)
                tracer_.Error("GetPolicy found {0} policies with ID {1}", rows.Rows.Count, policyId);

            DataRow row = rows.Rows[0];
            if (!force && Convert.ToSByte(row[PoliciesTablesColumns.IsCheckedOut.ToString()]) != 0)
            {
                tracer_.Warning("GetPolicy failed since policy {0} is already checked out", policyId);
                throw new SOperationAbortedException(Errors.PolicyIsAlreadyCheckedOut, policyId);
            }
            
            return ReadPolicy_(policiesDbManager, checkout, row);
        }



        /// <summary>
        /// Get all policies of the specified feature(s)
        /// Synchronized with the specified backoffice DB manager.
        /// </summary> 
        /// <param name="excluded">A variable length parameter indicating which policies are to be excluded from the returned list.</param>
        /// <param name="loadBody">Flag indicating whether the policy body should be loaded. If set to false, the 
        /// policies body strings will be set to empty. Note: when false - definition objects are not fetched.</param>
        /// <param name="dbManager"></param>
        /// <param name="feature">The feature from which policies should be retrieved, as defined in the database. If a specifc policy shoud not be filtered, set this to 'Any'.</param>
        /// <param name="where"></param>
        private DlpPolicy[] GetAllPolicies_(string feature, bool loadBody, IPredicate where, DBManager dbManager, params object[] excluded)
        {
            // The caller's predicate and the feature filter are joined with AND.
            return GetAllPolicies_(loadBody, fromPolicies_, PredicateUtils.CombinePredicates(dbManager.QueryBuilder, where, GetFeaturePredicate_(dbManager.QueryBuilder, feature), BinOperators.And), dbManager, excluded);
        }



        private DlpPolicy[] GetAllPolicies_(bool loadBody, IFromClause[] from, IPredicate where, DBManager dbManager, params object[] excluded)
        {
            try
            {
                IQueryBuilder qb = dbManager.QueryBuilder;
                ISelect select = qb.Select(idRevMetadataBuiltinAndBodyColumns_, from, where, null, null);

                DataTable results = dbManager.Select(select);
                var policies = new ArrayList(results.Rows.Count);

                // convert all excluded to common format so comparison will work.
                for (int i = 0; i < excluded.Length; ++i)
                    excluded[i] = NormalizeId_(excluded[i]);

                foreach (DataRow row in results.Rows)
                {
                    try
                    {
                        // Columns are read by position: 0 ID, 1 revision, 2 metadata, 3 built-in,
                        // 4 body. This must match idRevMetadataBuiltinAndBodyColumns_.
                        var policy = InstantiateDlpPolicy_(Convert.ToString(row[2]),
                                                           Convert.ToString(row[4]), 
                                                           row[0],
                                                           Convert.ToBoolean(row[3]), 
                                                           GetAssociationsForPolicy_(dbManager, row[0]),
                                                           dbManager);
                        // Exclusion is checked only after the policy is built, so an excluded row
                        // that fails to parse is still added as a placeholder below.
                        if (ListUtils.Contains(excluded, policy.Id))
                            continue;
                        if (loadBody)
                        {
                            foreach (BasePolicyBody body in policy)
                            {
                                if (body.Definitions.Count == 0)
                                    continue;


                                var names = new List<string>(body.Definitions.Keys);

                                foreach (var name in names)
                                {

                                    try
                                    {
                                        PolicyDefinition def = body.Definitions[name];
                                        def = FetchPolicyDefinition_(dbManager, def.Id, null);
                                        body.Definitions[name] = def;
                                    }
                                    catch (Exception)
                                    {
                                        tracer_.Error("Failed to Fetch Policy Definition with name {0}", name);
                                        throw;
                                    }

                                }
                            }
                        }
                        else // It is redundant, but explicit is better in this case.
                            policy.BodiesString = string.Empty;

                        policies.Add(policy);
                    }
                    catch (Exception e)
                    {
                        // A row that fails to read yields a placeholder instead of failing the
                        // whole list. Its revision comes from column 1.
                        policies.Add(DlpPolicy.CreatePolicy(false, row[0],
                             Convert.ToUInt32(row[1]),
                             Convert.ToBoolean(row[3])));
                        // Log to indicate this policy will be removed in the next health check
                        tracer_.Error(e, "Failed to read policy {0} (revision {1})", row[0], row[1]);
                    }
                }
                DlpPolicy[] result = new DlpPolicy[policies.Count];
                policies.CopyTo(result, 0);

                return result;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "GetAllPolicies failed");
                // Only failures outside the per-row handling reach here, and they are reported as
                // DBOperationFailed.
                throw SOperationAbortedException.FromException(e, Errors.DBOperationFailed);
            }
        }
        #endregion
    }
}
