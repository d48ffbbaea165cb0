/*
 * Owns a native message either by allocating one of a given MessageType, which FreeMessage_ frees
 * on release, or by wrapping an existing pointer without taking ownership. Both paths expose the
 * same pointer through a Message wrapper.
 */
namespace Caltavex
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    public class MessageHandle : SafeHandle
    {
        public MessageHandle(MessageType type)
            : base(IntPtr.Zero, true)
        {
            SetHandle(AllocateMessage_((int)type));
            if (IsInvalid)
            {
                throw new Win32Exception("AllocateMessage_ failed!");
            }

            Message = new Message(handle);
        }

        /// <summary>
        /// Because ownsHandle is false, ReleaseHandle never frees this pointer. A zero pointer
        /// still fails, in the Message constructor.
        /// </summary>
        public MessageHandle(IntPtr message) : base(IntPtr.Zero, false)
        {
            SetHandle(message);
            Message = new Message(message);
        }

        public override bool IsInvalid
        {
            get { return IsClosed || handle == IntPtr.Zero; }
        }

        /// <summary>
        /// Holds only the raw pointer, so it is valid only while this handle remains open.
        /// </summary>
        public Message Message { get; private set; }

        protected override bool ReleaseHandle()
        {
            try
            {
                return FreeMessage_(ref handle);
            }
            catch
            {
                // ignored
            }

            return false;
        }

        [DllImport("MessageProtocol.dll", EntryPoint = "AllocateMessage", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr AllocateMessage_(int type);

        [DllImport("MessageProtocol.dll", EntryPoint = "FreeMessage", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool FreeMessage_(ref IntPtr message);
    }
}
