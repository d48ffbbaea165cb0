using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Caltavex.Utils;
using Caltavex.Utils.Files;
using Caltavex.Utils.Trace;
using Caltavex.Utils.DataTunnel;
using Caltavex.Common.Policy;
using Caltavex.Utils.Config;
using Caltavex.Utils.Xml;
using static ClientConstants;
using Caltavex.Common.Events;

namespace Caltavex
{
    public class DataTunnelTransmitter : IEventTransmitter, IDisposable
    {
        private readonly DataTunnelClientManager clientManager_;
        private readonly string clientId_;
        private readonly long dictionarySizeThresholdBytes_;
        private readonly Tracer tracer_;
        private TransmittedEventSession transmitEventCallback_;
        private TransmittedShadow transmitShadowCallback_;
        private readonly string clientToken_;
        private readonly IConfiguration serviceConfig_;
        private IRawBytesRepository rawBytesRepos_;

        public DataTunnelTransmitter(DataTunnelClientManager clientManager, IConfiguration serviceConfig, string clientToken, Tracer tracer)
        {

            if (clientManager == null)
            {
                throw new ArgumentNullException("clientManager");
            }

            serviceConfig_ = serviceConfig;
            clientManager_ = clientManager;
            // The size threshold comes from the Logging policy setting. A value of zero or less
            // disables splitting.
            dictionarySizeThresholdBytes_ = (long)serviceConfig[SettingsPolicyProperties.Logging.TransmittedDictionarySize.ToString()];
            clientToken_ = clientToken;
            clientId_ = (string)serviceConfig["AgentId"];

            tracer_ = tracer ?? TracerFactory.GetTracer(typeof(DataTunnelTransmitter));

        }


        #region IEventTransmitter Members

        /// <summary>
        /// Send event sessions via the DataTunnel
        /// </summary>
        public void SendEvents(ICollection<EventSession> sessions, ICollection<IFileRepositoryFile> shadowedData)
        {
            if (!CheckUrls_())
            {
                return;
            }

            if (sessions != null && sessions.Count > 0)
            {
                SendEvents_(sessions);
            }

            if (shadowedData != null && shadowedData.Count > 0)
            {
                SendShadows_(shadowedData);
            }
        }

        public void Init(IRawBytesRepository rawBytesRepos, TransmittedEventSession eventSessionTransmitCallback, TransmittedShadow shadowTransmitCallback)
        {
            transmitEventCallback_ = eventSessionTransmitCallback;
            transmitShadowCallback_ = shadowTransmitCallback;
            rawBytesRepos_          = rawBytesRepos;
        }

        /// <summary>
        /// Resumes interrupted transfers by session id. Event and shadow ids are resumed the same
        /// way because both are tunnel sessions.
        /// </summary>
        public void SendPersistantEvents(IEnumerable<string> eventSessions, IEnumerable<string> shadowedData)
        {
            if (!CheckUrls_())
            {
                return;
            }

            if (eventSessions != null)
            {
                continueSendingEvents_(eventSessions);
            }

            //shadows are a part of events dictionary.
            if (shadowedData != null)
            {
                continueSendingEvents_(shadowedData);                
            }
        }

        public void Dispose()
        {
            if (clientManager_ != null)
            {
                clientManager_.Stop();
            }
        }

        public bool Persistant
        {
            get { return true; }
        }

        #endregion

