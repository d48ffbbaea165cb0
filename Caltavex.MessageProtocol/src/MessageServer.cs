/*
 * Hosts a named native server. The constructor registers it with two callbacks, Start runs the
 * native start call on a background thread, and Stop asks native code to stop and then joins that
 * thread. Incoming connections and messages arrive through the callbacks and reach the abstract
 * OnConnect_ and OnMessage_ overrides, with each message pointer wrapped in a Message. The server
 * pointer is owned as a SafeHandle whose release stops the server before unregistering it.
 */
namespace Caltavex
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Threading;

    public abstract class MessageServer : SafeHandle, IMessageServer
    {
        protected MessageServer(string name)
            : base(IntPtr.Zero, true)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            // The delegates are kept in readonly fields so the garbage collector does not collect
            // them while native code still holds their function pointers.
            onConnect_ = new DelegateOnConnect(OnConnect_);
            // Overload resolution binds this to the private (IntPtr, IntPtr) OnMessage_, which
            // wraps the pointer before calling the abstract override.
            onMessage_ = new DelegateOnMessage(OnMessage_);
            SetHandle(RegisterServer_(name, onConnect_, onMessage_));
            if (IsInvalid)
            {
                throw new Win32Exception("RegisterServer_ failed!");
            }
        }

        protected abstract void OnConnect_(IntPtr client);
        protected abstract void OnMessage_(IntPtr client, IMessage message);

        public override bool IsInvalid
        {
            get { return IsClosed || handle == IntPtr.Zero; }
        }

        public string Name { get; private set; }

        /// <summary>
        /// Each read is a native call, and a failure throws Win32Exception instead of returning 0.
        /// </summary>
        public ushort Port
        {
            get
            {
                ushort port;
                if (!GetPortNumberServer_(handle, out port))
                {
                    throw new Win32Exception("GetPortNumberServer_ failed!");
                }

                return port;
            }
        }

        public bool Running
        {
            // False before Start and after Stop, which forgets the joined thread.
            get { return thread_ != null && thread_.IsAlive; }
        }

        /// <summary>
        /// Returns as soon as the thread is started. StartServer_ runs on that thread, so a failed
        /// start shows only in the trace.
        /// </summary>
        public void Start()
        {
            thread_ = new Thread(Start_);
            // As a background thread it does not keep the process alive.
            thread_.IsBackground = true;
            thread_.Name = "MessageServerThread";
            thread_.Start();
        }

        /// <summary>
        /// Blocks until the start thread ends. This must follow Start, because only Start sets
        /// thread_.
        /// </summary>
        public void Join()
        {
            thread_.Join();
        }

        public void Stop()
        {
            // StopServer_ runs before the join because the thread ends only when StartServer_
            // returns.
            StopServer_(handle);
            if (thread_ != null)
            {
                thread_.Join();
                // Forgotten once joined, so that the finalizer's Stop (ReleaseHandle) does not join it
                // again: Mono aborts on that while the process or domain shuts down.
                thread_ = null;
            }
        }

        public void SendToClient(IntPtr client, IMessage message)
        {
            if (client == IntPtr.Zero)
            {
                throw new ArgumentException("client");
            }

            if (message == null)
            {
                throw new ArgumentException("message");
            }

            // The message is sent as its raw pointer, so its native message must stay alive until
            // this call returns.
            if (!SendToClient_(handle, client, message.Handle))
            {
                throw new Win32Exception("SendToClient_ failed!");
            }
        }

        /// <summary>
        /// Stops and joins the start thread first, then unregisters. Any exception is swallowed and
        /// reported as a failed release, because this may run on the finalizer thread.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            try
            {
                Stop();
                return UnregisterServer_(ref handle);
            }
            catch
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// This is the native entry point for messages: it wraps the pointer in a Message, whose
        /// constructor throws for zero, and calls the abstract overload.
        /// </summary>
        private void OnMessage_(IntPtr client, IntPtr message)
        {
            OnMessage_(client, new Message(message));
        }

        /// <summary>
        /// Failure is traced, since an exception here would surface on the background thread, not on the caller of Start.
        /// </summary>
        private void Start_()
        {
            if (!StartServer_(handle))
            {
                Trace.TraceError(new Win32Exception("StartServer_ failed!").ToString());
            }
        }

        /// <summary>
        /// The name's length in UTF-16 chars goes with the name, as in every other import here.
        /// </summary>
        private static IntPtr RegisterServer_(string name, DelegateOnConnect connectCb, DelegateOnMessage messageCb)
        {
            return RegisterServer_(name, (uint)name.Length, connectCb, messageCb);
        }

        [DllImport("MessageProtocol.dll", EntryPoint = "RegisterServer", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr RegisterServer_([MarshalAs(UnmanagedType.LPWStr)] string name,
                                                     uint nameLength,
                                                     DelegateOnConnect connectCb,
                                                     DelegateOnMessage messageCb);

        [DllImport("MessageProtocol.dll", EntryPoint = "UnregisterServer", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool UnregisterServer_(ref IntPtr server);

        [DllImport("MessageProtocol.dll", EntryPoint = "GetPortNumberServer", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetPortNumberServer_(IntPtr server, out ushort port);

        [DllImport("MessageProtocol.dll", EntryPoint = "StartServer", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StartServer_(IntPtr server);

        [DllImport("MessageProtocol.dll", EntryPoint = "StopServer", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StopServer_(IntPtr server);

        [DllImport("MessageProtocol.dll", EntryPoint = "SendToClient", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SendToClient_(IntPtr server, IntPtr client, IntPtr message);

        /// <summary>
        /// StdCall matches the imports, so native code can call these delegates back directly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void DelegateOnConnect(IntPtr client);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void DelegateOnMessage(IntPtr client, IntPtr message);

        private readonly DelegateOnConnect onConnect_;
        private readonly DelegateOnMessage onMessage_;
        /// <summary>
        /// Start sets this and Stop clears it after the join; null means no start thread is
        /// tracked.
        /// </summary>
        private Thread thread_ ;
    }
}
