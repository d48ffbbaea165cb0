using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>SDT.exe's jobs, run as a user runs them: mono SDT.exe in a folder of its own with this config.</summary>
    public class SdtJobTests : IDisposable
    {
        private const string CONFIG = @"<Config>
  <Context><Param Key='TraceConfig' Value='SDTConfig.xml'/><Param Key='TempDir' Value='##ProductDir##/Out'/></Context>
  <log4net>
    <appender name='F' type='log4net.Appender.FileAppender'><file value='SDT.log'/><layout type='log4net.Layout.SimpleLayout'/></appender>
    <root><level value='INFO'/><appender-ref ref='F'/></root>
  </log4net>
  <CollectorTask Name='debug'><TaskRef RefName='a'/></CollectorTask>
  <CollectorTask Name='collect'>
    <TaskRef RefName='a'/>
    <Compress Name='Zip'><Param Key='SourceFolder' Value='##TempDir##'/><Param Key='DestinationFile' Value='##TempDir##.zip'/></Compress>
  </CollectorTask>
  <BatchTask Name='a'>
    <DirCreate Name='A'><Param Key='CreationPath' Value='##TempDir##/a'/></DirCreate>
    <FileCopy Name='Cfg'><Param Key='FileName' Value='##ProductDir##/SDTConfig.xml'/><Param Key='DestDir' Value='##TempDir##/a'/></FileCopy>
  </BatchTask>
  <BatchTask Name='b'><DirCreate Name='B'><Param Key='CreationPath' Value='##TempDir##/b'/></DirCreate></BatchTask>
</Config>";

        private readonly string home_ = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SDT.Tests." + Guid.NewGuid().ToString("N"))).FullName;

        private string Run_(params string[] args)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(bin).Where(f => Regex.IsMatch(Path.GetFileName(f), @"^(SDT\.exe.*|Caltavex\.(Utils|Tools\..*)\.dll|log4net\.dll)$")))
            {
                File.Copy(file, Path.Combine(home_, Path.GetFileName(file)), true);
            }
            File.WriteAllText(Path.Combine(home_, "SDTConfig.xml"), CONFIG);
            ProcessStartInfo start = new ProcessStartInfo("mono", "SDT.exe " + string.Join(" ", args))
            {
                WorkingDirectory = home_, UseShellExecute = false, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process sdt = Process.Start(start))
            {
                string output = sdt.StandardOutput.ReadToEnd();
                sdt.WaitForExit();
                Assert.Equal(0, sdt.ExitCode);
                return output;
            }
        }

        public void Dispose()
        {
            Directory.Delete(home_, true);
        }

        private string Out_(string path)
        {
            return Path.Combine(home_, path);
        }

        [Fact]
        public void DebugCollectorRunsInANewFolderWithProgressAndTrace()
        {
            Directory.CreateDirectory(Out_("Out"));
            string console = Run_("CollectorTask", "debug");
            Assert.Contains("[1/1] 'debug'\n\t[1/1] 'a'\n\t\t[1/2] 'A'\n\t\t[2/2] 'Cfg'", console.Replace("\r", ""));
            Assert.True(File.Exists(Out_("Out.1/a/SDTConfig.xml")));
            Assert.Contains("Constructing debug", File.ReadAllText(Out_("SDT.log")));
        }

        [Fact]
        public void CollectCollectorZipsTheLastFolder()
        {
            Directory.CreateDirectory(Out_("Out.1"));
            Directory.CreateDirectory(Out_("Out"));
            Run_("CollectorTask", "collect");
            using (ZipArchive zip = ZipFile.OpenRead(Out_("Out.1.zip")))
            {
                Assert.Equal(new[] { "a/SDTConfig.xml" }, zip.Entries.Select(e => e.FullName));
            }
        }

        [Fact]
        public void BatchTaskRunsTheNamedBatchesInConfigOrder()
        {
            string console = Run_("BatchTask", "b,a");
            Assert.True(console.IndexOf("'a'") < console.IndexOf("'b'"));
            Assert.True(Directory.Exists(Out_("Out/a")) && Directory.Exists(Out_("Out/b")));
        }

        [Fact]
        public void WrongArgumentCountPrintsHelp()
        {
            Assert.Contains("SDT.exe BatchTask <Comma seperated tasks names>", Run_("BatchTask"));
        }
    }
}
