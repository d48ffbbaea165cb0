using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.Remoting;
using Caltavex.Utils.Trace;
using Caltavex.Utils.WinOS;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// SDPAgent.exe -debug as a user starts it, in a fresh folder of its own with a first-run
    /// package in policy/ and its own Mono registry; a client then talks to it over its remoting
    /// factory and its logon pipe, the way the tray application and the credential provider do.
    /// </summary>
    public class AgentStartTests : IDisposable
    {
        private const string UserSid = "S-1-5-21-1004336348-1177238915-682003330-1001";
        private readonly string folder_ = Path.Combine(Path.GetTempPath(), "sdpagent-" + Guid.NewGuid().ToString("N"));
        private Process agent_;

        public AgentStartTests()
        {
            string bin = Path.GetDirectoryName(typeof(AgentStartTests).Assembly.Location);
            Directory.CreateDirectory(folder_);
            foreach (string pattern in new[] { "*.dll", "*.so", "SDPAgent.exe*", "SimonPro.exe*", "AgentConfig.xml", "AgentLocalization.config" })
            {
                foreach (string file in Directory.GetFiles(bin, pattern))
                {
                    File.Copy(file, Path.Combine(folder_, Path.GetFileName(file)));
                }
            }
        }

        public void Dispose()
        {
            if (agent_ != null && !agent_.HasExited)
            {
                agent_.Kill();
            }
            Directory.Delete(folder_, true);
        }

        private Process Run_(string argument)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "--debug SDPAgent.exe " + argument);
            start.WorkingDirectory = folder_;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder_, "registry");
            return Process.Start(start);
        }

        [Fact]
        public void TheAgentStartsServesItsStateAndTheLogonAndStopsOnEnter()
        {
            ISecurityAgent securityAgent = Start_(null);
            AgentState state = securityAgent.GetConfiguration(0);
            // The settings of the package's global settings policy, merged by SettingsController.
            Assert.Equal("http://localhost:8080/DataTunnel", state.ServerHostNames);
            Assert.Equal(SettingsPolicyProperties.TrayIconVisibility.Full, state.Visibility);
            Assert.Equal(ProtectionStatus.Protected, state.ClientStates["$$$settings"].ClientState);
            Assert.True(File.Exists(Path.Combine(folder_, "policy", "policydb.db")));

            // The credential provider's logon: the user's policy tables appear in the policy DB.
            // Windows loads the user's registry hive at logon, where the agent then looks for the
            // user's registry policies; Mono's registry has the key once its folder exists.
            Directory.CreateDirectory(Path.Combine(folder_, "registry", "Users", UserSid.ToLowerInvariant()));
            string reply;
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "SUM_SDPAgentLogonPipe", PipeDirection.InOut))
            {
                pipe.Connect(10000);
                byte[] logon = Encoding.Unicode.GetBytes("<SumMessage><Logon Status=\"0\" Sid=\"" + UserSid + "\" Type=\"2\" /></SumMessage>");
                pipe.Write(logon, 0, logon.Length);
                pipe.Flush();
                byte[] buffer = new byte[4096];
                reply = Encoding.Unicode.GetString(buffer, 0, pipe.Read(buffer, 0, buffer.Length));
            }
            Assert.Equal("<SumMessage Type=\"Logon\"><Error Number=\"0\" /></SumMessage>", reply);
            string userTable = "policies_" + DLPPolicyDataSourceDB.GetUserTableName(UserSid, Win32PrincipalUtils.GetUserOrGroupNameFromSid(UserSid));
            IDBManagerFactory policyDb = PooledDBManagerFactory.Instance(new SQLiteDBProvider(TracerFactory.GetTracer(typeof(AgentStartTests)),
                new DBInfo(string.Empty, Path.Combine(folder_, "policy", "policydb.db"), DBProviders.SQLLite)));
            Assert.True(Eventually_(() =>
            {
                DBManager db = policyDb.AcquireConnectedDBManager();
                try
                {
                    return db.IsExistingTable(userTable) ? (object)true : null;
                }
                finally
                {
                    policyDb.ReleaseDBManager(db);
                }
            }) != null);
            policyDb.Dispose();

            agent_.StandardInput.WriteLine();
            Assert.True(agent_.WaitForExit(30000));
            Assert.Equal(0, agent_.ExitCode);
        }

        [Fact]
        public void ASuspensionWithTheAdminPasswordIsTheAgentsStateUntilItResumes()
        {
            ISecurityAgent securityAgent = Start_("secret");
            long duration;
            Assert.Equal(SecurityAgentErrors.WrongPassword, securityAgent.SuspendProtection(0, "wrong", true, out duration));
            Assert.Equal(ProtectionStatus.Protected, securityAgent.GetConfiguration(0).ProtectionStatus);

            Assert.Equal(SecurityAgentErrors.Success, securityAgent.SuspendProtection(0, "secret", true, out duration));
            // The engine stand-in suspends for a day; the agent counts it in milliseconds.
            Assert.Equal(TimeSpan.FromDays(1), TimeSpan.FromMilliseconds(duration));
            AgentState state = securityAgent.GetConfiguration(0);
            Assert.Equal(ProtectionStatus.Suspended, state.ProtectionStatus);
            Assert.InRange(((ProtectorControllerState)state.ClientStates["$$$protector"]).SuspensionLeft, duration - 60000, duration);

            Assert.Equal(SecurityAgentErrors.Success, securityAgent.ResumeProtection(0));
            Assert.Equal(ProtectionStatus.Protected, securityAgent.GetConfiguration(0).ProtectionStatus);
        }

        /// <summary>The agent's first start from a package with this admin password, reached as the tray reaches it.</summary>
        private ISecurityAgent Start_(string adminPassword)
        {
            Caltavex.Stubs.SccMaker.AdminPassword = adminPassword;
            Caltavex.Stubs.SccMaker.Make(Path.Combine(folder_, "policy", "ClientConfig.scc"), "http://localhost:8080");
            agent_ = Run_("-debug");
            Assert.Contains("SDPAgent running", agent_.StandardOutput.ReadLine() + agent_.StandardOutput.ReadLine());

            // The agent's trace tells when its remoting factory is served.
            string log = Path.Combine(folder_, "SDPAgent.log");
            Assert.NotNull(Eventually_(() => File.Exists(log) && ReadShared_(log).Contains("IPC Channel was registered") ? log : null));

            // The tray's way in: the factory hands out a pipe of its own to this session.
            ISecurityAgentFactory factory = (ISecurityAgentFactory)RemotingUtils.GetMarshaledRemoteObject(
                typeof(ISecurityAgentFactory), SecurityAgentConsts.IPCFullServicePath);
            string url = Eventually_(() => factory.GetSecurityAgentPipe(0, "test"));
            return (ISecurityAgent)RemotingUtils.GetMarshaledRemoteObject(typeof(ISecurityAgent), url);
        }

        [Fact]
        public void AWrongArgumentPrintsTheHint()
        {
            agent_ = Run_("debug");
            agent_.StandardInput.WriteLine("x");
            Assert.Contains("please use the -debug option", agent_.StandardOutput.ReadToEnd());
            Assert.True(agent_.WaitForExit(10000));
            Assert.Equal(255, agent_.ExitCode);
        }

        private static string ReadShared_(string path)
        {
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The first value the call gives (not null, not throwing) within a minute.</summary>
        private static T Eventually_<T>(Func<T> call) where T : class
        {
            DateTime end = DateTime.Now.AddMinutes(1);
            while (true)
            {
                try
                {
                    T value = call();
                    if (value != null || DateTime.Now > end)
                    {
                        return value;
                    }
                }
                catch (Exception)
                {
                    if (DateTime.Now > end)
                    {
                        throw;
                    }
                }
                Thread.Sleep(500);
            }
        }
    }
}
