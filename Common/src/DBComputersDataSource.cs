/*
 * Reads and updates computer host records in the Computers table, and user rows in the Users
 * table, by building queries with an IQueryBuilder inside dbMgrFactory_.ExecuteDBMethod delegates
 * that receive a DBManager. Search methods join each computer row to its container (Computers.DN =
 * Containers.PK) and keep only rows whose Synched flag is true; the extended host-info path can
 * add a further join, predicate and columns from the optional extender_. UpdateClient first
 * normalizes the reported host name and may rename or delete an older record before writing the
 * client's fields. GetAndSetLastSequenceNumber keeps a per-client log sequence with a
 * compare-and-set update. The DeleteNotInDomainClients overloads pick rows with endpoint status 0
 * and either delete them or clear their Synched flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Caltavex.Common.Domain;
using Caltavex.Common.Policy;
using Caltavex.Utils;
using Caltavex.Utils.DB;
using Caltavex.Utils.Licensing;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Exceptions.DB;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	/// <summary>
	/// Handles data operations on computers.
	/// </summary>
	public class DBComputersDataSource : BaseDomainDataSource
	{
        /// <summary>
        /// Passed to the base class and reused by InitClientIdColumnAssignment_, which rebuilds a
        /// client id as this prefix plus the row's Name, so host "PC1" gets client id
        /// "CLIENT_ID_PC1".
        /// </summary>
        public const string UNSERVED_CLIENT_ID_PREFIX = "CLIENT_ID_";
        /// <summary>
        /// Policy name that UpdateUserDetails_ treats as "leave the stored policy column
        /// unchanged", as opposed to an empty name, which clears the column to NULL.
        /// </summary>
        private const string NONE = "None";
	    /// <summary>
	    /// Optional and may be null; only CreateSelectComputersExtendedHostInfo_ reads it, and a
	    /// null value means the extended host-info query has no extra join, predicate or columns.
	    /// </summary>
	    private IComputersSelectExtender extender_;

        /// <summary>
        /// The base class receives the Computers table and the unserved client id prefix; the
        /// extender is stored as given, null included.
        /// </summary>
        public DBComputersDataSource(Tracer tracer, IDBManagerFactory factory, ILicenseUsageTracker licenseTracker, IComputersSelectExtender extender)
			: base(tracer, factory, licenseTracker, Tables.Computers, UNSERVED_CLIENT_ID_PREFIX)
		{
			extender_ = extender;
		}

        #region Properties

        /// <summary>
        /// Fixed to Computer; GetAllDirectoryObjectsBy* test their filter argument against this
        /// same flag.
        /// </summary>
        public override DirectoryObject.ObjectType DirectoryObjectType
		{
			get{return DirectoryObject.ObjectType.Computer;}
		}

		#endregion

		#region IComputersDataSource Members

        /// <summary>
        /// Returns the computers that sit in the given containers, as rows built by
        /// AddComputersSelect_. When the filter lacks the Computer flag it returns a new, empty
        /// DataTable with no columns, and the predicate built just before it is not used.
        /// </summary>
        public override DataTable GetAllDirectoryObjectsByPaths(uint[] dnPks, DirectoryObject.ObjectType filter, int limit)
		{
			return dbMgrFactory_.ExecuteDBMethod<DataTable>(delegate(DBManager dbManager, IQueryBuilder builder)
			{
				IPredicate where = WhereByPks_(builder, Tables.Containers, dnPks);
				// Bitwise test, so a filter holding Computer together with other object-type flags
				// still selects computers.
				if ((filter & DirectoryObject.ObjectType.Computer) != 0)
					return dbManager.Select(AddComputersSelect_(builder, where, limit));
				else
					return new DataTable();
			});
		}

        /// <summary>
        /// Same shape as the by-path lookup, but WhereByName_ matches computer names, exactly or
        /// not according to exactMatch, within the given containers. A filter without the Computer
        /// flag yields an empty DataTable.
        /// </summary>
        public override DataTable GetAllDirectoryObjectsByNames(IList names, bool exactMatch, DirectoryObject.ObjectType filter, uint[] dnPks, int limit)
		{
			return dbMgrFactory_.ExecuteDBMethod<DataTable>(delegate(DBManager dbManager, IQueryBuilder builder)
			{
				IPredicate where = WhereByName_(builder, Tables.Computers, names, exactMatch, dnPks);
				if ((filter & DirectoryObject.ObjectType.Computer) != 0)
					return dbManager.Select(AddComputersSelect_(builder, where, limit));
				else
					return new DataTable();
			});
		}

		/// <summary>
		/// Compare-and-set on LastLogSequenceId. The update succeeds only when the stored value
		/// equals expectedSequenceNumber, and then expectedSequenceNumber is returned. Otherwise
		/// the stored value is read, overwritten with sequenceNumber anyway, and the old stored
		/// value is returned so the caller can see the gap. Example: expected 5 with stored 5
		/// stores sequenceNumber and returns 5; expected 5 with stored 3 returns 3 after storing
		/// sequenceNumber. An unknown client id throws SOperationAbortedException from
		/// GetLastSequenceNumber_.
		/// </summary>
		public override uint GetAndSetLastSequenceNumber(string clientId, uint sequenceNumber, uint expectedSequenceNumber)
		{
			return dbMgrFactory_.ExecuteDBMethod<uint>(delegate(DBManager dbManager, IQueryBuilder builder)
			{
				// first try to set to the correct value to see if that's the flow
				IUpdateFromValues updateCommand = builder.UpdateFromValues(Tables.Computers.ToString(),
					new IColumnAssignment[]
						{
							builder.ColumnAssignment(DataColumns.LastLogSequenceId, builder.Value(sequenceNumber))
						},
					builder.BinaryPred(
						BinOperators.LogicalAnd,
						WhereClientId_(builder, clientId),
						// condition is to check for the range from beginning so that sequence number does not go back
						builder.BinaryPred(
							BinOperators.EqualTo, 
							builder.ColumnName(DataColumns.LastLogSequenceId),
							builder.Value(expectedSequenceNumber))));

				// Only exactly one changed row counts as the in-order case; zero rows, or more
				// than one row sharing the client id, falls through to the resync branch.
				if (1 == dbManager.Update(updateCommand))
					return expectedSequenceNumber;
				else
				{
					// we have a potential sequence resync
					uint lastSequenceNumberInTable = GetLastSequenceNumber_(dbManager, builder, clientId);
					// Written after the read so that the returned value is the one from before the
					// overwrite; this call throws if the row disappeared between the two
					// statements.
					SetLastSequenceNumber_(dbManager, builder, clientId, sequenceNumber);
					return lastSequenceNumberInTable;
				}
			});
		}

		/// <summary>
		/// For computers whose DN is one of the given container keys, and which pass the Not
		/// predicate on AuthenticationToken, resets ClientId to the unserved prefix plus the host
		/// Name. The delegate returns the update count, but this overload discards it.
		/// </summary>
		public override void ResetClientIDs(uint[] dnPks)
		{
			dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
			{
				// Turns the key array into builder values for the IN set on the DN column.
				IList valuesList = ConvertToValues_(builder, dnPks);
				IPredicate where = builder.BinaryPred(BinOperators.LogicalAnd,
					builder.BinaryPred(BinOperators.InValues,
					builder.ColumnName(DataColumns.DN),
					builder.Set(valuesList)),
					builder.UnaryPred(UnOperators.Not,
					builder.ColumnName(DataColumns.AuthenticationToken)
					)
					);

				// Only ClientId is assigned; the concatenation is evaluated per row by the
				// database, so each row gets its own Name appended.
				IUpdateFromValues updateCommand = builder.UpdateFromValues(Tables.Computers.ToString(),
										new IColumnAssignment[]{InitClientIdColumnAssignment_(builder)},
										where);
				return dbManager.Update(updateCommand);
			});
		}

		/// <summary>
		/// Same reset as the container overload, but rows are chosen by their current client ids
		/// through WhereClientIds_.
		/// </summary>
		public override void ResetClientIDs(IList clientIDs)
		{
			dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
			{
				IPredicate where = builder.BinaryPred(
					BinOperators.LogicalAnd,
					WhereClientIds_(builder, clientIDs),
					builder.UnaryPred(UnOperators.Not,
						builder.ColumnName(DataColumns.AuthenticationToken)
					)
				);

				IUpdateFromValues updateCommand = builder.UpdateFromValues(Tables.Computers.ToString(),
					new IColumnAssignment[] { InitClientIdColumnAssignment_(builder) },
					where);
				return dbManager.Update(updateCommand);

			});

		}

		/// <summary>
		/// Selects rows by computer name, yet the assignment still rewrites ClientId (prefix plus
		/// Name); the Name column itself is not changed.
		/// </summary>
		public override void ResetClientNames(IList objectNameList)
		{
			dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
			{
				IPredicate where = builder.BinaryPred(
					BinOperators.LogicalAnd,
					WhereComputerNames_(builder, objectNameList),
					builder.UnaryPred(UnOperators.Not,
						builder.ColumnName(DataColumns.AuthenticationToken)
					)
				);

				IUpdateFromValues updateCommand = builder.UpdateFromValues(Tables.Computers.ToString(),
					new IColumnAssignment[] { InitClientIdColumnAssignment_(builder) },
					where);
				return dbManager.Update(updateCommand);
			});
		}

		/// <summary>
		/// Works on the Users table rather than Computers: matching user ids that pass the Not
		/// predicate on AuthenticationToken become "USER_ID_" plus the user's Name.
		/// </summary>
		public override void ResetUserIDs(IList userIDs)
		{
			dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
			{
				IPredicate where = builder.BinaryPred(
					BinOperators.LogicalAnd,
					WhereUserIds_(builder, userIDs),
					builder.UnaryPred(UnOperators.Not, builder.ColumnName(DataColumns.AuthenticationToken))
					);

				IUpdateFromValues updateCommand = builder.UpdateFromValues(Tables.Users.ToString(),
					new IColumnAssignment[] { InitUserIdColumnAssignment_(builder) },
					where);
				return dbManager.Update(updateCommand);
			});
		}

		/// <summary>
		/// Returns the number of Computers rows updated for client.ClientId. When both a new and a
		/// previous host name arrive and they differ, and at least one of them has no dot, it first
		/// renames the previous record. That rename is skipped if either record has an
		/// AuthenticationToken; if the new name already exists, the old record is deleted instead.
		/// Each of these steps runs in its own ExecuteDBMethod call, before the final update of
		/// host columns and user details.
		/// </summary>
		public override int UpdateClient(ClientInformation client)
		{
			// UAG agents return 0 before any table is touched, so neither the rename nor the user
			// updates happen for them.
			if (client.AgentType == AgentTypes.UAG)
				return 0;			// We don't want Caltavex Inspector to update the host table after it sends /transform/add request

			// Stays empty when no usable host name is reported; UpdateUserDetails_ then leaves
			// LastLoggedOnMachine alone.
			string hostName = string.Empty;
			if (client.ContainsKey(ClientInformation.ClientKeys.HostName) && !string.IsNullOrEmpty((string)client[ClientInformation.ClientKeys.HostName]))
			{
				// The normalized name is written back into the client dictionary, so the later
				// Name column assignment stores the normalized form rather than the raw value.
				client[ClientInformation.ClientKeys.HostName] = hostName = LdapUtils.ExtractEDirectoryTypeLessName((string)client[ClientInformation.ClientKeys.HostName]);
				if (client.ContainsKey(ClientInformation.ClientKeys.PrevousHostName))
				{
					// The previous name gets the same normalization and is also trimmed before it
					// is compared and used in the queries.
					string previousHostName = LdapUtils.ExtractEDirectoryTypeLessName((string)client[ClientInformation.ClientKeys.PrevousHostName]).Trim();
					// Logged as soon as a previous name is present, even when the checks below
					// then skip the rename.
					tracer_.Info("Machine rename is required {0} => {1}", previousHostName, hostName);
					// No rename when the previous name is empty or equals the new one ignoring
					// case; for example "PC1" and "pc1" leave the record as it is.
					if (!(string.IsNullOrEmpty(previousHostName) || string.Compare(hostName, previousHostName, true) == 0))
					{
						// Proceeds when either name lacks a dot. "PC1" to "PC1.example.com"
						// qualifies, but two dotted names such as "a.x" and "b.x" do not.
						if (IsLocalHostName(hostName) || IsLocalHostName(previousHostName))
						{
							// Looks for any Computers row whose ClientId is either name and whose
							// AuthenticationToken is not null. ExecuteScalar yields the first
							// column of the first such row, and a null or DBNull result is read as
							// "no authenticated record".
							bool hasBlockedHosts = dbMgrFactory_.ExecuteDBMethod<bool>(delegate(DBManager dbManager, IQueryBuilder builder)
																						{
																							IPredicate hostWherePred = PredicateUtils.CombinePredicates(
																								builder,
																								BinOperators.LogicalOr,
																								WhereClientId_(builder, hostName),
																								WhereClientId_(builder, previousHostName));
																							IPredicate blockedPred = PredicateUtils.CombinePredicates(
																								builder,
																								BinOperators.LogicalAnd,
																								PredicateUtils.CreateIsNotNullPredicate(builder, DataColumns.AuthenticationToken),
																								hostWherePred
																								);
																							ISelect selectQuery = builder.Select(
																								builder.AllColumns,
																								new IFromTable[] { builder.FromClause(Tables.Computers.ToString()) },
																								blockedPred);
																							object id = dbManager.ExecuteScalar(selectQuery);
																							return id != null && id != DBNull.Value;
																						});
							if (hasBlockedHosts)
							{
								tracer_.Warning(@"The requested machine rename {0} => {1} won't take place. At least one of 
                                the machine records is authenticated", previousHostName, hostName);
							}
							else
							{
								// Renames in place: the row keyed by the previous client id takes
								// the new name as both ClientId and Name. Zero rows affected only
								// logs a warning.
								try
								{
									int rowsAffected = dbMgrFactory_.ExecuteDBMethod<int>(delegate(DBManager dbManager, IQueryBuilder builder)
										{
											IUpdateFromValues updateHost = builder.UpdateFromValues(Tables.Computers.ToString(), new List<IColumnAssignment>
																																{
																																	builder.ColumnAssignment(DataColumns.ClientId, builder.Value(hostName)),
																																	builder.ColumnAssignment(DataColumns.Name, builder.Value(hostName))
																																},
																									WhereClientId_(builder, previousHostName));

											return dbManager.Update(updateHost);
										});
									if (rowsAffected > 0)
									{
										tracer_.Info("The requested machine rename {0} => {1} succeeded", previousHostName, hostName);
									}
									else
									{
										tracer_.Warning("The requested machine rename {0} => {1} didn't affect any rows", previousHostName, hostName);
									}
								}
								catch (DBExceptionDuplicateKey)
								{
									// A duplicate key means a record for the new name already
									// exists, so the stale previous record is deleted and the
									// existing one is kept.
									int rowsAffected = dbMgrFactory_.ExecuteDBMethod<int>(delegate(DBManager dbManager, IQueryBuilder builder)
																							{
																								IDeleteWhere deleteRow = builder.DeleteWhere(Tables.Computers.ToString(),
																									WhereClientId_(builder, previousHostName));
																								return dbManager.Delete(deleteRow);
																							});
									if (rowsAffected > 0)
									{
										tracer_.Info("Machine record {0} was successfully deleted", previousHostName);
									}
									else
									{
										tracer_.Warning("Machine record {0} wasn't deleted", previousHostName);
									}
								}
							}
						}
					}
				}
			}
			// The host columns are written in a separate call from the rename, using the row keyed
			// by client.ClientId. Only this update's row count is returned.
			return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
			{
				IUpdateFromValues updateCommand = builder.UpdateFromValues(Tables.Computers.ToString(),
					GetColumnAssignmentsFromClientInfo_(builder, client), WhereClientId_(builder, client.ClientId));

				// User rows are updated only when the client reports a user name; each policy key
				// present causes its own Users update.
				if (client.ContainsKey(ClientInformation.ClientKeys.UserName))
				{
					// The regular user policy goes to LAST_USER_POLICY_NAME on the user row,
					// together with the normalized host name as the last logged-on machine.
					if (client.ContainsKey(ClientInformation.ClientKeys.UserPolicyName))
						UpdateUserDetails_(dbManager, builder, (string)client[ClientInformation.ClientKeys.UserName], (string)client[ClientInformation.ClientKeys.UserPolicyName], hostName, DataColumns.LAST_USER_POLICY_NAME);
					if (client.ContainsKey(ClientInformation.ClientKeys.InspectorUserPolicyName))
					{
						// Fix for bug #21740
						// The in the table the Configuration User Policy Name is saved in DataColumns.LAST_USER_INSPECTOR_POLICY_NAME
						// However, in the Configuration Summary Report we hold the User Policy Name 
						// (because it is identical) under DataColumns.LAST_USER_POLICY_NAME
						// Therefore, when we don't get the information on DataColumns.LAST_USER_INSPECTOR_POLICY_NAME
						// we should take it from DataColumns.LAST_USER_POLICY_NAME
						string policyName = Convert.ToString(client[ClientInformation.ClientKeys.InspectorUserPolicyName]);
						// Convert.ToString gives an empty string for a null value, and an empty
						// policy name makes UpdateUserDetails_ store NULL in
						// LAST_USER_INSPECTOR_POLICY_NAME.
						UpdateUserDetails_(dbManager, builder, (string)client[ClientInformation.ClientKeys.UserName], string.IsNullOrEmpty(policyName) ? string.Empty : policyName, hostName, DataColumns.LAST_USER_INSPECTOR_POLICY_NAME);
					}
				}
				return dbManager.Update(updateCommand);
			});
		}

		/// <summary>
		/// Always returns 0 without writing anything.
		/// </summary>
		public override int InsertClient(ClientInformation client)
		{
			return 0;
		}

        /// <summary>
        /// Targets rows in one container whose endpoint status is 0; doNotArchiveDeleted picks a
        /// hard delete or clearing the Synched flag.
        /// </summary>
        public override int DeleteNotInDomainClients(uint containerId, bool doNotArchiveDeleted)
        {
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
            {
               return DeleteNotInDomainClients_(builder.BinaryPred(BinOperators.LogicalAnd,
                        WhereDnEquals_(builder, containerId),
                        WhereStatusNotServed_(builder)), dbManager, doNotArchiveDeleted);
            });
        }

        /// <summary>
        /// Same as the container overload, but rows are chosen by their own primary keys.
        /// </summary>
        public override int DeleteNotInDomainClients(uint[] hostPKeys, bool doNotArchiveDeleted)
        {
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
           {
               IList valuesList = ConvertToValues_(builder, hostPKeys);
               return DeleteNotInDomainClients_(builder.BinaryPred(BinOperators.LogicalAnd,
                builder.BinaryPred(BinOperators.InValues,
                builder.ColumnName(DataColumns.PK),
                builder.Set(valuesList)),
                WhereStatusNotServed_(builder)), dbManager, doNotArchiveDeleted);
           });       
        }

        /// <summary>
        /// Matches computers by Name, but only those whose DN is under a virtual OU or equals
        /// NOT_IN_DOMAIN_DNPK, and only with endpoint status 0.
        /// </summary>
        public override int DeleteNotInDomainClients(string[] hostNames, bool doNotArchiveDeleted)
        {
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                IList valuesList = ConvertToValues_(builder, hostNames);
                // Directory entries to be archived can be found
                // 1) Under OU's that are used to synch
                // 2) Under Virtual OU (as result of the previous DN update)
                return DeleteNotInDomainClients_(builder.BinaryPred(BinOperators.LogicalAnd,
                         builder.BinaryPred(BinOperators.LogicalAnd,
                         builder.BinaryPred(BinOperators.InValues,
                         builder.ColumnName(DataColumns.NAME),
                         builder.Set(valuesList)),
                         builder.BinaryPred(BinOperators.LogicalOr,
                         WhereUnderVirtualOU_(builder),
                         builder.BinaryPred(BinOperators.EqualTo,builder.ColumnName(DataColumns.DN),
                         builder.Value(NOT_IN_DOMAIN_DNPK)))),
                         WhereStatusNotServed_(builder)), dbManager,doNotArchiveDeleted);
            });      
        }

        /// <summary>
        /// When recursive is true, DN must be one of the container PKs returned by the
        /// WhereVirtualOU_ subquery; otherwise DN must equal the literal 2. Either choice is ANDed
        /// with endpoint status 0.
        /// </summary>
        public override int DeleteNotInDomainClients(bool recursive, bool doNotArchiveDeleted)
        {
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
           {
               IPredicate dnWhere = recursive ?
                   builder.BinaryPred(BinOperators.InValues, builder.ColumnName(DataColumns.DN),
                                        builder.Select(new IColumnName[] { builder.ColumnName(DataColumns.PK) }, new IFromClause[] { builder.FromClause(Caltavex.Common.Domain.Tables.Containers.ToString()) },
                                                                                            WhereVirtualOU_(builder, true), null, null)
                                                                                )
                                                                                :
                                                                                WhereDnEquals_(builder, 2u);

               return DeleteNotInDomainClients_(builder.BinaryPred(BinOperators.LogicalAnd,
                       dnWhere,
                       WhereStatusNotServed_(builder)), dbManager, doNotArchiveDeleted);
               
           });   
           
        }

        /// <summary>
        /// Qualified with the Computers table name so the predicate can be used in the selects that
        /// join Containers. Rows archived by MarkAsArchived_ have Synched false, so this predicate
        /// hides them.
        /// </summary>
        protected override IPredicate WhereSynched_(IQueryBuilder builder)
        {
            return builder.BinaryPred(BinOperators.EqualTo, builder.ColumnName(string.Format("{0}.{1}", Tables.Computers.ToString(), DataColumns.SYNCHED)), builder.Value(true));
        }

        /// <summary>
        /// Maps the search option to a status predicate on the Computers columns; any other option
        /// returns null.
        /// </summary>
        protected override IPredicate GetServedUnservedWhereClause_(IQueryBuilder builder, BaseHostInfoSearchOptions options)
        {
            switch (options.SearchOption)
            {
                case SearchOptions.AuthenticationStatus:
                    return GetAuthenticationPred_(builder, options);
                case SearchOptions.EncryptionStatus:
                    return GetEncryptionStatusPred_(builder, options);
                case SearchOptions.EndpointStatus:
                    return GetEndpointStatusPred_(builder, options);
                default:
                    return null;
            }
        }

	    /// <summary>
	    /// Compares the EndpointStatus column with the option's enum cast to int.
	    /// </summary>
	    private static IPredicate GetEndpointStatusPred_(IQueryBuilder builder, BaseHostInfoSearchOptions options)
        {
            return builder.BinaryPred(BinOperators.EqualTo,
                            builder.ColumnName(DataColumns.EndpointStatus),
                            builder.Value((int)options.EndpointStatus));
        }

        /// <summary>
        /// Same pattern for EncryptionStatus: a plain equality on the enum's integer value.
        /// </summary>
        private static IPredicate GetEncryptionStatusPred_(IQueryBuilder builder, BaseHostInfoSearchOptions options)
        {
            return builder.BinaryPred(BinOperators.EqualTo,
                            builder.ColumnName(DataColumns.EncryptionStatus),
                            builder.Value((int)options.EncryptionStatus));
        }

		/// <summary>
		/// doNotArchiveDeleted true removes rows; false only marks them unsynched. Both return the
		/// number of rows matched by the caller's predicate.
		/// </summary>
		private int DeleteNotInDomainClients_(IPredicate where, DBManager dbMgr, bool doNotArchiveDeleted)
		{
            if (doNotArchiveDeleted)
                return DeleteFromTable_(where, dbMgr);
            else
                return MarkAsArchived_(where, dbMgr);
		}

        /// <summary>
        /// Deletes the matching rows and then every row in the table whose Synched value is 0,
        /// whatever the predicate. Earlier archived rows are therefore removed too. Only the first
        /// delete's count is returned.
        /// </summary>
        private int DeleteFromTable_(IPredicate where, DBManager dbMgr)
        {
            IQueryBuilder builder = dbMgr.QueryBuilder;
            // Delete the hosts that match the predicate they sent to this method
            int computersDeleted = dbMgr.Delete(builder.DeleteWhere(dataTable_.ToString(), where));

            // delete the hosts with synched value equal to 0. These hosts should not be archived.
            dbMgr.Delete(builder.DeleteWhere(dataTable_.ToString(), PredicateUtils.CreateEqualsPredicate(builder, DataColumns.SYNCHED, 0)));

            return computersDeleted;
        }

        /// <summary>
        /// Archives by setting Synched to false on the matching rows, which drops them from every
        /// select that uses WhereSynched_; the rows stay in the table.
        /// </summary>
        private int MarkAsArchived_(IPredicate where, DBManager dbMgr)
        {
            IQueryBuilder builder = dbMgr.QueryBuilder;
            // Mark as Synched = 0 for the hosts that match the predicate they sent to this method
            IUpdateFromValues markAsArchivedCmd = builder.UpdateFromValues(dataTable_.ToString(), 
                new IColumnAssignment[] { builder.ColumnAssignment(DataColumns.SYNCHED, builder.Value(false)) }, where);
            
            return dbMgr.Update(markAsArchivedCmd);
        }

        /// <summary>
        /// Builds the authentication filter. Pending, Approved and LockedDown get a predicate that
        /// is always false, so they match no computer. Blocked matches AuthenticationStatus equal
        /// to Blocked, and every other status matches AuthenticationStatus not equal to Blocked.
        /// Authenticated then also requires WhereServed_(true), and a status whose integer value is
        /// 0 also requires WhereServed_(false).
        /// </summary>
        private IPredicate GetAuthenticationPred_(IQueryBuilder builder, BaseHostInfoSearchOptions options)
        {
            if (options.AuthenticationStatus == AuthenticationStatus.Pending ||
                options.AuthenticationStatus == AuthenticationStatus.Approved ||
                options.AuthenticationStatus == AuthenticationStatus.LockedDown)
                return builder.BinaryPred(BinOperators.EqualTo, builder.Value(1), builder.Value(0));

            IPredicate isBlockedPred = builder.BinaryPred(BinOperators.EqualTo,
                                                          builder.ColumnName(DataColumns.AuthenticationStatus),
                                                          builder.Value((Int32)AuthenticationStatus.Blocked));
            IPredicate isNotBlockedPred = builder.BinaryPred(BinOperators.NotEqualTo,
                                                          builder.ColumnName(DataColumns.AuthenticationStatus),
                                                          builder.Value((Int32)AuthenticationStatus.Blocked));

            IPredicate where = options.AuthenticationStatus == AuthenticationStatus.Blocked ? isBlockedPred : isNotBlockedPred;

            if (options.AuthenticationStatus != AuthenticationStatus.Authenticated || (int)options.AuthenticationStatus != 0)
            {
                if (options.AuthenticationStatus == AuthenticationStatus.Authenticated)
                    // We want to return only that hosts that were blocked and then authenticated (and not never authenticated)
                    where = builder.BinaryPred(BinOperators.LogicalAnd, where, WhereServed_(builder, true));
                else if ((int)options.AuthenticationStatus == 0)
                    // We want to return only hosts that were blocked and then authenticated or unlocked
                    where = builder.BinaryPred(BinOperators.LogicalAnd, where, WhereServed_(builder, false));
            }

            return where;
        }

		/// <summary>
		/// Common assignments come first, then the Computers-specific ones. The ArrayList is copied
		/// into the array type that UpdateFromValues takes here.
		/// </summary>
		private IColumnAssignment[] GetColumnAssignmentsFromClientInfo_(IQueryBuilder builder, ClientInformation client)
		{
			ArrayList columnAssignments = GetCommonColumnAssignments_(builder, client);
			columnAssignments.AddRange(GetComputersTableColumnAssignments_(builder, client));

			IColumnAssignment[] casArray = new IColumnAssignment[columnAssignments.Count];
			columnAssignments.CopyTo(casArray);
            return casArray;
		}

		/// <summary>
		/// Each CheckAndAddColumn_ call maps one client key to one column. The encryptor policy
		/// type column is named by the literal "EncryptorMachinePolicyType", not by a DataColumns
		/// constant, so a column rename must update this string.
		/// </summary>
		private ICollection GetComputersTableColumnAssignments_(IQueryBuilder builder, ClientInformation client)
		{
			ArrayList columnAssignments = new ArrayList();

			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.UserPolicyName, columnAssignments, DataColumns.UPDATED_USER_POLICY_NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.UserPolicyLastUpdate, columnAssignments, DataColumns.UPDATED_USER_POLICY_LAST_UPDATE);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.MachinePolicyName, columnAssignments, DataColumns.UPDATED_MACHINE_POLICY_NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.MachinePolicyLastUpdate, columnAssignments, DataColumns.UPDATED_MACHINE_POLICY_LAST_UPDATE);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EffectivePolicyName, columnAssignments, DataColumns.EFECTIVE_POLICY_NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EffectivePolicyLastUpdate, columnAssignments, DataColumns.EFECTIVE_POLICY_LAST_UPDATE);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EncryptionProgress, columnAssignments, DataColumns.ENCRYPTION_PROGRESS);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EncryptionStatus, columnAssignments, DataColumns.ENCRYPTION_STATUS);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EncryptionCompletedOn, columnAssignments, DataColumns.ENCRYPTION_COMPLETED_ON);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EncryptionStartedOn, columnAssignments, DataColumns.ENCRYPTION_STARTED_ON);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EncryptorPolicyName, columnAssignments, DataColumns.ENCRYPTOR_MACHINE_POLICY_NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EncryptorPolicyType, columnAssignments, "EncryptorMachinePolicyType");
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EncryptionMachineKey, columnAssignments, DataColumns.ENCRYPTOR_MACHINE_KEY);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EncryptionSecret1, columnAssignments, DataColumns.ENCRYPTION_SECRET1);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EncryptionSecret2, columnAssignments, DataColumns.ENCRYPTION_SECRET2);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.AuthenticationStatus, columnAssignments, DataColumns.AUTHENTICATION_STATUS);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.InspectorSubmmision, columnAssignments, DataColumns.INSPECTOR_LAST_LOG_SUBMISSIN_TIME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.InspectorMachinePolicyName, columnAssignments, DataColumns.INSPECTOR_MACHINE_POLICY_NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.InspectorEffectivePolicyName, columnAssignments, DataColumns.INSPECTOR_EFFECTIVE_POLICY_NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.InspectorEffectivePolicyType, columnAssignments, DataColumns.INSPECTOR_EFFECTIVE_POLICY_TYPE);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.DiscoveryStatus, columnAssignments, DataColumns.DISCOVERY_STATUS);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.DiscoveryScanRevision, columnAssignments, DataColumns.DISCOVERY_SCAN_REVISION);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.DiscoveryDateOfLastScan, columnAssignments, DataColumns.DISCOVERY_DATE_OF_LAST_SCAN);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.DiscoveryPolicyName, columnAssignments, DataColumns.DISCOVERY_POLICY_NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.SettingsMachinePolicyName, columnAssignments, DataColumns.SETTINGS_MACHINE_POLICY_NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.SettingsEffectivePolicyName, columnAssignments, DataColumns.SETTINGS_EFFECTIVE_POLICY_NAME);
			return columnAssignments;
		}

		/// <summary>
		/// Shared host fields. The HostName key feeds the Name column, which UpdateClient has
		/// already replaced with its normalized form.
		/// </summary>
		private ArrayList GetCommonColumnAssignments_(IQueryBuilder builder, ClientInformation client)
		{
			ArrayList columnAssignments = new ArrayList();

			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.LastActivityTime, columnAssignments, DataColumns.LAST_ACTIVITY_TIME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.IPAddresses, columnAssignments, DataColumns.IP_ADDRESSES);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.Submmision, columnAssignments, DataColumns.LAST_LOG_SUBMISSION_TIME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.ClientComponents, columnAssignments, DataColumns.CLIENT_COMPONENTS);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.SoftwareVersion, columnAssignments, DataColumns.SOFTWARE_VERSION);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.BuildNumber, columnAssignments, DataColumns.SOFTWARE_BUILD_NUMBER);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.UserName, columnAssignments, DataColumns.USER_NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.ContentInspectionStatus,columnAssignments, DataColumns.CONTENT_INSPECTION_STATUS);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.HostName, columnAssignments, DataColumns.NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.OSName, columnAssignments, DataColumns.OS_NAME);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.OSServicePack, columnAssignments, DataColumns.OS_SERVICE_PACK);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.AgentType, columnAssignments, DataColumns.HOST_TYPE);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.LastTamperingDate, columnAssignments, DataColumns.LAST_TAMPERING_DATE);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.SuspensionStarted, columnAssignments, DataColumns.SUSPENSION_START);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.SuspensionResumed, columnAssignments, DataColumns.SUSPENSION_RESUMED);
			CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.SuspensionDuration, columnAssignments, DataColumns.SUSPENSION_DURATION);
            CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.UnlicensedFeatures, columnAssignments, DataColumns.UNLICENSED_FEATURES);
            CheckAndAddColumn_(builder, client, ClientInformation.ClientKeys.EndpointStatus, columnAssignments, DataColumns.ENDPOINT_STATUS);
			return columnAssignments;
		}

		/// <summary>
		/// Endpoint status 0 is the condition that every DeleteNotInDomainClients overload ANDs
		/// into its predicate.
		/// </summary>
		protected override IPredicate WhereStatusNotServed_(IQueryBuilder builder)
		{
			return builder.BinaryPred(BinOperators.EqualTo,
				builder.ColumnName(DataColumns.ENDPOINT_STATUS),
				builder.Value(0));
		}

		#endregion

        #region base implementation for IDomainTableDataSource
        /// <summary>
        /// Filters by container keys from the search options and returns rows post-processed by
        /// SelectComputersExtendedHostInfo_.
        /// </summary>
        protected override DataTable GetAllExtendedHostsInfoByMachine_(DnPkHostInfoSearchOptions dnpkSearchOptions, int limit)
        {
            return dbMgrFactory_.ExecuteDBMethod<DataTable>(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                IPredicate where = CreateWhereByPksForHostInfo_(builder, dnpkSearchOptions);
                return SelectComputersExtendedHostInfo_(dbManager, builder, where, limit);
            });
        }

        /// <summary>
        /// Filters by user through the base helper, for the Computers table.
        /// </summary>
        protected override DataTable GetAllExtendedHostsInfoByUser_(TextHostInfoSearchOptions textSearchOptions, int limit)
        {
            return dbMgrFactory_.ExecuteDBMethod<DataTable>(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                IPredicate where = CreateWhereByUserForHostInfo_(builder, Tables.Computers, textSearchOptions);
                return SelectComputersExtendedHostInfo_(dbManager, builder, where, limit);
            });
        }

        /// <summary>
        /// Unlike the machine and user searches, this one first adds the status filter chosen by
        /// the search option; it is null for options other than authentication, encryption or
        /// endpoint status.
        /// </summary>
        protected override DataTable GetAllExtendedHostsInfoByName_(TextHostInfoSearchOptions textSearchOptions, int limit)
        {
            return dbMgrFactory_.ExecuteDBMethod<DataTable>(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                IPredicate statusWhere = GetServedUnservedWhereClause_(builder, textSearchOptions);

                IPredicate where = CreateWhereByName_(builder, statusWhere, Tables.Computers,
                    textSearchOptions.SearchNames, textSearchOptions.IsExactMatch);

                return SelectComputersExtendedHostInfo_(dbManager, builder, where, limit);
            });
        }

		#endregion

		#region Private Methods

		/// <summary>
		/// Joins Containers and Computers by listing both tables in FROM and requiring
		/// Containers.PK = Computers.DN, ANDed with the caller's predicate and Synched = true. Type
		/// is the constant "Computer", while Description and SID are empty constants, so the rows
		/// share one layout with other directory object kinds. The limit is passed to the select.
		/// </summary>
		private ISelect AddComputersSelect_(IQueryBuilder builder, IPredicate predicate, int limit)
		{
			return (builder.Select(
			   new IExpression[]{	builder.ColumnExpression(builder.Value("Computer"),"Type"),
											builder.ColumnName(string.Format("{0}.{1}",Tables.Computers.ToString(),DataColumns.PK)),
											builder.ColumnName(string.Format("{0}.{1}",Tables.Computers.ToString(),DataColumns.NAME)),
											builder.ColumnName(string.Format("{0}.{1}",Tables.Containers.ToString(),DataColumns.DN)),
											builder.ColumnExpression(builder.Value(string.Empty),"Description"),
											builder.ColumnExpression(builder.Value(string.Empty),"SID"),
											builder.ColumnName(DataColumns.LEVEL_TYPE),
											builder.ColumnName(DataColumns.IS_VIRTUAL)},
									new IFromClause[] { 	builder.FromClause(Tables.Containers.ToString()),
											builder.FromClause(Tables.Computers.ToString())
										},
                                    PredicateUtils.CombinePredicates(builder, BinOperators.LogicalAnd, 
                                    predicate,
									builder.BinaryPred(BinOperators.EqualTo,builder.ColumnName(string.Format("{0}.{1}",Tables.Containers.ToString(),DataColumns.PK)),
									builder.ColumnName(string.Format("{0}.{1}",Tables.Computers.ToString(), DataColumns.DN))),
                                    WhereSynched_(builder)),
									null, null, limit));
		}

		/// <summary>
		/// Reads LastLogSequenceId for the client id and throws when no row exists. A NULL value
		/// reads as 0, and with several matching rows the first one is used.
		/// </summary>
		private uint GetLastSequenceNumber_(DBManager dbManager, IQueryBuilder builder, string clientId)
		{
			ISelect command = builder.Select(
				new IColumnName[] {builder.ColumnName(DataColumns.LastLogSequenceId)},
				new IFromClause[] { builder.FromClause(Tables.Computers.ToString()) },
				WhereClientId_(builder, clientId));

			using (DataTable dataTable = dbManager.Select(command))
			{
				if (dataTable.Rows.Count == 0)
					// the client id does not exist
					throw new SOperationAbortedException(Errors.ED_HOST_INFO_NOT_FOUND,
						"Client id {0} does not exist", clientId);

				return dataTable.Rows[0].IsNull(DataColumns.LastLogSequenceId) ? 0 : Convert.ToUInt32(dataTable.Rows[0][DataColumns.LastLogSequenceId]);
			}
		}

		/// <summary>
		/// Unconditional write of the sequence number; zero changed rows means the client id is
		/// unknown and raises the same error as the read.
		/// </summary>
		private void SetLastSequenceNumber_(DBManager dbManager, IQueryBuilder builder, string clientId, uint sequenceNumber)
		{
			IUpdateFromValues updateCommand = builder.UpdateFromValues(Tables.Computers.ToString(),
				new IColumnAssignment[]
				{
					builder.ColumnAssignment(DataColumns.LastLogSequenceId, builder.Value(sequenceNumber))
				},
				WhereClientId_(builder, clientId));

			if (0 == dbManager.Update(updateCommand))
				// the client id does not exist
				throw new SOperationAbortedException(Errors.ED_HOST_INFO_NOT_FOUND,
					"Client id {0} does not exist", clientId);
		}

        /// <summary>
        /// Runs the extended host-info select and then adds four columns (status, changed-by,
        /// changed-date, mobile policy name) that stay empty here. Each row's suspension status and
        /// domain are filled in, and SuspensionResumed is dropped afterwards because it is only
        /// needed for the suspension calculation.
        /// </summary>
        private DataTable SelectComputersExtendedHostInfo_(DBManager dbManager, IQueryBuilder builder,
            IPredicate where, int limit)
        {
            // Execute query
            ISelect selectQuery = CreateSelectComputersExtendedHostInfo_(builder, where, limit);
            using (DataTable hosts = dbManager.Select(selectQuery))
            {
                hosts.Columns.Add(DataColumns.STATUS, typeof(int));
                hosts.Columns.Add(DataColumns.STATUS_CHANGED_BY, typeof(string));
                hosts.Columns.Add(DataColumns.STATUS_CHANGED_DATE, typeof(DateTime));
		        hosts.Columns.Add(DataColumns.MOBILE_POLICY_NAME, typeof(string));
		        
                foreach (DataRow row in hosts.Rows)
                {
                    // Must run before SuspensionResumed is removed, since SetSuspensionStatus_
                    // reads that column.
                    SetSuspensionStatus_(row);
                    SetDomain_(row);
                }
                // remove the SuspensionResumed column
                hosts.Columns.Remove(DataColumns.SUSPENSION_RESUMED);
                return hosts;
            }
        }

		/// <summary>
		/// Inner-joins Computers to Containers on Computers.DN = Containers.PK. Several columns are
		/// constant placeholders: HardwareType 0, empty ShortName, OSInfo and Domain, and
		/// SuspensionStatus 1; the last two are overwritten per row later. ENCRYPTION_STATUS is
		/// returned under the ENCRYPTION alias.
		/// </summary>
		private ISelect CreateSelectComputersExtendedHostInfo_(IQueryBuilder builder, IPredicate whereStatus,
			int limit)
		{
            // The synched filter is always ANDed with the caller's status predicate.
            IPredicate where = PredicateUtils.CombinePredicates(builder, whereStatus, WhereSynched_(builder), BinOperators.LogicalAnd);
			IFromJoin computerContainerJoin = builder.FromClause(JoinTypes.Inner,
				builder.TableName(Tables.Computers.ToString()),
				builder.TableName(Tables.Containers.ToString()),
				builder.ColumnName(string.Format("{0}.{1}", Tables.Computers.ToString(), DataColumns.DN)),
				builder.ColumnName(string.Format("{0}.{1}", Tables.Containers.ToString(), DataColumns.PK)));
			IFromJoin fromClause = computerContainerJoin;
			ArrayList columnsToSelect = new ArrayList(new IExpression[]
				{
					builder.ColumnExpression(builder.Value(0), "HardwareType"),
					builder.ColumnName(string.Format("{0}.{1}", Tables.Computers.ToString(), DataColumns.PK), "HostPKey"),
					builder.ColumnExpression(builder.Value(string.Empty), "ShortName"),
					builder.ColumnName(string.Format("{0}.{1}", Tables.Computers.ToString(), DataColumns.NAME), "HostName"),
					builder.ColumnName(DataColumns.ENDPOINT_STATUS),
					builder.ColumnName(DataColumns.AUTHENTICATION_STATUS),
					builder.ColumnName(DataColumns.SOFTWARE_VERSION),
					builder.ColumnExpression(builder.Value(string.Empty), "OSInfo"),
					builder.ColumnName(DataColumns.USER_NAME),
					builder.ColumnName(DataColumns.IP_ADDRESSES),
					builder.ColumnExpression(builder.Value(string.Empty), "Domain"),
					builder.ColumnName(string.Format("{0}.{1}", Tables.Containers.ToString(), DataColumns.DN), "LdapPath"),
					builder.ColumnName(DataColumns.ENCRYPTION_STATUS, DataColumns.ENCRYPTION),
					builder.ColumnName(DataColumns.ENCRYPTION_STARTED_ON),
					builder.ColumnName(DataColumns.ENCRYPTION_COMPLETED_ON),
					builder.ColumnName(DataColumns.EFECTIVE_POLICY_NAME),
					builder.ColumnName(DataColumns.EFECTIVE_POLICY_TYPE),
					builder.ColumnName(DataColumns.EFECTIVE_POLICY_LAST_UPDATE),
					builder.ColumnName(DataColumns.UPDATED_MACHINE_POLICY_NAME),
					builder.ColumnName(DataColumns.UPDATED_MACHINE_POLICY_LAST_UPDATE),
					builder.ColumnName(DataColumns.LAST_ACTIVITY_TIME),
					builder.ColumnName(DataColumns.LAST_LOG_SUBMISSION_TIME),
					builder.ColumnName(DataColumns.LAST_TAMPERING_DATE),
					builder.ColumnName(DataColumns.CONTENT_INSPECTION_STATUS),
					builder.ColumnExpression(builder.Value(1), DataColumns.SUSPENSION_STATUS),
					builder.ColumnName(DataColumns.SUSPENSION_RESUMED),
					builder.ColumnName(DataColumns.SUSPENSION_START),
					builder.ColumnName(DataColumns.SUSPENSION_DURATION),
					builder.ColumnName(DataColumns.ENCRYPTION_PROGRESS),
					builder.ColumnName(DataColumns.ENCRYPTOR_MACHINE_POLICY_NAME),
					builder.ColumnName(DataColumns.INSPECTOR_EFFECTIVE_POLICY_NAME),
					builder.ColumnName(DataColumns.INSPECTOR_EFFECTIVE_POLICY_TYPE),
					builder.ColumnName(DataColumns.INSPECTOR_LAST_LOG_SUBMISSIN_TIME),
					builder.ColumnName(DataColumns.INSPECTOR_MACHINE_POLICY_NAME),
					builder.ColumnName(DataColumns.SOFTWARE_BUILD_NUMBER),
					builder.ColumnName(DataColumns.OS_NAME),
					builder.ColumnName(DataColumns.OS_SERVICE_PACK),
					builder.ColumnName(DataColumns.DISCOVERY_POLICY_NAME),
					builder.ColumnName(DataColumns.DISCOVERY_STATUS),
					builder.ColumnName(DataColumns.DISCOVERY_SCAN_REVISION),
					builder.ColumnName(DataColumns.DISCOVERY_DATE_OF_LAST_SCAN),
					builder.ColumnName(DataColumns.SETTINGS_EFFECTIVE_POLICY_NAME),
					builder.ColumnName(DataColumns.SETTINGS_MACHINE_POLICY_NAME),
					builder.ColumnName(DataColumns.UNLICENSED_FEATURES)
				});

			// With an extender, the existing join becomes the left side of a second inner join on
			// the extender's table and columns, its predicate is ANDed in, and its columns are
			// appended after the fixed list.
			if (extender_ != null)
			{
				fromClause = builder.FromClause(JoinTypes.Inner,
										computerContainerJoin,
										extender_.GetTableName(builder),
										extender_.GetLeftColumn(builder),
										extender_.GetRightColumn(builder));

				where = PredicateUtils.CombinePredicates(builder, where, extender_.GetPredicate(builder), BinOperators.LogicalAnd);
				columnsToSelect.AddRange(extender_.GetColumnsToSelect(builder));
			}

			// The select gets the column list, the join or nested join, the predicate and the row
			// limit.
			ISelect selectQuery = builder.Select(columnsToSelect, new IFromJoin[] { fromClause }, where, null, null, limit);

			 return selectQuery;
			
		}

		/// <summary>
		/// Set the suspension status - 1 - Active, 0 - Suspended
		/// SuspensionResumedDate will be set when ever hte computer resumes
		/// </summary>
		/// <param name="row"></param>		
		private static void SetSuspensionStatus_(DataRow row)
		{
		    // Reads endpoint status by the literal column name "EndpointStatus"; any value other
		    // than Served clears the suspension status to DBNull.
		    var endpointStatus = Convert.ToInt32(row["EndpointStatus"]);
            if (endpointStatus != (int)EndpointStatuses.Served)
            {
                row[DataColumns.SUSPENSION_STATUS] = DBNull.Value;
                return;
            }

            // No suspension start, or a recorded resume, counts as active (1).
            if (row.IsNull(DataColumns.SUSPENSION_START) | !row.IsNull(DataColumns.SUSPENSION_RESUMED))
			{
				row[DataColumns.SUSPENSION_STATUS] = 1;
				return;
			}
			DateTime start = Convert.ToDateTime(row[DataColumns.SUSPENSION_START]);
			Int32 duration = Convert.ToInt32(row[DataColumns.SUSPENSION_DURATION], CultureInfo.InvariantCulture);

			// Suspended (0) while start plus duration minutes is still later than DateTime.UtcNow.
			// Example: start 10:00, duration 30, now 10:20 gives 0; at 10:45 it gives 1.
			row[DataColumns.SUSPENSION_STATUS] = start.AddMinutes(duration) > DateTime.UtcNow ? 0 : 1;
		}

        private static void SetDomain_(DataRow row)
        {
            // The as-cast gives null when LdapPath is DBNull; whatever ExtractDomainName returns
            // is stored in Domain.
            string ldapPath = row["LdapPath"] as string;

            row["Domain"] = LdapUtils.ExtractDomainName(ldapPath);
        }

        /// <summary>
        /// Builds the database-side expression ClientId = prefix concatenated with Name, so the
        /// value comes from each row's Name.
        /// </summary>
        private static IColumnAssignment InitClientIdColumnAssignment_(IQueryBuilder builder)
        {
            IList<IExpression> operands = new List<IExpression>(2);
            // the CLIENT_ID_ is the initial prefix given to the client id of unserved hosts
            operands.Add(builder.Value(UNSERVED_CLIENT_ID_PREFIX));
            operands.Add(builder.ColumnName(DataColumns.NAME));
            return builder.ColumnAssignment(DataColumns.CLIENT_ID, builder.FuncConcat(operands));
        }
        /// <summary>
        /// Updates the Users row whose Name equals userName. A policy value of "None" leaves the
        /// policy column untouched, an empty value sets it to NULL, and anything else is stored. A
        /// non-empty computerName is stored as LAST_LOGGED_ON_MACHINE. When neither applies, or the
        /// user name is null or empty, no query runs; a match of zero rows only logs a warning.
        /// </summary>
        private void UpdateUserDetails_(DBManager dbManager, IQueryBuilder builder, string userName, string newPolicyName, string computerName, string columnName)
        {
            if (string.IsNullOrEmpty(userName))
                return;

            ArrayList colAssignments = new ArrayList();

			// This is an exact, case-sensitive comparison with "None".
			if (newPolicyName != NONE)
			{
				colAssignments.Add(newPolicyName == string.Empty
					? builder.ColumnAssignment(columnName, builder.Value(null))
					: builder.ColumnAssignment(columnName, builder.Value(newPolicyName)));
			}

			// Fix for bug #18421
			// check if the computer name is different from the previous one, they may change it in adsi
			// and might confuse us, in that case we don't don't update the computer name
			if (computerName != string.Empty)
			{
				colAssignments.Add(builder.ColumnAssignment(DataColumns.LAST_LOGGED_ON_MACHINE, builder.Value(computerName)));
			}

			// For example, policy "None" together with an empty computer name leaves nothing to
			// assign, so no update is sent.
			if (colAssignments.Count == 0)
				return;

			IUpdateFromValues updateCommand = builder.UpdateFromValues(Tables.Users.ToString(),
                colAssignments, builder.BinaryPred(BinOperators.EqualTo,builder.ColumnName(DataColumns.NAME),builder.Value(userName)));


            if ( dbManager.Update(updateCommand) == 0 )
                tracer_.Warning("The user '"+userName+"' could not be found for a latest policy update");
        }

		/// <summary>
		/// Users counterpart of the client id reset: UserId becomes "USER_ID_" concatenated with
		/// the user's Name.
		/// </summary>
		private static IColumnAssignment InitUserIdColumnAssignment_(IQueryBuilder builder)
		{
			IList<IExpression> operands = new List<IExpression>(2);
			// the USER_ID_ is the initial prefix given to the user id of unserved users
			operands.Add(builder.Value("USER_ID_"));
			operands.Add(builder.ColumnName(DataColumns.NAME));
			return builder.ColumnAssignment("UserId", builder.FuncConcat(operands));
		}

        /// <summary>
        /// A name without any dot counts as local, for example "PC1"; "PC1.example.com" does not.
        /// </summary>
        private bool IsLocalHostName(string host)
        {
            return ! host.Contains(".");
        }
		#endregion Private Methods

    }
}
