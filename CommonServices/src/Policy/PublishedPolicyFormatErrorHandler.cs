/*
 * Handles reported policy-format errors by tracing them and requesting a clean policy update from
 * the published policy manager, at most once every six hours. The base class decides when
 * DocumentError_ and HandleError_ run. This class supplies the tracing, the recovery step and a
 * delay value of 1000 ms. The manager and tracer are taken from dependency injection when the
 * handler is constructed.
 */
using System;
using Caltavex.Utils.Trace;
using Caltavex.Utils.DependencyInjection;

namespace Caltavex.Policy
{
    public class PublishedPolicyFormatErrorHandler<T>
        : ErrorReportingDelayedHandler<T>
    {
        private const string ERROR_MESSAGE_ = "Policy format error reported - will lead to recovery attempt";

        private Tracer tracer_;
        private IPublishedPolicyManager policyManager_;
        /// <summary>
        /// Minimum gap between two recoveries. lastRecovery_ starts at DateTime.MinValue, so the
        /// first HandleError_ always recovers.
        /// </summary>
        private readonly TimeSpan sequentialRecoveriesTimeSpan_ = TimeSpan.FromHours(6);
        private DateTime lastRecovery_ = DateTime.MinValue;

        public PublishedPolicyFormatErrorHandler()
        {
            policyManager_ = DIUtils.GetComponent<IPublishedPolicyManager>();
            tracer_ = TracerFactory.GetTracer(typeof(PublishedPolicyFormatErrorHandler<T>));
        }

        protected override void DocumentError_(ErrorReportingArgs<T> errorArgs)
        {
            base.DocumentError_(errorArgs);
            if (errorArgs.Exception != null && errorArgs.Message != null)
            {
                tracer_.Error(errorArgs.Exception, "Policy format error reported - will lead to recovery attempt: " + errorArgs.Message);
            }
            else if (errorArgs.Exception != null)
            {
                tracer_.Error(errorArgs.Exception, ERROR_MESSAGE_);
            }
            if (errorArgs.Message != null)
            {
                tracer_.Error("Policy format error reported - will lead to recovery attempt: " + errorArgs.Message );
            }
            else
            {
                tracer_.Error(ERROR_MESSAGE_);
            }
        }

        protected override void HandleError_()
        {
            // Example: a recovery at 10:00 blocks the next one until after 16:00, so an error at
            // 14:00 is only traced.
            if (DateTime.Now - lastRecovery_ > sequentialRecoveriesTimeSpan_)
            {
                // The time is recorded before the update is requested, so the six-hour window
                // starts even if the request fails.
                lastRecovery_ = DateTime.Now;
                tracer_.Warning("Attempting recovery by calling for a clean policy update");
                // Initiate clean policy update
                policyManager_.BeginUpdatePolicy(true);
            }
            else
            {
                // The trace shows only the time of day of the last recovery, not its date.
                tracer_.Error("Recovery is required but last one took place on {0}", lastRecovery_.ToShortTimeString());
            }
        }

        /// <summary>
        /// The delay value read by the base class, here one second.
        /// </summary>
        protected override int DelayMilliseconds_
        {
            get { return 1000; }
        }
    }
}
