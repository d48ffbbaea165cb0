/*
 * Builds the database statements that import and delete definition items, and reads items and
 * definitions back with their children. PrepareDefItemImportStatements_ walks an item tree
 * depth-first. For each item it asks CheckUseExistingItem_ whether a matching server item should
 * be reused. It caches each definition with its next free item id in the caller's definitions map
 * and each finished item in handledItems. Item rows are only appended to the caller's insert and
 * update lists, but relation rows are deleted and written at once through dbManager. FetchDefItem_
 * and AttachItemChildren_ call each other to load a stored item and all its children.
 * DeleteDefItem_ queues REMOVE rows per item and hands definition children to DeleteDef_.
 */
#define _EXPERIMENTAL_

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.DB;
using Caltavex.Utils.Services;
using Caltavex.Utils.Trace;


namespace Caltavex
{
	public partial class DBPolicyDataSource : IPolicyDataSource, IDefinitionDataSource, IApplicationInfoDataSource, IDisposable, Caltavex.Common.Policy.IDefinitionToRevisionDS
	{
		#region static functions

		/// <summary>
		/// Returns the text before the last "$": "a$b$c" gives "a$b", "$x" gives an empty string,
		/// and a string with no "$" is returned unchanged.
		/// </summary>
		private static string RemoveEntryFromPrivateField_(string privateField)
		{
			int index = privateField.LastIndexOf("$");
			if (index < 0)
			{
				return privateField;
			}

			return privateField.Substring(0, index);
		}
		#endregion

		#region Private methods

