/*
 * Stores DLP policies, policy definitions and definition items in database tables, one set for the
 * machine and one per logged-on user, and reads them back for the agent. Construction creates the
 * machine tables from embedded SQL scripts and prebuilds column lists and FROM clauses, and
 * SetCurrentUser swaps in per-user tables. CommitPoliciesAndDefinitions writes definition deltas
 * and policies in one serializable transaction, then bumps a snapshot counter under a lock. The
 * item readers take that counter before reading and retry whenever a commit landed in the
 * meantime. A nested comparer records policies before and after a commit to report which body
 * names changed.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;

using Caltavex.Common.Agent;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;

using Caltavex.Utils;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.DB;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;

using AllTablesColumns = Caltavex.Common.Agent.DataRepositoryConsts.AllTablesColumns;

namespace Caltavex
{
	/// <summary>
	/// Most public reads acquire their own DB manager from the factory and release it in finally.
	/// Storage faults are rethrown as SOperationAbortedException with StorageError, and exceptions
	/// already of that type pass through unchanged.
	/// </summary>
	public class DLPPolicyDataSourceDB : IReadWritePolicyRepository
	{
		public static readonly Int64 INFLATE_TO_FILE_THRESHOLD_BYTES = 30000;
		/// <summary>
		/// Upper bound on the length of the user table-name suffix built by GetUserTableName;
		/// longer suffixes are cut to this many characters.
		/// </summary>
		private const int MAX_TABLE_NAME_LENGTH = 110;

		private readonly IDBManagerFactory dbMgrFactory_;
		private readonly IDataRepository dataStorage_;
		/// <summary>
		/// Resolved from the DI container by CheckPoliciesVersion, and only on the first version
		/// mismatch.
		/// </summary>
		private IEventsDispatcher eventDispatcher_;
		private readonly Tracer tracer_;
		/// <summary>
		/// True when the current user's policies table holds at least one row. While it is false,
		/// GetDefsMetadata and GetDefItems return null for user-specific storage. SetCurrentUser
		/// and each commit refresh it.
		/// </summary>
		private bool userPolicyAvailable_;
		private PolicyUpdateComparer updateComparer_;
		private ISecurityLayer secureStorage_;
		/// <summary>
		/// Handle of the opened policy decryption key. A value of 0 means it is not opened yet;
		/// _DecryptDefinition opens it on first use and reuses it afterwards.
		/// </summary>
		private int policyEncryptionKeyHandle_;
		private Assembly execAssembly_;
		/// <summary>
		/// Count of committed transactions, read and incremented only under lock_. Readers compare
		/// the value taken before a read with the value after it to detect a commit in between.
		/// </summary>
		private ulong snapshot_;

		/// <summary>
		/// Machine clauses are set once in _InitQueryComponents. User clauses are set by
		/// SetCurrentUser and stay null while no user is set; callers test for null to detect that
		/// state.
		/// </summary>
		private IFromClause[] fromDefinitionsMachine_;
		private IFromClause[] fromDefinitionsUser_;
		private IFromClause[] fromDefItemsMachine_;
		private IFromClause[] fromDefItemsUser_;
		private IFromClause[] fromPoliciesMachine_;
		private IFromClause[] fromPoliciesUser_;

		/// <summary>
		/// Column lists filled by _InitQueryComponents. The insert lists must keep the same order
		/// as the value arrays built in _CommitPolicies, _SaveDef and _GetDefItemInsert.
		/// </summary>
		private IList idColumn_;
		private IList idRevMetadataColumns_;
		private IList allDefinitionsColumns_;
		private IList allDefItemsColumns_;
		private IList idMetadataColumns_;
		private IList idMetadataBodyColumns_;
		private IList allPoliciesColumns_;

		/// <summary>
		/// Machine names end in "machine" and user names in the suffix from GetUserTableName. User
		/// names are null while no user is set.
		/// </summary>
		private string policiesTableNameMachine_;
		private string policiesTableNameUser_;
		private string policyDefinitionsTableNameMachine_;
		private string policyDefinitionsTableNameUser_;
		private string definitionItemsTableNameMachine_;
		private string definitionItemsTableNameUser_;

		private string userSID_ = string.Empty;
		private string userName_ = string.Empty;
		/// <summary>
		/// Guards snapshot_ together with the commit, so the counter moves only once the commit it
		/// stands for has finished.
		/// </summary>
		private readonly object lock_ = new object();

		#region private class PolicyUpdateComparer

		/// <summary>
		/// Records the policies present before and after a commit and works out which body names
		/// were touched. Callers must run Reset, then SetPoliciesBefore, then SetPoliciesAfter,
		/// then CheckUpdated. The lists accumulate across calls until Reset.
		/// </summary>
		private class PolicyUpdateComparer
		{
			/// <summary>
			/// Keeps only the name, body names and revision of a policy, which is all the
			/// comparison needs.
			/// </summary>
			private struct PolicyDetails
			{
				public PolicyDetails(string policyName, string[] bodyNames, uint revision)
				{
					policyName_ = policyName;
					bodyNames_ = bodyNames;
					policyRevision_ = revision;
				}

				private readonly string policyName_;
				public string PolicyName
				{
					get { return policyName_; }
				}

				private readonly string[] bodyNames_;
				public string[] BodyNames
				{
					get { return bodyNames_; }
				}

				private readonly uint policyRevision_;
				public uint PolicyRevision
				{
					get { return policyRevision_; }
				}
			}

			private readonly IList<PolicyDetails> before_;
			private readonly IList<PolicyDetails> after_;

			public PolicyUpdateComparer()
			{
				before_ = new List<PolicyDetails>();
				after_ = new List<PolicyDetails>();
			}

			/// <summary>
			/// Returns each body name whose policies changed. With only one side filled, every body
			/// name on that side counts as changed; with both sides empty, the result is empty.
			/// </summary>
			public IList<string> CheckUpdated()
			{
				List<string> result = new List<string>();

				if (_IsCollectionNullOrEmpty(before_) && _IsCollectionNullOrEmpty(after_))
				{
					return result;
				}

				if (_IsCollectionNullOrEmpty(before_))
				{
					return _ExtractBodyNames(after_);
				}

				if (_IsCollectionNullOrEmpty(after_))
				{
					return _ExtractBodyNames(before_);
				}

				// Example: before {A: {p1: 3}} and after {A: {p1: 4}, B: {p2: 1}} gives A, because
				// p1's revision differs, and B, because it is new.
				return _ComparePolicies(_SummarizePolicies(before_), _SummarizePolicies(after_));
			}

			public void Reset()
			{
				before_.Clear();
				after_.Clear();
			}

			public void SetPoliciesBefore(IList<DlpPolicy> policies)
			{
				_SetPoliciesToCollection(before_, policies);
			}

			public void SetPoliciesAfter(IList<DlpPolicy> policies)
			{
				_SetPoliciesToCollection(after_, policies);
			}

			/// <summary>
			/// A null list adds nothing, so that side stays empty unless it was filled earlier.
			/// </summary>
			private static void _SetPoliciesToCollection(ICollection<PolicyDetails> col, IEnumerable<DlpPolicy> policies)
			{
				if (policies == null)
				{
					return;
				}
				foreach (DlpPolicy policy in policies)
				{
					col.Add(new PolicyDetails(policy.Name, policy.GetFeaturesStrings(), policy.Revision));
				}
			}

			private static bool _IsCollectionNullOrEmpty(IList<PolicyDetails> col)
			{
				return col == null || col.Count == 0;
			}

			/// <summary>
			/// Collects the distinct body names of all given policies. The dictionary serves as a
			/// set, so a name used by several policies appears once.
			/// </summary>
			private static IList<string> _ExtractBodyNames(IEnumerable<PolicyDetails> policyDetails)
			{
				Dictionary<string, bool> bodyNames = new Dictionary<string, bool>();

				foreach (PolicyDetails policyDetail in policyDetails)
				{
					foreach (string bodyName in policyDetail.BodyNames)
					{
						bodyNames[bodyName] = true;
					}
				}

				var result = new string[bodyNames.Keys.Count];
				bodyNames.Keys.CopyTo(result, 0);

				return result;
			}

			/// <summary>
			/// Builds body name -&gt; (policy name -&gt; revision). When two entries share both the
			/// body name and the policy name, the later revision overwrites the earlier one.
			/// </summary>
			private static Dictionary<string, Dictionary<string, uint>> _SummarizePolicies(IEnumerable<PolicyDetails> policyDetails)
			{
				Dictionary<string, Dictionary<string, uint>> result = new Dictionary<string, Dictionary<string, uint>>();

				foreach (PolicyDetails policyDetail in policyDetails)
				{
					foreach (string bodyName in policyDetail.BodyNames)
					{
						if (!result.ContainsKey(bodyName))
						{
							result.Add(bodyName, new Dictionary<string, uint>());
						}

						// ReSharper disable PossibleNullReferenceException 
						result[bodyName][policyDetail.PolicyName] = policyDetail.PolicyRevision;
						// ReSharper restore PossibleNullReferenceException 
					}
				}

				return result;
			}

			/// <summary>
			/// A body name counts as changed when it exists on one side only, or when a policy
			/// under it was removed, had its revision changed, or was added. The first loop finds
			/// removals and revision changes; the second loop only looks for additions, because
			/// revision changes were already caught.
			/// </summary>
			private static IList<string> _ComparePolicies(
				Dictionary<string, Dictionary<string, uint>> summaryBefore,
				Dictionary<string, Dictionary<string, uint>> summaryAfter)
			{
				Dictionary<string, bool> updatedBodyNames = new Dictionary<string, bool>();

				foreach (string bodyNameBefore in summaryBefore.Keys)
				{
					if (!summaryAfter.ContainsKey(bodyNameBefore))
					{
						updatedBodyNames[bodyNameBefore] = true;
					}
					else
					{
						foreach(string policyName_Before in summaryBefore[bodyNameBefore].Keys)
						{
							if (!summaryAfter[bodyNameBefore].ContainsKey(policyName_Before) ||
								summaryAfter[bodyNameBefore][policyName_Before] != summaryBefore[bodyNameBefore][policyName_Before])
							{
								updatedBodyNames[bodyNameBefore] = true;
								// One difference is enough to mark the body, so the rest of its
								// policies are skipped.
								break;
							}
						}
					}
				}

				foreach (string bodyNameAfter in summaryAfter.Keys)
				{
					if (!summaryBefore.ContainsKey(bodyNameAfter))
					{
						updatedBodyNames[bodyNameAfter] = true;
					}
					else
					{
						foreach (string policyName_After in summaryAfter[bodyNameAfter].Keys)
						{
							if (!summaryBefore[bodyNameAfter].ContainsKey(policyName_After))
							{
								updatedBodyNames[bodyNameAfter] = true;
								break;
							}
						}
					}
				}

				string[] result = new string[updatedBodyNames.Keys.Count];
				updatedBodyNames.Keys.CopyTo(result, 0);

				return result;
			}
		}

		#endregion private class PolicyUpdateComparer

		/// <summary>
		/// Resolves the data repository and the connection pool from the DI container, taking the
		/// pool's Policy data source, then runs the shared initialization.
		/// </summary>
		public DLPPolicyDataSourceDB()
		{
			dataStorage_ = DIUtils.GetComponent<IDataRepository>();
			var policyDbMgrFactory = DIUtils.GetComponent<IConnectionPoolFactory>();
			dbMgrFactory_ = policyDbMgrFactory.GetDBManagerFactory(AgentDataSources.Policy);
			tracer_ = TracerFactory.GetTracer(typeof(DLPPolicyDataSourceDB));
			_Init();
		}

		/// <summary>
		/// Takes the factory, repository and tracer directly. _Init still obtains the security
		/// layer from SecurityLayerFactory.
		/// </summary>
		public DLPPolicyDataSourceDB(IDBManagerFactory policyDBFactory, IDataRepository dataStorage, Tracer tracer)
		{
			dataStorage_ = dataStorage;
			dbMgrFactory_ = policyDBFactory;
			tracer_ = tracer;
			_Init();
		}

		/// <summary>The data repository the policy DB keeps its keys and state in.</summary>
		public IDataRepository DataStorage
		{
			get { return dataStorage_; }
		}

		#region IReadPolicyRepository Members

		/// <summary>
		/// Raised by _FirePolicyUpdated before PostPolicyUpdated.
		/// </summary>
		public event EventHandler<PolicyRequestHandler.PolicyUpdatedEventArgs> PolicyUpdated;

		/// <summary>
		/// Raised by _FirePolicyUpdated after every PolicyUpdated handler has returned.
		/// </summary>
		public event ActionHandler PostPolicyUpdated;

		/// <summary>
		/// Calls policy updated event. Used only for test purpose,
		/// do not use otherwise!
		/// </summary>
		public void CallPolicyUpdated()
		{
			// Raises both events with an empty id array.
			_FirePolicyUpdated(new PolicyRequestHandler.PolicyUpdatedEventArgs(new uint[] {}));
		}

		/// <summary>
		/// Builds the table name suffix used for the tables of the given user
		/// </summary>
		public static string GetUserTableName(string userSid, string userName)
		{
			// Joins the SID and the user name's hash code with an underscore, cuts the result to
			// MAX_TABLE_NAME_LENGTH, then turns every '-' into '_'. Example: SID S-1-5-21 with a
			// name hashing to -42 gives S-1-5-21_-42, which becomes S_1_5_21__42. A null userName
			// throws on GetHashCode; SetCurrentUser passes an empty string instead.
			StringBuilder tableName = new StringBuilder(MAX_TABLE_NAME_LENGTH);
			tableName.AppendFormat("{0}_{1}", userSid, userName.GetHashCode());
			if (tableName.Length > MAX_TABLE_NAME_LENGTH)
			{
				tableName.Remove(MAX_TABLE_NAME_LENGTH, tableName.Length - MAX_TABLE_NAME_LENGTH);
			}
			return tableName.Replace('-', '_').ToString();
		}

		/// <summary>
		/// Commits policies and definitions to the storage.
		/// </summary>
		/// <param name="provider"></param>
		/// <param name="userSID"></param>
		/// <returns>
		/// A collection of strings representing body names that require updating (not all body names are included)
		/// </returns>
		public ICollection<string> CommitPoliciesAndDefinitions(IPolicyUpdateProvider provider, string userSID)
		{
			tracer_.Info("_CommitPoliciesAndDefinitions called");
			DBManager dbManager = null;
			try
			{
				// Steps inside one serializable transaction: definition deltas, a read of current
				// policies for the comparer, a protector-version check, the policy writes, and a
				// second read. Any failure rolls back, is logged and yields null instead of an
				// exception, so callers must treat null as failure.
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();

				// transaction start
				dbManager.StartTransaction(IsolationLevel.Serializable);
				try
				{
					// update defs
					tracer_.Info("committing definitions");
					_InsertDefinitionsDeltas(provider, dbManager);

					// Clears the lists left by the previous commit; otherwise old and new policies
					// would be mixed in the comparison.
					updateComparer_.Reset();
					// Read without bodies, since only names, features and revisions are needed for
					// the comparison.
					List<DlpPolicy> policiesBefore = _GetAllPolicies(false, fromPoliciesMachine_, null, dbManager);
					if (fromPoliciesUser_ != null)
					{
						policiesBefore.AddRange(_GetAllPolicies(false, fromPoliciesUser_, null, dbManager));
					}
					updateComparer_.SetPoliciesBefore(policiesBefore);

					// Throwing here rolls back the definition changes already made above, so a
					// rejected version leaves storage as it was before the call.
					if ((provider.MachinePoliciesUpdated && !CheckPoliciesVersion(provider.MachineDlpPolicies)) ||
						 (provider.UserPoliciesUpdated && !CheckPoliciesVersion(provider.UserDlpPolicies)))
					{
						throw new SOperationAbortedException(Errors.InvalidPolicyVersion);
					}

					if (provider.MachinePoliciesUpdated)
					{
						tracer_.Info("committing machine policies");
						_CommitPolicies(true, provider.MachineDlpPolicies, dbManager);
					}
					if (provider.UserPoliciesUpdated)
					{
						tracer_.Info("committing user policies");
						_CommitPolicies(false, provider.UserDlpPolicies, dbManager);
					}

					List<DlpPolicy> policiesAfter = _GetAllPolicies(false, fromPoliciesMachine_, null, dbManager);
					if (fromPoliciesUser_ != null)
					{
						List<DlpPolicy> userPolicies = _GetAllPolicies(false, fromPoliciesUser_, null, dbManager);
						// Refreshed inside the transaction so that later reads of user-specific
						// storage match the newly written user policies.
						userPolicyAvailable_ = userPolicies.Count > 0;
						policiesAfter.AddRange(userPolicies);
					}
					updateComparer_.SetPoliciesAfter(policiesAfter);

					// Commit and counter bump share the lock used by _TakeSnapshot and
					// _SnapshotChanged. A reader that started before this commit therefore sees a
					// changed counter and retries.
					lock (lock_)
					{
						dbManager.Commit();
						++snapshot_;
					}

					tracer_.Info("_CommitPoliciesAndDefinitions completed");

					// Compares the before and after lists gathered inside the transaction, after
					// the data is committed.
					return updateComparer_.CheckUpdated();
				}
				catch (Exception)
				{
					dbManager.Rollback();
					throw;
				}
			}
			catch (Exception e)
			{
				tracer_.Error(e, "_CommitPoliciesAndDefinitions failed");
				return null;
			}
			finally
			{
				// Runs on both success and failure. Release errors are only logged by
				// _ReleaseDBManager.
				_ReleaseDBManager(dbManager);
			}
		}

		/// <summary>
		/// Sets the user whose specific tables are used. A null or empty SID means no user is logged on.
		/// </summary>
		public void SetCurrentUser(string userSID, string userName)
		{
			// On this path no database is touched. Nulling the FROM clauses is what the other
			// methods test to learn that no user is set.
			if (string.IsNullOrEmpty(userSID))
			{
				tracer_.Info("SetCurrentUser called - no user is logged on");
				userSID_ = string.Empty;
				userName_ = string.Empty;
				policiesTableNameUser_ = null;
				policyDefinitionsTableNameUser_ = null;
				definitionItemsTableNameUser_ = null;
				fromDefinitionsUser_ = null;
				fromPoliciesUser_ = null;
				fromDefItemsUser_ = null;
				userPolicyAvailable_ = false;
				return;
			}

			tracer_.Info("SetCurrentUser called with user {0}", userName);
			DBManager dbManager = null;
			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();
				IQueryBuilder builder = dbManager.QueryBuilder;

				// Must be set before _CreateTables, which builds its suffix from these fields
				// rather than from the parameters.
				userSID_ = userSID;
				userName_ = userName ?? string.Empty;
				string tableNameSuffix = GetUserTableName(userSID, userName_);
				tracer_.Info("User table name suffix is {0}", tableNameSuffix);

				policiesTableNameUser_ = string.Format(CultureInfo.InvariantCulture, "policies_{0}", tableNameSuffix);
				policyDefinitionsTableNameUser_ = string.Format(CultureInfo.InvariantCulture, "policydefinitions_{0}", tableNameSuffix);
				definitionItemsTableNameUser_ = string.Format(CultureInfo.InvariantCulture, "definitionitems_{0}", tableNameSuffix);

				// Runs the embedded SQL scripts with the user suffix, so the user tables are in
				// place before they are queried below.
				_CreateTables(true);

				fromDefinitionsUser_ = new IFromClause[] { builder.FromClause(policyDefinitionsTableNameUser_) };
				fromPoliciesUser_ = new IFromClause[] { builder.FromClause(policiesTableNameUser_) };
				fromDefItemsUser_ = new IFromClause[] { builder.FromClause(definitionItemsTableNameUser_) };

				// Queried without bodies, only to learn whether the user has any policies at all.
				userPolicyAvailable_ = _GetAllPolicies(false, fromPoliciesUser_, null, dbManager).Count > 0;
			}
			finally
			{
				dbMgrFactory_.ReleaseDBManager(dbManager);
			}
		}

		/// <summary>
		/// Gets the specified Policy Definitions by ID
		/// </summary>
		/// <param name="fromStorage">from where to get the policies from - user specific storage or shared storage</param>
		/// <param name="principal">principal whose user-specific storage will be examined - unused param, kept for compatability</param>
		/// <param name="defIds">The ID of the desired policy</param>
		public IList<PolicyDefinition> GetDefsMetadata(StorageType fromStorage, string principal, params object[] defIds)
		{
			// Reads definition metadata only, without items. Specific storage returns null while
			// no user is set or the user has no policies. With a null or empty id array, every
			// definition in the chosen table is returned.
			tracer_.Debug("GetDefsMetadata called");
			DBManager dbManager = null;
			var result = new List<PolicyDefinition>();
			IFromClause[] whichStorage = fromDefinitionsMachine_;

			if (fromStorage == StorageType.Specific)
			{
				if (fromDefinitionsUser_ == null || !userPolicyAvailable_)
				{
					return null;
				}
				whichStorage = fromDefinitionsUser_;
			}

			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();

				IQueryBuilder builder = dbManager.QueryBuilder;

				IPredicate where = null;
				if (defIds != null && defIds.Length > 0)
				{
					var inlist = new ArrayList(defIds.Length);
					foreach (object id in defIds)
					{
						// Each id is normalized to ulong first, so an invalid id aborts with BadId
						// before any query runs. Example: "7" and 7 both become 7.
						inlist.Add(builder.Value(_ValidateId(id)));
					}
					where = builder.BinaryPred(
						BinOperators.In, builder.ColumnName(AllTablesColumns.Id.ToString()), builder.Set(inlist));
				}
				result.AddRange(_GetAllDefs(whichStorage, where, dbManager));

				tracer_.Debug("GetDefsMetadata completed");

				return result;
			}
			catch (SOperationAbortedException)
			{
				throw;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "GetDefsMetadata failed");
				throw SOperationAbortedException.FromException(e, Errors.StorageError, "GetDefsMetadata failed");
			}
			finally
			{
				_ReleaseDBManager(dbManager);
			}
		}

		/// <summary>
		/// Gets the specified items of a definition
		/// </summary>
		/// <param name="fromStorage">from where to get the items</param>
		/// <param name="principal">principal whose user-specific storage will be examined - unused param, kept for compatability</param>
		/// <param name="defId">The id of the def containing the required items</param>
		/// <param name="itemIds">A list of the IDs of the required items. If the list is empty, an empty list is returned</param>
		public IList<DefItem> GetDefItems(StorageType fromStorage, string principal, object defId, IList<object> itemIds)
		{
			// A null defId aborts with BadId and a null itemIds throws ArgumentNullException.
			// Specific storage returns null when no user is set or the user has no policies.
			tracer_.Debug("GetDefItems called");

			if (defId == null)
			{
				throw new SOperationAbortedException(Errors.BadId, "Definition id is null");
			}
			if (itemIds == null)
			{
				throw new ArgumentNullException(@"itemIds");
			}
			if (itemIds.Count == 0)
			{
				return new List<DefItem>();
			}

			IFromClause[] whichStorage = fromDefItemsMachine_;
			if (fromStorage == StorageType.Specific)
			{
				if (fromDefinitionsUser_ == null || !userPolicyAvailable_)
				{
					return null;
				}
				whichStorage = fromDefItemsUser_;
			}

			// Validated before the loop, so a malformed id fails with BadId before a connection is
			// taken.
			ulong normalizedDefId = _ValidateId(defId);
			DBManager dbManager = null;
			IList<DefItem> result = null;
			SOperationAbortedException exc = null;
			Exception ex = null;
			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();

				IQueryBuilder builder = dbManager.QueryBuilder;

				// Optimistic read: take the commit counter, read the definition and its items with
				// their children, and start again if a commit landed meanwhile, since the rows
				// read could then come from two commits. Errors are held rather than thrown, so a
				// failure that coincides with a commit is dropped with the retry.
				while (true)
				{
					ulong snapshot = _TakeSnapshot();
					try
					{
						PolicyDefinition def = _FetchPolicyDefinition(dbManager, normalizedDefId, fromStorage);
						// A missing definition leaves result null, so the caller gets null rather
						// than an empty list.
						if (def != null)
						{
							ISelect sel = builder.Select(allDefItemsColumns_, whichStorage,
							                             _GetDefinitionIdsPred(builder, normalizedDefId, itemIds),
							                             null, null);

							using (DataTable table = dbManager.Select(sel))
							{
								result = new List<DefItem>(table.Rows.Count);
								foreach (DataRow row in table.Rows)
								{
									DefItem item = DefItem.CreateDefItem(
										Convert.ToInt32(row[AllTablesColumns.Id.ToString()]),
										Convert.ToString(row[AllTablesColumns.Info.ToString()]), def, false);
									string childrenStr = Convert.ToString(row[AllTablesColumns.Children.ToString()]);
									// Loads the item's children recursively; a child that cannot
									// be found in either storage aborts with StorageError.
									item = _AttachItemChildren(item, childrenStr, dbManager, fromStorage);
									result.Add(item);
								}
							}
						}
					}
					catch (SOperationAbortedException e)
					{
						exc = e;
					}
					catch (Exception e)
					{
						ex = e;
					}
					if (!_SnapshotChanged(snapshot))
					{
						break;
					}
					tracer_.Info("DB was changed during GetDefItems - retrying");
					exc = null;
					ex = null;
					result = null;
				}
				// Only errors from the last attempt, the one that saw no concurrent commit, are
				// rethrown.
				if (ex != null)
				{
					throw ex;
				}
				if (exc != null)
				{
					throw exc;
				}
				tracer_.Debug("GetDefItems completed");
				return result;
			}
			catch (SOperationAbortedException)
			{
				throw;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "GetDefItems failed");
				throw SOperationAbortedException.FromException(e, Errors.StorageError, "GetDefItems failed");
			}
			finally
			{
				_ReleaseDBManager(dbManager);
			}
		}


		public IList<DefItem> GetAllDictionaryItems(object defId, uint chunkNumber, ulong chunkSize, out bool moreItems)
		{
			// Reads every item of a definition from the machine tables only, using the same
			// snapshot retry loop as GetDefItems. A missing definition logs a warning and returns
			// null, and moreItems ends false.
			tracer_.Debug("GetAllDictionaryItems called");

			if (defId == null)
			{
				throw new SOperationAbortedException(Errors.BadId, "Definition id is null");
			}

			moreItems = false;
			ulong normalizedDefId = _ValidateId(defId);
			DBManager dbManager = null;
			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();
				IList<DefItem> result = null;
				SOperationAbortedException exc = null;
				Exception ex = null;
				while (true)
				{
					ulong snapshot = _TakeSnapshot();
					try
					{
						PolicyDefinition def = _FetchPolicyDefinition(dbManager, normalizedDefId, StorageType.Shared);
						if (def != null)
						{
							result = _FetchAllItems(dbManager, def, out moreItems);
						}
						else
						{
							tracer_.Warning("Definition {0} does not exist in the storage", normalizedDefId);
						}
					}
					catch (SOperationAbortedException e)
					{
						exc = e;
					}
					catch (Exception e)
					{
						ex = e;
					}
					if (!_SnapshotChanged(snapshot))
					{
						break;
					}
					tracer_.Info("DB was changed during GetAllDictionaryItems - retrying");
					exc = null;
					ex = null;
					result = null;
				}
				if (ex != null)
				{
					throw ex;
				}
				if (exc != null)
				{
					throw exc;
				}
				tracer_.Debug("GetAllDictionaryItems completed");
				return result;
			}
			catch (SOperationAbortedException)
			{
				throw;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "GetAllDictionaryItems failed");
				throw SOperationAbortedException.FromException(e, Errors.StorageError, "GetAllDictionaryItems failed");
			}
			finally
			{
				_ReleaseDBManager(dbManager);
			}
		}


		/// <summary>
		/// Checks if the specified string is an item key to the specified key table
		/// and returns the item Keys from the SHARED table
		/// </summary>
		/// <param name="defId">the table id</param>
		/// <param name="value">the comparison string</param>
		/// <param name="compareMod">comparison string</param>
		public IList<object> CheckValueExistsInDictionary(object defId, string value, Common.Policy.Inspector.CompareModes compareMod)
		{
			// Searches only the machine items table for item Ids whose DefId matches and whose
			// Value satisfies the compare mode. Example: StartsWith with "ab" builds DefId = id
			// AND Value LIKE 'ab%'. An empty result means no match.
			tracer_.Debug("CheckValueExistsInDictionary called");

			if (defId == null)
			{
				throw new SOperationAbortedException(Errors.BadId, "Definition has null id");
			}

			IFromClause[] whichStorage = fromDefItemsMachine_;
			DBManager dbManager = null;
			try
			{
				ulong normalizedDefId = _ValidateId(defId);
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();

				IQueryBuilder builder = dbManager.QueryBuilder;

				// ReSharper disable PossibleNullReferenceException
				IPredicate pred = _GetDefinitionIdsPred(builder, normalizedDefId, null);
				IPredicate valueCompare = _GetValueComparePredicate(builder, value, compareMod);
				pred = PredicateUtils.CombinePredicates(builder, pred, valueCompare, BinOperators.AND);
				// ReSharper restore PossibleNullReferenceException
				ISelect sel = builder.Select(idColumn_, whichStorage, pred, null, null);

				DataTable dataTable = dbManager.Select(sel);
				var result = new List<object>(dataTable.Rows.Count);

				foreach (DataRow row in dataTable.Rows)
				{
					result.Add(Convert.ToInt32(row[AllTablesColumns.Id.ToString()]));
				}

				tracer_.Debug("CheckValueExistsInDictionary completed");
				return result;
			}
			catch (SOperationAbortedException)
			{
				throw;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "CheckValueExistsInDictionary failed");
				throw SOperationAbortedException.FromException(e, Errors.StorageError,
								"CheckValueExistsInDictionary failed");
			}
			finally
			{
				_ReleaseDBManager(dbManager);
			}
		}

		/// <summary>
		/// Gets the policies from the storage according to the required request
		/// </summary>
		/// <param name="fromStorage">from where to get the policies</param>
		/// <param name="principal">principal whose user-specific storage will be examined</param>
		/// <returns>policies answering the request</returns>
		public IList<DlpPolicy> GetPolicies(StorageType fromStorage, string principal, string securityFeature)
		{
			// Loads policy bodies by default.
			return GetPolicies(fromStorage, principal, securityFeature, true);
		}

		public IList<DlpPolicy> GetPolicies(
			StorageType fromStorage, string principal, string securityFeature, bool loadBody)
		{
			ArgumentGuard.NotNull(securityFeature, @"securityFeature");

			tracer_.Info("GetPolicies({0}, {1}, {2})", securityFeature, fromStorage, loadBody);
			DBManager dbManager = null;

			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();

				// An empty feature selects every policy in the table; a non-empty one filters the
				// Feature column with a LIKE predicate built by PredicateUtils.
				IPredicate pred = securityFeature.Length > 0 ? _GetWhereFeature(securityFeature, dbManager.QueryBuilder) : null;

				IFromClause[] whichStorage;
				switch (fromStorage)
				{
					case StorageType.Specific:
						{
							// With no user set, user-specific requests yield an empty list, unlike
							// GetDefsMetadata and GetDefItems, which return null.
							if (fromPoliciesUser_ == null)
							{
								return new List<DlpPolicy>();
							}

							whichStorage = fromPoliciesUser_;
						}
						break;
					case StorageType.Shared:
						whichStorage = fromPoliciesMachine_;
						break;
					default:
						throw new SOperationAbortedException(Errors.BadParameter, "The supported policy types are only Machine and User and not the received type: {0}", fromStorage);
				}

				IList<DlpPolicy> policies = _GetAllPolicies(loadBody, whichStorage, pred, dbManager);

				tracer_.Info("GetPolicies completed, found {0} {1} policies", policies.Count, fromStorage);

				// For the discovery feature, the list shrinks to at most one policy. The first
				// policy met with NoOverride wins outright; otherwise the smallest Distance wins,
				// and ties keep the earlier policy. Example: distances 3, 1, 1 without NoOverride
				// select the second policy. Policies without a discovery body are ignored; if none
				// has one, the result is empty.
				if (securityFeature == @"$$$discovery" && policies.Count > 0)
				{
					// only one $$$discovery policy should be returned, according to the nearest one - or unconditioned
					int minDistance = int.MaxValue;
					DlpPolicy selectedPolicy = null;
					foreach (DlpPolicy policy in policies)
					{
						// ReSharper disable PossibleNullReferenceException
						BasePolicyBody bpb = policy.GetBody(@"$$$discovery");
						// ReSharper restore PossibleNullReferenceException

						if (bpb != null)
						{
							if (policy.Distance < minDistance || policy.NoOverride)
							{
								selectedPolicy = policy;
								if (policy.NoOverride)
								{
									minDistance = -1;
									break;
								}
								minDistance = policy.Distance;
							}
						}
					}

					policies = new List<DlpPolicy>();
					if (selectedPolicy != null)
					{
						policies.Add(selectedPolicy);
					}
				}

				tracer_.Info("{0} {1} policies returned from repository for request for {2} policies", policies.Count,
				             ReferenceEquals(whichStorage, fromPoliciesMachine_) ? "machine" : "user", fromStorage);
				return policies;
			}
			catch (SOperationAbortedException)
			{
				throw;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "GetPolicies failed");
				throw SOperationAbortedException.FromException(e, Errors.StorageError);
			}
			finally
			{
				_ReleaseDBManager(dbManager);
			}
		}

		/// <summary>
		/// stores the given data in the storage with the specified
		/// key.
		/// </summary>
		public void StoreData(string key, string data, bool force)
		{
			// Passes straight through to the data repository, as GetData and DeleteData do too.
			dataStorage_.StoreData(key, data, force);
		}

		/// <summary>
		/// gets the data with the specified key from the storage.
		/// </summary>
		/// <param name="key">The identocator for the required data</param>
		/// <param name="validate">Indicates whether the data should be validated in a tamper-proof
		/// manner. If true and data is tampered data with, an exception will be thrown
		/// when trying to read it</param>
		public string GetData(string key, bool validate)
		{
			return dataStorage_.GetData(key, validate);
		}

		///<summary>
		/// deletes the given key from the storage
		///</summary>
		public void DeleteData(string key)
		{
			dataStorage_.DeleteData(key);
		}

		/// <summary>
		/// Disposes both the data repository and the DB manager factory this instance holds.
		/// </summary>
		public void Dispose()
		{
			dataStorage_.Dispose();
			((IDisposable)dbMgrFactory_).Dispose();
		}
		#endregion

		#region private methods

		/// <summary>
		/// Shared setup for both constructors, in a fixed order. Machine table names are set first,
		/// because _InitQueryComponents reads them. Machine tables are created next.
		/// SetCurrentUser(null, null) then resets user state without database access. Query
		/// components come after that. The security layer is fetched last; it is first needed when
		/// a definition delta is decrypted.
		/// </summary>
		private void _Init()
		{
			updateComparer_ = new PolicyUpdateComparer();

			definitionItemsTableNameMachine_ =
				string.Format(CultureInfo.InvariantCulture,
				              "definitionitems_{0}",
				              "machine");
			policyDefinitionsTableNameMachine_ =
				string.Format(CultureInfo.InvariantCulture,
				              "policydefinitions_{0}",
				              "machine");
			policiesTableNameMachine_ =
				string.Format(CultureInfo.InvariantCulture,
				              "policies_{0}",
				              "machine");

			// The assembly whose embedded SQL resources _CreateTables runs.
			execAssembly_ = Assembly.GetExecutingAssembly();
			_CreateTables(false);
			SetCurrentUser(null, null);

			_InitQueryComponents();

			secureStorage_ = SecurityLayerFactory.GetInstance();

			tracer_.Info("Instantiated DLPPolicyDataSourceDB successfully");
		}

		/// <summary>
		/// True if a commit finished after snapshot was taken.
		/// </summary>
		private bool _SnapshotChanged(ulong snapshot)
		{
			lock (lock_)
			{
				return snapshot_ != snapshot;
			}
		}

		/// <summary>
		/// Read under lock_ so it pairs with the increment in CommitPoliciesAndDefinitions.
		/// </summary>
		private ulong _TakeSnapshot()
		{
			lock (lock_)
			{
				return snapshot_;
			}
		}

		/// <summary>
		/// creates the necessary tables in the DB if required
		/// </summary>
		private void _CreateTables(bool forUser)
		{
			// Runs each embedded resource whose name starts with this class's namespace and ends
			// with "sql" (any case), after string.Format substitutes the suffix for {0}. Any
			// literal brace in a script must therefore be doubled, or Format throws, and that
			// surfaces as StorageError. Each script runs in its own ExecuteNonQuery call, in the
			// order the assembly lists its resources.
			tracer_.Debug("Creating Tables for {0}", forUser ? "user" : "machine");

			DBManager dbManager = null;
			// Prepare suffix for table names, according to use type (machine/user)
			string tableNameSuffix = forUser ? GetUserTableName(userSID_, userName_) : "machine";
			try
			{
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();

				// enumerate the sql script resources of this namespace and run each of them
				foreach (string resourceName in execAssembly_.GetManifestResourceNames())
				{
					if (resourceName.StartsWith(GetType().Namespace) &&
					    resourceName.ToLower().EndsWith("sql"))
					{
						using (Stream stream = execAssembly_.GetManifestResourceStream(resourceName))
						{
							// get the script and replace the table name placeholder by the suffix
							using (StreamReader streamReader = new StreamReader(stream))
							{
								string sql = streamReader.ReadToEnd();

								sql = string.Format(sql, tableNameSuffix);

								dbManager.ExecuteNonQuery(sql);
								streamReader.Close();
							}
						}
					}
				}

				tracer_.Debug("_CreateTables completed");
			}
			catch (SOperationAbortedException)
			{
				throw;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "_CreateTables failed");
				throw SOperationAbortedException.FromException(e, Errors.StorageError);
			}
			finally
			{
				_ReleaseDBManager(dbManager);
			}
		}

		/// <summary>
		/// Initializes all of the query components described as fields
		/// </summary>
		private void _InitQueryComponents()
		{
			DBManager dbManager = null;
			try
			{
				// Builds the reusable column lists and the machine FROM clauses once, on one
				// short-lived connection.
				dbManager = dbMgrFactory_.AcquireConnectedDBManager();
				IQueryBuilder builder = dbManager.QueryBuilder;

				idColumn_ = new IColumnName[] { builder.ColumnName(AllTablesColumns.Id.ToString()) };
				idRevMetadataColumns_ = new IColumnName[] { builder.ColumnName(AllTablesColumns.Id.ToString()), builder.ColumnName(AllTablesColumns.Revision.ToString()), builder.ColumnName(AllTablesColumns.Metadata.ToString()) };

				fromDefinitionsMachine_ = new IFromClause[] { builder.FromClause(policyDefinitionsTableNameMachine_) };
				fromDefItemsMachine_ = new IFromClause[] { builder.FromClause(definitionItemsTableNameMachine_) };
				fromPoliciesMachine_ = new IFromClause[] { builder.FromClause(policiesTableNameMachine_) };

				// Order Id, Revision, Metadata, Name, Feature must match the value array in
				// _SaveDef.
				allDefinitionsColumns_ = new IColumnName[] { builder.ColumnName(AllTablesColumns.Id.ToString()), builder.ColumnName(AllTablesColumns.Revision.ToString()), builder.ColumnName(AllTablesColumns.Metadata.ToString()), builder.ColumnName(AllTablesColumns.Name.ToString()), builder.ColumnName(AllTablesColumns.Feature.ToString()) };
				// Order Id, DefId, Value, Info, Children must match the value array in
				// _GetDefItemInsert.
				allDefItemsColumns_ = new IColumnName[] { builder.ColumnName(AllTablesColumns.Id.ToString()), builder.ColumnName(AllTablesColumns.DefId.ToString()), builder.ColumnName(AllTablesColumns.Value.ToString()), builder.ColumnName(AllTablesColumns.Info.ToString()), builder.ColumnName(AllTablesColumns.Children.ToString()) };

				// With loadBody, _GetAllPolicies reads Body through this list; without it, it
				// reads Feature through the next list and turns it into placeholder bodies.
				idMetadataBodyColumns_ = new IColumnName[] { builder.ColumnName(AllTablesColumns.Id.ToString()), builder.ColumnName(AllTablesColumns.Metadata.ToString()), builder.ColumnName(AllTablesColumns.Body.ToString()) };
				idMetadataColumns_ = new IColumnName[] { builder.ColumnName(AllTablesColumns.Id.ToString()), builder.ColumnName(AllTablesColumns.Metadata.ToString()), builder.ColumnName(AllTablesColumns.Feature.ToString()) };
				// Order Id, Metadata, Body, Feature must match the insert in _CommitPolicies.
				allPoliciesColumns_ = new IColumnName[] { builder.ColumnName(AllTablesColumns.Id.ToString()), builder.ColumnName(AllTablesColumns.Metadata.ToString()), builder.ColumnName(AllTablesColumns.Body.ToString()), builder.ColumnName(AllTablesColumns.Feature.ToString()) };
			}
			finally
			{
				dbMgrFactory_.ReleaseDBManager(dbManager);
			}
		}


		/// <summary>
		/// Splits the raw delta into ciphertext and IV with CryptoUtils, then decrypts it with the
		/// policy server symmetric key. The key handle is opened once and cached. The IV is set on
		/// that handle anew for each delta, because each delta carries its own IV.
		/// </summary>
		private byte[] _DecryptDefinition(RawBytes delta)
		{
			byte[] IV;
			byte[] encryptedDelta;
			CryptoUtils.DecomposeDefinition(delta.GetBytes(), out encryptedDelta, out IV);

			if (policyEncryptionKeyHandle_ == 0)
			{
				policyEncryptionKeyHandle_ = secureStorage_.OpenKey(EncryptionKeyIndexes.PolicyServerSymmetricKey, ClientConstants.SSLEncryptionAlgorithms.RIJNDAEL);
			}

			secureStorage_.SetIV(policyEncryptionKeyHandle_, IV);
			return secureStorage_.Decrypt(policyEncryptionKeyHandle_, encryptedDelta);
		}

		/// <summary>
		/// Inserts new definitions or updates existing ones
		/// </summary>
		/// <param name="provider"></param>
		/// <param name="dbManager"></param>
		private void _InsertDefinitionsDeltas(IPolicyUpdateProvider provider, DBManager dbManager)
		{
			// A changed provider wipes that side's definitions and items, and an update clears the
			// reserved DownloadFileTypes items. When deltas exist, flushed definitions are emptied
			// and the deltas are saved. Full definitions are then emptied and rewritten. Deltas,
			// flushes and full definitions go to the machine tables only.
			if (provider.MachinePoliciesProviderChanged)
			{
				_ClearAllDefinitionsTables(true, dbManager);
			}
			if (provider.UserPoliciesProviderChanged)
			{
				_ClearAllDefinitionsTables(false, dbManager);
			}

			if (provider.MachinePoliciesUpdated)
			{
				_EmptyDefinition(Common.Policy.Inspector.ReservedDefinitions.DownloadFileTypes, definitionItemsTableNameMachine_, dbManager);
			}

			// Skipped while no user is set, since there is no user items table to clear.
			if (definitionItemsTableNameUser_ != null && provider.UserPoliciesUpdated)
			{
				_EmptyDefinition(Common.Policy.Inspector.ReservedDefinitions.DownloadFileTypes, definitionItemsTableNameUser_, dbManager);
			}

			// first add all encrypted deltas
			if (provider.DefinitionDeltas != null && provider.DefinitionDeltas.Count > 0)
			{
				// DefinitionsToFlush is applied only when deltas are present; without deltas,
				// those definitions keep their items.
				if (provider.DefinitionsToFlush != null)
				{
					foreach (object defId in provider.DefinitionsToFlush)
					{
						_EmptyDefinition(defId, definitionItemsTableNameMachine_, dbManager);
					}
				}

				foreach (RawBytes delta in provider.DefinitionDeltas)
				{
					_SaveDefinitionDelta(delta, dbManager);
				}
			}

			// then add all full definitions
			if (provider.FullDefinitions != null)
			{
				foreach (PolicyDefinition def in provider.FullDefinitions)
				{
					// Emptying the items first makes the full definition replace, rather than add
					// to, whatever items were stored.
					_EmptyDefinition(def.Id, definitionItemsTableNameMachine_, dbManager);
					_SaveDef(def, true, dbManager);
				}
			}
		}

		private void _SaveDefinitionDelta(RawBytes delta, DBManager dbManager)
		{
			// Decrypt the delta, inflate it to a temporary file, then read the
			// definitions from the file and store each of them

			tracer_.Info("Attempting to Decrypt Definitions Delta");
			byte[] decryptedDelta;
			try
			{
				// Any decryption error becomes DecryptionFailed. That exception propagates to
				// CommitPoliciesAndDefinitions, which rolls back the whole transaction.
				decryptedDelta = _DecryptDefinition(delta);
			}
			catch (Exception e)
			{
				tracer_.Error(e, "Failed to decrypt Definition. Aborting save of policies and definitions");
				throw SOperationAbortedException.FromException(e, Errors.DecryptionFailed);
			}

			tracer_.Info("Attempting to inflate definition delta");

			string delta_file_name = Path.GetTempFileName();
			try
			{
				// Inflates the entire decrypted buffer, from offset 0, into the temp file.
				CompressionUtils.ExtractGZip(decryptedDelta, delta_file_name, 0, decryptedDelta.Length);

				tracer_.Info("Successfully inflated delta - inserting to db");

				using (FileStream fs = File.Open(delta_file_name, FileMode.Open, FileAccess.Read))
				{
					using (XmlReader reader = XmlReader.Create(fs))
					{
						// Each definition element is parsed on its own by ImportDefinition and
						// saved to the machine tables. ReadOuterXml already moves the reader past
						// that element, so Read is called only for other nodes; calling it after
						// ReadOuterXml would skip a node.
						while (!reader.EOF)
						{
							if (reader.NodeType == XmlNodeType.Element && reader.Name == "definition")
							{
								_SaveDef(PolicyDefinition.ImportDefinition(reader.ReadOuterXml()), true, dbManager);
							}
							else
							{
								reader.Read();
							}
						}
						GC.Collect();
					}
				}
			}
			finally
			{
				try
				{
					// The temp file is removed whether or not the import succeeded. A failed
					// delete is ignored, so it cannot replace the original error.
					File.Delete(delta_file_name);
				}
				catch {}
			}
		}

		/// <summary>
		/// Normalize given ID and Validates
		/// ID is valid or not
		/// Throws an exception if the given id is invalid or null
		/// </summary>
		private ulong _ValidateId(object id)
		{
			// Uses Convert.ToUInt64, so numeric strings and integral values are accepted. Negative
			// numbers, non-numeric text and values beyond ulong range throw and are rethrown as
			// BadId. Example: "12" gives 12, while -3 fails.
			try
			{
				return _NormalizeId(id);
			}
			catch (Exception e)
			{
				tracer_.Error(e, "Invalid ID detected ({0})", id);
				throw new SOperationAbortedException(e, Errors.BadId, id);
			}
		}

		private static ulong _NormalizeId(object id)
		{
			return System.Convert.ToUInt64(id);
		}

		/// <summary>
		/// Reads every item row of the definition from the machine items table, ordered by Id
		/// ascending, and loads each item's children starting from shared storage. moreItems is
		/// always set to false here.
		/// </summary>
		private IList<DefItem> _FetchAllItems(DBManager dbManager, PolicyDefinition def, out bool moreItems)
		{
			moreItems = false;
			IQueryBuilder builder = dbManager.QueryBuilder;
			IPredicate pred = _GetDefinitionIdsPred(builder, def.Id, null);
			IList orderBy = new IOrderBy[] {builder.OrderBy(builder.ColumnName(AllTablesColumns.Id.ToString()), SortTypes.ASC)};
			IFromClause[] whichStorage = fromDefItemsMachine_;
			ISelect sel = builder.Select(allDefItemsColumns_, whichStorage, pred, orderBy, null);

			DataTable table = dbManager.Select(sel);
			var result = new List<DefItem>(table.Rows.Count);

			foreach (DataRow row in table.Rows)
			{
				DefItem item = DefItem.CreateDefItem(row[AllTablesColumns.Id.ToString()],
				                                     Convert.ToString(row[AllTablesColumns.Info.ToString()]), def,
				                                     false);
				string childrenStr = Convert.ToString(row[AllTablesColumns.Children.ToString()]);
				result.Add(_AttachItemChildren(item, childrenStr, dbManager, StorageType.Shared));
			}

			return result;
		}

		/// <summary>
		/// Builds DefId = defId. When itemIds is non-null, it is ANDed with Id IN (itemIds); a null
		/// itemIds selects every item of the definition.
		/// </summary>
		private static IPredicate _GetDefinitionIdsPred(IQueryBuilder builder, object defId, ICollection<object> itemIds)
		{
			if (defId == null)
			{
				throw new ArgumentNullException(@"defId");
			}

			// ReSharper disable PossibleNullReferenceException
			IPredicate pred = PredicateUtils.CreateEqualsPredicate(builder, AllTablesColumns.DefId.ToString(), defId);

			if (itemIds != null)
			{
				var inlist = new ArrayList(itemIds.Count);
				foreach (object id in itemIds)
				{
					inlist.Add(builder.Value(id));
				}
				IPredicate itemIdPred = builder.BinaryPred(BinOperators.In,
				                                           builder.ColumnName(AllTablesColumns.Id.ToString()),
				                                           builder.Set(inlist));
				pred = builder.BinaryPred(BinOperators.AND, pred, itemIdPred);
			}
			// ReSharper restore PossibleNullReferenceException

			return pred;
		}

		/// <summary>
		/// Generates a predicate used for comparing def item values in policies 
		/// </summary>
		/// <param name="builder"></param>
		/// <param name="value"></param>
		/// <param name="compareMod"></param>
		/// <returns></returns>
		private static IPredicate _GetValueComparePredicate(IQueryBuilder builder, String value, Common.Policy.Inspector.CompareModes compareMod)
		{
			// An empty value is allowed only with Equals, and LargerThan needs a value that
			// double.TryParse accepts under the current culture; either failure aborts with
			// BadParameter. Example: Contains with "x" builds Value LIKE '%x%', and LargerThan
			// with "10" builds Value > 10 as a numeric value.
			if (value.Length == 0 && compareMod != Common.Policy.Inspector.CompareModes.Equals)
			{
				throw new SOperationAbortedException(Errors.BadParameter,
					"value must not be empty for this compare mode");
			}

			// if the compare mode is numeric - we need to make sure the value is a valid number string
			double numericValue = -1;
			if (compareMod == Common.Policy.Inspector.CompareModes.LargerThan &&
				!double.TryParse(value, out numericValue))
			{
				throw new SOperationAbortedException(Errors.BadParameter,
					"value must be of a numeric type for this compare mode");
			}

			IPredicate result;
			switch (compareMod)
			{
				case Common.Policy.Inspector.CompareModes.StartsWith:
					result = builder.BinaryPred(BinOperators.Like, builder.ColumnName(AllTablesColumns.Value.ToString()),
					                            builder.Value(string.Format(CultureInfo.InvariantCulture, "{0}%", value)));
					break;
				case Common.Policy.Inspector.CompareModes.EndsWith:
					result = builder.BinaryPred(BinOperators.Like, builder.ColumnName(AllTablesColumns.Value.ToString()),
					                            builder.Value(string.Format(CultureInfo.InvariantCulture, "%{0}", value)));
					break;
				case Common.Policy.Inspector.CompareModes.Contains:
					result = builder.BinaryPred(BinOperators.Like, builder.ColumnName(AllTablesColumns.Value.ToString()),
					                            builder.Value(string.Format(CultureInfo.InvariantCulture, "%{0}%", value)));
					break;
				case Common.Policy.Inspector.CompareModes.Equals:
					result = builder.BinaryPred(BinOperators.Eq, builder.ColumnName(AllTablesColumns.Value.ToString()),
					                            builder.Value(value));
					break;
				case Common.Policy.Inspector.CompareModes.LargerThan:
					result = builder.BinaryPred(BinOperators.Gt, builder.ColumnName(AllTablesColumns.Value.ToString()),
					                            builder.Value(numericValue));
					break;
				default:
					throw new SOperationAbortedException(Errors.BadParameter, @"Invalid value of CompareModes");
			}

			return result;
		}

		/// <summary>
		/// Generates a predicate usable for selecting items of a given definition id
		/// </summary>
		/// <param name="builder"></param>
		/// <param name="defId"></param>
		/// <returns></returns>
		private static IPredicate _GetDefItemsPredicate(IQueryBuilder builder, object defId)
		{
			if (defId == null)
			{
				throw new ArgumentNullException(@"defId");
			}
			// Matches every item row of one definition; _EmptyDefinition uses it to empty that
			// definition.
			return builder.BinaryPred(BinOperators.Eq,
						  builder.ColumnName(AllTablesColumns.DefId.ToString()),
						  builder.Value(defId));
		}

		/// <summary>
		/// Generates a predicate usable for selecting a certain policy or policy definition from certain stored policies table
		/// </summary>
		/// <param name="builder"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		private static IPredicate _GetIdPredicate(IQueryBuilder builder, object id)
		{
			// Selects by the Id column; used for definition rows in _FetchPolicyDefinition and
			// _SaveDef.
			return PredicateUtils.CreateEqualsPredicate(builder, AllTablesColumns.Id.ToString(), id);
		}

		private static IPredicate _GetWhereFeature(String feature, IQueryBuilder builder)
		{
			return PredicateUtils.CreateLikePredicate(builder, AllTablesColumns.Feature.ToString(), feature);
		}

		/// <summary>
		/// With loadBody, the stored bodies string is attached; otherwise only the Feature column
		/// is read. A row that fails to parse is logged and skipped, so the list can be shorter
		/// than the table. A failed query aborts with StorageError.
		/// </summary>
		private List<DlpPolicy> _GetAllPolicies(bool loadBody, IFromClause[] from, IPredicate where, DBManager dbManager)
		{
			try
			{
				IQueryBuilder builder = dbManager.QueryBuilder;
				ISelect sel = builder.Select(loadBody ? idMetadataBodyColumns_ : idMetadataColumns_, from, where, null, null);

				DataTable table = dbManager.Select(sel);
				var result = new List<DlpPolicy>(table.Rows.Count);

				foreach (DataRow row in table.Rows)
				{
					try
					{
						DlpPolicy policy = DlpPolicy.CreatePolicy(Convert.ToString(row[AllTablesColumns.Metadata.ToString()]),
						                                          Convert.ToUInt64(row[AllTablesColumns.Id.ToString()]), false);

						if (loadBody)
						{
							policy.BodiesString = Convert.ToString(row[AllTablesColumns.Body.ToString()]);
						}
						else
						{
							string features = Convert.ToString(row[AllTablesColumns.Feature.ToString()]);
							// Example: "dlp,$$$discovery," yields two placeholder bodies; the
							// empty piece after the trailing comma is skipped.
							foreach (string feature in features.Split(','))
							{
								if (!string.IsNullOrEmpty(feature))
								{
									// We want to indicate that some policy is set with the given feature, but
									// we don't want to load all the policy body - so we set an ParameterizedPolicyBody
									// object as an indicator
									policy.SetBody(new ParameterizedPolicyBody(feature), 1);
								}
							}
						}
						result.Add(policy);
					}
					catch (Exception e)
					{
						tracer_.Error(e, "Failed to read policy {0}", row[AllTablesColumns.Id.ToString()]);
					}
				}
				return result;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "GetAllPolicies failed");
				throw SOperationAbortedException.FromException(e, Errors.StorageError);
			}
		}

		/// <summary>
		/// Deletes every row of the machine or user policies table; the user side is skipped while
		/// no user is set.
		/// </summary>
		private void _DeleteAll(bool machine, DBManager policiesDbManager)
		{
			IQueryBuilder builder = policiesDbManager.QueryBuilder;
			string tableName = machine ? policiesTableNameMachine_ : policiesTableNameUser_;
			if (tableName != null)
			{
				IDelete delete = builder.DeleteWhere(tableName, null);
				policiesDbManager.Delete(delete);
			}
		}

		/// <summary>
		/// Deletes all items first and then all definitions of the chosen side, skipping the user
		/// side while no user is set. SetCurrentUser sets both user names together, so testing the
		/// items name covers both.
		/// </summary>
		private void _ClearAllDefinitionsTables(bool machine, DBManager policiesDbManager)
		{
			IQueryBuilder builder = policiesDbManager.QueryBuilder;
			string itemsTableName;
			string defsTableName;

			if (machine)
			{
				itemsTableName = definitionItemsTableNameMachine_;
				defsTableName = policyDefinitionsTableNameMachine_;
			}
			else
			{
				itemsTableName = definitionItemsTableNameUser_;
				defsTableName = policyDefinitionsTableNameUser_;
			}

			if (itemsTableName != null)
			{
				IDelete delete = builder.DeleteWhere(itemsTableName, null);
				policiesDbManager.Delete(delete);

				delete = builder.DeleteWhere(defsTableName, null);
				policiesDbManager.Delete(delete);
			}
		}

		/// <summary>
		/// Saves the given policy list and it's parameterized definition entries into the given table
		/// </summary>
		/// <param name="machine"></param>
		/// <param name="policies">The policies to be added</param>
		/// <param name="policiesDbManager"></param>
		private void _CommitPolicies(bool machine, IList<DlpPolicy> policies, DBManager policiesDbManager)
		{
			// Machine side: a null or empty list leaves the stored policies untouched. User side:
			// the user definition tables are cleared first, and an empty list also empties the
			// user policies table. With a non-empty list, the target table is emptied and
			// refilled. Inline definitions carried in the policy bodies are then merged by id and
			// saved.
			string whichTable;

			// Clear table only if this is the user policy table or we know for certain
			// that new machine policy information has arrived
			if (machine)
			{
				if (policies == null || policies.Count == 0)
				{
					// An error occured during policy distribution.
					// The old policies are most probably still relevant, although a bit outdated
					tracer_.Warning("No machine policies arrived. This is an erroneous situation. The old machine policies are kept");
					return;
				}
				whichTable = policiesTableNameMachine_;
			}
			else
			{
				// when redistributing to different users, we need to make sure the old ones are
				// deleted, so if the user gets a different group assignment, stale policies will
				// not linger in the storage
				_ClearAllDefinitionsTables(false, policiesDbManager);

				if (policies == null || policies.Count == 0)
				{
					tracer_.Info("Received 0 user policies - clearing list");
					_DeleteAll(false, policiesDbManager);
					return;
				}

				// Nothing is written for user policies while no user is set.
				if (policiesTableNameUser_ == null)
				{
					tracer_.Warning("No user is set. The received user policies are not saved");
					return;
				}

				whichTable = policiesTableNameUser_;
			}

			_DeleteAll(machine, policiesDbManager);
			tracer_.Info("Received {0} policies - saving", policies.Count);

			// Save policies, and separate the inline definitions by machine/user too
			var inlineDefinitions = new Dictionary<ulong, PolicyDefinition>();

			IQueryBuilder builder = policiesDbManager.QueryBuilder;
			foreach (DlpPolicy policy in policies)
			{
				foreach (BasePolicyBody body in policy)
				{
					foreach (PolicyDefinition def in body.InlineDefinitions)
					{
						ulong normalizedId = System.Convert.ToUInt64(def.Id);
						// Bodies that carry the same definition id are merged into one set of
						// modifications, so each definition is saved once.
						if (inlineDefinitions.ContainsKey(normalizedId))
						{
							inlineDefinitions[normalizedId] = _SummarizeModifications(inlineDefinitions[normalizedId], def);
						}
						else
						{
							inlineDefinitions[normalizedId] = def;
						}
					}
				}

				string features = policy.GetFeaturesString();
				string bodies = policy.BodiesString;
				// Bodies go into their own column, so BodiesString is blanked while ToString(true)
				// builds the metadata and is restored right after. The caller's policy object ends
				// unchanged.
				policy.BodiesString = string.Empty;

				IInsert insert = builder.InsertFromValues(whichTable, allPoliciesColumns_,
				                                          new IValue[]
				                                          	{
				                                          		builder.Value(policy.Id),
				                                          		builder.Value(policy.ToString(true)),
				                                          		builder.Value(bodies),
				                                          		builder.Value(features)
				                                          	}
				                                          );
				policy.BodiesString = bodies;
				policiesDbManager.Insert(insert);
			}

			// save inline definitions
			tracer_.Info("Saving inline definitions");
			if (machine)
			{
				foreach (PolicyDefinition def in inlineDefinitions.Values)
				{
					tracer_.Info("Saving modifications to definition {0}", def.Id);
					// Machine items are emptied before saving, so each inline definition's items
					// are rebuilt from its modifications. User items were already wiped at the
					// start of this method.
					_EmptyDefinition(def.Id, definitionItemsTableNameMachine_, policiesDbManager);
					_SaveDef(def, true, policiesDbManager);
				}
			}
			else
			{
				foreach (PolicyDefinition def in inlineDefinitions.Values)
				{
					tracer_.Info("Saving modifications to definition {0}", def.Id);
					_SaveDef(def, false, policiesDbManager);
				}
			}
			tracer_.Info("Done saving inline definitions");
		}

		/// <summary>
		/// Replays modsA's added, edited and removed items onto modsB's descriptor and returns
		/// modsB, changed in place. In _CommitPolicies, modsA is the definition gathered so far and
		/// modsB the one just met with the same id.
		/// </summary>
		private static PolicyDefinition _SummarizeModifications(PolicyDefinition modsA, PolicyDefinition modsB)
		{
			// Here, modsA should overrun modsB modifications

			foreach (DefItem added in modsA.ModificationsDescriptor.AddedItems)
			{
				modsB.ModificationsDescriptor.AddItem(added);
			}
			foreach (DefItem edited in modsA.ModificationsDescriptor.EditedItems)
			{
				modsB.ModificationsDescriptor.EditItem(edited);
			}
			foreach (DefItem removed in modsA.ModificationsDescriptor.RemovedItems)
			{
				modsB.ModificationsDescriptor.RemoveItem(removed);
			}
			return modsB;
		}

		/// <summary>
		/// Releases a DBManager. Does not throw exceptions.
		/// </summary>
		/// <param name="dbManager"></param>
		private void _ReleaseDBManager(DBManager dbManager)
		{
			// A null manager is skipped, so callers can call this in finally even when acquisition
			// failed.
			if (dbManager == null)
			{
				return;
			}

			try
			{
				dbMgrFactory_.ReleaseDBManager(dbManager);
			}
			catch (Exception e)
			{
				tracer_.Error(e, "Failed to release the specified DB manager.");
			}
		}

		private DefItem _AttachItemChildren(DefItem parent, String childrenStr, DBManager dbManager, StorageType storageType)
		{
			// Parses the children string into entries keyed by string. An entry with an item id is
			// an item fetched with its own children, first from the given storage and then from
			// the other. An entry without an item id refers to a whole definition, looked up in
			// shared storage only. Any child not found aborts with StorageError. Together with
			// _FetchDefItem, this recurses down the whole child tree.
			var desIdToChildEntry = DefinitionRelationParsers.ParseChildrenString(childrenStr);
			foreach (string desId in desIdToChildEntry.Keys)
			{
				DefinitionEntry de = desIdToChildEntry[desId];
				if (de.ItemId != null)
				{
					// This is a direct child.
					DefItem child = _FetchDefItem(dbManager, de.DefId, de.ItemId, storageType);

					// retry with different storage type
					if (child == null)
					{
						tracer_.Warning("Could not find child [DefId:Id]: {0}:{1} - switching storage!!", de.DefId, de.ItemId);
						// Example: a Specific lookup that misses is retried in Shared, and a
						// Shared miss is retried in Specific.
						child = _FetchDefItem(dbManager, de.DefId, de.ItemId, storageType == StorageType.Shared ? StorageType.Specific : StorageType.Shared);
					}

					if (child == null)
					{
						tracer_.Error("AttachItemChildren_ - Could not find item {0} of Definition {1}", de.ItemId,
						              de.DefId);
						throw new SOperationAbortedException(Errors.StorageError,
														"_AttachItemChildren - Could not find item {0} of Definition {1}",
														de.ItemId, de.DefId);
					}
					parent.Children.Add(desId, child);
				}
				else
				{
					// This is a references to a def inside an item.
					PolicyDefinition childDef = _FetchPolicyDefinition(dbManager, de.DefId, StorageType.Shared);
					if (childDef == null)
					{
						tracer_.Error("AttachItemChildren_ - Could not find Definition {0}", de.DefId);
						throw new SOperationAbortedException(Errors.StorageError, "AttachItemChildren_ - Could not find Definition {0}", de.DefId);
					}
					parent.Children.Add(desId, childDef);
				}
			}
			return parent;
		}

		/// <summary>
		/// Returns null when the definition itself is absent from that storage, which lets
		/// _AttachItemChildren try the other storage.
		/// </summary>
		private DefItem _FetchDefItem(DBManager dbManager, object definitionId, object itemId, StorageType storageType)
		{
			PolicyDefinition def = _FetchPolicyDefinition(dbManager, definitionId, storageType);
			if (def != null)
			{
				return _FetchDefItem(dbManager, def, itemId, storageType);
			}
			return null;
		}

		/// <summary>
		/// Exactly one row is expected: none returns null, and more than one aborts with
		/// StorageError. The row's children are attached after the table is disposed.
		/// </summary>
		private DefItem _FetchDefItem(DBManager dbManager, PolicyDefinition definition, object itemId, StorageType storageType)
		{
			IQueryBuilder builder = dbManager.QueryBuilder;
			IPredicate predicate = _GetDefinitionIdsPred(builder, definition.Id, new[] { itemId });
			// Specific maps to the user table, which is null while no user is set.
			IFromClause[] whichStorage = (storageType == StorageType.Shared) ? fromDefItemsMachine_ : fromDefItemsUser_;
			ISelect select = builder.Select(allDefItemsColumns_, whichStorage, predicate, null, null);

			string childrenStr;
			DefItem result;

			using (DataTable table = dbManager.Select(select))
			{
				if (table.Rows.Count == 0)
				{
					tracer_.Error("_FetchDefItem failed to find an item for id {0}, defId {1}",
					              itemId, definition.Id);
					return null;
				}

				if (table.Rows.Count > 1)
				{
					tracer_.Error("_FetchDefItem found {0} items for id {1}, defId {2}. The Select statement was: {3}",
				    	          table.Rows.Count, itemId, definition.Id, select);
					throw new SOperationAbortedException(Errors.StorageError);
				}

			    DataRow row = table.Rows[0];
				result = DefItem.CreateDefItem(row[AllTablesColumns.Id.ToString()],
				                               Convert.ToString(row[AllTablesColumns.Info.ToString()]), definition, false);
				childrenStr = Convert.ToString(row[AllTablesColumns.Children.ToString()]);
			}

			return _AttachItemChildren(result, childrenStr, dbManager, storageType);
		}

		#region methods for accessing the DB

		/// <summary>
		/// Children go into their own column, so ChildrenString is blanked before item.ToString()
		/// builds the Info value. The item keeps the empty ChildrenString afterwards.
		/// </summary>
		private IInsert _GetDefItemInsert(IQueryBuilder builder, DefItem item, object defId, string tableName)
		{
			string children = item.ChildrenString ?? string.Empty;
			item.ChildrenString = string.Empty;

			return builder.InsertFromValues(tableName, allDefItemsColumns_,
			                                new IValue[]
			                                	{
			                                		builder.Value(item.Id),
			                                		builder.Value(defId),
			                                		builder.Value(item.Value),
			                                		builder.Value(item.ToString()),
			                                		builder.Value(children)
			                                	}
			                                );
		}

		/// <summary>
		/// Fetches the complete policy definitions from the DB
		/// returns null if the definition is not present in the DB
		/// Does not bring the definition items, just the meta data
		/// of the definition
		/// </summary>
		/// <param name="definitionId"> The definition id to fetch</param>
		private PolicyDefinition _FetchPolicyDefinition(DBManager dbManager, object defId, StorageType storageType)
		{
			// Shared maps to the machine definitions table and Specific to the user one.
			return _FetchPolicyDefinition(dbManager, defId,
			                              (storageType == StorageType.Shared) ? fromDefinitionsMachine_ : fromDefinitionsUser_);
		}

		/// <summary>
		/// Returns definition metadata only: null when the id is absent, and StorageError on
		/// duplicate rows or any other failure.
		/// </summary>
		private PolicyDefinition _FetchPolicyDefinition(DBManager dbManager, object defId, IFromClause[] from)
		{
			try
			{
				ArgumentGuard.NotNull(defId, @"defId");
				ArgumentGuard.NotNull(from, @"from");

				_ValidateId(defId);
				IQueryBuilder builder = dbManager.QueryBuilder;
				IPredicate pred = _GetIdPredicate(builder, defId);
				ISelect sel = builder.Select(idRevMetadataColumns_, from, pred, null, null);

				DataTable table = dbManager.Select(sel);

				// return NULL if the definition not present
				if (table.Rows.Count == 0)
				{
					return null;
				}
				if (table.Rows.Count > 1)
				{
					tracer_.Error("_FetchPolicyDefinition found {0} definitions with id {1}", table.Rows.Count, defId);
					throw new SOperationAbortedException(Errors.StorageError);
				}

				return PolicyDefinition.CreateDefinition(Convert.ToString(table.Rows[0][AllTablesColumns.Metadata.ToString()]), Convert.ToInt32(table.Rows[0][AllTablesColumns.Id.ToString()]), false);
			}
			catch (SOperationAbortedException)
			{
				throw;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "_FetchPolicyDefinition failed");
				throw SOperationAbortedException.FromException(e, Errors.StorageError);
			}
		}

		/// <summary>
		/// Deletes the single item row with this DefId and item Id.
		/// </summary>
		private static IDelete _GetDefItemDelete(IQueryBuilder builder, DefItem item, object defId, string tableName)
		{
			return builder.DeleteWhere(tableName, _GetDefinitionIdsPred(builder, defId, new object[]{ item.Id }));
		}

		/// <summary>
		/// Gets All definitions from the DB
		/// </summary>
		/// <returns></returns>
		private IEnumerable<PolicyDefinition> _GetAllDefs(IFromClause[] from, IPredicate where, DBManager dbManager)
		{
			// Returns every definition matching where, or all of them when where is null, as
			// metadata only; any failure aborts with StorageError.
			try
			{
				IQueryBuilder builder = dbManager.QueryBuilder;
				ISelect sel = builder.Select(idRevMetadataColumns_, from, where, null, null);

				DataTable table = dbManager.Select(sel);
				var result = new List<PolicyDefinition>(table.Rows.Count);
				foreach (DataRow row in table.Rows)
				{
					result.Add(PolicyDefinition.CreateDefinition(Convert.ToString(row[AllTablesColumns.Metadata.ToString()]), Convert.ToInt32(row[AllTablesColumns.Id.ToString()]), false));
				}

				return result;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "_GetAllDefs failed");
				throw SOperationAbortedException.FromException(e, Errors.StorageError);
			}
		}

		/// <summary>
		/// Saves the given definition in DB
		/// Throws an exception on failure
		/// </summary>
		/// <param name="def">Definition to save</param>
		private void _SaveDef(PolicyDefinition def, bool machine, DBManager defsDbManager)
		{
			// Replaces the definition row, then applies its modifications to the items table.
			// Added and edited items are deleted and then inserted, so both act as an upsert, and
			// removed items are deleted. The Feature column is written empty.
			tracer_.Info("SaveDef called for Definition {0}", def.Name);
			if (def == null)
			{
				throw new ArgumentNullException(@"def");
			}

			// Normalized once so the definition row, its delete predicate and its item rows all
			// use the same ulong id.
			ulong normalizedId = _ValidateId(def.Id);

			string defTableName = machine ? policyDefinitionsTableNameMachine_ : policyDefinitionsTableNameUser_;
			string defItemsTableName = machine ? definitionItemsTableNameMachine_ : definitionItemsTableNameUser_;

			IQueryBuilder builder = defsDbManager.QueryBuilder;

			// Remove all definitions with the given UID, if any
			IDelete deleteDefs = builder.DeleteWhere(defTableName, _GetIdPredicate(builder, normalizedId));
			defsDbManager.Delete(deleteDefs);

			DefModifications mods = def.ModificationsDescriptor;
			// Blanked so ToString(true) writes the metadata without modifications. It is not put
			// back, so the caller's definition ends without its descriptor.
			def.ModificationsDescriptor = null;
			IInsert insertDef = builder.InsertFromValues(defTableName, allDefinitionsColumns_,
														 new IValue[]{
																builder.Value(normalizedId),
																builder.Value(def.Revision),
																builder.Value(def.ToString(true)),
																builder.Value(def.Name),
																builder.Value("")
														 }); // put empty value

			defsDbManager.Insert(insertDef);
			if (mods != null)
			{
				// ReSharper disable PossibleNullReferenceException
				foreach (DefItem item in mods.AddedItems)
				{
					defsDbManager.Delete(_GetDefItemDelete(builder, item, normalizedId, defItemsTableName));
					defsDbManager.Insert(_GetDefItemInsert(builder, item, normalizedId, defItemsTableName));
				}

				foreach (DefItem item in mods.EditedItems)
				{
					defsDbManager.Delete(_GetDefItemDelete(builder, item, normalizedId, defItemsTableName));
					defsDbManager.Insert(_GetDefItemInsert(builder, item, normalizedId, defItemsTableName));
				}

				foreach (DefItem item in mods.RemovedItems)
				{
					defsDbManager.Delete(_GetDefItemDelete(builder, item, normalizedId, defItemsTableName));
				}
				// ReSharper restore PossibleNullReferenceException
			}
		}

		/// <summary>
		/// Deletes all the items belonging to the given definition
		/// </summary>
		/// <param name="definitionId"> the ID of the definition </param>
		private void _EmptyDefinition(object definitionId, string tableName, DBManager defsDbManager)
		{
			// Deletes the item rows only; the definition row stays.
			ulong normalizedId = _ValidateId(definitionId);
			IQueryBuilder builder = defsDbManager.QueryBuilder;

			IDelete delete = builder.DeleteWhere(tableName, _GetDefItemsPredicate(builder, normalizedId));
			defsDbManager.Delete(delete);
		}

		#endregion

		#endregion private methods

		/// <summary>
		/// Runs the PolicyUpdated handlers and then PostPolicyUpdated, synchronously on the
		/// caller's thread.
		/// </summary>
		private void _FirePolicyUpdated(PolicyRequestHandler.PolicyUpdatedEventArgs e)
		{
			if (PolicyUpdated != null)
			{
				PolicyUpdated(this, e);
			}

			tracer_.Info(@"PolicyUpdated events completed");

			if (PostPolicyUpdated != null)
			{
				PostPolicyUpdated();
			}

			tracer_.Info("FirePolicyUpdated_ completed");
		}

		/// <summary>
		/// Returns false at the first policy whose $$$protector body version differs from
		/// ProtectorPolicyBody.Version, after dispatching a persistent server status event naming
		/// it. Policies without that body pass the check.
		/// </summary>
		private bool CheckPoliciesVersion(IList<DlpPolicy> policies)
		{
			int version;
			BasePolicyBody bpb;

			foreach (DlpPolicy policy in policies)
			{
				bpb = policy.GetBody(@"$$$protector", out version);
				if (bpb != null && version != ProtectorPolicyBody.Version)
				{
					if (eventDispatcher_ == null)
					{
						eventDispatcher_ = DIUtils.GetComponent<IEventsDispatcher>();
					}

					Event ourEvent = new Event(
						Event.Ids.DPStatus,
						(Event.Scopes)(Event.Scopes.PERSISTENT | Event.Scopes.SERVER));

					ourEvent[Event.Attributes.Details] = @"Policy Update Failed: " + policy.Name + ", Failure reason: Agent version is higher than server version";
					tracer_.Warning(string.Format(CultureInfo.InvariantCulture, "Update policy failed, this version of the policy is not supported, Policy name: {0}, Policy version {1}", policy.Name, version));
					eventDispatcher_.Dispatch(ourEvent);

					return false;
				}
			}
	
			return true;
		}
	}
}
