using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Caltavex.Utils.Exceptions
{
    /// <summary>A state the code does not expect to reach (a fault of the program, not of its input); the message is the format and arguments.</summary>
    [Serializable]
    public class InternalErrorException : Exception
    {
        public InternalErrorException(string format, params object[] args)
            : base(args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }

        protected InternalErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
