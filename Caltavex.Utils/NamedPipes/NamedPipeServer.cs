using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.NamedPipes
{
    /// <summary>
    /// Serves a named pipe on a background thread: each client writes one request, the
    /// ProcessMessageAndGetResponse handler turns it into the response written back, and the
    /// connection is closed. On Windows the pipe works in message mode and is secured by the SDDL
    /// descriptor; Mono serves it over a Unix socket in byte mode, where a request is what the
    /// client wrote before waiting for the answer, and the file system guards the socket.
    /// </summary>
    public class NamedPipeServer
    {
        public delegate void ErrorEventHandler(string details);

        public delegate byte[] ProcessMessageAndGetResponseEventHandler(byte[] data);

        public event ErrorEventHandler Error;

        public event ProcessMessageAndGetResponseEventHandler ProcessMessageAndGetResponse;

        private const int BUFFER_SIZE = 65536;

        private readonly string pipeName_;
        private readonly bool impersonateClient_;
        private readonly string securityDescriptor_;
        private readonly Tracer tracer_;
        private Thread thread_;
        private volatile bool listening_;

        public NamedPipeServer(string pipeName, bool impersonateClient, string securityDescriptor, Tracer tracer)
        {
            pipeName_ = pipeName;
            impersonateClient_ = impersonateClient;
            securityDescriptor_ = securityDescriptor;
            tracer_ = tracer;
        }

        public bool Listening
        {
            get { return listening_; }
        }

        public void Start()
        {
            if (listening_)
            {
                return;
            }
            listening_ = true;
            thread_ = new Thread(Listen_);
            thread_.IsBackground = true;
            thread_.Name = "Pipe server " + pipeName_;
            thread_.Start();
        }

        /// <summary>Stops listening; a request being served is finished first.</summary>
        public void Stop()
        {
            if (!listening_)
            {
                return;
            }
            listening_ = false;
            try
            {
                // Wakes the thread waiting for a connection.
                using (NamedPipeClientStream wake = new NamedPipeClientStream(".", pipeName_, PipeDirection.InOut))
                {
                    wake.Connect(1000);
                }
            }
            catch (Exception e)
            {
                tracer_.Debug(e, "No listener to wake on pipe {0}", pipeName_);
            }
            thread_.Join(5000);
        }

        private NamedPipeServerStream CreatePipe_()
        {
            if (EnvironmentUtils.IsWindows())
            {
                PipeSecurity security = null;
                if (!string.IsNullOrEmpty(securityDescriptor_))
                {
                    security = new PipeSecurity();
                    security.SetSecurityDescriptorSddlForm(securityDescriptor_);
                }
                return new NamedPipeServerStream(pipeName_, PipeDirection.InOut, 1, PipeTransmissionMode.Message,
                                                 PipeOptions.None, BUFFER_SIZE, BUFFER_SIZE, security);
            }
            return new NamedPipeServerStream(pipeName_, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None);
        }

        private void Listen_()
        {
            tracer_.Info("Listening on pipe {0}", pipeName_);
            while (listening_)
            {
                try
                {
                    using (NamedPipeServerStream pipe = CreatePipe_())
                    {
                        pipe.WaitForConnection();
                        if (!listening_)
                        {
                            break;
                        }
                        Serve_(pipe);
                    }
                }
                catch (Exception e)
                {
                    OnError_(string.Format("Pipe {0} failed: {1}", pipeName_, e));
                    if (listening_)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            tracer_.Info("Stopped listening on pipe {0}", pipeName_);
        }

        private void Serve_(NamedPipeServerStream pipe)
        {
            byte[] request = ReadRequest_(pipe);
            if (request.Length == 0)
            {
                return;
            }
            byte[] response = null;
            ProcessMessageAndGetResponseEventHandler handler = ProcessMessageAndGetResponse;
            if (handler != null)
            {
                if (impersonateClient_)
                {
                    pipe.RunAsClient(delegate { response = handler(request); });
                }
                else
                {
                    response = handler(request);
                }
            }
            if (response != null && response.Length > 0)
            {
                pipe.Write(response, 0, response.Length);
                pipe.Flush();
                if (EnvironmentUtils.IsWindows())
                {
                    pipe.WaitForPipeDrain();
                }
            }
        }

        private static byte[] ReadRequest_(NamedPipeServerStream pipe)
        {
            using (MemoryStream request = new MemoryStream())
            {
                byte[] buffer = new byte[BUFFER_SIZE];
                bool messageMode = pipe.TransmissionMode == PipeTransmissionMode.Message;
                int read;
                do
                {
                    read = pipe.Read(buffer, 0, buffer.Length);
                    request.Write(buffer, 0, read);
                }
                while (read > 0 && (messageMode ? !pipe.IsMessageComplete : read == buffer.Length));
                return request.ToArray();
            }
        }

        private void OnError_(string details)
        {
            tracer_.Warning(details);
            ErrorEventHandler handler = Error;
            if (handler != null)
            {
                handler(details);
            }
        }
    }
}
