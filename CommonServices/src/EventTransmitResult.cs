/*
 * Transmit outcomes; Succeeded is an alias equal to Success, which is zero.
 */
using Caltavex.Utils.Config;

namespace Caltavex {
    public enum EventTransmitResult {
        Success,
        Succeeded = Success,
        RetryLater,
        Failed
    }
}
