namespace Caltavex.Utils.OS.WinOS
{
    /// <summary>
    /// Signals when the value is removed or no longer equals the expected one. With no expected
    /// value, only the key (and the named value, if a name is given) must exist.
    /// </summary>
    public class RegistryKeyValueExistsMonitor : RegistryKeyValueMonitor
    {
        private readonly object expected_;
        private readonly ValueComparison comparison_;

        public RegistryKeyValueExistsMonitor(string keyPath, string valueName, object expectedValue)
            : this(keyPath, valueName, expectedValue, (expected, actual) => Equals(expected, actual))
        {
        }

        public RegistryKeyValueExistsMonitor(string keyPath, string valueName, object expectedValue, ValueComparison comparison)
            : base(keyPath, valueName)
        {
            expected_ = expectedValue;
            comparison_ = comparison;
        }

        protected override bool IsStateValid_()
        {
            bool keyExists;
            object value = ReadValue_(out keyExists);
            if (expected_ == null)
            {
                return keyExists && (valueName_ == null || value != null);
            }
            return value != null && comparison_(expected_, value);
        }
    }
}
