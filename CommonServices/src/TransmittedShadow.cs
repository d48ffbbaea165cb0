/*
 * Outcome callback for transmitted shadow raw bytes, passed to IEventTransmitter.Init.
 */
using Caltavex.Utils;

namespace Caltavex {
    public delegate void TransmittedShadow(RawBytes data, EventTransmitResult transmitResult);
}
