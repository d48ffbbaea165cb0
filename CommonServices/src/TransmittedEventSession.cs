/*
 * Outcome callback for a transmitted session file, passed to IEventTransmitter.Init.
 */
using System.IO;

namespace Caltavex {
    public delegate void TransmittedEventSession(FileInfo session, EventTransmitResult transmitResult);
}