		// This method will match the definitionItems-structure to match the existing
		// items on the server. It will add statements to the insertStatements or updateStatements-list
		private Common.Policy.Inspector.DefItem PrepareDefItemImportStatements_(Common.Policy.Inspector.DefItem obj, IDictionary<object, KeyValuePair<Common.Policy.Inspector.PolicyDefinition, ulong>> definitions, IDictionary<string, Common.Policy.Inspector.DefItem> handledItems, ArrayList insertStatements, ArrayList updateStatements, DBManager dbManager, Common.Policy.ImportSettingsMap importSettingsMap)
		{
			// handledItems is keyed by ExtractEntryFromPrivateField_ of PrivateInfo, so an item
			// reached twice in the tree is prepared once. On a later visit an item that already
			// has an id is returned as it is, otherwise the item chosen on the first visit is
			// returned.
			string objPrivateField = obj.PrivateInfo;
			if (handledItems.ContainsKey(ExtractEntryFromPrivateField_(objPrivateField)))
			{
				if (null != obj.Id)
				{
					return obj;
				}
				else
				{
					return handledItems[ExtractEntryFromPrivateField_(objPrivateField)];
				}
			}

			Common.Policy.Inspector.DefItem nameIdItem;
			bool useExisting;
			// nameIdItem receives a matching server item, found by id, name or value, and
			// useExisting says whether that server item replaces this one without writing
			// anything.
			CheckUseExistingItem_(obj, dbManager, importSettingsMap, out nameIdItem, out useExisting);

			// Handle children
			if (null != obj.Children && !useExisting)
			{
				// The keys are copied because each DefItem child slot is overwritten with the item
				// the recursion returns, and writing to the dictionary while enumerating its live
				// Keys would break the loop. Children are prepared before their parent so they
				// hold ids when the parent's relations are written. Definition children are left
				// untouched, and a reused item's children are not visited.
				var childrenKeysCopy = new List<string>(obj.Children.Keys);
				foreach (string key in childrenKeysCopy)
				{
					Common.Policy.Inspector.IDefItemNode isItemNode = obj.Children[key];
					if (isItemNode.ObjType == Common.Policy.Inspector.DefObjType.DefItem)
					{
						// Take care of child
						obj.Children[key] = PrepareDefItemImportStatements_(isItemNode as Common.Policy.Inspector.DefItem,
																			definitions, handledItems, insertStatements, updateStatements, dbManager, importSettingsMap);
					}
				}
			}

			// Fetch or create definition
			object defId = obj.Definition.Id;
			Common.Policy.Inspector.PolicyDefinition def;
			ulong maxId;

			// The first time a definition id is seen, the definition is fetched or committed and
			// its highest item id is read. Later visits take both from the cache.
			if (!definitions.ContainsKey(defId))
			{
				if (useExisting)
				{
					// When reusing, the definition is looked up by the name of the existing server
					// item's definition, not by the incoming id.
					def = FetchPolicyDefinition_(dbManager, nameIdItem.Definition.Name);
				}
				else
				{
					// The incoming definition takes the server's current revision and is committed
					// with its ModificationsDescriptor cleared. The descriptor is restored
					// afterwards so the caller's object keeps it.
					Common.Policy.Inspector.PolicyDefinition defForUpdate = obj.Definition;
					def = FetchPolicyDefinition_(dbManager, obj.Definition.Id, null);
					defForUpdate.Revision = def.Revision;
					Common.Policy.Inspector.DefModifications originalModifications = defForUpdate.ModificationsDescriptor;
					defForUpdate.ModificationsDescriptor = null;
					def = CommitDef_(defForUpdate, false, true, dbManager, true);
					defForUpdate.ModificationsDescriptor = originalModifications;
				}

				// The cache stores the next free id, so a highest id of 41 stores 42.
				maxId = GetDefItemMaxId_(dbManager, defId);

				// We do not add the entry to the private field so that it won't cause trouble for clients
				definitions[defId] = new KeyValuePair<Common.Policy.Inspector.PolicyDefinition, ulong>(def, ++maxId);
			}
			else
			{
				// Reuses the cached definition and next id, and points obj at that cached
				// definition object.
				KeyValuePair<Common.Policy.Inspector.PolicyDefinition, ulong> defKV = definitions[defId];
				def = defKV.Key;
				maxId = definitions[defId].Value;

				// The update will be done later
				obj.Definition = def;
			}

			// Start pepering statements
			DefItemActions action = DefItemActions.EDIT;

			obj.LastSaved = GetUniversalTime_();

			Common.Policy.Inspector.DefItem preferredItem = obj;

			// There are three cases. A reused server item is returned as it is. A matched but
			// overwritten item is rebuilt with the server id and obj's content and written as
			// EDIT, and an update first sets Last to false on the current server row. With no
			// match the item is written as ADD.
			if (null != nameIdItem)
			{
				if (useExisting)
				{
					preferredItem = nameIdItem;
				}
				else
				{
					preferredItem = Common.Policy.Inspector.DefItem.CreateDefItem(nameIdItem.Id, obj,
																				  obj.Definition, obj.BuiltIn);
					updateStatements.Add(GetDefItemUpdate_(dbManager.QueryBuilder, preferredItem.Id, defId));

				}
			}
			else
			{
				// Only an item without its own id takes the cached next id, and then the counter
				// moves on: with 42 cached, the item gets 42 and the cache holds 43. An item that
				// already has an id keeps it.
				if (null == preferredItem.Id)
				{
					// Item doesn't exist on server!
					preferredItem = Common.Policy.Inspector.DefItem.CreateDefItem(maxId, obj,
																				  definitions[defId].Key, obj.BuiltIn);

					definitions[defId] = new KeyValuePair<Common.Policy.Inspector.PolicyDefinition, ulong>(
												definitions[defId].Key,
												++maxId
											 );
				}

				action = DefItemActions.ADD;
			}

			// Add throws on a duplicate key; the check at the top of the method prevents this for
			// a key that was already handled.
			handledItems.Add(ExtractEntryFromPrivateField_(obj.PrivateInfo), preferredItem);
			// Do not remove the entry!

			string previousPrivateInfo = obj.PrivateInfo;

			// The entry is stripped from PrivateInfo only while the insert is built; the original
			// value is put back below. Unlike the queued item insert, the relation delete and
			// insert below run against the database immediately.
			if (!useExisting)
			{
				// Now remove the private info and save the assignment
				preferredItem.PrivateInfo = RemoveEntryFromPrivateField_(preferredItem.PrivateInfo);
				// The row takes the revision of the cached definition for this id, which is the
				// revision after any commit above.
				insertStatements.Add(GetDefItemInsert_(dbManager.QueryBuilder, preferredItem, defId,
													   definitions[defId].Key.Revision, action));
				// Clear relations if needed
				ClearRelations_(preferredItem, dbManager);

				// And set relations.
				SetRelations_(preferredItem, preferredItem.Children, dbManager);
			}

			// Both objects now match what will be stored, so both are marked clean.
			obj.IsDirty = false;
			preferredItem.IsDirty = false;

			// The returned item carries the original private info, entry included, because callers
			// put it back into the parent's Children.
			preferredItem.PrivateInfo = previousPrivateInfo;

			return preferredItem;
		}

