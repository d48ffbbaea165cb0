using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Caltavex.Utils.DataTunnel
{
    /// <summary>
    /// How a DataTunnel dictionary travels: the request is the HTTP POST body and the answer the
    /// response body, each a version, an entry count, then per entry its key (length-prefixed UTF-8),
    /// a value type byte and the value (little-endian). Enumerations go as their numbers; byte arrays,
    /// files (FileInfo) and raw bytes go as their content. The client's own copy of a session it keeps
    /// for a later run holds files and raw bytes as references to their paths instead.
    /// </summary>
    public static class DataTunnelWireFormat
    {
        /// <summary>The HTTP header that carries the session's id.</summary>
        public const string SessionIdHeader = "X-DataTunnel-Session";

        public const string ContentType = "application/octet-stream";

        private const int Version = 1;

        private enum ValueTypes : byte
        {
            Null,
            String,
            Int32,
            Int64,
            Boolean,
            Bytes,
            FileReference,
            RawBytesReference
        }

        public static byte[] ToBytes(IDictionary<string, object> dictionary, bool keepReferences)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Write(stream, dictionary, keepReferences);
                return stream.ToArray();
            }
        }

        public static void Write(Stream stream, IDictionary<string, object> dictionary, bool keepReferences)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(Version);
            writer.Write(dictionary.Count);
            foreach (KeyValuePair<string, object> entry in dictionary)
            {
                writer.Write(entry.Key);
                WriteValue_(writer, entry.Value, keepReferences);
            }
            writer.Flush();
        }

        /// <summary>
        /// Reads a dictionary: content comes back as byte arrays, references as FileInfo and as
        /// RawBytes over the repository.
        /// </summary>
        public static IDictionary<string, object> Read(Stream stream, IRawBytesRepository repository)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            int version = reader.ReadInt32();
            if (version != Version)
            {
                throw new InvalidDataException(string.Format("DataTunnel dictionary version {0} is not {1}", version, Version));
            }
            int count = reader.ReadInt32();
            Dictionary<string, object> dictionary = new Dictionary<string, object>(count);
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                dictionary[key] = ReadValue_(reader, repository);
            }
            return dictionary;
        }

        public static IDictionary<string, object> FromBytes(byte[] data, IRawBytesRepository repository)
        {
            using (MemoryStream stream = new MemoryStream(data, false))
            {
                return Read(stream, repository);
            }
        }

        private static void WriteValue_(BinaryWriter writer, object value, bool keepReferences)
        {
            if (value is Enum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            }

            if (value == null)
            {
                writer.Write((byte)ValueTypes.Null);
            }
            else if (value is string)
            {
                writer.Write((byte)ValueTypes.String);
                writer.Write((string)value);
            }
            else if (value is int || value is short || value is byte || value is ushort || value is sbyte)
            {
                writer.Write((byte)ValueTypes.Int32);
                writer.Write(Convert.ToInt32(value));
            }
            else if (value is long || value is uint || value is ulong)
            {
                writer.Write((byte)ValueTypes.Int64);
                writer.Write(value is long ? (long)value : unchecked((long)Convert.ToUInt64(value)));
            }
            else if (value is bool)
            {
                writer.Write((byte)ValueTypes.Boolean);
                writer.Write((bool)value);
            }
            else if (value is byte[])
            {
                WriteBytes_(writer, (byte[])value);
            }
            else if (value is FileInfo)
            {
                FileInfo file = (FileInfo)value;
                if (keepReferences)
                {
                    writer.Write((byte)ValueTypes.FileReference);
                    writer.Write(file.FullName);
                }
                else
                {
                    WriteBytes_(writer, File.ReadAllBytes(file.FullName));
                }
            }
            else if (value is RawBytes)
            {
                RawBytes raw = (RawBytes)value;
                if (keepReferences && raw.State == RawBytes.RawState.File)
                {
                    writer.Write((byte)ValueTypes.RawBytesReference);
                    writer.Write(raw.Id);
                    writer.Write(raw.FilePath);
                }
                else
                {
                    WriteBytes_(writer, raw.GetBytes());
                }
            }
            else
            {
                throw new ArgumentException(string.Format("A DataTunnel dictionary cannot carry a {0}", value.GetType()));
            }
        }

        private static void WriteBytes_(BinaryWriter writer, byte[] bytes)
        {
            writer.Write((byte)ValueTypes.Bytes);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        private static object ReadValue_(BinaryReader reader, IRawBytesRepository repository)
        {
            ValueTypes type = (ValueTypes)reader.ReadByte();
            switch (type)
            {
                case ValueTypes.Null:
                    return null;
                case ValueTypes.String:
                    return reader.ReadString();
                case ValueTypes.Int32:
                    return reader.ReadInt32();
                case ValueTypes.Int64:
                    return reader.ReadInt64();
                case ValueTypes.Boolean:
                    return reader.ReadBoolean();
                case ValueTypes.Bytes:
                    int length = reader.ReadInt32();
                    byte[] bytes = reader.ReadBytes(length);
                    if (bytes.Length != length)
                    {
                        throw new EndOfStreamException("The DataTunnel dictionary ends inside a value");
                    }
                    return bytes;
                case ValueTypes.FileReference:
                    return new FileInfo(reader.ReadString());
                case ValueTypes.RawBytesReference:
                    string id = reader.ReadString();
                    return new RawBytes(reader.ReadString(), repository) { Id = id };
                default:
                    throw new InvalidDataException(string.Format("Unknown DataTunnel value type {0}", type));
            }
        }
    }
}
