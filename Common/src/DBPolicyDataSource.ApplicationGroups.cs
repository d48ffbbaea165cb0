/*
 * Stores application groups, applications and executables in the policies database and keeps the
 * ApplicationGroupsRepository and uncategorized-group policy definitions in step with them. The
 * public methods acquire a connected DBManager and, where they write, open a Serializable
 * transaction. They pass that same manager to the private helpers so all statements share the
 * transaction, then commit, or roll back and rethrow on failure. Membership lives in the
 * application-groups table as rows of group, Type and Id: Type 1 for applications and Type 0 for
 * executables, and new ones start in UNCATEGORIZED_APPS_GROUP_ID. Non-aborted exceptions are
 * traced and wrapped, and the manager is released in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Caltavex.Utils;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Services;
using Caltavex.Utils.Trace;

using Caltavex.Common;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
	#region DBPolicyDataSource
	public partial class DBPolicyDataSource : IPolicyDataSource, IDefinitionDataSource, IApplicationInfoDataSource, IDisposable, IDefinitionToRevisionDS
	{
		#region IApplicationInfoDataSource Implementation

		//Application Group handling
		public void DeleteApplicationGroup(object groupId)
		{
			// Detaches every member of the group by reassigning its rows to the uncategorized
			// group, and removes the group's item from the ApplicationGroupsRepository definition,
			// both in one Serializable transaction.
			DBManager policiesDbManager = null;
			try
			{
				policiesDbManager = this.dbMgrFactory_.AcquireConnectedDBManager();
				// The argument check sits inside the outer try, so a null groupId reaches the
				// caller wrapped in SOperationAbortedException rather than as
				// ArgumentNullException.
				if (groupId == null)
					throw new ArgumentNullException("groupId");
				
				policiesDbManager.StartTransaction(IsolationLevel.Serializable);
				try
				{
					IQueryBuilder queryBuilder = policiesDbManager.QueryBuilder;
					IBinaryPred where = queryBuilder.BinaryPred(BinOperators.Eql, queryBuilder.ColumnName(APP_GROUPS_GROUP_COLUMN), queryBuilder.Value(groupId));
					// The update is only built here; it runs after the definition item is removed,
					// and it matches rows of both Types, so applications and executables alike
					// fall back to the uncategorized group.
					IColumnAssignment columnAssigment1 = queryBuilder.ColumnAssignment(APP_GROUPS_GROUP_COLUMN, queryBuilder.Value((uint)UNCATEGORIZED_APPS_GROUP_ID));
					IUpdate updateClauseGroups = queryBuilder.UpdateFromValues(APP_GROUPS_TABLE, new IColumnAssignment[] { columnAssigment1}, where);

					//Delete item
					DefItem def = this.FetchDefItem_(policiesDbManager, (ulong)ReservedDefinitions.ApplicationGroupsRepository, groupId, null, false, true);
					// A missing item is not an error: the member rows are still moved and the
					// transaction still commits.
					if (def != null)
					{
						// CreateNewApplicationGroup creates groups with AllowOnlyDirectDeletion
						// set to true; it is cleared on the fetched item before the item is
						// removed from its definition.
						def.AllowOnlyDirectDeletion = false;
						def.RemoveFromDefinition();
						this.CommitDef_(def.Definition, false, true, policiesDbManager, false);
					}

					policiesDbManager.Update(updateClauseGroups);
					policiesDbManager.Commit();
				}
				catch
				{
					// Any failure after StartTransaction, including one in CommitDef_, undoes both
					// the definition change and the membership update before the exception reaches
					// the outer handlers.
					policiesDbManager.Rollback();
					throw;
				}
			}
			catch(SOperationAbortedException)
			{
				throw;
			}
			catch(Exception e)
			{
				// Other exceptions are traced, then rethrown as SOperationAbortedException with
				// the AttemptedToModifyDataFromDbConflict code, the same pattern the other public
				// methods use.
				this.tracer_.Error(e, "DeleteApplicationGroup failed");
				throw SOperationAbortedException.FromException(e, Errors.AttemptedToModifyDataFromDbConflict);
			}
			finally
			{
				// Runs on every path, including the early throws; the manager came from
				// dbMgrFactory_ and goes back through ReleaseDBManager_.
				this.ReleaseDBManager_(policiesDbManager);
			}
		}

		/// <summary>
		/// Applies membership changes for an existing group and commits its definition item,
		/// returning a group rebuilt from the committed item.
		/// </summary>
		public ApplicationGroup CommitApplicationGroupChanges(ApplicationGroup group, IList<object> appIdsToAdd, IList<object> appIdsToRemove, IList<object> exeIdsToAdd, IList<object> exeIdsToRemove)
		{
			DBManager policiesDbManager = null;
			try
			{
				policiesDbManager = this.dbMgrFactory_.AcquireConnectedDBManager();
				if (group == null)
					throw new ArgumentNullException("group");
				policiesDbManager.StartTransaction(IsolationLevel.Serializable);
				try
				{
					// Removals run before additions, so an id present in both the remove and add
					// lists ends up in group.Id because the later move wins. Null or empty lists
					// are skipped.
					if (appIdsToRemove != null && appIdsToRemove.Count > 0)
					{
						this.MoveApplicationsToGroup_(appIdsToRemove, UNCATEGORIZED_APPS_GROUP_ID, policiesDbManager);
					}
                    if (appIdsToAdd != null && appIdsToAdd.Count > 0)
                    {
                        this.MoveApplicationsToGroup_(appIdsToAdd, group.Id, policiesDbManager);
                    }
					if (exeIdsToRemove != null && exeIdsToRemove.Count > 0)
					{
						this.MovePolicyExecutablesToGroup_(exeIdsToRemove, UNCATEGORIZED_APPS_GROUP_ID, policiesDbManager);
					}
					if (exeIdsToAdd != null && exeIdsToAdd.Count > 0)
					{
						this.MovePolicyExecutablesToGroup_(exeIdsToAdd, group.Id, policiesDbManager);
					}

					// The group is committed last, inside the same transaction; the returned
					// ApplicationGroup wraps the item that CommitItemTrees_ gives back, not the
					// caller's instance.
					group = new ApplicationGroup(this.CommitItemTrees_(new DefItem[] { group.ToDefItem() }, false, true, policiesDbManager)[0]);

					policiesDbManager.Commit();
				}
				catch 
				{
					policiesDbManager.Rollback();
					throw;
				}
			}
			catch(SOperationAbortedException)
			{
				throw;
			}
			catch(Exception e)
			{
				this.tracer_.Error(e, "CommitApplicationGroupChanges failed");
				throw SOperationAbortedException.FromException(e, Errors.AttemptedToModifyDataFromDbConflict);
			}
			finally
			{
				this.ReleaseDBManager_(policiesDbManager);
			}
			// Reached only when the try completes; every failure leaves through a throw above.
			return group;
		}

		/// <summary>
		/// Creates a group item in the ApplicationGroupsRepository definition with a fresh numeric
		/// ID as its Value, then moves the listed applications and executables into it.
		/// </summary>
		public ApplicationGroup CreateNewApplicationGroup(IList<object> appIdsInGroup, IList<object> exeIdsInGroup, string groupName, string groupDescription)
		{
			DBManager policiesDbManager = null;
			try
			{
				policiesDbManager = this.dbMgrFactory_.AcquireConnectedDBManager();
				// A null or empty name is rejected; because the check is inside the try, it
				// surfaces as SOperationAbortedException.
				if ((groupName == null)  || (groupName == string.Empty)) 
					throw new ArgumentNullException("groupName");
				
				policiesDbManager.StartTransaction(IsolationLevel.Serializable);
				try
				{
					PolicyDefinition def = this.GetDefMetadata(policiesDbManager, ReservedDefinitions.ApplicationGroupsRepository, null, false, true);
					// The blank item is generated from the repository's metadata and then filled
					// in; its Value becomes the group ID used below for membership.
					DefItem itm = def.GenerateDefItem(string.Empty, string.Empty, string.Empty);
					itm.Name = groupName;
					itm.Description = groupDescription;
					// DeleteApplicationGroup sets this back to false before removing such an item.
					itm.AllowOnlyDirectDeletion = true;
					// The ID is computed inside the same Serializable transaction as the commit
					// that uses it; for example, a largest existing ID of 7 yields 8.
					itm.Value = this.GetNewApplicationGroupID_(policiesDbManager).ToString();
					// The group's item is committed before any membership move, and the moves use
					// the committed item's Value as the target.
					itm = this.CommitItemTrees_(new DefItem[] { itm }, false, true, policiesDbManager)[0];
					ApplicationGroup appGroup = new ApplicationGroup(itm);
					// The returned group was built before the moves, from the committed item
					// alone.
					if (appIdsInGroup.Count > 0) 
					{
						this.MoveApplicationsToGroup_(appIdsInGroup, itm.Value, policiesDbManager);
					}
					if (exeIdsInGroup.Count > 0)
					{
						this.MovePolicyExecutablesToGroup_(exeIdsInGroup, itm.Value, policiesDbManager);
					}
					policiesDbManager.Commit();
					return appGroup;
				}
				catch 
				{
					policiesDbManager.Rollback();
					throw;
				}
			}
			catch(SOperationAbortedException)
			{
				throw;
			}
			catch(Exception e)
			{
				this.tracer_.Error(e, "CreateNewApplicationGroup failed");
				throw SOperationAbortedException.FromException(e, Errors.AttemptedToModifyDataFromDbConflict);
			}
			finally
			{
				this.ReleaseDBManager_(policiesDbManager);
			}
		}

		/// <summary>
		/// Returns one more than the largest Value among ApplicationGroupsRepository items that lie
		/// below UNCATEGORIZED_APPS_GROUP_ID.
		/// </summary>
		private UInt64 GetNewApplicationGroupID_(DBManager policiesDbManager)
		{
			try
			{
				IQueryBuilder builder = policiesDbManager.QueryBuilder;
				// Both conditions must hold: the item belongs to the ApplicationGroupsRepository
				// definition and its value is less than the uncategorized ID, which keeps that
				// reserved ID and anything above it out of MAX.
				IPredicate whereMaxClause = PredicateUtils.CombinePredicates(builder, builder.BinaryPred(BinOperators.LT, builder.ColumnName(DEF_ITEMS_TABLE_VALUE_COLUMN), builder.Value((uint)UNCATEGORIZED_APPS_GROUP_ID)), PredicateUtils.CreateEqualsPredicate(builder, DEF_ITEMS_TABLE_DEFID_COLUMN, (uint)ReservedDefinitions.ApplicationGroupsRepository), BinOperators.And);
				ISelect selectClause = builder.Select(new IExpression[] {builder.FuncMax(builder.ColumnName(DEF_ITEMS_TABLE_VALUE_COLUMN))}, fromDefItems_, whereMaxClause);
				// Example: repository items with values 3, 5 and 9, all under the uncategorized
				// ID, give MAX 9 and a new ID of 10.
				return Convert.ToUInt64(policiesDbManager.ExecuteScalar(selectClause)) + 1;
			}
			catch(SOperationAbortedException)
			{
				throw;
			}
			catch(Exception e)
			{
				this.tracer_.Error(e, "GetNewApplicationGroupID_ failed");
				throw SOperationAbortedException.FromException(e, Errors.AttemptedToModifyDataFromDbConflict);
			}
		}

		/// <summary>
		/// Moves applications and executables to targetGroupId in one transaction; either list may
		/// be null, but not both.
		/// </summary>
		public void MoveApplicationsToGroup(IList<object> exeIds, IList<object> appIds, object targetGroupId)
		{
			DBManager policiesDbManager = null;
			try
			{
				// These checks run before a manager is acquired, but inside the try, so they are
				// traced and wrapped like other failures.
				if ((exeIds == null) && (appIds == null))
					throw new ArgumentNullException("appIds and exeIds");

				if (targetGroupId == null)
					throw new ArgumentNullException("targetGroupId");

				policiesDbManager = this.dbMgrFactory_.AcquireConnectedDBManager();
				policiesDbManager.StartTransaction(IsolationLevel.Serializable);
				try
				{
					// Applications are moved before executables; both go through the private
					// helpers with this transaction's manager, so a failure in either undoes both.
					if ((appIds != null) && (appIds.Count > 0))
					{
						this.MoveApplicationsToGroup_(appIds, targetGroupId, policiesDbManager);
					}
					if ((exeIds != null) && (exeIds.Count > 0))
					{
						this.MovePolicyExecutablesToGroup_(exeIds, targetGroupId, policiesDbManager);
					}
					policiesDbManager.Commit();
				}
				catch 
				{
					policiesDbManager.Rollback();
					throw;
				}
			}
			catch(SOperationAbortedException)
			{
				throw;
			}
			catch(Exception e)
			{
				this.tracer_.Error(e, "Move ApplicationsToGroup failed");
				throw SOperationAbortedException.FromException(e, Errors.AttemptedToModifyDataFromDbConflict);
			}
			finally
			{
				this.ReleaseDBManager_(policiesDbManager);
			}


		}
		
		//Application related
		public void AddBulkApplicationInfo(DataTable applicationData)
		{

			// Splits the rows into packets of 100. Example: 250 rows give count 3, covering rows
			// 0–99, 100–199 and 200–249; 200 rows also give 3, and the third packet comes out
			// empty.
			int count = ((Convert.ToInt32(applicationData.Rows.Count/100))+1);
			// k carries across packets and is not reset per pass, so each outer pass resumes where
			// the previous one stopped.
			int k=0;
			DBManager policiesDbManager = null;
			try
			{
				policiesDbManager = this.dbMgrFactory_.AcquireConnectedDBManager();
				policiesDbManager.StartTransaction(IsolationLevel.Serializable);
				try
				{
					for (int i=1;i<=count;i++)
					{
						DataTable tablePacket; 
						// Clone copies only the schema, so each packet starts empty with the same
						// columns and ImportRow can copy rows into it.
						tablePacket = applicationData.Clone();
					
						for (;k<(i*100)&&k<applicationData.Rows.Count;k++)
						{
							tablePacket.ImportRow(applicationData.Rows[k]);
						}
						// Empty packets are skipped, which happens when the row count is zero or a
						// multiple of 100; with no rows the transaction commits having written
						// nothing.
						if (tablePacket.Rows.Count>0) 
						{
							this.AddChunkBulkApplicationInfo_(tablePacket, policiesDbManager);
						}
					}
					// All packets share one transaction, so a failure in any packet also rolls
					// back every earlier packet.
					policiesDbManager.Commit();
				}
				catch 
				{
					policiesDbManager.Rollback();
					throw;
				}
			}
			catch(SOperationAbortedException)
			{
				throw;
			}
			catch(Exception e)
			{
				this.tracer_.Error(e, "AddBulkApplicationInfo failed");
				throw SOperationAbortedException.FromException(e, Errors.AttemptedToModifyDataFromDbConflict);
			}
			finally
			{
				this.ReleaseDBManager_(policiesDbManager);
			}
		}

		/// <summary>
		/// Counts applications per group, returning a Hashtable that maps the group column's value
		/// to its count, both as strings.
		/// </summary>
		public IDictionary GetApplicationsCountByGroupId()
		{
			DBManager policiesDbManager = null;
			IDictionary itemsCount = new Hashtable();
			try
			{
				policiesDbManager = this.dbMgrFactory_.AcquireConnectedDBManager();
				IQueryBuilder builder = policiesDbManager.QueryBuilder;

				// Type 1 selects application rows; executables are stored with Type 0 and are not
				// counted.
				IBinaryPred whereClause = builder.BinaryPred(BinOperators.Eql, builder.ColumnName("Type"), builder.Value(1) );
				// Groups by the group column and aliases COUNT(*) as Cnt, so each group appears
				// once and Hashtable.Add never sees a duplicate key. A group with no applications
				// is absent rather than mapped to zero.
				ISelect selectClause = builder.Select(new IExpression[]{builder.ColumnName(APP_GROUPS_GROUP_COLUMN), builder.ColumnExpression(builder.FuncCount(builder.ColumnName("*")) ,"Cnt")}, fromApplicationGroups_, whereClause, null , new IColumnName[] {builder.ColumnName(APP_GROUPS_GROUP_COLUMN ) } );
				DataTable itemsTable = policiesDbManager.Select(selectClause);
				foreach(DataRow row in itemsTable.Rows)
				{
					itemsCount.Add(row[APP_GROUPS_GROUP_COLUMN].ToString(), row["Cnt"].ToString());
				}
				return itemsCount;
			}
			catch(Exception e)
			{
				this.tracer_.Error(e, "GetApplicationsInfoByGroup failed");
				throw SOperationAbortedException.FromException(e, Errors.AttemptedToModifyDataFromDbConflict);
			}
			finally
			{
				this.ReleaseDBManager_(policiesDbManager);
			}
		}
		

		/// <summary>
		/// Records an installed application. The executable, then each installer, is inserted if
		/// new or has its hit count raised if known, and new items are added to the uncategorized
		/// group's definition.
		/// </summary>
		public void InsertApplicationInformation(ApplicationProperties applicationInfo)
		{
			DBManager policiesDbManager = null;
			try
			{
				policiesDbManager = this.dbMgrFactory_.AcquireConnectedDBManager();
				if (applicationInfo== null)
					throw new ArgumentNullException("applicationInfo");

				policiesDbManager.StartTransaction(IsolationLevel.Serializable);
				try
				{
					// exeExists becomes true only when this call inserts the executable; a hash
					// already present leaves it false.
					bool exeExists = false;
					object exePK;
					bool defUpdated = false;
					IQueryBuilder builder = policiesDbManager.QueryBuilder;
					// The executable is matched by hash; a known hash bumps its Hits instead of
					// inserting a second row.
					if (!this.CheckIfExecutableExists_(applicationInfo.ExeProp.ExecutableHash, policiesDbManager, out exePK))
					{
						exePK = this.InsertExecutableInformation_(applicationInfo.ExeProp, applicationInfo.CertificProp, policiesDbManager);
						exeExists = true;
					}
					else
					{
						IncrementExecutableHit_(policiesDbManager, applicationInfo.ExeProp.ExecutableHash);
					}

					// The uncategorized group's definition is fetched once and collects the new
					// items for all installers; it is committed after the loop.
					PolicyDefinition def = FetchPolicyDefinition_(policiesDbManager, UNCATEGORIZED_APPS_GROUP_ID, null);

					foreach (InstallerProperties installer in applicationInfo.InstallerPropArray )
					{
						// Reset per installer so that a new application in one pass does not force
						// a link in the next.
						defUpdated = false;
						object appPK;
						// Applications are matched by ProductName alone, so installers with the
						// same product name share one row.
						if (!this.CheckIfApplicationExists_(installer,policiesDbManager, out appPK))
						{
							List<IColumnName> exeColumnNames = new List<IColumnName>();
							List<IValue> exeValues = new List<IValue>();
							//Add installer name to columns
							exeColumnNames.Add(builder.ColumnName("InstallerName"));
							exeValues.Add(builder.Value(installer.InstallerName));
							//Add type to columns
							exeColumnNames.Add(builder.ColumnName("Type"));
							exeValues.Add(builder.Value((int)installer.InstType));
							// Optional columns are included only when the property differs from
							// the empty string; InstallerName and Type are always written.
							if (installer.ProductName != string.Empty) 
							{
								exeColumnNames.Add(builder.ColumnName("ProductName"));
								exeValues.Add(builder.Value(installer.ProductName));
							}
							if (installer.ProductCode != string.Empty)
							{
								exeColumnNames.Add(builder.ColumnName("ProductCode"));
								exeValues.Add(builder.Value(installer.ProductCode));
							}
							if (installer.ProductVersion != string.Empty)
							{
								exeColumnNames.Add(builder.ColumnName("ProductVersion"));
								exeValues.Add(builder.Value(installer.ProductVersion));
							}
							if (installer.Manufacturer != string.Empty)
							{
								exeColumnNames.Add(builder.ColumnName("Manufacturer"));
								exeValues.Add(builder.Value(installer.Manufacturer));
							}
							if (installer.ContactInformation != string.Empty)
							{
								exeColumnNames.Add(builder.ColumnName("ContactInfo"));
								exeValues.Add(builder.Value(installer.ContactInformation));
							}
							if (installer.PublisherWebsite != string.Empty)
							{
								exeColumnNames.Add(builder.ColumnName("Website"));
								exeValues.Add(builder.Value(installer.PublisherWebsite));
							}
							IInsert insertClause = builder.InsertFromValues(APP_INFO_TABLE, exeColumnNames, exeValues);
							policiesDbManager.Insert(insertClause);
							// Re-reads the row by ProductName to obtain the pk the database
							// assigned, which the group row and the link both need.
							this.CheckIfApplicationExists_(installer,policiesDbManager, out appPK);
							defUpdated = true;
							// The new application joins the uncategorized group with Type 1, the
							// Type that GetApplicationsCountByGroupId counts.
							insertClause = builder.InsertFromValues(APP_GROUPS_TABLE, new IColumnName[]{builder.ColumnName(APP_GROUPS_GROUP_COLUMN), builder.ColumnName("Type"), builder.ColumnName("Id")}, new IValue[]{builder.Value(UNCATEGORIZED_APPS_GROUP_ID), builder.Value(1), builder.Value(appPK)});
							policiesDbManager.Insert(insertClause);
							// Adds an item valued by ProductName to the uncategorized definition;
							// the CommitDef_ call after the loop saves it.
							def.GenerateDefItem(installer.ProductName, UNCATEGORIZED_APPS_GROUP_ID.ToString(), string.Empty);
						}
						else
						{
							IncrementApplicationHit_(policiesDbManager, installer);
						}
						// A link is written when either side is new in this call; when both the
						// executable and the application already existed, no link is inserted.
						if(defUpdated ||  exeExists)
						{
							policiesDbManager.Insert(AttachExeToApplication_(exePK, appPK, policiesDbManager));
							
						}

					}
					// One CommitDef_ saves every item generated in the loop, before the
					// transaction commits.
					this.CommitDef_(def, true, true, policiesDbManager, false);
					policiesDbManager.Commit();	
				}
				catch 
				{
					policiesDbManager.Rollback();
					throw;
				}
			}
			catch(SOperationAbortedException)
			{
				throw;
			}
			catch(Exception e)
			{
				this.tracer_.Error(e, "InsertExecutableInformation failed");
				throw SOperationAbortedException.FromException(e, Errors.AttemptedToModifyDataFromDbConflict);
			}
			finally
			{
				this.ReleaseDBManager_(policiesDbManager);
			}
		}

		/// <summary>
		/// Adds a single executable unless its hash is already stored; a known hash returns at
		/// once, without a transaction and without raising Hits.
		/// </summary>
		public void InsertExecutableInformation(ExeProperties fileInfo, CertificateProperties certificate)
		{
			// Checked before the try, so a null fileInfo reaches the caller as a plain
			// ArgumentNullException, unwrapped.
			if (fileInfo== null)
				throw new ArgumentNullException("fileInfo");

			DBManager policiesDbManager = null;
			try
			{
				policiesDbManager = this.dbMgrFactory_.AcquireConnectedDBManager();
				object exePK;
				// The existence check runs before the transaction starts.
				if (this.CheckIfExecutableExists_(fileInfo.ExecutableHash, policiesDbManager, out exePK))
				{
					return ;
				}

				policiesDbManager.StartTransaction(IsolationLevel.Serializable);
				try
				{
					this.InsertExecutableInformation_(fileInfo, certificate, policiesDbManager);
					policiesDbManager.Commit();
				}
				catch 
				{
					policiesDbManager.Rollback();
					throw;
				}
			}
			catch(SOperationAbortedException)
			{
				throw;
			}
			catch(Exception e)
			{
				this.tracer_.Error(e, "InsertExecutableInformation failed");
				throw SOperationAbortedException.FromException(e, Errors.AttemptedToModifyDataFromDbConflict);
			}
			finally
			{
				this.ReleaseDBManager_(policiesDbManager);
			}
		}

		/// <summary>
		/// Raises Hits on application rows matching the installer's ProductName. Zero affected rows
		/// aborts with SOperationAbortedException, which the caller rolls back on and passes on
		/// unchanged.
		/// </summary>
		private static void IncrementApplicationHit_(DBManager policiesDbManager, InstallerProperties installer)
		{
			IQueryBuilder quereBuilder = policiesDbManager.QueryBuilder;
			IBinaryPred whereClause = quereBuilder.BinaryPred(BinOperators.Eql, quereBuilder.ColumnName("ProductName"), quereBuilder.Value(installer.ProductName));
			// The statement is INCREMENT_ALL_HITS_SQL_STATEMENT filled with the table and column,
			// with the predicate's string form appended as the WHERE clause.
			string incrementSQL = string.Format(INCREMENT_ALL_HITS_SQL_STATEMENT, APP_INFO_TABLE, "Hits") + " where " + whereClause.ToString();
			if (policiesDbManager.ExecuteNonQuery(incrementSQL) == 0)
				throw new SOperationAbortedException(Errors.AttemptedToModifyDataFromDbConflict, "No rows affected from update command: {0}", incrementSQL);
		}
		/// <summary>
		/// Works like the application version but matches EXE_INFO_TABLE rows by Hash.
		/// </summary>
		private static void IncrementExecutableHit_(DBManager policiesDbManager, string exeHash)
		{
			IQueryBuilder quereBuilder = policiesDbManager.QueryBuilder;
			IBinaryPred whereClause = quereBuilder.BinaryPred(BinOperators.Eql, quereBuilder.ColumnName("Hash"), quereBuilder.Value(exeHash));
			string incrementSQL = string.Format(INCREMENT_ALL_HITS_SQL_STATEMENT, EXE_INFO_TABLE, "Hits") + " where " + whereClause.ToString();
			if (policiesDbManager.ExecuteNonQuery(incrementSQL) == 0)
				throw new SOperationAbortedException(Errors.AttemptedToModifyDataFromDbConflict, "No rows affected from update command: {0}", incrementSQL);
		}

		/// <summary>
		/// Inserts one executable row, places it in the uncategorized group and adds its definition
		/// items, all through the caller's manager and transaction; returns the new row's pk.
		/// </summary>
		private object InsertExecutableInformation_(ExeProperties fileInfo, CertificateProperties certificate, DBManager dbManager)
		{
			IQueryBuilder queryBuilder = dbManager.QueryBuilder;
			List<IColumnName> exeColumnNames = new List<IColumnName>();
			List<IValue> exeValues = new List<IValue>();
			//Add file name to insert clause
			exeColumnNames.Add(queryBuilder.ColumnName("Name"));
			exeValues.Add(queryBuilder.Value(fileInfo.FullName));
			//Add file size to insert clause
			exeColumnNames.Add(queryBuilder.ColumnName("Size"));
			exeValues.Add(queryBuilder.Value(fileInfo.Size));
			//Add company name to insert clause
			if (fileInfo.CompanyName != string.Empty)
			{
				exeColumnNames.Add(queryBuilder.ColumnName("CompanyName"));
				exeValues.Add(queryBuilder.Value(fileInfo.CompanyName));
			}
			//Add product version to insert clause
			if (fileInfo.ProductVersion != string.Empty)
			{
				exeColumnNames.Add(queryBuilder.ColumnName("ProductVersion"));
				exeValues.Add(queryBuilder.Value(fileInfo.ProductVersion));
			}
			//Add Description to insert clause
			if (fileInfo.FileDescription != string.Empty )
			{
				exeColumnNames.Add(queryBuilder.ColumnName("FileDescription"));
				exeValues.Add(queryBuilder.Value(fileInfo.FileDescription));
			}
			//Add internal name to insert clause
			if (fileInfo.InternalFileName != string.Empty)
			{
				exeColumnNames.Add(queryBuilder.ColumnName("InternalName"));
				exeValues.Add(queryBuilder.Value(fileInfo.InternalFileName));
			}
			//Add original name to insert clause
			if(fileInfo.OriginalFileName != string.Empty)
			{
				exeColumnNames.Add(queryBuilder.ColumnName("OriginalName"));
				exeValues.Add(queryBuilder.Value(fileInfo.OriginalFileName));
			}
			//Add hash to insert clause
			exeColumnNames.Add(queryBuilder.ColumnName("Hash"));
			exeValues.Add(queryBuilder.Value(fileInfo.ExecutableHash));
			//Add certificate properties to insert clause
			if (certificate.IssuedTo != string.Empty)
			{
				// certificate is dereferenced directly here and below, so callers must pass a
				// non-null instance.
				exeColumnNames.Add(queryBuilder.ColumnName("IssuedTo"));
				exeValues.Add(queryBuilder.Value(certificate.IssuedTo));
			}
			if (certificate.IssuedBy != string.Empty)
			{
				exeColumnNames.Add(queryBuilder.ColumnName("IssuedBy"));
				exeValues.Add(queryBuilder.Value(certificate.IssuedBy));
			}
			IInsert insertClause = queryBuilder.InsertFromValues(EXE_INFO_TABLE, exeColumnNames, exeValues);
			dbManager.Insert(insertClause);
			object pk;
			// Looks the row up again by hash to get its database-assigned pk.
			this.CheckIfExecutableExists_(fileInfo.ExecutableHash, dbManager, out pk);
			// Executables join the uncategorized group with Type 0, the Type that
			// MovePolicyExecutablesToGroup_ updates.
			insertClause = queryBuilder.InsertFromValues(APP_GROUPS_TABLE, new IColumnName[]{queryBuilder.ColumnName(APP_GROUPS_GROUP_COLUMN), queryBuilder.ColumnName("Type"), queryBuilder.ColumnName("Id")}, new IValue[]{queryBuilder.Value(UNCATEGORIZED_APPS_GROUP_ID), queryBuilder.Value(0), queryBuilder.Value(pk)});
			dbManager.Insert(insertClause);
			PolicyDefinition def = FetchPolicyDefinition_(dbManager, UNCATEGORIZED_APPS_GROUP_ID, null);
			// The hash becomes a value in the uncategorized definition;
			// MovePolicyExecutablesToGroup_ later finds the item by this value.
			def.GenerateDefItem(fileInfo.ExecutableHash, UNCATEGORIZED_APPS_GROUP_ID.ToString(), string.Empty);
			// A second, combined item is added only when the description, issuer and subject are
			// all non-empty, giving a value such as FileDesc Editor IssuedBy RootCA IssuedTo
			// Vendor.
			if (!string.IsNullOrEmpty(fileInfo.FileDescription) && 
                !string.IsNullOrEmpty(certificate.IssuedBy) && 
                !string.IsNullOrEmpty(certificate.IssuedTo) )
			{
				string definitionString = String.Format("FileDesc {0} IssuedBy {1} IssuedTo {2}",fileInfo.FileDescription,certificate.IssuedBy,certificate.IssuedTo);
				def.GenerateDefItem(definitionString,UNCATEGORIZED_APPS_GROUP_ID.ToString(), string.Empty);
			}
			this.CommitDef_(def, true, true, dbManager, false);	
			return pk;
		}

		/// <summary>
		/// Looks up an application's pk by ProductName; with several matches the first returned row
		/// is used, and AppId stays null when none match.
		/// </summary>
		private bool CheckIfApplicationExists_(InstallerProperties installer, DBManager dbManager, out object AppId)
		{
			AppId = null;
			IQueryBuilder queryBuilder = dbManager.QueryBuilder;
			List<IColumnName> columnNames = new List<IColumnName>();
			columnNames.Add(queryBuilder.ColumnName("pk"));
			IPredicate wherePredicate = queryBuilder.BinaryPred(BinOperators.Eql, queryBuilder.ColumnName("ProductName"), queryBuilder.Value(installer.ProductName));
			ISelect selectItem = queryBuilder.Select(columnNames, fromApplicationInfo_,wherePredicate);
			DataTable result = dbManager.Select(selectItem);
			if (result.Rows.Count > 0)
			{
				AppId = result.Rows[0][0];
				return true;
			}
			return false;
		}

		/// <summary>
		/// Looks up an executable's pk by hash; it returns false with pk null when no row matches,
		/// otherwise the first row's pk.
		/// </summary>
		private bool CheckIfExecutableExists_(string id, DBManager dbManager, out object pk)
		{
			pk = null;
			ArgumentGuard.NotNullOrEmpty(id);
			IQueryBuilder queryBuilder = dbManager.QueryBuilder;
			List<IColumnName> columnNames = new List<IColumnName>();
			columnNames.Add(queryBuilder.ColumnName("pk"));
			IPredicate wherePredicate = queryBuilder.BinaryPred(BinOperators.Eql, queryBuilder.ColumnName("Hash"), queryBuilder.Value(id));
			ISelect selectItem = queryBuilder.Select(columnNames, fromExecutableInfo_,wherePredicate);
			DataTable result = dbManager.Select(selectItem);
			if (result.Rows.Count > 0)
			{
				pk = result.Rows[0]["pk"];
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// appIds here holds executable pks: they are looked up in the executable table and matched
		/// against membership rows of Type 0.
		/// </summary>
		private void MovePolicyExecutablesToGroup_(IList<object> appIds, object targetGroupId, DBManager policiesDbManager)
		{
			try
			{
				IQueryBuilder queryBuilder = policiesDbManager.QueryBuilder;
				IList<object> exeHashes = new List<object>();
				// Each pk is turned into its hash, and each hash into its matching entry in the
				// uncategorized definition; only the first match per hash is kept.
				IEnumerable<object> tempHashes = this.GetExecutableHashesByPkList_(appIds, policiesDbManager);
				foreach (object tempHash in tempHashes)
				{
					uint direct;
					IList<object> result = this.CheckValueExistsInDef_(UNCATEGORIZED_APPS_GROUP_ID, tempHash.ToString(), CompareModes.Equals, policiesDbManager, out direct);
					exeHashes.Add(result[0]);
				}

				// Restricts the update to executable membership rows whose id is in the list,
				// leaving application rows with the same id untouched.
				IPredicate whereClauseUnified = PredicateUtils.CombinePredicates(queryBuilder, PredicateUtils.CreateInSetPredicate(queryBuilder, "id", appIds), PredicateUtils.CreateEqualsPredicate(queryBuilder, "Type", 0), BinOperators.And);

				IColumnAssignment updateColumns = queryBuilder.ColumnAssignment(APP_GROUPS_GROUP_COLUMN, queryBuilder.Value(targetGroupId));
				IUpdate updateExe = queryBuilder.UpdateFromValues(APP_GROUPS_TABLE, new IColumnAssignment[]{updateColumns}, whereClauseUnified);
				policiesDbManager.Update(updateExe);
				// Items are looked up in the uncategorized definition whatever the target, and
				// each gets the target group ID string as its PublicInfo before the definition is
				// committed.
				PolicyDefinition def = FetchPolicyDefinition_(policiesDbManager, UNCATEGORIZED_APPS_GROUP_ID, null);
				IList<DefItem> defItems = this.FetchLastItems_(policiesDbManager, def, exeHashes);
				foreach(DefItem item in defItems)
				{
					item.PublicInfo = targetGroupId.ToString();
				}
				this.CommitDef_(def, false, true, policiesDbManager, false);
			}
			catch(Exception e)
			{
				// Every exception, SOperationAbortedException included, is traced and passed
				// through FromException here.
				this.tracer_.Error(e, "_MovePolicyExecutablesToGroup failed");
				throw SOperationAbortedException.FromException(e, Errors.AttemptedToModifyDataFromDbConflict);
			}
		}

		/// <summary>
		/// Returns the Hash of each executable whose pk is in the list, in the order the query
		/// yields them; unknown pks simply produce nothing.
		/// </summary>
		private IEnumerable<object> GetExecutableHashesByPkList_(IList<object> pks, DBManager policiesDbManager)
		{
			IList<object> exeHashes = new List<object>();
			IQueryBuilder queryBuilder = policiesDbManager.QueryBuilder;
			//Build variables for queries
			
			//Build select from executableDir
			List<IColumnName> columnName = new List<IColumnName>();
			columnName.Add(queryBuilder.ColumnName("Hash"));
			IPredicate whereClauseUnified = PredicateUtils.CreateInSetPredicate(queryBuilder, "pk", pks);

			ISelect selectItem = queryBuilder.Select(columnName, fromExecutableInfo_, whereClauseUnified);
			DataTable result = policiesDbManager.Select(selectItem);
			foreach (DataRow row in result.Rows)
			{
				exeHashes.Add(row["Hash"]);
			}
			return exeHashes;
		}



		#endregion IApplicationInfoDataSource Implementation
    }
	#endregion DBPolicyDataSource
}
