using System;

namespace Caltavex.Utils.DependencyInjection
{
    /// <summary>An error reported to the error reporting service under the id of its kind.</summary>
    public class ErrorReportingArgs<T>
    {
        public ErrorReportingArgs(T errorId, Exception exception, string message)
        {
            ErrorId = errorId;
            Exception = exception;
            Message = message;
        }

        public T ErrorId { get; private set; }

        public Exception Exception { get; private set; }

        public string Message { get; private set; }
    }
}
