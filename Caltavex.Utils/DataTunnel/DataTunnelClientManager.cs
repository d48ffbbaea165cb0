using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Caltavex.Utils.Cluster;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.DataTunnel
{
    /// <summary>
    /// The DataTunnel client: it keeps the transfer sessions of one kind of data (events,
    /// policies) and carries their dictionaries to the server URLs over HTTP (HttpProvider, in
    /// DataTunnelWireFormat), one session at a time, high priority first. The temp repository's
    /// folder keeps each session's request until the session is closed, so that a session cut by a
    /// stop is sent again on the next Init; byte arrays in an answer come back as RawBytes.
    /// </summary>
    public class DataTunnelClientManager
    {
        private const string StoredSessionExtension = ".session";

        private readonly Dictionary<string, DataTunnelClientSession> sessions_ = new Dictionary<string, DataTunnelClientSession>();
        private readonly List<DataTunnelClientSession> queue_ = new List<DataTunnelClientSession>();
        private readonly AutoResetEvent wake_ = new AutoResetEvent(false);
        private readonly Tracer tracer_;
        private volatile bool running_;
        private Thread sender_;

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

        /// <summary>Takes back the sessions kept from an earlier run and starts sending.</summary>
        public void Init()
        {
            LoadStoredSessions_();
            running_ = true;
            sender_ = new Thread(SendLoop_) { IsBackground = true, Name = "DataTunnel sender" };
            sender_.Start();
            tracer_.Info("DataTunnel client ready");
        }

        /// <summary>Stops sending; sessions not yet closed are sent again after the next Init.</summary>
        public void Stop()
        {
            running_ = false;
            wake_.Set();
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
            if (requestData == null)
            {
                throw new ArgumentNullException("requestData");
            }
            if (string.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentNullException("sessionId");
            }

            DataTunnelClientSession session = new DataTunnelClientSession(this, sessionId, requestData, urls, priority);
            lock (sessions_)
            {
                sessions_[sessionId] = session;
            }
            Store_(session);
            Enqueue_(session, delay);
            return session;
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
                DataTunnelClientSession kept;
                if (sessions_.TryGetValue(session.SessionUID, out kept) && kept == session)
                {
                    sessions_.Remove(session.SessionUID);
                }
            }
            lock (queue_)
            {
                queue_.Remove(session);
            }
            string path = StoredSessionPath_(session.SessionUID);
            if (path != null && File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private void Enqueue_(DataTunnelClientSession session, TimeSpan delay)
        {
            session.NotBefore = DateTime.UtcNow + delay;
            lock (queue_)
            {
                queue_.Add(session);
            }
            wake_.Set();
        }

        /// <summary>The next session due: high priority first, then in the order they came.</summary>
        private DataTunnelClientSession Dequeue_(out TimeSpan wait)
        {
            wait = Timeout.InfiniteTimeSpan;
            DateTime now = DateTime.UtcNow;
            lock (queue_)
            {
                DataTunnelClientSession next = null;
                foreach (DataTunnelClientSession session in queue_)
                {
                    if (session.NotBefore > now)
                    {
                        TimeSpan due = session.NotBefore - now;
                        wait = wait == Timeout.InfiniteTimeSpan || due < wait ? due : wait;
                    }
                    else if (next == null || (session.Priority == ClientSessionPriority.High && next.Priority != ClientSessionPriority.High))
                    {
                        next = session;
                    }
                }
                queue_.Remove(next);
                return next;
            }
        }

        private void SendLoop_()
        {
            while (running_)
            {
                TimeSpan wait;
                DataTunnelClientSession session = Dequeue_(out wait);
                if (session == null)
                {
                    wake_.WaitOne(wait);
                    continue;
                }
                try
                {
                    Send_(session);
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "A handler of DataTunnel session {0} failed", session.SessionUID);
                }
            }
        }

        private void Send_(DataTunnelClientSession session)
        {
            if (!session.Start())
            {
                return;
            }

            byte[] body;
            try
            {
                body = DataTunnelWireFormat.ToBytes(session.RequestData, false);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "DataTunnel session {0} cannot be sent", session.SessionUID);
                session.Fail(SessionErrors.BAD_ARGUMENTS);
                return;
            }

            IServerAddressManager servers = new ClusteredServerAddressManager(session.Urls);
            if (servers.CurrentAddress == null)
            {
                tracer_.Error("DataTunnel session {0} has no server URL", session.SessionUID);
                session.Fail(SessionErrors.BAD_ARGUMENTS);
                return;
            }

            SessionErrors error;
            do
            {
                IDictionary<string, object> response;
                try
                {
                    tracer_.Info("Sending DataTunnel session {0} ({1} bytes) to {2}", session.SessionUID, body.Length, servers.CurrentAddress);
                    response = DataTunnelWireFormat.FromBytes(Provider.Post(servers.CurrentAddress, session.SessionUID, body), TempRepository);
                }
                catch (WebException e)
                {
                    error = e.Status == WebExceptionStatus.ProtocolError ? SessionErrors.SERVER_ERROR : SessionErrors.CONNECTION_FAILED;
                    tracer_.Warning("DataTunnel session {0} failed at {1}: {2}", session.SessionUID, servers.CurrentAddress, e.Message);
                    continue;
                }
                catch (Exception e)
                {
                    error = SessionErrors.SERVER_ERROR;
                    tracer_.Warning(e, "DataTunnel session {0}: the answer of {1} cannot be read", session.SessionUID, servers.CurrentAddress);
                    continue;
                }

                foreach (string key in new List<string>(response.Keys))
                {
                    byte[] bytes = response[key] as byte[];
                    if (bytes != null)
                    {
                        response[key] = new RawBytes(bytes, TempRepository);
                    }
                }
                tracer_.Info("DataTunnel session {0} transferred", session.SessionUID);
                session.Complete(response);
                return;
            } while (servers.MoveNext());

            session.Fail(error);
        }

        private string StoredSessionPath_(string sessionId)
        {
            RawBytesFSRepository folder = TempRepository as RawBytesFSRepository;
            return folder == null ? null : Path.Combine(folder.Folder, sessionId + StoredSessionExtension);
        }

        private void Store_(DataTunnelClientSession session)
        {
            string path = StoredSessionPath_(session.SessionUID);
            if (path == null)
            {
                return;
            }
            try
            {
                using (FileStream stream = File.Create(path))
                {
                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write(session.Urls ?? string.Empty);
                    writer.Write((int)session.Priority);
                    writer.Flush();
                    DataTunnelWireFormat.Write(stream, session.RequestData, true);
                }
            }
            catch (Exception e)
            {
                tracer_.Warning(e, "DataTunnel session {0} is not kept for a later run", session.SessionUID);
                File.Delete(path);
            }
        }

        private void LoadStoredSessions_()
        {
            RawBytesFSRepository folder = TempRepository as RawBytesFSRepository;
            if (folder == null || !Directory.Exists(folder.Folder))
            {
                return;
            }
            foreach (string path in Directory.GetFiles(folder.Folder, "*" + StoredSessionExtension))
            {
                string sessionId = Path.GetFileNameWithoutExtension(path);
                lock (sessions_)
                {
                    if (sessions_.ContainsKey(sessionId))
                    {
                        continue;
                    }
                }
                try
                {
                    DataTunnelClientSession session;
                    using (FileStream stream = File.OpenRead(path))
                    {
                        BinaryReader reader = new BinaryReader(stream);
                        string urls = reader.ReadString();
                        ClientSessionPriority priority = (ClientSessionPriority)reader.ReadInt32();
                        session = new DataTunnelClientSession(this, sessionId, DataTunnelWireFormat.Read(stream, TempRepository), urls, priority);
                    }
                    lock (sessions_)
                    {
                        sessions_[sessionId] = session;
                    }
                    Enqueue_(session, TimeSpan.Zero);
                    tracer_.Info("DataTunnel session {0} kept from an earlier run is sent again", sessionId);
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "The kept DataTunnel session {0} cannot be read; it is dropped", path);
                    File.Delete(path);
                }
            }
        }
    }
}
