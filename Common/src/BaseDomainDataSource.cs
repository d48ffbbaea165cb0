/*
 * Shared database logic for one client table (chosen by dataTable_), used by the
 * directory-specific subclasses, which supply the search and status predicates through the
 * abstract members. Each public query or update runs as a delegate passed to
 * dbMgrFactory_.ExecuteDBMethod. That call supplies a DBManager and an IQueryBuilder, and the
 * delegate composes its statement from the protected predicate helpers below. The unserve paths
 * first release license seats through licenseTracker_ for each matching ClientId, with
 * unservedClientPrefix_ stripped, and then set EndpointStatus to 0. Selection has to come first
 * because several of the filters exclude rows that are already unserved. The fields are set once
 * in the constructor, and Dispose disposes the factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Caltavex.Common;
using Caltavex.Common.Domain;
using Caltavex.Utils.DB;
using Caltavex.Utils.Licensing;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	/// <summary>
	/// Generic base class that takes care of all non-directory specific database operations.
	/// Subclasses should just implement the directory bridging functionality.
	/// </summary>
	public abstract class BaseDomainDataSource : IDomainDataSource, IDisposable
	{
        #region Constants
        protected const uint NOT_IN_DOMAIN_DNPK = 2;
        #endregion

        #region Members
        /// <summary>
        /// Cloned from the constructor's tracer using the runtime type, so trace output names the
        /// concrete subclass.
        /// </summary>
        protected Tracer tracer_;
		/// <summary>
		/// Runs every database delegate in this class. Dispose disposes it, so this instance owns
		/// it.
		/// </summary>
		protected IDBManagerFactory dbMgrFactory_;
		protected ILicenseUsageTracker licenseTracker_;
        /// <summary>
        /// The table every unqualified query targets, named through ToString. It also decides the
        /// hardware type sent to the license tracker and the host search type that
        /// GetAllExtendedHostsInfo accepts.
        /// </summary>
        protected Tables        dataTable_;
        /// <summary>
        /// A ClientId may be stored with this prefix in front. WhereClientId_ matches both forms,
        /// and the license code strips the prefix before passing the id to the tracker.
        /// </summary>
        protected string		unservedClientPrefix_;
        #endregion

        #region Virtual functions
        public abstract DirectoryObject.ObjectType DirectoryObjectType { get; }
        public abstract DataTable GetAllDirectoryObjectsByPaths(uint[] dnPks, DirectoryObject.ObjectType filter, int limit);
        public abstract DataTable GetAllDirectoryObjectsByNames(IList names, bool exactMatch, DirectoryObject.ObjectType filter, uint[] dnPks, int limit);
        public abstract uint GetAndSetLastSequenceNumber(string clientId, uint sequenceNumber, uint expectedSequenceNumber); 
        public abstract void ResetClientIDs(uint[] dnPks);
        public abstract void ResetClientIDs(IList clientIDs);
        public abstract void ResetClientNames(IList objectNameList);
        public abstract void ResetUserIDs(IList userIDs);
        public abstract int UpdateClient(ClientInformation client);
        public abstract int InsertClient(ClientInformation client);
        public abstract int DeleteNotInDomainClients(uint containerId, bool doNotArchiveDeleted);
        public abstract int DeleteNotInDomainClients(uint[] hostPKeys, bool doNotArchiveDeleted);
        public abstract int DeleteNotInDomainClients(string[] hostNames, bool doNotArchiveDeleted);
        public abstract int DeleteNotInDomainClients(bool recursive, bool doNotArchiveDeleted);

        /// <summary>
        /// Hooks that GetAllExtendedHostsInfo dispatches to once it has checked the host type and
        /// search kind.
        /// </summary>
        protected abstract DataTable GetAllExtendedHostsInfoByMachine_(DnPkHostInfoSearchOptions options, int limit);
        protected abstract DataTable GetAllExtendedHostsInfoByUser_(TextHostInfoSearchOptions options, int limit);
        protected abstract DataTable GetAllExtendedHostsInfoByName_(TextHostInfoSearchOptions options, int limit);
        
        /// <summary>
        /// May return null. The CreateWhere…ForHostInfo_ helpers then apply no served/unserved
        /// filter.
        /// </summary>
        protected abstract IPredicate GetServedUnservedWhereClause_(IQueryBuilder builder, BaseHostInfoSearchOptions options);
        /// <summary>
        /// ANDed into most reads here, directly or through WhereServed_. ClientExists and the
        /// unserve updates do not use it.
        /// </summary>
        protected abstract IPredicate WhereSynched_(IQueryBuilder builder);
        protected abstract IPredicate WhereStatusNotServed_(IQueryBuilder builder);
        #endregion

        /// <summary>
        /// Returns true if a client is already in the table, by checking its ID
        /// against the inventory (i.e. primary table).
        /// </summary>
        /// <param name="clientID">The client id to look for.</param>
        /// <returns>true if the client exists, false otherwise.</returns>
        public bool ClientExists(string clientID)
        {
            // Selects only PK, and WhereClientId_ matches both the plain and the prefixed id, so a
            // client stored in its unserved form still counts as existing.
            return dbMgrFactory_.ExecuteDBMethod<bool>(
                delegate(DBManager dbManager, IQueryBuilder builder)
                {
                    DataTable dt = dbManager.Select(
						builder.Select(
							new IColumnName[] { builder.ColumnName("PK") },
							new IFromClause[] { builder.FromClause(dataTable_.ToString())},
							this.WhereClientId_(builder, clientID),
							null,
							null));
                    if (0 == dt.Rows.Count) return false;
					return true;
                });
        }

		/// <summary>
		/// Returns the client id as registered by the domain service (if it's a managed host).
		/// </summary>
		/// <param name="hostName">The host name (client name).</param>
		/// <returns>The client id.</returns>
		public string GetClientId(string hostName)
        {
			// Matches by Name among synched rows and returns the raw ClientId of the first row.
			// There is no ORDER BY, so which row comes first is unspecified when several rows
			// share a name, and any prefix in the stored value is kept.
			return dbMgrFactory_.ExecuteDBMethod<string>(
				delegate(DBManager dbManager, IQueryBuilder builder)
				{
					ISelect select = builder.Select(
						new IColumnName[] { builder.ColumnName("ClientId") },
						new IFromClause[] { builder.FromClause(dataTable_.ToString()) },
						PredicateUtils.CombinePredicates(
							builder,
							builder.BinaryPred(BinOperators.Equals, builder.ColumnName("Name"), builder.Value(hostName)),
							WhereSynched_(builder),
							BinOperators.And),
						null,
						null);
					using(DataTable dt = dbManager.Select(select))
					{
						// A missing row and a database NULL both give null, so callers cannot tell
						// them apart.
						if ((0 == dt.Rows.Count) || (dt.Rows[0].IsNull("ClientId")))
						{
							return null;
						}
						return Convert.ToString(dt.Rows[0]["ClientId"]);
					}
				});
		}

        // get the count of the served clients in the DB
        public int GetServedClientsCount()
        {
			// COUNT over the ClientId column skips NULL ids, so only served, synched rows that
			// have an id are counted. The scalar is converted with Convert.ToInt32.
			return dbMgrFactory_.ExecuteDBMethod<int>(
				delegate(DBManager dbManager, IQueryBuilder builder)
				{
					ISelect select = builder.Select(
						new IExpression[] { builder.FuncCount(builder.ColumnName("ClientId")) },
						new IFromClause[] { builder.FromClause(dataTable_.ToString()) },
						WhereServed_(builder, true),
						null,
						null);
					return Convert.ToInt32(dbManager.ExecuteScalar(select));
                });
        }

        /// <summary>
        /// Unserves up to count served clients, oldest LastActivityTime first, and returns how many
        /// it unserved. Example with count 2 and rows A, B, C (oldest first): A's seat is released,
        /// B's release fails, C's is released. The loop stops after C, the update sets A and C to
        /// status 0, and the method returns 2. Because the limit is tested after each increment, a
        /// count of 0 still unserves one client if a release succeeds. A negative count makes the
        /// ArrayList constructor throw once rows exist.
        /// </summary>
        public int UnserveOldClients(ApplicationFeatures feature, int count)
        {
			return dbMgrFactory_.ExecuteDBMethod<int>(
				delegate(DBManager dbManager, IQueryBuilder builder)
				{
					ISelect select = builder.Select(
						new IColumnName[] { builder.ColumnName("PK"), builder.ColumnName("ClientId") },
						new IFromClause[] { builder.FromClause(dataTable_.ToString()) },
						WhereServed_(builder, true),
						new IOrderBy[] { builder.OrderBy(
												builder.ColumnName("LastActivityTime"),
												SortTypes.Ascending) },
						null);
					DataTable dt = dbManager.Select(select);
					if (0 == dt.Rows.Count)
					{
						return 0;
					}
					ArrayList clientPks = new ArrayList(count);
					// The same feature-name list is passed to both tracker calls in the loop.
					IList<string> featureNames = DBDomainManagerDataSource.FeatureFlagsToNameList(feature);
					int unservedCount = 0;
					foreach (DataRow row in dt.Rows)
					{
						string clientId = Convert.ToString(row["ClientId"]);
						// IndexOf finds the prefix anywhere in the id and keeps only the text
						// after it. For example, "<prefix>abc" becomes "abc", the form the tracker
						// is called with.
						int index = clientId.IndexOf(unservedClientPrefix_);
						if (index > -1)
						{
							clientId = clientId.Substring(index + unservedClientPrefix_.Length);
						}
						int hardwareType = (int)this.GetHardwareType_();
						// A row qualifies only when the tracker reports exactly one seat released
						// and the seat is no longer served. Otherwise the row keeps its served
						// status and does not count toward the limit.
						if ((1 == licenseTracker_.UnserveSeats(featureNames, hardwareType, new string[] { clientId })) &&
							 (!licenseTracker_.IsSeatServed(clientId, hardwareType, featureNames)))
						{
							clientPks.Add(builder.Value(row["PK"]));
							if (++unservedCount >= count)
							{
								break;
							}
						}
					}
					// If no release succeeded, no UPDATE is issued.
					if (0 == clientPks.Count)
					{
						return 0;
					}
					// A single UPDATE sets EndpointStatus to 0 for every collected PK.
					// UnlicensedFeatures is left unchanged here, unlike the other unserve methods.
					dbManager.Update(
						builder.UpdateFromValues(
							dataTable_.ToString(),
							new IColumnAssignment[1] { builder.ColumnAssignment("EndpointStatus", builder.Value(0)) },
							builder.BinaryPred(BinOperators.In, builder.ColumnName("PK"), builder.Set(clientPks)))
						);
					return unservedCount;
				});
        }

        /// <summary>
        /// Sets the EndpointStatus field to unserved, effectively unserving
        /// hosts from the sever's console.
        /// </summary>
        /// <param name="dnPks">the list of the PKs of the clients.</param>
        public int UnserveClientsByDN(uint [] dnPks)
        {
			// Unserves every client whose DN column (the container PK) is in dnPks and whose
			// status is not already 0. It returns the number of rows the update reports.
			return dbMgrFactory_.ExecuteDBMethod<int>(
				delegate(DBManager dbManager, IQueryBuilder builder)
				{
					IList dns = ConvertToValues_(builder, dnPks);

					IPredicate where = builder.BinaryPred(BinOperators.And, builder.BinaryPred(BinOperators.In,
						builder.ColumnName("DN"), builder.Set(dns)), WhereNotUnserved_(builder));
					// Must run before the update, because the where clause excludes rows with
					// EndpointStatus 0 and would match nothing afterwards.
					UnserveLicense_(dbManager, builder, where);

					return dbManager.Update(
						builder.UpdateFromValues(
							dataTable_.ToString(),
							new IColumnAssignment[] { builder.ColumnAssignment("EndpointStatus", builder.Value(0)), 
												builder.ColumnAssignment("UnlicensedFeatures", builder.Value(0)) },
							where));
				});
        }

        /// <summary>
        /// Sets the EndpointStatus field to unserved, effectively unserving
        /// hosts from the sever's console.
        /// Note: only the clients with name conflicts will have their DN set into dnPks.
        /// </summary>
        /// <param name="names">the list of names of the hosts to unserve.</param>
        /// <param name="dnPks">list of DN pks for only the clients with name conflicts.</param>
        public int UnserveClientsByHostNames(IList names, uint[] dnPks)
        {
			// Unique hosts are selected by name and conflicting hosts by DN. When both lists are
			// empty, it returns 0 without touching the database.
			return dbMgrFactory_.ExecuteDBMethod<int>(
				delegate(DBManager dbManager, IQueryBuilder builder)
				{
					IList com = ConvertToValues_(builder, names);
					IList dns = ConvertToValues_(builder, dnPks);

					if (0 == dns.Count && 0 == com.Count)
					{
						return 0;
					}

					// Unlike UnserveClientsByDN, this also resets AuthenticationStatus.
					IColumnAssignment[] columnAssignment = new IColumnAssignment[] { builder.ColumnAssignment("EndpointStatus", builder.Value(0)), 
												builder.ColumnAssignment("AuthenticationStatus", builder.Value(0)), 
												builder.ColumnAssignment("UnlicensedFeatures", builder.Value(0)) };

					// In the mixed case the filter is (Name IN names OR DN IN dns) AND status not
					// 0. For example, names [h1] and dns [7] select the h1 rows plus the rows
					// whose DN column is 7.
					IPredicate where;
					// No name conflicts; All clients are single named
					if (0 == dns.Count)
					{
						where = PredicateUtils.CombinePredicates(builder, BinOperators.And, new IPredicate[] {
								PredicateUtils.CreateInSetPredicate(builder, "Name", com),
								WhereNotUnserved_(builder) });
					}
					// All clients have name conflicts; Each client has the same name
					else if (0 == com.Count)
					{
						where = PredicateUtils.CombinePredicates(builder, BinOperators.And, new IPredicate[] {
								PredicateUtils.CreateInSetPredicate(builder, "DN", dns),
								WhereNotUnserved_(builder) });
					}
					// some clients named uniquely; some clients with name conflicts
					else
					{
						where = PredicateUtils.CombinePredicates(builder, BinOperators.And, new IPredicate[] {
								builder.BinaryPred(BinOperators.Or,
									PredicateUtils.CreateInSetPredicate(builder, "Name", com),
									PredicateUtils.CreateInSetPredicate(builder, "DN", dns)),
								WhereNotUnserved_(builder) });
					}
					// Seats are released before the update for the same reason as in
					// UnserveClientsByDN: afterwards the status filter would exclude these rows.
					UnserveLicense_(dbManager, builder, where);
					return dbManager.Update(
						builder.UpdateFromValues(
							dataTable_.ToString(),
							columnAssignment,
							where));
				});
        }

		/// <summary>
		/// Unserves a single client given its client id.
		/// </summary>
		/// <param name="clientId">The client id to unserve.</param>
        public void UnserveClient(string clientId)
        {
            // The bool result only satisfies the generic call and is discarded. Only
            // EndpointStatus is reset, not UnlicensedFeatures or AuthenticationStatus.
            dbMgrFactory_.ExecuteDBMethod<bool>(
                delegate(DBManager dbManager, IQueryBuilder builder)
                {
					// this updates both the served and unserved client id
					UnserveLicense_(dbManager, builder, WhereClientId_(builder, clientId));
					dbManager.Update(
						builder.UpdateFromValues(
							dataTable_.ToString(),
							new IColumnAssignment[1] { builder.ColumnAssignment("EndpointStatus", builder.Value(0)) },
							WhereClientId_(builder, clientId)));
					return true;
                });
        }

        public DataTable GetAllExtendedHostsInfo(DnPkHostInfoSearchOptions options, int limit)
        {
            // Tables.Computers maps to SearchComputer. Every other table, Mobiledevices included,
            // maps to SearchMobileDevice.
            HostSearchType type = ((dataTable_ == Tables.Computers) ? 
                HostSearchType.SearchComputer : HostSearchType.SearchMobileDevice);
            // A request for the other host type gets an empty DataTable rather than null, so
            // callers merging results from several sources can treat it as "no hosts".
            if ((options.HostType != HostSearchType.SearchAll) && (options.HostType != type))
            {
                return new DataTable();
            }

            tracer_.Debug(">> GetAllExtendedHostsInfo");
            switch (options.SearchBy)
            {
                case SearchByType.ByContainer:
                    // A container search requires at least one container PK and throws
                    // ArgumentException otherwise.
                    if (options.DnPks.Length == 0)
                    {
                        throw new ArgumentException("Input DnPks list is empty");
                    }
                    return GetAllExtendedHostsInfoByMachine_(options, limit);
                default:
                    // Any non-container search needs text options. Without them the method returns
                    // null, not an empty table.
                    TextHostInfoSearchOptions textOptions = options as TextHostInfoSearchOptions;
                    if (null == textOptions)
                    {
                        return null;
                    }

                    switch (textOptions.SearchBy)
                    {
                        // An owner-username search goes to the user lookup. Every other text
                        // search kind falls through to the name lookup.
                        case SearchByType.ByOwnerUsername:
                            return GetAllExtendedHostsInfoByUser_(textOptions, limit);
                        default:
                            return GetAllExtendedHostsInfoByName_(textOptions, limit);
                    }
            }
        }

        /// <summary>
        /// Moves the specified clients into a virtual OU.
        /// </summary>
        /// <param name="pks">The pks of the clients to move.</param>
        /// <param name="dnPk">The virtual OU DN pk.</param>
        /// <returns>The number of objects modified, or 0 if the DN is not a virtual OU.</returns>
        public int MoveClientsIntoVirtualOU(uint[] pks, uint dnPk)
        {
            // The target container must have this PK and either be virtual or have LevelType 2,
            // because WhereVirtualOU_ is called with true. Otherwise nothing is updated and 0 is
            // returned. On success, DN is set to the container and FullDN is emptied;
            // WhereUnderVirtualOU_ relies on that empty FullDN.
            return dbMgrFactory_.ExecuteDBMethod<int>(
                delegate(DBManager dbManager, IQueryBuilder builder)
                {
                    // Check if the DN is for an existing virtual OU
                    DataTable dt = dbManager.Select(
                        builder.Select(
                            new IColumnName[] { builder.ColumnName("PK") },
                            new IFromClause[] { builder.FromClause(Tables.Containers.ToString()) },
							builder.BinaryPred(BinOperators.And, WherePkEquals_(builder, dnPk), WhereVirtualOU_(builder, true)),
                            null,
                            null)
                        );
                    if (0 == dt.Rows.Count)
                    {
                        return 0;
                    }

                    // Update
                    return dbManager.Update(
                        builder.UpdateFromValues(
                            dataTable_.ToString(),
                            new IColumnAssignment[2]
                                {
                                    builder.ColumnAssignment("DN", builder.Value(dnPk)),
                                    builder.ColumnAssignment("FullDN", builder.Value(string.Empty))
                                },
                            builder.BinaryPred(BinOperators.In, builder.ColumnName("PK"), 
																	builder.Set(ConvertToValues_(builder, pks)))
                            )
                        );
                });
        }

		public DataTable GetAllServedObjects()
		{
			// Uses the same served, synched, oldest-first ordering as UnserveOldClients, so
			// callers see candidates in the order unserving would pick them.
			return dbMgrFactory_.ExecuteDBMethod<DataTable>(
				delegate(DBManager dbManager, IQueryBuilder builder)
				{
					return dbManager.Select(
						builder.Select(
							new IColumnName[] { builder.ColumnName("PK"), 
								builder.ColumnName("ClientId"), builder.ColumnName("LastActivityTime") },
							new IFromClause[] { builder.FromClause(dataTable_.ToString()) },
							WhereServed_(builder, true),
							new IOrderBy[] { builder.OrderBy(builder.ColumnName("LastActivityTime"), SortTypes.Ascending) },
							null));
				});
		}

		/// <summary>
		/// columnName serves both as the selected column and as the key read from the row. Only the
		/// exact ClientId is matched, without the prefixed variant. A missing row or a NULL value
		/// returns null.
		/// </summary>
		public object GetClientInformation(string columnName, string clientId)
		{
			return dbMgrFactory_.ExecuteDBMethod<object>(
				delegate(DBManager dbManager, IQueryBuilder builder)
				{
					ISelect select = builder.Select(
						new IColumnName[] { builder.ColumnName(columnName) },
						new IFromClause[] { builder.FromClause(dataTable_.ToString()) },
						PredicateUtils.CombinePredicates(
							builder,
							builder.BinaryPred(BinOperators.Equals, builder.ColumnName("ClientId"), builder.Value(clientId)),
							WhereSynched_(builder),
							BinOperators.And),
						null,
						null);
					using (DataTable dt = dbManager.Select(select))
					{
						if ((0 == dt.Rows.Count) || (dt.Rows[0].IsNull(columnName)))
						{
							return null;
						}
						return dt.Rows[0][columnName];
					}
				});
		}

		/// <summary>
		/// Gets information (name, DN and container PK) for specified object.
		/// </summary>
		/// <param name="pk">The PK of the Computer/User/Mobiledevice object in question.</param>
		/// <returns>The DataTable containing the information.</returns>
        public DataTable SelectObject(uint pk)
		{
			// An implicit join of the client table and Containers on client.DN = Containers.PK.
			// Names are table-qualified because both tables have PK and DN columns, and the
			// container PK is aliased to ContainerPK. An unknown or unsynched pk gives an empty
			// table.
			return dbMgrFactory_.ExecuteDBMethod<DataTable>(
				delegate(DBManager dbManager, IQueryBuilder builder)
				{
					return dbManager.Select(
						builder.Select(
							new IColumnName[] { builder.ColumnName(String.Format("{0}.{1}", this.dataTable_, "Name")),
								builder.ColumnName(String.Format("{0}.{1}", Tables.Containers, "DN")), 
								builder.ColumnName(String.Format("{0}.{1}", Tables.Containers, "PK"), "ContainerPK") },
							new IFromClause[] { builder.FromClause(this.dataTable_.ToString()), builder.FromClause(Tables.Containers.ToString()) },
							PredicateUtils.CombinePredicates(builder, BinOperators.And, new IPredicate[] {
								builder.BinaryPred(BinOperators.Equals, 
									builder.ColumnName(String.Format("{0}.{1}", this.dataTable_, "PK")), 
									builder.Value(pk)),
								builder.BinaryPred(BinOperators.Equals,
									builder.ColumnName(String.Format("{0}.{1}", this.dataTable_, "DN")),
									builder.ColumnName(String.Format("{0}.{1}", Tables.Containers, "PK"))),
						        this.WhereSynched_(builder) }),
							null,
							null));
				});
		}

		/// <summary>
		/// Disposes the injected factory, so a factory shared with other objects becomes unusable
		/// after this call.
		/// </summary>
		public virtual void Dispose()
		{
			this.dbMgrFactory_.Dispose();
		}

		protected BaseDomainDataSource(Tracer tracer, IDBManagerFactory factory, ILicenseUsageTracker licenseTracker,
                                    Tables dataTable,string unservedClientPrefix)
		{
			this.tracer_ = tracer.Clone(this.GetType());
			this.dbMgrFactory_ = factory;
			this.licenseTracker_ = licenseTracker;
            this.dataTable_ = dataTable;
            this.unservedClientPrefix_ = unservedClientPrefix;
		}

        /// <summary>
        /// Composes a where clause constructing by the DNPKs.
        /// </summary>
        /// <param name="builder">The query builder.</param>
        /// <returns>The predicate (clause).</returns>
        protected IPredicate CreateWhereByPksForHostInfo_(IQueryBuilder builder, DnPkHostInfoSearchOptions dnpkSearchOptions)
        {
            // With an empty or null DnPks, WhereByPks_ yields 1 = 1, so only the optional status
            // filter narrows the result.
            IPredicate whereStatus = GetServedUnservedWhereClause_(builder, dnpkSearchOptions);
            IPredicate where = WhereByPks_(builder, Tables.Containers, dnpkSearchOptions.DnPks);
            if (null != whereStatus)
            {
                where = builder.BinaryPred(BinOperators.And, where, whereStatus);
            }
            return where;
        }

        /// <summary>
        /// Composes a where clause constructing by the user names.
        /// </summary>
        /// <param name="builder">The query builder.</param>
        /// <returns>The predicate (clause).</returns>
        protected IPredicate CreateWhereByUserForHostInfo_(IQueryBuilder builder,  Tables table,
                                                           TextHostInfoSearchOptions textSearchOptions)
        {
            // Same composition as for container PKs, but the name filter applies to UserName,
            // optionally limited to the containers in DnPks.
            IPredicate whereStatus = GetServedUnservedWhereClause_(builder, textSearchOptions);
            IPredicate where = WhereByUser_(builder, table, textSearchOptions.SearchNames,
                                            textSearchOptions.IsExactMatch, textSearchOptions.DnPks);
            if (null != whereStatus)
            {
                where = builder.BinaryPred(BinOperators.And, where, whereStatus);
            }
            return where;
        }

        protected IPredicate WhereByName_(IQueryBuilder builder, 
                        Tables table, IList names, bool exactMatch, uint[] dnPks)
        {
            // An exact match uses IN on table.Name. A partial match ORs together LIKE '%name%'
            // tests, which needs at least one name. The container filter is added only when dnPks
            // is non-empty.
            if (exactMatch)
            {
                IList values = ConvertToValues_(builder, names);
                IPredicate where = builder.BinaryPred(BinOperators.In, builder.ColumnName(table + ".Name"), builder.Set(values));
                if ((null != dnPks) && (0 != dnPks.Length))
                {
                    where = builder.BinaryPred(BinOperators.And, where, WhereByPks_(builder, Tables.Containers, dnPks));
                }
                return where;
            }
            else
            {
                IPredicate where = WhereLike_(builder, table, "Name", names);
                if ((null != dnPks) && (0 != dnPks.Length))
                {
                    where = builder.BinaryPred(BinOperators.And, where, WhereByPks_(builder, Tables.Containers, dnPks));
                }
                return where;
            }
        }

        /// <summary>
        /// Releases one seat per row matching where, with any prefix stripped from the id. It must
        /// run before the caller's update changes which rows match.
        /// </summary>
        protected void UnserveLicense_(DBManager dbManager, IQueryBuilder builder, IPredicate where)
        {
            // Get Unique device list for unserved clients
            IColumnName[]	columns = new IColumnName[] { builder.ColumnName("ClientId") };
            ISelect			select  = builder.Select(columns, new IFromTable[] {  builder.FromClause(dataTable_.ToString()) }, where, null, null);
            int hardwareType = (int)this.GetHardwareType_();

	        using (DataTable dt = dbManager.Select(select))
	        {
		        foreach (DataRow row in dt.Rows)
		        {
			        string clientId      = Convert.ToString(row["ClientId"]);
			        int    prefixIndex   = clientId.IndexOf(unservedClientPrefix_);
			        if (prefixIndex > -1)
			        {
				        clientId = clientId.Substring(prefixIndex + unservedClientPrefix_.Length);
			        }
			        // Unlike UnserveOldClients, no feature list is passed, and the returned count
			        // is ignored, so a failed release does not stop the caller's update.
			        this.licenseTracker_.UnserveSeats(null, hardwareType, new string[] { clientId });
		        }
	        }
        }

        /// <summary>
        /// Always ANDs in the join between table.DN and Containers.PK, plus whereStatus when given,
        /// because CreateWhereByDNPK_ never returns null. A single exact name gives one equality
        /// test, several give an OR of equalities, and a partial match uses a LIKE array.
        /// </summary>
        protected IPredicate CreateWhereByName_(IQueryBuilder builder, IPredicate whereStatus,
            Tables table, IList names, bool exactMatch)
        {
            IPredicate whereDnPk = CreateWhereByDNPK_(builder, table, whereStatus);
            IPredicate where;
            if (exactMatch)
            {
                if (1 == names.Count)
                {
                    where = PredicateUtils.CreateEqualsPredicate(builder,
                                        table + ".Name", names[0].ToString());
                }
                else
                {
                    List<IPredicate> clauses = new List<IPredicate>();
                    // In the multi-name branch each element is cast to string, so a non-string
                    // element throws InvalidCastException. The single-name branch uses ToString
                    // instead.
                    foreach (string name in names)
                    {
                        clauses.Add(PredicateUtils.CreateEqualsPredicate(builder,
                                        table + ".Name", name));
                    }
                    where = PredicateUtils.CombinePredicates(builder, clauses, BinOperators.Or);
                }
            }
            else
            {
                where = PredicateUtils.CreateLikeArrayPredicate(builder, table + ".Name", names);
            }

            if (null != whereDnPk)
            {
                where = builder.BinaryPred(BinOperators.And, where, whereDnPk);
            }
            return where;
        }

        protected IPredicate CreateWhereByDNPK_(IQueryBuilder builder, Tables table, IPredicate whereStatus)
        {
            // The join predicate that links each client row to its container. whereStatus is ANDed
            // onto it when present.
            IPredicate where = builder.BinaryPred(BinOperators.Equals,
                builder.ColumnName(Tables.Containers + ".PK"), builder.ColumnName(table + ".DN"));
            if (null != whereStatus)
            {
                where = builder.BinaryPred(BinOperators.And, where, whereStatus);
            }
            return where;
        }

        protected IPredicate WherePkEquals_(IQueryBuilder builder, uint pk)
        {
            // The PK column is unqualified, so it only applies to queries with a single FROM
            // table.
            return builder.BinaryPred(BinOperators.Equals, builder.ColumnName("PK"), builder.Value(pk));
        }

        protected IPredicate WherePkEquals_(IQueryBuilder builder, IValue pk)
        {
            return builder.BinaryPred(BinOperators.Equals, builder.ColumnName("PK"), pk);
        }

        protected IPredicate WhereVirtualOU_(IQueryBuilder builder, bool orNotInDomain)
        {
            // A virtual OU is an OU that is IsVirtual
            IPredicate isVirtual = builder.BinaryPred(BinOperators.Equals, builder.ColumnName("IsVirtual"), builder.Value(true));
            IPredicate notInDomain = builder.BinaryPred(BinOperators.Equals, builder.ColumnName("LevelType"), builder.Value(2));//NotInDomain
            // With orNotInDomain set, containers whose LevelType is 2 are also accepted alongside
            // virtual ones.
            if(orNotInDomain)
            {
                return builder.BinaryPred(BinOperators.Or, isVirtual, notInDomain);
            }
            return isVirtual;
        }

        protected IPredicate WhereUnderVirtualOU_(IQueryBuilder builder)
        {
            // An empty FullDN marks clients moved by MoveClientsIntoVirtualOU.
            return builder.BinaryPred(BinOperators.Equals, builder.ColumnName("FullDN"), builder.Value(String.Empty));
        }

        protected IPredicate WhereDnEquals_(IQueryBuilder builder, uint dnPk)
        {
            return builder.BinaryPred(BinOperators.Equals, builder.ColumnName("DN"), builder.Value(dnPk));
        }

        protected IPredicate WhereByPks_(IQueryBuilder builder, Tables table, IList pks)
        {
            // An empty or null list becomes the always-true 1 = 1, so callers can AND it in
            // without a special case.
            if ((null == pks) || (0 == pks.Count))
            {
                return builder.BinaryPred(BinOperators.Equals, builder.Value(1), builder.Value(1));
            }

            IList values = ConvertToValues_(builder, pks);
            return builder.BinaryPred(BinOperators.In, builder.ColumnName(table + ".PK"), builder.Set(values));
        }

        protected IPredicate WhereServed_(IQueryBuilder builder, bool served)
        {
			// Served means EndpointStatus exactly 1, whereas WhereNotUnserved_ means not 0. A
			// status of 2, for example, counts as not unserved but also as not served.
			return PredicateUtils.CombinePredicates(
				builder,
				builder.BinaryPred(
					BinOperators.Equals,
					builder.ColumnName("EndpointStatus"),
					builder.Value(served ? 1 : 0)),
                    WhereSynched_(builder),
				BinOperators.And);
        }

        protected IPredicate WhereNotUnserved_(IQueryBuilder builder)
        {
            return builder.BinaryPred(BinOperators.NotEquals, 
					builder.ColumnName("EndpointStatus"), builder.Value(0));
        }

        protected IPredicate WhereClientId_(IQueryBuilder builder, string clientId)
        {
            // For id "abc", this matches rows storing "abc" or the unservedClientPrefix_ followed
            // by "abc".
            return builder.BinaryPred(BinOperators.Or,
					builder.BinaryPred(BinOperators.Equals, builder.ColumnName("ClientId"), builder.Value(clientId)),
					builder.BinaryPred(BinOperators.Equals, builder.ColumnName("ClientId"), builder.Value(unservedClientPrefix_ + clientId)));
        }

        protected IPredicate WhereClientIds_(IQueryBuilder builder, IList clientIds)
        {
			IList values = ConvertToValues_(builder, clientIds);
			// Matches plain ids only. Prefixed (unserved) ids are not included, unlike
			// WhereClientId_.
			return builder.BinaryPred(BinOperators.In, builder.ColumnName("ClientId"), builder.Set(values));
        }

        protected static IList ConvertToValues_(IQueryBuilder builder, IList objects)
        {
			return BaseDomainDataSource.ConvertToValues_(builder, objects, false);
        }

        protected static IList ConvertToValues_(IQueryBuilder builder, IList objects, bool useNonUnicodeStrings)
        {
			
			// Wraps each element as a builder value, in order. The optional hint marks the values
			// as non-Unicode strings for the SqlServer provider.
			IList values = new ArrayList(objects.Count);
			foreach (object input in objects)
			{
				values.Add(useNonUnicodeStrings ? builder.Value(input, DBHint.CreateWithValue(DBProviders.SqlServer, DBHint.Hints.AsciiStrings, "true")) : builder.Value(input));
			}
			return values;
        }

        /// <summary>
        /// Check if client contains clinetKey, and prepare the sql statement.
        /// </summary>
        /// <param name="builder">query builder object</param>
        /// <param name="client">The client info</param>
        /// <param name="clientKey">The key of the client to check</param>
        /// <param name="columns">prepared columns collection to addo to</param>
        /// <param name="columnKey">The key of the column</param>
        protected void CheckAndAddColumn_(IQueryBuilder builder, ClientInformation client,
                                string clientKey, ArrayList columns, string columnKey)
        {
            // Keys missing from the client produce no assignment, so the update leaves those
            // columns unchanged.
            if (client.ContainsKey(clientKey))
            {
                columns.Add(builder.ColumnAssignment(columnKey, builder.Value(client[clientKey])));
            }
        }

        /// <summary>
        /// Check if client contains clinetKey, and prepare the sql statement.
        /// </summary>
        /// <param name="builder">query builder object</param>
        /// <param name="client">The client info</param>
        /// <param name="clientKey">The key of the client to check</param>
        /// <param name="columns">prepared columns collection to addo to</param>
        /// <param name="columnKey">The key of the column</param>
        protected void CheckAndAddIntColumn_(IQueryBuilder builder, ClientInformation client,
                                string clientKey, ArrayList columns, string columnKey)
        {
            if (client.ContainsKey(clientKey))
            {
                // The cast unboxes, so the stored value must be a boxed int. A boxed long or a
                // string throws InvalidCastException.
                columns.Add(builder.ColumnAssignment(columnKey, builder.Value((int)client[clientKey])));
            }
        }

        protected IPredicate WhereUserIds_(IQueryBuilder builder, IList userIds)
        {
			return builder.BinaryPred(
				BinOperators.In,
				builder.ColumnName("UserId"),
				builder.Set(ConvertToValues_(builder, userIds))
			);
        }
        
        protected IPredicate WhereComputerNames_(IQueryBuilder builder, IList clientNames)
        {
			// Uses the unqualified Name column, matched by exact IN rather than LIKE.
			return builder.BinaryPred(
				BinOperators.In,
				builder.ColumnName("Name"),
				builder.Set(BaseDomainDataSource.ConvertToValues_(builder, clientNames))
			);
        }

        #region Private utilities
        private static IPredicate WhereLike_(IQueryBuilder builder, Tables table, string column, IList values)
        {
            // The first value seeds the predicate, and the loop skips it. For ["ab","cd"] the
            // result is col LIKE '%ab%' OR col LIKE '%cd%'. An empty list throws on values[0], and
            // the loop requires string elements.
            IPredicate where = builder.BinaryPred(BinOperators.Like, builder.ColumnName(table + "." + column),
                        builder.Value(string.Format("%{0}%", values[0])));
            bool first = true;
            foreach (string value in values)
            {
                if (first)
                {
                    first = false;
                    continue;
                }
                where = builder.BinaryPred(BinOperators.Or, where,
                            builder.BinaryPred(BinOperators.Like,
                            builder.ColumnName(table + "." + column), builder.Value(string.Format("%{0}%", value))));
            }
            return where;
        }

        private IPredicate WhereByUser_(IQueryBuilder builder, Tables table, IList names, bool exactMatch, uint[] dnPks)
        {
            // Mirrors WhereByName_, but on the UserName column.
            if (exactMatch)
            {
                IList values = ConvertToValues_(builder, names);
                IPredicate where = builder.BinaryPred(BinOperators.In, builder.ColumnName(table + ".UserName"), builder.Set(values));
                if ((null != dnPks) && (0 != dnPks.Length))
                {
                    where = builder.BinaryPred(BinOperators.And, where, WhereByPks_(builder, Tables.Containers, dnPks));
                }
                return where;
            }
            else
            {
                IPredicate where = WhereLike_(builder, table, "UserName", names);
                if ((null != dnPks) && (0 != dnPks.Length))
                {
                    where = builder.BinaryPred(BinOperators.And, where, WhereByPks_(builder, Tables.Containers, dnPks));
                }
                return where;
            }
        }

        private HardwareTypes GetHardwareType_()
        {
	        // Mobiledevices maps to Mobile, and every other table to Computer. This is the
	        // hardware type every license-tracker call here receives.
	        if (this.dataTable_ == Tables.Mobiledevices)
	        {
		        return HardwareTypes.Mobile;
	        }
	        return HardwareTypes.Computer;
        }
        #endregion
	}
}
