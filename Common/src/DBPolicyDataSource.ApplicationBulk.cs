/*
 * Imports application records in bulk and files each new one under the uncategorized applications
 * group. AddChunkBulkApplicationInfo_ reads which incoming IDs already exist and builds insert
 * commands for new rows only. Where an applicationid is given, it also adds a link row to that
 * parent application. For each new application it adds a def item to the uncategorized group of
 * the application-groups definition. It then runs all inserts as one bulk insert and commits both
 * definitions. MoveApplicationsToGroup_ reassigns the group of a set of executables, and both
 * methods work through the caller's DBManager and its query builder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Caltavex.Common;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Collections;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Services;
using Caltavex.Utils.Trace;
using Exception = System.Exception;
using IQueryBuilder = Caltavex.Utils.DB.IQueryBuilder;

namespace Caltavex
{
    public partial class DBPolicyDataSource : IPolicyDataSource, IDefinitionDataSource,IApplicationInfoDataSource, IDisposable, IDefinitionToRevisionDS
	{
	    /// <summary>Columns of the application tables that the bulk import keys and links rows by.</summary>
	    private enum TableColumns
	    {
		/// <summary>
		/// Names are used as column names through ToString().
		/// </summary>
		id,
		applicationid,
		executableid
	    }

	    /// <summary>
	    /// Sets the group column to targetGroupId on APP_GROUPS_TABLE rows whose id is in appIds
	    /// and whose type is 1; IDs that match no such row are simply not updated.
	    /// </summary>
	    private void MoveApplicationsToGroup_(IEnumerable<object> appIds, object targetGroupId, DBManager policiesDbManager)
	    {
		try
		{
		    // Build IN(...) ids set
		    IQueryBuilder queryBuilder = policiesDbManager.QueryBuilder;
		    IList idSet = new ArrayList();
		    foreach (object appId in appIds)
		    {
			// Each ID is wrapped as a query value for the IN set.
			idSet.Add(queryBuilder.Value(appId));
		    }

		    // Select All applications whose id is in the supplied set
		    IPredicate inSetPredicate = PredicateUtils.CombinePredicates(queryBuilder,
										 PredicateUtils.CreateInSetPredicate(queryBuilder, TableColumns.id.ToString(), idSet),
										 PredicateUtils.CreateEqualsPredicate(queryBuilder, "type", 0x1/*executables*/),
										 BinOperators.And);

		    IColumnAssignment assignment = queryBuilder.ColumnAssignment(APP_GROUPS_GROUP_COLUMN, queryBuilder.Value(targetGroupId));
		    IUpdate updateCommand = queryBuilder.UpdateFromValues(APP_GROUPS_TABLE,
								       new IColumnAssignment[] { assignment },
								       inSetPredicate);
		    // Any failure, including one from the update, is traced and rethrown as
		    // SOperationAbortedException.
		    policiesDbManager.Update(updateCommand);
		}
		catch (Exception e)
		{
		    tracer_.Error(e, "MoveApplicationsToGroup(Impl)  failed");
		    throw SOperationAbortedException.FromException(e, Errors.OperationAborted_BadUsageOrConditions);
		}
	    }

	    /// <summary>
	    /// Returns the row count from the bulk insert, or 0 when every incoming ID already exists.
	    /// A null or empty table, or one without an id column, throws ArgumentNullException.
	    /// </summary>
	    private int AddChunkBulkApplicationInfo_(DataTable applicationData, DBManager policiesDbManager)
	    {
		if ((applicationData == null) || applicationData.Rows.Count == 0)
		{
		    throw new ArgumentNullException("applicationData");
		}

		if (!applicationData.Columns.Contains(TableColumns.id.ToString()))
		{
		    throw new ArgumentNullException("applicationData.Columns[" + TableColumns.id.ToString() + "]");
		}

		IQueryBuilder queryBuilder = policiesDbManager.QueryBuilder;
		IList applicationIdSet = new ArrayList();
		// Collects all incoming IDs so their existence can be checked with one query instead of
		// one per row.
		foreach (DataRow application in applicationData.Rows)
		{
		    if (application[TableColumns.id.ToString()] != null)
			applicationIdSet.Add(queryBuilder.Value(application[TableColumns.id.ToString()]));
		}

		// Selects the id of each incoming application already present in the application info
		// table.
		IBinaryPred readPredicate = queryBuilder.BinaryPred(BinOperators.Is,
		    queryBuilder.ColumnName(TableColumns.id.ToString()),
		    queryBuilder.Set(applicationIdSet));
		ISelect selectCommand = queryBuilder.Select(new IColumnName[] { queryBuilder.ColumnName(TableColumns.id.ToString()) }, fromApplicationInfo_, readPredicate, null, null);
		DataTable existingDataSet = policiesDbManager.Select(selectCommand);
		// Making id the primary key lets Rows.Find look rows up by ID. IDs added later by this
		// loop are caught too, so with incoming A, B, A where B exists, only the first A is
		// inserted.
		DataColumn[] primaryKey = new DataColumn[] { existingDataSet.Columns[0] };
		existingDataSet.PrimaryKey = primaryKey;

		IList insertCommands = new List<IInsert>();

		// initialize Inspector Policy instance & generate def item
		PolicyDefinition def = GetDefsMetadata(new object[] { ReservedDefinitions.KnownApplications })[0];
		PolicyDefinition groupsDef = GetDefsMetadata(new object[] { ReservedDefinitions.ApplicationGroupsRepository })[0];

		uint groupId;
		// Finds the uncategorized group's row in the groups repository; its latest items supply
		// the DefItem that receives the new applications as children.
		IList<object> groupRow = CheckValueExistsInDef_((ulong)ReservedDefinitions.ApplicationGroupsRepository, UNCATEGORIZED_APPS_GROUP_ID.ToString(), CompareModes.Equals, policiesDbManager, out groupId);
		IList<DefItem> lastGroupItems = FetchLastItems_(policiesDbManager, groupsDef, groupRow);
		DefItem uncategorizedGroupItem = lastGroupItems[0];
		// Example: with 3 existing children, two new rows become App_3 and App_4.
		int i = uncategorizedGroupItem.Children.Count;
		foreach (DataRow application in applicationData.Rows)
		{
		    if ((application[TableColumns.id.ToString()] != null) && (existingDataSet.Rows.Find(application[TableColumns.id.ToString()]) == null))
		    {
			// Update application metadata table
			IColumnName[] insertColumns = new IColumnName[applicationData.Columns.Count - 1];
			// The table must contain an applicationid column: it is the one column skipped, and
			// these arrays leave room for exactly one skip.
			IValue[] values = new IValue[applicationData.Columns.Count - 1];
			int k = 0;
			for (int j = 0; j < applicationData.Columns.Count; j++)
			{
			    if (applicationData.Columns[j].ColumnName != TableColumns.applicationid.ToString())
			    {
				insertColumns[k] = queryBuilder.ColumnName(applicationData.Columns[j].ColumnName);
				values[k] = queryBuilder.Value(application[j]);
				k++;
			    }
			}

			insertCommands.Add(queryBuilder.InsertFromValues(APP_INFO_TABLE, insertColumns, values));
			// The link row is added only when applicationid holds a value, and it follows the
			// row's info insert in the list.
			if (application[TableColumns.applicationid.ToString()] != null && application[TableColumns.applicationid.ToString()] != DBNull.Value)
			{
			    insertCommands.Add(AttachExeToApplication_(application[TableColumns.id.ToString()].ToString(), application[TableColumns.applicationid.ToString()].ToString(), policiesDbManager));
			}

			// Records the ID so a repeat of it later in this chunk is skipped.
			existingDataSet.Rows.Add(new object[] { application[TableColumns.id.ToString()] });

			// Update application inspector policy definition
			DefItem defItem = def.GenerateDefItem(application[TableColumns.id.ToString()].ToString(), UNCATEGORIZED_APPS_GROUP_ID.ToString(), string.Empty);
			// Child names go on from the group's existing children and count only the rows that
			// are actually added.
			string name = "App_" + i.ToString();

			// Children are keyed by the generated name.
			uncategorizedGroupItem.Children.Add(name, defItem);
			i++;
		    }
		}

		// Returns before touching the database when nothing is new, so neither definition is
		// committed in that case.
		IBulkInsert bulkInsert = queryBuilder.BulkInsert(insertCommands);
		if (insertCommands.Count == 0)
		    return 0;
		// write data to db
		int affected = policiesDbManager.Insert(bulkInsert);

		// commit definitions, apply & update revision
		CommitDef_(groupsDef, true, true, policiesDbManager, false);
		// Runs only after the bulk insert succeeds; the groups definition is committed before the
		// known-applications definition.
		CommitDef_(def, true, true, policiesDbManager, false);

		return affected;
	    }

	    /// <summary>
	    /// Builds, but does not run, the insert linking an executable to its application; the
	    /// caller adds it to the bulk list. Values follow the column order: appId, then exeId.
	    /// </summary>
	    private static IInsert AttachExeToApplication_(object exeId, object appId, DBManager policiesDbManager)
	    {
		IQueryBuilder queryBuilder = policiesDbManager.QueryBuilder;
		IList insertColumns = new List<IColumnName>(new IColumnName[] { queryBuilder.ColumnName(TableColumns.applicationid.ToString()), queryBuilder.ColumnName(TableColumns.executableid.ToString()) });
		IList insertValues = new List<IValue>(new IValue[] { queryBuilder.Value(appId), queryBuilder.Value(exeId) });
		IInsert insertCommand = queryBuilder.InsertFromValues(EXE_FOR_APP_TABLE, insertColumns, insertValues);

		return insertCommand;
	    }
	}
}
