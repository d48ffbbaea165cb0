using System.Threading;

namespace Caltavex.Utils.DependencyInjection
{
    /// <summary>
    /// An error handler that documents every error when it is reported and handles them once,
    /// DelayMilliseconds_ after the first one, so that a burst of errors leads to one recovery.
    /// </summary>
    public abstract class ErrorReportingDelayedHandler<T> : IErrorReportingHandler<T>
    {
        private readonly object sync_ = new object();
        private Timer timer_;

        public void HandleError(ErrorReportingArgs<T> errorArgs)
        {
            DocumentError_(errorArgs);
            lock (sync_)
            {
                if (timer_ == null)
                {
                    timer_ = new Timer(OnDelayEnded_, null, DelayMilliseconds_, Timeout.Infinite);
                }
            }
        }

        /// <summary>Records one error as it is reported.</summary>
        protected virtual void DocumentError_(ErrorReportingArgs<T> errorArgs)
        {
        }

        /// <summary>Handles the errors reported since the last handling.</summary>
        protected abstract void HandleError_();

        protected abstract int DelayMilliseconds_ { get; }

        private void OnDelayEnded_(object state)
        {
            lock (sync_)
            {
                timer_.Dispose();
                timer_ = null;
            }
            HandleError_();
        }
    }
}
