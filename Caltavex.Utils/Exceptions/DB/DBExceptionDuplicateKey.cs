using System;
using System.Runtime.Serialization;

namespace Caltavex.Utils.Exceptions.DB
{
    /// <summary>A write refused because a row with the same unique key already exists.</summary>
    [Serializable]
    public class DBExceptionDuplicateKey : DBException
    {
        public DBExceptionDuplicateKey()
            : base("Duplicate key")
        {
        }

        public DBExceptionDuplicateKey(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DBExceptionDuplicateKey(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
