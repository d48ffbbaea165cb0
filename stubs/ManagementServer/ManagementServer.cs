// Stand-in for the product's management server (not in this tree; a server that commands other
// machines is not rebuilt). It answers an agent on 127.0.0.1 at the port it is given:
//   POST /PolicyWebService.asmx  the policy web service (SOAP GetDLPPolicies, PolicyService.cs)
//   POST /DataTunnel             definitions downloads and event/shadow uploads (DataTunnelService.cs)
// Its folder holds ServerKeys.config (the private keys of the agents' package), policies/*.xml,
// definitions/*.xml and, as they arrive, received/<client id>/...
//   mono ManagementServer.exe <port> <server folder> [-licenseUnavailable]   serve until Enter
//   mono ManagementServer.exe read <server folder> <session file>           decrypt an uploaded .slg
//   mono ManagementServer.exe registry <server folder>                      policies into this machine's registry
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Caltavex.Utils.DataTunnel;
using Caltavex.Utils.Trace;

namespace Caltavex.Stubs
{
    public sealed class ManagementServer : IDisposable
    {
        private readonly HttpListener listener_ = new HttpListener();
        private readonly Tracer tracer_ = TracerFactory.GetTracer(typeof(ManagementServer));
        private Thread thread_;

        public ManagementServer(string serverFolder, int port)
        {
            Folder = serverFolder;
            Url = string.Format("http://127.0.0.1:{0}/", port);
            Crypto = new ServerCrypto(serverFolder);
            Definitions = new DefinitionsService(serverFolder);
            Policies = new PolicyService(serverFolder, Crypto, tracer_);
            DataTunnel = new DataTunnelService(serverFolder, Definitions, Crypto, tracer_);
            listener_.Prefixes.Add(Url);
        }

        public string Folder { get; private set; }

        public string Url { get; private set; }

        public string PolicyServiceUrl { get { return Url + "PolicyWebService.asmx"; } }

        public string DataTunnelUrl { get { return Url + "DataTunnel"; } }

        public ServerCrypto Crypto { get; private set; }

        public DefinitionsService Definitions { get; private set; }

        public PolicyService Policies { get; private set; }

        public DataTunnelService DataTunnel { get; private set; }

        public void Start()
        {
            listener_.Start();
            thread_ = new Thread(Serve_) { IsBackground = true, Name = "ManagementServer" };
            thread_.Start();
            tracer_.Info("Management server stand-in at {0} serving {1}", Url, Folder);
        }

        public void Dispose()
        {
            listener_.Close();
        }

        private void Serve_()
        {
            while (listener_.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener_.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate { Answer_(context); });
            }
        }

        private void Answer_(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                byte[] body;
                if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/PolicyWebService.asmx", StringComparison.OrdinalIgnoreCase))
                {
                    body = Encoding.UTF8.GetBytes(Policies.Handle(request.InputStream));
                    response.ContentType = "text/xml; charset=utf-8";
                }
                else if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/DataTunnel", StringComparison.OrdinalIgnoreCase))
                {
                    string sessionId = request.Headers[DataTunnelWireFormat.SessionIdHeader] ?? Guid.NewGuid().ToString();
                    body = DataTunnelWireFormat.ToBytes(DataTunnel.Handle(sessionId, DataTunnelWireFormat.Read(request.InputStream, null)), false);
                    response.ContentType = DataTunnelWireFormat.ContentType;
                }
                else
                {
                    response.StatusCode = 404;
                    body = new byte[0];
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to answer {0} {1}", request.HttpMethod, request.Url);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        public static int Main(string[] args)
        {
            TracerFactory.Configure(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ManagementServer.exe.config"), true);
            int port;
            if (args.Length == 3 && args[0] == "read")
            {
                foreach (string record in new ServerCrypto(args[1]).ReadEventSession(File.ReadAllBytes(args[2])))
                {
                    Console.WriteLine(record);
                }
                return 0;
            }
            if (args.Length == 2 && args[0] == "registry")
            {
                ServerCrypto crypto = new ServerCrypto(args[1]);
                foreach (string written in new PolicyService(args[1], crypto, TracerFactory.GetTracer(typeof(ManagementServer))).PublishToRegistry(new DefinitionsService(args[1])))
                {
                    Console.WriteLine(written);
                }
                return 0;
            }
            if ((args.Length == 2 || (args.Length == 3 && args[2] == "-licenseUnavailable")) && int.TryParse(args[0], out port))
            {
                using (ManagementServer server = new ManagementServer(args[1], port))
                {
                    server.Policies.CompanyLicenseUnavailable = args.Length == 3;
                    server.Start();
                    Console.WriteLine("Management server stand-in at {0}{1} (hit Enter to stop)", server.Url,
                                      server.Policies.CompanyLicenseUnavailable ? ", answering CompanyLicenseUnavailable" : string.Empty);
                    Console.ReadLine();
                }
                return 0;
            }
            Console.WriteLine("Usage: ManagementServer.exe <port> <server folder> [-licenseUnavailable]");
            Console.WriteLine("       ManagementServer.exe read <server folder> <session file>");
            Console.WriteLine("       ManagementServer.exe registry <server folder>");
            return -1;
        }
    }
}
