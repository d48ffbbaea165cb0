using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Caltavex.DSOWrapper;
using OpenMcdf;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// 005's DSOFileWrapper on an OLE compound document written here with OpenMcdf.
    /// </summary>
    public class DocumentPropertiesTests
    {
        private static readonly Guid Summary = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");
        private static readonly Guid DocumentSummary = new Guid("D5CDD502-2E9C-101B-9397-08002B2CF9AE");
        private static readonly Guid UserDefined = new Guid("D5CDD505-2E9C-101B-9397-08002B2CF9AE");

        [Fact]
        public void ReadsSummaryAndCustomPropertiesOfAnOleDocument()
        {
            DateTime created = new DateTime(2021, 3, 4, 10, 20, 30, DateTimeKind.Local);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".doc");
            try
            {
                using (RootStorage root = RootStorage.Create(path))
                {
                    Write_(root, "\u0005SummaryInformation", PropertySet_(Section_(Summary,
                        Text_(2, "Quarterly report"), Text_(4, "Dana"), Value_(12, 64, BitConverter.GetBytes(created.ToFileTime())))));
                    Write_(root, "\u0005DocumentSummaryInformation", PropertySet_(
                        Section_(DocumentSummary, Text_(15, "Acme Café")),
                        Section_(UserDefined, Names_(new Dictionary<uint, string> { { 2, "Project" }, { 3, "Reviewed" } }),
                            Text_(2, "Falcon"), Value_(3, 3, BitConverter.GetBytes(7)))));
                }

                IDictionary<string, string> metadata = DSOFileWrapper.GetFileMetadata(path);

                Assert.Equal(new Dictionary<string, string>
                {
                    { "Author", "Dana" }, { "Company", "Acme Café" }, { "DateCreated", created.ToString() },
                    { "Title", "Quarterly report" }, { "Project", "Falcon" }, { "Reviewed", "7" }
                }, metadata);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ACustomPropertyNamedLikeASummaryOneKeepsTheSummaryValue()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".doc");
            try
            {
                using (RootStorage root = RootStorage.Create(path))
                {
                    Write_(root, "\u0005SummaryInformation", PropertySet_(Section_(Summary, Text_(2, "Quarterly report"))));
                    Write_(root, "\u0005DocumentSummaryInformation", PropertySet_(Section_(DocumentSummary),
                        Section_(UserDefined, Names_(new Dictionary<uint, string> { { 2, "Title" } }), Text_(2, "Falcon"))));
                }

                Assert.Equal("Quarterly report", DSOFileWrapper.GetFileMetadata(path)["Title"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static void Write_(RootStorage root, string name, byte[] data)
        {
            using (CfbStream stream = root.CreateStream(name))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>A property set stream: byte order, version, system id, class id, then the sections.</summary>
        private static byte[] PropertySet_(params KeyValuePair<Guid, byte[]>[] sections)
        {
            byte[] header = Concat_(BitConverter.GetBytes((ushort)0xFFFE), new byte[22], BitConverter.GetBytes(sections.Length));
            int offset = header.Length + 20 * sections.Length;
            List<byte[]> parts = new List<byte[]> { header };
            foreach (KeyValuePair<Guid, byte[]> section in sections)
            {
                parts.Add(Concat_(section.Key.ToByteArray(), BitConverter.GetBytes(offset)));
                offset += section.Value.Length;
            }
            return Concat_(parts.Concat(sections.Select(s => s.Value)).ToArray());
        }

        /// <summary>A section in code page 1252: size, count, id/offset pairs, values.</summary>
        private static KeyValuePair<Guid, byte[]> Section_(Guid fmtid, params KeyValuePair<uint, byte[]>[] properties)
        {
            properties = properties.Concat(new[] { Value_(1, 2, BitConverter.GetBytes((short)1252)) }).ToArray();
            int offset = 8 + 8 * properties.Length;
            List<byte[]> index = new List<byte[]>();
            foreach (KeyValuePair<uint, byte[]> property in properties)
            {
                index.Add(Concat_(BitConverter.GetBytes(property.Key), BitConverter.GetBytes(offset)));
                offset += property.Value.Length;
            }
            return new KeyValuePair<Guid, byte[]>(fmtid, Concat_(new[] { BitConverter.GetBytes(offset), BitConverter.GetBytes(properties.Length) }
                .Concat(index).Concat(properties.Select(p => p.Value)).ToArray()));
        }

        private static KeyValuePair<uint, byte[]> Value_(uint id, ushort type, byte[] data)
        {
            return new KeyValuePair<uint, byte[]>(id, Padded_(Concat_(BitConverter.GetBytes(type), new byte[2], data)));
        }

        private static KeyValuePair<uint, byte[]> Text_(uint id, string text)
        {
            byte[] bytes = Encoding.GetEncoding(1252).GetBytes(text + "\0");
            return Value_(id, 30, Concat_(BitConverter.GetBytes(bytes.Length), bytes));
        }

        /// <summary>The dictionary (property 0) naming the custom properties.</summary>
        private static KeyValuePair<uint, byte[]> Names_(Dictionary<uint, string> names)
        {
            return new KeyValuePair<uint, byte[]>(0, Padded_(Concat_(new[] { BitConverter.GetBytes(names.Count) }.Concat(names.Select(n =>
                Concat_(BitConverter.GetBytes(n.Key), BitConverter.GetBytes(n.Value.Length + 1), Encoding.ASCII.GetBytes(n.Value + "\0")))).ToArray())));
        }

        private static byte[] Padded_(byte[] data)
        {
            return Concat_(data, new byte[(4 - data.Length % 4) % 4]);
        }

        private static byte[] Concat_(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
