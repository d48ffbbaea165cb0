/*
 * Stores and queries mobile-device records in the Mobiledevices table, joining it to the
 * Containers table wherever a container path is needed. Each public operation hands a delegate to
 * dbMgrFactory_.ExecuteDBMethod, which supplies a DBManager and a query builder. The delegate
 * builds a select, insert, update or delete from predicates and returns its result. The
 * constructor's Init_ call caches a FROM clause and a column list that the ClientId and UserName
 * lookups reuse, so those fields must exist before any lookup runs. Inserts and updates copy only
 * the keys a ClientInformation actually holds, and both return 0 for any agent type other than
 * UAG.
 */
using System;
using System.Security.Principal;

using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Text.RegularExpressions;


using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;
using Caltavex.Utils.DB;
using Caltavex.Utils.Licensing;

using Caltavex.Common;
using Caltavex.Common.Domain;
using Caltavex.Common.Policy;


namespace Caltavex
{
    /// <summary>
    /// Summary description for DBMobileDeviceDataSource.
    /// </summary>
    public class DBMobileDeviceDataSource : BaseDomainDataSource, IMobileDevicesDataSource
    {
        #region Member variables

        /// <summary>
        /// Single FROM clause over Mobiledevices, built once in Init_ and shared by
        /// MobileDeviceExists, GetAllMobileDevicesForUser and GetMobileDevice.
        /// </summary>
        private IFromClause[] fromMobileDevices_;
        /// <summary>
        /// Columns Name, ClientId, UserName, AuthenticationStatus and EndpointStatus, set in Init_.
        /// CreateMobileDeviceFromDataRow_ reads four of them, so a row from any query using this
        /// list carries what it needs.
        /// </summary>
        private IList allMobileColumns_;

        #endregion Member variables

        #region Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public DBMobileDeviceDataSource(Tracer tracer,
                                        IDBManagerFactory factory,
                                        ILicenseUsageTracker licenseTracker)
            : base(tracer, factory, licenseTracker, Tables.Mobiledevices, string.Empty)
        {
            // Runs inside the constructor so the cached FROM clause and column list are populated
            // before any lookup method can read them.
            Init_();
        }

        #endregion Ctor

        #region IDomainDataSource Implementation

        #region DirectoryObject Support

        public override DirectoryObject.ObjectType DirectoryObjectType
        {
            get
            {
                // Fixed for every instance; the directory-object queries below test the caller's
                // filter against this same flag.
                return DirectoryObject.ObjectType.MobileDevice;
            }
        }

        #endregion

        #region Client object access
        #region Methods for ConfigurationService

