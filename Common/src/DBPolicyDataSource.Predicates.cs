/*
 * Builds query pieces for the policy data source and runs its lookups, checks and upgrade writes
 * against the policy, definition, item and application tables. InitQueryComponents_ fills the
 * from-clause and column-list fields that the other methods reuse, so it must run before any of
 * them. Small helpers build equality, LIKE and max-revision predicates, and the larger queries
 * join them with AND. The collision checks copy names that already exist into a result list, and
 * InitDefItem_ saves an upgraded definition item as a new revision row. Some methods acquire and
 * release their own DBManager in a finally block; others use one supplied by the caller.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Data;

using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Services;
using Caltavex.Utils.DB;
using System.Xml.Schema;
using System.Web.Services;

namespace Caltavex
{
	public partial class DBPolicyDataSource : IPolicyDataSource, IDefinitionDataSource, IApplicationInfoDataSource, IDisposable, IDefinitionToRevisionDS
	{
		#region private helpers
		/// <summary>
		/// Builds a DefItem from its stored id and XML fragment, then passes it to
		/// PolicyUpgradeUtils.UpgradeDefItem. If that call returns false, the item is returned and
		/// nothing is written. Otherwise the item's current row is read, GetDefItemUpdate_ is
		/// applied to it, and a replacement row is inserted with a revision one higher. If that
		/// revision passes the definition's own revision, the definition is committed again as
		/// well. Any failure is logged with the item name and surfaces as
		/// SOperationAbortedException.
		/// </summary>
		private DefItem InitDefItem_(
			object 						itemId, 
			string 						itemXmlFragment, 
			PolicyDefinition 		definition, 
			bool 						builtin,
			DBManager 					dbManager)
		{
			DefItem res = DefItem.CreateDefItem(
				System.Convert.ToInt32(itemId), 
				itemXmlFragment, 
				definition, builtin);

			// The original descriptor is kept so it can be put back after the definition is
			// recommitted below. The temporary one carries Revision + 1, the revision an upgrade
			// would produce.
			DefModifications origModifications = definition.ModificationsDescriptor;
			definition.ModificationsDescriptor = 
				new DefModifications(definition.Revision + 1);

			if (!PolicyUpgradeUtils.UpgradeDefItem(res, dbManager, this))
			{
				return res;
			}

			try
			{
				IQueryBuilder builder = dbManager.QueryBuilder;
				ISelect existingItem = builder.Select(
					this.allDefItemsColumns_, 
					fromDefItems_, 
					GetDefinitionIdsPred_(builder, definition.Id, new object[]{itemId}, true), 
					null, null);
				// Rows[0] assumes the select returned at least one row. An empty table throws
				// here, and the general catch rethrows that as a DALError.
				using (DataTable defItemTable = dbManager.Select(existingItem))
				{
					string remChildren = 
						System.Convert.ToString(defItemTable.Rows[0][
							PoliciesTablesColumns.Children.ToString()]);
					// The stored revision is read so the new row can take the next one. For
					// example, a stored 4 becomes 5 through the ++rev below.
					uint rev = System.Convert.ToUInt32(defItemTable.Rows[0][
							PoliciesTablesColumns.Revision.ToString()]);

					// The existing row is updated before the insert, so the old revision row and
					// its replacement both stay in the table.
					IUpdate revisedUpdate = GetDefItemUpdate_(builder, itemId, definition.Id);
					dbManager.Update(revisedUpdate);
					
					// The values are positional and must follow the order of allDefItemsColumns_:
					// Id, DefId, Name, Description, Value, Info (res.ToString()), Children,
					// BuiltIn, Action (1), Revision, Last (true). Children is copied from the
					// stored row rather than taken from the upgraded item.
					IInsertFromValues newRevisonUpdate = builder.InsertFromValues(
						DEF_ITEMS_TABLE,
						allDefItemsColumns_,
						new IValue[]
						{
							builder.Value(res.Id),
							builder.Value(definition.Id),
							builder.Value(res.Name),
							builder.Value(res.Description),
							builder.Value(res.Value),
							builder.Value(res.ToString()),
							builder.Value(remChildren),
							builder.Value(res.BuiltIn),
							builder.Value(1),
							builder.Value(++rev),
							builder.Value(true)
						});
					
					dbManager.Insert(newRevisonUpdate);

					// For example, if the definition is at revision 5 and the item row is now 6,
					// the definition is copied and committed through CommitDef_. Its resulting
					// revision is then copied back onto the caller's object. The descriptor is
					// cleared for the commit and the saved one is restored afterwards.
					if (rev > definition.Revision)
					{
						definition.ModificationsDescriptor = null;
						PolicyDefinition upgradedDef = 
							PolicyDefinition.CreateDefinition(
								definition, definition.Id, definition.Revision);
						upgradedDef = CommitDef_(upgradedDef, true, true, dbManager, /*assureCreation*/true);
						definition.Revision = upgradedDef.Revision;
						definition.ModificationsDescriptor = origModifications;
					}
				}

				return res;
			}
			catch (SOperationAbortedException e)
			{
				// Aborts that are already SOperationAbortedException are logged and rethrown
				// unchanged, so their error code is not replaced by DALError.
				tracer_.Error(e, "Failed to save upgraded item: {0}", new object[] { res.Name });
                throw;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "Failed to save upgraded item: {0}", new object[] { res.Name });
				throw SOperationAbortedException.FromException(e, Errors.DALError);
			}
		}

		/// <summary>
		/// Keeps only the definitions whose attributes include UniqueItemNames. For each one, it
		/// looks up which of the requested item names already exist as current, non-removed items.
		/// Those names are recorded in resList under the same definition id. When there are no
		/// requested names at all, it returns before any query runs.
		/// </summary>
		private void CheckCollisionsInDefItemNames_(
			CollisionsCheckList		check, 
			DBManager				dbManager, 
			CollisionsCheckList		resList)
		{
			if (check.GeneralCheck.ItemNames.Count == 0)
			{
				return;
			}

			IQueryBuilder builder = dbManager.QueryBuilder;

			foreach (object defId in check.GeneralCheck.ItemNames.Keys)
			{
				// Definitions with an empty name set, or without the UniqueItemNames flag, are
				// skipped, so no query is issued for them.
				if ((check.GeneralCheck.ItemNames[defId].Count == 0) || 
					((GetDefAttributes_(defId) & DefinitionAttributes.UniqueItemNames) == 0))
				{
					continue;
				}
				// The name set is copied into an array because the IN-set predicate takes an array
				// of values.
				string[] toChecked = new string[check.GeneralCheck.ItemNames[defId].Count];
				check.GeneralCheck.ItemNames[defId].CopyTo(toChecked, 0);
				List<IPredicate> allPredicates = new List<IPredicate>();
				allPredicates.Add(builder.BinaryPred(
					BinOperators.Eq, 
					builder.ColumnName(
						PoliciesTablesColumns.DefId.ToString()), 
						builder.Value(defId)));
				allPredicates.Add(PredicateUtils.CreateInSetPredicate(
					builder, 
					PoliciesTablesColumns.Name.ToString(), 
					toChecked));
				// The Last = true filter limits the match to each item's newest revision row, so
				// names that appear only in older revisions do not count as collisions.
				allPredicates.Add(builder.BinaryPred(
					BinOperators.Eq, 
					builder.ColumnName(
						PoliciesTablesColumns.Last.ToString()), 
						builder.Value(true)));
				allPredicates.Add(GetDefItemNotRemovedPred_(builder));
				IPredicate allPred = PredicateUtils.CombinePredicates(
					builder, 
					allPredicates, 
					BinOperators.And);
			
				ISelect namesQuery = builder.Select(
					new IColumnName[]{
						builder.ColumnName(
							PoliciesTablesColumns.Name.ToString())},
					fromDefItems_,
					allPred, 
					null, null);

				DataTable namesTable = dbManager.Select(namesQuery);
				// An entry for the definition id is created only when at least one clash was
				// found, so resList never gains an empty list.
				if (namesTable.Rows.Count != 0)
				{
					resList.GeneralCheck.ItemNames.Add(
						defId, 
						new List<string>(namesTable.Rows.Count));
					foreach (DataRow dbRow in namesTable.Rows)
					{
						resList.GeneralCheck.ItemNames[defId].Add(
							System.Convert.ToString(
							dbRow[PoliciesTablesColumns.Name.ToString()]));
					}
				}			
			}
		}

		/// <summary>
		/// Finds which of the requested definition names already belong to non-archived definitions
		/// and adds them to resList. There is no revision filter, so a name is added once for every
		/// matching row.
		/// </summary>
		private void CheckCollisionsInDefNames_(
			CollisionsCheckList		check, 
			DBManager				dbManager, 
			CollisionsCheckList		resList)
		{

			if (check.GeneralCheck.DefNames.Count == 0)
			{
				return;
			}
			
			IQueryBuilder builder = dbManager.QueryBuilder;
			
			string[] toChecked = new string[check.GeneralCheck.DefNames.Count];
			check.GeneralCheck.DefNames.CopyTo(toChecked, 0);
			List<IPredicate> allPredicates = new List<IPredicate>();
			allPredicates.Add(PredicateUtils.CreateInSetPredicate(
				builder, 
				PoliciesTablesColumns.Name.ToString(), 
				toChecked));
			// Archived definitions are excluded, so their names do not count as collisions.
			allPredicates.Add(GetArchivedPredicate_(builder, false));			
			IPredicate allPred = PredicateUtils.CombinePredicates(
				builder, 
				allPredicates, 
				BinOperators.And);
			
			ISelect namesQuery = builder.Select(
				revNameColumns_,
				fromDefinitions_,
				allPred, 
				null, null);
			DataTable namesTable = dbManager.Select(namesQuery);
			foreach (DataRow dbRow in namesTable.Rows)
			{
				resList.GeneralCheck.DefNames.Add(
					System.Convert.ToString(
					dbRow[PoliciesTablesColumns.Name.ToString()]));

			}			
		}
		
		/// <summary>
		/// Works the same way as the definition-name check, but against the policies table. Each
		/// requested name found on a non-archived policy row is added to resList once per matching
		/// row.
		/// </summary>
		private void CheckCollisionsInPolicyNames_(
			CollisionsCheckList		check, 
			DBManager				dbManager, 
			CollisionsCheckList		resList)
		{
			if (check.GeneralCheck.PolicyNames.Count == 0)
			{
				return;
			}

			IQueryBuilder builder = dbManager.QueryBuilder;
			
			string[] toChecked = new string[check.GeneralCheck.PolicyNames.Count];
			check.GeneralCheck.PolicyNames.CopyTo(toChecked, 0);
			List<IPredicate> allPredicates = new List<IPredicate>();
			allPredicates.Add(PredicateUtils.CreateInSetPredicate(
				builder, 
				PoliciesTablesColumns.Name.ToString(), 
				toChecked));
			allPredicates.Add(GetArchivedPredicate_(builder, false));
			IPredicate allPred = PredicateUtils.CombinePredicates(
				builder, 
				allPredicates, 
				BinOperators.And);
			
			ISelect namesQuery = builder.Select(
				revNameColumns_,
				fromPolicies_,
				allPred, 
				null, null);
			DataTable namesTable = dbManager.Select(namesQuery);
			foreach (DataRow dbRow in namesTable.Rows)
			{
				resList.GeneralCheck.PolicyNames.Add(
					System.Convert.ToString(
					dbRow[PoliciesTablesColumns.Name.ToString()]));
			}			
		}

		/// <summary>
		/// The id is passed as object, so callers can supply whatever key type the column holds.
		/// </summary>
		private static IPredicate GetIdPredicate_(
			IQueryBuilder	builder, 
			object 			id)
		{

			return PredicateUtils.CreateEqualsPredicate(
				builder, PoliciesTablesColumns.Id.ToString(), id);
		}

		private static IPredicate GetRevisionPredicate_(
			IQueryBuilder	builder, 
			uint			revision)
		{

			return PredicateUtils.CreateEqualsPredicate(
				builder, PoliciesTablesColumns.Revision.ToString(), revision);
		}

		private static IPredicate GetArchivedPredicate_(
			IQueryBuilder	builder, 
			bool			archived)
		{

			return PredicateUtils.CreateEqualsPredicate(
				builder, PoliciesTablesColumns.Archived.ToString(), archived);
		}

		/// <summary>
		/// Targets the live copy of an id: rows with Archived = true are excluded even when their
		/// id matches.
		/// </summary>
		private IPredicate GetIdNonArchivedPredicate_(
			IQueryBuilder	builder, 
			object 			id)
		{
			return PredicateUtils.CombinePredicates(
				builder, 
				GetIdPredicate_(builder, id), 
				GetArchivedPredicate_(builder, false), 
				BinOperators.And);
		}
		
		/// <summary>
		/// Builds revision = (SELECT MAX(revision) FROM from WHERE id = id), which selects the
		/// newest revision of one id. For example, with revisions 1, 2 and 3 it matches only 3. The
		/// predicate compares the revision alone, so an outer query without its own id filter would
		/// also match other ids that share that revision number.
		/// </summary>
		private IPredicate GetMaxRevisionForIdPredicate_(
			IQueryBuilder	builder, 
			object 			id,
			IFromClause[] 	from)
		{
			
			IColumnName revisionColumn = 
					builder.ColumnName(
					PoliciesTablesColumns.Revision.ToString());

			ISelect maxRevision = 
				builder.Select(
				new IFuncMax[]{
						builder.FuncMax(revisionColumn)},
						from, 
						GetIdPredicate_(builder, id), 
						null, null);
			IPredicate idMaxRevision = 
						builder.BinaryPred(
						BinOperators.Eq, revisionColumn, 
						maxRevision);
			

			return idMaxRevision;
		}
		
		/// <summary>
		/// Unlike GetMaxRevisionForIdPredicate_, the subquery has no WHERE clause. It therefore
		/// matches only the rows that carry the highest revision in the whole table, whatever their
		/// id.
		/// </summary>
		private static IPredicate GetMaxRevisionPredicate_(
			IQueryBuilder	builder, 
			IFromClause[] 	from)
		{			
			IColumnName revisionColumn = 
					builder.ColumnName(
					PoliciesTablesColumns.Revision.ToString());

			ISelect maxRevision = 
				builder.Select(
				new IFuncMax[]{
						builder.FuncMax(revisionColumn)},
						from, 
						null, 
						null, null);
			IPredicate idMaxRevision = 
						builder.BinaryPred(
						BinOperators.Eq, revisionColumn, 
						maxRevision);
			

			return idMaxRevision;
		}
		
		/// <summary>
		/// The name and the exact revision must both match, which picks out one revision of a named
		/// element.
		/// </summary>
		private IPredicate GetNameAndRevisionPredicate_(
			IQueryBuilder	builder, 
			string 			name, 
			uint 			revision)
		{
			return PredicateUtils.CombinePredicates(
				builder, 
				GetNamePredicate_(builder, name), 
				GetRevisionPredicate_(builder, revision), 
				BinOperators.And);
		}
		
		private static IPredicate GetIdAndRevisionPredicate_(
			IQueryBuilder	builder, 
			object 			id, 
			uint 			revision)
		{
			return PredicateUtils.CombinePredicates(
				builder, 
				GetIdPredicate_(builder, id), 
				GetRevisionPredicate_(builder, revision), 
				BinOperators.And);
		}

		/// <summary>
		/// Features are matched with LIKE rather than equality, so the argument is treated as a
		/// pattern.
		/// </summary>
		private static IPredicate GetFeaturePredicate_(
			IQueryBuilder 	builder, 
			string			feature)
		{
			return PredicateUtils.CreateLikePredicate(
				builder, 
				PoliciesTablesColumns.Feature.ToString(),
				feature);
		}
		
		private static IPredicate GetNamePredicate_(
			IQueryBuilder 	builder, 
			string			policyName)
		{
			return PredicateUtils.CreateEqualsPredicate(
				builder, 
				PoliciesTablesColumns.Name.ToString(), 
				policyName);
		}

		private IPredicate GetNameNonArchivedPredicate_(
			IQueryBuilder 	builder, 
			string			policyName)
		{
			return PredicateUtils.CombinePredicates(
				builder, 
				GetNamePredicate_(builder, policyName),
				GetArchivedPredicate_(builder, false),
				BinOperators.And);
		}

		/// <summary>
		/// Runs once to build the from-clauses and column lists held in fields, using the
		/// QueryBuilder of a briefly acquired manager. Array order matters wherever a list is
		/// paired with positional values: InitDefItem_ inserts into allDefItemsColumns_ by
		/// position. The manager is released in finally even if building fails.
		/// </summary>
		private void InitQueryComponents_()
		{
			DBManager dbManager = null;
			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();
				IQueryBuilder builder = dbManager.QueryBuilder;
				// From clauses:
				fromPolicies_ = new IFromClause[] { 
					builder.FromClause(POLICIES_TABLE) };
				fromPublishedPolicies_ = new IFromClause[] { 
					builder.FromClause(PUBLISHED_POLICIES_TABLE) };

				// Columns:
				idColumn_ = new IColumnName[] {
					builder.ColumnName(
						PoliciesTablesColumns.Id.ToString())};
				
				// Revision and Name are the columns the name-collision queries read back; callers
				// look up the Name value by column name.
				revNameColumns_ = new IColumnName[] {
					builder.ColumnName(
						PoliciesTablesColumns.Revision.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.Name.ToString())};

				idRevMetadataBuiltinAndBodyColumns_ = 
					new IColumnName[] {
						builder.ColumnName(
							PoliciesTablesColumns.Id.ToString()), 
						builder.ColumnName(
							PoliciesTablesColumns.Revision.ToString()), 
						builder.ColumnName(
							PoliciesTablesColumns.Metadata.ToString()),
						builder.ColumnName(
							PoliciesTablesColumns.BuiltIn.ToString()),
						builder.ColumnName(
							PoliciesTablesColumns.Body.ToString())};
				
				bodyColumn_ = new IColumnName[] {
					builder.ColumnName(
						PoliciesTablesColumns.Body.ToString())};

				publishConfigColumn_ = new IColumnName[] {
					builder.ColumnName(
						PoliciesTablesColumns.PublishConfig.ToString())};

				IsCheckedOutColumn_ = new IColumnName[] {
					builder.ColumnName(
						PoliciesTablesColumns.IsCheckedOut.ToString())};

				allPoliciesColumns_ = new IColumnName[] {
					builder.ColumnName(
						PoliciesTablesColumns.Id.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.Revision.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.Metadata.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.BuiltIn.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.Body.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.Name.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.IsCheckedOut.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.Archived.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.Feature.ToString()),
					};
				
				#region definitions and definition items

				// From clauses:
				fromDefinitions_ = new IFromClause[] { 
					builder.FromClause(POLICY_DEFS_TABLE_NAME) };

				fromDefItems_ = new IFromClause[] { 
					builder.FromClause(DEF_ITEMS_TABLE) };

				fromDefinitionRelations_ = new IFromClause[] {
					builder.FromClause(DEF_RELATIONS_TABLE) };

				// *** App Info additions
				fromApplicationInfo_ = new IFromClause[] { 
					builder.FromClause(APP_INFO_TABLE) };

				// *** Executable Info additions
				fromExecutableInfo_ = new IFromClause[] { 
					builder.FromClause(EXE_INFO_TABLE) };
			
		

	
				// *** Application Groups additions
				fromApplicationGroups_ = new IFromClause[] { 
					builder.FromClause(APP_GROUPS_TABLE) };

				// Both tables are listed without a join condition. GetApplicationsInfoByGroup
				// supplies the link by adding an Id = pk predicate.
				fromAppGroupsAppInfo_ = new IFromClause[]
						{
							builder.FromClause(APP_GROUPS_TABLE),
							builder.FromClause(APP_INFO_TABLE)
						};


				// Columns:
				allDefinitionsColumns_ = new IColumnName[] {
					builder.ColumnName(
						PoliciesTablesColumns.Id.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.Revision.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.Metadata.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.Name.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.IsCheckedOut.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.BuiltIn.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.Archived.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.Feature.ToString())
					};

				// This order defines the value order used by the def-item insert in InitDefItem_.
				// Adding or moving a column here requires the same change to that values array.
				allDefItemsColumns_ = new IColumnName[] {
					builder.ColumnName(
						PoliciesTablesColumns.Id.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.DefId.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.Name.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.Description.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.Value.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.Info.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.Children.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.BuiltIn.ToString()), 
					builder.ColumnName(
						PoliciesTablesColumns.Action.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.Revision.ToString()),
					builder.ColumnName(
						PoliciesTablesColumns.Last.ToString())};
				
				idInfoBuiltinChildrenColumns_ = 
					new IColumnName[] {
						builder.ColumnName(
							PoliciesTablesColumns.Id.ToString()),
						builder.ColumnName(
							PoliciesTablesColumns.Info.ToString()),
						builder.ColumnName(
							PoliciesTablesColumns.BuiltIn.ToString()), 
						builder.ColumnName(
							PoliciesTablesColumns.Children.ToString())};

				allDefinitionRelationsColumns_ = new IColumnName[] {
						builder.ColumnName(
							DefinitionRelationsColumns.Id.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ParentType.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ParentId.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ParentContainerId.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ParentOnlyDirectDelete.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ChildType.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ChildId.ToString()), 
						builder.ColumnName(
							DefinitionRelationsColumns.ChildContainerId.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ChildOnlyDirectDelete.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.Name.ToString())};
				
				// Holds the same columns as allDefinitionRelationsColumns_, minus Id.
				allExceptIdDefinitionRelationsColumns_ = new IColumnName[] {
						builder.ColumnName(
							DefinitionRelationsColumns.ParentType.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ParentId.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ParentContainerId.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ParentOnlyDirectDelete.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ChildType.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ChildId.ToString()), 
						builder.ColumnName(
							DefinitionRelationsColumns.ChildContainerId.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.ChildOnlyDirectDelete.ToString()),
						builder.ColumnName(
							DefinitionRelationsColumns.Name.ToString())};

				#endregion
				#region counting
				// Gives COUNT(*) the alias COUNT_COLUMN, so callers can read the count by name.
				countColumn_ = 
					new IExpression[]{
						builder.ColumnExpression(
							builder.FuncCount(builder.ColumnName("*")), 
							COUNT_COLUMN)};
				#endregion
			}
			finally
			{
				dbMgrFactory_.ReleaseDBManager(dbManager);
			}
		}
		
		/// <summary>
		/// Only builds the UPDATE that sets IsCheckedOut on the non-archived row with this id; it
		/// does not run it. The statement goes to tableName, so the same helper serves more than
		/// one table.
		/// </summary>
		private IUpdateFromValues GetCheckoutUpdateStmt_(
			object id, 
			bool isCheckedOut, 
			string tableName)
		{
			DBManager dbManager = null;
			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();
				IQueryBuilder builder = dbManager.QueryBuilder;
				return builder.UpdateFromValues(
					tableName, 
					new IColumnAssignment[]{GetColumnAssignment_(
						PoliciesTablesColumns.IsCheckedOut, isCheckedOut)}, 
					GetIdNonArchivedPredicate_(builder, id));
			}
			finally
			{
				dbMgrFactory_.ReleaseDBManager(dbManager);
			}
		}
		
		/// <summary>
		/// Acquires its own manager just to reach a QueryBuilder. A call from
		/// GetCheckoutUpdateStmt_ therefore holds two managers at once.
		/// </summary>
		private IColumnAssignment GetColumnAssignment_(
			PoliciesTablesColumns 	column, 
			object					value)
		{
			DBManager dbManager = null;
			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();
				IQueryBuilder builder = dbManager.QueryBuilder;

				return builder.ColumnAssignment(
					column.ToString(),
					builder.Value(value));
			}
			finally
			{
				dbMgrFactory_.ReleaseDBManager(dbManager);
			}
		}

		/// <summary>
		/// Returns MAX(Id) under the given filter, converted through NormalizeId_. When no rows
		/// match, MAX yields DBNull and the method returns 0; an empty table gives 0, for example.
		/// </summary>
		private ulong GetMaxId_(
			IFromClause[]	from, 
			IPredicate 		where, 
			DBManager 		dbManager)
		{
			IQueryBuilder builder = dbManager.QueryBuilder;

			ISelect sel = 
				builder.Select(
					new IFuncMax[]{
						builder.FuncMax(
							builder.ColumnName(
								PoliciesTablesColumns.Id.ToString()))},
					from, 
					where, 
					null, null);
			object maxId = dbManager.ExecuteScalar(sel);
			if (!maxId.Equals(DBNull.Value))
			{
				return NormalizeId_(maxId);
			}
			return 0;
		}

		/// <summary>
		/// The count only includes archived rows, so the result is true whenever an archived row
		/// with this id exists.
		/// </summary>
		private bool IsPolicyIdArchived_(
			object policyId,
			DBManager dbManager)
		{
			IQueryBuilder builder = dbManager.QueryBuilder;
			object count = dbManager.ExecuteScalar(
				builder.Select(
				new IExpression[] {
					builder.FuncCount(builder.ColumnName("*"))},
				fromPolicies_,
				PredicateUtils.CombinePredicates(
					builder, 
					GetIdPredicate_(builder, policyId), 
					GetArchivedPredicate_(builder, true), 
					BinOperators.And),
				null, null));
			// A null or DBNull result is treated as "not archived" rather than as an error.
			if ((count == null) || (count.Equals(DBNull.Value)))
			{
				return false;
			}

			return System.Convert.ToInt64(count) > 0;
		}

		/// <summary>
		/// Reads the IsCheckedOut flag of the non-archived row with this id. When no row matches,
		/// it throws UpdatedElementNotFound. When several rows match, it logs an error and still
		/// uses the first one.
		/// </summary>
		private bool IsCheckedOut_(object id, IFromClause[] from)
		{
			DBManager dbManager = null;
			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();
				ValidateId_(id);
				IQueryBuilder builder = dbManager.QueryBuilder;
				ISelect select = builder.Select(
					IsCheckedOutColumn_,
					from,
					GetIdNonArchivedPredicate_(builder, id), 
					null, null);
				DataTable result = dbManager.Select(select);
				if (result.Rows.Count == 0)
				{
					tracer_.Warning("IsCheckedOut failed to find a match for id {0}", id);
					throw new SOperationAbortedException(
						Errors.UpdatedElementNotFound, id);
				}
				if (result.Rows.Count > 1)
				{
					tracer_.Error("IsCheckedOut found {0} matches with ID {1}", 
						result.Rows.Count, id);
				}
				// The stored flag is read as a signed byte, and any value above zero counts as
				// checked out.
				return System.Convert.ToSByte(result.Rows[0][0]) > 0;
			}
			catch (SOperationAbortedException)
			{
				throw;
			}
			catch (Exception exp)
			{
				// Unexpected exceptions, including database failures, are logged and wrapped as
				// DALError; SOperationAbortedException passes through unchanged.
				tracer_.Error(exp, "_IsCheckedOut failed");
				throw SOperationAbortedException.FromException(exp, Errors.DALError);
			}
			finally
			{
				ReleaseDBManager_(dbManager);
			}
		}


		#endregion

		#region IApplicationInfoDataSource Members

		public DataRow GetApplicationInfoBySignature(object appSignature)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// get a group's (as a def) executables list
		/// </summary>
		public DataTable GetExecutablesInfoByGroup(object groupDefId)
		{
			// The manager is acquired before the null check. A null groupDefId becomes an
			// ArgumentNullException, which the general catch below rethrows wrapped as a DALError.
			DBManager dbManager = null;
			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();

				if (groupDefId == null)
				{
					throw new ArgumentNullException("groupDefId");
				}

				IQueryBuilder builder = dbManager.QueryBuilder;


				// The groups table is left-joined to executable info on Pk and Id, and that result
				// is inner-joined to the executable-for-application table on Pk and ExecutableId.
				// Because the outer join is inner, only group rows with a matching executable link
				// are kept.
				IFromJoin from =
					builder.FromClause(
						JoinTypes.Inner,
						builder.FromClause(
							JoinTypes.Left,
							builder.TableName(
								APP_GROUPS_TABLE),
							builder.TableName(
								EXE_INFO_TABLE),
							builder.ColumnName("Pk"),
							builder.ColumnName("Id")),
							builder.TableName(EXE_FOR_APP_TABLE),
							builder.ColumnName("Pk"),
							builder.ColumnName("ExecutableId")
						);

				List<IPredicate> allPredicates = new List<IPredicate>();

				allPredicates.Add(
					builder.BinaryPred(
						BinOperators.Eq, 
						builder.ColumnName(APP_GROUPS_GROUP_COLUMN),
						builder.Value(groupDefId)));

				// Restricts the rows to entries whose Type is ProgramType.Executable, leaving out
				// application entries in the same group.
				allPredicates.Add(
					builder.BinaryPred(
						BinOperators.Eq,
						builder.ColumnName("Type"),
						builder.Value((int)ProgramType.Executable)));

				ISelect select = builder.Select(
					builder.AllColumns,
					new IFromClause[] { from},
					PredicateUtils.CombinePredicates(
					builder, 
					allPredicates, 
					BinOperators.And), 
					null, null);

				return dbManager.Select(select);
			}
			catch (SOperationAbortedException)
			{
				throw;
			}
			catch (Exception exp)
			{
				tracer_.Error(exp, "GetExecutablesInfoByGroup failed");
				throw SOperationAbortedException.FromException(exp, Errors.DALError);
			}
			finally
			{
				ReleaseDBManager_(dbManager);
			}
		}


		/// <summary>
		/// Get a group's (as a def) list of application infos
		/// </summary>
		public DataTable GetApplicationsInfoByGroup(object groupDefId)
		{
			// Lists the application info rows of one group. The groups and application info tables
			// are linked by the Id = pk predicate and filtered to the group id and
			// ProgramType.Application. Only the applicationinfo columns are returned.
			DBManager dbManager = null;
			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();

				if (groupDefId == null)
				{
					throw new ArgumentNullException("groupDefId");
				}

				IQueryBuilder builder = dbManager.QueryBuilder;

				List<IPredicate> allPredicates = new List<IPredicate>();

				allPredicates.Add(
					builder.BinaryPred(
						BinOperators.Eq, 
						builder.ColumnName(APP_GROUPS_GROUP_COLUMN),
						builder.Value(groupDefId)));

					allPredicates.Add(
					builder.BinaryPred(
						BinOperators.Eq,
						builder.ColumnName("Id"),
						builder.ColumnName("pk")));

				// The Type column is qualified with the applicationGroups table name here, unlike
				// the unqualified Type in GetExecutablesInfoByGroup.
				allPredicates.Add(
					builder.BinaryPred(
						BinOperators.Eq,
						builder.ColumnName("applicationGroups.Type"),
						builder.Value((int)ProgramType.Application)));

				ISelect select = builder.Select(
					new IColumnName[]{
						builder.ColumnName("applicationinfo.*")
					},
					fromAppGroupsAppInfo_,
					PredicateUtils.CombinePredicates(
					builder, 
					allPredicates, 
					BinOperators.And), 
					null, null);

				return dbManager.Select(select);
			}
			catch (SOperationAbortedException)
			{
				throw;
			}
			catch (Exception exp)
			{
				tracer_.Error(exp, "GetApplicationsInfoByGroup failed");
				throw SOperationAbortedException.FromException(exp, Errors.DALError);
			}
			finally
			{
				ReleaseDBManager_(dbManager);
			}
		}


		public DataTable GetApplicationsInfoByVendor(string vendor)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public DataTable GetAllApplicationsInfo(uint chunkNumber, ulong chunkSize, out bool moreItems)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}




}
