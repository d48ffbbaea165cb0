using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Caltavex.Utils.Exceptions
{
    /// <summary>A call that is not valid with the arguments or in the state given; the message is the format and arguments.</summary>
    [Serializable]
    public class InvalidInvocationException : InvalidOperationException
    {
        public InvalidInvocationException(string format, params object[] args)
            : base(args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }

        protected InvalidInvocationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
