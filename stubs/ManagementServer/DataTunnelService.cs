// Stand-in for the management server's DataTunnel endpoint (not in this tree): the dictionaries of
// Caltavex.Utils.DataTunnel's client in its wire format. A definitions request is answered from the
// definition XML files in the server's definitions/ folder; event sessions and shadows an agent
// uploads are stored under received/<client id>/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Caltavex.Common.Events;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.DataTunnel;
using Caltavex.Utils.Trace;

namespace Caltavex.Stubs
{
    /// <summary>The definitions of the server's definitions/ folder, one definition (its exported XML) a file.</summary>
    public sealed class DefinitionsService
    {
        private readonly string folder_;

        public DefinitionsService(string serverFolder)
        {
            folder_ = Path.Combine(serverFolder, "definitions");
        }

        public IDictionary<ulong, string> ReadDefinitions()
        {
            Dictionary<ulong, string> definitions = new Dictionary<ulong, string>();
            if (Directory.Exists(folder_))
            {
                foreach (string file in Directory.GetFiles(folder_, "*.xml"))
                {
                    string xml = File.ReadAllText(file);
                    definitions[Convert.ToUInt64(PolicyDefinition.ImportDefinition(xml).Id)] = xml;
                }
            }
            return definitions;
        }

        public string AllDefinitionsXml()
        {
            return "<definitions>" + string.Concat(new List<string>(ReadDefinitions().Values).ToArray()) + "</definitions>";
        }
    }

    public sealed class DataTunnelService
    {
        private readonly DefinitionsService definitions_;
        private readonly ServerCrypto crypto_;
        private readonly Tracer tracer_;

        public DataTunnelService(string serverFolder, DefinitionsService definitions, ServerCrypto crypto, Tracer tracer)
        {
            ReceivedFolder = Path.Combine(serverFolder, "received");
            definitions_ = definitions;
            crypto_ = crypto;
            tracer_ = tracer;
        }

        /// <summary>Where uploads are stored: received/&lt;client id&gt;/&lt;session id&gt;/&lt;file&gt; for events, received/&lt;client id&gt;/shadows/&lt;id&gt; for shadows.</summary>
        public string ReceivedFolder { get; private set; }

        public IDictionary<string, object> Handle(string sessionId, IDictionary<string, object> request)
        {
            if (request.ContainsKey("[requiredDefinitions]"))
            {
                return SendDefinition_(request);
            }
            if (request.ContainsKey(DataTunnelTransmitterKeys.TransmissionType))
            {
                return Store_(sessionId, request);
            }
            throw new InvalidDataException("The dictionary is neither a definitions request nor an upload");
        }

        /// <summary>
        /// One definition a request: a definition newer than the agent's revision goes as one delta
        /// (the gzipped definition XML, encrypted with the package's key behind its IV), flushing the
        /// agent's items of it first.
        /// </summary>
        private IDictionary<string, object> SendDefinition_(IDictionary<string, object> request)
        {
            ulong defId = Convert.ToUInt64(request["[requiredDefinitions]"]);
            string[] existing = Convert.ToString(request["[existingDefinitions]"]).Split(',');
            uint agentRevision = existing.Length > 1 ? Convert.ToUInt32(existing[1]) : 0;

            Dictionary<string, object> response = new Dictionary<string, object>();
            response["[transmissionResult]"] = ClientConstants.WebServiceStatus.Success;
            response["[definitionsToFlush]"] = string.Empty;
            response["[totalDeltasCount]"] = 0;
            response["[endRevisions]"] = string.Empty;

            string xml;
            if (!definitions_.ReadDefinitions().TryGetValue(defId, out xml))
            {
                tracer_.Warning("Definition {0} asked by {1} is not on this server", defId, request["[clientId]"]);
                return response;
            }
            uint revision = PolicyDefinition.ImportDefinition(xml).Revision;
            if (revision != agentRevision)
            {
                using (MemoryStream gzip = new MemoryStream())
                {
                    using (System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(gzip, System.IO.Compression.CompressionMode.Compress))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(xml);
                        zip.Write(bytes, 0, bytes.Length);
                    }
                    response["[orderedDelta#0]"] = crypto_.EncryptPayload(gzip.ToArray());
                }
                response["[definitionsToFlush]"] = defId.ToString();
                response["[totalDeltasCount]"] = 1;
                response["[endRevisions]"] = defId + "," + revision;
            }
            tracer_.Info("Definition {0} for {1}: revision {2}, agent has {3}", defId, request["[clientId]"], revision, agentRevision);
            return response;
        }

        private IDictionary<string, object> Store_(string sessionId, IDictionary<string, object> request)
        {
            TransimittedDataTypes type = (TransimittedDataTypes)Convert.ToInt32(request[DataTunnelTransmitterKeys.TransmissionType]);
            string clientId = Convert.ToString(request[DataTunnelTransmitterKeys.ClientIdParam]);
            string folder = Path.Combine(Path.Combine(ReceivedFolder, SafeName_(clientId)), type == TransimittedDataTypes.Shadows ? "shadows" : SafeName_(sessionId));
            Directory.CreateDirectory(folder);

            Dictionary<string, object> response = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> entry in request)
            {
                byte[] content = entry.Value as byte[];
                if (content != null)
                {
                    File.WriteAllBytes(Path.Combine(folder, SafeName_(entry.Key)), content);
                    response[entry.Key] = ClientConstants.WebServiceStatus.OK;
                    tracer_.Info("Stored {0} {1} of {2} ({3} bytes) in {4}", type, entry.Key, clientId, content.Length, folder);
                }
            }
            response[DataTunnelTransmitterKeys.TransmissionType] = type;
            response[DataTunnelTransmitterKeys.TransmissionIDParam] = sessionId;
            response[DataTunnelTransmitterKeys.ClientIdParam] = clientId;
            response[DataTunnelTransmitterKeys.TransmissionResult] = ClientConstants.WebServiceStatus.OK;
            return response;
        }

        private static string SafeName_(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return string.IsNullOrEmpty(name) || name == "." || name == ".." ? "_" : name;
        }
    }
}
