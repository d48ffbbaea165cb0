using System;
using System.Collections.Generic;
using System.Threading;

namespace Caltavex.Utils.DataTunnel
{
    /// <summary>A transfer session of the DataTunnel client; the manager moves it through its states.</summary>
    public class DataTunnelClientSession : IDataTunnelClientSession
    {
        private readonly ManualResetEvent ended_ = new ManualResetEvent(false);
        private readonly DataTunnelClientManager manager_;

        internal DataTunnelClientSession(DataTunnelClientManager manager, string sessionUid, IDictionary<string, object> requestData)
        {
            manager_ = manager;
            SessionUID = sessionUid;
            RequestData = requestData;
            SessionState = ClientSessionState.Pending;
            SessionError = SessionErrors.NONE;
        }

        public string SessionUID { get; private set; }

        public ClientSessionState SessionState { get; private set; }

        public SessionErrors SessionError { get; private set; }

        public IDictionary<string, object> RequestData { get; private set; }

        public IDictionary<string, object> ResponseData { get; private set; }

        public event DataTunnelSessionHandler OnTransfered;

        public event DataTunnelSessionHandler OnError;

        public ClientSessionState WaitForCompletion(TimeSpan timeout)
        {
            ended_.WaitOne(timeout);
            return SessionState;
        }

        public void Close()
        {
            SessionState = ClientSessionState.Closed;
            ended_.Set();
            manager_.Forget(this);
        }

        internal void Complete(IDictionary<string, object> responseData)
        {
            ResponseData = responseData;
            SessionState = ClientSessionState.Completed;
            ended_.Set();
            DataTunnelSessionHandler handler = OnTransfered;
            if (handler != null)
            {
                handler(this);
            }
        }

        internal void Fail(SessionErrors error)
        {
            SessionError = error;
            SessionState = ClientSessionState.Error;
            ended_.Set();
            DataTunnelSessionHandler handler = OnError;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
