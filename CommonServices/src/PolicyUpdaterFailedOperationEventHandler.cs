
/*
 * Failure callback for IPolicyUpdater; its flag tells whether to retry.
 */
namespace Caltavex {
    public delegate void PolicyUpdaterFailedOperationEventHandler(bool retryUpdatePolicy);
}