		/// <summary>
		/// With an id, reuse is considered only when the definition has PreDefinedIds, and the
		/// method returns whether or not a row is found. Without an id, the name check runs first
		/// and the value check second. A value match overwrites existingItem, and useExisting, once
		/// set, stays true. Reuse is chosen when the import settings answer UseExisting for the
		/// collision, or when the server item is built-in and the incoming one is not.
		/// </summary>
		private void CheckUseExistingItem_(Common.Policy.Inspector.DefItem item, DBManager dbManager, Common.Policy.ImportSettingsMap importSettingsMap, out Common.Policy.Inspector.DefItem existingItem, out bool useExisting)
		{
			existingItem = null;
			useExisting = false;

			object defId = item.Definition.Id;
			DefinitionAttributes att = GetDefAttributes_(defId);

			if (null != item.Id)
			{
				if ((att & DefinitionAttributes.PreDefinedIds) != 0)
				{
					// validate is false, so a missing row gives null rather than an exception.
					existingItem = FetchDefItem_(dbManager, item.Definition, item.Id, null, false, false);
					if (null != existingItem)
					{
						useExisting = true;
					}
				}
				return;
			}

			// make sure this definition has id predefines
			if (item.Name.Length > 0 && !item.Name.Equals("")
				&& (att & DefinitionAttributes.UniqueItemNames) != 0)
			{
				IList<object> nameIds = CheckNameExistsInDef_(defId, item.Name, dbManager);
				if (nameIds.Count > 0)
				{
					existingItem = FetchDefItem_(dbManager, item.Definition, nameIds[0], null, false, true);

					if ((Common.Policy.ImportUIResults.UseExisting ==
						 importSettingsMap.GeneralSettings.GetItemNameCollisionAction(item.Definition.Id, item.Name))
							|| (existingItem.BuiltIn && !item.BuiltIn))
					{
						useExisting = true;
					}
				}
			}

			// make sure this definition has value predefines
			if (item.Value.Length > 0 && 0 != (att & DefinitionAttributes.UniqueItemValues))
			{
				uint revision;
				IList<object> valueIds = CheckValueExistsInDef_(defId, item.Value, Common.Policy.Inspector.CompareModes.Equals, dbManager, out revision);
				if (valueIds.Count > 0)
				{
					existingItem = FetchDefItem_(dbManager, item.Definition, valueIds[0], null, false, true);

					if ((Common.Policy.ImportUIResults.UseExisting ==
						 importSettingsMap.GeneralSettings.GetItemValueCollisionAction(defId, item.Value))
							|| (existingItem.BuiltIn && !item.BuiltIn))
					{
						useExisting = true;
					}
				}
			}
		}

		/// <summary>
		/// Loads the definition at the given revision first, which throws NotFound if it is
		/// missing, then fetches the item against it.
		/// </summary>
		private Common.Policy.Inspector.DefItem FetchDefItem_(DBManager dbManager, object definitionId, object itemId, uint? revision, bool storeChildren, bool validate)
		{
			var definition = FetchPolicyDefinition_(dbManager, definitionId, revision);

			return FetchDefItem_(dbManager, definition, itemId, revision, storeChildren, validate);
		}

