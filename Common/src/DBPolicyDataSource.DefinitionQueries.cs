/*
 * Private helpers for a database-backed policy store that read definitions and their items, write
 * export files and read import files. Item reads go through GetAllDefItems_ or GetDefItems_, which
 * fetch the definition and then query the items table using predicates from GetDefinitionIdsPred_
 * and GetDefItemNotRemovedPred_. Each row becomes a DefItem through InitDefItem_ and
 * AttachItemChildren_. Export writes one XML file per definition with ExportDefinition_, then
 * lists those file names in ExportDescriptor.dat with SaveExportDescriptorFile_. Import reads
 * localized files back with ImportDefinition_ and LoadDefItemsToMemory_. Several helpers log
 * failures to tracer_ and rethrow them as SOperationAbortedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Caltavex.Common;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Xml;

namespace Caltavex
{
	public partial class DBPolicyDataSource : IPolicyDataSource, IDefinitionDataSource, IApplicationInfoDataSource, IDisposable, IDefinitionToRevisionDS
	{
		#region private helpers
		/// <summary>
		/// Returns the relation rows whose ParentType column equals 2 and whose ParentId equals
		/// policyId; both conditions are joined with And.
		/// </summary>
		private DataTable GetRelationsForParent_(DBManager dbManager, object policyId)
		{
			IQueryBuilder builder = dbManager.QueryBuilder;
			List<IPredicate> preds = new List<IPredicate>();
			preds.Add(PredicateUtils.CreateEqualsPredicate(builder, DefinitionRelationsColumns.ParentType.ToString(), 2));
			preds.Add(PredicateUtils.CreateEqualsPredicate(builder, DefinitionRelationsColumns.ParentId.ToString(), policyId));
			IPredicate where = PredicateUtils.CombinePredicates(builder, preds, BinOperators.And);
			ISelect query = builder.Select(this.allDefinitionRelationsColumns_, this.fromDefinitionRelations_, where, null, null);
			return dbManager.Select(query);
		}

		/// <summary>
		/// Writes ExportDescriptor.dat into dirPath, naming every exported file so an import can
		/// find them. When exportedPolicyFileName is given, policyBuiltIn must have a value,
		/// because .Value is read.
		/// </summary>
		private void SaveExportDescriptorFile_(string dirPath, string exportedPolicyFileName, bool? policyBuiltIn, IEnumerable<string> exportedDefinitionsFileNames, string exportedItemsFileName, string exportedRelationsTableFileName, IEnumerable<string> rootEntries)
		{
			try
			{
				XmlDocument ret = new XmlDocument();
				XmlElement root = ret.CreateElement("exportDescriptor");
				ret.AppendChild(root);
				// The type attribute starts as Definition and is raised by the branches below.
				// With a policy file it is Policy; with only an items file it is Item; with
				// neither it stays Definition.
				ExportImportType exportType = ExportImportType.Definition;

				if (exportedPolicyFileName != null)
				{
					exportType = ExportImportType.Policy;

					XmlElement policy = ret.CreateElement("policy");
					root.AppendChild(policy);
					XmlUtils.SetAttributeValue(policy, "path", exportedPolicyFileName, false);
					XmlUtils.SetAttributeValue(policy, "builtIn", policyBuiltIn.Value.ToString(), false);
				}

				if (exportedItemsFileName != null)
				{
					if (exportedPolicyFileName == null)
					{
						exportType = ExportImportType.Item;
					}
					XmlElement itemsElement = ret.CreateElement("defItems");
					root.AppendChild(itemsElement);
					XmlUtils.SetAttributeValue(itemsElement, "path", exportedItemsFileName, false);

					// rootEntries is enumerated only when an items file is given, so it may be
					// null otherwise.
					foreach (string rootEntry in rootEntries)
					{
						XmlElement rootElement = ret.CreateElement("root");
						itemsElement.AppendChild(rootElement);
						XmlUtils.SetAttributeValue(rootElement, "entry", rootEntry, false);
					}

					// A relations element is written only together with defItems, so
					// exportedRelationsTableFileName is read only in that case.
					XmlElement relationsElement = ret.CreateElement("relations");
					root.AppendChild(relationsElement);
					XmlUtils.SetAttributeValue(relationsElement, "path", exportedRelationsTableFileName, false);
				}

				{
					// The definitions element is always written, even when
					// exportedDefinitionsFileNames is empty.
					XmlElement defsElement = ret.CreateElement("definitions");
					root.AppendChild(defsElement);

					foreach (string exportedDefinitionsFileName in exportedDefinitionsFileNames)
					{
						XmlElement defElement = ret.CreateElement("definition");
						defsElement.AppendChild(defElement);
						XmlUtils.SetAttributeValue(defElement, "path", exportedDefinitionsFileName, false);
					}
					// The type attribute is set after all branches above, so it holds the final
					// choice of exportType.
					XmlUtils.SetAttributeValue(root, "type", exportType.ToString(), false);

					ret.Save(Path.Combine(dirPath, "ExportDescriptor.dat"));
				}
			}
			catch (SOperationAbortedException)
			{
				// An abort that is already typed passes through unchanged; any other failure is
				// logged and wrapped as InternalError below.
				throw;
			}
			catch (Exception e)
			{
				this.tracer_.Error(e, "_SaveExportDescriptorFile failed");
				throw SOperationAbortedException.FromException(e, Caltavex.Utils.Exceptions.Errors.InternalError);
			}
		}
	
		/// <summary>
		/// Writes one definition and its current items to a new XML file in dirPath and returns the
		/// file name relative to dirPath, for use in the export descriptor.
		/// </summary>
		private string ExportDefinition_(object definitionId, string dirPath, DBManager dbManager)
		{
			PolicyDefinition def = FetchPolicyDefinition_(dbManager, definitionId, null);
			bool moreItems;
			// Any corrupted item makes this overload throw InternalError, so the export stops
			// instead of writing a partial definition.
			IEnumerable<DefItem> defItems = FetchAllLastItems_(dbManager, def, 0, 1000000, false, null, out moreItems);
			if (moreItems)
			{
				throw new SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.Common, "More than 1000000 items in def {0}", definitionId);
			}
			// The items are placed in the definition's ModificationsDescriptor so that
			// ExportDefinition serializes them with it.
			foreach (DefItem defItem in defItems)
			{
				def.ModificationsDescriptor.AddItem(defItem);
			}
			// The braced GUID makes the name unique, so two definitions with the same name in one
			// export don't overwrite each other's files.
			string relPath = def.Name + "." + Guid.NewGuid().ToString("B") + ".xml";
			def.ExportDefinition().Save(Path.Combine(dirPath, relPath));
			return relPath;
		}

		/// <summary>
		/// Reads an exported items file and fills items, keyed by entry string, with one DefItem
		/// per added item of each definition node.
		/// </summary>
		private void LoadDefItemsToMemory_(IDictionary<string, IDefItemNode> items, string dirPath, string itemsPath, ILocalizer localizer)
		{
			string filePath = Path.Combine(dirPath, itemsPath);
			XmlDocument xmlDoc = LocalizationUtils.ReadLocalizedFile(filePath, localizer);
			XmlElement root = xmlDoc.DocumentElement;

			foreach (XmlNode defNode in root.ChildNodes)
			{
				PolicyDefinition def = PolicyDefinition.ImportDefinition(defNode.OuterXml);
				//Safe Guard:Do not change the ItemId if the def
				//is one of the pre-defined definitions
				bool useItemIds = (GetDefAttributes_(def.Id) & DefinitionAttributes.PreDefinedIds) != 0;

				foreach (DefItem defItem in def.ModificationsDescriptor.AddedItems)
				{
					DefinitionEntry de = defItem.Entry;
					// The key is built with revision 0, so a later item with the same definition
					// and item id replaces an earlier one in the dictionary.
					DefinitionEntry key = new DefinitionEntry(de.DefId, defItem.Entry.ItemId, 0);
					// When useItemIds is false, null is passed instead of the stored item id.
					items[key.ToString()] = DefItem.CreateDefItem(useItemIds ? defItem.Entry.ItemId : null, defItem, def, defItem.BuiltIn);
				}
			}
		}

		/// <summary>
		/// Imports one definition file, creating and committing it unless a built-in definition
		/// with the same name already exists. oldEntry returns the definition id read from the
		/// file, with no item and revision 0.
		/// </summary>
		private PolicyDefinition ImportDefinition_(string dirPath, string defPath, DBManager dbManager, ILocalizer localizer, out DefinitionEntry oldEntry)
		{
			string filePath = Path.Combine(dirPath, defPath);
			XmlDocument xmlDoc = LocalizationUtils.ReadLocalizedFile(filePath, localizer);
			PolicyDefinition def = PolicyDefinition.ImportDefinition(xmlDoc);
			// oldEntry is taken before CreateDef_ replaces def, so it keeps the id as it appears
			// in the file.
			oldEntry = new DefinitionEntry(def.Entry.DefId, null, 0u);
			PolicyDefinition ret;
			// If the name is used but the existing definition is not built-in, execution falls
			// through and the imported definition is still created.
			if (IsDefNameUsed_(def.Name, dbManager))
			{
				ret = FetchPolicyDefinition_(dbManager, def.Name);
				//Builtin def
				if (ret.BuiltIn)
				{
					tracer_.Info("Automatically avoiding importing a builtin def which already exists: {0}", def.Name);
					return ret;
				}
			}
			def = CreateDef_(dbManager, def, false, UInt64.MaxValue, true);
			// Only non-built-in definitions are committed.
			if (!def.BuiltIn) def = CommitDef_(def, true, true, dbManager, true);
			// The descriptor is cleared so the returned definition holds no pending modifications.
			def.ModificationsDescriptor.Clear();
			return def;
		}

		/// <summary>
		/// Appends the smallest counter, starting at 1, that gives an unused name; the original
		/// name itself is never returned. For example, if "Rules1" is taken and "Rules2" is free,
		/// the result for "Rules" is "Rules2".
		/// </summary>
		private string GenerateUnusedDefName_(string originalName, DBManager dbManager)
		{
			string fmt = originalName + "{0}";
			int counter = 1;
			string ret;
			do
			{
				ret = String.Format(fmt, counter.ToString());
				++counter;
			}
			while (IsDefNameUsed_(ret, dbManager));
			return ret;
		}

		/// <summary>
		/// Loads every definition row that matches where and builds a PolicyDefinition from its
		/// Metadata, Id and BuiltIn columns.
		/// </summary>
		private IList<PolicyDefinition> GetAllDefs_(IPredicate where, DBManager dbManager)
		{
			try
			{
				IQueryBuilder builder = dbManager.QueryBuilder;
				ISelect query = builder.Select(this.allDefinitionsColumns_, this.fromDefinitions_, where, null, null);

				// The using block disposes the result table once the definitions are built.
				using (DataTable res = dbManager.Select(query))
				{
					List<PolicyDefinition> ret = new List<PolicyDefinition>(res.Rows.Count);
					foreach (DataRow row in res.Rows)
					{
						ret.Add(PolicyDefinition.CreateDefinition(Convert.ToString(row[PoliciesTablesColumns.Metadata.ToString()]),
							Convert.ToInt32(row[PoliciesTablesColumns.Id.ToString()]),
							Convert.ToBoolean(row[PoliciesTablesColumns.BuiltIn.ToString()])));
					}
					return ret;
				}
			}
			catch (Exception ex)
			{
				// Every exception here, including SOperationAbortedException, is logged and
				// rethrown as InternalError.
				this.tracer_.Error(ex, "_GetAllDefs failed");
				throw SOperationAbortedException.FromException(ex, Caltavex.Utils.Exceptions.Errors.InternalError);
			}
		}

		/// <summary>
		/// Builds a column predicate for one compare mode. An empty value is accepted only for
		/// Equals, and LargerThan needs a value that parses as a double.
		/// </summary>
		private static IPredicate GetComparePredicate_(IQueryBuilder builder, string columnName, string value, CompareModes compareMod)
		{
			if ((value.Length == 0) && (compareMod != CompareModes.Equals))
			{
				throw new SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.InvalidArgument, "value must not be empty for this compare mode");
			}
			// doubleValue is used only by LargerThan; the -1 default is not read in any other
			// mode.
			double doubleValue = -1;
			if (compareMod == CompareModes.LargerThan && !Double.TryParse(value, out doubleValue))
			{
				throw new SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.InvalidArgument, "value must be of a numeric type for this compare mode");
			}
			IPredicate ret;
			switch (compareMod)
			{
				case CompareModes.StartsWith:
					// The modes differ only in where the % wildcard is added. For value "abc",
					// StartsWith matches "abc%", EndsWith "%abc" and Contains "%abc%".
					ret = builder.BinaryPred(BinOperators.Like, builder.ColumnName(columnName), builder.Value(String.Format("{0}%", value)));
					break;
				case CompareModes.EndsWith:
					ret = builder.BinaryPred(BinOperators.Like, builder.ColumnName(columnName), builder.Value(String.Format("%{0}", value)));
					break;
				case CompareModes.Contains:
					ret = builder.BinaryPred(BinOperators.Like, builder.ColumnName(columnName), builder.Value(String.Format("%{0}%", value)));
					break;
				case CompareModes.Equals:
					// Equals also uses Like, with the value passed as given and no wildcards
					// added.
					ret = builder.BinaryPred(BinOperators.Like, builder.ColumnName(columnName), builder.Value(value));
					break;
				case CompareModes.LargerThan:
					ret = builder.BinaryPred(BinOperators.GreaterThan, builder.ColumnName(columnName), builder.Value(doubleValue));
					break;
				default:
					throw new SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.InvalidArgument, "Invalid value of CompareModes");
			}
			return ret;
		}

		/// <summary>
		/// Keeps item rows whose Action column is not 2, the same value GetDefItems_ skips.
		/// </summary>
		private static IPredicate GetDefItemNotRemovedPred_(IQueryBuilder builder)
		{
			return builder.BinaryPred(BinOperators.NotEquals,
				builder.ColumnName(PoliciesTablesColumns.Action.ToString()),
				builder.Value(2));
		}
		
		/// <summary>
		/// Builds DefId = defId, optionally And Id in the normalized itemIds, optionally And Last =
		/// true. A null itemIds leaves out the set condition, and onlyLast false adds no revision
		/// condition.
		/// </summary>
		private static IPredicate GetDefinitionIdsPred_(IQueryBuilder builder, object defId, IList<object> itemIds, bool onlyLast)
		{
			if (defId == null)
			{
				throw new ArgumentNullException("defId");
			}
			IPredicate pDefId = builder.BinaryPred(BinOperators.Equals,
				builder.ColumnName(PoliciesTablesColumns.DefId.ToString()),
				builder.Value(defId));

			//If there are item IDs
			if (itemIds != null)
			{
				ArrayList valArray = new ArrayList(itemIds.Count);
				foreach (object itemId in itemIds)
				{
					valArray.Add(builder.Value(DBPolicyDataSource.NormalizeId_(itemId)));
				}
				IPredicate pInSet =  builder.BinaryPred(BinOperators.InSet,
					builder.ColumnName(PoliciesTablesColumns.Id.ToString()),
					builder.Set(valArray));
				pDefId = builder.BinaryPred(BinOperators.And, pDefId, pInSet);
			}

			//Should we take only the last item revision
			if (onlyLast)
			{
				IPredicate pOnlyLast = builder.BinaryPred(BinOperators.Equals,
					builder.ColumnName(PoliciesTablesColumns.Last.ToString()),
					builder.Value(onlyLast));
				pDefId = builder.BinaryPred(BinOperators.And, pDefId, pOnlyLast);
			}
			return pDefId;
		}

		/// <summary>
		/// Fetches the last-revision rows of the given items in ascending Id order. Unlike
		/// FetchAllLastItems_, a failure while attaching children propagates to the caller.
		/// </summary>
		private IList<DefItem> FetchLastItems_(DBManager dbManager, PolicyDefinition def, IList<object> itemIds)
		{
			IQueryBuilder builder = dbManager.QueryBuilder;
			
			//CREATE WHERE CLAUSE
			IPredicate where = PredicateUtils.CombinePredicates(builder, GetDefinitionIdsPred_(builder, def.Id, itemIds, true), GetDefItemNotRemovedPred_(builder), BinOperators.And);

			//CREATE ORDER BY CLAUSE
			IList orderByClause = new IOrderBy[] { builder.OrderBy(builder.ColumnName(PoliciesTablesColumns.Id.ToString()), SortTypes.ASC) };

			ISelect query = builder.Select(this.idInfoBuiltinChildrenColumns_, this.fromDefItems_, where, orderByClause, null);
			
			DataTable res  = dbManager.Select(query);
			IList<DefItem> ret = new List<DefItem>(res.Rows.Count);
			foreach (DataRow dr in res.Rows)
			{
				DefItem item = this.InitDefItem_(dr[PoliciesTablesColumns.Id.ToString()],
					Convert.ToString(dr[PoliciesTablesColumns.Info.ToString()]), def, Convert.ToBoolean(dr[PoliciesTablesColumns.BuiltIn.ToString()]), dbManager);
				// Items loaded straight from the database start as not dirty.
				item.IsDirty = false;
					

				string childrenStr = Convert.ToString(dr[PoliciesTablesColumns.Children.ToString()]);
				ret.Add(this.AttachItemChildren_(item, childrenStr, false, false, dbManager));
			}
			return ret;
		}

	    /// <summary>
	    /// Loads the items of a definition, optionally filtered by BuiltIn. usedRevision reports
	    /// the revision of the definition that was fetched.
	    /// </summary>
	    private IList<DefItem> GetAllDefItems_(DBManager dbManager, object definitionId, ulong chunkSize, uint chunkNumber, 
			uint? requiredRevision, bool storeChildren, bool? builtIn, out bool moreItems, out uint usedRevision, out IList<object> corruptedItems)
		{
			ulong defId = ValidateId_(definitionId);
			IQueryBuilder builder = dbManager.QueryBuilder;
			PolicyDefinition def = this.FetchPolicyDefinition_(dbManager, defId, requiredRevision);
			usedRevision = def.Revision;

			IPredicate where = null;
			// With builtIn null there is no extra filter, and FetchAllLastItems_ skips the
			// combination.
			if (builtIn != null) where = PredicateUtils.CreateEqualsPredicate(builder, PoliciesTablesColumns.BuiltIn.ToString(), builtIn.Value);
	
			if (requiredRevision == null)
			{
				return this.FetchAllLastItems_(dbManager, def, storeChildren, where, out moreItems, out corruptedItems);
			}
			else
			{
				throw new Exception("The case of GetAllDefItems according to a given revision is still not implemented");
			}
		}

		/// <summary>
		/// Wraps the overload below and turns any corrupted item into an InternalError abort, so
		/// callers get either all items or an exception.
		/// </summary>
		private IEnumerable<DefItem> FetchAllLastItems_(DBManager dbManager, PolicyDefinition def, uint chunkNumber, ulong chunkSize, bool storeChildren, IPredicate cond, out bool moreItems)
		{
			IList<object> corruptedItems;
			IList<DefItem> res = FetchAllLastItems_(dbManager, def,  storeChildren, cond, out moreItems, out corruptedItems);
			if (corruptedItems.Count > 0)
			{
				throw new SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.InternalError, "Some items could not be fetched because they are corrupted");
			}
			return res;
		}

		/// <summary>
		/// Fetches every last-revision, action-not-2 item of def, plus cond when given, in
		/// ascending Id order. Items whose children can't be attached are logged, listed in
		/// corruptedItems and left out of the result.
		/// </summary>
		private IList<DefItem> FetchAllLastItems_(DBManager dbManager, PolicyDefinition def, bool storeChildren, IPredicate cond, out bool moreItems, out IList<object> corruptedItems)
		{
			moreItems = false;
			corruptedItems = new List<object>();
			IQueryBuilder builder = dbManager.QueryBuilder;
			
			//CREATE WHERE CLAUSE
			IPredicate where = PredicateUtils.CombinePredicates(builder, GetDefinitionIdsPred_(builder, def.Id, null, true), GetDefItemNotRemovedPred_(builder), BinOperators.And);
			if (cond != null)
			{
				where = PredicateUtils.CombinePredicates(builder, where, cond, BinOperators.And);
			}
				
			//CREATE ORDER BY CLAUSE
			IList orderByClause = new IOrderBy[] { builder.OrderBy(builder.ColumnName(PoliciesTablesColumns.Id.ToString()), SortTypes.ASC) };

			ISelect query = builder.Select(this.idInfoBuiltinChildrenColumns_, this.fromDefItems_, where, orderByClause, null);
			
			DataTable res  = dbManager.Select(query);
			IList<DefItem> ret = new List<DefItem>(res.Rows.Count);
			foreach (DataRow dr in res.Rows)
			{
			    DefItem item = this.InitDefItem_(dr[PoliciesTablesColumns.Id.ToString()], Convert.ToString(dr[PoliciesTablesColumns.Info.ToString()]), def, Convert.ToBoolean(dr[PoliciesTablesColumns.BuiltIn.ToString()]), dbManager);
				item.IsDirty = false;

                string childrenStr = Convert.ToString(dr[PoliciesTablesColumns.Children.ToString()]);
                // ChildrenString keeps the raw children text only when storeChildren is set.
                if (storeChildren)
                {
                    item.ChildrenString = childrenStr;
                }

                // Only AttachItemChildren_ is guarded; a failure in InitDefItem_ above still ends
                // the whole call.
                try
                {
                    item = this.AttachItemChildren_(item, childrenStr, false, storeChildren, dbManager);
                    ret.Add(item);
                }
                catch (Exception ex)
                {
                    this.tracer_.Error(ex, "Item with ID {0} of Definition {1} could not be fetched and it's structure is corrupted", item.Id, def.Id);
                    corruptedItems.Add(item.Id);
                }
			}
			return ret;
		}

		/// <summary>
		/// Returns the given items as they were at revision, or their last revision when revision
		/// is null.
		/// </summary>
		private IList<DefItem> GetDefItems_(DBManager dbManager, object definitionId, IList<object> itemIds, uint? revision, bool storeChildren)
		{
			ulong defId = ValidateId_(definitionId);
			IQueryBuilder builder = dbManager.QueryBuilder;
			PolicyDefinition def = this.FetchPolicyDefinition_(dbManager, defId, revision);

			if (revision == null) return this.FetchLastItems_(dbManager, def, itemIds);

			//Prepare WHERE Predicate
			IPredicate where = PredicateUtils.CombinePredicates(builder,
				GetDefinitionIdsPred_(builder, defId, itemIds, false),
				builder.BinaryPred(BinOperators.LessThanOrEquals,
				builder.ColumnName(PoliciesTablesColumns.Revision.ToString()),
				builder.Value(revision.Value)), BinOperators.And);
			ISelect query = builder.Select(this.allDefItemsColumns_, this.fromDefItems_, where, null, null);
			// The query returns every stored revision up to and including the requested one, so
			// the newest row per item is chosen below.
			DataTable res  = dbManager.Select(query);

			//Filter only newest revisions
			Dictionary<object, DataRow> resultRows = new Dictionary<object, DataRow>(itemIds.Count);
			foreach (DataRow row in res.Rows)
			{
				// Ids are boxed as int, and Dictionary compares boxed keys with Equals, so rows of
				// the same item share one entry. For example, with rows at revisions 3, 7 and 9
				// and a requested revision 8, only 3 and 7 are returned and 7 is kept.
				object id = Convert.ToInt32(row[PoliciesTablesColumns.Id.ToString()]);
				uint rev = Convert.ToUInt32(row[PoliciesTablesColumns.Revision.ToString()]);
				if (!resultRows.ContainsKey(id) || Convert.ToUInt32(resultRows[id][PoliciesTablesColumns.Revision.ToString()]) < rev)
				{
					resultRows[id] = row;
				}
			}

			//Filter deleted entries and build DefItems.
			IList<DefItem> ret = new List<DefItem>(resultRows.Count);
			foreach (object id in resultRows.Keys)
			{
				DataRow row = resultRows[id];
				// If the newest row at or before the revision has Action 2, the item is left out
				// entirely, even when older rows exist.
				if (Convert.ToInt32(row[PoliciesTablesColumns.Action.ToString()]) != 2)
				{
					DefItem item = this.InitDefItem_(row[PoliciesTablesColumns.Id.ToString()],
						Convert.ToString(row[PoliciesTablesColumns.Info.ToString()]), def,
						Convert.ToBoolean(row[PoliciesTablesColumns.BuiltIn.ToString()]), dbManager);
					item.IsDirty = false;

                    string childrenStr = Convert.ToString(row[PoliciesTablesColumns.Children.ToString()]);
                    if (storeChildren)
                    {
                        item.ChildrenString = childrenStr;
                    }

                    // AttachItemChildren_ receives true as its third argument here, unlike the two
                    // last-revision fetches, which pass false.
                    ret.Add(this.AttachItemChildren_(item, childrenStr, true, storeChildren, dbManager));
				}
			}

			return ret;
		}

		/// <summary>
		/// Maps a reserved definition name to its id. Enum.Parse ignores case here and throws
		/// ArgumentException for a name that is not a member.
		/// </summary>
		private static ulong GetDefReservedId_(string name)
		{
			ReservedDefinitions rd = (ReservedDefinitions)Enum.Parse(typeof(ReservedDefinitions), name, true);
			return DBPolicyDataSource.NormalizeId_(rd);
		}

		/// <summary>
		/// Returns true when name matches a ReservedDefinitions member name, either exactly or
		/// after both are lowercased.
		/// </summary>
		private static bool IsDefNameReserved_(string name)
		{
			string[] names = Enum.GetNames(typeof(ReservedDefinitions));
			string lowerName = name.ToLower();
			foreach (string da in names)
			{
				if (String.Compare(name, da) == 0 || String.Compare(lowerName, da.ToLower()) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Keeps only policies whose id is below ReservedIdsLowerLimit (the ids new policies take).
		/// </summary>
		private static IPredicate GetNonReservedPolicyIdConstraint_(IQueryBuilder builder)
		{
			return builder.BinaryPred(BinOperators.Less,
				builder.ColumnName(PoliciesTablesColumns.Id.ToString()),
				builder.Value(ReservedPolicyIds.ReservedIdsLowerLimit));
		}

		/// <summary>
		/// Keeps definition rows whose Id is at or above the smallest ReservedDefinitions value.
		/// </summary>
		private static IPredicate GetCustomDefIdConstraint_(IQueryBuilder builder)
		{
			//The lowest reserved ID
			ulong minShared = UInt64.MaxValue;
			// Each value is unboxed straight to ulong, which works only while the enum's
			// underlying type is ulong. With no members, minShared stays UInt64.MaxValue.
			foreach (ulong val in Enum.GetValues(typeof(ReservedDefinitions)))
			{
				if (val < minShared)
				{
					minShared = val;
				}
			}

			return builder.BinaryPred(BinOperators.GreaterThanOrEquals,
				builder.ColumnName(PoliciesTablesColumns.Id.ToString()),
				builder.Value(minShared));
		}
		#endregion
	}
}
