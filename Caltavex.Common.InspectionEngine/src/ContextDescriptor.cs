using System;
using System.Collections.Generic;

namespace Caltavex
{
    /// <summary>
    /// Encapsulates a list of context parameters and values.
    /// May hold multiple values per context.
    /// </summary>
    public class ContextDescriptor : ICloneable
    {
        /// <summary>
        /// Holds the actual parameters and corresponding values.
        /// </summary>
        private Dictionary<string, IList<string>> contextParameters_;

        /// <summary>
        /// Parameters map to value lists; a key is only ever created together with its first value
        /// through Add.
        /// </summary>
        public ContextDescriptor()
        {
            contextParameters_ = new Dictionary<string, IList<string>>();
        }

        /// <summary>
        /// Implements ICloneable.
        /// </summary>
        public Object Clone()
        {
            // Builds fresh lists rather than sharing them, so adding to the clone leaves this
            // instance unchanged. Values keep their per-key order.
            ContextDescriptor clone = new ContextDescriptor();

            foreach (String key in this.StoredParameters)
            {
                foreach (String value in this.contextParameters_[key])
                {
                    clone.Add(key, value);
                }
            }

            return clone;
        }

        /// <summary>
        /// Indexer by parameter name.
        /// </summary>
        /// <param name="param">param name.</param>
        /// <returns>List of values of param.</returns>
        public IList<string> this[string param]
        {
            // Throws KeyNotFoundException for an unknown parameter; use GetSingleValue or
            // ContainsKey to probe.
            get { return contextParameters_[param]; }
        }

        /// <summary>
        /// Add param name and corresponding value.
        /// </summary>
        /// <param name="param">param name.</param>
        /// <param name="value">param value.</param>
        public void Add(string param, string value)
        {
            // Duplicate values are kept, so adding "a" twice under one key gives a list of two
            // entries.
            if (!contextParameters_.ContainsKey(param))
            {
                contextParameters_.Add(param, new List<string>());
            }

            contextParameters_[param].Add(value);
        }

        /// <summary>
        /// Clear values of given parameter.
        /// </summary>
        /// <param name="param">Param name.</param>
        public void Clear(string param)
        {
            // Removes the whole key, not just its values, so ContainsKey is false afterwards;
            // clearing a missing key does nothing.
            if (contextParameters_.ContainsKey(param))
            {
                contextParameters_.Remove(param);
            }
        }

        /// <summary>
        /// Get all the stored parameters.
        /// </summary>
        /// <returns>A collection of parameters we store.</returns>
        public ICollection<string> StoredParameters
        {
            // A live view of the keys: changing the descriptor while iterating over it throws.
            get { return contextParameters_.Keys; }
        }

        public bool ContainsKey(string key)
        {
            return contextParameters_.ContainsKey(key);
        }

        /// <summary>
        /// Gets the value of the specified parameter and returns it as a string if exists, otherwise returns null
        /// </summary>
        /// <param name="param">The param for which to retrieve the value</param>
        /// <returns>The value of the param as a string if exists, otherwise returns null</returns>
        public string GetSingleValue(string param)
        {
            IList<string> values;

            // Only the first value is returned; for values ["x","y"] the result is "x".
            if (!contextParameters_.TryGetValue(param, out values))
            {
                return null;
            }

            return (values.Count == 0) ? null : values[0];
        }

        /// <summary>
        /// returnd value is true if paraeter has a value, false otherwise
        /// </summary>
        public bool HasValue(string param)
        {
            // A key holding a null as its first value reports no value, the same as a missing key.
            string val = GetSingleValue(param);
            return (null != val);
        }

    }
}
