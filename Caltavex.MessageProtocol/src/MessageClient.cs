/*
 * Registers a named native client at construction and owns the returned pointer as a SafeHandle,
 * so the client is unregistered once, on Dispose or finalization. Connect and Disconnect act on
 * that pointer in between. Connect throws on a false native result, while Disconnect ignores the
 * result.
 */
namespace Caltavex
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    public abstract class MessageClient : SafeHandle, IMessageClient
    {
        protected MessageClient(string name)
            : base(IntPtr.Zero, true)
        {
            // The name is checked before the native call because RegisterClient_ reads
            // name.Length.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            SetHandle(RegisterClient_(name));
            // A zero pointer from registration counts as invalid, so SafeHandle never calls
            // ReleaseHandle for it.
            if (IsInvalid)
            {
                throw new Win32Exception("RegisterClient_ failed!");
            }
        }

        public override bool IsInvalid
        {
            get { return IsClosed || handle == IntPtr.Zero; }
        }

        public void Connect()
        {
            if (!ConnectClient_(handle))
            {
                throw new Win32Exception("ConnectClient_ failed!");
            }
        }

        public void Disconnect()
        {
            DisconnectClient_(handle);
        }

        /// <summary>
        /// Exceptions from the native call are swallowed and reported as false, a failed release,
        /// because this can run on the finalizer thread.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            try
            {
                return UnregisterClient_(ref handle);
            }
            catch
            {
                // ignored
            }

            return false;
        }

        private static IntPtr RegisterClient_(string name)
        {
            return RegisterClient_(name, (uint)name.Length);
        }

        [DllImport("MessageProtocol.dll", EntryPoint = "RegisterClient", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr RegisterClient_([MarshalAs(UnmanagedType.LPWStr)] string name, uint nameLength);

        [DllImport("MessageProtocol.dll", EntryPoint = "UnregisterClient", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool UnregisterClient_(ref IntPtr client);

        [DllImport("MessageProtocol.dll", EntryPoint = "ConnectClient", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ConnectClient_(IntPtr client);

        [DllImport("MessageProtocol.dll", EntryPoint = "DisconnectClient", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DisconnectClient_(IntPtr client);
    }
}
