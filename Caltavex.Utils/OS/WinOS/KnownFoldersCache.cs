using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Caltavex.Utils.OS.WinOS
{
    /// <summary>
    /// The special folders of any user of the machine, read from that user's registry hive
    /// (HKEY_USERS\&lt;SID&gt;\...\User Shell Folders, with %USERPROFILE% taken from the machine's
    /// profile list) and cached per user and folder. Where the registry has no such user (as under
    /// Mono on Unix), the folder is an empty string.
    /// </summary>
    public class KnownFoldersCache
    {
        private const string SHELL_FOLDERS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";
        private const string PROFILE_LIST_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
        private const string PROFILE_PATH_VALUE = "ProfileImagePath";
        private const string USER_PROFILE_VARIABLE = "%USERPROFILE%";

        private static readonly Dictionary<Environment.SpecialFolder, string> ValueNames = new Dictionary<Environment.SpecialFolder, string>
        {
            { Environment.SpecialFolder.Desktop, "Desktop" },
            { Environment.SpecialFolder.DesktopDirectory, "Desktop" },
            { Environment.SpecialFolder.Personal, "Personal" },
            { Environment.SpecialFolder.ApplicationData, "AppData" },
            { Environment.SpecialFolder.LocalApplicationData, "Local AppData" },
            { Environment.SpecialFolder.Favorites, "Favorites" },
            { Environment.SpecialFolder.MyMusic, "My Music" },
            { Environment.SpecialFolder.MyPictures, "My Pictures" },
            { Environment.SpecialFolder.MyVideos, "My Video" },
            { Environment.SpecialFolder.StartMenu, "Start Menu" },
            { Environment.SpecialFolder.Programs, "Programs" },
            { Environment.SpecialFolder.Startup, "Startup" },
            { Environment.SpecialFolder.Recent, "Recent" },
            { Environment.SpecialFolder.SendTo, "SendTo" },
            { Environment.SpecialFolder.Templates, "Templates" },
            { Environment.SpecialFolder.Cookies, "Cookies" },
            { Environment.SpecialFolder.History, "History" },
            { Environment.SpecialFolder.InternetCache, "Cache" },
            { Environment.SpecialFolder.NetworkShortcuts, "NetHood" },
            { Environment.SpecialFolder.PrinterShortcuts, "PrintHood" },
            { Environment.SpecialFolder.CDBurning, "CD Burning" },
        };

        private readonly Dictionary<string, string> folders_ = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The user's path of the folder; empty when it cannot be found.</summary>
        public string GetFolder(string userSid, Environment.SpecialFolder folder)
        {
            string key = userSid + "|" + folder;
            lock (folders_)
            {
                string path;
                if (!folders_.TryGetValue(key, out path))
                {
                    path = ReadFolder_(userSid, folder);
                    folders_[key] = path;
                }
                return path;
            }
        }

        private static string ReadFolder_(string userSid, Environment.SpecialFolder folder)
        {
            string valueName;
            if (!ValueNames.TryGetValue(folder, out valueName))
            {
                return string.Empty;
            }
            string path;
            using (RegistryKey shellFolders = Registry.Users.OpenSubKey(userSid + @"\" + SHELL_FOLDERS_KEY))
            {
                path = shellFolders == null ? null
                    : shellFolders.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
            }
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            if (path.IndexOf(USER_PROFILE_VARIABLE, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                string profile = ReadProfilePath_(userSid);
                if (string.IsNullOrEmpty(profile))
                {
                    return string.Empty;
                }
                path = ReplaceIgnoreCase_(path, USER_PROFILE_VARIABLE, profile);
            }
            return Environment.ExpandEnvironmentVariables(path);
        }

        private static string ReadProfilePath_(string userSid)
        {
            using (RegistryKey profileKey = Registry.LocalMachine.OpenSubKey(PROFILE_LIST_KEY + @"\" + userSid))
            {
                string profile = profileKey == null ? null : profileKey.GetValue(PROFILE_PATH_VALUE) as string;
                return profile == null ? null : Environment.ExpandEnvironmentVariables(profile);
            }
        }

        private static string ReplaceIgnoreCase_(string text, string oldValue, string newValue)
        {
            int index = text.IndexOf(oldValue, StringComparison.OrdinalIgnoreCase);
            return text.Substring(0, index) + newValue + text.Substring(index + oldValue.Length);
        }
    }
}
