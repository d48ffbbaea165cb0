using System;
using System.Collections.Generic;

namespace Caltavex.Utils.DataTunnel
{
    /// <summary>One transfer of a request dictionary to the server and of its response dictionary back.</summary>
    public interface IDataTunnelClientSession
    {
        string SessionUID { get; }

        ClientSessionState SessionState { get; }

        SessionErrors SessionError { get; }

        IDictionary<string, object> RequestData { get; }

        /// <summary>The server's answer; null until the session completes.</summary>
        IDictionary<string, object> ResponseData { get; }

        event DataTunnelSessionHandler OnTransfered;

        event DataTunnelSessionHandler OnError;

        /// <summary>Waits until the session completes or fails, or the timeout passes, and gives its state.</summary>
        ClientSessionState WaitForCompletion(TimeSpan timeout);

        /// <summary>Ends the session and forgets it.</summary>
        void Close();
    }
}
