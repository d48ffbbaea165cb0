namespace Caltavex
{
    #region Usings

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Globalization;
    using System.Xml;
    using Caltavex.Common;
    using Caltavex.Common.Policy;
    using Caltavex.Common.Policy.Inspector;
    using Caltavex.Utils.Config;
    using Caltavex.Utils.Exceptions;
    using Caltavex.Utils.Services;
    using Caltavex.Utils.Trace;
    using DB = Caltavex.Utils.DB;
    #endregion // Usings

    public partial class DBPolicyDataSource
    {
        #region Methods

        /// <summary>
        /// Retrieves the specified policies.
        /// </summary>
        /// <param name="policyNames">List of names of the policies to fill.</param>
        /// <param name="loadBody">if set to <c>true</c> then also load the policies' bodies.</param>
        /// <param name="from">From part of the query to the DB.</param>
        /// <param name="dbManager">The DB manager.</param>
        /// <param name="where">The where predicate of the query.</param>
        /// <param name="excluded">optional parameter to be able to skip the specified fields when deserializing the policies.</param>
        /// <returns> array of <see cref="DlpPolicy"></see> with @a policyNames .
        /// </returns>
        private DlpPolicy[] GetPolicies_(IList policyNames, bool loadBody, DB.IFromClause[] from, DB.DBManager dbManager, DB.IPredicate where, params object[] excluded)
        {
            // The policy names become literal values of an IN set, combined with AND into the
            // caller's predicate. An empty name list gives an empty IN set, and how that behaves
            // is up to the query builder.
            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            /// build expression list - make values of the names to search provided
            ArrayList expressionList = new ArrayList(policyNames.Count);

            foreach (string policyName in policyNames)
            {
                expressionList.Add(queryBuilder.Value(policyName));
            }

            /// build the filter for the query

            /// name like name1, name2, ..
            DB.IBinaryPred namePred = queryBuilder.BinaryPred(DB.BinOperators.In,
                                                                               queryBuilder.ColumnName(PoliciesTablesColumns.Name.ToString()),
                                                                               queryBuilder.Set(expressionList));
            /// And with current where.
            return GetAllPolicies_(loadBody, from, DB.PredicateUtils.CombinePredicates(queryBuilder, where, namePred, DB.BinOperators.And), dbManager, excluded);
        }

        /// <summary>
        /// Commits the policy to the database.
        /// </summary>
        /// <param name="policy"> policy contating the changes to commit.
        /// </param>
        /// <param name="release">if set to <c>true</c> then also release the policy.</param>
        /// <param name="force">if set to <c>true</c> then force committing despite newer revision in DB.</param>
        /// <param name="policiesDbManager">The policies DB manager.</param>
        /// <param name="oldToNewEntries">Mapping between the old entriy ids (definition item/relation id) and the new ids they have in the DB.</param>
        /// <returns>
        /// The policy that was stored in DB.
        /// </returns>
        /// <exception cref="SOperationAbortedException">
        /// Thrown if not found policy with id of the @a policy.
        /// or 
        /// Thrown if @a policy revision is less than revision found in DB.
        /// </exception>
        private DlpPolicy CommitPolicy_(DlpPolicy policy, bool release, bool force, DB.DBManager policiesDbManager, bool importing, ImportSettingsMap importSettingsMap, out IDictionary<string, string> oldToNewEntries)
        {
            // Set before any check so the out parameter is assigned on every path, including the
            // early throws.
            oldToNewEntries = null;

            if (policy == null)
            {
                throw new ArgumentNullException("policy");
            }

            ValidateId_(policy.Id);

            DB.IQueryBuilder queryBuilder = policiesDbManager.QueryBuilder;

            /// Get latest version's revision
            DB.ISelect stmt = queryBuilder.Select(revNameColumns_,
                                                                     fromPolicies_,
                                                                     GetIdNonArchivedPredicate_(queryBuilder, policy.Id),
                                                                     null, null);
            DataTable dataTable = policiesDbManager.Select(stmt);
            if (dataTable.Rows.Count == 0)
            {
                tracer_.Warning("CommitPolicy failed to find policy {0}", policy.Id);

                // find if archived
                if (IsPolicyIdArchived_(policy.Id, policiesDbManager))
                {
                    throw new SOperationAbortedException(Errors.BadRevision, string.Format(CultureInfo.InvariantCulture,
                        "Policy id {0} has been archived", policy.Id));
                }
                else
                {
                    throw new SOperationAbortedException(Errors.ObjectNotFound, policy.Id);
                }
            }
            // Only the first row is read; the select is limited to the non-archived row for this
            // id, so a second live row would be ignored. Column 0 is the revision and column 1 the
            // name, in the order of revNameColumns_.
            uint currentRevInDB = Convert.ToUInt32(dataTable.Rows[0][0]);
            // A stale client is rejected unless force is set. Equal revisions pass, so a client
            // holding revision 5 may commit over DB revision 5. A forced commit still gets
            // currentRevInDB + 1, never its own revision.
            if (!force && policy.Revision < currentRevInDB)
            {
                tracer_.Warning(
                    "CommitPolicy failed to commit policy {0} with revision {1} because current revision is {2}",
                    policy.Id, policy.Revision.ToString(), currentRevInDB.ToString());
                throw new SOperationAbortedException(Errors.BadRevision, currentRevInDB);
            }

            string nameOfExistingPolicy = Convert.ToString(dataTable.Rows[0][1]);
            // if the policy name is going to be changed - check if the new name is not used by some other policy
            if (nameOfExistingPolicy != policy.Name && IsPolicyNameUsed_(policy.Name, policiesDbManager))
            {
                tracer_.Warning("CommitPolicy failed to rename policy {0} to {1} because it is already used by another policy",
                    policy.Id, policy.Name);
                throw new SOperationAbortedException(Errors.PolicyNameAlreadyExists, policy.Name);
            }

            /// Keep the features of the policy
            string featuresString = policy.GetFeaturesString();

            var bodiesWithRelation = new List<KeyValuePair<BasePolicyBody, int>>();
            // Relations are cleared at most once per commit, however many bodies or definitions
            // carry modifications. The flag outlives the per-body loop for this reason.
            bool deletedOldRelations = false;
            foreach (BasePolicyBody body in policy)
            {
                int relation;
                policy.GetBody(body.FeatureName, out relation);
                // add association with the relation to the new policy
                bodiesWithRelation.Add(new KeyValuePair<BasePolicyBody, int>(body, relation));

                if (body.Definitions.Count != 0)
                {
                    foreach (PolicyDefinition def in body.Definitions.Values)
                    {
                        //Remove old relations in DB to prevent inconsistency if condition is deleted;
                        //because the new map is different and old ids will be new ids.
                        if (!def.ModificationsDescriptor.IsEmpty && !deletedOldRelations) 
                        {
                            ClearRelations_(policy.Id, policiesDbManager);
                            deletedOldRelations = true;
                            break;
                        }                        
                    }
                    // oldToNewEntries collects the mappings of every body with definitions. It
                    // stays null when no body has definitions.
                    IDictionary<string, string> bodyOldToNewEntries;
                    IDictionary<string, PolicyDefinition> defs = CommitDefsOfTrees_(body.Definitions, release, force, policiesDbManager, policy.Id, importing, importSettingsMap, out bodyOldToNewEntries);
                    if (oldToNewEntries == null)
                    {
                        oldToNewEntries = bodyOldToNewEntries;
                    }
                    else if (bodyOldToNewEntries != null)
                    {
                        oldToNewEntries = new Dictionary<string, string>(oldToNewEntries);
                        foreach (KeyValuePair<string, string> entry in bodyOldToNewEntries)
                        {
                            oldToNewEntries[entry.Key] = entry.Value;
                        }
                    }
                    // The keys are copied first because the loop below assigns into
                    // body.Definitions, and changing a dictionary while enumerating its Keys
                    // throws.
                    List<string> ic = new List<string>(defs.Keys);

                    foreach (string key in ic)
                    {
                        body.Definitions[key] = defs[key];
                        // The descriptor is cleared after the stored definition replaces the old
                        // one, so a later commit of the same object does not clear relations again
                        // for changes already written.
                        body.Definitions[key].ModificationsDescriptor.Clear();
                    }
                }
            }

            // The bodies string is stored in its own column. It is blanked on the policy before
            // CreatePolicy and ToString(true), so the serialized policy column does not hold a
            // second copy. Unlike CreatePolicy_, this method does not restore it on either object.
            string bodiesString = policy.BodiesString;
            policy.BodiesString = string.Empty;

            /// Create an instance of the new policy (Note revision 1 is always uncommitted)
            DlpPolicy newPolicy = DlpPolicy.CreatePolicy(policy, policy.Id, currentRevInDB + 1);
            newPolicy.LastSaved = GetUniversalTime_();

            IList assignmentsList = new ArrayList();
            assignmentsList.Add(GetColumnAssignment_(PoliciesTablesColumns.IsCheckedOut, false));
            assignmentsList.Add(GetColumnAssignment_(PoliciesTablesColumns.Feature, featuresString));
            // Archiving the current row must come before the insert. GetIdNonArchivedPredicate_
            // would otherwise also match the new row, and two live rows would exist for one id.
            // The archived row also gets IsCheckedOut false and the current features string.
            assignmentsList.Add(GetColumnAssignment_(PoliciesTablesColumns.Archived, true));
            DB.IUpdateFromValues storeUpdate = queryBuilder.UpdateFromValues(POLICIES_TABLE, assignmentsList, GetIdNonArchivedPredicate_(queryBuilder, newPolicy.Id));

            policiesDbManager.Update(storeUpdate);

            /// store it in the database
            DB.IInsert storeInsert = queryBuilder.InsertFromValues(POLICIES_TABLE, allPoliciesColumns_,
                                                                    new DB.IValue[] {queryBuilder.Value(newPolicy.Id),
																					queryBuilder.Value(newPolicy.Revision),
                                                                                    queryBuilder.Value(newPolicy.ToString(true)),
                                                                                    queryBuilder.Value(newPolicy.BuiltIn),
                                                                                    queryBuilder.Value(bodiesString), 
                                                                                    queryBuilder.Value(newPolicy.Name),
                                                                                    queryBuilder.Value(!release), // release mean IsCheckedOut = false                                                                                    
                                                                                    queryBuilder.Value(false), //archived                                                                                    
                                                                                    queryBuilder.Value(featuresString)});

            policiesDbManager.Insert(storeInsert);
            // Associations are removed before they are re-added for the new revision. Re-adding
            // without the removal makes AddAssociationsToDb_ report duplicates and the commit
            // abort.
            RemoveAssociations_(policiesDbManager, newPolicy);
            if (!AddAssociationsToDb_(policiesDbManager, newPolicy))
            {
                // By now the update and insert have already run against the DB. Whether they are
                // rolled back depends on the caller's transaction.
                throw SOperationAbortedException.WithFormat(Errors.GeneralProblem, "Some of the associations already existed");
            }                                   

            // Bodies are attached to the returned object only after it is stored, with the
            // relations read before the commit. The persisted row came from the policy with its
            // bodies string blanked.
            foreach (KeyValuePair<BasePolicyBody, int> kvpBodyRelation in bodiesWithRelation)
            {
                // add association with the relation to the new policy
                newPolicy.SetBody(kvpBodyRelation.Key, kvpBodyRelation.Value);
            }

            return newPolicy;
        }

        /// <summary>
        /// Creates the policy in the DB along side with its policy definitions.
        /// </summary>
        /// <param name="templatePolicy"> the template policy to create.</param>
        /// <param name="checkout">if set to <c>true</c> then check the policy.</param>
        /// <param name="idToUse">id to use for the new policy If it is null then new id. is generated</param>
        /// <param name="policiesDbManager">The policies DB manager.</param>
        /// <returns> policy created in the DB with its policy definitions
        /// </returns>
        /// <exception cref="SOperationAbortedException">
        /// Thrown if name of the template policy set in the properties already exists.
        /// 
        /// Thrown if an internal error occurred while creating the policy.
        /// </exception>
        private DlpPolicy CreatePolicy_(DlpPolicy templatePolicy, bool checkout, object idToUse, DB.DBManager policiesDbManager)
        {
            if (templatePolicy == null)
            {
                throw new ArgumentNullException("templatePolicy");
            }

            DB.IQueryBuilder queryBuilder = policiesDbManager.QueryBuilder;
            if (IsPolicyNameUsed_(templatePolicy.Name, policiesDbManager))
            {
                tracer_.Warning("Failed to create policy since its name '{0}' is already used", templatePolicy.Name);
                throw new SOperationAbortedException(Errors.PolicyNameAlreadyExists, templatePolicy.Name);
            }

            // for each definition create a separate def. we check if name already exists otherwise we throw exception.
            foreach (BasePolicyBody body in templatePolicy)
            {
                if (body.Definitions.Count != 0)
                {
                    ICollection<string> ic =
                        new List<string>(body.Definitions.Keys);
                    // The starting id is read once per body and then increased in memory for each
                    // definition. Ids are not reserved in the DB between the read and the inserts.
                    ulong startDefId = GetMaxId_(fromDefinitions_, GetCustomDefIdConstraint_(queryBuilder), policiesDbManager);

                    foreach (string key in ic)
                    {
                        try
                        {
                            PolicyDefinition difinition = body.Definitions[key];

                            // A null entry means a name without content. An offline definition is
                            // built with the key as its name, so it is still created.
                            if (difinition == null)
                            {
                                difinition = PolicyDefinition.CreateOfflineDefinition(false);
                                difinition.Name = key;

                            }

                            difinition = CreateDef_(policiesDbManager, difinition, checkout, startDefId++, true);

                            // The entry is removed and then re-added under the returned name,
                            // because CreateDef_ may return a definition whose name differs from
                            // the key.
                            body.Definitions.Remove(key);
                            body.Definitions[difinition.Name] = difinition;
                        }
                        catch (Exception)
                        {
                            this.tracer_.Error("Failed to create Policy Definition with name {0}", key);
                            throw;
                        }
                    }
                }
            }

            /// Keep the features of of the policy
            string featuresString = templatePolicy.GetFeaturesString();
            string bodiesString = templatePolicy.BodiesString;
            // Blanked so the serialized policy column does not duplicate the bodies column. It is
            // restored on both objects at the end.
            templatePolicy.BodiesString = string.Empty;

            /// Calculate next ID to assign to the new pol.
            ulong newId = GenerateNextPolicyID_(idToUse, policiesDbManager, queryBuilder);

            /// Calculate next revision in case the new id was previously used for a different archived policy
            uint startRevision = CalcNewPolicyStartRevision_(newId, policiesDbManager);

            // Only a reused id can have earlier live rows. They are archived before the insert so
            // the new row is the only non-archived row for the id.
            if (startRevision > 0)
            {
                /// Update the previous use(s) of the id to declare them as archived.
                MarkAsArchived_(newId, policiesDbManager);
            }            

            /// Create an instance of the new policy
            DlpPolicy policy = DlpPolicy.CreatePolicy(templatePolicy,
                                                      newId,
                                                      startRevision);

            // Using the current tick count as priority orders new policies by creation time.
            policy.Priority = DateTime.Now.Ticks;
            policy.IsPublished = true;
            policy.LastSaved = GetUniversalTime_();

            DB.IInsert storeInsert =
                queryBuilder.InsertFromValues(POLICIES_TABLE,
                                              allPoliciesColumns_,
                                              new DB.IValue[]
                                                  {
                                                      queryBuilder.Value(policy.Id),
													  queryBuilder.Value(policy.Revision),
                                                      queryBuilder.Value(policy.ToString(true)),
                                                      queryBuilder.Value(policy.BuiltIn),
                                                      queryBuilder.Value(bodiesString), 
                                                      queryBuilder.Value(policy.Name),
                                                      queryBuilder.Value(checkout),
                                                      queryBuilder.Value(false), //archived                                                                          
                                                      queryBuilder.Value(featuresString)
                                                  });

            policiesDbManager.Insert(storeInsert);

            if (!AddAssociationsToDb_(policiesDbManager, policy))
            {
                throw SOperationAbortedException.WithFormat(Errors.GeneralProblem,
                    "Some of the associations already existed");
            }

            templatePolicy.BodiesString = bodiesString;
            policy.BodiesString = bodiesString;

            return policy;
        }

        /// <summary>
        /// Calculates the start revision for a policy with specific ID
        /// </summary>
        /// <param name="idToUse">The id to use.</param>
        /// <param name="dbManager">The DB manager.</param>
        /// <returns></returns>
        private uint CalcNewPolicyStartRevision_(object idToUse, DB.DBManager dbManager)
        {
            // With no requested id, the id is freshly generated and no earlier revisions exist, so
            // the start is 0.
            if (idToUse == null)
            {
                return 0;
            }

            ulong policyId = ValidateId_(idToUse);

            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            DB.ISelect stmt = queryBuilder.Select(revNameColumns_, fromPolicies_,
                                                  GetMaxRevisionForIdPredicate_(queryBuilder, policyId, fromPolicies_),
                                                  null, null);
            using (DataTable data = dbManager.Select(stmt))
            {
                if (data.Rows.Count == 0)
                {
                    /// No Such policy found in the DB.
                    return 0;
                }
                DataRow row = data.Rows[0];
                // The revision column is read by name. The next revision after the largest stored
                // one is returned.
                return Convert.ToUInt32(row[PoliciesTablesColumns.Revision.ToString()]) + 1;
            }
        }

        /// <summary>
        /// Generates the next policy ID.
        /// </summary>
        /// <param name="idToUse">The id to use.</param>
        /// <param name="policiesDbManager">The policies DB manager.</param>
        /// <param name="builder">The builder.</param>
        /// <returns></returns>
        private ulong GenerateNextPolicyID_(object idToUse, DB.DBManager policiesDbManager, DB.IQueryBuilder builder)
        {
            if (idToUse != null)
            {
                /// We don't need check id exists and other validations as we
                /// delete it from wherever it resides and create new archived policy with this id for archive.
                return ValidateId_(idToUse);
            }

            /// Find the largest policy id and add 1.
            /// Note that we only include policy ids < 0x40000000 in this calculation since 
            /// only these ids are to be used by policies and the other ids are partition of the shared id space that contains definitions and
            /// other id ranges.
            ulong newId = GetMaxId_(fromPolicies_,
                                    GetNonReservedPolicyIdConstraint_(builder),
                                    policiesDbManager);

            // The limit is checked before adding 1, so the returned id stays below
            // ReservedIdsLowerLimit. Any id at or above that limit would fall into the reserved
            // range.
            if (newId >= ReservedPolicyIds.ReservedIdsLowerLimit - 1)
            {
                string msg = "Cannot create additinal policies. The allowed range for policy ids is exceeded";
                this.tracer_.Error(msg);
                throw new SOperationAbortedException(Errors.GeneralProblem, msg);
            }
            else
            {
                return newId + 1;
            }
        }

        /// <summary>
        /// Marks the previously used for this id as deleted.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="dbManager">The DB manager.</param>
        private void MarkAsArchived_(ulong id, DB.DBManager dbManager)
        {
            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;
            DB.IUpdate update = queryBuilder.UpdateFromValues(POLICIES_TABLE,
                new DB.IColumnAssignment[]
                                               {
												   GetColumnAssignment_(PoliciesTablesColumns.Archived, true)
                                               }, GetIdNonArchivedPredicate_(queryBuilder, id));


            dbManager.Update(update);
        }

        /// <summary>
        /// Gets the publish config property of the specified policy.
        /// </summary>
        /// <param name="publishingDbManager">The publishing DB manager to use.</param>
        /// <param name="policyId">The policy id to retrieve the config of.</param>
        /// <returns> the config if there is, else empty.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the publishing database manager is null.
        /// </exception>
        private IConfiguration GetPublishConfig_(DB.DBManager publishingDbManager, object policyId)
        {
            if (publishingDbManager == null)
            {
                throw new ArgumentNullException("publishingDbManager");
            }

            try
            {
                ValidateId_(policyId);

                DB.IQueryBuilder queryBuilder = publishingDbManager.QueryBuilder;

                DB.ISelect stmt = queryBuilder.Select(publishConfigColumn_, fromPolicies_,
                                                      GetIdPredicate_(queryBuilder, policyId), null, null);
                DataTable data = publishingDbManager.Select(stmt);
                if (data.Rows.Count == 0)
                {
                    /// No Such policy found in the DB.
                    tracer_.Warning("Could not find policy {0}", policyId);
                    throw new SOperationAbortedException(Errors.ObjectNotFound, policyId);
                }

                /// Get the publish config
                object publishConfigXml = data.Rows[0][0];
                // A missing or NULL publish setting gives an empty configuration rather than an
                // error.
                if (publishConfigXml == null || publishConfigXml is DBNull)
                {
                    /// There is no publish configuration in the DB.
                    return new ReadWriteMemoryConfiguration();
                }

                /// Parse the xml that stores the configuration
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(Convert.ToString(publishConfigXml));

                /// Extract the configuration items from the xml and store them inside a dictionary
                IDictionary items = new HybridDictionary(2);
                ConfigurationUtils.FillItemsFromXml(items, xml.DocumentElement);

                /// Store the dictionary with the configuration items in a configuration
                return new ReadWriteMemoryConfiguration(items);
            }
            catch (SOperationAbortedException)
            {
                /// No need to log this exception
                throw;
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "GetPublishConfig failed");
                throw SOperationAbortedException.FromException(ex, Errors.GeneralProblem);
            }
        }

        /// <summary>
        /// Gets the get select non archived definitions.
        /// </summary>
        /// <param name="dbManager">The DB manager to use.</param>
        /// <returns></returns>
        private static DB.ISelect GetSelectNonArchivedDefinitions_(DB.DBManager dbManager)
        {
            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            var idColumn = queryBuilder.ColumnName(PoliciesTablesColumns.Id.ToString());
            var revisionColumn = queryBuilder.ColumnName(PoliciesTablesColumns.Revision.ToString());

            return queryBuilder.Select(new DB.IColumnName[] { idColumn, revisionColumn },
                 new DB.IFromClause[] {queryBuilder.FromClause(POLICY_DEFS_TABLE_NAME)},			 			 
                 queryBuilder.BinaryPred(DB.BinOperators.Equals, queryBuilder.ColumnName(PoliciesTablesColumns.Archived.ToString()),
                 queryBuilder.Value(0)), null, null);
        }

        /// <summary>
        /// Converts the non archived definitions to dictionary.
        /// </summary>
        /// <param name="nonArchivedDefinitions">The non archived definitions.</param>
        /// <returns></returns>
        private static Dictionary<ulong, uint> ConvertNonArchivedDefinitionsToDictionary_(DataTable nonArchivedDefinitions)
        {
            Dictionary<ulong, uint> defIdToRevision = new Dictionary<ulong, uint>();

            foreach (DataRow row in nonArchivedDefinitions.Rows)
            {
                // The indexer is used rather than Add, so a repeated id keeps the last row's
                // revision instead of throwing.
                defIdToRevision[Convert.ToUInt64(row[PoliciesTablesColumns.Id.ToString()])] =
                    Convert.ToUInt32(row[PoliciesTablesColumns.Revision.ToString()]);
            }

            return defIdToRevision;
        }

        /// <summary>
        /// Gets the def attributes.
        /// </summary>
        /// <param name="defId">The def id to get its attribute.</param>
        /// <returns> None
        /// or attribute for id.
        /// </returns>
        /// <exception cref="SOperationAbortedException">
        /// Thrown if the @a defId is null. or invalid.
        /// </exception>
        private DefinitionAttributes GetDefAttributes_(object defId)
        {
            DefinitionAttributes ret = DefinitionAttributes.None;

            // ValidateId_ runs before the lookup, so an invalid id throws rather than returning
            // None.
            ulong realid = ValidateId_(defId);

            if (defAttributes_.ContainsKey(realid))
            {
                ret = defAttributes_[realid];
            }

            return ret;
        }

        /// <summary>
        /// Initializes the def attributes.
        /// </summary>
        private void InitDefAttributes_()
        {
            // These are fixed per-definition rules. Unlisted ids get None from GetDefAttributes_.
            defAttributes_ = new Dictionary<ulong, DefinitionAttributes>
                                                 {
                                                     { 0x40000000UL, DefinitionAttributes.UniqueItemValues },
                                                     { 0x40000001UL, DefinitionAttributes.UniqueItemNames },
                                                     { UNCATEGORIZED_APPS_GROUP_ID, DefinitionAttributes.UniqueItemValues },
                                                     { 0x40000002UL, DefinitionAttributes.UniqueItemValues | DefinitionAttributes.PreDefinedIds },
                                                     { 0x40000004UL, DefinitionAttributes.UniqueItemValues },
                                                     { 0x40000005UL, DefinitionAttributes.UniqueItemValues },
                                                     { 0x40000006UL, DefinitionAttributes.UniqueItemValues },
                                                     { 0x40000007UL, DefinitionAttributes.UniqueItemValues },
                                                     { 0x40000008UL, DefinitionAttributes.UniqueItemValues | DefinitionAttributes.PreDefinedIds },
                                                     { 0x40000009UL, DefinitionAttributes.UniqueItemValues },
                                                     { 0x4000000AUL, DefinitionAttributes.UniqueItemValues | DefinitionAttributes.PreDefinedIds },
                                                     { 0x4000000CUL, DefinitionAttributes.UniqueItemNames },
                                                     { 0x4000000EUL, DefinitionAttributes.UniqueItemNames },
                                                     { 0x40000010UL, DefinitionAttributes.UniqueItemNames },
                                                     { 0x40000012UL, DefinitionAttributes.UniqueItemNames },
                                                     { 0x4000001AUL, DefinitionAttributes.UniqueItemNames },
                                                     { 0x40000017UL, DefinitionAttributes.UniqueItemNames },
                                                     { 0x40000019UL, DefinitionAttributes.UniqueItemValues }
												 };

        }

        /// <summary>
        /// Deletes the definition from the dbManager.
        /// </summary>
        /// <param name="def">The def to delete.</param>
        /// <param name="updateStatements">The update statements to execute.</param>
        /// <param name="insertStatements">The insert statements to execute.</param>
        /// <param name="relationIdToDeleteStatement">The Id to relation delete statement mapping.</param>
        /// <param name="lazyDependantsCheck">if set to <c>true</c> then lazy dependent check.</param>
        /// <param name="defIdToRevision"> old revision of the def.</param>
        /// <param name="dbManager">The dbManager to get the def from.</param>
        /// <returns>
        /// true if deleted.
        /// </returns>
        /// <exception cref="SOperationAbortedException">
        /// Thrown if the definition is not in the members list.
        /// or
        /// Thrown If the definition retrieved from DB doesn't match the given one.
        /// or
        /// the definition cannot be deleted.
        /// </exception>
        private bool DeleteDef_(PolicyDefinition def, ArrayList updateStatements, ArrayList insertStatements, IDictionary<ulong, DB.IDeleteWhere> relationIdToDeleteStatement, bool lazyDependantsCheck, IDictionary<ulong, uint> defIdToRevision, DB.DBManager dbManager)
        {
            // Built-in definitions and definitions limited to direct deletion are skipped with
            // false rather than an exception. Callers must check the result.
            if (def.BuiltIn)
            {
                return false;
            }

            if (def.AllowOnlyDirectDeletion)
            {
                return false;
            }

            ValidateId_(def.Id);

            // A definition still referenced is not deleted. The lazy flag and the relation map are
            // passed through to the dependants check.
            if (DefHasDependants_(def.Id, dbManager, relationIdToDeleteStatement, lazyDependantsCheck))
            {
                return false;
            }

            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;
            uint revision = def.Revision;
            ulong defId = Convert.ToUInt64(def.Id);

            // The map caches the archive revision per definition within one batch, so each
            // definition is fetched once. A fetched definition gets its live revision plus one.
            if (defIdToRevision.ContainsKey(defId))
            {
                revision = defIdToRevision[defId];
            }
            else
            {
                revision = FetchPolicyDefinition_(dbManager, defId, null).Revision + 1;
                defIdToRevision.Add(defId, revision);
            }

            // archive policy definition in DB (update. set 'is checked out' to false)
            IList columnAssingments = new ArrayList();
            columnAssingments.Add(GetColumnAssignment_(PoliciesTablesColumns.IsCheckedOut, false));
            columnAssingments.Add(GetColumnAssignment_(PoliciesTablesColumns.Feature, ""));
            columnAssingments.Add(GetColumnAssignment_(PoliciesTablesColumns.Archived, true));
            DB.IUpdateFromValues updateDef = queryBuilder.UpdateFromValues(POLICY_DEFS_TABLE_NAME, columnAssingments, GetIdNonArchivedPredicate_(queryBuilder, defId));

            updateStatements.Add(updateDef);

            // insert new policy (with the next revision)
            DB.IInsert storeInsert =
                queryBuilder.InsertFromValues(POLICY_DEFS_TABLE_NAME,
                                              allDefinitionsColumns_,
                                              new DB.IValue[]
                                                  {
                                                      queryBuilder.Value(defId),
													  queryBuilder.Value(revision),
                                                      queryBuilder.Value(def.ToString(true)),
                                                      queryBuilder.Value(def.Name + "-Archived-" + DateTime.UtcNow.Ticks.ToString()),
                                                      queryBuilder.Value(false), // is checked out
                                                      queryBuilder.Value(def.BuiltIn),
                                                      queryBuilder.Value(true), // archived flag
                                                      queryBuilder.Value(string.Empty) // features string 
												  });

            insertStatements.Add(storeInsert);

            // remove all its item from db
            uint curNumOfItems = 0;
            // Items are fetched in pages of 5000. curNumOfItems counts pages, not items, and rises
            // by one per pass until hasItems turns false.
            const ulong defItemsChunkToFetch = 5000;
            bool hasItems = true;

            while (hasItems)
            {
                IEnumerable<DefItem> items = FetchAllLastItems_(dbManager, def, curNumOfItems++, defItemsChunkToFetch, false, null, out hasItems);

                foreach (DefItem item in items)
                {
                    // Each item is deleted with the same batch lists and revision map, so its
                    // statements join the same batch as the definition's.
                    DeleteDefItem_(item, updateStatements, insertStatements, relationIdToDeleteStatement, true, defIdToRevision, dbManager);
                }
            }

            return true;
        }

        /// <summary>
        /// Recursively exports the def item.
        /// </summary>
        /// <param name="parent">The parent def item.</param>
        /// <param name="relations">The relations.</param>
        /// <param name="definitionHT">The id to def. item mapping.</param>
        /// <param name="dbManager">The dbManager which currently holds the DefItem.</param>
        /// <param name="dirPath">The parent directory path where to export the item.</param>
        /// <param name="defsFileNames">table of of def item names.</param>
        private void ExportDefItem_(DefItem parent, DataTable relations, IDictionary<ulong, List<DefItem>> definitionHT, DB.DBManager dbManager, string dirPath, ICollection<string> defsFileNames)
        {
            //export relation ships for each item
            DataTable dt = GetRelationsForParent_(dbManager, parent.Id, parent.Definition.Id);

            // Relations where this item is the parent are merged into the shared table. An item
            // reached twice would have its relations merged again.
            relations.Merge(dt);

            ulong defId = Convert.ToUInt64(parent.Definition.Id);

            if (!definitionHT.ContainsKey(defId))
            {
                definitionHT.Add(defId, new List<DefItem>());
            }

            // The item is recorded under its definition id before its children are visited.
            definitionHT[defId].Add(parent);

            // now for the children
            foreach (IDefItemNode node in parent.Children.Values)
            {
                // if we encountered a child that is a policy definition then export it since it is another policy.
                if (node.ObjType == DefObjType.PolicyDefinition)
                {
                    PolicyDefinition childDef = node as PolicyDefinition;

                    // A child definition is exported once only. Its id is entered with an empty
                    // list so later references, and cycles between definitions, do not export it
                    // again.
                    if (!definitionHT.ContainsKey(Convert.ToUInt64(childDef.Id)))
                    {
                        defsFileNames.Add(ExportDefinition_(childDef.Id, dirPath, dbManager));
                        definitionHT.Add(Convert.ToUInt64(childDef.Id), new List<DefItem>());
                    }
                }
                else
                {
                    // Export children def items
                    ExportDefItem_(node as DefItem, relations, definitionHT, dbManager, dirPath, defsFileNames);
                }
            }
        }

        /// <summary>
        /// Determines whether [is def name used] [the specified def name].
        /// </summary>
        /// <param name="defName">The name of the def.</param>
        /// <param name="dbManager">The dbManager to check in.</param>
        /// <returns>
        ///   <c>true</c> if [is def name used] [the specified def name]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the definition is null.
        /// </exception>
        private bool IsDefNameUsed_(string defName, DB.DBManager dbManager)
        {
            if (defName == null)
            {
                throw new ArgumentNullException("defName");
            }

            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;
            DB.ISelect stmt = queryBuilder.Select(
                new[]
                                                 {
                                                     queryBuilder.FuncCount(queryBuilder.ColumnName(PoliciesTablesColumns.Id.ToString()))
                                                 },
                fromDefinitions_, GetNameNonArchivedPredicate_(queryBuilder, defName), null, null);

            // Only non-archived definitions count, so names of archived ones, which carry a
            // suffix, never collide.
            return (Convert.ToInt64(dbManager.ExecuteScalar(stmt)) > 0);
        }

        /// <summary>
        /// Gets the ids of the def items in the definition (that match the given condition - if any).
        /// </summary>
        /// <param name="definitionId">Id of the definition to fetch ids from.</param>
        /// <param name="preCondition">if not null then add this prefix condition when querying the ids.</param>
        /// <param name="dbManager">The dbManager to use to get from the ids.</param>
        /// <returns> list of def item ids.
        /// </returns>
        /// <exception cref="SOperationAbortedException">
        /// Thrown if the definition of the given id is null.
        /// </exception>
        private IList<object> GetDefItemIds_(object definitionId, DB.IPredicate preCondition, DB.DBManager dbManager)
        {
            if (definitionId == null)
            {
                throw new ArgumentNullException("definitionId");
            }

            ulong id = ValidateId_(definitionId);
            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;
            List<DB.IPredicate> predicates = new List<DB.IPredicate>();

            if (preCondition != null)
            {
                predicates.Add(preCondition);
            }

            // Items are limited to this definition and to those not marked removed. The optional
            // precondition is ANDed in front.
            predicates.Add(GetDefinitionIdsPred_(queryBuilder, id, null, true));
            predicates.Add(GetDefItemNotRemovedPred_(queryBuilder));

            DB.IPredicate condition = DB.PredicateUtils.CombinePredicates(queryBuilder,
                                                                          predicates, DB.BinOperators.And);

            DB.ISelect stmt = queryBuilder.Select(idColumn_, fromDefItems_,
                                                  condition, null, null);
            IList<object> result = null;
            using (DataTable dataTable = dbManager.Select(stmt))
            {
                result = new List<object>(dataTable.Rows.Count);
                foreach (DataRow row in dataTable.Rows)
                {
                    // Ids are converted to Int32 even though definition ids are validated as
                    // UInt64, so an item id above Int32.MaxValue throws an OverflowException.
                    result.Add(Convert.ToInt32(row[PoliciesTablesColumns.Id.ToString()]));
                }
            }

            return result;
        }

        /// <summary>
        /// Checks if name already exists in def.
        /// </summary>
        /// <param name="definitionId">The definition id.</param>
        /// <param name="name">The name.</param>
        /// <param name="dbManager">The dbManager Id.</param>
        /// <returns> ids of the matching items.
        /// </returns>
        private IList<object> CheckNameExistsInDef_(object definitionId, string name, DB.DBManager dbManager)
        {
            // Default exact match on the name column.
            return CheckNameExistsInDef_(definitionId, CompareModes.Equals, name, dbManager);
        }

        /// <summary>
        /// Checks if name already exists in def.
        /// </summary>
        /// <param name="definitionId">The definition id to check in.</param>
        /// <param name="compareMod">The compare mod to use when checking.</param>
        /// <param name="name">The name to check existance of.</param>
        /// <param name="dbManager">The dbManager to use.</param>
        /// <returns> ids of the matching items.
        /// </returns>
        /// <exception cref="SOperationAbortedException">
        /// Thrown is the definition is null.
        /// </exception>
        private IList<object> CheckNameExistsInDef_(object definitionId, CompareModes compareMod, string name, DB.DBManager dbManager)
        {
            if (definitionId == null)
            {
                // Unlike GetDefItemIds_, a null id here gives ObjectNotFound, not
                // ArgumentNullException.
                throw new SOperationAbortedException(Errors.ObjectNotFound, "Definition has null id");
            }

            ulong id = ValidateId_(definitionId);

            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            DB.IPredicate condition = GetComparePredicate_(queryBuilder, PoliciesTablesColumns.Name.ToString(), name, compareMod);

            return GetDefItemIds_(id, condition, dbManager);
        }

        /// <summary>
        /// Checks if value exists in def.
        /// </summary>
        /// <param name="definitionId">The definition id to check in.</param>
        /// <param name="value">The value to check existance of.</param>
        /// <param name="compareMod">The compare mod to use when checking.</param>
        /// <param name="dbManager">The dbManager to use.</param>
        /// <param name="revision">The revision.</param>
        /// <returns> ids of the matching items.</returns>
        /// <exception cref="SOperationAbortedException">
        /// Thrown is the definition is null.
        /// </exception>
        private IList<object> CheckValueExistsInDef_(object definitionId, string value, CompareModes compareMod, DB.DBManager dbManager, out uint revision)
        {
            if (definitionId == null)
            {
                throw new SOperationAbortedException(Errors.ObjectNotFound, "Definition has null id");
            }

            ulong id = ValidateId_(definitionId);
            // The revision is read before the item query. It is read separately, not in the same
            // query, so it can differ if the definition changes in between.
            revision = FetchPolicyDefinition_(dbManager, id, null).Revision;

            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            DB.IPredicate condition = GetComparePredicate_(queryBuilder, PoliciesTablesColumns.Value.ToString(),
                                                           value, compareMod);

            return GetDefItemIds_(id, condition, dbManager);
        }

        /// <summary>
        /// Gets the relations for child.
        /// </summary>
        /// <param name="dbManager">The dbManager to get the relation from.</param>
        /// <param name="childId">The child id.</param>
        /// <param name="defId">The def id.</param>
        /// <returns>
        /// data table of the relations.
        /// </returns>
        private DataTable GetRelationsForChild_(DB.DBManager dbManager, object childId, object defId)
        {
            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            List<DB.IPredicate> predicates = new List<DB.IPredicate>();

            // only relation type
            predicates.Add(DB.PredicateUtils.CreateEqualsPredicate(queryBuilder, DefinitionRelationsColumns.ChildType.ToString(), 0));

            // only with the given child id
            predicates.Add(DB.PredicateUtils.CreateEqualsPredicate(queryBuilder, DefinitionRelationsColumns.ChildId.ToString(), childId));

            // only with the container id
            predicates.Add(DB.PredicateUtils.CreateEqualsPredicate(queryBuilder, DefinitionRelationsColumns.ChildContainerId.ToString(), defId));

            DB.IPredicate condition = DB.PredicateUtils.CombinePredicates(queryBuilder, predicates, DB.BinOperators.And);

            DB.ISelect stmt = queryBuilder.Select(
                allDefinitionRelationsColumns_,
                fromDefinitionRelations_, condition, null, null);

            return dbManager.Select(stmt);
        }

        /// <summary>
        /// Gets the relations for child.
        /// </summary>
        /// <param name="dbManager">The dbManager to get the relations from.</param>
        /// <param name="childId">The child id.</param>
        /// <returns>
        /// data table with relations.
        /// </returns>
        private DataTable GetRelationsForChild_(DB.DBManager dbManager, object childId)
        {
            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            List<DB.IPredicate> predicates = new List<DB.IPredicate>();

            // only exception type
            predicates.Add(DB.PredicateUtils.CreateEqualsPredicate(queryBuilder, DefinitionRelationsColumns.ChildType.ToString(), 1));

            // only with the given child id
            predicates.Add(DB.PredicateUtils.CreateEqualsPredicate(queryBuilder, DefinitionRelationsColumns.ChildId.ToString(), childId));

            DB.IPredicate condition = DB.PredicateUtils.CombinePredicates(queryBuilder, predicates, DB.BinOperators.And);

            DB.ISelect stmt = queryBuilder.Select(
                allDefinitionRelationsColumns_,
                fromDefinitionRelations_, condition, null, null);

            return dbManager.Select(stmt);
        }

        /// <summary>
        /// Gets the relations for parent.
        /// </summary>
        /// <param name="dbManager">The dbManager to get the parents from.</param>
        /// <param name="parentId">The parent id.</param>
        /// <param name="defId">The def id.</param>
        /// <returns>
        /// data table rows specifying the relations.
        /// </returns>
        private DataTable GetRelationsForParent_(DB.DBManager dbManager, object parentId, object defId)
        {
            DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            List<DB.IPredicate> predicates = new List<DB.IPredicate>();

            // only relation type
            predicates.Add(DB.PredicateUtils.CreateEqualsPredicate(queryBuilder, DefinitionRelationsColumns.ParentType.ToString(), 0));

            // only with the given parent id
            predicates.Add(DB.PredicateUtils.CreateEqualsPredicate(queryBuilder, DefinitionRelationsColumns.ParentId.ToString(), parentId));

            // only with the container id
            predicates.Add(DB.PredicateUtils.CreateEqualsPredicate(queryBuilder, DefinitionRelationsColumns.ParentContainerId.ToString(), defId));

            DB.IPredicate condition = DB.PredicateUtils.CombinePredicates(queryBuilder, predicates, DB.BinOperators.And);

            DB.ISelect stmt = queryBuilder.Select(
                allDefinitionRelationsColumns_,
                fromDefinitionRelations_, condition, null, null);

            return dbManager.Select(stmt);
        }
        #endregion // Methods
    }
}
