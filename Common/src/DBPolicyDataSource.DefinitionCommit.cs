/*
 * Commits policy definitions and their items to the database. Each commit archives the
 * definition's current row and inserts a new row with a higher revision. Item additions, edits and
 * removals are gathered as statements and sent in bulk: updates, then inserts, then relation
 * deletes. Item trees are walked depth first through PrepareDefItemStatements_. While they are
 * walked, a `definitions` map keeps each committed definition with its next free item id, and
 * `handledItems` records each item already written, keyed by definition id and item id. Relations
 * are set only after the tree pass, once new items have ids.
 */
using System;
namespace Caltavex
{
    /// <summary>
    /// Implements a <see cref="IPolicyDataSource"/> using  a DB.
    /// </summary>
    public partial class DBPolicyDataSource : IPolicyDataSource, IDefinitionDataSource, IApplicationInfoDataSource, System.IDisposable, Caltavex.Common.Policy.IDefinitionToRevisionDS
    {
        #region Private functions

        #region Insertion functions

        /// <summary>
        /// Inserts a new definition row built from templateDef and returns the new definition
        /// object. When the name is taken, it throws unless allowRenaming is set, in which case
        /// templateDef itself is renamed. A built-in definition with a reserved name gets that
        /// name's reserved id. Any other definition gets idHint plus one, or, when idHint is
        /// ulong.MaxValue, the highest custom id plus one. The new definition starts at revision 0.
        /// Built-in definitions then get their added items, and custom definitions with a
        /// TemplateId get a copy of every template item.
        /// </summary>
        private Caltavex.Common.Policy.Inspector.PolicyDefinition CreateDef_(Caltavex.Utils.DB.DBManager dbManager, Caltavex.Common.Policy.Inspector.PolicyDefinition templateDef, bool checkOut, ulong idHint, bool allowRenaming)
        {
            Caltavex.Utils.DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            // This name check runs before the reserved-name check below, so a renamed definition
            // is tested for reservation under its new name.
            if (IsDefNameUsed_(templateDef.Name, dbManager))
            {
                if (!allowRenaming)
                {
                    tracer_.Warning("Failed to create definition since its name '{0}' is already used", templateDef.Name);
                    throw new Caltavex.Utils.Exceptions.SOperationAbortedException(Utils.Exceptions.Errors.ERR_POLICY_NAME_ALREADY_IN_USE, templateDef.Name);
                }
                templateDef.Name = GenerateUnusedDefName_(templateDef.Name, dbManager);
            }
            ulong newId;
            // The reserved-id path is taken only when both conditions hold: the definition is
            // built-in and its name is reserved. A custom definition with a reserved name enters
            // this branch and is rejected just below.
            if (!templateDef.BuiltIn || !IsDefNameReserved_(templateDef.Name))
            {
                // The id is computed before the reserved-name check, so the lookup may run even
                // when the call then throws. ulong.MaxValue acts as the "no hint" value.
                newId = ((ulong.MaxValue == idHint) ? GetMaxId_(fromDefinitions_, GetCustomDefIdConstraint_(queryBuilder), dbManager) : idHint);

                if (IsDefNameReserved_(templateDef.Name))
                {
                    tracer_.Warning("Failed to create custom definition since its name '{0}' is reserved", templateDef.Name);
                    throw new Caltavex.Utils.Exceptions.SOperationAbortedException(Utils.Exceptions.Errors.ERR_POLICY_NAME_RESERVED, templateDef.Name);
                }
                // The increment applies to the hint as well. For example, idHint 41 gives id 42,
                // and a highest custom id of 100 with no hint gives 101.
                ++newId;
            }
            else
            {
                newId = GetDefReservedId_(templateDef.Name);
            }
            // The descriptor is detached before CreateDefinition copies the template, so the copy
            // and its serialized text carry no modifications. It is put back on newDef just before
            // returning.
            Caltavex.Common.Policy.Inspector.DefModifications modifications = templateDef.ModificationsDescriptor;
            templateDef.ModificationsDescriptor = null;
            Caltavex.Common.Policy.Inspector.PolicyDefinition newDef = Caltavex.Common.Policy.Inspector.PolicyDefinition.CreateDefinition(templateDef, newId, 0);
            newDef.LastSaved = GetUniversalTime_();

            newDef.ModificationsDescriptor = null;
            // The row holds the id, revision 0, the serialized definition, the name and the
            // checkOut flag as its checked-out state. It follows the same eight-value shape that
            // CommitDefMetadata_ writes.
            Caltavex.Utils.DB.IInsert statement = queryBuilder.InsertFromValues(POLICY_DEFS_TABLE_NAME, allDefinitionsColumns_,
                new Caltavex.Utils.DB.IValue[] {
                    queryBuilder.Value(newDef.Id),
                    queryBuilder.Value(newDef.Revision),
                    queryBuilder.Value(newDef.ToString()),
                    queryBuilder.Value(newDef.Name),
                    queryBuilder.Value(checkOut),
                    queryBuilder.Value(newDef.BuiltIn),
                    queryBuilder.Value(false),
                    queryBuilder.Value(string.Empty)
                }
            );
            dbManager.Insert(statement);

            // Only built-in definitions take their initial items from the modifications
            // descriptor. Custom definitions ignore it here and copy from the template instead.
            if (newDef.BuiltIn && modifications != null)
            {
                // Item ids continue from the highest id already stored for this definition, or
                // from 0 when it has none. For example, a maximum of 3 gives the added items ids
                // 4, 5 and so on.
                ulong itemMaxId = GetDefItemMaxId_(dbManager, newDef.Id);

                System.Collections.ArrayList insertList = new System.Collections.ArrayList(modifications.AddedItems.Count);
                foreach (Caltavex.Common.Policy.Inspector.DefItem item in modifications.AddedItems)
                {
                    item.LastSaved = GetUniversalTime_();
                    // LastSaved is set on the source item before it is serialized with ToString,
                    // so the new item's text carries the timestamp.
                    Caltavex.Common.Policy.Inspector.DefItem newItem = Caltavex.Common.Policy.Inspector.DefItem.CreateDefItem(++itemMaxId, item.ToString(), newDef, true);
                    insertList.Add(GetDefItemInsert_(queryBuilder, newItem, newDef.Id, newDef.Revision, DefItemActions.ADD));
                }
                if (insertList.Count > 0)
                {
                    dbManager.Insert(queryBuilder.BulkInsert(insertList));
                }
            }
            else if (templateDef.TemplateId != null && !newDef.BuiltIn)
            {
                // For simplicity organize items to list
                System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem> items = new System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem>();
                // GetAllDefItems is called for pages of 1000 items with an increasing page number,
                // until it reports that no more remain. All pages are still gathered into one list
                // before anything is inserted.
                bool more = true;
                uint page = 0;
                uint totalCount;
                while (more)
                {
                    // Retrieve objects  in pages to save memory
                    items.AddRange(GetAllDefItems(dbManager, templateDef.TemplateId, 1000, page++, null, false, true, false, null, out more, out totalCount));
                }
                // TemplateId is cleared on both objects, so the returned definition and the
                // caller's template no longer refer to the template.
                newDef.TemplateId = null;
                templateDef.TemplateId = null;

                // Copied items are renumbered from 1 in template order, independent of their ids
                // in the template.
                ulong myId = 0;
                System.Collections.ArrayList insertList = new System.Collections.ArrayList(items.Count);
                foreach (Caltavex.Common.Policy.Inspector.DefItem item in items)
                {
                    Caltavex.Common.Policy.Inspector.DefItem newItem = Caltavex.Common.Policy.Inspector.DefItem.CreateDefItem(++myId, item.ToString(), newDef, false);
                    newItem.LastSaved = GetUniversalTime_();
                    insertList.Add(GetDefItemInsert_(queryBuilder, newItem, newDef.Id, newDef.Revision, DefItemActions.ADD));
                }
                if (insertList.Count > 0)
                {
                    dbManager.Insert(queryBuilder.BulkInsert(insertList));
                }
            }
            newDef.ModificationsDescriptor = modifications;
            return newDef;
        }

