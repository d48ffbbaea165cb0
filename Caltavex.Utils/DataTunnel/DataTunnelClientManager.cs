using System;
using System.Collections.Generic;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.DataTunnel
{
    /// <summary>
    /// The DataTunnel client: it keeps the transfer sessions of one kind of data (events,
    /// policies) and carries their dictionaries to the server URLs over HTTP, with the raw bytes
    /// repositories holding the data in transfer.
    /// This file holds the client's shape that the agent calls: the sessions it keeps and their
    /// states. The HTTP transfer itself (TransferData) and its wire format come with the
    /// management server issue (issue 10); until then a transfer fails at once.
    /// </summary>
    public class DataTunnelClientManager
    {
        private readonly Dictionary<string, DataTunnelClientSession> sessions_ = new Dictionary<string, DataTunnelClientSession>();
        private readonly Tracer tracer_;
        private bool initialized_;

        public DataTunnelClientManager(IRawBytesRepository tempRepository, IRawBytesRepository largeFilesRepository,
                                       HttpProvider provider, IConfiguration config, Tracer tracer)
        {
            TempRepository = tempRepository;
            LargeFilesRepository = largeFilesRepository;
            Provider = provider;
            Config = config;
            tracer_ = tracer;
        }

        public IRawBytesRepository TempRepository { get; private set; }

        public IRawBytesRepository LargeFilesRepository { get; private set; }

        public HttpProvider Provider { get; private set; }

        public IConfiguration Config { get; private set; }

        public CertificateStoreTamperedDelegate CertificateStoreTamperedCallback { get; set; }

        public void Init()
        {
            initialized_ = true;
            tracer_.Info("DataTunnel client ready");
        }

        public void Stop()
        {
            initialized_ = false;
            tracer_.Info("DataTunnel client stopped");
        }

        /// <summary>The sessions the client keeps (in transfer or ended and not yet closed).</summary>
        public ICollection<IDataTunnelClientSession> GetSessions()
        {
            lock (sessions_)
            {
                return new List<IDataTunnelClientSession>(sessions_.Values);
            }
        }

        /// <summary>Starts sending the request dictionary to one of the URLs (a list) as session sessionId, after the delay.</summary>
        public IDataTunnelClientSession TransferData(IDictionary<string, object> requestData, string sessionId, string urls,
                                                     ClientSessionPriority priority, TimeSpan delay)
        {
            throw new NotImplementedException("The DataTunnel transfer comes with the management server (issue 10)");
        }

        /// <summary>Resumes the kept session; null when the client keeps no session of that id.</summary>
        public IDataTunnelClientSession TransferData(string sessionId, TimeSpan delay)
        {
            lock (sessions_)
            {
                DataTunnelClientSession session;
                return sessions_.TryGetValue(sessionId, out session) ? session : null;
            }
        }

        internal void Forget(DataTunnelClientSession session)
        {
            lock (sessions_)
            {
                sessions_.Remove(session.SessionUID);
            }
        }
    }
}
