/*
 * Registers an Outlook add-in for the whole machine by writing its Connect key under
 * HKEY_LOCAL_MACHINE, and removes those keys on uninstall. On a 64-bit OS it writes the 64-bit
 * plugin key and also the 32-bit plugin key under the Wow6432Node view; on a 32-bit OS it writes
 * only the 32-bit key. Install also deletes the same keys from the hive of each profile that
 * UserUtils.GetUserProfiles returns, leaving only the machine-wide registration.
 */
using Microsoft.Win32;
using Caltavex.Utils.Users;
using Caltavex.Utils.WinOS;

namespace Caltavex.Common.Agent.Plugins
{
    public class OutlookPluginInstaller
    {
        public const string APPLICATION_NAME = "Outlook";
        public const string PLUGIN_NAME32 = "OutlookSDPPlugin";
        public const string PLUGIN_NAME64 = PLUGIN_NAME32 + "64";
        /// <summary>
        /// {0} takes the plugin name, e.g. PLUGIN_NAME64 gives
        /// SOFTWARE\Microsoft\Office\Outlook\Addins\OutlookSDPPlugin64.Connect.
        /// </summary>
        public const string REG_KEY = @"SOFTWARE\Microsoft\Office\Outlook\Addins\{0}.Connect";
        public const string REG_KEY_WOW = @"SOFTWARE\Wow6432Node\Microsoft\Office\Outlook\Addins\{0}.Connect";

        /// <summary>
        /// Always returns Installed; any failure comes out as an exception from AddRegKey_ or the
        /// registry calls, not as a result value.
        /// </summary>
        public static InstallResults Install() 
        {
            bool is64Bit = WinEnvUtils.Is64BitOperatingSystem();
            if (is64Bit)
            {
                AddRegKey_(string.Format(REG_KEY, PLUGIN_NAME64), PLUGIN_NAME64);
                AddRegKey_(string.Format(REG_KEY_WOW, PLUGIN_NAME32), PLUGIN_NAME32);
            }
            else
            {
                AddRegKey_(string.Format(REG_KEY, PLUGIN_NAME32), PLUGIN_NAME32);
            }

            //remove 32bit (and 64bit) Outlook plugins from all user profiles registry.

            foreach (var profile in UserUtils.GetUserProfiles())
            {
                // Passing false makes DeleteSubKey do nothing when the key is absent, so profiles
                // that never had the plugin are skipped without error.
                Registry.Users.DeleteSubKey(profile.SID + @"\" + string.Format(REG_KEY, PLUGIN_NAME32), false);
                if (is64Bit)
                {
                    Registry.Users.DeleteSubKey(profile.SID + @"\" + string.Format(REG_KEY, PLUGIN_NAME64), false);
                    Registry.Users.DeleteSubKey(profile.SID + @"\" + string.Format(REG_KEY_WOW, PLUGIN_NAME32), false);
                }
            }

            return InstallResults.Installed;
        }

        /// <summary>
        /// Deletes the same machine-wide keys that Install writes and ignores missing ones, so
        /// calling it twice is harmless; per-user keys are not touched here.
        /// </summary>
        public static void Uninstall() 
        {
            bool is64Bit = WinEnvUtils.Is64BitOperatingSystem();
            if (is64Bit)
            {
                Registry.LocalMachine.DeleteSubKey(string.Format(REG_KEY, PLUGIN_NAME64), false);
                Registry.LocalMachine.DeleteSubKey(string.Format(REG_KEY_WOW, PLUGIN_NAME32), false);
            }
            else
            {
                Registry.LocalMachine.DeleteSubKey(string.Format(REG_KEY, PLUGIN_NAME32), false);
            }
        }

        private static void AddRegKey_(string key, string pluginName)
        {
            // CreateSubKey opens the key if it already exists, so a repeat install overwrites the
            // three values instead of failing.
            using (RegistryKey plugin = Registry.LocalMachine.CreateSubKey(key))
            {
                if (plugin == null)
                    throw new System.Exception("Failed to create sub-key: " + key);
                plugin.SetValue("FriendlyName", pluginName, RegistryValueKind.String);
                plugin.SetValue("Description", pluginName, RegistryValueKind.String);
                plugin.SetValue("LoadBehavior", "3", RegistryValueKind.DWord); // 3 for automatic
            }
        }
    }
}