        /// <summary>
        /// Writes every item tree in `trees` through PrepareDefItemStatements_. All trees share one
        /// `definitions` map and one `handledItems` map, so a definition is committed at most once
        /// and an item reachable from several trees is written once. All collected statements are
        /// run in bulk at the end. Returns the roots as rewritten by the preparation, with ids
        /// assigned, in input order.
        /// </summary>
        private System.Collections.Generic.IList<Caltavex.Common.Policy.Inspector.DefItem> CommitItemTrees_(System.Collections.Generic.IList<Caltavex.Common.Policy.Inspector.DefItem> trees, bool release, bool force, Utils.DB.DBManager dbManager)
        {
            System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem> roots = new System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem>(trees.Count);

            Caltavex.Utils.DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            // Maps a definition id, compared through PolicyIdEqualityComparer, to its committed
            // definition and the next item id to hand out in it.
            System.Collections.Generic.IDictionary<object, System.Collections.Generic.KeyValuePair<Caltavex.Common.Policy.Inspector.PolicyDefinition, ulong>> definitions =
                new System.Collections.Generic.Dictionary<object, System.Collections.Generic.KeyValuePair<Caltavex.Common.Policy.Inspector.PolicyDefinition, ulong>>(new Caltavex.Common.Policy.PolicyIdEqualityComparer());

            System.Collections.ArrayList insertStatements = new System.Collections.ArrayList();
            System.Collections.ArrayList updateStatements = new System.Collections.ArrayList();

            // Keys have the form "definitionId-itemId", and values are the original item objects.
            // The value lets a later pass find, by reference, an item that was saved under a new
            // id.
            System.Collections.Generic.IDictionary<string, Caltavex.Common.Policy.Inspector.DefItem> handledItems = new System.Collections.Generic.Dictionary<string, Caltavex.Common.Policy.Inspector.DefItem>();
            foreach (Caltavex.Common.Policy.Inspector.DefItem item in trees)
            {
                roots.Add(PrepareDefItemStatements_(item, definitions, handledItems, insertStatements, updateStatements, dbManager, release, force));
            }

            // Updates run before inserts. An update built for an existing item row is therefore
            // applied before the new row for the same item id and definition id exists.
            if (updateStatements.Count > 0)
            {
                dbManager.Update(queryBuilder.BulkUpdate(updateStatements));
            }
            if (insertStatements.Count > 0)
            {
                dbManager.Insert(queryBuilder.BulkInsert(insertStatements));
            }
            return roots;
        }

