using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// Text extraction as DataInspector sets it up on this platform: the engine's TextExtractor holds a
    /// RemoteParser for "KeyViewParser", whose RemoteParsersManager starts SDPExtractor.exe beside this
    /// assembly and gets the extractor's parser factory back over IPC remoting.
    /// </summary>
    public class ExtractorTests : IDisposable
    {
        private readonly string folder_ = Path.Combine(Path.GetTempPath(), "extractor-" + Guid.NewGuid().ToString("N"));
        private readonly TextExtractor extractor_;

        public ExtractorTests()
        {
            Directory.CreateDirectory(folder_);
            ReadWriteMemoryConfiguration config = new ReadWriteMemoryConfiguration(new Dictionary<string, object>
            {
                { "TextExtractionTempDirPath", Path.Combine(folder_, "extrtemp") }
            });
            extractor_ = new TextExtractor(config, new RawBytesFSRepository(folder_));

            ParserConfig remote = new ParserConfig();
            remote.ContextConditions = new List<Dictionary<string, string>>();
            remote.ParserAssembly = typeof(RemoteParser).Assembly.FullName;
            remote.ParserType = typeof(RemoteParser).FullName;
            remote.ParserName = "KeyViewParser";
            remote.ParserInitInfo = new Dictionary<string, string> { { RemoteParser.InitArgs.RemoteParserRetryOnRemoteFailure, bool.TrueString } };
            extractor_.Init(new List<ParserConfig> { remote }, FileFormatsExtraction.GetExtractionConfiguration());
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(folder_, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void TextAndHtmlAreFilteredByTheExtractorProcess()
        {
            string text = Path.Combine(folder_, "report.txt");
            File.WriteAllText(text, "Quarterly report: confidential figures", Encoding.Unicode);
            string html = Path.Combine(folder_, "page.html");
            File.WriteAllText(html, "<html><head><title>Plan</title></head><body><p>Launch <b>date</b> moved</p></body></html>");

            RawInfo item = Assert.Single(Extract_(text));
            Assert.Equal("report.txt", item.Context.GetSingleValue("FileName"));
            Assert.Contains("Quarterly report: confidential figures", item.GetText());

            string htmlText = Assert.Single(Extract_(html)).GetText();
            Assert.Contains("Launch", htmlText);
            Assert.Contains("moved", htmlText);
            Assert.DoesNotContain("<b>", htmlText);
        }

        [Fact]
        public void ZipEntryComesBackAsSubFileWithItsText()
        {
            string zip = Path.Combine(folder_, "archive.zip");
            using (ZipArchive archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("docs/inner.txt").Open()))
            {
                writer.Write("card 4111 1111 1111 1111 inside");
            }

            RawInfo[] items = Extract_(zip);

            Assert.Equal(2, items.Length);
            Assert.Equal(bool.TrueString, items[0].Context.GetSingleValue("IsContainer"));
            RawInfo entry = items[1];
            Assert.Equal("inner.txt", entry.Context.GetSingleValue("FileName"));
            Assert.Equal(items[0].Context.Id, entry.Context.ParentId);
            Assert.Contains("card 4111 1111 1111 1111 inside", entry.GetText());
        }

        [Fact]
        public void DeadExtractorIsStartedAgainAndTheParseRetried()
        {
            string text = Path.Combine(folder_, "note.txt");
            File.WriteAllText(text, "retry after the extractor died", Encoding.Unicode);
            Assert.Single(Extract_(text));
            Process first = ExtractorProcess_();
            first.Kill();
            first.WaitForExit();

            Assert.Contains("retry after the extractor died", Assert.Single(Extract_(text)).GetText());
            Assert.NotEqual(first.Id, ExtractorProcess_().Id);
        }

        [Fact]
        public void ParseGoesOnAfterAnotherParseStartedTheExtractorAgain()
        {
            string text = Path.Combine(folder_, "note.txt");
            File.WriteAllText(text, "parsed across a restart", Encoding.Unicode);
            Context ctx = new Context();
            ctx.AddInfo("DataLocation", text, true);
            DataIterator items = extractor_.CreateIterator(new RawBytes(text, null), ctx, new Context.IDGenerator());
            Process first = ExtractorProcess_();
            first.Kill();
            first.WaitForExit();
            Assert.Single(Extract_(text));

            int id, parentId;
            Assert.Equal(ExtractionResult.Succeeded, items.ExtractNext(out id, out parentId));
            items.ExtractText();
            Assert.Contains("parsed across a restart", items.CurrentInfo.GetText());
        }

        /// <summary>The SDPExtractor.exe that this process started (its pid is the extractor's argument).</summary>
        private static Process ExtractorProcess_()
        {
            string self = Process.GetCurrentProcess().Id.ToString();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                string[] args;
                try
                {
                    args = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0');
                }
                catch (Exception)
                {
                    continue;
                }
                if (args.Any(arg => arg.EndsWith("SDPExtractor.exe")) && args.Contains(self))
                {
                    return Process.GetProcessById(int.Parse(Path.GetFileName(dir)));
                }
            }
            throw new InvalidOperationException("No SDPExtractor.exe runs as a child of this process");
        }

        private RawInfo[] Extract_(string path)
        {
            Context ctx = new Context();
            ctx.AddInfo("DataLocation", path, true);
            RawInfo[] items;
            extractor_.Extract(new RawBytes(path, null), ctx, new Context.IDGenerator(), out items, true);
            return items;
        }
    }
}