		/// <summary>
		/// Without a revision, the predicate comes from GetDefinitionIdsPred_ with its last flag
		/// set. With a revision, the item's row whose revision is the largest at or below the given
		/// one is chosen through a MAX subquery: rows at revisions 3, 5 and 8 with revision 6 give
		/// the row at 5.
		/// </summary>
		private Common.Policy.Inspector.DefItem FetchDefItem_(DBManager dbManager, Common.Policy.Inspector.PolicyDefinition definition, object itemId, uint? revision, bool storeChildren, bool validate)
		{
			IQueryBuilder builder = dbManager.QueryBuilder;
			IPredicate pred = null;

			if (!revision.HasValue)
			{
				pred = GetDefinitionIdsPred_(builder, definition.Id, new object[] { itemId }, true);
			}
			else
			{
				IPredicate binaryPred1 = builder.BinaryPred(BinOperators.LessEqual,
															builder.ColumnName(PoliciesTablesColumns.Revision.ToString()),
															builder.Value(revision)
					);

				IPredicate scopePred = PredicateUtils.CombinePredicates(builder, binaryPred1,
														  GetDefinitionIdsPred_(builder, definition.Id, new object[] { itemId }, false),
														  BinOperators.And
					);

				// We wnat the revision to be the maximum in this scope
				IColumnName revisionCol = builder.ColumnName(PoliciesTablesColumns.Revision.ToString());
				ISelect maxIdSelect = builder.Select(new IExpression[] { builder.FuncMax(revisionCol) },
													 fromDefItems_, scopePred);
				pred = PredicateUtils.CombinePredicates(builder,
										  builder.BinaryPred(BinOperators.Equal, revisionCol, maxIdSelect),
										  GetDefinitionIdsPred_(builder, definition.Id, new object[] { itemId }, false),
										  BinOperators.And);
			}

			// Exactly one row is expected. Zero rows give null when validate is false and NotFound
			// otherwise, and more than one row gives SQLError.
			ISelect selDefItem = builder.Select(allDefItemsColumns_, fromDefItems_, pred);

			Common.Policy.Inspector.DefItem ret = null;
			using (DataTable tableItem = dbManager.Select(selDefItem))
			{
				if (tableItem.Rows.Count == 0)
				{
					if (!validate)
					{
						return null;
					}

					tracer_.Error("_FetchDefItem failed to find an item for id {0}, defId {1}", itemId,
								  definition.Id);

					throw new SOperationAbortedException(Errors.NotFound);
				}

				if (tableItem.Rows.Count > 1)
				{
					// We'll handle the situation
					tracer_.Error("_FetchDefItem found {0} items for id {1}, defId {2}. The Select statement was: {3}", tableItem.Rows.Count, itemId, definition.Id, selDefItem);

					throw new SOperationAbortedException(Errors.SQLError);
				}

				DataRow row = tableItem.Rows[0];
				// The item is built from the Id, Info and BuiltIn columns under the given
				// definition object.
				ret = InitDefItem_(row[PoliciesTablesColumns.Id.ToString()], Convert.ToString(row[PoliciesTablesColumns.Info.ToString()]),
						   definition, Convert.ToBoolean(row[PoliciesTablesColumns.BuiltIn.ToString()]), dbManager);

				// The item isn't dirty - it fits the server
				ret.IsDirty = false;

				string childrenStr = Convert.ToString(row[PoliciesTablesColumns.Children.ToString()]);

				// The raw children string is kept on the item only when the caller asks for it;
				// children are loaded either way.
				if (storeChildren)
				{
					ret.ChildrenString = childrenStr;
				}

				// Now get the children
				return AttachItemChildren_(ret, childrenStr, revision.HasValue, storeChildren, dbManager);
			}
		}

		/// <summary>
		/// Parses the stored children string into key-to-entry pairs. Entries with an item id load
		/// as DefItems with validation on, so a missing child throws NotFound. Other entries load
		/// as definitions. With applyRevision each child uses the DefRevision recorded in its
		/// entry, otherwise it uses the current version. The recursion through FetchDefItem_ goes
		/// as deep as the stored tree.
		/// </summary>
		private Common.Policy.Inspector.DefItem AttachItemChildren_(Common.Policy.Inspector.DefItem parent, string childrenStr, bool applyRevision, bool storeChildren,
															DBManager dbManager)
		{
			IDictionary<string, Common.Policy.Inspector.DefinitionEntry> childrenEntries = Common.Policy.Inspector.DefinitionRelationParsers.ParseChildrenString(childrenStr);

			uint? revision = null;
			foreach (string key in childrenEntries.Keys)
			{
				var curEntry = childrenEntries[key];
				if (applyRevision)
				{
					revision = curEntry.DefRevision;
				}

				if (null != curEntry.ItemId)
				{
					parent.Children.Add(key, FetchDefItem_(dbManager, curEntry.DefId, curEntry.ItemId, revision, storeChildren, true));
				}
				else
				{
					parent.Children.Add(key, FetchPolicyDefinition_(dbManager, curEntry.DefId, revision));
				}
			}

			return parent;
		}

		/// <summary>
		/// Selects every item row of one definition at exactly one revision, joining the two
		/// equality tests with a plain And predicate.
		/// </summary>
		private ISelect CreateSelectByDefIdAndRevision_(DBManager dbManager, ulong defId, uint revision)
		{
			IQueryBuilder builder = dbManager.QueryBuilder;
			IPredicate binPred1 = builder.BinaryPred(BinOperators.Equal,
													 builder.ColumnName(PoliciesTablesColumns.DefId.ToString()),
													 builder.Value(defId)
					);
			IPredicate binPred2 = builder.BinaryPred(BinOperators.Equal,
													 builder.ColumnName(PoliciesTablesColumns.Revision.ToString()),
													 builder.Value(revision)
					);
			IPredicate binPred = builder.BinaryPred(BinOperators.And, binPred1, binPred2);
			ISelect selDefItem = builder.Select(this.allDefItemsColumns_, this.fromDefItems_, binPred);

			return selDefItem;
		}