        /// <summary>
        /// Runs the import counterpart of CommitItemTrees_, calling PrepareDefItemImportStatements_
        /// with the import settings in place of the release and force flags. It returns the
        /// rewritten roots. It also outputs a map from each handledItems key to the entry of the
        /// item stored under it.
        /// </summary>
        private System.Collections.Generic.IList<Caltavex.Common.Policy.Inspector.DefItem> ImportItemTrees_(System.Collections.Generic.IList<Caltavex.Common.Policy.Inspector.DefItem> trees, Utils.DB.DBManager dbManager, Caltavex.Common.Policy.ImportSettingsMap importSettingsMap, out System.Collections.Generic.IDictionary<string, string> oldToNewEntries)
        {
            System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem> roots = new System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem>(trees.Count);

            Caltavex.Utils.DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            System.Collections.Generic.IDictionary<object, System.Collections.Generic.KeyValuePair<Caltavex.Common.Policy.Inspector.PolicyDefinition, ulong>> definitions = new System.Collections.Generic.Dictionary<object, System.Collections.Generic.KeyValuePair<Caltavex.Common.Policy.Inspector.PolicyDefinition, ulong>>(new Caltavex.Common.Policy.PolicyIdEqualityComparer());

            System.Collections.ArrayList insertStatements = new System.Collections.ArrayList();
            System.Collections.ArrayList updateStatements = new System.Collections.ArrayList();

            System.Collections.Generic.IDictionary<string, Caltavex.Common.Policy.Inspector.DefItem> handledItems = new System.Collections.Generic.Dictionary<string, Caltavex.Common.Policy.Inspector.DefItem>();
            foreach (Caltavex.Common.Policy.Inspector.DefItem item in trees)
            {
                roots.Add(PrepareDefItemImportStatements_(item, definitions, handledItems, insertStatements, updateStatements, dbManager, importSettingsMap));
            }

            if (updateStatements.Count > 0)
            {
                dbManager.Update(queryBuilder.BulkUpdate(updateStatements));
            }
            if (insertStatements.Count > 0)
            {
                dbManager.Insert(queryBuilder.BulkInsert(insertStatements));
            }

            // This is built after the statements have run. Each handled item's entry is read into
            // the map, and then removed from that item's PrivateInfo by
            // RemoveEntryFromPrivateField_.
            oldToNewEntries = new System.Collections.Generic.Dictionary<string, string>(handledItems.Count);
            foreach (string key in handledItems.Keys)
            {
                oldToNewEntries.Add(key, handledItems[key].Entry.ToString());
                // remove the entry from the item's private field.
                handledItems[key].PrivateInfo = RemoveEntryFromPrivateField_(handledItems[key].PrivateInfo);

            }

            return roots;
        }


        /// <summary>
        /// Commits one definition: first a new revision row through CommitDefMetadata_, then its
        /// pending item changes. Added items get ids after the stored maximum. For example, a
        /// maximum of 7 and two additions give ids 8 and 9. Edited items get an EDIT row plus an
        /// update of their existing row. Removed items go through DeleteDefItem_, and the call
        /// throws when one cannot be deleted unless lazyDependantsCheck is set. Returns the same
        /// def object.
        /// </summary>
        internal Caltavex.Common.Policy.Inspector.PolicyDefinition CommitDef_(Caltavex.Common.Policy.Inspector.PolicyDefinition def, bool release, bool force, Utils.DB.DBManager defsDbManager, bool lazyDependantsCheck)
        {
            // The metadata commit runs first, so def.Revision already holds the new revision when
            // the item rows below are built with it.
            CommitDefMetadata_(release, force, defsDbManager, def);
            if (def.ModificationsDescriptor != null)
            {
                ulong itemMaxId = GetDefItemMaxId_(defsDbManager, def.Id);

                
                System.Collections.ArrayList insertStatements = new System.Collections.ArrayList(def.ModificationsDescriptor.AddedItems.Count + def.ModificationsDescriptor.EditedItems.Count + def.ModificationsDescriptor.RemovedItems.Count);
                System.Collections.ArrayList updateStatements = new System.Collections.ArrayList(def.ModificationsDescriptor.EditedItems.Count + def.ModificationsDescriptor.RemovedItems.Count);

                Caltavex.Utils.DB.IQueryBuilder queryBuilder = defsDbManager.QueryBuilder;

                foreach (Caltavex.Common.Policy.Inspector.DefItem item in def.ModificationsDescriptor.AddedItems)
                {
                    item.LastSaved = GetUniversalTime_();
                    // The new item is created from the serialized text of the added item and takes
                    // the definition's built-in flag. The original object in AddedItems keeps its
                    // old id.
                    Caltavex.Common.Policy.Inspector.DefItem newItem = Caltavex.Common.Policy.Inspector.DefItem.CreateDefItem(++itemMaxId, item.ToString(), def, def.BuiltIn);
                    insertStatements.Add(GetDefItemInsert_(queryBuilder, newItem, def.Id, def.Revision, DefItemActions.ADD));
                }
                foreach (Caltavex.Common.Policy.Inspector.DefItem item in def.ModificationsDescriptor.EditedItems)
                {
                    item.LastSaved = GetUniversalTime_();

                    // Each edited item yields two statements: an EDIT insert carrying its current
                    // content, and an update addressed by its id and definition id.
                    insertStatements.Add(GetDefItemInsert_(queryBuilder, item, def.Id, def.Revision, DefItemActions.EDIT));
                    updateStatements.Add(GetDefItemUpdate_(queryBuilder, item.Id, def.Id));
                }
                {
                    System.Collections.Generic.Dictionary<ulong, Caltavex.Utils.DB.IDeleteWhere> relationIdToDeleteStatement = new System.Collections.Generic.Dictionary<ulong, Caltavex.Utils.DB.IDeleteWhere>();
                    {
                        System.Collections.Generic.Dictionary<ulong, uint> handledDefs = new System.Collections.Generic.Dictionary<ulong, uint>();
                        // Seeded with this definition and its already incremented revision, so
                        // DeleteDefItem_ treats it as handled.
                        handledDefs.Add(System.Convert.ToUInt64(def.Id), System.Convert.ToUInt32(def.Revision));
                        foreach (Caltavex.Common.Policy.Inspector.DefItem item in def.ModificationsDescriptor.RemovedItems)
                        {
                            item.AllowOnlyDirectDeletion = false;
                            // The throw happens while statements are still only collected, before
                            // any item statement below is run. The metadata commit above has
                            // already been written by then.
                            if (!DeleteDefItem_(item, updateStatements, insertStatements, relationIdToDeleteStatement, lazyDependantsCheck, handledDefs, defsDbManager)
                                && !lazyDependantsCheck)
                            {
                                throw new Utils.Exceptions.SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.ERR_CANT_DELETE_ITEM_BECAUSE_IT_IS_USED_BY_OTHER_ITEMS_OR_IS_BUILT_IN,
                                   "Cannot delete item with id {0} from definition {1} because it is used by other items or built-in", item.Id.ToString(), def.Id.ToString());
                            }
                        }
                        if (updateStatements.Count > 0)
                        {
                            defsDbManager.Update(queryBuilder.BulkUpdate(updateStatements));
                        }
                        if (insertStatements.Count > 0)
                        {
                            defsDbManager.Insert(queryBuilder.BulkInsert(insertStatements));
                        }
                        // The deletes keyed by relation id go last, after the item updates and
                        // inserts. Keying by id means each relation is deleted once, even when
                        // several removals reach it.
                        if (relationIdToDeleteStatement.Keys.Count > 0)
                        {
                            Caltavex.Utils.DB.IDeleteWhere[] toDelete = new Caltavex.Utils.DB.IDeleteWhere[relationIdToDeleteStatement.Keys.Count];
                            relationIdToDeleteStatement.Values.CopyTo(toDelete, 0);
                            defsDbManager.Delete(queryBuilder.BulkDelete(toDelete));
                        }
                    }
                }
            }
            return def;
        }

