// Part of the DSOFile stand-in (see OleDocumentProperties.cs): reads an OLE property set stream
// (a byte-order mark 0xFFFE, then sections of property id/offset pairs, each value a type tag and its
// data; section names in the dictionary, property 0; the code page of its strings in property 1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DSOFile
{
    internal class PropertySection
    {
        internal static readonly PropertySection Empty = new PropertySection();

        internal readonly Dictionary<uint, object> Values = new Dictionary<uint, object>();
        internal readonly Dictionary<uint, string> Names = new Dictionary<uint, string>();

        internal object GetValue(uint id)
        {
            object value;
            return Values.TryGetValue(id, out value) ? value : null;
        }

        internal string GetString(uint id)
        {
            return GetValue(id) as string;
        }
    }

    internal static class PropertySetReader
    {
        private const int CP_WINUNICODE = 1200;

        /// <summary>Sections by format id; throws InvalidDataException for a stream of another kind.</summary>
        internal static Dictionary<Guid, PropertySection> Read(byte[] data)
        {
            if (data.Length < 28 || BitConverter.ToUInt16(data, 0) != 0xFFFE)
            {
                throw new InvalidDataException("Not a property set stream.");
            }
            Dictionary<Guid, PropertySection> sections = new Dictionary<Guid, PropertySection>();
            int count = BitConverter.ToInt32(data, 24);
            for (int i = 0; i < count; i++)
            {
                int entry = 28 + 20 * i;
                byte[] fmtid = new byte[16];
                Array.Copy(data, entry, fmtid, 0, 16);
                sections[new Guid(fmtid)] = ReadSection_(data, BitConverter.ToInt32(data, entry + 16));
            }
            return sections;
        }

        private static PropertySection ReadSection_(byte[] data, int start)
        {
            int count = BitConverter.ToInt32(data, start + 4);
            Dictionary<uint, int> offsets = new Dictionary<uint, int>();
            for (int i = 0; i < count; i++)
            {
                offsets[BitConverter.ToUInt32(data, start + 8 + 8 * i)] = start + BitConverter.ToInt32(data, start + 12 + 8 * i);
            }

            int at;
            int codePage = offsets.TryGetValue(1, out at) ? BitConverter.ToUInt16(data, at + 4) : 1252;
            Encoding encoding = codePage == CP_WINUNICODE ? Encoding.Unicode : Encoding.GetEncoding(codePage);

            PropertySection section = new PropertySection();
            foreach (KeyValuePair<uint, int> property in offsets)
            {
                if (property.Key == 0)
                {
                    ReadDictionary_(data, property.Value, codePage, encoding, section.Names);
                }
                else if (property.Key != 1)
                {
                    section.Values[property.Key] = ReadValue_(data, property.Value, encoding);
                }
            }
            return section;
        }

        /// <summary>Types not listed (vectors, blobs, clipboard data) read as null.</summary>
        private static object ReadValue_(byte[] data, int at, Encoding encoding)
        {
            int value = at + 4;
            switch (BitConverter.ToUInt16(data, at))
            {
                case 2: return (int)BitConverter.ToInt16(data, value);            // VT_I2
                case 3: case 22: return BitConverter.ToInt32(data, value);        // VT_I4, VT_INT
                case 19: case 23: return BitConverter.ToUInt32(data, value);      // VT_UI4, VT_UINT
                case 4: return BitConverter.ToSingle(data, value);                // VT_R4
                case 5: return BitConverter.ToDouble(data, value);                // VT_R8
                case 7: return DateTime.FromOADate(BitConverter.ToDouble(data, value)); // VT_DATE
                case 11: return BitConverter.ToInt16(data, value) != 0;           // VT_BOOL
                case 30:                                                          // VT_LPSTR
                    return encoding.GetString(data, value + 4, BitConverter.ToInt32(data, value)).TrimEnd('\0');
                case 31:                                                          // VT_LPWSTR
                    return Encoding.Unicode.GetString(data, value + 4, 2 * BitConverter.ToInt32(data, value)).TrimEnd('\0');
                case 64:                                                          // VT_FILETIME
                    long fileTime = BitConverter.ToInt64(data, value);
                    return fileTime == 0 ? null : (object)DateTime.FromFileTime(fileTime);
                default: return null;
            }
        }

        private static void ReadDictionary_(byte[] data, int at, int codePage, Encoding encoding, Dictionary<uint, string> names)
        {
            int count = BitConverter.ToInt32(data, at);
            int p = at + 4;
            for (int i = 0; i < count; i++)
            {
                uint id = BitConverter.ToUInt32(data, p);
                int length = BitConverter.ToInt32(data, p + 4);
                p += 8;
                if (codePage == CP_WINUNICODE)
                {
                    names[id] = Encoding.Unicode.GetString(data, p, 2 * length).TrimEnd('\0');
                    // Unicode names are padded to a multiple of 4 bytes.
                    p = at + ((p + 2 * length - at + 3) & ~3);
                }
                else
                {
                    names[id] = encoding.GetString(data, p, length).TrimEnd('\0');
                    p += length;
                }
            }
        }
    }
}
