/*
 * Finds, for each user profile, the folder a sync client keeps synchronized, and sets up monitors
 * that raise Changed when that setup shifts. Update_ first looks for the client's executables
 * under its install path and stops if none are present. Otherwise, for each profile it either
 * watches for the per-user SQLite status database to be created, or reads the sync root from that
 * database and watches the file for edits. Database watchers are kept apart from monitors_, in a
 * dictionary with the repository last read, so Clear_ disposes them and StartMonitors_ enables
 * them before running the base behavior.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.OS.WinOS;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Users;

namespace Caltavex
{
    /// <summary>
    /// Handles Box 4 cloud storage configuration.
    /// </summary>
    internal class Box4CSManager : BaseCSManager
    {
        #region Constants

        /// <summary>
        /// Fallback install folder used when the registry value is missing or empty.
        /// </summary>
        private static readonly string DefaultInstallPath = Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\Box\Box Sync\");
        /// <summary>
        /// Static, so database reads from every instance, including those triggered by
        /// OnDBChanged_, run one at a time.
        /// </summary>
        private static readonly object Lock = new object();

        private const string INSTALL_PATH_REG_KEY = @"Software\Box\BoxSync";
        private const string INSTALL_PATH_REG_VALUE = "InstallPath";
        /// <summary>
        /// Resolved against each profile's LocalAppData, so each user has their own database.
        /// </summary>
        private const string SYNC_DB_RELATIVE_PATH = @"Box Sync\item_status.db";

        #endregion

        #region Data Members

        /// <summary>
        /// Maps each database watcher to the repository read when it was created (null when none
        /// was found), so OnDBChanged_ can tell whether the path really changed.
        /// </summary>
        private readonly Dictionary<FileWatcher, string> watcherToRepositoryCache_;

        #endregion

        #region Construction

        public Box4CSManager()
        {
            watcherToRepositoryCache_ = new Dictionary<FileWatcher, string>();
        }

        #endregion

        #region BaseCSManager Overrides

        public override string MSIName
        {
            get { return "Box Sync"; }
        }

        /// <summary>
        /// The watchers are not in monitors_, so base.Clear_ would not release them; they are
        /// disposed and forgotten first.
        /// </summary>
        protected override void Clear_()
        {
            // Stop new DB monitors
            foreach (var watcher in watcherToRepositoryCache_.Keys)
            {
                watcher.Dispose();
            }
            watcherToRepositoryCache_.Clear();

            base.Clear_();
        }

        protected override void StartMonitors_()
        {
            // Start new DB monitors
            foreach (var watcher in watcherToRepositoryCache_.Keys)
            {
                // Watchers start raising events only here, after Update_ has built the whole set.
                watcher.EnableRaisingEvents = true;
            }

            base.StartMonitors_();
        }

        /// <summary>
        /// Updates the manager with respect to the current configuration.
        /// </summary>
        /// <param name="profiles">List of user profiles for which the update is done.</param>
        protected override void Update_(List<UserProfile> profiles)
        {
            var installPath = GetInstallPath_();

            foreach (var exePath in resolver_.GetExecutablesForApplication(MSIName))
            {
                // Only the file name from the resolver is kept and re-rooted under the install
                // path; e.g. "C:\Old\Sync.exe" with install path "D:\Apps\" gives
                // "D:\Apps\Sync.exe".
                var fullExePath = Path.Combine(installPath, Path.GetFileName(exePath));
                // The Contains check keeps one entry and one monitor when two resolver paths share
                // a file name.
                if (File.Exists(fullExePath) && !info_.Executables.Contains(fullExePath))
                {
                    info_.Executables.Add(fullExePath);
                    monitors_.Add(new FileExistsMonitor(fullExePath));
                }
            }

            // With no executable on disk, monitors_ stays empty, so nothing can raise Changed
            // until the next Update.
            if (info_.Executables.Count == 0)
            {
                tracer_.Info("Application is not installed - no need to search for repositories.");
                return;
            }

            foreach (var profile in profiles)
            {
                UpdateUser_(profile);
            }
        }

        #endregion

        #region Implementation

        private void UpdateUser_(UserProfile profile)
        {
            var localDbPath = Path.Combine(profile.LocalAppData, SYNC_DB_RELATIVE_PATH);
            if (!File.Exists(localDbPath))
            {
                tracer_.Info("Application is not installed for user {0}", profile.SID);

                // No repository is recorded for this user; only a creation monitor is added.
                MonitorDBCreation_(profile);

                return;
            }

            // Null here means the setting was missing or pointed to a folder that does not exist.
            var repository = GetUserRepository_(localDbPath);

            // Whether it exists or not
            MonitorDBChanges_(localDbPath, repository);

            // The watcher is added before this check so that a repository configured later is
            // noticed, since OnDBChanged_ compares it with the cached null.
            if (string.IsNullOrEmpty(repository))
            {
                tracer_.Error("Application is installed but user repository could not be found, for user {0}.", profile.SID);
                return;
            }

            // Simplified logic, repository path should not have environment variables
            info_.Repositories.Add(repository);
        }

        /// <summary>
        /// Reads the sync root from the client's database, treated as an external SQLite file. It
        /// returns null when the row is missing, the value is not a string, or the directory does
        /// not exist.
        /// </summary>
        private string GetUserRepository_(string dbPath)
        {
            lock (Lock)
            {
                using (var configDBInfo = new DBInfo(null, dbPath, DBProviders.SQLite))
                {
                    configDBInfo.External = true;

                    using (var dbManager = new DBManager(new SQLiteDBProvider(tracer_, configDBInfo), tracer_))
                    {
                        // SELECT value FROM item_status_configuration WHERE name = 'sync_root_sys_path';
                        var queryBuilder = dbManager.QueryBuilder;
                        var selectColumns = new[]
                                            {
                                                queryBuilder.ColumnName("value")
                                            };
                        var fromClause = new[]
                                         {
                                             queryBuilder.FromClause("item_status_configuration")
                                         };
                        var whereClause = queryBuilder.BinaryPred(BinOperators.Equals, queryBuilder.ColumnName("name"), queryBuilder.Value("sync_root_sys_path"));
                        var query = queryBuilder.Select(selectColumns, fromClause, whereClause);

                        // The user has a configured Box
                        var path = dbManager.ExecuteScalar(query) as string;
                        // A null value becomes an empty string, which Directory.Exists rejects, so
                        // a missing row also yields null.
                        if (!Directory.Exists(path ?? string.Empty))
                        {
                            tracer_.Error("Application points to a nonexistant repository: {0}", path);
                            return null;
                        }

                        return path;
                    }
                }
            }
        }

        private void MonitorDBCreation_(UserProfile profile)
        {
            // Without the profile folder there is nothing to watch, so this user gets no monitor
            // at all.
            if (!Directory.Exists(profile.LocalAppData))
            {
                tracer_.Error("User profile directory does not exist: {0}", profile.LocalAppData);
                return;
            }

            // Unable to find Box App DB in the local context - monitor the local context until DB creation
            // (DB is also created if application is installed afterwards)
            tracer_.Info("Adding file creation monitor on: {0}", Path.Combine(profile.LocalAppData, SYNC_DB_RELATIVE_PATH));
            monitors_.Add(new FileDoesNotExistMonitor(profile.LocalAppData, SYNC_DB_RELATIVE_PATH));
        }

        private void MonitorDBChanges_(string dbPath, string repository)
        {
            tracer_.Info("Adding file change monitor on: {0}", dbPath);

            // Created without events enabled; StartMonitors_ turns them on.
            var watcher = new FileWatcher(dbPath);
            watcher.Changed += OnDBChanged_;
            watcherToRepositoryCache_[watcher] = repository;
        }

        private void OnDBChanged_(object sender, EventArgs eventArgs)
        {
            // If the DB was removed - send notification
            var watcher = (FileWatcher) sender;
            if (!File.Exists(watcher.FilePath))
            {
                tracer_.Info("Application DB has been removed.");
                // Deletion of the database always signals, with no repository comparison.
                OnMonitorSignalled_(null, EventArgs.Empty);
                return;
            }

            // If the user repository has changed - send notification
            var lastRepository = watcherToRepositoryCache_[watcher];
            // The cache is not updated here, so every later change is compared with the value read
            // during Update. For example, a cached null and a new valid path differ, so Changed
            // fires.
            var repository = GetUserRepository_(watcher.FilePath);
            if (repository != lastRepository)
            {
                tracer_.Info("Repository path has changed from '{0}' to '{1}'", lastRepository, repository);
                OnMonitorSignalled_(null, EventArgs.Empty);
            }
        }


        private static string GetInstallPath_()
        {
            // Extract app installation path
            string installDir = null;
            using (var key = Registry.LocalMachine.OpenSubKey(INSTALL_PATH_REG_KEY))
            {
                if (key != null)
                {
                    // A missing value gives the empty-string default and falls through to
                    // DefaultInstallPath. A non-string value makes the cast throw, and the base
                    // Update catches and logs it.
                    installDir = (string) key.GetValue(INSTALL_PATH_REG_VALUE, string.Empty);
                }
            }

            if (!string.IsNullOrEmpty(installDir))
            {
                return installDir;
            }

            return DefaultInstallPath;
        }

        #endregion
    }
}
