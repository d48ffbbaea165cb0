using Caltavex.ExceptionHandling; using Caltavex.Utils.IPC;  using NamedPipeServerStream = Caltavex.ExceptionHandling.SafeNamedPipeServerStream; using NamedPipeClientStream = Caltavex.ExceptionHandling.SafeNamedPipeClientStream;  using PipeStream = Caltavex.ExceptionHandling.SafePipeStream; using Caltavex.Utils.SecurityUtils; using SspiClientSecurityContext = Caltavex.ExceptionHandling.SafeSspiClientSecurityContext;
using Caltavex.Utils.ExceptionHandling;

using Caltavex.Utils.Threading;  using AbortableThread = Caltavex.Utils.Threading.AbortableBackgroundThread;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Debug;

namespace Caltavex {
    /// <summary>
    /// Manages security agent pipe names per session and proxy.
    /// </summary>
    public interface ISecurityAgentFactory {
        /// <summary>
        /// Returns the pipe name for the session and proxy id.
        /// </summary>
        string GetSecurityAgentPipe(uint sessionId, string proxyId);
        /// <summary>
        /// Removes the pipe for the same session and proxy pair passed to GetSecurityAgentPipe.
        /// </summary>
        void RemoveSecurityAgentPipe(uint sessionId, string proxyId);
    }
}
