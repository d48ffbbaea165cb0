using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Caltavex.Common.Agent.Plugins;
using Caltavex.Utils;
using Caltavex.Utils.Users;

namespace Caltavex
{
    /// <summary>
    /// Installs the Lotus Notes plugin: Notes loads the extension DLLs listed in the
    /// ExtMgr_AddIns entry of the [Notes] section of each notes.ini (the one of the installation
    /// folder and the one of each user's local data folder). The plugin's entry is the short path
    /// of the DLL, without the "n" that Notes adds to Windows extension names.
    /// </summary>
    public static class LotusPluginInstaller
    {
        private const string NOTES_REG_KEY = @"SOFTWARE\Lotus\Notes";
        private const string NOTES_REG_KEY_WOW = @"SOFTWARE\Wow6432Node\Lotus\Notes";
        private const string NOTES_PATH_VALUE = "Path";
        private const string INI_FILE_NAME = "notes.ini";
        private const string USER_INI_RELATIVE_PATH = @"Lotus\Notes\data\notes.ini";
        private const string SECTION = "Notes";
        private const string ADDINS_KEY = "ExtMgr_AddIns";
        private const string PLUGIN_EXTENSION_NAME = "LotusNotesSDPPlugin.dll";

        /// <summary>
        /// The Notes installation folder that its setup wrote into the registry; null when there is none.
        /// </summary>
        public static string GetRegistryInstallPath()
        {
            foreach (string keyPath in new[] { NOTES_REG_KEY, NOTES_REG_KEY_WOW })
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    string path = key == null ? null : key.GetValue(NOTES_PATH_VALUE) as string;
                    if (!string.IsNullOrEmpty(path))
                    {
                        return path;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The notes.ini files that exist: the installation folder's and the users' ones.
        /// </summary>
        public static List<string> GetExistingIniPaths(string notesInstallDir)
        {
            List<string> paths = new List<string>();
            if (!string.IsNullOrEmpty(notesInstallDir))
            {
                AddIfExists_(paths, Path.Combine(notesInstallDir, INI_FILE_NAME));
            }
            foreach (UserProfile profile in UserUtils.GetUserProfiles())
            {
                if (!string.IsNullOrEmpty(profile.LocalAppData))
                {
                    AddIfExists_(paths, Path.Combine(profile.LocalAppData, USER_INI_RELATIVE_PATH));
                }
            }
            return paths;
        }

        /// <summary>
        /// Puts the plugin first in the add-ins entry of each notes.ini, keeping the other add-ins.
        /// </summary>
        public static InstallResults Install(IEnumerable<string> iniPaths, string pluginDir)
        {
            string entry = GetPluginEntry_(pluginDir);
            foreach (string iniPath in iniPaths)
            {
                UpdateAddIns_(iniPath, addIns =>
                {
                    addIns.RemoveAll(addIn => string.Equals(addIn, entry, StringComparison.OrdinalIgnoreCase));
                    addIns.Insert(0, entry);
                });
            }
            return InstallResults.Installed;
        }

        /// <summary>
        /// Takes the plugin out of the add-ins entry of each notes.ini.
        /// </summary>
        public static void Uninstall(string notesInstallDir, string pluginDir)
        {
            string entry = GetPluginEntry_(pluginDir);
            foreach (string iniPath in GetExistingIniPaths(notesInstallDir))
            {
                UpdateAddIns_(iniPath, addIns => addIns.RemoveAll(addIn => string.Equals(addIn, entry, StringComparison.OrdinalIgnoreCase)));
            }
        }

        private static string GetPluginEntry_(string pluginDir)
        {
            return Path.Combine(FileUtils.GetShortPathName(pluginDir), PLUGIN_EXTENSION_NAME);
        }

        private static void AddIfExists_(List<string> paths, string path)
        {
            if (File.Exists(path) && !paths.Exists(known => string.Equals(known, path, StringComparison.OrdinalIgnoreCase)))
            {
                paths.Add(path);
            }
        }

        /// <summary>
        /// Rewrites the add-ins entry of the [Notes] section (adding the entry, or the section, when
        /// missing); an empty list removes the entry.
        /// </summary>
        private static void UpdateAddIns_(string iniPath, Action<List<string>> update)
        {
            List<string> lines = new List<string>(File.ReadAllLines(iniPath));
            int sectionEnd = -1;
            int entryLine = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), SECTION, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                    continue;
                }
                if (!inSection)
                {
                    continue;
                }
                if (line.Length > 0)
                {
                    sectionEnd = i + 1;
                }
                int equals = line.IndexOf('=');
                if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), ADDINS_KEY, StringComparison.OrdinalIgnoreCase))
                {
                    entryLine = i;
                }
            }

            List<string> addIns = new List<string>();
            if (entryLine >= 0)
            {
                string value = lines[entryLine].Substring(lines[entryLine].IndexOf('=') + 1);
                foreach (string addIn in value.Split(','))
                {
                    if (addIn.Trim().Length > 0)
                    {
                        addIns.Add(addIn.Trim());
                    }
                }
            }
            update(addIns);

            string newLine = ADDINS_KEY + "=" + string.Join(",", addIns.ToArray());
            if (entryLine >= 0)
            {
                if (addIns.Count > 0)
                {
                    lines[entryLine] = newLine;
                }
                else
                {
                    lines.RemoveAt(entryLine);
                }
            }
            else if (addIns.Count > 0)
            {
                if (sectionEnd < 0)
                {
                    lines.Add("[" + SECTION + "]");
                    sectionEnd = lines.Count;
                }
                lines.Insert(sectionEnd, newLine);
            }
            File.WriteAllLines(iniPath, lines.ToArray());
        }
    }
}
