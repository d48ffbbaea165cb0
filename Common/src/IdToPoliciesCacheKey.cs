/*
 * Cache key that pairs an object ID with a type code. Two keys are equal when both fields match
 * and their runtime types are identical, and the hash combines both fields.
 */
using Caltavex.Utils.Collections;
using Caltavex.Utils.Trace;
using Caltavex.Utils;
using System;

namespace Caltavex
{
    public class IdToPoliciesCacheKey
    {
        private uint _id;
        private uint _type;

        public IdToPoliciesCacheKey(uint id, uint type)
        {
            _id = id;
            _type = type;
        }

        public uint Id
        {
            get { return _id; }
        }

        public uint Type
        {
            get { return _type; }
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (Object.ReferenceEquals(this, obj)) return true;
            if (GetType() != obj.GetType()) return false;
            IdToPoliciesCacheKey other = obj as IdToPoliciesCacheKey;
            return ((other._id == _id) && (other._type == _type));
        }

        public override int GetHashCode()
        {
            // XOR lets swapped pairs collide, e.g. (1,2) and (2,1) both hash to 3; this is allowed
            // because Equals still tells them apart.
            return _id.GetHashCode() ^ _type.GetHashCode();
        }
    }

}
