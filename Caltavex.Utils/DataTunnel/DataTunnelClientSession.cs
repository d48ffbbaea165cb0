using System;
using System.Collections.Generic;
using System.Threading;

namespace Caltavex.Utils.DataTunnel
{
    /// <summary>
    /// A transfer session of the DataTunnel client; the manager moves it through its states. A
    /// handler added after the session ended is told at once, so a caller that subscribes after
    /// TransferData returned misses no result.
    /// </summary>
    public class DataTunnelClientSession : IDataTunnelClientSession
    {
        private readonly ManualResetEvent ended_ = new ManualResetEvent(false);
        private readonly object sync_ = new object();
        private readonly DataTunnelClientManager manager_;
        private DataTunnelSessionHandler onTransfered_;
        private DataTunnelSessionHandler onError_;

        internal DataTunnelClientSession(DataTunnelClientManager manager, string sessionUid, IDictionary<string, object> requestData,
                                         string urls, ClientSessionPriority priority)
        {
            manager_ = manager;
            SessionUID = sessionUid;
            RequestData = requestData;
            Urls = urls;
            Priority = priority;
            SessionState = ClientSessionState.Pending;
            SessionError = SessionErrors.NONE;
        }

        public string SessionUID { get; private set; }

        public ClientSessionState SessionState { get; private set; }

        public SessionErrors SessionError { get; private set; }

        public IDictionary<string, object> RequestData { get; private set; }

        public IDictionary<string, object> ResponseData { get; private set; }

        /// <summary>The server URLs, tried in order.</summary>
        internal string Urls { get; private set; }

        internal ClientSessionPriority Priority { get; private set; }

        /// <summary>The session is not sent before this time.</summary>
        internal DateTime NotBefore { get; set; }

        public event DataTunnelSessionHandler OnTransfered
        {
            add
            {
                bool ended;
                lock (sync_)
                {
                    onTransfered_ += value;
                    ended = SessionState == ClientSessionState.Completed;
                }
                if (ended)
                {
                    value(this);
                }
            }
            remove
            {
                lock (sync_)
                {
                    onTransfered_ -= value;
                }
            }
        }

        public event DataTunnelSessionHandler OnError
        {
            add
            {
                bool ended;
                lock (sync_)
                {
                    onError_ += value;
                    ended = SessionState == ClientSessionState.Error;
                }
                if (ended)
                {
                    value(this);
                }
            }
            remove
            {
                lock (sync_)
                {
                    onError_ -= value;
                }
            }
        }

        public ClientSessionState WaitForCompletion(TimeSpan timeout)
        {
            ended_.WaitOne(timeout);
            return SessionState;
        }

        public void Close()
        {
            lock (sync_)
            {
                SessionState = ClientSessionState.Closed;
            }
            ended_.Set();
            manager_.Forget(this);
        }

        /// <summary>Marks the session as being sent; false once it was closed.</summary>
        internal bool Start()
        {
            lock (sync_)
            {
                if (SessionState == ClientSessionState.Closed)
                {
                    return false;
                }
                SessionState = ClientSessionState.Transferring;
                return true;
            }
        }

        internal void Complete(IDictionary<string, object> responseData)
        {
            DataTunnelSessionHandler handler;
            lock (sync_)
            {
                if (SessionState == ClientSessionState.Closed)
                {
                    return;
                }
                ResponseData = responseData;
                SessionState = ClientSessionState.Completed;
                handler = onTransfered_;
            }
            ended_.Set();
            if (handler != null)
            {
                handler(this);
            }
        }

        internal void Fail(SessionErrors error)
        {
            DataTunnelSessionHandler handler;
            lock (sync_)
            {
                if (SessionState == ClientSessionState.Closed)
                {
                    return;
                }
                SessionError = error;
                SessionState = ClientSessionState.Error;
                handler = onError_;
            }
            ended_.Set();
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
