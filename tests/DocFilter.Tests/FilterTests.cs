using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Lorrono.API.Filter;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// 013's Filter as the engine's KeyViewFileParser drives it: format, text and zip sub-files.
    /// </summary>
    public class FilterTests : IDisposable
    {
        // The flags KeyViewFileParser passes.
        private const uint Flags = 0x8B952000;

        private readonly string dir_ = Path.Combine(Path.GetTempPath(), "docfilter-" + Guid.NewGuid().ToString("N"));

        public FilterTests()
        {
            Directory.CreateDirectory(dir_);
        }

        public void Dispose()
        {
            Directory.Delete(dir_, true);
        }

        private string File_(string name, byte[] bytes)
        {
            string path = Path.Combine(dir_, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static Filter NewFilter_(string charset)
        {
            Filter filter = new Filter(charset, Flags);
            filter.FilterDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kv_lib");
            return filter;
        }

        private string Text_(Filter filter, string path, Encoding encoding)
        {
            string textFile = path + ".txt";
            filter.DoFilter(path, textFile);
            return encoding.GetString(File.ReadAllBytes(textFile)).TrimStart('\uFEFF');
        }

        private byte[] Zip_(string entryName, string text, Action<byte[]> patch = null)
        {
            using (MemoryStream bytes = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
                {
                    zip.CreateEntry("docs/");
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entryName).Open()))
                    {
                        writer.Write(text);
                    }
                }
                byte[] data = bytes.ToArray();
                if (patch != null)
                {
                    patch(data);
                }
                return data;
            }
        }

        [Fact]
        public void ExtractsTextOfUnicodeTextHtmlAndZipSubFiles()
        {
            Filter filter = NewFilter_("KVCS_UNKNOWN");
            try
            {
                string unicode = File_("card.txt", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("Card 4580 4580 4580 4580")).ToArray());
                filter.SetInputSource(unicode);
                Assert.Equal("Unicode Fmt", filter.GetDocFormatInfo().DocumentFormat);
                Assert.True(filter.CanFilter());
                Assert.Equal("Card 4580 4580 4580 4580", Text_(filter, unicode, Encoding.Unicode));

                string html = File_("page.html", Encoding.UTF8.GetBytes(
                    "<!DOCTYPE html><html><head><style>p {}</style><script>var hidden = 1;</script></head>" +
                    "<body><p>Salary <b>caf&#233;</b> &amp; co</p><!-- note --><p>Card</p></body></html>"));
                filter.SetInputSource(html);
                Assert.Equal("HTML Fmt", filter.GetDocFormatInfo().DocumentFormat);
                Assert.Equal("Salary café & co\nCard\n", Text_(filter, html, Encoding.UTF8));

                string zip = File_("docs.zip", Zip_("docs/note.txt", "Secret plan"));
                filter.SetInputSource(zip);
                Assert.Equal("PKZIP Fmt", filter.GetDocFormatInfo().DocumentFormat);
                Assert.False(filter.CanFilter());
                uint id = filter.ExtractOpenDocument(zip, new ExtractOpenDocConfig { CreateRootNode = true, ExtractDirectory = dir_ });
                Assert.Equal(2u, filter.ExtractGetMainFileInfo((int)id).NumSubFiles);
                Assert.True(filter.ExtractGetSubFileInfo((int)id, 0).Folder);
                ExtractSubFileInfo note = filter.ExtractGetSubFileInfo((int)id, 1);
                Assert.Equal("docs/note.txt", note.SubFileName);
                Assert.Equal(11, note.SubFileSize);
                ExtractSubFileExtractInfo extracted = filter.ExtractSubFile((int)id, 1, new ExtractSubFileExtractConfig
                {
                    FilePath = Path.Combine(dir_, "out", "note.txt"), CreateDirectory = true, OverWrite = true
                });
                filter.ExtractCloseDocument(id);
                Assert.Equal(Path.Combine(dir_, "out", "note.txt"), extracted.FilePath);
                Assert.Equal("Secret plan", Text_(filter, extracted.FilePath, Encoding.UTF8));

                string unknown = File_("data.bin", new byte[] { 0x7F, 0x45, 0x4C, 0x46, 0, 1, 2, 3 });
                filter.SetInputSource(unknown);
                Assert.Equal("Unknown Fmt", filter.GetDocFormatInfo().DocumentFormat);
                Assert.False(filter.CanFilter());
                Assert.Null(filter.GetSummaryInfo());
                FilterException noReader = Assert.Throws<FilterException>(() => filter.ExtractOpenDocument(unknown, new ExtractOpenDocConfig()));
                Assert.Contains("KVERR_NoReader", noReader.Message);
            }
            finally
            {
                filter.ShutdownFilter();
            }
        }

        [Fact]
        public void EncryptedZipEntryIsReportedPasswordProtected()
        {
            // Sets "encrypted" in the general purpose flags of the entry's local and central headers.
            string zip = File_("locked.zip", Zip_("locked.txt", "x", data =>
            {
                for (int i = 0; i + 4 < data.Length; i++)
                {
                    if (data[i] == 'P' && data[i + 1] == 'K' && (data[i + 2] == 1 || data[i + 2] == 3) && data[i + 3] == data[i + 2] + 1)
                    {
                        data[i + (data[i + 2] == 1 ? 8 : 6)] |= 1;
                    }
                }
            }));
            Filter filter = NewFilter_("KVCS_UNKNOWN");
            try
            {
                uint id = filter.ExtractOpenDocument(zip, new ExtractOpenDocConfig { ExtractDirectory = dir_ });
                Assert.True(filter.ExtractGetSubFileInfo((int)id, 1).Secure);
                FilterException e = Assert.Throws<FilterException>(() => filter.ExtractSubFile((int)id, 1,
                    new ExtractSubFileExtractConfig { FilePath = Path.Combine(dir_, "locked.txt"), OverWrite = true }));
                Assert.Contains("KVERR_PasswordProtected", e.Message);
            }
            finally
            {
                filter.ShutdownFilter();
            }
        }

        [Fact]
        public void SummaryInfoOfANewFilterIsReadFromTheInputGiven()
        {
            // The stand-in reports no summary elements, so a readable input gives no list rather than an error.
            string path = File_("plain.txt", Encoding.UTF8.GetBytes("Secret plan"));
            Filter filter = NewFilter_("KVCS_UNKNOWN");
            try
            {
                Assert.Null(filter.GetSummaryInfo(path));
            }
            finally
            {
                filter.ShutdownFilter();
            }
            filter = NewFilter_("KVCS_UNKNOWN");
            try
            {
                Assert.Null(filter.GetSummaryInfo(new MemoryStream(Encoding.UTF8.GetBytes("Secret plan"))));
            }
            finally
            {
                filter.ShutdownFilter();
            }
        }

        [Fact]
        public void TextWithoutMarkIsReadInTheCodePageNamed()
        {
            Encoding hebrew = Encoding.GetEncoding(1255);
            string path = File_("hebrew.txt", hebrew.GetBytes("שלום עולם"));
            Filter filter = NewFilter_("KVCS_1255");
            try
            {
                Assert.Equal("שלום עולם", Text_(filter, path, hebrew));
            }
            finally
            {
                filter.ShutdownFilter();
            }
        }
    }
}
