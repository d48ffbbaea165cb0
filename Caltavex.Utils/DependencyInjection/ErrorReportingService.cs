using System;
using System.Collections.Generic;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.DependencyInjection
{
    /// <summary>The process's error reporting service: one handler per error id.</summary>
    public class ErrorReportingService<T> : IErrorReportingService<T>
    {
        private readonly Tracer tracer_;
        private readonly Dictionary<T, IErrorReportingHandler<T>> handlers_ = new Dictionary<T, IErrorReportingHandler<T>>();

        public ErrorReportingService(Tracer tracer)
        {
            tracer_ = tracer;
        }

        public void RegisterErrorHandler(T errorId, IErrorReportingHandler<T> handler)
        {
            lock (handlers_)
            {
                handlers_[errorId] = handler;
            }
        }

        public void ReportError(ErrorReportingArgs<T> errorArgs)
        {
            IErrorReportingHandler<T> handler;
            lock (handlers_)
            {
                handlers_.TryGetValue(errorArgs.ErrorId, out handler);
            }
            if (handler == null)
            {
                tracer_.Warning(errorArgs.Exception, "No handler for reported error {0}: {1}", errorArgs.ErrorId, errorArgs.Message);
                return;
            }
            try
            {
                handler.HandleError(errorArgs);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Handler of error {0} failed", errorArgs.ErrorId);
            }
        }
    }
}
