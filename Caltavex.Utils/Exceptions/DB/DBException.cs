using System;
using System.Runtime.Serialization;

namespace Caltavex.Utils.Exceptions.DB
{
    /// <summary>A statement that the database refused or could not run.</summary>
    [Serializable]
    public class DBException : Exception
    {
        public DBException()
            : base("Database operation failed")
        {
        }

        public DBException(string message)
            : base(message)
        {
        }

        public DBException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DBException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