        /// <summary>
        /// Checks whether anything still depends on the definition, by reading the relations in
        /// which it is the child and passing them to HasDependants_.
        /// </summary>
        private bool DefHasDependants_(object defId, Utils.DB.DBManager dbManager, System.Collections.Generic.IDictionary<ulong, Caltavex.Utils.DB.IDeleteWhere> relationIdToDeleteStatement, bool lazyDependantsCheck)
        {
            Caltavex.Utils.ArgumentGuard.NotNull(defId);

            using (System.Data.DataTable relationsDs = GetRelationsForChild_(dbManager, defId))
            {
                return HasDependants_(relationsDs, dbManager, relationIdToDeleteStatement, lazyDependantsCheck);
            }
        }

        /// <summary>
        /// Same check as DefHasDependants_, for one item within a definition. A null item id
        /// returns false without querying.
        /// </summary>
        private bool ItemHasDependants_(object itemId, object defId, Utils.DB.DBManager dbManager, System.Collections.Generic.IDictionary<ulong, Caltavex.Utils.DB.IDeleteWhere> relationIdToDeleteStatement, bool lazyDependantsCheck)
        {
            Caltavex.Utils.ArgumentGuard.NotNull(defId);

            if (itemId == null)
            {
                return false;
            }

            using (System.Data.DataTable relationsDs = GetRelationsForChild_(dbManager, itemId, defId))
            {
                return HasDependants_(relationsDs, dbManager, relationIdToDeleteStatement, lazyDependantsCheck);
            }
        }

