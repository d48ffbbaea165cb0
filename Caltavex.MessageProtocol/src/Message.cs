/*
 * Wraps a native message pointer and reads or writes its named int, string and byte-array values
 * through exports of MessageProtocol.dll. Each value call sends the name together with its length
 * in UTF-16 chars. A false native return becomes a Win32Exception, which picks up the last native
 * error because every import sets SetLastError. ERROR_INVALID_DATATYPE is then rethrown as a plain
 * Exception that names the value, and any other Win32Exception propagates unchanged. Nothing here
 * frees the pointer; MessageHandle does that for messages it allocated.
 */
namespace Caltavex
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Text;

    public class Message : IMessage
    {
        /// <summary>
        /// A zero pointer is rejected here, so later calls can assume a non-zero Handle, though
        /// nothing checks that the pointer is still alive.
        /// </summary>
        public Message(IntPtr messagePtr)
        {
            if (messagePtr == IntPtr.Zero)
            {
                throw new ArgumentNullException("messagePtr", "mesage handle cannot be null");
            }

            Handle = messagePtr;
        }

        /// <summary>
        /// The raw pointer, which MessageServer.SendToClient hands to native code as the message.
        /// </summary>
        public IntPtr Handle { get; private set; }

        /// <summary>
        /// Makes two native calls. The first reports a length that sizes a StringBuilder, whose
        /// Capacity is passed as the buffer limit; the second fills it, and the result is cut to
        /// the length it reports. For example, a length of 12 gives a 12-char buffer, and a
        /// textLength of 11 returns the first 11 chars.
        /// </summary>
        public string Text {
            get
            {
                uint length;
                if (!GetMessageLength_(Handle, out length))
                {
                    throw new Win32Exception("GetMessageLength_ failed!");
                }

                var text = new StringBuilder((int)length);
                uint textLength;
                if (!GetMessageText_(Handle, text, (uint)text.Capacity, out textLength))
                {
                    throw new Win32Exception("GetMessageText_ failed!");
                }

                return text.ToString(0, (int)textLength);
            }
        }

        /// <summary>
        /// The native int is cast to MessageType with no range check, so a value outside 0 to 3
        /// yields an unnamed enum value instead of an error.
        /// </summary>
        public MessageType Type
        {
            get 
            { 
                int type;
                if (!GetMessageType_(Handle, out type))
                {
                    throw new Win32Exception("GetMessageType_ failed!");
                }

                return (MessageType)type;
            } 
        }

        /// <summary>
        /// A null or empty name returns false without calling native code, whereas the getters and
        /// setters throw ArgumentException for it.
        /// </summary>
        public bool Exists(string name)
        {
            return !string.IsNullOrEmpty(name) && ExistsValue_(Handle, name, (uint)name.Length);
        }

        public void SetInt(string name, int value)
        {
            // The catch handles only Win32Exception, so the ArgumentException for a bad name
            // passes through untouched.
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name");
                }

                if (!SetInt_(Handle, name, (uint)name.Length, value))
                {
                    throw new Win32Exception("SetInt_ failed on: " + name + "!");
                }
            }
            catch (Win32Exception ex)
            {
                // A type mismatch becomes a plain Exception, which drops the NativeErrorCode, so
                // callers can tell it apart only by its message text.
                if (ex.NativeErrorCode == ERROR_INVALID_DATATYPE)
                {
                    throw new Exception("Invalid type of: " + name);
                }

                // A bare throw keeps the original stack trace for every other native failure.
                throw;
            }
        }

        public void SetString(string name, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name");
                }

                // Both lengths are string Length values, in UTF-16 code units and not bytes. For
                // example, a value of "Hello" sends a valueLength of 5.
                if (!SetString_(Handle, name, (uint)name.Length, value, (uint)value.Length))
                {
                    throw new Win32Exception("SetString_ failed on: " + name + "!");
                }
            }
            catch (Win32Exception ex)
            {
                if (ex.NativeErrorCode == ERROR_INVALID_DATATYPE)
                {
                    throw new Exception("Invalid type of: " + name);
                }

                throw;
            }
        }

        public void SetByteArray(string name, byte[] value)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name");
                }

                // The array goes out as an input buffer with its byte count, so a 16-byte array
                // sends a valueLength of 16.
                if (!SetByteArray_(Handle, name, (uint)name.Length, value, (uint)value.Length))
                {
                    throw new Win32Exception("SetByteArray_ failed on: " + name + "!");
                }
            }
            catch (Win32Exception ex)
            {
                if (ex.NativeErrorCode == ERROR_INVALID_DATATYPE)
                {
                    throw new Exception("Invalid type of: " + name);
                }

                throw;
            }
        }

        public int GetInt(string name)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name");
                }

                int value;
                if (!GetInt_(Handle, name, (uint)name.Length, out value))
                {
                    throw new Win32Exception("GetInt_ failed on: " + name + "!");
                }

                return value;
            }
            catch (Win32Exception ex)
            {
                if (ex.NativeErrorCode == ERROR_INVALID_DATATYPE)
                {
                    throw new Exception("Invalid type of: " + name);
                }

                throw;
            }
        }

        public string GetString(string name)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name");
                }

                uint size;
                if (!GetValueSize_(Handle, name, (uint)name.Length, out size))
                {
                    throw new Win32Exception("GetValueSize_ failed on: " + name + "!");
                }

                // GetValueSize_ reports bytes, so the size is halved into a char capacity: a size
                // of 10 gives a 5-char buffer.
                var value = new StringBuilder((int)size / sizeof(char));
                uint valueLength;
                if (!GetString_(Handle, name, (uint)name.Length, value, (uint)value.Capacity, out valueLength))
                {
                    throw new Win32Exception("GetString_ failed on: " + name + "!");
                }

                // Only the first valueLength chars are kept, so any unused part of the buffer is
                // dropped.
                return value.ToString(0, (int)valueLength);
            }
            catch (Win32Exception ex)
            {
                if (ex.NativeErrorCode == ERROR_INVALID_DATATYPE)
                {
                    throw new Exception("Invalid type of: " + name);
                }

                throw;
            }
        }

        public byte[] GetByteArray(string name)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name");
                }

                uint size;
                if (!GetValueSize_(Handle, name, (uint)name.Length, out size))
                {
                    throw new Win32Exception("GetValueSize_ failed on: " + name + "!");
                }

                // The buffer has exactly the reported byte count and is returned whole;
                // valueLength from the native call does not trim it.
                var value = new byte[size];
                uint valueLength;
                if (!GetByteArray_(Handle, name, (uint)name.Length, value, (uint)value.Length, out valueLength))
                {
                    throw new Win32Exception("GetByteArray_ failed on: " + name + "!");
                }

                return value;
            }
            catch (Win32Exception ex)
            {
                if (ex.NativeErrorCode == ERROR_INVALID_DATATYPE)
                {
                    throw new Exception("Invalid type of: " + name);
                }

                throw;
            }
        }

        /// <summary>
        /// SetLastError = true makes the last native error available to the Win32Exception(string)
        /// constructor, which reads it into NativeErrorCode.
        /// </summary>
        [DllImport("MessageProtocol.dll", EntryPoint = "GetMessageType", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetMessageType_(IntPtr message, out int type);

        [DllImport("MessageProtocol.dll", EntryPoint = "GetMessageLength", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetMessageLength_(IntPtr message, out uint length);

        [DllImport("MessageProtocol.dll", EntryPoint = "GetMessageText", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetMessageText_(IntPtr message, StringBuilder text, uint maxTextLength, out uint textLength);

        [DllImport("MessageProtocol.dll", EntryPoint = "SetIntMessage", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetInt_(IntPtr message, [MarshalAs(UnmanagedType.LPWStr)] string name, uint nameLength, int value);

        [DllImport("MessageProtocol.dll", EntryPoint = "SetStringMessage", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetString_(IntPtr message, [MarshalAs(UnmanagedType.LPWStr)] string name, uint nameLength, [MarshalAs(UnmanagedType.LPWStr)] string value, uint valueLength);

        [DllImport("MessageProtocol.dll", EntryPoint = "SetByteArrayMessage", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetByteArray_(IntPtr message, [MarshalAs(UnmanagedType.LPWStr)] string name, uint nameLength, byte[] value, uint valueLength);

        [DllImport("MessageProtocol.dll", EntryPoint = "ExistsValue", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ExistsValue_(IntPtr message, [MarshalAs(UnmanagedType.LPWStr)] string name, uint nameLength);

        [DllImport("MessageProtocol.dll", EntryPoint = "GetValueSize", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetValueSize_(IntPtr message, [MarshalAs(UnmanagedType.LPWStr)] string name, uint nameLength, out uint size);

        [DllImport("MessageProtocol.dll", EntryPoint = "GetIntMessage", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetInt_(IntPtr message, [MarshalAs(UnmanagedType.LPWStr)] string name, uint nameLength, out int value);

        [DllImport("MessageProtocol.dll", EntryPoint = "GetStringMessage", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetString_(IntPtr message, [MarshalAs(UnmanagedType.LPWStr)] string name, uint nameLength, StringBuilder value, uint maxValueLength, out uint valueLength);

        [DllImport("MessageProtocol.dll", EntryPoint = "GetByteArrayMessage", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetByteArray_(IntPtr message, [MarshalAs(UnmanagedType.LPWStr)] string name, uint nameLength, [Out] byte[] value, uint maxValueLength, out uint valueLength);

        /// <summary>
        /// This is the Win32 ERROR_INVALID_DATATYPE code, which all six getters and setters match
        /// against NativeErrorCode.
        /// </summary>
        private const int ERROR_INVALID_DATATYPE = 1804;
    }
}