		/// <summary>
		/// Each row becomes a clean item under the result definition and is routed by its Action
		/// column to AddItem, EditItem or RemoveItem. Other action values are skipped. The same
		/// modifications object passed in is returned.
		/// </summary>
		private Common.Policy.Inspector.DefModifications PopulateDefModifications_(DataTable modifiedItems, Common.Policy.Inspector.PolicyDefinition result, Common.Policy.Inspector.DefModifications modifications, DBManager dbManager)
		{
			foreach (DataRow row in modifiedItems.Rows)
			{
				var action = (DefItemActions)Convert.ToInt32(row[PoliciesTablesColumns.Action.ToString()]);
				Common.Policy.Inspector.DefItem item = InitDefItem_(row[PoliciesTablesColumns.Id.ToString()],
														   Convert.ToString(row[PoliciesTablesColumns.Info.ToString()]),
														   result, Convert.ToBoolean(row[PoliciesTablesColumns.BuiltIn.ToString()]), dbManager);

				item.IsDirty = false;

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
				}
			}

			return modifications;
		}

		/// <summary>
		/// A null id throws InvalidArgument. Without a revision the non-archived row is searched,
		/// otherwise the exact id and revision. No match gives null, and several matches are logged
		/// and the first is returned.
		/// </summary>
		internal Common.Policy.Inspector.PolicyDefinition FetchPolicyDefinitionCore_(DBManager dbManager, object defId, uint? revision)
		{
			if (defId == null)
			{
				throw new SOperationAbortedException(Errors.InvalidArgument, "Definition has null id");
			}

			IQueryBuilder builder = dbManager.QueryBuilder;
			// When getting the builtin ones we want the maximum reversion for each definition
			IPredicate pred = !revision.HasValue
				? GetIdNonArchivedPredicate_(builder, defId)
				: GetIdAndRevisionPredicate_(builder, defId, revision.Value);

			IList<Common.Policy.Inspector.PolicyDefinition> defs = GetAllDefs_(pred, dbManager);
			if (defs.Count == 0)
			{
				return null;
			}

			if (defs.Count > 1)
			{
				tracer_.Error("_FetchPolicyDefinition found {0} definitions with id {1}", defs.Count, defId);
			}

			return defs[0];
		}
		/// <summary>
		/// Same lookup, but a missing definition throws NotFound instead of returning null.
		/// </summary>
		internal Common.Policy.Inspector.PolicyDefinition FetchPolicyDefinition_(DBManager dbManager, object defId, uint? revision)
		{
			Common.Policy.Inspector.PolicyDefinition ret = FetchPolicyDefinitionCore_(dbManager, defId, revision);

			if (null == ret)
			{
				tracer_.Error("_FetchPolicyDefinition failed to find a definition with id {0}", defId);
				throw new SOperationAbortedException(Errors.NotFound);
			}

			return ret;
		}

		/// <summary>
		/// A null or empty name is rejected up front. No match throws NotFoundInCAF, and several
		/// matches are logged and the first is used.
		/// </summary>
		private Common.Policy.Inspector.PolicyDefinition FetchPolicyDefinition_(DBManager dbManager, string defName)
		{
			ArgumentGuard.NotNullOrEmpty(defName, "defName");

			IQueryBuilder builder = dbManager.QueryBuilder;
			// When getting the builtin ones we want the maximum reversion for each definition
			IPredicate pred = GetNameNonArchivedPredicate_(builder, defName);

			IList<Common.Policy.Inspector.PolicyDefinition> defs = GetAllDefs_(pred, dbManager);
			if (defs.Count == 0)
			{
				tracer_.Error("_FetchPolicyDefinition failed to find a definition with name {0}", defName);
				throw new SOperationAbortedException(Errors.NotFoundInCAF);
			}

			if (defs.Count > 1)
			{
				tracer_.Error("_FetchPolicyDefinition found {0} definitions with name {1}", defs.Count, defName);
			}

			return defs[0];
		}

		/// <summary>
		/// The values are positional, so their order must follow allDefItemsColumns_. The children
		/// are serialized with GetChildrenString and the action is stored as its int value.
		/// </summary>
		private IInsert GetDefItemInsert_(IQueryBuilder builder, Common.Policy.Inspector.DefItem item, object defId, uint revision, DefItemActions action)
		{
			return builder.InsertFromValues(
					DEF_ITEMS_TABLE,
					allDefItemsColumns_,
					new IValue[]
						{
						    builder.Value(item.Id),
						    builder.Value(defId),
						    builder.Value(item.Name),
						    builder.Value(item.Description),
						    builder.Value(item.Value),
						    builder.Value(item.ToString()),
						    builder.Value(Common.Policy.Inspector.DefinitionRelationParsers.GetChildrenString(item.Children)),
						    builder.Value(item.BuiltIn),
						    builder.Value((int)action),
						    builder.Value(revision),
						    builder.Value(true)
						}

				);
		}