        private void SendEvents_(ICollection<EventSession> sessions)
        {
            try
            {
                IDictionary<string, IDictionary<string, Object>> eventsDictionaries = null;
                try
                {
                    eventsDictionaries = CreateEventsDictionaries_(sessions);
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to create event dictionaries");
                    return;
                }

                // CreateEventsDictionaries_ returns null only for an empty collection, which
                // SendEvents already filters out.
                foreach (KeyValuePair<String, IDictionary<String, Object>> entry in eventsDictionaries)
                {
                    IDataTunnelClientSession clientSession = null;

                    try
                    {
                        TraceTransmitIDictionary_(entry.Value);
                        clientSession = clientManager_.TransferData(entry.Value, entry.Key, serviceConfig_[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()] as string, ClientSessionPriority.NORMAL, new TimeSpan(0L));
                        // Results arrive asynchronously through these handlers, and each handler
                        // closes the session when it finishes.
                        clientSession.OnTransfered += clientSession_OnCompleted;
                        clientSession.OnError +=clientSession_OnError;                        
                    }
                    catch (Exception e)
                    {
                        tracer_.Error(e, "Failed to send events");
                        // A failed transfer of one dictionary reports as Failed only the sessions
                        // tagged with this dictionary's id.
                        if (transmitEventCallback_ != null)
                        {
                            foreach (EventSession events in sessions)
                            {
                                if (events.RepositoryFile != null &&
                                    entry.Key.Equals(events.RepositoryFile[(uint)EventSessionStores2DLP.DataTunnelSessionId]))
                                {
                                    var fileInfo = new FileInfo(events.RepositoryFile.Path);
                                    transmitEventCallback_(fileInfo, EventTransmitResult.Failed);
                                }
                            }
                        }

                        continue;
                    }
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to send events");
            }
        }



        private bool CheckUrls_()
        {

            if (!serviceConfig_.HasItem(SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()))
            {
                return false;
            }

            var eventUrl = serviceConfig_[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()] as String;
            // The literal "Not_Applicable" in the DataTunnel setting disables sending, the same as
            // a missing or empty URL.
            if (string.IsNullOrEmpty(eventUrl) || string.Compare(eventUrl, "Not_Applicable") == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Send shadow via DataTunnel
        /// </summary>
        /// <param name="shadowedData"></param>
        private void SendShadows_(ICollection<IFileRepositoryFile> shadowedData)
        {
            IDictionary<String, IDictionary<String, Object>> shadowDictionary = null;
            try
            {
                shadowDictionary = CreateShadowsDictionaries_(shadowedData);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to create shadows dictionary");
            }

            if (shadowDictionary == null) return;

            IDataTunnelClientSession clientSession;

            foreach (KeyValuePair<String, IDictionary<String, Object>> entry in shadowDictionary)
            {

                try
                {
                    clientSession = clientManager_.TransferData(entry.Value, entry.Key, serviceConfig_[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()] as string, ClientSessionPriority.HIGH, new TimeSpan(0L));
                    clientSession.OnTransfered += clientSession_OnCompleted;
                    clientSession.OnError += clientSession_OnError;                    
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to send Shadow");
                    if (transmitShadowCallback_ != null)
                    {
                        // Only RawBytes values are reported. The header entries (type, client id,
                        // token) are skipped by the exact type check.
                        foreach (object values in entry.Value.Values)
                        {
                            try
                            {
                                if (values.GetType().Equals(typeof(RawBytes)))
                                {
                                    transmitShadowCallback_(values as RawBytes, EventTransmitResult.Failed);
                                }
                            }
                            catch (Exception exception)
                            {
                                tracer_.Error(exception, "Failed to report shadow transmission failure");
                            }
                        }
                    }
                    continue;
                }
            } //shadow dictionaries
        } //send shadows






        private void continueSendingEvents_(IEnumerable<string> eventSessions)
        {
            IDataTunnelClientSession clientSession;

            foreach (string session in eventSessions)
            {
                try
                {
                    // Resumes a transfer that already exists in the tunnel by its session id. A
                    // null result means the tunnel no longer knows that id.
                    clientSession = clientManager_.TransferData(session, new TimeSpan(0L));
                    if (clientSession != null)
                    {
                        clientSession.OnTransfered += clientSession_OnCompleted;
                        clientSession.OnError += clientSession_OnError;                        
                    }
                    else
                    {
                        tracer_.Error("Failed to continue sending session id {0}: session not found in data tunnel ", session);
                    }

                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Failed to send data via DataTunnel");
                    continue;
                }
            }
        }



        private void clientSession_OnError(Caltavex.Utils.DataTunnel.DataTunnelClientSession session)
        {
            try
            {
                tracer_.Error("Error occurred for transmission session: {0}",session.SessionError);
                if (session.RequestData == null)
                {
                    tracer_.Error("Given error session has no request dictionary!");
                    return;
                }

                if (!session.RequestData.ContainsKey(DataTunnelTransmitterKeys.TransmissionType))
                {
                    tracer_.Error("missing key transmission type in dictionary:");
                    TraceTransmitIDictionary_(session.RequestData);
                    return;
                }

                var transmissionType = (TransimittedDataTypes)session.RequestData[DataTunnelTransmitterKeys.TransmissionType];
                // Maps the tunnel error as follows: NONE gives Success, BAD_ARGUMENTS gives
                // Failed, and anything else gives RetryLater.
                var eventTransmitResult = GetTransmitResult_(session.SessionError);

                foreach (KeyValuePair<string, object> entry in session.RequestData)
                {
                    if (transmissionType == TransimittedDataTypes.Shadows)
                    {
                        if (entry.Value.GetType() == typeof(RawBytes))
                        {
                            var shadow = (RawBytes)entry.Value;
                            if (transmitShadowCallback_ != null)
                            {
                                transmitShadowCallback_(shadow, eventTransmitResult);
                            }
                        }
                    }
                    else
                    {
                        var fileName = entry.Key.ToString();
                        // The header keys are excluded. Any other value that is not a FileInfo,
                        // such as in-memory byte content, is silently skipped.
                        if (!fileName.Equals(DataTunnelTransmitterKeys.TransmissionIDParam) &&
                            !fileName.Equals(DataTunnelTransmitterKeys.ClientIdParam) &&
                            !fileName.Equals(DataTunnelTransmitterKeys.ClientTokenParam) &&
                            !fileName.Equals(DataTunnelTransmitterKeys.ClientDemoTokenParam) &&
                            !fileName.Equals(DataTunnelTransmitterKeys.TransmissionResult))
                        {
                            FileInfo eventFile;
                            try
                            {
                                eventFile = (FileInfo)(entry.Value);
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            if (transmitEventCallback_ != null)
                            {
                                transmitEventCallback_(eventFile, eventTransmitResult);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The session is closed even when reporting throws, so it is released after every
                // error.
                session.Close();
            }
        }


        private void clientSession_OnCompleted(DataTunnelClientSession session)
        {
            try
            {
                // FAILED sessions are reported by clientSession_OnError. Returning here stops them
                // from being reported twice.
                if (session.SessionState == ClientSessionState.FAILED)
                {
                    //erorr is handled with the clientSession_OnError method.
                    return;
                }

                if (session.ResponseData == null)
                {
                    return;
                }

                TraceResultIDictionary_(session.ResponseData);

                if (!session.RequestData.ContainsKey(DataTunnelTransmitterKeys.TransmissionType))
                {
                    tracer_.Error("missing key transmission type in dictionary:");
                    TraceTransmitIDictionary_(session.RequestData);
                    return;
                }

                var transmissionType = (TransimittedDataTypes)session.RequestData[DataTunnelTransmitterKeys.TransmissionType];

                foreach (KeyValuePair<string, object> fileName_responseResult in session.ResponseData)
                {
                    // Skip non-file entries
                    var fileName = fileName_responseResult.Key;
                    if (fileName.Equals(DataTunnelTransmitterKeys.TransmissionIDParam) ||
                        fileName.Equals(DataTunnelTransmitterKeys.TransmissionType) ||
                        fileName.Equals(DataTunnelTransmitterKeys.ClientIdParam) ||
                        fileName.Equals(DataTunnelTransmitterKeys.ClientTokenParam) ||
                        fileName.Equals(DataTunnelTransmitterKeys.TransmissionResult))
                    {
                        continue;
                    }

                    // Each remaining response entry is expected to hold a WebServiceStatus for the
                    // file named by its key.
                    var responseResult = (WebServiceStatus)fileName_responseResult.Value;
                    var eventTransmitResult = GetTransmitResult_(responseResult);


                    if (!session.RequestData.ContainsKey(fileName))
                    {
                        tracer_.Error("Missing key from request dictionary {0}", fileName);
                        continue;
                    }


                    if (transmissionType == TransimittedDataTypes.Shadows)
                    {
                        var shadow = (RawBytes) (session.RequestData[fileName]);

                        //pass the shadow and result to transmitter:
                        if (transmitShadowCallback_ != null)
                        {
                            transmitShadowCallback_(shadow, eventTransmitResult);
                        }
                    }
                    else
                    {
                        //event transmission
                        //note: events transmittion assumes that a dictionary contains file instances.
                        FileInfo eventFile;
                        try
                        {
                            // In-memory events were sent as byte arrays, so this cast fails for
                            // them and their results are not reported.
                            eventFile = (FileInfo) (session.RequestData[fileName]);
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        if (transmitEventCallback_ != null)
                        {
                            transmitEventCallback_(eventFile, eventTransmitResult);
                        }
                    }
                }
            }
            finally
            {
                // The session is closed on every path, including early returns.
                session.Close();
            }
        }

        private static EventTransmitResult GetTransmitResult_(SessionErrors sessionErrors)
        {
            switch (sessionErrors)
            {
                case SessionErrors.NONE:
                    return EventTransmitResult.Success;
                case SessionErrors.BAD_ARGUMENTS:
                    return EventTransmitResult.Failed;

                // Unlisted errors are treated as transient so that the local copies are kept for
                // another attempt.
                default:
                    return EventTransmitResult.RetryLater;
            }
        }


        /// <summary>
        /// Create a dictionary containing a basic dictionary as value, where it's key is the session id of the event request object for the server.
        /// </summary>
        /// <param name="sessions"></param>
        /// <returns></returns>
        private IDictionary<string, IDictionary<string, Object>> CreateEventsDictionaries_(ICollection<EventSession> sessions)
        {
            if (sessions == null || sessions.Count == 0)
            {
                return null;
            }

            IDictionary<string, IDictionary<string, Object>> eventSessionDictionary = new Dictionary<string, IDictionary<string, Object>>();
            IDictionary<string, Object> basicDictionary = CreateEventsBasicDictionary_();
            long dictionaryContentSize = 0;
            // Each dictionary is keyed by a new GUID, which becomes the DataTunnel session id used
            // later to resume the transfer.
            string dataTunnelSessionId = Guid.NewGuid().ToString();

            foreach (var eventSession in sessions)
            {
                if (eventSession.StoreOpt == EventSessionStores.Memory)
                {
                    // need to create file name using existing functions
                    string fileName = FSEventSessionRepository.CreateSessionFileName(eventSession.EventType) ;
                    byte[] content = eventSession.GetContent();

                    // A memory item that alone exceeds the threshold still gets added, so one
                    // dictionary can be larger than the threshold. This check has no Count guard,
                    // so if the very first item overflows, the empty basic dictionary (header keys
                    // only) is queued as its own request.
                    if (dictionarySizeThresholdBytes_ > 0 && dictionaryContentSize + content.Length > dictionarySizeThresholdBytes_)
                    {
                        eventSessionDictionary.Add(dataTunnelSessionId, basicDictionary);
                        dataTunnelSessionId = Guid.NewGuid().ToString();
                        basicDictionary = CreateEventsBasicDictionary_();
                        dictionaryContentSize = 0;
                    }

                    tracer_.Info("Adding {0} memory to dictionary", fileName);
                    basicDictionary.Add(fileName, content);
                    dictionaryContentSize += content.Length;
                }
                else
                {
                    String filePath = eventSession.GetContentLocation();
                    string fileName = Path.GetFileName(filePath);
                    var fileInfo = new FileInfo(filePath);
                    if (!fileInfo.Exists)
                    {
                        tracer_.Warning("EventSession file does not exist: {0}", filePath);
                        continue;
                    }
                
                    // The Count guard keeps an empty dictionary from being flushed. An oversized
                    // file therefore always starts a fresh dictionary and goes alone. With a
                    // 100-byte threshold and files of 60, 50 and 30 bytes, the split is {60} then
                    // {50, 30}.
                    if (basicDictionary.Count > 0 && dictionarySizeThresholdBytes_ > 0 && dictionaryContentSize + fileInfo.Length > dictionarySizeThresholdBytes_)
                    {
                        eventSessionDictionary.Add(dataTunnelSessionId, basicDictionary);
                        dataTunnelSessionId = Guid.NewGuid().ToString();
                        basicDictionary = CreateEventsBasicDictionary_();
                        dictionaryContentSize = 0;
                    }

                    tracer_.Info("Adding {0} file to dictionary", fileName);
                    basicDictionary.Add(fileName, fileInfo);
                    dictionaryContentSize += fileInfo.Length;
                }

                // update the tag of the session file to the dictionary it was put in
                if (eventSession.RepositoryFile != null)
                {
                    eventSession.RepositoryFile[(uint)EventSessionStores2DLP.DataTunnelSessionId] = dataTunnelSessionId;
                }
            }
            // The last dictionary is always added, even when every file was skipped as missing.
            // That request then carries only the header keys.
            eventSessionDictionary.Add(dataTunnelSessionId, basicDictionary);
            return eventSessionDictionary;
        }


        /// <summary>
        /// Create a dictionary containing a basic dictionary as value, where it's key is the session id of the shadows process request object  for the server.
        /// </summary>
        private IDictionary<string, IDictionary<string, Object>> CreateShadowsDictionaries_(ICollection<IFileRepositoryFile> shadows)
        {
            if (shadows == null || shadows.Count == 0)
            {
                return null;
            }

            IDictionary<string, IDictionary<string, Object>> shadowDictionaries = new Dictionary<string, IDictionary<string, Object>>();
            IDictionary<string, Object> basicDictionary = CreateShadowsBasicDictionary_();
            long dictionarySize = 0;
            string dataTunnelSessionId = Guid.NewGuid().ToString();

            // create the filenames dictionary
            foreach (var shadow in shadows)
            {
                var shadowFile = new RawBytes(shadow.Path, rawBytesRepos_);
                if (!string.IsNullOrEmpty(shadow[(uint)Caltavex.Common.Events.ShadowProcessor.Tags.RawBytesId]))
                {
                    shadowFile.Id = shadow[(uint)Caltavex.Common.Events.ShadowProcessor.Tags.RawBytesId];
                }
                else
                {
                    tracer_.Error("Transmitter: Tag is null or empty for file id {0}", shadow.Id);
                    continue;
                }

                // Same split rule as for event files. A threshold of zero or less turns splitting
                // off, so every shadow goes in one dictionary.
                if (basicDictionary.Count > 0 && dictionarySizeThresholdBytes_ > 0 && dictionarySize + shadowFile.Size > dictionarySizeThresholdBytes_)
                {
                    shadowDictionaries.Add(dataTunnelSessionId, basicDictionary);
                    dataTunnelSessionId = Guid.NewGuid().ToString();
                    basicDictionary = CreateShadowsBasicDictionary_();
                    dictionarySize = 0;
                }

                basicDictionary.Add(shadowFile.Id, shadowFile);
                dictionarySize += shadowFile.Size;
                    
                // update the tag of the session file to the dictionary it was put in
                shadow[(uint)EventSessionStores2DLP.DataTunnelSessionId] = dataTunnelSessionId;
            }
            // As with events, the final dictionary is added even if every shadow was skipped for a
            // missing tag.
            shadowDictionaries.Add(dataTunnelSessionId, basicDictionary);
            return shadowDictionaries;
        }

        private static EventTransmitResult GetTransmitResult_(WebServiceStatus webServiceStatus)
        {
            if (webServiceStatus == WebServiceStatus.OK)
            {
                return EventTransmitResult.Success;
            }

            // Connection and decompression failures count as transient. Every other non-OK status
            // is final.
            if (webServiceStatus == WebServiceStatus.CONNECTION_FAILED || webServiceStatus == WebServiceStatus.CONTENT_DECOMPRESS_ERROR)
            {
                return EventTransmitResult.RetryLater;
            }

            return EventTransmitResult.Failed;
        }

        private IDictionary<string, object> CreateEventsBasicDictionary_()
        {

            return new Dictionary<string, object>
                {
                    { DataTunnelTransmitterKeys.TransmissionType, TransimittedDataTypes.Events },
                    { DataTunnelTransmitterKeys.ClientIdParam, clientId_ },
                    { DataTunnelTransmitterKeys.ClientTokenParam, clientToken_ },
                    { DataTunnelTransmitterKeys.AgentVersionParam, 14}
                };
        }

        private IDictionary<string, object> CreateShadowsBasicDictionary_()
        {
            return new Dictionary<string, object>
                {
                    { DataTunnelTransmitterKeys.TransmissionType, TransimittedDataTypes.Shadows },
                    { DataTunnelTransmitterKeys.ClientIdParam, clientId_ },
                    { DataTunnelTransmitterKeys.ClientTokenParam, clientToken_ }
                };
        }

        private void TraceTransmitIDictionary_(IDictionary<String, Object> dictionary)
        {
            // Skipping the build when debug is off avoids string work on every transfer. The token
            // value is never written out.
            if (!tracer_.IsDebugEnabled) return;

            var builder = new StringBuilder();
            builder.AppendLine("A dictionary that is about to be transmitted to server:");

            object transmissionType;
            dictionary.TryGetValue(DataTunnelTransmitterKeys.TransmissionType, out transmissionType);
            builder.AppendFormat("Transmission Type: {0}", transmissionType);
            builder.AppendLine();

            object clientId;
            dictionary.TryGetValue(DataTunnelTransmitterKeys.ClientIdParam, out clientId);
            builder.AppendFormat("ClientId: {0}", clientId);
            builder.AppendLine();

            builder.Append("Client token: <hidden>");

            foreach (KeyValuePair<String, Object> entry in dictionary)
            {
                if (!entry.Key.Equals(DataTunnelTransmitterKeys.ClientTokenParam) &&
                    !entry.Key.Equals(DataTunnelTransmitterKeys.ClientIdParam) &&
                    !entry.Key.Equals(DataTunnelTransmitterKeys.TransmissionType) &&
                    !entry.Key.Equals(DataTunnelTransmitterKeys.TransmissionResult))
                {
                    builder.AppendLine();
                    builder.AppendFormat("Data key name: {0}", entry.Key);
                }
            }

            tracer_.Debug(builder.ToString());
        }
        private void TraceResultIDictionary_(IDictionary<String, Object> dictionary)
        {
            if (!tracer_.IsDebugEnabled) return;

            var builder = new StringBuilder();
            builder.AppendLine("A dictionary that was received from the server:");

            // The indexer throws if the response lacks the type key. The caller's catch-free path
            // would then skip callbacks, though finally still closes the session.
            builder.AppendFormat("Transmission Type: {0}", dictionary[DataTunnelTransmitterKeys.TransmissionType]);

            foreach (KeyValuePair<String, Object> entry in dictionary)
            {

                if (!entry.Key.Equals(DataTunnelTransmitterKeys.ClientTokenParam) &&
                    !entry.Key.Equals(DataTunnelTransmitterKeys.ClientIdParam) &&
                    !entry.Key.Equals(DataTunnelTransmitterKeys.TransmissionType) &&
                    !entry.Key.Equals(DataTunnelTransmitterKeys.TransmissionResult))
                {
                    builder.AppendLine();
                    builder.AppendFormat("Key: {0}, Result:{1}", entry.Key, entry.Value);
                }
            }
            tracer_.Debug(builder.ToString());
        }
    }
}
