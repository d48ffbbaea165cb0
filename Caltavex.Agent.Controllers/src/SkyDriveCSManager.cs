/*
 * Finds the SkyDrive client and its sync folders for each user profile and registers monitors for
 * them. Update_ first checks a system-wide executable, then looks for a per-user executable in
 * each profile, and skips users with neither. For the rest it reads the repository folder from one
 * of two registry keys in the user's HKEY_USERS hive. If neither key holds a folder, it adds
 * monitors that watch for the value to appear. Findings go into the inherited info_ executable and
 * repository lists and into monitors_.
 */
using System.Collections.Generic;
using System.IO;

using Caltavex.Utils.OS.WinOS;
using Caltavex.Utils.Users;

using Microsoft.Win32;
using Caltavex.Utils;

namespace Caltavex
{
    class SkyDriveCSManager : BaseCSManager
    {
        private const string REP_PATH_REG_KEY =
            @"\Software\Microsoft\SkyDrive";
        private const string REP_PATH_REG_KEY2 = 
            @"\Software\Microsoft\Windows\CurrentVersion\SkyDrive";
        private const string REP_PATH_REG_VALUE = "UserFolder";
        private const string EXE_RELATIVE_PATH = @"Microsoft\SkyDrive\SkyDrive.exe";
        /// <summary>
        /// Expanded once, from the WinDir environment variable, when the class is first used.
        /// </summary>
        private static readonly string GLOBAL_EXE_PATH =
            System.Environment.ExpandEnvironmentVariables(
            @"%WinDir%\system32\SkyDrive.exe");

        public override string MSIName
        {
            get { return @"Microsoft SkyDrive"; }
        }

        protected override void Update_(List<UserProfile> profiles)
        {
            // Checked once for all profiles rather than per user.
            bool globalExecutable = FindGlobalExecutable_();
            // UpdateExecutables_ is evaluated first in the condition below, so per-user executable
            // checks and their monitors run for every profile even when the global executable
            // exists.
            foreach (UserProfile profile in profiles)
            {
                // If neither global or local executables were found - skip user
                if (!UpdateExecutables_(profile) && !globalExecutable)
                {
                    tracer_.Info("Application is not installed for user {0} - no need to search for repositories",
                        profile.SID);
                    continue;
                }

                // Update repository (also sets monitoring). Repository path can be found in 2 registry keys:
                if (!UpdateUserRepository_(profile.SID + REP_PATH_REG_KEY) &&
                    !UpdateUserRepository_(profile.SID + REP_PATH_REG_KEY2))
                {
                    // If repository not found yet - monitor absence of key/value + value updates
                    tracer_.Error("Repository could not be found for user {0}", profile.SID);
                    // Reached only after both keys were tried, with the second tried only because
                    // the first failed.
                    MonitorRepositoryKeys_(profile);
                }
            }
        }

        private bool FindGlobalExecutable_()
        {
            if (!File.Exists(GLOBAL_EXE_PATH))
            {
                return false;
            }
            tracer_.Info("Found global executable at {0}", GLOBAL_EXE_PATH);
            info_.Executables.Add(GLOBAL_EXE_PATH);
            return true;
        }

        private bool UpdateUserRepository_(string regPath)
        {
            string path;
            // regPath is relative to HKEY_USERS, e.g. <SID>\Software\Microsoft\SkyDrive, and a
            // missing key counts as no repository.
            using (RegistryKey key = Registry.Users.OpenSubKey(regPath))
            {
                if (key == null)
                {
                    return false;
                }
                // A missing UserFolder value yields the empty default, which is rejected below.
                path = (string)key.GetValue(REP_PATH_REG_VALUE, string.Empty);
            }

            // Check path gotten from key
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // Add to repositories (just save the folder, no need for the value name which repeats below)
            info_.Repositories.Add(path);

            // Monitor user's repository value
            monitors_.Add(new RegistryKeyValueExistsMonitor("HKU\\" + regPath,
                REP_PATH_REG_VALUE, path));

            // Success means both the folder and a value monitor holding that folder were recorded.
            return true;
        }

        private bool UpdateExecutables_(UserProfile profile)
        {
            // Without a Local App Data folder, no per-user monitor is added either.
            if (string.IsNullOrEmpty(profile.LocalAppData))
            {
                tracer_.Error("Can't find user's Local App Data folder - assuming application not installed.");
                return false;
            }

            // Check that user local path contains exe
            string exePath = Path.Combine(profile.LocalAppData, EXE_RELATIVE_PATH);
            if (!File.Exists(exePath))
            {
                tracer_.Info("Adding monitor waiting for existence of {0}",exePath);
                // Watches for the executable to appear under the profile's Local App Data folder.
                monitors_.Add(new FileDoesNotExistMonitor(profile.LocalAppData, 
                    EXE_RELATIVE_PATH));
                return false;
            }

            // Found exe - add it to info 
            info_.Executables.Add(exePath);
            monitors_.Add(new FileExistsMonitor(exePath));

            return true;
        }

        private void MonitorRepositoryKeys_(UserProfile profile)
        {
            // The user's hive must be present under HKEY_USERS; otherwise no repository monitors
            // are added.
            using (RegistryKey key = Registry.Users.OpenSubKey(profile.SID))
            {
                if (key == null)
                {
                    tracer_.Warning("User registry key does not exist: {0}", profile.SID);
                    return;
                }
            }

            var monitor = new RegistryKeyValueDoesNotExistMonitor(
                string.Format(@"HKU\{0}{1}", profile.SID, REP_PATH_REG_KEY),
                REP_PATH_REG_VALUE);
            // A value that is missing, not a string or empty counts as absent, because obj as
            // string is null for non-strings.
            monitor.EmptyValuePredicate = obj => string.IsNullOrEmpty(obj as string);
            monitors_.Add(monitor);
            monitor = new RegistryKeyValueDoesNotExistMonitor(
                string.Format(@"HKU\{0}{1}", profile.SID, REP_PATH_REG_KEY2),
                REP_PATH_REG_VALUE);
            monitor.EmptyValuePredicate = obj => string.IsNullOrEmpty(obj as string);
            monitors_.Add(monitor);
        }
    }
}
