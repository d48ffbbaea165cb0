/*
 * Callback signature that reports a dispatcher error as a message string.
 */
using Caltavex.Utils.Broadcast;

namespace Caltavex {
    public delegate void EventDispatcherErrorDelegate(string errorMessage);
}