        /// <summary>
        /// Decides whether relations in which something is the child block its deletion. With no
        /// rows, nothing blocks. In lazy mode, more than one row blocks without inspecting them.
        /// Otherwise each relation not already scheduled for deletion blocks when its parent is a
        /// DLP policy or is marked for direct deletion only. It also blocks when the parent item
        /// itself has dependants, which is checked recursively up the chain. For example, item A
        /// used only by item B, where nothing uses B, is not blocked.
        /// </summary>
        private bool HasDependants_(System.Data.DataTable relationsTable, Utils.DB.DBManager dbManager, System.Collections.Generic.IDictionary<ulong, Caltavex.Utils.DB.IDeleteWhere> relationIdToDeleteStatement, bool lazyDependantsCheck)
        {
            if (relationsTable.Rows.Count == 0)
            {
                return false;
            }
            if (lazyDependantsCheck && relationsTable.Rows.Count > 1)
            {
                return true;
            }

            // Relations already in relationIdToDeleteStatement are skipped, since they are being
            // removed in the same commit.
            foreach (System.Data.DataRow relationRow in relationsTable.Rows)
            {
                if (!relationIdToDeleteStatement.ContainsKey(System.Convert.ToUInt64(relationRow[DefinitionRelationsColumns.Id.ToString()])))
                {
                    DefinitionRelationTypes parentType = (DefinitionRelationTypes)System.Convert.ToInt32(relationRow[DefinitionRelationsColumns.ParentType.ToString()]);

                    // A parent that is neither an item nor a definition always blocks the deletion.
                    if (parentType == DefinitionRelationTypes.DlpPolicy)
                    {
                        return true;
                    }


                    if (System.Convert.ToBoolean(relationRow[DefinitionRelationsColumns.ParentOnlyDirectDelete.ToString()]))
                    {
                        return true;
                    }

                    object parentId = relationRow[DefinitionRelationsColumns.ParentId.ToString()];
                    object parentDefId = relationRow[DefinitionRelationsColumns.ParentContainerId.ToString()];

                    // The parent's container id is used as its definition id, so the recursion
                    // looks up the relations that point at that parent item.
                    if (ItemHasDependants_(parentId, parentDefId, dbManager, relationIdToDeleteStatement, lazyDependantsCheck))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Commits a set of definitions edited as part of a policy. Each definition gets a new
        /// revision, and its removals are written straight away using the lazy dependants check.
        /// Its added and edited items are gathered as tree roots. All roots are then written
        /// together, through the import path when `importing` is set and through CommitItemTrees_
        /// otherwise. Relations from policyId to the saved roots are set last. oldToNewEntries
        /// stays null unless importing. Returns `defs` itself.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, Caltavex.Common.Policy.Inspector.PolicyDefinition> CommitDefsOfTrees_(System.Collections.Generic.IDictionary<string, Caltavex.Common.Policy.Inspector.PolicyDefinition> defs, bool release, bool force, Utils.DB.DBManager defsDbManager, object policyId, bool importing, Caltavex.Common.Policy.ImportSettingsMap importSettingsMap, out System.Collections.Generic.IDictionary<string, string> oldToNewEntries)
        {
            oldToNewEntries = null;
            System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem> roots = new System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem>();
            foreach (Caltavex.Common.Policy.Inspector.PolicyDefinition def in defs.Values)
            {
                CommitDefMetadata_(release, force, defsDbManager, def);
                if (def.ModificationsDescriptor != null)
                {
                    if (def.ModificationsDescriptor.RemovedItems.Count > 0)
                    {
                        System.Collections.ArrayList insertStatements = new System.Collections.ArrayList(def.ModificationsDescriptor.RemovedItems.Count);
                        System.Collections.ArrayList updateStatements = new System.Collections.ArrayList(def.ModificationsDescriptor.RemovedItems.Count);
                        System.Collections.Generic.Dictionary<ulong, Caltavex.Utils.DB.IDeleteWhere> relationIdToDeleteStatement = new System.Collections.Generic.Dictionary<ulong, Caltavex.Utils.DB.IDeleteWhere>();

                        System.Collections.Generic.Dictionary<ulong, uint> handledDefs = new System.Collections.Generic.Dictionary<ulong, uint>();
                        handledDefs.Add(System.Convert.ToUInt64(def.Id), System.Convert.ToUInt32(def.Revision));

                        foreach (Caltavex.Common.Policy.Inspector.DefItem item in def.ModificationsDescriptor.RemovedItems)
                        {
                            // Removals here always use the lazy check. The result is not tested,
                            // so an item that cannot be deleted does not stop the commit.
                            DeleteDefItem_(item, updateStatements, insertStatements, relationIdToDeleteStatement, true, handledDefs, defsDbManager);
                        }

                        Caltavex.Utils.DB.IQueryBuilder queryBuilder = defsDbManager.QueryBuilder;
                        if (updateStatements.Count > 0)
                        {
                            defsDbManager.Update(queryBuilder.BulkUpdate(updateStatements));
                        }
                        if (insertStatements.Count > 0)
                        {
                            defsDbManager.Insert(queryBuilder.BulkInsert(insertStatements));
                        }
                        if (relationIdToDeleteStatement.Keys.Count > 0)
                        {
                            Caltavex.Utils.DB.IDeleteWhere[] toDelete = new Caltavex.Utils.DB.IDeleteWhere[relationIdToDeleteStatement.Keys.Count];
                            relationIdToDeleteStatement.Values.CopyTo(toDelete, 0);
                            defsDbManager.Delete(queryBuilder.BulkDelete(toDelete));
                        }
                    }
                    // Added items are queued before edited ones, so the tree pass gives ids to new
                    // items before it meets the edited items that may reference them.
                    OrganizeRoots_(roots, def, def.ModificationsDescriptor.AddedItems);
                    OrganizeRoots_(roots, def, def.ModificationsDescriptor.EditedItems);
                }
            }

            if (importing)
            {
                // Both tree writers return a List, so the cast keeps `roots` non-null.
                roots = ImportItemTrees_(roots, defsDbManager, importSettingsMap, out oldToNewEntries) as System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem>;
            }
            else
            {
                roots = CommitItemTrees_(roots, release, force, defsDbManager) as System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem>;
            }

            // Now, after all items have been saved, and ids assigned we may use the results we recived from CommitItemTrees in our relation code
            SetRelations_(policyId, roots, defsDbManager);

            return defs;
        }

        /// <summary>
        /// Points each item back at `def` before adding it to the roots. PrepareDefItemStatements_
        /// reads the definition through item.Definition.
        /// </summary>
        private static void OrganizeRoots_(System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.DefItem> roots, Caltavex.Common.Policy.Inspector.PolicyDefinition def, System.Collections.Generic.IEnumerable<Caltavex.Common.Policy.Inspector.DefItem> items)
        {
            foreach (Caltavex.Common.Policy.Inspector.DefItem item in items)
            {
                item.Definition = def;
                roots.Add(item);
            }
        }

        /// <summary>
        /// Writes a new revision of a definition's row. It reads the current non-archived row,
        /// applies the revision and rename checks, and archives that row. It then inserts a new row
        /// whose revision is the stored one plus one, and copies that revision into def.Revision.
        /// The row is checked out unless `release` is set. Item rows are not touched.
        /// </summary>
        private void CommitDefMetadata_(bool release, bool force, Caltavex.Utils.DB.DBManager defsDbManager, Caltavex.Common.Policy.Inspector.PolicyDefinition def)
        {
            // The descriptor is detached for the length of the method, so the text written by
            // def.ToString(true) is produced without it. It is put back at the end.
            Caltavex.Common.Policy.Inspector.DefModifications modifications = def.ModificationsDescriptor;
            def.ModificationsDescriptor = null;
            Caltavex.Utils.DB.IQueryBuilder queryBuilder = defsDbManager.QueryBuilder;
            Caltavex.Utils.DB.ISelect select = queryBuilder.Select(revNameColumns_, fromDefinitions_,
                GetIdNonArchivedPredicate_(queryBuilder, def.Id)
            );
            System.Data.DataTable dsRevision = defsDbManager.Select(select);
            // No current non-archived row means the definition does not exist for committing, so
            // the call throws.
            if (dsRevision.Rows.Count == 0)
            {
                tracer_.Warning("CommitDef failed to find def {0}", def.Id);
                throw new Caltavex.Utils.Exceptions.SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.ERR_POLICY_DOES_NOT_EXIST, def.Id);
            }
            uint currentRevision = System.Convert.ToUInt32(dsRevision.Rows[0][0]);

            // A stale revision is accepted only with force or the skipDefRevisionValidation_
            // setting. An equal or higher revision always passes.
            if (def.Revision < currentRevision)
            {
                if (force)
                {
                    tracer_.Info("The revision in the DB is higher than the one being saved - we allow it because force is set to true.");
                }
                else if (skipDefRevisionValidation_)
                {
                    tracer_.Info("The revision in the DB is higher than the one being saved - we allow it because the configuration says so.");
                }
                else
                {
                    tracer_.Warning("CommitDef failed to commit def {0} with revision {1} because current revision is {2}", def.Id, def.Revision, currentRevision);
                    throw new Caltavex.Utils.Exceptions.SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.ERR_POLICY_AND_DB_REVISION_MISMATCH, currentRevision);
                }
            }
            // A rename is rejected only when the name actually changes and another definition
            // already uses it. Keeping the current name is never rejected.
            string currentName = System.Convert.ToString(dsRevision.Rows[0][1]);
            if (currentName != def.Name && IsDefNameUsed_(def.Name, defsDbManager))
            {
                tracer_.Warning("CommitDef failed to rename def {0} to {1} because it is already used by another definition", def.Id, def.Name);
                throw new Caltavex.Utils.Exceptions.SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.ERR_POLICY_NAME_ALREADY_IN_USE, def.Name);
            }


            // The new revision comes from the database, not from def. For example, a stored
            // revision of 5 with def at 3 and force set gives revision 6.
            def.Revision = ++currentRevision;
            def.LastSaved = GetUniversalTime_();
            System.Collections.IList captionValues = new System.Collections.ArrayList();
            // The update archives the current row, clears its checked-out state and empties its
            // Feature column.
            captionValues.Add(GetColumnAssignment_(PoliciesTablesColumns.IsCheckedOut, false));
            // empty the feature because if this was a feature and it was committed its no longer one (the new def will be without it because that's its job
            captionValues.Add(GetColumnAssignment_(PoliciesTablesColumns.Feature, ""));

            captionValues.Add(GetColumnAssignment_(PoliciesTablesColumns.Archived, true));
            Caltavex.Utils.DB.IUpdateFromValues updateRev = queryBuilder.UpdateFromValues(
                       POLICY_DEFS_TABLE_NAME,
                       captionValues,
                       GetIdNonArchivedPredicate_(queryBuilder, def.Id)
                       );
            // The archive step runs before the insert and uses the same id and non-archived
            // predicate as the select. It therefore reaches only the rows that existed before this
            // commit, never the one inserted next.
            defsDbManager.Update(updateRev);

            Caltavex.Utils.DB.IInsert newRev = queryBuilder.InsertFromValues(
                    POLICY_DEFS_TABLE_NAME,
                    allDefinitionsColumns_,
                    new Caltavex.Utils.DB.IValue[] {queryBuilder.Value(def.Id),
                                         queryBuilder.Value(def.Revision),
                                         queryBuilder.Value(def.ToString(true)),
                                         queryBuilder.Value(def.Name),
                                         queryBuilder.Value(!release),
                                         queryBuilder.Value(def.BuiltIn),
                                         queryBuilder.Value(false),
                                         queryBuilder.Value(string.Empty)
                                        });
            defsDbManager.Insert(newRev);

            def.ModificationsDescriptor = modifications;
        }

