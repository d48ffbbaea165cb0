namespace Caltavex.Utils.DB
{
    /// <summary>
    /// A tuning hint for one database engine, attached to a value or a select. Engines other
    /// than Provider ignore it.
    /// </summary>
    public sealed class DBHint
    {
        public enum Hints
        {
            /// <summary>Strings are sent as non-unicode (varchar) parameters.</summary>
            AsciiStrings,
            /// <summary>String literals get no N prefix.</summary>
            USE_S_PREFIX,
            /// <summary>Joins run in the order written.</summary>
            FORCE_ORDER,
        }

        private DBHint(DBProviders provider, Hints hint, string value)
        {
            Provider = provider;
            Hint = hint;
            Value = value;
        }

        public DBProviders Provider { get; private set; }

        public Hints Hint { get; private set; }

        public string Value { get; private set; }

        public static DBHint CreateWithValue(DBProviders provider, Hints hint, string value)
        {
            return new DBHint(provider, hint, value);
        }
    }
}
