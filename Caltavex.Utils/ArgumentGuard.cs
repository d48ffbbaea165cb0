using System;

namespace Caltavex.Utils
{
    /// <summary>Checks of method arguments.</summary>
    public static class ArgumentGuard
    {
        public static void NotNullOrEmpty(string value)
        {
            NotNull(value);
            if (value.Length == 0)
            {
                throw new ArgumentException("The value is empty");
            }
        }

        public static void NotNull(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException();
            }
        }

        public static void NotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void NotNullOrEmpty(string value, string name)
        {
            NotNull(value, name);
            if (value.Length == 0)
            {
                throw new ArgumentException("The value is empty", name);
            }
        }

        public static void NotNullOrEmpty<T>(System.Collections.Generic.ICollection<T> value, string name)
        {
            NotNull(value, name);
            if (value.Count == 0)
            {
                throw new ArgumentException("The collection is empty", name);
            }
        }

        public static void NotNullOrEmpty(System.Collections.ICollection value, string name)
        {
            NotNull(value, name);
            if (value.Count == 0)
            {
                throw new ArgumentException("The collection is empty", name);
            }
        }
    }
}