        /// <summary>
        /// Returns the highest item id stored for the definition, or 0 when it has no items,
        /// because MAX returns DBNull then. Callers add one before using the value, so a definition
        /// with no items gets item id 1 first. Any failure, including one from NormalizeId_, is
        /// logged and rethrown as an abort with ERR_DB_ERROR.
        /// </summary>
        private ulong GetDefItemMaxId_(Caltavex.Utils.DB.DBManager dbManager, object defId)
        {
            try
            {
                Caltavex.Utils.DB.IQueryBuilder queryBuilder = dbManager.QueryBuilder;
                Caltavex.Utils.DB.ISelect maxIdStatement = queryBuilder.Select(
                    new Caltavex.Utils.DB.IExpression[] { queryBuilder.FuncMax(queryBuilder.ColumnName(PoliciesTablesColumns.Id.ToString())) },
                    fromDefItems_,
                    GetDefinitionIdsPred_(queryBuilder, defId, null, true)

                    );

                object maxId = dbManager.ExecuteScalar(maxIdStatement);
                // the result may be a short value in which case we cannot conver it to UInt32  directly
                return (maxId.Equals(System.DBNull.Value)) ? 0 : NormalizeId_(maxId);
            }
            catch (System.Exception e)
            {
                tracer_.Error(e, "_GetDefItemMaxId failed");
                throw Utils.Exceptions.SOperationAbortedException.FromException(e, Utils.Exceptions.Errors.ERR_DB_ERROR);
            }
        }

