/*
 * Tracks Google Drive installation and each user's sync folder. Update_ records each installed
 * executable and watches its file. It stops if no executable exists. Otherwise it checks every
 * profile for sync_config.db under LocalAppData. A user without the database gets a monitor for
 * its creation. A user with it has the sync root read from the SQLite data table, gets a
 * FileWatcher cached against that path, and has the path recorded if the folder exists. Update_
 * creates watchers disabled, so StartMonitors_ must run afterwards to turn them on, and Clear_
 * disposes them. OnDBChanged_ signals when the database disappears or the stored path differs from
 * the cached one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.OS;
using Caltavex.Utils.OS.WinOS;
using Caltavex.Utils.Users;

namespace Caltavex
{
    internal class GoogleDriveCSManager : BaseCSManager
    {
        // Configuration database appears under the user's local app data dir
        private const string CONFIG_DB_RELATIVE_PATH = @"Google\Drive\sync_config.db";

        /// <summary>
        /// Maps each watcher to the repository path read when it was created; the value is null
        /// when no valid path was found.
        /// </summary>
        private readonly Dictionary<FileWatcher, string> watcherToRepositoryCache_;

        public GoogleDriveCSManager() : base()
        {
            watcherToRepositoryCache_ = new Dictionary<FileWatcher, string>();
        }

        #region implementation

        public override string MSIName
        {
            get { return "Google Drive"; }
        }

        protected override void Clear_()
        {
            // Watchers are disposed before the map is cleared so none keeps raising events after a
            // reset.
            foreach (FileWatcher watcher in watcherToRepositoryCache_.Keys)
            {
                watcher.Dispose();
            }
            watcherToRepositoryCache_.Clear();
            base.Clear_();
        }

        protected override void StartMonitors_()
        {
            // Turn on watchers
            foreach (var watcher in watcherToRepositoryCache_.Keys)
            {
                watcher.EnableRaisingEvents = true;
            }
            base.StartMonitors_();
        }

        protected override void Update_(List<UserProfile> profiles)
        {
            // We don't need to verify the existence of the dynamic library: this application's DLL is injected to any process
            // We'll watch for possible app install as monitor for the executables
            foreach (var app in resolver_.GetExecutablesForApplication(MSIName))
            {
                if (File.Exists(app))
                {
                    // This list is checked after the loop to decide whether the app counts as
                    // installed.
                    info_.Executables.Add(app);
                    monitors_.Add(new FileExistsMonitor(app));
                }
            }

            // Don't update anything if app is not installed
            if (info_.Executables.Count == 0)
            {
                tracer_.Info("Application is not installed - no need to search for repositories.");
                return;
            }

            // Find configuration file
            foreach (var profile in profiles)
            {
                // Each profile is handled on its own; a user without the database does not stop
                // the rest.
                UpdateUser_(profile);
            }
        }

        #endregion

        #region Private methods

        private void UpdateUser_(UserProfile profile)
        {
            var dbPath = Path.Combine(profile.LocalAppData, CONFIG_DB_RELATIVE_PATH);
            if (!File.Exists(dbPath))
            {
                tracer_.Info("Google Drive is not installed for user {0}", profile.SID);
                // When the database is later created, this monitor lets the manager detect the new
                // installation.
                MonitorDBCreation_(profile);
                return;
            }

            // Extract the repository path from the SQLite DB
            var repo = GetUserRepository_(dbPath);

            // Monitor changes in the DB (e.g. file properties, deleted)
            MonitorDBChanges_(dbPath, repo);

            // The watcher is registered before this check, so a user whose path could not be read
            // is still watched. A later change that yields a path differs from the cached null and
            // signals.
            if (string.IsNullOrEmpty(repo))
            {
                tracer_.Error("Google Drive is installed but user repository could not be found, for user {0}.", profile.SID);
                return;
            }

            // Save 
            info_.Repositories.Add(repo);
        }

        private string GetUserRepository_(string dbPath)
        {
            // LOCK is static, so database reads are serialized across all instances, including the
            // reads made from OnDBChanged_.
            lock (LOCK)
            {
                using (var dbInfo = new DBInfo(null, dbPath, DBProviders.SQLite))
                {
                    dbInfo.External = true;

                    using (var dbManager = new DBManager(new SQLiteDBProvider(tracer_, dbInfo), tracer_))
                    {
                        var qb = dbManager.QueryBuilder;
                        var cols = new[] { qb.ColumnName("data_value") };
                        var fromClauses = new[] { qb.FromClause("data") };
                        // This builds SELECT data_value FROM data WHERE entry_key =
                        // 'local_sync_root_path'.
                        var predicate = qb.BinaryPred(BinOperators.Equal, qb.ColumnName("entry_key"),
                            qb.Value("local_sync_root_path"));
                        var stmt = qb.Select(cols, fromClauses, predicate);
                        // A missing row or a value that is not a string yields null, which the
                        // next line turns into an empty string.
                        var path = dbManager.ExecuteScalar(stmt) as string;
                        // The path is stored as: BLOB x'<url encoded path>'
                        path = string.IsNullOrEmpty(path) ? string.Empty : path.Substring(4);
                        // An empty path fails Directory.Exists, so both a missing value and a
                        // folder that does not exist return null.
                        if (!Directory.Exists(path))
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
            if (!Directory.Exists(profile.LocalAppData))
            {
                tracer_.Error("User profile directory does not exist: {0}", profile.LocalAppData);
                return;
            }

            tracer_.Info("Adding file creation monitor on: {0}", Path.Combine(profile.LocalAppData, CONFIG_DB_RELATIVE_PATH));
            // The monitor is given the profile directory and the relative database path
            // separately.
            monitors_.Add(new FileDoesNotExistMonitor(profile.LocalAppData, CONFIG_DB_RELATIVE_PATH));
        }

        private void MonitorDBChanges_(string dbPath, string repository)
        {
            tracer_.Info("Adding file change monitor on: {0}", dbPath);
            var watcher = new FileWatcher(dbPath);
            watcher.Changed += OnDBChanged_;
            // Each call creates a new watcher, so the map gets a new key rather than overwriting
            // one.
            watcherToRepositoryCache_[watcher] = repository;
        }

        #endregion

        #region Events

        /// <summary>
        /// DB file was changed, causing the repository to change (can be set to null).
        /// Signal the change and reset.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnDBChanged_(object sender, EventArgs eventArgs)
        {
            var watcher = (FileWatcher) sender;
            if (!File.Exists(watcher.FilePath))
            {
                tracer_.Info("Application DB has been removed.");
                // A deleted database always signals, whatever repository was cached.
                OnMonitorSignalled_(null, EventArgs.Empty);
                return;
            }

            var oldRepo = watcherToRepositoryCache_[watcher];
            var newRepo = GetUserRepository_(watcher.FilePath);
            // String inequality compares values. A null path that stays null does not signal, but
            // null changing to a path, or a path changing to null, does.
            if (newRepo != oldRepo)
            {
                tracer_.Info("Repository path has changed from '{0}' to '{1}'", oldRepo, newRepo);
                OnMonitorSignalled_(null, EventArgs.Empty);
            }
        }

        #endregion

        #region ignores

        private static readonly object LOCK = new object();

        #endregion
    }
}
