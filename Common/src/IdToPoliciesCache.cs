/*
 * Maps an (id, type) pair to a collected set of policies in a Hashtable, merging each Add into any
 * value already stored for that pair. Once SetReadOnly is called, every Add overload throws, the
 * table is replaced by its synchronized wrapper, and values returned by the indexer are switched
 * to read-only too. The cache is therefore filled first and only read afterwards.
 */
using System;

namespace Caltavex {
    /// <summary>
    /// Caches the policies of an id and a type.
    /// </summary>
    public class IdToPoliciesCache {
        System.Collections.Hashtable _cache = new System.Collections.Hashtable();

        bool _isReadOnly;

        public IdToPoliciesCacheValue Add(uint id, uint type, uint policy) {
            if(IsReadOnly)
                throw new NotSupportedException("You cannot add items to a read only cache");

            IdToPoliciesCacheKey key = new IdToPoliciesCacheKey(id, type);

            // Hashtable returns null for a missing key, which selects the create branch; an
            // existing value is extended in place instead.
            IdToPoliciesCacheValue value = (IdToPoliciesCacheValue) _cache[key];

            if(value == null)
                value = new IdToPoliciesCacheValue(policy);
            else
                value.Add(policy);

            // Storing is needed for a new value; for an existing one it writes the same reference
            // back.
            _cache[key] = value;

            return value;
        }

        public IdToPoliciesCacheValue Add(uint id, uint type, uint[] policies) {
            if(IsReadOnly)
                throw new NotSupportedException("You cannot add items to a read only cache");

            IdToPoliciesCacheKey key = new IdToPoliciesCacheKey(id, type);

            IdToPoliciesCacheValue value = (IdToPoliciesCacheValue) _cache[key];

            if(value == null)
                value = new IdToPoliciesCacheValue(policies);
            else
                value.Add(policies);

            _cache[key] = value;

            return value;
        }

        public IdToPoliciesCacheValue Add(uint id, uint type, System.Collections.Generic.List<uint> policies) {
            if (IsReadOnly)
                throw new NotSupportedException("You cannot add items to a read only cache");

            IdToPoliciesCacheKey key = new IdToPoliciesCacheKey(id, type);

            IdToPoliciesCacheValue value = (IdToPoliciesCacheValue)_cache[key];

            if (value == null)
                value = new IdToPoliciesCacheValue(policies);
            else
                value.Add(policies);

            _cache[key] = value;

            return value;
        }

        public bool IsReadOnly {
            get {
                return _isReadOnly;
            }
        }

        /// <summary>
        /// A second call returns early, so the table is never wrapped twice.
        /// </summary>
        public void SetReadOnly() {
            if(_isReadOnly)
                return;

            _isReadOnly = true;
            // Hashtable.Synchronized gives a thread-safe wrapper over the same entries for the
            // read-only phase.
            _cache = System.Collections.Hashtable.Synchronized(_cache);
        }

        public IdToPoliciesCacheValue this[uint id, uint type] {
            get {
                IdToPoliciesCacheKey key = new IdToPoliciesCacheKey(id, type);

                IdToPoliciesCacheValue value = (IdToPoliciesCacheValue) _cache[key];

                // A missing pair yields null, and a found value is marked read-only only after the
                // cache itself is read-only.
                if(value != null && IsReadOnly)
                    value.SetReadOnly();

                return value;
            }
        }

        public int Count {
            get {
                return _cache.Count;
            }
        }
    }
}
