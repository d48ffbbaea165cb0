using System;
using System.IO;
using System.Xml;
using Caltavex.Tools.Troubleshooting.SDT.Core;
using Caltavex.Tools.Troubleshooting.SDT.Core.Tasks;
using Caltavex.Tools.Troubleshooting.SDT.Tasks;
using Xunit;
using Task = Caltavex.Tools.Troubleshooting.SDT.Core.Tasks.Task;

namespace Caltavex.Tests
{
    /// <summary>The one TaskContext of the process (Create works once), shared by the rule tests.</summary>
    internal static class Sdt
    {
        public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SDT.Tests." + Guid.NewGuid().ToString("N"))).FullName;
        public static readonly TaskContext Context = Create_();

        private static TaskContext Create_()
        {
            File.WriteAllText(Path.Combine(Dir, "trace.xml"), "<log4net/>");
            return TaskContext.Create(Config("<Context><Param Key='TraceConfig' Value='" + Dir + "/trace.xml'/><Param Key='TempDir' Value='" + Dir +
                                             "/Out'/><Param Key='A' Value='1'/><Param Key='B' Value='##A##2'/></Context>").FirstChild as XmlElement);
        }

        public static XmlElement Config(string elements)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Config>" + elements + "</Config>");
            return doc.DocumentElement;
        }

        /// <summary>Builds the first of the elements, as SDTApp does, with the others beside it in the config.</summary>
        public static ITask Task(string elements)
        {
            XmlElement config = Config(elements);
            return TaskFactory.Create(config, config.FirstChild as XmlElement, Context);
        }
    }

    public class TaskRuleTests
    {
        [Fact]
        public void ParamsExpandContextTaskAndEnvironmentReferences()
        {
            Task task = (Task)Sdt.Task("<TraceMessage Name='Exp'><Param Key='Message' Value='##B##/##Exp.Other##/%HOME%/##Nope##'/><Param Key='Other' Value='x'/></TraceMessage>");
            Assert.Equal("12/x/" + Environment.GetEnvironmentVariable("HOME") + "/##Nope##", task.GetParam("Message"));
        }

        [Fact]
        public void ConditionSkipsRunsOrFailsTheTask()
        {
            string dir = Path.Combine(Sdt.Dir, "cond");
            Sdt.Context.SetParam("Yes", "True");
            Func<string, ITask> dirCreate = condition => Sdt.Task("<DirCreate Name='Cond'><Param Key='CreationPath' Value='" + dir + "'/><Param Key='Condition' Value='" + condition + "'/></DirCreate>");
            Assert.True(dirCreate("false").Execute());
            Assert.False(dirCreate("maybe").Execute());
            Assert.False(Directory.Exists(dir));
            Assert.True(dirCreate("Yes").Execute());
            Assert.True(Directory.Exists(dir));
        }

        [Fact]
        public void TaskRefResolvesOneLevelOnly()
        {
            ITask batch = Sdt.Task("<BatchTask Name='Refs'><TaskRef RefName='Now'/><TaskRef RefName='Ref'/></BatchTask><GetDateTime Name='Now'/><TaskRef Name='Ref' RefName='Now'/>");
            Assert.Equal(1, batch.SubTasksCount);
            Assert.True(batch.Execute());
            Assert.True(Sdt.Context.IsParamDefined("Now.Ticks"));
        }

        [Fact]
        public void UniqueFoldersTakeTheFirstFreeOrTheLastNumber()
        {
            string baseDir = Path.Combine(Sdt.Dir, "U");
            Assert.Equal(baseDir, TaskContext.GetUniqueFolderName(baseDir));
            Assert.Equal(baseDir, TaskContext.GetLastUniqueFolderName(baseDir));
            Directory.CreateDirectory(baseDir + ".2");
            Directory.CreateDirectory(baseDir + ".1");
            Directory.CreateDirectory(baseDir);
            Assert.Equal(baseDir + ".3", TaskContext.GetUniqueFolderName(baseDir));
            Assert.Equal(baseDir + ".2", TaskContext.GetLastUniqueFolderName(baseDir));
        }

        [Fact]
        public void FileMoveKeepsTheSourceWhenTheCopyFails()
        {
            string source = Path.Combine(Sdt.Dir, "move.txt"), destination = Path.Combine(Sdt.Dir, "moved.txt");
            File.WriteAllText(source, "keep");
            // The destination is open in another program, so the copy fails.
            using (new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Assert.True(Sdt.Task("<FileMove Name='Move'><Param Key='FileName' Value='" + source + "'/><Param Key='Destination' Value='" + destination + "'/></FileMove>").Execute());
            }
            Assert.Equal("keep", File.ReadAllText(source));
        }

        [Fact]
        public void FactoryMatchesTypeNameEndingsAndTaskAssemblies()
        {
            Assert.IsType<GetDateTime>(Sdt.Task("<GetDateTimeTask Name='N1'/>"));
            Assert.IsType<InternalTask.GetFingerPrint>(Sdt.Task("<GetFingerPrint Name='N2'/>"));
            Assert.Throws<InvalidDataException>(() => Sdt.Task("<Copy Name='N3'/>"));
            Assert.Throws<InvalidDataException>(() => Sdt.Task("<GetMachineFingerprint Name='N4'/>"));
            string file = Path.Combine(Sdt.Dir, "fp.txt");
            Task plugIn = (Task)Sdt.Task("<GetMachineFingerprint Name='N5' Assembly='Caltavex.Tools.Troubleshooting.SDT.MachineFingerprint.dll'><Param Key='OutputFile' Value='" + file + "'/></GetMachineFingerprint>");
            Assert.True(plugIn.Execute());
            Assert.Equal(plugIn.GetParam("MachineFingerprint"), File.ReadAllText(file));
        }
    }
}
