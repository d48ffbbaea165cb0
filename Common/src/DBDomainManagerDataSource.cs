/*
 * Keeps a database mirror of the directory: containers, groups, users and computers are written
 * during synchronization, read back for lookups, and served or unserved as licensed clients.
 * Synchronization methods take the ILock from SynchronizationLock and run every statement on the
 * DBManager that the lock exposes as State. They first mark rows unsynched, then upsert each
 * object by GUID (users by SID) with Synched set back to true, and leave CleanDeadObjects to
 * delete, relocate or only report whatever stayed unsynched. Other methods borrow one connection
 * per call through the nested DbManagerProvider. Client-level work is forwarded to a fixed list of
 * IDomainDataSource instances, and one IQueryBuilder, several prebuilt statements and a cached
 * containers table are shared across calls.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils.Services;
using Caltavex.Utils.DB;
using Caltavex.Utils.Licensing;
using System.Data;
using Caltavex.Common;
using Caltavex.Common.Domain;
using System.Collections;
using Caltavex.Utils;
using System.Diagnostics;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Exceptions.DB;
using Caltavex.Common.Authentication;
using Caltavex.Utils.Trace;
using Caltavex.Common.Events;

namespace Caltavex
{
    /// <summary>
    /// A data source for the DomainManager service which uses a database
    /// </summary>
    /// <remarks>
    /// <para>The database specified in the object constructor has the following tables:</para>
    /// <para>Id:</para>
    /// <para> *     LastActivityTime: when was the last client activity (either remote requests, local or the domain synchronization) observed </para>
    /// </remarks>
    [Service("DomainDataSource")]
    public class DBDomainManagerDataSource : IDomainManagerDataSource, IDisposable
    {
        /// <summary>
        /// Name of a directory container that UpdateContainers skips, so a container with this name
        /// is never written to the containers table.
        /// </summary>
        private const string LOST_AND_FOUND_CONFIG_NAME = "LostAndFoundConfig";
        /// <summary>
        /// Static readonly rather than const because it is computed with string.Format; the const
        /// it embeds is a compile-time value, so declaring that const further down makes no
        /// difference. The doubled braces survive the first format as {0}, so formatting again with
        /// "Sales" gives "$$$Sales,Not In Domain". CreateVirtualOU and RenameVirtualOU build
        /// virtual OU DNs this way.
        /// </summary>
        private static readonly string VIRTUAL_OU_DN_FORMAT = string.Format("$$${{0}},{0}", NOT_IN_DOMAIN_DN);
        /// <summary>
        /// Named database lock requested by SynchronizationLock through DataLock. DataLock's
        /// failure message reports the wait in seconds, so SYNCHRONIZATION_LOCK_TIMEOUT is a
        /// one-second wait.
        /// </summary>
        private const string SYNCHRONIZATION_LOCK_NAME = "SPSynchronizationLock";
        private const int SYNCHRONIZATION_LOCK_TIMEOUT = 1;
        /// <summary>
        /// Named lock and wait, in seconds, used by GetVirtualOULock for virtual OU changes.
        /// </summary>
        private const string VIRTUAL_OU_LOCK_NAME = "SPVirtualOULock";
        private const int VIRTUAL_OU_LOCK_TIMEOUT = 30;
        /// <summary>
        /// Tail of every virtual OU DN, reached only through VIRTUAL_OU_DN_FORMAT.
        /// </summary>
        private const string NOT_IN_DOMAIN_DN = "Not In Domain";
        /// <summary>
        /// Paths string that NewUserOrComputer_ returns for an object with no row: the Not In
        /// Domain PK followed by the root PK 1. It has the same tail that CreateVirtualOU writes
        /// after a new OU's own PK.
        /// </summary>
        private const string NOT_IN_DOMAIN_PATHS = "2,1";
        /// <summary>
        /// Types string that goes with NOT_IN_DOMAIN_PATHS, one entry per path entry and in the
        /// same order.
        /// </summary>
        private const string NOT_IN_DOMAIN_TYPES = "16,32";
        /// <summary>
        /// PK of the Not In Domain container. The DN column of users, groups and computers holds a
        /// container PK, so DN = 2 places a row there. UpdateComputers relies on DN &gt; 2 to keep
        /// this container and the root (PK 1) out of its unsynch pass.
        /// </summary>
        public const int NOT_IN_DOMAIN_DNPK = 2;

        /// <summary>
        /// Cached result of GetAllContainers_ (PK and DN of the synched containers). It is null
        /// until first requested, and UpdateContainers disposes it and sets it back to null after
        /// any write, so the next GetAllContainers reloads it.
        /// </summary>
        private DataTable containers_;
        /// <summary>
        /// Guards every read and write of containers_, including the dispose-and-clear in
        /// UpdateContainers.
        /// </summary>
        private readonly object containersLock = new object();

        private readonly Tracer tracer_;
        /// <summary>
        /// Query builder taken from a connection during construction. Every statement in this
        /// class, the prebuilt ones included, is built with it.
        /// </summary>
        private readonly IQueryBuilder builder_;
        /// <summary>
        /// Source of every connection used here, whether through DbManagerProvider, DataLock or the
        /// data sources. Dispose disposes it.
        /// </summary>
        private IDBManagerFactory dbMgrFactory_;
        /// <summary>
        /// Optional callback. The three-argument constructors pass null, so each
        /// DeleteNotInDomainClients overload checks it before raising its event.
        /// </summary>
        private readonly SubmitServerEventDelegate submitServerEvent_;

        /// <summary>
        /// Filled by CreateDataSourcesList_ with the computers source first and the mobile-device
        /// source second. Methods that stop at the first matching or succeeding source therefore
        /// try computers first.
        /// </summary>
        private IList<IDomainDataSource> dataSources_;

        /// <summary>
        /// One statement object whose table and predicate UpdateAllUnsynchedQuery_ rewrites on
        /// every call, so it serves containers, groups, users and computers alike.
        /// </summary>
        private IUpdateFromValues updateAllUnsynchedStatement_;
        /// <summary>
        /// Moves unsynched computers that count as served to Not In Domain and marks them synched,
        /// so the cleanup pass keeps them.
        /// </summary>
        private IUpdateFromValues updateServedUnsynchedStatement_;
        /// <summary>
        /// Moves unsynched computers to Not In Domain without touching Synched. CleanDeadObjects
        /// runs it in place of a delete when deleted computers are archived.
        /// </summary>
        private IUpdateFromValues updateUnsynchedComputersStatement_;
        /// <summary>
        /// Marks unsynched local users, whose SID starts with the local-users prefix, as synched so
        /// that cleanup does not delete them.
        /// </summary>
        private IUpdateFromValues updateUnsynchedLocalUsersStmt_;
        /// <summary>
        /// Sets GroupsValid to false. UpdateInvalidateGroupCache_ sets its table on each call.
        /// </summary>
        private IUpdateFromValues updateInvalidateGroupCacheStatement_;
        /// <summary>
        /// Counts unsynched rows. HandleUnsynchedObjects_ retargets its FROM table before each run.
        /// </summary>
        private ISelect selectUnsynchedObjectsCountStatement_;
        /// <summary>
        /// Tracks license seats. The same instance is handed to each data source in
        /// CreateDataSourcesList_.
        /// </summary>
        private ILicenseUsageTracker licenseTracker_;

        /// <summary>
        /// Initializes a new instance of the <see cref="DBDomainManagerDataSource"/> class.
        /// </summary>
        /// <param name="dbMgrFactory">db manager factory</param>
        public DBDomainManagerDataSource(IDBManagerFactory dbMgrFactory,
                                         ILicenseUsageTracker licenseTracker,
                                         IComputersSelectExtender extender)
            : this(dbMgrFactory, licenseTracker, null, extender)
        {
        }

        /// <summary>
        /// Creates a database-backed license tracker that shares this factory and turns feature
        /// names into bits with FeatureNamesToBitMask.
        /// </summary>
        public DBDomainManagerDataSource(IDBManagerFactory dbMgrFactory,
                                         SubmitServerEventDelegate submitServerEvent,
                                         IComputersSelectExtender extender)
            : this(dbMgrFactory,
                   new LicenseUsageDBTracker(FeatureNamesToBitMask, dbMgrFactory),
                   submitServerEvent,
                   extender)
        {
        }

        /// <summary>
        /// Main constructor; every other constructor chains here, directly or through another
        /// overload.
        /// </summary>
        public DBDomainManagerDataSource(IDBManagerFactory dbMgrFactory,
                                         ILicenseUsageTracker licenseTracker,
                                         SubmitServerEventDelegate submitServerEvent,
                                         IComputersSelectExtender extender)
        {
            tracer_ = TracerFactory.GetTracer(typeof(DBDomainManagerDataSource));

            submitServerEvent_ = submitServerEvent;

            dbMgrFactory_ = dbMgrFactory;

            // we need this to create queries
            DBManager dbMgr = dbMgrFactory_.AcquireConnectedDBManager();
            // Only the builder is kept from this connection. It is released right away, so
            // construction does not hold a connection.
            builder_ = dbMgr.QueryBuilder;
            dbMgrFactory_.ReleaseDBManager(dbMgr);

            // Has to be assigned before CreateDataSourcesList_, which passes licenseTracker_ to
            // each data source it creates.
            licenseTracker_ = licenseTracker;

            // The prebuilt statements below all depend on builder_ having been set above.
            CreateDataSourcesList_(extender);
            CreateUpdateAllUnsynchedQuery_();
            CreateUpdateServedUnsynchedQuery_();
            CreateUpdateUnsynchedComputersQuery_();
            CreateUpdateUnsynchedLocalUsersQuery_();
            CreateUpdateInvalidateGroupCacheQuery_();
            CreateSelectUnsynchedObjectsCountQuery_();
        }

        /// <summary>
        /// Convenience overload: a database license tracker and no server-event callback, through
        /// the three-argument constructor.
        /// </summary>
        public DBDomainManagerDataSource(IDBManagerFactory dbMgrFactory,
                                         IComputersSelectExtender extender)
            : this(dbMgrFactory, new LicenseUsageDBTracker(FeatureNamesToBitMask, dbMgrFactory), extender)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resource used by this object
        /// Called by the Service Locator when releasing services
        /// </summary>
        public void Dispose()
        {
            // Each data source is disposed before the factory it was given, since the data sources
            // draw their connections from that factory.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                dataSource.Dispose();
            }
            // no need to call the license tracker dispose, since it uses the same db manager factory

            dbMgrFactory_.Dispose();
        }

        #endregion

        #region IDomainManagerDataSource Members

        public ILock SynchronizationLock
        {
            // Each read creates a new DataLock. It acquires a connection and waits up to one
            // second for the named lock, and if the lock is not granted it throws
            // SOperationAbortedException with E_OPERATION_IN_PROGRESS. The caller owns the result,
            // hands it to the sync methods (which run on its State connection) and must dispose it
            // to release both the lock and the connection.
            get { return new DataLock(dbMgrFactory_, SYNCHRONIZATION_LOCK_NAME, SYNCHRONIZATION_LOCK_TIMEOUT); }
        }

        /// <summary>
        /// Renames Not In Domain computers whose ClientId is not a CLIENT_ID_ placeholder, so that
        /// Name becomes equal to ClientId, and returns the number of rows changed.
        /// </summary>
        public int UpdateNotInDomainNames(ILock syncLock)
        {
            tracer_.Info(">>> Updating not in domain computers to place the client id in the name");

            // For a DataLock, State is the connection that took the lock, so this update runs in
            // the locked session.
            DBManager dbMgr = syncLock.State as DBManager;
            return dbMgr.Update(
                builder_.UpdateFromValues(
                 Tables.Computers.ToString(),
                 new IColumnAssignment[] { builder_.ColumnAssignment("Name", builder_.ColumnName("ClientId")) },
                 PredicateUtils.CombinePredicates(builder_, BinOperators.And, new IPredicate[] {WhereDnEquals_(NOT_IN_DOMAIN_DNPK),
                                       builder_.UnaryPred(UnOperators.Not, PredicateUtils.CreateLikePredicateWithFreeSuffix(builder_, "ClientId", "CLIENT_ID_"))
                     })));
        }

        /// <summary>
        /// Gets all containers from domain - cached
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllContainers(ILock syncLock)
        {
            // The lock makes the null check and the load one step, so concurrent first callers
            // load the table once and all receive the same instance.
            lock (containersLock)
            {
                if (containers_ == null)
                {
                    // Only the first caller's syncLock decides which connection loads the table;
                    // while the cache is set, later calls ignore their argument.
                    containers_ = GetAllContainers_(syncLock);
                }
                return containers_;
            }
        }

        /// <summary>
        /// Updates all the containers in domain
        /// </summary>
        /// <param name="containers">A list of containers</param>
        /// <returns>True iff last time we ran an update, update ended successfully</returns>
        public bool UpdateContainers(IEnumerable<DirectoryObject> containers, ILock syncLock, bool markUnused, bool clearCache)
        {
            tracer_.Info(">>> Updating all containers");

            // These four placeholders are bound into both the insert and the update below. Setting
            // Value before each execution rebinds both statements, so one pair of statements
            // serves every container in the loop.
            IValue dnValue = builder_.Value(null);
            IValue nameValue = builder_.Value(null);
            IValue typeValue = builder_.Value(null);
            IValue guidValue = builder_.Value(null);

            // Runs only when the GUID-keyed update changes no row, that is, for a container GUID
            // not yet stored.
            IInsert insertContainer = builder_.InsertFromValues(Tables.Containers.ToString(), new IColumnName[] {
                builder_.ColumnName("DN"),
                builder_.ColumnName("GUID"),
                builder_.ColumnName("Name"),
                builder_.ColumnName("Type")}, new IValue[] { dnValue, guidValue, nameValue, typeValue});

            // Matching by GUID lets a renamed or moved container keep its PK, so rows pointing at
            // that PK stay valid. The update also sets Synched back to true.
            IUpdateFromValues updateContainer = builder_.UpdateFromValues(Tables.Containers.ToString(),
                                                        new IColumnAssignment[] {
                                                                             builder_.ColumnAssignment("DN", dnValue),
                                                                             builder_.ColumnAssignment("Name", nameValue),
                                                                             builder_.ColumnAssignment("Type", typeValue),
                                                                             builder_.ColumnAssignment("Synched", builder_.Value(true))},
                                                                              builder_.BinaryPred(
                                                                                BinOperators.Equals,
                                                                                builder_.ColumnName("GUID"),
                                                                                guidValue)
                                                        );

            // All statements of this pass run on the connection that holds the synchronization
            // lock.
            DBManager dbMgr = syncLock.State as DBManager;
            // Before the loop, every domain container (LevelType null or 0, not virtual) is marked
            // unsynched. Rows the loop does not touch stay unsynched for CleanDeadObjects, while
            // virtual OUs and level containers keep their flag.
            if (markUnused)
            {
                UpdateAllUnsynchedQuery_(dbMgr, Tables.Containers, WhereFromDomain_());
            }
            tracer_.Info("Updating all rows");
            // Becomes true once any container is written. A DBException on one container is logged
            // and the loop goes on, so the result can be true even though some rows failed.
            bool added = false;
            foreach (DirectoryObject container in containers)
            {
                //Don't insert Lost&Found container to the DNS table, 
                //for Lost&Found configuration and not other special tables.
                if (container.Name == LOST_AND_FOUND_CONFIG_NAME)
                {
                    continue;
                }
                try
                {
                    nameValue.Value = container.Name;
                    dnValue.Value = container.DistinguishedName;
                    typeValue.Value = container.Type.ToString();
                    guidValue.Value = container.Guid;

                    // Update, then insert: zero updated rows means the GUID is new. An existing
                    // GUID is updated in place and keeps its PK.
                    if (dbMgr.Update(updateContainer) == 0)
                    {
                        dbMgr.Insert(insertContainer);
                    }

                    added = true;
                }
                catch (DBException exception)
                {
                    tracer_.Error(exception, "Error updating {0}", container.Name);
                }
            }

            // Nulls PathPKs and Types on domain containers, so ExtractDominInfo_ reports null
            // paths and types for their objects until they are written again. Virtual and level
            // containers keep theirs.
            if (clearCache)
            {
                tracer_.Info("Clearing container cache");
                IUpdateFromValues updateQuery = builder_.UpdateFromValues(Tables.Containers.ToString(),
                                    new IColumnAssignment[] {
                                            builder_.ColumnAssignment("PathPKs", builder_.Value(null)),
                                            builder_.ColumnAssignment("Types", builder_.Value(null))},
                                    WhereFromDomain_());
                dbMgr.Update(updateQuery);
            }

            // The cached table is dropped only when something was written. The next
            // GetAllContainers then reloads it with the new PKs.
            if (added)
            {
                // reset the containers cache
                lock (containersLock)
                {
                    if (containers_ != null)
                    {
                        // remove old containers and the cache
                        containers_.Dispose();
                        containers_ = null;
                    }
                }
            }
            tracer_.Info("<<< Done updating all containers");
            return added;
        }

        /// <summary>
        /// Updates a container
        /// </summary>
        /// <param name="containerID">id of the container to update</param>
        /// <param name="containerName">name of the container</param>
        /// <param name="dnName">if for a container containerName is expected to be in format $$${ContainerName},dnName than 
        ///        replacementStr mua be set to $$${ContainerName} and replacementValue to ContainerName, otherwise let it be null</param>
        public void UpdateContainer(uint containerID, string containerName, string dnName)
        {
            // A null or empty dnName changes only Name. Otherwise Name and DN are both set on the
            // container with this PK.
            IValue containerNameValue = builder_.Value(containerName);
            IValue dnValue = builder_.Value(dnName);

            IUpdate updateContainer;

            if (!string.IsNullOrEmpty(dnName))
                updateContainer = builder_.UpdateFromValues(Tables.Containers.ToString(),
                                                            new IColumnAssignment[] {
                                                                             builder_.ColumnAssignment("Name", containerNameValue),
                                                                             builder_.ColumnAssignment("DN", dnValue)},
                                                            WherePkEquals_(containerID));
            else
                updateContainer = builder_.UpdateFromValues(Tables.Containers.ToString(),
                                                            new IColumnAssignment[] {
                                                                             builder_.ColumnAssignment("Name", containerNameValue),},
                                                            WherePkEquals_(containerID));

            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                // Zero updated rows means no container has this PK; this is reported as
                // E_UPDATE_NAME.
                if (provider.DBMgr.Update(updateContainer) == 0)
                {
                    throw new SOperationAbortedException(Errors.E_UPDATE_NAME, "Could not find the container with the id {0}", containerID);
                }
            }

        }

        /// <summary>
        /// Updates all the groups in domain
        /// </summary>
        /// <param name="groups">A list of groups</param>
        /// <returns>True iff last time we ran an update, update ended successfully</returns>
        public bool UpdateGroups(IEnumerable<DirectoryObject> groups, DataTable containers, ILock syncLock, bool markUnused)
        {
            tracer_.Info(">>> Updating all groups");

            // note that updating all the rows instead is slower for incremental synchronizations

            IValue nameValue = builder_.Value(null);
            // Shared placeholders, rebound for each group, as in UpdateContainers.
            IValue dnValue = builder_.Value(null);
            IValue sidValue = builder_.Value(null);
            IValue descriptionValue = builder_.Value(null);
            IValue guidValue = builder_.Value(null);

            IInsert insertGroup = builder_.InsertFromValues(Tables.Groups.ToString(), new IColumnName[] {
                builder_.ColumnName("Name"),
                builder_.ColumnName("GUID"),
                builder_.ColumnName("DN"),
                builder_.ColumnName("SID"),
                builder_.ColumnName("Description")
            }, new IValue[] { nameValue, guidValue, dnValue, sidValue, descriptionValue});

            // GUID-keyed update that also sets Synched. The insert runs only when this update
            // touches nothing.
            IUpdateFromValues updateGroup = builder_.UpdateFromValues(Tables.Groups.ToString(),
                                                        new IColumnAssignment[] {
                                                                             builder_.ColumnAssignment("Name", nameValue),
                                                                             builder_.ColumnAssignment("DN", dnValue),
                                                                             builder_.ColumnAssignment("SID", sidValue),
                                                                             builder_.ColumnAssignment("Description", descriptionValue),
                                                                             builder_.ColumnAssignment("Synched", builder_.Value(true))},
                                                                              builder_.BinaryPred(
                                                                                BinOperators.Equals,
                                                                                builder_.ColumnName("GUID"),
                                                                                guidValue)
                                                       );

            DBManager dbMgr = syncLock.State as DBManager;
            if (markUnused)
            {
                // All groups are marked unsynched, with no filter, before the loop re-marks the
                // ones the directory returned.
                UpdateAllUnsynchedQuery_(dbMgr, Tables.Groups, null);
            }
            tracer_.Info("Updating all rows");
            bool added = false;
            foreach (DirectoryObject group in groups)
            {
                try
                {
                    nameValue.Value = group.Name;
                    // DN stores the PK of the group's container, found in the containers table
                    // that was passed in. A DN missing from that table gives NOT_IN_DOMAIN_DNPK,
                    // so the group lands in Not In Domain.
                    dnValue.Value = GetDNPK_(group, containers);
                    sidValue.Value = group.SID;
                    descriptionValue.Value = group.Description;
                    guidValue.Value = group.Guid;

                    if (dbMgr.Update(updateGroup) == 0)
                    {
                        dbMgr.Insert(insertGroup);
                    }

                    added = true;
                }
                catch (DBException exception)
                {
                    tracer_.Error(exception, "Error updating {0}", group.Name);
                }
            }

            tracer_.Info("<<< Done updating all groups");
            // As in UpdateContainers, true means at least one group was written, not that every
            // group was.
            return added;
        }

        /// <summary>
        /// Updates all the users in domain
        /// </summary>
        /// <param name="users">A list of users</param>
        /// <returns>True iff last time we ran an update, update ended successfully</returns>
        public bool UpdateUsers(IEnumerable<DirectoryObject> users, DataTable containers, ILock syncLock, bool markUnused, out int totalUsersNumber)
        {
            tracer_.Info(">>> Updating all users");

            // note that updating all the rows instead is slower for incremental synchronizations
            totalUsersNumber = 0;

            IValue nameValue = builder_.Value(null);
            IValue dnValue = builder_.Value(null);
            IValue fulldnValue = builder_.Value(null);
            IValue guidValue = builder_.Value(null);
            IValue netBiosValue = builder_.Value(null);
            IValue sidValue = builder_.Value(null);
            IValue userIdValue = builder_.Value(null);
            IValue actualNetBiosNameValue = builder_.Value(null);
            // Type value written on every translation-cache row this method adds; one value object
            // is reused for all of them.
            IValue typeValue = builder_.Value(2u);

            IInsert insertUser = builder_.InsertFromValues(Tables.Users.ToString(), new IColumnName[] {
                builder_.ColumnName("Name"),
                builder_.ColumnName("GUID"),
                builder_.ColumnName("DN"),
                builder_.ColumnName("FullDN"),
                builder_.ColumnName("NetBiosName"),
                builder_.ColumnName("SID"),
                builder_.ColumnName("UserId"),
                builder_.ColumnName("ActualNetBiosName")
            }, new IValue[] { nameValue, guidValue, dnValue, fulldnValue, netBiosValue, sidValue, userIdValue, actualNetBiosNameValue});

            // Users are matched by SID, not by GUID, so a user whose GUID changed but whose SID
            // did not keeps the same row and PK.
            IUpdateFromValues updateUser = builder_.UpdateFromValues(Tables.Users.ToString(),
                                                    new IColumnAssignment[] {
                                                    builder_.ColumnAssignment("Name", nameValue),
                                                    builder_.ColumnAssignment("DN", dnValue),
                                                    builder_.ColumnAssignment("FullDN", fulldnValue),
                                                    builder_.ColumnAssignment("Synched", builder_.Value(true)),
                                                    builder_.ColumnAssignment("NetBiosName", netBiosValue),
                                                    builder_.ColumnAssignment("SID", sidValue),
                                                    builder_.ColumnAssignment("ActualNetBiosName", actualNetBiosNameValue)},
                                                    builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("SID"), sidValue)
                                                    );
            
            // Sets UserId only on the row with this SID when it carries neither
            // AuthenticationToken nor PkiToken, so users that already hold a token keep their
            // UserId.
            IUpdate updateUserIdToSid =
                builder_.UpdateFromValues(Tables.Users.ToString(),
                                          new IColumnAssignment[] { builder_.ColumnAssignment("UserId", userIdValue) },
                                          builder_.BinaryPred(BinOperators.And,
                                                              builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("SID"), sidValue),
                                                              builder_.BinaryPred(BinOperators.And,
                                                                                  builder_.UnaryPred(UnOperators.IsNull, builder_.ColumnName("AuthenticationToken")),
                                                                                  builder_.UnaryPred(UnOperators.IsNull, builder_.ColumnName("PkiToken")))));
                    
            DBManager dbMgr = syncLock.State as DBManager;

            // Every user is marked unsynched before the loop. Local users that the directory does
            // not return are re-marked at the end.
            if (markUnused)
            {
                UpdateAllUnsynchedQuery_(dbMgr, Tables.Users, null);
            }
            tracer_.Info("Updating all rows");
            bool added = false;
            foreach (DirectoryObject user in users)
            {
                // Null entries are skipped without being counted.
                if (user == null)
                    continue;

                try
                {
                    totalUsersNumber++;
                    nameValue.Value = user.Name;
                    dnValue.Value = GetDNPK_(user, containers);
                    fulldnValue.Value = user.FullDistinguishedName;
                    guidValue.Value = user.Guid;
                    // Both NetBIOS name columns are passed through DataUtils.GetSafeName before
                    // they are stored.
                    netBiosValue.Value = DataUtils.GetSafeName(user.NetBiosName);
                    sidValue.Value = user.SID;
                    // Placeholder user ID is USER_ID_ plus the name, so user jdoe gives
                    // USER_ID_jdoe. The insert writes it for new rows and updateUserIdToSid writes
                    // it for token-less existing rows.
                    userIdValue.Value = "USER_ID_" + user.Name;
                    actualNetBiosNameValue.Value = DataUtils.GetSafeName(user.ActualNetBiosName);

                    if (dbMgr.Update(updateUser) == 0)
                    {
                        dbMgr.Insert(insertUser);
                    }

                    // Runs after the upsert, so the row with this SID exists by the time its
                    // UserId is set.
                    dbMgr.Update(updateUserIdToSid);
                    List<IInsert> insertTranslations = new List<IInsert>();
                    // The From side is lowercased to match GetCachedTranslatedName, which
                    // lowercases its lookup key before searching.
                    foreach (DirectoryObject.TranslationCacheEntry entry in user.TranslationCacheEntries)
                    {
                        insertTranslations.Add(builder_.InsertFromValues(Tables.TranslationCache.ToString(), new IColumnName[] {
                            builder_.ColumnName("TranslateFrom"),
                            builder_.ColumnName("TranslateTo"),
                            builder_.ColumnName("Type")
                        }, new IValue[] { builder_.Value(entry.From.ToLower()), builder_.Value(entry.To), typeValue }));
                    }

                    // All of this user's translation entries go in one bulk insert. A DBException
                    // here is caught by the surrounding handler, and the user row written above
                    // stays.
                    dbMgr.Insert(builder_.BulkInsert(insertTranslations));

                    added = true;
                }
                catch (DBException exception)
                {
                    tracer_.Error(exception, "Error updating {0}", user.Name);
                }
            }

            // Local users left unsynched are set back to synched, so that CleanDeadObjects does
            // not delete users that exist only locally.
            if (markUnused)
            {
                tracer_.Info("Marking all served users that we not present in the domain controller as synched so that they will not be delete.");
                dbMgr.Update(updateUnsynchedLocalUsersStmt_);
            }
            tracer_.Info("<<< Done updating all users");
            return added;
        }

        /// <summary>
        /// Updates all the computers in domain
        /// </summary>
        /// <param name="computers">A list of computers</param>
        /// <returns>True iff last time we ran an update, update ended successfully</returns>
        public bool UpdateComputers(IEnumerable<DirectoryObject> computers, DataTable containers, ILock syncLock, bool markUnused, out int totalComputersNumber)
        {
            tracer_.Info(">>> Updating all computers");

            // note that updating all the rows instead is slower for incremental synchronizations
            totalComputersNumber = 0;
            // Shared placeholders, rebound for each computer and used by the insert, the GUID
            // update and the ClientId refresh.
            IValue nameValue = builder_.Value(null);
            IValue dnValue = builder_.Value(null);
            IValue fulldnValue = builder_.Value(null);
            IValue guidValue = builder_.Value(null);
            IValue accessibleValue = builder_.Value(null);
            IValue clientIdValue = builder_.Value(null);

            IInsert insertComputer = builder_.InsertFromValues(Tables.Computers.ToString(), new IColumnName[] {
                builder_.ColumnName("Name"),
                builder_.ColumnName("GUID"),
                builder_.ColumnName("DN"),
                builder_.ColumnName("FullDN"),
                builder_.ColumnName("AccessibleName"),
                builder_.ColumnName("ClientId")
            }, new IValue[] { nameValue, guidValue, dnValue, fulldnValue, accessibleValue, clientIdValue});

            // GUID-keyed update of name, location and Synched, used when no row was adopted by
            // name first.
            IUpdateFromValues updateComputer = builder_.UpdateFromValues(Tables.Computers.ToString(),
                                                        new IColumnAssignment[] {
                                                        builder_.ColumnAssignment("Name", nameValue),
                                                        builder_.ColumnAssignment("DN", dnValue),
                                                        builder_.ColumnAssignment("FullDN", fulldnValue),
                                                        builder_.ColumnAssignment("AccessibleName", accessibleValue),
                                                        builder_.ColumnAssignment("Synched", builder_.Value(true))},
                                                        builder_.BinaryPred(
                                                        BinOperators.Equals,
                                                        builder_.ColumnName("GUID"),
                                                        guidValue)
                                                        );

            // Refreshes the placeholder to CLIENT_ID_ plus the current name. It only touches the
            // GUID's row when that row has no AuthenticationToken and its ClientId still matches
            // the CLIENT_ID_ pattern, so a served client's real ID is never rewritten. Example:
            // after a rename to PC9 the placeholder becomes CLIENT_ID_PC9.
            IUpdateFromValues updateClientId = builder_.UpdateFromValues(Tables.Computers.ToString(),
                                                new IColumnAssignment[] { builder_.ColumnAssignment("ClientId", clientIdValue) },
                                                PredicateUtils.CombinePredicates(builder_, BinOperators.And, new IPredicate[]{
                                                    builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("GUID"), guidValue),
                                                    builder_.UnaryPred(UnOperators.IsNull, builder_.ColumnName("AuthenticationToken")),
                                                    PredicateUtils.CreateLikePredicateWithFreeSuffix(builder_, "ClientId", "CLIENT_ID_")
                                                }));

            DBManager dbMgr = syncLock.State as DBManager;

            if (markUnused)
            {
                // Only rows outside the root and Not In Domain (DN > 2) whose FullDN is not empty
                // are marked unsynched. Not In Domain rows and rows with an empty FullDN, which
                // WhereUnderVirtualOU_ treats as under a virtual OU, keep their flag.
                UpdateAllUnsynchedQuery_(dbMgr, Tables.Computers,
                                         builder_.BinaryPred(BinOperators.And,
                                                             builder_.BinaryPred(BinOperators.GreaterThan, builder_.ColumnName("DN"), builder_.Value(NOT_IN_DOMAIN_DNPK)),
                                                             builder_.BinaryPred(BinOperators.NotEquals, builder_.ColumnName("FullDN"), builder_.Value(string.Empty))));
            }
            tracer_.Info("Updating all rows");
            bool added = false;
            foreach (DirectoryObject computer in computers)
            {
                try
                {
                    // Counted before any statement runs, so computers that later fail are
                    // included.
                    totalComputersNumber++;
                    nameValue.Value = computer.Name;
                    dnValue.Value = GetDNPK_(computer, containers);
                    fulldnValue.Value = computer.FullDistinguishedName;
                    accessibleValue.Value = computer.AccessibleName;
                    guidValue.Value = computer.Guid;
                    // Placeholder client ID: computer PC1 gives CLIENT_ID_PC1.
                    clientIdValue.Value = "CLIENT_ID_" + computer.Name;


                    try
                    {
                        // First tries to take over a row that has the same Name but a different
                        // GUID, writing the directory GUID, location and Synched into it. This
                        // keeps a machine whose directory GUID changed on its existing row instead
                        // of creating a second one.
                        IUpdateFromValues updateComputerByName =
                            builder_.UpdateFromValues(Tables.Computers.ToString(),
                                                new IColumnAssignment[] {
                                                    builder_.ColumnAssignment("GUID", guidValue),
                                                    builder_.ColumnAssignment("DN", dnValue),
                                                    builder_.ColumnAssignment("FullDN", fulldnValue),
                                                    builder_.ColumnAssignment("AccessibleName", accessibleValue),
                                                    builder_.ColumnAssignment("Synched", builder_.Value(true))},
                                                PredicateUtils.CombinePredicates(builder_, BinOperators.And, new IPredicate[]{
                                                    builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("Name"), nameValue),
                                                    builder_.BinaryPred(BinOperators.NotEquals, builder_.ColumnName("GUID"), guidValue)
                                                }));

                        // When a row was taken over by name, the GUID update and the ClientId
                        // refresh are both skipped for this computer.
                        if (dbMgr.Update(updateComputerByName) != 0)
                        {
                            tracer_.Info(@"Existing record for machine ""{0}"" was found. 
                                The record was updated with the following info:
                                GUID: {1}
                                DN: {2}", computer.Name, computer.Guid, computer.FullDistinguishedName);
                            // last update was successfully
                            added = true;
                            continue;
                        }
                    }
                    catch (DBException)
                    {
                        // Reached when the by-name update throws a DBException. The fallback first
                        // counts the rows that already hold this GUID.
                        tracer_.Warning(@"Couldn't update machine record ""{0}"" GUID: {1}. Existing record will be updated if exists.",
                            computer.Name, computer.Guid);
                        IQueryBuilder queryBuilder = builder_;
                        IFromTable[] fromTable = new IFromTable[] { builder_.FromClause(Tables.Computers.ToString()) };
                        ISelect computerCountByGuidSelect =
                            queryBuilder.Select(
                                    new IExpression[] { builder_.FuncCount(builder_.ColumnName("PK")) },
                                    fromTable, builder_.BinaryPred(BinOperators.Equals,
                                                                   builder_.ColumnName("GUID"),
                                                                   guidValue),
                                    null, null
                                );

                        // A null or DBNull count skips this computer. A count of zero skips it
                        // too, so nothing is written for it in this pass.
                        object result = dbMgr.ExecuteScalar(computerCountByGuidSelect);
                        if (result == null || result is DBNull)
                        {
                            tracer_.Warning("Couldn't check for duplicate records for machine GUID {0}", computer.Guid.ToString());
                            continue;
                        }

                        int computerCount = Convert.ToInt32(result);

                        if (computerCount == 0)
                        {
                            tracer_.Warning("Machine record with duplicate GUID {0} wasn't found.", computer.Guid.ToString());
                            continue;
                        }

                        // Deletes only Not In Domain rows that share the name but not the GUID.
                        // The row that holds the GUID is kept and updated just below.
                        IDelete deleteQuery =
                            builder_.DeleteWhere(Tables.Computers.ToString(),
                                            PredicateUtils.CombinePredicates(builder_, BinOperators.And, new IPredicate[]
                                                {
                                                    builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("Name"), nameValue),
                                                    builder_.BinaryPred(BinOperators.NotEquals, builder_.ColumnName("GUID"), guidValue),
                                                    WhereDnEquals_(NOT_IN_DOMAIN_DNPK)
                                                })
                                        );
                        //try to delete removed computer
                        if (dbMgr.Delete(deleteQuery) != 0)
                        {
                            tracer_.Warning(@"Deleted ""not in domain"" duplicate machine ""{0}"" ", computer.Name);
                        }


                        // now updating by GUID
                        IUpdateFromValues updateByGuid = builder_.UpdateFromValues(Tables.Computers.ToString(),
                                                new IColumnAssignment[] { 
                                                    builder_.ColumnAssignment("ClientId", nameValue),
                                                    builder_.ColumnAssignment("DN", dnValue),
                                                    builder_.ColumnAssignment("FullDN", fulldnValue),
                                                    builder_.ColumnAssignment("Name", nameValue),
                                                    builder_.ColumnAssignment("AccessibleName", accessibleValue),
                                                    builder_.ColumnAssignment("Synched", builder_.Value(true))},
                                                builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("GUID"), guidValue));
                        // Brings the row holding this GUID up to date with name, location and
                        // Synched, and counts the computer as written.
                        dbMgr.Update(updateByGuid);

                        tracer_.Info(@"Duplicate domain machine ""{0}"" was found. 
                            The record was updated with the following info:
                            GUID: {1}
                            DN: {2}", computer.Name, computer.Guid, computer.FullDistinguishedName);
                        added = true;
                        continue;
                    }

                    // Neither name nor GUID matched. HandleNotFoundGuids_ either takes over a Not
                    // In Domain row by client ID or runs the prebuilt insert, whose placeholders
                    // are already bound above.
                    if (dbMgr.Update(updateComputer) == 0)
                    {
                        // dnValue.Value holds a container PK or NOT_IN_DOMAIN_DNPK as an object;
                        // it is turned into a string for the statement HandleNotFoundGuids_
                        // builds.
                        HandleNotFoundGuids_(dbMgr, computer.Name, dnValue.Value.ToString(),
                            computer.FullDistinguishedName, computer.AccessibleName, computer.Guid.ToString(), insertComputer);
                    }

                    // Runs after an insert as well, so a newly inserted row's placeholder is
                    // refreshed by the same rule.
                    dbMgr.Update(updateClientId);
                    added = true;
                }
                catch (DBException exception)
                {
                    tracer_.Error(exception, "Error updating {0}", computer.Name);
                }
            }

            // Served computers the directory no longer returned are moved to Not In Domain and
            // marked synched, so that cleanup keeps them.
            if (markUnused)
            {
                tracer_.Info("Setting all Not In Domain computers");
                dbMgr.Update(updateServedUnsynchedStatement_);
            }


            tracer_.Info("<<< Done updating all computers");
            return added;
        }

        /// <summary>
        /// Writes one directory computer on its own connection, going through HandleNotFoundGuids_
        /// so a matching Not In Domain row is reused before anything is inserted. Returns true on
        /// success and false after logging a DBException. Unlike UpdateComputers, the ClientId
        /// bound for insert is the bare name, without the CLIENT_ID_ prefix.
        /// </summary>
        private bool InsertComputer_(DirectoryObject computer, DataTable containers)
        {
            IValue nameValue = builder_.Value(null);
            IValue dnValue = builder_.Value(null);
            IValue fulldnValue = builder_.Value(null);
            IValue guidValue = builder_.Value(null);
            IValue accessibleValue = builder_.Value(null);
            IValue clientIdValue = builder_.Value(null);

            IInsert insertComputer = builder_.InsertFromValues(Tables.Computers.ToString(), new IColumnName[] {
                builder_.ColumnName("Name"),
                builder_.ColumnName("GUID"),
                builder_.ColumnName("DN"),
                builder_.ColumnName("FullDN"),
                builder_.ColumnName("AccessibleName"),
                builder_.ColumnName("ClientId")
            }, new IValue[] { nameValue, guidValue, dnValue, fulldnValue, accessibleValue, clientIdValue });

            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                try
                {
                    nameValue.Value = computer.Name;
                    dnValue.Value = GetDNPK_(computer, containers);
                    fulldnValue.Value = computer.FullDistinguishedName;
                    accessibleValue.Value = computer.AccessibleName;
                    guidValue.Value = computer.Guid;
                    clientIdValue.Value = computer.Name;

                    // The insert statement's placeholders are bound above, before
                    // HandleNotFoundGuids_ may run it.
                    HandleNotFoundGuids_(provider.DBMgr, computer.Name, dnValue.Value.ToString(),
                        computer.FullDistinguishedName, computer.AccessibleName, computer.Guid.ToString(), insertComputer);

                    return true;
                }
                catch (DBException exception)
                {
                    tracer_.Error(exception, "Error inserting {0}", computer.Name);
                }
            }
            return false;
        }

        /// <summary>
        /// Cleans objects that do not appear in the latest domain sync
        /// </summary>
        /// <param name="keepDeadObjectsTypes">All objects with type which appears here, will not be deleted, but served when needed</param>
        public void CleanDeadObjects(ILock syncLock, DirectoryObject.ObjectType keepDeadObjectsTypes, bool doNotArchiveDeleted)
        {
            // Tables are handled in a fixed order: computers, users, groups, then containers. All
            // work runs on the lock's connection.
            DBManager dbMgr = syncLock.State as DBManager;
            // For a type flagged to keep, HandleUnsynchedObjects_ only counts the dead rows and
            // reports them to the event log; nothing is deleted.
            if ((keepDeadObjectsTypes & DirectoryObject.ObjectType.Computer) != 0)
            {
                HandleUnsynchedObjects_(dbMgr, Tables.Computers, DirectoryObject.ObjectType.Computer);
            }
            else
            {
                // Computers are deleted outright only when archiving is turned off. Otherwise they
                // are moved to Not In Domain and keep Synched false.
                if (doNotArchiveDeleted)
                {
                    DeleteUnsynched_(dbMgr, Tables.Computers);
                }
                else
                {
                    dbMgr.Update(updateUnsynchedComputersStatement_);
                }
            }
            if ((keepDeadObjectsTypes & DirectoryObject.ObjectType.User) != 0)
            {
                HandleUnsynchedObjects_(dbMgr, Tables.Users, DirectoryObject.ObjectType.User);
            }
            else
            {
                // Users have no archive path: unsynched users are deleted unless their type is
                // kept.
                DeleteUnsynched_(dbMgr, Tables.Users);
            }
            if ((keepDeadObjectsTypes & DirectoryObject.ObjectType.Group) != 0)
            {
                HandleUnsynchedObjects_(dbMgr, Tables.Groups, DirectoryObject.ObjectType.Group);
            }
            else
            {
                DeleteUnsynched_(dbMgr, Tables.Groups);
            }
            if ((keepDeadObjectsTypes & DirectoryObject.ObjectType.Container) != 0)
            {
                HandleUnsynchedObjects_(dbMgr, Tables.Containers, DirectoryObject.ObjectType.Container);
            }
            else
            {
                DeleteUnsynched_(dbMgr, Tables.Containers);
            }
        }

        public void InvalidateGroupCache(ILock syncLock)
        {
            // Sets GroupsValid to false on every computer row and every user row, with no filter.
            // GetInfoFor* then reports groupsValid false until CalculateAndUpdateGroups_ runs
            // again for that row.
            DBManager dbMgr = syncLock.State as DBManager;
            UpdateInvalidateGroupCache_(dbMgr, Tables.Computers);
            UpdateInvalidateGroupCache_(dbMgr, Tables.Users);
        }

        /// <summary>
        /// Gets info in a container
        /// </summary>
        /// <param name="objectID">ID of the container to find info on</param>
        /// <param name="dn">DN of the container</param>
        /// <param name="paths">path PKs of the container</param>
        public void GetInfoForContainer(uint objectID, out string dn, out string paths)
        {
            DataRow row;
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                // The connection is returned as soon as the row has been read; the extraction
                // below needs no database.
                row = SelectContainerDomainInfo_(objectID, provider.DBMgr);
            }

            // the item is not a container
            if (row == null)
            {
                // An unknown PK gives empty strings, not nulls.
                paths = string.Empty;
                dn = string.Empty;
                return;
            }

            // Convert.ToString maps DBNull to an empty string, so a container whose PathPKs is
            // null also returns an empty paths string.
            paths = ExtractContainerPaths_(row, out dn);
        }

        /// <summary>
        /// Gets an array of PKs for a specific container name
        /// </summary>
        /// <param name="containerName">container name</param>
        /// <returns>an array of PKs</returns>
        public uint[] GetContainerPKs(string containerName)
        {
            // Defaults to searching every container, virtual or not.
            return GetContainerPKs(containerName, false);
        }

        /// <summary>
        /// Gets an array of PKs for a specific container name
        /// </summary>
        /// <param name="containerName">container name</param>
        /// <param name="virtualOuOnly">filter the result to virtual organizational units only</param>
        /// <returns>an array of PKs</returns>
        public uint[] GetContainerPKs(string containerName, bool virtualOuOnly)
        {
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                // Returns null, not an empty array, when no container has this name. Several
                // containers can share one name, so more than one PK can come back.
                return SelectContainerIdByName_(containerName, virtualOuOnly, provider.DBMgr);
            }
        }

        public void GetContainerChildren(uint pk, out uint[] paths)
        {
            // Reads the container's DN, then returns the PKs of every container whose DN contains
            // it anywhere, the container itself included. Both queries share one connection.
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                string dn = SelectDnFromContainer_(pk, provider.DBMgr);
                SelectPathsByDn_(dn, provider.DBMgr, out paths);
            }
        }

        /// <summary>
        /// Gets info for a user
        /// </summary>
        /// <param name="name">The domain user's name</param>
        /// <param name="fullDn">The full distinguished name of the user</param>
        /// <param name="dn">The container DN of the user</param>
        /// <param name="dnPk">The container ID of the user</param>
        /// <param name="types">The containers types array representation</param>
        /// <param name="paths">The containers IDs array representation</param>
        /// <returns>The ID of the current user or 0 if it is a new user</returns>
        public uint GetInfoForUserBySID(string name, out string fullDn, out string dn,
                                        out uint dnPk, out string pathsString, out string typesString,
                                        out string groupsString, out bool groupsValid)
        {
            DataRow row;
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                // The name argument is compared with the SID column, not with any name column.
                row = SelectUserDomainInfoBySID_(name, provider.DBMgr);
            }

            // this is a new user
            if (row != null)
            {
                // A found row yields its PK and location; a missing one falls through to the Not
                // In Domain defaults with PK 0.
                return ExtractDominInfo_(row, out fullDn, out dn, out dnPk, out pathsString, out typesString, out groupsString, out groupsValid);
            }
            return NewUserOrComputer_(out fullDn, out dn, out dnPk, out pathsString, out typesString, out groupsString, out groupsValid);
        }

        /// <summary>
        /// Gets info for a user
        /// </summary>
        /// <param name="name">The domain user's name</param>
        /// <param name="fullDn">The full distinguished name of the user</param>
        /// <param name="dn">The container DN of the user</param>
        /// <param name="dnPk">The container ID of the user</param>
        /// <param name="paths">all dnPks of the path (dnPks of the parent folders)</param>
        /// <param name="types">all the types of the user's folder path</param>
        /// <param name="groups">all the groups the user belongs to, as sidPks</param>
        /// <returns>The ID of the current user or 0 if it is a new user</returns>
        public uint GetInfoForUser(string name, out string fullDn, out string dn, out uint dnPk, out string paths, out string types, out string groups, out bool groupsValid)
        {
            DataRow row;
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                // The name is matched against Name, NetBiosName or ActualNetBiosName with no
                // Synched filter, and the first joined row is used.
                row = SelectUserDomainInfo_(name, provider.DBMgr);
            }

            // this is a new user
            if (row == null)
            {
                // A user with no row gets PK 0 and the Not In Domain location, paths and types.
                return NewUserOrComputer_(out fullDn, out dn, out dnPk, out paths, out types, out groups, out groupsValid);
            }
            return ExtractDominInfo_(row, out fullDn, out dn, out dnPk, out paths, out types, out groups, out groupsValid);
        }


        ///<summary>
        ///Gets info for a computer
        ///</summary>
        ///<param name="name">The computer's name</param>
        ///<param name="fullDn">The full distinguished name of the computer</param>
        ///<param name="dn">The container DN of the computer</param>
        ///<param name="dnPk">The container ID of the computer</param>
        ///<param name="types">The containers types array representation</param>
        ///<param name="paths">The containers IDs array representation</param>
        ///<param name="groups">all the groups the user belongs to, as sidPks</param>
        ///<returns>The ID of the current computer or 0 if it is a new computer</returns>
        public uint GetInfoForComputer(string name, out string fullDn, out string dn, out uint dnPk, out string paths, out string types, out string groups, out bool groupsValid)
        {
            DataRow row;
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                // Only synched computers are matched by Name, so an unsynched row is treated as a
                // new computer and gets the Not In Domain defaults.
                row = SelectComputerDomainInfo_(name, provider.DBMgr);
            }

            // this is a new user
            if (row == null)
            {
                return NewUserOrComputer_(out fullDn, out dn, out dnPk, out paths, out types, out groups, out groupsValid);
            }
            return ExtractDominInfo_(row, out fullDn, out dn, out dnPk, out paths, out types, out groups, out groupsValid);
        }

        ///<summary>
        ///Calculates the container string and update it according to pk
        ///</summary>
        ///<param name="dnPk">The user's dn</param>
        ///<param name="elements">All the parent nodes</param>
        ///<param name="paths">all dnPks of the path (dnPks of the parent folders)</param>
        ///<param name="types">all the parent nodes types</param>
        public void CalculateAndUpdatePaths(uint dnPk, IList elements, out uint[] paths, out uint[] types)
        {
            // Each element becomes a query value and is compared with the DN column of the
            // containers table.
            IList values = ConvertToValues_(builder_, elements);
            IExpression pksValue = builder_.Set(values);

            // Selects PK and Type of the matching containers, highest PK first.
            ISelect pathsQuery =
                builder_.Select(new IColumnName[] { builder_.ColumnName("PK"), builder_.ColumnName("Type") },
                                new IFromClause[] {
                                    builder_.FromClause(Tables.Containers.ToString())
                                },
                                builder_.BinaryPred(BinOperators.In, builder_.ColumnName("DN"), pksValue),
                                new IOrderBy[] { builder_.OrderBy(builder_.ColumnName("PK"), SortTypes.DESCENDING) },
                                null);

            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                DataTable table = provider.DBMgr.Select(pathsQuery);

                // create path array
                paths = new uint[table.Rows.Count + 1];
                // Each array has one slot more than there are matched rows; the last slot holds
                // the root.
                string[] pathsStrings = new string[table.Rows.Count + 1];
                types = new uint[table.Rows.Count + 1];
                string[] typesStrings = new string[table.Rows.Count + 1];
                for (int i = 0; i < table.Rows.Count; ++i)
                {
                    paths[i] = Convert.ToUInt32(table.Rows[i]["PK"]);
                    pathsStrings[i] = Convert.ToString(paths[i]);
                    // Type is stored as the enum name and converted to its numeric value for the
                    // types list.
                    DirectoryObject.ObjectType itemType = (DirectoryObject.ObjectType)Enum.Parse(typeof(DirectoryObject.ObjectType),
                                                                                     Convert.ToString(table.Rows[i]["Type"]));
                    types[i] = (uint)itemType;
                    typesStrings[i] = Convert.ToString(types[i]);
                }
                // add the root
                paths[table.Rows.Count] = 1;
                pathsStrings[table.Rows.Count] = "1";
                types[table.Rows.Count] = (uint)DirectoryObject.ObjectType.Organization;
                typesStrings[table.Rows.Count] = Convert.ToString(types[table.Rows.Count]);

                // Example: matches with PKs 9 and 4 give PathPKs "9,4,1", and Types lists their
                // numeric type values followed by Organization's.
                string pathsString = string.Join(",", pathsStrings);
                string typesString = string.Join(",", typesStrings);

                // The computed strings are written to the container dnPk, not to the matched rows.
                // An unknown dnPk updates nothing and raises no error.
                IUpdateFromValues update = builder_.UpdateFromValues(Tables.Containers.ToString(),
                                                                     new IColumnAssignment[] { 
                                                 builder_.ColumnAssignment("PathPKs", builder_.Value(pathsString)),
                                                 builder_.ColumnAssignment("Types", builder_.Value(typesString)) },
                                                                     WherePkEquals_(dnPk));

                provider.DBMgr.Update(update);
            }
        }

        /// <summary>
        /// Calcuates the groups path for a specific update object and updates it's cache
        /// </summary>
        /// <param name="pk">the object PK</param>
        /// <param name="sids">all the group SIDs associated with the object</param>
        /// <returns>the group PKs relevant to the object type according to the group SIDs</returns>
        public uint[] CalculateAndUpdateGroupsForUser(uint pk, string[] sids)
        {
            // Groups for a user row; see CalculateAndUpdateGroups_.
            return CalculateAndUpdateGroups_(Tables.Users, pk, sids);
        }

        /// <summary>
        /// Calcuates the groups path for a specific update object and updates it's cache
        /// </summary>
        /// <param name="pk">the object PK</param>
        /// <param name="sids">all the group SIDs associated with the object</param>
        /// <returns>the group PKs relevant to the object type according to the group SIDs</returns>
        public uint[] CalculateAndUpdateGroupsForComputer(uint pk, string[] sids)
        {
            // Groups for a computer row; see CalculateAndUpdateGroups_.
            return CalculateAndUpdateGroups_(Tables.Computers, pk, sids);
        }

        /// <summary>
        /// Gets the objects from the data given
        /// </summary>
        /// <param name="types">an array of types of domain node</param>
        /// <param name="pks">an array of pks for the nodes</param>
        /// <param name="names">an array of names of the nodes</param>
        /// <returns>a directory object containing the node information</returns>
        /// <remarks>all input arrays must be of the same size</remarks>
        public DirectoryObject[] GetDirectoryObjects(DirectoryObject.ObjectType[] types, uint[] pks, string[] names)
        {
            // Mismatched lengths throw before any query runs.
            if (types.Length != pks.Length || pks.Length != names.Length)
            {
                throw new ArgumentException("Not all input arrays are of the same size");
            }
            DirectoryObject[] objects = new DirectoryObject[types.Length];
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                // All lookups share one connection. An object with no row becomes a
                // NonExistingObject that carries the caller's name for that index.
                for (int i = 0; i < types.Length; i++)
                {
                    DataRow row = GetDirectoryObject_(types[i], pks[i], provider.DBMgr);
                    if (row == null)
                    {
                        objects[i] = DirectoryObject.NonExistingObject(types[i], pks[i], names[i]);
                    }
                    else
                    {
                        objects[i] = DirectoryObjectFromRow_(types[i], pks[i], row);
                    }
                }
            }
            return objects;
        }

        /// <summary>
        /// Gets the pk for the container the entity resides in
        /// </summary>
        /// <param name="entityID">The pk of the entity</param>
        /// <param name="type">The type of the entity</param>
        /// <returns></returns>
        public uint GetObjectContainer(uint entityID, DirectoryObject.ObjectType type)
        {
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                DataRow row = GetDirectoryObject_(type, entityID, provider.DBMgr);
                // Only the group and user selects return a ContainerPK column. A container type,
                // or a missing row (null), therefore throws here and ends in the catch below.
                try
                {
                    return Convert.ToUInt32(row["ContainerPK"]);
                }
                catch
                {
                    // If the item was the root item (i.e. the extracted ID was '1'), 
                    // then we should not have seen an exception. (EPE-12174)
                    // Until the root id is configurable, use the NOT_IN_DOMAIN_DNPK instead.
                    return NOT_IN_DOMAIN_DNPK;
                }
            }
        }

        /// <summary>
        /// Gets the number of current served clients
        /// </summary>
        /// <returns>the number of all served clients</returns>
        public int GetServedClientsCount()
        {
            // Total served seats across all features, as counted by the license tracker.
            return licenseTracker_.GetServedSeatCount();
        }

        public int GetServedClientsCount(ApplicationFeatures feature)
        {
            // The flags become enum names, one per defined value sharing a bit with them, or
            // "None" when no flag is set.
            return licenseTracker_.GetServedSeatCount(FeatureFlagsToNameList(feature));
        }

        public void InsertClient(ClientInformation clientInfo)
        {
            // Offers the client to each data source in order and stops at the first one that
            // reports a non-zero result. If none does, the call quietly does nothing.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                // try to update the client with the information provided
                if (dataSource.InsertClient(clientInfo) != 0)
                    return;
            }
        }


        public bool InsertClient(string clientId, AgentTypes agentType, string hostName, ref string guid)
        {
            // Same as the overload below, with the container defaulted to Not In Domain.
            return InsertClient(clientId, agentType, hostName, NOT_IN_DOMAIN_DNPK, ref guid);
        }

        public bool InsertClient(string clientId, AgentTypes agentType, string hostName, uint dnPk, ref string guid)
        {
            // Marks an existing computer synched when its ClientId matches in bare or CLIENT_ID_
            // form and, if a GUID is given, that GUID too. Otherwise inserts an unserved row.
            // Returns true both when a row already existed and after a successful insert; a failed
            // insert throws.
            IPredicate predicate = WhereClientId_(clientId);

            // if GUID is given, we must find it to use it
            if (!string.IsNullOrEmpty(guid))
            {
                // With a GUID given, a row with the same ID but another GUID does not count as
                // existing, and a new row is inserted.
                predicate = PredicateUtils.CombinePredicates(builder_,
                    predicate,
                    PredicateUtils.CreateEqualsPredicate(builder_, "GUID", guid),
                    BinOperators.And);
            }

            IUpdateFromValues updateComputer = builder_.UpdateFromValues(
                Tables.Computers.ToString(),
                new IColumnAssignment[] { builder_.ColumnAssignment("Synched", builder_.Value(true)) },
                predicate);

            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                int result = provider.DBMgr.Update(updateComputer);
                if (result > 0)
                {
                    tracer_.Debug("Client {0} is already exists", clientId);
                    return true;
                }
            }

            // On insert, an empty guid is replaced with a new one and handed back through ref. The
            // row's ClientId gets the CLIENT_ID_ prefix because it is inserted unserved.
            return InsertClient_(clientId, agentType, hostName, false, dnPk, ref guid);
        }

        public bool InsertUser(string userId, string username, ref string guid)
        {
            // Counts users whose UserId equals userId exactly.
            ISelect userIdCountSelect =
                builder_.Select(new IExpression[] { builder_.FuncCount(builder_.ColumnName("UserId")) },
                                new IFromClause[] { builder_.FromClause(Tables.Users.ToString()) },
                                WhereUserId_(userId), null, null);

            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                int result = Convert.ToInt32(provider.DBMgr.ExecuteScalar(userIdCountSelect));
                if (result > 0)
                {
                    tracer_.Debug("User {0} is already exists", userId);
                    return true;
                }
            }

            // Inserts a local user row whose SID and UserId are both userId, placed in Not In
            // Domain.
            return InsertUser_(userId, username, ref guid);
        }

        /// <summary>
        /// flags a requested client as served (or JIT the client to the domain)
        /// </summary>
        /// <param name="clientId">ID of the client</param>
        /// <param name="agentType">the type of the agent sending the request</param>
        /// <param name="hardwareType">type of host, such as PDA, Laptop, Desktop Server or default</param>
        /// <returns>true is the operation is successful (if the client was recently marked as served as well)</returns>
        public bool ServeClient(ApplicationFeatures feature, string clientId, AgentTypes agentType, HardwareTypes hardwareType, string hostName,
                                int limit, GetClientDirectoryObjectHandler callback)
        {
            // One connection serves the whole operation. The client's row is reconciled first,
            // then a license seat is requested, and the row is marked served only when the tracker
            // grants that seat.
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                string oldClientId;
                if (CheckAndUpdateClientInfo_(clientId, hostName, callback, provider, out oldClientId))
                {
                    // Reconciliation moved an existing row from oldClientId to clientId, so the
                    // seat recorded under the old ID is renamed to follow it.
                    licenseTracker_.RenameSeat((int)hardwareType, oldClientId, clientId);
                }

                // The seat is requested under the first name from FeatureFlagsToNameList; for
                // ApplicationFeatures.None that name is "None". A false result leaves the row
                // unserved and the method returns false.
                if (licenseTracker_.ServeSeat(FeatureFlagsToNameList(feature)[0], (int)hardwareType, clientId, limit))
                {
                    MarkAsServed_(clientId, hostName, agentType, provider);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unserves "count" clients - the oldest ones
        /// </summary>
        /// <param name="count">Describes how many clients to remove from the domain</param>
        public int UnserveOldClients(ApplicationFeatures feature, int count)
        {
            // count is passed unchanged to each data source and the numbers they report are
            // summed.
            int unserved = 0;
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                unserved += dataSource.UnserveOldClients(feature, count);
            }
            return unserved;
        }

        public int UnserveClientsByDN(uint[] dnPks)
        {
            // Every data source unserves its own clients in the given containers; the total is
            // returned.
            int unserved = 0;
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                unserved += dataSource.UnserveClientsByDN(dnPks);
            }
            return unserved;
        }

        public int UnserveClientsByHostNames(IList names, uint[] dnPks)
        {
            // Every data source applies the host-name filter to its own clients; the total is
            // returned.
            int unserved = 0;
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                unserved += dataSource.UnserveClientsByHostNames(names, dnPks);
            }
            return unserved;
        }

        public static IList<string> FeatureFlagsToNameList(ApplicationFeatures features)
        {
            List<string> featuresStrList = new List<string>();
            // ApplicationFeatures.None on its own maps to the single name "None". Otherwise every
            // defined enum value sharing at least one bit with features is listed, in
            // Enum.GetValues order, and None never matches because its AND is zero. Example: with
            // defined values 1 and 2, flags 3 give both names, and a defined combined value would
            // be listed as well.
            if (features == ApplicationFeatures.None)
            {
                featuresStrList.Add(features.ToString());
                return featuresStrList;
            }

            foreach (ApplicationFeatures feature in Enum.GetValues(typeof(ApplicationFeatures)))
            {
                if ((feature & features) != 0)
                {
                    featuresStrList.Add(feature.ToString());
                }
            }
            return featuresStrList;
        }

        public static ulong FeatureNamesToBitMask(IList<string> features)
        {
            // Reverse of FeatureFlagsToNameList: each name is parsed with Enum.Parse and ORed into
            // the mask. Null or empty input gives 0, and an unknown name makes Enum.Parse throw
            // ArgumentException. Example: ["None"] also gives 0.
            if (features == null || features.Count == 0)
            {
                return 0;
            }

            ApplicationFeatures featureBitField = ApplicationFeatures.None;
            foreach (string feature in features)
            {
                featureBitField |= (ApplicationFeatures)Enum.Parse(typeof(ApplicationFeatures), feature);
            }
            return (ulong)featureBitField;
        }

        /// <summary>
        /// Gets a cached name translation (for example from local users to domain users)
        /// </summary>
        /// <param name="name">Cache key</param>
        /// <param name="objectType">Translation type. External consumers should use DirectoryObj.ObjectType</param>
        ///                        other items are internal special translations. Internal consumers (i.e. UserMgmt) 
        ///                        may use their own special type values
        /// <returns>Cached translation, or null if there is none</returns>
        public string GetCachedTranslatedName(string name, DirectoryObject.ObjectType objectType)
        {
            try
            {
                // The lookup key is lowercased to match entries stored in lowercase. The type is
                // compared as its numeric value, and at most one row is requested.
                ISelect select = builder_.Select(new IColumnName[] { builder_.ColumnName("TranslateTo") },
                                                  new IFromClause[] { builder_.FromClause(Tables.TranslationCache.ToString()) },
                                                  PredicateUtils.CombinePredicates(builder_,
                                                                                   builder_.BinaryPred(BinOperators.Equals,
                                                                                                       builder_.ColumnName("TranslateFrom"),
                                                                                                       builder_.Value(name.ToLower())),
                                                                                   builder_.BinaryPred(BinOperators.Equals,
                                                                                                       builder_.ColumnName("Type"),
                                                                                                       builder_.Value((uint)objectType)),
                                                                                   BinOperators.And),
                                                  null, null, 1
                                                  );


                DataTable table = Select_(select);

                using (DataTable dtTable = table) // table disposal is needed
                {
                    // Null when no entry exists for this key and type.
                    return dtTable.Rows.Count < 1 ? null : Convert.ToString(dtTable.Rows[0]["TranslateTo"]);
                }
            }

            catch (Exception ex)
            {
                // Any failure, including a null name failing on ToLower, is logged and rethrown
                // wrapped as E_DATABASE.
                tracer_.Error(ex, "GetCachedTranslatedName failed");
                throw SOperationAbortedException.FromException(ex, Errors.E_DATABASE);
            }
        }

        /// <summary>
        /// Adds a translation entry to the cache
        /// </summary>
        /// <param name="entry">Translation entry to add</param>
        public void AddTranslationToCache(DirectoryObject.TranslationCacheEntry entry)
        {
            try
            {
                // The From side is lowercased so that GetCachedTranslatedName can find it again;
                // To is stored as given.
                IInsert insert = builder_.InsertFromValues(Tables.TranslationCache.ToString(),
                                            new IColumnName[] { builder_.ColumnName("TranslateFrom"), builder_.ColumnName("TranslateTo"), builder_.ColumnName("Type") },
                                            new IValue[] { builder_.Value(entry.From.ToLower()), builder_.Value(entry.To), builder_.Value((uint)entry.Type) });

                // An insert that reports zero rows is treated as a failure and goes through the
                // same E_DATABASE wrapping.
                if (Insert_(insert) == 0)
                    throw new Exception("No items inserted");

            }
            catch (Exception e)
            {
                tracer_.Error(e, "Error adding translation cache entry with key {0}", entry.From);
                throw SOperationAbortedException.FromException(e, Errors.E_DATABASE);
            }
        }

        /// <summary>
        /// Clears the cache
        /// </summary>
        public void ClearTranslationCache(ILock syncLock)
        {
            tracer_.Info(">>> Clearing translation cache");

            try
            {
                DBManager dbMgr = syncLock.State as DBManager;
                // Truncates the whole translation cache on the lock's connection, so every type of
                // entry is removed.
                dbMgr.TruncateTable(builder_.TruncateTable(builder_.TableName(Tables.TranslationCache.ToString())));
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Error clearing translation cache");
                throw SOperationAbortedException.FromException(e, Errors.E_DATABASE);
            }

            tracer_.Info("<<< Done clearing translation cache");
        }


        /// <summary>
        /// Returns the parents of the OUs given - transitively
        /// </summary>
        /// <param name="dnPks">OUs</param>
        /// <returns>Parents of the given OUs</returns>
        public uint[] ExtendOUs(uint[] dnPks)
        {
            // Null or empty input short-circuits without touching the database.
            if (dnPks == null || dnPks.Length == 0)
            {
                return new uint[0];
            }

            ArrayList values = new ArrayList(dnPks.Length);
            foreach (uint dnPk in dnPks)
            {
                values.Add(builder_.Value(dnPk));
            }

            try
            {
                // STEP 1
                //      SELECT DN as idn FROM containers
                //          WHERE PK in (dnPk1, dnPk2, ...)
                ISelect step1 = builder_.Select(new IColumnName[] { builder_.ColumnName("DN", "idn") },
                                                new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                                builder_.BinaryPred(BinOperators.In, builder_.ColumnName("PK"), builder_.Set(values)),
                                                null, null);

                // STEP 2
                //      SELECT DISTINCT PK FROM containers, (STEP 1) t
                //          WHERE containers.DN LIKE '%' || t.idn
                ISelect step2 = builder_.Select(new IExpression[] { builder_.FuncDistinct(builder_.ColumnName("PK")) },
                                                new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()), builder_.FromClause(step1, "t") },
                                                builder_.BinaryPred(BinOperators.Like, builder_.ColumnName("DN"),
                                                builder_.FuncConcat(new IExpression[] { builder_.Value("%"), builder_.ColumnName("idn") })),
                                                null, null);

                // STEP 3
                //      ... the result we need
                using (DataTable table = Select_(step2))
                {
                    // The rows are the given containers plus every container whose DN ends with
                    // one of their DNs. Example: for OU=A,DC=x both OU=A,DC=x and OU=B,OU=A,DC=x
                    // match, and DISTINCT removes repeats when several inputs share descendants.
                    uint[] result = new uint[table.Rows.Count];
                    int index = 0;
                    foreach (DataRow row in table.Rows)
                    {
                        result[index] = Convert.ToUInt32(row["PK"]);
                        ++index;
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e, "ExtendOUs failed");
                throw SOperationAbortedException.FromException(e, Errors.E_DATABASE);
            }
        }

        /// <summary>
        /// Returns the parents of the containers given - transitively
        /// </summary>
        /// <param name="dnPks">OUs</param>
        /// <returns>Parents of the given OUs</returns>
        public uint[] GetContainersParents(uint[] dnPks)
        {
            // Null or empty input short-circuits without touching the database.
            if (dnPks == null || dnPks.Length == 0)
            {
                return new uint[0];
            }

            ArrayList values = new ArrayList(dnPks.Length);
            foreach (uint dnPk in dnPks)
            {
                values.Add(builder_.Value(dnPk));
            }

            try
            {
                // STEP 1
                //      SELECT DN as tdn FROM containers
                //          WHERE PK in (dnPk1, dnPk2, ...)
                ISelect step1 = builder_.Select(new IColumnName[] { builder_.ColumnName("DN", "tdn") },
                                                new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                                builder_.BinaryPred(BinOperators.In, builder_.ColumnName("PK"), builder_.Set(values)),
                                                null, null);

                // STEP 2 (the result we need)
                //      SELECT DISTINCT PK FROM containers, (STEP 1) t
                //          WHERE tdn LIKE '%' || DN AND PK NOT IN <SET>
                ISelect step2 = builder_.Select(new IExpression[] { builder_.FuncDistinct(builder_.ColumnName("PK")) },
                                                new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()), builder_.FromClause(step1, "t") },
                                                builder_.BinaryPred(
                                                    BinOperators.And,
                                                    builder_.BinaryPred(BinOperators.Like,
                                                            builder_.ColumnName("tdn"),
                                                            builder_.FuncConcat(new IExpression[] { builder_.Value("%"), builder_.ColumnName("dn") })),
                                                   builder_.UnaryPred(UnOperators.Not, builder_.BinaryPred(BinOperators.In, builder_.ColumnName("PK"), builder_.Set(values)))
                                                   ),
                                                null, null);

                // STEP 3 (the result we need)
                //      ... the result we need
                using (DataTable table = Select_(step2))
                {
                    // The rows are the containers whose DN is a suffix of a given container's DN,
                    // minus the given containers themselves. Example: for OU=B,OU=A,DC=x this
                    // yields OU=A,DC=x and DC=x when both rows exist.
                    uint[] result = new uint[table.Rows.Count];
                    int index = 0;
                    foreach (DataRow row in table.Rows)
                    {
                        result[index] = Convert.ToUInt32(row["PK"]);
                        ++index;
                    }
                    return result;
                }
            }

            catch (Exception e)
            {
                tracer_.Error(e, "GetContainersParents failed");
                throw SOperationAbortedException.FromException(e, Errors.E_DATABASE);
            }
        }

        /// <summary>
        /// Gets object parents (from a given table) that match given filters
        /// </summary>
        /// <param name="tableName">Table to get from</param>
        /// <param name="where">Filters to add to the query</param>
        /// <returns>Found parents (DNs)</returns>
        public DataTable GetObjectParents(string tableName, IPredicate where)
        {
            try
            {
                // the returned table always has the DN column
                DataTable table = new DataTable();
                // Without a filter, an empty table with only a DN column is returned, so callers
                // can read DN in either case.
                table.Columns.Add("DN");

                if (where != null)
                {
                    // For the computers table, compared case-insensitively, only synched rows are
                    // selected; other tables use the filter as given.
                    ISelect select = builder_.Select(new IColumnName[] { builder_.ColumnName("DN") },
                                                     new IFromClause[] { builder_.FromClause(tableName) },
                                                     tableName.ToLower().Equals(Tables.Computers.ToString().ToLower())
                                                         ? PredicateUtils.CombinePredicates(builder_, where, WhereSynched_(true, Tables.Computers.ToString()), BinOperators.And)
                                                         : where,
                                                         null, null);

                    table = Select_(select);
                }

                return table;
            }
            catch (Exception e)
            {
                tracer_.Error(e, "GetObjectParents failed");
                throw SOperationAbortedException.FromException(e, Errors.E_DATABASE);
            }
        }

        public void UpdateComputerFromClientData(string oldClientID, string newClientID)
        {
            // Applies a client rename to its computer row. A client ID counts as in a domain when
            // it contains a dot, and its domain is the text from the first dot on. The row is
            // found by the new ID, so its ClientId must already hold newClientID; zero matches
            // throw E_UPDATE_NAME. Every branch sets Name and AccessibleName to the new ID and
            // clears the cached groups.
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                IUpdateFromValues update;
                string EmptyPath = string.Empty;

                bool oldIsInDomain = true;
                bool newIsInDomain = true;
                bool changeDomain = false;

                // No dot means the old ID is treated as out of any domain.
                if (oldClientID.IndexOf('.') == -1)
                {
                    oldIsInDomain = false;
                }

                if (newClientID.IndexOf('.') == -1)
                {
                    newIsInDomain = false;
                }

                // Going from no domain into a domain counts as a domain change.
                if (!oldIsInDomain)
                {
                    //old is NOT in domain
                    if (newIsInDomain)
                    {
                        //new is in domain
                        changeDomain = true;
                    }
                }

                if (newIsInDomain)
                {
                    //if both are in domian, just compare domains - the tail part
                    if (oldIsInDomain)
                    {
                        // Example: pc1.corp.local to pc2.corp.local compares .corp.local with
                        // .corp.local, so the domain is unchanged; pc1.corp.local to pc1.lab.local
                        // is a change.
                        changeDomain = oldClientID.Substring(oldClientID.IndexOf('.')) != newClientID.Substring(newClientID.IndexOf('.'));
                    }
                }

                // Neither ID has a dot: rename only, and the location stays.
                if (!oldIsInDomain && !newIsInDomain)
                {
                    tracer_.Info("Computer is renamed from {0} to {1}, out of domain", oldClientID, newClientID);
                    update = builder_.UpdateFromValues(
                      Tables.Computers.ToString(),
                      new IColumnAssignment[] {
                          builder_.ColumnAssignment("Name", builder_.Value(newClientID)),
                          builder_.ColumnAssignment("AccessibleName", builder_.Value(newClientID)),
                          builder_.ColumnAssignment("Groups", builder_.Value(null)),
                          builder_.ColumnAssignment("GroupsValid", builder_.Value(0))
                      },
                      builder_.BinaryPred(
                      BinOperators.Equals,
                      builder_.ColumnName("ClientId"),
                      builder_.Value(newClientID))
                      );
                }
                else if (oldIsInDomain && !newIsInDomain)
                {
                    // Leaving a domain: DN becomes Not In Domain, FullDN is emptied and a fresh
                    // GUID is written, so the next directory sync cannot match the row by its old
                    // GUID.
                    tracer_.Info("Computer is renamed from {0} to {1}, taking out of domain", oldClientID, newClientID);
                    // move to NOT_IN_DOMAIN_PATHS
                    update = builder_.UpdateFromValues(
                        Tables.Computers.ToString(),
                        new IColumnAssignment[] {
                        builder_.ColumnAssignment("Name", builder_.Value(newClientID)),
                        builder_.ColumnAssignment("DN", builder_.Value(NOT_IN_DOMAIN_DNPK)),
                        builder_.ColumnAssignment("GUID", builder_.Value(Guid.NewGuid().ToString())),
                        builder_.ColumnAssignment("FullDN", builder_.Value(EmptyPath)),
                        builder_.ColumnAssignment("AccessibleName", builder_.Value(newClientID)),
                        builder_.ColumnAssignment("Groups", builder_.Value(null)),
                        builder_.ColumnAssignment("GroupsValid", builder_.Value(0))
                        },
                        builder_.BinaryPred(
                        BinOperators.Equals,
                        builder_.ColumnName("ClientId"),
                        builder_.Value(newClientID))
                        );
                }
                else if (changeDomain)
                {
                    // Changing domain, joining from none included: a fresh GUID is written while
                    // DN and FullDN stay as they are.
                    tracer_.Info("Computer is renamed from {0} to {1}, domain has changed", oldClientID, newClientID);
                    //generate new guid
                    update = builder_.UpdateFromValues(
                        Tables.Computers.ToString(),
                        new IColumnAssignment[] {
                        builder_.ColumnAssignment("Name", builder_.Value(newClientID)),
                        builder_.ColumnAssignment("GUID", builder_.Value(Guid.NewGuid().ToString())),
                        builder_.ColumnAssignment("AccessibleName", builder_.Value(newClientID)),
                        builder_.ColumnAssignment("Groups", builder_.Value(null)),
                        builder_.ColumnAssignment("GroupsValid", builder_.Value(0))
                        },
                        builder_.BinaryPred(
                        BinOperators.Equals,
                        builder_.ColumnName("ClientId"),
                        builder_.Value(newClientID))
                        );
                }
                else
                {
                    // Same domain on both sides: rename only.
                    tracer_.Info("Computer is renamed from {0} to {1}, in domain", oldClientID, newClientID);
                    update = builder_.UpdateFromValues(
                        Tables.Computers.ToString(),
                        new IColumnAssignment[] {
                        builder_.ColumnAssignment("Name", builder_.Value(newClientID)),
                        builder_.ColumnAssignment("AccessibleName", builder_.Value(newClientID)),
                        builder_.ColumnAssignment("Groups", builder_.Value(null)),
                        builder_.ColumnAssignment("GroupsValid", builder_.Value(0))
                        },
                        builder_.BinaryPred(
                        BinOperators.Equals,
                        builder_.ColumnName("ClientId"),
                        builder_.Value(newClientID))
                        );
                }

                // update computer
                if (provider.DBMgr.Update(update) == 0)
                {
                    throw new SOperationAbortedException(Errors.E_UPDATE_NAME, "Could not find the computer with the id {0}", newClientID);
                }
            }
        }

        /// <summary>
        /// Returns hosts that should map to the certain directory objects
        /// </summary>
        /// <param name="hostNames">Host names to look for</param>
        /// <returns>Matching hosts</returns>
        public IList GetAllAccessibleHostNames(string[] hostNames)
        {
            tracer_.Debug(">> GetAllAccessibleHostNames");

            try
            {
                // Only synched computers whose Name is in the list are returned, each as a WinHost
                // of Name and AccessibleName.
                IList values = ConvertToValues_(builder_, hostNames);

                ISelect select = builder_.Select(new IColumnName[] { builder_.ColumnName("Name"), builder_.ColumnName("AccessibleName") },
                                                 new IFromClause[] { builder_.FromClause(Tables.Computers.ToString()) },
                                                 PredicateUtils.CombinePredicates(builder_,
                                                                    WhereSynched_(true, Tables.Computers.ToString()),
                                                                    builder_.BinaryPred(BinOperators.In, builder_.ColumnName("Name"), builder_.Set(values)),
                                                                    BinOperators.And),
                                                null, null);

                using (DbManagerProvider provider = GetDbManagerProvider_())
                {
                    DataTable table = provider.DBMgr.Select(select);
                    return GetHosts_(table);
                }
            }

            catch (Exception ex)
            {
                tracer_.Error(ex, "GetAllAccessibleHostNames failed");
                throw SOperationAbortedException.FromException(ex, Errors.E_DATABASE);
            }
        }

        /// <summary>
        /// Returns hosts that should map to the certain directory objects
        /// </summary>
        /// <param name="dnPks">Containers to look in</param>
        /// <returns>Matching hosts or all if the array is null</returns>
        public IList GetAllAccessibleHostNames(uint[] dnPks)
        {
            tracer_.Debug(">> GetAllAccessibleHostNames");

            try
            {
                IPredicate dnPkPredicate = null;
                // A null dnPks leaves the container predicate unset. An empty array returns an
                // empty list without running a query.
                if (dnPks != null)
                {
                    if (dnPks.Length == 0)
                    {
                        return new ArrayList(0);
                    }

                    IList values = ConvertToValues_(builder_, dnPks);
                    dnPkPredicate = builder_.BinaryPred(BinOperators.In, builder_.ColumnName("DN"), builder_.Set(values));
                }

                ISelect select = builder_.Select(new IColumnName[] { builder_.ColumnName("Name"), builder_.ColumnName("AccessibleName") },
                                                 new IFromClause[] { builder_.FromClause(Tables.Computers.ToString()) },
                                                 PredicateUtils.CombinePredicates(builder_,
                                                                    dnPkPredicate,
                                                                    WhereSynched_(true, Tables.Computers.ToString()),
                                                                    BinOperators.And),
                                                null, null);

                using (DbManagerProvider provider = GetDbManagerProvider_())
                {
                    DataTable table = provider.DBMgr.Select(select);
                    return GetHosts_(table);
                }
            }

            catch (Exception ex)
            {
                tracer_.Error(ex, "GetAllAccessibleHostNames failed");
                throw SOperationAbortedException.FromException(ex, Errors.E_DATABASE);
            }
        }

        /// <summary>
        /// Gets the OU organization hierarchy
        /// </summary>
        /// <param name="filter">Filter to make sure only containers that have the pks in the list are taken</param>
        /// <param name="levelTypes">map of level types to filter by</param>
        /// <returns>an array of the subtree</returns>
        public DirectoryObject[] GetOrganizationHierarchy(uint[] filter, IDictionary<LevelType, bool> levelTypes)
        {
            try
            {
                // A null or empty filter selects every container, because WhereByPks_ then yields
                // 1 = 1. The FORCE_ORDER hint is attached for the SQL provider.
                ISelect select = builder_.Select(new IColumnName[] { 
                    builder_.ColumnName("PK"), 
                    builder_.ColumnName("Name"), 
                    builder_.ColumnName("DN"), 
                    builder_.ColumnName("Type"), 
                    builder_.ColumnName("LevelType"), 
                    builder_.ColumnName("IsVirtual") },
                                                 new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                                 WhereByPks_(Tables.Containers, filter),
                                                 null,
                                                 null,
                                                 DBHint.CreateWithValue(DBProviders.SQL, DBHint.Hints.FORCE_ORDER, "true"));

                using (DataTable table = Select_(select))
                {
                    List<DirectoryObject> objects = new List<DirectoryObject>(table.Rows.Count);

                    foreach (DataRow row in table.Rows)
                    {
                        // Type is stored as the enum name and parsed back before the object is
                        // built.
                        string typeStr = Convert.ToString(row["Type"]);
                        DirectoryObject.ObjectType type = (DirectoryObject.ObjectType)Enum.Parse(typeof(DirectoryObject.ObjectType), typeStr);
                        DirectoryObject obj = DirectoryObjectFromRow_(type, Convert.ToUInt32(row["PK"]), row);
                        // Only the keys of levelTypes are tested; their bool values are ignored.
                        if (levelTypes.ContainsKey(obj.LevelType))
                        {
                            objects.Add(obj);
                        }
                    }

                    return objects.ToArray();
                }
            }

            catch (Exception e)
            {
                tracer_.Error(e, "GetOrganizationHierarchy failed");
                throw SOperationAbortedException.FromException(e, Errors.E_DATABASE);
            }
        }

        /// <summary>
        /// Gets all the domains
        /// </summary>
        /// <returns>an array of all the domains</returns>
        public IEnumerable<DirectoryObject> GetDomains()
        {
            try
            {
                // Domains are containers of type Domain whose LevelType is null, which leaves
                // level containers out.
                ISelect select = builder_.Select(new IColumnName[] { 
                    builder_.ColumnName("PK"), 
                    builder_.ColumnName("Name"), 
                    builder_.ColumnName("DN"), 
                    builder_.ColumnName("Type"), 
                    builder_.ColumnName("LevelType"), 
                    builder_.ColumnName("IsVirtual") },
                                                 new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                                 builder_.BinaryPred(BinOperators.And,
                                                                     builder_.BinaryPred(BinOperators.Equals,
                                                                                         builder_.ColumnName("Type"),
                                                                                         builder_.Value(DirectoryObject.ObjectType.Domain.ToString())),
                                                                     builder_.UnaryPred(UnOperators.IsNull, builder_.ColumnName("LevelType"))),
                                                 null, null);

                using (DataTable table = Select_(select))
                {
                    List<DirectoryObject> objects = new List<DirectoryObject>();

                    foreach (DataRow row in table.Rows)
                    {
                        objects.Add(DirectoryObjectFromRow_(DirectoryObject.ObjectType.Domain, Convert.ToUInt32(row["PK"]), row));
                    }

                    // The list is complete before the table is disposed, so the returned objects
                    // do not depend on the table.
                    return objects;
                }
            }

            catch (Exception e)
            {
                tracer_.Error(e, "GetDomains failed");
                throw SOperationAbortedException.FromException(e, Errors.E_DATABASE);
            }
        }   

        /// <summary>
        /// Gets all the extended machine and adittional info for a certain user
        /// </summary>
        /// <returns>a data table with all the host information</returns>
        public DataTable GetAllExtendedHostsInfo(DnPkHostInfoSearchOptions options, int limit)
        {
            DataTable resultDt = new DataTable();
            // Starts from an empty table and merges each data source's result in turn, computers
            // first.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                resultDt.Merge(dataSource.GetAllExtendedHostsInfo(options, limit));
            }
            return resultDt;
        }

        /// <summary>
        /// Gets all the directory objcets under the filtered dn pks
        /// </summary>
        /// <param name="dnPks">Filter to get the relevant objects to</param>
        /// <param name="filter">Filter to define the type of objects to fetch</param>
        /// <returns>a data table with all the directory objects data</returns>
        public DataTable GetAllDirectoryObjectsByPaths(uint[] dnPks, DirectoryObject.ObjectType filter, int limit)
        {
            // Users, groups and containers under the given container PKs come from this class's
            // tables, and the data sources' rows are merged in after them. The empty array passed
            // as dnPks is ignored by WhereContainersByPks_, which filters by the values argument.
            DataTable resultDt = GetAllDirectoryObjects_(dnPks, false, WhereContainersByPks_, filter, new uint[0], limit);
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                resultDt.Merge(dataSource.GetAllDirectoryObjectsByPaths(dnPks, filter, limit));
            }
            return resultDt;
        }

        public DataTable GetAllDirectoryObjectsByNames(IList names, bool exactMatch, DirectoryObject.ObjectType filter, uint[] dnPks, int limit)
        {
            // Names are matched exactly with IN, or as substrings with LIKE '%name%'. A non-empty
            // dnPks also restricts matches to those containers.
            DataTable resultDt = GetAllDirectoryObjects_(names, exactMatch, WhereByName_, filter, dnPks, limit);
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                resultDt.Merge(dataSource.GetAllDirectoryObjectsByNames(names, exactMatch, filter, dnPks, limit));
            }
            return resultDt;
        }

        /// <summary>
        /// Returns the children of the containers given - transitively
        /// </summary>
        /// <param name="containerDnPk">Directory Container to find children of</param>
        /// <returns>Children of the given directory container - including the container itself</returns>
        public IList<uint> GetContainerChildren(uint containerDnPk, bool includeRoot)
        {
            tracer_.Debug(">> GetContainerChildren");

            try
            {
                // STEP 1
                //      SELECT DN as rootdn FROM containers
                //          WHERE PK = (containerDnPk)
                ISelect step1 = builder_.Select(new IColumnName[] { builder_.ColumnName("DN", "rootdn") },
                                                new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                                WherePkEquals_(containerDnPk),
                                                null, null);

                // STEP 2 (the result we need)
                //      SELECT PK FROM (STEP 1) t1, containers t2
                //          WHERE RIGHT(DN, len(rootdn)) = rootdn
                ISelect step2 = builder_.Select(new IColumnName[] { builder_.ColumnName("PK") },
                                                new IFromClause[] { builder_.FromClause(step1, "t1"), builder_.FromClause(Tables.Containers.ToString(), "t2") },
                                                builder_.BinaryPred(BinOperators.Equals,
                                                        builder_.FuncRight(builder_.ColumnName("DN"), builder_.FuncLength(builder_.ColumnName("rootdn"))),
                                                        builder_.ColumnName("rootdn")), new IOrderBy[] { builder_.OrderBy(builder_.ColumnName("PK"), SortTypes.ASCENDING) },
                                                        null);

                // STEP 3 (the result we need)
                //      ... the result we need
                using (DataTable table = Select_(step2))
                {
                    // The rows are the PKs of containers whose DN ends with the root's DN, in
                    // ascending PK order and with the root included. An unknown containerDnPk
                    // makes step 1 empty, so the list comes back empty.
                    List<uint> result = new List<uint>(table.Rows.Count);
                    foreach (DataRow row in table.Rows)
                    {
                        result.Add(Convert.ToUInt32(row["PK"]));
                    }

                    if (!includeRoot)
                    {
                        // The root appears once, so one Remove takes it out.
                        result.Remove(containerDnPk);
                    }

                    return result;
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e, "GetContainerChildren failed");
                throw SOperationAbortedException.FromException(e, Errors.E_DATABASE);
            }
        }

        /// <summary>
        /// Aquires a lock for the otp add/update operation
        /// </summary>
        /// <param name="clientId">The client id</param>
        /// <param name="timeout">lock timeout</param>
        /// <returns>a operational lock</returns>
        public ILock GetOTPLock(string clientId, int timeout)
        {
            // The lock name is per client, so clients do not block each other. DataLock's timeout
            // is in seconds.
            return new DataLock(dbMgrFactory_, "OTPSequence" + clientId, timeout);
        }

        /// <summary>
        /// Gets OTP sequence data
        /// </summary>
        /// <param name="clientId">ID of client</param>
        /// <param name="sequenceLength">The length of the remaining sequence</param>
        /// <param name="seed">The seed for the next sequence</param>
        /// <param name="initDate">The OTP sequence start date</param>
        /// <param name="otpLock">Lock object to use when calling the data source</param>
        public void GetOTPData(string clientId, int timePeriodIndex, out int sequenceLength, out string seed, out DateTime initDate, ILock otpLock)
        {
            // Period columns are one-based: timePeriodIndex 0 reads Period1Length and Period1Seed.
            // Only synched computers with the ClientId in bare or CLIENT_ID_ form are read, and
            // the first row is used.
            ISelect select = builder_.Select(
                new IColumnName[] {builder_.ColumnName("InitOTPDate", "date"),
                    builder_.ColumnName(string.Format("Period{0}Length", timePeriodIndex + 1), "length"),
                    builder_.ColumnName(string.Format("Period{0}Seed", timePeriodIndex + 1), "seed")
                },
                new IFromClause[] { builder_.FromClause(Tables.Computers.ToString()) },
                PredicateUtils.CombinePredicates(builder_, WhereClientId_(clientId), WhereSynched_(true, Tables.Computers.ToString()), BinOperators.And),
                null, null);

            // Runs on the connection that holds the per-client OTP lock.
            DBManager dbMgr = otpLock.State as DBManager;
            DataTable dt = dbMgr.Select(select);

            // client not found
            if (dt.Rows.Count == 0)
            {
                throw new ArgumentException("Unknown Client id", "clientId");
            }

            DataRow row = dt.Rows[0];
            // If any of the three values is null, the sequence is reported as empty with
            // InvalidOperationException instead of being read partially.
            if (row.IsNull("date") || row.IsNull("length") || row.IsNull("seed"))
                throw new InvalidOperationException("The sequence is empty. must reinit");


            initDate = Convert.ToDateTime(row["date"]);
            sequenceLength = Convert.ToInt32(row["length"]);
            seed = Convert.ToString(row["seed"]);

        }

        /// <summary>
        /// Updates the OTP data for a given client id
        /// </summary>
        /// <param name="clientId">ID of the client to update</param>
        /// <param name="seed">new sequence seed</param>
        /// <param name="sequenceLength">new sequence len</param>
        /// <param name="otpLock">Lock object to use when calling the data source</param>
        public void UpdateOTPData(string clientId, int timePeriodIndex, int sequenceLength, string seed, string note, ILock otpLock)
        {
            // Writes seed and length for period timePeriodIndex + 1, plus OtpNote unless note is
            // exactly the empty string. Matching no client row throws ArgumentException.
            IUpdateFromValues update = builder_.UpdateFromValues(
                    Tables.Computers.ToString(),
                    GetOTPColumns_(timePeriodIndex, seed, sequenceLength, note),
                    WhereClientId_(clientId));
            DBManager dbMgr = otpLock.State as DBManager;

            if (dbMgr.Update(update) == 0)
            {
                throw new ArgumentException("Invalid client id", "clientId");
            }
        }

        /// <summary>
        /// Sets the otp information to a client
        /// </summary>
        /// <param name="clientId">Client Id</param>
        /// <param name="initDate">the sequence start date</param>
        /// <param name="sequenceLengths">An array of all sequence lengths</param>
        /// <param name="seeds">An array of all seeds</param>
        /// <param name="otpLock">Lock object to use when calling the data source</param>
        public void SetOTPData(string clientId, DateTime initDate, int[] sequenceLengths, string[] seeds, ILock otpLock)
        {
            // Sets all five periods at once from indexes 0 to 4 of each array, so both arrays need
            // at least five elements; shorter arrays throw before any statement runs. Matching no
            // client row throws ArgumentException.
            IUpdateFromValues update = builder_.UpdateFromValues(
                    Tables.Computers.ToString(),
                    new IColumnAssignment[] { builder_.ColumnAssignment("InitOTPDate", builder_.Value(initDate)),
                        builder_.ColumnAssignment("Period1Length", builder_.Value(sequenceLengths[0])),
                        builder_.ColumnAssignment("Period1Seed", builder_.Value(seeds[0])),
                        builder_.ColumnAssignment("Period2Length", builder_.Value(sequenceLengths[1])),
                        builder_.ColumnAssignment("Period2Seed", builder_.Value(seeds[1])),
                        builder_.ColumnAssignment("Period3Length", builder_.Value(sequenceLengths[2])),
                        builder_.ColumnAssignment("Period3Seed", builder_.Value(seeds[2])),
                        builder_.ColumnAssignment("Period4Length", builder_.Value(sequenceLengths[3])),
                        builder_.ColumnAssignment("Period4Seed", builder_.Value(seeds[3])),
                        builder_.ColumnAssignment("Period5Length", builder_.Value(sequenceLengths[4])),
                        builder_.ColumnAssignment("Period5Seed", builder_.Value(seeds[4]))},
                    WhereClientId_(clientId));
            DBManager dbMgr = otpLock.State as DBManager;

            if (dbMgr.Update(update) == 0)
            {
                throw new ArgumentException("Invalid client id", "clientId");
            }
        }

        public void ResetClientIDs(uint[] dnPks)
        {
            // Every data source resets the client IDs of its own rows in these containers.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                dataSource.ResetClientIDs(dnPks);
            }
        }

        public void ResetClientIDs(IList clientIDs)
        {
            // Every data source resets whichever of these client IDs it holds.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                dataSource.ResetClientIDs(clientIDs);
            }
        }

        public void ResetClientNames(IList objectNameList)
        {
            // Every data source resets the clients with these names among its own rows.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                dataSource.ResetClientNames(objectNameList);
            }
        }

        public void ResetUserIDs(IList userIDs)
        {
            // Every data source is asked to reset these user IDs.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                dataSource.ResetUserIDs(userIDs);
            }
        }

        #endregion

        #region IClientManagerDataSource Members

        public uint GetAndSetLastSequenceNumber(string clientId, uint sequenceNumber, uint expectedSequenceNumber)
        {
            // Only the first data source that knows the client handles the call; 0 is returned
            // when none does.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                if (dataSource.ClientExists(clientId))
                    return dataSource.GetAndSetLastSequenceNumber(clientId, sequenceNumber, expectedSequenceNumber);
            }
            return 0;
        }

        public void UnserveClient(string clientId)
        {
            // Every data source is asked, not only the first one that holds the client.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                dataSource.UnserveClient(clientId);
            }
        }

        /// <summary>
        /// Updates the client's last activity time
        /// </summary>
        /// <param name="client">Client to update</param>
        public void UpdateClient(ClientInformation client)
        {
            // The UTC timestamp is written into the caller's object before forwarding. The first
            // source reporting a non-zero result ends the loop.
            client["LastActivityTime"] = DateTime.UtcNow;
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                if (dataSource.UpdateClient(client) != 0)
                    return;
            }
        }

        /// <summary>
        /// gets the client data without the rest of the client info. 
        /// </summary>
        /// <param name="columnName">The column name to get the info from</param>
        /// <param name="clientId">The client id of the client to update - from DBClientId_</param>
        public object GetClientInformation(string columnName, string clientId)
        {
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                // The first data source that knows the client answers. When none does, the miss is
                // logged as an error and null is returned.
                if (dataSource.ClientExists(clientId))
                    return dataSource.GetClientInformation(columnName, clientId);
            }
            tracer_.Error("Client ID {0} does not exist.", clientId);
            return null;
        }

        /// <summary>
        /// gets the client data without the rest of the client info. 
        /// </summary>
        /// <param name="columnName">The column name to get the info from</param>
        /// <param name="clientName">The host name of the client</param>
        public object GetClientInformationByName(string columnName, string clientName)
        {
            // GetClientId returns an empty string for an unknown host, which then matches no
            // client and yields null.
            return GetClientInformation(columnName, GetClientId(clientName));
        }

        public int DeleteNotInDomainClients(uint containerId, bool doNotArchiveDeleted)
        {
            tracer_.Info("DeleteNotInDomainClients called for container {0}. Archiving.", containerId);
            // The admin event is submitted once, before deleting and whatever the data sources
            // then remove; the sum of their counts is returned.
            if (submitServerEvent_ != null)
            {
                submitServerEvent_(Event.Scopes.Admin,
                                   Event.Ids.ServerDeleteNotInDomainClientsPerformed,
                                   string.Empty);
            }
            int deleted = 0;
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                deleted += dataSource.DeleteNotInDomainClients(containerId, doNotArchiveDeleted);
            }
            return deleted;
        }

        public int DeleteNotInDomainClients(uint[] hostPKeys, bool doNotArchiveDeleted)
        {
            // Same event-then-delete sequence, here by host primary keys.
            tracer_.Info("DeleteNotInDomainClients called for specific names. Archiving.");
            if (submitServerEvent_ != null)
            {
                submitServerEvent_(Event.Scopes.Admin,
                                   Event.Ids.ServerDeleteNotInDomainClientsPerformed,
                                   string.Empty);
            }

            int deleted = 0;
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                deleted += dataSource.DeleteNotInDomainClients(hostPKeys, doNotArchiveDeleted);
            }
            return deleted;
        }

        public int DeleteNotInDomainClients(string[] hostNames, bool doNotArchiveDeleted)
        {
            // Same event-then-delete sequence, here by host names.
            tracer_.Info("DeleteNotInDomainClients called for specific host names. Archiving.");
            if (submitServerEvent_ != null)
            {
                submitServerEvent_(Event.Scopes.Admin,
                                   Event.Ids.ServerDeleteNotInDomainClientsPerformed,
                                   string.Empty);
            }
            int deleted = 0;
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                deleted += dataSource.DeleteNotInDomainClients(hostNames, doNotArchiveDeleted);
            }
            return deleted;
        }

        public int DeleteNotInDomainClients(bool recursive, bool doNotArchiveDeleted)
        {
            // Same event-then-delete sequence; recursive is passed unchanged to each data source.
            tracer_.Info("DeleteNotInDomainClients called - Archiving.");
            if (submitServerEvent_ != null)
            {
                submitServerEvent_(Event.Scopes.Admin,
                                   Event.Ids.ServerDeleteNotInDomainClientsPerformed,
                                   string.Empty);
            }

            int deleted = 0;
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                deleted += dataSource.DeleteNotInDomainClients(recursive, doNotArchiveDeleted);
            }
            return deleted;
        }

        /// <summary>
        /// Gets a computer's client ID given its host name. perfoms the same translation as GetClientId_
        /// </summary>
        /// <param name="hostName">Computer's host name</param>
        /// <returns>Client ID</returns>
        public string GetClientId(string hostName)
        {
            // Returns the first non-empty ID from the data sources in order, or an empty string
            // when none has the host.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                string clientId = dataSource.GetClientId(hostName);
                if (!string.IsNullOrEmpty(clientId))
                    return clientId;
            }
            return string.Empty;
        }

        public string GetEncryptionMachineKey(string hostName)
        {
            // Reads from the first synched computer row named hostName. Null when no row matches
            // or when the column is null.
            ISelect select = builder_.Select(new IColumnName[] { builder_.ColumnName("EncryptionMachineKey") },
                                    new IFromClause[] { builder_.FromClause(Tables.Computers.ToString()) },
                                    PredicateUtils.CombinePredicates(builder_,
                                                                     builder_.BinaryPred(BinOperators.Equals,
                                                                                         builder_.ColumnName("Name"),
                                                                                         builder_.Value(hostName)),
                                                                     WhereSynched_(true, Tables.Computers.ToString()),
                                                                     BinOperators.And),
                                    null, null);

            using (DataTable table = Select_(select))
            {
                if (table.Rows.Count == 0 || table.Rows[0].IsNull(0))
                    return null;
                return Convert.ToString(table.Rows[0][0]);
            }
        }

        public string GetEncryptionSecret1(string hostName)
        {
            // Same lookup as GetEncryptionMachineKey, for the EncryptionSecret1 column.
            ISelect select = builder_.Select(new IColumnName[] { builder_.ColumnName("EncryptionSecret1") },
                                    new IFromClause[] { builder_.FromClause(Tables.Computers.ToString()) },
                                    PredicateUtils.CombinePredicates(builder_,
                                                                     builder_.BinaryPred(BinOperators.Equals,
                                                                                         builder_.ColumnName("Name"),
                                                                                         builder_.Value(hostName)),
                                                                     WhereSynched_(true, Tables.Computers.ToString()),
                                                                     BinOperators.And),
                                    null, null);

            using (DataTable table = Select_(select))
            {
                if (table.Rows.Count == 0 || table.Rows[0].IsNull(0))
                    return null;
                return Convert.ToString(table.Rows[0][0]);
            }
        }

        public string GetEncryptionSecret2(string hostName)
        {
            // Same lookup as GetEncryptionMachineKey, for the EncryptionSecret2 column.
            ISelect select = builder_.Select(new IColumnName[] { builder_.ColumnName("EncryptionSecret2") },
                                    new IFromClause[] { builder_.FromClause(Tables.Computers.ToString()) },
                                    PredicateUtils.CombinePredicates(builder_,
                                                                     builder_.BinaryPred(BinOperators.Equals,
                                                                                         builder_.ColumnName("Name"),
                                                                                         builder_.Value(hostName)),
                                                                     WhereSynched_(true, Tables.Computers.ToString()),
                                                                     BinOperators.And),
                                    null, null);

            using (DataTable table = Select_(select))
            {
                if (table.Rows.Count == 0 || table.Rows[0].IsNull(0))
                    return null;
                return Convert.ToString(table.Rows[0][0]);
            }
        }

        public static IPredicate CreateLocalUsersPredicate(IQueryBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            // Tests whether SID starts with AuthenticationUtils.LocalUsersPrefix by comparing
            // LEFT(SID, prefix length) with the prefix. It keeps local users synched during sync
            // and hides them from directory searches.
            return builder.BinaryPred(BinOperators.Equals,
                                      builder.Value(AuthenticationUtils.LocalUsersPrefix),
                                      builder.FuncLeft(builder.ColumnName("SID"), builder.Value((uint)AuthenticationUtils.LocalUsersPrefix.Length))
                                     );
        }

        public static IPredicate CreateServedPredicate(IQueryBuilder builder)
        {
            ArgumentGuard.NotNull(builder);

            // ClientId is out of domain nodes
            // OR
            // authentication token is NOT NULL
            return builder.BinaryPred(
                            BinOperators.Or,
                            builder.UnaryPred(UnOperators.Not, PredicateUtils.CreateLikePredicateWithFreeSuffix(builder, "ClientId", "CLIENT_ID_")),
                            builder.UnaryPred(UnOperators.Not, builder.UnaryPred(UnOperators.IsNull, builder.ColumnName("AuthenticationToken")))
                        );
        }

        #endregion


        /// <summary>
        /// Shape shared by WhereByName_ and WhereContainersByPks_, so GetAllDirectoryObjects_ can
        /// filter the same three selects either by names or by container PKs.
        /// </summary>
        private delegate IPredicate WhereByListBuilder(IQueryBuilder builder, Tables table, IList values, bool exactMatch,
                                                       uint[] dnPks);

        #region IVirtualOuManagerDataSource Members

        public ILock GetVirtualOULock()
        {
            // Named lock with a 30-second wait shared by every virtual OU caller; the caller must
            // dispose it.
            return new DataLock(dbMgrFactory_, VIRTUAL_OU_LOCK_NAME, VIRTUAL_OU_LOCK_TIMEOUT);
        }

        public int MoveClientsIntoVirtualOU(uint[] pks, uint dnPk)
        {
            int changed = 0;
            // Every data source moves its own matching clients; the total changed is returned.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                changed += dataSource.MoveClientsIntoVirtualOU(pks, dnPk);
            }
            return changed;
        }

        public void DeleteVirtualOUs(uint[] dnPks)
        {
            // Deletes only containers that are both virtual and listed; other PKs in the list are
            // left in place.
            IDelete delete = builder_.DeleteWhere(
                Tables.Containers.ToString(),
                builder_.BinaryPred(BinOperators.And, WhereVirtualOU_(false),
                                    builder_.BinaryPred(BinOperators.In,
                                                        builder_.ColumnName("PK"),
                                                        builder_.Set(ConvertToValues_(builder_, dnPks)))
                                   )
                );

            // Computers with an empty FullDN (WhereUnderVirtualOU_) inside the listed containers
            // go back to Not In Domain.
            IUpdateFromValues update = builder_.UpdateFromValues(
                Tables.Computers.ToString(),
                new IColumnAssignment[] { builder_.ColumnAssignment("DN", builder_.Value(NOT_IN_DOMAIN_DNPK)) },
                builder_.BinaryPred(BinOperators.And, WhereUnderVirtualOU_(),
                                    builder_.BinaryPred(BinOperators.In,
                                                        builder_.ColumnName("DN"),
                                                        builder_.Set(ConvertToValues_(builder_, dnPks)))
                                   )
                );

            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                // Computers are moved before their containers are deleted, inside one transaction,
                // so once it commits no computer points at a deleted container.
                provider.DBMgr.StartTransaction();
                provider.DBMgr.Update(update);
                provider.DBMgr.Delete(delete);
                provider.DBMgr.Commit();
            }
        }

        public void RenameVirtualOU(uint dnPk, string newName)
        {
            // Example: newName Sales gives the DN "$$$Sales,Not In Domain".
            string newDn = string.Format(VIRTUAL_OU_DN_FORMAT, newName);

            IUpdateFromValues update = builder_.UpdateFromValues(
                Tables.Containers.ToString(),
                new IColumnAssignment[] { builder_.ColumnAssignment("DN", builder_.Value(newDn)),
                                          builder_.ColumnAssignment("Name", builder_.Value(newName)) },
                WherePkEquals_(dnPk));

            // Any container with this PK is renamed, virtual or not; no match throws
            // KeyNotFoundException.
            if (Update_(update) == 0)
            {
                throw new KeyNotFoundException(String.Format("Virtual OU with ID {0} was not found", dnPk));
            }
        }

        public DirectoryObject CreateVirtualOU(string name)
        {
            // The fresh GUID is the handle used to find the new row's PK after the insert, since
            // the insert does not return it.
            Guid guid = Guid.NewGuid();
            string dn = string.Format(VIRTUAL_OU_DN_FORMAT, name);

            IInsert insert = builder_.InsertFromValues(
                Tables.Containers.ToString(),
                new IColumnName[] { builder_.ColumnName("GUID"), builder_.ColumnName("Name"), builder_.ColumnName("DN"),
                                    builder_.ColumnName("Type"), builder_.ColumnName("IsVirtual") },
                new IValue[] { builder_.Value(guid), builder_.Value(name), builder_.Value(dn), 
                               builder_.Value(DirectoryObject.ObjectType.OU.ToString()), builder_.Value(true) });

            ISelect select = builder_.Select(new IColumnName[] { builder_.ColumnName("PK") },
                                             new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                             builder_.BinaryPred(BinOperators.Equals,
                                                                 builder_.ColumnName("GUID"), builder_.Value(guid)),
                                              null, null);

            IValue pk = builder_.Value(null);
            IValue pathPks = builder_.Value(null);

            // OU, Domain and Organization as numbers, one per entry of the PathPKs value written
            // below.
            string types = string.Format("{0},{1},{2}", (uint)DirectoryObject.ObjectType.OU,
                                         (uint)DirectoryObject.ObjectType.Domain, (uint)DirectoryObject.ObjectType.Organization);

            IUpdateFromValues update = builder_.UpdateFromValues(
                Tables.Containers.ToString(),
                new IColumnAssignment[] { builder_.ColumnAssignment("PathPKs", pathPks),
                                          builder_.ColumnAssignment("Types", builder_.Value(types)) },
                WherePkEquals_(pk));

            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                // An insert reporting zero rows is raised as a duplicate key.
                if (provider.DBMgr.Insert(insert) == 0)
                {
                    throw new DBExceptionDuplicateKey();
                }

                uint newId = Convert.ToUInt32(provider.DBMgr.ExecuteScalar(select));

                pk.Value = newId;
                // Example: new PK 15 gives PathPKs "15,2,1", that is the OU, then Not In Domain,
                // then the root.
                pathPks.Value = string.Format("{0},{1},1", newId, NOT_IN_DOMAIN_DNPK);

                provider.DBMgr.Update(update);

                // The same connection ran the insert, the lookup and the path update before this
                // object is returned.
                return DirectoryObject.ExistingObject(DirectoryObject.ObjectType.OU, newId);
            }
        }

        #endregion

        public static ISelect BuildClientNamesSelectStatement(IQueryBuilder builder, IList dnPks)
        {
            // Builds, without running, a select of synched computer names (aliased HostName) in
            // the given containers. An empty list throws ArgumentException.
            if (dnPks.Count == 0)
            {
                throw new ArgumentException("query has no values");
            }

            // get client ID's
            IList values = ConvertToValues_(builder, dnPks);

            IPredicate where = PredicateUtils.CombinePredicates(builder,
                builder.BinaryPred(BinOperators.In, builder.ColumnName("DN"), builder.Set(values)),
                WhereSynched_(true, Tables.Computers.ToString(), builder), BinOperators.And);

            return builder.Select(new IColumnName[] { builder.ColumnName("Name", "HostName")},
                                  new IFromClause[] {builder.FromClause(Tables.Computers.ToString())},
                                  where,
                                  null, null);
        }

        public static ISelect BuildUserNamesSelectStatement(IQueryBuilder builder, IList dnPks)
        {
            // Same shape for users, aliased UserName, but with no Synched filter.
            if (dnPks.Count == 0)
            {
                throw new ArgumentException("query has no values");
            }

            // get user  ID's
            IList values = ConvertToValues_(builder, dnPks);

            IPredicate where = builder.BinaryPred(BinOperators.In, builder.ColumnName("DN"), builder.Set(values));
            return builder.Select(new IColumnName[] { builder.ColumnName("Name", "UserName")},
                                  new IFromClause[] {builder.FromClause(Tables.Users.ToString())},
                                  where,
                                  null, null);
        }


        public static IExpression BuildContainerNameSelectExpression(IQueryBuilder builder, uint dnPK, string alias)
        {
            // Wraps a scalar subquery that returns the container's Name, so another select can
            // include it as a column named alias.
            IPredicate dnPkPredicate = builder.BinaryPred(BinOperators.Equals, builder.ColumnName("PK"), builder.Value(dnPK));

            return builder.ColumnExpression(
                    builder.Select(new IColumnName[] { builder.ColumnName("Name") },
                                   new IFromClause[] { builder.FromClause(Tables.Containers.ToString()) },
                                   dnPkPredicate, null, null),
                    alias
               );

        }

        public static ISelect BuildClientNamesByPkSelectStatement(IQueryBuilder builder, IList pks)
        {
            // Selects synched computer names by the computers' own PKs. ArgumentGuard rejects a
            // null or empty list.
            ArgumentGuard.NotNullOrEmpty(pks, "pks");

            // get client ID's
            IList values = ConvertToValues_(builder, pks);

            IPredicate where = PredicateUtils.CombinePredicates(builder,
                builder.BinaryPred(BinOperators.In, builder.ColumnName("PK"), builder.Set(values)),
                WhereSynched_(true, Tables.Computers.ToString(), builder), BinOperators.And);

            return builder.Select(new IColumnName[] { builder.ColumnName("Name", "HostName") },
                                  new IFromClause[] { builder.FromClause(Tables.Computers.ToString()) },
                                  where,
                                  null, null);
        }

        public static ISelect BuildClientNamesByDnPksSelectStatement(IQueryBuilder builder, IList dnPks)
        {
            // Same as BuildClientNamesSelectStatement, but a null or empty list is rejected by
            // ArgumentGuard.
            ArgumentGuard.NotNullOrEmpty(dnPks, "dnPks");

            // get client ID's
            IList values = ConvertToValues_(builder, dnPks);

            IPredicate where = PredicateUtils.CombinePredicates(builder,
                builder.BinaryPred(BinOperators.In, builder.ColumnName("DN"), builder.Set(values)),
                WhereSynched_(true, Tables.Computers.ToString(), builder), BinOperators.And);

            return builder.Select(new IColumnName[] { builder.ColumnName("Name", "HostName") },
                                  new IFromClause[] { builder.FromClause(Tables.Computers.ToString()) },
                                  where,
                                  null, null);
        }

        public static ISelect BuildUserNamesByPkSelectStatement(IQueryBuilder builder, IList pks)
        {
            // Selects user names by the users' own PKs, with no Synched filter.
            ArgumentGuard.NotNullOrEmpty(pks, "pks");

            // get user  ID's
            IList values = ConvertToValues_(builder, pks);

            IPredicate where = builder.BinaryPred(BinOperators.In, builder.ColumnName("PK"), builder.Set(values));
            return builder.Select(new IColumnName[] { builder.ColumnName("Name", "UserName") },
                                  new IFromClause[] { builder.FromClause(Tables.Users.ToString()) },
                                  where,
                                  null, null);
        }


        public static ISelect BuildUserNamesByDnPksSelectStatement(IQueryBuilder builder, IList dnPks)
        {
            // Selects user names in the given containers, with no Synched filter.
            ArgumentGuard.NotNullOrEmpty(dnPks, "dnPks");

            // get user  ID's
            IList values = ConvertToValues_(builder, dnPks);

            IPredicate where = builder.BinaryPred(BinOperators.In, builder.ColumnName("DN"), builder.Set(values));
            return builder.Select(new IColumnName[] { builder.ColumnName("Name", "UserName") },
                                  new IFromClause[] { builder.FromClause(Tables.Users.ToString()) },
                                  where,
                                  null, null);
        }

        public static ISelect BuildDeviceNamesByDnPksSelectStatement(IQueryBuilder builder, IList dnPks)
        {
            // Selects mobile device names (aliased HostName) in the given containers from the
            // mobile devices table.
            ArgumentGuard.NotNullOrEmpty(dnPks, "dnPks");

            // get device names
            IList values = ConvertToValues_(builder, dnPks);

            IPredicate where = builder.BinaryPred(BinOperators.In, builder.ColumnName("DN"), builder.Set(values));
            return builder.Select(new IColumnName[] { builder.ColumnName("Name", "HostName") },
                                  new IFromClause[] { builder.FromClause(Tables.Mobiledevices.ToString()) },
                                  where,
                                  null, null);
        }

        #region Utilities

        private void DeleteUnsynched_(DBManager dbMgr, Tables tableName)
        {
            // Deletes every row of the table whose Synched is false.
            IDeleteWhere deleteFromTable = builder_.DeleteWhere(tableName.ToString(), WhereSynched_(false, tableName.ToString()));
            dbMgr.Delete(deleteFromTable);
        }

        private void CreateDataSourcesList_(IComputersSelectExtender extender)
        {
            // Fixed order, computers then mobile devices. Both share this tracer, factory and
            // license tracker.
            dataSources_ = new List<IDomainDataSource>();
            dataSources_.Add(new DBComputersDataSource(tracer_, dbMgrFactory_, licenseTracker_, extender));
            dataSources_.Add(new DBMobileDeviceDataSource(tracer_, dbMgrFactory_, licenseTracker_));
        }

        private DataTable GetAllContainers_(ILock syncLock)
        {
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                // Uses the lock's connection when one is given and the provider's otherwise. A
                // provider connection is acquired in both cases and returned when the block ends.
                DBManager dbMgr = syncLock != null ? syncLock.State as DBManager : provider.DBMgr;

                ISelect select = builder_.Select(
                        new IColumnName[] { builder_.ColumnName("PK"), builder_.ColumnName("DN") },
                        new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                        WhereSynched_(true, Tables.Containers.ToString()),
                        null, null);

                // The table outlives the using block; it belongs to the caller or to the
                // containers_ cache.
                DataTable table = dbMgr.Select(select);

                tracer_.Info("Got {0} existing rows from containers table", table.Rows.Count);

                return table;
            }
        }

        /***
         * computerName - For matching purpose - we also match with a clientId beginning with CLIENT_ID_
         * dnPk - For updating
         * fullDN - For updating
         * accessibleName - For updating
         * guid - for matching with the GUID column
         * insertComputer - a pre-packed insert computer command (saves sql creation)
         * 
         */
        private void HandleNotFoundGuids_(DBManager dbMgr, string computerName, string dnPk, string fullDN,
                            string accessibleName, string guid, IInsert insertComputer)
        {
            // this is the threatment mentioned in GetDNPK_ -> a machine that moved between domains 
            // got a new AD GUID assigned. try to catch them based on their last know location +
            // a new GUID as set by the domain manager

            // this is the point where we have the new GUID. see if we can update them by name, so that the rest
            // of the updates will match also based on name

            IUpdateFromValues updateComputer = builder_.UpdateFromValues(Tables.Computers.ToString(),
                                             new IColumnAssignment[] {
                                                builder_.ColumnAssignment("GUID", builder_.Value(guid)),
                                                builder_.ColumnAssignment("DN", builder_.Value(dnPk)),
                                                builder_.ColumnAssignment("FullDN", builder_.Value(fullDN)),
                                                builder_.ColumnAssignment("AccessibleName", builder_.Value(accessibleName)),
                                                builder_.ColumnAssignment("Synched", builder_.Value(true))},
                                                PredicateUtils.CombinePredicates(builder_, BinOperators.And, new IPredicate[]{
                                                   WhereDnEquals_(NOT_IN_DOMAIN_DNPK),
                                                   PredicateUtils.CombinePredicates(builder_, BinOperators.Or, new IPredicate[]{
                                                        PredicateUtils.CreateEqualsPredicate(builder_, "ClientId", "CLIENT_ID_" + computerName),
                                                        PredicateUtils.CreateEqualsPredicate(builder_, "ClientId", computerName)})
                                                })
                                              );

            // Takeover matches only Not In Domain rows whose ClientId is CLIENT_ID_ plus the name,
            // or the bare name. Failing that, the caller's prebuilt insert runs with the values
            // the caller bound into its placeholders, so those must be set before this call.
            if (dbMgr.Update(updateComputer) == 0)
            {
                dbMgr.Insert(insertComputer);
            }
        }

        /// <summary>
        /// Creates the statement that marks all the rows of a table as unsynched
        /// </summary>
        private void CreateUpdateAllUnsynchedQuery_()
        {
            // Table name and predicate are placeholders that UpdateAllUnsynchedQuery_ fills in on
            // each use.
            updateAllUnsynchedStatement_ = builder_.UpdateFromValues(
                    string.Empty, // to be set later
                    new IColumnAssignment[] {
                        builder_.ColumnAssignment("Synched", builder_.Value(false))
                    },
                    null); // to be set later
        }

        /// <summary>
        /// Retargets the shared statement's table and predicate for one run and then restores the
        /// predicate; the table keeps its last value. Because one object holds both, calls must not
        /// run concurrently.
        /// </summary>
        private void UpdateAllUnsynchedQuery_(DBManager dbMgr, Tables tableName, IPredicate where)
        {
            tracer_.Info("Updating {0} table to unsynched", tableName.ToString());
            updateAllUnsynchedStatement_.Table = builder_.TableName(tableName.ToString());
            IPredicate oldPredicate = updateAllUnsynchedStatement_.Where;
            // Groups and users pass null here to mark every row; containers and computers pass a
            // filter.
            updateAllUnsynchedStatement_.Where = where;
            dbMgr.Update(updateAllUnsynchedStatement_);
            updateAllUnsynchedStatement_.Where = oldPredicate;
        }

        /// <summary>
        /// Counts the unsynched rows in the table and, when there are any, writes a warning with
        /// that count to the Windows event log. Nothing is deleted.
        /// </summary>
        private void HandleUnsynchedObjects_(DBManager dbMgr, Tables table, DirectoryObject.ObjectType objectType)
        {
            // kind of ugly, but it avoid creation of too many select statmeents
            ((IFromTable)selectUnsynchedObjectsCountStatement_.From[0]).Table.Name = table.ToString();

            // The select object is shared, so its table name was retargeted just above for this
            // run.
            object result = dbMgr.ExecuteScalar(selectUnsynchedObjectsCountStatement_);
            if (result == null || result is DBNull)
            {
                tracer_.Warning("Couldn't retrieve unsynched {0}s count", objectType.ToString());
                return;
            }

            int numRows = Convert.ToInt32(result);
            if (numRows == 0)
            {
                return;
            }
            try
            {
                // The event source name comes from branding text. Any failure writing the entry is
                // swallowed, so reporting never stops cleanup.
                EventLog.WriteEntry(
                           BrandingUtils.GetText("COMPANY_NAME"),
                           string.Format("Domain Sync: {0} {1}s should be deleted", numRows, objectType.ToString()),
                           EventLogEntryType.Warning);
            }
            catch { }
        }

        /// <summary>
        /// Creates the updates statement for the marked-as-served unsynched computers
        /// </summary>
        private void CreateUpdateServedUnsynchedQuery_()
        {
            // AccessibleName is copied from each row's own Name column, not from a constant.
            updateServedUnsynchedStatement_ = builder_.UpdateFromValues(
                    Tables.Computers.ToString(),
                    new IColumnAssignment[] {
                        builder_.ColumnAssignment("Synched", builder_.Value(true)),
                        builder_.ColumnAssignment("DN", builder_.Value(NOT_IN_DOMAIN_DNPK)),
                        builder_.ColumnAssignment("FullDN", builder_.Value(string.Empty)),
                        builder_.ColumnAssignment("AccessibleName", builder_.ColumnName("Name"))
                    },
                    builder_.BinaryPred(
                                BinOperators.And,
                                WhereSynched_(false, Tables.Computers.ToString()),
                                CreateServedPredicate(builder_)
                      )
                      );
        }

        private void CreateUpdateUnsynchedComputersQuery_()
        {
            // Same relocation as the served-unsynched statement, but Synched stays false, so
            // CleanDeadObjects leaves the moved rows unsynched.
            updateUnsynchedComputersStatement_ = builder_.UpdateFromValues(
                    Tables.Computers.ToString(),
                    new IColumnAssignment[] {
                        builder_.ColumnAssignment("DN", builder_.Value(NOT_IN_DOMAIN_DNPK)),
                        builder_.ColumnAssignment("FullDN", builder_.Value(string.Empty)),
                        builder_.ColumnAssignment("AccessibleName", builder_.ColumnName("Name"))
                    },
                    WhereSynched_(false, Tables.Computers.ToString())
                      );
        }

        private void CreateUpdateUnsynchedLocalUsersQuery_()
        {
            // Only unsynched rows whose SID has the local-users prefix are re-marked synched.
            updateUnsynchedLocalUsersStmt_ =
                        builder_.UpdateFromValues(
                            Tables.Users.ToString(),
                            new IColumnAssignment[] { builder_.ColumnAssignment("Synched", builder_.Value(true)) },
                            builder_.BinaryPred(BinOperators.And,
                                                WhereSynched_(false, Tables.Users.ToString()),
                                                CreateLocalUsersPredicate(builder_)));
        }

        private void CreateUpdateInvalidateGroupCacheQuery_()
        {
            // Table and predicate are placeholders; UpdateInvalidateGroupCache_ sets the table
            // before each run.
            updateInvalidateGroupCacheStatement_ = builder_.UpdateFromValues(
                    string.Empty, // to be set later
                    new IColumnAssignment[] {
                        builder_.ColumnAssignment("GroupsValid", builder_.Value(false))
                    },
                    null); // to be set later
        }

        private void CreateSelectUnsynchedObjectsCountQuery_()
        {
            // Starts on the users table; HandleUnsynchedObjects_ overwrites the table name before
            // every run.
            selectUnsynchedObjectsCountStatement_ = builder_.Select(
                                        new IExpression[] { builder_.FuncCount(builder_.ColumnName("PK")) },
                                        new IFromClause[] { builder_.FromClause(Tables.Users.ToString()) },
                                        builder_.BinaryPred(BinOperators.Equals,
                                                builder_.ColumnName("Synched"), builder_.Value(false)),
                                        null, null);
        }

        private void UpdateInvalidateGroupCache_(DBManager dbMgr, Tables tableName)
        {
            // The shared statement is retargeted for each call. It was built with a null
            // predicate, the same form UpdateGroups and UpdateUsers use to mark every row.
            updateInvalidateGroupCacheStatement_.Table = builder_.TableName(tableName.ToString());
            dbMgr.Update(updateInvalidateGroupCacheStatement_);

        }

        /// <summary>
        /// Looks up an object's container PK in the in-memory containers table with
        /// DataTable.Select, which takes a filter expression, so the DN is escaped for that syntax
        /// first. Escaped \# becomes # and three backslashes become two before matching, so CN=A\#B
        /// is looked up as CN=A#B.
        /// </summary>
        private object GetDNPK_(DirectoryObject obj, DataTable containers)
        {
            // quote each apostrophe in order to find the correct path in this SQL clause:
            // (For example, replace "John's Users" with "John''s Users")
            string dn = obj.DistinguishedName.Replace("'", "''");

            // find the pk of the matching container
            DataRow[] rows = containers.Select(string.Format("DN = '{0}'", dn.Replace("\\#", "#").Replace("\\\\\\", "\\\\")));
            if (rows.Length == 0)
            {
                // there is no equivalent container. we need to put this object in the 'Not in the domain' group
                tracer_.Warning("DN {0} of Object {1}:{2} does not exist. It will appear as Not In Domain", obj.DistinguishedName, obj.Type, obj.Name);
                return NOT_IN_DOMAIN_DNPK;
            }

            // The PK is returned as the table stores it, an object, and bound directly into DN
            // placeholders.
            return rows[0]["PK"];
        }

        private void ServeClientFromResults_(string clientId, AgentTypes agentType, DbManagerProvider provider, DataTable table)
        {
            // Serves the row named by the first result row's PK.
            uint pk = Convert.ToUInt32(table.Rows[0]["PK"]);
            ServeClientByPk_(clientId, agentType, provider, pk);
        }

        private DataTable SelectWhereClientId_(string clientId, DbManagerProvider provider)
        {
            // Matches only the exact ClientId, not the CLIENT_ID_ form, among synched computers.
            // No match throws E_DATABASE.
            ISelect selectQuery =
                 builder_.Select(new IColumnName[] { builder_.ColumnName("PK") },
                                 new IFromClause[] { builder_.FromClause(Tables.Computers.ToString()) },
                                 PredicateUtils.CombinePredicates(builder_,
                                                                  builder_.BinaryPred(BinOperators.Equals,
                                                                                      builder_.ColumnName("ClientId"),
                                                                                      builder_.Value(clientId)),
                                                                  WhereSynched_(true, Tables.Computers.ToString()),
                                                                  BinOperators.And),
                                 null, null);

            DataTable table = provider.DBMgr.Select(selectQuery);

            if (table.Rows.Count == 0)
            {
                throw new SOperationAbortedException(Errors.E_DATABASE, "Could not Serve client {0}, ID was not found", clientId);
            }
            return table;
        }

        private void ServeClientByPk_(string clientId, AgentTypes agentType, DbManagerProvider provider, uint pk)
        {
            // Serving sets EndpointStatus to 1, replaces any placeholder ClientId with the real
            // one and records the agent type. Zero updated rows throws.
            IUpdateFromValues updateQuery =
                 builder_.UpdateFromValues(Tables.Computers.ToString(),
                                           new IColumnAssignment[] {
                                                builder_.ColumnAssignment("EndpointStatus", builder_.Value(1)),
                                                builder_.ColumnAssignment("ClientId", builder_.Value(clientId)),
                                                builder_.ColumnAssignment("HostType", builder_.Value((int)agentType)) },
                                           WherePkEquals_(pk));

            if (provider.DBMgr.Update(updateQuery) == 0)
            {
                throw new SOperationAbortedException(Errors.E_DATABASE, "Could not Serve client {0}", clientId);
            }
        }
        private bool CheckAndUpdateClientInfo_(string clientId, string hostName, GetClientDirectoryObjectHandler callback, DbManagerProvider provider, out string oldClientId)
        {
            // Reconciles a client ID that has no synched row before its seat is served. Returns
            // true only when a row found by directory GUID was renamed to this ID (oldClientId
            // then holds its previous ID), or when the directory computer had no row and was
            // written; otherwise false with oldClientId equal to clientId. Unsynched rows are
            // restored first: by client ID when the host is not in the directory, by GUID when it
            // is.
            oldClientId = clientId;

            // try to find if the client already exists by client id
            ISelect selectQuery = builder_.Select(new IExpression[] { builder_.FuncCount(builder_.ColumnName("ClientId")) },
                                                  new IFromClause[] { builder_.FromClause(Tables.Computers.ToString()) },
                                                  PredicateUtils.CombinePredicates(
                                                            builder_,
                                                            WhereClientId_(clientId),
                                                            WhereSynched_(true, Tables.Computers.ToString()),
                                                            BinOperators.And),
                                                  null, null);

            // Counts synched rows holding the ID in bare or CLIENT_ID_ form; any match means there
            // is nothing to reconcile.
            int idCount = Convert.ToInt32(provider.DBMgr.ExecuteScalar(selectQuery));

            // if the ID exists, nothing new should happen
            if (idCount != 0)
            {
                return false;
            }

            // Without a callback the directory cannot be asked, so an unknown ID fails here.
            if (callback == null)
            {
                throw new SOperationAbortedException(Errors.E_DATABASE, "Could not serve client {0} with ID {1}. Client ID doesn't exist", hostName, clientId);
            }

            // if the client does not exist, try to find out if it exists in the domain with a different guid.
            DirectoryObject info = callback(hostName);

            // Only unsynched rows are restored; each branch below adds its own match key.
            IPredicate wherePredicate = WhereSynched_(false, Tables.Computers.ToString());

            // the host is not in the domain - find it by the client id
            if (info == null)
            {
                tracer_.Info("Client with ID: {0} and Name: {1} is not in domain", clientId, hostName);
                // if we got here, and clientId is a pk, then this computer _was_ in the domain, 
                // and was removed, and since the mark-as-unused statement also removed the 
                // authentication token, we need to manually override it back if the computer is still there
                wherePredicate = PredicateUtils.CombinePredicates(builder_,
                                                                  BinOperators.And, new IPredicate[]{
                                                        WhereClientId_(clientId),
                                                        wherePredicate,
                                                        builder_.UnaryPred(UnOperators.IsNull, builder_.ColumnName("AuthenticationToken"))
                    });
            }
            // the host is in the domain - find it by its guid
            else
            {
                wherePredicate = PredicateUtils.CombinePredicates(builder_,
                                                                  builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("GUID"), builder_.Value(info.Guid)),
                                                                  wherePredicate,
                                                                  BinOperators.And);
            }

            IUpdateFromValues updateQuery =
                  builder_.UpdateFromValues(Tables.Computers.ToString(),
                                            new IColumnAssignment[] { builder_.ColumnAssignment("Synched", builder_.Value(true)) },
                                           wherePredicate);

            // the client was marked as served, but was not removed yet
            if (1 == provider.DBMgr.Update(updateQuery))
            {
                // Exactly one restored row counts. With directory info the method starts over, and
                // this cannot repeat because the restored row is now synched and no longer matches
                // the unsynched update.
                tracer_.Warning("The client id {0} is marked as archived - restoring!", clientId);
                // a rare case where the client was removed at the same time of updating, 
                // now we set it back to served, try to find it again
                if (info != null)
                {
                    return CheckAndUpdateClientInfo_(clientId, hostName, callback, provider, out oldClientId);
                }
            }

            // last known row was not removed, no need to fetch additional info from the domain manager
            if (info == null)
            {
                // Host not in the directory: any restore is done and there is nothing to rename.
                return false;
            }

            // Finds the synched row without an AuthenticationToken that holds the directory GUID,
            // to learn its current ClientId.
            IPredicate whereDetails = PredicateUtils.CombinePredicates(builder_,
                                                                       BinOperators.And, new IPredicate[]{
                                                      builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("GUID"), builder_.Value(info.Guid)),
                                                      builder_.UnaryPred(UnOperators.IsNull, builder_.ColumnName("AuthenticationToken")),
                                                      WhereSynched_(true, Tables.Computers.ToString())
                                                  });

            selectQuery = builder_.Select(new IColumnName[] { builder_.ColumnName("ClientId") },
                                          new IFromTable[] { builder_.FromClause(Tables.Computers.ToString()) },
                                          whereDetails, null, null);

            using (DataTable table = provider.DBMgr.Select(selectQuery))
            {
                if (table.Rows.Count == 0)
                {
                    tracer_.Info("Client with ID: {0} and Name: {1} and GUID: {2} was not found, updating with domain info", clientId, hostName, info.Guid);
                    // No such row: the directory computer is written through InsertComputer_,
                    // using the cached containers table, and oldClientId stays clientId.
                    return InsertComputer_(info, GetAllContainers(null));
                }
                // The row's current ClientId becomes oldClientId, so the caller can rename the
                // license seat from it.
                oldClientId = Convert.ToString(table.Rows[0][0]);
            }


            // update the client
            tracer_.Info("Updating client with ID: {0} and Name: {1} using GUID", clientId, hostName);

            updateQuery = builder_.UpdateFromValues(Tables.Computers.ToString(),
                                        new IColumnAssignment[] {
                                            builder_.ColumnAssignment("Name", builder_.Value(hostName)),
                                            builder_.ColumnAssignment("ClientId", builder_.Value(clientId))
                                        },
                                        PredicateUtils.CombinePredicates(builder_,
                                                                         BinOperators.And, new IPredicate[]{
                                                        builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("GUID"), builder_.Value(info.Guid)),
                                                        builder_.UnaryPred(UnOperators.IsNull, builder_.ColumnName("AuthenticationToken")),
                                                        WhereSynched_(true, Tables.Computers.ToString())
                                                    }));

            // Only exactly one updated row counts. Otherwise oldClientId is reset so the caller
            // renames no seat.
            bool updated = 1 == provider.DBMgr.Update(updateQuery);

            if (!updated)
            {
                tracer_.Warning("Client with ID: {0} and Name: {1} and GUID: {2} was not found", clientId, hostName, info.Guid);
                oldClientId = clientId;
            }
            return updated;
        }

        private static string ExtractContainerPaths_(DataRow row, out string dn)
        {
            dn = Convert.ToString(row["DN"]);
            // Convert.ToString maps DBNull to an empty string, so a container without PathPKs
            // yields "" rather than null.
            return Convert.ToString(row["PathPKs"]);
        }

        private static uint ExtractDominInfo_(DataRow row, out string fullDn, out string dn, out uint dnPk, out string paths, out string types, out string groups, out bool groupsValid)
        {
            // Reads a row from the user or computer join: dnPk is the object's own DN column (a
            // container PK) and DN is the container's DN text.
            dnPk = Convert.ToUInt32(row["dnPk"]);
            dn = Convert.ToString(row["DN"]);
            fullDn = Convert.ToString(row["FullDN"]);
            // A null PathPKs gives null paths and types, which lets a cleared path be told apart
            // from an empty one.
            if (row.IsNull("PathPKs"))
            {
                paths = null;
                types = null;
            }
            else
            {
                paths = Convert.ToString(row["PathPKs"]);
                types = Convert.ToString(row["Types"]);
            }
            groups = row.IsNull("Groups") ? null : Convert.ToString(row["Groups"]);
            // GroupsValid is read as stored; InvalidateGroupCache and renames set it to false.
            groupsValid = Convert.ToBoolean(row["GroupsValid"]);
            return Convert.ToUInt32(row["PK"]);
        }

        private DataRow SelectUserDomainInfo_(string name, DBManager dbMgr)
        {
            // Joins Users to Containers on Users.DN = Containers.PK. The user's DN column is
            // returned as dnPk so it does not clash with the container's DN. The name may match
            // Name, NetBiosName or ActualNetBiosName, with no Synched filter, and the first row
            // wins.
            ISelect selectQuery =
                builder_.Select(
                    new IColumnName[] { 
                        builder_.ColumnName(Tables.Users + "." + "PK"),  
                        builder_.ColumnName("FullDN"), builder_.ColumnName(Tables.Users + "." + "DN", "dnPk"), 
                        builder_.ColumnName(Tables.Containers + "." + "DN"),
                        builder_.ColumnName("Groups"), builder_.ColumnName("GroupsValid"), builder_.ColumnName("PathPKs"), builder_.ColumnName("Types") },
                    new IFromClause[] { builder_.FromClause(Tables.Users.ToString()), builder_.FromClause(Tables.Containers.ToString()) },
                    builder_.BinaryPred(BinOperators.And,
                        builder_.BinaryPred(BinOperators.Or,
                            builder_.BinaryPred(BinOperators.Or,
                                                builder_.BinaryPred(BinOperators.Equals,
                                                                    builder_.ColumnName(Tables.Users + "." + "Name"),
                                                                    builder_.Value(name)),
                                                builder_.BinaryPred(BinOperators.Equals,
                                                                    builder_.ColumnName(Tables.Users + "." + "NetBiosName"),
                                                                    builder_.Value(name))),
                            builder_.BinaryPred(BinOperators.Equals,
                                                builder_.ColumnName(Tables.Users + "." + "ActualNetBiosName"),
                                                builder_.Value(name))),
                        builder_.BinaryPred(BinOperators.Equals,
                                            builder_.ColumnName(Tables.Users + "." + "DN"),
                                            builder_.ColumnName(Tables.Containers + "." + "PK"))),
                    null, null);

            DataTable table = dbMgr.Select(selectQuery);

            return table.Rows.Count == 0 ? null : table.Rows[0];
        }

        private DataRow SelectUserDomainInfoBySID_(string name, DBManager dbMgr)
        {
            // Same join and columns as SelectUserDomainInfo_, matched on the SID column only.
            ISelect selectQuery =
               builder_.Select(
                   new IColumnName[] { 
                        builder_.ColumnName(Tables.Users + "." + "PK"),  
                        builder_.ColumnName("FullDN"), builder_.ColumnName(Tables.Users + "." + "DN", "dnPk"), 
                        builder_.ColumnName(Tables.Containers + "." + "DN"),
                        builder_.ColumnName("Groups"), builder_.ColumnName("GroupsValid"), builder_.ColumnName("PathPKs"), builder_.ColumnName("Types") },
                   new IFromClause[] { builder_.FromClause(Tables.Users.ToString()), builder_.FromClause(Tables.Containers.ToString()) },
                   PredicateUtils.CombinePredicates(builder_,
                                                    builder_.BinaryPred(BinOperators.Equals,
                                                                        builder_.ColumnName(Tables.Users + "." + "SID"),
                                                                        builder_.Value(name)),
                                                    builder_.BinaryPred(BinOperators.Equals,
                                                                        builder_.ColumnName(Tables.Users + "." + "DN"),
                                                                        builder_.ColumnName(Tables.Containers + "." + "PK")),
                                                    BinOperators.And),
                   null, null);


            DataTable table = dbMgr.Select(selectQuery);

            return table.Rows.Count == 0 ? null : table.Rows[0];
        }

        private DataRow SelectContainerDomainInfo_(uint objectID, DBManager dbMgr)
        {
            // Null when no container has this PK; GetInfoForContainer reads only PathPKs and DN
            // from the row.
            ISelect selectQuery =
                builder_.Select(new IColumnName[] { builder_.ColumnName(Tables.Containers + "." + "PathPKs"),
                                                    builder_.ColumnName(Tables.Containers + "." + "DN"),
                                                    builder_.ColumnName(Tables.Containers + "." + "LevelType"),
                                                    builder_.ColumnName(Tables.Containers + "." + "IsVirtual")},
                                new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                builder_.BinaryPred(BinOperators.Equals,
                                          builder_.ColumnName(Tables.Containers + "." + "PK"),
                                          builder_.Value(objectID)),
                                          null, null);

            DataTable table = dbMgr.Select(selectQuery);

            return table.Rows.Count == 0 ? null : table.Rows[0];
        }

        private string SelectDnFromContainer_(uint pk, DBManager dbMgr)
        {
            // Null when the PK is unknown.
            ISelect selectQuery =
                builder_.Select(new IColumnName[] { builder_.ColumnName(Tables.Containers + "." + "DN") },
                                new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                builder_.BinaryPred(BinOperators.Equals,
                                          builder_.ColumnName(Tables.Containers + "." + "PK"),
                                          builder_.Value(pk)),
                                          null, null);

            DataTable table = dbMgr.Select(selectQuery);

            return table.Rows.Count == 0 ? null : Convert.ToString(table.Rows[0][0]);
        }

        private uint[] SelectContainerIdByName_(string name, bool virtualOuOnly, DBManager dbMgr)
        {
            IPredicate where = builder_.BinaryPred(BinOperators.Equals,
                builder_.ColumnName(Tables.Containers + "." + "Name"),
                builder_.Value(name));

            // Restricts the name match to rows with IsVirtual true; Not In Domain level containers
            // are not added because orNotInDomain is false.
            if (virtualOuOnly)
            {
                where = builder_.BinaryPred(BinOperators.And, WhereVirtualOU_(false), where);
            }

            ISelect selectQuery =
                builder_.Select(new IColumnName[] { builder_.ColumnName("PK") },
                                new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                where,
                                null, null);

            DataTable table = dbMgr.Select(selectQuery);


            // An empty result gives null, not an empty array.
            if (table.Rows.Count == 0)
            {
                return null;
            }


            uint[] result = new uint[table.Rows.Count];
            for (int i = 0; i < table.Rows.Count; i++)
            {
                result[i] = Convert.ToUInt32(table.Rows[i]["PK"]);
            }
            return result;
        }


        private void SelectPathsByDn_(string dn, DBManager dbMgr, out uint[] paths)
        {
            // Substring match on DN: "%OU=A,DC=x%" finds the container itself and every container
            // whose DN contains that text.
            string stringToSearch = String.Format("%{0}%", dn); //"%dn%"
            ISelect selectQuery =
                builder_.Select(new IColumnName[] { builder_.ColumnName(Tables.Containers + "." + "PK") },
                                new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                builder_.BinaryPred(BinOperators.Like,
                                          builder_.ColumnName(Tables.Containers + "." + "DN"),
                                          builder_.Value(stringToSearch)),
                                          null, null);

            DataTable table = dbMgr.Select(selectQuery);


            if (table.Rows.Count == 0)
            {
                paths = new uint[0];
                return;
            }
            paths = new uint[table.Rows.Count];
            int index = 0;
            foreach (DataRow row in table.Rows)
            {
                paths[index] = Convert.ToUInt32(row["PK"]);
                ++index;
            }
        }

        private DataRow SelectComputerDomainInfo_(string name, DBManager dbMgr)
        {
            // Joins Computers to Containers on Computers.DN = Containers.PK, only for synched
            // computers with this exact Name. The first row wins.
            ISelect selectQuery =
                builder_.Select(
                    new IColumnName[] { builder_.ColumnName(Tables.Computers + "." + "PK"), 
                                        builder_.ColumnName("FullDN"), builder_.ColumnName(Tables.Computers + "." + "DN", "dnPk"), 
                                        builder_.ColumnName(Tables.Containers + "." + "DN"), 
                                        builder_.ColumnName("Groups"), builder_.ColumnName("GroupsValid"), builder_.ColumnName("PathPKs"), builder_.ColumnName("Types") },
                                new IFromClause[] { builder_.FromClause(Tables.Computers.ToString()), builder_.FromClause(Tables.Containers.ToString()) },
                                PredicateUtils.CombinePredicates(builder_, BinOperators.And, new IPredicate[] {
                                                                  builder_.BinaryPred(BinOperators.Equals,
                                                                                      builder_.ColumnName(Tables.Computers + "." + "Name"),
                                                                                      builder_.Value(name)),
                                                                  builder_.BinaryPred(BinOperators.Equals,
                                                                                      builder_.ColumnName(Tables.Computers + "." + "DN"),
                                                                                      builder_.ColumnName(Tables.Containers + "." + "PK")),
                                                                  WhereSynched_(true, Tables.Computers.ToString())
                                                                  }),
                                null, null);

            DataTable table = dbMgr.Select(selectQuery);

            return table.Rows.Count == 0 ? null : table.Rows[0];
        }

        /// <summary>
        /// Maps group SIDs to group PKs and stores them as a comma-separated Groups string on the
        /// object's row. GroupsValid is true only when every SID resolved: 3 SIDs with 2 known
        /// groups store two PKs and false, while no SIDs store an empty string and true without a
        /// query.
        /// </summary>
        private uint[] CalculateAndUpdateGroups_(Tables tableName, uint pk, string[] sids)
        {
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                string groups;
                uint[] groupsArray;

                if (sids.Length == 0)
                {
                    // optimization
                    groups = string.Empty;
                    groupsArray = new uint[0];
                }
                else
                {
                    // SIDs are bound with the USE_S_PREFIX hint for the SQL provider.
                    IList values = ConvertToValues_(builder_, sids, true);

                    ISelect sidsQuery =
                        builder_.Select(new IColumnName[] { builder_.ColumnName("PK") },
                                        new IFromClause[] { builder_.FromClause(Tables.Groups.ToString()) },
                                        builder_.BinaryPred(
                                                BinOperators.In, builder_.ColumnName("SID"), builder_.Set(values)
                                        ), null, null);


                    DataTable table = provider.DBMgr.Select(sidsQuery);


                    groupsArray = new uint[table.Rows.Count];
                    string[] groupsStrings = new string[table.Rows.Count];
                    for (int i = 0; i < table.Rows.Count; ++i)
                    {
                        groupsArray[i] = Convert.ToUInt32(table.Rows[i]["PK"]);
                        groupsStrings[i] = Convert.ToString(groupsArray[i]);
                    }
                    // PKs keep the query's row order, not the order of the SIDs.
                    groups = String.Join(",", groupsStrings);
                }

                IUpdateFromValues update = builder_.UpdateFromValues(tableName.ToString(),
                            new IColumnAssignment[]
                                {
                                    builder_.ColumnAssignment("Groups", builder_.Value(groups)),
                                    builder_.ColumnAssignment("GroupsValid", builder_.Value(sids.Length == groupsArray.Length))},
                            WherePkEquals_(pk));

                provider.DBMgr.Update(update);

                return groupsArray;
            }
        }

        private static uint NewUserOrComputer_(out string fullDn, out string dn, out uint dnPk, out string paths, out string types, out string groups, out bool groupsValid)
        {
            // not in the domain
            fullDn = string.Empty;
            dn = string.Empty;
            dnPk = NOT_IN_DOMAIN_DNPK; //2 - The PK of "Not in Domain"
            paths = NOT_IN_DOMAIN_PATHS;
            types = NOT_IN_DOMAIN_TYPES;
            groups = string.Empty;
            groupsValid = true;
            return 0;
        }

        private static DirectoryObject DirectoryObjectFromRow_(DirectoryObject.ObjectType type, uint pk, DataRow row)
        {
            DirectoryObject obj = DirectoryObject.ExistingObject(type, pk);
            // Names containing a backslash go through LdapUtils.FormatForDisplay; all other names
            // are used as stored.
            obj.Name = row["Name"].ToString().Contains(@"\") ? LdapUtils.FormatForDisplay(Convert.ToString(row["Name"])) : Convert.ToString(row["Name"]);
            obj.DistinguishedName = Convert.ToString(row["DN"]);
            if (DirectoryObject.ObjectType.Group == type)
            {
                // Only group rows carry a Description column, so other types never read it.
                obj.Description = Convert.ToString(row["Description"]);
            }

            if ((DirectoryObject.ObjectType.Container & type) != 0 && type != DirectoryObject.ObjectType.Group)
            {
                // Only containers (not groups) carry LevelType and IsVirtual; a null LevelType maps to 0.
                obj.LevelType = (LevelType)(row.IsNull("LevelType") ? 0 : Convert.ToInt32((row["LevelType"])));
                obj.IsVirtualOU = !row.IsNull("IsVirtual") && Convert.ToBoolean(row["IsVirtual"]);
            }
            else
            {
                obj.LevelType = Caltavex.Common.Domain.LevelType.None;
                obj.IsVirtualOU = false;
            }

            return obj;
        }

        private DataRow GetDirectoryObject_(DirectoryObject.ObjectType type, uint pk, DBManager dbMgr)
        {
            DataTable table;
            // Container kinds go to SelectContainer_, groups and users to joins that also return
            // ContainerPK, and computers and mobile devices to the matching data source. Other
            // types throw ArgumentException, and an empty result gives null.
            switch (type)
            {
                case DirectoryObject.ObjectType.OU:
                case DirectoryObject.ObjectType.Domain:
                case DirectoryObject.ObjectType.Organization:
                    table = SelectContainer_(type, pk, dbMgr);
                    break;
                case DirectoryObject.ObjectType.Group:
                    table = SelectGroup_(pk, dbMgr);
                    break;
                case DirectoryObject.ObjectType.User:
                    table = SelectUser_(pk, dbMgr);
                    break;
                case DirectoryObject.ObjectType.Computer:
                case DirectoryObject.ObjectType.MobileDevice:
                    table = SelectObject_(type, pk);
                    break;
                default:
                    throw new ArgumentException("Unknown object type", "type");
            }

            return table.Rows.Count == 0 ? null : table.Rows[0];
        }

        private DataTable SelectObject_(DirectoryObject.ObjectType type, uint pk)
        {
            // The first data source whose DirectoryObjectType equals type answers. If none does,
            // an empty table comes back and the caller sees a null row.
            foreach (IDomainDataSource dataSource in dataSources_)
            {
                if (dataSource.DirectoryObjectType == type)
                    return dataSource.SelectObject(pk);
            }
            return new DataTable();

        }

        private DataTable SelectContainer_(DirectoryObject.ObjectType type, uint pk, DBManager dbMgr)
        {
            // The stored Type must match as well, so asking for a Domain with an OU's PK finds
            // nothing.
            ISelect selectQuery =
                     builder_.Select(new IColumnName[] { builder_.ColumnName("Name"), builder_.ColumnName("DN"), builder_.ColumnName("LevelType"), builder_.ColumnName("IsVirtual") },
                                    new IFromClause[] { builder_.FromClause(Tables.Containers.ToString()) },
                                    PredicateUtils.CombinePredicates(builder_,
                                                                      WherePkEquals_(pk),
                                                                      builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("Type"), builder_.Value(type.ToString())),
                                                                      BinOperators.And),
                                    null, null);
            return dbMgr.Select(selectQuery);
        }

        private DataTable SelectGroup_(uint pk, DBManager dbMgr)
        {
            // Joins the group to its container, so DN is the container's DN and ContainerPK its
            // PK.
            ISelect selectQuery =
                     builder_.Select(new IColumnName[] { builder_.ColumnName(Tables.Groups + "." + "Name"), builder_.ColumnName(Tables.Containers + "." + "DN"), builder_.ColumnName("Description"), builder_.ColumnName(Tables.Containers + "." + "PK", "ContainerPK") },
                                    new IFromClause[] { builder_.FromClause(Tables.Groups.ToString()), builder_.FromClause(Tables.Containers.ToString()) },
                                    PredicateUtils.CombinePredicates(builder_,
                                                    builder_.BinaryPred(BinOperators.Equals,
                                                                      builder_.ColumnName(Tables.Groups + "." + "PK"),
                                                                      builder_.Value(pk)),
                                                    builder_.BinaryPred(BinOperators.Equals,
                                                                      builder_.ColumnName(Tables.Groups + "." + "DN"),
                                                                      builder_.ColumnName(Tables.Containers + "." + "PK")),
                                                    BinOperators.And),
                                    null, null);
            return dbMgr.Select(selectQuery);
        }

        private DataTable SelectUser_(uint pk, DBManager dbMgr)
        {
            // Joins the user to its container, so DN is the container's DN and ContainerPK its PK.
            ISelect selectQuery =
                builder_.Select(new IColumnName[] { builder_.ColumnName(Tables.Users + "." + "Name"),
                                                    builder_.ColumnName(Tables.Containers + "." + "DN"),
                                                    builder_.ColumnName(Tables.Containers + "." + "PK", "ContainerPK") },
                                new IFromClause[] { builder_.FromClause(Tables.Users.ToString()), builder_.FromClause(Tables.Containers.ToString()) },
                                PredicateUtils.CombinePredicates(builder_,
                                                                builder_.BinaryPred(BinOperators.Equals,
                                                                                    builder_.ColumnName(Tables.Users + "." + "PK"),
                                                                                    builder_.Value(pk)),
                                                                builder_.BinaryPred(BinOperators.Equals,
                                                                                    builder_.ColumnName(Tables.Users + "." + "DN"),
                                                                                    builder_.ColumnName(Tables.Containers + "." + "PK")),
                                                                BinOperators.And),
                                null, null);
            return dbMgr.Select(selectQuery);
        }

        private IList GetHosts_(DataTable table)
        {
            tracer_.Debug("<< GetAllAccessibleHostNames ({0} Hosts found)", table.Rows.Count);

            // Each row becomes a WinHost of Name and AccessibleName.
            IList info = new ArrayList(table.Rows.Count);

            foreach (DataRow row in table.Rows)
            {
                info.Add(new WinHost(Convert.ToString(row["Name"]), Convert.ToString(row["AccessibleName"])));
            }

            return info;
        }

        private DataTable GetAllDirectoryObjects_(IList values, bool exactMatch, WhereByListBuilder predicateBuilder,
                                               DirectoryObject.ObjectType filter, uint[] dnPks, int limit)
        {
            // Builds one UNION ALL of up to three selects, chosen by the filter bits, and runs it
            // through ExecuteDBMethod with that call's connection and builder. Every select
            // returns the same eight columns in the same order (Type, PK, Name, DN, Description,
            // SID, LevelType, IsVirtual), padding with empty strings where a table has no such
            // column. limit is passed to each select, not to the union as a whole.
            return dbMgrFactory_.ExecuteDBMethod<DataTable>(delegate(DBManager dbManager, IQueryBuilder builder)
            {
                ISelect select = null;
                if ((filter & DirectoryObject.ObjectType.User) != 0)
                {
                    select = AddUsersSelect_(builder, values, exactMatch, predicateBuilder, select, dnPks, limit);
                }

                if ((filter & DirectoryObject.ObjectType.Group) != 0)
                {
                    select = AddGroupsSelect_(builder, values, exactMatch, predicateBuilder, select, dnPks, limit);
                }

                if ((filter & DirectoryObject.ObjectType.Container) != 0)
                {
                    select = AddContainerSelect_(builder, values, exactMatch, predicateBuilder,
                                         DirectoryObject.ObjectType.Container & filter,
                                         select, dnPks, limit);
                }

                // No matching filter bit: an empty table, without running a query.
                if (select == null)
                {
                    return new DataTable();
                }

                return dbManager.Select(select);
            });
        }

        private static ISelect AddContainerSelect_(IQueryBuilder builder, IList values, bool exactMatch,
                                                   WhereByListBuilder predicateBuilder,
                                                   DirectoryObject.ObjectType filter, ISelect previousSelect,
                                                   uint[] dnPks, int limit)
        {
            IPredicate predicate = null;
            // The type predicate ORs together a test for each of the Organization, Domain and OU
            // bits present in filter; Type is stored as the enum name.
            if ((DirectoryObject.ObjectType.Organization & filter) != 0)
            {
                predicate = builder.BinaryPred(BinOperators.Equals, builder.ColumnName("Type"),
                                               builder.Value(DirectoryObject.ObjectType.Organization.ToString()));
            }
            if ((DirectoryObject.ObjectType.Domain & filter) != 0)
            {
                IPredicate domainPredicate = builder.BinaryPred(BinOperators.Equals, builder.ColumnName("Type"),
                                                                builder.Value(
                                                                    DirectoryObject.ObjectType.Domain.ToString()));
                predicate = predicate == null
                                ? domainPredicate
                                : builder.BinaryPred(BinOperators.Or, predicate, domainPredicate);
            }
            if ((DirectoryObject.ObjectType.OU & filter) != 0)
            {
                IPredicate ouPredicate = builder.BinaryPred(BinOperators.Equals,
                                                            builder.ColumnName("Type"),
                                                            builder.Value(
                                                                DirectoryObject.ObjectType.OU.ToString()));
                predicate = predicate == null
                                ? ouPredicate
                                : builder.BinaryPred(BinOperators.Or, predicate, ouPredicate);
            }

            ISelect containerSelect = builder.Select(
                                              new IExpression[] { builder.ColumnName("Type"), builder.ColumnName("PK"), builder.ColumnName("Name"), 
                                                  builder.ColumnName("DN"), builder.ColumnExpression(builder.Value(String.Empty), "Description"),
                                                  builder.ColumnExpression(builder.Value(String.Empty), "SID"), builder.ColumnName("LevelType"), builder.ColumnName("IsVirtual")},
                                              new IFromClause[] { builder.FromClause(Tables.Containers.ToString()) },
                                              builder.BinaryPred(BinOperators.And, predicate,
                                                                 predicateBuilder(builder, Tables.Containers, values, exactMatch, dnPks)
                                              ), null, null, limit);
            // Each new select becomes the left side of the union, so the final row order follows
            // the order in which the selects were added.
            if (previousSelect != null)
            {
                return builder.UnionAll(containerSelect, previousSelect);
            }
            return containerSelect;
        }

        private static ISelect AddGroupsSelect_(IQueryBuilder builder, IList values, bool exactMatch,
                                                WhereByListBuilder predicateBuilder,
                                                ISelect previousSelect, uint[] dnPks, int limit)
        {
            // Type is the literal "Group", and DN is the container's DN through the join, so group
            // rows line up with container rows.
            ISelect groupSelect = builder.Select(new IExpression[] { builder.ColumnExpression(builder.Value("Group"), "Type"), 
                                                  builder.ColumnName(Tables.Groups + "." + "PK"), builder.ColumnName(Tables.Groups + "." + "Name"),
                                                  builder.ColumnName(Tables.Containers + "." + "DN"), builder.ColumnName("Description"),
                                                  builder.ColumnExpression(builder.Value(String.Empty), "SID"), builder.ColumnName("LevelType"), builder.ColumnName("IsVirtual")},
                                    new IFromClause[] { builder.FromClause(Tables.Containers.ToString()), builder.FromClause(Tables.Groups.ToString()) },
                                    builder.BinaryPred(BinOperators.And, 
                                                       predicateBuilder(builder, Tables.Groups, values, exactMatch, dnPks),
                                                       builder.BinaryPred(BinOperators.Equals, builder.ColumnName(Tables.Containers + "." + "PK"),
                                                                          builder.ColumnName(Tables.Groups + "." + "DN"))),
                                    null, null, limit);
            if (previousSelect != null)
            {
                return builder.UnionAll(groupSelect, previousSelect);
            }
            return groupSelect;
        }

        private static ISelect AddUsersSelect_(IQueryBuilder builder, IList values, bool exactMatch,
                                               WhereByListBuilder predicateBuilder, ISelect previousSelect,
                                               uint[] dnPks, int limit)
        {
            // Local users are excluded, so only directory users are listed.
            ISelect userSelect = builder.Select(new IExpression[] { builder.ColumnExpression(builder.Value("User"), "Type"), 
                                                  builder.ColumnName(Tables.Users + "." + "PK"), builder.ColumnName(Tables.Users + "." + "Name"),
                                                  builder.ColumnName(Tables.Containers + "." + "DN"), builder.ColumnExpression(builder.Value(String.Empty), "Description"),
                                                  builder.ColumnName(Tables.Users + "." + "SID"), builder.ColumnName("LevelType"), builder.ColumnName("IsVirtual")},
                              new IFromClause[] { builder.FromClause(Tables.Containers.ToString()), builder.FromClause(Tables.Users.ToString()) },
                               builder.BinaryPred(
                                    BinOperators.And,
                                    builder.BinaryPred(BinOperators.And,
                                                       predicateBuilder(builder, Tables.Users, values, exactMatch, dnPks),
                                                       builder.BinaryPred(BinOperators.Equals,
                                                                          builder.ColumnName(Tables.Containers + "." + "PK"),
                                                                          builder.ColumnName(Tables.Users + "." + "DN"))),
                                    builder.UnaryPred(UnOperators.Not, CreateLocalUsersPredicate(builder))
                               ), null, null, limit);
            if (previousSelect != null)
            {
                return builder.UnionAll(userSelect, previousSelect);
            }
            return userSelect;
        }


        private IColumnAssignment[] GetOTPColumns_(int otpIndex, string otpSeed, int otpLength, string note)
        {
            // Example: index 1 with note "" gives only Period2Seed and Period2Length; any other
            // note, null included, adds OtpNote as a third assignment.
            int columnAssignmentsCount = 2;
            if (note != "")
                columnAssignmentsCount = 3;

            IColumnAssignment[] columnAssignments = new IColumnAssignment[columnAssignmentsCount];
            string otpSeedString = string.Format("Period{0}Seed", otpIndex + 1);
            string otpLengthString = string.Format("Period{0}Length", otpIndex + 1);

            columnAssignments[0] = builder_.ColumnAssignment(otpSeedString, builder_.Value(otpSeed));
            columnAssignments[1] = builder_.ColumnAssignment(otpLengthString, builder_.Value(otpLength));
            if (note != "")
                columnAssignments[2] = builder_.ColumnAssignment("OtpNote", builder_.Value(note));

            return columnAssignments;
        }

        #region Convinience methods

        // use instead of select in order to use the same dbMgr for all the statements in a trasaction (sqlite only)
        private DataTable Select_(ISelect select)
        {
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                return provider.DBMgr.Select(select);
            }
        }

        // use instead of update in order to use the same dbMgr for all the statements in a transaction (sqlite only)
        private int Update_(IUpdate update)
        {
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                return provider.DBMgr.Update(update);
            }
        }

        // use instead of insert in order to use the same dbMgr for all the statements in a transaction (sqlite only)
        private int Insert_(IInsert insert)
        {
            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                return provider.DBMgr.Insert(insert);
            }
        }

        /// <summary>
        /// Each provider acquires a new connected DBManager; every use in this class disposes it
        /// with using.
        /// </summary>
        private DbManagerProvider GetDbManagerProvider_()
        {
            return new DbManagerProvider(dbMgrFactory_);
        }

        private IPredicate WhereSynched_(bool synched, string tableName)
        {
            return WhereSynched_(synched, tableName, builder_);
        }

        /// <summary>
        /// Synched is qualified with the table name so the predicate stays unambiguous in joins
        /// with Containers, which has its own Synched column.
        /// </summary>
        private static IPredicate WhereSynched_(bool synched, string tableName, IQueryBuilder builder)
        {
            return builder.BinaryPred(BinOperators.Equals, builder.ColumnName(tableName + "." + "Synched"), builder.Value(synched));
        }

        private IPredicate WherePkEquals_(uint pk)
        {
            return WherePkEquals_(builder_.Value(pk));
        }

        /// <summary>
        /// Accepts a placeholder so CreateVirtualOU can bind the PK after the statement is built.
        /// </summary>
        private IPredicate WherePkEquals_(IValue pkValue)
        {
            return builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("PK"), pkValue);
        }

        private IPredicate WhereDnEquals_(uint dnPk)
        {
            // DN here holds a container PK, so this finds objects inside container dnPk.
            return builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("DN"), builder_.Value(dnPk));
        }

        private IPredicate WhereLike_(Tables table, string column, IList values)
        {
            // ORs one LIKE '%value%' test per value. values[0] seeds the predicate and the loop
            // skips the first element, so each value appears exactly once; an empty list fails on
            // values[0]. Example: ab and cd give Name LIKE '%ab%' OR Name LIKE '%cd%'.
            IPredicate resultPredicate = builder_.BinaryPred(BinOperators.Like,
                                                             builder_.ColumnName(table + "." + column),
                                                             builder_.Value(string.Format("%{0}%", values[0])));
            bool first = true;
            foreach (string value in values)
            {
                if (first)
                {
                    first = false;
                    continue;
                }

                resultPredicate = builder_.BinaryPred(BinOperators.Or, resultPredicate,
                                                      builder_.BinaryPred(BinOperators.Like,
                                                                          builder_.ColumnName(table + "." + column),
                                                                          builder_.Value(string.Format("%{0}%", value))));
            }

            return resultPredicate;
        }

        private IPredicate WhereByName_(IQueryBuilder builder, Tables table, IList names, bool exactMatch,
                                        uint[] dnPks)
        {
            // create the where clause by names/ then add dnPk filters
            if (exactMatch)
            {
                IList values = ConvertToValues_(builder_, names);
                IPredicate namesPredicate = builder.BinaryPred(
                     BinOperators.In, builder.ColumnName(table + "." + "Name"), builder.Set(values));

                if (dnPks != null && dnPks.Length > 0)
                {
                    namesPredicate = builder.BinaryPred(BinOperators.And, namesPredicate,
                                                        WhereByPks_(Tables.Containers, dnPks));
                }

                return namesPredicate;
            }

            IPredicate namesLikePredicate = WhereLike_(table, "Name", names);
            if (dnPks != null && dnPks.Length > 0)
            {
                namesLikePredicate = builder.BinaryPred(BinOperators.And, namesLikePredicate,
                                                        WhereByPks_(Tables.Containers, dnPks));
            }

            return namesLikePredicate;
        }

        private static IPredicate WhereByPks_(IQueryBuilder builder, Tables table, IList pks)
        {
            if (pks == null || pks.Count == 0)
            {
                // return always true if no pks were given
                return builder.BinaryPred(BinOperators.Equals, builder.Value(1), builder.Value(1));
            }

            // Non-empty lists become an IN test on the given table's PK column.
            IList values = ConvertToValues_(builder, pks);
            return builder.BinaryPred(
                 BinOperators.In, builder.ColumnName(table + "." + "PK"), builder.Set(values));
        }

        private IPredicate WhereByPks_(Tables table, IList pks)
        {
            return WhereByPks_(builder_, table, pks);
        }

        private IPredicate WhereContainersByPks_(IQueryBuilder builder, Tables table, IList pks, bool ignore, uint[] dummyPks)
        {
            // exactMatch and dnPks are ignored; the values list is treated as container PKs.
            return WhereByPks_(Tables.Containers, pks);
        }

        private IPredicate WhereClientId_(string clientId)
        {
            // Matches both forms: "PC1" finds ClientId PC1 as well as CLIENT_ID_PC1.
            return builder_.BinaryPred(BinOperators.Or,
                                       builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("ClientId"), builder_.Value(clientId)),
                                       builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("ClientId"), builder_.Value("CLIENT_ID_" + clientId)));
        }

        private IPredicate WhereUserId_(string userId)
        {
            // Exact UserId match with no prefix form.
            return builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("UserId"), builder_.Value(userId));
        }

        private IPredicate WhereFromDomain_()
        {
            // Containers synchronized from the directory: LevelType null or 0, and not virtual.
            return builder_.BinaryPred(BinOperators.And,
                                   builder_.BinaryPred(BinOperators.Or,
                                             builder_.UnaryPred(UnOperators.IsNull, builder_.ColumnName("LevelType")),
                                             builder_.BinaryPred(BinOperators.Equals, builder_.Value(0), builder_.ColumnName("LevelType"))),
                                   builder_.BinaryPred(BinOperators.NotEquals, builder_.ColumnName("IsVirtual"), builder_.Value(true)));
        }

        private IPredicate WhereVirtualOU_(bool orNotInDomain)
        {
            // With orNotInDomain false only IsVirtual rows match; with true, rows with the
            // NotInDomain level type match as well.
            IPredicate virtualPredicate = builder_.BinaryPred(BinOperators.Equals,
                builder_.ColumnName("IsVirtual"), builder_.Value(true));

            IPredicate notInDomainPredicate = builder_.BinaryPred(BinOperators.Equals,
                builder_.ColumnName("LevelType"), builder_.Value((int)LevelType.NotInDomain));

            return orNotInDomain ? builder_.BinaryPred(BinOperators.Or, virtualPredicate, notInDomainPredicate)
                                 : virtualPredicate;
        }

        private IPredicate WhereUnderVirtualOU_()
        {
            // Computers with an empty FullDN. The relocation statements also empty FullDN when
            // moving rows to Not In Domain.
            return builder_.BinaryPred(BinOperators.Equals, builder_.ColumnName("FullDN"), builder_.Value(string.Empty));
        }

        private static IList ConvertToValues_(IQueryBuilder builder, IList objects, bool useNonUnicodeStrings)
        {
            IList values = new ArrayList(objects.Count);
            foreach (object obj in objects)
            {
                // With useNonUnicodeStrings each value carries the USE_S_PREFIX hint for the SQL
                // provider; otherwise it is bound plainly.
                values.Add(useNonUnicodeStrings ? builder.Value(obj, DBHint.CreateWithValue(DBProviders.SQL,
                                DBHint.Hints.USE_S_PREFIX, "true")) : builder.Value(obj));
            }
            return values;
        }

        private static IList ConvertToValues_(IQueryBuilder builder, IList objects)
        {
            return ConvertToValues_(builder, objects, false);
        }

        /// <summary>
        /// Adds a client to the computers table with Not In Domain DN, doesn't return GUID
        /// </summary>
        /// <param name="clientId">ID of the client</param>
        /// <param name="agentType">the type of the agent sending the request</param>
        /// <param name="hostName">Client's host name</param>
        /// <param name="served">True to serve the client</param>
        private void InsertClient_(string clientId, AgentTypes agentType, string hostName, bool served)
        {
            // Inserts into Not In Domain; the GUID generated for the row is not returned.
            string guid = string.Empty;
            InsertClient_(clientId, agentType, hostName, served, NOT_IN_DOMAIN_DNPK, ref guid);
        }

        private bool InsertClient_(string clientId, AgentTypes agentType, string hostName, bool served, uint dnPk, ref string guid)
        {
            // Inserts a computer row for a client. An empty guid is replaced with a new one and
            // handed back through ref; unserved rows get ClientId CLIENT_ID_ plus clientId and
            // EndpointStatus 0, served rows the bare ID and 1. Name and AccessibleName both take
            // hostName, and the method returns true or throws.
            if (guid == string.Empty)
            {
                guid = Guid.NewGuid().ToString();
            }

            string existingClientId = clientId;
            if (!served)
            {
                existingClientId = "CLIENT_ID_" + existingClientId;
            }

            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                IInsert insertComputer =
                    builder_.InsertFromValues(Tables.Computers.ToString(),
                                          new IColumnName[] {
                                            builder_.ColumnName("Name"),
                                            builder_.ColumnName("GUID"),
                                            builder_.ColumnName("DN"),
                                            builder_.ColumnName("EndpointStatus"),
                                            builder_.ColumnName("ClientId"),
                                            builder_.ColumnName("HostType"),
                                            builder_.ColumnName("AccessibleName")
                                          },
                                          new IValue[] {
                                            builder_.Value(hostName),
                                            builder_.Value(guid),
                                            builder_.Value(dnPk),
                                            builder_.Value(served ? 1 : 0),
                                            builder_.Value(existingClientId),
                                            builder_.Value((int)agentType),
                                            builder_.Value(hostName) });

                try
                {
                    // Zero inserted rows throws E_DATABASE; a duplicate key is logged and rethrown
                    // wrapped as E_DATABASE.
                    if (provider.DBMgr.Insert(insertComputer) == 0)
                    {
                        throw new SOperationAbortedException(Errors.E_DATABASE, "Could not insert client {0}", clientId);
                    }
                }
                catch (DBExceptionDuplicateKey e)
                {
                    // the host name should really be unique in the computers table
                    tracer_.Warning(e, "Client with host {0} was added in the middle of inserting", hostName);
                    throw SOperationAbortedException.FromException(e, Errors.E_DATABASE);
                }
            }
            return true;
        }

        private void MarkAsServed_(string clientId, string hostName, AgentTypes agentType,
                                   DbManagerProvider provider)
        {
            // serve the host by name
            ISelect selectQuery =
                builder_.Select(new IColumnName[] { builder_.ColumnName("PK") },
                                new IFromClause[] { builder_.FromClause(Tables.Computers.ToString()) },
                                PredicateUtils.CombinePredicates(builder_,
                                                                 builder_.BinaryPred(BinOperators.Equals,
                                                                                     builder_.ColumnName("Name"),
                                                                                     builder_.Value(hostName)),
                                                                 WhereSynched_(true, Tables.Computers.ToString()),
                                                                 BinOperators.And),
                                null, null);

            DataTable table = provider.DBMgr.Select(selectQuery);

            // One synched row with this host name is served by its PK; none inserts a served Not
            // In Domain row; several fall back to the synched row with this exact client ID, which
            // must exist.
            if (1 == table.Rows.Count)
            {
                tracer_.Debug("Host {0} is becoming served", hostName);
                ServeClientFromResults_(clientId, agentType, provider, table);
            }
            else if (table.Rows.Count == 0)
            {
                tracer_.Info("New host {0} is becoming served", hostName);
                InsertClient_(clientId, agentType, hostName, true);

            }
            else
            {
                tracer_.Warning("Found {0} rows with host name {1} - updating according to client ID {2}", table.Rows.Count, hostName, clientId);
                table = SelectWhereClientId_(clientId, provider);
                tracer_.Debug("Host {0} is becoming served", hostName);
                ServeClientFromResults_(clientId, agentType, provider, table);
            }
        }

        private bool InsertUser_(string userId, string username, ref string guid)
        {
            if (guid == string.Empty)
            {
                guid = Guid.NewGuid().ToString();
            }
            // An empty username falls back to userId. The row is placed in Not In Domain with SID
            // and UserId both set to userId.
            if (username == string.Empty)
            {
                username = userId;
            }

            using (DbManagerProvider provider = GetDbManagerProvider_())
            {
                IInsert insertUser =
                    builder_.InsertFromValues(Tables.Users.ToString(),
                                          new IColumnName[] {
                                              builder_.ColumnName("Name"),
                                              builder_.ColumnName("SID"),
                                              builder_.ColumnName("GUID"),
                                              builder_.ColumnName("DN"),
                                              builder_.ColumnName("UserId")
                                          },
                                          new IValue[] {
                                            builder_.Value(username),
                                            builder_.Value(userId),
                                            builder_.Value(guid),
                                            builder_.Value(NOT_IN_DOMAIN_DNPK),
                                            builder_.Value(userId)
                                          });

                try
                {
                    // insert the locally-defined user to the DB
                    if (provider.DBMgr.Insert(insertUser) == 0)
                    {
                        throw new SOperationAbortedException(Errors.E_DATABASE, "Could not insert user {0}", userId);
                    }
                }
                catch (DBExceptionDuplicateKey e)
                {
                    // the user id should really be unique in the users table
                    tracer_.Warning(e, "user with user id {0} was added in the middle of inserting", userId);
                    throw SOperationAbortedException.FromException(e, Errors.E_DATABASE);
                }
            }
            return true;
        }
        /// <summary>
        /// Holds a named database lock on a dedicated connection for as long as it lives. State
        /// exposes that connection, so work under the lock runs in the same session, and Dispose
        /// releases the lock and then the connection.
        /// </summary>
        private class DataLock : ILock
        {
            readonly DBManager dbMgr_;
            readonly string name_;
            IDBManagerFactory factory_;

            public DataLock(IDBManagerFactory dbMgrFactory, string name, int timeout)
            {
                name_ = name;
                factory_ = dbMgrFactory;

                // On any failure after the connection is acquired, it is returned before the
                // exception leaves. Database errors are wrapped as E_DATABASE, while the timeout
                // failure and other exceptions propagate unchanged.
                try
                {
                    dbMgr_ = factory_.AcquireConnectedDBManager();
                    if (!dbMgr_.GetLock(name_, timeout))
                    {
                        throw new SOperationAbortedException(Errors.E_OPERATION_IN_PROGRESS,
                            string.Format("Failed to acquire {0} lock in {1} seconds", name_, timeout));
                    }
                }
                catch (DBException e)
                {
                    if (dbMgr_ != null)
                    {
                        factory_.ReleaseDBManager(dbMgr_);
                    }
                    throw new SOperationAbortedException(e, Errors.E_DATABASE);
                }
                catch
                {
                    if (dbMgr_ != null)
                    {
                        factory_.ReleaseDBManager(dbMgr_);
                    }
                    throw;
                }
            }

            #region ILock Members

            public object State
            {
                get { return dbMgr_; }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                // The connection is returned by the finally block even when releasing the lock
                // throws.
                try
                {
                    dbMgr_.ReleaseLock(name_);
                }
                finally
                {
                    factory_.ReleaseDBManager(dbMgr_);
                }
            }

            #endregion
        }

        /// <summary>
        /// Scoped borrow of a connected DBManager: acquired in the constructor and returned in
        /// Dispose, so it is meant for using blocks.
        /// </summary>
        private class DbManagerProvider : IDisposable
        {
            DBManager dbMgr_;
            IDBManagerFactory dbMgrFactory_;

            public DbManagerProvider(IDBManagerFactory dbMgrFactory)
            {
                dbMgrFactory_ = dbMgrFactory;
                dbMgr_ = dbMgrFactory_.AcquireConnectedDBManager();
            }

            #region IDisposable Members

            public void Dispose()
            {
                dbMgrFactory_.ReleaseDBManager(dbMgr_);
            }

            #endregion


            public DBManager DBMgr
            {
                get { return dbMgr_; }
            }
        }

        #endregion

        #endregion
    }
}
