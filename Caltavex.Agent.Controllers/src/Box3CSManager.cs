/*
 * Finds the sync client's executables under the fixed Program Files folder and, for each user
 * profile, the sync root read from that user's registry hive. Both go into info_, and each fact
 * found or still missing gets a monitor in monitors_. Executables are checked first; with none
 * present, no user is examined.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Caltavex.Utils.OS.WinOS;
using Caltavex.Utils.Users;

namespace Caltavex
{
	class Box3CSManager : BaseCSManager
	{
		private static readonly string InstallPath = Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\Box Sync\");
		private const string REP_PATH_REG_KEY = @"\Software\Box.net\BoxDesktop\LastLoggedInUserInfoKey";
		private const string REP_PATH_REG_VALUE = @"SyncRootPath";

		public override string MSIName
		{
			get { return @"Box Sync"; }
		}

		protected override void Update_(List<UserProfile> profiles)
		{
			foreach (string file in resolver_.GetExecutablesForApplication(MSIName))
			{
				// Only the file name from the resolver is kept and rebuilt under InstallPath, and
				// a path already in Executables is skipped so it gets no second monitor.
				string path = Path.Combine(InstallPath, Path.GetFileName(file));
				if (File.Exists(path) && !info_.Executables.Contains(path))
				{
					info_.Executables.Add(path);
					monitors_.Add(new FileExistsMonitor(path));
				}
			}

			if (0 == info_.Executables.Count)
			{
				tracer_.Info("Application is not installed - no need to search for repositories.");
				return;
			}

			foreach (UserProfile profile in profiles)
				UpdateUser_(profile);
		}

		private void UpdateUser_(UserProfile profile)
		{
			string regPath = profile.SID + REP_PATH_REG_KEY;

			string repository = GetUserRepository_(regPath);
			if (string.IsNullOrEmpty(repository))
			{
				tracer_.Info("User doesn't have a repository: {0}", profile.SID);
				MonitorRepositoryKey_(profile);
				return;
			}

			info_.Repositories.Add(repository);

			// The path just found is passed as the value the monitor expects under SyncRootPath.
			monitors_.Add(new RegistryKeyValueExistsMonitor(@"HKU\" + regPath, REP_PATH_REG_VALUE, repository));
		}

		private static string GetUserRepository_(string regPath)
		{
			using (RegistryKey key = Registry.Users.OpenSubKey(regPath))
			{
				if (null == key)
					return null;

				// Returns null when the key is missing but an empty string when only the value is
				// missing; the caller treats both as no repository.
				return (string)key.GetValue(REP_PATH_REG_VALUE, string.Empty);
			}
		}

		private void MonitorRepositoryKey_(UserProfile profile)
		{
			// Monitor the path up to user SID
			using (RegistryKey key = Registry.Users.OpenSubKey(profile.SID))
			{
				// A null key means the user's SID has no key under HKU, so no monitor is added for
				// that user.
				if (null == key)
				{
					tracer_.Warning("User registry key does not exist: {0}",
						profile.SID);
					return;
				}
			}

			// Add a monitor for when the repository is completed by the user
			// or repositories are removed
			var monitor = new RegistryKeyValueDoesNotExistMonitor(string.Format(@"HKU\{0}{1}", profile.SID, REP_PATH_REG_KEY),
				REP_PATH_REG_VALUE);
			// A value that is null, empty or not a string all count as empty here.
			monitor.EmptyValuePredicate =
				obj => string.IsNullOrEmpty(obj as string);

			monitors_.Add(monitor);
		}
	}
}
