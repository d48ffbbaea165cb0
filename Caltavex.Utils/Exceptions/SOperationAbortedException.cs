using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Caltavex.Utils.Exceptions
{
    /// <summary>
    /// An operation that was aborted for a known reason (Error). The message is the format and
    /// arguments given, or the reason and the arguments when no format is given.
    /// </summary>
    [Serializable]
    public class SOperationAbortedException : Exception
    {
        private readonly Errors error_;

        public SOperationAbortedException(Errors error, params object[] args)
            : base(Describe_(error, args))
        {
            error_ = error;
        }

        public SOperationAbortedException(Errors error, string format, params object[] args)
            : base(Format_(error, format, args))
        {
            error_ = error;
        }

        public SOperationAbortedException(Exception inner, Errors error, params object[] args)
            : base(Describe_(error, args), inner)
        {
            error_ = error;
        }

        public SOperationAbortedException(Exception inner, Errors error, string format, params object[] args)
            : base(Format_(error, format, args), inner)
        {
            error_ = error;
        }

        protected SOperationAbortedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            error_ = (Errors)info.GetInt32("Error");
        }

        public Errors Error
        {
            get { return error_; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Error", (int)error_);
        }

        /// <summary>
        /// The exception to throw for e: e itself when it already is one (its reason stands),
        /// otherwise a new one of the given reason that wraps e.
        /// </summary>
        public static SOperationAbortedException FromException(Exception e, Errors error)
        {
            SOperationAbortedException aborted = e as SOperationAbortedException;
            return aborted ?? new SOperationAbortedException(e, error, e == null ? null : e.Message);
        }

        public static SOperationAbortedException FromException(Exception e, Errors error, string format, params object[] args)
        {
            SOperationAbortedException aborted = e as SOperationAbortedException;
            return aborted ?? new SOperationAbortedException(e, error, format, args);
        }

        public static SOperationAbortedException WithFormat(Errors error, string format, params object[] args)
        {
            return new SOperationAbortedException(error, format, args);
        }

        public static SOperationAbortedException WithFormat(Exception e, Errors error, string format, params object[] args)
        {
            return new SOperationAbortedException(e, error, format, args);
        }

        private static string Describe_(Errors error, object[] args)
        {
            if (args == null || args.Length == 0)
                return error.ToString();
            return error + ": " + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a, CultureInfo.InvariantCulture)));
        }

        private static string Format_(Errors error, string format, object[] args)
        {
            if (format == null)
                return error.ToString();
            if (args == null || args.Length == 0)
                return format;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format + ": " + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a, CultureInfo.InvariantCulture)));
            }
        }
    }
}