        /// <summary>
        /// Prepares statements for one item and its subtree, depth first. Child items are handled
        /// recursively. Child definitions that are new, or not yet in `definitions`, are created if
        /// needed and committed, and their pending changes are turned into statements. The item's
        /// own definition is committed once per call chain. The item then gets an ADD row with the
        /// next free id, or an EDIT row plus an update. Its relations are reset to its children.
        /// Returns the item to store in the parent, which may be a new object carrying the assigned
        /// id.
        /// </summary>
        private Caltavex.Common.Policy.Inspector.DefItem PrepareDefItemStatements_(Caltavex.Common.Policy.Inspector.DefItem obj, System.Collections.Generic.IDictionary<object, System.Collections.Generic.KeyValuePair<Caltavex.Common.Policy.Inspector.PolicyDefinition, ulong>> definitions,
            System.Collections.Generic.IDictionary<string, Caltavex.Common.Policy.Inspector.DefItem> handledItems, System.Collections.ArrayList insertStatements, System.Collections.ArrayList updateStatements, Caltavex.Utils.DB.DBManager dbManager, bool release, bool force)
        {
            // we may get the same item twice - once in pass 1 and once in pass2 (vertically for instance, an item can be a child of an item from a lower definition AND a parent of an item from a higher one).
            // there is no point going over items we already handled.
            // newly created items have no id therefore we cannot use it
            if (obj.Id != null && handledItems.ContainsKey(obj.Definition.Id + "-" + obj.Id))
            {
                return obj;
            }

            // The item's definition id is read before the children are handled, because
            // obj.Definition may be replaced later in the method.
            object defId = obj.Definition.Id;
            ulong itemMaxId;
            if (obj.Children != null)
            {
                // Keys are copied first because the loop writes replacement values back into
                // obj.Children.
                System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>(obj.Children.Keys);
                foreach (string key in keys) // keys may change
                {
                    Caltavex.Common.Policy.Inspector.IDefItemNode child = obj.Children[key];
                    if (child.ObjType == Caltavex.Common.Policy.Inspector.DefObjType.DefItem)
                    {
                        Caltavex.Common.Policy.Inspector.DefItem defItemChild = child as Caltavex.Common.Policy.Inspector.DefItem;

                        obj.Children[key] = PrepareDefItemStatements_(defItemChild, definitions, handledItems, insertStatements, updateStatements, dbManager, release, force);
                    }
                    else
                    {
                        Caltavex.Common.Policy.Inspector.PolicyDefinition defChild = child as Caltavex.Common.Policy.Inspector.PolicyDefinition;

                        // A child definition that is already in `definitions` was committed
                        // earlier in this pass. It is left as it is, and the child entry is not
                        // replaced.
                        if (defChild.Id == null || !definitions.ContainsKey(defChild.Id))
                        {

                            Caltavex.Common.Policy.Inspector.DefModifications  modifications = defChild.ModificationsDescriptor;
                            // The descriptor is detached, so CreateDef_ and CommitDef_ write only
                            // the definition row and skip its items. The changes are written by
                            // the statements built below instead.
                            defChild.ModificationsDescriptor = null;
                            if (defChild.Id == null)
                            {
                                // A new child definition is created unchecked-out, gets an id from
                                // the custom maximum, and is renamed if its name is taken.
                                defChild = CreateDef_(dbManager, defChild, false, System.UInt64.MaxValue, true);
                            }
                            defChild = CommitDef_(defChild, release, force, dbManager, true);
                            obj.Children[key] = defChild;

                            // The stored item maximum is read after the commits, so ids for added
                            // items continue after existing rows.
                            itemMaxId = GetDefItemMaxId_(dbManager, defChild.Id);
                            // A definition with no pending changes is still registered, with the
                            // next free id, so later items in it continue the numbering.
                            if (modifications == null)
                            {
                                definitions[defChild.Id] = new System.Collections.Generic.KeyValuePair<Caltavex.Common.Policy.Inspector.PolicyDefinition, ulong>(defChild, ++itemMaxId);
                                continue;
                            }
                            foreach (Caltavex.Common.Policy.Inspector.DefItem item in modifications.AddedItems)
                            {
                                item.LastSaved = GetUniversalTime_();
                                // Each added item is renumbered in order. For example, a maximum
                                // of 4 gives 5 and 6 to two additions.
                                Caltavex.Common.Policy.Inspector.DefItem addedItem = Caltavex.Common.Policy.Inspector.DefItem.CreateDefItem(++itemMaxId, item, defChild, item.BuiltIn);
                                insertStatements.Add(GetDefItemInsert_(dbManager.QueryBuilder, addedItem, defChild.Id, defChild.Revision, DefItemActions.ADD));
                                // The key uses the new id but stores the original item. Later,
                                // when that original is met as a non-dirty item with a null id,
                                // its saved id can be recovered by a reference lookup.
                                handledItems.Add(defChild.Id + "-" + addedItem.Id, item);
                            }
                            // The next free id is stored after the added items are numbered, so
                            // items handled later in this definition continue from it.
                            definitions[defChild.Id] = new System.Collections.Generic.KeyValuePair<Caltavex.Common.Policy.Inspector.PolicyDefinition, ulong>(defChild, ++itemMaxId);

                            foreach (Caltavex.Common.Policy.Inspector.DefItem item in modifications.EditedItems)
                            {
                                item.LastSaved = GetUniversalTime_();
                                // Edited and removed items of child definitions go into the shared
                                // statement lists, which run when the caller finishes. Only the
                                // relation deletes below run right away.
                                updateStatements.Add(GetDefItemUpdate_(dbManager.QueryBuilder, item.Id, defChild.Id));
                                insertStatements.Add(GetDefItemInsert_(dbManager.QueryBuilder, item, defChild.Id, defChild.Revision, DefItemActions.EDIT));
                                handledItems.Add(defChild.Id + "-" + item.Id, item);
                            }
                            System.Collections.Generic.Dictionary<ulong, Caltavex.Utils.DB.IDeleteWhere> relationIdToDeleteStatement = new System.Collections.Generic.Dictionary<ulong, Caltavex.Utils.DB.IDeleteWhere>();
                            System.Collections.Generic.Dictionary<ulong, uint> handledDefs = new System.Collections.Generic.Dictionary<ulong, uint>();
                            handledDefs.Add(System.Convert.ToUInt64(defChild.Id), System.Convert.ToUInt32(defChild.Revision));
                            foreach (Caltavex.Common.Policy.Inspector.DefItem item in modifications.RemovedItems)
                            {
                                DeleteDefItem_(item, updateStatements, insertStatements, relationIdToDeleteStatement, true, handledDefs, dbManager);
                                handledItems.Add(defChild.Id + "-" + item.Id, item);
                            }
                            if (relationIdToDeleteStatement.Keys.Count > 0)
                            {
                                Caltavex.Utils.DB.IDeleteWhere[] toDelete = new Caltavex.Utils.DB.IDeleteWhere[relationIdToDeleteStatement.Keys.Count];
                                relationIdToDeleteStatement.Values.CopyTo(toDelete, 0);
                                dbManager.Delete(dbManager.QueryBuilder.BulkDelete(toDelete));
                            }
                            // The original descriptor object is put back and then cleared, so the
                            // caller's definition no longer reports these changes as pending.
                            defChild.ModificationsDescriptor = modifications;
                            defChild.ModificationsDescriptor.Clear();
                        }
                    }
                }
            }

            Caltavex.Common.Policy.Inspector.PolicyDefinition newDef;
            // The item's definition is committed only the first time it is met in this pass. On
            // later visits, the committed object and the next free id come from the map.
            if (!definitions.ContainsKey(defId))
            {
                Caltavex.Common.Policy.Inspector.PolicyDefinition origDef = obj.Definition;
                Caltavex.Common.Policy.Inspector.DefModifications  modifications = origDef.ModificationsDescriptor;
                origDef.ModificationsDescriptor = null;
                // CommitDef_ returns the object it was given, so newDef is origDef. Its descriptor
                // is detached only for the call.
                newDef = CommitDef_(origDef, release, force, dbManager, true);
                origDef.ModificationsDescriptor = modifications;
                itemMaxId = GetDefItemMaxId_(dbManager, defId);
                definitions[defId] = new System.Collections.Generic.KeyValuePair<Caltavex.Common.Policy.Inspector.PolicyDefinition, ulong>(newDef, ++itemMaxId);
            }
            else
            {
                // Later items reuse the stored next id, and obj is pointed at the definition
                // committed earlier.
                itemMaxId = definitions[defId].Value;
                newDef = definitions[defId].Key;
                obj.Definition = newDef;
            } 

            DefItemActions action = DefItemActions.EDIT;

            // if the item has not been changed (a result of adding a dependent def that points to it) just use send it down the recursion with the new id
            obj.LastSaved = GetUniversalTime_();
            Caltavex.Common.Policy.Inspector.DefItem newItem = obj;

            // A clean item without an id is an added item already saved under a child definition.
            // Its key's id part is parsed back, and a copy carrying that id is returned without
            // writing anything. For example, the key "12-8" gives id 8.
            if (!obj.IsDirty && obj.Id == null)
            {
                foreach (string  currentKey in handledItems.Keys)
                {
                    if (System.Object.ReferenceEquals(handledItems[currentKey], obj))
                    {
                        string currentId = currentKey.Split('-')[1];
                        return Caltavex.Common.Policy.Inspector.DefItem.CreateDefItem(Convert.ToUInt64(currentId), obj, newDef, obj.BuiltIn);
                    }
                }

                // This cannot happen
                throw new Utils.Exceptions.SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.ERR_GENERAL, "Reached unexpected scenario - if an item is not dirty and has null id it must have been already saved");
            } 