		// This will update 'Last' to 'false'. We do this as a preparation for SaveDef()
		private IUpdate GetDefItemUpdate_(IQueryBuilder builder, object itemId, object defId)
		{
			// Only the Last column is assigned, and the row filter is the same
			// GetDefinitionIdsPred_ call the unrevisioned fetch uses.
			IList columns = new ArrayList(8);
			columns.Add(GetColumnAssignment_(PoliciesTablesColumns.Last, false));

			return builder.UpdateFromValues(DEF_ITEMS_TABLE, columns, GetDefinitionIdsPred_(builder, defId, new object[] { itemId }, true));
		}

		/// <summary>
		/// Builds, without running, a delete of every relation row whose parent is this item:
		/// parent type DefItem, parent id the item id, parent container the definition id.
		/// </summary>
		private static IDeleteWhere GetDefItemRelationsDelete_(object itemId, object defId, IQueryBuilder builder)
		{
			var pred1 = PredicateUtils.CreateEqualsPredicate(builder, DefinitionRelationsColumns.ParentType.ToString(), (int)Common.Policy.Inspector.DefObjType.DefItem);
			var pred2 = PredicateUtils.CreateEqualsPredicate(builder, DefinitionRelationsColumns.ParentId.ToString(), itemId);
			var pred3 = PredicateUtils.CreateEqualsPredicate(builder, DefinitionRelationsColumns.ParentContainerId.ToString(), defId);

			var fullPred = PredicateUtils.CombinePredicates(builder, new List<IPredicate>
																	 {
																		 pred1,
																		 pred2,
																		 pred3
																	 }, BinOperators.And);

			return builder.DeleteWhere(DEF_RELATIONS_TABLE, fullPred);
		}

		// Sets the children, children must be of type DefItem, must have an id
		// because RelID is unique in the DB
		private void SetRelations_(Common.Policy.Inspector.DefItem parentItem, IDictionary<string, Common.Policy.Inspector.IDefItemNode> childItems, DBManager dbManager)
		{
			// Writes one relation row per child, keyed by its dictionary key, with parent type
			// DefItem. A DefItem child records its definition id as child container, and a
			// definition child records null there. All rows go in one bulk insert, and nothing is
			// sent when there are no children.
			IQueryBuilder builder = dbManager.QueryBuilder;

			try
			{
				var insertStatements = new ArrayList(childItems.Count);
				IInsert insert;
				foreach (string objEntry in childItems.Keys)
				{
					if (childItems[objEntry].ObjType == Common.Policy.Inspector.DefObjType.DefItem)
					{
						var ci = (Common.Policy.Inspector.DefItem)childItems[objEntry];

						insert = builder.InsertFromValues(
							DEF_RELATIONS_TABLE,
							allExceptIdDefinitionRelationsColumns_,
							new IValue[]
								{
									// *1
									builder.Value(
										(int)Common.Policy.Inspector.DefObjType.DefItem),
									// ParentType
									builder.Value(parentItem.Id),
									// ParentId
									builder.Value(
										parentItem.Definition.Id),
									// ParentContainerId
									builder.Value(parentItem.AllowOnlyDirectDeletion),
									// ParentOPR
									builder.Value((int)ci.ObjType),
									// ChildType*
									builder.Value(ci.Id),
									// ChildId*
									builder.Value(
										ci.Definition.Id),
									// ChildContainerId*
									builder.Value(ci.AllowOnlyDirectDeletion),
									// ChildOPR
									builder.Value(objEntry)
							// Key
								}
						);
						// *1 - ChildIsDefItem(true)
					}
					else
					{
						// Every node that is not a DefItem is cast as a PolicyDefinition; a failed
						// cast is caught below and surfaces as SQLError.
						var ci = (Common.Policy.Inspector.PolicyDefinition)childItems[objEntry];

						insert = builder.InsertFromValues(
							DEF_RELATIONS_TABLE,
							allExceptIdDefinitionRelationsColumns_,
							new IValue[]
								{
									// *1
									builder.Value(
										(int)Common.Policy.Inspector.DefObjType.DefItem),
									// ParentType
									builder.Value(parentItem.Id),
									// ParentId
									builder.Value(
										parentItem.Definition.Id),
									// ParentContainerId
									builder.Value(parentItem.AllowOnlyDirectDeletion),
									// ParentOPR
									builder.Value((int)ci.ObjType),
									// ChildType*
									builder.Value(ci.Id),
									// ChildId*
									builder.Value(null),
									// ChildContainerId*
									builder.Value(ci.AllowOnlyDirectDeletion),
									// ChildOPR
									builder.Value(objEntry)
							// Key
								}
						);
						// *1 - ChildIsDefItem(true)
					}

					insertStatements.Add(insert);
				}

				if (insertStatements.Count > 0)
				{
					IBulkInsert bulkInsert = builder.BulkInsert(insertStatements);
					dbManager.Insert(bulkInsert);
				}
			}
			catch (SOperationAbortedException)
			{
				tracer_.Error("_SetRelations failed");
				throw;
			}
			catch (Exception exception)
			{
				tracer_.Error(exception, "SetRelations Failed");
				throw SOperationAbortedException.FromException(exception, Errors.SQLError);
			}
		}

