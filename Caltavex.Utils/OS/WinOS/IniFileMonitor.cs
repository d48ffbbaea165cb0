using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Caltavex.Utils.OS.WinOS
{
    /// <summary>
    /// Signals when the entry "key=value" of the [section] of an ini file no longer matches the
    /// regular expression (ignoring case), or is gone.
    /// </summary>
    public class IniFileMonitor : BaseOSMonitor
    {
        private readonly string path_;
        private readonly string section_;
        private readonly string key_;
        private readonly Regex regex_;

        public IniFileMonitor(string path, string section, string key, string valueRegex)
        {
            path_ = path;
            section_ = section;
            key_ = key;
            regex_ = new Regex(valueRegex, RegexOptions.IgnoreCase);
        }

        protected override bool IsStateValid_()
        {
            string value = ReadValue_(path_, section_, key_);
            return value != null && regex_.IsMatch(value);
        }

        /// <summary>
        /// The value of key in [section], or null when the file, the section or the key is missing.
        /// </summary>
        private static string ReadValue_(string path, string section, string key)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (inSection && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return null;
        }
    }
}
