using System;
using Microsoft.Win32;

namespace Caltavex.Utils.OS.WinOS
{
    /// <summary>
    /// Base of the monitors of one registry value. The key is a full path whose first part names
    /// the hive (HKEY_LOCAL_MACHINE or HKLM, HKEY_USERS or HKU, HKEY_CURRENT_USER or HKCU,
    /// HKEY_CLASSES_ROOT or HKCR); a null value name is the key's default value.
    /// </summary>
    public abstract class RegistryKeyValueMonitor : BaseOSMonitor
    {
        public delegate bool ValueComparison(object expected, object actual);

        /// <summary>
        /// Compares the two values as strings, ignoring case (paths).
        /// </summary>
        public static readonly ValueComparison StringComparisonIgnoreCase =
            (expected, actual) => string.Equals(Convert.ToString(expected), Convert.ToString(actual), StringComparison.OrdinalIgnoreCase);

        protected readonly string keyPath_;
        protected readonly string valueName_;

        protected RegistryKeyValueMonitor(string keyPath, string valueName)
        {
            keyPath_ = keyPath;
            valueName_ = valueName;
        }

        /// <summary>
        /// Reads the value; keyExists tells whether the key itself is there.
        /// </summary>
        protected object ReadValue_(out bool keyExists)
        {
            int separator = keyPath_.IndexOf('\\');
            string hiveName = separator < 0 ? keyPath_ : keyPath_.Substring(0, separator);
            string subKey = separator < 0 ? string.Empty : keyPath_.Substring(separator + 1);
            using (RegistryKey key = GetHive_(hiveName).OpenSubKey(subKey))
            {
                keyExists = key != null;
                return key == null ? null : key.GetValue(valueName_ ?? string.Empty);
            }
        }

        private static RegistryKey GetHive_(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return Registry.LocalMachine;
                case "HKEY_USERS":
                case "HKU":
                    return Registry.Users;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    return Registry.ClassesRoot;
                default:
                    throw new ArgumentException("Unknown registry hive: " + name);
            }
        }
    }
}
