using System;

namespace Caltavex.Utils.OS.WinOS
{
    /// <summary>
    /// Signals when the value (or, with no value name, the key) comes into existence. A value that
    /// EmptyValuePredicate calls empty counts as absent.
    /// </summary>
    public class RegistryKeyValueDoesNotExistMonitor : RegistryKeyValueMonitor
    {
        public RegistryKeyValueDoesNotExistMonitor(string keyPath)
            : base(keyPath, null)
        {
        }

        public RegistryKeyValueDoesNotExistMonitor(string keyPath, string valueName)
            : base(keyPath, valueName)
        {
        }

        public Func<object, bool> EmptyValuePredicate { get; set; }

        protected override bool IsStateValid_()
        {
            bool keyExists;
            object value = ReadValue_(out keyExists);
            if (valueName_ == null)
            {
                return !keyExists;
            }
            return value == null || (EmptyValuePredicate != null && EmptyValuePredicate(value));
        }
    }
}
