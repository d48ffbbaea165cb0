/*
 * Callback signature that carries a single success flag when sending events ends.
 */
namespace Caltavex {
    public delegate void AsyncSendEventsEndedDelegate(bool success);
}