        public override DataTable GetAllDirectoryObjectsByPaths(uint[] dnPks, DirectoryObject.ObjectType filter, int limit)
        {
            // The predicate restricts Containers rows to the PKs in dnPks. AddDeviceSelect_ then
            // ANDs in the join Containers.PK = Mobiledevices.DN, so only devices sitting directly
            // in those containers are returned.
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                IPredicate where = WhereByPks_(builder, Tables.Containers, dnPks);

                // The filter is a bit mask; when the MobileDevice bit is clear, no query runs at
                // all. For example, a filter that asks only for Group yields an empty table.
                if (0 != (filter & DirectoryObject.ObjectType.MobileDevice))
                {
                    return dbManager.Select(AddDeviceSelect_(builder, dnPks, false, where, new uint[] { }, limit));
                }
                else
                {
                    // A new DataTable with no columns, so callers merging results per object type
                    // must cope with a schemaless empty table.
                    return new DataTable();
                }
            });
        }


        public override DataTable GetAllDirectoryObjectsByNames(IList names,
            bool exactMatch,
            DirectoryObject.ObjectType filter,
            uint[] dnPks,
            int limit)
        {
            // Builds the name predicate over Mobiledevices, using exact or pattern matching
            // according to exactMatch and limited to the given container PKs. The select then adds
            // the container join.
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                IPredicate where = WhereByName_(builder, Tables.Mobiledevices, names, exactMatch, dnPks);

                // Same bit-mask gate as the path lookup: a query runs only when the filter
                // includes MobileDevice.
                if (0 != (filter & DirectoryObject.ObjectType.MobileDevice))
                {
                    return dbManager.Select(AddDeviceSelect_(builder, names, exactMatch, where, dnPks, limit));
                }
                else
                {
                    return new DataTable();
                }
            });
        }

        #endregion

        #region IClientsDataSource Implementation

        #region delete methods

        public override int DeleteNotInDomainClients(uint containerId, bool doNotArchiveDeleted)
        {
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                // Deletes only rows in this exact container whose EndpointStatus is NOT_MANAGED or
                // DELETED. Devices in any other status survive, even inside the container.
                IPredicate where = builder.BinaryPred(BinOperators.And, WhereDnEquals_(builder, containerId), WhereStatusNotServed_(builder));

                // dataTable_ is the table name given to the base constructor,
                // Tables.Mobiledevices, so the delete targets mobile-device rows.
                return DeleteDevice_(dataTable_.ToString(), where, dbManager);
            });
        }

        public override int DeleteNotInDomainClients(uint[] hostPKeys, bool doNotArchiveDeleted)
        {
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                // Turns the keys into builder values for a SQL set test: PK IN (...) combined with
                // the not-served status test.
                IList value = ConvertToValues_(builder, hostPKeys);
                IPredicate where =
                    builder.BinaryPred(BinOperators.And,
                        builder.BinaryPred(BinOperators.Set,
                            builder.ColumnName("PK"),
                            builder.Set(value)),
                    WhereStatusNotServed_(builder));

                return DeleteDevice_(dataTable_.ToString(), where, dbManager);
            });
        }

        public override int DeleteNotInDomainClients(string[] hostNames, bool doNotArchiveDeleted)
        {
            return
                dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
                {
                    // The filter is three-way: the name is in the list, the device sits under a
                    // virtual OU or in the NOT_IN_DOMAIN_DNPK container, and the status is not
                    // served. All three must hold for a row to be deleted.
                    IList value = ConvertToValues_(builder, hostNames);
                    IPredicate where =
                        builder.BinaryPred(BinOperators.And,
                        builder.BinaryPred(BinOperators.And,
                            builder.BinaryPred(BinOperators.Set,
                                builder.ColumnName("Name"),
                                builder.Set(value)),
                            builder.BinaryPred(BinOperators.Or,
                                WhereUnderVirtualOU_(builder),
                                builder.BinaryPred(BinOperators.Equal, builder.ColumnName("DN"), builder.Value(NOT_IN_DOMAIN_DNPK)))),
                        WhereStatusNotServed_(builder));

                    return DeleteDevice_(dataTable_.ToString(), where, dbManager);
                });
        }

        public override int DeleteNotInDomainClients(bool recursive, bool doNotArchiveDeleted)
        {
            return
                dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
                {
                    IPredicate where;

                    // When recursive, DN must be one of the container PKs from a subquery filtered
                    // by WhereVirtualOU_(builder, true). Otherwise DN must equal the single
                    // container key 2.
                    if (recursive)
                    {
                        where = builder.BinaryPred(BinOperators.Set, builder.ColumnName("DN"),
                            builder.Select(
                                new IColumnName[] {builder.ColumnName("PK")},
                                new[] {builder.FromClause(Tables.Containers.ToString())},
                                WhereVirtualOU_(builder, true)
                                ));
                    }
                    else
                    {
                        where = WhereDnEquals_(builder, 2u);
                    }

                    // Whichever container test was chosen, the not-served status test is ANDed in
                    // before deleting.
                    return DeleteDevice_(dataTable_.ToString(), builder.BinaryPred(BinOperators.And, where, WhereStatusNotServed_(builder)), dbManager);
                });
        }

        #endregion


        public bool MobileDeviceExists(string deviceId)
        {
            // Selects by ClientId and reports whether at least one row matched, so duplicate ids
            // still give true.
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                ISelect select = builder.Select(allMobileColumns_,
                    fromMobileDevices_,
                    PredicateUtils.CreateEqualsPredicate(builder, "ClientId", deviceId),
                    null,
                    null);

                DataTable table = dbManager.Select(select);

                return (0 < table.Rows.Count);
            }
            );
        }

        public ICollection<ClientInformation> GetAllMobileDevicesForUser(string userName)
        {
            // Collects every device whose UserName equals the argument. No match yields an empty
            // list, never null.
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                ICollection<ClientInformation> result = new List<ClientInformation>();

                ISelect select = builder.Select(allMobileColumns_,
                    fromMobileDevices_,
                    PredicateUtils.CreateEqualsPredicate(builder, "UserName", userName),
                    null,
                    null);

                DataTable table = dbManager.Select(select);
                // Each row carries the cached columns, which CreateMobileDeviceFromDataRow_ needs
                // for ClientId, UserName and the two status columns.
                foreach (DataRow row in table.Rows)
                {
                    result.Add(CreateMobileDeviceFromDataRow_(row));
                }
                return result;
            }
            );
        }

        /// <summary>
        /// return null if not found, or the mobile device information
        /// </summary>
        public ClientInformation GetMobileDevice(string deviceId)
        {
            return dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                ISelect select = builder.Select(allMobileColumns_,
                    fromMobileDevices_,
                    PredicateUtils.CreateEqualsPredicate(builder, "ClientId", deviceId),
                    null,
                    null);

                DataTable table = dbManager.Select(select);

                // A missing id is logged as a warning and reported to the caller as null rather
                // than as an exception.
                if (0 == table.Rows.Count)
                {
                    tracer_.Warning("GetMobileDeviceInfo failed to find a match for id {0}", deviceId);
                    return null;
                }
                // Duplicate ClientId rows are logged as an error but not rejected; the first row
                // the database returned is used.
                if (1 < table.Rows.Count)
                {
                    tracer_.Error("GetMobileDeviceInfo found {0} matches with ID {1}", table.Rows.Count, deviceId);
                }

                return CreateMobileDeviceFromDataRow_(table.Rows[0]);
            }
            );
        }

        public override int UpdateClient(ClientInformation client)
        {
            // Only UAG agents are stored in this table; other clients return 0 rows affected
            // without touching the database.
            if (client.AgentType != AgentTypes.UAG)
            {
                return 0;
            }

            return
                dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
                {
                    // Updates the row with a matching ClientId, setting only the columns whose
                    // keys the device holds. The count of rows changed is returned.
                    IUpdateFromValues update =
                        builder.UpdateFromValues(Tables.Mobiledevices.ToString(),
                        GetColumnAssignmentsFromMobileDeviceInfo_(client, builder),
                        PredicateUtils.CreateEqualsPredicate(builder, "ClientId", client.ClientId));

                    return (dbManager.Update(update));
                });
        }

        public override int InsertClient(ClientInformation device)
        {
            // Non-UAG devices are skipped with a result of 0, mirroring UpdateClient.
            if (device.AgentType != AgentTypes.UAG)
            {
                return 0;
            }

            return
                dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
                {
                    IList columns, values;

                    // Fills two parallel lists, in which column i receives value i. The helper
                    // also looks up the container key, which throws if the Mobile Devices
                    // container is absent.
                    GetColumnsAndValuesForMobileDevice_(device, dbManager, out columns, out values);

                    IInsertFromValues insertFromValues =
                        builder.InsertFromValues(Tables.Mobiledevices.ToString(), columns, values);

                    // Returns the insert's result from DBManager, the count of rows inserted.
                    return (dbManager.Insert(insertFromValues));
                });
        }

        #endregion IClientsDataSource Implementation
        #endregion Client object access

        #region Encryptors

        public override uint GetAndSetLastSequenceNumber(string clientId, uint sequenceNumber, uint expectedSequenceNumber)
        {
            return 0;
        }

        public override void ResetClientIDs(uint[] dnPks)
        {
        }

        public override void ResetClientIDs(IList clientIDs)
        {
        }

        public override void ResetClientNames(IList objectNameList)
        {
        }

        public override void ResetUserIDs(IList userIDs)
        {
        }

        #endregion Encryptors
        #endregion IDomainDataSource Implementation

        #region BaseDomainDataSource abstract method implementation

        protected override IPredicate WhereSynched_(IQueryBuilder builder)
        {
            return null;
        }

        protected override IPredicate WhereStatusNotServed_(IQueryBuilder builder)
        {
            // A device counts as not served when EndpointStatus is NOT_MANAGED or DELETED. Every
            // delete above ANDs this in, so managed devices are never removed by those calls.
            return
                builder.BinaryPred(BinOperators.Or,
                                   builder.BinaryPred(
                                       BinOperators.Equal,
                                       builder.ColumnName("EndpointStatus"),
                                       builder.Value((int)EndpointStatuses.NOT_MANAGED)),
                                   builder.BinaryPred(
                                       BinOperators.Equal,
                                       builder.ColumnName("EndpointStatus"),
                                       builder.Value((int)     EndpointStatuses.DELETED)));
        }

        protected override IPredicate GetServedUnservedWhereClause_(IQueryBuilder builder,
            BaseHostInfoSearchOptions options)
        {
            // AllData returns null, meaning no extra status condition is added to the search.
            if (options.SearchOption == SearchOptions.AllData)
            {
                return null;
            }

            if (options.SearchOption == SearchOptions.EncryptionStatus)
            {
                // The comparison 1 = 0 can never be true, so an encryption-status search returns
                // no mobile devices.
                return builder.BinaryPred(BinOperators.Equal, builder.Value(1), builder.Value(0));
            }
            // Filters on the requested endpoint status, compared as its integer value.
            if (options.SearchOption == SearchOptions.EndpointStatus)
            {
                return builder.BinaryPred(BinOperators.Equal, builder.ColumnName("EndpointStatus"), builder.Value((int)options.EndpointStatus));
            }
            else
            {
                // Any search option not handled above falls through to an authentication-status
                // filter.
                return builder.BinaryPred(BinOperators.Equal, builder.ColumnName("AuthenticationStatus"), builder.Value((int)options.AuthenticationStatus));
            }
        }

        protected override DataTable GetAllExtendedHostsInfoByMachine_(DnPkHostInfoSearchOptions searchOptions, int limit)
        {
            return
                dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
                {
                    // The base helper turns the container PKs in the search options into a
                    // predicate. SelectExtendedHostInfo_ then adds the container join.
                    IPredicate where = CreateWhereByPksForHostInfo_(builder, searchOptions);
                    return (SelectExtendedHostInfo_(dbManager, where, limit));
                });
        }

        protected override DataTable GetAllExtendedHostsInfoByUser_(TextHostInfoSearchOptions textSearchOptions, int limit)
        {
            return
                dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
                {
                    // Matches devices by user according to the text options, with Mobiledevices as
                    // the table the user column is read from.
                    IPredicate where = CreateWhereByUserForHostInfo_(builder, Tables.Mobiledevices, textSearchOptions);
                    return (SelectExtendedHostInfo_(dbManager, where, limit));
                });
        }

        protected override DataTable GetAllExtendedHostsInfoByName_(TextHostInfoSearchOptions textSearchOptions, int limit)
        {
            return
                dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
                {
                    // build servedUnservedClause
                    IPredicate servedUnservedClause = GetServedUnservedWhereClause_(builder, textSearchOptions);

                    IPredicate where = CreateWhereByName_(builder,
                                                          servedUnservedClause,
                                                          Tables.Mobiledevices,
                                                          textSearchOptions.SearchNames,
                                                          textSearchOptions.IsExactMatch);

                    return SelectExtendedHostInfo_(dbManager, where, limit);
                });
        }

        #endregion

        #region Private methods

        private int DeleteDevice_(string tableName, IPredicate where, DBManager dbManager)
        {
            // Uses the manager's own builder rather than the one given to the calling delegate;
            // the resulting delete statement is the same either way.
            IQueryBuilder builder = dbManager.QueryBuilder;
            IDeleteWhere deleteWhere = builder.DeleteWhere(tableName, where);
            // Returns the count of deleted rows, which the DeleteNotInDomainClients overloads pass
            // straight back.
            int rowsAffected = dbManager.Delete(deleteWhere);

            return rowsAffected;
        }

        #region Directory Object Support methods

        private ISelect AddDeviceSelect_(IQueryBuilder builder, IList values, bool exactMatch, IPredicate predicate, uint[] dnPks, int limit)
        {
            // Produces the directory-object row shape: a constant Type of MobileDevice, device PK
            // and Name, the container DN, empty Description and SID, and LevelType and IsVirtual.
            // The FROM lists both tables and joins them by Containers.PK = Mobiledevices.DN, ANDed
            // with the caller's predicate.
            return builder.Select(
                   new IExpression[] {
                       builder.ColumnExpression(builder.Value("MobileDevice"), "Type"),
                       builder.ColumnName(string.Format("{0}.{1}", Tables.Mobiledevices.ToString(), "PK")),
                       builder.ColumnName(string.Format("{0}.{1}", Tables.Mobiledevices.ToString(), "Name")),
                       builder.ColumnName(string.Format("{0}.{1}", Tables.Containers.ToString(), "DN")),
                       builder.ColumnExpression(builder.Value(string.Empty), "Description"),
                       builder.ColumnExpression(builder.Value(string.Empty), "SID"),
                       builder.ColumnName("LevelType"),
                       builder.ColumnName("IsVirtual")
                   },
                   new[] { builder.FromClause(Tables.Containers.ToString()), builder.FromClause(Tables.Mobiledevices.ToString()) },
                   builder.BinaryPred(
                       BinOperators.And,
                       predicate,
                       builder.BinaryPred(
                           BinOperators.Equal,
                           builder.ColumnName(string.Format("{0}.{1}", Tables.Containers.ToString(), "PK")),
                           builder.ColumnName(string.Format("{0}.{1}", Tables.Mobiledevices.ToString(), "DN")))),
                   null,
                   null,
                   limit);
        }

        private static DirectoryObject DirectoryObjectFromRow_(uint pk, DataRow row)
        {
            DirectoryObject.ObjectType type = DirectoryObject.ObjectType.MobileDevice;
            // The type is fixed to MobileDevice, so the type-dependent branches below depend only
            // on that value.
            DirectoryObject result = DirectoryObject.ExistingObject(type, pk);

            // Names containing a backslash are passed through LdapUtils.FormatForDisplay; other
            // names are copied as they are.
            if (-1 != Convert.ToString(row["Name"]).IndexOf('\\'))
            {
                result.Name = LdapUtils.FormatForDisplay(Convert.ToString(row["Name"]));
            }
            else
            {
                result.Name = Convert.ToString(row["Name"]);
            }


            result.DistinguishedName = Convert.ToString(row["DN"]);
            if (DirectoryObject.ObjectType.Group == type)
            {
                result.Description = Convert.ToString(row["Description"]);
            }

            // MobileDevice is none of OU, Domain or Group, so the else branch applies: LevelType
            // becomes None and IsVirtualOU false.
            if (0 != (type & (DirectoryObject.ObjectType.OU |
                              DirectoryObject.ObjectType.Domain |
                              DirectoryObject.ObjectType.Group)))
            {
                result.LevelType =
                    row.IsNull("LevelType") ? LevelType.None : (LevelType)Convert.ToInt32(row["LevelType"]);
                result.IsVirtualOU = !row.IsNull("IsVirtual") && Convert.ToBoolean(row["IsVirtual"]);
            }
            else
            {
                result.LevelType = LevelType.None;
                result.IsVirtualOU = false;
            }
            return result;
        }

        private DataRow GetDirectoryObject_(DBManager manager, uint pk)
        {
            IQueryBuilder builder = manager.QueryBuilder;

            string tableName = Tables.Mobiledevices.ToString();

            // Selects the device name, its container's DN and that container's PK under the alias
            // ContainerPK, joined through Mobiledevices.DN = Containers.PK.
            ISelect select =
                builder.Select(
                    new[] { builder.ColumnName(string.Format("{0}.{1}", tableName, "Name")), builder.ColumnName(string.Format("{0}.{1}", Tables.Containers.ToString(), "DN")), builder.ColumnName(string.Format("{0}.{1}", Tables.Containers.ToString(), "PK"), "ContainerPK") },
                    new[] { builder.FromClause(tableName), builder.FromClause(Tables.Containers.ToString()) },
                    builder.BinaryPred(BinOperators.And,
                        builder.BinaryPred(BinOperators.Equal, builder.ColumnName(string.Format("{0}.{1}", tableName, "PK")), builder.Value(pk)),
                        builder.BinaryPred(BinOperators.Equal, builder.ColumnName(string.Format("{0}.{1}", tableName, "DN")), builder.ColumnName(string.Format("{0}.{1}", Tables.Containers.ToString(), "PK")))));


            DataTable table = manager.Select(select);
            // A device key with no row, or one whose DN matches no container, gives null.
            // Otherwise the first row is returned.
            if (0 == table.Rows.Count)
            {
                return null;
            }

            return table.Rows[0];
        }
        #endregion
        #region GetAllExtendedHostInfo methods

        private DataTable SelectExtendedHostInfo_(DBManager dbManager, IPredicate where, int limit)
        {
            // The select already fills Domain with an empty string and returns the container DN as
            // LdapPath. Both are needed by SetDomain_ below.
            ISelect select = CreateSelectExtendedHostInfo_
                (dbManager.QueryBuilder,
                 where,
                 limit);

            DataTable table = dbManager.Select(select);

            // add calculated columns
            table.Columns.Add("Encryption", typeof(int));
            // The added columns are not in the select, so every row holds DBNull in them. This
            // gives the table the same column set as other host-info results.
            table.Columns.Add("EffectivePolicyType", typeof(int));
            table.Columns.Add("InspectorEffectivePolicyType", typeof(int));

            table.Columns.Add("SuspensionDurationInMinutes", typeof(int));
            table.Columns.Add("DiscoveryStatus", typeof(int));
            table.Columns.Add("DiscoveryScanRevision", typeof(int));
            table.Columns.Add("Status", typeof(int));

            table.Columns.Add("EncryptionStartedOn", typeof(DateTime));
            table.Columns.Add("EncryptionCompletedOn", typeof(DateTime));
            table.Columns.Add("EffectivePolicyLastUpdate", typeof(DateTime));
            table.Columns.Add("UpdatedMachinePolicyLastUpdate", typeof(DateTime));
            table.Columns.Add("SuspensionStart", typeof(DateTime));
            table.Columns.Add("SuspensionResumed", typeof(DateTime));
            table.Columns.Add("InspectorLastLogSubmissionTime", typeof(DateTime));
            table.Columns.Add("DiscoveryDateOfLastScan", typeof(DateTime));

            // Replaces the empty Domain value with the domain name LdapUtils extracts from each
            // row's container DN.
            foreach (DataRow row in table.Rows)
            {
                SetDomain_(row);
            }

            // This column is added and then dropped, so it is absent from the returned table.
            table.Columns.Remove("SuspensionResumed");
            return table;
        }

        private static void SetDomain_(DataRow row)
        {
            // The as cast turns a DBNull LdapPath into null instead of throwing.
            string ldapPath = row["LdapPath"] as string;

            row["Domain"] =
                LdapUtils.ExtractDomainName(
                    ldapPath);
        }

        private ISelect CreateSelectExtendedHostInfo_(
            IQueryBuilder builder,
            IPredicate where,
            int limit)
        {
            // The join condition between devices and their containers is always present. A
            // caller's predicate, when not null, is ANDed onto it.
            IPredicate mainWhere =
                builder.BinaryPred(BinOperators.Equal,
                    builder.ColumnName(string.Format("{0}.{1}", Tables.Containers.ToString(), "PK")),
                    builder.ColumnName(string.Format("{0}.{1}", Tables.Mobiledevices.ToString(), "DN"))
                    );

            if (null != where)
            {
                mainWhere =
                    builder.BinaryPred(BinOperators.And, mainWhere, where);
            }

            // Device columns are renamed to host-info names: PK becomes HostPKey, Name becomes
            // HostName, container DN becomes LdapPath. Fields with no mobile counterpart are
            // filled with constants, empty strings or the value 1.
            ISelect result =
                builder.Select(
                // SELECT
                new IExpression[]
                {
                    builder.ColumnExpression(builder.Value(1), "HardwareType"),
                    builder.ColumnName(string.Format("{0}.{1}", Tables.Mobiledevices.ToString(), "PK"), "HostPKey"),
                    builder.ColumnExpression(builder.Value(string.Empty), "ShortName"),
                    builder.ColumnName(string.Format("{0}.{1}", Tables.Mobiledevices.ToString(), "Name"), "HostName"),
                    builder.ColumnName("EndpointStatus"),
                    builder.ColumnName("AuthenticationStatus"),
                    builder.ColumnName("SoftwareVersion"),
                    builder.ColumnExpression(builder.Value(string.Empty), "OSInfo"),
                    builder.ColumnName("UserName"),
                    builder.ColumnName("IPAddresses"),
                    builder.ColumnExpression(builder.Value(string.Empty), "Domain"),
                    builder.ColumnName(string.Format("{0}.{1}", Tables.Containers.ToString(), "DN"), "LdapPath"),
                    builder.ColumnExpression(builder.Value(string.Empty), "EffectivePolicyName"),
                    builder.ColumnExpression(builder.Value(string.Empty), "UpdatedMachinePolicyName"),
                    builder.ColumnName("LastActivityTime"),
                    builder.ColumnName("LastLogSubmissionTime"),
                    builder.ColumnName("LastTamperingDate"),
                    builder.ColumnName("ContentInspectionStatus"),
                    builder.ColumnExpression(builder.Value(1), "SuspensionStatus"),
                    builder.ColumnExpression(builder.Value(string.Empty), "EncryptionProgress"),
                    builder.ColumnExpression(builder.Value(string.Empty), "EncryptorMachinePolicyName"),
                    builder.ColumnExpression(builder.Value(string.Empty), "InspectorEffectivePolicyName"),
                    builder.ColumnExpression(builder.Value(string.Empty), "InspectorMachinePolicyName"),
                    builder.ColumnName("SoftwareBuildNumber"),
                    builder.ColumnName("OSName"),
                    builder.ColumnName("OSServicePack"),
                    builder.ColumnExpression(builder.Value(string.Empty), "DiscoveryPolicyName"),
                    builder.ColumnExpression(builder.Value(string.Empty), "SettingsEffectivePolicyName"),
                    builder.ColumnExpression(builder.Value(string.Empty), "SettingsMachinePolicyName"),
                    builder.ColumnName("UnlicensedFeatures"),
                    builder.ColumnName("StatusChangedBy"),
                    builder.ColumnName("StatusChangedDate"),
                    builder.ColumnName("MobilePolicyName")
                },
                new[] { builder.FromClause(Tables.Mobiledevices.ToString()), builder.FromClause(Tables.Containers.ToString()) },
                mainWhere,
                null,
                null,
                limit);

            return result;
        }

        #endregion GetAllExtendedHostInfo methods
        #region SetMobileDeviceInfo methods

        private IColumnAssignment[] GetColumnAssignmentsFromMobileDeviceInfo_(ClientInformation device, IQueryBuilder builder)
        {
            // CheckAndAddColumn_ appends one assignment for each device key present, so a device
            // holding only UserName updates only that column.
            ArrayList columns = this.GetColumnAssignments_(device, builder);
            IColumnAssignment[] result = new IColumnAssignment[columns.Count];
            // Copies into a typed array because UpdateFromValues receives an IColumnAssignment
            // array. An element of another type would make CopyTo throw InvalidCastException.
            columns.CopyTo(result);

            return (result);
        }

        ArrayList GetColumnAssignments_(ClientInformation device, IQueryBuilder builder)
        {
            ArrayList columns = new ArrayList();

            CheckAndAddColumn_(builder, device, "DeviceType", columns, "DeviceType");
            CheckAndAddIntColumn_(builder, device, "AuthenticationMethod", columns, "AuthenticationMethod");
            CheckAndAddIntColumn_(builder, device, "AuthenticationStatus", columns, "AuthenticationStatus");
            CheckAndAddColumn_(builder, device, "UserName", columns, "UserName");
            CheckAndAddColumn_(builder, device, "LastActivityTime", columns, "LastActivityTime");
            CheckAndAddColumn_(builder, device, "UnlicensedFeatures", columns, "UnlicensedFeatures");
            CheckAndAddColumn_(builder, device, "EndpointStatus", columns, "EndpointStatus");
            // The device key Submmision is written to the column LastLogSubmissionTime; the other
            // keys here share their column's name.
            CheckAndAddColumn_(builder, device, "Submmision", columns, "LastLogSubmissionTime");
            CheckAndAddColumn_(builder, device, "OSName", columns, "OSName");
            CheckAndAddColumn_(builder, device, "OSServicePack", columns, "OSServicePack");
            CheckAndAddColumn_(builder, device, "StatusChangedBy", columns, "StatusChangedBy");
            CheckAndAddColumn_(builder, device, "StatusChangedDate", columns, "StatusChangedDate");
            CheckAndAddColumn_(builder, device, "MobilePolicyName", columns, "MobilePolicyName");

            return columns;
        }

        private void GetColumnsAndValuesForMobileDevice_(ClientInformation device, DBManager manager,
                                                         out IList columns, out IList values)
        {
            columns = new ArrayList();
            values = new ArrayList();

            IQueryBuilder builder = manager.QueryBuilder;

            // A fresh GUID is generated for each insert, so inserting the same ClientId twice
            // produces two rows with different GUIDs.
            columns.Add(builder.ColumnName("GUID"));
            values.Add(builder.Value(Guid.NewGuid()));

            columns.Add(builder.ColumnName("Name"));
            // Both Name and ClientId take device.ClientId, which is why the name-based lookups and
            // deletes see the device id as its name.
            values.Add(builder.Value(device.ClientId));

            columns.Add(builder.ColumnName("ClientId"));
            values.Add(builder.Value(device.ClientId));

            columns.Add(builder.ColumnName("DN"));
            // DN is the PK of the container named Mobile Devices, so every inserted device starts
            // in that container.
            values.Add(builder.Value(GetMobileDevicesDN_(manager)));

            columns.Add(builder.ColumnName("EndpointStatus"));
            // New rows always start as UNINSTALLED, whatever status the device object carries.
            // UpdateClient can change it later.
            values.Add(builder.Value((int)EndpointStatuses.UNINSTALLED));	// Uninstalled

            // Optional keys are added as column/value pairs together, which keeps the two lists
            // aligned by index. Absent keys leave both lists unchanged.
            CheckAndAddValue_(device, builder, "DeviceType", "DeviceType", columns, values);
            CheckAndAddValueAsInt_(device, builder, "AuthenticationMethod", "AuthenticationMethod", columns, values);
            CheckAndAddValueAsInt_(device, builder, "AuthenticationStatus", "AuthenticationStatus", columns, values);
            CheckAndAddValue_(device, builder, "UserName", "UserName", columns, values);
            CheckAndAddValue_(device, builder, "IPAddresses", "IPAddresses", columns, values);
            CheckAndAddValue_(device, builder, "LastActivityTime", "LastActivityTime", columns, values);
            CheckAndAddValue_(device, builder, "SoftwareVersion", "SoftwareVersion", columns, values);
            CheckAndAddValue_(device, builder, "Submmision", "LastLogSubmissionTime", columns, values);
            // Keys renamed on insert: BuildNumber goes to SoftwareBuildNumber, AgentType to
            // HostType and Submmision to LastLogSubmissionTime.
            CheckAndAddValue_(device, builder, "BuildNumber", "SoftwareBuildNumber", columns, values);
            CheckAndAddValue_(device, builder, "OSName", "OSName", columns, values);
            CheckAndAddValue_(device, builder, "OSServicePack", "OSServicePack", columns, values);
            CheckAndAddValue_(device, builder, "AgentType", "HostType", columns, values);
        }

        ulong GetMobileDevicesDN_(DBManager manager)
        {
            IQueryBuilder builder = manager.QueryBuilder;

            // Looks up the container PK by the exact name Mobile Devices.
            ISelect select =
                builder.Select(new IColumnName[] { builder.ColumnName("PK") },
                new IFromClause[] { builder.FromClause(Tables.Containers.ToString()) },
                PredicateUtils.CreateEqualsPredicate(builder, "Name", "Mobile Devices"));

            using (DataTable table = manager.Select(select))
            {
                if (0 == table.Rows.Count)
                {
                    // With no such container the insert cannot place the device, so the whole
                    // InsertClient call fails with this exception.
                    throw new Exception("Cannot find mobile DN");
                }

                // When several containers share the name, the first row returned is used.
                return Convert.ToUInt64(table.Rows[0]["PK"]);
            }
        }

        void CheckAndAddValue_(ClientInformation device, IQueryBuilder builder, string mobileKey, string column, IList columns, IList values)
        {
            // Skipping absent keys means omitted columns keep their database defaults on insert.
            if (!device.ContainsKey(mobileKey))
            {
                return;
            }

            columns.Add(builder.ColumnName(column));
            values.Add(builder.Value(device[mobileKey]));
        }

        void CheckAndAddValueAsInt_(ClientInformation device, IQueryBuilder builder, string mobileKey, string column, IList columns, IList values)
        {
            if (!device.ContainsKey(mobileKey))
            {
                return;
            }

            columns.Add(builder.ColumnName(column));
            // The cast unboxes the stored object, so a value boxed as another numeric type, such
            // as long, throws InvalidCastException.
            values.Add(builder.Value((int)device[mobileKey]));
        }

        ClientInformation CreateMobileDeviceFromDataRow_(DataRow row)
        {
            // Convert.ToString turns a DBNull ClientId or UserName into an empty string.
            string deviceId = Convert.ToString(row["ClientId"]);

            string userName = Convert.ToString(row["UserName"]);


            // The result is always tagged as a UAG agent, matching the only agent type
            // InsertClient and UpdateClient accept.
            ClientInformation result = new ClientInformation(deviceId, AgentTypes.UAG);

            result["UserName"] = userName;
            // These casts unbox the column values directly, so a DBNull status throws
            // InvalidCastException.
            result["AuthenticationStatus"] = (AuthenticationStatus)row["AuthenticationStatus"];
            result["EndpointStatus"] = (EndpointStatuses)row["EndpointStatus"];

            return result;
        }
        #endregion SetMobileDeviceInfo methods
        #region Init

        private void Init_()
        {
            // Uses a builder from the factory only to build the cached clause objects; the true
            // result exists only to satisfy the delegate's return type and is discarded.
            dbMgrFactory_.ExecuteDBMethod(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                fromMobileDevices_ = new[] { builder.FromClause(Tables.Mobiledevices.ToString()) };

                allMobileColumns_ = new[]
                {
                    builder.ColumnName("Name".ToString()),
                    builder.ColumnName("ClientId".ToString()), 
                    builder.ColumnName("UserName".ToString()),
                    builder.ColumnName("AuthenticationStatus".ToString()),
                    builder.ColumnName("EndpointStatus".ToString())
                };

                return true;
            });
        }

        #endregion Init
        #endregion Private methods
    }
}