		/// <summary>
		/// Runs at once, deleting every relation row where this item is the parent within its
		/// definition.
		/// </summary>
		private void ClearRelations_(Common.Policy.Inspector.DefItem parentItem, DBManager dbManager)
		{
			IQueryBuilder builder = dbManager.QueryBuilder;
			try
			{
				var pred1 = PredicateUtils.CreateEqualsPredicate(builder, DefinitionRelationsColumns.ParentType.ToString(), (int)Common.Policy.Inspector.DefObjType.DefItem);
				var pred2 = PredicateUtils.CreateEqualsPredicate(builder, DefinitionRelationsColumns.ParentId.ToString(), parentItem.Id);
				var pred3 = PredicateUtils.CreateEqualsPredicate(builder, DefinitionRelationsColumns.ParentContainerId.ToString(), parentItem.Definition.Id);

				var fullPred = PredicateUtils.CombinePredicates(builder, new List<IPredicate>
																		 {
																			 pred1,
																			 pred2,
																			 pred3
																		 }, BinOperators.And);

				IDeleteWhere delete = builder.DeleteWhere(DEF_RELATIONS_TABLE, fullPred);

				dbManager.Delete(delete);
			}
			catch (SOperationAbortedException)
			{
				tracer_.Error("_ClearRelations failed");
				throw;
			}
			catch (Exception exception)
			{
				tracer_.Error(exception, "_ClearRelations Failed");
				throw SOperationAbortedException.FromException(exception, Errors.SQLError);
			}
		}

		/// <summary>
		/// Deletes relations whose parent is the policy; unlike the item overload, it filters only
		/// on parent type and id, not on a container.
		/// </summary>
		private void ClearRelations_(object policyId, DBManager dbManager)
		{
			IQueryBuilder builder = dbManager.QueryBuilder;
			try
			{
				var pred1 = PredicateUtils.CreateEqualsPredicate(builder, DefinitionRelationsColumns.ParentType.ToString(), (int)Common.Policy.Inspector.DefObjType.PolicyDefinition);
				var pred2 = PredicateUtils.CreateEqualsPredicate(builder, DefinitionRelationsColumns.ParentId.ToString(), policyId);

				var fullPred = PredicateUtils.CombinePredicates(builder, new List<IPredicate>
																		 {
																			 pred1,
																			 pred2
																		 }, BinOperators.And);

				IDeleteWhere delete = builder.DeleteWhere(DEF_RELATIONS_TABLE, fullPred);

				dbManager.Delete(delete);
			}
			catch (SOperationAbortedException)
			{
				tracer_.Error("_ClearRelations failed");
				throw;
			}
			catch (Exception exception)
			{
				tracer_.Error(exception, "_ClearRelations Failed");
				throw SOperationAbortedException.FromException(exception, Errors.SQLError);
			}
		}

