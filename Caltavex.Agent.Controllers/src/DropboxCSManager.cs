/*
 * Locates the sync client per user: reads the install folder from the user's hive, records the
 * executable, then decodes the repository path from the host.db file beside that folder. Each
 * host.db gets a FileWatcher stored with the repository read at setup; a change that deletes the
 * file or yields a different path calls OnMonitorSignalled_. Users without an install path get a
 * registry monitor instead. Watchers are enabled in StartMonitors_ and disposed in Clear_.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Caltavex.Utils.OS.WinOS;
using Caltavex.Utils.Users;

namespace Caltavex
{
	class DropboxCSManager : BaseCSManager
	{
		private const string FOLDER_REG_KEY = @"\Software\Dropbox";
		private const string FOLDER_REG_VALUE = @"InstallPath";
		/// <summary>
		/// Together these allow up to five reads, each failure followed by a 5-second wait, so one
		/// lookup can block for about 25 seconds.
		/// </summary>
		private const int READ_DB_TRIES = 5;
		private const int READ_DB_FAILURE_WAIT = 5000;

		/// <summary>
		/// Maps each watcher to the repository read when it was created, null included, so
		/// OnDBChanged_ has a value to compare against.
		/// </summary>
		private readonly Dictionary<FileWatcher, string> watcherToRepositoryCache_;

		public DropboxCSManager()
		{
			watcherToRepositoryCache_ = new Dictionary<FileWatcher, string>();
		}

		public override string MSIName
		{
			get { return @"Dropbox"; }
		}

		protected override void Clear_()
		{
			// watcherToRepositoryCache_ is not affected by Reset_
			foreach (FileWatcher watcher in watcherToRepositoryCache_.Keys)
				watcher.Dispose();

			watcherToRepositoryCache_.Clear();
			base.Clear_();
		}

		protected override void StartMonitors_()
		{
			// Monitors are re-started when UserAccountsMonitor re-starts monitor
			// since Reset_ occured, so we need to enable file watchers again
			// to start receiving database changes events
			foreach (FileWatcher watcher
				  in watcherToRepositoryCache_.Keys)
			{
				// MonitorDBChanges_ never sets this, so watchers only raise Changed once this loop
				// runs.
				watcher.EnableRaisingEvents = true;
			}

			base.StartMonitors_();
		}

		protected override void Update_(List<UserProfile> profiles)
		{
			foreach (UserProfile profile in profiles)
				UpdateUser_(profile);
		}

		private void UpdateUser_(UserProfile profile)
		{
			string regPath = profile.SID + FOLDER_REG_KEY;

			string installPath = GetInstallPath_(regPath);
			if (string.IsNullOrEmpty(installPath))
			{
				tracer_.Info("Application is not installed for user {0}", profile.SID);
				MonitorAppInstall_(profile);
				return; // no point in continuing - no installation, no repository
			}

			string file = Path.Combine(installPath, @"Dropbox.exe");
			info_.Executables.Add(file);
			monitors_.Add(new FileExistsMonitor(file));

			// The db sits one level above the install folder: "C:\App\bin" gives
			// "C:\App\bin\..\host.db", which is "C:\App\host.db".
			string dbPath = Path.Combine(installPath, @"..\host.db");

			string repository = GetUserRepository_(dbPath);
			// The watcher is added even when no repository was read, so a later write that yields
			// a path still signals.
			MonitorDBChanges_(dbPath, repository);

			if (string.IsNullOrEmpty(repository))
			{
				tracer_.Error("Repository could not be found for user {0}", profile.SID);
				return;
			}

			info_.Repositories.Add(repository);
		}

		private string GetUserRepository_(string dbPath)
		{
			const int tries = READ_DB_TRIES;
			for (int i = 0; i < tries; ++i)
			{
				try
				{
					string[] lines = File.ReadAllLines(dbPath);
					// A file with fewer than two lines returns null at once without retrying; the
					// repository is the second line, base64-decoded as ASCII.
					if (lines.Length == 0 || lines.Length < 2)
					{
						tracer_.Error("Invalid host.db file at: {0}", dbPath);
						return null;
					}

					return Encoding.ASCII.GetString(Convert.FromBase64String(lines[1]));
				}
				catch (Exception e)
				{
					// Any exception, including a failed read or a second line that isn't valid
					// base64, is logged and retried after the wait.
					tracer_.Warning(e, "Could not read host.db file, try {0}/{1}, at: {2}",
					                i + 1, tries, dbPath);
					// Wait a little in case the database is being written to.
					Thread.Sleep(READ_DB_FAILURE_WAIT);
				}
			}

			return null;
		}

		private static string GetInstallPath_(string regPath)
		{
			using (RegistryKey key = Registry.Users.OpenSubKey(regPath))
			{
				if (null == key)
					return null;

				return (string)key.GetValue(FOLDER_REG_VALUE, string.Empty);
			}
		}

		private void MonitorAppInstall_(UserProfile profile)
		{
			// Monitor the path up to user SID
			using (RegistryKey key = Registry.Users.OpenSubKey(profile.SID))
			{
				if (null == key)
				{
					tracer_.Warning("User registry key does not exist: {0}",
									profile.SID);
					return;
				}
			}

			// Add a monitor for when the key is created or changed
			var monitor = new RegistryKeyValueDoesNotExistMonitor(string.Format(@"HKU\{0}{1}", profile.SID, FOLDER_REG_KEY),
				FOLDER_REG_VALUE);
			monitor.EmptyValuePredicate =
				obj => string.IsNullOrEmpty(obj as string);
			monitors_.Add(monitor);
		}

		private void MonitorDBChanges_(string dbPath, string repository)
		{
			tracer_.Info("Adding file change monitor on: {0}", dbPath);
			var watcher = new FileWatcher(dbPath);
			watcher.Changed += OnDBChanged_;
			watcherToRepositoryCache_[watcher] = repository;
		}

		private void OnDBChanged_(object sender, EventArgs eventArgs)
		{
			FileWatcher watcher = (FileWatcher)sender;

			if (!File.Exists(watcher.FilePath))
			{
				tracer_.Info("Application DB has been removed from {0}",
				             watcher.FilePath);
				OnMonitorSignalled_(null, EventArgs.Empty);
				return;
			}

			string oldRep = watcherToRepositoryCache_[watcher];
			string newRep = GetUserRepository_(watcher.FilePath);
			// Plain string comparison: null against null counts as unchanged, while null against a
			// found path signals.
			if (newRep != oldRep)
			{
				tracer_.Info("Repository path has changed from '{0}' to '{1}'",
				             oldRep, newRep);
				OnMonitorSignalled_(null, EventArgs.Empty);
			}
		}
	}
}