            // A new item takes the next free id, and the stored value advances. For example, a
            // stored 9 gives the item 9 and leaves 10.
            if (obj.Id == null)
            {
                newItem = Caltavex.Common.Policy.Inspector.DefItem.CreateDefItem(itemMaxId, obj, newDef, obj.BuiltIn);
                definitions[defId] = new System.Collections.Generic.KeyValuePair<Caltavex.Common.Policy.Inspector.PolicyDefinition, ulong>(definitions[defId].Key, ++itemMaxId);

                action = DefItemActions.ADD;
            }
            else
            {
                // An existing item gets an update for its current row and then an EDIT insert, the
                // same pair CommitDef_ builds for edits.
                updateStatements.Add(GetDefItemUpdate_(dbManager.QueryBuilder, newItem.Id, defId));
            }
            insertStatements.Add(GetDefItemInsert_(dbManager.QueryBuilder, newItem, defId, newDef.Revision, action));
            // The item is recorded after its row is queued. A later visit in this pass then
            // returns at the early check instead of writing it twice.
            handledItems.Add(newItem.Definition.Id + "-" + newItem.Id, obj);

            // Relations are rebuilt after the children have been replaced, so they refer to the
            // children's committed objects and ids.
            ClearRelations_(newItem, dbManager);
            SetRelations_(newItem, newItem.Children, dbManager);

            // Both flags are cleared because newItem may be a separate object from obj.
            obj.IsDirty = false;
            newItem.IsDirty = false;
            return newItem;
        }

        /// <summary>
        /// Appends "$" and the entry to the private field, unless the field already contains a "$",
        /// in which case it is returned unchanged. For example, "abc" with "E1" gives "abc$E1".
        /// </summary>
        static private string EmbedEntryToPrivateField_(string privateField, string entry)
        {

            if (privateField.IndexOf("$") >= 0)
            {
                return privateField;  // already embedded
            }

            return privateField + "$" + entry;
        }

        static private string ExtractEntryFromPrivateField_(string privateField)
        {

            // Takes the text after the last "$". With no "$" in the field, LastIndexOf gives -1,
            // so the whole string is returned.
            return privateField.Substring(privateField.LastIndexOf("$", StringComparison.CurrentCulture) + 1);
        }
        #endregion //Insertion functions

        #endregion //Private functions
    }
}