		/// <summary>
		/// Writes one row per item under the policy with a null parent container, true as parent
		/// OPR and an empty key. The rows go in one bulk insert, and nothing is sent for an empty
		/// list.
		/// </summary>
		private void SetRelations_(object policyId, IList<Common.Policy.Inspector.DefItem> childItems, DBManager dbManager)
		{
			IQueryBuilder builder = dbManager.QueryBuilder;

			try
			{
				var insertStatements = new ArrayList(childItems.Count);
				foreach (Common.Policy.Inspector.DefItem values in childItems)
				{
					IInsert insert = builder.InsertFromValues(
						DEF_RELATIONS_TABLE,
						allExceptIdDefinitionRelationsColumns_,
						new IValue[]
							{
								// *1
								builder.Value(
									(int)Common.Policy.Inspector.DefObjType.PolicyDefinition),
								// ParentType
								builder.Value(policyId),
								// ParentId
								builder.Value(null),
								// ParentContainerId
								builder.Value(true),
								// ParentOPR
								builder.Value((int)values.ObjType),
								// ChildType*
								builder.Value(values.Id),
								// ChildId*
								builder.Value(values.Definition.Id),
								// ChildContainerId*
								builder.Value(values.AllowOnlyDirectDeletion),
								// ChildOPR
								builder.Value(string.Empty)
						// Key
							}
					);
					// *1 - ChildIsDefItem(true)

					insertStatements.Add(insert);
				}

				if (insertStatements.Count > 0)
				{
					IBulkInsert bulkInsert = builder.BulkInsert(insertStatements);
					dbManager.Insert(bulkInsert);
				}
			}
			catch (SOperationAbortedException)
			{
				tracer_.Error("_SetRelations failed");
				throw;
			}
			catch (Exception exception)
			{
				tracer_.Error(exception, "SetRelations Failed");
				throw SOperationAbortedException.FromException(exception, Errors.SQLError);
			}
		}

		// This doesn't delete the item itself, just marks it for deletion
		private bool DeleteDefItem_(Common.Policy.Inspector.DefItem item, ArrayList updateStatements, ArrayList insertStatements,
									IDictionary<ulong, IDeleteWhere> relationIdToDeleteStatement,
									bool lazyDependantsCheck,
									IDictionary<ulong, uint> defIdToRevision,
									DBManager dbManager)
		{
			// We might not be able to edit this item
			if (item.AllowOnlyDirectDeletion || item.BuiltIn)
			{
				// Built-in items and items with AllowOnlyDirectDeletion are skipped but reported
				// as success, so nothing is queued for them or their children.
				return true;
			}

			// If there are dependants we return false
			if (ItemHasDependants_(item.Id, item.Definition.Id, dbManager, relationIdToDeleteStatement, lazyDependantsCheck))
			{
				// An item with dependants returns false before anything is queued, and its
				// children are not visited.
				return false;
			}

			// We first collect all relation entries for this item
			using (DataTable relationTable = GetRelationsForParent_(dbManager, item.Id, item.Definition.Id))
			{
				// Each relation id not already collected is mapped to a delete statement. That
				// statement removes all of this item's parent relations, not only the one row.
				foreach (DataRow row in relationTable.Rows)
				{
					var relId = Convert.ToUInt64(row[DefinitionRelationsColumns.Id.ToString()]);
					if (relationIdToDeleteStatement.ContainsKey(relId))
					{
						continue;
					}

					relationIdToDeleteStatement.Add(relId, GetDefItemRelationsDelete_(item.Id, item.Definition.Id, dbManager.QueryBuilder));
				}
			}

			// The first deletion in a definition reads its current revision and adds one, and
			// later deletions in that definition reuse the stored value. A current revision of 7
			// gives REMOVE rows at 8.
			ulong defId = Convert.ToUInt64(item.Definition.Id);

			uint rev = item.Definition.Revision;

			if (defIdToRevision.ContainsKey(defId))
			{
				rev = defIdToRevision[defId];
			}
			else
			{
				rev = FetchPolicyDefinition_(dbManager, defId, null).Revision + 1;
				defIdToRevision.Add(defId, rev);
			}

			// Save it in the definitionItems
			item.LastSaved = GetUniversalTime_();
			// A REMOVE row and an update setting Last to false on the current rows are both only
			// queued here.
			insertStatements.Add(GetDefItemInsert_(dbManager.QueryBuilder, item, defId, rev, DefItemActions.REMOVE));
			updateStatements.Add(GetDefItemUpdate_(dbManager.QueryBuilder, item.Id, defId));

			// Go over children
			foreach (Common.Policy.Inspector.IDefItemNode child in item.Children.Values)
			{
				// Item children recurse through this method and definition children through
				// DeleteDef_. Their return values are ignored, so a child with dependants does not
				// stop the parent's deletion.
				if (child.ObjType == Common.Policy.Inspector.DefObjType.DefItem)
				{
					DeleteDefItem_(child as Common.Policy.Inspector.DefItem, updateStatements, insertStatements, relationIdToDeleteStatement, lazyDependantsCheck,
								   defIdToRevision, dbManager);
				}
				else
				{
					DeleteDef_(child as Common.Policy.Inspector.PolicyDefinition, updateStatements, insertStatements, relationIdToDeleteStatement, lazyDependantsCheck,
							   defIdToRevision, dbManager);
				}
			}

			return true;
		}
		#endregion
	}
}
