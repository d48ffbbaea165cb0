/*
 * Keeps a local SQLite store of installed applications in three tables: MsiTable for MSI packages,
 * RegistryTable for install and uninstall locations, and FileTable for executables tied to an
 * installer. The constructor checks the schema, rebuilds all three tables together when any one is
 * missing, and builds column lists whose order matches the CREATE scripts and the insert value
 * arrays. Each operation that talks to the database takes a connection from dbFactory_, turns off
 * synchronous writes on it, builds its statement through builder_, and releases the connection in
 * a finally block. Failures inside those blocks are logged and rethrown as
 * SOperationAbortedException with Errors.DB_ERROR. File rows are found by executable hash or by
 * path, then changed by ROWID, so the row-update methods need tables from the lookups that select
 * that column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.DB;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// An instance holds only the factory, the builder and the column lists; the constructor
    /// releases its connection, so no connection stays open between calls.
    /// </summary>
    public class ApplicationDB
    {
        /// <summary>
        /// Replaceable through the Tracer property; all error and info messages of this class go
        /// here.
        /// </summary>
        private Tracer tracer_;
        /// <summary>
        /// Source of pooled DBManager connections for AgentDataSources.Applications; each database
        /// method acquires one and hands it back in its finally block.
        /// </summary>
        private IDBManagerFactory dbFactory_;
        /// <summary>
        /// Taken from the constructor's connection and reused to build statements that later run on
        /// other connections from the same factory.
        /// </summary>
        private IQueryBuilder builder_;

        /// <summary>
        /// Table names; the CREATE and DROP scripts below spell the same names literally, so a
        /// rename must change both.
        /// </summary>
        public const string msiTable = "MsiTable";
        public const string FileTable = "FileTable";
        public const string RegistryTable = "RegistryTable";

        /// <summary>
        /// Index names as written in the index scripts below, spelled as they stand there.
        /// </summary>
        public const string ExecutableHashIndex = "ExcutableHashIndex";
        public const string FullNameIndex = "FullNameIndex";

        /// <summary>
        /// ROWID is SQLite's implicit row id; it is not declared in the FileTable script but can be
        /// selected, and the update methods use it to address exactly one row.
        /// </summary>
        public const string IndexField = "ROWID";
        public const string ProductNameField = "ProductName";
        public const string MsiNameField = "MsiName";
        public const string ProductCodeField = "ProductCode";
        public const string MsiVersionField = "Version";
        public const string PublisherField = "Publisher";
        public const string HelpLinkField = "HelpLink";
        public const string URLInfoAboutField = "URLInfoAbout";
        public const string MsiTimeStampField = "MsiTimeStamp";
        public const string MsiRemovedField = "MsiRemoved";
        public const string RegistryInstallLocationField = "InstallLocation";
        public const string RegistryUninstallLocationField = "UninstallLocation";
        public const string FullNameField = "FullName";
        public const string InstallerTypeField = "InstallerType";
        public const string IsFirstTimeField = "IsFirstTime";
        public const string ResolveTimeStampField = "ResolveTimeStamp";
        public const string SizeField = "Size";
        public const string CompanyNameField = "CompanyName";
        public const string ProductVersionField = "ProductVersion";
        public const string FileDescriptionField = "FileDescription";
        public const string InternalFileNameField = "InternalFileName";
        public const string OriginalFileNameField = "OriginalFileName";
        public const string ExecutableHashField = "ExecutableHash";
        public const string SignatureStatusField = "SignatureStatus";
        public const string IssuedToField = "IssuedTo";
        public const string IssuedByField = "IssuedBy";

        /// <summary>
        /// Built once in the constructor. Their order must match the value arrays in the insert
        /// methods. columnsForFileWithIndex_ is columnsForFile_ with ROWID in front, for result
        /// tables that are later updated row by row.
        /// </summary>
        private readonly IList columnsMsi_;
        private readonly IList columnsRegistry_;
        private readonly IList columnsForFile_;
        private readonly IList columnsForFileWithIndex_;

        /// <summary>
        /// MsiName is the primary key, so a second insert with the same lowercased MSI name is
        /// rejected by the database and comes back as SOperationAbortedException.
        /// </summary>
        private const string CREATE_MSI_TABLE_SCRIPT =
            @"CREATE TABLE IF NOT EXISTS MsiTable ( "
            + @"ProductName VARCHAR NOT NULL,"
            + @"MsiName VARCHAR NOT NULL,"
            + @"ProductCode VARCHAR NOT NULL,"
            + @"Version VARCHAR NOT NULL,"
            + @"Publisher VARCHAR NOT NULL,"
            + @"HelpLink VARCHAR NOT NULL,"
            + @"URLInfoAbout VARCHAR NOT NULL,"
            + @"MsiTimeStamp BIGINT NOT NULL,"
            + @"MsiRemoved BIGINT NOT NULL,
            PRIMARY KEY (MsiName))";

        private const string DROP_MSI_TABLE_SCRIPT = @"DROP TABLE MsiTable";

        /// <summary>
        /// No key or unique constraint, so identical rows can be stored;
        /// InsertRegistryIfDoesntExist checks for a match before inserting.
        /// </summary>
        private const string CREATE_REGISTRY_TABLE_SCRIPT =
            @"CREATE TABLE IF NOT EXISTS RegistryTable ( "
            + @"InstallLocation VARCHAR NOT NULL,"
            + @"UninstallLocation VARCHAR NOT NULL,"
            + @"ProductName VARCHAR NOT NULL,"
            + @"Publisher VARCHAR NOT NULL)";

        private const string DROP_REGISTRY_TABLE_SCRIPT = @"DROP TABLE RegistryTable";

        /// <summary>
        /// Every column is NOT NULL, so inserts that lack data write empty strings, false or 0
        /// instead of null. No key is declared; rows are told apart by ROWID.
        /// </summary>
        private const string CREATE_FILE_TABLE_SCRIPT =
                @"CREATE TABLE IF NOT EXISTS FileTable ( "
                + @"FullName VARCHAR NOT NULL,"
                + @"InstallerType VARCHAR NOT NULL,"
                + @"ProductName VARCHAR NOT NULL,"
                + @"MsiName VARCHAR NOT NULL,"
                + @"ProductCode VARCHAR NOT NULL,"
                + @"Version VARCHAR NOT NULL,"
                + @"Publisher VARCHAR NOT NULL,"
                + @"HelpLink VARCHAR NOT NULL,"
                + @"URLInfoAbout VARCHAR NOT NULL,"
                + @"MsiTimeStamp BIGINT NOT NULL,"
                + @"IsFirstTime VARCHAR NOT NULL,"
                + @"ResolveTimeStamp VARCHAR NOT NULL,"
                + @"Size BIGINT NOT NULL,"
                + @"CompanyName VARCHAR NOT NULL,"
                + @"ProductVersion VARCHAR NOT NULL,"
                + @"FileDescription VARCHAR NOT NULL,"
                + @"InternalFileName VARCHAR NOT NULL,"
                + @"OriginalFileName VARCHAR NOT NULL,"
                + @"ExecutableHash VARCHAR NOT NULL,"
                + @"SignatureStatus VARCHAR NOT NULL,"
                + @"IssuedTo VARCHAR NOT NULL,"
                + @"IssuedBy VARCHAR NOT NULL)";

        private const string DROP_FILE_TABLE_SCRIPT = @"DROP TABLE FileTable";

        /// <summary>
        /// Supports the equality filter on ExecutableHash used by LookupFileByExecutableHash and
        /// DeleteStandAloneExe.
        /// </summary>
        private const string CREATE_FILE_TABLE_EXECUTABLE_HASH_INDEX_SCRIPT =
                @"CREATE INDEX IF NOT EXISTS ExcutableHashIndex ON FileTable ( ExecutableHash ) ";

        /// <summary>
        /// Supports the FullName equality used by LookupFileByFileName for both the full path and
        /// the shortened paths.
        /// </summary>
        private const string CREATE_FILE_TABLE_FULL_NAME_INDEX_SCRIPT =
                @"CREATE INDEX IF NOT EXISTS FullNameIndex ON FileTable ( FullName ) ";

        /// <summary>
        /// IF EXISTS lets CreateNewEmptyTables run these even when an index is already gone.
        /// </summary>
        private const string DROP_FILE_TABLE_EXECUTABLE_HASH_INDEX_SCRIPT = @"DROP INDEX IF EXISTS ExcutableHashIndex";
        private const string DROP_FILE_TABLE_FULL_NAME_INDEX_SCRIPT = @"DROP INDEX IF EXISTS FullNameIndex";

        /// <summary>
        /// The factory is fetched through DIUtils before the try, so a failure there is not
        /// wrapped. Inside the try the schema is repaired and the column lists are built; any error
        /// is logged and rethrown as SOperationAbortedException, and the connection is released in
        /// every case.
        /// </summary>
        public ApplicationDB()
        {
            tracer_ = TracerFactory.GetTracer(typeof(ApplicationDB));

            DBManager db = null;

            IConnectionPoolFactory connectionPoolFactory = DIUtils.GetComponent<IConnectionPoolFactory>();
            dbFactory_ = connectionPoolFactory.GetDBManagerFactory(AgentDataSources.Applications);
            try
            {
                // The connection is held only for the schema checks and for taking its
                // QueryBuilder.
                db = dbFactory_.AcquireConnectedDBManager();

                // The synchronous setting applies to a connection, so it is issued here and again
                // after every later acquisition. With it off, SQLite does not wait for writes to
                // reach disk before going on.
                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                // The three checks treat the tables as one unit: if any of them is absent, the
                // others are dropped and all three are recreated with both indexes, losing stored
                // rows. Example: a database with MsiTable and FileTable but no RegistryTable skips
                // this block, and the next block drops MsiTable and FileTable, then recreates
                // everything. Once one block has run, all tables exist and the later blocks are
                // skipped.
                if (!db.IsExistingTable(msiTable))
                {
                    if (db.IsExistingTable(FileTable))
                    {
                        db.ExecuteNonQuery(DROP_FILE_TABLE_SCRIPT);
                    }

                    if (db.IsExistingTable(RegistryTable))
                    {
                        db.ExecuteNonQuery(DROP_REGISTRY_TABLE_SCRIPT);
                    }

                    // SQLite drops a table's indexes together with the table, so both FileTable
                    // indexes are recreated right after FileTable.
                    db.ExecuteNonQuery(CREATE_MSI_TABLE_SCRIPT);
                    db.ExecuteNonQuery(CREATE_REGISTRY_TABLE_SCRIPT);
                    db.ExecuteNonQuery(CREATE_FILE_TABLE_SCRIPT);

                    db.ExecuteNonQuery(CREATE_FILE_TABLE_EXECUTABLE_HASH_INDEX_SCRIPT);
                    db.ExecuteNonQuery(CREATE_FILE_TABLE_FULL_NAME_INDEX_SCRIPT);

                    tracer_.Info("Created tables and indexes");
                }

                // Same rule for RegistryTable; reached with MsiTable present.
                if (!db.IsExistingTable(RegistryTable))
                {
                    if (db.IsExistingTable(msiTable))
                    {
                        db.ExecuteNonQuery(DROP_MSI_TABLE_SCRIPT);
                    }

                    if (db.IsExistingTable(FileTable))
                    {
                        db.ExecuteNonQuery(DROP_FILE_TABLE_SCRIPT);
                    }

                    db.ExecuteNonQuery(CREATE_MSI_TABLE_SCRIPT);
                    db.ExecuteNonQuery(CREATE_REGISTRY_TABLE_SCRIPT);
                    db.ExecuteNonQuery(CREATE_FILE_TABLE_SCRIPT);

                    db.ExecuteNonQuery(CREATE_FILE_TABLE_EXECUTABLE_HASH_INDEX_SCRIPT);
                    db.ExecuteNonQuery(CREATE_FILE_TABLE_FULL_NAME_INDEX_SCRIPT);

                    tracer_.Info("Created Registry table and indexes");
                }

                // Same rule for FileTable; reached only when both MsiTable and RegistryTable are
                // present.
                if (!db.IsExistingTable(FileTable))
                {
                    if (db.IsExistingTable(msiTable))
                    {
                        db.ExecuteNonQuery(DROP_MSI_TABLE_SCRIPT);
                    }

                    if (db.IsExistingTable(RegistryTable))
                    {
                        db.ExecuteNonQuery(DROP_REGISTRY_TABLE_SCRIPT);
                    }

                    db.ExecuteNonQuery(CREATE_MSI_TABLE_SCRIPT);
                    db.ExecuteNonQuery(CREATE_REGISTRY_TABLE_SCRIPT);
                    db.ExecuteNonQuery(CREATE_FILE_TABLE_SCRIPT);

                    db.ExecuteNonQuery(CREATE_FILE_TABLE_EXECUTABLE_HASH_INDEX_SCRIPT);
                    db.ExecuteNonQuery(CREATE_FILE_TABLE_FULL_NAME_INDEX_SCRIPT);

                    tracer_.Info("Created File table and indexes");
                }

                // Column names below are built with this connection's builder and kept after the
                // connection is released.
                builder_ = db.QueryBuilder;

                // Nine columns in the order of CREATE_MSI_TABLE_SCRIPT, matching the value array
                // in InsertMsi.
                columnsMsi_ = new IColumnName[] { 
                                builder_.ColumnName(ProductNameField),
                                builder_.ColumnName(MsiNameField),
                                builder_.ColumnName(ProductCodeField),
                                builder_.ColumnName(MsiVersionField),
                                builder_.ColumnName(PublisherField),
                                builder_.ColumnName(HelpLinkField),
                                builder_.ColumnName(URLInfoAboutField),
                                builder_.ColumnName(MsiTimeStampField),
                                builder_.ColumnName(MsiRemovedField)
                            };

                // Four columns matching the value array in InsertRegistry.
                columnsRegistry_ = new IColumnName[] { 
                                builder_.ColumnName(RegistryInstallLocationField),
                                builder_.ColumnName(RegistryUninstallLocationField),
                                builder_.ColumnName(ProductNameField),
                                builder_.ColumnName(PublisherField)
                            };

                // Twenty-two columns in the order of CREATE_FILE_TABLE_SCRIPT; InsertFileWithMsi
                // and InsertFileResolved pass their values in this same order, so a new column
                // means changing the script, this list and both arrays together.
                columnsForFile_ = new IColumnName[] { 
                                builder_.ColumnName(FullNameField),
                                builder_.ColumnName(InstallerTypeField),
                                builder_.ColumnName(ProductNameField),
                                builder_.ColumnName(MsiNameField),
                                builder_.ColumnName(ProductCodeField),
                                builder_.ColumnName(MsiVersionField),
                                builder_.ColumnName(PublisherField),
                                builder_.ColumnName(HelpLinkField),
                                builder_.ColumnName(URLInfoAboutField),
                                builder_.ColumnName(MsiTimeStampField),
                                builder_.ColumnName(IsFirstTimeField),
                                builder_.ColumnName(ResolveTimeStampField),
                                builder_.ColumnName(SizeField),
                                builder_.ColumnName(CompanyNameField),
                                builder_.ColumnName(ProductVersionField),
                                builder_.ColumnName(FileDescriptionField),
                                builder_.ColumnName(InternalFileNameField),
                                builder_.ColumnName(OriginalFileNameField),
                                builder_.ColumnName(ExecutableHashField),
                                builder_.ColumnName(SignatureStatusField),
                                builder_.ColumnName(IssuedToField),
                                builder_.ColumnName(IssuedByField)
                            };

                // Used by the file lookups so each returned row carries ROWID, which
                // UpdateFileWithMsi, UpdateFileTimeStamp and the other row updates read by column
                // name.
                columnsForFileWithIndex_ = new IColumnName[] { 
                                builder_.ColumnName(IndexField),
                                builder_.ColumnName(FullNameField),
                                builder_.ColumnName(InstallerTypeField),
                                builder_.ColumnName(ProductNameField),
                                builder_.ColumnName(MsiNameField),
                                builder_.ColumnName(ProductCodeField),
                                builder_.ColumnName(MsiVersionField),
                                builder_.ColumnName(PublisherField),
                                builder_.ColumnName(HelpLinkField),
                                builder_.ColumnName(URLInfoAboutField),
                                builder_.ColumnName(MsiTimeStampField),
                                builder_.ColumnName(IsFirstTimeField),
                                builder_.ColumnName(ResolveTimeStampField),
                                builder_.ColumnName(SizeField),
                                builder_.ColumnName(CompanyNameField),
                                builder_.ColumnName(ProductVersionField),
                                builder_.ColumnName(FileDescriptionField),
                                builder_.ColumnName(InternalFileNameField),
                                builder_.ColumnName(OriginalFileNameField),
                                builder_.ColumnName(ExecutableHashField),
                                builder_.ColumnName(SignatureStatusField),
                                builder_.ColumnName(IssuedToField),
                                builder_.ColumnName(IssuedByField)
                            };
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                // The caller sees only SOperationAbortedException with DB_ERROR; the original
                // exception text is carried in the message.
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    // db stays null when acquisition itself failed, so nothing is released in that
                    // case.
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Drops and recreates all three tables, leaving them empty. Unlike the constructor it runs
        /// every time, and it drops the two FileTable indexes explicitly before the table,
        /// recreating them after it.
        /// </summary>
        public void CreateNewEmptyTables()
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                if (db.IsExistingTable(msiTable))
                {
                    db.ExecuteNonQuery(DROP_MSI_TABLE_SCRIPT);
                }

                db.ExecuteNonQuery(CREATE_MSI_TABLE_SCRIPT);

                if (db.IsExistingTable(RegistryTable))
                {
                    db.ExecuteNonQuery(DROP_REGISTRY_TABLE_SCRIPT);
                }

                db.ExecuteNonQuery(CREATE_REGISTRY_TABLE_SCRIPT);

                if (db.IsExistingTable(FileTable))
                {
                    db.ExecuteNonQuery(DROP_FILE_TABLE_EXECUTABLE_HASH_INDEX_SCRIPT);
                    db.ExecuteNonQuery(DROP_FILE_TABLE_FULL_NAME_INDEX_SCRIPT);
                    db.ExecuteNonQuery(DROP_FILE_TABLE_SCRIPT);
                }
                db.ExecuteNonQuery(CREATE_FILE_TABLE_SCRIPT);

                db.ExecuteNonQuery(CREATE_FILE_TABLE_EXECUTABLE_HASH_INDEX_SCRIPT);
                db.ExecuteNonQuery(CREATE_FILE_TABLE_FULL_NAME_INDEX_SCRIPT);
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Returns null without a query for null or empty input. Otherwise selects RegistryTable
        /// rows whose InstallLocation equals the lowercased input, or whose UninstallLocation
        /// satisfies the free-suffix LIKE predicate built from it. The input is lowercased with
        /// ToLowerInvariant because InsertRegistry stores both locations that way.
        /// </summary>
        public DataTable LookupRegistryLocation(string locationToTest)
        {
            if (string.IsNullOrEmpty(locationToTest))
            {
                return null;
            }

            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromTable = new IFromClause[] { builder_.FromClause(RegistryTable) };

                IPredicate whereEqualInstall = PredicateUtils.CreateEqualsPredicate(
                                                    builder_,
                                                    RegistryInstallLocationField,
                                                    locationToTest.ToLowerInvariant());
                IPredicate whereSubString = PredicateUtils.CreateLikePredicateWithFreeSuffix(
                                                    builder_,
                                                    RegistryUninstallLocationField,
                                                    locationToTest.ToLowerInvariant());

                // OR: a row passes when either location test holds.
                IPredicate where = PredicateUtils.CombinePredicates(builder_, whereEqualInstall, whereSubString, BinOperators.Or);

                ISelect sql = builder_.Select(columnsRegistry_, fromTable, where, null, null);

                DataTable registryTable = db.Select(sql);

                return registryTable;
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Exact match on all three columns joined with AND. Locations are lowercased as
        /// InsertRegistry stores them; productName is compared as given, and InsertRegistry also
        /// stores it unchanged. A null argument throws inside the try and comes out as
        /// SOperationAbortedException.
        /// </summary>
        public DataTable LookupRegistryLocationAndProductName(string installLocation, string uninstallLocation, string productName)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromTable = new IFromClause[] { builder_.FromClause(RegistryTable) };

                List<IPredicate> whereColumnClauses = new List<IPredicate>();
                whereColumnClauses.Add(PredicateUtils.CreateEqualsPredicate(builder_, RegistryInstallLocationField, installLocation.ToLowerInvariant()));
                whereColumnClauses.Add(PredicateUtils.CreateEqualsPredicate(builder_, RegistryUninstallLocationField, uninstallLocation.ToLowerInvariant()));
                whereColumnClauses.Add(PredicateUtils.CreateEqualsPredicate(builder_, ProductNameField, productName));

                IPredicate where = PredicateUtils.CombinePredicates(builder_, whereColumnClauses, BinOperators.And);

                ISelect sql = builder_.Select(columnsRegistry_, fromTable, where, null, null);

                DataTable registryTable = db.Select(sql);

                return registryTable;
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Selects RegistryTable rows with the free-suffix LIKE predicate on ProductName, using
        /// namePrefix unchanged. Returns null, not an empty table, when nothing matches, so callers
        /// need only a null test.
        /// </summary>
        public DataTable GetAppRegistryByProductName(string namePrefix)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromTable = new IFromClause[] { builder_.FromClause(RegistryTable) };

                IPredicate where = PredicateUtils.CreateLikePredicateWithFreeSuffix(builder_, ProductNameField, namePrefix);

                ISelect sql = builder_.Select(columnsRegistry_, fromTable, where, null, null);

                DataTable filesTable = db.Select(sql);
                if (filesTable != null && filesTable.Rows.Count != 0)
                {
                    return filesTable;
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves a file in two steps: by executable hash, then by path. A hash is computed from
        /// the file on disk only when appProps carries none, and the result is written back to
        /// appProps.ExeProp, so later inserts and updates reuse it. resolutionType stays
        /// FailedToResolve unless a step returns at least one row; in that case the returned table
        /// may be null or empty.
        /// </summary>
        public DataTable LookupFile(ApplicationProperties appProps, out ResolutionType resolutionType)
        {
            resolutionType = ResolutionType.FailedToResolve;

            tracer_.Info("LookupFile:checking file: {0}", appProps.FullName);

            if (string.IsNullOrEmpty(appProps.ExeProp.ExecutableHash))
            {
                appProps.ExeProp.ExecutableHash = MsiUtils.GetHash(appProps.FullName);
            }

            DataTable filesTable = LookupFileByExecutableHash(appProps.ExeProp.ExecutableHash);

            // Example: a hash with no rows falls back to the path lookup with shortened paths
            // allowed; a hit there gives ResolvedByFileName.
            if (filesTable == null || filesTable.Rows.Count == 0)
            {
                filesTable = LookupFileByFileName(appProps.FullName, false);
                if (filesTable != null && filesTable.Rows.Count != 0)
                {
                    resolutionType = ResolutionType.ResolvedByFileName;
                    tracer_.Debug("File found by full or partial file name: {0}", appProps.FullName);
                }
                else
                {
                    tracer_.Info("LookupFile:File was not found in the database: {0}", appProps.FullName);
                }
            }
            else
            {
                resolutionType = ResolutionType.ResolvedByExecutableHash;
                tracer_.Debug("File was found by executable hash: {0}", appProps.FullName);
            }

            return filesTable;
        }

        /// <summary>
        /// Equality on ExecutableHash, returning rows with ROWID. A null or empty hash returns null
        /// with no query, which LookupFile treats as not found.
        /// </summary>
        public DataTable LookupFileByExecutableHash(string executableHash)
        {
            if (string.IsNullOrEmpty(executableHash))
            {
                return null;
            }

            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromTable = new IFromClause[] { builder_.FromClause(FileTable) };

                IPredicate where = PredicateUtils.CreateEqualsPredicate(builder_, ExecutableHashField, executableHash);

                ISelect sql = builder_.Select(columnsForFileWithIndex_, fromTable, where, null, null);

                DataTable filesTable = db.Select(sql);

                return filesTable;
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// First tries an exact FullName match among rows whose InstallerType is Msi. With
        /// exectMatchOnly false and no hit, it retries on the same connection with ever shorter
        /// paths from GetPartialPath_; these retries compare only FullName, without the installer
        /// type condition. Example with backslash separators: c:\apps\tool\run.exe is tried as
        /// given, then apps\tool\run.exe, then tool\run.exe, then run.exe.
        /// </summary>
        public DataTable LookupFileByFileName(string fullName, bool exectMatchOnly)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }

            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromTable = new IFromClause[] { builder_.FromClause(FileTable) };

                // Lowercased to match InsertFileWithMsi, which stores FullName lowercased.
                IPredicate where = PredicateUtils.CombinePredicates(
                                        builder_,
                                        PredicateUtils.CreateEqualsPredicate(builder_, FullNameField, fullName.ToLower()),
                                        PredicateUtils.CreateEqualsPredicate(builder_, InstallerTypeField, InstallerType.Msi.ToString()),
                                        BinOperators.And);

                ISelect sql = builder_.Select(columnsForFileWithIndex_, fromTable, where, null, null);

                DataTable filesTable = db.Select(sql);

                // The result is returned as is here, possibly empty, with no shortened retries.
                if (exectMatchOnly)
                {
                    return filesTable;
                }

                // partialPath keeps the caller's casing; each shortened path is lowercased only
                // when it goes into the predicate.
                string partialPath = fullName;
                // Ends at the first query that returns rows, or when no separator is left, so
                // there is at most one extra query per separator in fullName.
                while (filesTable == null || filesTable.Rows.Count == 0)
                {
                    partialPath = GetPartialPath_(partialPath);
                    if (partialPath == null)
                    {
                        break;
                    }
                    where = PredicateUtils.CreateEqualsPredicate(builder_, FullNameField, partialPath.ToLower());

                    sql = builder_.Select(columnsForFileWithIndex_, fromTable, where, null, null);

                    filesTable = db.Select(sql);
                }

                return filesTable;
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Free-suffix LIKE on ProductName with the lowercased input, returning rows with ROWID. A
        /// null productName throws inside the try and comes out as SOperationAbortedException.
        /// </summary>
        public DataTable LookupFilesByProductName(string productName)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromTable = new IFromClause[] { builder_.FromClause(FileTable) };

                IPredicate where = PredicateUtils.CreateLikePredicateWithFreeSuffix(builder_, ProductNameField, productName.ToLower());

                ISelect sql = builder_.Select(columnsForFileWithIndex_, fromTable, where, null, null);

                return db.Select(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Finds the MsiTable row by its key, comparing MsiName with the lowercased path as
        /// InsertMsi stores it. Rows marked as removed are returned too, since MsiRemoved is not
        /// filtered.
        /// </summary>
        public DataTable LookupMsi(string fullName)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromTable = new IFromClause[] { builder_.FromClause(msiTable) };

                IPredicate where = PredicateUtils.CreateEqualsPredicate(builder_, MsiNameField, fullName.ToLower());

                ISelect sql = builder_.Select(columnsMsi_, fromTable, where, null, null);

                DataTable msiResultTable = db.Select(sql);

                return msiResultTable;
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// True when at least one MsiTable row has exactly this ProductName, rows marked as removed
        /// included. The name is not lowercased; InsertMsi stores ProductName unchanged.
        /// </summary>
        public bool DoesExistMsiWithProductName(string name)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromTable = new IFromClause[] { builder_.FromClause(msiTable) };

                IPredicate where = PredicateUtils.CreateEqualsPredicate(builder_, ProductNameField, name);

                ISelect sql = builder_.Select(columnsMsi_, fromTable, where, null, null);

                DataTable msiResultTable = db.Select(sql);

                return msiResultTable != null && msiResultTable.Rows.Count != 0;
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// productNamePrefix is checked by ArgumentGuard before a connection is taken, outside the
        /// try. The prefix condition always applies; ProductCode and Version equality are added
        /// only for non-empty arguments, all joined with AND. Example: ("Tool", null, "2.1") gives
        /// the prefix condition plus Version equal to 2.1. Returns null when no row matches.
        /// </summary>
        public DataTable GetAppMsi(string productNamePrefix, string productCode, string version)
        {
            ArgumentGuard.NotNullOrEmpty(productNamePrefix);

            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromTable = new IFromClause[] { builder_.FromClause(msiTable) };

                List<IPredicate> whereColumnClauses = new List<IPredicate>();
                whereColumnClauses.Add(PredicateUtils.CreateLikePredicateWithFreeSuffix(builder_, ProductNameField, productNamePrefix));
                if (!string.IsNullOrEmpty(productCode))
                {
                    whereColumnClauses.Add(PredicateUtils.CreateEqualsPredicate(builder_, ProductCodeField, productCode));
                }
                if (!string.IsNullOrEmpty(version))
                {
                    // Filters on MsiVersionField, the version column of MsiTable, which the query
                    // reads.
                    whereColumnClauses.Add(PredicateUtils.CreateEqualsPredicate(builder_, MsiVersionField, version));
                }

                IPredicate where = PredicateUtils.CombinePredicates(builder_, whereColumnClauses, BinOperators.And);

                ISelect sql = builder_.Select(columnsMsi_, fromTable, where, null, null);

                DataTable resTable = db.Select(sql);
                if (resTable != null && resTable.Rows.Count != 0)
                {
                    return resTable;
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }

            return null;
        }

        /// <summary>
        /// Reads every MsiTable row and calls MarkMsiAsRemoved for each MsiName path that
        /// File.Exists does not find; that call takes its own connection for the update. Rows are
        /// flagged, not deleted, and rows flagged before are flagged again. An empty table returns
        /// at once.
        /// </summary>
        public void ValidateMSIsExistence()
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromTable = new IFromClause[] { builder_.FromClause(msiTable) };

                ISelect sql = builder_.Select(columnsMsi_, fromTable, null, null, null);

                DataTable msiResultTable = db.Select(sql);
                if (msiResultTable == null || msiResultTable.Rows.Count == 0)
                {
                    return;
                }
                DataColumnCollection msiColumns = msiResultTable.Columns;
                DataRowCollection msiRows = msiResultTable.Rows;
                for (int index = 0; index < msiRows.Count; index++)
                {
                    // MsiName holds the lowercased path written by InsertMsi; File.Exists also
                    // returns false for an empty string or a path it is not allowed to check.
                    if (!File.Exists(msiRows[index][msiColumns.IndexOf(MsiNameField)].ToString()))
                    {
                        MarkMsiAsRemoved(msiRows[index][msiColumns.IndexOf(MsiNameField)].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Adds one MsiTable row. The MSI name is lowercased, the form that LookupMsi,
        /// DeleteMsiByName and MarkMsiAsRemoved compare against, and MsiRemoved starts as the text
        /// of false. Because MsiName is the key, inserting the same name twice in any casing fails
        /// and is rethrown as SOperationAbortedException.
        /// </summary>
        public void InsertMsi(string productName, string msi, string productCode, string version, string publisher,
                              string helpLink, string urlInfoAbout, long msiTimeStamp)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                // Nine values in the order of columnsMsi_.
                IList values = new IValue[] { 
                                                builder_.Value(productName),
                                                builder_.Value(msi.ToLower()),
                                                builder_.Value(productCode),
                                                builder_.Value(version),
                                                builder_.Value(publisher),
                                                builder_.Value(helpLink),
                                                builder_.Value(urlInfoAbout),
                                                builder_.Value(msiTimeStamp),
                                                builder_.Value(false.ToString())
                                            };

                IInsert sql = builder_.InsertFromValues(msiTable, columnsMsi_, values);

                db.Insert(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "DB MSI insert failed");
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Inserts only when LookupRegistryLocationAndProductName finds no row with the same two
        /// locations and product name, and returns true when it inserted. Publisher is not part of
        /// the check, so a row differing only in publisher is not added. Lookup and insert run on
        /// separate connections, not in one transaction.
        /// </summary>
        public bool InsertRegistryIfDoesntExist(string installLocation, string uninstallLocation, string productName, string publisher)
        {
            DataTable table = LookupRegistryLocationAndProductName(installLocation, uninstallLocation, productName);
            if (table != null && table.Rows.Count > 0)
            {
                return false;
            }

            InsertRegistry(installLocation, uninstallLocation, productName, publisher);
            return true;
        }

        /// <summary>
        /// Locations are stored with ToLowerInvariant, the form the registry lookups compare
        /// against; productName and publisher are stored unchanged.
        /// </summary>
        public void InsertRegistry(string installLocation, string uninstallLocation, string productName, string publisher)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IList values = new IValue[] { 
                                                builder_.Value(installLocation.ToLowerInvariant()),
                                                builder_.Value(uninstallLocation.ToLowerInvariant()),
                                                builder_.Value(productName),
                                                builder_.Value(publisher)
                                            };

                IInsert sql = builder_.InsertFromValues(RegistryTable, columnsRegistry_, values);

                db.Insert(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "DB Registry insert failed");
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Adds a FileTable row for an executable found through an MSI. FullName is lowercased for
        /// LookupFileByFileName, and IsFirstTime starts as the text of true. ResolveTimeStamp and
        /// the executable and certificate fields are empty strings and Size is 0, left for
        /// UpdateFileAfterExeAndCetificateResolveForTheFirstTime. The msi value is stored as
        /// passed, while DeleteFilesByMsiName compares against a lowercased name.
        /// </summary>
        public void InsertFileWithMsi(string fileName, string executableHash, string productName, string msi,
                                      string productCode, string version, string publisher, string helpLink,
                                      string urlInfoAbout, long msiTimeStamp)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                // Twenty-two values in the order of columnsForFile_; the executable hash sits at
                // the ExecutableHash position, nineteenth in the list.
                IList values = new IValue[] { 
                                                builder_.Value(fileName.ToLower()),
                                                builder_.Value(InstallerType.Msi.ToString()),
                                                builder_.Value(productName),
                                                builder_.Value(msi),
                                                builder_.Value(productCode),
                                                builder_.Value(version),
                                                builder_.Value(publisher),
                                                builder_.Value(helpLink),
                                                builder_.Value(urlInfoAbout),
                                                builder_.Value(msiTimeStamp),
                                                builder_.Value(true.ToString()),
                                                builder_.Value(string.Empty),
                                                builder_.Value(0),
                                                builder_.Value(string.Empty),
                                                builder_.Value(string.Empty),
                                                builder_.Value(string.Empty),
                                                builder_.Value(string.Empty),
                                                builder_.Value(string.Empty),
                                                builder_.Value(executableHash),
                                                builder_.Value(string.Empty),
                                                builder_.Value(string.Empty),
                                                builder_.Value(string.Empty)
                                       };

                IInsert sql = builder_.InsertFromValues(FileTable, columnsForFile_, values);

                db.Insert(sql);

                tracer_.Info("Info was inserted in the database for: {0}", fileName);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "DB File insert failed");
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Adds one FileTable row for the installer at position index in
        /// appProps.InstallerPropArray. The cast and the MSI timestamp read run before the try, so
        /// a bad index, an element that is not InstallerProperties or a failure in
        /// MsiUtils.GetMsiTimeStamp is not wrapped in SOperationAbortedException. FullName is
        /// stored as given here, without the lowercasing InsertFileWithMsi applies.
        /// </summary>
        public void InsertFileResolved(ApplicationProperties appProps, int index, bool isFirstTime)
        {
            DBManager db = null;

            // SignatureStatus is stored as text, "True" or "False" from bool.ToString.
            string signature = true.ToString();

            if (!appProps.CertificProp.SignatureStatus)
            {
                signature = false.ToString();
            }

            InstallerProperties currInstallerProp = (InstallerProperties)appProps.InstallerPropArray[index];
            // Installers other than MSI get 0 as MsiTimeStamp, since the column is NOT NULL.
            long timeStamp = 0;
            if (currInstallerProp.InstType == InstallerType.Msi)
            {
                timeStamp = MsiUtils.GetMsiTimeStamp(currInstallerProp.InstallerName);
            }

            string resolveTimeStamp = appProps.ResolveTimeStamp.ToString();

            // When ResolveTimeStamp formats to an empty string, the current local time, formatted
            // with the current culture, is stored instead.
            if (resolveTimeStamp == string.Empty)
            {
                resolveTimeStamp = DateTime.Now.ToString();
            }

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IList values = new IValue[] { 
                                                builder_.Value(appProps.FullName),
                                                builder_.Value(currInstallerProp.InstType.ToString()),
                                                builder_.Value(currInstallerProp.ProductName),
                                                builder_.Value(currInstallerProp.InstallerName),
                                                builder_.Value(currInstallerProp.ProductCode),
                                                builder_.Value(currInstallerProp.ProductVersion),
                                                builder_.Value(currInstallerProp.Manufacturer),
                                                builder_.Value(currInstallerProp.ContactInformation),
                                                builder_.Value(currInstallerProp.PublisherWebsite),
                                                builder_.Value(timeStamp),
                                                builder_.Value(isFirstTime.ToString()),
                                                builder_.Value(resolveTimeStamp),
                                                builder_.Value(appProps.ExeProp.Size),
                                                builder_.Value(appProps.ExeProp.CompanyName),
                                                builder_.Value(appProps.ExeProp.ProductVersion),
                                                builder_.Value(appProps.ExeProp.FileDescription),
                                                builder_.Value(appProps.ExeProp.InternalFileName),
                                                builder_.Value(appProps.ExeProp.OriginalFileName),
                                                builder_.Value(appProps.ExeProp.ExecutableHash),
                                                builder_.Value(signature),
                                                builder_.Value(appProps.CertificProp.IssuedTo),
                                                builder_.Value(appProps.CertificProp.IssuedBy)
                                       };

                IInsert sql = builder_.InsertFromValues(FileTable, columnsForFile_, values);

                db.Insert(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "DB File insert failed");
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Writes one row per entry in InstallerPropArray, each on its own connection; an empty
        /// array inserts nothing. A failure stops the loop and leaves the rows already written.
        /// </summary>
        public void InsertFileResolved(ApplicationProperties appProps, bool isFirstTime)
        {
            for(int index = 0; index < appProps.InstallerPropArray.Count; index++)
            {
                InsertFileResolved(appProps, index, isFirstTime);
            }
        }
        
        /// <summary>
        /// Runs the per-row overload for each row; a null table does nothing, and each row takes
        /// its own connection.
        /// </summary>
        public void UpdateFileWithMsi(DataTable table, string executableHash, string productName, string msi,
                                      string productCode, string version, string publisher, string helpLink,
                                      string urlInfoAbout, long msiTimeStamp)
        {
            if (table == null)
            {
                return;
            }

            foreach (DataRow row in table.Rows)
            {
                UpdateFileWithMsi(table, row, executableHash, productName, msi, productCode, version, publisher, helpLink, urlInfoAbout, msiTimeStamp);
            }
        }

        /// <summary>
        /// Updates one FileTable row chosen by ROWID from row, so table must contain the ROWID
        /// column; otherwise IndexOf gives -1, the row indexer throws, and the error comes out as
        /// SOperationAbortedException. Sets InstallerType to Msi and overwrites the hash and MSI
        /// fields, leaving the executable and certificate fields, IsFirstTime and ResolveTimeStamp
        /// as they were.
        /// </summary>
        public void UpdateFileWithMsi(DataTable table, DataRow row, string executableHash, string productName, string msi,
                                      string productCode, string version, string publisher, string helpLink,
                                      string urlInfoAbout, long msiTimeStamp)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IPredicate where = PredicateUtils.CreateEqualsPredicate(
                                        builder_,
                                        IndexField,
                                        row[table.Columns.IndexOf(IndexField)]);

                IUpdate sql = builder_.UpdateFromValues(
                                FileTable,
                                new IColumnAssignment[] {
                                    builder_.ColumnAssignment(InstallerTypeField, builder_.Value(InstallerType.Msi.ToString())),
                                    builder_.ColumnAssignment(ExecutableHashField, builder_.Value(executableHash)),
                                    builder_.ColumnAssignment(ProductNameField, builder_.Value(productName)),
                                    builder_.ColumnAssignment(MsiNameField, builder_.Value(msi)),
                                    builder_.ColumnAssignment(ProductCodeField, builder_.Value(productCode)),
                                    builder_.ColumnAssignment(MsiVersionField, builder_.Value(version)),
                                    builder_.ColumnAssignment(PublisherField, builder_.Value(publisher)),
                                    builder_.ColumnAssignment(HelpLinkField, builder_.Value(helpLink)),
                                    builder_.ColumnAssignment(URLInfoAboutField, builder_.Value(urlInfoAbout)),
                                    builder_.ColumnAssignment(MsiTimeStampField, builder_.Value(msiTimeStamp)),
                                },
                                where
                              );

                db.Update(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "DB File update failed");
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Fills the executable and certificate fields of one row found by ROWID and sets
        /// IsFirstTime to the text of false. The branches differ in two columns: after a hash match
        /// the stored hash already equals the one searched, so ExecutableHash is left alone and
        /// Size is written; after any other resolution the hash is written and Size is not.
        /// </summary>
        public void UpdateFileAfterExeAndCetificateResolveForTheFirstTime(DataTable table, DataRow row,
                                                                ApplicationProperties appProps, ResolutionType resolutionType)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IPredicate where = PredicateUtils.CreateEqualsPredicate(
                                        builder_,
                                        IndexField,
                                        row[table.Columns.IndexOf(IndexField)]);

                // Stored as "True" or "False", the same form InsertFileResolved writes.
                string signature = true.ToString();
                if (!appProps.CertificProp.SignatureStatus)
                {
                    signature = false.ToString();
                }

                IUpdate sql;
                if(resolutionType == ResolutionType.ResolvedByExecutableHash)
                {
                    sql = builder_.UpdateFromValues(
                                FileTable,
                                new IColumnAssignment[] { 
                                    builder_.ColumnAssignment(IsFirstTimeField, builder_.Value(false.ToString())),
                                    builder_.ColumnAssignment(CompanyNameField, builder_.Value(appProps.ExeProp.CompanyName)),
                                    builder_.ColumnAssignment(ProductVersionField, builder_.Value(appProps.ExeProp.ProductVersion)),
                                    builder_.ColumnAssignment(FileDescriptionField, builder_.Value(appProps.ExeProp.FileDescription)),
                                    builder_.ColumnAssignment(InternalFileNameField, builder_.Value(appProps.ExeProp.InternalFileName)),
                                    builder_.ColumnAssignment(OriginalFileNameField, builder_.Value(appProps.ExeProp.OriginalFileName)),
                                    builder_.ColumnAssignment(SignatureStatusField, builder_.Value(signature)),
                                    builder_.ColumnAssignment(IssuedToField, builder_.Value(appProps.CertificProp.IssuedTo)),
                                    builder_.ColumnAssignment(IssuedByField, builder_.Value(appProps.CertificProp.IssuedBy)),
                                    builder_.ColumnAssignment(ResolveTimeStampField, builder_.Value(appProps.ResolveTimeStamp.ToString())),
                                    builder_.ColumnAssignment(SizeField, builder_.Value(appProps.ExeProp.Size))
                                },
                                where
                              );
                }
                else
                {
                    sql = builder_.UpdateFromValues(
                                FileTable,
                                new IColumnAssignment[] { 
                                    builder_.ColumnAssignment(IsFirstTimeField, builder_.Value(false.ToString())),
                                    builder_.ColumnAssignment(CompanyNameField, builder_.Value(appProps.ExeProp.CompanyName)),
                                    builder_.ColumnAssignment(ProductVersionField, builder_.Value(appProps.ExeProp.ProductVersion)),
                                    builder_.ColumnAssignment(FileDescriptionField, builder_.Value(appProps.ExeProp.FileDescription)),
                                    builder_.ColumnAssignment(InternalFileNameField, builder_.Value(appProps.ExeProp.InternalFileName)),
                                    builder_.ColumnAssignment(OriginalFileNameField, builder_.Value(appProps.ExeProp.OriginalFileName)),
                                    builder_.ColumnAssignment(ExecutableHashField, builder_.Value(appProps.ExeProp.ExecutableHash)),
                                    builder_.ColumnAssignment(SignatureStatusField, builder_.Value(signature)),
                                    builder_.ColumnAssignment(IssuedToField, builder_.Value(appProps.CertificProp.IssuedTo)),
                                    builder_.ColumnAssignment(IssuedByField, builder_.Value(appProps.CertificProp.IssuedBy)),
                                    builder_.ColumnAssignment(ResolveTimeStampField, builder_.Value(appProps.ResolveTimeStamp.ToString()))
                                },
                                where
                              );
                }

                db.Update(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Runs the per-row overload for each row with the same appProps; a null table does
        /// nothing.
        /// </summary>
        public void UpdateFileAfterExeAndCetificateResolveForTheFirstTime(DataTable table,
                                                                ApplicationProperties appProps, ResolutionType resolutionType)
        {
            if (table == null)
            {
                return;
            }

            foreach (DataRow row in table.Rows)
            {
                UpdateFileAfterExeAndCetificateResolveForTheFirstTime(table, row, appProps, resolutionType);
            }
        }

        /// <summary>
        /// Sets ResolveTimeStamp on every row of table, found by ROWID, all on one connection. A
        /// null or empty table is logged and ignored rather than thrown.
        /// </summary>
        public void UpdateFileTimeStamp(DataTable table, string timeStamp)
        {
            if (table == null || table.Rows.Count == 0)
            {
                tracer_.Error("Something wrong! Got empty table to update the time stamp!");
                return;
            }

            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                foreach (DataRow row in table.Rows)
                {
                    IPredicate where = PredicateUtils.CreateEqualsPredicate(
                                            builder_,
                                            IndexField,
                                            row[table.Columns.IndexOf(IndexField)]);

                    // An empty timeStamp is replaced on the first row by the current local time,
                    // and since the parameter itself is reassigned, that same value is reused for
                    // every later row.
                    if (timeStamp == string.Empty)
                    {
                        timeStamp = System.DateTime.Now.ToString();
                    }

                    IUpdate sql = builder_.UpdateFromValues(
                                    FileTable,
                                    new IColumnAssignment[] { builder_.ColumnAssignment(ResolveTimeStampField, builder_.Value(timeStamp)) },
                                    where
                                  );

                    db.Update(sql);
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// No where clause, so every FileTable row gets IsFirstTime set to the text of true.
        /// </summary>
        public void UpdateFileReportingIndicator()
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IUpdate sql = builder_.UpdateFromValues(
                                FileTable,
                                new IColumnAssignment[] { builder_.ColumnAssignment(IsFirstTimeField, builder_.Value(true.ToString())) },
                                null
                              );

                db.Update(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Sets IsFirstTime to isFirstTimeVal on each row of table by ROWID, all on one connection.
        /// A null table throws inside the try and comes out as SOperationAbortedException. The
        /// value is stored as given; the other writers store "True" or "False".
        /// </summary>
        public void UpdateFileReportingIndicator(DataTable table, string isFirstTimeVal)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");


                foreach (DataRow row in table.Rows)
                {
                    IPredicate where = PredicateUtils.CreateEqualsPredicate(
                        builder_,
                        IndexField,
                        row[table.Columns.IndexOf(IndexField)]);

                    IUpdate sql = builder_.UpdateFromValues(
                        FileTable,
                        new IColumnAssignment[] { builder_.ColumnAssignment(IsFirstTimeField, builder_.Value(isFirstTimeVal)) },
                        where
                        );

                    db.Update(sql);
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Returns true when either FileTable or MsiTable has no rows, and false only when both
        /// have at least one; RegistryTable is not checked. Each check reads all rows of its table
        /// just to count them.
        /// </summary>
        public bool AreTablesEmptyInDb()
        {
            DBManager db = null;
            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IFromClause[] fromFileTable = new IFromClause[] { builder_.FromClause(FileTable) };
                IFromClause[] fromMsiTable = new IFromClause[] { builder_.FromClause(msiTable) };

                ISelect sql = builder_.Select(columnsForFile_, fromFileTable, null, null, null);
                DataTable generalTable = db.Select(sql);
                // MsiTable is queried only when FileTable has rows.
                if (generalTable.Rows.Count == 0)
                {
                    return true;
                }

                sql = builder_.Select(columnsMsi_, fromMsiTable, null, null, null);
                generalTable = db.Select(sql);
                if (generalTable.Rows.Count == 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes the MSI row first, then its files, on two separate connections; if the second
        /// call fails, the MSI row is already gone.
        /// </summary>
        public void DeleteMsiAndRelatedFiles(string msiName)
        {
            DeleteMsiByName(msiName);
            DeleteFilesByMsiName(msiName);
        }

        /// <summary>
        /// Compares MsiName with the lowercased argument, matching how InsertMsi stores it; a null
        /// argument throws inside the try and is wrapped.
        /// </summary>
        public void DeleteMsiByName(string msiName)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IPredicate where = PredicateUtils.CreateEqualsPredicate(builder_, MsiNameField, msiName.ToLower());

                IDeleteWhere sql = builder_.DeleteWhere(msiTable, where);

                db.Delete(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Keeps the row and sets MsiRemoved to the text of true; ValidateMSIsExistence calls this
        /// for MSI files no longer on disk.
        /// </summary>
        public void MarkMsiAsRemoved(string msiName)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IPredicate where = PredicateUtils.CreateEqualsPredicate(builder_, MsiNameField, msiName.ToLower());


                IUpdate sql = builder_.UpdateFromValues(
                    msiTable, new IColumnAssignment[] { builder_.ColumnAssignment(MsiRemovedField, builder_.Value(true.ToString())) }, where);

                db.Update(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Deletes FileTable rows whose MsiName equals the lowercased argument; rows stored with
        /// other casing are not matched.
        /// </summary>
        public void DeleteFilesByMsiName(string msiName)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IPredicate where = PredicateUtils.CreateEqualsPredicate(builder_, MsiNameField, msiName.ToLower());

                IDeleteWhere sql = builder_.DeleteWhere(FileTable, where);

                db.Delete(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Deletes every FileTable row with this exact hash, whatever its path or installer type.
        /// </summary>
        public void DeleteStandAloneExe(string exeHash)
        {
            DBManager db = null;

            try
            {
                db = dbFactory_.AcquireConnectedDBManager();

                db.ExecuteNonQuery("PRAGMA synchronous = OFF");

                IPredicate where = PredicateUtils.CreateEqualsPredicate(builder_, ExecutableHashField, exeHash);

                IDeleteWhere sql = builder_.DeleteWhere(FileTable, where);

                db.Delete(sql);
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                throw new SOperationAbortedException(Errors.DB_ERROR, e.ToString());
            }
            finally
            {
                if (db != null)
                {
                    dbFactory_.ReleaseDBManager(db);
                }
            }
        }

        /// <summary>
        /// Drops everything up to and including the first Path.DirectorySeparatorChar, or returns
        /// null for null input or when no separator is left. Example on Windows: c:\x\y.exe gives
        /// x\y.exe, then y.exe, then null. A path that uses only the other separator character is
        /// not shortened.
        /// </summary>
        private static string GetPartialPath_(string partialPath)
        {
            if (partialPath == null)
            {
                return null;
            }

            int index = partialPath.IndexOf(Path.DirectorySeparatorChar);
            if (index < 0)
            {
                return null;
            }
            return partialPath.Remove(0, index + 1);
        }

        /// <summary>
        /// Read-only access to the schema scripts, so other code can create or drop the same tables
        /// and indexes without copying the SQL.
        /// </summary>
        public static string CreateMSITableScript
        {
            get { return CREATE_MSI_TABLE_SCRIPT; }
        }

        public static string DropMSITableScript
        {
            get { return DROP_MSI_TABLE_SCRIPT; }
        }

        public static string CreateFileTableScript
        {
            get { return CREATE_FILE_TABLE_SCRIPT; }
        }

        public static string DropFileTableScript
        {
            get { return DROP_FILE_TABLE_SCRIPT; }
        }

        public static string CreateFileTableExecutableHashIndexScript
        {
            get { return CREATE_FILE_TABLE_EXECUTABLE_HASH_INDEX_SCRIPT; }
        }

        public static string DropFileTableExecutableHashIndexScript
        {
            get { return DROP_FILE_TABLE_EXECUTABLE_HASH_INDEX_SCRIPT; }
        }

        public static string CreateFileTableFullNameIndexScript
        {
            get { return CREATE_FILE_TABLE_FULL_NAME_INDEX_SCRIPT; }
        }

        public static string DropFileTableFullNameIndexScript
        {
            get { return DROP_FILE_TABLE_FULL_NAME_INDEX_SCRIPT; }
        }

        /// <summary>
        /// Replacing it changes where later messages from this instance are written.
        /// </summary>
        public Tracer Tracer
        {
            get { return tracer_; }
            set { tracer_ = value; }
        }

        /// <summary>
        /// Replacing the factory changes where later connections come from; builder_ and the column
        /// lists stay as the constructor built them.
        /// </summary>
        public IDBManagerFactory DbFactory
        {
            get { return dbFactory_; }
            set { dbFactory_ = value; }
        }

        /// <summary>
        /// Statements built after a replacement use the new builder, while the column lists keep
        /// the objects made by the original one.
        /// </summary>
        public IQueryBuilder Builder
        {
            get { return builder_; }
            set { builder_ = value; }
        }

        /// <summary>
        /// Returns the list used by the MSI queries and insert itself, not a copy.
        /// </summary>
        public IList ColumnsMsi1
        {
            get { return columnsMsi_; }
        }

        /// <summary>
        /// Returns the file column list without ROWID, the one the file inserts use, itself rather
        /// than a copy.
        /// </summary>
        public IList ColumnsForFile
        {
            get { return columnsForFile_; }
        }
    }
}
